/*
 * Runs the main window of a document scanner front end. It opens a scanner device chosen from a
 * saved configuration, shows its live frames in a zoomable view with a crop rectangle, and turns
 * each scan into a JPEG page in a temp folder that then appears in a page strip. Pages, whether
 * scanned or imported, can be renamed, resequenced, deleted, printed, saved as image files or
 * exported as one PDF. Scanning, export and import run on threads that hand their results back to
 * the UI thread through Invoke. Shared state lives in the form: the current scanner, the crop
 * rectangle and angle held by the view, the temp and config folders, and the localized strings
 * cached by SetLanguage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Threading;

using IScanner;
using ICScanner;
using PluginInterface;
using VerticalImageStrip2;
using ScrollZoomWindow;
using dwmGlassBar;
using FootSwitch;


namespace Scan2Docx
{
	/// <summary>
	/// The single form of the application. Scan, export and import work runs on threads it starts,
	/// and that work reaches the controls through Invoke on this form, so those calls need the
	/// window handle to exist.
	/// </summary>
	public class ICScannerApplication : Form
	{
		/// <summary>
		/// Starts the updater process, then builds the designer controls, the menu, the icon and
		/// the manual layout. The localization resource is set at the end of the constructor,
		/// before Load runs, because Load can already ask LocalizationManager for strings when
		/// InitTempPath finds files left in the temp folder.
		/// </summary>
		public ICScannerApplication()
		{
			string UpdaterLanguage = "en_US";
			// CodeBase is a URI, and LocalPath turns it into a file system path. The path is
			// wrapped in quotes so that a path containing spaces reaches the updater as one
			// argument.
			string ApplicationName = string.Format("\"{0}\"", new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
			string FileName = string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");
			string Arguments = "Scan2Docx";

			try
			{
				// The updater receives the arguments: en_US, then the quoted application path,
				// then Scan2Docx. If the start throws, for example because Updater.exe is absent,
				// the exception is logged and startup goes on.
				System.Diagnostics.Process.Start(FileName, string.Format("{0} {1} {2}", UpdaterLanguage, ApplicationName, Arguments));
			}
			catch(Exception e)
			{
                Util.Log.WriteLine(e.ToString());
			}

			InitializeComponent();
			Menu = mainMenu1;
            this.Icon = Scan2Docx.Properties.Resources.S2D_Icon;
            // Sizes the split container from the current ClientRectangle, so it needs the controls
            // created by InitializeComponent just above.
            UpdateLayout();

            // Write to Logfile
            Util.Log.WriteLine("Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // Init path for localization textfiles
            LocalizationManager.Resource = new System.Resources.ResourceManager("Scan2Docx.Localization", Assembly.GetExecutingAssembly());
		}
		[DllImport("AutoWB.dll", EntryPoint = "optimized_memcpy", CallingConvention = CallingConvention.Cdecl)]
		unsafe static extern void* memcpy(void* dest, void* src, int count);

		#region Private members

		/// <summary>
		/// These are lower-case extensions with a leading dot. ImportFiles compares each chosen
		/// file's lower-cased extension against this list, so a type missing here is refused on
		/// import even if the import dialog filter offers it.
		/// </summary>
		private static string[] SupportedFiles = {".png", ".jpeg", ".bmp", ".docx", ".doc", ".pdf", ".jpg"};

		/// <summary>
		/// Holds the folder under ApplicationData that contains config.xml and one &lt;device
		/// name&gt;.xml per scanner. It stays null until InitProgramPath runs in Load.
		/// </summary>
		private static string _programPath = null;
        private static string _configFilename = "config.xml";
        /// <summary>
        /// This is public and static so that the static helpers GetFileName, FileExists and
        /// UpdateFilename can build temp paths. It is null until InitTempPath runs in Load.
        /// </summary>
        public static string _tempPath = null;
        /// <summary>
        /// The four localized strings below are filled only by a successful SetLanguage. Page names
        /// are built from _newPageName, so pages added before a language is selected get a name
        /// built from null.
        /// </summary>
        private string _newPageName = null;
        private string _exportInfo;
        private string _noImagesInfo;
        /// <summary>
        /// This is read by the ExportPDF worker thread when the PDF runs out of memory.
        /// </summary>
        public static string _outOfMemoryInfo;
		private ScannerManager _scannerManager  = null;
		private IScanner.IScanner _scanner = null;
		private Settings settingsDlg = null;
		private Printer _printer = null;
		/// <summary>
		/// Counts from 1 to 5 and then starts again at 1. It sets the number of dots that
		/// exportTimer_Tick appends to the title bar.
		/// </summary>
		private int _expCount = 0; // show export progress in titlebar
		/// <summary>
		/// Goes up by one for every page added by a scan or by AddItemToImageStrip. It is never
		/// reset in this class, not even when the list is cleared, so page numbers keep rising
		/// through a session.
		/// </summary>
		private int _scanCount = 0;

		/// <summary>
		/// True while the ExportPDF worker runs. UpdateGui then disables the export commands and
		/// keeps exportTimer running.
		/// </summary>
		private bool _pdfSaveRunning = false;
		/// <summary>
		/// Records which of the two zoom values the scale button set last, so that the next click
		/// switches to the other one.
		/// </summary>
		private bool _isZoom1on1 = false;
		/// <summary>
		/// While this is true, OnScannerImageAvailable drops frames. It is set when live video
		/// stops or a one-push focus starts, and cleared when live video starts or the focus
		/// finishes. It is volatile so that a write from one handler is seen by the frame handler
		/// without a cached value.
		/// </summary>
		private volatile bool _ended = false;

		//Foot Switch
		private FootSwitch.BRARERIXFootSwitch _TISFootSwitch;
		/// <summary>
		/// Rebuilt by every UpdatePlugins call and null before the first one, which is why each
		/// handler checks it before raising plug-in events.
		/// </summary>
		private PlugInAPIContext _pluginContext = null;
		/// <summary>
		/// Set by LoadConfiguration when the saved window state was maximized. It is applied only
		/// near the end of Load.
		/// </summary>
		private bool _onMaximize = false;

		/// <summary>
		/// Created in Load before LoadConfiguration fills it from config.xml. It is replaced
		/// whenever a save settings dialog returns OK, and it is written back by SaveConfiguration.
		/// </summary>
		private SaveImageSettings _imageSettings;
		#endregion

        public string ProgramPath { get { return _programPath; } }

        public ContextMenuStrip ImageListContextMenu
        {
            get { return dataView.ContextMenu; }
        }

        public System.Windows.Forms.MainMenu MainMenu
        {
            get { return mainMenu1; }
        }

        public string TempPath { get { return _tempPath; } }

        /// <summary>
        /// Returns the strip's own selection list, not a copy. RemoveItems copies it before it
        /// changes the strip.
        /// </summary>
        public List<ImageItem> SelectedItems
        {
            get { return dataView.SelectedItems; }
        }

        /// <summary>
        /// Gives the crop area in pixels of the camera frame. RelativeViewRect gives the same area
        /// as fractions, where (0, 0, 1, 1) is the whole frame.
        /// </summary>
        public Rectangle ViewRect
        {
            get { return scrollZoomWindow1.PixelRegion; }
        }

		public RectangleF RelativeViewRect 
		{ 
			get { return scrollZoomWindow1.CropRectangle; }
		}

        /// <summary>
        /// Rotation of the view in degrees. RotateLeft and RotateRight keep it at 0, 90, 180 or 270
        /// and write it on the view directly, bypassing this setter, so the glass bar handlers call
        /// UpdateGui themselves after rotating.
        /// </summary>
        public int Angle
        {
            get { return scrollZoomWindow1.Angle; }
            private set
            {
                scrollZoomWindow1.Angle = value;
                UpdateGui();
            }
        }

        #region Application events

        /// <summary>
        /// Runs the startup sequence. It prepares the temp and program folders, wires the page
        /// strip and view events, and loads the configuration, falling back to the first device
        /// that opens. It then adds the foot switch, starts live preview, the plug-ins and the GUI
        /// state, and closes the splash screen.
        /// </summary>
        private void ICScannerApplication_Load(object sender, EventArgs e)
        {
            glassBar1.UpdateDwmUI(); // refresh UI
            // Runs before any item handling, because it may import pages left from an earlier
            // session into the strip.
            InitTempPath();
            InitProgramPath();

            // Must exist before LoadConfiguration, which loads the image save settings into this
            // object.
            _imageSettings = new SaveImageSettings();

            glassBar1.ItemClicked += glassBar1_ItemClicked;
            dataView.OnRenameItem += dataView_OnRenameItem;
            dataView.OnImportItem += dataView_OnImportItem;
            dataView.OnPreviewItem += dataView_OnPreviewItem;
            dataView.OnPrintItem += dataView_OnPrintItem;
            dataView.OnSaveItem += dataView_OnSaveItem;
            dataView.OnExportItem += dataView_OnExportItem;
            dataView.OnDeleteItem += dataView_OnDeleteItem;
            dataView.OnUpdated += dataView_OnSelectedItemChanged;
            dataView.ItemNameChanged += dataView_ItemNameChanged;
            // The strip gets the folders only after both Init calls have set them.
            dataView.TempPath = _tempPath;
            dataView.ProgramPath = _programPath;

            scrollZoomWindow1.RegionUpdate += scrollZoomWindow1_regionUpdate;
            // Uses the same value that the scale button sets when it leaves 1:1 zoom.
            scrollZoomWindow1.ZoomFactor = 1e-07f;

            // The main printer is bound to the strip's item collection once, here, and prints
            // whatever that collection holds when Print is called.
            _printer = new Printer(dataView.Items, _tempPath);
            // The selection printer in dataView_OnPrintItem is given the same margins.
            _printer.PageSettings.Margins = new System.Drawing.Printing.Margins(39, 39, 39, 39);

            try
            {
                // Its own try block covers only the reading of config.xml. Exceptions from
                // SetLanguage, from creating the ScannerManager, from SetDevice or from
                // LoadDeviceSettings, which rethrows, arrive in the catch block below.
                LoadConfiguration();
            }
            catch(Exception)
            {
                Util.Log.WriteLine("Failed to load config...");

                // try to use an arbitrary device
                if(_scannerManager != null)
                {
                    // The loop keeps the first device for which SetDevice does not throw. A
                    // CreateScanner call that returns null also ends the loop, so the check after
                    // the loop catches a device that was never opened.
                    if(_scannerManager.Devices != null && _scannerManager.Devices.Count > 0)
                    {
                        for(int i = 0; i < _scannerManager.Devices.Count; ++i)
                        {
                            try
                            {
                                SetDevice(_scannerManager.Devices[i]);
                                break;
                            }
                            catch
                            {
                                Util.Log.WriteLine("failed to init device: " + _scannerManager.Devices[i]);
                            }
                        }

                        if(_scanner == null || !_scanner.DeviceValid)
                        {
                            // No listed device could be opened, so the user picks one in the
                            // settings dialog.
                            ShowScannerSettingsDialog();
                        }
                    }
                    else
                    {
                        ShowScannerSettingsDialog();
                    }
                }
                else
                {
                    // could not obtain
                    MessageBox.Show(LocalizationManager.GetString("String_FailedToInit"), "Scan2Docx");
                    // Reached when the exception came before the ScannerManager existed, that is,
                    // from SetLanguage or from the ScannerManager constructor.
                    Close();
                }
                // Only the fallback path applies this quarter turn to the left. A configuration
                // that loads without error sets Angle from the saved rotation instead.
                RotateLeft();
            }

            // add foot switch control
            _TISFootSwitch = new FootSwitch.BRARERIXFootSwitch();
            // The foot switch is added as a control of the form, and each of its ButtonDown events
            // starts a scan through StartScanThread.
            Controls.Add(_TISFootSwitch);
            _TISFootSwitch.ButtonDown += _TISFootSwitch_ButtonDown;

            // The saved maximized state is applied here, after LoadConfiguration has read it.
            if (_onMaximize)
            {
                WindowState = FormWindowState.Maximized;
            }

            // EnableLivePreview may close the scanner and set _scanner to null. UpdatePlugins then
            // builds its context around whatever scanner is left.
            EnableLivePreview();
            UpdatePlugins();
            UpdateGui();

            SplashForm.Instance.Close();

            ResumeLayout();
            scrollZoomWindow1.Invalidate();
        }

        private void dataView_OnSelectedItemChanged(object sender, EventArgs e)
        {
            UpdateGui();
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so the form sees these keys before the focused
        /// child control. Most shortcuts need a scanner; Ctrl+A, F2, Escape and Delete do not.
        /// </summary>
        private void ICScannerApplication_KeyDown(object sender, KeyEventArgs e)
        {
            if (_scanner != null)
            {
                // The view is told whether Ctrl is held. KeyUp and Activated update the same flag.
                scrollZoomWindow1.ControlEnable = e.Control;
			
				if(e.KeyCode == Keys.F12)
				{
					// F12 toggles the Destination switch when the device reports it as available
					// and writable. The cast requires _scanner to be an ICScanner.ICScanner
					// instance.
					ISwitchProperty prop = (ISwitchProperty)((ICScanner.ICScanner)_scanner).FindProperty(PropertyID.Destination);
					if(prop != null && prop.Available && !prop.ReadOnly)
					{
						prop.Switch = !prop.Switch;
					}
				}

                if (e.Control && e.KeyCode == Keys.Space)
                {
                    // Has the same effect as the main glass bar button. The scan buttons stay
                    // disabled until the scan thread re-enables them through Invoke.
                    SetScanButtonsEnable(false);
                    StartScanThread();
                }

                if (e.Control && (e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add))
                {
                    // Each key press changes the zoom by 0.1. Both the main keyboard keys and the
                    // numeric keypad keys are accepted.
                    scrollZoomWindow1.ZoomFactor += 0.1f;
                }

                if (e.Control && (e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Subtract))
                {
                    scrollZoomWindow1.ZoomFactor -= 0.1f;
                }
            }

            if (e.Control && e.KeyCode == Keys.A)
            {
                dataView.SelectAll();
            }

            if (e.Control && e.KeyCode == Keys.F && _scanner != null)
            {
                // Ctrl+F triggers a one-push focus whenever the property exists. The glass bar
                // focus button also requires it to be Available.
                IOnePushProperty p = (IOnePushProperty)_scanner.FindProperty(PropertyID.FocusOnePush);
                if (p != null)
                {
                    p.Push();
                }
            }

            if (e.KeyCode == Keys.F2 && dataView.SelectedItem != null)
            {
                dataView.SelectedItem.Rename();
            }

            if (e.KeyCode == Keys.Escape)
            {
                if (settingsDlg != null && !settingsDlg.IsDisposed)
                {
                    settingsDlg.Close();
                }
            }

            // Delete is ignored while a label is being edited, so the key edits the label text
            // instead of removing pages.
            if (e.KeyCode == Keys.Delete && !dataView.IsRenaming)
            {
                RemoveItems(dataView.SelectedItems);
            }
        }

        /// <summary>
        /// Removes pages from the strip at once on the UI thread. Deleting their temp files and
        /// disposing the items happens on a background thread.
        /// </summary>
        private void RemoveItems(List<ImageItem> items)
        {
            // A copy is needed because items may be the strip's live selection list, which changes
            // once RemoveRange has run, while the thread below still walks the pages.
            List<ImageItem> tmpList = items.ToList();

            dataView.Items.RemoveRange(items);
            dataView.UpdateImageCollection();
            new Thread(() =>
                {
                    foreach (ImageItem t in tmpList)
                    {
                        // A delete that fails returns false and is ignored, and the item is
                        // disposed anyway.
                        DeleteTempImage(t.Name, t.Extension);
                        t.Dispose();
                    }
                }).Start();
        }

        private void ICScannerApplication_KeyUp(object sender, KeyEventArgs e)
        {
            scrollZoomWindow1.ControlEnable = e.Control;
        }

        private void ICScannerApplication_SizeChanged(object sender, EventArgs e)
        {
            dataView.Invalidate();
        }

        /// <summary>
        /// Refreshes the GUI state that may have changed while another window had focus. It also
        /// clears the Ctrl flag, because a Ctrl release in another window never reaches KeyUp here.
        /// </summary>
        private void ICScannerApplication_Activated(object sender, EventArgs e)
        {
            UpdateGui();
            scrollZoomWindow1.ControlEnable = false;
        }

    		/// <summary>
    		/// Dispatches glass bar clicks. The main item starts a scan when a valid device is
    		/// open. Normal items open slider popups, change zoom or rotation, or run file
    		/// commands. Several branches use _scanner without a null check and rely on UpdateGui
    		/// enabling those buttons only while a device is valid.
    		/// </summary>
    		private void glassBar1_ItemClicked(object sender, glassBar.ItemClickedEventArgs e)
		{
			glassBarItem item = e.Item;

			switch(item.Type)
			{
				case GlassBarItemType.Main:
				{
					if(_scanner == null || !_scanner.DeviceValid)
					{
						return;
					}
					SetScanButtonsEnable(false);
					StartScanThread();
					break;
				}
				case GlassBarItemType.Normal:
				{
					if(item == glassBarItem_zoom)
					{
						// Each slider popup is placed 50 pixels above its bar item, using the
						// form, bar and item positions, and it closes itself when it loses
						// activation.
						ZoomSliderWindow myZoomSliderDlg = new ZoomSliderWindow();
						myZoomSliderDlg.Deactivate += delegate
						{
							myZoomSliderDlg.Close();
							myZoomSliderDlg = null;
						};

                        // Zoom changes are applied live while the slider moves.
                        myZoomSliderDlg.ZoomChanged += delegate(object s, ZoomControlEventArgs args)
                        {
                            scrollZoomWindow1.ZoomFactor = args.ZoomFactor;
                            scrollZoomWindow1.Redraw(false);
                        };
                        myZoomSliderDlg.Location = new Point(Location.X + glassBar1.Location.X + item.ClientRectangle.X, Location.Y + glassBar1.Location.Y + item.ClientRectangle.Y - 50);
                        myZoomSliderDlg.ZoomFactor = scrollZoomWindow1.ZoomFactor;
                        myZoomSliderDlg.Show();  
                    }
                    if (item == glassBarItem_brightness)
                    {
                        // The brightness slider is given the property and writes the value itself,
                        // so its handler only redraws. The button is enabled only when this
                        // property exists.
                        IRangeProperty prop = (IRangeProperty)_scanner.FindProperty(PropertyID.Brightness);
                        if (prop != null && prop.Available)
                        {
                            BrightnessSlider myBrightnessSliderDlg = new BrightnessSlider(prop);
							
							myBrightnessSliderDlg.Deactivate += delegate
							{
								myBrightnessSliderDlg.Close();
								myBrightnessSliderDlg = null;
								// The value changed outside the settings dialog, so an open dialog
								// reloads its controls.
								if (settingsDlg != null && !settingsDlg.IsDisposed)
								{
									settingsDlg.UpdatePropertyControls();
								}
							};
							myBrightnessSliderDlg.BrightnessChanged += delegate(object s, BrightnessSliderEventArgs args)
							{
								scrollZoomWindow1.Redraw(false);
							};
							myBrightnessSliderDlg.Location = new Point(Location.X + glassBar1.Location.X + item.ClientRectangle.X, Location.Y + glassBar1.Location.Y + item.ClientRectangle.Y - 50);
							myBrightnessSliderDlg.Show();
                        }
                    }
                    else if (item == glassBarItem_scale)
                    {
                        // Toggles between two zoom values. Starting with the flag false, a click
                        // sets 1.0 and the flag becomes true; the next click sets 1e-07 and clears
                        // the flag.
                        scrollZoomWindow1.ZoomFactor = _isZoom1on1 ? 1e-07f : 1.0f;
                        _isZoom1on1 = !_isZoom1on1;
                    }
                    else if (item == glassBarItem_rotateLeft)
                    {
                        RotateLeft();
                        UpdateGui();
                    }
                    else if (item == glassBarItem_rotateRight)
                    {
                        RotateRight();
                        UpdateGui();
                    }
                    else if (item == glassBarItem_save)
                    {
                        // OfType keeps only the ImageItem entries of the strip. The whole list is
                        // saved, not just the selection.
                        SaveItems(new List<ImageItem>(dataView.Items.OfType<ImageItem>()));
                    }
                    else if (item == glassBarItem_delete)
                    {
                        RemoveItems(dataView.SelectedItems);
                        UpdateGui();
                    }
                    else if (item == glassBarItem_export)
                    {
                        using (System.Windows.Forms.SaveFileDialog dlg = CreateExportDialog())
                        {
                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                ExportPDF(new List<ImageItem>(dataView.Items.OfType<ImageItem>()), dlg.FileName);
                            }
                        }
                    }
                    else if (item == glassBarItem_settings)
                    {
                        ShowScannerSettingsDialog();
                    }
                    else if (item == glassBarItem_print)
                    {
                        // The printer receives the scanner's DPI, so this branch needs an open
                        // scanner.
                        _printer.Print(this, _scanner.GetDpi());
                    }
					else if(item == glassBarItem_contrast)
					{
						IRangeProperty prop = (IRangeProperty)_scanner.Properties.Find(i => i.ID == PropertyID.Contrast);
						if (prop != null)
						{
							// The contrast slider always spans -100 to 100, and each change is
							// written straight to the device property.
							ContrastSlider myContrastSliderDlg = new ContrastSlider(-100, 100);
							myContrastSliderDlg.Deactivate += delegate
							{
								myContrastSliderDlg.Close();
								myContrastSliderDlg = null;
							};
							myContrastSliderDlg.ContrastChanged += delegate(object s, ContrastSliderEventArgs args)
							{
								prop.Value = args.Contrast;
								scrollZoomWindow1.Redraw(false);
							};
							myContrastSliderDlg.Location = new Point(Location.X + glassBar1.Location.X + item.ClientRectangle.X, Location.Y + glassBar1.Location.Y + item.ClientRectangle.Y - 50);
							myContrastSliderDlg.Contrast = prop.Value;
							myContrastSliderDlg.Show();
						}
					}
					else if(item == glassBarItem_Iris)
					{
						IRangeProperty prop = (IRangeProperty)_scanner.Properties.Find(i => i.ID == PropertyID.Iris);
						if (prop != null && prop.Available)
						{
							// Unlike contrast, the iris slider takes its range from the property's
							// own Minimum and Maximum.
							ContrastSlider myIrisSliderDlg = new ContrastSlider(prop.Minimum, prop.Maximum);
							myIrisSliderDlg.Deactivate += delegate
							{
								myIrisSliderDlg.Close();
								myIrisSliderDlg = null;

								if (settingsDlg != null && !settingsDlg.IsDisposed)
								{
									settingsDlg.UpdatePropertyControls();
								}
							};
							myIrisSliderDlg.ContrastChanged += delegate(object s, ContrastSliderEventArgs args)
							{
								prop.Value = args.Contrast;
								scrollZoomWindow1.Redraw(false);

							};
							myIrisSliderDlg.Location = new Point(Location.X + glassBar1.Location.X + item.ClientRectangle.X, Location.Y + glassBar1.Location.Y + item.ClientRectangle.Y - 50);
							myIrisSliderDlg.Contrast = prop.Value;
							myIrisSliderDlg.Show();

						}
					}
					else if (item == glassBarItem_focus)
					{
						// The focus button is enabled only when this property is Available, as
						// UpdateGui shows.
						IOnePushProperty prop = (IOnePushProperty)_scanner.FindProperty(PropertyID.FocusOnePush);
						if (prop != null && prop.Available)
						{
							prop.Push();
						}
					}
					break;
				}
			}
		}

        private void ICScannerApplication_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves the configuration and empties the temp folder, whichever way the window is
            // closed.
            CloseApplication();
        }
        #endregion

        #region menu eventhandler

        /// <summary>
        /// The wizard works on a copy of the page list. Only OK replaces the strip's contents with
        /// the wizard's result. The menu item is hidden in the designer and enabled only when there
        /// are more than two pages.
        /// </summary>
        private void menuItem_updateSequence_Click(object sender, EventArgs e)
        {
            if (dataView.Items != null)
            {
                SequencingWizard updateSequenceWizard = new SequencingWizard(dataView.Items.OfType<ImageItem>().ToList(), _tempPath, _newPageName, this);
                if (updateSequenceWizard.ShowDialog(this) == DialogResult.OK)
                {
                    dataView.OverrideItems(updateSequenceWizard.ImageItemList);
                }
            }
        }

        private void menuItem_About_Click(object sender, EventArgs e)
        {
            AboutBox aboutDlg = new AboutBox();
            aboutDlg.ShowDialog();
        }

        /// <summary>
        /// Does the same as the main glass bar button.
        /// </summary>
        private void menuItem_Scan_Click(object sender, EventArgs e)
        {
            if (_scanner == null || !_scanner.DeviceValid)
            {
                return;
            }
            SetScanButtonsEnable(false);
            StartScanThread();
        }

        private void menuItem_Export_Click(object sender, EventArgs e)
        {
            using(System.Windows.Forms.SaveFileDialog dlg = CreateExportDialog())
            {
                if(dlg.ShowDialog() == DialogResult.OK)
                {
                    List<ImageItem> imageList = new List<ImageItem>(dataView.Items.OfType<ImageItem>());
                    ExportPDF(imageList, dlg.FileName);
                }
            }
        }

        private void menuItem_Save_Click(object sender, EventArgs e)
        {
            SaveItems(new List<ImageItem>(dataView.Items.OfType<ImageItem>()));
        }

        private void menuItem_Settings_Click(object sender, EventArgs e)
        {
            ShowScannerSettingsDialog();
        }

        private void menuItem_Exit_Click(object sender, EventArgs e)
        {
            // CloseApplication runs here before Close, which then raises FormClosing.
            CloseApplication();
            this.Close();
        }

        private void menuItem_Print_Click(object sender, EventArgs e)
        {
            _printer.Print(this, _scanner.GetDpi());
        }

        private void menuItem_Help_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        private void menuItem_ImportFiles_Click(object sender, EventArgs e)
        {
            ImportFiles();
        }

        private void menuItem_ImageSettings_Click(object sender, EventArgs e)
        {
            // Passing true lets the dialog offer settings for more than one image. The settings
            // returned on OK are kept in memory and written to config.xml when the application
            // closes.
            SaveImageSettingsDlg dlg = new SaveImageSettingsDlg(_imageSettings, true);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _imageSettings = dlg.Settings;
            }
        }

        private void menuItem_Language_Click(object sender, EventArgs e)
        {
            ApplicationSettings appSettings = new ApplicationSettings();
            appSettings.ShowDialog(this);
            string lang = appSettings.SelectedLanguage;
            // Only a language that was actually selected is stored, and it is written to
            // config.xml at once instead of waiting for the close.
            if (SetLanguage(ref lang))
            {
                Util.XmlConfig iniFile = new Util.XmlConfig(System.IO.Path.Combine(_programPath, _configFilename));
                iniFile.SetValue("common", "language", LocalizationManager.SelectedLanguage);
            }
        }

        #endregion

        #region Image settings handlers

        private void dataView_OnDeleteItem(object sender, EventArgs e)
        {
            if(dataView.SelectedItems != null)
            {
                RemoveItems(dataView.SelectedItems);
                UpdateGui();
            }
        }

        private void dataView_OnExportItem(object sender, EventArgs e)
        {
            using (System.Windows.Forms.SaveFileDialog dlg = CreateExportDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Exports only the selected pages, while the menu and glass bar export every
                    // page.
                    ExportPDF(dataView.SelectedItems, dlg.FileName);
                }
            }
        }

        private void dataView_OnSaveItem(object sender, EventArgs e)
        {
            // The saved pages are the selected ones, filtered to ImageItem.
            SaveItems(new List<ImageItem>(dataView.SelectedItems.OfType<ImageItem>()));
        }

		private void dataView_OnPrintItem(object sender, EventArgs e)
		{
			if(dataView.SelectedItems != null)
			{
				// A separate printer is built over the selection, so the main printer stays bound
				// to the full list.
				Printer selectedItemPrinter = new Printer(dataView.SelectedItems, _tempPath);
				selectedItemPrinter.PageSettings.Margins = new System.Drawing.Printing.Margins(39, 39, 39, 39);
				selectedItemPrinter.Print(this, _scanner.GetDpi());
			}
		}

        private void dataView_OnPreviewItem(object sender, EventArgs e)
        {
            if (dataView.SelectedItem != null)
            {
                try
                {
                    ImageItem imageItem = dataView.SelectedItem;
                    string filename = System.IO.Path.Combine(TempPath, imageItem.Name + imageItem.Extension);
                    // Opens the temp file with the program the shell associates with its
                    // extension. A failure is logged only.
                    System.Diagnostics.Process.Start(filename);
                }
                catch (Exception ex)
                {
                    Util.Log.WriteLine(ex.ToString());
                }
            }
        }

        private void dataView_OnImportItem(object sender, EventArgs e)
        {
            ImportFiles();
        }

        private void dataView_OnRenameItem(object sender, EventArgs e)
        {
            if (dataView.SelectedItem != null)
            {
                dataView.SelectedItem.Rename();
            }
        }

        /// <summary>
        /// After a label edit: renames the page and its file, or refuses an invalid or taken name.
        /// </summary>
        private void dataView_ItemNameChanged(object sender, VImageStrip.ItemNameChangedEventArgs e)
        {
            // Mono's label editor keeps the line break of the Enter key that ends the edit.
            string newName = e.NewName.TrimEnd('\r', '\n');
            // Builds the new full temp path with the item's existing extension. If that path
            // equals the current file, the name did not change and nothing is done.
            string filename = Path.Combine(_tempPath, newName + e.Item.Extension);
            if (filename == e.Item.Filename)
            {
                return;
            }
            // A name that IsValidFilename rejects, or one whose file already exists in the temp
            // folder, is refused.
            if (!IsValidFilename(newName) || File.Exists(filename))
            {
                MessageBox.Show(LocalizationManager.GetString("ICScannerApplication_FilenameNotValid"), "Scan2Docx");
                // The list view takes the edited label after this handler, so the old name is
                // shown again afterwards.
                BeginInvoke(new Action(() => dataView.UpdateIcon(e.Item)));
                return;
            }
            // The file is moved first, and the item's filename and name are updated afterwards, so
            // the strip only ever points at a file that exists.
            File.Move(e.Item.Filename, filename);
            e.Item.Filename = filename;
            e.Item.Name = newName;
            BeginInvoke(new Action(() => dataView.UpdateIcon(e.Item)));
        }

        #endregion

        #region Scanner eventhandler
        /// <summary>
        /// Marks live video as ended, so that frames which still arrive are dropped. DoEvents lets
        /// the view process the pending messages caused by End at once.
        /// </summary>
        void _scanner_OnLiveStop(object sender, EventArgs e)
        {
            _ended = true;
            scrollZoomWindow1.End();
            Application.DoEvents();
        }

		void _scanner_OnLiveStart(object sender, EventArgs e)
		{
			// Frames are accepted again before the view starts.
			_ended = false;
			scrollZoomWindow1.Start();
			Application.DoEvents();
		}

        /// <summary>
        /// The plug-ins are told about the loss right away. The UI work is marshalled with Invoke.
        /// The scanner is forgotten after the message names it, and the settings dialog opens so
        /// that another device can be chosen.
        /// </summary>
        void DeviceLostEvent(object sender, DeviceLostEventArgs e)
        {
            if(_pluginContext != null) _pluginContext.ScannerAPI.RaiseDeviceLostEvent();
            this.Invoke(new Action(() =>
            {
				scrollZoomWindow1.State = ViewState.WAITING_FOR_IMAGE;
                UpdateGui();

                if (_scanner != null)
                {
                    MessageBox.Show(LocalizationManager.GetString("String_DeviceLost") + " " + _scanner.Name, "Scan2Docx");
                    _scanner = null;
                }
                ShowScannerSettingsDialog();
            }));
        }

        /// <summary>
        /// Focus, cross focus, iris and paper format changes switch the view into its configuration
        /// state and stop the waiting display. A one-push focus drops frames and shows waiting
        /// until Scanner_OnPropertyChanged reports that the focus has finished.
        /// </summary>
        void _scanner_OnPropertyPreChanged(object sender, PropertyUpdateEventArgs e)
        {
            if (e.ID == PropertyID.FocusRange || e.ID == PropertyID.CrossFocus
                || e.ID == PropertyID.Iris || e.ID == PropertyID.PaperFormat
                || e.ID == PropertyID.PaperFormat)
            {
                scrollZoomWindow1.IsWaiting = false;

                if (scrollZoomWindow1.State != ViewState.CONFIGURATION)
                {
                    scrollZoomWindow1.State = ViewState.CONFIGURATION;
                }
            }
            else if (e.ID == PropertyID.FocusOnePush)
            {
                _ended = true;
                scrollZoomWindow1.IsWaiting = true;
            }
        }

		/// <summary>
		/// Applies a property change to the view. The auto colour lookup table, the perspective
		/// region, the paper format crop and the flips are reflected here. Every change is then
		/// passed on to the plug-ins, and an open settings dialog is refreshed.
		/// </summary>
		public void Scanner_OnPropertyChanged(object sender, PropertyUpdateEventArgs e)
        {
            switch (e.ID)
            {
                case PropertyID.AutoColor:
                    ICAutoColor autoColor = (ICAutoColor)_scanner.FindProperty(e.ID);
                    scrollZoomWindow1.EnableLut = autoColor.Switch;
                    if (autoColor.Switch)
                    {
                        // Each lookup table value is cast to a byte before the view receives the
                        // table.
                        scrollZoomWindow1.UpdateLut(autoColor.LutData.Select(i => (byte)i).ToArray());
                    }
                    break;
                case PropertyID.FirmwareVersion:
                    if (settingsDlg != null && !settingsDlg.IsDisposed)
                    {
                        settingsDlg.UpdatePropertyControls();
                    }
                    break;
                case PropertyID.PerspectiveCorrection:
                    ICPerspectiveCorrection autocorrection = (ICPerspectiveCorrection)_scanner.FindProperty(PropertyID.PerspectiveCorrection);
                    if (autocorrection != null)
                    {
                        scrollZoomWindow1.PerspectiveRoiEnabled = autocorrection.Switch;
                    }
                    break;
				case PropertyID.FocusOnePush:
					_ended = false; 
					scrollZoomWindow1.IsWaiting = false;
                    break;
                case PropertyID.PaperFormat:
					UpdatePaperformat();
                    break;
                case PropertyID.VFlip:
                    // At 0 or 180 degrees a vertical flip mirrors the crop's Y coordinate. For
                    // crop (0.1, 0.2, 0.3, 0.4) the bottom is 0.6, so Y becomes 0.4. At 90 or 270
                    // degrees the view axes are swapped, so X is mirrored instead: 1 - 0.4 = 0.6.
                    scrollZoomWindow1.VFlip = ((ISwitchProperty)_scanner.Properties.Find(p => p.ID == e.ID)).Switch;
                    RectangleF flippedRect = scrollZoomWindow1.CropRectangle;
                    
					if (Angle == 90 || Angle == 270)
                    {
                        scrollZoomWindow1.CropRectangle = new RectangleF(1.0f - flippedRect.Right, flippedRect.Y, flippedRect.Width, flippedRect.Height);
                    }
                    else
                    {
                        scrollZoomWindow1.CropRectangle = new RectangleF(flippedRect.X, 1.0f - flippedRect.Bottom, flippedRect.Width, flippedRect.Height);
                    }
					scrollZoomWindow1.Redraw(false);
					break;
                case PropertyID.HFlip:
					// This mirrors the crop about the other axis than the vertical flip does. At 0
					// or 180 degrees, X becomes 1 - Right; at 90 or 270 degrees, Y becomes 1 -
					// Bottom.
					scrollZoomWindow1.HFlip = ((ISwitchProperty)_scanner.Properties.Find(p => p.ID == e.ID)).Switch;
					RectangleF mirroredRect = scrollZoomWindow1.CropRectangle;
					if(Angle == 90 || Angle == 270)
					{
						scrollZoomWindow1.CropRectangle = new RectangleF(mirroredRect.X, 1.0f - mirroredRect.Bottom, mirroredRect.Width, mirroredRect.Height);
					}
					else
					{
						scrollZoomWindow1.CropRectangle = new RectangleF(1.0f - mirroredRect.Right, mirroredRect.Y, mirroredRect.Width, mirroredRect.Height);
					}
					scrollZoomWindow1.Redraw(false);
                    break;
                default:
                    break;
            }
            if(_pluginContext != null) _pluginContext.ScannerAPI.RaisePropertyChangedEvent();

            // The settings dialog is refreshed through Invoke, and only once the form has a
            // handle, because Invoke throws before that.
            if (this.IsHandleCreated)
            {
                this.Invoke(new Action(() =>
                {
                    if (settingsDlg != null && settingsDlg.Visible)
                    {
                        settingsDlg.UpdatePropertyControls();
                    }
                }));
            }
        }

		/// <summary>
		/// Shows each live frame. Frames are dropped while _ended is set, and drawing is skipped
		/// while the window is minimized. The plug-ins receive the bitmap before the view does. An
		/// ObjectDisposedException, which can occur while the form closes, is ignored; any other
		/// exception is logged.
		/// </summary>
		private void OnScannerImageAvailable(object sender, ImageGrabedEventArgs e)
		{
			if(_ended) { return; }

			if(!this.Disposing || !this.IsDisposed)
			{
				try
				{
					if(this.IsHandleCreated && this.WindowState != FormWindowState.Minimized)
					{
						Bitmap image = e.Bitmap;
						if(_pluginContext != null)
						{
							_pluginContext.ScannerAPI.RaiseImageGrabbedEvent(image);
						}

						scrollZoomWindow1.UpdateImage(image, true);
						UpdateOverlayPerspectiveRoi();
					}
				}
				catch(ObjectDisposedException)
				{
				}
				catch(Exception ex)
				{
					Util.Log.WriteException(ex);
				}
			}
		}

        private void _scanner_OnNoImagesInLiveMode(object sender, EventArgs e)
        {
            // Stops live video and tells the user on the UI thread. The view then goes back to
            // waiting for an image.
            this.Invoke(new MethodInvoker(() =>
            {
                if(_scanner != null)
                {
                    _scanner.StopLive();
                }
                MessageBox.Show(_noImagesInfo);
                scrollZoomWindow1.State = ViewState.WAITING_FOR_IMAGE;
            }));
        }

		#endregion

		#region SettingsDlg EventHandler
		private void ScannerSettings_ShowPropertyDialog(object sender, EventArgs e)
		{
			if(_scanner != null && _scanner.DeviceValid)
			{
				// The device's own property dialog is owned by the settings dialog. When it
				// closes, the settings controls are reloaded to show any values it changed.
				_scanner.ShowPropertyDialog(settingsDlg.Handle);

				if(settingsDlg != null && settingsDlg.Visible)                           
				{
					settingsDlg.UpdatePropertyControls();
				}
			}
		}

		/// <summary>
		/// Switches to another device. The old device's state is saved to &lt;name&gt;.xml in the
		/// program folder before it is closed, so that LoadDeviceSettings can restore it the next
		/// time that device is picked. Then the new device is opened, its saved state is loaded,
		/// live preview and the plug-ins are restarted, and the GUI is refreshed. Failures in
		/// either phase are logged and do not stop the other.
		/// </summary>
		private void ScannerSettings_DeviceChanged(object sender, Settings.ScannerEventArgs e)
		{
			// The device already in use is left open, so picking it again does nothing.
			if(_scanner != null && e.DeviceName == _scanner.Name) return;
			try
			{
				// close previous scanner
				if(_scanner != null)
				{
					scrollZoomWindow1.IsWaiting = false;
					if(_pluginContext != null) _pluginContext.ScannerAPI.RaiseClosingEvent();
					if(_scanner.DeviceValid)
					{
						_scanner.StopLive();
						_scanner.SaveDeviceState(System.IO.Path.Combine(_programPath, _scanner.Name + ".xml"));
					}
					_scanner.Close();
				}
			}
			catch(Exception ex)
			{
				Util.Log.WriteLine(ex.ToString());
			}

			try
			{
				// _scanner still refers to the closed old device at this point, and the early
				// return has already excluded the same name, so this condition holds whenever the
				// method gets here.
				if(_scanner == null || e.DeviceName != _scanner.Name)
				{
					// set new device
					SetDevice(e.DeviceName);
					LoadDeviceSettings(e.DeviceName);
					EnableLivePreview();
					UpdatePlugins();
					if(settingsDlg != null && settingsDlg.Visible)
					{
						settingsDlg.Reset(_scanner);
					}
					UpdateGui();
				}
			}
			catch(Exception ex)
			{
				Util.Log.WriteLine(ex.ToString());
			}

		}
		#endregion


		private void _TISFootSwitch_ButtonDown(object sender, EventArgs e)
		{
			StartScanThread();
		}

		/// <summary>
		/// Finds a free name by adding a counter in brackets before the extension. If scan.jpg
		/// exists, the result is scan(1).jpg; if that exists too, scan(2).jpg, and so on. A free
		/// name is returned unchanged.
		/// </summary>
		private string CreateTempTargetFileName(string TargetFileName)
		{
			int i = 0;
			string NewTargetFileName = TargetFileName;

			while(File.Exists(NewTargetFileName) == true)
			{
				i++;
				NewTargetFileName = Path.Combine(Path.GetDirectoryName(TargetFileName), string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(TargetFileName), i, Path.GetExtension(TargetFileName)));
			}

			return NewTargetFileName;
		}

        #region UI functions

        /// <summary>
        /// The split container is anchored rather than docked, and is sized to the client area
        /// minus the glass bar's height, so the bar below it stays visible. The strip and the view
        /// each fill their panel.
        /// </summary>
        private void UpdateLayout()
        {
			splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splitContainer1.Dock = DockStyle.None;
            splitContainer1.Size = new Size(ClientRectangle.Width, ClientRectangle.Height - glassBar1.Size.Height);

            dataView.Location = new Point(0, 0);
            dataView.Dock = DockStyle.Fill;

            scrollZoomWindow1.Location = new Point(0, 0);
            scrollZoomWindow1.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// The first call initialises the plug-in manager with the current language and loads the
        /// plug-ins. Later calls only hand them a new context. Each call builds a fresh context
        /// around the current _scanner.
        /// </summary>
        private void UpdatePlugins()
        {
            if (!PluginManager.Initialized)
            {
                PluginManager.Init(LocalizationManager.SelectedLanguage);
                PluginManager.OnLoad(UpdatePluginContext());
            }
            else
            {
                PluginManager.UpdatePlugins(UpdatePluginContext());
            }
            // The plug-ins hold the context of the device just opened (at start or after a change).
            if(_scanner != null) _pluginContext.ScannerAPI.RaiseOpenedEvent();
        }

        /// <summary>
        /// Wraps the current scanner, this form and the view into a new context and stores it in
        /// _pluginContext. The context holds the scanner that was current when it was built, so it
        /// is rebuilt after every device change.
        /// </summary>
        private PlugInAPIContext UpdatePluginContext()
        {
            _pluginContext = new PlugInAPIContext();
            _pluginContext.ScannerAPI = new PluginAPI_Scanner(_scanner);
            _pluginContext.ApplicationAPI = new pluginInterfaces.PluginApi_ApplicationImpl(this);
            _pluginContext.GraphicsAPI = new pluginInterfaces.PluginApi_GraphicsImpl(scrollZoomWindow1);
            return _pluginContext;
        }

        /// <summary>
        /// Converts the view's relative crop rectangle into a sensor region in pixels. With crop
        /// (0.25, 0, 0.5, 1) on a 2000 by 1500 sensor, the region is (500, 0, 1000, 1500).
        /// Fractions of a pixel are cut off by the int cast.
        /// </summary>
        private void scrollZoomWindow1_regionUpdate(object sender, ScrollZoomWindow.ScrollZoomWindow.RegionUpdateEventArgs e)
        {
            if (_scanner == null)
            {
                return;
            }
            _scanner.Region = new Rectangle((int)(scrollZoomWindow1.CropRectangle.X * _scanner.Width),
                (int)(scrollZoomWindow1.CropRectangle.Y * _scanner.Height),
                (int)(scrollZoomWindow1.CropRectangle.Width * _scanner.Width),
                (int)(scrollZoomWindow1.CropRectangle.Height * _scanner.Height));
        }

        /// <summary>
        /// Deletes the temp file of every page, ignoring failures, then empties the strip.
        /// </summary>
        private void resetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            dataView.Items.OfType<ImageItem>().ToList().ForEach(i =>
            {
                DeleteTempImage(i.Name, i.Extension);
            });

            dataView.Items.Clear();
            dataView.Invalidate();
            UpdateGui();
        }

        /// <summary>
        /// Turns the crop a quarter turn together with the view: (x, y, w, h) becomes (1 - bottom,
        /// x, h, w). For (0.1, 0.2, 0.3, 0.4) the bottom is 0.6, which gives (0.4, 0.1, 0.4, 0.3).
        /// The angle grows by 90, modulo 360.
        /// </summary>
        private void RotateRight()
        {
            RectangleF rect = scrollZoomWindow1.CropRectangle;
            scrollZoomWindow1.CropRectangle = new RectangleF(1.0f - rect.Bottom, rect.Left, rect.Height, rect.Width);
            scrollZoomWindow1.Angle = (scrollZoomWindow1.Angle + 90) % 360;
        }

        /// <summary>
        /// The reverse turn: (x, y, w, h) becomes (y, 1 - right, h, w), so (0.1, 0.2, 0.3, 0.4)
        /// gives (0.2, 0.6, 0.4, 0.3). Adding 270 modulo 360 equals subtracting 90, and two calls
        /// turn the view by 180 degrees.
        /// </summary>
        private void RotateLeft()
        {
            RectangleF rect = scrollZoomWindow1.CropRectangle;
            scrollZoomWindow1.CropRectangle = new RectangleF(rect.Top, 1.0f - rect.Right, rect.Height, rect.Width);
            scrollZoomWindow1.Angle = (scrollZoomWindow1.Angle + 270) % 360;
        }

        /// <summary>
        /// Disables or enables the whole glass bar, not just the scan button. UpdateGui never sets
        /// glassBar1.Enabled, so only a call with true enables the bar again.
        /// </summary>
        private void SetScanButtonsEnable(bool enable)
        {
            menuItem_Scan.Enabled = enable;
            glassBar1.Enabled = enable;
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Blocks the caller until a running PDF export has finished. The event starts out set, so
        /// Wait returns at once when no export is running.
        /// </summary>
        public void Wait()
        {
            _waitEvent.WaitOne();        
        }

		/// <summary>
		/// Opens the named device and subscribes this form to its frame, loss, property and live
		/// video events. It sets the paper format to its default and mirrors the perspective
		/// correction switch into the view. Whether or not a device opened, the zoom is reset and
		/// the crop becomes the full frame, so a caller that restores a saved crop must do so after
		/// this call.
		/// </summary>
		private void SetDevice(string name)
		{
			_scanner = _scannerManager.CreateScanner(name);
			if(_scanner != null)
			{
				_scanner.ImageAvailable += new EventHandler<ImageGrabedEventArgs>(OnScannerImageAvailable);
				_scanner.DeviceLost += new EventHandler<DeviceLostEventArgs>(DeviceLostEvent);
				_scanner.OnPropertyChanged += Scanner_OnPropertyChanged;

				_scanner.OnPropertyPreChanged += _scanner_OnPropertyPreChanged;
				_scanner.OnLiveStart += _scanner_OnLiveStart;
				_scanner.OnLiveStop += _scanner_OnLiveStop;
				_scanner.OnNoImagesInLiveMode += new EventHandler(_scanner_OnNoImagesInLiveMode);

                // default paperformat
                IListProperty paperFormatList = (IListProperty)_scanner.FindProperty(PropertyID.PaperFormat);
                if (paperFormatList != null)
                {
                    paperFormatList.Value = paperFormatList.Default;
                }

                // perespective correction ROI
                ICPerspectiveCorrection autocorrection = (ICPerspectiveCorrection)_scanner.FindProperty(PropertyID.PerspectiveCorrection);
                if (autocorrection != null)
                {
                    scrollZoomWindow1.PerspectiveRoiEnabled = autocorrection.Switch;
                }
            }

            scrollZoomWindow1.ZoomFactor = 0;
            scrollZoomWindow1.CropRectangle = new RectangleF(0.0f, 0.0f, 1.0f, 1.0f);
        }

        /// <summary>
        /// Creates the settings dialog once and reuses it until it is disposed. Every call
        /// refreshes the device list and resets the controls to the current scanner, and the dialog
        /// is shown owned by this form.
        /// </summary>
        private void ShowScannerSettingsDialog()
        {
            if(settingsDlg == null || settingsDlg.IsDisposed)
            {
                settingsDlg = new Settings(_scannerManager, _scanner);
                settingsDlg.DeviceChanged += new EventHandler<Scan2Docx.Settings.ScannerEventArgs>(ScannerSettings_DeviceChanged);
                settingsDlg.PropertyDialogClicked += new EventHandler(ScannerSettings_ShowPropertyDialog);
            }
            settingsDlg.UpdateDeviceList();
            settingsDlg.Reset(_scanner);

            if(!settingsDlg.Visible)
            {
                settingsDlg.Show(this);
            }
            settingsDlg.BringToFront();
        }

        /// <summary>
        /// Reads config.xml from the program folder: the language, the automatic rotation, the
        /// device name, rotation and processor idle flag, the window position and size, the crop
        /// rectangle and the image save settings. A missing file leaves every value at its default.
        /// After reading, it selects the language, creates the ScannerManager and opens the device;
        /// these later steps are outside the try block, so their exceptions reach Load.
        /// </summary>
        private void LoadConfiguration()
        {
            string lang = null;
            string device = null;
            int? rotation = null;
            bool? useProcessorIdleStates = null;
            RectangleF scanRect = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);

            try
            {

                string configPath = System.IO.Path.Combine(_programPath, _configFilename);

                if (System.IO.File.Exists(configPath))
                {
                    Util.XmlConfig iniFile = new Util.XmlConfig(configPath);

                    lang = iniFile.GetValue("//config/common/language", "").ToString();

                    // The current value of Settings.AutomaticRotation serves as the default when
                    // the key is absent.
                    Settings.AutomaticRotation = iniFile.GetValueInt("//config/common/autorotation", Settings.AutomaticRotation);
                    device = iniFile.GetValue("//config/device/name", "").ToString();
                    rotation = Convert.ToInt32(iniFile.GetValue("//config/device/rotation", 0));
                    useProcessorIdleStates = Convert.ToBoolean(iniFile.GetValue("//config/device/cpuIdle", false));

                    //set window size/pos
                    if (iniFile.GetValueInt("//config/window/maximized", (int)this.WindowState) == 1)
                    {
                        _onMaximize = true;
                    }
                    else
                    {
                        Rectangle bounds = new Rectangle(Top, Left, Width, Height);

                        bounds.Y = iniFile.GetValueInt("//config/window/top", Top);
                        bounds.X = iniFile.GetValueInt("//config/window/left", Left);
                        // The keys widht and heigth are spelled the same way in SaveConfiguration.
                        // A change on one side only would stop the stored size from loading.
                        bounds.Width = iniFile.GetValueInt("//config/window/widht", Width);
                        bounds.Height = iniFile.GetValueInt("//config/window/heigth", Height);

                        // A stored position is applied only if it lies on the primary working area
                        // and at least 20 pixels inside its right or bottom edge. With a working
                        // area ending at 1920, a left value from 0 to 1899 is accepted.
                        if (bounds.X >= 0)
                            if (bounds.X < Screen.PrimaryScreen.WorkingArea.Right - 20)
                                Left = bounds.X;

                        if (bounds.Y >= 0)
                            if (bounds.Y < Screen.PrimaryScreen.WorkingArea.Bottom - 20)
                                Top = bounds.Y;

                        // A stored size is applied only when the stored right and bottom edges
                        // fall inside the primary working area.
                        if (bounds.Right >= 0)
                            if (bounds.Right < Screen.PrimaryScreen.WorkingArea.Right)
                                Width = bounds.Width;

                        if (bounds.Bottom >= 0)
                            if (bounds.Bottom < Screen.PrimaryScreen.WorkingArea.Bottom)
                                Height = bounds.Height;
                    }

                    // set scanner size
                    try
                    {
                        // A stored width of 0 or less means that no crop was saved. A value that
                        // cannot be converted is ignored by the empty catch.
                        if(Convert.ToDouble(iniFile.GetValue("//config/scanrect/w", 0.0f)) > 0)
                        {
                            scanRect.X = (float)Convert.ToDouble(iniFile.GetValue("//config/scanrect/x", 0.0f));
                            scanRect.Y = (float)Convert.ToDouble(iniFile.GetValue("//config/scanrect/y", 0.0f));
                            scanRect.Width = (float)Convert.ToDouble(iniFile.GetValue("//config/scanrect/w", 1.0f));
                            scanRect.Height = (float)Convert.ToDouble(iniFile.GetValue("//config/scanrect/h", 1.0f));
                            scrollZoomWindow1.CropRectangle = scanRect;
                        }
                    }
                    catch { }

					// load image save settings
					_imageSettings.LoadConfig(configPath);
                }
            }
            catch(Exception ex)
            {
                Util.Log.WriteLine(ex.ToString());
            }

			// The language is selected before the ScannerManager is created, because the manager
			// is given the language, and SetLanguage may replace it through the ref parameter.
			SetLanguage(ref lang);
            _scannerManager = new ScannerManager(lang);

            SetDevice(device);
            LoadDeviceSettings(device);
			// Without a config file the processor idle flag defaults to true and the rotation to
			// 0.
			Scan2Docx.Settings.ProcessorIdleStatesEnable = useProcessorIdleStates ?? true;
			Angle = rotation ?? 0;

			// SetDevice has just reset the crop to the full frame, so the saved crop is applied
			// again here.
			if(scanRect.Width > 0f)
			{
				scrollZoomWindow1.CropRectangle = scanRect;
			}
        }

        /// <summary>
        /// Starts live video and sizes the view to the sensor. If the start fails, the user is
        /// told, the scanner is closed and forgotten, and an existing settings dialog is reset to
        /// show no device.
        /// </summary>
        private void EnableLivePreview()
        {
            if (_scanner == null)
            {
                return;
            }

            try
            {
                _scanner.StartLive();
                scrollZoomWindow1.SnapSize = new Size(_scanner.Width, _scanner.Height);
            }
            catch (Exception)
            {
                MessageBox.Show(LocalizationManager.GetString("String_LiveVideoFailed"), "Scan2Docx");
                scrollZoomWindow1.State = ViewState.WAITING_FOR_IMAGE;

                _scanner.Close();
                _scanner = null;
                if (settingsDlg != null)
                {
                    settingsDlg.Reset(null);
                    settingsDlg.UpdateDeviceList();
                }
            }
            UpdateGui();
        }

        /// <summary>
        /// Scans on a new thread named Scan Thread. The lock covers only the creation of the
        /// thread, not the scan itself. Captured bitmaps are prepared on that thread, then added to
        /// the strip on the UI thread, where the scan buttons are enabled again whether or not a
        /// page arrived.
        /// </summary>
        private void StartScanThread()
        {
            lock(_scanLock)
            {
                ThreadStart scanNow = () =>
                {
                    List<Bitmap> myLastScannedImages = ScanImage();
                    if(myLastScannedImages != null && myLastScannedImages.Count > 0)
                    {
                        // Rotation, flipping and cropping run on the scan thread, so the UI thread
                        // only saves and lists the finished pages.
                        myLastScannedImages = PrepareScannedImages(myLastScannedImages);
										try
										{
											this.Invoke(new MethodInvoker(() =>
											{
												AddScannedImages(myLastScannedImages);
												UpdateGui();
												SetScanButtonsEnable(true);
												// With automatic rotation set to 1, the view and
												// crop are turned by 180 degrees after every scan,
												// by two left turns.
												if(Settings.AutomaticRotation == 1)
												{
													RotateLeft();
													RotateLeft();
												}
											}));
										}
										catch
										{
										}
                    }
                    else
                    {
                        // As above, Invoke throws once the form is closed or disposed.
                        try
                        {
                            this.Invoke(new MethodInvoker(() =>
                            {
                                UpdateGui();
                                SetScanButtonsEnable(true);
                                if(Settings.AutomaticRotation == 1)
                                {
                                    RotateLeft();
                                    RotateLeft();
                                }
                            }));
                        }
                        catch
                        {
                        }
                    }
                };

                Thread t = new Thread(scanNow);
                t.Name = "Scan Thread";
                t.Start();
            }
        }

        /// <summary>
        /// Loads &lt;device&gt;.xml from the program folder into a valid scanner, if that file
        /// exists. Failures are logged and rethrown, so Load or ScannerSettings_DeviceChanged sees
        /// them.
        /// </summary>
        private void LoadDeviceSettings(string device)
        {
            if (_scanner != null && _scanner.DeviceValid)
            {
                try
                {
                    string configPath = System.IO.Path.Combine(_programPath, device + ".xml");

                    if (System.IO.File.Exists(configPath))
                    {
                        //load config for current scanner (known by its name)
                        _scanner.LoadDeviceState(configPath);
                    }
                }
                catch (Exception e)
                {
                    Util.Log.WriteLine(e.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Selects a language and refreshes every localized text. A language that is neither en-US
        /// nor supported is replaced by the installed UI culture, or by en-US if that is
        /// unsupported too, and the language dialog then lets the user choose. Returns true only
        /// when the final selection succeeds. On success it updates the form, the plug-ins, the
        /// scanner, the settings dialog and the cached strings.
        /// </summary>
        private bool SetLanguage(ref string lang)
        {
            bool success = false;
            try
            {
                if (lang != "en-US" && !LocalizationManager.IsLanguageSupported(lang))
                {
                    // select new language
                    // fallback if selected language is not found: 
                    // - try local system language
                    // - if this is not supported set english
                    // - open language selection dialog
                    lang = System.Globalization.CultureInfo.InstalledUICulture.Name;
                    if (!LocalizationManager.IsLanguageSupported(lang))
                    {
                        lang = "en-US";
                    }
                    LocalizationManager.SelectLanguage(lang);
                    ApplicationSettings appSettings = new ApplicationSettings();
                    appSettings.ShowDialog(this);
                    lang = appSettings.SelectedLanguage;
                }

                success = LocalizationManager.SelectLanguage(lang);

                if (success)
                {
                    LocalizationManager.UpdateControl(this);
                    PluginManager.SetLanguage(lang);

                    if (_scanner != null)
                    {
                        _scanner.UpdateLocalization();
                    }

                    if (settingsDlg != null && settingsDlg.Created)
                    {
                        settingsDlg.Reset(_scanner);
                    }

                    // These cached strings are set only here, so a language change also changes
                    // the names of pages added afterwards.
                    glassBar1.MainButtonText = LocalizationManager.GetString("ICScannerApplication_MainButton");
                    _newPageName = LocalizationManager.GetString("String_Page");
                    _exportInfo = LocalizationManager.GetString("Strings_ExportInfo");
                    _noImagesInfo = LocalizationManager.GetString("ICScannerApplication_NoImages");
                    _outOfMemoryInfo = LocalizationManager.GetString("ICScannerApplication_outOfMemory");
                }
            }
            catch (Exception e)
            {
                Util.Log.WriteLine(e.ToString());
                success = false;
            }

            return success;
        }

		/// <summary>
		/// Returns a list holding one bitmap, or null when there is no valid scanner, when the scan
		/// returns null or when it throws. A thrown exception is logged.
		/// </summary>
		private List<Bitmap> ScanImage()
		{
			try
			{
				if(_scanner != null && _scanner.DeviceValid)
				{
					Bitmap scanResult = _scanner.ScanImage();
					if(scanResult != null)
					{
						return new List<Bitmap>() { scanResult };
					}
				}
			}
			catch(Exception e)
			{
				Util.Log.WriteLine(e.ToString());
			}
			return null;
		}

        /// <summary>
        /// Writes the general settings and the window and crop state to config.xml, then the image
        /// save settings into the same file, then the device state to &lt;device name&gt;.xml. Any
        /// failure is logged, and the steps after it are skipped.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                //save globale config data
                Util.XmlConfig iniFile = new Util.XmlConfig(System.IO.Path.Combine(_programPath, _configFilename));
                iniFile.SetValue("common", "language", LocalizationManager.SelectedLanguage);
                iniFile.SetValue("common", "autorotation", Scan2Docx.Settings.AutomaticRotation);
                iniFile.SetValue("device", "name", _scanner != null ? _scanner.Name : "");
                iniFile.SetValue("device", "rotation", Angle);
                iniFile.SetValue("device", "cpuIdle", Scan2Docx.Settings.ProcessorIdleStatesEnable.ToString());
                // A maximized window is stored as 1 and anything else as 0. This is the value
                // LoadConfiguration compares with 1.
                iniFile.SetValue("window", "maximized", this.WindowState == FormWindowState.Maximized ? 1 : 0);
                iniFile.SetValue("window", "left", this.Left);
                iniFile.SetValue("window", "top", this.Top);
                iniFile.SetValue("window", "widht", this.Width);
                iniFile.SetValue("window", "heigth", this.Height);
                iniFile.SetValue("scanrect", "x", scrollZoomWindow1.CropRectangle.X);
                iniFile.SetValue("scanrect", "y", scrollZoomWindow1.CropRectangle.Y);
                iniFile.SetValue("scanrect", "w", scrollZoomWindow1.CropRectangle.Width);
                iniFile.SetValue("scanrect", "h", scrollZoomWindow1.CropRectangle.Height);

				//save image settings (without device)
				_imageSettings.SaveConfig(System.IO.Path.Combine(_programPath, _configFilename));

                //save config data for current scanner
                _scanner.SaveDeviceState(System.IO.Path.Combine(_programPath, _scanner.Name + ".xml"));
            }
            catch(Exception ex)
            {
                Util.Log.WriteLine(ex.ToString());
            }
        }

		/// <summary>
		/// Consumes the list: each bitmap is saved as a page and disposed, so the caller must not
		/// use the bitmaps afterwards.
		/// </summary>
		private void AddScannedImages(List<Bitmap> imgList)
		{
			if(imgList != null && imgList.Count > 0)
			{
				foreach(Bitmap image in imgList)
				{
					AddImageToImageStrip(image);
					image.Dispose();

				}
			}
		}

		/// <summary>
		/// Turns raw scans into pages. When perspective correction is on, its transform alone is
		/// applied. Otherwise the image is rotated by Angle, flipped as the view is, and cropped to
		/// the view's pixel region when the crop is not the full frame. Each step disposes the
		/// bitmap it replaces, input included, so the caller's bitmaps are no longer usable.
		/// </summary>
		private List<Bitmap> PrepareScannedImages(List<Bitmap> imgList)
		{
			List<Bitmap> imgListOut = new List<Bitmap>();
			if(imgList != null && imgList.Count > 0)
			{
				foreach(Bitmap input in imgList)
				{
					Bitmap image = input;
					// correcting perspective
					ICPerspectiveCorrection correction = (ICPerspectiveCorrection)_scanner.FindProperty(PropertyID.PerspectiveCorrection);
					// The perspective path skips the rotation, flipping and cropping below.
					if(correction != null && correction.Switch)
					{
						Bitmap transformed = correction.TransformImage(image);
						image.Dispose();
						image = transformed;
					}
					else
					{
						// mirroring vertical 
						bool vFlip = scrollZoomWindow1.VFlip;
						bool hFlip = scrollZoomWindow1.HFlip;
						Bitmap transformed = Util.ImageUtil.TransformBitmap(image, Angle, vFlip, hFlip); // the flips are stored in scrollzoomwindow
						image.Dispose();
						image = transformed;

						// cropping image accroding to active region (done by ui scrollzoomwindow
						// this is not done above, because the autocrop feature returns a valid image
						RectangleF viewRect = scrollZoomWindow1.CropRectangle;
						// Cropping happens only when the relative crop differs from (0, 0, 1, 1).
						if(viewRect.X > 0f || viewRect.Y > 0f || viewRect.Width < 1.0f || viewRect.Height < 1.0f)
						{
							try
							{
								Bitmap cropped = Util.ImageUtil.CropImage(image, scrollZoomWindow1.PixelRegion);
								image.Dispose();
								image = cropped;
							}
							catch(Exception e)
							{
								Util.Log.WriteLine(e.ToString());
								// A failed crop keeps the page uncropped.
								imgListOut.Add(image);
								// The continue keeps the uncropped page from being added a second
								// time by the check below.
								continue;
							}
						}
					}
					if(image != null)
					{
						imgListOut.Add(image);
					}
				}
			}
			return imgListOut;
		}

        /// <summary>
        /// Saves a bitmap as the next numbered page in the temp folder and adds it to the strip.
        /// The 7th page gets the localized page word followed by 007. SaveImageToTemp always writes
        /// .jpg, so ext has to be .jpg for the item's path to match the file.
        /// </summary>
        public void AddImageToImageStrip(Bitmap image, string ext = ".jpg")
        {

            _scanCount++; // generate item name for page: e.g. "page 001"
            string cntStr = _scanCount.ToString();
            cntStr = cntStr.PadLeft(3, '0');

            string name = _newPageName + " " + cntStr;
            string filepath = System.IO.Path.Combine(_tempPath, name);
            // If the numbered file already exists, the first free bracket counter is used with the
            // unpadded number. For example, if Page 007.jpg exists and Page 007 (1).jpg does not,
            // the name becomes Page 7 (1).
            if (System.IO.File.Exists(filepath + ext))
            {
                // name already exist
                int count = 1;
                while (System.IO.File.Exists(filepath + " (" + count + ")" + ext))
                {
                    count++;
                }
                name = _newPageName + " " + _scanCount.ToString() + " (" + count + ")";
            }

            SaveImageToTemp(name, image);
            ImageItem itm = new ImageItem(this, System.IO.Path.Combine(_tempPath, name) + ext);
            dataView.Items.Add(itm);
            FileInfo fileInfo = new FileInfo(System.IO.Path.Combine(_tempPath, name) + ext);
            // The strip shows the last write time of the saved file.
            itm.Timestamp = fileInfo.LastWriteTime.ToString();
        }

        /// <summary>
        /// Adds a page backed by an existing file, named like a scan but keeping that file's
        /// extension, and returns the path chosen for it. UpdateFilename compares names without
        /// extension, so Page 004.png takes a bracket counter when Page 004.jpg already exists.
        /// </summary>
        public string AddItemToImageStrip(string tmp_filename)
        {
            _scanCount++;
            string extension = Path.GetExtension(tmp_filename);
            string cntStr = _scanCount.ToString();

            cntStr = cntStr.PadLeft(3, '0');

            string name = _newPageName + " " + cntStr;
            string filepath = Path.Combine(_tempPath, name + extension);
            name = UpdateFilename(filepath);

            ImageItem item = new ImageItem(this, name, tmp_filename);
            dataView.Items.Add(item);
            return name;
        }

        /// <summary>
        /// Sets each command's enabled state from three facts: whether a valid device is open,
        /// whether the strip holds pages and whether any page is selected. Iris and focus also need
        /// an available one-push focus property, and export is off while a PDF is being written.
        /// Errors while setting the controls are logged, and the export timer and title are updated
        /// regardless.
        /// </summary>
        private void UpdateGui()
        {
            bool enableByScanner = _scanner != null && _scanner.DeviceValid;
            bool enableByImageCount = dataView.Items.Count > 0;
            bool enableByImageSelected = dataView.SelectedItems.Count > 0;

			IOnePushProperty prop = null;
			if(enableByScanner)
			{
				prop = (IOnePushProperty)_scanner.FindProperty(PropertyID.FocusOnePush);
			} 

			bool enablePushProperties = enableByScanner && prop != null && prop.Available;

            try
            {
				glassBarItem_Iris.Enabled = enablePushProperties; 
				glassBarItem_focus.Enabled = enablePushProperties;
                glassBarItem_contrast.Enabled = enableByScanner;
                glassBarItem_rotateLeft.Enabled = enableByScanner;
                glassBarItem_rotateRight.Enabled = enableByScanner;
                glassBarItem_scale.Enabled = enableByScanner;
                glassBarItem_zoom.Enabled = enableByScanner;
                glassBarItem_save.Enabled = enableByImageCount;
                glassBarItem_delete.Enabled = enableByImageSelected;
                glassBarItem_export.Enabled = enableByImageCount && _pdfSaveRunning == false;
                glassBarItem_print.Enabled = enableByImageCount;
                // Brightness is enabled only when the device has a Brightness property, which the
                // glass bar handler relies on.
                glassBarItem_brightness.Enabled = enableByScanner && ((IRangeProperty)_scanner.FindProperty(PropertyID.Brightness)) != null;
                glassBar1.MainItem.Enabled = enableByScanner;

                menuItem_Scan.Enabled = enableByScanner;
                menuItem_Export.Enabled = enableByImageCount && _pdfSaveRunning == false;
                menuItem_Save.Enabled = enableByImageCount;
                menuItem_print.Enabled = enableByImageCount;
                menuItemClearList.Enabled = enableByImageCount;
                // Resequencing needs at least three pages.
                menuItemUpdateSequence.Enabled = dataView.Items != null && dataView.Items.Count > 2;
            }
            catch (Exception e)
            {
                Util.Log.WriteLine("Failed to Update UI:");
                Util.Log.WriteLine(e.ToString());
            }
            // The timer runs only during an export. When no export runs, the title goes back to
            // the plain application name.
            exportTimer.Enabled = _pdfSaveRunning;
            if (!_pdfSaveRunning)
            {
                this.Text = "Scan2Docx";
            }
        }

        /// <summary>
        /// Builds a multi-select import dialog that starts in the user's documents folder. The
        /// filter last used is restored from the application settings, falling back to index 0 if
        /// reading it fails.
        /// </summary>
        private OpenFileDialog CreateImportDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.DefaultExt = "jpg";
            dlg.Filter = "All Documents |*.jpg;*.jpeg;*.png;*.bmp;*.docx;*.doc;*.png;*.pdf" +
                "|JPG Images (*.jpg, *.jpeg)|*.jpg; *.jpeg;" +
                "|Portable Network Graphics (*.png)|*.png" +
                "|Bitmap images (*.bmp)|*.bmp" +
                "|Office Open XML (*.docx)|*.docx" +
                "|MSWord (*.doc)|*.doc" +
                "|PDF (*.pdf)|*.pdf";
            try
            {
                dlg.FilterIndex = Scan2Docx.Properties.Settings.Default.ImportFilterIndex;
            }
            catch { dlg.FilterIndex = 0; }
            dlg.AddExtension = true;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.RestoreDirectory = true;
            dlg.Title = LocalizationManager.GetString("Strings_importimages");
            return dlg;
        }

        /// <summary>
        /// Builds the export dialog. The filter offers PDF, DOCX and DOC, with pdf as the extension
        /// added when none is typed.
        /// </summary>
        private SaveFileDialog CreateExportDialog()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = "pdf";
            dlg.Filter = "Portable Document Format (*.pdf)|*.pdf| Office Open XML (*.docx)|*.docx| MSWord (*.doc)|*.doc";
            dlg.AddExtension = true;
            dlg.InitialDirectory = Environment.SpecialFolder.Personal.ToString();
            dlg.RestoreDirectory = true;
            dlg.Title = LocalizationManager.GetString("Strings_PdfExport");
			dlg.InitialDirectory = @"C:/";
            return dlg;
        }

        /// <summary>
        /// Hides the window and stops the view, then tells the plug-ins and destroys them. It saves
        /// the configuration only while a valid scanner is open, then deletes every page's temp
        /// file and warns if any deletion failed.
        /// </summary>
        private void CloseApplication()
        {
            this.Visible = false;

            if (scrollZoomWindow1 != null)
            {
                scrollZoomWindow1.End();
            }

            if(_pluginContext != null && _scanner != null) _pluginContext.ScannerAPI.RaiseClosingEvent();
            PluginManager.DestroyInstances();

            //save config and free correct scanner
            if (_scanner != null && _scanner.DeviceValid)
            {
                _scanner.StopLive();
                SaveConfiguration();
            }

            // cleanup up temp dir to make sure that everyhing is saved
            if (dataView != null && dataView.Items != null && dataView.Items.Count > 0)
            {
                // Counts the pages whose temp file could not be deleted. File.Delete does not
                // throw for a missing file, so a file that is already gone counts as deleted.
                int filesLeft = dataView.Items.OfType<ImageItem>().Where(i => !DeleteTempImage(i.Name, i.Extension, true)).Count();

                if (filesLeft > 0)
                {
                    MessageBox.Show(LocalizationManager.GetString("ICScannerApplication_FailedToFreeFiles"));
                }
            }
        }

        /// <summary>
        /// Animates the title during an export. Each tick adds a dot up to five and then starts
        /// again at one, giving for instance Scan2Docx - &lt;export text&gt;... after three ticks.
        /// The timer re-arms itself only while _pdfSaveRunning is true, so it stops once the export
        /// ends.
        /// </summary>
        private void exportTimer_Tick(object sender, EventArgs e)
        {
            exportTimer.Enabled = false;
            _expCount++;
            if (_expCount > 5)
            {
                _expCount = 1;
            }
            string dots = string.Empty;
            for (int i = 0; i < _expCount; i++)
            {
                dots += ".";
            }

            this.Text = "Scan2Docx - " + _exportInfo + dots;
            exportTimer.Enabled = _pdfSaveRunning;
        }

        /// <summary>
        /// Opens the help page for the current language. The language code has its hyphen replaced,
        /// so de-DE looks for doc\de_DE\docu.htm under the startup folder, then under a relative
        /// path three levels up. Errors are written to the console only.
        /// </summary>
        private void ShowHelp()
        {
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + @"\doc\" + LocalizationManager.SelectedLanguage.Replace("-", "_") + @"\docu.htm";
                Util.Log.WriteLine(path);
                if (!System.IO.File.Exists(path))
                {
                   path = @"..\..\..\doc\" + LocalizationManager.SelectedLanguage.Replace("-", "_") + @"\docu.htm";
                }

                if (System.IO.File.Exists(path))
                {
                    System.Diagnostics.Process.Start(path);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(LocalizationManager.GetString("Helpnotfound"), "Scan2Dox", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

		/// <summary>
		/// Applies a paper format to the view. On a USB3 camera the format named in the list's
		/// MetaData is selected first, if it is one of the allowed values. The crop rectangle is
		/// then sized from GetPixelSize, clamped to at most 1, and centred, with width and height
		/// swapped at 90 or 270 degrees. Any failure falls back to the full frame.
		/// </summary>
		private void UpdatePaperformat()
		{
			ICScanner.ICScanner icscanner = (ICScanner.ICScanner)_scanner;
			if (icscanner != null && icscanner.IsUSB3Cam)
			{
				IListProperty paperFormatList = (IListProperty)_scanner.FindProperty(IScanner.PropertyID.PaperFormat);

				// MetaData is used only when it matches one of the list's values.
				if (paperFormatList.MetaData != string.Empty)
				{
					string scanArea = paperFormatList.MetaData;
                    if (paperFormatList.Values.Contains(scanArea))
                    {
                        paperFormatList.Value = scanArea;
                    }
				}
			}
            try
            {
                scrollZoomWindow1.SnapSize = new Size(_scanner.Width, _scanner.Height);
                float w = 1.0f;
                float h = 1.0f;
                GetPixelSize(_scanner.PaperFormat, ref w, ref h);
                w = Math.Min(1.0f, w);
                h = Math.Min(1.0f, h);
                // Centres the crop. With w = 0.87675 and h = 0.827, the two halves are 0.4135 and
                // 0.438375, and at 0 degrees the crop becomes (0.061625, 0.0865, 0.87675, 0.827).
                float halfWidth = h / 2f;
                float halfHeight = w / 2f;
                if (Angle == 90 || Angle == 270)
                {
                    scrollZoomWindow1.CropRectangle = new RectangleF((0.5f - halfWidth), (0.5f - halfHeight), h, w);
                }
                else
                {
                    scrollZoomWindow1.CropRectangle = new RectangleF((0.5f - halfHeight), (0.5f - halfWidth), w, h);
                }
            }
            catch
            {
                scrollZoomWindow1.CropRectangle = new RectangleF(0.0f, 0.0f, 1.0f, 1.0f);
            }
		}

		/// <summary>
		/// Reads the named format's height and width from paperformats.xml, looked up in the base
		/// folder and then in ScannerProperties. It falls back to the defaults below when the file
		/// cannot be read, and converts the result into fractions of the sensor size.
		/// </summary>
		private void GetPixelSize(string paperFormat, ref float w, ref float h)
		{
			float height = 1169f; // A4
			float width = 827f;
			System.Xml.XmlDocument xmld_paperformat = new System.Xml.XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities.
			xmld_paperformat.XmlResolver = null;

			try
			{
				string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "paperformats.xml");

				if(!File.Exists(path))
				{
					path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ScannerProperties\paperformats.xml");
				}
				
				xmld_paperformat.Load(path);

                System.Xml.XmlNode root = xmld_paperformat.DocumentElement;
                if (root != null)
                {
                    System.Xml.XmlNodeList childNodes = root.ChildNodes;
                    foreach (System.Xml.XmlNode pp in childNodes)
                    {
                        if (pp.Attributes != null)
                        {
                            if (pp.Attributes["name"] != null)
                            {
                                // The loop does not stop at a match, so the last entry with this
                                // name wins.
                                if (pp.Attributes["name"].Value == paperFormat)
                                {
                                    height = Convert.ToInt32(pp.Attributes["height"].Value);
                                    width = Convert.ToInt32(pp.Attributes["width"].Value);
                                }
                            }
                        }
                    }
                }
			}
			catch(Exception e)
			{
				Util.Log.WriteLine("Failed to load Paperformats." + e.Message);
			}

			// For the defaults at 300 DPI on a 4000 by 3000 sensor, w = 1169 / 100 * 300 / 4000 =
			// 0.87675 and h = 827 / 100 * 300 / 3000 = 0.827.
			w = height / 100F * _scanner.GetDpi() / _scanner.Width;
			h = width / 100F * _scanner.GetDpi() / _scanner.Height;
		}

		/// <summary>
		/// Runs for every shown frame: it copies the detected corners to the view's overlay
		/// whenever the device reports corners.
		/// </summary>
		private void UpdateOverlayPerspectiveRoi()
		{
			ICPerspectiveCorrection autocorrection = (ICPerspectiveCorrection)_scanner.FindProperty(PropertyID.PerspectiveCorrection);
			if(autocorrection != null && autocorrection.CornersAvailable)
			{
				scrollZoomWindow1.PerspectiveRoi = autocorrection.Corners;
			}
		}

        /// <summary>
        /// Sets the program folder under ApplicationData and creates it if it is missing. It
        /// returns false when the folder had to be created and true when it already existed.
        /// </summary>
        private bool InitProgramPath()
        {
            _programPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Scan2Docx");
            if (!System.IO.Directory.Exists(_programPath))
            {
                System.IO.Directory.CreateDirectory(_programPath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the temp folder to Scan2Docx\temp under the system temp path, creating it if
        /// needed. Files left from an earlier session are either imported as pages on Yes, or
        /// deleted one by one on No, with each failed deletion logged.
        /// </summary>
        private void InitTempPath()
        {
            _tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Scan2Docx", "temp");
            if (!System.IO.Directory.Exists(_tempPath))
            {
                System.IO.Directory.CreateDirectory(_tempPath);
                return;
            }

            string[] files = System.IO.Directory.GetFiles(_tempPath);
            if (files == null || files.Length < 1)
            {
                return;
            }

            // files of a previous session are left: import them or remove them
            string question = LocalizationManager.GetString("Strings_ImportWaring");
            string caption = LocalizationManager.GetString("Strings_Warning");
            DialogResult result = MessageBox.Show(question, caption, MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                ImportTempFiles();
                return;
            }

            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    System.IO.File.Delete(files[i]);
                }
                catch (Exception ex)
                {
                    Util.Log.WriteLine(ex.ToString());
                }
            }
            UpdateGui();
        }

        #endregion

        #region Image saveing

        /// <summary>
        /// Writes the bitmap as &lt;temp&gt;/&lt;name&gt;.jpg at JPEG quality 100 and first sets
        /// its resolution to the scanner's DPI. A scanner must be open for this. Afterwards
        /// DocumentExport.WriteJpegResolution writes the resolution into the saved file.
        /// </summary>
        void SaveImageToTemp(string name, Bitmap img)
        {
            long quality = 100L;

            float horizresolution = _scanner.GetDpi();
            float vertresolution = horizresolution;


            img.SetResolution(horizresolution, vertresolution);

            EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            EncoderParameters para = new EncoderParameters(1);
            para.Param[0] = parameter;
            // Single throws unless exactly one installed encoder has the image/jpeg MIME type.
            var imageEncoder = encoders.Single(i => i.MimeType == "image/jpeg");

            string filepath = System.IO.Path.Combine(_tempPath, name + ".jpg");
            img.Save(filepath, imageEncoder, para);
            DocumentExport.WriteJpegResolution(filepath, img);
        }

        /// <summary>
        /// Returns true when the delete did not throw, which includes a file that was already gone,
        /// and false on any exception.
        /// </summary>
        bool DeleteTempImage(string name, string ext, bool throwEx = false)
        {
            string imagepath = System.IO.Path.Combine(_tempPath, name + ext);
            try
            {
                System.IO.File.Delete(imagepath);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks for save settings and passes the pages to DocumentExport. The dialog allows
        /// settings for several images only when at least one page is a raster image. The list must
        /// not be empty when the dialog returns OK, because a single page is read as items[0].
        /// </summary>
        void SaveItems(List<ImageItem> items)
        {
            bool allowMultiple = items.Any(i => i.Extension == ".jpg"
                || i.Extension == ".png"
                || i.Extension == ".bmp"
                || i.Extension == ".tiff");

            DocumentExport.TempPath = _tempPath;

            SaveImageSettingsDlg dlg = new SaveImageSettingsDlg(_imageSettings, allowMultiple);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _imageSettings = dlg.Settings;
                DocumentExport.SaveItems(this, (items.Count > 1 ? items : new List<ImageItem>() { items[0] })
                    , _imageSettings.DefaultTargetDirectory
                    , _imageSettings.ImageFileType
                    , _imageSettings.JPGQuality
                    , _imageSettings.UseCustomFilename
                    , _imageSettings.FilenamePrefix
                    , _imageSettings.Index);
            }
        }

        #endregion

        #region ExportPDF

        /// <summary>
        /// Starts out set. ExportPDF resets it while its worker runs and sets it again at the end,
        /// which is what Wait blocks on.
        /// </summary>
        private readonly ManualResetEvent _waitEvent = new ManualResetEvent(true);
        /// <summary>
        /// Guards only the creation of the scan thread in StartScanThread.
        /// </summary>
        private object _scanLock = new object();
        /// <summary>
        /// Writes the pages into one PDF on a worker thread named ExportPDF while a modal progress
        /// window runs on the UI thread. Raster pages go in as images at their stored resolution;
        /// other files are added as documents. Cancelling skips the save. Errors show a message,
        /// and the window is closed and _pdfSaveRunning cleared at the end.
        /// </summary>
        private void ExportPDF(List<ImageItem> imageItems, string filename)
        {
            int count = 0;

            ProgressWindow win = new ProgressWindow(imageItems.Count);
            win.TopLevel = true;

            _pdfSaveRunning = true;
            UpdateGui();

            ThreadStart doExport = () =>
            {
                _waitEvent.Reset();

                PDFDocument pdfDoc = new PDFDocument(this);

                try
                {
                    try
                    {
                        bool cancel = false;
                        foreach (ImageItem item in imageItems)
                        {
                            // A page whose file is missing is skipped and not counted, so the
                            // progress bar can end below its maximum.
                            if (File.Exists(item.Filename))
                            {
                                this.Invoke(new Action(() =>
                                {
                                    win.Info = item.Name;
                                }));

                                List<string> imageFormats = new List<string>() { ".jpg", ".jpeg", ".png", ".bmp" };
                                // Only the exact lower-case extensions in this list count as
                                // raster images. Every other file goes to AddDocument.
                                int sel = imageFormats.FindIndex(ext => ext == item.Extension);
                                if (sel >= 0)
                                {
                                    using (System.Drawing.Bitmap image = new Bitmap(item.Filename))
                                    {
                                        // Uses the resolution stored in the image. Temp pages
                                        // carry the scanner DPI from SaveImageToTemp; a JPEG
                                        // without one reads as 0 under Mono and 96 on Windows.
                                        pdfDoc.AddImage(image, item.Filename, image.HorizontalResolution > 0 ? image.HorizontalResolution : 96, _imageSettings.JPGQuality);
                                    }
                                }
                                else
                                {
                                    pdfDoc.AddDocument(item.Filename);
                                }

                                count++;
                                this.Invoke(new Action(() =>
                                {
                                    win.Value = count;
                                }));

                                // Cancel is checked after each page is added, so the current page
                                // is finished first.
                                if (win.isCanceled)
                                {
                                    cancel = true;
                                    break;
                                }
                            }
                        }

                        this.Invoke(new Action(() =>
                        {
                            win.Close();
                        }));

                        if (cancel == false)
                        {
                            pdfDoc.Save(filename);
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        // This message box is shown from the worker thread, not through Invoke.
                        MessageBox.Show(_outOfMemoryInfo);
                    }
                    catch
                    {
                        MessageBox.Show("Unknown Error.");
                    }
                }
                finally
                {
                    if (pdfDoc != null)
                    {
                        pdfDoc.Dispose();
                    }
                    // A page that fails ends the loop before the window is closed above.
                    this.Invoke(new Action(() =>
                    {
                        if (win.Visible) win.Close();
                    }));
                }

                // The flag is cleared and the GUI refreshed only while the form still exists,
                // since Invoke needs its handle.
                if (this.Created)
                {
                    this.Invoke(new Action(() =>
                    {
                        _pdfSaveRunning = false;
                        UpdateGui();
                    }));
                }
                _waitEvent.Set();
            };

            Thread t = new Thread(doExport);
            t.Name = "ExportPDF";
            t.Start();

            // ShowDialog blocks here on the UI thread but keeps pumping messages, which the
            // worker's Invoke calls depend on. It returns when the worker closes the window.
            win.ShowDialog(this);
        }
        #endregion

        #region helper functions

        /// <summary>
        /// Accepts a bare file name of 1 to 255 characters that contains no '..', backslash, quote
        /// or character reported as invalid by Path.GetInvalidFileNameChars. Any exception,
        /// including one from the FileInfo constructor, also rejects the name.
        /// </summary>
        bool IsValidFilename(string filename)
		{
			try
			{
				// test if it contains a path
				System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename); 
				if (String.IsNullOrEmpty(filename) || filename.Length > 255)
					return false;

				// escape backwards search or quotes
				if ((new string[3] { "..", "\\", "\"" }).Any(s => filename.Contains(s)))
				{
					return false;
				}

				// test invalid charachters
				if ((System.IO.Path.GetInvalidFileNameChars()).Any(c => filename.Contains(c.ToString())))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}

			return true;

		}

        /// <summary>
        /// help routine to access file path
        /// </summary>
        private static string GetFileName(ImageItem i)
        {
            // Rebuilds the temp path from the item's name and extension, so it matches the real
            // file only while the item lives in the temp folder under that name.
            return Path.Combine(_tempPath, i.Name + i.Extension);
        }

        private static bool FileExists(string file)
        {
            // Compares names without their extension, so Page 003 matches Page 003.jpg as well as
            // Page 003.png in the temp folder.
            file = Path.GetFileNameWithoutExtension(file);
            string[] tempFiles = Directory.GetFiles(_tempPath);
            return tempFiles.Select(str => Path.GetFileNameWithoutExtension(str)).Contains(file);
        }
        /// <summary>
        /// update filename if there is already a file with the same name
        /// </summary>
        private static string UpdateFilename(string filename)
        {
            // Returns the given path when its name is free. Otherwise it returns a temp path with
            // the first free bracket counter: if Page 004.jpg exists, <temp>/Page 004.png becomes
            // <temp>/Page 004 (1).png. Both results are full paths.
            string name = Path.GetFileNameWithoutExtension(filename);
            string filenameExtension = Path.GetExtension(filename);

            if (FileExists(name))
            {
                int count = 1;
                while (FileExists(name + " (" + count + ")"))
                {
                    count++;
                }
                name = Path.Combine(_tempPath, name + " (" + count + ")" + filenameExtension);
            }
            else
            {
                name = filename;
            }

            return name;
        }

        #endregion

        #region progress dialog operation

        /// <summary>
        /// Runs performOp for the indices 0 to max - 1 behind a progress window and disables the
        /// form meanwhile. It runs on a thread named import_operation when async is true. The
        /// window is created, updated and closed through Invoke, so the method may be called from
        /// the UI thread or another thread.
        /// </summary>
        private void StartOperation(bool async, int max, Func<int, bool> performOp, Func<int, string> GetIndexName)
        {
            ProgressWindow win = null;

            this.Invoke(new Action(() =>
            {
                win = new ProgressWindow(max);
                win.TopLevel = true;
                this.Enabled = false;
                win.Show(this);
            }));

            Func<bool> doOperation = () =>
            {
                for (int i = 0; i < max; i++)
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        win.Info = GetIndexName(i);
                    }));

                    try
                    {
                        // A false result from performOp ends the whole operation.
                        if (!performOp(i)) break;
                    }
                    catch (Exception)
                    {
                        // A thrown exception skips only the current index, without updating the
                        // progress or checking for cancel.
                        continue;
                    }

                    bool endOp = false;
                    this.Invoke((MethodInvoker)(() =>
                    {
                        win.Value = i;
                        win.Update();
                        endOp = win.isCanceled;
                    }));
                    if (endOp)
                    {
                        break;
                    }
                }

                // close dialog
                string waitStr = LocalizationManager.GetString("Strings_Wait");
                this.Invoke(new Action(() =>
                {
                    win.Info = waitStr;
                }));

                // The form is enabled again here, and only here.
                this.Invoke(new Action(() =>
                {
                    win.Close();
                    win = null;
                    this.Enabled = true;
                }));

                return true;
            };

            if (async)
            {
                ThreadStart doOperationInThread = () =>
                {
                    doOperation();
                };
                Thread t = new Thread(doOperationInThread);
                t.Name = "import_operation";
                t.Start();
            }
            else
            {
                doOperation();
            }
        }
        #endregion

        #region import and export
        /// <summary>
        /// Copies the chosen files into the temp folder and adds each copy as a page on the import
        /// thread. The filter index is saved for the next dialog.
        /// </summary>
        private void ImportFiles()
        {
            using (OpenFileDialog dlg = CreateImportDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Scan2Docx.Properties.Settings.Default.ImportFilterIndex = dlg.FilterIndex;
                    Scan2Docx.Properties.Settings.Default.Save();

                    int cnt = 0;
                    int maxCnt = dlg.FileNames.Count();
                    string[] Files = dlg.FileNames;

                    StartOperation(true, maxCnt, index =>
                    {
                        string file = Files[index];
                        cnt++;
                        // The copy gets a free name in the temp folder, with the extension in lower
                        // case as the program compares it. The original file is not touched.
                        string filepath = CreateTempTargetFileName(Path.Combine(_tempPath, Path.GetFileNameWithoutExtension(file) + Path.GetExtension(file).ToLower()));
                        if (File.Exists(file))
                        {
                            // An unsupported type is handled in three ways. As the last file, it
                            // shows a message and throws, which only skips that index. Otherwise
                            // the user is asked: Yes throws to skip this file and go on, No
                            // returns false to stop the whole import.
                            if (!SupportedFiles.Any(ext => ext == Path.GetExtension(file).ToLower()))
                            {
                                // not supported file
                                if (cnt == maxCnt)
                                {
                                    // message and end import
                                    MessageBox.Show(LocalizationManager.GetString("Strings_FileTypeNotSupported") + ": " + file, LocalizationManager.GetString("Strings_importimages"));
                                    throw new Exception();
                                }
                                else if (MessageBox.Show(LocalizationManager.GetString("Strings_FileTypeNotSupported") + ": " + file + "\n " + LocalizationManager.GetString("Strings_Proceed"), LocalizationManager.GetString("Strings_importimages"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                                {
                                    throw new Exception();
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        // A selected file that no longer exists makes Copy throw, so
                        // StartOperation skips it.
                        File.Copy(file, filepath);

                        ImageItem item = new ImageItem(this, filepath);
                        item.Timestamp = new FileInfo(GetFileName(item)).LastWriteTime.ToString();
                        // Items are added to the strip on the UI thread, because this callback
                        // runs on the import thread.
                        this.Invoke(new MethodInvoker(() =>
                        {
                            dataView.Items.Add(item);
                            dataView.Update();
                        }));
                        return true;
                    }, index =>
                    {
                        return Path.GetFileName(Files[index]);
                    });
                }
            }
        }
        /// <summary>
        /// Adds every file left in the temp folder as a page, without copying. The first file that
        /// fails to load stops the rest of the import.
        /// </summary>
        private void ImportTempFiles()
        {
            string[] Files = Directory.GetFiles(_tempPath);
            if (Files == null)
            {
                return;
            }
            StartOperation(true, Files.Length, index =>
            {
                try
                {
                    ImageItem item = new ImageItem(this, Files[index]);
                    item.Timestamp = new FileInfo(GetFileName(item)).LastWriteTime.ToString();
                    this.Invoke((MethodInvoker)(() =>
                    {
                        dataView.Items.Add(item);
                    }));
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }, index =>
            {
                return Path.GetFileName(Files[index]);
            }
           );
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Ticks every 500 ms while an export runs, which drives the dots in the title bar.
        /// </summary>
        private System.Windows.Forms.Timer exportTimer;
        private dwmGlassBar.glassBar glassBar1;
        private dwmGlassBar.glassBarItem glassBarItem_contrast;
        private dwmGlassBar.glassBarItem glassBarItem_zoom;
        private dwmGlassBar.glassBarItem glassBarItem_scale;
        private dwmGlassBar.glassBarItem glassBarItem_rotateLeft;
        private dwmGlassBar.glassBarItem glassBarItem_rotateRight;
        private dwmGlassBar.glassBarItem glassBarItem_focus;
        private dwmGlassBar.glassBarItem glassBarItem_print;
        private dwmGlassBar.glassBarItem glassBarItem_save;
        private dwmGlassBar.glassBarItem glassBarItem_export;
        private dwmGlassBar.glassBarItem glassBarItem_delete;
        private dwmGlassBar.glassBarItem glassBarItem_settings;
        private dwmGlassBar.glassBarItem glassBarItem_brightness;
        private dwmGlassBar.glassBarItem glassBarItem_Iris;
        private dwmGlassBar.glassBarItem glassBarItem_sep;
        private dwmGlassBar.glassBarItem glassBarItem_sep0;
        private dwmGlassBar.glassBarItem glassBarItem1;
        private dwmGlassBar.glassBarItem glassBarItem2;
        private DataView dataView;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem_Scan;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem_Export;
        private System.Windows.Forms.MenuItem menuItem_Save;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem menuItem_print;
        private System.Windows.Forms.MenuItem menuItemUpdateSequence;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem_Settings;
        private System.Windows.Forms.MenuItem menuItem_ImageSettings;
        private System.Windows.Forms.MenuItem menuItem10;
        private System.Windows.Forms.MenuItem menuItem_Exit;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.MenuItem menuItemClearList;
        private System.Windows.Forms.MenuItem menuItemSeparator;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.MenuItem menuItemLoadImages;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItemLanguage;
        private ScrollZoomWindow.ScrollZoomWindow scrollZoomWindow1;

        /// <summary>
        /// Disposes the designer components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer controls. The page strip goes into the split container's first panel
        /// and the view into the second, the glass bar sits below them, and KeyPreview routes keys
        /// to the form first. UpdateLayout later replaces the split container's docking and the
        /// sizes of its children.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ICScannerApplication));
            this.exportTimer = new System.Windows.Forms.Timer(this.components);
            this.glassBar1 = new dwmGlassBar.glassBar(this);
            this.glassBarItem_brightness = new dwmGlassBar.glassBarItem();
            this.glassBarItem_contrast = new dwmGlassBar.glassBarItem();
            this.glassBarItem_zoom = new dwmGlassBar.glassBarItem();
            this.glassBarItem_sep0 = new dwmGlassBar.glassBarItem();
            this.glassBarItem_Iris = new dwmGlassBar.glassBarItem();
            this.glassBarItem_focus = new dwmGlassBar.glassBarItem();
            this.glassBarItem1 = new dwmGlassBar.glassBarItem();
            this.glassBarItem_scale = new dwmGlassBar.glassBarItem();
            this.glassBarItem_rotateLeft = new dwmGlassBar.glassBarItem();
            this.glassBarItem_rotateRight = new dwmGlassBar.glassBarItem();
            this.glassBarItem_sep = new dwmGlassBar.glassBarItem();
            this.glassBarItem_print = new dwmGlassBar.glassBarItem();
            this.glassBarItem_save = new dwmGlassBar.glassBarItem();
            this.glassBarItem_export = new dwmGlassBar.glassBarItem();
            this.glassBarItem2 = new dwmGlassBar.glassBarItem();
            this.glassBarItem_delete = new dwmGlassBar.glassBarItem();
            this.glassBarItem_settings = new dwmGlassBar.glassBarItem();
            this.dataView = new DataView();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem_Scan = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator = new System.Windows.Forms.MenuItem();
            this.menuItemClearList = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem_Export = new System.Windows.Forms.MenuItem();
            this.menuItem_Save = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem_print = new System.Windows.Forms.MenuItem();
            this.menuItemUpdateSequence = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItemLoadImages = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem_Settings = new System.Windows.Forms.MenuItem();
            this.menuItem_ImageSettings = new System.Windows.Forms.MenuItem();
            this.menuItemLanguage = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem_Exit = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // exportTimer
            // 
            this.exportTimer.Interval = 500;
            this.exportTimer.Tick += new System.EventHandler(this.exportTimer_Tick);
            // 
            // glassBar1
            // 
            this.glassBar1.Items.Add(this.glassBarItem_brightness);
            this.glassBar1.Items.Add(this.glassBarItem_contrast);
            this.glassBar1.Items.Add(this.glassBarItem_zoom);
            this.glassBar1.Items.Add(this.glassBarItem_sep0);
            this.glassBar1.Items.Add(this.glassBarItem_Iris);
            this.glassBar1.Items.Add(this.glassBarItem_focus);
            this.glassBar1.Items.Add(this.glassBarItem1);
            this.glassBar1.Items.Add(this.glassBarItem_scale);
            this.glassBar1.Items.Add(this.glassBarItem_rotateLeft);
            this.glassBar1.Items.Add(this.glassBarItem_rotateRight);
            this.glassBar1.Items.Add(this.glassBarItem_sep);
            this.glassBar1.Items.Add(this.glassBarItem_print);
            this.glassBar1.Items.Add(this.glassBarItem_save);
            this.glassBar1.Items.Add(this.glassBarItem_export);
            this.glassBar1.Items.Add(this.glassBarItem2);
            this.glassBar1.Items.Add(this.glassBarItem_delete);
            this.glassBar1.Items.Add(this.glassBarItem_settings);
            this.glassBar1.Location = new System.Drawing.Point(0, 463);
            this.glassBar1.MainButtonIcon = ((System.Drawing.Image)(resources.GetObject("glassBar1.MainButtonIcon")));
            this.glassBar1.MainButtonText = "";
            this.glassBar1.Name = "glassBar1";
            this.glassBar1.Size = new System.Drawing.Size(784, 57);
            this.glassBar1.TabIndex = 44;
            // 
            // glassBarItem_brightness
            // 
            this.glassBarItem_brightness.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_brightness.Icon")));
            this.glassBarItem_brightness.Owner = this.glassBar1;
            this.glassBarItem_contrast.Text = "glassBarItem_brightness";
            // 
            // glassBarItem_contrast
            // 
            this.glassBarItem_contrast.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_contrast.Icon")));
            this.glassBarItem_contrast.Owner = this.glassBar1;
            this.glassBarItem_contrast.Text = "glassBarItem_contrast";
            // 
            // glassBarItem_zoom
            // 
            this.glassBarItem_zoom.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_zoom.Icon")));
            this.glassBarItem_zoom.Owner = this.glassBar1;
            this.glassBarItem_zoom.Text = "glassBarItem_zoom";
            // 
            // glassBarItem_sep0
            // 
            this.glassBarItem_sep0.IsSeparator = true;
            this.glassBarItem_sep0.Owner = this.glassBar1;
            this.glassBarItem_sep0.Text = "-";
            // 
            // glassBarItem_Iris
            // 
            this.glassBarItem_Iris.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_Iris.Icon")));
            this.glassBarItem_Iris.Owner = this.glassBar1;
            this.glassBarItem_Iris.Text = "Iris";
            // 
            // glassBarItem_focus
            // 
            this.glassBarItem_focus.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_focus.Icon")));
            this.glassBarItem_focus.Owner = this.glassBar1;
            this.glassBarItem_focus.Text = "Autofocus";
            // 
            // glassBarItem1
            // 
            this.glassBarItem1.IsSeparator = true;
            this.glassBarItem1.Owner = this.glassBar1;
            this.glassBarItem1.Text = "-";
            // 
            // glassBarItem_scale
            // 
            this.glassBarItem_scale.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_scale.Icon")));
            this.glassBarItem_scale.Owner = this.glassBar1;
            // 
            // glassBarItem_rotateLeft
            // 
            this.glassBarItem_rotateLeft.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_rotateLeft.Icon")));
            this.glassBarItem_rotateLeft.Owner = this.glassBar1;
            // 
            // glassBarItem_rotateRight
            // 
            this.glassBarItem_rotateRight.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_rotateRight.Icon")));
            this.glassBarItem_rotateRight.Owner = this.glassBar1;
            // 
            // glassBarItem_sep
            // 
            this.glassBarItem_sep.IsSeparator = true;
            this.glassBarItem_sep.Owner = this.glassBar1;
            this.glassBarItem_sep.Text = "-";
            // 
            // glassBarItem_print
            // 
            this.glassBarItem_print.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_print.Icon")));
            this.glassBarItem_print.Owner = this.glassBar1;
            // 
            // glassBarItem_save
            // 
            this.glassBarItem_save.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_save.Icon")));
            this.glassBarItem_save.Owner = this.glassBar1;
            // 
            // glassBarItem_export
            // 
            this.glassBarItem_export.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_export.Icon")));
            this.glassBarItem_export.Owner = this.glassBar1;
            // 
            // glassBarItem2
            // 
            this.glassBarItem2.IsSeparator = true;
            this.glassBarItem2.Owner = this.glassBar1;
            this.glassBarItem2.Text = "-";
            // 
            // glassBarItem_delete
            // 
            this.glassBarItem_delete.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_delete.Icon")));
            this.glassBarItem_delete.Owner = this.glassBar1;
            // 
            // glassBarItem_settings
            // 
            this.glassBarItem_settings.Icon = ((System.Drawing.Image)(resources.GetObject("glassBarItem_settings.Icon")));
            this.glassBarItem_settings.Owner = this.glassBar1;
            // 
            // dataView
            // 
            this.dataView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.dataView.BackColor = System.Drawing.SystemColors.Window;
            this.dataView.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.dataView.Location = new System.Drawing.Point(0, -1);
            this.dataView.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.dataView.Name = "dataView";
            this.dataView.Size = new System.Drawing.Size(129, 696);
            this.dataView.TabIndex = 45;
            this.dataView.TempPath = null;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem2});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Scan,
            this.menuItemSeparator,
            this.menuItemClearList,
            this.menuItem4,
            this.menuItem_Export,
            this.menuItem_Save,
            this.menuItem6,
            this.menuItem_print,
            this.menuItemUpdateSequence,
            this.menuItem8,
            this.menuItemLoadImages,
            this.menuItem7,
            this.menuItem_ImageSettings,
            this.menuItem_Settings,
            this.menuItemLanguage,
            this.menuItem10,
            this.menuItem_Exit});
            this.menuItem1.Text = "File";
            // 
            // menuItem_Scan
            // 
            this.menuItem_Scan.Index = 0;
            this.menuItem_Scan.Text = "Scan";
            this.menuItem_Scan.Click += new System.EventHandler(this.menuItem_Scan_Click);
            // 
            // menuItemSeparator
            // 
            this.menuItemSeparator.Index = 1;
            this.menuItemSeparator.Text = "-";
            // 
            // menuItemClearList
            // 
            this.menuItemClearList.Index = 2;
            this.menuItemClearList.Text = "Clear Documents";
            this.menuItemClearList.Click += new System.EventHandler(this.resetToolStripMenuItem_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 3;
            this.menuItem4.Text = "-";
            // 
            // menuItem_Export
            // 
            this.menuItem_Export.Index = 4;
            this.menuItem_Export.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.menuItem_Export.Text = "Export";
            this.menuItem_Export.Click += new System.EventHandler(this.menuItem_Export_Click);
            // 
            // menuItem_Save
            // 
            this.menuItem_Save.Index = 5;
            this.menuItem_Save.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuItem_Save.Text = "Save";
            this.menuItem_Save.Click += new System.EventHandler(this.menuItem_Save_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 6;
            this.menuItem6.Text = "-";
            // 
            // menuItem_print
            // 
            this.menuItem_print.Index = 7;
            this.menuItem_print.Text = "Print...";
            this.menuItem_print.Click += new System.EventHandler(this.menuItem_Print_Click);
            // 
            // menuItemUpdateSequence
            // 
            this.menuItemUpdateSequence.Index = 8;
            this.menuItemUpdateSequence.Text = "Update Sequence...";
            this.menuItemUpdateSequence.Visible = false;
            this.menuItemUpdateSequence.Click += new System.EventHandler(this.menuItem_updateSequence_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 9;
            this.menuItem8.Text = "-";
            this.menuItem8.Visible = false;
            // 
            // menuItemLoadImages
            // 
            this.menuItemLoadImages.Index = 10;
            this.menuItemLoadImages.Text = "Import Files...";
            this.menuItemLoadImages.Click += new System.EventHandler(this.menuItem_ImportFiles_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 11;
            this.menuItem7.Text = "-";
            // 
            // menuItem_Settings
            // 
            this.menuItem_Settings.Index = 12;
            this.menuItem_Settings.Text = "Settings";
            this.menuItem_Settings.Click += new System.EventHandler(this.menuItem_Settings_Click);
            // 
            // menuItem_ImageSettings
            // 
            this.menuItem_ImageSettings.Index = 13;
            this.menuItem_ImageSettings.Text = "Image Settings";
            this.menuItem_ImageSettings.Click += new System.EventHandler(this.menuItem_ImageSettings_Click);
            // 
            // menuItemLanguage
            // 
            this.menuItemLanguage.Index = 14;
            this.menuItemLanguage.Text = "Language";
            this.menuItemLanguage.Click += new System.EventHandler(this.menuItem_Language_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 15;
            this.menuItem10.Text = "-";
            // 
            // menuItem_Exit
            // 
            this.menuItem_Exit.Index = 16;
            this.menuItem_Exit.Text = "Exit";
            this.menuItem_Exit.Click += new System.EventHandler(this.menuItem_Exit_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem3,
            this.menuItem11});
            this.menuItem2.Text = "Help";
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 0;
            this.menuItem3.Text = "Help";
            this.menuItem3.Click += new System.EventHandler(this.menuItem_Help_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 1;
            this.menuItem11.Text = "About";
            this.menuItem11.Click += new System.EventHandler(this.menuItem_About_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1.Controls.Add(this.dataView);
            this.splitContainer1.Size = new System.Drawing.Size(784, 520);
            this.splitContainer1.SplitterDistance = 165;
            this.splitContainer1.TabIndex = 0;
            // 
            // scrollZoomWindow1
            // 
            this.scrollZoomWindow1 = new ScrollZoomWindow.ScrollZoomWindow();
            this.scrollZoomWindow1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scrollZoomWindow1.Angle = 0;
            this.scrollZoomWindow1.ControlEnable = false;
            this.scrollZoomWindow1.HFlip = false;
            this.scrollZoomWindow1.Location = new System.Drawing.Point(135, -1);
            this.scrollZoomWindow1.Name = "scrollZoomWindow1";
            this.scrollZoomWindow1.Size = new System.Drawing.Size(649, 438);
            this.scrollZoomWindow1.SnapSize = new System.Drawing.Size(0, 0);
            this.scrollZoomWindow1.TabIndex = 43;
            this.scrollZoomWindow1.VFlip = false;
            this.scrollZoomWindow1.ZoomFactor = 50F;
            this.splitContainer1.Panel2.Controls.Add(this.scrollZoomWindow1);
            // 
            // ICScannerApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(784, 520);
            this.Controls.Add(this.glassBar1);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(-3, -2);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "ICScannerApplication";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Scan2Docx";
            this.Activated += new System.EventHandler(this.ICScannerApplication_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ICScannerApplication_FormClosing);
            this.Load += new System.EventHandler(this.ICScannerApplication_Load);
            this.SizeChanged += new System.EventHandler(this.ICScannerApplication_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ICScannerApplication_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ICScannerApplication_KeyUp);
            this.splitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
