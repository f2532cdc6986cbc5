/*
 * Loads company and per-program launcher settings from the folder's SQLite database into public
 * fields. Load opens one connection and reads the Company table. It then queries Program once for
 * each of five codes, writing each result into that program's flag, DLL, name and logo fields. A
 * missing program row gives false and nulls.
 */
using CommonData;
using Microsoft.Data.Sqlite;

namespace Launcher.Data
{
    public class SQLiteData
    {
        public int ID;
        public string Name;
        public string Password;
        public string launcherName;
        /// <summary>
        /// These start as empty arrays so they stay non-null when the Company table has no rows.
        /// </summary>
        public byte[] CompanyLogo = new byte[0];
        public byte[] SplashImage = new byte[0];

        public bool AbilitationACP;
        public bool AbilitationMUF;
        public bool AbilitationMUC;
        public bool AbilitationREB;
        public bool AbilitationETICS;

        public string DllACP;
        public string DllMUF;
        public string DllMUC;
        public string DllREB;
        public string DllETICS;

        public string ACPName;
        public string MUFName;
        public string MUCName;
        public string REBName;
        public string ETICSName;

        public byte[] ACP_button_logo;
        public byte[] MUF_button_logo;
        public byte[] MUC_button_logo;
        public byte[] REB_button_logo;
        public byte[] ETICS_button_logo;

        /// <summary>
        /// All six queries share one connection, which is disposed at the end; Database.Open throws
        /// if the folder holds no SQLite file.
        /// </summary>
        public void Load(string folder)
        {
            using (SqliteConnection connection = Database.Open(folder))
            {
                LoadCompany(connection);
                LoadProgram(connection, "ACP", out AbilitationACP, out DllACP, out ACPName, out ACP_button_logo);
                LoadProgram(connection, "MUF", out AbilitationMUF, out DllMUF, out MUFName, out MUF_button_logo);
                LoadProgram(connection, "MUC", out AbilitationMUC, out DllMUC, out MUCName, out MUC_button_logo);
                LoadProgram(connection, "REB", out AbilitationREB, out DllREB, out REBName, out REB_button_logo);
                LoadProgram(connection, "ETICS", out AbilitationETICS, out DllETICS, out ETICSName, out ETICS_button_logo);
            }
        }

        void LoadCompany(SqliteConnection connection)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT ID, Name, Password, LauncherName, CompanyLogo, SplashImage FROM Company";
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                // Only the first Company row is read; an empty table leaves every company field
                // untouched.
                if (!reader.Read()) return;
                ID = reader.GetInt32(0);
                // The as-casts turn a NULL column, which is read as DBNull, into null instead of
                // throwing.
                Name = reader[1] as string;
                Password = reader[2] as string;
                launcherName = reader[3] as string;
                CompanyLogo = Blob(reader, 4);
                SplashImage = Blob(reader, 5);
            }
        }

        void LoadProgram(SqliteConnection connection, string code, out bool abilitation, out string dll, out string name, out byte[] logo)
        {
            // Out parameters must be assigned before any return, so the defaults are set before
            // the query can find nothing.
            abilitation = false;
            dll = name = null;
            logo = null;

            SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT Abilitation, Dll, Name, ButtonLogo FROM Program WHERE Code = $code";
            command.Parameters.AddWithValue("$code", code);
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read()) return;
                // Any non-zero integer counts as enabled; for example, 2 gives true and 0 gives
                // false.
                abilitation = reader.GetInt32(0) != 0;
                dll = reader[1] as string;
                name = reader[2] as string;
                logo = Blob(reader, 3);
            }
        }

        static byte[] Blob(SqliteDataReader reader, int column)
        {
            // A NULL or non-blob value becomes an empty array, so callers never get null from
            // here.
            return reader[column] as byte[] ?? new byte[0];
        }
    }
}
