/*
 * Holds connection-pool tuning values (pool size cap, retry count, retry pause) read from an XML
 * file in the application config folder and shared through a lazily loaded static instance.
 * Instance() loads the file on first use. If the file is absent or can't be read, it builds a
 * default object and writes it back. A ten-minute timer then clears the cached instance and
 * disposes itself, so the next Instance() call rereads the file and starts a new timer, picking up
 * edits to the file while the program runs.
 */
namespace StorageConnection.SQL
{
   [System.Serializable]
   [System.Xml.Serialization.XmlRoot(ElementName = "CNConfig", IsNullable = false)]
   public class CNConfig
   {
      static CNConfig _Instance;
      private static System.Timers.Timer _Timer;
      /// <summary>
      /// Callers never get null back, because a failed load falls through to a new default object.
      /// Save swallows its own errors, so the timer is started even when the defaults can't be
      /// written.
      /// </summary>
      public static CNConfig Instance()
      {
         try
         {
            if (_Instance == null)
            {
               _Instance = CNConfig.Load();
               if (_Timer == null)
               {
                  _Timer = new System.Timers.Timer();
                  // 10 * 60000 ms = 600000 ms, so a loaded instance is kept for ten minutes.
                  _Timer.Interval = 10 * 60000;
                  _Timer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
                  _Timer.Start();
               }
            }
         }
         catch
         {
            _Instance = null;
         }

         if (_Instance == null)
         {
            _Instance = new CNConfig();
            try
            {
               _Instance.Save();
               if (_Timer == null)
               {
                  _Timer = new System.Timers.Timer();
                  _Timer.Interval = 10 * 60000;
                  _Timer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
                  _Timer.Start();
               }

            }
            catch
            { }
         }

         return _Instance;
      }

      /// <summary>
      /// Runs on a timer thread. Clearing both fields is what makes the next Instance() call reload
      /// and create a fresh timer; if the first attempt throws, the fallback still nulls both.
      /// </summary>
      static void _Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
      {
         try
         {
            lock (_Timer)
            {
               _Instance = null;
               _Timer.Stop();
               _Timer.Dispose();
               _Timer = null;
            }
         }
         catch
         {
            try
            {
               _Instance = null;
               try
               {
                  _Timer.Stop();
                  _Timer.Dispose();
               }
               catch
               { }
               _Timer = null;

            }
            catch
            { }
         }

      }

      /// <summary>
      /// Returns null when the file is missing or deserialization fails, which Instance() treats as
      /// the cue to write defaults.
      /// </summary>
      private static CNConfig Load()
      {
         try
         {
            if (System.IO.File.Exists(CNConfig.FileForSave()))
               return RA.IO.Helper.XMLHelper.DeserializeObject<CNConfig>(System.IO.File.ReadAllText(CNConfig.FileForSave(), System.Text.Encoding.ASCII));
         }
         catch
         { }
         return null;
      }

      static string _FileForSave = string.Empty;
      /// <summary>
      /// The path is computed once and cached. It is plain concatenation, so the config folder
      /// value has to end with a separator.
      /// </summary>
      public static string FileForSave()
      {
          if (string.IsNullOrEmpty(_FileForSave))
              _FileForSave = RA.IO.Helper.Application.ApplicationConfigFolder + "CnPropConfig.xml";

         return _FileForSave;

      }

      short maxCN = 100;
      public short MaxCN
      {
         get
         {
             // The stored value is kept as set and clamped only on read: 3 reads as 5, 250 reads
             // as 100.
             if (maxCN < 5)
                 return 5;
             return maxCN > 100 ? (short)100 : maxCN;
         }
         set
         {
            if (this.maxCN == value)
               return;

            this.maxCN = value;
         }
      }

      int tryForGetCN = 50;
      public int TryForGetCN
      {
         get
         {
            return this.tryForGetCN;
         }
         set
         {

            if (this.tryForGetCN == value)
               return;

            this.tryForGetCN = value;
         }
      }

      int msSleepCN = 300;

      public int MsSleepCN
      {
         get
         {
             return this.msSleepCN;
         }
         set
         {

             if (this.msSleepCN == value)
                 return;

             this.msSleepCN = value;
         }
      }
   
      private void Save()
      {
         try
         {
            System.IO.File.WriteAllText (CNConfig.FileForSave(),  RA.IO.Helper.XMLHelper.SerializeObject(this),System.Text.Encoding.UTF8);
         }
         catch
         { }
      }
   }
}
