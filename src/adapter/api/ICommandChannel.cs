namespace com.galvorio.lynx.adapter.api
{
    /// <summary>
    /// A nonzero send result makes CommandRouter close the channel, and a receive of zero or less
    /// ends its read loop. getMacString is the key for the device list.
    /// </summary>
    public interface ICommandChannel
    {
        /// <summary>
        /// Send a buffer across the channel.
        /// Returns 0 upon success, otherwise an error code.
        /// </summary>
        int send(byte[] buffer);

        /// <summary>
        /// Listen for a buffer in the channel.
        /// Fills the buffer with data and returns the number of bytes read.
        /// Returns 0 or a negative error code when the connection is lost.
        /// </summary>
        int receive(byte[] buffer);

        /// <summary>
        /// Closes this channel.
        /// </summary>
        void close();

        /// <summary>
        /// Type of underlying transport
        /// </summary>
        int getType();

        /// <summary>
        /// Get name string of the channel partner
        /// </summary>
        string getName();

        /// <summary>
        /// Get identifying mac string for the channel partner
        /// </summary>
        string getMacString();
    }
}
