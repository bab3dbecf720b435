/*
 * Supplies the list of paper formats a user can pick for the current camera, with optional
 * metadata text per format. The constructor first tries paperformats.xml, picking the camera entry
 * that matches the scanner's hardware ID or the device name, then the entry for the selected UI
 * language. If that yields no formats, it falls back to three built-in entries, in inches for
 * "en-US" and in centimetres otherwise. Value accepts only entries of that list and raises
 * pre-update and update events around the change, and MetaData looks up the text stored for the
 * current value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

using TIS.Imaging;

using IScanner;
using Util;

namespace ICScanner
{
    class ICPaperFormatNew : ICPropertyBase, IListProperty
    {
        /// <summary>
        /// The available format strings; the same strings serve as the keys for Value, Default and
        /// _metaInfos.
        /// </summary>
        private List<string> mPaperFormats;
        private string mDefault;
        private string mValue;
        private ICImagingControl _IC;

        /// <summary>
        /// Maps a format name to the text that followed its slash in the XML; entries exist only
        /// for formats that had non-empty text there.
        /// </summary>
        Dictionary<string, string> _metaInfos = new Dictionary<string, string>();
        #region Constructor

        public ICPaperFormatNew(IScanner.IScanner scanner, ICImagingControl ic, PropertyID id):
            base(scanner, id, PropertyType.ListProperty)
        {
            this._IC = ic;

           
             // get paper formats
            if (LoadCameraPaperformats() == false)
            {
                // fall back to the built-in paper formats
                if (Scan2Docx.LocalizationManager.SelectedLanguage == "en-US")
                {
                    this.mPaperFormats = new List<string>{"8.66 x 11.46 Inch @ 221.71 DPI",
                    "5.27 x 7.05 Inch @ 363.94 DPI",
                    "1.49 x 2.04 Inch @ 1283.34 DPI" };

                    this.mDefault = "8.66 x 11.46 Inch @ 221.71 DPI";
                    this.mValue = "8.66 x 11.46 Inch @ 221.71 DPI";
                }
                else
                {
                    this.mPaperFormats = new List<string>{"22.0 x 29.1 cm @ 221.71 DPI",
                    "13.4 x 17.9 cm @ 363.94 DPI",
                    "3.8 x 5.0 cm @ 1283.34 DPI" };

                    this.mDefault = "22.0 x 29.1 cm @ 221.71 DPI";
                    this.mValue = "22.0 x 29.1 cm @ 221.71 DPI";
                }
              
            }
            
        }

        #endregion

        #region Methods

        public override string MetaData
        {
            get
            {
                // A format without metadata yields an empty string rather than a missing-key
                // error.
                if (_metaInfos.ContainsKey(mValue))
                    return _metaInfos[mValue];

                return string.Empty;
            }
        }

        public override bool Available
        {
            get
            {
                return true;
            }
        }

        public override bool ReadOnly
        {
            get
            {
                return false;
            }
        }

        public override void Update()
        {
        }

        public override void Reset()
        {
         
            this.Value = this.Default;
        }

        #endregion
      
        #region Properties
        public string Default
        {
            get
            {
                return mDefault;
            }
        }

        #endregion

        #region IListProperty Members

        public List<string> Values
        {
            get { return mPaperFormats; }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
            set
            {
                // Matching is exact and case-sensitive against the list, so a value whose spacing
                // differs from the XML text is rejected with an exception and no events are
                // raised.
                if (this.mPaperFormats.Contains(value))
                {
                    RaisePropertyPreUpdate();
                    this.mValue = value;
                    RaisePropertyUpdate();
                }
                else
                {
                    throw new Exception("Paper format does not exist.");
                }
            }
        }

        #endregion

        #region Private

        private bool LoadCameraPaperformats()
        {
            bool result = false;

            XmlDocument itsPapers = new XmlDocument();

            try
            {
                // The application base directory is tried first and the ScannerProperties
                // subfolder second; if loading or parsing throws, the message is logged and false
                // is returned, so the constructor uses its built-in list.
                string Path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"paperformats.xml");
                if (System.IO.File.Exists(Path) == false)
                    Path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"ScannerProperties\paperformats.xml");
                itsPapers.Load(Path);

                result = GetPaperPropertiesFromXML(itsPapers);
            }
            catch (Exception ex)
            {
                Log.WriteLine("Failed to load Paperformats." + ex.Message);
            }

            return result;
        }

        private bool GetPaperPropertiesFromXML(XmlDocument Papers)
        {
            bool result = false;

            XmlNode Doc = Papers.DocumentElement;
            // Only direct "camera" children of the root element are considered.
            XmlNodeList Cams = Doc.SelectNodes("camera");

            ICScanner scanner = (ICScanner)this.Scanner;
            if (Doc != null)
            {
                foreach (XmlNode Cam in Cams)
                {
                    if (Cam.Attributes["name"] != null)
                    {
                        // Both attributes hold comma-separated lists. A camera entry applies when
                        // any id equals the scanner's HardwareID text, or any name equals the
                        // device name or is a prefix of it, so a name "ABC" matches a device "ABC
                        // 123".
                        string[] ids = Cam.Attributes["id"].Value.Split(',');
                        string[] names = Cam.Attributes["name"].Value.Split(',');
                        
                        if (!(ids.Any(id => id == scanner.HardwareID.ToString()) || names.Any(name => name == this._IC.Device || this._IC.Device.StartsWith(name))))
                            continue;

                        XmlNodeList languages = Cam.SelectNodes("language");
                        foreach (XmlNode node in languages)
                        {
                            // Only the first language node whose lang attribute equals the
                            // selected UI language is read for this camera.
                            if (node.Attributes["lang"] != null && node.Attributes["lang"].Value == Scan2Docx.LocalizationManager.SelectedLanguage)
                            {
                                result = GetPaperFormatsFromXML(node.SelectNodes("format"));
                                break;
                            }
                        }
                    
                        // A matching camera whose language node gave no formats does not end the
                        // search; the loop moves on to later camera entries.
                        if (result == true)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }


        private bool GetPaperFormatsFromXML(XmlNodeList Formats)
        {
            bool result = false;

            // The list and both selections are cleared before parsing. A node with no formats
            // therefore leaves an empty list and returns false, which the callers treat as not
            // found.
            mPaperFormats = new List<string>();
            mDefault = "";
            mValue = "";

            foreach (XmlNode Format in Formats)
            {
                string val = Format.InnerText;

                if (val.Contains("/"))
                {
                    try
                    {
                        // Text such as "A4/portrait" becomes list entry "A4" with metadata
                        // "portrait"; for "a/b/c" the entry is "a" and the metadata "b", and "c"
                        // is dropped.
                        string[] parts = val.Split('/');
                        string name = parts[0];
                        string info = parts[1];

                        if (info != string.Empty)
                            _metaInfos[name] = info;
                        
                        val = val.Remove(val.IndexOf('/'));
                    }
                    catch { }
                }

                mPaperFormats.Add(val);
                // A default or value attribute of "1" marks that entry; if several entries carry
                // it, the last one wins.
                if (Format.Attributes["default"] != null && Format.Attributes["default"].Value == "1")
                {
                    mDefault = val;
                }
                if (Format.Attributes["value"] != null && Format.Attributes["value"].Value == "1")
                {
                    mValue = val;
                }

                result = true;
            }

            //set default if not specified (a node without formats yields none)
            if (mDefault == "" && result)
            {
                // Without marked entries, the first format becomes both default and current value,
                // e.g. formats "A4" and "A5" with no attributes give default and value "A4".
                mDefault = mPaperFormats[0];
            }
            if (mValue == "" && result)
            {
                mValue = mPaperFormats[0];
            }

            return result;
        }

        #endregion

    }
}
