/*
 * Fills the in-memory services with sample reference data, registers a static-content helper and
 * sets the current user to the fr-BE culture with CPV as the main categorization system. It then
 * prints one answer from each reference-data cache. The setup steps run before any query, so the
 * stores, the locator and the user context already hold their values when the caches are first
 * asked.
 */
using System;
using System.Linq;
using AlneDex.ReferenceData.Mvc.Client.Helpers;
using AlneDex.ReferenceData.Mvc.Client.Services;
using Example;
using Fenlalio.CommonLibrary.AOP;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.StaticContent;

SampleData.Load();
// ServiceLocator.GetService casts the entry stored under the exact type, so the helper is
// registered as IStaticContentHelper; asking for a type that was never registered throws
// KeyNotFoundException.
ServiceLocator.Register<IStaticContentHelper>(new StaticContentHelper());
// Replaces the shared default context. MultiLanguageValue.CurrentValue reads its CurrentLanguage,
// and "fr-BE" is not a key in the sample texts, so lookups fall back to their "fr" entry.
UserContext.CurrentUserContext = new UserContext { CurrentLanguage = "fr-BE", MainCategorizationSystemCode = "CPV" };

Console.WriteLine("Category types: " + string.Join(", ", CategoryTypeRefDataCache.Instance.GetAllAsNodeList().Select(o => o.Value.Code.Value)));
Console.WriteLine("Category 03100000 in CPV 2: " + CategoryRefDataCache.Instance.Get("03100000", "2", "CPV").Description.Value);
Console.WriteLine("Roots of CPV 1: " + string.Join(", ", CategoryRefDataCache.Instance.GetRootsByCategoryType("CPV", "1").Select(o => o.Description.Value)));
Console.WriteLine("Current CPV catalog version: " + CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersion(UserContext.CurrentUserContext, "CPV"));
Console.WriteLine("Commercial term FOB: " + CommercialTermRefDataCache.Instance.Get("FOB").Version.Value);
Console.WriteLine("Cultures: " + string.Join(", ", CultureRefDataCache.Instance.GetAllAsNodeList().Select(o => o.Value.Code.Value).Order()));
Console.WriteLine("Currency EUR: " + CurrencyRefDataCache.Instance.GetFullInfo()["EUR"]);
Console.WriteLine("Currency HTML code of EUR: " + new ReferenceDataService().GetCurrencyHtmlCode("EUR", "fr-BE"));
Console.WriteLine("Language fr: " + LanguageRefDataCache.Instance.Get("fr").Norm.Value);
Console.WriteLine("Active time zones: " + string.Join(", ", TimeZoneRefDataCache.Instance.GetAllActiveAsNodeList().Select(o => o.Value.Description.CurrentValue)));
Console.WriteLine("Industrial classifications matching \"céréales\": " + string.Join(" > ", IndustrialClassificationRefDataCache.Instance.SearchTreeNodes("céréales").Select(o => o.Description.Value)));
Console.WriteLine("Countries: " + string.Join(", ", LocationRefDataCache.Instance.GetAllCountries().Select(o => o.Value.Description.Value)));
Console.WriteLine("Flag of BE: " + LocationRefDataCache.Instance.GetFlagUrl("BE"));
Console.WriteLine("Contract types of category 30000000: " + string.Join(", ", TypeContractCategoryBaseCacheManager.Instance.Get("30000000")));

/// <summary>Serves static files from the site's /static folder.</summary>
internal class StaticContentHelper : IStaticContentHelper
{
    /// <summary>
    /// Backslashes become slashes, so "flags\be.png" gives "/static/flags/be.png"; a null path
    /// throws.
    /// </summary>
    public string GetFileUrl(string relativePath) => "/static/" + relativePath.Replace('\\', '/');
}
