// Stand-in for the platform's Bluetooth device, which this machine does not have: the
// IBluetoothAccepter, IBluetoothConnector and ICommandChannel that a host sets on
// HwLynxPlatformAdapterFactory, carried over TCP on 127.0.0.1. A device key is the peer's port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.connection;

namespace com.galvorio.lynx.stubs
{
    public class TcpBluetoothAccepter : IBluetoothAccepter
    {
        private int mPort;

        private TcpListener mListener;

        private IReceiverObserver mObserver;

        public TcpBluetoothAccepter(int port)
        {
            mPort = port;
        }

        public void registerReceiverObserver(IReceiverObserver observer)
        {
            mObserver = observer;
        }

        public void start()
        {
            mListener = new TcpListener(IPAddress.Loopback, mPort);
            mListener.Start();
            Thread thread = new Thread(acceptLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void stop()
        {
            mListener.Stop();
        }

        /// <summary>
        /// Hands each accepted link to the observer, one after another, until stop().
        /// </summary>
        private void acceptLoop()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = mListener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                mObserver.onReceiverConnected(new TcpBluetoothChannel(socket));
            }
        }
    }

    public class TcpBluetoothConnector : IBluetoothConnector
    {
        /// <summary>
        /// deviceKey is the peer's port on this machine; null when nobody answers there.
        /// </summary>
        public ICommandChannel connect(string deviceKey)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(IPAddress.Loopback, int.Parse(deviceKey));
                return new TcpBluetoothChannel(socket);
            }
            catch (SocketException)
            {
                socket.Close();
                return null;
            }
        }
    }

    /// <summary>
    /// Each send arrives as one unit, as a Bluetooth packet does: it travels behind a four-byte
    /// length, and receive hands it back whole, or in parts when the caller's buffer is smaller.
    /// </summary>
    public class TcpBluetoothChannel : ICommandChannel
    {
        private const int ERROR_SEND = -1;

        private Socket mSocket;

        private NetworkStream mStream;

        private string mPeer;

        private byte[] mPending = new byte[0];

        private int mPendingOffset;

        public TcpBluetoothChannel(Socket socket)
        {
            mSocket = socket;
            mStream = new NetworkStream(socket);
            mPeer = socket.RemoteEndPoint.ToString();
        }

        public int send(byte[] buffer)
        {
            byte[] unit = new byte[4 + buffer.Length];
            unit[0] = (byte)(buffer.Length >> 24);
            unit[1] = (byte)(buffer.Length >> 16);
            unit[2] = (byte)(buffer.Length >> 8);
            unit[3] = (byte)buffer.Length;
            Array.Copy(buffer, 0, unit, 4, buffer.Length);
            try
            {
                lock (this)
                {
                    mStream.Write(unit, 0, unit.Length);
                }
                return HwLynxConstant.SUCCESS;
            }
            catch (Exception)
            {
                return ERROR_SEND;
            }
        }

        /// <summary>
        /// Returns the count read, or -1 once the link is closed or lost.
        /// </summary>
        public int receive(byte[] buffer)
        {
            try
            {
                if (mPendingOffset == mPending.Length)
                {
                    byte[] head = readFully(4);
                    mPending = readFully((head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3]);
                    mPendingOffset = 0;
                }
            }
            catch (Exception)
            {
                return -1;
            }
            int count = Math.Min(buffer.Length, mPending.Length - mPendingOffset);
            Array.Copy(mPending, mPendingOffset, buffer, 0, count);
            mPendingOffset += count;
            return count;
        }

        private byte[] readFully(int length)
        {
            byte[] bytes = new byte[length];
            int read = 0;
            while (read < length)
            {
                int count = mStream.Read(bytes, read, length - read);
                if (count <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += count;
            }
            return bytes;
        }

        /// <summary>
        /// Shuts the link down first, so that a receive blocked on another thread returns.
        /// </summary>
        public void close()
        {
            try
            {
                mSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // Already closed or lost.
            }
            mSocket.Close();
        }

        public int getType()
        {
            return HwLynxConstant.CHANNEL_TYPE_BLUETOOTH;
        }

        public string getName()
        {
            return "Lynx device " + mPeer;
        }

        public string getMacString()
        {
            return mPeer;
        }
    }
}
