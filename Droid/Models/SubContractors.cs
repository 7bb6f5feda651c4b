using SQLite;

namespace Droid.Models
{
    /// <summary>
    /// A sub-contractor uploaded from this device, with what is done for it; Documents holds its
    /// image rows as JSON.
    /// </summary>
    public class SubContractors
    {
        [PrimaryKey, AutoIncrement]
        public int SubContractorsId { get; set; }
        public string SubbyCode { get; set; }
        public string OperatorName { get; set; }
        public string Documents { get; set; }
        public bool isDVLACpl { get; set; }
        public bool isHandS { get; set; }
        public bool isEmploymentHistoryCpl { get; set; }
    }
}
