using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Xunit;

namespace VALMEBEX.IceLink.WebRTC.AForge.Tests
{
    /// <summary>
    /// STUB_CAMERAS is process-wide, so every test here sets it before it builds a provider rather
    /// than relying on what an earlier test left behind.
    /// </summary>
    public class CameraTests
    {
        private const string ThreeCameras = "Front Camera=160x120@10;Rear Camera=160x120@10;Side Camera=160x120@10";

        /// <summary>
        /// Reaches the providers' own waiting image.
        /// </summary>
        private class Probe : AForgeVideoCaptureProvider
        {
            /// <summary>
            /// Derives from the provider only to reach the protected static GetWaitingImage, so
            /// tests can compare against the exact bytes the provider would render.
            /// </summary>
            public static byte[] Waiting(int width, int height, string text)
            {
                return ImageUtility.BitmapToBuffer(GetWaitingImage(width, height, text)).Data;
            }
        }

        private static AForgeVideoCaptureProvider Camera(int frameRate)
        {
            return new AForgeVideoCaptureProvider { DesiredWidth = 160, DesiredHeight = 120, DesiredFrameRate = frameRate };
        }

        /// <summary>
        /// Forces a known mode so only device selection varies. The result is "DeviceNumber Label",
        /// or null when Start fails. Stop and Destroy always run, so a failed start leaves nothing
        /// open for the next call.
        /// </summary>
        private static string Taken(AForgeVideoCaptureProvider provider)
        {
            provider.DesiredWidth = 160;
            provider.DesiredHeight = 120;
            provider.DesiredFrameRate = 10;
            provider.Initialize(new VideoCaptureInitializeArgs());
            try
            {
                return provider.Start() ? provider.DeviceNumber + " " + provider.GetLabel() : null;
            }
            finally
            {
                provider.Stop();
                provider.Destroy();
            }
        }

