/*
 * Builds unopened SqlConnection objects from ConnectionProperties and hands out one cached default
 * set of properties.
 */
namespace StorageConnection.SQL
{
    public static class Connection
    {
        static ConnectionProperties defConnectionProperties;


      public static System.Data.SqlClient.SqlConnection GetConnection(ConnectionProperties cp)
      {
          return new System.Data.SqlClient.SqlConnection(cp.GetConnectionString());
      }

      /// <summary>
      /// The first call fixes the cached object, so a later call with another databaseName still
      /// gets the first name. The seven-argument constructor gives it a 100 s timeout.
      /// </summary>
      public static ConnectionProperties DefaultConnectionData(string databaseName)
      {
          if (defConnectionProperties==null)
             defConnectionProperties = new ConnectionProperties(true, ".", databaseName, "Sa", "<sa-password>", false, @"C:\SQLDBs\");

          return defConnectionProperties;
      }
   }
}
