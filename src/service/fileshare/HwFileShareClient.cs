namespace com.galvorio.lynx.service.fileshare
{
using System;
using com.galvorio.lynx;
using com.galvorio.lynx.connection;
using com.galvorio.lynx.service.common;
using Util.Log;
	/// <summary>
	/// Desktop-side file-sharing client. Observer event numbers here are literal: 1/2 for enable
	/// success/failure, 3/4 for disable, 5/6 for the Wi-Fi ping.
	/// </summary>
	public class HwFileShareClient : IDataReceiver
	{

		private const string TAG = "LynxHwFileShareClient";

		private HwFileShareCommandPackager mCommandPackager;
		private CommandRouter mCommandRouter;
		private IHwNotifier mFileShareObserver;


		public HwFileShareClient(IHwNotifier observer)
		{
			this.mCommandPackager = new HwFileShareCommandPackager();
			this.mCommandRouter = CommandRouter.Instance;
			this.mCommandRouter.registerCommandReceiverObserver(this);
			this.mFileShareObserver = observer;
		}


		/// <summary>
		/// isEncrypt is passed into the enable request packet; the reply arrives later in receive.
		/// </summary>
		public int setServerEnabled(bool enabled,HwDevice remotDevice,bool isEncrypt)
		{
			byte[] data = mCommandPackager.packSetServerEnable(enabled,isEncrypt);
			Log.d(TAG, "package over ,setServerEnabled() ,data" + data);

			return mCommandRouter.send(remotDevice, data);
		}

		/// <summary>
		/// Asks the device to check Wi-Fi reachability; the result comes back as operation 6.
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
                int operationType = mCommandPackager.getOperationType(buffer);
                switch (operationType)
                {
                    case 3:
                       
                        HwFileShareCommandPackager.SetServerEnableRespond setServerEnableRespond_1 = this.mCommandPackager.unpackSetServerStateRespond(buffer);
                        // This log reads mFileShareInfo before checking mResult, so a null info on
                        // failure throws and is caught below, and the failure notification is
                        // skipped.
                        Log.i(TAG, "OPERATION_SET_SERVER_ENABLE_RESPOND " + setServerEnableRespond_1.mFileShareInfo.mIP + setServerEnableRespond_1.mFileShareInfo.mPort);
                        if (setServerEnableRespond_1.mResult)
                        {
                            this.mFileShareObserver.onNotify(remotDevice, 1, setServerEnableRespond_1.mFileShareInfo);
                        }
                        else
                        {
                            this.mFileShareObserver.onNotify(remotDevice, 2, setServerEnableRespond_1.mCode);
                        }
                        break;

                    case 4:
                        HwFileShareCommandPackager.SetServerEnableRespond setServerEnableRespond_2 = this.mCommandPackager.unpackSetServerStateRespond(buffer);
                        // Disable replies report only the result code, with no server details.
                        this.mFileShareObserver.onNotify(remotDevice, setServerEnableRespond_2.mResult ? 3 : 4, setServerEnableRespond_2.mCode);
                        break;
                    case 6:
                        HwFileShareCommandPackager.PingWifiRespond pingWifiRespond = this.mCommandPackager.unpackPingWifiRespond(buffer);
                        if (pingWifiRespond.mResult)
                        {
                            this.mFileShareObserver.onNotify(remotDevice, 5, pingWifiRespond.mPingInfo);
                        }
                        else
                        {
                            this.mFileShareObserver.onNotify(remotDevice, 6, pingWifiRespond.mCode);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                Log.e(TAG, "receive invalid buffer " + buffer);
            }
		}
	}
}
