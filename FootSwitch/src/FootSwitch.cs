/*
 * A hidden user control finds a pedal among the winmm joysticks by its manufacturer and product id
 * pair, then captures it so that its button presses reach the control's own window. WndProc turns
 * those button messages into the ButtonDown and ButtonUp events. The constructor registers the
 * window for device-change broadcasts. On each one the pedal is looked up again and captured anew.
 * IsFootSwitchSet and _footSwitchId are the shared state: the stored index is released only while
 * the flag is set, both on a device change and in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace FootSwitch
{
    /// <summary>
    /// Holds only static P/Invoke declarations for the winmm joystick calls and the user32
    /// device-notification call; it is never instantiated here.
    /// </summary>
    public class FootSwitch
    {
        [DllImport("winmm.dll")]
        public static extern int joyGetNumDevs();

        [DllImport("winmm.dll")]
        public static extern int joyGetPos(int uJoyID, ref joyinfo_tag pji);

        /// <summary>
        /// Returns JOYERR_NOERROR, which is 0, on success; setFootSwitch treats any other value as
        /// failure.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int joySetCapture(IntPtr hwnd, int uJoyID, int uPeriod, [MarshalAs(UnmanagedType.Bool)] bool fChanged);

        [DllImport("winmm.dll")]
        public static extern int joyReleaseCapture(int uJoyID);

        /// <summary>
        /// cbjc must be the marshalled size of JOYCAPSW, which getFootSwitchID passes through
        /// Marshal.SizeOf.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int joyGetDevCapsW(int uJoyID, ref JOYCAPSW pjc, int cbjc);

        // Device notification registration
        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotificationW")]
        public static extern IntPtr RegisterDeviceNotification(IntPtr handle, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

    }

    /// <summary>
    /// The icon is looked up as an embedded resource named relative to the FootSwitch type's
    /// assembly.
    /// </summary>
    [ToolboxBitmap(typeof(FootSwitch), "FootSwitch.BRARERIXFootSwitch.ico")]
    public class BRARERIXFootSwitch : UserControl
    {
        private IContainer components = null;

        /// <summary>
        /// Holds the count from the latest joyGetNumDevs call and bounds the index scan in
        /// getFootSwitchID.
        /// </summary>
        int devcount = 0;

        /// <summary>
        /// The joystick index captured by the last successful joySetCapture.
        /// </summary>
        int _footSwitchId = -1;

        /// <summary>
        /// True only while the capture taken by the last successful joySetCapture call is held.
        /// </summary>
        public bool IsFootSwitchSet { get; private set; }

        /// <summary>
        /// A joystick matches only when both its wMid and wPid equal the same entry; adding a pair
        /// here is enough for getFootSwitchID to accept a further model.
        /// </summary>
        private List<FootSwitchDevice> _supportedDevices = new List<FootSwitchDevice>
        {
            new FootSwitchDevice { mID = 4037, pID = 45104 },
            new FootSwitchDevice { mID = 4037, pID = 45184 }
        };

        /// <summary>
        /// Both events are raised from WndProc, so handlers run on the thread that owns the
        /// control's window, and they get EventArgs.Empty for either joystick index.
        /// </summary>
        public event EventHandler ButtonDown;
        public event EventHandler ButtonUp;

        public BRARERIXFootSwitch()
        {

            this.InitializeComponent();

            //Do NOTDisplay BRARERIXFootSwitch
            Visible = false;

            writeToLog("#######################################################################################");
            writeToLog("Footswitch .dll loaded!");
            IsFootSwitchSet = false;

            // register device notification            
            DEV_BROADCAST_DEVICEINTERFACE broadcastInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            // The native call needs dbcc_size to hold the marshalled size of the whole filter
            // struct.
            broadcastInterface.dbcc_size = Marshal.SizeOf( broadcastInterface );
            broadcastInterface.dbcc_devicetype = 0x5; // DBT_DEVTYP_DEVICEINTERFACE
            // Reading this.Handle creates the window handle if it does not exist yet, so both the
            // notification and the capture below have a window to target during construction.
            FootSwitch.RegisterDeviceNotification( this.Handle, ref broadcastInterface, 4 );

            int id = getFootSwitchID();
            if ( id != -1 )
            {
                setFootSwitch( this.Handle, id );
            }
            else
            {
                writeToLog("Footswitch not found!");
            }

        }

        protected override void Dispose( bool disposing )
        {
            // The capture is released before base.Dispose tears down the window that receives the
            // joystick messages.
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            if( IsFootSwitchSet )
            {
                FootSwitch.joyReleaseCapture( _footSwitchId );
                IsFootSwitchSet = false;
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BRARERIXFootSwitch));
            this.SuspendLayout();
            // 
            // BRARERIXFootSwitch
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = ImageLayout.None;
            this.MaximumSize = new Size(135, 61);
            this.MinimumSize = new Size(135, 61);
            this.Name = "BRARERIXFootSwitch";
            this.Size = new Size(135, 61);
            this.ResumeLayout(false);
        }

        void writeToLog( string text )
        {
        }

        /// <summary>
        /// Every message, including the handled joystick and device-change messages, still reaches
        /// base.WndProc at the end.
        /// </summary>
        protected override void WndProc( ref Message m )
        {

            switch (m.Msg)
            {
                // Button messages arrive at the window passed to joySetCapture, which is this
                // control; a pedal at the second joystick index sends the JOY2 messages.
                case Constants.MM_JOY1BUTTONDOWN:
                case Constants.MM_JOY2BUTTONDOWN:
                    if(ButtonDown != null) 
                        ButtonDown(this, EventArgs.Empty);
                    break;

                case Constants.MM_JOY1BUTTONUP:
                case Constants.MM_JOY2BUTTONUP:
                    if(ButtonUp != null) 
                        ButtonUp(this, EventArgs.Empty);
                    break;

                case Constants.WM_DEVICECHANGE:
                    // device has been changed; refresh devices
                    int id = getFootSwitchID();
                    // The pedal's index can change after a plug or unplug, so the index is looked
                    // up again. A capture already held is released first, since joySetCapture
                    // refuses a joystick that is captured; a pedal found is then captured, also
                    // one plugged in after the start.
                    if( IsFootSwitchSet )
                    {
                        FootSwitch.joyReleaseCapture( _footSwitchId );
                        IsFootSwitchSet = false;
                    }
                    // When no pedal is found the flag stays false, and _footSwitchId keeps its old
                    // value; that value is not used again until a later capture succeeds.
                    if( id != -1 )
                    {
                        setFootSwitch( this.Handle, id);
                    }
                    break;

                default:
                    break;
            }

            // pass message on to the base object
            base.WndProc( ref m );
        }

        /// <summary>
        /// Captures joystick devID for hwnd and updates the shared state. On success both the flag
        /// and the index are set. On failure only the flag is cleared, so a later release is
        /// skipped.
        /// </summary>
        private void setFootSwitch( IntPtr hwnd, int devID )
        {                        
            int retVal = FootSwitch.joySetCapture( hwnd, devID, 0, false );
            
            // we succeeded
            if( retVal==Constants.JOYERR_NOERROR )
            {      
                IsFootSwitchSet = true;
                _footSwitchId = devID;
                writeToLog("Footswitch set succesfully!");
            }
            // we failed
            else
            {
                IsFootSwitchSet = false;
                writeToLog("Failed to set footswitch!");
            }
        }

        /// <summary>
        /// Scans indexes from 0 up to the count and returns the first whose capabilities match a
        /// supported pair, or -1 when none match or the count is 0; a lower index wins if two
        /// pedals are attached.
        /// </summary>
        private int getFootSwitchID()
        {       
            JOYCAPSW capsw = new JOYCAPSW();

            // joyGetNumDevs reports how many joysticks the driver supports, not how many are
            // plugged in, so most scanned indexes may be empty.
            devcount = FootSwitch.joyGetNumDevs();
            writeToLog(devcount.ToString() + " joystick devices found. ( May be a strangely high number... ) ");


            for (int i = 0; i < devcount; ++i)
            {
                FootSwitch.joyGetDevCapsW(i, ref capsw, Marshal.SizeOf(capsw));
                // capsw's ushort ids widen to int for the comparison with the list entries.
                if (_supportedDevices.Exists(d => capsw.wMid == d.mID && capsw.wPid == d.pID))
                {
                    writeToLog("Footswitch found at device: " + i.ToString());
                    return i;
                }
            }
            return -1;
        }

        struct FootSwitchDevice
        {
            public int mID;
            public int pID;
        }
    }

    /// <summary>
    /// The error codes are offsets from their bases; for example JOYERR_UNPLUGGED is 160 + 7 = 167,
    /// and MMSYSERR_INVALPARAM is 0 + 11 = 11.
    /// </summary>
    public class Constants
    {
        public const int WM_DEVICECHANGE = 0x0219;

        public const int MM_JOY1BUTTONDOWN = 0x3B5;
        public const int MM_JOY1BUTTONUP = 0x3B7;
        public const int MM_JOY2BUTTONDOWN = 0x3B6;
        public const int MM_JOY2BUTTONUP = 0x3B8;

        public const int MMSYSERR_BASE = 0;
        public const int MMSYSERR_NODRIVER = (MMSYSERR_BASE + 6);
        public const int MMSYSERR_INVALPARAM    = (MMSYSERR_BASE + 11);

        public const int JOYERR_BASE = 160;
        public const int JOYERR_NOERROR = (0);
        public const int JOYERR_PARMS = (JOYERR_BASE + 5);
        public const int JOYERR_NOCANDO = (JOYERR_BASE + 6);
        public const int JOYERR_UNPLUGGED = (JOYERR_BASE + 7);

    }

    /// <summary>
    /// A four-int layout used only by the joyGetPos declaration.
    /// </summary>
    public struct joyinfo_tag
    {
        public int wXpos;
        public int wYpos;
        public int wZpos;
        public int wButtons;
    }

    /// <summary>
    /// The native JOYCAPSW that joyGetDevCapsW fills; the manufacturer and product ids are
    /// unsigned 16-bit values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JOYCAPSW
    {
        /// <summary>
        /// These must stay 16-bit so that the later fields line up with the native struct that
        /// joyGetDevCapsW fills.
        /// </summary>
        public ushort wMid;
        public ushort wPid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szPname;
        public uint wXmin;
        public uint wXmax;
        public uint wYmin;
        public uint wYmax;
        public uint wZmin;
        public uint wZmax;
        public uint wNumButtons;
        public uint wPeriodMin;
        public uint wPeriodMax;
        public uint wRmin;
        public uint wRmax;
        public uint wUmin;
        public uint wUmax;
        public uint wVmin;
        public uint wVmax;
        public uint wCaps;
        public uint wMaxAxes;
        public uint wNumAxes;
        public uint wMaxButtons;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szRegKey;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szOEMVxD;
    }

    /// <summary>
    /// The native DEV_BROADCAST_DEVICEINTERFACE_W filter of RegisterDeviceNotificationW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
        public Guid dbcc_classguid;
        /// <summary>
        /// The single char closes the struct, and Marshal.SizeOf counts it in the dbcc_size that
        /// the constructor sets.
        /// </summary>
        public char dbcc_name;
    }
}
