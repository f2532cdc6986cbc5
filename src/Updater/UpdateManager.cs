/*
 * Checks a web server for an update and, if the user agrees, downloads, verifies and starts the
 * installer, then exits. Update sends company credentials and installed versions to requireUpdate.
 * A trimmed reply of "1" means an update, "0" means none, and anything else is shown as an error.
 * Install fetches the installer name, downloads it into zalvalorDirectory with MD5 checks and
 * retries, asks the server to delete its copy, and starts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Updater
{
    public class UpdateManager
    {
        public event EventHandler EndUpdating;

        ServerInfo serverInfo;
        int companyID;
        string companyName;
        string companyPassword;
        FileVersion[] programVersions;
        string[] datafileVersions;
        string executableDirectory;
        string zalvalorDirectory;
        int retryMax;

        public UpdateManager(ServerInfo serverInfo, int companyID, string companyName, string companyPassword, FileVersion[] programVersions, string[] datafileVersions, string executableDirectory, string zalvalorDirectory, int retryMax)
        {
            this.serverInfo = serverInfo;
            this.companyID = companyID;
            this.companyName = companyName;
            this.companyPassword = companyPassword;
            this.programVersions = programVersions;
            this.datafileVersions = datafileVersions;
            this.executableDirectory = executableDirectory;
            this.zalvalorDirectory = zalvalorDirectory;
            this.retryMax = retryMax;
        }

        public void Update(bool needResponse)
        {
            try
            {
                string answer = Request(serverInfo.requireUpdate + Query());
                if (answer == "1")
                {
                    if (MessageBox.Show("An update is available. Do you want to install it now?", "Update", MessageBoxButtons.YesNo) == DialogResult.Yes) Install();
                }
                else if (needResponse)
                {
                    if (answer == "0") MessageBox.Show("No update available.", "Update");
                    else MessageBox.Show(answer, "Update error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Network and installer failures are swallowed silently unless the caller asked
                // for a response.
                if (needResponse) MessageBox.Show(ex.Message, "Update error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // This is raised on every path that returns, including after errors and a declined
            // prompt.
            EndUpdating?.Invoke(this, EventArgs.Empty);
        }

        void Install()
        {
            string name = Request(serverInfo.requireInstaller + Query());
            string installer = Download(name);
            Request(serverInfo.deleteInstaller + "?file=" + Uri.EscapeDataString(name));
            // The installer receives this process ID and the quoted executable directory as
            // arguments.
            Process.Start(installer, Process.GetCurrentProcess().Id + " \"" + executableDirectory + "\"");
            EndUpdating?.Invoke(this, EventArgs.Empty);
            // The process exits without returning, so Update's own EndUpdating call is not
            // reached.
            Environment.Exit(0);
        }

        string Download(string name)
        {
            string path = Path.Combine(zalvalorDirectory, name);
            // retryMax counts retries, so a retryMax of 2 allows up to three download attempts.
            for (int attempt = 0; attempt <= retryMax; attempt++)
            {
                try
                {
                    using (WebClient client = new WebClient()) client.DownloadFile(serverInfo.serverUrl + name, path);
                    // A hash mismatch falls through to the next attempt; the server's hash is
                    // lower-cased to match MD5Of output.
                    if (MD5Of(path) == Request(serverInfo.requireMD5 + "?file=" + Uri.EscapeDataString(name)).ToLower()) return path;
                }
                catch (WebException)
                {
                }
            }
            // This is reached only after every attempt fails; the last partial or mismatched file
            // is removed.
            File.Delete(path);
            throw new Exception("The download of " + name + " failed.");
        }

        string Query()
        {
            // Null entries in either version array are skipped; programs become name:version pairs
            // joined by ';', for example A:1.0;B:2.1.
            return "?id=" + companyID + "&name=" + Uri.EscapeDataString(companyName) + "&password=" + Uri.EscapeDataString(companyPassword)
                + "&programs=" + Uri.EscapeDataString(string.Join(";", programVersions.Where(p => p != null).Select(p => p.name + ":" + p.version)))
                + "&datafiles=" + Uri.EscapeDataString(string.Join(";", datafileVersions.Where(d => d != null)));
        }

        string Request(string query)
        {
            using (WebClient client = new WebClient())
            {
                // Replies are trimmed so that a trailing newline does not break comparisons such
                // as "1".
                return client.DownloadString(serverInfo.serverUrl + query).Trim();
            }
        }

        static string MD5Of(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream file = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "").ToLower();
            }
        }
    }
}
