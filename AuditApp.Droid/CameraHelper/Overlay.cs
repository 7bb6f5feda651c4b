/*
 * Pairs an overlay resource ID with optional margins, given either one per side or one value for
 * all sides.
 */
namespace AuditApp.Droid.CameraHelper
{
    public class Overlay
    {
        public int Resource { get; set; }
        public Margins Margins { get; set; }

        public Overlay(int resource, int marginLeft, int marginTop, int marginRight, int marginBottom)
        {
            Resource = resource;
            Margins = new Margins(marginLeft, marginTop, marginRight, marginBottom);
        }

        /// <summary>
        /// Margins is left null here.
        /// </summary>
        public Overlay(int resource)
        {
            Resource = resource;
        }

        public Overlay(int resource, int margin)
        {
            Resource = resource;
            Margins = new Margins(margin);
        }
    }
}
