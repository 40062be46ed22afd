/*
 * Builds a map from display names to COM port names by walking the registry below
 * HKLM\SYSTEM\CurrentControlSet\Enum depth-first. A key with a "Device Parameters" subkey is taken
 * as a device, and its PortName is kept only if SerialPort.GetPortNames reports that port. The
 * display name is the FriendlyName with the port appended, or "N/A" when no FriendlyName exists.
 * The walk stops once as many entries have been found as there are ports, and the result can then
 * be reordered by port name using Extensions.Collections.StringComparer.
 */
using Extensions;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ManagedDevices
{
	public class ManagedDevices
    {
        /// <summary>
        /// Number of entries that ends the search; it starts at the reported port count and grows
        /// when a port value turns up a second time.
        /// </summary>
        private int portCount;
		private string regStartKey = @"SYSTEM\CurrentControlSet\Enum";
        private Dictionary<string, string> devicesList = new Dictionary<string, string>();
        private bool doSort = true;

        public ManagedDevices()
        {
        }

        public string RegStartKey
        {
            get
            {
                return this.regStartKey;
            }
            set
            {
                this.regStartKey = value;
            }
        }

        public Dictionary<string, string> DevicesList
        {
            get
            {
                return this.devicesList;
            }
            set
            {
                this.devicesList = value;
            }
        }

        public bool DoSort
        {
            get
            {
                return this.doSort;
            }
            set
            {
                this.doSort = value;
            }
        }

        public Dictionary<string, string> GetComportDeviceNames()
        {
            // Cleared so entries from an earlier call are not mixed in.
            this.devicesList.Clear();
            Dictionary<string, string> tmp_Dic = new Dictionary<string, string>();
            List<string> portNamesToMatch = new List<string>(SerialPort.GetPortNames());
            portCount = portNamesToMatch.Count;
            RecursiveFindComportDeviceNames(this.RegStartKey, this.devicesList, portNamesToMatch);
            // With one entry or sorting off, the dictionary is returned as found.
            if (this.devicesList.Count > 1 && this.doSort)
            {
                // A Dictionary cannot be sorted in place, so the values are sorted and each key is
                // moved into tmp_Dic in that order.
                List<string> valuesList = new List<string>();
                foreach (string key in this.devicesList.Keys)
                {
                    valuesList.Add(this.devicesList[key].ToString());
                }
                string[] Sorting_List = valuesList.ToArray();
                Extensions.Collections.StringComparer _StringComparer = new Extensions.Collections.StringComparer();
                Array.Sort(Sorting_List, _StringComparer);
                foreach (string valueItem in Sorting_List)
                {
                    foreach (string key in this.devicesList.Keys)
                    {
                        if (valueItem == this.devicesList[key].ToString())
                        {
                            tmp_Dic.Add(key, valueItem);
                            // Removing the matched key stops two keys with the same port value
                            // from matching the same sorted item; break is needed because the key
                            // collection has just changed.
                            this.devicesList.Remove(key);
                            break;
                        }
                    }
                }
                this.devicesList = tmp_Dic;
            }
            return this.devicesList;
        }


        private void RecursiveFindComportDeviceNames(string startKey, Dictionary<string, string> hashTable, List<string> portNamesToMatch)
        {
            // Ends the walk early once every expected port has an entry.
            if (hashTable.Count >= portCount)
                return;

            RegistryKey key = Registry.LocalMachine;
			try
			{
				// Keys the process may not read throw, and that branch is skipped.
				key = key.OpenSubKey(startKey);
			}
			catch
			{
				return;
			}
            if (key == null)
                return;

            // Names are copied first because the key is closed before recursing.
            List<string> subkeyNames = new List<string>(key.GetSubKeyNames());
            key.Close();
            // A device node is not descended into further.
            if (subkeyNames.Contains("Device Parameters"))
            {
                object result = Registry.GetValue(Registry.LocalMachine.ToString() +
                   @"\" + startKey + @"\Device Parameters", "PortName", null);
                if (result != null && portNamesToMatch.Contains(result.ToString()))
                {
                    string comPortName = result.ToString();
                    // A trailing non-digit is dropped, e.g. "COM5A" is stored as "COM5".
                    if (!char.IsDigit(comPortName[comPortName.Length - 1]))
                        result = comPortName.Substring(0, comPortName.Length - 1);

                    object deviceFriendlyName = Registry.GetValue(Registry.LocalMachine.ToString() +
                       @"\" + startKey, "FriendlyName", null);

                    // E.g. no FriendlyName gives "N/A (COM5)"; "USB Serial Port" gives "USB Serial
                    // Port (COM5)"; a name already containing COM5 is kept as is.
                    string comDeviceName = string.Format("N/A ({0})", result);
                    if (deviceFriendlyName != null)
                    {
                        comDeviceName = deviceFriendlyName.ToString();
                        if (!comDeviceName.Contains(result.ToString()))
                            comDeviceName = string.Format("{0} ({1})", comDeviceName, result);
                    }
                    // A second key with the same port raises the limit so the search still reaches
                    // the remaining ports.
                    if (hashTable.ContainsValue(result.ToString()))
                        portCount++;

                    // The indexer lets a repeated display name replace the earlier entry instead
                    // of throwing.
                    hashTable[comDeviceName] = result.ToString();
                }
                return;
            }

			
            foreach (string subKeyName in subkeyNames)
            {
                RecursiveFindComportDeviceNames(startKey + @"\" + subKeyName,
                                                hashTable, portNamesToMatch);
            }
        }
    }
}
