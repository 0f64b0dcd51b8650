/*
 * Shared codes: SUCCESS is compared with verification results, and the channel-type values are
 * compared with getType to pick a device's Bluetooth or Wi-Fi slot.
 */
namespace com.galvorio.lynx.connection
{
    public class HwLynxConstant
    {
        public const string BLUETOOTH_UUID = "18662172-DEC1-4A0F-8A37-5A6A8E226662";

        public const int SUCCESS = 0;

        public const int CONNECT_FAILED = -1;

        public const int ALREADY_CONNECT = 1;

        public const int CHANNEL_TYPE_BLUETOOTH = 1;

        public const int CHANNEL_TYPE_WIFI = 2;

        public const int AUTH_TYPE_AUTHORIZE = 1;

        public const int AUTH_TYPE_AUTHENTICATE = 2;

        public const int NO_CONNECTION = -1;
    }
}
