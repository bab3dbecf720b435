/*
 * Provides the shared base for frame filters: subclasses implement Transform(src, dest) and
 * inherit one modeless settings dialog per filter instance. An attribute records a display name,
 * bounds and default for a numeric property, and an event-args type carries a bitmap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
    [AttributeUsage(AttributeTargets.Property)]
    public class FilterRangeParameter : Attribute
    {
        public string Name { get; private set; }
        public float Min { get; private set; }
        public float Max { get; private set; }
        public float Default { get; private set; }

        public FilterRangeParameter(string name, float min, float max, float _default)
        {
            Name = name;
            Min = min;
            Max = max;
            Default = _default;
        }
    }

    public class MyImageAvailableEventArgs : EventArgs
    {
        public Bitmap Image { get; internal set; }
    }

    public abstract class FilterBase : IFilter
    {
        private FilterDialog _dialog;

        public bool HasDialog {get; protected set;}
        public bool Enabled {get;set;}

        public abstract void Transform(IFrame src, IFrame dest);

        /// <summary>
        /// The dialog is created lazily, and created again after it has been closed and disposed; a
        /// call while it is already open only brings it to the front.
        /// </summary>
        public void ShowDialog()
        {
            if (null == _dialog || _dialog.IsDisposed)
                _dialog = new FilterDialog(this);
            if (_dialog.Visible)
            {
                _dialog.Focus();
                return;
            }
            _dialog.Show();
        }
    }
}
