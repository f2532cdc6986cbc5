/*
 * Reads every row of the Language table, from the SQLite database found in a folder, into a list
 * of ID and code pairs.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace CommonData
{
    public class Language
    {
        public int ID { get; set; }
        public string Code { get; set; }

        public static List<Language> GetAll(string folder)
        {
            List<Language> languages = new List<Language>();
            // Each call opens and disposes its own connection through Database.Open, which throws
            // if the folder has no SQLite file.
            using (SqliteConnection connection = Database.Open(folder))
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT ID, Code FROM Language";
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) languages.Add(new Language { ID = reader.GetInt32(0), Code = reader.GetString(1) });
                }
            }
            return languages;
        }
    }
}
