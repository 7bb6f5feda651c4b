/*
 * Holds the options for one camera capture: which camera, the screen orientation, where the photo
 * is saved and how it is named, the compression and size limits, the overlay, the shoot button and
 * the colour effects.
 */
using System;
using Droid.CameraHelper;

namespace AuditApp.Droid.CameraHelper
{
    public class CameraRequest
    {
        public bool UseFrontCamera { get; set; }
        public SurfaceOrientation Orientation { get; set; }
        public string InitialMessage { get; set; }
        public string PicturesDirectory { get; set; } = "AuditImages";
        public string ImageNamePrefix { get; set; } = "";
        public LayoutMode LayoutMode { get; set; }
        private int _compressionQuality = 100;

        public int CompressionQuality
        {
            get
            {
                return _compressionQuality;
            }
            set
            {
                // Clamps to the range 1 to 100, so 0 becomes 1 and 150 becomes 100; the default is
                // 100.
                _compressionQuality = Math.Min(100, Math.Max(value, 1));
            }
        }
        public int MaxWidthOrHeight { get; set; }
        public int ReqWidth { get; set; }
        public int ReqHeight { get; set; }
        public Overlay Overlay { get; set; }
        public int ShootButtonResource { get; set; }
        public string[] ColorEffects { get; set; }
    }
}
