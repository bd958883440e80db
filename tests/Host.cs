using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The providers' CreateWaitingImage, STUB_CAMERAS and the console are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALMEBEX.IceLink.WebRTC.AForge.Tests
{
    /// <summary>
    /// Does the host's part: runs a provider and takes what comes out of it.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Initializes and starts the provider, calls started, then takes the first frames raised,
        /// each with the preview's image as it was rendered for it, and stops and destroys the
        /// provider. Fails when frames do not come within five seconds.
        /// </summary>
        public static List<Tuple<VideoBuffer, VideoBuffer>> Run(VideoCaptureProvider provider, int frames, Action started = null)
        {
            var taken = new List<Tuple<VideoBuffer, VideoBuffer>>();
            var enough = new ManualResetEventSlim();
            provider.OnFrame += buffer =>
            {
                lock (taken)
                {
                    if (taken.Count < frames)
                    {
                        taken.Add(Tuple.Create(buffer, Preview(provider)));
                        if (taken.Count == frames)
                        {
                            enough.Set();
                        }
                    }
                }
            };
            provider.Initialize(new VideoCaptureInitializeArgs());
            try
            {
                Assert.True(provider.Start());
                if (started != null)
                {
                    started();
                }
                Assert.True(enough.Wait(5000), "No frames came.");
            }
            finally
            {
                provider.Stop();
                provider.Destroy();
            }
            return taken;
        }

        /// <summary>
        /// Gets the pixels of the image the preview shows.
        /// </summary>
        public static VideoBuffer Preview(VideoCaptureProvider provider)
        {
            var control = provider.GetPreviewControl();
            var box = control as PictureBox;
            return ImageUtility.BitmapToBuffer((Bitmap)(box != null ? box.Image : ((ImageVideoRenderProvider)control).Image));
        }

        /// <summary>
        /// Gets a buffer's pixels flipped horizontally.
        /// </summary>
        public static byte[] Mirrored(VideoBuffer buffer)
        {
            var data = new byte[buffer.Data.Length];
            for (var y = 0; y < buffer.Height; y++)
            {
                for (var x = 0; x < buffer.Width; x++)
                {
                    Array.Copy(buffer.Data, (y * buffer.Width + x) * 3, data, (y * buffer.Width + buffer.Width - 1 - x) * 3, 3);
                }
            }
            return data;
        }

        /// <summary>
        /// Tells whether every pixel is black.
        /// </summary>
        public static bool IsBlack(VideoBuffer buffer)
        {
            return Array.TrueForAll(buffer.Data, b => b == 0);
        }
    }
}
