using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.wrapper;
using Xunit;

namespace com.galvorio.lynx.tests
{
    /// <summary>
    /// BluetoothDataWrapperChannel over two connected channels, as HwLynxStack wraps each link.
    /// </summary>
    public class FramingTests
    {
        [Theory]
        [InlineData(50)]   // one packet
        [InlineData(1000)] // sliced into nine
        public void payloadComesOutWhole(int size)
        {
            ICommandChannel[] pair = Peer.channelPair();
            BluetoothDataWrapperChannel sender = new BluetoothDataWrapperChannel(pair[0]);
            BluetoothDataWrapperChannel receiver = new BluetoothDataWrapperChannel(pair[1]);
            byte[] payload = Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();

            Assert.Equal(0, sender.send(payload));
            byte[] buffer = new byte[2048];
            Assert.Equal(size, receiver.receive(buffer));
            Assert.Equal(payload, buffer.Take(size).ToArray());
        }

        [Fact]
        public void packetWithBrokenCrcIsNotDelivered()
        {
            ICommandChannel[] pair = Peer.channelPair();
            BluetoothDataWrapperChannel receiver = new BluetoothDataWrapperChannel(pair[1]);
            CommonBluetoothDataWrapper wrapper = new CommonBluetoothDataWrapper(6);
            byte[] broken = wrapper.wrapCommandPackets(3, new byte[] { 1, 2, 3 }, 128)[0];
            broken[broken.Length - 1] ^= 0x01;
            pair[0].send(broken);
            pair[0].send(wrapper.wrapCommandPackets(2, new byte[] { 4, 5 }, 128)[0]);

            byte[] buffer = new byte[1024];
            Assert.Equal(0, receiver.receive(buffer));
            Assert.Equal(2, receiver.receive(buffer));
            Assert.Equal(new byte[] { 4, 5 }, buffer.Take(2).ToArray());
        }

        [Fact]
        public void slicesBeforeAFailedReadAreDropped()
        {
            CommonBluetoothDataWrapper wrapper = new CommonBluetoothDataWrapper(6);
            ScriptedChannel inner = new ScriptedChannel();
            inner.mReads.Enqueue(wrapper.wrapCommandPackets(300, new byte[300], 128)[0]);
            inner.mReads.Enqueue(null);
            inner.mReads.Enqueue(wrapper.wrapCommandPackets(2, new byte[] { 4, 5 }, 128)[0]);
            BluetoothDataWrapperChannel receiver = new BluetoothDataWrapperChannel(inner);

            byte[] buffer = new byte[1024];
            Assert.Equal(-1, receiver.receive(buffer));
            Assert.Equal(2, receiver.receive(buffer));
            Assert.Equal(new byte[] { 4, 5 }, buffer.Take(2).ToArray());
        }

        /// <summary>
        /// An inner channel that hands out the given reads in order; a null read fails.
        /// </summary>
        private class ScriptedChannel : ICommandChannel
        {
            public Queue<byte[]> mReads = new Queue<byte[]>();

            public int receive(byte[] buffer)
            {
                byte[] read = mReads.Dequeue();
                if (read == null)
                {
                    return -1;
                }
                read.CopyTo(buffer, 0);
                return read.Length;
            }

            public int send(byte[] buffer) { return 0; }

            public void close() { }

            public int getType() { return 0; }

            public string getName() { return ""; }

            public string getMacString() { return ""; }
        }
    }

    /// <summary>
    /// The key store that the first HwLynxStack of a machine creates, in two processes.
    /// </summary>
    public class KeyStoreTests
    {
        [Fact]
        public void keyStoreIsMadeOnceThenLoaded()
        {
            string home = Peer.newFolder();
            int nobody = Peer.freePort();

            using (Peer first = new Peer(home, "connect", "" + nobody))
            {
                Assert.True(first.waitFor("connectBluetooth: -1"));
            }
            string security = Path.GetDirectoryName(
                Directory.GetFiles(home, "SelfKey.txt", SearchOption.AllDirectories).Single());
            byte[] cert = File.ReadAllBytes(Path.Combine(security, "SelfCert.txt"));
            byte[] key = File.ReadAllBytes(Path.Combine(security, "SelfKey.txt"));

            using (Peer second = new Peer(home, "connect", "" + nobody))
            {
                Assert.True(second.waitFor("connectBluetooth: -1"));
            }
            Assert.Equal(cert, File.ReadAllBytes(Path.Combine(security, "SelfCert.txt")));
            Assert.Equal(key, File.ReadAllBytes(Path.Combine(security, "SelfKey.txt")));

            // A store file cut short, as by an interrupted write, is made anew.
            File.WriteAllBytes(Path.Combine(security, "SelfCert.txt"), cert.Take(cert.Length / 2).ToArray());
            using (Peer third = new Peer(home, "connect", "" + nobody))
            {
                Assert.True(third.waitFor("connectBluetooth: -1"));
            }
            Assert.Equal(cert.Length, File.ReadAllBytes(Path.Combine(security, "SelfCert.txt")).Length);
        }
    }
}
