/*
 * Stores audits in the `AuditHelper` table, keeping each `Audit` as JSON text. Every database
 * method opens its own connection on `DatabaseService.path` and does its work inside
 * `databaseLock`, so calls from different threads run one at a time. Insert and the reads create
 * the table on first use; the update expects the table and row to exist. Failures are swallowed:
 * writes return a `DbResponse` with the exception text, and reads return null.
 */
using AuditApp.Droid.Helpers;
using static AuditApp.Droid.Helpers.AmsModels;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuditApp.Droid.Repositories
{
    public class DbAudits
    {
        /// <summary>
        /// Static, so all instances share one lock and access to the file is serialized across the
        /// whole app.
        /// </summary>
        protected static object databaseLock = new object();

        /// <summary>
        /// Stores a new, unsynced row and returns its generated key in `response.Id`. `HeaderId` is
        /// not set here, so new rows keep 0 until `Update_Audit` assigns one.
        /// </summary>
        public DatabaseService.DbResponse Add_Audit(Audit model)
        {
            var response = new DatabaseService.DbResponse { Status = false };
            try
            {
                using (var connection = new SQLiteConnection(DatabaseService.path, true))
                lock (databaseLock)
                {

                    if (!DatabaseService.IsTableExists(connection, "AuditHelper"))
                    {
                        connection.CreateTable<DbModels.AuditHelper>();
                    }

                    var AuditHelper = new DbModels.AuditHelper();

                    AuditHelper.IsSynced = false;
                    // If serialization fails, `SerializeAudit` returns null and the row is stored
                    // with no audit text.
                    AuditHelper.AuditObj = SerializeAudit(model);
                    AuditHelper.Name = model.AuditName;
                    // Stores local time as UTC shifted by the user's offset in hours. For example,
                    // 10:00 UTC with `TimeDifference` 2 is stored as 12:00.
                    AuditHelper.CreatedAt = DateTime.UtcNow.AddHours(LocalVars.GetUserData().TimeDifference);
                    connection.Insert(AuditHelper);
                    connection.Close();

                    response.Status = true;
                    // Read after `Insert`, which fills the auto-increment primary key on the
                    // object.
                    response.Id = AuditHelper.Id;
                    return response;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.ToString();
                return response;
            }
        }

        /// <summary>
        /// Returns the first row with this key, or null both when no row matches and when the query
        /// fails. Callers cannot tell these two cases apart.
        /// </summary>
        public DbModels.AuditHelper Get_Audit_By_Id(int id)
        {
            var response = new DatabaseService.DbResponse { Status = false };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path, true);


                lock (databaseLock)
                {

                    if (!DatabaseService.IsTableExists(connection, "AuditHelper"))
                    {
                        connection.CreateTable<DbModels.AuditHelper>();
                    }

                    var AuditHelper = connection.Table<DbModels.AuditHelper>().Where(x => x.Id == id).FirstOrDefault();

                    connection.Close();

                    return AuditHelper;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up by the server-side header rather than the local key. Rows that were never
        /// updated still have `HeaderId` 0, so an id of 0 matches one of them.
        /// </summary>
        public DbModels.AuditHelper Get_Audit_By_HeaderId(int id)
        {
            var response = new DatabaseService.DbResponse { Status = false };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path, true);


                lock (databaseLock)
                {

                    if (!DatabaseService.IsTableExists(connection, "AuditHelper"))
                    {
                        connection.CreateTable<DbModels.AuditHelper>();
                    }

                    var AuditHelper = connection.Table<DbModels.AuditHelper>().Where(x => x.HeaderId == id).FirstOrDefault();

                    connection.Close();

                    return AuditHelper;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every stored audit, or an empty list when the table is new. The method returns
        /// null only on failure.
        /// </summary>
        public List<DbModels.AuditHelper> Get_AuditList()
        {
            var response = new DatabaseService.DbResponse { Status = false };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path, true);


                lock (databaseLock)
                {

                    if (!DatabaseService.IsTableExists(connection, "AuditHelper"))
                    {
                        connection.CreateTable<DbModels.AuditHelper>();
                    }

                    var AuditHelpers = connection.Table<DbModels.AuditHelper>().ToList();

                    connection.Close();

                    return AuditHelpers;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Reloads the stored row by `Id` and copies only the content, sync flag and header onto
        /// it, so `Name` and `CreatedAt` keep their stored values. A missing row leaves
        /// `AuditHelper` null; the resulting exception is caught and reported as `Status` false.
        /// </summary>
        public DatabaseService.DbResponse Update_Audit(DbModels.AuditHelper model)
        {
            var response = new DatabaseService.DbResponse { Status = false };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path, true);


                lock (databaseLock)
                {

                    var AuditHelper = connection.Table<DbModels.AuditHelper>().Where(x => x.Id == model.Id).FirstOrDefault();

                    AuditHelper.AuditObj = model.AuditObj;
                    AuditHelper.AuditObjByte = model.AuditObjByte;
                    AuditHelper.IsSynced = model.IsSynced;
                    AuditHelper.HeaderId = model.HeaderId;
                    connection.Update(AuditHelper);
                    connection.Close();
                    response.Status = true;

                    return response;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.ToString();
                return response;
            }
        }

        /// <summary>
        /// Returns the audit as JSON, or null if serialization throws.
        /// </summary>
        public string SerializeAudit(Audit model)
        {
            try
            {
                return JsonConvert.SerializeObject(model);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Inverse of `SerializeAudit`. Malformed or null input yields null instead of an
        /// exception.
        /// </summary>
        public Audit DeSerializeAudit(string str)
        {

            try
            {
                return JsonConvert.DeserializeObject<Audit>(str);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Only checks that the list can be serialized. The JSON text is discarded and the caller
        /// gets true or false.
        /// </summary>
        public bool SerializeAuditList(List<Audit> model)
        {
            try
            {
                JsonConvert.SerializeObject(model);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the text is not a valid JSON array of audits.
        /// </summary>
        public List<Audit> DeSerializeAuditList(string str)
        {

            try
            {
                return JsonConvert.DeserializeObject<List<Audit>>(str);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
