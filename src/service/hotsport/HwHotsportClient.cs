/*
 * Client side of the hotspot service: asks a remote device to turn its hotspot on or off and turns
 * the device's replies into HwHotsportEventType notifications for an IHwNotifier.
 * HwHotsportCommandPackager builds the requests, which are sent through the CommandRouter
 * singleton. The constructor registers this object with that router so replies reach receive.
 */
namespace com.galvorio.lynx.service.hotsport
{
    using System;
    using com.galvorio.lynx;
    using com.galvorio.lynx.connection;
    using com.galvorio.lynx.service.common;
    using com.galvorio.lynx.util;
    using Util.Log;

	public class HwHotsportClient : IDataReceiver
	{

		private const string TAG = "LynxHwHotsportClient";

		private HwHotsportCommandPackager mCommandPackager;
		private CommandRouter mCommandRouter;
		private IHwNotifier mObserver;


		public HwHotsportClient(IHwNotifier observer)
		{
			this.mCommandPackager = new HwHotsportCommandPackager();
			this.mCommandRouter = CommandRouter.Instance;
			this.mCommandRouter.registerCommandReceiverObserver(this);
			this.mObserver = observer;
		}


		/// <summary>
		/// The request is only the operation header for enable or disable; the returned int is the
		/// router's send result.
		/// </summary>
		public virtual int setServerEnabled(bool enabled,HwDevice remotDevice)
		{
			Log.d(TAG, "setServerEnabled enabled = " + enabled);
			byte[] data = mCommandPackager.packSetServerState(enabled);
			Log.d(TAG, "package over ,setServerEnabled() ,data" + data);
			return mCommandRouter.send(remotDevice, data);
		}

		public void receive(HwDevice remotDevice, int length, byte[] buffer)
		{
			// This log line runs before the try block, so a null remotDevice throws to the caller
			// instead of being caught.
			Log.d(TAG,"HwHotsportClient receive remotDeviceName = " + remotDevice.Name);
            try
            {
                int operationType = this.mCommandPackager.getOperationType(buffer);
                switch (operationType)
                {
                    case CommandID.OPERATION_SET_SERVER_ENABLE_RESPOND:
                        // A successful enable reply carries the HotsportInfo rebuilt from the
                        // SSID, password, mobile-data and IP fields; a failed one passes only the
                        // code.
                        HwHotsportCommandPackager.SetServerStateRespond setServerEnableRespond_1 = this.mCommandPackager.unpackSetServerStateRespond(buffer);
                        if (setServerEnableRespond_1.mResult)
                        {
                            this.mObserver.onNotify(remotDevice,HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_SUCCESSFULL, setServerEnableRespond_1.mHotsportInfo);
                        }
                        else
                        {
                            this.mObserver.onNotify(remotDevice, HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_FAILED, setServerEnableRespond_1.mCode);
                        }
                        break;

                    case CommandID.OPERATION_SET_SERVER_DISABLE_RESPOND:
                        HwHotsportCommandPackager.SetServerStateRespond setServerEnableRespond_2 = this.mCommandPackager.unpackSetServerStateRespond(buffer);
                        // Both disable outcomes pass the code; only the event type differs.
                        if (setServerEnableRespond_2.mResult)
                        {
                            this.mObserver.onNotify(remotDevice, HwHotsportEventType.EVENT_TYPE_HOTSPORT_DISABLE_SUCCESSFULL, setServerEnableRespond_2.mCode);
                        }
                        else
                        {
                            this.mObserver.onNotify(remotDevice, HwHotsportEventType.EVENT_TYPE_HOTSPORT_DISABLE_FAILED, setServerEnableRespond_2.mCode);
                        }
                        break;
                    case CommandID.OPERATION_SERVER_STATE_CHANGED:
                        // State-change notices carry just a code, which is 0 when the packet has
                        // no respond-code field.
                        int code = this.mCommandPackager.unpackNotifyServerStateChanged(buffer);
                        this.mObserver.onNotify(remotDevice, HwHotsportEventType.EVENT_TYPE_HOTSPORT_STATE_CHANGED, code);

                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Buffers that make unpacking throw are logged and produce no notification.
                Log.e(TAG, "receive invalid buffer " + buffer);
            }
		}
	}
}
