/*
 * Callback taking a device, an integer event type and an untyped payload.
 */
using com.galvorio.lynx.connection;
namespace com.galvorio.lynx.service.common
{
    public interface IHwNotifier
    {
        void onNotify(HwDevice device, int eventType, object obj);

    }
}
