/*
 * Enums for surface orientation and layout mode; the first member of each is the zero default.
 */
namespace Droid.CameraHelper
{
    public enum SurfaceOrientation
    {
        Auto,
        Portrait,
        Landscape
    }

    public enum LayoutMode
    {
        FitToParent,
        NoBlank
    }
}
