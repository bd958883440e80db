// Stand-in for AForge.NET's AForge.Video (not served here): the frame event and a screen capture
// stream that copies a region of the screen (the X11 screen, under Mono) on its own thread.
using System;
using System.Drawing;
using System.Threading;

namespace AForge.Video
{
    /// <summary>
    /// Handles a new frame from a video source.
    /// </summary>
    /// <param name="sender">The video source.</param>
    /// <param name="eventArgs">The frame.</param>
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    /// <summary>
    /// Carries a new frame.
    /// </summary>
    public class NewFrameEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the frame. It belongs to the video source, which disposes it after the event.
        /// </summary>
        public Bitmap Frame { get; private set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }
    }

    /// <summary>
    /// A video source that captures a region of the screen at a fixed interval.
    /// </summary>
    public class ScreenCaptureStream
    {
        private readonly Rectangle region;
        private readonly int frameInterval;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Raised on the capture thread with each frame.
        /// </summary>
        public event NewFrameEventHandler NewFrame;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="frameInterval">The interval between frames, in milliseconds.</param>
        public ScreenCaptureStream(Rectangle region, int frameInterval)
        {
            this.region = region;
            this.frameInterval = frameInterval;
        }

        /// <summary>
        /// Starts capturing on a background thread.
        /// </summary>
        public void Start()
        {
            stopEvent.Reset();
            new Thread(Capture) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Tells the capture thread to stop; it does not wait for it.
        /// </summary>
        public void SignalToStop()
        {
            stopEvent.Set();
        }

        private void Capture()
        {
            while (!stopEvent.WaitOne(frameInterval))
            {
                using (var bitmap = new Bitmap(region.Width, region.Height))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(region.Location, Point.Empty, region.Size);
                    }
                    var handler = NewFrame;
                    if (handler != null)
                    {
                        handler(this, new NewFrameEventArgs(bitmap));
                    }
                }
            }
        }
    }
}
