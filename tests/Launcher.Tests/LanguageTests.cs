/*
 * Checks that Language.GetAll returns both rows of the Language table in a test database, in the
 * expected order.
 */
using System.Linq;
using CommonData;
using Xunit;

namespace Launcher.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void GetAllReadsTheLanguagesOfTheLauncherDatabase()
        {
            string folder = TestDatabase.Create("INSERT INTO Language VALUES (1, 'IT'), (2, 'EN');");

            Assert.Equal(new[] { "1 IT", "2 EN" }, Language.GetAll(folder).Select(l => l.ID + " " + l.Code));
        }
    }
}
