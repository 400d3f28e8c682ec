/*
 * Tests the industrial classification cache against the sample data that the test setup loads. It
 * covers lookups by bare code, by a pipe-joined "code|version|norm" key and by separate arguments,
 * tree searches and root or child listings in the user's language, and reloads under concurrent
 * reads. Each test starts with the fr-BE user set by the base constructor, so descriptions are
 * French unless a test changes the language.
 */
using System.Linq;
using System.Threading.Tasks;
using AlneDex.ReferenceData.Mvc.Client.Helpers;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Xunit;

namespace AlneDex.ReferenceData.Mvc.Client.Tests
{
    public class IndustrialClassificationRefDataCacheTests : RefDataTest
    {
        private static IndustrialClassificationRefDataCache Cache => IndustrialClassificationRefDataCache.Instance;

        [Fact]
        public void Get_ByCurrentOrGivenVersion()
        {
            // A bare code is expected to resolve with no version or norm given.
            var cereals = Cache.Get("01.11");

            Assert.Equal("Culture de céréales", cereals.Description.Value);
            Assert.Equal("01.1", cereals.ParentCode.Value);
            Assert.Equal("NACE", cereals.ParentNorm.Value);
            Assert.Equal("01.1", Cache.Get("01.11|2|NACE").GroupCode.Value);
            Assert.Equal("10", Cache.Get("10.1", "2", "NACE").DivisionCode.Value);
            // An unknown code yields null rather than an exception.
            Assert.Null(Cache.Get("99"));
        }

        [Theory]
        [InlineData("fr-BE", "céréales", "Culture et production animale", "Cultures non permanentes")]
        [InlineData("en", "cereals", "Crop and animal production", "Growing of non-perennial crops")]
        public void Queries_ReadTheUsersLanguage(string language, string searchText, string rootDescription, string childDescription)
        {
            // The language is set after the base constructor has run, so the queries below are
            // expected to read the user context when they are called.
            UserContext.CurrentUserContext.CurrentLanguage = language;

            // SearchTreeNodes gives the match preceded by its ancestors, root first, while
            // SearchTreeNodesWithoutAncestors gives only the match.
            Assert.Equal(new[] { "01", "01.1", "01.11" }, Cache.SearchTreeNodes(searchText).Select(o => o.Code.Value));
            Assert.Equal(new[] { "01.11" }, Cache.SearchTreeNodesWithoutAncestors(searchText).Select(o => o.Code.Value));
            // The second root is read through Get so that the expected value holds in either
            // language.
            Assert.Equal(new[] { rootDescription, Cache.Get("10").Description.Value }, Cache.GetRoots().Select(o => o.Description.Value));
            Assert.Equal(new[] { childDescription }, Cache.GetChildrenByParent("01").Select(o => o.Description.Value));
            Assert.Empty(Cache.GetChildrenByParent("99"));
        }

        [Fact]
        public void SearchTreeNodes_PutsEachMatchAfterItsAncestors_LaterMatchesFirst()
        {
            // With "1", "10" appears twice: once as the ancestor ahead of "10.1" and again for a
            // further entry, so ancestors shared by several matches are not merged.
            Assert.Equal(new[] { "10", "10.1", "10" }, Cache.SearchTreeNodes("1").Select(o => o.Code.Value).Take(3));
        }

        [Fact]
        public void ClearCache_ReloadsTheFiles()
        {
            // One thread clears the cache 100 times while this thread keeps searching. Each search
            // must still find exactly one match, so a reader must never see an empty or half-built
            // cache.
            var reloads = Task.Run(() => { for (int i = 0; i < 100; i++) Cache.ClearCache(); });
            while (!reloads.IsCompleted)
            {
                Assert.Equal("01.11", Cache.SearchTreeNodesWithoutAncestors("céréales").Single().Code.Value);
            }
            reloads.Wait();

            // Once the reloads end, the data must equal what the files hold.
            Assert.Equal("Transformation de la viande", Cache.Get("10.1").Description.Value);
        }
    }
}
