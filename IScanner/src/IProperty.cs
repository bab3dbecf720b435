/*
 * Defines what scanner settings share: PropertyID says which setting it is, PropertyType says
 * which specialised interface describes its value, and IProperty holds the common members,
 * including change events and live-mode events. Values live only on the derived interfaces, such
 * as IRangeProperty, so a holder of an IProperty needs Type to know which to use.
 */
using System;

namespace IScanner
{
    public enum PropertyID
    {
        Framerate,
        LowPerformanceMode,
        ColorFormat,
        PaperFormat,
        ScannerSource,
        Pages,
        LivePreview,
        PreviewScan,
        Exposure,
        AutoExposure,
        Brightness,
        UnsharpMask,
        Contrast,
        Contrast2,
        AutoContrastValue,
        Gamma,
        Hue,
        Saturation,
        WhiteBalance,
        Gain,
        FocusOnePush,
        FocusRange,
        VFlip,
        HFlip,
        AutoColor,
        DPI,
        VideoFormat,
        PerspectiveCorrection,
        Hdr,
        Iris,
        CrossFocus,
        Destination,
        FirmwareVersion
    }

    /// <summary>
    /// Travels with the ID in PropertyUpdateEventArgs so a handler knows how to read the boxed
    /// Value.
    /// </summary>
    public enum PropertyType
    {
        RangeProperty,
        ListProperty,
        SwitchProperty, // on/off 
        FlagProperty,
        OnePushProperty,
        FilterProperty,
        IAbsoluteValuesProperty
    }

    public interface IProperty
    {
        event EventHandler<PropertyUpdateEventArgs> PropertyPreChanged;
        event EventHandler<PropertyUpdateEventArgs> PropertyChanged;
        event EventHandler OnLiveStart;
        event EventHandler OnLiveStop;
        event EventHandler OnLiveStopped;

        void Update();
        void UpdateLocalization();
        void Reset();
        IScanner Scanner { get; }
        string Name { get; }
        bool IsValid { get; }
        PropertyID ID { get; }
        PropertyType Type { get; }
        bool Available { get; }
        bool ReadOnly { get; }
        string MetaData { get; }
        bool hasDialog { get; }
        void ShowDialog();
    }
}
