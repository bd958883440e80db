// Stand-ins for the WebRTC SDK's render providers (namespace VALMEBEX.IceLink.WebRTC, not served
// here): PictureBoxVideoRenderProvider is a working Windows Forms preview; ImageVideoRenderProvider
// only keeps the latest image, since WPF does not run here.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Threading;

namespace VALMEBEX.IceLink.WebRTC
{
    /// <summary>
    /// Flips bitmaps horizontally by hand: libgdiplus's RotateFlip leaves some bitmaps as they are.
    /// </summary>
    internal static class Mirroring
    {
        /// <summary>
        /// Reverses the pixels of each row of a bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        public static void Flip(Bitmap bitmap)
        {
            var bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            var row = new int[bitmap.Width];
            for (var y = 0; y < bitmap.Height; y++)
            {
                Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                Array.Reverse(row);
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
            }
            bitmap.UnlockBits(bits);
        }
    }

    /// <summary>
    /// Shows frames in a Windows Forms PictureBox.
    /// </summary>
    public class PictureBoxVideoRenderProvider : VideoRenderProvider
    {
        private PictureBox Box { get; set; }

        /// <summary>
        /// Gets or sets whether frames are flipped horizontally.
        /// </summary>
        public bool Mirror { get; set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        public PictureBoxVideoRenderProvider() : this(false, LayoutScale.ScaleToFit)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="scale">The scaling strategy.</param>
        public PictureBoxVideoRenderProvider(LayoutScale scale) : this(false, scale)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="disableContextMenu">Disables the context menu (this stand-in shows none).</param>
        public PictureBoxVideoRenderProvider(bool disableContextMenu) : this(disableContextMenu, LayoutScale.ScaleToFit)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="disableContextMenu">Disables the context menu (this stand-in shows none).</param>
        /// <param name="scale">The scaling strategy; ScaleToFit, the only one, shows as Zoom.</param>
        public PictureBoxVideoRenderProvider(bool disableContextMenu, LayoutScale scale)
        {
            Box = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom };
        }

        /// <summary>
        /// Initializes the provider.
        /// </summary>
        public override void Initialize(VideoRenderInitializeArgs renderArgs)
        {
        }

        /// <summary>
        /// Shows a bitmap, taking ownership of it and disposing the one it replaces.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        public void RenderBitmap(Bitmap bitmap)
        {
            if (Mirror)
            {
                Mirroring.Flip(bitmap);
            }
            MethodInvoker show = () =>
            {
                var old = Box.Image;
                Box.Image = bitmap;
                if (old != null)
                {
                    old.Dispose();
                }
            };
            if (Box.InvokeRequired)
            {
                Box.BeginInvoke(show);
            }
            else
            {
                show();
            }
        }

        /// <summary>
        /// Disposes the PictureBox.
        /// </summary>
        public override void Destroy()
        {
            Box.Dispose();
        }

        /// <summary>
        /// Gets the PictureBox.
        /// </summary>
        public override object GetControl()
        {
            return Box;
        }
    }

    /// <summary>
    /// Keeps the latest frame, in place of a WPF Image control.
    /// </summary>
    public class ImageVideoRenderProvider : VideoRenderProvider
    {
        /// <summary>
        /// Gets or sets whether frames are flipped horizontally.
        /// </summary>
        public bool Mirror { get; set; }

        /// <summary>
        /// Gets the latest frame.
        /// </summary>
        public Bitmap Image { get; private set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher (not used by this stand-in).</param>
        public ImageVideoRenderProvider(Dispatcher dispatcher)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher (not used by this stand-in).</param>
        /// <param name="scale">The scaling strategy.</param>
        public ImageVideoRenderProvider(Dispatcher dispatcher, LayoutScale scale)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher (not used by this stand-in).</param>
        /// <param name="disableContextMenu">Disables the context menu.</param>
        public ImageVideoRenderProvider(Dispatcher dispatcher, bool disableContextMenu)
        {
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="dispatcher">The WPF dispatcher (not used by this stand-in).</param>
        /// <param name="disableContextMenu">Disables the context menu.</param>
        /// <param name="scale">The scaling strategy.</param>
        public ImageVideoRenderProvider(Dispatcher dispatcher, bool disableContextMenu, LayoutScale scale)
        {
        }

        /// <summary>
        /// Initializes the provider.
        /// </summary>
        public override void Initialize(VideoRenderInitializeArgs renderArgs)
        {
        }

        /// <summary>
        /// Keeps a bitmap as the latest image, taking ownership of it.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        public void RenderBitmap(Bitmap bitmap)
        {
            if (Mirror)
            {
                Mirroring.Flip(bitmap);
            }
            Image = bitmap;
        }

        /// <summary>
        /// Destroys the provider.
        /// </summary>
        public override void Destroy()
        {
        }

        /// <summary>
        /// Gets this provider, in place of a WPF Image control.
        /// </summary>
        public override object GetControl()
        {
            return this;
        }
    }
}
