/*
 * Carries the saved photo's file path and whether the front camera took it.
 */
namespace AuditApp.Droid.CameraHelper
{
    public class CameraResult
    {
        public string FilePath { get; set; }
        public bool FrontCameraUsed { get; set; }
    }
}
