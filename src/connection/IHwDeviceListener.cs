/*
 * Gets the device list after each change and answers connection security queries.
 */
using com.galvorio.lynx.security;
using System.Collections.Generic;
namespace com.galvorio.lynx.connection
{
    public interface IHwDeviceListener : IHwSecurityListener
    {
        void onDeviceListChanged(List<HwDevice> devices);
    }
}
