/*
 * Keeps the app's local data in one SQLite file in the personal folder. Each method opens its own
 * connection, and all table work in these methods runs under one static lock. Login, country code,
 * cached payload and sign-up are each kept as a single row with id 1, and are replaced by dropping
 * and recreating their table; document types and excess bands are replaced as whole lists.
 * Subcontractors, their images and audit records build up over time, and their tables are created
 * on first use after an IsTableExists check. Write and check methods report through DbResponse,
 * read methods return null on any exception, and GetLogout drops only the login and cache tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Droid.Activities;
using Droid.Models;
using static AuditApp.Droid.Helpers.AmsModels;
using Newtonsoft.Json;
using SQLite;

namespace Droid.Repositories
{
    public class DatabaseService
    {
        /// <summary>
        /// Database file path under the Personal special folder; every method opens a fresh
        /// connection to this same file.
        /// </summary>
        private String path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "AmsDatabase.db");

        /// <summary>
        /// Static, so every instance of the class serialises its table work on the same object,
        /// even though each call creates its own connection.
        /// </summary>
        protected static object databaseLock = new object();

        /// <summary>
        /// Replaces the stored login with one country-code row and one user row. It returns Status
        /// true on success; any exception, including one from the logo fetch or from Recycle,
        /// returns Status false with the exception text in Message.
        /// </summary>
        public DbResponse Add_LoginData(CountryCodeResponseData code, UserLoginResponseData user)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    // The logo is downloaded and stored as bytes while holding the lock, so other
                    // database calls wait for the network fetch. It comes first, so a failed fetch
                    // leaves the earlier login in place.
                    var helper = new Droid.Helpers.ImageHelper();
                    var bitmap = helper.GetImageBitmapFromUrl(code.logo);
                    code.LogoBytes = helper.GetBytesFromBitmap(bitmap);
                    // Recycle releases the bitmap's pixel memory; only the byte array is used
                    // after this point.
                    bitmap.Recycle();

                    // Dropping and recreating both tables leaves them empty, so the fixed id 1 set
                    // below cannot collide with an earlier row.
                    db.DropTable<CountryCodeResponseData>();
                    db.CreateTable<CountryCodeResponseData>();
                    db.DropTable<UserLoginResponseData>();
                    db.CreateTable<UserLoginResponseData>();

                    // Id 1 is the key that Get_LoginCode and Get_UserData query; setting it here
                    // also changes the caller's objects.
                    code.CountryCodeResponseDataId = 1;
                    user.UserLoginResponseDataId = 1;

                    db.Insert(code);
                    db.Insert(user);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Returns the country-code row with id 1 written by Add_LoginData, or null when no such
        /// row exists or the read throws, for example after GetLogout has dropped the table.
        /// </summary>
        public CountryCodeResponseData Get_LoginCode()
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var code = db.Table<CountryCodeResponseData>().Where(x => x.CountryCodeResponseDataId == 1).FirstOrDefault();
                    db.Close();
                    return code;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as Get_LoginCode for the user row; a null result means there is no stored
        /// login to use.
        /// </summary>
        public UserLoginResponseData Get_UserData()
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var data = db.Table<UserLoginResponseData>().Where(x => x.UserLoginResponseDataId == 1).FirstOrDefault();
                    db.Close();
                    return data;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the cache with a single row, id 1, whose AmsData holds the whole DataForCaching
        /// object as bytes from Serialize, stamped with the local time of saving.
        /// </summary>
        public DbResponse Add_CachData(DataForCaching data)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                // The using block disposes the connection even if a step inside throws; on success
                // the explicit Close below has already run.
                using (SQLiteConnection db = new SQLiteConnection(path))
                lock (databaseLock)
                {
                    // Both catches return Status false with the exception text in Message.
                    try
                    {
                        db.DropTable<CachData>();
                        db.CreateTable<CachData>();

                        var cachRow = new CachData()
                        {
                            AmsData = Serialize(data),
                            Created = DateTime.Now,
                            Id = 1
                        };
                        db.Insert(cachRow);
                        db.Close();
                        result.Status = true;
                        return result;
                    }
                    catch (Exception e)
                    {
                        result.Message = e.ToString();
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// With no cached row, data is null and reading AmsData throws; the catch turns that into a
        /// null result, and the connection is closed either way.
        /// </summary>
        public DataForCaching Get_CachData()
        {
            try
            {
                using (SQLiteConnection db = new SQLiteConnection(path))
                lock (databaseLock)
                {
                    var cachRow = db.Table<CachData>().Where(x => x.Id == 1).FirstOrDefault();
                    var cachData = Deserialize(cachRow.AmsData);
                    db.Close();
                    return cachData;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps only the latest sign-up: the table is dropped and recreated, and the model is
        /// stored under id 1, the key that Check_Signup, Get_Signup and Update_Signup look up.
        /// </summary>
        public DbResponse Add_Signup(UploadSubContractorModel model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    db.DropTable<UploadSubContractorModel>();
                    db.CreateTable<UploadSubContractorModel>();

                    // This also sets the id on the caller's object, which lets that same object be
                    // passed to Update_Signup later.
                    model.UploadSubContractorModelId = 1;
                    db.Insert(model);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Drops the sign-up table without recreating it, so later sign-up reads find neither the
        /// table nor a row until Add_Signup runs again.
        /// </summary>
        public DbResponse Clear_Signup()
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    db.DropTable<UploadSubContractorModel>();
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Status here means an id-1 sign-up row exists, not merely that the call worked. A missing
        /// row gives false with no Message, while an exception gives false with the exception text.
        /// </summary>
        public DbResponse Check_Signup()
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var signup = db.Table<UploadSubContractorModel>().Where(x => x.UploadSubContractorModelId == 1).FirstOrDefault();
                    if (signup != null)
                    {
                        result.Status = true;
                    }
                    db.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }
        /// <summary>
        /// Returns the id-1 sign-up row, or null when there is none or the read throws.
        /// </summary>
        public UploadSubContractorModel Get_Signup()
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var signupdata = db.Table<UploadSubContractorModel>().Where(x => x.UploadSubContractorModelId == 1).FirstOrDefault();
                    db.Close();
                    return signupdata;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The row read first is replaced by the caller's model before the update, so Update
        /// matches on the model's own primary key. A model still carrying id 1, as Add_Signup sets,
        /// overwrites the stored sign-up; Status is true whenever no exception occurs.
        /// </summary>
        public DbResponse Update_Signup(UploadSubContractorModel model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var signup = db.Table<UploadSubContractorModel>().Where(x => x.UploadSubContractorModelId == 1).FirstOrDefault();
                    signup = model;
                    db.Update(signup);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Replaces all document types with the given list, one insert at a time and with no
        /// transaction. If an insert throws partway, the earlier items stay stored and Status is
        /// false; a null list throws after the table has already been emptied.
        /// </summary>
        public DbResponse Add_DocumentTypes(List<DocumentationType> model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    db.DropTable<DocumentationType>();
                    db.CreateTable<DocumentationType>();

                    foreach(var doc in model)
                    {
                        db.Insert(doc);
                    }

                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Returns every stored document type: an empty list when the table exists with no rows, or
        /// null when the read throws, such as after Clear_DocumentTypes.
        /// </summary>
        public List<DocumentationType> Get_DocumentTypes()
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var list = db.Table<DocumentationType>().ToList();
                    db.Close();
                    return list;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Drops the document-type table; it comes back only when Add_DocumentTypes recreates it.
        /// </summary>
        public DbResponse Clear_DocumentTypes()
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    db.DropTable<DocumentationType>();
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Same replace-the-whole-list pattern as Add_DocumentTypes, applied to excess bands.
        /// </summary>
        public DbResponse Add_InsuranceExcessBands(List<InsuranceExcessBand> model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    db.DropTable<InsuranceExcessBand>();
                    db.CreateTable<InsuranceExcessBand>();

                    foreach (var record in model)
                    {
                        db.Insert(record);
                    }

                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Same as Get_DocumentTypes. No method in this class drops this table except
        /// Add_InsuranceExcessBands, which recreates it, so GetLogout leaves bands in place.
        /// </summary>
        public List<InsuranceExcessBand> Get_InsuranceExcessBands()
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var list = db.Table<InsuranceExcessBand>().ToList();
                    db.Close();
                    return list;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends a subcontractor without clearing earlier ones; the table is created only on the
        /// first add.
        /// </summary>
        public DbResponse Add_SubContractor(SubContractors model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);

                lock (databaseLock)
                {
                    if (!IsTableExists(db, "SubContractors"))
                    {
                        db.CreateTable<SubContractors>();
                    }
                    db.Insert(model);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Loads every subcontractor and, for each one, the images whose SubbyCode matches it. When
        /// there are any, they are serialised to JSON into that subcontractor's Documents. This
        /// changes only the returned objects and writes nothing back, and subcontractors without
        /// images keep their stored Documents value.
        /// </summary>
        public List<SubContractors> Get_SubContractors()
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    // A missing SubContractors table makes this read throw, so the method returns
                    // null until Add_SubContractor has run at least once.
                    var subbies = db.Table<SubContractors>().ToList();
                    // The images table is created here if absent, so the per-subcontractor queries
                    // below read an empty table instead of failing.
                    if (!IsTableExists(db, "SubContractorImages"))
                    {
                        db.CreateTable<SubContractorImages>();
                    }

                    foreach (var subby in subbies)
                    {
                        var subimg = db.Table<SubContractorImages>().Where(x => x.SubbyCode == subby.SubbyCode).ToList();
                        var allImages = db.Table<SubContractorImages>().ToList();
                        if (subimg.Count() > 0)
                        {
                            subby.Documents = JsonConvert.SerializeObject(subimg);
                        }
                    }

                    db.Close();
                    return subbies;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The id arrives as a string. A value Convert.ToInt32 cannot parse throws and gives null,
        /// while a null string converts to 0 and looks up id 0.
        /// </summary>
        public SubContractors Get_SubContractor(string id)
        {
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    int subContractorId = Convert.ToInt32(id);
                    var sub = db.Table<SubContractors>().Where(x => x.SubContractorsId == subContractorId).FirstOrDefault();
                    db.Close();
                    return sub;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies only the three flags from the model onto the stored row matched by
        /// SubContractorsId, leaving its other columns unchanged. An unknown id makes the fetched
        /// row null, so the first assignment throws and Status is false with the exception text.
        /// </summary>
        public DbResponse Update_Subcontractor(SubContractors model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {

                    var subby = db.Table<SubContractors>().Where(x => x.SubContractorsId == model.SubContractorsId).FirstOrDefault();
                    subby.isDVLACpl = model.isDVLACpl;
                    subby.isHandS = model.isHandS;
                    subby.isEmploymentHistoryCpl = model.isEmploymentHistoryCpl;
                    db.Update(subby);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Appends an image row. Images are tied to subcontractors only through SubbyCode, which
        /// Get_SubContractors uses to gather them.
        /// </summary>
        public DbResponse Add_SubContractorImage(SubContractorImages model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(db, "SubContractorImages"))
                    {
                        db.CreateTable<SubContractorImages>();
                    }
                    db.Insert(model);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Appends an audit row without checking for an existing one with the same operator number;
        /// Get_AuditTemp then returns just one of any such rows.
        /// </summary>
        public DbResponse Add_AuditTemp(AuditTemp model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);

                lock (databaseLock)
                {
                    if (!IsTableExists(db, "AuditTemp"))
                    {
                        db.CreateTable<AuditTemp>();
                    }
                    db.Insert(model);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Creates the table on first use, so a lookup before any save gets null from
        /// FirstOrDefault instead of throwing. Matching is by exact operator number.
        /// </summary>
        public AuditTemp Get_AuditTemp(string operatorNumber)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(db, "AuditTemp"))
                    {
                        db.CreateTable<AuditTemp>();
                    }

                    var auditTemp = db.Table<AuditTemp>().Where(x => x.OperatorNumber == operatorNumber).FirstOrDefault();
                    db.Close();
                    return auditTemp;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the stored row by AuditTempId, so the model must carry the stored id, for example
        /// one returned by Get_AuditTemp. It copies the two strings and three flags, leaves
        /// OperatorNumber untouched, and an unmatched id throws on the first assignment, giving
        /// Status false.
        /// </summary>
        public DbResponse Update_AuditTemp(AuditTemp model)
        {
            DbResponse result = new DbResponse { Status = false };
            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    var auditTemp = db.Table<AuditTemp>().Where(x => x.AuditTempId == model.AuditTempId).FirstOrDefault();
                    auditTemp.SavedAuditStr = model.SavedAuditStr;
                    auditTemp.SavedAuditQuestionsStr = model.SavedAuditQuestionsStr;
                    auditTemp.isCompleted = model.isCompleted;
                    auditTemp.isDVLA = model.isDVLA;
                    auditTemp.isHandS = model.isHandS;

                    db.Update(auditTemp);
                    db.Close();
                    result.Status = true;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
                return result;
            }

        }


        /// <summary>
        /// Treats a table as existing when GetTableInfo lists at least one column; a missing table
        /// gives an empty list, and any exception also counts as absent. It takes no lock itself,
        /// and every caller here calls it while holding databaseLock.
        /// </summary>
        public bool IsTableExists(SQLiteConnection connection, string tableName)
        {
            try
            {
                List<SQLiteConnection.ColumnInfo> cols = connection.GetTableInfo(tableName);
                if (cols.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the cache, country-code and user tables, so Get_CachData, Get_LoginCode and
        /// Get_UserData return null afterwards. Sign-up, document types, excess bands,
        /// subcontractors, images and audits are kept. If a drop throws, the method returns false
        /// and any earlier drops stay done.
        /// </summary>
        public bool GetLogout()
        {

            try
            {
                SQLiteConnection db = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    db.DropTable<CachData>();
                    db.DropTable<CountryCodeResponseData>();
                    db.DropTable<UserLoginResponseData>();
                    db.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Produces the same UTF-8 JSON bytes as Serialize.
        /// </summary>
        public static byte[] ObjectToByteArray(DataForCaching obj)
        {
            return System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Turns the object into JSON text and then into UTF-8 bytes, the form kept in the cache
        /// row's AmsData; Deserialize reverses both steps.
        /// </summary>
        public static byte[] Serialize(DataForCaching objectToSerialize)
        {
            return System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objectToSerialize));
        }

        /// <summary>
        /// Expects bytes from Serialize. A null array makes GetString throw, which Get_CachData
        /// turns into a null result.
        /// </summary>
        public static DataForCaching Deserialize(byte[] arrayData)
        {
            return JsonConvert.DeserializeObject<DataForCaching>(System.Text.Encoding.UTF8.GetString(arrayData));
        }

        /// <summary>
        /// Outcome of the write and check methods: Status stays false unless the success path is
        /// reached, and Message is set only from a caught exception.
        /// </summary>
        public class DbResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
        }
    }
}
