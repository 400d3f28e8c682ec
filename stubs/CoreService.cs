// Stand-in for the reference-data service (Fenlalio.ReferenceData.Services.Contracts.Core): its data
// contracts, messages and client, answering from an in-memory store that the caller fills; and
// for the current-version cache (Fenlalio.ReferenceData.Services.Contracts), read from that store.
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace Fenlalio.ReferenceData.Services.Contracts.Core
{
    public class RefDataDataContract
    {
        public string Code { get; set; }

        public string Version { get; set; }

        public string Norm { get; set; }

        public MultiLanguageValue Description { get; set; }
    }

    public class CategoryTypeRefDataDataContract : RefDataDataContract;

    public class CommercialTermRefDataDataContract : RefDataDataContract;

    public class CultureRefDataDataContract : RefDataDataContract;

    public class LanguageRefDataDataContract : RefDataDataContract;

    public class CurrencyRefDataDataContract : RefDataDataContract
    {
        public MultiLanguageValue HtmlCode { get; set; }

        public bool IsActive { get; set; }
    }

    public class TimeZoneRefDataDataContract : RefDataDataContract
    {
        public bool IsActive { get; set; }
    }

    public class CategoryTypeRefDataGetAllRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class CategoryTypeRefDataGetByIdRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class CommercialTermRefDataGetAllVersionedRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class CommercialTermRefDataGetByIdRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class CultureRefDataGetAllRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class CultureRefDataGetByIdRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class CurrencyRefDataGetAllRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class CurrencyRefDataGetByIdRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class LanguageRefDataGetAllRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class LanguageRefDataGetByIdRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class TimeZoneRefDataGetAllRequestMessage(IRequestCaller context) : RequestMessage(context);
    public class TimeZoneRefDataGetByIdRequestMessage(IRequestCaller context) : RequestMessage(context);

    public class CategoryTypeRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<CategoryTypeRefDataDataContract>>;
    public class CategoryTypeRefDataGetByIdResponseMessage : ResponseMessage<CategoryTypeRefDataDataContract>;
    public class CommercialTermRefDataGetAllVersionedResponseMessage : ResponseMessage<CustomListDataContract<CommercialTermRefDataDataContract>>;
    public class CommercialTermRefDataGetByIdResponseMessage : ResponseMessage<CommercialTermRefDataDataContract>;
    public class CultureRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<CultureRefDataDataContract>>;
    public class CultureRefDataGetByIdResponseMessage : ResponseMessage<CultureRefDataDataContract>;
    public class CurrencyRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<CurrencyRefDataDataContract>>;
    public class CurrencyRefDataGetByIdResponseMessage : ResponseMessage<CurrencyRefDataDataContract>;
    public class LanguageRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<LanguageRefDataDataContract>>;
    public class LanguageRefDataGetByIdResponseMessage : ResponseMessage<LanguageRefDataDataContract>;
    public class TimeZoneRefDataGetAllResponseMessage : ResponseMessage<CustomListDataContract<TimeZoneRefDataDataContract>>;
    public class TimeZoneRefDataGetByIdResponseMessage : ResponseMessage<TimeZoneRefDataDataContract>;

    /// <summary>
    /// Answers from Store: a GetAll call gives the stored items of its type, of the requested
    /// version and norm where the request names them; a GetById call the one of those whose code
    /// matches, or no result.
    /// </summary>
    public class CoreServiceClient : IDisposable
    {
        public static readonly List<RefDataDataContract> Store = new List<RefDataDataContract>();

        public CategoryTypeRefDataGetAllResponseMessage CategoryTypeRefDataGetAll(CategoryTypeRefDataGetAllRequestMessage request) => GetAll<CategoryTypeRefDataGetAllResponseMessage, CategoryTypeRefDataDataContract>(request);

        public CategoryTypeRefDataGetByIdResponseMessage CategoryTypeRefDataGetById(CategoryTypeRefDataGetByIdRequestMessage request) => GetById<CategoryTypeRefDataGetByIdResponseMessage, CategoryTypeRefDataDataContract>(request);

        public CommercialTermRefDataGetAllVersionedResponseMessage CommercialTermRefDataGetAllVersioned(CommercialTermRefDataGetAllVersionedRequestMessage request) => GetAll<CommercialTermRefDataGetAllVersionedResponseMessage, CommercialTermRefDataDataContract>(request);

        public CommercialTermRefDataGetByIdResponseMessage CommercialTermRefDataGetById(CommercialTermRefDataGetByIdRequestMessage request) => GetById<CommercialTermRefDataGetByIdResponseMessage, CommercialTermRefDataDataContract>(request);

        public CultureRefDataGetAllResponseMessage CultureRefDataGetAll(CultureRefDataGetAllRequestMessage request) => GetAll<CultureRefDataGetAllResponseMessage, CultureRefDataDataContract>(request);

        public CultureRefDataGetByIdResponseMessage CultureRefDataGetById(CultureRefDataGetByIdRequestMessage request) => GetById<CultureRefDataGetByIdResponseMessage, CultureRefDataDataContract>(request);

        public CurrencyRefDataGetAllResponseMessage CurrencyRefDataGetAll(CurrencyRefDataGetAllRequestMessage request) => GetAll<CurrencyRefDataGetAllResponseMessage, CurrencyRefDataDataContract>(request);

        public CurrencyRefDataGetByIdResponseMessage CurrencyRefDataGetById(CurrencyRefDataGetByIdRequestMessage request) => GetById<CurrencyRefDataGetByIdResponseMessage, CurrencyRefDataDataContract>(request);

        public LanguageRefDataGetAllResponseMessage LanguageRefDataGetAll(LanguageRefDataGetAllRequestMessage request) => GetAll<LanguageRefDataGetAllResponseMessage, LanguageRefDataDataContract>(request);

        public LanguageRefDataGetByIdResponseMessage LanguageRefDataGetById(LanguageRefDataGetByIdRequestMessage request) => GetById<LanguageRefDataGetByIdResponseMessage, LanguageRefDataDataContract>(request);

        public TimeZoneRefDataGetAllResponseMessage TimeZoneRefDataGetAll(TimeZoneRefDataGetAllRequestMessage request) => GetAll<TimeZoneRefDataGetAllResponseMessage, TimeZoneRefDataDataContract>(request);

        public TimeZoneRefDataGetByIdResponseMessage TimeZoneRefDataGetById(TimeZoneRefDataGetByIdRequestMessage request) => GetById<TimeZoneRefDataGetByIdResponseMessage, TimeZoneRefDataDataContract>(request);

        public void Dispose()
        {
        }

        private static TResponse GetAll<TResponse, T>(RequestMessage request) where TResponse : ResponseMessage<CustomListDataContract<T>>, new() where T : RefDataDataContract
        {
            return new TResponse { QueryResult = new CustomListDataContract<T>(Query<T>(request)) };
        }

        private static TResponse GetById<TResponse, T>(RequestMessage request) where TResponse : ResponseMessage<T>, new() where T : RefDataDataContract
        {
            return new TResponse { QueryResult = Query<T>(request).FirstOrDefault(o => o.Code == request.Code) };
        }

        private static List<T> Query<T>(RequestMessage request) where T : RefDataDataContract
        {
            lock (Store)
            {
                return Store.OfType<T>().Where(o => Matches(request.Version, o.Version) && Matches(request.Norm, o.Norm)).ToList();
            }
        }

        private static bool Matches(string asked, string value) => string.IsNullOrEmpty(asked) || asked == value;
    }
}

namespace Fenlalio.ReferenceData.Services.Contracts
{
    /// <summary>The current Version and Norm of one reference data, whose name is the Code.</summary>
    public class ReferenceDataVersionDataContract : RefDataDataContract;

    /// <summary>
    /// The current version and norm per reference-data name, read from the service's store;
    /// categories have one entry per norm, under names that begin with "CategoryRefData".
    /// </summary>
    public class ReferenceDataCurrentVersionNormCache
    {
        public static ReferenceDataCurrentVersionNormCache Instance { get; } = new ReferenceDataCurrentVersionNormCache();

        public ReferenceDataVersionDataContract Get(string name) => GetAll().GetValueOrDefault(name);

        public Dictionary<string, ReferenceDataVersionDataContract> GetAll()
        {
            lock (CoreServiceClient.Store)
            {
                return CoreServiceClient.Store.OfType<ReferenceDataVersionDataContract>().ToDictionary(o => o.Code);
            }
        }
    }
}
