/*
 * Drives the hotspot and file-share clients and services end to end through the shared
 * CommandRouter, using two devices made from a connected channel pair. The test class plays three
 * roles. It queues every client notification, and it serves as both the hotspot and the file-share
 * holder that the services consult, answering with fixed info and with the code in mCode. A client
 * call crosses the channels to the service, which asks this holder. The holder calls the service's
 * notify, and the event comes back to onNotify, where next takes it and checks its type and
 * device. xUnit builds a fresh instance, and so fresh channels, for each test and disposes it
 * afterwards.
 */
using System;
using System.Collections.Concurrent;
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.connection;
using com.galvorio.lynx.service.common;
using com.galvorio.lynx.service.fileshare;
using com.galvorio.lynx.service.hotsport;
using com.galvorio.lynx.util;
using com.galvorio.lynx.wrapper;
using Xunit;

namespace com.galvorio.lynx.tests
{
    /// <summary>
    /// Clients and services on the shared CommandRouter, as two devices joined by a pair of
    /// stand-in channels, each wrapped as HwLynxStack wraps it.
    /// </summary>
    public class ServiceTests : IDisposable, IHwNotifier, IHwHotsportHolder, IHwFileShareHolder
    {
        /// <summary>
        /// The failure paths only check that this code arrives unchanged.
        /// </summary>
        private const int CODE_BUSY = CommandID.ERROR_CODE_NUMBER_SYSTEM_BUSY;

        /// <summary>
        /// Built from the connecting end; the clients address it as the device whose service
        /// answers.
        /// </summary>
        private HwDevice mServiceDevice;

        private HwDevice mClientDevice;

        private HwHotsportClient mHotspotClient;

        private HwHotsportService mHotspotService;

        private HwFileShareClient mFileShareClient;

        private HwFileShareService mFileShareService;

        /// <summary>
        /// Each entry holds event type, payload and device, in the order next reads them.
        /// </summary>
        private BlockingCollection<object[]> mEvents = new BlockingCollection<object[]>();

        /// <summary>
        /// The holders answer with this code; 0 answers success.
        /// </summary>
        private int mCode;

        public ServiceTests()
        {
            // Each end gets its own device, and its channel is wrapped and registered with the
            // router under that device.
            ICommandChannel[] pair = Peer.channelPair();
            HwDeviceManager manager = new HwDeviceManager();
            manager.DeviceListner = new DeviceList();
            mServiceDevice = manager.getDeviceByBluetooth(pair[0].getName(), pair[0].getMacString());
            mClientDevice = manager.getDeviceByBluetooth(pair[1].getName(), pair[1].getMacString());
            // The router is a process-wide singleton, so anything attached to it outlives this
            // instance unless removed in Dispose.
            CommandRouter.Instance.addChannel(mServiceDevice, new BluetoothDataWrapperChannel(pair[0]));
            CommandRouter.Instance.addChannel(mClientDevice, new BluetoothDataWrapperChannel(pair[1]));
            mHotspotClient = new HwHotsportClient(this);
            mHotspotService = new HwHotsportService(this);
            mFileShareClient = new HwFileShareClient(this);
            mFileShareService = new HwFileShareService(this);
        }

        public void Dispose()
        {
            // Removes all four observers from the shared router, so objects from earlier tests
            // cannot answer or report in later ones; then closes the service device's channel.
            CommandRouter router = CommandRouter.Instance;
            router.unregisterCommandReceiverObserver(mHotspotClient);
            router.unregisterCommandReceiverObserver(mHotspotService);
            router.unregisterCommandReceiverObserver(mFileShareClient);
            router.unregisterCommandReceiverObserver(mFileShareService);
            mServiceDevice.BluetoothChannel.close();
        }

        [Fact]
        public void hotspotOnBringsTheHolderInfoAndOffSucceeds()
        {
            // The call itself returns 0; the outcome arrives later as an event taken by next.
            Assert.Equal(0, mHotspotClient.setServerEnabled(true, mServiceDevice));
            HotsportInfo info = (HotsportInfo)next(HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_SUCCESSFULL);
            // These are the values IHwHotsportHolder.Info returns, so they crossed the channels
            // intact.
            Assert.Equal(new object[] { "LynxNet", "secret", 1, "127.0.0.1" },
                new object[] { info.mSSID, info.mPassword, info.mMoblieDataState, info.mHotspotIp });

            mHotspotClient.setServerEnabled(false, mServiceDevice);
            // For a disable, the event payload is the success code rather than an info object.
            Assert.Equal(CommandID.SUCESS_CODE_NUMBER_OK, next(HwHotsportEventType.EVENT_TYPE_HOTSPORT_DISABLE_SUCCESSFULL));
        }

