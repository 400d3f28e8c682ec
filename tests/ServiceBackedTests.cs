using System.Linq;
using AlneDex.ReferenceData.Mvc.Client.Helpers;
using AlneDex.ReferenceData.Mvc.Client.Services;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Xunit;

namespace AlneDex.ReferenceData.Mvc.Client.Tests
{
    public class CategoryTypeRefDataCacheTests : RefDataTest
    {
        private static CategoryTypeRefDataCache Cache => CategoryTypeRefDataCache.Instance;

        [Fact]
        public void LoadsEveryType()
        {
            // Order() keeps the assertion independent of load order.
            Assert.Equal(new[] { "CPV", "UNSPSC" }, Cache.GetAllAsNodeList().Select(o => o.Value.Code.Value).Order());
            Assert.Equal("Code: UNSPSC", Cache.GetFullInfo()["UNSPSC"]);
        }

        [Fact]
        public void MissingType_IsAskedOfTheService_AndClearCacheReloads()
        {
            var etim = new CategoryTypeRefDataDataContract { Code = "ETIM", Description = new MultiLanguageValue { { "en", "ETIM" } } };
            // GetAll fills the cache before ETIM is added, so the entries already loaded do not
            // include it.
            Cache.GetAll();
            CoreServiceClient.Store.Add(etim);
            try
            {
                Assert.DoesNotContain("ETIM", Cache.GetAll().Keys);
                // Get of a key missing from the loaded set is expected to ask the service.
                Assert.Equal("ETIM", Cache.Get("ETIM").Code.Value);
                Cache.RemoveSingleEntry("ETIM");
                Assert.DoesNotContain("ETIM", Cache.GetAll().Keys);
                // Only ClearCache makes GetAll see the store's new content.
                Cache.ClearCache();
                Assert.Contains("ETIM", Cache.GetAll().Keys);
            }
            finally
            {
                // Removing ETIM and clearing again returns the shared cache to the sample set for
                // later tests.
                CoreServiceClient.Store.Remove(etim);
                Cache.ClearCache();
            }
        }
    }

    public class CommercialTermRefDataCacheTests : RefDataTest
    {
        private static CommercialTermRefDataCache Cache => CommercialTermRefDataCache.Instance;

        [Fact]
        public void Get_UsesTheCurrentVersionAndNorm()
        {
            // A bare code resolves under the current version 2020. DAF exists only under 2000, so
            // its bare lookup gives null.
            Assert.Equal("2020", Cache.Get("FOB").Version.Value);
            Assert.Null(Cache.Get("DAF"));
            Assert.Equal("Code: EXW, Version: 2020, Norm:INCOTERMS", Cache.GetFullInfo()["EXW|2020|INCOTERMS"]);
        }

        [Fact]
        public void Get_OtherVersion_IsFetchedFromTheService()
        {
            Assert.Equal("2000", Cache.Get("DAF", "2000", "INCOTERMS").Version.Value);
            Assert.Equal("DAF", Cache.Get("DAF|2000|INCOTERMS").Code.Value);
            Assert.Null(Cache.Get("FOB", "2000", "INCOTERMS"));
        }
    }

    public class CultureRefDataCacheTests : RefDataTest
    {
        [Fact]
        public void LoadsEveryCulture()
        {
            var cache = CultureRefDataCache.Instance;

            Assert.Equal("fr-BE", cache.Get("fr-BE").Code.Value);
            Assert.Equal(new[] { "en-GB", "fr-BE" }, cache.GetAllAsNodeList().Select(o => o.Value.Code.Value).Order());
            Assert.Equal("Code: en-GB", cache.GetFullInfo()["en-GB"]);
        }
    }

    public class CurrencyRefDataCacheTests : RefDataTest
    {
        private static CurrencyRefDataCache Cache => CurrencyRefDataCache.Instance;

        [Fact]
        public void Get_IgnoresVersionAndNorm()
        {
            // IsActive is nullable, which is why Value is read twice.
            Assert.False(Cache.Get("PTE").IsActive.Value.Value);
            // Assert.Same shows that version and norm are ignored and the same instance comes
            // back.
            Assert.Same(Cache.Get("EUR"), Cache.Get("EUR", "9", "ANY"));
        }

        [Fact]
        public void NodeLists_AllOrOnlyTheActive()
        {
            Assert.Equal(2, Cache.GetAllAsNodeList().Count);
            Assert.Equal(new[] { "Euro" }, Cache.GetAllActiveAsNodeList().Select(o => o.Value.Description.CurrentValue));
        }

        [Fact]
        public void GetFullInfo_IsInTheUsersLanguage()
        {
            Assert.Equal("Description: Escudo portugais", Cache.GetFullInfo()["PTE"]);
            // Changing the language mid-test changes the text, so GetFullInfo builds it from the
            // user's language when called.
            UserContext.CurrentUserContext.CurrentLanguage = "en";
            Assert.Equal("Description: Portuguese escudo", Cache.GetFullInfo()["PTE"]);
        }

        [Fact]
        public void ReferenceDataService_GivesTheHtmlCodeInTheCulture()
        {
            var service = new ReferenceDataService();

            // The code depends on the culture argument, not the user's language. An unknown
            // currency gives an empty string.
            Assert.Equal("&#8364;", service.GetCurrencyHtmlCode("EUR", "fr-BE"));
            Assert.Equal("&euro;", service.GetCurrencyHtmlCode("EUR", "en-GB"));
            Assert.Equal("", service.GetCurrencyHtmlCode("XXX", "en-GB"));
        }
    }

    public class LanguageRefDataCacheTests : RefDataTest
    {
        private static LanguageRefDataCache Cache => LanguageRefDataCache.Instance;

        [Fact]
        public void Get_FindsWhatWarmUpLoaded_UnderTheComposedKey()
        {
            // The bare code resolves to the entry stored under "fr|1|ISO639".
            Assert.Equal("ISO639", Cache.Get("fr").Norm.Value);
            Assert.Equal("en", Cache.Get("en", "1", "ISO639").Code.Value);
            Assert.Equal(new[] { "en|1|ISO639", "fr|1|ISO639" }, Cache.GetAll().Keys.Order());
            Assert.Equal(2, Cache.GetAllAsNodeList().Count);
            Assert.Equal("Code: fr, Version: 1, Norm:ISO639", Cache.GetFullInfo()["fr|1|ISO639"]);
        }
    }

    public class TimeZoneRefDataCacheTests : RefDataTest
    {
        [Fact]
        public void LoadsEveryTimeZone()
        {
            var cache = TimeZoneRefDataCache.Instance;

            // Time zones, like currencies, ignore version and norm.
            Assert.Same(cache.Get("CET"), cache.Get("CET", "1", "ANY"));
            Assert.Equal(2, cache.GetAllAsNodeList().Count);
            Assert.Equal(new[] { "Heure normale d'Europe centrale" }, cache.GetAllActiveAsNodeList().Select(o => o.Value.Description.CurrentValue));
            Assert.Equal("Description: Heure normale d'Europe de l'Ouest", cache.GetFullInfo()["WET"]);
        }
    }
}
