using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.connection;
using com.galvorio.lynx.security;
using com.galvorio.lynx.service.common;
using com.galvorio.lynx.service.fileshare;
using com.galvorio.lynx.service.hotsport;
using com.galvorio.lynx.stubs;

namespace com.galvorio.lynx.example
{
    /// <summary>
    /// The library's example: the host's part of both sides of a link.
    ///   listen PORT SSID PASSWORD  serves hotspot and file share to the devices it allows.
    ///   connect PORT               links to it, uses each service once, then disconnects.
    /// </summary>
    public class Program
    {
        private const string LOOPBACK = "127.0.0.1";

        private const string FILE_SHARE_PORT = "8900";

        private const int RESULT_TIMEOUT_MS = 10000;

        public static int Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "listen")
            {
                return listen(int.Parse(args[1]), args[2], args[3]);
            }
            if (args.Length == 2 && args[0] == "connect")
            {
                return connect(args[1]);
            }
            Console.WriteLine("usage: LynxExample.exe listen PORT SSID PASSWORD | connect PORT");
            return 2;
        }

        private static int listen(int port, string ssid, string password)
        {
            HwLynxPlatformAdapterFactory.getInstance().setBluetoothAcepter(new TcpBluetoothAccepter(port));
            BlockingCollection<string> answers = new BlockingCollection<string>();
            HwLynxStack stack = new HwLynxStack(new DeviceListener(answers));
            HotspotHolder hotspotHolder = new HotspotHolder(new HotsportInfo(ssid, password, 0, LOOPBACK));
            hotspotHolder.mService = new HwHotsportService(hotspotHolder);
            FileShareHolder fileShareHolder = new FileShareHolder();
            fileShareHolder.mService = new HwFileShareService(fileShareHolder);
            stack.startBluetoothListen();
            Console.WriteLine("listening on port " + port + ", q to stop");
            // Every other line answers the next connecting device.
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "q")
            {
                answers.Add(line.Trim());
            }
            answers.CompleteAdding();
            stack.stopBluetoothListen();
            Console.WriteLine("stopped");
            return 0;
        }

        private static int connect(string port)
        {
            HwLynxPlatformAdapterFactory.getInstance().setBluetoothConnector(new TcpBluetoothConnector());
            DeviceListener listener = new DeviceListener(null);
            HwLynxStack stack = new HwLynxStack(listener);
            EventPrinter hotspot = new EventPrinter("hotspot");
            HwHotsportClient hotspotClient = new HwHotsportClient(hotspot);
            EventPrinter fileShare = new EventPrinter("fileshare");
            HwFileShareClient fileShareClient = new HwFileShareClient(fileShare);

            int result = stack.connectBluetooth(port);
            Console.WriteLine("connectBluetooth: " + result);
            if (result != HwLynxConstant.SUCCESS)
            {
                return 1;
            }
            HwDevice device = listener.getDevices()[0];
            hotspot.await(hotspotClient.setServerEnabled(true, device));
            fileShare.await(fileShareClient.setServerEnabled(true, device, true));
            fileShare.await(fileShareClient.pingWifi(device));
            fileShare.await(fileShareClient.setServerEnabled(false, device, false));
            hotspot.await(hotspotClient.setServerEnabled(false, device));
            stack.disconnectBluetooth(device);
            listener.awaitNoDevice();
            return 0;
        }

        /// <summary>
        /// Prints each device list change; asks on the console whether a connecting device may
        /// link, taking its answer from the lines that listen reads.
        /// </summary>
        private class DeviceListener : IHwDeviceListener
        {
            private BlockingCollection<string> mAnswers;

            private List<HwDevice> mDevices = new List<HwDevice>();

            public DeviceListener(BlockingCollection<string> answers)
            {
                mAnswers = answers;
            }

            public bool onConnecting(HwDevice device, int authType, int channelType)
            {
                Console.WriteLine("device " + device.Name + " is connecting, its certificate is "
                    + (authType != 0 ? "already trusted" : "not trusted yet"));
                Console.WriteLine("allow it? (y/n)");
                string answer;
                bool allowed = mAnswers != null && mAnswers.TryTake(out answer, Timeout.Infinite) && answer == "y";
                Console.WriteLine(allowed ? "allowed" : "refused");
                return allowed;
            }

            public void onDeviceListChanged(List<HwDevice> devices)
            {
                lock (this)
                {
                    mDevices = new List<HwDevice>(devices);
                    List<string> names = mDevices.ConvertAll(d => d.Name);
                    Console.WriteLine("devices (" + names.Count + "): " + string.Join(", ", names));
                    Monitor.PulseAll(this);
                }
            }

            public List<HwDevice> getDevices()
            {
                lock (this)
                {
                    return mDevices;
                }
            }

            public void awaitNoDevice()
            {
                lock (this)
                {
                    if (mDevices.Count > 0)
                    {
                        Monitor.Wait(this, RESULT_TIMEOUT_MS);
                    }
                }
            }
        }

        /// <summary>
        /// Prints each event of a client with its object's fields, and lets connect wait for it.
        /// </summary>
        private class EventPrinter : IHwNotifier
        {
            private string mService;

            private AutoResetEvent mArrived = new AutoResetEvent(false);

            public EventPrinter(string service)
            {
                mService = service;
            }

            public void onNotify(HwDevice device, int eventType, object obj)
            {
                string text = "" + obj;
                if (obj != null && !(obj is int))
                {
                    text = "";
                    foreach (System.Reflection.PropertyInfo field in obj.GetType().GetProperties())
                    {
                        text += field.Name + "=" + field.GetValue(obj, null) + " ";
                    }
                }
                Console.WriteLine(mService + " event " + eventType + ": " + text.Trim());
                mArrived.Set();
            }

            /// <summary>
            /// Waits for the answer to a request that was sent with sendResult.
            /// </summary>
            public void await(int sendResult)
            {
                if (sendResult != HwLynxConstant.SUCCESS || !mArrived.WaitOne(RESULT_TIMEOUT_MS))
                {
                    Console.WriteLine(mService + ": no answer, send result " + sendResult);
                }
            }
        }

        private class HotspotHolder : IHwHotsportHolder
        {
            public HwHotsportService mService;

            private HotsportInfo mInfo;

            public HotspotHolder(HotsportInfo info)
            {
                mInfo = info;
            }

            public HotsportInfo Info
            {
                get
                {
                    return mInfo;
                }
            }

            public void setEnabled(HwDevice remotDevice, bool isEnabled)
            {
                Console.WriteLine("hotspot " + (isEnabled ? "on" : "off") + " for " + remotDevice.Name);
                mService.notify(remotDevice, isEnabled ? HwHotsportEventType.EVENT_TYPE_HOTSPORT_ENABLE_SUCCESSFULL
                    : HwHotsportEventType.EVENT_TYPE_HOTSPORT_DISABLE_SUCCESSFULL, 0);
            }
        }

        private class FileShareHolder : IHwFileShareHolder
        {
            public HwFileShareService mService;

            public void setEnabled(HwDevice remotDevice, bool isEnabled, bool isEncrypt)
            {
                Console.WriteLine("file share " + (isEnabled ? "on" : "off") + " for " + remotDevice.Name
                    + (isEncrypt ? ", encrypted" : ""));
                mService.notify(remotDevice, isEnabled ? HwFileShareEventType.EVENT_TYPE_FILESHARE_ENABLE_SUCCESSFULL
                    : HwFileShareEventType.EVENT_TYPE_FILESHARE_DISABLE_SUCCESSFULL, 0, isEncrypt);
            }

            /// <summary>
            /// The key is a fresh AES key encrypted for the peer, under the public key that the
            /// handshake brought.
            /// </summary>
            public FileShareInfo getFileShareInfo(bool isEncrypt)
            {
                string key = isEncrypt ? HwSessionUtil.GenerateTransAesKey(HwSecurityUtil.getSalt()) : null;
                return new FileShareInfo(FILE_SHARE_PORT, LOOPBACK, null, key);
            }

            public void pingWifi(HwDevice remotDevice)
            {
                Console.WriteLine("ping from " + remotDevice.Name);
                mService.notify(remotDevice, HwFileShareEventType.EVENT_TYPE_PING_SUCCESSFUL, 0, false);
            }

            public PingInfo getPingInfo()
            {
                return new PingInfo(FILE_SHARE_PORT, LOOPBACK, "1.0", false);
            }
        }
    }
}
