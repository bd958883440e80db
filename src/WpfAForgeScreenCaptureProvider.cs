using System.Windows.Threading;
using System.Drawing;

namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// A capture provider that uses the AForge.NET library to capture the screen using the specified region of the screen.
    /// </summary>
    public class WpfAForgeScreenCaptureProvider : BaseAForgeScreenCaptureProvider<ImageVideoRenderProvider>
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not the preview should be mirrored horizontally.
        /// </summary>
        public override bool MirrorPreview
        {
            // Mirroring goes straight to the WPF preview. No state is kept here, and the setting
            // also applies to the waiting image.
            get { return Preview.Mirror; }
            set { Preview.Mirror = value; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        public WpfAForgeScreenCaptureProvider(Rectangle region, Dispatcher dispatcher) : this(region, new ImageVideoRenderProvider(dispatcher))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public WpfAForgeScreenCaptureProvider(Rectangle region, Dispatcher dispatcher, LayoutScale previewScale) : this(region, new ImageVideoRenderProvider(dispatcher, previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        public WpfAForgeScreenCaptureProvider(Rectangle region, Dispatcher dispatcher, bool disablePreviewContextMenu) : this(region, new ImageVideoRenderProvider(dispatcher, disablePreviewContextMenu))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public WpfAForgeScreenCaptureProvider(Rectangle region, Dispatcher dispatcher, bool disablePreviewContextMenu, LayoutScale previewScale) : this(region, new ImageVideoRenderProvider(dispatcher, disablePreviewContextMenu, previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="preview">The image preview.</param>
        public WpfAForgeScreenCaptureProvider(Rectangle region, ImageVideoRenderProvider preview) : base(region, preview)
        {
        }

        /// <summary>
        /// Renders a preview bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="isWaiting">True if it is the initial waiting image.</param>
        protected override void RenderPreviewBitmap(Bitmap bitmap, bool isWaiting)
        {
            // isWaiting is not used. The waiting image and captured frames are rendered the same
            // way, with the current mirror setting.
            Preview.RenderBitmap(bitmap);
        }
    }
}
