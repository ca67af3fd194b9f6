/*
 * Describes how to reach one SQL Server database and turns that into a SqlClient connection
 * string. User name, server name and password are kept encrypted in their fields and decrypted on
 * each read. Every setter that changes a value sets DataChanged and empties the cached connection
 * string, so GetConnectionString rebuilds it on next use. Instances are saved to and loaded from
 * files as zip-compressed serialized data, and == compares them field by field after decryption.
 */
namespace StorageConnection.SQL
{
    [System.Serializable]
    public class ConnectionProperties
    {
        private string dBUserName;
        ///<summary>
        /// Encrypted
        /// </summary>
        public string DBUserName
        {
            get { return RA.IO.Helper.Encryption.DefaultDecrypt(dBUserName); }
            set
            {
                // The null check makes the first assignment always store, without relying on the
                // decrypted getter. After that, setting the same plaintext again changes nothing.
                if (dBUserName == null || this.DBUserName != value)
                {
                    dBUserName = RA.IO.Helper.Encryption.DefaultEncript(value);
                    dataChanged = true;
                    _ConnectionString = string.Empty;
                }
            }
        }
        private string serverName;
        ///<summary>
        /// Encrypted 
        /// </summary>
        public string ServerName
        {
            get { return RA.IO.Helper.Encryption.DefaultDecrypt(serverName); }
            set
            {
                if (serverName == null || this.ServerName != value)
                {
                    serverName = RA.IO.Helper.Encryption.DefaultEncript(value);
                    dataChanged = true;
                    _ConnectionString = string.Empty;
                }
            }
        }
        private string dbPass;
        ///<summary>
        /// Encrypted
        /// </summary>
        public string DBPass
        {
            get { return RA.IO.Helper.Encryption.DefaultDecrypt(dbPass); }
            set
            {
                if (dbPass == null || this.DBPass != value)
                {
                    dbPass = RA.IO.Helper.Encryption.DefaultEncript(value);
                    dataChanged = true;
                    _ConnectionString = string.Empty;
                }
            }
        }
        private string dBName;
        public string DBName
        {
            get { return dBName; }
            set
            {
                // Each field that feeds the connection string follows the same change steps: mark
                // DataChanged and empty the cache.
                if (this.dBName == value) return;
                dBName = value;
                dataChanged = true;
                _ConnectionString = string.Empty;
            }
        }
        private bool sqlMode;
        public bool SqlMode
        {
            get { return sqlMode; }
            set
            {
                if (sqlMode == value) return;
                this.sqlMode = value;
                dataChanged = true;
                _ConnectionString = string.Empty;
            }
        }
        private bool expressMode;
        public bool ExpressMode
        {
            get { return this.expressMode; }
            set
            {
                if (expressMode == value) return;
                expressMode = value;
                dataChanged = true;
                _ConnectionString = string.Empty;
            }
        }
        private string dBFilePath;
        public string DBFilePath
        {
            get { return this.dBFilePath; }
            set
            {
                if (this.dBFilePath == value) return;
                this.dBFilePath = value;
                dataChanged = true;
                _ConnectionString = string.Empty;
            }
        }
        /// <summary>
        /// Kept out of saved data. The constructor clears it after its own setter calls, so only
        /// later edits count as changes.
        /// </summary>
        [System.NonSerialized]
        private bool dataChanged;
        public bool DataChanged
        {
            get { return dataChanged; }
        }

        private int connectionTimeoutSec = 200;
        public int ConnectionTimeoutSec
        {
            get
            {
                // Clamped on read to 20..800 s, so 10 reads as 20 and 900 as 800. The value is not
                // part of the connection string; ConnectionItem.Cmd uses it as the command
                // timeout.
                if (connectionTimeoutSec < 20)
                    return 20;
                if (connectionTimeoutSec > 800)
                    return 800;
                return connectionTimeoutSec;
            }
            set
            {
                if (connectionTimeoutSec == value)
                    return;
               
                connectionTimeoutSec = value;
                dataChanged = true;
                _ConnectionString = string.Empty;
            }
        }

        /// <summary>
        /// Delegates with a 100 s timeout, not the field's 200 default.
        /// </summary>
        public ConnectionProperties(bool sqlMode, string serverName, string dBName, string dBUserName, string dbPass, bool expressMode, string dBFilePath)
            : this(sqlMode, serverName, dBName, dBUserName, dbPass, expressMode, dBFilePath, 100)
        {

        }

