/*
 * Opens the first file in a folder whose name contains "sqlite" as a SQLite connection, after
 * registering the e_sqlite3 provider once.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace CommonData
{
    public static class Database
    {
        static Database()
        {
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }

        public static SqliteConnection Open(string folder)
        {
            // This is a substring match on the file name; with several matches, the first one
            // listed wins.
            string file = Array.Find(Directory.GetFiles(folder), f => Path.GetFileName(f).Contains("sqlite"));
            if (file == null) throw new FileNotFoundException("No SQLite database in " + folder);

            SqliteConnection connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            return connection;
        }
    }
}
