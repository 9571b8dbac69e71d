/*
 * Tests how the save system handles the base and run save files under DataPath. Each test prepares
 * files or save entries, touches PersistentPlayerData.Instance or SaveManager, and then checks
 * both the in-memory data and what is on disk. The constructor resets static state, so the base
 * file is read again in every test.
 */
using System.IO;
using Host;
using Peglin.ClassSystem;
using Saving;
using ToolBox.Serialization;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SaveTests : HostTest
    {
        /// <summary>
        /// Assembly-qualified type names, with "+" marking a nested class, in the form the JSON
        /// entries use for their "type" field.
        /// </summary>
        private const string RunNoteType = "Tests.SaveTests+RunNote, Tests";
        private const string PersistentType = "Saving.PersistentSaveData, Game";

        private string BaseFile => Path.Combine(DataPath, "save_base.json");
        private string RunFile => Path.Combine(DataPath, "save_run.json");

        /// <summary>Run data kept in private fields, as the game's save entries keep theirs.</summary>
        private class RunNote : SaveObjectData
        {
            public const string KEY = "RunNote";

            [SerializeField] private string _text;
            [SerializeField] private int[] _counts;

            public override string Name => KEY;

            public RunNote(string text, int[] counts) : base(true, DataSerializer.SaveType.RUN)
            {
                _text = text;
                _counts = counts;
            }
        }

        public SaveTests()
        {
            // Each test starts as a new start of the program would.
            StaticState.Restore();
        }

        [Fact]
        public void CorruptedBaseFileIsBackedUpFlaggedAndReplacedByDefaults()
        {
            File.WriteAllText(BaseFile, "{ not json");

            // Reading Instance is the only step between writing the file and the asserts, so its
            // first access must load the base file.
            PersistentPlayerData data = PersistentPlayerData.Instance;

            Assert.True(SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted);
            Assert.Equal("{ not json", File.ReadAllText(BaseFile + ".bak"));
            // The fallback defaults hold four classes, each at level -1.
            Assert.All(data.CruciballLevels.Values, level => Assert.Equal(-1, level));
            Assert.Equal(4, data.CruciballLevels.Count);
            Assert.True(data.AchievementsLoaded);
            Assert.True(DataSerializer.HasKey(PersistentPlayerData.SAVE_KEY, DataSerializer.SaveType.BASE));
        }

        [Fact]
        public void OlderBaseFileMigratesItsRunDataOut()
        {
            // An entry file at version "1.0" that holds a RunNote, which is RUN-type data, inside
            // the base file next to the persistent player entry.
            File.WriteAllText(BaseFile, "{ \"version\": \"1.0\", \"entries\": {"
                + "\"RunNote\": { \"type\": \"" + RunNoteType + "\", \"fields\": { \"_deleteOnLose\": true, \"_text\": \"old run\" } },"
                + "\"PersistentPlayerSaveData\": { \"type\": \"" + PersistentType + "\", \"fields\": { \"_deleteOnLose\": false, \"_cruciballLevels\": [3, -1, -1, -1] } } } }");

            PersistentPlayerData data = PersistentPlayerData.Instance;

            Assert.False(DataSerializer.HasKey(RunNote.KEY, DataSerializer.SaveType.BASE));
            // The first array value, 3, belongs to the class with value 0. The three -1 values
            // fill the other classes.
            Assert.Equal(3, data.CruciballLevels[(Class)0]);
            Assert.Contains("\"1.1\"", File.ReadAllText(BaseFile));
            Assert.DoesNotContain("old run", File.ReadAllText(BaseFile));
            Assert.False(SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted);
        }

        [Fact]
        public void RequestDeleteClearsTheRunSaveButKeepsTheBaseSave()
        {
            // The base save is written first, so the test can check that deleting the run save
            // leaves it on disk.
            PersistentPlayerData.Instance.SavePersistentData();
            new RunNote("floor 1", new int[0]).Save();
            // SaveRun writes the RunNote to the run file that RequestDelete must remove.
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
