/*
 * Reports one fixed DPI figure for the connected camera as a read-only list property whose
 * minimum, maximum, default and only list entry are the same number. The figure comes from a
 * camera element in paperformats.xml whose name attribute equals the device name; when the file,
 * the element or a usable dpi attribute is missing, 221.71 is used. The lookup runs once in the
 * constructor, so later edits to the file take effect only for a new instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using IScanner;
using TIS.Imaging;
using Util;

namespace ICScanner
{
    class ICDPI : ICPropertyBase, IAbsoluteValuesProperty
    {
        TIS.Imaging.ICImagingControl _IC;

        double mDPI = 221.71f;
        List<double> mDPIs;

        public override void Reset()
        {
        }

        public ICDPI(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, IScanner.PropertyID id)
            : base(scanner, id, PropertyType.ListProperty)
        {
            _IC = ic;

            if (!QueryCameraDPI())
            {
                mDPI = 221.71f;
            }
            // Built after the lookup so the single list entry matches the figure that was found.
            mDPIs = new List<double> { mDPI };
        }

        public override bool Available
        {
            get { return true; }
        }

        public override bool ReadOnly
        {
            get { return true; }
        }

        public override void Update()
        {
        }
        public double Default
        {
            get { return mDPI; }
        }

        public double Minimum
        {
            get { return mDPI; }
        }

        public double Maximum
        {
            get { return mDPI; }
        }

        public List<double> Values
        {
            get { return mDPIs; }
        }
        public double Value
        {
            get
            {
                return mDPI;
            }
            // Writes are ignored, so the property keeps reporting the configured figure.
            set
            {
            }
        }

        private bool QueryCameraDPI()
        {
            bool fileFound = false;
            XmlDocument Papers = new XmlDocument();
            // With no resolver, references in the document to external resources are not fetched
            // while loading.
            Papers.XmlResolver = null;
            try
            {
                string filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "paperformats.xml");
                if (!File.Exists(filepath))
                {
                    // The application folder is checked first, then its ScannerProperties
                    // subfolder; if neither has the file, Load throws, the failure is logged and
                    // the default stays.
                    filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScannerProperties\\paperformats.xml");
                }                
                Papers.Load(filepath);
                fileFound = GetCameraPropertiesFromXML(Papers);
            }

            catch (Exception ex)
            {
                Log.WriteLine("Failed to load Paperformats." + ex.Message);
            }
            return fileFound;
        }

        private bool GetCameraPropertiesFromXML(XmlDocument Papers)
        {
            bool found = false;
            XmlNode Root = Papers.DocumentElement;
            XmlNodeList ScannerList = Root.SelectNodes("camera");
            CultureInfo cultureInfo = CultureInfo.InstalledUICulture;
            // A copy of the UI culture's number format with '.' as the decimal separator, so
            // "300.5" parses as 300.5 even where the culture writes decimals with a comma.
            NumberFormatInfo numberFormatInfo = (NumberFormatInfo)cultureInfo.NumberFormat.Clone();
            numberFormatInfo.NumberDecimalSeparator = ".";
            if (Root != null)
            {
                // There is no break, so every matching element is processed and the last one
                // decides mDPI.
                foreach (XmlNode node in ScannerList)
                {
                    if (node.Attributes["name"] != null && node.Attributes["name"].Value == _IC.Device &&
                        node.Attributes["dpi"] != null)
                    {                        
                        try
                        {
                            mDPI = Convert.ToDouble(node.Attributes["dpi"].Value, numberFormatInfo);
                            // A zero DPI is rejected and replaced by the fallback without marking
                            // the lookup as successful.
                            if (mDPI == 0)
                            {
                                mDPI = 221.71;
                                Log.WriteLine("Invalid dpi = 0.0 in paperformats.xml for " + _IC.Device);
                            }
                            else
                            {
                                found = true;
                            }
                        }
                        catch
                        {
                            mDPI = 221.71;
                            Log.WriteLine("Invalid dpi in paperformats.xml for " + _IC.Device);
                        }
                    }
                }
            }
            return found;
        }
    }
}
