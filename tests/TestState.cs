// The pool and CNConfig keep static state in the process, so no two tests run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace StorageConnection.SQL.Tests
{
   /// <summary>
   /// Puts the settings file and the pool's static state where a test wants them.
   /// </summary>
   static class TestState
   {
      public const System.Reflection.BindingFlags Hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;

      public static string SettingsXml(int maxCN, int tryForGetCN, int msSleepCN)
      {
         return string.Format("<CNConfig><MaxCN>{0}</MaxCN><TryForGetCN>{1}</TryForGetCN><MsSleepCN>{2}</MsSleepCN></CNConfig>", maxCN, tryForGetCN, msSleepCN);
      }

      /// <summary>
      /// Writes the settings file (deletes it for null) and runs CNConfig's own timer handler, so
      /// the next Instance() reads the file again.
      /// </summary>
      public static void Settings(string xml)
      {
         if (xml == null)
            System.IO.File.Delete(CNConfig.FileForSave());
         else
            System.IO.File.WriteAllText(CNConfig.FileForSave(), xml);
         typeof(CNConfig).GetMethod("_Timer_Elapsed", Hidden).Invoke(null, new object[] { null, null });
      }

      /// <summary>
      /// An empty pool with the given settings and no master properties.
      /// </summary>
      public static void EmptyPool(int maxCN, int tryForGetCN, int msSleepCN)
      {
         Settings(SettingsXml(maxCN, tryForGetCN, msSleepCN));
         ((System.Collections.IDictionary)typeof(ConnectionItem).GetField("_CreatedConnectionItems", Hidden).GetValue(null)).Clear();
         typeof(ConnectionItem).GetField("masterCp", Hidden).SetValue(null, null);
         typeof(ConnectionItem).GetField("masterConnection", Hidden).SetValue(null, null);
      }

      public static ConnectionProperties Login(string dBName = "Shop", int timeoutSec = 60)
      {
         return new ConnectionProperties(true, "db.test.local", dBName, "app_user", "Pa55-word", false, @"C:\SQLDBs\", timeoutSec);
      }
   }
}
