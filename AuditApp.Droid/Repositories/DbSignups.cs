/*
 * Local SQLite storage for signup records and insurance excess bands. Each database method opens
 * its own SQLiteConnection on DatabaseService.path and does its work inside a lock on one static
 * object, so such calls within this class run one at a time across threads. Signups are kept as
 * SignupHelper rows whose SignupObj holds the UploadSubContractorModel as JSON produced by
 * SerializeSignup, while the band list is replaced wholesale. Failures are caught and turned into
 * a false status carrying the exception text, or into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AuditApp.Droid.Helpers;
using static AuditApp.Droid.Helpers.AmsModels;
using Newtonsoft.Json;
using SQLite;

namespace AuditApp.Droid.Repositories
{
    public class DbSignups
    {
        /// <summary>
        /// Static, so it serialises access across all DbSignups instances, but only for code that
        /// locks on this same object.
        /// </summary>
        protected static object databaseLock = new object();

        /// <summary>
        /// Creates the SignupHelper table on first use, stores the model as JSON with IsSynced
        /// false and a GMT timestamp, and returns the new row's Id, read from entry after Insert,
        /// which sqlite-net fills in when the key is auto-incremented.
        /// </summary>
        public DatabaseService.DbResponse Add_Signup(UploadSubContractorModel model)
        {
            var response = new DatabaseService.DbResponse
            {
                Status = false
            };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path);
                lock (databaseLock)
                {
                    if (!DatabaseService.IsTableExists(connection, "SignupHelper"))
                    {
                        connection.CreateTable<DbModels.SignupHelper>();
                    }

                    // SerializeSignup returns null on failure, so in that case the row is saved
                    // with no payload rather than the insert failing.
                    var entry = new DbModels.SignupHelper
                    {
                        IsSynced = false,
                        SignupObj = SerializeSignup(model),
                        Name = model.OperatorName,
                        CreatedAt = DateTimeExt.GetGMTDateTime()
                    };
                    connection.Insert(entry);
                    connection.Close();
                    response.Status = true;
                    response.Id = entry.Id;
                    return response;
                }
            }
            catch (Exception ex)
            {
                // On any failure Status stays false and Message carries the full exception text,
                // not just its message.
                response.Message = ex.ToString();
                return response;
            }
        }

        /// <summary>
        /// Returns the row with the given Id, or null both when none matches and when an exception
        /// occurs, so callers cannot tell the two apart.
        /// </summary>
        public DbModels.SignupHelper Get_Signup_By_Id(int id)
        {
            var response = new DatabaseService.DbResponse
            {
                Status = false
            };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path);
                lock (databaseLock)
                {
                    if (!DatabaseService.IsTableExists(connection, "SignupHelper"))
                    {
                        connection.CreateTable<DbModels.SignupHelper>();
                    }

                    var item = connection.Table<DbModels.SignupHelper>().Where(x => x.Id == id).FirstOrDefault();
                    connection.Close();
                    return item;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every stored signup, an empty list when the table has just been created, or null
        /// on error.
        /// </summary>
        public List<DbModels.SignupHelper> Get_SignupList()
        {
            var response = new DatabaseService.DbResponse
            {
                Status = false
            };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path);
                lock (databaseLock)
                {
                    if (!DatabaseService.IsTableExists(connection, "SignupHelper"))
                    {
                        connection.CreateTable<DbModels.SignupHelper>();
                    }

                    var items = connection.Table<DbModels.SignupHelper>().ToList();
                    connection.Close();
                    return items;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the payload, the sync flag, the per-section flags and OperatorCode from model
        /// onto the stored row and saves it, leaving Name and CreatedAt as stored. If no row has
        /// model.Id, item is null, and the resulting NullReferenceException comes back through
        /// Message with Status false; the table is not created here.
        /// </summary>
        public DatabaseService.DbResponse Update_Signup(DbModels.SignupHelper model)
        {
            var response = new DatabaseService.DbResponse
            {
                Status = false
            };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path);
                lock (databaseLock)
                {
                    var item = connection.Table<DbModels.SignupHelper>().Where(x => x.Id == model.Id).FirstOrDefault();
                    item.SignupObj = model.SignupObj;
                    item.SignupObjByte = model.SignupObjByte;
                    item.IsSynced = model.IsSynced;
                    item.IsAudit = model.IsAudit;
                    item.IsBankDetails = model.IsBankDetails;
                    item.IsDVLA = model.IsDVLA;
                    item.IsEmploymentHistory = model.IsEmploymentHistory;
                    item.IsNextOfKin = model.IsNextOfKin;
                    item.IsContract = model.IsContract;
                    item.IsDriving = model.IsDriving;
                    item.IsBusiness = model.IsBusiness;
                    item.IsDocuments = model.IsDocuments;
                    item.IsSignature = model.IsSignature;
                    item.OperatorCode = model.OperatorCode;
                    connection.Update(item);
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
        /// Drops and recreates the band table before inserting, so old rows never mix with new
        /// ones. An empty list leaves an empty table, while a null list throws inside the loop
        /// after the drop, leaving the table empty and reporting failure.
        /// </summary>
        public DatabaseService.DbResponse Add_InsuranceExcessBands(List<InsuranceExcessBand> model)
        {
            var response = new DatabaseService.DbResponse
            {
                Status = false
            };
            try
            {
                var connection = new SQLiteConnection(DatabaseService.path);
                lock (databaseLock)
                {
                    connection.DropTable<InsuranceExcessBand>();
                    connection.CreateTable<InsuranceExcessBand>();
                    foreach (var item in model)
                    {
                        connection.Insert(item);
                    }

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
        /// Does not create the table, so calling this before any bands are stored throws; the catch
        /// then returns null instead of an empty list, and the connection is closed either way.
        /// </summary>
        public List<InsuranceExcessBand> Get_InsuranceExcessBands()
        {
            try
            {
                using (var connection = new SQLiteConnection(DatabaseService.path))
                lock (databaseLock)
                {
                    var items = connection.Table<InsuranceExcessBand>().ToList();
                    connection.Close();
                    return items;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Json.NET output of the whole model, including the Documents list that sqlite-net
        /// ignores; null on failure.
        /// </summary>
        public string SerializeSignup(UploadSubContractorModel model)
        {
            try
            {
                return JsonConvert.SerializeObject(model);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reverses SerializeSignup for a stored SignupObj; null on malformed or null input.
        /// </summary>
        public UploadSubContractorModel DeSerializeSignup(string str)
        {
            try
            {
                return JsonConvert.DeserializeObject<UploadSubContractorModel>(str);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only checks that the list can be serialized: the JSON text is discarded and just true or
        /// false is returned.
        /// </summary>
        public bool SerializeSignupList(List<UploadSubContractorModel> model)
        {
            try
            {
                JsonConvert.SerializeObject(model);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads back a JSON array of signup models; null on malformed or null input.
        /// </summary>
        public List<UploadSubContractorModel> DeSerializeSignupList(string str)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<UploadSubContractorModel>>(str);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
