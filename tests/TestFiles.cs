/*
 * Makes a new directory under the temp folder, named by a fresh GUID, so each call gets its own.
 */
using System;
using System.IO;

namespace Security.Tests
{
    static class TestFiles
    {
        public static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
