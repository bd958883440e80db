using System.Drawing;
using System.Threading;
using AForge.Video;

namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// The base class for AForge-based screen capture providers.
    /// </summary>
    public abstract class BaseAForgeScreenCaptureProvider<T> : BaseAForgeCaptureProvider<T>
        where T : VideoRenderProvider
    {
        private ScreenCaptureStream VideoSource { get; set; }
        private Rectangle Region { get; set; }

        /// <summary>
        /// Optional. If set, returns a waiting bitmap image to show when capturing the video source
        /// but it has not yet captured (initially you may see a black screen). Provided bitmap should be
        /// the same size as 'width' x 'height'.
        /// </summary>
        public static DoubleFunction<int, int, Bitmap> CreateWaitingImage { get; set; }

        private Bitmap DefaultCreateWaitingImage(int width, int height)
        {
            return GetWaitingImage(width, height, string.Empty);
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="preview">The render provider for the preview.</param>
        public BaseAForgeScreenCaptureProvider(Rectangle region, T preview)
            : base(preview)
        {
            Region = region;
        }

        /// <summary>
        /// Starts this provider.
        /// </summary>
        public override bool Start()
        {
            // A static CreateWaitingImage set by the caller takes precedence over the instance
            // default for every screen provider.
            var createWaitingImage = CreateWaitingImage != null ? CreateWaitingImage : DefaultCreateWaitingImage;
            var bitmap = createWaitingImage(DesiredWidth, DesiredHeight);
            RenderPreviewBitmap(bitmap, true);

            // This is the interval in milliseconds between captures, for example 1000 / 15 = 66.
            // If DesiredFrameRate is 0, the division throws.
            VideoSource = new ScreenCaptureStream(Region, 1000 / DesiredFrameRate);
            VideoSource.NewFrame += VideoSource_NewFrame;
            VideoSource.Start();
            return true;
        }

        private void VideoSource_NewFrame(object sender, NewFrameEventArgs e)
        {
            // The handler runs on the capture thread, and its priority is raised once, the first
            // time a frame arrives on that thread.
            if (Thread.CurrentThread.Priority != ThreadPriority.AboveNormal)
            {
                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            }

            var bitmap = e.Frame;
            // Frames are only shrunk, never enlarged. Smaller captures pass through at their own
            // size.
            if ((bitmap.Width > DesiredWidth) || (bitmap.Height > DesiredHeight))
            {
                //Scale anyway.
                var frame = LayoutFrame.GetScaledFrame(LayoutScale.ScaleToFit, DesiredWidth, DesiredHeight, e.Frame.Width, e.Frame.Height);
                var scaledWidth = frame.Width;
                var scaledHeight = frame.Height;
                // The scaled width is rounded down to a multiple of 8 and the height to an even
                // number. For example, 637 x 359 becomes 632 x 358.
                while (scaledWidth % 8 > 0)
                {
                    scaledWidth--;
                }
                while (scaledHeight % 2 > 0)
                {
                    scaledHeight--;
                }
                // This resizes into a new bitmap, leaving the frame from the event untouched.
                bitmap = new Bitmap(bitmap, new Size(scaledWidth, scaledHeight));
            }
            ProcessFrame(bitmap);
            // A bitmap scaled above belongs to this handler and is released once processed.
            if (bitmap != e.Frame)
            {
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// Stops this provider.
        /// </summary>
        public override void Stop()
        {
            if (VideoSource != null)
            {
                VideoSource.SignalToStop();
                // The handler is detached after the stop signal, so a frame already in flight may
                // still be processed.
                VideoSource.NewFrame -= VideoSource_NewFrame;
            }
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <returns>The label.</returns>
        public override string GetLabel()
        {
            return "Screen Capture";
        }

        /// <summary>
        /// Gets the device names.
        /// </summary>
        /// <returns>The device names.</returns>
        public override string[] GetDeviceNames()
        {
            return new string[] { "Screen Capture" };
        }
    }
}
