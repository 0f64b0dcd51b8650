/*
 * Enables or disables this feature per remote device and exposes its HotsportInfo.
 */
using com.galvorio.lynx.connection;

namespace com.galvorio.lynx.service.hotsport
{
    public interface IHwHotsportHolder
    {
        void setEnabled(HwDevice remotDevice, bool isEnabled);

        HotsportInfo Info {get;}
    }
}
