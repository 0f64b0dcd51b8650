using System.Text;
using com.galvorio.lynx.service.common;
using com.galvorio.lynx.util;

namespace com.galvorio.lynx.service.fileshare
{
	using Log = global::Util.Log.Log;

	public class HwFileShareCommandPackager : AbstractCommandPackager
	{

		private const string TAG = "LynxHwFileShareCommandPackager";

		private TlvUtils tlvUtil = new TlvUtils();

		protected internal override int ServiceType
		{
			get
			{
				return 102;
			}
		}

		public byte[] packSetServerEnable(bool enable, bool isEncrypt)
		{
			StringBuilder commandBuilder = new StringBuilder (buildOperationTitle (enable ? 1 : 2));
			commandBuilder.Append(HEXUtils.intToHex(6) + HEXUtils.intToHex(1));//加密标志
			commandBuilder.Append (isEncrypt ? HEXUtils.intToHex (1) : HEXUtils.intToHex (0));
			Log.d(TAG, "commandBuilder.toString() = " + commandBuilder.ToString());
			return HEXUtils.hexToBytes(commandBuilder.ToString());
		}

		public class SetServerEnableRequest
		{
			public bool mEncrypt;
		}

		public HwFileShareCommandPackager.SetServerEnableRequest unpackSetServerEnable(byte[] buffer)
		{
			HwFileShareCommandPackager.SetServerEnableRequest request = new HwFileShareCommandPackager.SetServerEnableRequest();
			string tempStr = getValue (HEXUtils.byteToHex (buffer));

			TLVFather tlvValue = tlvUtil.builderTlvList(tempStr);
			foreach(TLV itemTLV in tlvValue.tlvs)
			{
				int tempTag = HEXUtils.hexToInt(itemTLV.Tag);
				switch (tempTag)
				{
				case 6:
					request.mEncrypt = (1 == HEXUtils.hexToInt(itemTLV.Value));
					break;
				default:
					break;
				}
			}
			return request;
		}
		public byte[] packPingWifi()
		{
			return HEXUtils.hexToBytes(buildOperationTitle (5).ToString());
		}

		public virtual byte[] packSetServerEnableRespond(bool enable, int code, FileShareInfo fileShareInfo)
		{
			StringBuilder commandBuilder = new StringBuilder ("");
			//package operationTitle
			commandBuilder.Append(buildOperationTitle(enable ? 3 : 4));

			//package CODE
			commandBuilder.Append(HEXUtils.intToHex(127) + HEXUtils.intToHex(4) + HEXUtils.int2Uint32Hex(code));

			//content Hex String
			if (fileShareInfo != null)
			{
				string tempHexValue = HEXUtils.stringToHex (fileShareInfo.mPort);
				commandBuilder.Append(HEXUtils.intToHex(3) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				tempHexValue = HEXUtils.stringToHex (fileShareInfo.mIP);
				commandBuilder.Append(HEXUtils.intToHex(4) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				if (fileShareInfo.mUUID != null)
				{
					tempHexValue = HEXUtils.stringToHex (fileShareInfo.mUUID);
					commandBuilder.Append(HEXUtils.intToHex(5) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);
				}

				if (fileShareInfo.mKey != null)
				{
					tempHexValue = HEXUtils.stringToHex (fileShareInfo.mKey);
					commandBuilder.Append(HEXUtils.intToHex(9) + TlvUtils.getTLVFormatLenght(tempHexValue.Length / 2) + tempHexValue);
				}
			}
			return HEXUtils.hexToBytes(commandBuilder.ToString());
		}

		public byte[] packPingWifiRespond(int code, PingInfo pingInfo)
		{
			Log.d (TAG, "packPingWifiRespond");
			StringBuilder commandBuilder = new StringBuilder ("");
			//package operationTitle
			commandBuilder.Append(buildOperationTitle(6));

			//package CODE
			commandBuilder.Append(HEXUtils.intToHex(127) + HEXUtils.intToHex(4) + HEXUtils.int2Uint32Hex(code));

			//content Hex String
			if (pingInfo != null)
			{
				string tempHexValue = HEXUtils.stringToHex (pingInfo.mPort);
				commandBuilder.Append(HEXUtils.intToHex(3) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				tempHexValue = HEXUtils.stringToHex (pingInfo.mIP);
				commandBuilder.Append(HEXUtils.intToHex(4) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);

				tempHexValue = HEXUtils.stringToHex (pingInfo.mVersion);
				commandBuilder.Append(HEXUtils.intToHex(10) + HEXUtils.intToHex(tempHexValue.Length / 2) + tempHexValue);
				commandBuilder.Append(HEXUtils.intToHex(11) + HEXUtils.intToHex(1));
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

		public virtual HwFileShareCommandPackager.PingWifiRespond unpackPingWifiRespond(byte[] buffer)
		{
			HwFileShareCommandPackager.PingWifiRespond respond = new HwFileShareCommandPackager.PingWifiRespond();

			string tempStr = getValue (HEXUtils.byteToHex (buffer));
			TLVFather tlvValue = tlvUtil.builderTlvList(tempStr);
			respond.mPingInfo = new PingInfo(); 
			foreach(TLV itemTLV in tlvValue.tlvs)
			{
				int tempTag = HEXUtils.hexToInt(itemTLV.Tag);
				switch (tempTag)
				{
				case 127:
				{
					Log.d(TAG, "mCode = " + HEXUtils.hexToInt(itemTLV.Value));
					respond.mCode = HEXUtils.hexToInt(itemTLV.Value);
					respond.mResult = (respond.mCode == 100000);
					break;
				}
				case 3:
					respond.mPingInfo.mPort = HEXUtils.hexToString(itemTLV.Value);
					break;
				case 4:
					respond.mPingInfo.mIP = HEXUtils.hexToString(itemTLV.Value);
					break;
				case 10:
					respond.mPingInfo.mVersion = HEXUtils.hexToString(itemTLV.Value);
					break;
				case 11:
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

		public virtual HwFileShareCommandPackager.SetServerEnableRespond unpackSetServerStateRespond(byte[] buffer)
		{
			HwFileShareCommandPackager.SetServerEnableRespond respond = new HwFileShareCommandPackager.SetServerEnableRespond();

			string tempStr = getValue (HEXUtils.byteToHex (buffer));
			Log.d(TAG, "Recieve SetFileShareServerEnableRespond, length = " + tempStr.Length);

			TLVFather tlvValue = tlvUtil.builderTlvList(tempStr);
			respond.mFileShareInfo = new FileShareInfo();
			foreach(TLV itemTLV in tlvValue.tlvs)
			{
				int tempTag = HEXUtils.hexToInt(itemTLV.Tag);
				switch (tempTag)
				{
				case 127:
				{
					Log.d(TAG, "mCode = " + HEXUtils.hexToInt(itemTLV.Value));
					respond.mCode = HEXUtils.hexToInt(itemTLV.Value);
					respond.mResult = (respond.mCode == 100000);
					break;
				}
				case 3:
					respond.mFileShareInfo.mPort = HEXUtils.hexToString(itemTLV.Value);
					break;
				case 4:
					respond.mFileShareInfo.mIP = HEXUtils.hexToString(itemTLV.Value);
					break;
				case 5:
					respond.mFileShareInfo.mUUID = HEXUtils.hexToString(itemTLV.Value);
					break;
				case 9:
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
