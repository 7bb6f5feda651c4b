namespace ApiHelper
{
    /// <summary>
    /// One address the postcode lookup returns.
    /// </summary>
    public class Postcode
    {
        public string Street { get; set; }
        public string Town { get; set; }
    }
}
