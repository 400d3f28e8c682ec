// Stand-in for the categories service (AlneDex.CommonBusiness.Services.Contracts.Categories): its
// contracts, messages and client, answering from an in-memory store that the caller fills.
using System;
using System.Collections.Concurrent;
using Fenlalio.CommonLibrary.SOA;

namespace AlneDex.CommonBusiness.Services.Contracts.Categories
{
    public enum CategorizationRulesDataContract
    {
        None,
        QuickSearchInterests,
        QuickSearchMainCategory,
        CategorySelector
    }

    public class CategorizationCatalogDataContract
    {
        public string MetaModelUniqueName { get; set; }

        public int? CatalogVersion { get; set; }
    }

    public class GetCurrentCategorizationCatalogRequestMessage(IRequestCaller context) : RequestMessage(context)
    {
        public string MetaModelUniqueName { get; set; }
    }

    public class GetCurrentCategorizationCatalogResponseMessage : ResponseMessage<CategorizationCatalogDataContract>;

    public class CategoriesServiceClient : IDisposable
    {
        /// <summary>The current catalog version per norm.</summary>
        public static readonly ConcurrentDictionary<string, int> CurrentCatalogVersions = new ConcurrentDictionary<string, int>();

        /// <summary>The catalog version stored for the norm, or no result for an unknown norm.</summary>
        public GetCurrentCategorizationCatalogResponseMessage GetCurrentCategorizationCatalog(GetCurrentCategorizationCatalogRequestMessage request)
        {
            int version;
            return new GetCurrentCategorizationCatalogResponseMessage
            {
                QueryResult = CurrentCatalogVersions.TryGetValue(request.MetaModelUniqueName, out version)
                    ? new CategorizationCatalogDataContract { MetaModelUniqueName = request.MetaModelUniqueName, CatalogVersion = version }
                    : null
            };
        }

        public void Dispose()
        {
        }
    }
}
