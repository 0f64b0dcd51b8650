/*
 * Holds a file-share endpoint as strings: port and IP, optionally a UUID and key; the two-argument
 * constructor leaves UUID and key null.
 */
namespace com.galvorio.lynx.service.fileshare
{
	public class FileShareInfo
	{
		public string mPort {get;set;}
		public string mIP {get;set;}
		public string mUUID {get;set;}
		public string mKey {get;set;}
        public FileShareInfo(string port, string ip)
        {
            this.mPort = port;
            this.mIP = ip;
        }
        public FileShareInfo(string port, string ip, string UUID, string key)
        {
            this.mPort = port;
            this.mIP = ip;
            this.mUUID = UUID;
            this.mKey = key;
        }
        public FileShareInfo()
        {}
	}
}
