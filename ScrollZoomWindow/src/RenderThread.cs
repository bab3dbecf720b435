using System;
using System.Threading;

namespace ScrollZoomWindow
{
    /// <summary>
    /// One dedicated thread that raises OnRender whenever a frame was asked for. Requests made
    /// while a pass is pending or running coalesce into one more pass. Each pass is followed by a
    /// short pause that lets threads waiting for the lock the pass held take it.
    /// </summary>
    public class RenderThread
    {
        private readonly AutoResetEvent _request = new AutoResetEvent(false);
        private Thread _thread;
        private volatile bool _running;

        /// <summary>
        /// Raised on the render thread once per pass.
        /// </summary>
        public event EventHandler OnRender;

        /// <summary>
        /// Starts the thread; it waits for the first Update.
        /// </summary>
        public void Start()
        {
            _running = true;
            _thread = new Thread(Run) { IsBackground = true, Name = "RenderThread" };
            _thread.Start();
        }

        /// <summary>
        /// Ends the thread after its current pass. Waits for it unless called from OnRender.
        /// </summary>
        public void Stop()
        {
            _running = false;
            _request.Set();
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
        }

        /// <summary>
        /// Asks for one more pass without blocking; safe from any thread, OnRender included.
        /// </summary>
        public void Update()
        {
            _request.Set();
        }

        private void Run()
        {
            while (true)
            {
                _request.WaitOne();
                if (!_running)
                {
                    return;
                }
                OnRender?.Invoke(this, EventArgs.Empty);
                // A pass may take longer than the time between requests. Mono's Monitor is not
                // fair: without a pause the next pass takes OnRender's lock again at once and a
                // thread waiting for it (the camera's frame thread in UpdateImage) never gets it.
                Thread.Sleep(1);
            }
        }
    }
}
