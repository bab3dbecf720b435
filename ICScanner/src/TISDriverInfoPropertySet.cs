/*
 * Reads driver and device identification from a capture driver through a kernel-streaming property
 * set addressed by a fixed GUID. The constructor verifies that the interface answers the
 * DeviceInfo request and throws otherwise. Each public property sends a fresh request, copies the
 * reply into one of two sequential-layout structs that mirror the driver's reply buffers, and
 * returns a single field. Every read therefore queries the driver again, and nothing is cached.
 */
using System;
using System.Runtime.InteropServices;
using ICScanner.COM;

//------------------------------------------------------------------------------------
//  The following code provides a mapping of the Guid to the property
//  structure. It contains contains routines for reading properties of
//  the driver info property set.

namespace ICScanner
{
    internal class TISDriverInfoPropertySet
    {
        /// <summary>
        /// Define the supported requests.
        /// </summary>
        private enum RequestID
        {
            /// <summary>
            /// Request numbers sent to the driver: DriverInfo is answered with the DriverInfo
            /// struct and DeviceInfo with the DeviceInfo struct.
            /// </summary>
            DriverInfo = 0x0000, // Driver & host interface info. 
            DeviceInfo = 0x0001, // Device info.
        }

        static Guid TISDriverInfoPropertySetID = new Guid("8e4deef8-b53b-4a30-b9b6-afbbcbd182b4");

        IKSPropertySet _ksps;

        public TISDriverInfoPropertySet(IKSPropertySet ksps)
        {
            if (!KsPropertySet.IsPropertySetSupported(ksps, TISDriverInfoPropertySetID, (int)RequestID.DeviceInfo))
            {
                throw new Exception("The specified interface does not support the DriverInfo custom property set.");
            }
            _ksps = ksps;
        }

        //----------------------------------------------------------------
        // The definition of the data received with a DeviceInfo Request
        [StructLayout(LayoutKind.Sequential)]
        private struct DeviceInfo
        {
            /// <summary>
            /// Fields are declared in the order and size of the driver's reply, so fields with no
            /// accessor still have to stay to keep the offsets of later fields right.
            /// </summary>
            private uint _vendorId;
            /// <summary>
            /// Fixed 128-byte inline buffers that ModelName and VendorName read as UTF-16 text up
            /// to the first null character, which leaves room for 64 characters.
            /// </summary>
            private unsafe fixed byte _vendorNameBuffer[128];
            private unsafe fixed byte _modelNameBuffer[128];
            private long _serialNumber;
            private DeviceClass _deviceClass;
            private uint _deviceSubClass;
            private DeviceType _deviceType;
            private ulong _deviceVersion;
            private unsafe fixed byte _deviceAddInfo[128];

            public DeviceClass DeviceClass
            {
                get
                {
                    return _deviceClass;
                }
            }

            public uint DeviceSubClass
            {
                get
                {
                    return _deviceSubClass;
                }
            }

            public DeviceType DeviceType
            {
                get
                {
                    return _deviceType;
                }
            }

            public unsafe string ModelName
            {
                get
                {
                    // The buffer must be pinned with fixed to take its address, and the string is
                    // copied out before the pin is released.
                    fixed (byte* p = _modelNameBuffer)
                    {
                        return Marshal.PtrToStringUni((IntPtr)p);
                    }
                }
            }

            public unsafe string VendorName
            {
                get
                {
                    fixed (byte* p = _vendorNameBuffer)
                    {
                        return Marshal.PtrToStringUni((IntPtr)p);
                    }
                }
            }

        }

        //----------------------------------------------------------------
        // The definition of the data received with a DriverInfo Request
        [StructLayout(LayoutKind.Sequential)]
        private struct DriverInfo
        {
            // Driver info
            private DriverClass _driverClass;
            private uint _driverSubClass;
            /// <summary>
            /// The version parts are stored revision first; DriverVersion reorders them into major,
            /// minor, build, revision.
            /// </summary>
            private ushort _driverVersionRevision;
            private ushort _driverVersionBuild;
            private ushort _driverVersionMinor;
            private ushort _driverVersionMajor;
            /// <summary>
            /// A fixed char buffer holds 128 UTF-16 characters, 256 bytes, and is kept for the
            /// struct's size even though no accessor reads it.
            /// </summary>
            private unsafe fixed char DriverAddInfo[128];

            public DriverClass DriverClass
            {
                get
                {
                    return _driverClass;
                }
            }

            public Version DriverVersion
            {
                get
                {
                    // For stored values revision 0, build 1, minor 2 and major 3, this returns
                    // 3.2.1.0.
                    return new Version( _driverVersionMajor, _driverVersionMinor, _driverVersionBuild, _driverVersionRevision);
                }
            }
        }


        public DeviceClass DeviceClass
        {
            get
            {
                // Requests the whole DeviceInfo block just to return one field, so reading several
                // properties issues several driver requests.
                DeviceInfo info = KsPropertySet.Get<DeviceInfo>(_ksps, TISDriverInfoPropertySetID, (int)RequestID.DeviceInfo);
                return info.DeviceClass;
            }
        }

        public uint DeviceSubClass
        {
            get
            {
                DeviceInfo info = KsPropertySet.Get<DeviceInfo>(_ksps, TISDriverInfoPropertySetID, (int)RequestID.DeviceInfo);
                return info.DeviceSubClass;
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                DeviceInfo info = KsPropertySet.Get<DeviceInfo>(_ksps, TISDriverInfoPropertySetID, (int)RequestID.DeviceInfo);
                return info.DeviceType;
            }
        }

        public string ModelName
        {
            get
            {
                DeviceInfo info = KsPropertySet.Get<DeviceInfo>(_ksps, TISDriverInfoPropertySetID, (int)RequestID.DeviceInfo);
                return info.ModelName;
            }
        }

        public string VendorName
        {
            get
            {
                DeviceInfo info = KsPropertySet.Get<DeviceInfo>(_ksps, TISDriverInfoPropertySetID, (int)RequestID.DeviceInfo);
                return info.VendorName;
            }
        }

        public Version DriverVersion
        {
            get
            {
                // Issues the DriverInfo request and converts the four stored version parts.
                DriverInfo info = KsPropertySet.Get<DriverInfo>(_ksps, TISDriverInfoPropertySetID, (int)RequestID.DriverInfo);
                return info.DriverVersion;
            }
        }



    }
}
