/*
 * Builds and parses file-share command frames as hex strings converted to bytes. Each pack method
 * starts with buildOperationTitle and appends TLVs as tag, length and value. Each unpack method
 * strips the header with getValue, parses the rest with TlvUtils, and fills a result object by
 * tag, ignoring unknown tags. Requests enable or disable the server with an encryption flag, or
 * ping it. Responses carry a four-byte code plus address details.
 */
using System.Text;
using com.galvorio.lynx.service.common;
using com.galvorio.lynx.util;

namespace com.galvorio.lynx.service.fileshare
{
	using Log = global::Util.Log.Log;

	public class HwFileShareCommandPackager : AbstractCommandPackager
	{

		private const string TAG = "LynxHwFileShareCommandPackager";

		/// <summary>
		/// One TlvUtils instance is shared by every unpack call on this packager.
		/// </summary>
		private TlvUtils tlvUtil = new TlvUtils();

		protected internal override int ServiceType
		{
			get
			{
				return CommandID.SERVICE_FILESHARE;
			}
		}

		public byte[] packSetServerEnable(bool enable, bool isEncrypt)
		{
			// The enable flag only picks the operation code; the encryption flag travels
			// separately as a one-byte T_IS_ENCRYPT TLV.
			StringBuilder commandBuilder = new StringBuilder (buildOperationTitle (enable ? CommandID.OPERATION_SET_SERVER_ENABLE : CommandID.OPERATION_SET_SERVER_DISABLE));
			commandBuilder.Append(HEXUtils.intToHex(CommandID.T_IS_ENCRYPT) + HEXUtils.intToHex(1));//加密标志
			commandBuilder.Append (isEncrypt ? HEXUtils.intToHex (1) : HEXUtils.intToHex (0));
			Log.d(TAG, "commandBuilder.toString() = " + commandBuilder.ToString());
			return HEXUtils.hexToBytes(commandBuilder.ToString());
		}

		public class SetServerEnableRequest
		{
			public bool mEncrypt;
		}

		public SetServerEnableRequest unpackSetServerEnable(byte[] buffer)
		{
			// mEncrypt stays false when the frame has no T_IS_ENCRYPT TLV.
			SetServerEnableRequest request = new SetServerEnableRequest();
			string tempStr = getValue (HEXUtils.byteToHex (buffer));

			TLVFather tlvValue = tlvUtil.builderTlvList(tempStr);
			foreach(TLV itemTLV in tlvValue.tlvs)
			{
				int tempTag = HEXUtils.hexToInt(itemTLV.Tag);
				switch (tempTag)
				{
				case CommandID.T_IS_ENCRYPT:
					// Only a value of exactly 1 counts as encrypted; any other value gives false.
					request.mEncrypt = (1 == HEXUtils.hexToInt(itemTLV.Value));
					break;
				default:
					break;
				}
			}
			return request;
		}
		/// <summary>
		/// A ping frame is the header alone, with no TLVs.
		/// </summary>
		public byte[] packPingWifi()
		{
			return HEXUtils.hexToBytes(buildOperationTitle (CommandID.OPERATION_PING_SERVER));
		}

