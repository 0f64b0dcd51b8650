/*
 * Serves file-share requests from remote devices over the shared CommandRouter. receive decodes an
 * incoming frame and hands it to the holder. The holder later reports the outcome through notify
 * with an event type, and notify packs the matching reply and sends it back to the same device.
 * The holder must be set before frames are handled, because both paths call it.
 */
using com.galvorio.lynx.connection;
using com.galvorio.lynx.util;

namespace com.galvorio.lynx.service.fileshare
{
	using Log = global::Util.Log.Log;

	public class HwFileShareService : IDataReceiver
	{

		private const string TAG = "LynxHwFileShareService";
		private HwFileShareCommandPackager mCommandPackager;

		private CommandRouter mCommandRouter;

		private IHwFileShareHolder mHolder;

		public HwFileShareService(IHwFileShareHolder holder)
		{
			this.mCommandPackager = new HwFileShareCommandPackager();
			this.mCommandRouter = CommandRouter.Instance;
			// The service registers itself with the router singleton at construction, before the
			// holder field is assigned on the next line.
			this.mCommandRouter.registerCommandReceiverObserver(this);
			this.mHolder = holder;
		}

		public virtual IHwFileShareHolder ServerHolder
		{
			set
			{
				this.mHolder = value;
			}
		}

		public void receive(HwDevice remotDevice, int length, byte[] buffer)
		{
			try
			{
				// Frames for other services give 0 and fall to the default case, which does
				// nothing.
				int operationType = this.mCommandPackager.getOperationType(buffer);

				switch (operationType)
				{
				case CommandID.OPERATION_SET_SERVER_ENABLE:
					HwFileShareCommandPackager.SetServerEnableRequest request = this.mCommandPackager.unpackSetServerEnable(buffer);
					this.mHolder.setEnabled(remotDevice, true, request.mEncrypt);
					break;
				case CommandID.OPERATION_SET_SERVER_DISABLE:
					// Disable requests carry no TLVs, so the encryption flag is passed as false.
					this.mHolder.setEnabled (remotDevice, false, false);
					break;
				case CommandID.OPERATION_PING_SERVER:
					this.mHolder.pingWifi (remotDevice);
					break;
				default:
					break;
				}
			}
			catch (System.Exception)
			{
				// Any exception from decoding or from the holder is logged and dropped, and no
				// reply is sent.
				Log.e(TAG, "receive invalid buffer " + buffer);
			}
		}

		/// <summary>
		/// isEncrypt matters only for a successful enable, where it is passed to the holder to get
		/// the share details. Event types outside 1 to 6 send nothing.
		/// </summary>
		public virtual void notify (HwDevice remotDevice, int eventType, int code, bool isEncrypt)
		{
			Log.d (TAG, "eventType = " + eventType);
			switch (eventType)
			{
			case HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_SUCCESSFULL:
				byte[] resultBuffer = this.mCommandPackager.packSetServerEnableRespond(true, CommandID.SUCESS_CODE_NUMBER_OK, this.mHolder.getFileShareInfo(isEncrypt));
				Log.d(TAG, "package over ,setServerEnabled() ,data" + resultBuffer);
				mCommandRouter.send(remotDevice, resultBuffer);
				break;
			case HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_FAILED:
				// A failed enable still replies with the enable-respond operation, carrying the
				// failure code and no share details.
				byte[] resultBuffer2 = this.mCommandPackager.packSetServerEnableRespond(true, code, null);
				Log.d(TAG, "package over ,setServerEnabled() ,data" + resultBuffer2);
				mCommandRouter.send(remotDevice, resultBuffer2);
				break;
			case HwFileShareEventType.EVENT_TYPE_FILESHARE_DISABLE_SUCCESSFULL:
				byte[] resultBuffer3 = this.mCommandPackager.packSetServerEnableRespond(false, CommandID.SUCESS_CODE_NUMBER_OK, null);
				Log.d(TAG, "package over ,setServerEnabled() ,data" + resultBuffer3);
				mCommandRouter.send(remotDevice, resultBuffer3);
				break;
			case HwFileShareEventType.EVENT_TYPE_FILESHARE_DISABLE_FAILED:
				byte[] resultBuffer4 = this.mCommandPackager.packSetServerEnableRespond(false, code, null);
				Log.d(TAG, "package over ,setServerEnabled() ,data" + resultBuffer4);
				mCommandRouter.send(remotDevice, resultBuffer4);
				break;
			case HwFileShareEventType.EVENT_TYPE_PING_SUCCESSFUL:
				byte[] resultBuffer5 = this.mCommandPackager.packPingWifiRespond(CommandID.SUCESS_CODE_NUMBER_OK, this.mHolder.getPingInfo()); 
				Log.d(TAG, "package over ,ping wifi successful" + resultBuffer5);
				mCommandRouter.send(remotDevice, resultBuffer5);
				break;
			case HwFileShareEventType.EVENT_TYPE_PING__FAILED:
				// A failed ping replies with the code TLV only.
				byte[] resultBuffer6 = this.mCommandPackager.packPingWifiRespond(code, null);
				mCommandRouter.send(remotDevice, resultBuffer6);
				break;
			}
		}
	}
}
