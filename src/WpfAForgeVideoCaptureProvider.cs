using System.Drawing;
using System.Windows.Threading;
using VALMEBEX.IceLink.WebRTC;
using VALMEBEX.IceLink.WebRTC.AForge;

namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// A capture provider that uses the AForge.NET library.
    /// </summary>
    public class WpfAForgeVideoCaptureProvider : BaseAForgeVideoCaptureProvider<ImageVideoRenderProvider>
    {
        /// <summary>
        /// This holds the requested mirroring so it can be restored after the unmirrored waiting
        /// image.
        /// </summary>
        private bool ShouldMirrorPreview { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the preview should be mirrored horizontally.
        /// </summary>
        public override bool MirrorPreview
        {
            get { return ShouldMirrorPreview; }
            // The flag is recorded as well as applied, because RenderPreviewBitmap resets
            // Preview.Mirror on every call.
            set { ShouldMirrorPreview = value; Preview.Mirror = value; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        public WpfAForgeVideoCaptureProvider(Dispatcher dispatcher) : this(new ImageVideoRenderProvider(dispatcher))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public WpfAForgeVideoCaptureProvider(Dispatcher dispatcher, LayoutScale previewScale) : this(new ImageVideoRenderProvider(dispatcher, previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        public WpfAForgeVideoCaptureProvider(Dispatcher dispatcher, bool disablePreviewContextMenu) : this(new ImageVideoRenderProvider(dispatcher, disablePreviewContextMenu))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="disablePreviewContextMenu">Disables the preview's context menu.</param>
        /// <param name="previewScale">The preview scaling strategy to use.</param>
        public WpfAForgeVideoCaptureProvider(Dispatcher dispatcher, bool disablePreviewContextMenu, LayoutScale previewScale) : this(new ImageVideoRenderProvider(dispatcher, disablePreviewContextMenu, previewScale))
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The image preview.</param>
        public WpfAForgeVideoCaptureProvider(ImageVideoRenderProvider preview) : base(preview)
        {
            // The camera preview starts mirrored. Constructors that chain to base must each set
            // this themselves.
            MirrorPreview = true;
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="infoSelector">The device selector, based on name, moniker string, etc.</param>
        public WpfAForgeVideoCaptureProvider(Dispatcher dispatcher, SingleFunction<CameraInfo, bool> infoSelector) : this(new ImageVideoRenderProvider(dispatcher), infoSelector)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The image preview.</param>
        /// <param name="infoSelector">The device selector, based on name, moniker string, etc.</param>
        public WpfAForgeVideoCaptureProvider(ImageVideoRenderProvider preview, SingleFunction<CameraInfo, bool> infoSelector) : base(preview)
        {
            InfoSelector = infoSelector;
            // Mirroring is set after the selector so that both defaults are in place before Start.
            MirrorPreview = true;
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher.</param>
        /// <param name="nameSelector">The device selector.</param>
        public WpfAForgeVideoCaptureProvider(Dispatcher dispatcher, SingleFunction<string, bool> nameSelector) : this(new ImageVideoRenderProvider(dispatcher), nameSelector)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The image preview.</param>
        /// <param name="nameSelector">The device name selector.</param>
        public WpfAForgeVideoCaptureProvider(ImageVideoRenderProvider preview, SingleFunction<string, bool> nameSelector) : base(preview)
        {
            NameSelector = nameSelector;
            // This applies the same default mirroring as the other camera constructors.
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
                // The waiting image is shown unmirrored so its text reads correctly.
                Preview.Mirror = false;
            }
            else
            {
                // Each live frame reapplies the stored choice, undoing the override used for the
                // waiting image.
                Preview.Mirror = ShouldMirrorPreview;
            }
            Preview.RenderBitmap(bitmap);
        }
    }
}
