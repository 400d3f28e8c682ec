using AlneDex.CommonBusiness.Services.Contracts.Categories;
using Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace Example
{
    /// <summary>Fills the stand-in services with the sample reference data.</summary>
    public static class SampleData
    {
        public static void Load()
        {
            // AddRange appends, so a second Load would repeat every entry. GetById would still
            // take the first match, but ReferenceDataCurrentVersionNormCache.GetAll builds a
            // dictionary keyed by Code and would throw on the repeated version entries. DAF is
            // stored under version 2000, so a request naming version 2020 leaves it out, while a
            // request naming no version keeps it.
            CoreServiceClient.Store.AddRange(new RefDataDataContract[]
            {
                new ReferenceDataVersionDataContract { Code = "CategoryRefData_CPV", Norm = "CPV", Version = "2" },
                new ReferenceDataVersionDataContract { Code = "LocationRefData", Norm = "ISO", Version = "1" },
                new ReferenceDataVersionDataContract { Code = "IndustrialClassificationRefData", Norm = "NACE", Version = "2" },
                new ReferenceDataVersionDataContract { Code = "CommercialTermRefData", Norm = "INCOTERMS", Version = "2020" },
                new ReferenceDataVersionDataContract { Code = "LanguageRefData", Norm = "ISO639", Version = "1" },
                new CategoryTypeRefDataDataContract { Code = "UNSPSC", Description = Text("United Nations products and services", "Produits et services des Nations unies") },
                new CategoryTypeRefDataDataContract { Code = "CPV", Description = Text("Common procurement vocabulary", "Vocabulaire commun pour les marchés publics") },
                new CommercialTermRefDataDataContract { Code = "FOB", Norm = "INCOTERMS", Version = "2020", Description = Text("Free on board", "Franco à bord") },
                new CommercialTermRefDataDataContract { Code = "EXW", Norm = "INCOTERMS", Version = "2020", Description = Text("Ex works", "A l'usine") },
                new CommercialTermRefDataDataContract { Code = "DAF", Norm = "INCOTERMS", Version = "2000", Description = Text("Delivered at frontier", "Rendu frontière") },
                new CultureRefDataDataContract { Code = "en-GB" },
                new CultureRefDataDataContract { Code = "fr-BE" },
                new CurrencyRefDataDataContract { Code = "EUR", Description = Text("Euro", "Euro"), HtmlCode = Text("&euro;", "&#8364;"), IsActive = true },
                new CurrencyRefDataDataContract { Code = "PTE", Description = Text("Portuguese escudo", "Escudo portugais"), HtmlCode = Text("Esc", "Esc"), IsActive = false },
                new LanguageRefDataDataContract { Code = "fr", Norm = "ISO639", Version = "1", Description = Text("French", "Français") },
                new LanguageRefDataDataContract { Code = "en", Norm = "ISO639", Version = "1", Description = Text("English", "Anglais") },
                new TimeZoneRefDataDataContract { Code = "CET", Description = Text("Central European Time", "Heure normale d'Europe centrale"), IsActive = true },
                new TimeZoneRefDataDataContract { Code = "WET", Description = Text("Western European Time", "Heure normale d'Europe de l'Ouest"), IsActive = false },
            });
            // GetCurrentCategorizationCatalog answers 2 for "CPV" and gives no result for any
            // other norm. This matches the CategoryRefData_CPV entry of version 2 above, and the
            // tests expect 2.
            CategoriesServiceClient.CurrentCatalogVersions["CPV"] = 2;
        }

        /// <summary>
        /// The keys are "en" and "fr". GetValueFromCulture("fr-BE", false) misses "fr-BE", then
        /// splits at '-' and finds "fr". "de-AT" misses both "de-AT" and "de" and ends on "en", the
        /// default language code.
        /// </summary>
        private static MultiLanguageValue Text(string english, string french) => new MultiLanguageValue { { "en", english }, { "fr", french } };
    }
}
