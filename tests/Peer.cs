/*
 * Runs the example program under mono as a separate process and gives tests a line-by-line view of
 * its output. It also offers helpers for temporary folders, free loopback ports and a connected
 * pair of command channels. The constructor starts the process and pushes each stdout line into a
 * blocking queue. waitFor drains that queue until a line matches, answer writes to stdin, and
 * Dispose asks the program to quit before killing it. The assembly attribute turns off parallel
 * runs for the whole test assembly, so tests that share processes, ports or singletons run one at
 * a time.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.galvorio.lynx.tests
{
    /// <summary>
    /// The example program in another process, with a key store of its own.
    /// </summary>
    public class Peer : IDisposable
    {
        /// <summary>
        /// Resolved next to the test assembly, so the example must sit in the test output folder.
        /// </summary>
        public static readonly string EXAMPLE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LynxExample.exe");

        private Process mProcess;

        /// <summary>
        /// Filled from the output-reading thread and drained by waitFor; a line that waitFor skips
        /// is gone for good.
        /// </summary>
        private BlockingCollection<string> mLines = new BlockingCollection<string>();

        public Peer(string dataHome, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + EXAMPLE + "\" " + string.Join(" ", args));
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            // Points the child's data folder, and with it its key store, at dataHome, so each peer
            // stays apart from the others and from the user's own.
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            mProcess = Process.Start(info);
            // A null Data marks the end of the output stream, so only real lines are queued. The
            // handler is attached before BeginOutputReadLine, which is what starts raising these
            // events.
            mProcess.OutputDataReceived += (sender, e) => { if (e.Data != null) mLines.Add(e.Data); };
            mProcess.BeginOutputReadLine();
        }

        /// <summary>
        /// The example's listen side, once it listens on port, with its answers to the devices
        /// that connect.
        /// </summary>
        public static Peer listen(int port, params string[] answers)
        {
            // Each listening peer gets a fresh data folder, and the program is started with this
            // hotspot name and password.
            Peer peer = new Peer(newFolder(), "listen", "" + port, "LynxNet", "secret");
            // Fails the test at once if the listen line does not show within waitFor's timeout.
            Assert.True(peer.waitFor("listening on port"));
            // Answers go to stdin now, before any device connects, and wait in the pipe in this
            // order until the program reads them.
            foreach (string answer in answers)
            {
                peer.answer(answer);
            }
            return peer;
        }

        public void answer(string line)
        {
            mProcess.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// Reads the peer's output up to the first line that holds text.
        /// </summary>
        public bool waitFor(string text)
        {
            string line;
            // The 20-second timeout applies to each line in turn, so a steady flow of unmatched
            // lines keeps the loop going. False comes only when the queue stays empty for 20
            // seconds.
            while (mLines.TryTake(out line, 20000))
            {
                if (line.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        public void kill()
        {
            mProcess.Kill();
        }

        public void Dispose()
        {
            try
            {
                // "q" asks the program to quit; the write fails with IOException once its stdin
                // pipe has closed.
                answer("q");
            }
            catch (IOException)
            {
                // It has ended already.
            }
            // Allows 20 seconds for it to leave on its own before forcing it.
            if (!mProcess.WaitForExit(20000))
            {
                mProcess.Kill();
            }
        }

        public static string newFolder()
        {
            // A new GUID on each call keeps folders from different peers and runs apart.
            string folder = Path.Combine(Path.GetTempPath(), "lynx-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int freePort()
        {
            // Port 0 lets the OS pick an unused loopback port, which is read back before the
            // listener is released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Two connected stand-in channels: the connecting end first, the accepted end second.
        /// </summary>
        public static ICommandChannel[] channelPair()
        {
            int port = freePort();
            BlockingCollection<ICommandChannel> accepted = new BlockingCollection<ICommandChannel>();
            // The accepter is observed and started before the connect, so the accepted end cannot
            // be missed.
            TcpBluetoothAccepter accepter = new TcpBluetoothAccepter(port);
            accepter.registerReceiverObserver(new Observer(accepted));
            accepter.start();
            ICommandChannel connecting = new TcpBluetoothConnector().connect("" + port);
            // Blocks, with no timeout, until the observer hands over the accepted channel.
            ICommandChannel accepting = accepted.Take();
            accepter.stop();
            return new ICommandChannel[] { connecting, accepting };
        }

        /// <summary>
        /// Carries each accepted channel from the accepter's callback to the channelPair call
        /// waiting on the queue.
        /// </summary>
        private class Observer : IReceiverObserver
        {
            private BlockingCollection<ICommandChannel> mAccepted;

            public Observer(BlockingCollection<ICommandChannel> accepted)
            {
                mAccepted = accepted;
            }

            public void onReceiverConnected(ICommandChannel transport)
            {
                mAccepted.Add(transport);
            }
        }
    }
}
