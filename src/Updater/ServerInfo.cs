/*
 * Holds the update server's base URL and four request paths. UpdateManager appends each path, plus
 * its query string, to serverUrl, so the paths are relative to it.
 */
namespace Updater
{
    public class ServerInfo
    {
        public string serverUrl;
        public string requireUpdate;
        public string requireInstaller;
        public string deleteInstaller;
        public string requireMD5;

        public ServerInfo(string serverUrl, string requireUpdate, string requireInstaller, string deleteInstaller, string requireMD5)
        {
            this.serverUrl = serverUrl;
            this.requireUpdate = requireUpdate;
            this.requireInstaller = requireInstaller;
            this.deleteInstaller = deleteInstaller;
            this.requireMD5 = requireMD5;
        }
    }
}
