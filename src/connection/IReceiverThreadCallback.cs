/*
 * Receives both the data read by a channel's loop and the end of that channel.
 */
namespace com.galvorio.lynx.connection
{
    using ICommandChannel = com.galvorio.lynx.adapter.api.ICommandChannel;
    public interface IReceiverThreadCallback : IDataReceiver
    {

        void onClosed(HwDevice remotDevice, ICommandChannel commandTransport);

    }
}
