using System;
using System.Drawing;
using System.Windows.Forms;
using VALMEBEX.IceLink.WebRTC;
using VALMEBEX.IceLink.WebRTC.AForge;

namespace Example
{
    /// <summary>
    /// Shows a capture provider's preview in a window: "screen" (the default) or "camera".
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the provider until the window is closed.
        /// </summary>
        /// <param name="args">"screen" or "camera".</param>
        [STAThread]
        public static int Main(string[] args)
        {
            VideoCaptureProvider provider;
            if (args.Length > 0 && args[0] == "camera")
            {
                provider = new AForgeVideoCaptureProvider();
            }
            else
            {
                provider = new AForgeScreenCaptureProvider(new Rectangle(0, 0, 640, 480));
            }
            provider.DesiredWidth = 640;
            provider.DesiredHeight = 480;
            provider.DesiredFrameRate = 15;
            provider.Initialize(new VideoCaptureInitializeArgs());

            var form = new Form { ClientSize = new Size(640, 480) };
            var preview = (Control)provider.GetPreviewControl();
            preview.Dock = DockStyle.Fill;
            form.Controls.Add(preview);

            var frames = 0;
            var lastSize = Size.Empty;
            provider.OnFrame += buffer =>
            {
                lock (form)
                {
                    frames++;
                    lastSize = new Size(buffer.Width, buffer.Height);
                }
            };
            if (!provider.Start())
            {
                Console.WriteLine("No camera found.");
                return 1;
            }

            // The title is updated on the form's thread, from what the frames left behind.
            var timer = new Timer { Interval = 200, Enabled = true };
            timer.Tick += (sender, e) =>
            {
                lock (form)
                {
                    form.Text = string.Format("{0}: {1} frames, last {2} x {3}", provider.GetLabel(), frames, lastSize.Width, lastSize.Height);
                }
            };
            form.FormClosed += (sender, e) =>
            {
                timer.Dispose();
                provider.Stop();
                provider.Destroy();
            };
            Application.Run(form);
            return 0;
        }
    }
}