        [Fact]
        public void hotspotFailureAndStateChangeBringTheirCodes()
        {
            // With mCode nonzero, setEnabled picks ENABLE_FAILED and passes the code on, so the
            // client sees CODE_BUSY as the payload.
            mCode = CODE_BUSY;
            mHotspotClient.setServerEnabled(true, mServiceDevice);
            Assert.Equal(CODE_BUSY, next(HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_FAILED));

            // Calls the service directly, with no client request, addressing the client device.
            // The event must still arrive reported against the service device.
            mHotspotService.notify(mClientDevice, HwHotsportEventType.EVENT_TYPE_HOTSPORT_STATE_CHANGED, CODE_BUSY);
            Assert.Equal(CODE_BUSY, next(HwHotsportEventType.EVENT_TYPE_HOTSPORT_STATE_CHANGED));
        }

        [Fact]
        public void fileShareOnWithEncryptionBringsAddressPortAndKeyAndOffSucceeds()
        {
            Assert.Equal(0, mFileShareClient.setServerEnabled(true, mServiceDevice, true));
            FileShareInfo info = (FileShareInfo)next(HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_SUCCESSFULL);
            // getFileShareInfo returns the key only when isEncrypt is true, so its arrival shows
            // that the flag reached the holder.
            Assert.Equal(new[] { "127.0.0.1", "8900", "encrypted-key" }, new[] { info.mIP, info.mPort, info.mKey });

            mFileShareClient.setServerEnabled(false, mServiceDevice, false);
            Assert.Equal(CommandID.SUCESS_CODE_NUMBER_OK, next(HwFileShareEventType.EVENT_TYPE_FILESHARE_DISABLE_SUCCESSFULL));
        }

        [Fact]
        public void fileShareFailureBringsItsCode()
        {
            mCode = CODE_BUSY;
            mFileShareClient.setServerEnabled(true, mServiceDevice, false);
            Assert.Equal(CODE_BUSY, next(HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_FAILED));
        }

        [Fact]
        public void pingBringsTheHolderPingInfo()
        {
            // Like setServerEnabled, the call returns 0 at once; the PingInfo comes from
            // getPingInfo.
            Assert.Equal(0, mFileShareClient.pingWifi(mServiceDevice));
            PingInfo info = (PingInfo)next(HwFileShareEventType.EVENT_TYPE_PING_SUCCESSFUL);
            Assert.Equal(new object[] { "8900", "127.0.0.1", "1.0", true },
                new object[] { info.mPort, info.mIP, info.mVersion, info.mIsHotSpot });
        }

        [Fact]
        public void pingFailureBringsItsCode()
        {
            mCode = CODE_BUSY;
            mFileShareClient.pingWifi(mServiceDevice);
            Assert.Equal(CODE_BUSY, next(HwFileShareEventType.EVENT_TYPE_PING__FAILED));
        }

        private object next(int eventType)
        {
            object[] received;
            // Waits up to 10 seconds, then fails with "no event".
            Assert.True(mEvents.TryTake(out received, 10000), "no event");
            Assert.Equal(eventType, received[0]);
            // Same rather than Equal: the reported device must be the very object created in the
            // constructor.
            Assert.Same(mServiceDevice, received[2]);
            return received[1];
        }

        void IHwNotifier.onNotify(HwDevice device, int eventType, object obj)
        {
            // Stored in the order next unpacks: type, payload, device.
            mEvents.Add(new object[] { eventType, obj, device });
        }

        HotsportInfo IHwHotsportHolder.Info
        {
            get
            {
                return new HotsportInfo("LynxNet", "secret", 1, "127.0.0.1");
            }
        }

        void IHwHotsportHolder.setEnabled(HwDevice remotDevice, bool isEnabled)
        {
            // Disabling always reports success, whatever mCode holds; enabling reports success
            // only when mCode is 0, and failure otherwise.
            int eventType = !isEnabled ? HwHotsportEventType.EVENT_TYPE_HOTSPORT_DISABLE_SUCCESSFULL
                : mCode == 0 ? HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_SUCCESSFULL
                : HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_FAILED;
            mHotspotService.notify(remotDevice, eventType, mCode);
        }

        void IHwFileShareHolder.setEnabled(HwDevice remotDevice, bool isEnabled, bool isEncrypt)
        {
            int eventType = !isEnabled ? HwFileShareEventType.EVENT_TYPE_FILESHARE_DISABLE_SUCCESSFULL
                : mCode == 0 ? HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_SUCCESSFULL
                : HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_FAILED;
            // Passes the encryption flag on to notify along with the chosen event and code.
            mFileShareService.notify(remotDevice, eventType, mCode, isEncrypt);
        }

        FileShareInfo IHwFileShareHolder.getFileShareInfo(bool isEncrypt)
        {
            // The key is set only when encryption was asked for.
            return new FileShareInfo("8900", "127.0.0.1", null, isEncrypt ? "encrypted-key" : null);
        }

        void IHwFileShareHolder.pingWifi(HwDevice remotDevice)
        {
            // A ping never asks for encryption, so false is passed; mCode alone picks success or
            // failure.
            mFileShareService.notify(remotDevice, mCode == 0 ? HwFileShareEventType.EVENT_TYPE_PING_SUCCESSFUL
                : HwFileShareEventType.EVENT_TYPE_PING__FAILED, mCode, false);
        }

        PingInfo IHwFileShareHolder.getPingInfo()
        {
            return new PingInfo("8900", "127.0.0.1", "1.0", true);
        }
    }
}
