/*
 * Takes a block of length bytes received from remotDevice's channel.
 */
namespace com.galvorio.lynx.connection
{
    public interface IDataReceiver
    {
        void receive(HwDevice remotDevice, int length, byte[] buffer);
    }
}
