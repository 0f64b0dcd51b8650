/*
 * Sends file-share commands to a remote device and reports the device's replies to an IHwNotifier.
 * HwFileShareCommandPackager encodes outgoing requests and hands them to the shared CommandRouter,
 * and the router's result code is returned unchanged. Incoming buffers reach receive because the
 * constructor registers the client with that router. receive reads the operation type, unpacks the
 * matching reply and maps its result flag to a success or failure event, attaching endpoint data,
 * ping data or the error code.
 */
namespace com.galvorio.lynx.service.fileshare
{
using System;
using com.galvorio.lynx;
using com.galvorio.lynx.connection;
using com.galvorio.lynx.service.common;
using com.galvorio.lynx.util;
using Util.Log;
	/// <summary>
	/// Desktop-side file-sharing client: sends enable/disable and ping requests and turns the
	/// device's replies into HwFileShareEventType notifications.
	/// </summary>
	public class HwFileShareClient : IDataReceiver
	{

		private const string TAG = "LynxHwFileShareClient";

		private HwFileShareCommandPackager mCommandPackager;
		private CommandRouter mCommandRouter;
		private IHwNotifier mFileShareObserver;


		/// <summary>
		/// Registers with the CommandRouter singleton so the router can call receive with incoming
		/// buffers.
		/// </summary>
		public HwFileShareClient(IHwNotifier observer)
		{
			this.mCommandPackager = new HwFileShareCommandPackager();
			this.mCommandRouter = CommandRouter.Instance;
			this.mCommandRouter.registerCommandReceiverObserver(this);
			this.mFileShareObserver = observer;
		}


		/// <summary>
		/// Encodes the enable or disable request together with the encryption flag. The returned
		/// int is CommandRouter.send's result, not the device's answer, which arrives later through
		/// receive.
		/// </summary>
		public int setServerEnabled(bool enabled,HwDevice remotDevice,bool isEncrypt)
		{
			byte[] data = mCommandPackager.packSetServerEnable(enabled,isEncrypt);
			Log.d(TAG, "package over ,setServerEnabled() ,data" + data);

			return mCommandRouter.send(remotDevice, data);
		}

		/// <summary>
		/// remotDevice.Name is read for logging first, so a null device throws here before anything
		/// is sent.
		/// </summary>
		public int pingWifi(HwDevice remotDevice)
		{
			Log.d(TAG, "pingWifi remotDevice = " + remotDevice.Name);
			byte[] data = mCommandPackager.packPingWifi();
			Log.d(TAG, "package over ,pingWifi " + data);

			return mCommandRouter.send(remotDevice, data);
		}

		public void receive(HwDevice remotDevice, int length, byte[] buffer)
		{
            try
            {
                // Operation types other than the three replies below fall through to default and
                // are ignored.
                int operationType = mCommandPackager.getOperationType(buffer);
                switch (operationType)
                {
                    case CommandID.OPERATION_SET_SERVER_ENABLE_RESPOND:
                       
                        HwFileShareCommandPackager.SetServerEnableRespond setServerEnableRespond_1 = this.mCommandPackager.unpackSetServerStateRespond(buffer);
                        Log.i(TAG, "OPERATION_SET_SERVER_ENABLE_RESPOND " + setServerEnableRespond_1.mFileShareInfo.mIP + setServerEnableRespond_1.mFileShareInfo.mPort);
                        // On success the observer gets the unpacked endpoint info and on failure
                        // only the numeric code, so observers must tell the payload types apart by
                        // event type.
                        if (setServerEnableRespond_1.mResult)
                        {
                            this.mFileShareObserver.onNotify(remotDevice, HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_SUCCESSFULL, setServerEnableRespond_1.mFileShareInfo);
                        }
                        else
                        {
                            this.mFileShareObserver.onNotify(remotDevice, HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_FAILED, setServerEnableRespond_1.mCode);
                        }
                        break;

                    case CommandID.OPERATION_SET_SERVER_DISABLE_RESPOND:
                        // Disable replies reuse the enable-reply unpacker and always carry the
                        // code, whether the result is success or failure.
                        HwFileShareCommandPackager.SetServerEnableRespond setServerEnableRespond_2 = this.mCommandPackager.unpackSetServerStateRespond(buffer);
                        this.mFileShareObserver.onNotify(remotDevice, setServerEnableRespond_2.mResult ? HwFileShareEventType.EVENT_TYPE_FILESHARE_DISABLE_SUCCESSFULL : HwFileShareEventType.EVENT_TYPE_FILESHARE_DISABLE_FAILED, setServerEnableRespond_2.mCode);
                        break;
                    case CommandID.OPERATION_PING_SERVER_RESPOND:
                        HwFileShareCommandPackager.PingWifiRespond pingWifiRespond = this.mCommandPackager.unpackPingWifiRespond(buffer);
                        if (pingWifiRespond.mResult)
                        {
                            this.mFileShareObserver.onNotify(remotDevice, HwFileShareEventType.EVENT_TYPE_PING_SUCCESSFUL, pingWifiRespond.mPingInfo);
                        }
                        else
                        {
                            this.mFileShareObserver.onNotify(remotDevice, HwFileShareEventType.EVENT_TYPE_PING__FAILED, pingWifiRespond.mCode);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                // Any exception while unpacking lands here and is only logged; the observer gets
                // no event for that buffer.
                Log.e(TAG, "receive invalid buffer " + buffer);
            }
		}
	}
}
