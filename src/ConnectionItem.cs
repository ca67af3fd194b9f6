/*
 * Keeps a static pool of SqlConnection wrappers keyed by a short code: one master code plus pool
 * codes from 2050 up to 2050 + MaxCN - 1. CreateMasterConnection has to run first, because it
 * registers the master item and stores the properties every new pool item is built from.
 * GetAvailableConnection retries GetConnectionItem up to the configured count, pausing between
 * tries, and throws with a diagnostic log if nothing is free. An item counts as free only in state
 * None or Closed. Handing it out sets SelectForUse, so callers must move it back to Closed or None
 * to release it.
 */
using System.Data.SqlClient;


namespace StorageConnection.SQL
{
   public  class ConnectionItem
   {
       /// <summary>
       /// Only None and Closed are treated as free by the lookup. Error items are closed and
       /// replaced, and every other value marks the code as busy.
       /// </summary>
       public enum State : byte
       {
           None = 0,
           PreSelectForUse = 5,//برای آینده پیش بینی شده
           SelectForUse=10,
           StartByCode =15,
           StartUsing=20,
           Commited=30,
           Rollbacked=40,
           Error=50,
           Closed=100
       }
       /// <summary>
       /// CodeIsMaster also accepts 10302 as a master code.
       /// </summary>
       private const short masterConnectionCode = 10301;
       public const short MinCode2050 = 2050;

       ConnectionProperties _cp;
       static ConnectionProperties masterCp;
       static ConnectionItem masterConnection;
       short code;
       public System.Data.SqlClient.SqlConnection Connection
       {
         get { return this.connection; }
         set
         {
            if (System.Object.Equals(this.connection, value))
               return;

            this.connection = value;
         }
      }
       public short Code
       {
           get
           {
               return this.code;
           }
           set
           {
               if (this.code == value)
                   return;
               this.code = value;
           }
       }
      SqlConnection connection;
      public SqlCommand Cmd
      {
         get
         {
            // The command is rebuilt when none exists or the Connection property has been
            // replaced, so it always targets the current connection. Its timeout is the clamped
            // ConnectionTimeoutSec, 20 to 800 s.
            if (cmd == null || System.Object.Equals(cmd.Connection, this.Connection) == false)
            {
               cmd = this.Connection.CreateCommand();
               cmd.CommandType = System.Data.CommandType.StoredProcedure;
               cmd.CommandTimeout = _cp.ConnectionTimeoutSec;
            }
            return cmd;
         }
      }
      SqlCommand cmd;

      public State StateOfUse
      { get; set; }
        
     /// <summary>
     /// The connection is created from cp but not opened. Pool items built by GetConnectionItem
     /// receive masterCp here.
     /// </summary>
     private ConnectionItem(ConnectionProperties cp,short code)
      {
        this.code = code;
        _cp = cp;
        this.connection = StorageConnection.SQL.Connection.GetConnection(cp);
        this.StateOfUse = State.None;
      }

      /// <summary>
      /// Closes the command's connection and disposes the command, so the next Cmd read builds a
      /// fresh one on the same Connection. Any exception just drops the reference.
      /// </summary>
      public void ResetCommand()
      {
          try
          {
              if (cmd != null)
              {
                  if (cmd.Connection.State != System.Data.ConnectionState.Closed)
                      cmd.Connection.Close();
                  cmd.Dispose();
                  cmd = null;
              }
          }
          catch
          {
              cmd = null;
          }
      }

      public static int MaxCode2050
      {
          get
          {
              // With MaxCN 100 this is 2150, so pool codes run 2050..2149, one hundred items.
              // MaxCN is already clamped to 5..100.
              return MinCode2050 + CNConfig.Instance().MaxCN;
          }
      }

