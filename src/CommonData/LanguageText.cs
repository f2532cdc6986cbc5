/*
 * Reads the ID and text of each LanguageText row for one language from a password-protected Access
 * database, using the Jet OLE DB provider.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;

namespace CommonData
{
    public class LanguageText
    {
        public string ID { get; set; }
        public string Text { get; set; }

        public static List<LanguageText> GetAll(string mdbPath, string languageID, string password)
        {
            List<LanguageText> texts = new List<LanguageText>();
            // A missing database file yields an empty list rather than an error.
            if (!File.Exists(mdbPath)) return texts;

            using (OleDbConnection connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdbPath + ";Jet OLEDB:Database Password=" + password))
            {
                connection.Open();
                OleDbCommand command = new OleDbCommand("SELECT ID, Text FROM LanguageText WHERE LanguageID = ?", connection);
                // OLE DB binds ? placeholders by position. Convert.ToInt32 throws FormatException
                // for a non-numeric language ID and returns 0 for null.
                command.Parameters.AddWithValue("LanguageID", Convert.ToInt32(languageID));
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) texts.Add(new LanguageText { ID = reader[0].ToString(), Text = reader[1].ToString() });
                }
            }
            return texts;
        }
    }
}
