using System;
using System.IO;
using Xunit;

// Windows Forms and the per-user data folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privovik.Pos {
    /// <summary>
    /// A new folder for one test, which is also the user's data folder while the test runs.
    /// </summary>
    internal sealed class Scratch : IDisposable {
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "aldaro-" + Guid.NewGuid().ToString("N"));
        internal Scratch() {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }
        internal string File(string name) { return Path.Combine(Folder, name); }
        public void Dispose() {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.Delete(Folder, true);
        }
    }
}
