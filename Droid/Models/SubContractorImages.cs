namespace Droid.Models
{
    /// <summary>
    /// One image file stored for a sub-contractor, found by its code.
    /// </summary>
    public class SubContractorImages
    {
        public string SubbyCode { get; set; }
        public string ImagePath { get; set; }
    }
}
