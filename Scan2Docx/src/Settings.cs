using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IScanner;

namespace Scan2Docx
{
    /// <summary>
    /// The scanner settings dialog: the device list and one control per property of the open
    /// scanner, chosen by the property's type. A change in a control is written into its
    /// property; UpdatePropertyControls shows changes made elsewhere.
    /// </summary>
    public partial class Settings : Form
    {
        /// <summary>
        /// Names the device the user chose.
        /// </summary>
        public class ScannerEventArgs : EventArgs
        {
            /// <summary>
            /// Creates the arguments for a device name.
            /// </summary>
            public ScannerEventArgs(string deviceName)
            {
                DeviceName = deviceName;
            }

            /// <summary>
            /// The chosen device.
            /// </summary>
            public string DeviceName { get; private set; }
        }

        /// <summary>
        /// Raised when the user chooses a device in the list.
        /// </summary>
        public event EventHandler<ScannerEventArgs> DeviceChanged;

        /// <summary>
        /// Raised by the button that opens the device's own property dialog.
        /// </summary>
        public event EventHandler PropertyDialogClicked;

        /// <summary>
        /// Stand-in for the Windows power setting "processor idle states" (this host has none):
        /// the value is only kept; config.xml stores it.
        /// </summary>
        public static bool ProcessorIdleStatesEnable { get; set; }

        /// <summary>
        /// 1 turns the view by 180 degrees after every scan; config.xml stores it.
        /// </summary>
        public static int AutomaticRotation { get; set; }

        private ScannerManager _scannerManager;
        private IScanner.IScanner _scanner;
        private readonly Dictionary<IProperty, Control> _propertyControls = new Dictionary<IProperty, Control>();
        /// <summary>
        /// Set while controls are filled from the code, so that no change is written back.
        /// </summary>
        private bool _updating;

        /// <summary>
        /// Creates the dialog; either argument may be null.
        /// </summary>
        public Settings(ScannerManager scannerManager, IScanner.IScanner scanner)
        {
            InitializeComponent();
            Icon = Properties.Resources.S2D_Icon;
            _scannerManager = scannerManager;
            chkPerformance.Checked = !ProcessorIdleStatesEnable;
            Reset(scanner);
        }

        /// <summary>
        /// Fills the device list from the scanner manager and selects the open device.
        /// </summary>
        public void UpdateDeviceList()
        {
            _updating = true;
            cboDevices.Items.Clear();
            if (_scannerManager != null)
            {
                cboDevices.Items.AddRange(_scannerManager.Devices.ToArray());
            }
            cboDevices.SelectedItem = _scanner != null ? _scanner.Name : null;
            _updating = false;
        }

        /// <summary>
        /// Shows the properties of scanner (none for null) and translates the dialog again.
        /// </summary>
        public void Reset(IScanner.IScanner scanner)
        {
            _scanner = scanner;
            LocalizationManager.UpdateControlText(this);
            tblProperties.SuspendLayout();
            tblProperties.Controls.Clear();
            _propertyControls.Clear();
            tblProperties.RowCount = 0;
            if (scanner != null && scanner.DeviceValid)
            {
                foreach (IProperty property in scanner.Properties)
                {
                    Control control = CreatePropertyControl(property);
                    if (control == null)
                    {
                        continue;
                    }
                    control.Tag = property;
                    control.Enabled = property.Available && !property.ReadOnly;
                    _propertyControls.Add(property, control);
                    tblProperties.Controls.Add(new Label { Text = property.Name, AutoSize = true, Anchor = AnchorStyles.Left }, 0, tblProperties.RowCount);
                    tblProperties.Controls.Add(control, 1, tblProperties.RowCount);
                    if (property.hasDialog)
                    {
                        Button dialogButton = new Button { Text = "...", Width = 30 };
                        dialogButton.Click += (sender, e) => property.ShowDialog();
                        tblProperties.Controls.Add(dialogButton, 2, tblProperties.RowCount);
                    }
                    tblProperties.RowCount++;
                }
                lblResolution.Text = string.Format("{0} x {1}", scanner.Width, scanner.Height);
            }
            else
            {
                lblResolution.Text = string.Empty;
            }
            tblProperties.ResumeLayout();
            UpdatePropertyControls();
            cmdProperties.Enabled = scanner != null;
        }

