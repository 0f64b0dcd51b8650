// Stand-in for the Windows WMI service (System.Management), built only where the OS is not
// Windows. It holds just what HwSessionUtil.GetDeviceInfo calls, and answers Win32_BaseBoard from
// this machine's /sys/class/dmi/id; any other class, or a machine without those files, yields no
// object.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private const string DMI_PATH = "/sys/class/dmi/id/";

        private string mQuery;

        public ManagementObjectSearcher(string queryString)
        {
            mQuery = queryString;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            int from = mQuery.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase);
            string className = from < 0 ? "" : mQuery.Substring(from + 6).Trim();
            if (className.Equals("Win32_BaseBoard", StringComparison.OrdinalIgnoreCase))
            {
                ManagementObject board = new ManagementObject();
                board.put("Manufacturer", readDmi("board_vendor"));
                board.put("Product", readDmi("board_name"));
                board.put("SerialNumber", readDmi("board_serial"));
                if (board.hasValues())
                {
                    objects.Add(board);
                }
            }
            return new ManagementObjectCollection(objects);
        }

        private static string readDmi(string name)
        {
            try
            {
                return File.ReadAllText(DMI_PATH + name).Trim();
            }
            catch (Exception)
            {
                // Missing or unreadable (board_serial is readable by root only).
                return null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> mObjects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            mObjects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private Dictionary<string, object> mProperties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                object value;
                return mProperties.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        internal void put(string propertyName, string value)
        {
            if (value != null)
            {
                mProperties[propertyName] = value;
            }
        }

        internal bool hasValues()
        {
            return mProperties.Count > 0;
        }
    }
}
