/*
 * Carries the result of parsing one frame: validity, slice position and count, and payload.
 */
using System;

namespace com.galvorio.lynx.wrapper
{
    /**
     * Holds one parsed slice of a response packet.
     * 
     */
    public class SliceResponse
    {
        public Boolean success = true;
        public Boolean sliced;
        /// <summary>
        /// Defaults to true, so unsliced frames end reception.
        /// </summary>
        public Boolean receivedAll = true;
        public int totalLength;
        public byte sliceIndex;
        public int sliceCount;
        public byte[] data;

        public SliceResponse()

        {
        }

    } 

}
