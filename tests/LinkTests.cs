using System;
using System.Collections.Generic;
using System.Threading;
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.connection;
using com.galvorio.lynx.stubs;
using Xunit;

namespace com.galvorio.lynx.tests
{
    /// <summary>
    /// This process connects through HwLynxStack, as the example's connect side does; the
    /// example's listen side, in another process, is the peer.
    /// </summary>
    public class LinkTests
    {
        private DeviceList mDevices = new DeviceList();

        private HwLynxStack mStack;

        static LinkTests()
        {
            // This side's own key store.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Peer.newFolder());
        }

        public LinkTests()
        {
            HwLynxPlatformAdapterFactory.getInstance().setBluetoothConnector(new TcpBluetoothConnector());
            mStack = new HwLynxStack(mDevices);
        }

        [Fact]
        public void connectVerifiesAndBothSidesListTheDevice()
        {
            int port = Peer.freePort();
            using (Peer peer = Peer.listen(port, "y"))
            {
                Assert.Equal(HwLynxConstant.SUCCESS, mStack.connectBluetooth("" + port));
                Assert.Single(mDevices.get());
                Assert.True(peer.waitFor("devices (1)"));
            }
        }

        [Fact]
        public void refusedOrUnansweredConnectionFails()
        {
            int port = Peer.freePort();
            using (Peer peer = Peer.listen(port, "n"))
            {
                Assert.NotEqual(HwLynxConstant.SUCCESS, mStack.connectBluetooth("" + port));
                Assert.True(peer.waitFor("refused"));
                Assert.Empty(mDevices.get());
            }
            Assert.Equal(HwLynxConstant.CONNECT_FAILED, mStack.connectBluetooth("" + port));

            port = Peer.freePort();
            using (Peer peer = Peer.listen(port))
            {
                // The peer ends while it asks, so the link is lost before any answer.
                new Thread(() => { if (peer.waitFor("allow it?")) peer.kill(); }).Start();
                Assert.NotEqual(HwLynxConstant.SUCCESS, mStack.connectBluetooth("" + port));
            }
        }

        [Fact]
        public void secondConnectionIsAlreadyTrusted()
        {
            int port = Peer.freePort();
            using (Peer peer = Peer.listen(port, "y", "y"))
            {
                Assert.Equal(HwLynxConstant.SUCCESS, mStack.connectBluetooth("" + port));
                Assert.True(peer.waitFor("not trusted yet"));
                mStack.disconnectBluetooth(mDevices.get()[0]);
                Assert.True(mDevices.waitEmpty());
                Assert.Equal(HwLynxConstant.SUCCESS, mStack.connectBluetooth("" + port));
                Assert.True(peer.waitFor("already trusted"));
            }
        }

        [Fact]
        public void disconnectEmptiesBothDeviceLists()
        {
            int port = Peer.freePort();
            using (Peer peer = Peer.listen(port, "y"))
            {
                Assert.Equal(HwLynxConstant.SUCCESS, mStack.connectBluetooth("" + port));
                Assert.True(peer.waitFor("devices (1)"));
                mStack.disconnectBluetooth(mDevices.get()[0]);
                Assert.True(mDevices.waitEmpty());
                Assert.True(peer.waitFor("devices (0)"));
            }
        }

        [Fact]
        public void nobodyIsAcceptedAfterStopListen()
        {
            int port = Peer.freePort();
            HwLynxPlatformAdapterFactory.getInstance().setBluetoothAcepter(new TcpBluetoothAccepter(port));
            mStack.startBluetoothListen();
            mStack.stopBluetoothListen();
            Assert.Null(new TcpBluetoothConnector().connect("" + port));
        }
    }

    /// <summary>
    /// The device list as a host's listener last saw it.
    /// </summary>
    public class DeviceList : IHwDeviceListener
    {
        private List<HwDevice> mDevices = new List<HwDevice>();

        public bool onConnecting(HwDevice device, int authType, int channelType)
        {
            return true;
        }

        public void onDeviceListChanged(List<HwDevice> devices)
        {
            lock (this)
            {
                mDevices = new List<HwDevice>(devices);
                Monitor.PulseAll(this);
            }
        }

        public List<HwDevice> get()
        {
            lock (this)
            {
                return mDevices;
            }
        }

        public bool waitEmpty()
        {
            lock (this)
            {
                return mDevices.Count == 0 || (Monitor.Wait(this, 10000) && mDevices.Count == 0);
            }
        }
    }
}
