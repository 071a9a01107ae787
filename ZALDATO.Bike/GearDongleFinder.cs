/*
 * Finds the serial ports of CP210x adapters by reading the SERIALCOMM device map in the local
 * machine registry, where each value name is a device path and its data is a port name.
 * GetCP210xComPortList does the read and keeps only device paths with the Silabser prefix, and the
 * public properties return either all matching names or just the first. Nothing is cached, so
 * every property get reads the registry again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;

namespace ZALDATO.Bike
{
    public partial class GearDongleFinder
    {
        private struct BtComPort
        {
            public String portName;
            public String btAddress;
        }

        private struct CP210xComPort
        {
            public String portName;
        }

        /// <summary>
        /// Returns an empty list when no CP210x entry is found.
        /// </summary>
        public static List<string> ListPortName
        {
            get
            {
                return ListCP210xComPortName;                
            }
        }


        public static string PortName
        {
            get
            {
                return CP210xComPortName;
            }
        }






        private static List<CP210xComPort> GetCP210xComPortList()
        {
            RegistryKey rk = Registry.LocalMachine;
            using (RegistryKey hardware = rk.OpenSubKey("HARDWARE"))
            using (RegistryKey deviceMap = hardware.OpenSubKey("DEVICEMAP"))
            {
                // SERIALCOMM is opened before the parent keys are disposed at the end of the using
                // block, so it stays open and is closed explicitly below.
                rk = deviceMap.OpenSubKey("SERIALCOMM");
            }
            // The key can be missing, for example when no serial port exists, so an empty list is
            // returned before GetValueNames is called.
            if (rk == null)
                return new List<CP210xComPort>();
            String[] keyValueNames = rk.GetValueNames();

            List<string> silabserValueNames = new List<string>();
            foreach (String s in keyValueNames)
            {
                if (s.StartsWith("\\Device\\Silabser"))
                {
                    silabserValueNames.Add(s);
                }
            }

            List<CP210xComPort> CP210xPortList = new List<CP210xComPort>();
            foreach (String s in silabserValueNames)
            {
                // A value's data is its port name, for example COM3. The as cast leaves null when
                // the data is not a string.
                CP210xPortList.Add(
                    new CP210xComPort()
                    {
                        portName = rk.GetValue(s) as String
                    }
                );
            }
            rk.Close();
            return CP210xPortList;
        }


        public static string CP210xComPortName
        {
            get
            {
                List<CP210xComPort> cp210xPortList = GetCP210xComPortList();

                // The loop returns its first element, so only the first registry entry is used. An
                // empty list falls through to String.Empty.
                foreach (CP210xComPort c in cp210xPortList)
                    return c.portName;

                return String.Empty;
            }
        }

        public static List<string> ListCP210xComPortName
        {

            get
            {
                List<CP210xComPort> cp210xPortList = GetCP210xComPortList();

                List<string> portNames = new List<string>();

                foreach (CP210xComPort c in cp210xPortList)
                {
                    portNames.Add(c.portName);
                }
                return portNames;
            }


        }

     




        public static string BtComPortName
        {
            get
            {
                List<BtComPort> btComPortList = GetBtComPortList();

                // Only the first entry is used, and an empty list gives String.Empty.
                foreach (BtComPort c in btComPortList)
                    return c.portName;

                return String.Empty;
            }
        }


  


    }
}
