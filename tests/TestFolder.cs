/*
 * Gives each test its own empty directory under the system temp path, named with a new GUID so
 * tests do not share one, and deletes it with everything inside on Dispose.
 */
using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A fresh folder under the temp path for one test, removed afterwards.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "suite_" + Guid.NewGuid().ToString("N"));

        public TestFolder() { Directory.CreateDirectory(Path); }

        public string File(string name, string content)
        {
            string path = System.IO.Path.Combine(Path, name);
            // Creating the parent first lets a name with subfolders, such as logs\app.log, be
            // written in one call.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            // Errors while deleting are swallowed, so a file still held open does not fail the
            // test during teardown.
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
