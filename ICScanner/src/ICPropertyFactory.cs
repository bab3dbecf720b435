/*
 * Builds the property list for an imaging control. It visits each PropertyID in enum order: ids in
 * the VCD table wrap the matching device interface, and ids in the virtual table are created by
 * reflection. Only properties that report IsValid are kept. The resulting lists live in a static
 * dictionary keyed by control and shared by all factory instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
    class ICPropertyFactory
    {
        private struct VCDInfo
        {
            public string VCDId;
            public string VCDElement;
            public string VCDInterface;
        }

        /// <summary>
        /// Maps ids to a device property lookup made of id, element and interface; every entry here
        /// uses the range interface.
        /// </summary>
        private Dictionary<PropertyID, VCDInfo> VCDProperties = new Dictionary<PropertyID, VCDInfo>
        {
            { PropertyID.Contrast,
                new VCDInfo() { VCDId=VCDIDs.VCDID_Contrast , VCDElement=VCDIDs.VCDElement_Value , VCDInterface=VCDIDs.VCDInterface_Range}},
            { PropertyID.Hue,
                new VCDInfo() { VCDId=VCDIDs.VCDID_Hue , VCDElement=VCDIDs.VCDElement_Value , VCDInterface=VCDIDs.VCDInterface_Range}},
            { PropertyID.Saturation,
                new VCDInfo() { VCDId=VCDIDs.VCDID_Saturation , VCDElement=VCDIDs.VCDElement_Value , VCDInterface=VCDIDs.VCDInterface_Range}},
            { PropertyID.WhiteBalance,
                new VCDInfo() { VCDId=VCDIDs.VCDID_WhiteBalance , VCDElement=VCDIDs.VCDElement_Value , VCDInterface=VCDIDs.VCDInterface_Range}},
            { PropertyID.Gain,
                new VCDInfo() { VCDId=VCDIDs.VCDID_Gain , VCDElement=VCDIDs.VCDElement_Value , VCDInterface=VCDIDs.VCDInterface_Range}}
        };

        /// <summary>
        /// Ids served by classes created through reflection. Each type needs a public constructor
        /// taking the scanner, the control and the id, in that order.
        /// </summary>
        private Dictionary<PropertyID, Type> VirtualProperties = new Dictionary<PropertyID, Type>
        {
            { PropertyID.LowPerformanceMode, typeof(ICLowPerformanceMode) },
            { PropertyID.Framerate, typeof(ICFramerate) },
            { PropertyID.VideoFormat, typeof(ICVideoformat) },
            { PropertyID.ColorFormat, typeof(ICColorFormat) },
            { PropertyID.PaperFormat, typeof(ICPaperFormatNew) },
            { PropertyID.LivePreview, typeof(ICLivePreview) },
            { PropertyID.Brightness, typeof(ICBrightness) },
            { PropertyID.FocusOnePush, typeof(ICFocusOnePush) },
            { PropertyID.FocusRange, typeof(ICFocusRange) },
            { PropertyID.VFlip, typeof(ICVFlip) },
            { PropertyID.HFlip, typeof(ICHFlip) },
            { PropertyID.AutoColor, typeof (ICAutoColor) },
            { PropertyID.UnsharpMask, typeof(ICUnsharpMask) },
            { PropertyID.Contrast, typeof(ICContrast) },
            { PropertyID.Contrast2, typeof(ICContrast2) },
            { PropertyID.DPI, typeof(ICDPI) },
            { PropertyID.AutoContrastValue, typeof (ICAutoContrastValue) },
            { PropertyID.PerspectiveCorrection, typeof(ICPerspectiveCorrection) }
        };

        /// <summary>
        /// Static, so it holds each control's list for the life of the process, keyed by the
        /// control object.
        /// </summary>
        public static Dictionary<object, List<IProperty>> Properties = new Dictionary<object, List<IProperty>>();

        public List<IProperty> CreateProperties(ICImagingControl ic, ICScanner scanner)
        {
            // Building again for the same control replaces its earlier list instead of adding a
            // duplicate key; the earlier properties are disposed and their filters leave the
            // control's container, as the new properties add their own.
            if (Properties.ContainsKey(ic))
            {
                // Only old properties that implement IDisposable are disposed; the others are
                // simply dropped with the list.
                foreach (IDisposable old in Properties[ic].OfType<IDisposable>())
                {
                    old.Dispose();
                }
                FrameFilterContainer container = ic.Tag as FrameFilterContainer;
                if (container != null)
                {
                    container.ClearFilters();
                }
                Properties.Remove(ic);
            }

            List<IProperty> properties = new List<IProperty>();
            // The list is registered before it is filled, so the dictionary entry sees each
            // property as it is added.
            Properties.Add(ic, properties);

            foreach (PropertyID id in Enum.GetValues(typeof(PropertyID)))
            {
                // Contrast appears in both tables; excluding it here sends it down the virtual
                // path, so the filter-based ICContrast is used instead of the device range.
                if (VCDProperties.ContainsKey(id) && id != PropertyID.Contrast)
                {
                    VCDInfo currentInfo = VCDProperties[id];

                    VCDPropertyInterface vcdProperty = ic.VCDPropertyItems.FindInterface(currentInfo.VCDId,
                                                                                         currentInfo.VCDElement,
                                                                                         currentInfo.VCDInterface);
                    if (vcdProperty != null)
                    {
                        IProperty property = null;
                        
                        // With the current table only the range branch is reached; the switch and
                        // map-strings branches serve entries that use those interfaces.
                        if (currentInfo.VCDInterface == VCDIDs.VCDInterface_Switch)
                        {
                            property = new ICSwitchProperty(scanner, (VCDSwitchProperty) vcdProperty, id);
                        }
                        else if (currentInfo.VCDInterface == VCDIDs.VCDInterface_Range)
                        {
                            property = new ICRangeProperty(scanner, (VCDRangeProperty) vcdProperty, id);
                        }
                        else if (currentInfo.VCDInterface == VCDIDs.VCDInterface_MapStrings)
                        {
                            property = new ICListProperty(scanner, (VCDMapStringsProperty) vcdProperty, id);
                        }
                        
                        // A wrapper whose IsValid is false, or an interface string that matches no
                        // branch, adds nothing.
                        if(property != null && property.IsValid)
                        {
                            properties.Add(property);
                        }
                    }
                }
                else
                {
                    if (VirtualProperties.ContainsKey(id))
                    {
                        try
                        {
                            // Exceptions from a constructor arrive here wrapped by reflection and
                            // are swallowed, so that id is left out. This is where ICFramerate
                            // ends up when the device lacks frame rate control.
                            IProperty newprop = (IProperty)Activator.CreateInstance(VirtualProperties[id], scanner, ic, id);
                            if (newprop != null && newprop.IsValid)
                            {
                                properties.Add(newprop);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            return properties;
        }
    }
}
