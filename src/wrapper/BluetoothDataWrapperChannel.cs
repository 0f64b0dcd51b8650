/*
 * Adapts an underlying command channel so callers send and receive whole LYNX payloads. send has
 * CommonBluetoothDataWrapper split a payload into framed slices, then forwards them one by one
 * with a 10 ms pause between them. receive reads frames, checks the head byte and CRC of each,
 * parses it into a SliceResponse, and collects the payloads in bs until a slice reports
 * receivedAll. Bytes left over after a frame in one read are kept in mCachBuffer and used by the
 * next loop pass or the next receive call. This makes the cache and bs state that is shared across
 * calls.
 */
using com.galvorio.lynx.adapter.api;
using Util.Data;
using com.galvorio.lynx.util;
using System;
using System.Collections.Generic;
using Log = Util.Log.Log;

namespace com.galvorio.lynx.wrapper
{
    /**
	 * Handles wrapping data into LYNX-level command packets that can be received
	 * by the LYNX server.
	 * 
	 */
    public class BluetoothDataWrapperChannel : ICommandChannel
    {
        private const String TAG = "LynxBluetoothDataWrapperChannel";

        /// <summary>
        /// Starting value of mSliceSize, which the constructor replaces at once with 128.
        /// </summary>
        public const int DEFAULT_SLICE_SIZE = 20;

        /// <summary>
        /// Passed to parseResponsePacket, but CommonBluetoothDataWrapper.parseResponsePacket does
        /// not read that argument.
        /// </summary>
        private static int DEFAULT_RESPONSE_SLICE_SIZE = 512;

        /// <summary>
        /// Handed to the wrapper as its packet-parameters size, and the sliced send path subtracts
        /// it from the frame limit.
        /// </summary>
        private const int PACKET_PARAMETERS_SIZE_NONE = 6;

        private ICommandChannel mCommandChannel;

        private BluetoothDataWrapperBase mBluetoothDataWrpperBase;

        /// <summary>
        /// Holds the bytes that followed a complete frame in an earlier read, and they are parsed
        /// before the channel is read again.
        /// </summary>
        public byte[] mCachBuffer;

        private int mSliceSize = DEFAULT_SLICE_SIZE;

        /// <summary>
        /// Collects the payloads of accepted slices for one receive call, and it is cleared on
        /// every return from receive.
        /// </summary>
        private List<byte[]> bs = new List<byte[]>();

        public BluetoothDataWrapperChannel(ICommandChannel commandChannel)

        {
            mCommandChannel = commandChannel;
            mBluetoothDataWrpperBase = new CommonBluetoothDataWrapper(PACKET_PARAMETERS_SIZE_NONE);
            // Sets the frame limit used by send to 128 bytes.
            setPacketMax(128);
        }
        /**
         * Wraps a command packet into encoded data and sends via command channel.
         * 
         * @param buffer
         * 
         * @return
         */
        public int send(byte[] buffer)
        {
            Log.i(TAG, "packet.length" + buffer.Length + ",packet = "
                    + buffer);
            // The whole buffer length is wrapped, and mSliceSize is the largest frame size
            // allowed.
            List<byte[]> sliceData = mBluetoothDataWrpperBase
                    .wrapCommandPackets(buffer.Length, buffer, mSliceSize);
            // The result is the sum of the values the channel's send returned for each frame.
            return sendsliceData(sliceData);
        }

