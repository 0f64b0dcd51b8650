namespace com.galvorio.lynx.adapter.api
{
    /// <summary>
    /// HwLynxStack registers its observer before calling start. Each accepted channel is then
    /// wrapped and verified.
    /// </summary>
    public interface IBluetoothAccepter
    {

        /// <summary>
        /// Starts the accepter thread to begin listening.
        /// </summary>
        void start();

        /// <summary>
        /// Stops the accepter thread from listening
        /// </summary>
        void stop();

        /// <summary>
        /// Register an observer to handle incoming connections
        /// </summary>
        /// <param name="observer"> the observer </param>
        void registerReceiverObserver(IReceiverObserver observer);
    }
}
