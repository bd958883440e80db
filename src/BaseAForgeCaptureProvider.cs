using System;
using System.Drawing;
using System.Windows.Forms;

namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// The base class for AForge-based capture providers.
    /// </summary>
    public abstract class BaseAForgeCaptureProvider<T> : VideoCaptureProvider
        where T : VideoRenderProvider
    {
        /// <summary>
        /// Used for initial image creation.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="text">The text.</param>
        protected static Bitmap GetWaitingImage(int width, int height, string text)
        {
            // The bitmap is returned to the caller undisposed, so whoever receives it owns it.
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
            {
                using (var brushBack = new SolidBrush(Color.Black))
                {
                    g.FillRectangle(brushBack, 0, 0, width, height);
                }
                var foreColor = Color.White;
                var font = SystemFonts.DefaultFont;
                // The text is measured first so the next step can center it; if the text is wider
                // than the image, the offset goes negative and the text is clipped on both sides.
                var size = TextRenderer.MeasureText(text, font);
                // For example, a 640 x 480 image and text measuring 200 x 20 puts the text at
                // (220, 230).
                var point = new Point((width - size.Width) / 2, (height - size.Height) / 2);
                TextRenderer.DrawText(g, text, font, point, foreColor);
            }
            return bmp;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the preview should be mirrored horizontally.
        /// </summary>
        public abstract bool MirrorPreview { get; set; }

        /// <summary>
        /// Gets the preview.
        /// </summary>
        protected T Preview { get; private set; }

        /// <summary>
        /// Renders a preview bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="isWaiting">True if it is the initial waiting image.</param>
        protected abstract void RenderPreviewBitmap(Bitmap bitmap, bool isWaiting);

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The render provider for the preview.</param>
        public BaseAForgeCaptureProvider(T preview)
        {
            Preview = preview;
        }

        /// <summary>
        /// Initializes the provider.
        /// </summary>
        /// <param name="captureArgs">The initialization arguments.</param>
        public override void Initialize(VideoCaptureInitializeArgs captureArgs)
        {
            Preview.Initialize(new VideoRenderInitializeArgs
            {
                ClockRate = captureArgs.ClockRate,
                LocalStream = captureArgs.LocalStream
            });
        }

        /// <summary>
        /// Processes a frame.
        /// </summary>
        /// <param name="frame">The frame.</param>
        protected internal void ProcessFrame(Bitmap frame)
        {
            try
            {
                // When both the stream and the preview are muted, the frame is blanked before
                // cloning, so the clone and the sent frame are both black.
                if (IsMuted && IsPreviewMuted)
                {
                    BlackOutFrame(frame);
                }

                // The preview gets its own copy so each side can be blanked on its own. The clone
                // is taken after the step above, so it carries any blanking already done.
                var previewFrame = (Bitmap)frame.Clone();

                // Only the preview copy is blanked here, and the outgoing frame is left as
                // captured.
                if (!IsMuted && IsPreviewMuted)
                {
                    BlackOutFrame(previewFrame);
                }
                else if (IsMuted && !IsPreviewMuted)
                {
                    // Only the outgoing frame is blanked here, and the preview copy keeps the live
                    // image.
                    BlackOutFrame(frame);
                }

                // The preview is rendered before the frame is converted and raised. If the render
                // throws, no frame is raised for this capture.
                RenderPreviewBitmap(previewFrame, false);

                var buffer = ImageUtility.BitmapToBuffer(frame);
                RaiseFrame(buffer);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so one bad frame does not end capture on the
                // source's thread.
                Log.Error("Could not raise video frame.", ex);
            }
        }
        private void BlackOutFrame(Bitmap frame)
        {
            using (var grfx = Graphics.FromImage(frame))
            {
                grfx.Clear(Color.Black);
            }
        }

        /// <summary>
        /// Destroys this provider.
        /// </summary>
        public override void Destroy()
        {
            Preview.Destroy();
        }

        /// <summary>
        /// Gets the preview as a control.
        /// </summary>
        /// <returns>The preview as a control.</returns>
        public override object GetPreviewControl()
        {
            return Preview.GetControl();
        }

        /// <summary>
        /// Gets the front camera device index.
        /// </summary>
        public override int GetFrontDeviceNumber()
        {
            // Every device index is reported as 0, so front and rear resolve to the same device.
            return 0;
        }

        /// <summary>
        /// Gets the rear camera device index.
        /// </summary>
        public override int GetRearDeviceNumber()
        {
            return 0;
        }
    }
}
