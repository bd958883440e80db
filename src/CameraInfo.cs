namespace VALMEBEX.IceLink.WebRTC.AForge
{
    /// <summary>
    /// Encapsulates descriptive information about a device.
    /// </summary>
    public class CameraInfo
    {
        /// <summary>
        /// The device's friendly name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The device's moniker string.
        /// </summary>
        public string MonikerString { get; set; }
    }
}
