/*
 * Carries hotspot settings: SSID, password, hotspot IP and an integer mobile-data state; the full
 * constructor takes the state before the IP.
 */
namespace com.galvorio.lynx.service.hotsport
{
	public class HotsportInfo
	{
		public string mSSID {get;set;}
		public string mPassword {get;set;}
		public string mHotspotIp {get;set;}
		public int mMoblieDataState {get;set;}
		public HotsportInfo()
		{}
		public HotsportInfo(string ssid, string password, int moblieDataState, string ip)
		{
			this.mSSID = ssid;
			this.mPassword = password;
			this.mMoblieDataState = moblieDataState;
			this.mHotspotIp = ip;
		}
		
	}
}
