/*
 * Caches culture reference data models in one process-wide instance, keyed by the plain culture
 * code. Construction runs WarmUp, which loads every culture from CoreServiceClient under the
 * default user context. AddInternal fetches a single culture by code under the current user
 * context. GetAllAsNodeList turns the cached models into a flat tree for callers that need nodes.
 * A single static lock guards instance creation and loading.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using TreeModel = Fenlalio.CommonLibrary.MvcLib.TreeModel;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    /// <summary>
    /// Cache for CultureRefData
    /// </summary>
    public class CultureRefDataCache : Cache<string, CultureRefDataModel>
    {   
        
        #region Constants
        
        /// <summary>
        /// Name of this reference data; this class itself never reads it.
        /// </summary>
        internal const string ReferenceDataName = "CultureRefData";
        
        #endregion
        
        #region Members
        
        /// <summary>
        /// Guards both instance creation and WarmUp; the constructor's WarmUp call re-enters it on
        /// the thread that already holds it from Instance.
        /// </summary>
        private static object lockObject = new object();
        
        #endregion
        
        #region Singleton
        
        private static CultureRefDataCache _instance;
        
        public static CultureRefDataCache Instance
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
                            _instance = new CultureRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion
        
        /// <summary>
        /// Private so every caller shares the Instance, which is filled the moment it is built.
        /// </summary>
        private CultureRefDataCache()
        {
            WarmUp();
        }
        
        /// <summary>
        /// Adds or updates specific data.
        /// </summary>
        /// <param name="key"></param>
        protected override CultureRefDataModel AddInternal(string key)
        {
            CultureRefDataModel culture = null;
            using(var serviceClient = new CoreServiceClient())
            {
                CultureRefDataGetByIdRequestMessage request = new CultureRefDataGetByIdRequestMessage(Utils.GetCurrentUserContext());
                // Cultures have no compound key, so the cache key is sent as the code unchanged.
                request.Code = key;
                
                var response = serviceClient.CultureRefDataGetById(request);
                culture = CoreModelsAdapter.Transform(culture, response.QueryResult);
            }
            
            return culture;
        }
        
        /// <summary>
        /// Method forces loading of entries.
        /// Always use this method instead of calling constructor (private so that blank constructor is not callable)
        /// </summary>
        public override void WarmUp()
        {
            lock (lockObject)
            {
                // Loads only into an empty cache, so calling WarmUp again is a no-op until
                // ClearCache empties it.
                if (GetAll().Count == 0)
                {
                    TreeModel.NodeBase<CultureRefDataModelValueNode> cultureList = null;
            
                    using(var serviceClient = new CoreServiceClient())
                    {
                        CultureRefDataGetAllRequestMessage request = new CultureRefDataGetAllRequestMessage(Utils.GetDefaultUserContext());
                        CultureRefDataGetAllResponseMessage response = serviceClient.CultureRefDataGetAll(request);
            
                        // If the response, its result or its items are missing, cultureList stays
                        // null and nothing is added. The cache then remains empty, so the next
                        // WarmUp call tries the load again.
                        if(response != null && response.QueryResult != null && response.QueryResult.Items != null)
                        {
                            cultureList = CoreModelsAdapter.Transform(cultureList, new CustomListDataContract<CultureRefDataDataContract>(response.QueryResult.Items));
                        }
                    }
    
                    if (cultureList != null)
                    {
                        foreach (var item in cultureList)
                        {
                            CultureRefDataModel culture = item.Value;
                            // Entries are keyed by the culture's own code, which matches the
                            // plain-code keys AddInternal receives.
                            Add(culture.Code, culture);
                        }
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
            // WarmUp reloads here only because the clear has just left the cache empty.
            WarmUp();
        }
        
        /// <summary>
        /// Return a list of all cultures as TreeNodes
        /// </summary>
        /// <returns></returns>
        public TreeModel.NodeBase<CultureRefDataModelValueNode> GetAllAsNodeList()
        {
            // Builds a flat list: a new root gets one child node per cached culture, in the
            // dictionary's enumeration order. An empty cache yields a root with no children.
            ICollection<CultureRefDataModel> allCulture = GetAll().Values;
            
            TreeModel.NodeBase<CultureRefDataModelValueNode> cultureList = new TreeModel.NodeBase<CultureRefDataModelValueNode>();
            
            foreach (var currentItem in allCulture)
            {
                cultureList.AddChildNode(new CultureRefDataModelValueNode(currentItem));
            }
            
            return cultureList;            
        }
        
        /// <summary>
        /// Returns full information for data of a cache for simplified debugging purposes.
        /// </summary>
        /// <returns></returns>
        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            ConcurrentDictionary<string, string> fullInfo = new ConcurrentDictionary<string, string>();
            ConcurrentDictionary<string, CultureRefDataModel> cachedItems = GetAll();
            
            foreach (var cachedItem in cachedItems.Keys)
            {
                // Shows only the stored code, so a mismatch between a key and its entry's code is
                // visible.
                fullInfo.TryAdd(cachedItem, string.Format(@"Code: {0}", cachedItems[cachedItem].Code.Value));
            }
            
            return fullInfo;
        }
        
        public override void RemoveSingleEntry(string key)
        {
            Remove(key);
        }
    }
}
