/*
 * Reads device attributes from Windows Management Instrumentation (WMI). GetDeviceAttributes runs
 * a separate WMI query for each attribute through WmiDeviceComponent.GetValue. GetValue returns
 * the first string or boolean it finds for a class property, or an empty string if it finds none
 * or the query fails. The result keeps only non-empty values, with pairs sorted by key before the
 * dictionary is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Secure.Auth.Suite.Common.Extensions;
using Secure.Auth.Suite.Common.Utils;

namespace Secure.Auth.Suite.Windows.Utilities
{
    public class General
    {
        /// <summary>
        /// Gets Device Attributes like Device name, Mac address, OS name version and so on
        /// </summary>
        /// <returns>DeviceAttributes</returns>       
        public static Dictionary<string, string> GetDeviceAttributes()
        {            
            // Each entry issues its own query, so Win32_ComputerSystem is searched five times; the
            // Where filter removes attributes whose lookup produced no text.
            return new Dictionary<string, string>
            {
                { AttributeConstants.ATTR_DEVICENAME, WmiDeviceComponent.GetValue("Win32_ComputerSystem", "Name") },
                { AttributeConstants.ATTR_VENDORDEVICEID, WmiDeviceComponent.GetValue("Win32_ComputerSystemProduct", "UUID") },
                { AttributeConstants.ATTR_SERIALNUMBER, WmiDeviceComponent.GetValue("Win32_BaseBoard", "SerialNumber") },
                { AttributeConstants.ATTR_MAC, WmiDeviceComponent.GetValue("Win32_NetworkAdapter", "MACAddress") },
                { AttributeConstants.ATTR_MODELNAME, WmiDeviceComponent.GetValue("Win32_ComputerSystem", "Model") },
                { AttributeConstants.ATTR_OSNAME, WmiDeviceComponent.GetValue("Win32_OperatingSystem", "Caption") },
                { AttributeConstants.ATTR_OSVERSION, WmiDeviceComponent.GetValue("Win32_OperatingSystem", "Version") },
                { AttributeConstants.ATTR_MANUFACTURERNAME, WmiDeviceComponent.GetValue("Win32_ComputerSystem", "Manufacturer") },
                { AttributeConstants.ATTR_PROCESSORDETAILS, WmiDeviceComponent.GetValue("Win32_ComputerSystem", "SystemType")},
                { AttributeConstants.ATTR_DOMAINJOINED, WmiDeviceComponent.GetValue("Win32_ComputerSystem", "PartOfDomain")}
            }
            .Where(f => f.Value.IsNotNullNorEmpty())
            .OrderBy(x => x.Key)
            .ToDictionary(x => x.Key, x => x.Value);            
        }
    }

    public class WmiDeviceComponent
    {
        /// <summary>
        /// Provide the device management object's property value
        /// </summary>
        /// <param name="className">device management class name</param>
        /// <param name="propertyName">device management class's property name</param>
        /// <returns>The device compenent object's property value</returns>
        public static string GetValue(string className, string propertyName)
        {
            try
            {
                // Class and property names are placed straight into the WQL text, and any error
                // from an invalid name is swallowed by the catch below.
                using (var searcher = new ManagementObjectSearcher($"SELECT { propertyName } FROM { className }"))
                {
                    using (var data = searcher.Get())
                    {
                        foreach (var o in data)
                        {
                            // Each enumerated object is disposed after it is checked, including
                            // the one whose value is returned.
                            using (var mo = o)
                            {
                                // Only string and bool values end the search; null or numeric
                                // values move on to the next object, so for Win32_NetworkAdapter
                                // the first adapter with a non-null MACAddress wins.
                                switch (mo[propertyName])
                                {
                                    case string s:
                                        return s;
                                    // Booleans become lowercase text, so PartOfDomain true yields
                                    // "true".
                                    case bool flag:
                                        return flag.ToString().ToLower();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            // Reached when no object yields a string or bool, or when the search throws.
            return string.Empty;
        }
    }
}
