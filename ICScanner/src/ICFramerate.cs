/*
 * Exposes the device frame rates as a list of strings and keeps a map from each string back to its
 * float rate. Update reloads both from the control and makes the highest rate the default and the
 * current value. Setting Value stops live video if it is running, applies the rate and restarts
 * live, raising the live and property notifications around these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
    class ICFramerate : ICPropertyBase, IListProperty
    {
        private List<string> framerates = new List<string>();
        private Dictionary<string, float> fpsDict = new Dictionary<string, float>();
        
        private string mValue;
        private string mDefault;

        private ICImagingControl mIC;

        public override void Reset()
        {
            this.Value = Default;
        }

        public ICFramerate(IScanner.IScanner scanner, ICImagingControl ic, PropertyID id)
            : base(scanner, id, PropertyType.ListProperty)
        {
            mIC = ic;
            Update();
        }

        public override bool Available
        {
            get { return true; }
        }

        public string Default
        {
            get { return mDefault; }
        }

        public override bool ReadOnly
        {
            get { return false; }
        }

        public override void Update()
        {
            // A valid device without frame rate control makes this throw. Because the constructor
            // calls Update, construction fails and the factory skips the property.
            if (mIC.DeviceValid && !mIC.DeviceFrameRateAvailable)
                {
                    IsValid = false;
                    throw new Exception();
                }

            // DeviceFrameRates = Liste aller möglichen Framerates, = Window Capture Device Setting -> Framesize/Rate -> Frame Rate

            fpsDict = mIC.DeviceFrameRates.ToDictionary((fps) => fps.ToString());
            // Both collections use float.ToString, so list entries match dictionary keys. Two
            // rates that format alike would make ToDictionary throw on the duplicate key.
            framerates = (mIC.DeviceFrameRates.Select((fps) => fps.ToString())).ToList();
            // The highest rate becomes the default; e.g. rates 7.5, 15 and 30 give "30".
            mDefault = mIC.DeviceFrameRates.Max().ToString();
            Value = mDefault;
        }

        public List<string> Values
        {
            get
            {
                return framerates;
            }
        }

        public string Value
        {
            get { return mValue; }

            set
            {
                try
                {
                    // With no valid device, or if the check throws, the value is left unchanged
                    // and no notification is raised.
                    if (!mIC.DeviceValid)
                        return;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return;
                }
                if (framerates.Contains(value))
                {
                    RaisePropertyPreUpdate();
                    mValue = value;
                    bool wasRunning = mIC.LiveVideoRunning;
                    if (wasRunning)
                    {
                        RaiseOnLiveStop();
                        mIC.LiveStop();
                        RaiseOnLiveStopped();
                    }
                    mIC.DeviceFrameRate = fpsDict[value];
                    if (wasRunning)
                    {
                        RaiseOnLiveStart();
                        mIC.LiveStart();
                    }
                    RaisePropertyUpdate();
                }
                else
                {
                    throw new Exception("Framerate does not exist.");
                }
            }
        }
    }
}
