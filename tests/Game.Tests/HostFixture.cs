/*
 * Gives every test a fresh temporary data folder, points GAME_DATA_PATH at it and starts the
 * program before the test body runs; Dispose deletes the folder. Parallel runs are turned off
 * because the environment variable is process-wide.
 */
using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test gets its own data folder and a freshly started program (the hangar loaded).</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string DataPath;
        protected readonly Shell Shell;

        protected HostTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "airships-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            Shell = Shell.Start();
        }

        /// <summary>
        /// Sends each line to the shell in order and returns only the reply to the last one; called
        /// with no lines, it returns the empty string.
        /// </summary>
        protected string Run(params string[] lines)
        {
            string last = "";
            foreach (var l in lines) last = Shell.Run(l);
            return last;
        }

        public void Dispose()
        {
            // An IOException during the delete is swallowed, so a folder that is still in use
            // stays behind and the test does not fail.
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
