/*
 * Builds and parses LYNX frames. A frame is HEAD (0xAA), the length bytes from getLengthHex, a
 * zero byte, the slice count, the 1-based slice index, the payload, and a CRC from getCRC over all
 * preceding bytes. wrapCommandPackets emits a single frame when the payload, length bytes and six
 * fixed bytes fit maxPacketSize. Otherwise it cuts the payload into equal slices with a shorter
 * last one and frames each. parseResponsePacket reverses this for one received frame, locating
 * count, index and payload from how many length bytes the declared length needs.
 */
using System;
using System.Collections.Generic;
using Util.Data;
using com.galvorio.lynx.util;
using Util.Log;

namespace com.galvorio.lynx.wrapper
{
    /**
	 * Common data wrapper that is compatible with most current LYNX server
	 * implementations.
	 * 
	 */
    public class CommonBluetoothDataWrapper : BluetoothDataWrapperBase
    {
        private const String TAG = "LynxCommonBluetoothDataWrapper";
        // 协议的head标识字段
        const byte HEAD = 0xAA;
        private static int allLength = 0;

        public CommonBluetoothDataWrapper(int packetParametersSize)

        {
            setPacketParametersSize(packetParametersSize);
        }
        public override List<byte[]> wrapCommandPackets(int length, byte[] data,
                int maxPacketSize)
        {
            // Null or zero-length input returns null rather than an empty list.
            if (data == null || length == 0)
            {
                Log.d(TAG, "wrapCommandPackets return null");
                return null;
            }
            List<byte[]> packetList = new List<byte[]>();
            Log.d(TAG, "length = " + length + ",data = " + data);
            // Fitting the raw length is only a first test, and getBtwoPackets still falls back to
            // slicing if the framing overhead pushes the frame past the limit.
            if (length > 0 && length <= maxPacketSize)
            {
                getBtwoPackets(length, maxPacketSize, data, packetList);
            }
            else
            {
                getBtwoSlicedPackets(length, data, packetList,
                    maxPacketSize);
            }
            return packetList;
        }

        private static void getBtwoPackets(int length,
               int maxPacketSize, byte[] data, List<byte[]> packets)