        /// <summary>
        /// Shows each property's current value in its control.
        /// </summary>
        public void UpdatePropertyControls()
        {
            _updating = true;
            foreach (KeyValuePair<IProperty, Control> pair in _propertyControls)
            {
                switch (pair.Key)
                {
                    case IRangeProperty range:
                        TrackBar trackBar = (TrackBar)pair.Value;
                        trackBar.Value = Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, range.Value));
                        break;
                    case ISwitchProperty switchProperty:
                        ((CheckBox)pair.Value).Checked = switchProperty.Switch;
                        break;
                    case IListProperty list:
                        ((ComboBox)pair.Value).SelectedItem = list.Value;
                        break;
                    case IFilterProperty filter:
                        ((CheckBox)pair.Value).Checked = filter.Enabled;
                        break;
                    case IAbsoluteValuesProperty absolute:
                        NumericUpDown numberBox = (NumericUpDown)pair.Value;
                        numberBox.Value = Math.Max(numberBox.Minimum, Math.Min(numberBox.Maximum, (decimal)absolute.Value));
                        break;
                }
                pair.Value.Enabled = pair.Key.Available && !pair.Key.ReadOnly;
            }
            _updating = false;
        }

        /// <summary>
        /// The control for one property by its kind: range: slider; switch: check box; list:
        /// drop-down; one-push: button; filter: check box; absolute value: number box. Other
        /// kinds get none. The kind is the interface the property implements (the scanner's DPI
        /// property names ListProperty as its Type but is an absolute value).
        /// </summary>
        private Control CreatePropertyControl(IProperty property)
        {
            switch (property)
            {
                case IRangeProperty range:
                    TrackBar trackBar = new TrackBar { Minimum = range.Minimum, Maximum = range.Maximum, TickStyle = TickStyle.None, AutoSize = false, Height = 30, Width = 200 };
                    trackBar.ValueChanged += (sender, e) => { if (!_updating) range.Value = trackBar.Value; };
                    return trackBar;
                case ISwitchProperty switchProperty:
                    CheckBox switchBox = new CheckBox { AutoSize = true };
                    switchBox.CheckedChanged += (sender, e) => { if (!_updating) switchProperty.Switch = switchBox.Checked; };
                    return switchBox;
                case IListProperty list:
                    ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
                    comboBox.Items.AddRange(list.Values.ToArray());
                    comboBox.SelectedIndexChanged += (sender, e) => { if (!_updating && comboBox.SelectedItem != null) list.Value = (string)comboBox.SelectedItem; };
                    return comboBox;
                case IOnePushProperty push:
                    Button pushButton = new Button { Text = property.Name, AutoSize = true };
                    pushButton.Click += (sender, e) => push.Push();
                    return pushButton;
                case IFilterProperty filter:
                    CheckBox filterBox = new CheckBox { AutoSize = true };
                    filterBox.CheckedChanged += (sender, e) => { if (!_updating) filter.Enabled = filterBox.Checked; };
                    return filterBox;
                case IAbsoluteValuesProperty absolute:
                    NumericUpDown numberBox = new NumericUpDown { Minimum = (decimal)absolute.Minimum, Maximum = (decimal)absolute.Maximum, DecimalPlaces = 2, Width = 100 };
                    numberBox.ValueChanged += (sender, e) => { if (!_updating) absolute.Value = (double)numberBox.Value; };
                    return numberBox;
            }
            return null;
        }

        private void cboDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_updating && cboDevices.SelectedItem != null && DeviceChanged != null)
            {
                DeviceChanged(this, new ScannerEventArgs((string)cboDevices.SelectedItem));
            }
        }

        private void cmdProperties_Click(object sender, EventArgs e)
        {
            if (PropertyDialogClicked != null)
            {
                PropertyDialogClicked(this, EventArgs.Empty);
            }
        }

        private void chkPerformance_CheckedChanged(object sender, EventArgs e)
        {
            ProcessorIdleStatesEnable = !chkPerformance.Checked;
        }
    }
}
