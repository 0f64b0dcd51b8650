/*
 * Keeps the list of known devices and reports it to one listener. Devices are looked up or created
 * by Bluetooth MAC address, and each notification from a device re-adds it, drops it once both
 * Bluetooth and Wi-Fi are off, then passes the list on.
 */
using System.Collections.Generic;

namespace com.galvorio.lynx.connection
{
    using Log = Util.Log.Log;

    public class HwDeviceManager
    {
        private List<HwDevice> mDevices = new List<HwDevice>();

        private const string TAG = "LynxHwDeviceManager";

        private IHwDeviceListener mListener;
        /// <summary>
        /// Write-only; it must be set before any device notifies, because
        /// notifyDevicePopertyChanged calls the listener without a check.
        /// </summary>
        public virtual IHwDeviceListener DeviceListner
        {
            set
            {
                this.mListener = value;
            }
        }

        /// <summary>
        /// Get device by bluetooth
        /// </summary>
        /// <param name="name"></param>
        /// <param name="macBtAddress"></param>
        /// <returns></returns>
        public virtual HwDevice getDeviceByBluetooth(string name, string macBtAddress)
        {
            // Matches on BtMacAddr by ordinal string equality; name is used only when a new device
            // is created, and that device joins the list at once.
            foreach (HwDevice hwDevice in mDevices)
            {
                if (hwDevice.BtMacAddr.Equals(macBtAddress))
                {
                    return hwDevice;
                }
            }
            HwDevice device = new HwDevice(this);
            device.BtMacAddr = macBtAddress;
            device.Name = name;
            mDevices.Add(device);
            return device;
        }

        public virtual void removeDevice(HwDevice remotDevice)
        {
            if (mDevices.Contains(remotDevice))
            {
                mDevices.Remove(remotDevice);
            }
        }

        public virtual void notifyDevicePopertyChanged(HwDevice device)
        {
            Log.d(TAG, "get Notify for device " + device.Name);
            if (!mDevices.Contains(device))
            {
                mDevices.Add(device);
            }
            Log.d(TAG, "before remove mDevices.Count  =  " + mDevices.Count);
            if (!device.BtEnable && !device.WifiEnable)
            {
                mDevices.Remove(device);
                Log.d(TAG, "mDevices.Count  =  " + mDevices.Count);
            }
            // The listener receives the live list, not a copy.
            mListener.onDeviceListChanged(mDevices);
        }
    }
}
