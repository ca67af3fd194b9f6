/*
 * Tests how ConnectionItem replaces its master, hands out pool items by code, waits and then
 * throws when every code is busy, and builds each item's command. The constructor empties the pool
 * before every test, with MaxCN 5, 5 tries and 10 ms between tries, and removes any master
 * properties.
 */
namespace StorageConnection.SQL.Tests
{
   public class ConnectionItemTests
   {
      /// <summary>
      /// Expected prefix of the exception message when no item can be handed out.
      /// </summary>
      const string Busy = "SC_SQL_CI_2065";

      public ConnectionItemTests()
      {
         TestState.EmptyPool(5, 5, 10);
      }

      static short[] TakeCodes(int count)
      {
         short[] codes = new short[count];
         for (int i = 0; i < count; i++)
            codes[i] = ConnectionItem.GetAvailableConnection().Code;
         return codes;
      }

      [Xunit.Fact]
      public void MasterIsReplacedOnlyForNewOrChangedProperties()
      {
         Xunit.Assert.True(ConnectionItem.CreateMasterConnection(TestState.Login()));
         // Equal properties leave the master in place and give false.
         Xunit.Assert.False(ConnectionItem.CreateMasterConnection(TestState.Login()));
         Xunit.Assert.True(ConnectionItem.CreateMasterConnection(TestState.Login("Stock")));
         Xunit.Assert.Equal("Stock", ConnectionItem.GetAvailableConnection().Connection.Database);
      }

      [Xunit.Fact]
      public void PoolHandsOutMasterThenFreeOrNewCodes()
      {
         ConnectionItem.CreateMasterConnection(TestState.Login());
         // The master item, code 10301, comes first, then new items numbered up from 2050.
         Xunit.Assert.Equal(new short[] { 10301, 2050, 2051 }, TakeCodes(3));
         ConnectionItem master = ConnectionItem.GetCreatedConnectionItem(10301);
         ConnectionItem item2050 = ConnectionItem.GetCreatedConnectionItem(2050);
         ConnectionItem item2051 = ConnectionItem.GetCreatedConnectionItem(2051);

         master.StateOfUse = ConnectionItem.State.None;
         // With false the idle master is passed over and a new item, 2052, is created, while the
         // call with no argument returns the master.
         Xunit.Assert.Equal(2052, ConnectionItem.GetAvailableConnection(false).Code);
         Xunit.Assert.Same(master, ConnectionItem.GetAvailableConnection());

         item2050.StateOfUse = ConnectionItem.State.Closed;
         Xunit.Assert.Same(item2050, ConnectionItem.GetAvailableConnection());

         // An item in Error is not reused: a new object takes its code and its place in the
         // created items.
         item2051.StateOfUse = ConnectionItem.State.Error;
         ConnectionItem replaced = ConnectionItem.GetAvailableConnection();
         Xunit.Assert.Equal(2051, replaced.Code);
         Xunit.Assert.NotSame(item2051, replaced);
         Xunit.Assert.Same(replaced, ConnectionItem.GetCreatedConnectionItem(2051));
      }

      [Xunit.Fact]
      public void EveryCodeBusyThrowsNamingTheCodes()
      {
         ConnectionItem.CreateMasterConnection(TestState.Login());
         // With MaxCN 5, six takes fill the master and codes 2050 to 2054, so the seventh call
         // throws once its tries run out.
         TakeCodes(6);
         System.Exception ex = Xunit.Assert.Throws<System.Exception>(() => ConnectionItem.GetAvailableConnection());
         Xunit.Assert.StartsWith(Busy, ex.Message);
         Xunit.Assert.Contains("2054: SelectForUse", ex.Message);
      }

      [Xunit.Fact]
      public void ConnectionFreedWhileWaitingIsHandedOut()
      {
         // Five tries 100 ms apart wait about 500 ms, longer than the 250 ms delay below, so the
         // item freed during the wait is returned.
         TestState.EmptyPool(5, 5, 100);
         ConnectionItem.CreateMasterConnection(TestState.Login());
         TakeCodes(6);
         ConnectionItem item2051 = ConnectionItem.GetCreatedConnectionItem(2051);
         System.Threading.Tasks.Task.Delay(250).ContinueWith(t => item2051.StateOfUse = ConnectionItem.State.Closed);
         Xunit.Assert.Same(item2051, ConnectionItem.GetAvailableConnection());
      }

      [Xunit.Fact]
      public void NoMasterPropertiesThrowsWithTheError()
      {
         // Without master properties, the master entry is listed with ERR in the message.
         System.Exception ex = Xunit.Assert.Throws<System.Exception>(() => ConnectionItem.GetAvailableConnection());
         Xunit.Assert.StartsWith(Busy, ex.Message);
         Xunit.Assert.Contains("10301: ERR", ex.Message);
      }

      /// <summary>
      /// The timeout is kept within 20 to 800 seconds: 5 becomes 20 and 5000 becomes 800.
      /// </summary>
      [Xunit.Theory]
      [Xunit.InlineData(60, 60)]
      [Xunit.InlineData(5, 20)]
      [Xunit.InlineData(5000, 800)]
      public void CmdIsAStoredProcedureOnTheItemsConnection(int timeoutSec, int expected)
      {
         ConnectionItem.CreateMasterConnection(TestState.Login(timeoutSec: timeoutSec));
         ConnectionItem item = ConnectionItem.GetAvailableConnection(false);
         System.Data.SqlClient.SqlCommand cmd = item.Cmd;
         Xunit.Assert.Equal((System.Data.CommandType.StoredProcedure, expected), (cmd.CommandType, cmd.CommandTimeout));
         Xunit.Assert.Same(item.Connection, cmd.Connection);
         // Cmd is kept on the item until ResetCommand builds a new one.
         Xunit.Assert.Same(cmd, item.Cmd);

         item.ResetCommand();
         Xunit.Assert.NotSame(cmd, item.Cmd);
      }
   }
}
