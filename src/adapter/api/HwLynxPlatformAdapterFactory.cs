/*
 * Holds one shared factory instance, created on the first getInstance call, that stores the
 * platform's Bluetooth connector and accepter. A platform layer registers both through the
 * setters, and the stack later reads them back to open outgoing links and to listen for incoming
 * ones.
 */
namespace com.galvorio.lynx.adapter.api
{
    public class HwLynxPlatformAdapterFactory
    {
        private static HwLynxPlatformAdapterFactory instance;

        /**
         * @return the singleton transport factory
         */
        public static HwLynxPlatformAdapterFactory getInstance()
        {
            if (instance == null)
            {
                instance = new HwLynxPlatformAdapterFactory();
            }
            return instance;
        }

        /// <summary>
        /// Static, so the value is shared by every instance; getCommandSenderConnector returns null
        /// until the setter has run.
        /// </summary>
        private static IBluetoothConnector mBluetoothConnector;

        /// <param name="bluetoothConnector"> </param>
        public void setBluetoothConnector(IBluetoothConnector bluetoothConnector)
        {
            mBluetoothConnector = bluetoothConnector;
        }

        /// <returns> the bluetoothConnector </returns>
        public IBluetoothConnector getCommandSenderConnector()
        {
            return mBluetoothConnector;
        }

         private static IBluetoothAccepter mBluetoothAcepter;

        /// <param name="bluetoothAccepter"> </param>
        public void setBluetoothAcepter(IBluetoothAccepter bluetoothAccepter)
        {
            mBluetoothAcepter = bluetoothAccepter;
        }

        /// <returns> the bluetoothAccepter </returns>
        public IBluetoothAccepter getCommandReceiverAccepter()
        {
            return mBluetoothAcepter;
        }
    }
}
