/*
 * Picks a DirectShow video input device, chooses its capture format and forwards each captured
 * frame to the shared ProcessFrame pipeline. Start resolves the device in a fixed precedence:
 * DesiredDeviceNumber, then InfoSelector, then NameSelector, then the first device. Unless
 * UseCameraDefaultVideoResolution is set, it narrows the device's formats first by size and then
 * by frame rate. It records the device name in Label, shows a waiting image in the preview, and
 * only then attaches the frame handler and starts capture. Stop signals the device to stop and
 * detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using AForge.Video;
using AForge.Video.DirectShow;

namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// The base class for AForge-based video capture providers.
    /// </summary>
    public abstract class BaseAForgeVideoCaptureProvider<T> : BaseAForgeCaptureProvider<T>
        where T : VideoRenderProvider
    {
        /// <summary>
        /// Created in Start and null until then, which is why Stop checks it first.
        /// </summary>
        private VideoCaptureDevice VideoSource { get; set; }
        /// <summary>
        /// The chosen device's friendly name. It is assigned in Start, so it stays null until a
        /// device has been found.
        /// </summary>
        private string Label { get; set; }

        /// <summary>
        /// Optional. If set, returns a waiting bitmap image to show when capturing the video source
        /// but it has not yet captured (initially you may see a black screen). Provided bitmap should be
        /// the same size as 'width' x 'height'.
        /// </summary>
        public static DoubleFunction<int, int, Bitmap> CreateWaitingImage { get; set; }

        /// <summary>
        /// Builds the fallback waiting image. A non-null WaitingText wins; otherwise the text
        /// quotes Label, which Start sets just before calling this.
        /// </summary>
        private Bitmap DefaultCreateWaitingImage(int width, int height)
        {
            return GetWaitingImage(width, height, WaitingText == null ? "Waiting for '" + Label + "'..." : WaitingText);
        }

        /// <summary>
        /// Sets the waiting text shown in the preview window. This value is rendered in the default system font. It is not used if CreateWaitingImage is set.
        /// </summary>
        public string WaitingText { get; set; }

        /// <summary>
        /// Optional. Sets the device match logic.
        /// </summary>
        public SingleFunction<string, bool> NameSelector { get; set; }

        /// <summary>
        /// Optional. Sets the device match logic.
        /// </summary>
        public SingleFunction<CameraInfo, bool> InfoSelector { get; set; }

        /// <summary>
        /// Denotes whether or not to use the camera's default video resolution.
        /// </summary>
        public bool UseCameraDefaultVideoResolution { get; set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="preview">The render provider for the preview.</param>
        public BaseAForgeVideoCaptureProvider(T preview)
            : base(preview)
        {
        }

        /// <summary>
        /// Returns the first device that matches the highest-priority criterion, or null. On a
        /// match it stores that device's enumeration index in DeviceNumber. A set criterion that
        /// matches nothing gives null and does not fall through to a lower one: with
        /// DesiredDeviceNumber 3 and two devices, the result is null even if NameSelector is set.
        /// The first device is taken only when no criterion is set, and zero devices also give
        /// null.
        /// </summary>
        private FilterInfo GetFilterInfo()
        {
            var videos = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (videos != null)
            {
                //Index.
                if (DesiredDeviceNumber != null)
                {
                    // The counter follows enumeration order, so DesiredDeviceNumber 1 selects the
                    // second listed device.
                    var i = 0;
                    foreach (FilterInfo video in videos)
                    {
                        if (i == DesiredDeviceNumber.Value)
                        {
                            DeviceNumber = i;
                            return video;
                        }
                        i++;
                    }
                }
                //Info.
                else if (InfoSelector != null)
                {
                    var i = 0;
                    foreach (FilterInfo video in videos)
                    {
                        if (InfoSelector(new CameraInfo
                        {
                            Name = video.Name,
                            MonikerString = video.MonikerString
                        }))
                        {
                            DeviceNumber = i;
                            return video;
                        }
                        i++;
                    }
                }
                //Name.
                else if (NameSelector != null)
                {
                    var i = 0;
                    foreach (FilterInfo video in videos)
                    {
                        if (NameSelector(video.Name))
                        {
                            DeviceNumber = i;
                            return video;
                        }
                        i++;
                    }
                }
                else if (videos.Count > 0)
                {
                    //Just take the first one.
                    DeviceNumber = 0;
                    return videos[0];
                }
            }
            return null;
        }
        /// <summary>
        /// Keeps every capability tied at the smallest GetSizeDistance to the desired size. The
        /// value -1 marks that no distance has been recorded yet. For distances 5, 2, 2, 7 it keeps
        /// the two entries at 2. If neither desired dimension is positive, the list is returned
        /// unchanged.
        /// </summary>
        private List<VideoCapabilities> PareBySize(List<VideoCapabilities> vcs)
        {
            if (DesiredWidth > 0 || DesiredHeight > 0)
            {
                var validCapabilities = new List<VideoCapabilities>();
                var lowestDistance = -1;
                foreach (var capabilities in vcs)
                {
                    if (lowestDistance < 0)
                    {
                        validCapabilities.Add(capabilities);
                        lowestDistance = GetSizeDistance(capabilities.FrameSize.Width, capabilities.FrameSize.Height, DesiredWidth, DesiredHeight);
                    }
                    else
                    {
                        var distance = GetSizeDistance(capabilities.FrameSize.Width, capabilities.FrameSize.Height, DesiredWidth, DesiredHeight);
                        if (distance == lowestDistance)
                        {
                            validCapabilities.Add(capabilities);
                        }
                        else if (distance < lowestDistance)
                        {
                            // A strictly smaller distance discards the earlier ties and starts a
                            // new list from this entry.
                            validCapabilities = new List<VideoCapabilities>();
                            validCapabilities.Add(capabilities);
                            lowestDistance = distance;
                        }
                    }
                }
                vcs = validCapabilities;
            }
            return vcs;
        }
        /// <summary>
        /// Does the same narrowing by AverageFrameRate. It runs on the survivors of the size pass,
        /// so a closer size always wins over a closer frame rate. It is skipped when
        /// DesiredFrameRate is not positive.
        /// </summary>
        private List<VideoCapabilities> PareByFrameRate(List<VideoCapabilities> vcs)
        {
            if (DesiredFrameRate > 0)
            {
                var validCapabilities = new List<VideoCapabilities>();
                var lowestDistance = -1;
                foreach (var capabilities in vcs)
                {
                    if (lowestDistance < 0)
                    {
                        validCapabilities.Add(capabilities);
                        lowestDistance = GetFrameRateDistance(capabilities.AverageFrameRate, DesiredFrameRate);
                    }
                    else
                    {
                        var distance = GetFrameRateDistance(capabilities.AverageFrameRate, DesiredFrameRate);
                        if (distance == lowestDistance)
                        {
                            validCapabilities.Add(capabilities);
                        }
                        else if (distance < lowestDistance)
                        {
                            validCapabilities = new List<VideoCapabilities>();
                            validCapabilities.Add(capabilities);
                            lowestDistance = distance;
                        }
                    }
                }
                vcs = validCapabilities;
            }
            return vcs;
        }

        /// <summary>
        /// Starts this provider.
        /// </summary>
        public override bool Start()
        {
            // When no device resolves, Start returns false without creating VideoSource or showing
            // a waiting image.
            var videoInfo = GetFilterInfo();
            if (videoInfo == null)
            {
                return false;
            }

            VideoSource = new VideoCaptureDevice(videoInfo.MonikerString);
            // When this flag is set, VideoResolution is never assigned and the device keeps its
            // own default format.
            if (!UseCameraDefaultVideoResolution)
            {
                var videoCapabilities = new List<VideoCapabilities>(VideoSource.VideoCapabilities);
                if (videoCapabilities.Count > 0)
                {
                    videoCapabilities = PareBySize(videoCapabilities);
                    videoCapabilities = PareByFrameRate(videoCapabilities);
                    Log.DebugFormat("Found {0} matching video profile(s).", new string[] { videoCapabilities.Count.ToString() });
                    if (videoCapabilities.Count > 0)
                    {
                        // If several formats tie after both passes, the one listed first by the
                        // device wins.
                        var videoCapability = videoCapabilities[0];
                        Log.DebugFormat("Using ({0} x {1}, {2} fps) video profile.", new string[] { videoCapability.FrameSize.Width.ToString(), videoCapability.FrameSize.Height.ToString(), videoCapability.AverageFrameRate.ToString() });
                        VideoSource.VideoResolution = videoCapability;
                    }
                }
            }
            // Label must be set before the waiting image is created, because the default waiting
            // text reads it.
            Label = videoInfo.Name;

            var createWaitingImage = CreateWaitingImage != null ? CreateWaitingImage : DefaultCreateWaitingImage;
            var bitmap = createWaitingImage(DesiredWidth, DesiredHeight);
            // The waiting image is rendered with isWaiting true before capture starts, so it shows
            // until the first real frame replaces it.
            RenderPreviewBitmap(bitmap, true);
            
            // The handler is attached before Start so that the first delivered frame is not
            // missed.
            VideoSource.NewFrame += VideoSource_NewFrame;
            VideoSource.Start();
            return true;
        }

        /// <summary>
        /// Runs on the capture thread for each frame. The thread priority is raised only when it is
        /// not already AboveNormal. Frames pass to ProcessFrame at the size of the selected device
        /// format, with no scaling here.
        /// </summary>
        private void VideoSource_NewFrame(object sender, NewFrameEventArgs e)
        {
            if (Thread.CurrentThread.Priority != ThreadPriority.AboveNormal)
            {
                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            }

            ProcessFrame(e.Frame);
        }

        /// <summary>
        /// Stops this provider.
        /// </summary>
        public override void Stop()
        {
            // Stop before Start does nothing. VideoSource is not cleared, so a later Start
            // replaces it with a new device object.
            if (VideoSource != null)
            {
                VideoSource.SignalToStop();
                VideoSource.NewFrame -= VideoSource_NewFrame;
            }
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <returns>The label.</returns>
        public override string GetLabel()
        {
            // Returns null until Start has found a device.
            return Label;
        }

        /// <summary>
        /// Gets the device names.
        /// </summary>
        /// <returns>The device names.</returns>
        public override string[] GetDeviceNames()
        {
            // Enumerates devices afresh on every call and ignores DesiredDeviceNumber.
            // InfoSelector takes precedence over NameSelector, matching the order in
            // GetFilterInfo. Unlike GetFilterInfo, it returns every matching name, and all device
            // names when no selector is set.
            var deviceNames = new List<string>();
            var videos = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (InfoSelector != null)
            {
                foreach (FilterInfo video in videos)
                {
                    if (InfoSelector(new CameraInfo()
                        {
                            Name = video.Name,
                            MonikerString = video.MonikerString
                        }))
                    {
                        deviceNames.Add(video.Name);
                    }
                }
            }
            else if (NameSelector != null)
            {
                foreach (FilterInfo video in videos)
                {
                    if (NameSelector(video.Name))
                    {
                        deviceNames.Add(video.Name);
                    }
                }
            }
            else
            {
                foreach (FilterInfo video in videos)
                {
                    deviceNames.Add(video.Name);
                }
            }
            return deviceNames.ToArray();
        }
    }
}