        {
            Log.d(TAG, "dgetBtwoPackets");
            byte[] lengthHex = getLengthHex(length);
            int dataLength = lengthHex.Length;
            // The six fixed bytes are head, zero byte, count, index and two CRC bytes. For
            // example, a 100-byte payload with one length byte gives a 107-byte frame.
            int packageSize = dataLength + length + 6;
            Log.d(TAG, "dataLength = " + dataLength + ",length = " + length);
            if (packageSize <= maxPacketSize)
            {
                /* allocate packet */
                Log.d(TAG, "Not Sliced Packet");
                ByteBuffer packet = ByteBuffer.Allocate(packageSize);
                // buff repeats every byte written to packet except the CRC, so getCRC can be
                // computed over it.
                byte[] buff = new byte[length + dataLength + 4];//数据包
                packet.WriteByte(HEAD);
                buff[0] = HEAD;
                packet.WriteBytes(lengthHex);
                for (int j = 0; j < lengthHex.Length; j++)
                {
                    buff[j + 1] = lengthHex[j];
                }
                packet.WriteByte(0);
                buff[lengthHex.Length + 1] = 0;
                // A count of 1 and an index of 1 mark the frame as unsliced, which
                // parseResponsePacket checks.
                packet.WriteByte(1);
                buff[lengthHex.Length + 2] = 1;
                packet.WriteByte(1);
                buff[lengthHex.Length + 3] = 1;
                packet.WriteBytes(data);
                int starIndex = lengthHex.Length + 4;
                for (int i = 0; i < data.Length; i++)
                {
                    buff[starIndex] = data[i];
                    starIndex++;
                }
                packet.WriteBytes(getCRC(buff));
                byte[] bs = packet.flip(packet.ToArray());
                packets.Add(bs);
                return;
            }
            else
            {
                getBtwoSlicedPackets(length, data, packets,
                    maxPacketSize);
            }
        }
        private static void getBtwoSlicedPackets(int length,
            byte[] data, List<byte[]> packets,
            int maxPacketSize)
        {
            int mTmpSliceSize;
            Log.d(TAG, "getBtwoSlicedPackets Sliced Packet");
            mTmpSliceSize = 0;
            // With a parameters size of 6 and a limit of 128, each slice carries 121 payload
            // bytes. At a limit of 256 or more, one more byte is reserved.
            if (maxPacketSize < 256)
                mTmpSliceSize = maxPacketSize - (getPacketParametersSize() + 1);
            else
                mTmpSliceSize = maxPacketSize - (getPacketParametersSize() + 2);
            /* the count, index and actual length of split slices */
            int shouldPackNum = length % mTmpSliceSize > 0 ? length
                        / mTmpSliceSize + 1 : length / mTmpSliceSize;

            for (int i = 0; i < shouldPackNum; i++)
            {
                int sliceLength = mTmpSliceSize;
                if (i == shouldPackNum - 1)
                {
                    sliceLength = length - i * mTmpSliceSize;
                }

                byte[] sliceData = new byte[sliceLength];

                System.Array.Copy(data, i * mTmpSliceSize, sliceData, 0,
                        sliceLength);

                byte[] lengthHex = getLengthHex(sliceData.Length);

                int packageSize = lengthHex.Length + sliceData.Length + 6;
                ByteBuffer packet = ByteBuffer.Allocate(packageSize);

                // Two bytes shorter than the frame, because the CRC is not part of its own input.
                byte[] buff = new byte[packageSize - 2];//除去crc部分
                packet.WriteByte(HEAD);
                buff[0] = HEAD;
                packet.WriteBytes(lengthHex);
                for (int j = 0; j < lengthHex.Length; j++)
                {
                    buff[j + 1] = lengthHex[j];
                }
                packet.WriteByte(0);
                buff[lengthHex.Length + 1] = 0;
                // Count and index are stored as a single byte each, so only their low 8 bits are
                // sent.
                packet.WriteByte((byte)shouldPackNum);
                buff[lengthHex.Length + 2] = (byte)shouldPackNum;
                packet.WriteByte((byte)(i + 1));
                buff[lengthHex.Length + 3] = (byte)(i + 1);
                packet.WriteBytes(sliceData);

                int starIndex = lengthHex.Length + 4;
                for (int j = 0; j < sliceData.Length; j++)
                {
                    buff[starIndex] = sliceData[j];
                    starIndex++;
                }
                packet.WriteBytes(getCRC(buff));
                byte[] bs = packet.flip(packet.ToArray());
                packets.Add(bs);
            }
        }
        public override SliceResponse parseResponsePacket(int length,
                byte[] packet, int maxPacketSize)
        {
            SliceResponse rsp = new SliceResponse();
            int responseDataLength = getResponseDataLength(packet);
            Log.d(TAG, "lengths = " + responseDataLength);
            int index;//总包下标的下标
            int num;//分片下标的下标
            int part;//该长度下包含的Byte字节数
            // The declared length decides how many length bytes (part) follow the head. Each extra
            // byte moves the count and index positions one place to the right.
            if (LENGTH_HIGH_MIN <= responseDataLength)
            {
                index = 5;
                num = 6;
                part = 3;
            }
            else if (LENGTH_MIDDLE_MAX >= responseDataLength
                    && LENGTH_MIDDLE_MIN <= responseDataLength)
            {
                index = 4;
                num = 5;
                part = 2;
            }
            else
            {
                index = 3;
                num = 4;
                part = 1;
            }
            // A frame needs at least head, length bytes, zero byte, count, index and CRC, which is
            // part plus 6 bytes.
            if (length < part + 6 || length - 2 > packet.Length
                    || num >= packet.Length)
            {
                Log.d(TAG, "invalid response length = " + length
                        + ",packet.length = " + packet.Length);
                rsp.success = false;
                return rsp;
            }
            byte[] data = null;
            {
                // If the head byte differs, data stays null, but count and index are still read
                // and success stays true.
                if (packet[0] == HEAD)
                {
                    // For example, with part 1 and a 14-byte frame, 7 payload bytes are copied
                    // starting at offset 5.
                    data = new byte[length - part - 6];
                    Log.d(TAG, "packet.length = " + packet.Length
                            + ",response_data_length=" + part + ",length="
                            + length);
                    //协议中长度为数据长度加响应CMD和返回码和分片信息，将相应的CMD和返回码以及分片信息过滤。取真实数据。
                    System.Array.Copy(packet, 4 + part, data, 0, length - part - 6);
                }
            }
            byte pack_total = packet[index];
            rsp.sliceCount = pack_total;
            Log.d("info", "pack_total: " + rsp.sliceCount);
            // receivedAll keeps its default of true here, so an unsliced frame ends the caller's
            // loop.
            if (packet[index] == 1)
            {//非分片包
                rsp.sliced = false;
                rsp.data = data;
                return rsp;
            }
            else
            {//分片
                rsp.sliced = true;

                byte pack_index = packet[num];
                rsp.totalLength = (allLength + responseDataLength);
                rsp.sliceIndex = pack_index;
                rsp.data = data;
                Log.d("info", "pack_index: " + pack_index);
                // The last slice is recognised only by its index equalling the count. Earlier
                // slices are not checked for order or gaps.
                if (pack_total == pack_index)
                {
                    rsp.receivedAll = true;
                }
                else
                {
                    rsp.receivedAll = false;
                }
                Log.d("info", "rsp.receivedAll: " + rsp.receivedAll);
            }
            return rsp;
        }

    }
}
