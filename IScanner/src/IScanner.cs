/*
 * Declares the device layer: an IScannerFactory lists device names and creates an IScanner for one
 * of them, and the IScanner exposes its IProperty list, image capture through ScanImage or the
 * ImageAvailable event, a Region rectangle, and state saving to files. The three EventArgs classes
 * carry event payloads: a grabbed Bitmap, the lost IScanner, and a property's ID, type and
 * optional value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace IScanner
{
    public interface IScannerFactory
    {
        /// <summary>
        /// ScannerManager maps each name in Devices to the first factory listing it and passes that
        /// name here; a name no factory lists makes it throw instead.
        /// </summary>
        IScanner CreateScanner(string name);        
		List<string> Devices { get; }
    }

    public interface IScanner
    {
        IProperty FindProperty(PropertyID id);
        void Close();
        void ShowPropertyDialog(IntPtr hwnd);
        string Name { get; }
        List<IProperty> Properties { get; }
        event EventHandler<ImageGrabedEventArgs> ImageAvailable;
        event EventHandler<DeviceLostEventArgs> DeviceLost;
        event EventHandler<PropertyUpdateEventArgs> OnPropertyChanged;
        event EventHandler<PropertyUpdateEventArgs> OnPropertyPreChanged;
        event EventHandler OnLiveStart;
        event EventHandler OnLiveStop;
        event EventHandler OnLiveStopped;
        event EventHandler OnDevicePrepare;
        event EventHandler OnDevicePrepared;
        event EventHandler OnNoImagesInLiveMode;
        
        bool DeviceValid { get; }

        Bitmap ScanImage();
        void Reset();
        int Width { get; }
        int Height { get; }
        string PaperFormat { get; }
        Rectangle Region { get; set; }

        void SaveDeviceState(string filename);
        void LoadDeviceState(string filename);
        float GetDpi();
        float GetDeviceDPI();

		void StartLive();
		void StopLive();
        void UpdateLocalization();
    }

    /// <summary>
    /// Keeps the caller's Bitmap instance itself, so every handler sees the same object the sender
    /// passed.
    /// </summary>
    public class ImageGrabedEventArgs : EventArgs
    {
        private Bitmap _bitmap;
        public ImageGrabedEventArgs(Bitmap img)
        {
            _bitmap = img;
        }
        public Bitmap Bitmap
        {
            get { return _bitmap; }
        }
    }

    /// <summary>
    /// Device returns whatever IScanner the constructor got.
    /// </summary>
    public class DeviceLostEventArgs : EventArgs
    {
        private IScanner scanner;

        public DeviceLostEventArgs(IScanner scanner)
        {
            this.scanner = scanner;
        }
        public IScanner Device
        {
            get { return scanner; }
        }
    }

    public class PropertyUpdateEventArgs : EventArgs
    {
        private PropertyID _id;
        private PropertyType _type;
        private object _value;
        /// <summary>
        /// This overload leaves Value null, so handlers must check it before use.
        /// </summary>
        public PropertyUpdateEventArgs(PropertyID id, PropertyType type)
        {
            _id = id;
            _type = type;
            _value = null;
        }

        public PropertyUpdateEventArgs(PropertyID id, PropertyType type, object value)
        {
            _id = id;
            _type = type;
            _value = value;
        }

        public PropertyID ID { get { return _id; } }
        public PropertyType Type { get { return _type; } }
        public object Value { get { return _value; } }
    }
}
