namespace com.galvorio.lynx.adapter.api
{
    /// <summary>
    /// Interface to handle incoming transport connections.
    /// </summary>
    public interface IReceiverObserver
    {
        /// <summary>
        /// Called when a new transport is accepted.
        /// </summary>
        /// <param name="transport"> the accepted channel </param>
        void onReceiverConnected(ICommandChannel transport);
    }
}
