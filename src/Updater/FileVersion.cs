/*
 * Pairs a program name with its version string; UpdateManager sends these as name:version.
 */
namespace Updater
{
    public class FileVersion
    {
        public string name;
        public string version;

        public FileVersion(string name, string version)
        {
            this.name = name;
            this.version = version;
        }
    }
}
