/*
 * Creates scanners bound to this factory and lists the attached imaging devices. Devices
 * enumerates them through a temporary ICImagingControl that is disposed afterwards, keeping those
 * whose driver reports a subclass found in SupportedDevices. The IC property returns a fresh
 * ICImagingControl on every read, after tearing down the one it returned before.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TIS.Imaging;

using IScanner;

using ICScanner.COM;
using Util;
using System.Linq;

namespace ICScanner
{
    public class ICScannerFactory : IScannerFactory
    {
        private ICImagingControl mIC = null;

        public IScanner.IScanner CreateScanner(string name)
        {
            return new ICScanner(this, name);
        }

        /// <summary>
        /// Driver subclass values accepted by Devices.
        /// </summary>
        private List<uint> SupportedDevices = new List<uint>()
        {
            33879,
            33799,
            33863,
            33287,
            33543
        };

        /// <summary>
        /// Name fragments compared case-insensitively against device names.
        /// </summary>
        private List<string> IgnoreList = new List<string>()
        {
            "mc4",
            "sv1"
        };

        public  List<string> Devices
        {
            get
            {

                List<string> all = new List<string>();
                using (ICImagingControl ic = new ICImagingControl())
                {
                
                    foreach (Device device in ic.Devices)
                    {
                        try
                        {
                            // Reads the driver's subclass through the device's property-set
                            // interface; devices reporting any other subclass are skipped.
                            TISDriverInfoPropertySet info = new TISDriverInfoPropertySet(device.GetInternalInterface<IKSPropertySet>());
                            if (SupportedDevices.Contains(info.DeviceSubClass))
                                all.Add((string)device);
                        }
                        catch (Exception)
                        {
                            // A device whose driver info cannot be read is still listed unless its
                            // name contains an entry from IgnoreList.
                            if(!IgnoreList.Any(s => device.Name.ToUpper().Contains(s.ToUpper())))
                                all.Add((string)device);
                        }
                    }
                }
                return all;
            }
        }

        #region IIC Members

        public TIS.Imaging.ICImagingControl IC
        {
            get
            {
                // Each read disposes the control returned before, so callers must not keep using
                // an earlier instance.
                if (mIC != null)
                {
                    // Live video is stopped, and the sink, which must be a FrameHandlerSink for
                    // the cast to succeed, is detached and disposed before the control itself. A
                    // full collection then runs and pending finalizers are awaited before the new
                    // control is created.
                    mIC.LiveStop();
                    FrameHandlerSink fhs = (FrameHandlerSink)mIC.Sink;
                    mIC.Sink = null;
                    fhs.Dispose();
                    mIC.Dispose();
                    mIC = null;
                    GC.Collect();
                    GC.WaitForFullGCComplete();
                    GC.WaitForPendingFinalizers();

                }
                mIC = new ICImagingControl();

                return mIC;
            }
        }
        
        #endregion

      
    }
}
