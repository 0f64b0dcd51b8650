/*
 * Device side of the hotspot service. receive decodes enable and disable requests from the
 * CommandRouter and hands them to an IHwHotsportHolder. notify takes an event type and code, packs
 * the matching reply or state-change packet and sends it back to the given device. Other request
 * types and unknown event types are ignored.
 */
namespace com.galvorio.lynx.service.hotsport
{
using System;

using com.galvorio.lynx.connection;
using com.galvorio.lynx.util;

using Util.Log;

	public class HwHotsportService : IDataReceiver
	{

		private const string TAG = "LynxHwHotsportServer";

		private HwHotsportCommandPackager mCommandPackager;
		private CommandRouter mCommandRouter;
		private IHwHotsportHolder mHolder;


		/// <summary>
		/// Registers with the CommandRouter singleton so incoming requests reach receive.
		/// </summary>
		public HwHotsportService(IHwHotsportHolder holder)
		{
			this.mCommandPackager = new HwHotsportCommandPackager();
			this.mCommandRouter = CommandRouter.Instance;
			this.mCommandRouter.registerCommandReceiverObserver(this);
			this.mHolder = holder;
		}


		public void receive(HwDevice remotDevice, int length, byte[] buffer)
		{
			Log.d(TAG,"receive");
			
			try
			{
				int operationType = mCommandPackager.getOperationType(buffer);

				switch (operationType)
				{
					case CommandID.OPERATION_SET_SERVER_ENABLE:
						mHolder.setEnabled(remotDevice, true);
						break;
	
					case CommandID.OPERATION_SET_SERVER_DISABLE:
						mHolder.setEnabled(remotDevice, false);
						break;
				}
			}
			catch (Exception e)
            { 
				Log.e(TAG, "receive invalid buffer " + buffer);
			}
		}

		public virtual void notify(HwDevice remotDevice, int eventType, int code)
		{
			Log.d(TAG,"notify");
			
			byte[] data = null;
			
			switch (eventType)
			{
				case HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_SUCCESSFULL:
					// Only a successful enable reply carries hotspot details, read from
					// mHolder.Info at the time notify runs.
					data = mCommandPackager.packSetServerStateRespond(true, CommandID.SUCESS_CODE_NUMBER_OK, mHolder.Info);
					Log.d(TAG, "package over ,setServerEnabled() ,data" + data);
					mCommandRouter.send(remotDevice, data);
					break;
				case HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_FAILED:
					// A failed enable still uses the enable reply id (enable = true) but sends
					// only the given code.
					data = mCommandPackager.packSetServerStateRespond(true, code, null);
					Log.d(TAG, "package over ,setServerEnabled() ,data" + data);
					mCommandRouter.send(remotDevice, data);
					break;
				case HwHotsportEventType.EVENT_TYPE_HOTSPORT_DISABLE_SUCCESSFULL:
					// Disable replies never include hotspot info, and success always reports
					// SUCESS_CODE_NUMBER_OK whatever the code argument is.
					data = mCommandPackager.packSetServerStateRespond(false, CommandID.SUCESS_CODE_NUMBER_OK, null);
					Log.d(TAG, "package over ,setServerEnabled() ,data" + data);
					mCommandRouter.send(remotDevice, data);
					break;
				case HwHotsportEventType.EVENT_TYPE_HOTSPORT_DISABLE_FAILED:
					data = mCommandPackager.packSetServerStateRespond(false, code, null);
					Log.d(TAG, "package over ,setServerEnabled() ,data" + data);
					mCommandRouter.send(remotDevice, data);
					break;
                case HwHotsportEventType.EVENT_TYPE_HOTSPORT_STATE_CHANGED:
                    data = mCommandPackager.packNotifyServerStateChanged(code);
                    Log.d(TAG, "package over ,setServerEnabled() ,data" + data);
                    // The router's send result is discarded, so notify cannot report a failed
                    // send.
                    mCommandRouter.send(remotDevice, data);
                    break;
				default:
					break;
			}
		}
	}
}
