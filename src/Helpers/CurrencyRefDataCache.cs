/*
 * Caches currency reference data models in one process-wide instance, keyed by the plain currency
 * code. Construction and ClearCache both run WarmUp, which fetches the full currency list under
 * the default user context and adds each item under its code. AddInternal fetches a single
 * currency under the current user context. The three-part Get ignores version and norm. The
 * node-list methods turn the cached models into flat trees, either all currencies or only the
 * active ones.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using TreeModel = Fenlalio.CommonLibrary.MvcLib.TreeModel;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    /// <summary>
    /// Cache for CurrencyRefData
    /// </summary>
    public class CurrencyRefDataCache : Cache<string, CurrencyRefDataModel>
    {
        #region Constants
        
        /// <summary>
        /// Name of this reference data; this class itself never reads it.
        /// </summary>
        internal const string ReferenceDataName = "CurrencyRefData";
        
        #endregion
        
        #region Members
        
        /// <summary>
        /// Guards instance creation and WarmUp; the constructor's WarmUp call re-enters it on the
        /// same thread.
        /// </summary>
        private static object lockObject = new object();
        
        #endregion
        
        #region Singleton
        
        private static CurrencyRefDataCache _instance;
        
        public static CurrencyRefDataCache Instance
        {
            get
            {
                //double-checked locking for thread safety. Also better performance than locking whole method.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CurrencyRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion
        
        /// <summary>
        /// Private so all access goes through Instance; building the instance loads the full
        /// currency list.
        /// </summary>
        private CurrencyRefDataCache()
        {
            WarmUp();
        }
        
        /// <summary>
        /// Adds or updates specific data.
        /// </summary>
        /// <param name="key"></param>
        protected override CurrencyRefDataModel AddInternal(string key)
        {
            using(var serviceClient = new CoreServiceClient())
            {
                // Single fetches take the context from UserContext.CurrentUserContext, while
                // WarmUp uses Utils.GetDefaultUserContext.
                CurrencyRefDataGetByIdRequestMessage request = new CurrencyRefDataGetByIdRequestMessage(UserContext.CurrentUserContext);
                request.Code = key;
                
                var response = serviceClient.CurrencyRefDataGetById(request);
                // The model is built before the using block ends, so the client is disposed only
                // after the transform has finished.
                return CoreModelsAdapter.Transform((CurrencyRefDataModel)null, response.QueryResult);
            }
        }
        
        /// <summary>
        /// Method forces loading of entries.
        /// Always use this method instead of calling constructor (private so that blank constructor is not callable)
        /// </summary>
        public override void WarmUp()
        {
            // There is no emptiness check here, so each call fetches the whole list again and adds
            // every item once more.
            lock (lockObject)
            {
                CurrencyRefDataGetAllResponseMessage response = null;
                using(var serviceClient = new CoreServiceClient())
                {
                    CurrencyRefDataGetAllRequestMessage request = new CurrencyRefDataGetAllRequestMessage(Utils.GetDefaultUserContext());
                    response = serviceClient.CurrencyRefDataGetAll(request);
                }

                // A missing response, a missing result or a zero count leaves the cache as it was.
                if(response != null && response.QueryResult != null && response.QueryResult.Count > 0)
                {
                    foreach (CurrencyRefDataDataContract item in response.QueryResult.Items)
                    {
                        // Each item is transformed on its own and keyed by its code.
                        Add(item.Code, CoreModelsAdapter.Transform((CurrencyRefDataModel)null, item));
                    }
                }
            }
        }
        
        /// <summary>
        /// Method clears a cache and forces refresh of all entries.
        /// </summary>
        public override void ClearCache()
        {
            base.ClearCache();
            WarmUp();
        }
        
        public CurrencyRefDataModel Get(string code, string version, string norm)
        {
            // Version and norm play no part, so any values give the same entry as Get(code).
            return Get(code);
        }
        
        /// <summary>
        /// Returns full information for data of a cache for simplified debugging purposes.
        /// </summary>
        /// <returns></returns>
        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            ConcurrentDictionary<string, string> fullInfo = new ConcurrentDictionary<string, string>();
            ConcurrentDictionary<string, CurrencyRefDataModel> cachedItems = GetAll();
            
            foreach (var cachedItem in cachedItems.Keys)
            {
                // The language is read from the current user's context for each key, and each
                // description is shown in that language.
                string currentLanguage = UserContext.CurrentUserContext.GetLanguageCode();
                fullInfo.TryAdd(cachedItem, string.Format(@"Description: {0}", cachedItems[cachedItem].Description.GetValueFromCulture(currentLanguage, false)));
            }
            
            return fullInfo;
        }

        public override void RemoveSingleEntry(string key)
        {
            Remove(key);
        }

        /// <summary>
        /// Return a list of all currencies as TreeNodes
        /// </summary>
        /// <returns></returns>
        public TreeModel.NodeBase<CurrencyRefDataModelValueNode> GetAllAsNodeList()
        {
            // Builds one child node under a new root for each cached currency; an empty cache
            // yields a root with no children.
            var allCurrencie = GetAll().Values;
            
            TreeModel.NodeBase<CurrencyRefDataModelValueNode> currencyList = new TreeModel.NodeBase<CurrencyRefDataModelValueNode>();
            
            foreach (var currentItem in allCurrencie)
            {
                currencyList.AddChildNode(new CurrencyRefDataModelValueNode(currentItem));
            }
            
            return currencyList;            
        }

        /// <summary>
        /// Return a list of all active currencies as TreeNodes
        /// </summary>
        /// <returns></returns>
        public TreeModel.NodeBase<CurrencyRefDataModelValueNode> GetAllActiveAsNodeList()
        {
            // Keeps only currencies whose IsActive holds true; every cached currency must carry an
            // IsActive value for this filter to run.
            var allCurrencie = GetAll().Values.Where(currency => currency.IsActive.Value.Value).ToList<CurrencyRefDataModel>();

            TreeModel.NodeBase<CurrencyRefDataModelValueNode> currencyList = new TreeModel.NodeBase<CurrencyRefDataModelValueNode>();

            foreach (var currentItem in allCurrencie)
            {
                currencyList.AddChildNode(new CurrencyRefDataModelValueNode(currentItem));
            }

            return currencyList;
        }
    }
}
