using System.Drawing;
using VALMEBEX.IceLink.WebRTC;
using VALMEBEX.IceLink.WebRTC.AForge;

namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// A capture provider that uses the AForge.NET library.
    /// </summary>
    public class AForgeVideoCaptureProvider : BaseAForgeVideoCaptureProvider<PictureBoxVideoRenderProvider>
    {
        /// <summary>
        /// The stored flag is kept because Preview.Mirror is overwritten while the waiting image is
        /// shown.
        /// </summary>
        private bool ShouldMirrorPreview { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the preview should be mirrored horizontally.
        /// </summary>
        public override bool MirrorPreview
        {
            get { return ShouldMirrorPreview; }
            // The flag and the live preview are set together; the flag is read back, as the
            // waiting image overwrites Preview.Mirror.
            set { ShouldMirrorPreview = value; Preview.Mirror = value; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        public AForgeVideoCaptureProvider() : this(new PictureBoxVideoRenderProvider())
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public AForgeVideoCaptureProvider(LayoutScale previewScale) : this(new PictureBoxVideoRenderProvider(previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        public AForgeVideoCaptureProvider(bool disablePreviewContextMenu) : this(new PictureBoxVideoRenderProvider(disablePreviewContextMenu))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public AForgeVideoCaptureProvider(bool disablePreviewContextMenu, LayoutScale previewScale) : this(new PictureBoxVideoRenderProvider(disablePreviewContextMenu, previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The picture box preview.</param>
        public AForgeVideoCaptureProvider(PictureBoxVideoRenderProvider preview) : base(preview)
        {
            // Camera previews are mirrored by default, as a selfie view. Each constructor ending
            // in base(...) has to repeat this.
            MirrorPreview = true;
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="infoSelector">The device selector, based on name, moniker string, etc.</param>
        public AForgeVideoCaptureProvider(SingleFunction<CameraInfo, bool> infoSelector) : this(new PictureBoxVideoRenderProvider(), infoSelector)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The picture box preview.</param>
        /// <param name="infoSelector">The device selector, based on name, moniker string, etc.</param>
        public AForgeVideoCaptureProvider(PictureBoxVideoRenderProvider preview, SingleFunction<CameraInfo, bool> infoSelector) : base(preview)
        {
            InfoSelector = infoSelector;
            // The selector is assigned before Start, and the default mirroring is applied as in
            // the other constructors.
            MirrorPreview = true;
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="nameSelector">The device selector.</param>
        public AForgeVideoCaptureProvider(SingleFunction<string, bool> nameSelector) : this(new PictureBoxVideoRenderProvider(), nameSelector)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The picture box preview.</param>
        /// <param name="nameSelector">The device name selector.</param>
        public AForgeVideoCaptureProvider(PictureBoxVideoRenderProvider preview, SingleFunction<string, bool> nameSelector) : base(preview)
        {
            NameSelector = nameSelector;
            MirrorPreview = true;
        }

        /// <summary>
        /// Renders a preview bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="isWaiting">True if it is the initial waiting image.</param>
        protected override void RenderPreviewBitmap(Bitmap bitmap, bool isWaiting)
        {
            if (isWaiting)
            {
                // The waiting image is never mirrored, so its text stays readable.
                Preview.Mirror = false;
            }
            else
            {
                // The user's choice is restored for live frames after the waiting image was shown
                // unmirrored.
                Preview.Mirror = ShouldMirrorPreview;
            }
            Preview.RenderBitmap(bitmap);
        }
    }
}
