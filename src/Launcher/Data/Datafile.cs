/*
 * Holds only the path of a data file, as a public field.
 */
namespace Launcher.Data
{
    public class Datafile
    {
        public string Filepath;
    }
}
