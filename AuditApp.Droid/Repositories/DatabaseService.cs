/*
 * Holds the helpers shared by the repositories: the single database file path, a check for whether
 * a table exists, `BinaryFormatter` conversions between objects or strings and byte arrays, and
 * the `DbResponse` result type. `DbAudits` opens every connection on `path` and calls
 * `IsTableExists` before each read or insert, creating the table when it is missing.
 */
using static AuditApp.Droid.Helpers.AmsModels;
using SQLite;
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace AuditApp.Droid.Repositories
{
    public class DatabaseService
    {
      /// <summary>
      /// Every connection opens this one file, so all tables live in the same database under the
      /// app-data folder.
      /// </summary>
      public static string path = System.IO.Path.Combine(
System.Environment.GetFolderPath
(System.Environment.SpecialFolder.ApplicationData), "AmsDatabase.db");

        /// <summary>
        /// `GetTableInfo` returns one entry per column, so a count above zero means the table
        /// exists. Any exception is also reported as false, which makes callers try to create the
        /// table.
        /// </summary>
        public static bool IsTableExists(SQLiteConnection connection, string tableName)
        {
            try
            {
                var tableInfo = connection.GetTableInfo(tableName);
                if (tableInfo.Count > 0)
                {
                    return true;
                }
                else return false;
            }
            catch
            {
                return false;
            }
        }


        public static byte[] ObjectToByteArray(DataForCaching obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }



        /// <summary>
        /// Writes the string through `BinaryFormatter` and returns the buffered bytes. `ToArray`
        /// copies them out before the stream is disposed.
        /// </summary>
        public static byte[] Serialize(string aObject)
        {
            byte[] ArrayData;
            using (System.IO.MemoryStream oStream = new System.IO.MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter oFormatter =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                oFormatter.Serialize(oStream, aObject);
                ArrayData = oStream.ToArray();
                oStream.Close();
            }
            return ArrayData;
        }





        /// <summary>
        /// Copies the bytes into a fresh stream and rewinds it, because the formatter reads from
        /// the current position. A result that is not a string fails the cast and throws.
        /// </summary>
        public static string Deserialize(byte[] arrayData)
        {
            string retData;
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter binForm = new BinaryFormatter();
                binForm.Binder = new StringOnlyBinder();
                memStream.Write(arrayData, 0, arrayData.Length);
                memStream.Seek(0, SeekOrigin.Begin);

                retData = (string)binForm.Deserialize(memStream);
            }
            return retData;
        }

        /// <summary>
        /// Refuses every type the formatter asks it to resolve by throwing
        /// `SerializationException`.
        /// </summary>
        private sealed class StringOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in serialized data.");
            }
        }


        /// <summary>
        /// Callers start with `Status` false and set it true only on success. `Message` carries the
        /// exception text, and `Id` carries the key of a newly inserted row.
        /// </summary>
        public class DbResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
            public int Id { get; set; }
        }
    }
}
