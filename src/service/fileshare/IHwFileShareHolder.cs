/*
 * Per-device file-share switch with an encryption flag, plus share info, a Wi-Fi ping call and
 * ping info.
 */
using com.galvorio.lynx.connection;

namespace com.galvorio.lynx.service.fileshare

{
    public interface IHwFileShareHolder
    {
        void setEnabled(HwDevice remotDevice, bool isEnabled, bool isEncrypt);

        FileShareInfo getFileShareInfo(bool isEncrypt);

        void pingWifi(HwDevice remotDevice);

        PingInfo getPingInfo();
    }
}
