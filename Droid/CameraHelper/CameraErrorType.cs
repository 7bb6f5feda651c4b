/*
 * Enumerates camera error kinds; Undefined, being first, is the default zero value.
 */
namespace Droid.CameraHelper
{
    public enum CameraErrorType
    {
        Undefined,
        CameraOpenError,
        PreviewIoError,
        PreviewSizeError,
        StorageError,
        CaptureError,
        Wtf,
        CameraActivityError,
    }
}
