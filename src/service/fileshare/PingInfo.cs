/*
 * Carries a file-share server's port, IP, version text and hotspot flag, as packed and parsed in
 * ping replies.
 */
namespace com.galvorio.lynx.service.fileshare
{

	public class PingInfo
	{
		public string mPort {
			get;
			set;
		}
		public string mIP {
			get;
			set;
		}
		public string mVersion {
			get;
			set;
		}
		public bool mIsHotSpot {
			get;
			set;
		}

		public PingInfo(string port, string ip, string version, bool isHotSpot)
		{
			this.mPort = port;
			this.mIP = ip;
			this.mVersion = version;
			this.mIsHotSpot = isHotSpot;
		}

		/// <summary>
		/// Leaves the strings null and the flag false until unpackPingWifiRespond fills them.
		/// </summary>
		public PingInfo()
		{
		}
	}
}
