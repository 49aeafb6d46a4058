// Stand-in for the WebEye web camera control (WebEye.Controls.Wpf): it lists the video capture
// devices and shows a live preview. This build has no camera driver, so no device is found and
// starting a capture fails, as it does on a machine without a camera.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace WebEye.Controls.Wpf
{
    public class WebCameraId
    {
        public WebCameraId(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class WebCameraControl : UserControl
    {
        public bool IsCapturing { get; private set; }

        public IEnumerable<WebCameraId> GetVideoCaptureDevices()
        {
            return new List<WebCameraId>();
        }

        public void StartCapture(WebCameraId camera)
        {
            throw new InvalidOperationException(camera == null
                ? "No web camera was found."
                : "The web camera '" + camera.Name + "' cannot be started.");
        }

        public void StopCapture()
        {
            IsCapturing = false;
        }

        public System.Drawing.Bitmap GetCurrentImage()
        {
            throw new InvalidOperationException("The web camera is not capturing.");
        }
    }
}
