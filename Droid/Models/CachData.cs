using System;
using SQLite;

namespace Droid.Models
{
    /// <summary>
    /// The one cached snapshot of the reference data, kept as JSON bytes in row 1.
    /// </summary>
    public class CachData
    {
        [PrimaryKey]
        public int Id { get; set; }
        public byte[] AmsData { get; set; }
        public DateTime Created { get; set; }
    }
}
