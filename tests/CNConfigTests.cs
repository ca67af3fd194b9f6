/*
 * Tests that CNConfig falls back to default settings and writes them back, clamps MaxCN when
 * reading the file, and rereads the file on its timer. Each test first calls TestState.Settings,
 * which writes or deletes the file and runs the timer handler, so the following Instance() reads
 * the file again.
 */
namespace StorageConnection.SQL.Tests
{
   public class CNConfigTests
   {
      [Xunit.Theory]
      [Xunit.InlineData(null)]
      [Xunit.InlineData("not xml")]
      public void MissingOrUnreadableFileGivesDefaultsAndSavesThem(string fileText)
      {
         TestState.Settings(fileText);
         CNConfig config = CNConfig.Instance();
         // The defaults are MaxCN 100, TryForGetCN 50 and MsSleepCN 300.
         Xunit.Assert.Equal((100, 50, 300), ((int)config.MaxCN, config.TryForGetCN, config.MsSleepCN));
         Xunit.Assert.Contains("<MaxCN>100</MaxCN>", System.IO.File.ReadAllText(CNConfig.FileForSave()));
      }

      /// <summary>
      /// A stored MaxCN of 3 reads as 5, and 500 reads as 100, while the other two values pass
      /// through unchanged.
      /// </summary>
      [Xunit.Theory]
      [Xunit.InlineData(20, 20)]
      [Xunit.InlineData(3, 5)]
      [Xunit.InlineData(500, 100)]
      public void SettingsAreReadFromTheFileWithMaxCNIn5To100(int stored, int read)
      {
         TestState.Settings(TestState.SettingsXml(stored, 7, 40));
         CNConfig config = CNConfig.Instance();
         Xunit.Assert.Equal((read, 7, 40), ((int)config.MaxCN, config.TryForGetCN, config.MsSleepCN));
      }

      [Xunit.Fact]
      public void TimerRereadsTheFileOnceItsIntervalHasPassed()
      {
         TestState.Settings(TestState.SettingsXml(20, 7, 40));
         Xunit.Assert.Equal(20, CNConfig.Instance().MaxCN);
         // The timer is a private static field, so it is reached by reflection.
         System.Timers.Timer timer = (System.Timers.Timer)typeof(CNConfig).GetField("_Timer", TestState.Hidden).GetValue(null);
         Xunit.Assert.True(timer.Enabled);

         System.IO.File.WriteAllText(CNConfig.FileForSave(), TestState.SettingsXml(30, 7, 40));
         // A shorter interval restarts the running timer's countdown instead of waiting ten minutes.
         timer.Interval = 50;
         // Polls at most 100 times, 20 ms apart, giving the timer about two seconds to fire.
         for (int i = 0; i < 100 && CNConfig.Instance().MaxCN != 30; i++)
            System.Threading.Thread.Sleep(20);
         Xunit.Assert.Equal(30, CNConfig.Instance().MaxCN);
      }
   }
}
