using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace ZALDATO.Bike
{
    public partial class GearDongleFinder
    {
        /// <summary>
        /// Bluetooth serial ports, read from HARDWARE\DEVICEMAP\SERIALCOMM the way
        /// GetCP210xComPortList reads the CP210x ones: value names beginning with
        /// "\Device\BthModem", whose data is the port name.
        /// </summary>
        private static List<BtComPort> GetBtComPortList()
        {
            List<BtComPort> btPortList = new List<BtComPort>();
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            if (rk == null)
                return btPortList;

            foreach (String s in rk.GetValueNames())
            {
                if (s.StartsWith("\\Device\\BthModem"))
                {
                    btPortList.Add(new BtComPort() { portName = rk.GetValue(s) as String });
                }
            }
            rk.Close();
            return btPortList;
        }
    }
}
