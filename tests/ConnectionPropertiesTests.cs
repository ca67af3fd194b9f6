/*
 * Tests ConnectionProperties: the connection strings it builds for a SQL login, Windows login and
 * Express with an attached file, and the default set fixed by the first call. Other tests cover
 * the compressed file with encrypted fields that SaveData writes and Load reads back, and equality
 * that ignores the timeout and accepts nulls.
 */
namespace StorageConnection.SQL.Tests
{
   public class ConnectionPropertiesTests
   {
      /// <summary>
      /// Parsing the string through the builder lets each keyword be compared on its own.
      /// </summary>
      static System.Data.SqlClient.SqlConnectionStringBuilder Parse(ConnectionProperties cp)
      {
         return new System.Data.SqlClient.SqlConnectionStringBuilder(cp.GetConnectionString());
      }

      [Xunit.Fact]
      public void ConnectionStringsForSqlLoginWindowsAndExpress()
      {
         ConnectionProperties login = TestState.Login();
         var sb = Parse(login);
         Xunit.Assert.Equal(("db.test.local", "Shop", false, "app_user", "Pa55-word"), (sb.DataSource, sb.InitialCatalog, sb.IntegratedSecurity, sb.UserID, sb.Password));
         Xunit.Assert.Equal(login.GetConnectionString(), StorageConnection.SQL.Connection.GetConnection(login).ConnectionString);

         // A changed property gives a new string, not the cached one.
         login.DBName = "Stock";
         Xunit.Assert.Equal("Stock", Parse(login).InitialCatalog);

         // With SqlMode false, integrated security is used and the empty user and password are
         // left out.
         Xunit.Assert.True(Parse(new ConnectionProperties(false, "db.test.local", "Shop", "", "", false, "")).IntegratedSecurity);

         // Express mode replaces the server with .\SQLEXPRESS, uses integrated security and
         // attaches the folder plus the database name plus ".Mdf".
         sb = Parse(new ConnectionProperties(true, "db.test.local", "Shop", "app_user", "Pa55-word", true, @"C:\SQLDBs\"));
         Xunit.Assert.Equal((@".\SQLEXPRESS", true, "Shop", @"C:\SQLDBs\Shop.Mdf"), (sb.DataSource, sb.IntegratedSecurity, sb.InitialCatalog, sb.AttachDBFilename));
         // No file is attached for the Master database.
         Xunit.Assert.Equal("", Parse(new ConnectionProperties(true, ".", "Master", "", "", true, @"C:\SQLDBs\")).AttachDBFilename);
      }

      [Xunit.Fact]
      public void DefaultConnectionDataIsFixedByTheFirstCall()
      {
         ConnectionProperties cp = StorageConnection.SQL.Connection.DefaultConnectionData("Shop");
         Xunit.Assert.Equal(("Shop", ".", "Sa", true), (cp.DBName, cp.ServerName, cp.DBUserName, cp.SqlMode));
         // The first call's result is cached, so a later database name is ignored.
         Xunit.Assert.Same(cp, StorageConnection.SQL.Connection.DefaultConnectionData("Other"));
      }

      [Xunit.Fact]
      public void SavedPropertiesLoadBackEqualWithTheSecretsEncrypted()
      {
         string file = System.IO.Path.GetTempFileName();
         ConnectionProperties cp = TestState.Login();
         cp.SaveData(file);
         ConnectionProperties loaded = ConnectionProperties.Load(file);
         Xunit.Assert.True(loaded == cp);
         Xunit.Assert.Equal(cp.GetConnectionString(), loaded.GetConnectionString());

         // The saved file is GZip-compressed serialized data, and Extract throws on bytes that are
         // not compressed.
         byte[] plain = RA.IO.Helper.Compressors.Zip.Extract(System.IO.File.ReadAllBytes(file));
         string text = System.Text.Encoding.UTF8.GetString(plain);
         Xunit.Assert.Contains("Shop", text);
         // The database name is stored as plain text, but the user name, server name and password
         // are stored encrypted.
         foreach (string secret in new[] { "app_user", "db.test.local", "Pa55-word" })
            Xunit.Assert.DoesNotContain(secret, text);

         // Serialized data that was never compressed loads as it is.
         System.IO.File.WriteAllBytes(file, plain);
         // Load also accepts data that is not compressed.
         Xunit.Assert.True(ConnectionProperties.Load(file) == cp);
         System.IO.File.Delete(file);
      }

      [Xunit.Fact]
      public void EqualityLeavesOutTheTimeoutAndTakesNulls()
      {
         // Properties that differ only in their timeout compare equal.
         Xunit.Assert.True(TestState.Login(timeoutSec: 60) == TestState.Login(timeoutSec: 500));
         Xunit.Assert.True(TestState.Login() != null);
         // The operator takes null on either side without throwing.
         Xunit.Assert.True((ConnectionProperties)null == null);
      }
   }
}
