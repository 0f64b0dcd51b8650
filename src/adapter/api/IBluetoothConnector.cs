namespace com.galvorio.lynx.adapter.api
{
    /// <summary>
    /// A null result makes HwLynxStack return -1 without verification.
    /// </summary>
    public interface IBluetoothConnector
    {
        /// <summary>
        /// Connects to the remote device identified by deviceKey.
        /// 
        /// Returns a valid channel upon success, null upon failure.
        /// </summary>
        ICommandChannel connect(string deviceKey);
    }
}
