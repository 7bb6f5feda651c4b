/*
 * Defines the row shapes that sqlite-net maps to tables, one class per table named after the
 * class. `AuditHelper` rows are written and read by `DbAudits`.
 */
using static AuditApp.Droid.Helpers.AmsModels;
using System;

using Newtonsoft.Json;
using SQLite;

namespace AuditApp.Droid.Repositories
{
    public class DbModels
    {

        /// <summary>
        /// An audit row. `AuditObj` holds the audit as JSON, `Name` holds a copy of its name for
        /// listing, and `IsSynced` starts false on insert.
        /// </summary>
        public class AuditHelper
        {
            /// <summary>
            /// Filled by SQLite on insert, so new objects can leave it 0.
            /// </summary>
            [PrimaryKey, AutoIncrement, NotNull]
            public int Id { get; set; }
            public int HeaderId { get; set; }
            public DateTime CreatedAt { get; set; }
            public string Name { get; set; }
            public string AuditObj { get; set; }
            /// <summary>
            /// Set only through `Update_Audit`, which copies it from the caller's model;
            /// `Add_Audit` leaves it null.
            /// </summary>
            public byte[] AuditObjByte { get; set; }
            public bool IsSynced { get; set; }
        }

        /// <summary>
        /// A signup row with the same key, timestamp and sync layout as `AuditHelper`, plus an
        /// operator code.
        /// </summary>
        public class SignupHelper
        {
            [PrimaryKey, AutoIncrement, NotNull]
            public int Id { get; set; }
            public DateTime CreatedAt { get; set; }
            public string Name { get; set; }
            public string OperatorCode { get; set; }
            public string SignupObj { get; set; }
            public byte[] SignupObjByte { get; set; }
            public bool IsSynced { get; set; }


            /// <summary>
            /// Ten independent boolean columns, each stored with the row and defaulting to false.
            /// </summary>
            public bool IsBankDetails { get; set; }
            public bool IsNextOfKin { get; set; }
            public bool IsDVLA { get; set; }
            public bool IsAudit { get; set; }
            public bool IsEmploymentHistory { get; set; }
            public bool IsContract { get; set; }
            public bool IsDriving { get; set; }
            public bool IsBusiness { get; set; }
            public bool IsDocuments { get; set; }
            public bool IsSignature { get; set; }
        }
    }
}