      public static int MinTryForGetConnection
      {
          get
          {
              try
              {
                  int val = CNConfig.Instance().TryForGetCN;
                 // Clamped to 5..100, while MsSleepCN is used unclamped. With the defaults of 50
                 // tries and a 300 ms pause, a caller waits about 15 s before the exception.
                 return val <5?5:(val>100?100:val);

              }
              catch
              {
                  return 50;
              }
          }
      }

      public static int SleepForResearchConnections
      {
          get
          {
              return CNConfig.Instance().MsSleepCN;
          }
      }
      static System.Collections.Generic.Dictionary<short, ConnectionItem> _CreatedConnectionItems = new System.Collections.Generic.Dictionary<short, ConnectionItem>();
      public static ConnectionItem GetAvailableConnection()
      {
          return ConnectionItem.GetAvailableConnection(true);
      }

      public static ConnectionItem GetAvailableConnection(bool canBeMaster)
      {
          System.Text.StringBuilder sb = new System.Text.StringBuilder();
          // True starts the scan at the master code. False starts at 2050 and only moves upward,
          // so only pool items can be returned.
          short requestedConnectionCode = canBeMaster? masterConnectionCode:MinCode2050;
          try
          {
              int i = 0;
              ConnectionItem item = null;

              int loopCount = ConnectionItem.MinTryForGetConnection;
              int sleepingMs = ConnectionItem.SleepForResearchConnections;
              while (i < loopCount)
              {
                  i++;
                  // Reset on each try because GetConnectionItem advances the code through its ref
                  // parameter.
                  requestedConnectionCode = canBeMaster ? masterConnectionCode : MinCode2050;

                  try
                  {
                      // The lock is reentrant, so the nested lock on the same dictionary inside
                      // GetConnectionItem doesn't block.
                      lock (_CreatedConnectionItems)
                      {

                          item = GetConnectionItem(ref sb, ref requestedConnectionCode);
                          if (item != null)
                          {
                              item.StateOfUse = State.SelectForUse;
                              return item;
                          }
                      }

                  }
                  catch (System.Exception ex)
                  {
                      // A failure is logged and the loop goes on to the next try. One example is
                      // masterCp still being null when a new item is built.
                      sb.Append(requestedConnectionCode);
                      sb.Append(": ");
                      sb.Append("ERR ");
                      sb.Append(ex.Message);
                      sb.Append(ex.ToString());
                      sb.Append(System.Environment.NewLine);
                  }

                  System.Threading.Thread.Sleep(sleepingMs);
              }

          }
          catch (System.Exception exc)
          {

              sb.Append(requestedConnectionCode);
              sb.Append(": ");
              sb.Append("ERR_EXT ");
              sb.Append(exc.Message);
              sb.Append(exc.ToString());
              sb.Append(System.Environment.NewLine);

          }
          // Reached only when no try returned an item. The message carries the SC_SQL_CI_2065
          // prefix and the log gathered in sb.
          throw new System.Exception(string.Format("SC_SQL_CI_2065:{0}متاسفانه ارتباط با سرور اطلاعات برقرار نگرديد. لطفا روي اين پنجره راست کليک کنيد و گزينه ي کپي را انتخاب کنيد. سپس در متن ايميل، گزينه ي Paste را انتخاب و به آدرس support@helpdesk.example ارسال نماييد.{0}{1}", System.Environment.NewLine, sb.ToString()));

      }


