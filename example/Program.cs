/*
 * Saves a set of connection properties to a temporary file, loads it back and compares the two,
 * then installs the loaded set as the master connection. It then takes items from the pool through
 * Take, which prints each item's code, connection string and command settings, to show that a busy
 * item is skipped until its state is set back to Closed.
 */
namespace StorageConnection.SQL.Example
{
   static class Program
   {
      static void Main()
      {
         string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shop.cnprop");
         // The last argument, 60, becomes the timeout in seconds that the item's command carries,
         // and false keeps the given server instead of a local Express instance.
         StorageConnection.SQL.ConnectionProperties cp = new StorageConnection.SQL.ConnectionProperties(true, "db.shop.local", "Shop", "shop_app", "Sh0p-Pass", false, @"C:\SQLDBs\", 60);
         cp.SaveData(file);
         StorageConnection.SQL.ConnectionProperties loaded = StorageConnection.SQL.ConnectionProperties.Load(file);
         System.Console.WriteLine("Saved to {0} and loaded back, equal: {1}", file, loaded == cp);
         // Prints true here, since no master properties were installed before.
         System.Console.WriteLine("Master connection set: {0}", StorageConnection.SQL.ConnectionItem.CreateMasterConnection(loaded));

         // Each item stays busy (SelectForUse) until it is freed, so the next call takes another.
         Take();
         StorageConnection.SQL.ConnectionItem second = Take();
         Take();
         System.Console.WriteLine("Freeing {0}", second.Code);
         // Closed frees the item, so the next Take gets this same item back.
         second.StateOfUse = StorageConnection.SQL.ConnectionItem.State.Closed;
         Take();
      }

      static StorageConnection.SQL.ConnectionItem Take()
      {
         // The call with no argument marks the item busy before returning it.
         StorageConnection.SQL.ConnectionItem item = StorageConnection.SQL.ConnectionItem.GetAvailableConnection();
         System.Console.WriteLine("{0}: {1}{2}   command: {3}, timeout {4} s", item.Code, item.Connection.ConnectionString, System.Environment.NewLine, item.Cmd.CommandType, item.Cmd.CommandTimeout);
         return item;
      }
   }
}
