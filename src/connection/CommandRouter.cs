/*
 * Single shared router that ties each device to its open channels and passes incoming data to
 * every registered receiver. addChannel stores a channel on the device by its type and starts or
 * reuses the receiver loop for it; that loop calls back into receive for data and into onClosed
 * when the link ends. Outgoing data goes through sendByBluetooth, which drops the device's
 * Bluetooth channel after a failed send. addChannel and sendByBluetooth are serialized on the
 * router instance, while the receiver list has its own lock.
 */
using System.Collections.Generic;
using com.galvorio.lynx.adapter.api;

namespace com.galvorio.lynx.connection
{
    using Log = Util.Log.Log;

    public class CommandRouter : IReceiverThreadCallback
    {
        /// <summary>
        /// Guarded by its own lock rather than the router lock, so registering a receiver does not
        /// wait on a send in progress.
        /// </summary>
        private IList<IDataReceiver> mReceivers;

        private static CommandRouter instance;

        public static CommandRouter Instance
        {

            get
            {
                if (instance == null)
                {
                    instance = new CommandRouter();
                }
                return instance;
            }

        }

        private const string TAG = "LynxCommandRouter";

        private CommandRouter()
        {
            mReceivers = new List<IDataReceiver>();
        }

        /// <summary>
        /// Returns the channel's send code, or -1 when the device has no Bluetooth channel. On a
        /// nonzero code the channel is closed and cleared; clearing it sets BtEnable false through
        /// HwDevice, which notifies the device manager and can drop the device from its list when
        /// Wi-Fi is also off.
        /// </summary>
        public virtual int sendByBluetooth(HwDevice remotDevice, byte[] buffer)
        {
            lock (this)
            {
                Log.d(TAG, "sendByBluetooth remotDevice = " + remotDevice.Name);
                ICommandChannel channelHandler = remotDevice.BluetoothChannel;
                //   channelHandler is null;
                if (channelHandler == null)
                {
                    Log.d(TAG, "sendByBluetooth channelHandler == null ");
                    return -1;
                }
                Log.d(TAG, "get channelHandler for device " + remotDevice.Name);
                int errorCode = channelHandler.send(buffer);
                if (errorCode == 0)
                {
                    Log.d(TAG, "send  SUCCESS to device" + remotDevice.Name);
                }
                else
                {
                    channelHandler.close();
                    remotDevice.BluetoothChannel = null;
                }
                return errorCode;
            }
        }

        /// <summary>
        /// Only Bluetooth is used for sending, whatever channels the device holds.
        /// </summary>
        public virtual int send(HwDevice remotDevice, byte[] buffer)
        {
            return sendByBluetooth(remotDevice, buffer);
        }

        public virtual void registerCommandReceiverObserver(IDataReceiver reciever)
        {
            lock (mReceivers)
            {
                mReceivers.Add(reciever);
            }
        }

        public virtual void unregisterCommandReceiverObserver(IDataReceiver reciever)
        {
            lock (mReceivers)
            {
                mReceivers.Remove(reciever);
            }
        }

        public virtual void addChannel(HwDevice remotDevice, ICommandChannel channelHandler)
        {
            lock (this)
            {
                Log.d(TAG, "sendByBluetooth remotDevice = " + remotDevice.Name);
                ICommandChannel oldChannel = null;

                // Any type other than the Bluetooth constant is stored as the Wi-Fi channel.
                if (channelHandler.getType() == HwLynxConstant.CHANNEL_TYPE_BLUETOOTH)
                {
                    oldChannel = remotDevice.BluetoothChannel;
                    remotDevice.BluetoothChannel = channelHandler;
                }
                else
                {
                    oldChannel = remotDevice.WifiChannel;
                    remotDevice.WifiChannel = channelHandler;
                }

                //if the device has more than one channel ,close the old one
                ReceiverThread.buildThread(remotDevice, channelHandler, this);
                // The old channel is closed only after the swap, so any onClosed call for it finds
                // the device holding the new channel and clears nothing.
                if (oldChannel != null)
                {
                    oldChannel.close();
                }
            }
        }

        /// <summary>
        /// Called from receiver tasks. Every registered receiver gets the same buffer, in
        /// registration order. They are taken from a copy of the list, so a receiver may
        /// register or unregister meanwhile.
        /// </summary>
        public virtual void receive(HwDevice remotDevice, int length, byte[] buffer)
        {
            List<IDataReceiver> receivers;
            lock (mReceivers)
            {
                receivers = new List<IDataReceiver>(mReceivers);
            }
            foreach (IDataReceiver commandReceiver in receivers)
            {
                commandReceiver.receive(remotDevice, length, buffer);
            }
        }

        /// <summary>
        /// Clears a device field only if it still holds this exact channel, so a replaced channel's
        /// late close never removes its successor. Clearing the Bluetooth field also updates
        /// BtEnable and notifies the device manager.
        /// </summary>
        public virtual void onClosed(HwDevice remotDevice, ICommandChannel receiver)
        {
            Log.d(TAG, "onClosed remotDevice = " + remotDevice.Name);
            if (receiver.getType() == HwLynxConstant.CHANNEL_TYPE_BLUETOOTH)
            {
                if (remotDevice.BluetoothChannel == receiver)
                {
                    remotDevice.BluetoothChannel = null;

                }
            }
            else if (remotDevice.WifiChannel == receiver)
            {
                remotDevice.WifiChannel = null;
            }
        }
    }
}
