/*
 * Encodes and decodes hotspot service packets as TLV sequences built on hex strings. Each pack
 * method starts with the header from buildOperationTitle and appends tag, one-byte length and
 * value in hex. It then converts the whole string to bytes with HEXUtils.hexToBytes. Unpack
 * methods go the other way: they hex the buffer, take the body via getValue, parse it with
 * TlvUtils.builderTlvList and pick known tags from the top-level list.
 */
namespace com.galvorio.lynx.service.hotsport
{
using System;
using System.Text;
using com.galvorio.lynx.service.common;
using com.galvorio.lynx.util;

	public class HwHotsportCommandPackager : AbstractCommandPackager
	{

		private const string TAG = "LynxHwHotsportCommandPackager";
        private TlvUtils tlvUtil = new TlvUtils();

		/// <summary>
		/// Gives the base packager the hotspot service id as this packager's service type.
		/// </summary>
		protected internal override int ServiceType
		{
			get
			{
                return CommandID.SERVICE_HOTSPORT;
			}
		}

		/// <summary>
		/// Requests carry no TLVs; enable and disable differ only in the operation id.
		/// </summary>
		public virtual byte[] packSetServerState(bool enable)
		{
            string strHexOperate = buildOperationTitle(enable ? CommandID.OPERATION_SET_SERVER_ENABLE : CommandID.OPERATION_SET_SERVER_DISABLE);
			return HEXUtils.hexToBytes(strHexOperate);
		}

		public virtual byte[] packSetServerStateRespond(bool enable, int code, HotsportInfo hotsportInfo)
		{
			StringBuilder strHex = new StringBuilder("");

            int operationType = enable ? CommandID.OPERATION_SET_SERVER_ENABLE_RESPOND : CommandID.OPERATION_SET_SERVER_DISABLE_RESPOND;
			strHex.Append(buildOperationTitle(operationType));
			
			// The respond code is always written as a four-byte big-endian value: for code 0, a
			// length byte 04 followed by 00000000.
			strHex.Append(HEXUtils.intToHex(CommandID.T_RESPOND_CODE) + HEXUtils.intToHex(4) + HEXUtils.int2Uint32Hex(code));
			
			// With null info, as HwHotsportService passes for failures and disables, the packet
			// holds only the respond code.
			if (hotsportInfo != null)
			{
				// SSID 
				string ssidHex = HEXUtils.stringToHex(hotsportInfo.mSSID);
				// Lengths count bytes: the UTF-8 hex string has two digits per byte, so a 5-byte
				// SSID gives length 05.
				strHex.Append(HEXUtils.intToHex(CommandID.T_SSID) + HEXUtils.intToHex(ssidHex.Length / 2) + ssidHex);
				
				// Password
				string passwordHex = HEXUtils.stringToHex(hotsportInfo.mPassword);
				strHex.Append(HEXUtils.intToHex(CommandID.T_PASSWORD) + HEXUtils.intToHex(passwordHex.Length / 2) + passwordHex);
				
				// MoblieData
				string moblieDataState = HEXUtils.int2Uint32Hex(hotsportInfo.mMoblieDataState);
				strHex.Append(HEXUtils.intToHex(CommandID.T_MODILEDATA_STATE) + HEXUtils.intToHex(4) + moblieDataState);
				
				// HotspotIp
				string hotspotIp = HEXUtils.stringToHex(hotsportInfo.mHotspotIp);
				strHex.Append(HEXUtils.intToHex(CommandID.T_HOTSPOT_IP) + HEXUtils.intToHex(hotspotIp.Length / 2) + hotspotIp);
			}

			return HEXUtils.hexToBytes(strHex.ToString());
		}

		public virtual byte[] packNotifyServerStateChanged(int code)
		{
			StringBuilder strHex = new StringBuilder("");

			strHex.Append(buildOperationTitle(CommandID.OPERATION_SERVER_STATE_CHANGED));
			
			strHex.Append(HEXUtils.intToHex(CommandID.T_RESPOND_CODE) + HEXUtils.intToHex(4) + HEXUtils.int2Uint32Hex(code));

			return HEXUtils.hexToBytes(strHex.ToString());
		}

		public virtual int unpackNotifyServerStateChanged(byte[] buffer)
		{
            // Only top-level TLVs are scanned, so nested constructed ones in tlvfathers are not
            // read. If the respond code repeats, the last one wins.
            string hotsportStr = getValue(HEXUtils.byteToHex(buffer));
            TLVFather father = tlvUtil.builderTlvList(hotsportStr);

            int ErrorCode = 0;
            foreach(TLV tlv in father.tlvs)
            {
                string strTag = tlv.Tag;
                int Tag = HEXUtils.hexToInt(strTag);
                switch (Tag)
                {
                    case CommandID.T_RESPOND_CODE:
                        // hexToInt reads the four-byte value as a signed int, so FFFFFFFF yields
                        // -1.
                        ErrorCode = HEXUtils.hexToInt(tlv.Value);
                        break;
                    default:
                        break;
                        
                }
            }

			return ErrorCode;
		}

		public virtual SetServerStateRespond unpackSetServerStateRespond(byte[] buffer)
		{
			SetServerStateRespond setServerStateRespond = new SetServerStateRespond();
			
            string hotsportStr = getValue(HEXUtils.byteToHex(buffer));
            TLVFather father = tlvUtil.builderTlvList(hotsportStr);
            // mHotsportInfo is created before parsing, so it is never null even when the reply
            // carries no hotspot fields.
            setServerStateRespond.mHotsportInfo = new HotsportInfo();
            foreach (TLV tlv in father.tlvs)
            {
                int Tag = HEXUtils.hexToInt(tlv.Tag);

                switch (Tag)
                {
                    case CommandID.T_RESPOND_CODE:
                        setServerStateRespond.mCode = HEXUtils.hexToInt(tlv.Value);
                        // mResult is set only here, so a reply without a respond-code field stays
                        // unsuccessful with mCode 0.
                        setServerStateRespond.mResult = (setServerStateRespond.mCode == CommandID.SUCESS_CODE_NUMBER_OK);
                        break;
                    case CommandID.T_SSID:
                        setServerStateRespond.mHotsportInfo.mSSID = HEXUtils.hexToString(tlv.Value);
                        break;
                    case CommandID.T_PASSWORD:
                        setServerStateRespond.mHotsportInfo.mPassword = HEXUtils.hexToString(tlv.Value);
                        break;
                    case CommandID.T_MODILEDATA_STATE:
                        // The mobile-data value is four bytes of hex, e.g. 00000001 becomes 1.
                        setServerStateRespond.mHotsportInfo.mMoblieDataState = Convert.ToInt32(tlv.Value, 16);
                        break;
                    case CommandID.T_HOTSPOT_IP:
                        setServerStateRespond.mHotsportInfo.mHotspotIp = HEXUtils.hexToString(tlv.Value);
                        break;
                    default:
                        break;
                } 
            }
			return setServerStateRespond;
		}

		/// <summary>
		/// Result of unpackSetServerStateRespond: success flag, raw code and the decoded hotspot
		/// fields.
		/// </summary>
		public class SetServerStateRespond
		{
			public bool mResult;
			public int mCode;
			public HotsportInfo mHotsportInfo;
		}

	}
}
