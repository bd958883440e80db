/*
 * Screen-capture providers are checked by holding a red borderless window over the screen's top
 * left while Host.Run starts a provider and takes its first frame. The frame's size and colour are
 * then compared with what the region and desired size call for, and where a test asks for it, the
 * frame is also compared with the preview's image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using Xunit;

namespace VALMEBEX.IceLink.WebRTC.AForge.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Runs the action with a red window over the top left of the screen.
        /// </summary>
        private static void OverRedWindow(Action action)
        {
            // At 700 by 400 from the origin, the window covers every region these tests capture,
            // so each captured pixel should be red.
            using (var form = new Form { BackColor = Color.Red, FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 700, 400) })
            {
                form.Show();
                // Pumping messages lets the new window paint before capture begins.
                Application.DoEvents();
                action();
            }
        }

        /// <summary>
        /// Tells whether every three-byte pixel is 0, 0, 255, which is how the red window appears
        /// in these buffers.
        /// </summary>
        private static bool IsRed(VideoBuffer buffer)
        {
            for (var i = 0; i < buffer.Data.Length; i += 3)
            {
                if (buffer.Data[i] != 0 || buffer.Data[i + 1] != 0 || buffer.Data[i + 2] != 255)
                {
                    return false;
                }
            }
            return true;
        }

        [Fact]
        public void ScreenRegionFramesAreShrunkToFitAndPreviewed()
        {
            var provider = new AForgeScreenCaptureProvider(new Rectangle(0, 0, 637, 359)) { DesiredWidth = 300, DesiredHeight = 240, DesiredFrameRate = 10 };
            Tuple<VideoBuffer, VideoBuffer> frame = null;
            OverRedWindow(() => frame = Host.Run(provider, 1)[0]);
            // The 637 by 359 region is scaled down to fit within 300 by 240, keeping about its
            // proportions.
            Assert.Equal(new Size(296, 168), new Size(frame.Item1.Width, frame.Item1.Height));
            Assert.True(IsRed(frame.Item1));
            Assert.Equal(frame.Item1.Data, frame.Item2.Data);
            Assert.Equal("Screen Capture", provider.GetLabel());
            Assert.Equal(new[] { "Screen Capture" }, provider.GetDeviceNames());
        }

        [Fact]
        public void SmallerScreenFramesPassAsTheyAreAfterABlankWaitingImage()
        {
            var provider = new AForgeScreenCaptureProvider(new Rectangle(10, 10, 100, 50)) { DesiredWidth = 320, DesiredHeight = 240, DesiredFrameRate = 5 };
            VideoBuffer waiting = null;
            Tuple<VideoBuffer, VideoBuffer> frame = null;
            // The callback reads the preview straight after Start, before any frame has arrived,
            // so it sees the waiting image.
            OverRedWindow(() => frame = Host.Run(provider, 1, () => waiting = Host.Preview(provider))[0]);
            // The waiting image takes the desired size, not the region's size.
            Assert.Equal(new Size(320, 240), new Size(waiting.Width, waiting.Height));
            Assert.True(Host.IsBlack(waiting));
            Assert.Equal(new Size(100, 50), new Size(frame.Item1.Width, frame.Item1.Height));
            Assert.True(IsRed(frame.Item1));
        }

        [Fact]
        public void WpfScreenRegionFramesAreRaisedAndPreviewed()
        {
            var provider = new WpfAForgeScreenCaptureProvider(new Rectangle(0, 0, 637, 359), Dispatcher.CurrentDispatcher) { DesiredWidth = 320, DesiredHeight = 240, DesiredFrameRate = 10 };
            Tuple<VideoBuffer, VideoBuffer> frame = null;
            OverRedWindow(() => frame = Host.Run(provider, 1)[0]);
            // Scaled to the desired width, 637 by 359 gives a height of about 180.
            Assert.Equal(new Size(320, 180), new Size(frame.Item1.Width, frame.Item1.Height));
            Assert.True(IsRed(frame.Item1));
            Assert.Equal(frame.Item1.Data, frame.Item2.Data);
        }
    }
}