        public ConnectionProperties(bool sqlMode, string serverName, string dBName, string dBUserName, string dbPass, bool expressMode, string dBFilePath, int connectionTimeoutSec)
        {
            this.DBUserName = dBUserName;
            this.ServerName = serverName;
            this.DBPass = dbPass;
            this.DBName = dBName;
            this.SqlMode = sqlMode;
            this.ExpressMode = expressMode;
            this.DBFilePath = dBFilePath;
            // Assigned to the field directly, so the value is stored unclamped and DataChanged is
            // not touched.
            this.connectionTimeoutSec = connectionTimeoutSec; 
            dataChanged = false;
        }


        /// <summary>
        /// Serializes, zip-compresses and writes the object; Load reverses these steps.
        /// </summary>
        public void SaveData(string fileName)
        {
            System.IO.File.WriteAllBytes(fileName, RA.IO.Helper.Compressors.Zip.Compress(RA.IO.Helper.Serializer.Serialize(this)));
        }

        [System.NonSerialized]
        private string _ConnectionString = string.Empty;
        /// <summary>
        /// Built once and cached until a setter empties it. IsNullOrEmpty covers the field whether
        /// it holds empty or null, for example after deserialization skips it.
        /// </summary>
        public string GetConnectionString()
        {
            if (string.IsNullOrEmpty(_ConnectionString))
                _ConnectionString = GetConnectionString(this);
            return _ConnectionString;
        }

        public override bool Equals(object obj)
        {
            // An object that isn't a ConnectionProperties becomes null through as, and so compares
            // unequal to this instance.
            return this == (obj as ConnectionProperties);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static string GetConnectionString(ConnectionProperties cp)
        {
            if (cp == null)
                throw new System.Exception("StorageConnection.SQL_GetConnectionString: cp IS NULL");

            System.Data.SqlClient.SqlConnectionStringBuilder connectionStringBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder();
            // Express mode ignores ServerName, user and password and targets the local SQLEXPRESS
            // instance with Windows authentication. Unless the database is master, it attaches
            // DBFilePath + DBName + ".Mdf", so with name Sales the folder value must end in a
            // backslash to give <folder>Sales.Mdf.
            if (cp.ExpressMode)
            {
                connectionStringBuilder.DataSource = ".\\SQLEXPRESS";
                connectionStringBuilder.IntegratedSecurity = true;
                if (cp.DBName.ToLower() != "master")
                    connectionStringBuilder.AttachDBFilename = cp.DBFilePath + cp.DBName + ".Mdf";

                connectionStringBuilder.InitialCatalog = cp.DBName;

            }
            else
            {
                connectionStringBuilder.DataSource = cp.ServerName;
                connectionStringBuilder.InitialCatalog = cp.DBName;
                // SqlMode true means SQL authentication, and false switches to integrated
                // security. User and password are filled in either way.
                connectionStringBuilder.IntegratedSecurity = !cp.SqlMode;
                connectionStringBuilder.UserID = cp.DBUserName;
                connectionStringBuilder.Password = cp.DBPass;
            }
            return connectionStringBuilder.ConnectionString;
        }

        public static ConnectionProperties Load(string fileName)
        {
            return Load(System.IO.File.ReadAllBytes(fileName));
        }
        private static ConnectionProperties Load(byte[] data)
        {
            byte[] res = null;
            try
            {
                // Data that isn't valid zip falls back to the raw bytes, so both compressed and
                // uncompressed files load.
                res = RA.IO.Helper.Compressors.Zip.Extract(data);
            }
            catch
            {
                res = data;
            }
            return RA.IO.Helper.Serializer.DeSeriallize<ConnectionProperties>(res);

        }

        public static bool operator ==(ConnectionProperties obj1, ConnectionProperties obj2)
        {
            // IsNull goes through Object.Equals, so the null checks don't call this operator
            // again.
            bool isnull1 = IsNull(obj1);
            bool isnull2 = IsNull(obj2);

            if (isnull1 && isnull2)
                return true;
            if (isnull1 || isnull2)
                return false;

            // Compares decrypted values through the getters. ConnectionTimeoutSec is not among the
            // compared fields.
            return obj1.DBFilePath == obj2.DBFilePath &&
                obj1.DBName == obj2.DBName &&
                obj1.DBPass == obj2.DBPass &&
                obj1.DBUserName == obj2.DBUserName &&
                obj1.ExpressMode == obj2.ExpressMode &&
                obj1.ServerName == obj2.ServerName &&
                obj1.SqlMode == obj2.SqlMode;

        }

        public static bool operator !=(ConnectionProperties obj1, ConnectionProperties obj2)
        {
            return !(obj1 == obj2);
        }
        public static bool IsNull(ConnectionProperties obj)
        {
            return System.Object.Equals(obj, null);
        }
    }

}
