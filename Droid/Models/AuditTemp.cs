/*
 * Stores one audit record per SQLite row, with an auto-incremented key, operator number, two saved
 * strings and three flags.
 */
using SQLite;

namespace Droid.Models
{
    public class AuditTemp
    {
        [PrimaryKey, AutoIncrement]
        public int AuditTempId { get; set; }
        public string OperatorNumber { get; set; }
        public string SavedAuditStr { get; set; }
        public string SavedAuditQuestionsStr { get; set; }
        public bool isCompleted { get; set; }
        public bool isDVLA { get; set; }
        public bool isHandS { get; set; }
    }
}