        /**
         * Receives a response packet via the command channel and unwraps it to
         * LYNX-level response packet.
         * 
         * @param buffer
         * 
         * @return
         */
        public int receive(byte[] buffer)
        {
            // The defaults are success and receivedAll true. If the first frame fails the check,
            // the loop therefore ends after one pass and an empty payload is assembled.
            SliceResponse sliceResponse = new SliceResponse();
            ByteBuffer mSendBuffer;
            byte[] sendBuffer;
            do
            {
                byte[] receiveBuffer;
                int receiveLength;
                // Leftover bytes from a previous frame are used before reading the channel, so
                // several frames in one read are all processed.
                if (mCachBuffer != null)
                {
                    receiveBuffer = mCachBuffer;
                    receiveLength = receiveBuffer.Length;
                    mCachBuffer = null;
                }
                else
                {
                    receiveBuffer = new byte[128];
                    receiveLength = mCommandChannel.receive(receiveBuffer);
                }
                // A failed read throws away any slices collected so far.
                if (receiveLength < 0)
                {
                    bs.Clear();
                    return -1;
                }

                if (checkResponse(receiveBuffer))
                {
                    Log.d(TAG, "before parseResponsePacket receiveLength = "
                            + receiveLength + ",buffer length  = "
                            + receiveBuffer.Length);
                    // The frame length is the declared data length plus 4. For example, a declared
                    // length of 10 gives a 14-byte frame.
                    int actualLength = BluetoothDataWrapperBase
                            .getResponseDataLength(receiveBuffer) + 4;

                    // A frame that claims more bytes than were read is dropped along with all
                    // cached and collected data, so one frame is never rebuilt across reads.
                    if (actualLength > receiveLength
                            || actualLength > receiveBuffer.Length)
                    {
                        Log.d(TAG, "actualLength > receiveLength");
                        mCachBuffer = null;
                        bs.Clear();
                        return -1;
                    }

                    sliceResponse = mBluetoothDataWrpperBase
                            .parseResponsePacket(actualLength, receiveBuffer,
                                    DEFAULT_RESPONSE_SLICE_SIZE);

                    // For example, 30 bytes read with a 14-byte frame leaves 16 bytes cached for
                    // the next pass.
                    if (actualLength < receiveLength)
                    {
                        Log.d(TAG, "actualLength < receiveLength");
                        mCachBuffer = new byte[receiveLength - actualLength];
                        System.Array.Copy(receiveBuffer, actualLength,
                                mCachBuffer, 0, receiveLength - actualLength);
                    }
                    else
                    {
                        mCachBuffer = null;
                    }

                }
                else
                {
                    // Only success changes here. If an earlier slice set receivedAll false, that
                    // value stays and the loop reads again.
                    sliceResponse.success = false;
                }
                // Unsliced frames also add their payload here, so bs holds exactly one entry for
                // them.
                if (sliceResponse.data != null && sliceResponse.success)
                {
                    bs.Add(sliceResponse.data);
                    Log.d(TAG, "bs.size" + bs.Count);
                }

            } while (!sliceResponse.receivedAll);

            // The buffer is sized to the exact sum of the slice payload lengths.
            mSendBuffer = ByteBuffer.Allocate(getAllSliceNum(bs));

            for (int i = 0; i < bs.Count; i++)
            {
                mSendBuffer.WriteBytes(bs[i]);
            }

            sendBuffer = mSendBuffer.flip(mSendBuffer.ToArray());

            bs.Clear();

            Log.d(TAG, "receive receiveBuffer " + mSendBuffer.ToArray());

            // The assembled data is already gone from bs at this point, so a buffer that is too
            // small loses the response.
            if (sendBuffer.Length > buffer.Length)
            {
                Log.d(TAG, "sendBuffer.Length > buffer.Length");
                return -1;
            }

            System.Array.Copy(sendBuffer, 0, buffer, 0, sendBuffer.Length);

            Log.d(TAG, "receive ALL  buffer.length" + mSendBuffer.ToArray().Length
                    + ",buffer = " + buffer);

            return sendBuffer.Length;
        }
        public void close()
        {
            this.mCommandChannel.close();
            this.mCachBuffer = null;
        }
        public String getMacString()
        {
            return this.mCommandChannel.getMacString();
        }

        public String getName()
        {
            return this.mCommandChannel.getName();
        }

        public int getType()
        {

            return this.mCommandChannel.getType();
        }

        /// <summary>
        /// The parameter shares the field's name, so the field is reached through this.
        /// </summary>
        public void setPacketMax(int mSliceSize)
        {
            Log.d(TAG, "setPacketMax,mSliceSize= " + mSliceSize + "");
            this.mSliceSize = mSliceSize;
        }

        public int getPacketMax()
        {
            return this.mSliceSize;
        }

        private int getAllSliceNum(List<byte[]> list)
        {
            int total = 0;
            for (int i = 0; i < list.Count; i++)
            {
                total = total + list[i].Length;
            }
            Log.d(TAG, "getAllSliceNum = " + total);
            return total;
        }

        /// <summary>
        /// The 10 ms sleep paces frames on the channel. If the sleep throws, the loop just moves on
        /// to the next frame.
        /// </summary>
        private int sendsliceData(List<byte[]> sliceData)
        {
            int result = 0;
            foreach (byte[] bsTemp in sliceData)
            {
                Log.d(TAG, "sliceData.size = " + sliceData.Count
                        + ",sendsliceData,bsTemp = "
                        + HEXUtils.byteToHex(bsTemp));
                result += mCommandChannel.send(bsTemp);
                try
                {
                    System.Threading.Thread.Sleep(10);
                }
                catch (System.Exception)
                {
                    continue;

                }
            }
            return result;
        }

        /// <summary>
        /// Accepts data whose first byte is the head value and that has at least five bytes, where
        /// the packet's last two bytes match the CRC of the bytes before them. Only the packet
        /// that its length field gives is checked, not the bytes after it in a larger buffer.
        /// </summary>
        private bool checkResponse(byte[] data)
        {
            bool result = false;
            // The length is clamped to the array size, so the hex substring never reaches past the
            // encoded bytes.
            int packetLength = Math.Min(BluetoothDataWrapperBase.getResponseDataLength(data) + 4, data.Length);
            String hexString = HEXUtils.byteToHex(data).Substring(0, 2 * packetLength);
            Log.d(TAG, "hexString = " + hexString + ",hexString.length() = "
                    + hexString.Length);
            if (hexString.Substring(0, 2).Equals("AA") && hexString.Length >= 10)
            {
                String hexData = hexString
                        .Substring(0, hexString.Length - 4);
                // The last four hex characters are the two CRC bytes. For example, a 14-byte frame
                // gives 28 characters, with 24 of data and 4 of CRC.
                String hexCRC = hexString.Substring(hexString.Length - 4, 4);
                if (HEXUtils.byteToHex(
                        BluetoothDataWrapperBase.getCRC(HEXUtils
                                .hexToBytes(hexData))).Replace(" ", "")
                        .Equals(hexCRC))
                {
                    result = true;
                }
            }
            Log.d(TAG, "checkResponse ,flag = " + result);
            return result;
        }
    }

}
