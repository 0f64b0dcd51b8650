/*
 * Runs one background read loop per channel and keeps a static map from each channel to its loop.
 * buildThread reuses the map entry for a known channel and only swaps its callback, or else
 * creates, registers and starts a new task. Each read is copied out and handed to the callback; a
 * read of zero or less ends the loop through close, which closes the channel, reports onClosed and
 * drops the map entry, so a later buildThread for that channel would start a fresh loop.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using com.galvorio.lynx.adapter.api;
using Log = Util.Log.Log;

namespace com.galvorio.lynx.connection
{


    public class ReceiverThread
    {
        private const string TAG = "LynxReceiverThread";

        private HwDevice mRemotDevice;

        private ICommandChannel mCommandChannel;

        private IReceiverThreadCallback mReceiver;

        private bool mIsRunning;

        private static IDictionary<ICommandChannel, ReceiverThread> mMapThreads = new Dictionary<ICommandChannel, ReceiverThread>();

        public static ReceiverThread buildThread(HwDevice remotDevice, ICommandChannel commandChannel, IReceiverThreadCallback receiverThreadCallback)
        {
            ReceiverThread receiverThread;
            // The map is shared by every link's loop, so it is only touched under its own lock.
            lock (mMapThreads)
            {
                if (mMapThreads.ContainsKey(commandChannel))
                {
                    receiverThread = mMapThreads[commandChannel];
                    receiverThread.ReceiverThreadCallback = receiverThreadCallback;
                }
                else
                {
                    receiverThread = new ReceiverThread(remotDevice, commandChannel, receiverThreadCallback);
                    mMapThreads[commandChannel] = receiverThread;
                    // The task starts while the map lock is held and after the entry is stored, so
                    // a concurrent buildThread for the same channel finds it instead of starting a
                    // second loop.
                    receiverThread.mTask.Start();
                }
            }

            return receiverThread;
        }

        private ReceiverThread(HwDevice remotDevice, ICommandChannel commandChannel, IReceiverThreadCallback receiverThreadCallback)
        {
            mCommandChannel = commandChannel;
            mRemotDevice = remotDevice;
            mReceiver = receiverThreadCallback;
            mTask = new Task(run);
        }

        /// <summary>
        /// Write-only; lets a running loop deliver data to a new callback without restarting.
        /// </summary>
        public virtual IReceiverThreadCallback ReceiverThreadCallback
        {
            set
            {
                this.mReceiver = value;
            }
        }
        public void run()
        {
            mIsRunning = true;
            byte[] buffer = new byte[1024];
            while (mIsRunning && mCommandChannel != null)
            {
                int bufferLength = mCommandChannel.receive(buffer);
                //   bufferLength <= 0 connection is lost
                if (bufferLength <= 0)
                {
                    Log.d(TAG, "receive failed error code" + bufferLength);
                    close();
                    break;
                }

                // A fresh array of exactly the bytes read, since buffer is reused by the next
                // receive. Example: a read of 300 bytes yields a 300-byte array, reported with
                // length 300.
                byte[] writeBuffer = new byte[bufferLength];
                System.Array.Copy(buffer, writeBuffer, bufferLength);
                if (mReceiver != null)
                {
                    mReceiver.receive(mRemotDevice, bufferLength, writeBuffer);
                }
            }
        }

        /// <summary>
        /// Order: the flag stops the loop, the channel is closed, the callback is told, and only
        /// then is the map entry dropped.
        /// </summary>
        public void close()
        {
            mIsRunning = false;
            mCommandChannel.close();
            if (mReceiver != null)
            {
                mReceiver.onClosed(mRemotDevice, mCommandChannel);

            }
            lock (mMapThreads)
            {
                mMapThreads.Remove(mCommandChannel);
            }
        }

        private Task mTask;
    }
}
