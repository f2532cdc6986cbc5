/*
 * Makes temporary folders under the system temp path. Create fills a launcher.sqlite in a new
 * folder from the launcher.sql schema plus the caller's insert statements.
 */
using System;
using System.IO;
using CommonData;
using Microsoft.Data.Sqlite;

namespace Launcher.Tests
{
    static class TestDatabase
    {
        public static string NewFolder()
        {
            // GetRandomFileName gives every call its own folder; nothing here deletes the folders.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Create(string inserts)
        {
            string folder = NewFolder();
            // A zero-byte file is written so launcher.sqlite exists before Database.Open.
            File.WriteAllBytes(Path.Combine(folder, "launcher.sqlite"), new byte[0]);
            using (SqliteConnection connection = Database.Open(folder))
            {
                SqliteCommand command = connection.CreateCommand();
                // The schema, read from the test output folder, and the inserts run as a single
                // command.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher.sql")) + inserts;
                command.ExecuteNonQuery();
            }
            return folder;
        }
    }
}
