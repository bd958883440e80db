// Stand-in for AForge.NET's AForge.Video.DirectShow (not served here; DirectShow does not exist
// off Windows). Its cameras are read from the STUB_CAMERAS environment variable, e.g.
// "Front Camera=640x480@30,320x240@15;Rear Camera=1280x720@30", and make plain coloured frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    /// <summary>
    /// The device categories.
    /// </summary>
    public static class FilterCategory
    {
        /// <summary>
        /// The video input (camera) category.
        /// </summary>
        public static readonly Guid VideoInputDevice = new Guid("5a1e7c3d-0b6f-4c2e-9d3a-7f1b2c4d6e80");
    }

    /// <summary>
    /// Describes a device.
    /// </summary>
    public class FilterInfo
    {
        /// <summary>
        /// Gets the device's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the device's moniker string.
        /// </summary>
        public string MonikerString { get; private set; }

        internal VideoCapabilities[] Capabilities { get; private set; }

        internal FilterInfo(string name, VideoCapabilities[] capabilities)
        {
            Name = name;
            MonikerString = "@device:stub:" + name;
            Capabilities = capabilities;
        }
    }

    /// <summary>
    /// The devices of a category, listed anew from STUB_CAMERAS.
    /// </summary>
    public class FilterInfoCollection : IEnumerable<FilterInfo>
    {
        private readonly List<FilterInfo> devices = new List<FilterInfo>();

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="category">The device category.</param>
        public FilterInfoCollection(Guid category)
        {
            var cameras = Environment.GetEnvironmentVariable("STUB_CAMERAS");
            if (category != FilterCategory.VideoInputDevice || string.IsNullOrEmpty(cameras))
            {
                return;
            }
            foreach (var camera in cameras.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = camera.Split('=');
                var capabilities = new List<VideoCapabilities>();
                foreach (var mode in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var sizeAndRate = mode.Split('@');
                    var size = sizeAndRate[0].Split('x');
                    capabilities.Add(new VideoCapabilities(new Size(int.Parse(size[0]), int.Parse(size[1])), int.Parse(sizeAndRate[1])));
                }
                devices.Add(new FilterInfo(parts[0].Trim(), capabilities.ToArray()));
            }
        }

        /// <summary>
        /// Gets the number of devices.
        /// </summary>
        public int Count
        {
            get { return devices.Count; }
        }

        /// <summary>
        /// Gets a device by its index.
        /// </summary>
        /// <param name="index">The index.</param>
        public FilterInfo this[int index]
        {
            get { return devices[index]; }
        }

        /// <summary>
        /// Enumerates the devices.
        /// </summary>
        public IEnumerator<FilterInfo> GetEnumerator()
        {
            return devices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A video mode of a camera.
    /// </summary>
    public class VideoCapabilities
    {
        /// <summary>
        /// Gets the frame size.
        /// </summary>
        public Size FrameSize { get; private set; }

        /// <summary>
        /// Gets the average frame rate.
        /// </summary>
        public int AverageFrameRate { get; private set; }

        internal VideoCapabilities(Size frameSize, int averageFrameRate)
        {
            FrameSize = frameSize;
            AverageFrameRate = averageFrameRate;
        }
    }

    /// <summary>
    /// A camera that raises frames of its video mode on its own thread.
    /// </summary>
    public class VideoCaptureDevice
    {
        private readonly string name;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Raised on the capture thread with each frame.
        /// </summary>
        public event NewFrameEventHandler NewFrame;

        /// <summary>
        /// Gets the camera's video modes, in their listed order.
        /// </summary>
        public VideoCapabilities[] VideoCapabilities { get; private set; }

        /// <summary>
        /// Gets or sets the video mode in use; the first one until set.
        /// </summary>
        public VideoCapabilities VideoResolution { get; set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="monikerString">The camera's moniker string.</param>
        public VideoCaptureDevice(string monikerString)
        {
            VideoCapabilities = new VideoCapabilities[0];
            foreach (var device in new FilterInfoCollection(FilterCategory.VideoInputDevice))
            {
                if (device.MonikerString == monikerString)
                {
                    name = device.Name;
                    VideoCapabilities = device.Capabilities;
                    VideoResolution = device.Capabilities.Length > 0 ? device.Capabilities[0] : null;
                    break;
                }
            }
        }

        /// <summary>
        /// Starts capturing on a background thread.
        /// </summary>
        public void Start()
        {
            stopEvent.Reset();
            new Thread(Capture) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Tells the capture thread to stop; it does not wait for it.
        /// </summary>
        public void SignalToStop()
        {
            stopEvent.Set();
        }

        private void Capture()
        {
            var mode = VideoResolution;
            var number = 0;
            while (!stopEvent.WaitOne(1000 / mode.AverageFrameRate))
            {
                using (var bitmap = new Bitmap(mode.FrameSize.Width, mode.FrameSize.Height))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.SteelBlue);
                        graphics.DrawString(name + " #" + (++number), SystemFonts.DefaultFont, Brushes.White, 4, 4);
                    }
                    var handler = NewFrame;
                    if (handler != null)
                    {
                        handler(this, new NewFrameEventArgs(bitmap));
                    }
                }
            }
        }
    }
}
