/*
 * A plain settable holder for one image: its identifier, original and uploaded locations, state,
 * note and an uploaded flag.
 */
namespace AuditApp.Droid.Helpers
{
    public class ImageItem
    {
        public string ImageResourceId { get; set; }
        public string ImageOriginal { get; set; }
        public string ImageUploadedUrl { get; set; }
        public string ImgState { get; set; }
        public string Note { get; set; }
        public bool Uploaded { get; set; }
    }
}
