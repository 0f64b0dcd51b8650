using com.galvorio.lynx.connection;
namespace com.galvorio.lynx.security
{
    /// <summary>
    /// Callback consulted while a device is connecting
    /// </summary>
    public interface IHwSecurityListener
    {
        /// <summary>
        /// Called when a device is connecting.
        /// </summary>
        bool onConnecting(HwDevice device, int authType, int channelType);
    }
}
