/*
 * Tests the location cache on seven sample locations: BE with BE-BRU and BE-VLG, BE-VAN under
 * BE-VLG, PT, PT-11 and AT. The tests cover lookups, searches, country and root lists, child and
 * parent walks, flag URLs and concurrent reloads. Descriptions are French unless a test switches
 * language. Flag URLs come from the FlagFolder helper that the test setup registers, which serves
 * only two-letter file names.
 */
using System.Linq;
using System.Threading.Tasks;
using AlneDex.ReferenceData.Mvc.Client.Helpers;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Xunit;

namespace AlneDex.ReferenceData.Mvc.Client.Tests
{
    public class LocationRefDataCacheTests : RefDataTest
    {
        private static LocationRefDataCache Cache => LocationRefDataCache.Instance;

        /// <summary>
        /// Joining the codes with commas lets one string comparison check order, duplicates and
        /// omissions together.
        /// </summary>
        private static string Codes(System.Collections.Generic.IEnumerable<Fenlalio.ReferenceData.Mvc.Core.Models.LocationRefDataModel> locations) =>
            string.Join(",", locations.Select(o => o.Code.Value));

        [Fact]
        public void Get_BuildsTheLocationWithItsParents_InTheUsersLanguage()
        {
            var antwerp = Cache.Get("BE-VAN");

            Assert.Equal("Anvers", antwerp.Description.Value);
            Assert.Equal("fr", antwerp.DefaultLanguage.Value);
            Assert.Equal("BE-VLG", antwerp.ParentLocationCode.Value);
            // Parents are expected to be filled two levels up: BE-VAN to BE-VLG to BE.
            Assert.Equal("Belgique", antwerp.ParentLocation.Value.ParentLocation.Value.Description.Value);
            Assert.Equal("32", Cache.Get("BE|1|ISO").CallingCode.Value);
            // Countries are level one, so BE-VAN, two steps below BE, is level 3.
            Assert.Equal(3, Cache.Get("BE-VAN", "1", "ISO").Level.Value);
            Assert.Null(Cache.Get("XX"));
        }

        [Fact]
        public void Get_WithDefaultLanguage_SetsItOnTheModel()
        {
            // With two arguments the second is a default language, not a version as in the
            // three-argument overload.
            Assert.Equal("de", Cache.Get("AT", "de").DefaultLanguage.Value);
        }

        [Theory]
        [InlineData("fr-BE", "anv")]
        [InlineData("en", "antw")]
        public void Searches_ReadTheUsersLanguage(string language, string searchText)
        {
            UserContext.CurrentUserContext.CurrentLanguage = language;

            Assert.Equal("BE-VAN", Codes(Cache.SearchTreeNodes(searchText)));
            Assert.Equal("BE-VAN", Codes(Cache.SearchTreeNodesInParent("BE", searchText)));
            Assert.Equal("BE-VAN", Codes(Cache.SearchTreeNodesWithoutAncestors(searchText)));
        }

        [Fact]
        public void SearchTreeNodes_KeepsChildlessMatches_LastMatchFirst()
        {
            Assert.Equal("PT-11,BE-BRU", Codes(Cache.SearchTreeNodes("b")));
            // The second argument keeps only the matches within PT.
            Assert.Equal("PT-11", Codes(Cache.SearchTreeNodes("b", "PT")));
            Assert.Equal("BE-BRU", Codes(Cache.SearchTreeNodesInParent("BE", "b")));
            Assert.Equal("BE,BE-BRU,PT-11", Codes(Cache.SearchTreeNodesWithoutAncestors("b")));
        }

        [Fact]
        public void GetAllCountries_GivesLevelOneSortedByDescription()
        {
            // The countries are sorted by French description, so Autriche comes first even though
            // AT is the last root.
            Assert.Equal(new[] { "Autriche", "Belgique", "Portugal" }, Cache.GetAllCountries().Select(o => o.Value.Description.Value));
        }

        [Fact]
        public void GetLocationRoots_AnEmptyFirstCodeMeansAll()
        {
            // An empty first code returns every root in its stored order. Otherwise only the
            // listed codes that are roots are kept, so BE-BRU drops out.
            Assert.Equal("BE,PT,AT", Codes(Cache.GetLocationRoots(new[] { "" })));
            Assert.Equal("PT", Codes(Cache.GetLocationRoots(new[] { "PT", "BE-BRU" })));
        }

        [Fact]
        public void Children_DirectlyAndDepthFirst()
        {
            Assert.Equal("BE-BRU,BE-VLG", Codes(Cache.GetChildrenByParentLocation("BE")));
            Assert.Equal(2, Cache.GetNumberOfChildrenByParentLocation("BE"));
            // An unknown parent counts as zero children.
            Assert.Equal(0, Cache.GetNumberOfChildrenByParentLocation("XX"));
            // The direct children of BE come first, and BE-VAN, under BE-VLG, comes after them.
            Assert.Equal("BE-BRU,BE-VLG,BE-VAN", Codes(Cache.GetChildrenByParentLocationRecursively("BE")));
        }

        [Fact]
        public void GetParentLocationRecursively_GivesTheNearestFirst()
        {
            Assert.Equal("BE-VLG,BE", Codes(Cache.GetParentLocationRecursively("BE-VAN")));
        }

        [Fact]
        public void GetAllAsNodeList_GivesEveryLocationFlat()
        {
            Assert.Equal(7, Cache.GetAllAsNodeList().Count);
        }

        [Fact]
        public void GetFlagUrl_AsksTheRegisteredHelper_EmptyWhenItRefuses()
        {
            // The cache asks the registered helper for the flag file of the lower-cased code.
            // "BEL" makes FlagFolder throw, and the cache is expected to turn that into an empty
            // string.
            Assert.Equal("<img src='/static/images/countryflags/be.png'/>", Cache.GetFlagUrl("BE"));
            Assert.Equal("", Cache.GetFlagUrl("BEL"));
        }

        [Fact]
        public void ClearCache_ReloadsTheFiles()
        {
            // This repeats the concurrent reload check: searches made during the clears must
            // always find BE-VAN.
            var reloads = Task.Run(() => { for (int i = 0; i < 100; i++) Cache.ClearCache(); });
            while (!reloads.IsCompleted)
            {
                Assert.Equal("BE-VAN", Cache.SearchTreeNodesWithoutAncestors("anvers").Single().Code.Value);
            }
            reloads.Wait();

            Assert.Equal("Bruxelles", Cache.Get("BE-BRU").Description.Value);
        }
    }
}
