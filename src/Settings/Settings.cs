/*
 * Stores a saved language index, starting at 0, and a default of 1.
 */
namespace Settings
{
    public class Settings
    {
        public int savedLanguage = 0;
        public int defaultLanguage = 1;
    }
}
