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
         Xunit.Assert.Equal((100, 50, 300), ((int)config.MaxCN, config.TryForGetCN, config.MsSleepCN));
         Xunit.Assert.Contains("<MaxCN>100</MaxCN>", System.IO.File.ReadAllText(CNConfig.FileForSave()));
      }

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
   }
}
