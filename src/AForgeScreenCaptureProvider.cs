using System.Drawing;

namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// A capture provider that uses the AForge.NET library to capture the screen using the specified region of the screen.
    /// </summary>
    public class AForgeScreenCaptureProvider : BaseAForgeScreenCaptureProvider<PictureBoxVideoRenderProvider>
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not the preview should be mirrored horizontally.
        /// </summary>
        public override bool MirrorPreview
        {
            // The screen preview mirrors directly with no separate stored flag, so the waiting
            // image is mirrored too when this is set.
            get { return Preview.Mirror; }
            set { Preview.Mirror = value; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        public AForgeScreenCaptureProvider(Rectangle region) : this(region, new PictureBoxVideoRenderProvider())
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public AForgeScreenCaptureProvider(Rectangle region, LayoutScale previewScale) : this(region, new PictureBoxVideoRenderProvider(previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        public AForgeScreenCaptureProvider(Rectangle region, bool disablePreviewContextMenu) : this(region, new PictureBoxVideoRenderProvider(disablePreviewContextMenu))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public AForgeScreenCaptureProvider(Rectangle region, bool disablePreviewContextMenu, LayoutScale previewScale) : this(region, new PictureBoxVideoRenderProvider(disablePreviewContextMenu, previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="region">The screen region to capture.</param>
        /// <param name="preview">The picture box preview.</param>
        public AForgeScreenCaptureProvider(Rectangle region, PictureBoxVideoRenderProvider preview) : base(region, preview)
        {
        }

        /// <summary>
        /// Renders a preview bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="isWaiting">True if it is the initial waiting image.</param>
        protected override void RenderPreviewBitmap(Bitmap bitmap, bool isWaiting)
        {
            // isWaiting is ignored here, so the waiting image and live frames are drawn the same
            // way.
            Preview.RenderBitmap(bitmap);
        }
    }
}