		/// <summary>
		/// The code TLV always comes first, with length 4. Port and IP follow only when
		/// fileShareInfo is given, and the session ID and key only when those fields are not null.
		/// Failure replies pass null, so they carry the code alone.
		/// </summary>
		public virtual byte[] packSetServerEnableRespond(bool enable, int code, FileShareInfo fileShareInfo)
		{
			StringBuilder commandBuilder = new StringBuilder ("");
			//package operationTitle
			commandBuilder.Append(buildOperationTitle(enable ? CommandID.OPERATION_SET_SERVER_ENABLE_RESPOND : CommandID.OPERATION_SET_SERVER_DISABLE_RESPOND));

			//package CODE
			commandBuilder.Append(HEXUtils.intToHex(CommandID.T_RESPOND_CODE) + HEXUtils.intToHex(4) + HEXUtils.int2Uint32Hex(code));

			//content Hex String
			if (fileShareInfo != null)
			{
				// Each length is the byte count of the hex value, half its character count; a port
				// of "8080" gives 8 hex characters and a length of 4.
				string tempHexValue = HEXUtils.stringToHex (fileShareInfo.mPort);
				commandBuilder.Append(HEXUtils.intToHex(CommandID.T_PORT) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				tempHexValue = HEXUtils.stringToHex (fileShareInfo.mIP);
				commandBuilder.Append(HEXUtils.intToHex(CommandID.T_IP) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				if (fileShareInfo.mUUID != null)
				{
					tempHexValue = HEXUtils.stringToHex (fileShareInfo.mUUID);
					commandBuilder.Append(HEXUtils.intToHex(CommandID.T_FILESHARE_SESSION_ID) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);
				}

				if (fileShareInfo.mKey != null)
				{
					tempHexValue = HEXUtils.stringToHex (fileShareInfo.mKey);
					// The key's length field is written with getTLVFormatLenght in TlvUtils' own
					// format, not with intToHex.
					commandBuilder.Append(HEXUtils.intToHex(CommandID.T_KEY) + TlvUtils.getTLVFormatLenght(tempHexValue.Length / 2) + tempHexValue);
				}
			}
			return HEXUtils.hexToBytes(commandBuilder.ToString());
		}

		/// <summary>
		/// Uses the same layout as packSetServerEnableRespond: the code comes first, and port, IP,
		/// version and the one-byte hotspot flag follow only when pingInfo is given.
		/// </summary>
		public byte[] packPingWifiRespond(int code, PingInfo pingInfo)
		{
			Log.d (TAG, "packPingWifiRespond");
			StringBuilder commandBuilder = new StringBuilder ("");
			//package operationTitle
			commandBuilder.Append(buildOperationTitle(CommandID.OPERATION_PING_SERVER_RESPOND));

			//package CODE
			commandBuilder.Append(HEXUtils.intToHex(CommandID.T_RESPOND_CODE) + HEXUtils.intToHex(4) + HEXUtils.int2Uint32Hex(code));

			//content Hex String
			if (pingInfo != null)
			{
				string tempHexValue = HEXUtils.stringToHex (pingInfo.mPort);
				commandBuilder.Append(HEXUtils.intToHex(CommandID.T_PORT) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				tempHexValue = HEXUtils.stringToHex (pingInfo.mIP);
				commandBuilder.Append(HEXUtils.intToHex(CommandID.T_IP) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				tempHexValue = HEXUtils.stringToHex (pingInfo.mVersion);
				commandBuilder.Append(HEXUtils.intToHex(CommandID.T_VERSION) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);
				commandBuilder.Append(HEXUtils.intToHex(CommandID.T_IS_HOTSPOT) + HEXUtils.intToHex(1));
				commandBuilder.Append (pingInfo.mIsHotSpot ? HEXUtils.intToHex (1) : HEXUtils.intToHex (0));
			}
			return HEXUtils.hexToBytes(commandBuilder.ToString());
		}

		public class PingWifiRespond
		{
			public bool mResult;
			public int mCode;
			public PingInfo mPingInfo;
		}

		public virtual PingWifiRespond unpackPingWifiRespond(byte[] buffer)
		{
			PingWifiRespond respond = new PingWifiRespond();

			string tempStr = getValue (HEXUtils.byteToHex (buffer));
			TLVFather tlvValue = tlvUtil.builderTlvList(tempStr);
			// mPingInfo is created before parsing, so it is non-null even when the frame held only
			// a code; missing fields stay null or false.
			respond.mPingInfo = new PingInfo(); 
			foreach(TLV itemTLV in tlvValue.tlvs)
			{
				int tempTag = HEXUtils.hexToInt(itemTLV.Tag);
				switch (tempTag)
				{
				case CommandID.T_RESPOND_CODE:
				{
					Log.d(TAG, "mCode = " + HEXUtils.hexToInt(itemTLV.Value));
					respond.mCode = HEXUtils.hexToInt(itemTLV.Value);
					// mResult is set only here, so it is true just when a code TLV equals
					// SUCESS_CODE_NUMBER_OK; without a code TLV, mCode stays 0 and mResult false.
					respond.mResult = (respond.mCode == CommandID.SUCESS_CODE_NUMBER_OK);
					break;
				}
				case CommandID.T_PORT:
					respond.mPingInfo.mPort = HEXUtils.hexToString(itemTLV.Value);
					break;
				case CommandID.T_IP:
					respond.mPingInfo.mIP = HEXUtils.hexToString(itemTLV.Value);
					break;
				case CommandID.T_VERSION:
					respond.mPingInfo.mVersion = HEXUtils.hexToString(itemTLV.Value);
					break;
				case CommandID.T_IS_HOTSPOT:
					respond.mPingInfo.mIsHotSpot = (HEXUtils.hexToInt(itemTLV.Value) == 1);
					break;
				default:
					break;
				}
			}
			return respond;
		}

		public class SetServerEnableRespond
		{
			public bool mResult;
			public int mCode;
			public FileShareInfo mFileShareInfo;
		}

		/// <summary>
		/// Parses replies to both enable and disable requests and does not check which operation
		/// the header names.
		/// </summary>
		public virtual SetServerEnableRespond unpackSetServerStateRespond(byte[] buffer)
		{
			SetServerEnableRespond respond = new SetServerEnableRespond();

			string tempStr = getValue (HEXUtils.byteToHex (buffer));
			Log.d(TAG, "Recieve SetFileShareServerEnableRespond, length = " + tempStr.Length);

			TLVFather tlvValue = tlvUtil.builderTlvList(tempStr);
			// As with pings, mFileShareInfo is always created, so a code-only failure reply yields
			// an info object whose fields are all null.
			respond.mFileShareInfo = new FileShareInfo();
			foreach(TLV itemTLV in tlvValue.tlvs)
			{
				int tempTag = HEXUtils.hexToInt(itemTLV.Tag);
				switch (tempTag)
				{
				case CommandID.T_RESPOND_CODE:
				{
					Log.d(TAG, "mCode = " + HEXUtils.hexToInt(itemTLV.Value));
					respond.mCode = HEXUtils.hexToInt(itemTLV.Value);
					respond.mResult = (respond.mCode == CommandID.SUCESS_CODE_NUMBER_OK);
					break;
				}
				case CommandID.T_PORT:
					respond.mFileShareInfo.mPort = HEXUtils.hexToString(itemTLV.Value);
					break;
				case CommandID.T_IP:
					respond.mFileShareInfo.mIP = HEXUtils.hexToString(itemTLV.Value);
					break;
				case CommandID.T_FILESHARE_SESSION_ID:
					respond.mFileShareInfo.mUUID = HEXUtils.hexToString(itemTLV.Value);
					break;
				case CommandID.T_KEY:
					respond.mFileShareInfo.mKey = HEXUtils.hexToString(itemTLV.Value);
					break;
				default:
					break;
				}
			}
			return respond;
		}
	}
}
