/*
 * Triggers the camera's one-push focus button. When the device runs below 4 frames per second,
 * Push stops live video and looks for a video format whose highest frame rate exceeds 1. It then
 * hands off to a background thread that runs live briefly, presses the button and restores the
 * saved format, rate and live state. The volatile busy flag covers that whole sequence, blocks
 * further pushes and makes Available false. CancelAsyncOperations aborts a running thread and
 * clears the flag, and Dispose calls it on explicit disposal.
 */
using System;
using System.Linq;
using IScanner;
using TIS.Imaging;
using System.Threading;

namespace ICScanner
{
    class ICFocusOnePush : ICPropertyBase, IOnePushProperty
    {
        private VCDButtonProperty mProperty;
        private object _focusLock = new object();
        private ICImagingControl _ic;
        /// <summary>
        /// Read and written on both the calling thread and the worker thread.
        /// </summary>
        private volatile bool _isBusy;
        private Thread _focusThread;

        public ICFocusOnePush(IScanner.IScanner scanner, ICImagingControl ic, PropertyID id)
            : base(scanner, id, PropertyType.OnePushProperty)
        {
            _ic = ic;
            mProperty = (VCDButtonProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Focus, VCDIDs.VCDElement_OnePush, VCDIDs.VCDInterface_Button);
            if (mProperty != null && mProperty.Available)
            {
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }
        }

        public override void Reset()
        {
        }

        public override bool Available
        {
            get 
            { 
                return IsValid && mProperty.Available && !_isBusy; 
            }
        }

        public override bool ReadOnly
        {
            get { return mProperty.ReadOnly; }
        }

        public override void Update()
        {
            mProperty.Update();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    CancelAsyncOperations();
                }

                disposed = true;
                _isBusy = false;
            }
        }

        public void CancelAsyncOperations()
        {
            if(_focusThread != null && _focusThread.IsAlive)
            {
                // Abort raises a ThreadAbortException in the worker, whose catch clears the busy
                // flag. Format and live state stay as they were when the abort hit.
                _focusThread.Abort();
                _isBusy = false;
            }
        }

        public void Push()
        {
            if (IsValid)
            {
                if (!((ICScanner)Scanner).LiveVideoRunning)
                    return;

                // Below 4 fps the slow path with the worker thread is taken. At 4 fps or more, the
                // button is pressed directly further down, unless a run is in progress.
                if (_ic.DeviceFrameRate < 4)
                {
                    if (_isBusy)
                    {
                        return;
                    }
                    _isBusy = true;
                    RaisePropertyPreUpdate();
                    // Save current format, live running state and frame rate
                    string videoFormatBackup = _ic.VideoFormat;
                    float deviceFrameRateBackup = _ic.DeviceFrameRate;
                    bool runningBackup = _ic.LiveVideoRunning;
                    
                    // We have to stop live in order to change camera properties
                    if (runningBackup)
                    {
                        _ic.LiveStop();
                    }

                    // Find quality format
                    var videoFormats = _ic.VideoFormats.ToList();
                    // The comparer is negated so the largest pixel count comes first, e.g.
                    // 1920x1080 ahead of 640x480.
                    videoFormats.Sort((a, b) => (a.Width * a.Height - b.Width * b.Height) * -1);

                    // Candidates are ordered by the list of name fragments first, then by size.
                    // The Where predicate sets each candidate on the control as a side effect.
                    // FirstOrDefault stops at the first one whose highest rate exceeds 1, which
                    // leaves that format active.
                    var selectedVideoFormat = (from fmt in new[] { "RGB", "UYVY", "BY8", "Y800", "YUY2" } from f in videoFormats where f.Name.Contains(fmt) select f).Where
                        (fmt =>
                             {
                                 _ic.VideoFormat = fmt.Name;
                                 return _ic.DeviceFrameRates.Max() > 1;
                             }).FirstOrDefault();

                    // If no format qualifies, the saved format and rate are set again, and the
                    // branch below restarts live as it was.
                    if (selectedVideoFormat == null)
                    {
                        _ic.VideoFormat = videoFormatBackup;
                        _ic.DeviceFrameRate = deviceFrameRateBackup;
                    }
                    var newVideoFormat = _ic.VideoFormat;
                    // Takes the highest rate of whichever format is now active, either the
                    // selected one or the restored backup.
                    var newFrameRate = _ic.DeviceFrameRates.Max();
                    if (videoFormatBackup != newVideoFormat || deviceFrameRateBackup != newFrameRate)
                    {
                        _ic.VideoFormat = newVideoFormat;
                        _ic.DeviceFrameRate = newFrameRate;
                    }

                    // Set restored values and restart live if required
                    if (!_ic.DeviceValid || _ic.DeviceFrameRate < 4)
                    {
                        _ic.VideoFormat = videoFormatBackup;
                        _ic.DeviceFrameRate = deviceFrameRateBackup;
                        if (runningBackup && _ic.DeviceValid)
                        {
                            _ic.LiveStart();
                        }
                        _isBusy = false;
                        RaisePropertyUpdate();

                        return;
                    }

                    // The thread restores the format, frame rate and live state.
                    StartFocusThread(runningBackup, videoFormatBackup, deviceFrameRateBackup);
                    return;
                }
                if (_isBusy)
                {
                    return;
                }

                mProperty.Push();
                RaisePropertyUpdate();
            }
        }

        private void StartFocusThread(bool running,string vid, float rate)
        {
            if (_focusThread != null && _focusThread.IsAlive)
            {
                // Waits for an earlier focus run to finish before the thread reference is
                // replaced.
                _focusThread.Join();
            }

            _focusThread = new Thread(() =>
            {
                try
                {
                    _ic.LiveStart();
                    // Fixed waits of 1.5 seconds after live starts and 2 seconds after the push
                    // come before live is stopped.
                    Thread.Sleep(1500);
                    mProperty.Push();
                    Thread.Sleep(2000);
                    _ic.LiveStop();
                    _ic.VideoFormat = vid;
                    _ic.DeviceFrameRate = rate;
                    if (running && _ic.DeviceValid)
                    {
                        _ic.LiveStart();
                    }
                    // This runs on the worker thread, so update listeners are called there and not
                    // on the thread that called Push.
                    RaisePropertyUpdate();
                    _isBusy = false;
                }
                catch
                {
                    // On any exception only the busy flag is cleared; format, rate and live state
                    // stay as they were at the failure.
                    _isBusy = false;
                }
            });
            _focusThread.Name = "ICFocusOnePush_Thread";
            _focusThread.Start();
        }
    }
}