       /// <summary>
       /// Walks codes upward from requestedConnectionCode. It returns the first free registered
       /// item, or creates one at the first unregistered code below max2050. Example: master 10301
       /// is StartUsing, so the code jumps to 2050; 2050 is Commited, so it moves to 2051; 2051
       /// isn't registered, so the loop breaks and a new item is created at 2051.
       /// </summary>
       private static ConnectionItem GetConnectionItem(ref System.Text.StringBuilder str, ref short requestedConnectionCode)
       {
           ConnectionItem item = null;
           if (str == null)
               str = new System.Text.StringBuilder();

           int max2050 = MaxCode2050;

           lock (_CreatedConnectionItems)
           {
               while (CodeIsMaster(requestedConnectionCode) || requestedConnectionCode < max2050)
               {
                   if (_CreatedConnectionItems.TryGetValue(requestedConnectionCode, out item) == false)
                      break;
                   // A null entry is dropped and the same code is checked again. That check finds
                   // no entry, so a fresh item is created there.
                   if (item == null)
                   {
                       _CreatedConnectionItems.Remove(requestedConnectionCode);
                   }
                   else
                   {

                       var state = item.StateOfUse;
                       if (state == State.Closed || state == State.None)
                       {
                           item.StateOfUse = State.SelectForUse;
                           return item;
                       }
                       else
                       {
                           str.Append (requestedConnectionCode);
                            str.Append (": ");
                            str.Append (item.StateOfUse.ToString ());
                            // An Error item is removed and closed without advancing the code, so
                            // the next pass finds the code empty and builds a replacement in its
                            // place. Removal comes first, so the code is reused even if Close
                            // throws.
                            if (state == State.Error)
                            {
                                str.Append(" - ");
                                str.Append(@"CLOSE PRO - RES: ");
                                try
                                {
                                    _CreatedConnectionItems.Remove(requestedConnectionCode);
                                    item.cmd.Connection.Close();
                                    item.StateOfUse = State.Closed;
                                    str.Append(@"CLOSED");
                                }
                                catch (System.Exception ex)
                                {
                                    str.Append(@"ERROR: ");
                                    str.Append(ex.Message);
                                }
                            }
                            else
                            {

                                // A busy master sends the scan into the pool range, and a busy
                                // pool item moves it to the next code. max2050 is at most 2150, so
                                // the short increment can't overflow.
                                if (CodeIsMaster(requestedConnectionCode))
                                    requestedConnectionCode = MinCode2050;
                                else
                                    requestedConnectionCode = (short)(requestedConnectionCode + 1);
                            }
                           str.Append (System.Environment.NewLine);
                       }

                   }

               }

               // The loop also ends when the code reaches max2050. This check then blocks
               // creation, and null is returned when every pool code is busy.
               if (CodeIsMaster(requestedConnectionCode) || requestedConnectionCode < max2050)
               {
                   item = new ConnectionItem(masterCp, requestedConnectionCode);
                   _CreatedConnectionItems.Add(requestedConnectionCode, item);
                   item.StateOfUse = State.SelectForUse;
                   return item;
               }
           }

           return null;
       }

       /// <summary>
       /// Lookup only: the item's state is left unchanged, and null is returned for an unknown
       /// code.
       /// </summary>
       public static ConnectionItem GetCreatedConnectionItem(short code)
       {
           ConnectionItem conn = null;

           try
           {
               lock (_CreatedConnectionItems)
               {
                   _CreatedConnectionItems.TryGetValue(code, out conn);
                   return conn;
               }



           }
           catch
           {
               return null;
           }
       }

       public static bool CodeIsMaster(short code)
       {
           return (code == masterConnectionCode || code == 10302);
       }

      public static bool CreateMasterConnection (ConnectionProperties cp)
      {
      // Rebuilds only when there is no master yet or cp differs under ConnectionProperties ==,
      // which ignores ConnectionTimeoutSec. Returns true when it rebuilt and false when the
      // existing master was kept.
      if (masterConnection == null || System.Object.Equals (masterCp, cp) == false)
      {

         masterCp = cp;
         masterConnection = new ConnectionItem (cp, masterConnectionCode);

         lock (_CreatedConnectionItems)
          {

              // Loads the config and starts its refresh timer before the pool is used.
              CNConfig.Instance();
            if (_CreatedConnectionItems.ContainsKey (masterConnectionCode))
               _CreatedConnectionItems.Remove (masterConnectionCode);
            _CreatedConnectionItems.Add (masterConnectionCode, masterConnection);
            return true;
         }
      }
      return false;
      }
   }

}