        /// <summary>
        /// Console.Out is global, so it is restored in finally even when the action throws.
        /// </summary>
        private static string Logged(Action action)
        {
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void CameraFramesAreRaisedAndPreviewedMirroredAfterAnUnmirroredWaitingImage()
        {
            Environment.SetEnvironmentVariable("STUB_CAMERAS", "Front Camera=160x120@5");
            var provider = Camera(5);
            var count = 0;
            provider.OnFrame += buffer => Interlocked.Increment(ref count);
            VideoBuffer waiting = null;
            var frames = Host.Run(provider, 2, () => waiting = Host.Preview(provider));

            // The waiting image is compared as rendered, not mirrored, while the preview of live
            // frames below is mirrored.
            Assert.Equal(Probe.Waiting(160, 120, "Waiting for 'Front Camera'..."), waiting.Data);
            foreach (var frame in frames)
            {
                Assert.Equal(new Size(160, 120), new Size(frame.Item1.Width, frame.Item1.Height));
                Assert.False(Host.IsBlack(frame.Item1));
                // This needs a stub frame that is not symmetric, or mirroring could not be told
                // apart from a plain copy.
                Assert.NotEqual(frame.Item1.Data, frame.Item2.Data);
                Assert.Equal(Host.Mirrored(frame.Item1), frame.Item2.Data);
            }
            // After Run returns, the frame count must stay flat for 500 ms: no frames are raised
            // once capture has stopped.
            Thread.Sleep(300);
            var stopped = count;
            Thread.Sleep(500);
            Assert.Equal(stopped, count);
            Assert.True(((Control)provider.GetPreviewControl()).IsDisposed);
        }

        [Fact]
        public void CameraIsTakenByIndexThenInfoThenNameThenFirst()
        {
            Environment.SetEnvironmentVariable("STUB_CAMERAS", ThreeCameras);
            SingleFunction<CameraInfo, bool> rear = info => info.Name == "Rear Camera" && info.MonikerString.Contains("Rear Camera");
            SingleFunction<string, bool> side = name => name == "Side Camera";

            // The order is: DesiredDeviceNumber beats the CameraInfo selector, that selector beats
            // NameSelector, then the name selector, then the first device at index 0.
            Assert.Equal("2 Side Camera", Taken(new AForgeVideoCaptureProvider(rear) { DesiredDeviceNumber = 2 }));
            Assert.Equal("1 Rear Camera", Taken(new AForgeVideoCaptureProvider(rear) { NameSelector = side }));
            Assert.Equal("2 Side Camera", Taken(new AForgeVideoCaptureProvider(side)));
            Assert.Equal("0 Front Camera", Taken(new AForgeVideoCaptureProvider()));
        }

        [Fact]
        public void StartFailsWhenNoCameraMatches()
        {
            Environment.SetEnvironmentVariable("STUB_CAMERAS", ThreeCameras);
            // Index 3 is past the three stub cameras, so Start fails even though the selector
            // accepts every name.
            Assert.Null(Taken(new AForgeVideoCaptureProvider((string name) => true) { DesiredDeviceNumber = 3 }));
            Assert.Null(Taken(new AForgeVideoCaptureProvider(info => info.Name == "Back Camera")));
            Assert.Null(Taken(new AForgeVideoCaptureProvider(name => name == "Back Camera")));

            // With no stub cameras at all, the default provider fails to start instead of
            // throwing.
            Environment.SetEnvironmentVariable("STUB_CAMERAS", null);
            Assert.Null(Taken(new AForgeVideoCaptureProvider()));
        }

        [Fact]
        public void DeviceNamesAreTheCamerasTheSelectorAccepts()
        {
            Environment.SetEnvironmentVariable("STUB_CAMERAS", ThreeCameras);
            Assert.Equal(new[] { "Front Camera", "Rear Camera", "Side Camera" }, new AForgeVideoCaptureProvider().GetDeviceNames());
            // The CameraInfo selector wins here, so NameSelector (which would keep only Front) is
            // ignored.
            Assert.Equal(new[] { "Rear Camera", "Side Camera" }, new AForgeVideoCaptureProvider(info => info.Name != "Front Camera") { NameSelector = name => name == "Front Camera" }.GetDeviceNames());
            Assert.Equal(new[] { "Front Camera" }, new AForgeVideoCaptureProvider(name => name == "Front Camera").GetDeviceNames());
        }

        [Fact]
        public void ModeClosestInSizeThenFrameRateIsUsedUnlessTheCamerasOwnIsWanted()
        {
            // Desired is 160x120 at 20 fps. 320x240@20 matches the rate but loses on size. Among
            // the 160x120 modes, 15 and 25 are both 5 fps away, and the expected 15 pins how that
            // tie is broken.
            Environment.SetEnvironmentVariable("STUB_CAMERAS", "Front Camera=320x240@20,160x120@30,160x120@5,160x120@15,160x120@25");
            VideoBuffer frame = null;
            var log = Logged(() => frame = Host.Run(Camera(20), 1)[0].Item1);
            Assert.Contains("Using (160 x 120, 15 fps) video profile.", log);
            Assert.Equal(new Size(160, 120), new Size(frame.Width, frame.Height));

            var provider = Camera(20);
            // The camera's first listed mode (320x240) is then used and no profile is logged.
            provider.UseCameraDefaultVideoResolution = true;
            log = Logged(() => frame = Host.Run(provider, 1)[0].Item1);
            Assert.DoesNotContain("video profile.", log);
            Assert.Equal(new Size(320, 240), new Size(frame.Width, frame.Height));
        }

        [Fact]
        public void WaitingImageIsTheWaitingTextOrTheStaticCreateWaitingImage()
        {
            Environment.SetEnvironmentVariable("STUB_CAMERAS", "Front Camera=160x120@5");
            var provider = Camera(5);
            provider.WaitingText = "Hold on";
            VideoBuffer waiting = null;
            Host.Run(provider, 1, () => waiting = Host.Preview(provider));
            Assert.Equal(Probe.Waiting(160, 120, "Hold on"), waiting.Data);

            var asked = Size.Empty;
            // CreateWaitingImage is static and shared by every provider, so it is reset in finally
            // to keep it from leaking into other tests.
            AForgeVideoCaptureProvider.CreateWaitingImage = (width, height) =>
            {
                asked = new Size(width, height);
                var bitmap = new Bitmap(width, height);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Green);
                    graphics.FillRectangle(Brushes.Red, 0, 0, width / 4, height);
                }
                return bitmap;
            };
            try
            {
                provider = Camera(5);
                provider.WaitingText = "Hold on";
                Host.Run(provider, 1, () => waiting = Host.Preview(provider));
                Assert.Equal(new Size(160, 120), asked);
                // Bytes are BGR at 3 per pixel. Pixel 0 lies in the red quarter (width / 4 = 40
                // columns). Bytes 477..479 are pixel 159, the last one of the 480-byte first row,
                // which is green (0, 128, 0).
                Assert.Equal(new byte[] { 0, 0, 255 }, new[] { waiting.Data[0], waiting.Data[1], waiting.Data[2] });
                Assert.Equal(new byte[] { 0, 128, 0 }, new[] { waiting.Data[477], waiting.Data[478], waiting.Data[479] });
            }
            finally
            {
                AForgeVideoCaptureProvider.CreateWaitingImage = null;
            }
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(true, true)]
        public void MutingBlacksOutTheFramesRaisedOrThePreviewOrBoth(bool muted, bool previewMuted)
        {
            Environment.SetEnvironmentVariable("STUB_CAMERAS", "Front Camera=160x120@10");
            var provider = Camera(10);
            provider.IsMuted = muted;
            provider.IsPreviewMuted = previewMuted;
            var frame = Host.Run(provider, 1)[0];
            Assert.Equal(muted, Host.IsBlack(frame.Item1));
            Assert.Equal(previewMuted, Host.IsBlack(frame.Item2));
        }

        [Fact]
        public void WpfCameraFramesAreRaisedAndPreviewedMirroredAfterAnUnmirroredWaitingImage()
        {
            Environment.SetEnvironmentVariable("STUB_CAMERAS", "Front Camera=160x120@5");
            var provider = new WpfAForgeVideoCaptureProvider(Dispatcher.CurrentDispatcher) { DesiredWidth = 160, DesiredHeight = 120, DesiredFrameRate = 5 };
            VideoBuffer waiting = null;
            var frame = Host.Run(provider, 1, () => waiting = Host.Preview(provider))[0];
            Assert.Equal(Probe.Waiting(160, 120, "Waiting for 'Front Camera'..."), waiting.Data);
            Assert.False(Host.IsBlack(frame.Item1));
            Assert.NotEqual(frame.Item1.Data, frame.Item2.Data);
            Assert.Equal(Host.Mirrored(frame.Item1), frame.Item2.Data);
            Assert.Equal("Front Camera", provider.GetLabel());
        }
    }
}
