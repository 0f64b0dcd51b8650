/*
 * Entry point that wires a device manager, the shared router, the adapter factory and a security
 * handler around one listener. Outgoing links come from connectBluetooth and incoming ones from
 * the accepter's observer; both wrap the raw channel in BluetoothDataWrapperChannel and pass it to
 * verifyChannel. A verified channel is handed to the router, which starts its receiver loop; a
 * rejected one is closed and its device removed. The platform connector and accepter must be
 * registered with the factory before connecting or listening.
 */
namespace com.galvorio.lynx.connection
{
    using ICommandChannel = com.galvorio.lynx.adapter.api.ICommandChannel;
    using BluetoothDataWrapperChannel = com.galvorio.lynx.wrapper.BluetoothDataWrapperChannel;
    using IBluetoothAccepter = com.galvorio.lynx.adapter.api.IBluetoothAccepter;
    using IReceiverObserver = com.galvorio.lynx.adapter.api.IReceiverObserver;
    using HwLynxPlatformAdapterFactory = com.galvorio.lynx.adapter.api.HwLynxPlatformAdapterFactory;
    using IHwSecurityListener = com.galvorio.lynx.security.IHwSecurityListener;
    using HwSecurityHandler = com.galvorio.lynx.security.HwSecurityHandler;
    using Log = Util.Log.Log;

    public class HwLynxStack
    {

        private CommandRouter mCommandRouter;

        private IBluetoothAccepter mBuilder;

        private const string TAG = "LynxHwLynxStack";

        private HwDeviceManager mDeviceManager;

        private HwLynxPlatformAdapterFactory mChannelFactory;


        private HwSecurityHandler mSecurityHandler;


        /// <summary>
        /// The same listener object serves the manager and, through its IHwSecurityListener base,
        /// the security handler.
        /// </summary>
        public HwLynxStack(IHwDeviceListener listner)
        {
            mDeviceManager = new HwDeviceManager();
            //set Device listener to manager
            mDeviceManager.DeviceListner = listner;

            mCommandRouter = CommandRouter.Instance;

            mChannelFactory = HwLynxPlatformAdapterFactory.getInstance();

            mSecurityHandler = new HwSecurityHandler();
            mSecurityHandler.HwSecurityListener = listner;
        }


        public virtual void startBluetoothListen()
        {
            Log.d(TAG, "startBluetoothListen");
            // Read from the factory at call time; the observer is registered before start so it is
            // in place for the first accepted connection.
            mBuilder = HwLynxPlatformAdapterFactory.getInstance().getCommandReceiverAccepter();
            mBuilder.registerReceiverObserver(new ReceiverObserver(this));
            mBuilder.start();
        }

        private class ReceiverObserver : IReceiverObserver
        {
            private readonly HwLynxStack outerInstance;

            public ReceiverObserver(HwLynxStack outerInstance)
            {
                this.outerInstance = outerInstance;
            }

            public virtual void onReceiverConnected(ICommandChannel channelHandler)
            {
                Log.d(TAG, "addCommandReceiverImp  :" + channelHandler.getName());
                // Accepted channels are verified with isInitiator false, outgoing ones with true.
                channelHandler = new BluetoothDataWrapperChannel(channelHandler);
                outerInstance.verifyChannel(channelHandler, false);

            }
        }

        /// <summary>
        /// Needs startBluetoothListen to have run first, since mBuilder is set only there.
        /// </summary>
        public virtual void stopBluetoothListen()
        {
            mBuilder.stop();
        }

        /// <summary>
        /// Start bluetooth connection to remote.
        /// </summary>
        /// <param name="deviceKey"></param>
        /// <returns></returns>
        public virtual int connectBluetooth(string deviceKey)
        {
            // Returns -1 when the connector yields no channel, otherwise the verification code,
            // where SUCCESS means the channel is now routed.
            Log.d(TAG, "build connect");
            ICommandChannel channelHandler = mChannelFactory.getCommandSenderConnector().connect(deviceKey);

            if (channelHandler == null)
            {
                Log.d(TAG, "connect failed");
                return -1;
            }

            Log.d(TAG, "connect success and add wrapper");
            channelHandler = new BluetoothDataWrapperChannel(channelHandler);
            return verifyChannel(channelHandler, true);
        }

        /// <summary>
        /// close the bluetooth connection to remote;
        /// </summary>
        /// <param name="device"></param>
        public virtual void disconnectBluetooth(HwDevice device)
        {
            // Only closes the channel; the device's fields are left for CommandRouter's onClosed
            // or a failed send to clear.
            Log.d(TAG, "build disconnect device = " + device.Name);
            if (device.BluetoothChannel != null)
                device.BluetoothChannel.close();
            else
            {
                Log.d(TAG, "build disconnect but device channel = null,so force notifyDevicePopertyChanged! ");
            }
        }
        /// <summary>
        /// VERIFY CHANNEL
        /// </summary>
        /// <param name="channelHandler"></param>
        /// <param name="isInitiator"></param>
        /// <returns></returns>
        private int verifyChannel(ICommandChannel channelHandler, bool isInitiator)
        {
            // Lookup by MAC creates and lists an unknown device, so the failure branch removes it
            // again; an already known device is removed too.
            HwDevice device = mDeviceManager.getDeviceByBluetooth(channelHandler.getName(), channelHandler.getMacString());
            int verifyCode = mSecurityHandler.verifyChannel(channelHandler, device, isInitiator);
            Log.d(TAG, "verifyChannel = " + verifyCode);
            if (verifyCode != HwLynxConstant.SUCCESS)
            {
                Log.d(TAG, "verify fail disconnect bluetooth!");
                channelHandler.close();
                mDeviceManager.removeDevice(device);
            }
            else
            {
                Log.d(TAG, "verifyChannel  addChannel = " + channelHandler.getName());
                // addChannel stores the channel, starts its receiver loop and closes any channel
                // of the same type it replaces.
                mCommandRouter.addChannel(device, channelHandler);
            }
            return verifyCode;
        }
    }
}
