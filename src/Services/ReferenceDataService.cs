/*
 * Supplies a currency's HTML code in a given culture by looking the currency up in the shared
 * currency cache.
 */
using Fenlalio.CommonLibrary.Services;
using AlneDex.ReferenceData.Mvc.Client.Helpers;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Mvc.Client.Services
{
    public class ReferenceDataService : Fenlalio.CommonLibrary.Services.ReferenceDataValuesServiceBase
    {
        protected override string GetCurrencyHtmlCodeInternal(string currencyCode, string cultureCode)
        {
            var currency = CurrencyRefDataCache.Instance.Get(currencyCode);
            if (currency == null)
            {
                // An unknown currency code gives an empty string rather than reading from a null
                // record.
                return string.Empty;
            }
            return currency.HtmlCode.GetValueFromCulture(cultureCode, false);
        }
    }
}
