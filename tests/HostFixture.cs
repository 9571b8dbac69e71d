using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test gets a fresh save folder and runs the program through the host's own scenes.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly GameHost Host = new GameHost();
        protected readonly string DataPath;

        protected HostTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        }

        protected string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands) output += Host.Execute(command);
            return output;
        }

        public void Dispose()
        {
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
