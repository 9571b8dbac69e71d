using System.IO;
using System.Reflection;
using Battle;
using Peglin.ClassSystem;
using Saving;
using ToolBox.Serialization;
using Xunit;

namespace Tests
{
    public class SaveTests : HostTest
    {
        private const string PlayerStatsType = "Battle.PlayerHealthController+PlayerStatsSaveData, Game";
        private const string PersistentType = "Saving.PersistentSaveData, Game";

        private string BaseFile => Path.Combine(DataPath, "save_base.json");
        private string RunFile => Path.Combine(DataPath, "save_run.json");

        public SaveTests()
        {
            // The cross-run data is made once per program; each test starts a fresh one.
            typeof(PersistentPlayerData).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void SavedDataIsWrittenAndLoadsBackAsItsSubclass()
        {
            new PlayerHealthController.PlayerStatsSaveData(37f, 80f).Save();
            SaveManager.SaveRun();
            Assert.Contains("PlayerStatsSaveData", File.ReadAllText(RunFile));

            SaveManager.RequestLoad();
            var loaded = DataSerializer.Load<SaveObjectData>(PlayerHealthController.PlayerStatsSaveData.KEY, DataSerializer.SaveType.RUN);

            var stats = Assert.IsType<PlayerHealthController.PlayerStatsSaveData>(loaded);
            Assert.Equal(37f, stats.PlayerHealth);
            Assert.Equal(80f, stats.PlayerMaxHealth);
            Assert.True(stats.DeleteOnLose);
        }

        [Fact]
        public void CorruptedBaseFileIsBackedUpFlaggedAndReplacedByDefaults()
        {
            File.WriteAllText(BaseFile, "{ not json");

            PersistentPlayerData data = PersistentPlayerData.Instance;

            Assert.True(SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted);
            Assert.Equal("{ not json", File.ReadAllText(BaseFile + ".bak"));
            Assert.All(data.CruciballLevels.Values, level => Assert.Equal(-1, level));
            Assert.Equal(4, data.CruciballLevels.Count);
            Assert.True(data.AchievementsLoaded);
            Assert.True(DataSerializer.HasKey(PersistentPlayerData.SAVE_KEY, DataSerializer.SaveType.BASE));
        }

        [Fact]
        public void OlderBaseFileMigratesItsRunDataOut()
        {
            File.WriteAllText(BaseFile, "{ \"version\": \"1.0\", \"entries\": {"
                + "\"PlayerHealthController\": { \"type\": \"" + PlayerStatsType + "\", \"fields\": { \"_deleteOnLose\": true, \"_playerHealth\": 12, \"_playerMaxHealth\": 50 } },"
                + "\"PersistentPlayerSaveData\": { \"type\": \"" + PersistentType + "\", \"fields\": { \"_deleteOnLose\": false, \"_cruciballLevels\": [3, -1, -1, -1] } } } }");

            PersistentPlayerData data = PersistentPlayerData.Instance;

            Assert.False(DataSerializer.HasKey(PlayerHealthController.PlayerStatsSaveData.KEY, DataSerializer.SaveType.BASE));
            Assert.Equal(3, data.CruciballLevels[Class.Peglin]);
            Assert.Contains("\"1.1\"", File.ReadAllText(BaseFile));
            Assert.DoesNotContain("PlayerStatsSaveData", File.ReadAllText(BaseFile));
            Assert.False(SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted);
        }

        [Fact]
        public void RequestDeleteClearsTheRunSaveButKeepsTheBaseSave()
        {
            PersistentPlayerData.Instance.SavePersistentData();
            new PlayerHealthController.PlayerStatsSaveData(10f, 20f).Save();
            SaveManager.SaveRun();
            Assert.True(SaveManager.Instance.HasRunSaveData());

            SaveManager.RequestDelete();

            Assert.False(SaveManager.Instance.HasRunSaveData());
            Assert.False(File.Exists(RunFile));
            Assert.True(DataSerializer.HasKey(PersistentPlayerData.SAVE_KEY, DataSerializer.SaveType.BASE));
            Assert.Contains(PersistentPlayerData.SAVE_KEY, File.ReadAllText(BaseFile));
        }
    }
}
