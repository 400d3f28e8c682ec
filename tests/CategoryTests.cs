/*
 * xUnit tests that pin how the category caches and the current-catalog-version resolver behave
 * over a CPV sample with versions 1 and 2. They cover lookups by plain and composed
 * "code|version|norm" keys, roots, children, searches filtered by categorization rule, node levels
 * and rereading after ClearCache. Some tests change shared static state (catalog versions of the
 * categories service, the core store, the CacheFolder setting) and restore it in finally blocks.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using AlneDex.CommonBusiness.Services.Contracts.Categories;
using AlneDex.ReferenceData.Mvc.Client.Helpers;
using AlneDex.ReferenceData.Mvc.Client.Services;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Xunit;

namespace AlneDex.ReferenceData.Mvc.Client.Tests
{
    public class ChildCategoryRefDataCacheTests : RefDataTest
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own cache
        /// for the CPV norm.
        /// </summary>
        private readonly ChildCategoryRefDataCache cache = new ChildCategoryRefDataCache("CPV");

        [Theory]
        [InlineData("fr", "Fruits et légumes")]
        [InlineData("FR-be", "Fruits et légumes")]
        [InlineData("de-AT", "Fruit and vegetables")]
        public void Get_PicksTheDocumentOfTheUsersLanguage(string language, string description)
        {
            // The expectations require "FR-be" to reach the French text and "de-AT", which has no
            // German text, to end on the English one.
            UserContext.CurrentUserContext.CurrentLanguage = language;

            Assert.Equal(description, cache.Get("03100000", "2").Description.Value);
        }

        [Fact]
        public void Get_ComposedKeysOwnVersionWins()
        {
            // The version 1 inside the key overrides the version argument "2".
            var category = cache.Get("03000000|1|CPV", "2");

            Assert.Equal("Farm products", category.Description.Value);
            Assert.Equal("1", category.Version.Value);
            // 03110000 does not exist in version 1, so the composed key gives null rather than
            // falling back to version 2.
            Assert.Null(cache.Get("03110000|1|CPV", "2"));
        }

        [Fact]
        public void GetRoots_GivesTheVisibleRootsOfTheVersion()
        {
            Assert.Equal(new[] { "03000000", "30000000" }, cache.GetRoots("2").Select(o => o.Code.Value));
            // Version 1 has only the root 03000000; 30000000 exists only in version 2.
            Assert.Equal(new[] { "03000000" }, cache.GetRoots("1").Select(o => o.Code.Value));
        }

        [Fact]
        public void GetChildrenByParentCategory_GivesEveryChildOfAVisibleParent()
        {
            var children = cache.GetChildrenByParentCategory("03000000", "2").ToList();

            Assert.Equal(new[] { "03100000", "03200000" }, children.Select(o => o.Code.Value));
            Assert.All(children, o => Assert.Equal("03000000", o.ParentCategoryCode.Value));
            // A category without children gives an empty sequence, not null.
            Assert.Empty(cache.GetChildrenByParentCategory("03200000", "2"));
        }

        [Fact]
        public void SearchTreeNodes_GivesTheVisibleAncestorsOfEachMatch_PageByPage()
        {
            UserContext.CurrentUserContext.CurrentLanguage = "en";

            // Upper-case "FRUIT" still matches. The expected list repeats 03000000, so ancestors
            // are not de-duplicated across matches.
            Assert.Equal(new[] { "03100000", "03000000", "03000000" }, cache.SearchTreeNodes("FRUIT", CategorizationRulesDataContract.None, "2").Select(o => o.Code.Value));
            // A "_1" suffix asks for the first page, which holds the same three nodes; the page
            // "_2" is empty.
            Assert.Equal(3, cache.SearchTreeNodes("fruit_1", CategorizationRulesDataContract.None, "2").Count);
            Assert.Empty(cache.SearchTreeNodes("fruit_2", CategorizationRulesDataContract.None, "2"));
        }

        [Fact]
        public void SearchTreeNodesWithoutAncestors_GivesTheMatchesUpToMaxElements()
        {
            Assert.Equal(new[] { "03100000", "03110000" }, cache.SearchTreeNodesWithoutAncestors("fruit", "2", CategorizationRulesDataContract.None).Select(o => o.Code.Value));
            // A maxElements of 1 keeps only the first match, 03100000.
            Assert.Equal(new[] { "03100000" }, cache.SearchTreeNodesWithoutAncestors("fruit", "2", CategorizationRulesDataContract.None, 1, true).Select(o => o.Code.Value));
        }

        [Theory]
        [InlineData(CategorizationRulesDataContract.None, null, "03000000,03100000,03110000,30000000,30100000")]
        [InlineData(CategorizationRulesDataContract.QuickSearchInterests, null, "03000000,03100000,30000000,30100000")]
        [InlineData(CategorizationRulesDataContract.QuickSearchMainCategory, null, "03000000,03110000,30000000,30100000")]
        [InlineData(CategorizationRulesDataContract.CategorySelector, null, "03000000,03100000,03110000,30000000")]
        [InlineData(CategorizationRulesDataContract.None, 2, "03000000,03100000")]
        public void SearchCategory_FiltersByTheRule(CategorizationRulesDataContract rule, int? maxElements, string codes)
        {
            // The text "0" occurs in every code of version 2, so each row shows what its rule
            // removes. QuickSearchInterests drops 03110000, QuickSearchMainCategory drops 03100000
            // and CategorySelector drops 30100000. A maxElements of 2 keeps the first two codes.
            Assert.Equal(codes, string.Join(",", cache.SearchCategory("0", rule, "2", maxElements).Select(o => o.Code.Value)));
        }

        [Fact]
        public void SearchCategory_NoMatch_GivesNull()
        {
            // Unlike the children query, a search without a match gives null rather than an empty
            // list.
            Assert.Null(cache.SearchCategory("nothing", CategorizationRulesDataContract.None, "2", null));
        }

        [Fact]
        public void ClearCache_KeepsTheCatalogsReadable_AndRereadsChangedFiles()
        {
            cache.ClearCache();

            Assert.Equal("Fruits frais", cache.Get("03110000", "2").Description.Value);

            string cacheFolder = ConfigurationManager.AppSettings["CacheFolder"];
            // A fresh temporary folder, so the written catalog cannot meet the sample catalogs or
            // files from an earlier run.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            // The file name joins the norm TST, the version 1 asked for below and the language
            // code en.
            string file = Path.Combine(folder, "CategoryRefData", "TST_1_en.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            ConfigurationManager.AppSettings["CacheFolder"] = folder;
            try
            {
                File.WriteAllText(file, "<Categories><Category Code='01' Desc='Old' Not4Int='0' Not4MainCat='0' /></Categories>");
                // The cache is made while the file still says "Old", and only then is the file
                // rewritten. The assertion therefore passes only if ClearCache makes the cache
                // read the file again.
                var changed = new ChildCategoryRefDataCache("TST");
                File.WriteAllText(file, "<Categories><Category Code='01' Desc='New' Not4Int='0' Not4MainCat='0' /></Categories>");
                changed.ClearCache();

                Assert.Equal("New", changed.Get("01", "1").Description.Value);
            }
            finally
            {
                // Restores the setting and removes the folder even when an assertion fails, so
                // later tests read the sample catalogs.
                ConfigurationManager.AppSettings["CacheFolder"] = cacheFolder;
                Directory.Delete(folder, true);
            }
        }
    }

    public class CategoryRefDataCacheTests : RefDataTest
    {
        private static CategoryRefDataCache Cache => CategoryRefDataCache.Instance;

        [Fact]
        public void GetCategory_ReadsCodeVersionAndNormFromTheKey()
        {
            Assert.Equal("Farm products", Cache.GetCategory("03000000|1|CPV").Description.Value);
            Assert.Equal("Fruits frais", Cache.GetCategory("03110000|2|CPV").Description.Value);
            // A plain code without version and norm parts is refused with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Cache.GetCategory("03110000"));
        }

        [Fact]
        public void Get_ByCategoryType_EmptyTypeMeansTheUsersMainSystem()
        {
            // An empty category type falls back to the user's main categorization system; an
            // unknown type such as "NONE" gives null.
            Assert.Equal("Farm products", Cache.Get("03000000|1|CPV", "").Description.Value);
            Assert.Equal("Machines de bureau", Cache.Get("30000000|2|CPV", "CPV").Description.Value);
            Assert.Null(Cache.Get("30000000", "NONE"));
        }

        [Fact]
        public void Get_ByCodeVersionAndNorm()
        {
            Assert.Equal("Fruits frais", Cache.Get("03110000", "2", "CPV").Description.Value);
            // A null norm still finds the CPV entry.
            Assert.Equal("Farm products", Cache.Get("03000000", "1", null).Description.Value);
        }

        [Fact]
        public void TreeQueries_AskTheNormsCatalog()
        {
            Assert.Equal(new[] { "03000000", "30000000" }, Cache.GetRootsByCategoryType("CPV", "2").Select(o => o.Code.Value));
            Assert.Equal(new[] { "03000000" }, Cache.GetRootsByCategoryTypeOwner("CPV", "1").Select(o => o.Code.Value));
            Assert.Equal(new[] { "03110000" }, Cache.GetChildrenByParentCategory("03100000", "CPV", "2").Select(o => o.Code.Value));
            Assert.Equal(new[] { "03000000" }, Cache.SearchTreeNodes("légumes", "CPV", CategorizationRulesDataContract.None, "2").Select(o => o.Code.Value));
            Assert.Equal(new[] { "30100000" }, Cache.SearchTreeNodesWithoutAncestors("matériel", "CPV", "2", CategorizationRulesDataContract.None).Select(o => o.Code.Value));
            Assert.Equal(new[] { "30000000" }, CategoryRefDataCache.SearchCategory("machines", "CPV", CategorizationRulesDataContract.None, "2", null).Select(o => o.Code.Value));
            // Unlike Get, an empty category type here gives null instead of using the user's main
            // system.
            Assert.Null(CategoryRefDataCache.SearchCategory("machines", "", CategorizationRulesDataContract.None, "2", null));
        }

        [Fact]
        public void GetNodeLevelByCode_CountsTheHopsToTheRoot()
        {
            // The level is the number of parent hops: a root is 0, its child 1, a grandchild 2.
            Assert.Equal(0, Cache.GetNodeLevelByCode("03000000", "CPV", "2"));
            Assert.Equal(1, Cache.GetNodeLevelByCode("03100000", "CPV", "2"));
            Assert.Equal(2, Cache.GetNodeLevelByCode("03110000", "CPV", "2"));
        }

        [Fact]
        public void CurrentCatalogVersionForms_UseTheVersionOfTheCategoriesService()
        {
            // These forms take no version; they use the one the categories service gives, which is
            // 2 in the sample.
            Assert.Equal("Fruits frais", Cache.GetCurrentCatalogVersion("03110000", "").Description.Value);
            Assert.Equal(new[] { "03100000", "03000000" }, Cache.SearchTreeNodesCurrentCatalogVersion("frais", "CPV", CategorizationRulesDataContract.None).Select(o => o.Code.Value));
            Assert.Equal(new[] { "03110000" }, Cache.GetChildrenByParentCategoryCurrentCatalogVersion("03100000", "CPV").Select(o => o.Code.Value));
            Assert.Equal(new[] { "03110000" }, Cache.SearchTreeNodesWithoutAncestorsCurrentCatalogVersion("frais", "CPV", CategorizationRulesDataContract.None).Select(o => o.Code.Value));
            Assert.Equal(2, Cache.GetNodeLevelByCodeCurrentCatalogVersion("03110000", "CPV"));
        }
    }

    public class CurrentCategorizationCatalogVersionResolverTests : RefDataTest
    {
        [Fact]
        public void GivesTheServicesVersion_RememberedAfterItChanges()
        {
            Assert.Equal(2, CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(UserContext.CurrentUserContext, "CPV"));
            // The service now says 5, yet the resolver still answers "2", so it keeps an earlier
            // answer for the norm.
            CategoriesServiceClient.CurrentCatalogVersions["CPV"] = 5;
            try
            {
                Assert.Equal("2", CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(UserContext.CurrentUserContext, "CPV"));
            }
            finally
            {
                // Puts back the sample's value so later tests see version 2 in the service.
                CategoriesServiceClient.CurrentCatalogVersions["CPV"] = 2;
            }
        }

        [Fact]
        public void WithoutTheService_GivesTheCurrentVersionOfTheNorm_ElseOne()
        {
            // The categories service knows no UNSPSC version, so the resolver falls back to the
            // version stored in the core store under "CategoryRefData_UNSPSC".
            var unspsc = new ReferenceDataVersionDataContract { Code = "CategoryRefData_UNSPSC", Norm = "UNSPSC", Version = "7" };
            CoreServiceClient.Store.Add(unspsc);
            try
            {
                Assert.Equal(7, CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(UserContext.CurrentUserContext, "UNSPSC"));
            }
            finally
            {
                CoreServiceClient.Store.Remove(unspsc);
            }
            // With that entry removed the answer is 1, so the fallback value is not kept the way
            // the service's answer is; an empty norm also gives 1.
            Assert.Equal(1, CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(UserContext.CurrentUserContext, "UNSPSC"));
            Assert.Equal(1, CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(UserContext.CurrentUserContext, ""));
        }
    }
}
