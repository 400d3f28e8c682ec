/*
 * Caches commercial term reference data models in one process-wide instance, keyed by a compound
 * of code, version and norm. Construction runs WarmUp. WarmUp asks
 * ReferenceDataCurrentVersionNormCache for the current version and norm, loads all matching items
 * from CoreServiceClient and stores each one under its compound key. A lookup by bare code is
 * completed with that same current version and norm. AddInternal splits a compound key to fetch a
 * single item. One static lock guards both instance creation and loading, and ClearCache relies on
 * WarmUp loading only into an empty cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;
using Fenlalio.ReferenceData.Mvc.Core.Models;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    ///<summary>
    /// Cache for CommercialTermRefData
    /// </summary>
    public class CommercialTermRefDataCache : Cache<string, CommercialTermRefDataModel>
    {
        #region Constants
        
        /// <summary>
        /// Key under which ReferenceDataCurrentVersionNormCache holds this data's current version
        /// and norm; both WarmUp and the single-key Get look it up with this name.
        /// </summary>
        internal const string ReferenceDataName = "CommercialTermRefData";
        
        #endregion
        
        #region Members
        
        /// <summary>
        /// Shared by the Instance getter and WarmUp. The constructor runs WarmUp while the getter
        /// already holds this lock, so WarmUp re-enters the lock on the same thread instead of
        /// blocking.
        /// </summary>
        private static object lockObject = new object();
        
        #endregion
        
        #region Singleton
        
        private static CommercialTermRefDataCache _instance;
        
        public static CommercialTermRefDataCache Instance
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
                            _instance = new CommercialTermRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion
        
        /// <summary>
        /// Private so callers go through Instance; construction fills the cache at once, so the
        /// first access to Instance pays for the full service load.
        /// </summary>
        private CommercialTermRefDataCache()
        {
            WarmUp();
        }
        
        /// <summary>
        /// Adds or updates specific data.
        /// </summary>
        /// <param name="key"></param>
        protected override CommercialTermRefDataModel AddInternal(string key)
        {
            string code, version, norm;
    
            // The key is split back into the three parts that CacheKeyHelper.GetKey joined, so a
            // key not built that way cannot be resolved here.
            CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
            CommercialTermRefDataModel commercialTermRefData = null;
            
            using(var serviceClient = new CoreServiceClient())
            {
                // Single-entry fetches run under the current user's context, whereas WarmUp uses
                // the default context.
                CommercialTermRefDataGetByIdRequestMessage request = new CommercialTermRefDataGetByIdRequestMessage(Utils.GetCurrentUserContext());
                request.Code = code;
                request.Version = version;
                request.Norm = norm;
                
                var response = serviceClient.CommercialTermRefDataGetById(request);
                // Transform is handed a null target and returns a model built from the service
                // result.
                commercialTermRefData = CoreModelsAdapter.Transform(commercialTermRefData, response.QueryResult);
            }
            
            return commercialTermRefData;
        }
        
        /// <summary>
        /// Method forces loading of entries.
        /// Always use this method instead of calling constructor (private so that blank constructor is not callable)
        /// </summary>
        public override void WarmUp()
        {
            lock (lockObject)
            {
                // Loading happens only on an empty cache, so WarmUp does nothing once entries
                // exist; ClearCache depends on this check to trigger a reload.
                if (GetAll().Count == 0)
                {
                    NodeBase<CommercialTermRefDataModelValueNode> commercialTermRefDataList = null;
                    // The bulk load is limited to the version and norm currently registered for
                    // this data, so entries for other versions are not preloaded.
                    ReferenceDataVersionDataContract currentVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
                    
                    using(var serviceClient = new CoreServiceClient())
                    {
                        CommercialTermRefDataGetAllVersionedRequestMessage request = new CommercialTermRefDataGetAllVersionedRequestMessage(Utils.GetDefaultUserContext());
                        request.Version = currentVersion.Version;
                        request.Norm = currentVersion.Norm;

                        CommercialTermRefDataGetAllVersionedResponseMessage response = serviceClient.CommercialTermRefDataGetAllVersioned(request);
                        // Items are sorted by their current description before being turned into
                        // the node list.
                        CustomList<CommercialTermRefDataDataContract> orderedList = new CustomList<CommercialTermRefDataDataContract>((response.QueryResult.Items.OrderBy(o => o.Description.CurrentValue)).ToList());
            
                        commercialTermRefDataList = CoreModelsAdapter.Transform(commercialTermRefDataList, new CustomListDataContract<CommercialTermRefDataDataContract>(orderedList));
                    }
    
                    if (commercialTermRefDataList != null)
                    {   
                        foreach (var item in commercialTermRefDataList)
                        {
                            CommercialTermRefDataModel commercialTermRefData = item.Value;
                            
                            // Composing the key with Code, Version and Norm
                            var compoundKey = CacheKeyHelper.GetKey(commercialTermRefData.Code, commercialTermRefData.Version, commercialTermRefData.Norm);

                            // Each entry is stored under the same compound key that Get(code,
                            // version, norm) builds for lookups.
                            Add(compoundKey, commercialTermRefData);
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
            // Clearing first empties the cache, so the emptiness check in WarmUp passes and every
            // entry is loaded again.
            base.ClearCache();
            WarmUp();
        }
        
        /// <summary>
        /// Returns single data of cache specified by id.
        /// If specified data don't have a cached - creates new one and puts it into cache, then returns.
        /// </summary>
        /// <param name="key"></param>
        public override CommercialTermRefDataModel Get(string key)
        {
            // A key that already carries version and norm is used as it is.
            if (CacheKeyHelper.IsComposedKey(key))
            {
                return base.Get(key);
            }
            
            var currentVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            // A bare code is completed with the current version and norm. For example, Get("A")
            // looks up the same entry as Get("A", currentVersion.Version, currentVersion.Norm).
            key = CacheKeyHelper.GetKey(key, currentVersion.Version, currentVersion.Norm);
            return base.Get(key);
        }
        
        public CommercialTermRefDataModel Get(string code, string version, string norm)
        {
            var compoundKey = CacheKeyHelper.GetKey(code, version, norm);
            // The compound key is passed on through the overriding Get(string) rather than
            // straight to the base cache.
            return Get(compoundKey);
        }
        
        /// <summary>
        /// Returns full information for data of a cache for simplified debugging purposes.
        /// </summary>
        /// <returns></returns>
        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            ConcurrentDictionary<string, string> fullInfo = new ConcurrentDictionary<string, string>();
            ConcurrentDictionary<string, CommercialTermRefDataModel> cachedItems = GetAll();
            
            foreach (var cachedItem in cachedItems.Keys)
            {
                // Each description shows the three parts stored in the entry itself, so a key can
                // be checked against its contents.
                fullInfo.TryAdd(cachedItem, string.Format(@"Code: {0}" + ", Version: {1}" + ", Norm:{2}", cachedItems[cachedItem].Code.Value, cachedItems[cachedItem].Version.Value, cachedItems[cachedItem].Norm.Value));
            }
            
            return fullInfo;
        }

        public override void RemoveSingleEntry(string key)
        {
            // Expects the full compound key, because no current version or norm is added here.
            Remove(key);
        }
    }
}
