/*
 * Resolves the current catalog version number for a meta model name and caches each service answer
 * with its fetch time. A cache entry younger than the TTL is returned directly; otherwise the
 * categories service is called and its answer is cached. When the service returns nothing usable,
 * the version is taken from the current-version norm cache and then from DefaultCatalogVersion,
 * and neither of those results is cached.
 */
namespace AlneDex.ReferenceData.Mvc.Client.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Configuration;
    using AlneDex.CommonBusiness.Services.Contracts.Categories;
    using System.Linq;
    using Fenlalio.CommonLibrary.SOA;
    using Fenlalio.ReferenceData.Services.Contracts;

    public static class CurrentCategorizationCatalogVersionResolver
    {
        public const int DefaultCatalogVersion = 1;

        /// <summary>
        /// Maps a meta model name to its version and the UTC time it was fetched; entries are
        /// overwritten but never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<int, DateTime>> _catalogVersionCache =
            new ConcurrentDictionary<string, Tuple<int, DateTime>>();

        /// <summary>
        /// Read once by the static initializer, so later changes to the setting are not seen.
        /// </summary>
        private static readonly TimeSpan _catalogVersionCacheTtl = ResolveCatalogVersionCacheTtl();

        /// <summary>
        /// A positive integer number of seconds is used as is, so "600" gives ten minutes. A
        /// missing, non-numeric, zero or negative value, or any exception while reading settings,
        /// gives 24 hours.
        /// </summary>
        private static TimeSpan ResolveCatalogVersionCacheTtl()
        {
            try
            {
                string raw = ConfigurationManager.AppSettings["CurrentCategorizationCatalogVersionResolver.CacheTtlSeconds"];
                if (!string.IsNullOrEmpty(raw))
                {
                    int seconds;
                    if (int.TryParse(raw, out seconds) && seconds > 0)
                    {
                        return TimeSpan.FromSeconds(seconds);
                    }
                }
            }
            catch
            {
            }
            return TimeSpan.FromHours(24);
        }

        public static string GetCurrentCatalogVersionAsString(IRequestCaller context, string metaModelUniqueName)
        {
            int version = GetCurrentCatalogVersion(context, metaModelUniqueName);
            return version.ToString();
        }

        public static int GetCurrentCatalogVersion(IRequestCaller context, string metaModelUniqueName)
        {
            if (string.IsNullOrEmpty(metaModelUniqueName))
            {
                return DefaultCatalogVersion;
            }

            Tuple<int, DateTime> cached;
            // With the default TTL, an entry fetched at 09:00 UTC is reused until just before
            // 09:00 UTC the following day.
            if (_catalogVersionCache.TryGetValue(metaModelUniqueName, out cached) &&
                (DateTime.UtcNow - cached.Item2) < _catalogVersionCacheTtl)
            {
                return cached.Item1;
            }

            using (var client = new CategoriesServiceClient())
            {
                var request = new GetCurrentCategorizationCatalogRequestMessage(context)
                {
                    MetaModelUniqueName = metaModelUniqueName
                };

                var response = client.GetCurrentCategorizationCatalog(request);
                if (response != null && response.QueryResult != null)
                {
                    int result = response.QueryResult.CatalogVersion.Value;
                    _catalogVersionCache[metaModelUniqueName] = Tuple.Create(result, DateTime.UtcNow);
                    return result;
                }
            }

            // This fallback runs when the service gives no query result: the current-version norm
            // entry under "CategoryRefData" with this norm supplies the version, converted from
            // its string form.
            var version = ReferenceDataCurrentVersionNormCache.Instance.GetAll()
                .Where(o => o.Key.StartsWith(CategoryRefDataCache.ReferenceDataName))
                .ToList().Find(o => o.Value != null && o.Value.Norm == metaModelUniqueName).Value;
            if (version != null && !string.IsNullOrEmpty(version.Version))
            {
                return Convert.ToInt32(version.Version);
            }

            return DefaultCatalogVersion;
        }
    }
}
