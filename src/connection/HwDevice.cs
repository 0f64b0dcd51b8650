/*
 * Per-device record of addresses, flags and the current Bluetooth and Wi-Fi channels. Only the
 * Bluetooth side reports changes: assigning BluetoothChannel derives BtEnable, and a real change
 * of BtEnable calls back into the owning HwDeviceManager, which updates its list and informs its
 * listener.
 */
namespace com.galvorio.lynx.connection
{

    using ICommandChannel = com.galvorio.lynx.adapter.api.ICommandChannel;

    public class HwDevice
    {
        /// <summary>
        /// The manager must not be null, since the first BtEnable change calls it.
        /// </summary>
        public HwDevice(HwDeviceManager manager)
        {
            mIsWifiEnable = false;
            mIsBtEnable = false;
            mManager = manager;
        }

        private string mName;

        private string mBtMacAddr;

        private string mWifiMacAddr;

        private string mIpAddr;

        private bool mIsWifiEnable;

        private bool mIsBtEnable;

        private int mServerActions;

        private ICommandChannel mBluetoothChannel;

        private ICommandChannel mWifiChannel;

        private HwDeviceManager mManager;

        public virtual string Name
        {
            get
            {
                return mName;
            }
            set
            {
                this.mName = value;
            }
        }

        public virtual string BtMacAddr
        {
            get
            {
                return mBtMacAddr;
            }
            set
            {
                this.mBtMacAddr = value;
            }
        }

        public virtual string WifiMacAddr
        {
            get
            {
                return mWifiMacAddr;
            }
            set
            {
                this.mWifiMacAddr = value;
            }
        }

        public virtual string IpAddr
        {
            get
            {
                return mIpAddr;
            }
            set
            {
                this.mIpAddr = value;
            }
        }

        public virtual bool WifiEnable
        {
            get
            {
                return mIsWifiEnable;
            }
            set
            {
                this.mIsWifiEnable = value;
            }
        }

        public virtual bool BtEnable
        {
            get
            {
                return mIsBtEnable;
            }
            set
            {
                // Equal values are ignored, so swapping one channel for another does not notify
                // again. Example: with BtEnable false, setting the channel to X makes the flag
                // true and the manager adds the device; setting it to null makes the flag false
                // and the manager removes the device unless WifiEnable is true.
                if (this.mIsBtEnable != value)
                {
                    this.mIsBtEnable = value;
                    mManager.notifyDevicePopertyChanged(this);
                }
            }
        }

        public virtual int ServerActions
        {
            get
            {
                return mServerActions;
            }
            set
            {
                this.mServerActions = value;
            }
        }

        public virtual ICommandChannel BluetoothChannel
        {
            get
            {
                return mBluetoothChannel;
            }
            set
            {
                this.mBluetoothChannel = value;
                BtEnable = (mBluetoothChannel != null);
            }
        }

        public virtual ICommandChannel WifiChannel
        {
            get
            {
                return mWifiChannel;
            }
            // Unlike BluetoothChannel, this neither changes WifiEnable nor notifies the manager.
            set
            {
                this.mWifiChannel = value;
            }
        }
    }
}
