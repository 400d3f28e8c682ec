/*
 * Keeps CategoryTypeRefData models in memory, keyed by code, and loads them from the core
 * reference-data service. One shared instance is created lazily. The first GetAll or WarmUp
 * fetches every record, and AddInternal fetches a single record by code. The static lock and the
 * warmupDone flag make the full fetch run only once, until ClearCache resets the flag and reloads.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    /// <summary>
    ///   Cache for the CategoryTypeRefData reference data
    /// </summary>
    public class CategoryTypeRefDataCache : Cache<string, CategoryTypeRefDataModel>
    {
        internal const string ReferenceDataName = @"CategoryTypeRefData";

        private static CategoryTypeRefDataCache _instance;
        private static object lockObject = new object();
        /// <summary>
        /// Static like the instance, so it records whether the shared dictionary has been filled;
        /// it stays false until WarmUp completes or after ClearCache resets it.
        /// </summary>
        private static bool warmupDone = false;

        public static CategoryTypeRefDataCache Instance
        {
            get
            {
                // Checked once outside the lock so later reads skip locking, and again inside so
                // two threads racing here build only one instance.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CategoryTypeRefDataCache();
                        }
                    }
                }
                return _instance;
            }
        }

        private CategoryTypeRefDataCache()
        {
        }

        public override ConcurrentDictionary<string, CategoryTypeRefDataModel> GetAll()
        {
            if (!warmupDone)
            {
                // Callers of GetAll therefore see the full set, not just entries added one by one
                // through AddInternal.
                WarmUp();
            }
            return base.GetAll();
        }

        protected override CategoryTypeRefDataModel AddInternal(string key)
        {
          CategoryTypeRefDataModel res=null;
          using (var serviceClient = new CoreServiceClient())
          {
            CategoryTypeRefDataGetByIdRequestMessage contract = new CategoryTypeRefDataGetByIdRequestMessage(Utils.GetCurrentUserContext());
      
            contract.Code = key;
            CategoryTypeRefDataGetByIdResponseMessage result = serviceClient.CategoryTypeRefDataGetById(contract);
            // res is still null here, so the adapter builds the model only from the service's
            // query result for this code.
            res = CoreModelsAdapter.Transform(res, result.QueryResult);
          }
          return res;
        }

        public override void WarmUp()
        {
              // Same double-checked pattern as Instance, so concurrent first callers trigger only
              // one GetAll service call.
              if (!warmupDone)
              {
                lock (lockObject)
                  {
                    if (!warmupDone)
                    {

              NodeBase<CategoryTypeRefDataModelValueNode> results = null;

              using (var serviceClient = new CoreServiceClient())
              {
                var contract = new CategoryTypeRefDataGetAllRequestMessage(UserContext.CurrentUserContext);
      
                var result = serviceClient.CategoryTypeRefDataGetAll(contract);
                // Sorting by description fixes the order in which the nodes are built and added.
                var dataContracts = new CustomList<CategoryTypeRefDataDataContract>(result.QueryResult.Items.OrderBy(o => o.Description.CurrentValue).ToList());
                var listValues = new CustomListDataContract<CategoryTypeRefDataDataContract>(dataContracts);
                results = CoreModelsAdapter.Transform(results, listValues);
              }

              if (results != null)
              {
                foreach (CategoryTypeRefDataModelValueNode node in results)
                {
                  var item = node.Value;
                  // The code is the key, so a later item with the same code goes through Add under
                  // the same key as an earlier one.
                  Add(item.Code, item);
                }
              }
              // Set even when the adapter returned no tree, so a failed or empty load is not
              // retried until ClearCache.
              warmupDone = true;
                    }
                  }
              }
        }

        public override void ClearCache()
        {
          // WarmUp takes the same lock again; C# locks are reentrant on the owning thread, so this
          // nested call does not deadlock.
          lock (lockObject)
          {
            warmupDone = false;
            base.ClearCache();
            WarmUp();
          }
        }

        /// <summary>
        ///   Returns all the items in the cache as node list
        /// </summary>
        /// <returns>All cached items in NodeBase list</returns>
        public NodeBase<CategoryTypeRefDataModelValueNode> GetAllAsNodeList()
        {
            // ConcurrentDictionary does not guarantee enumeration order, so the children need not
            // follow the description sort used in WarmUp.
            ICollection<CategoryTypeRefDataModel> cachedItems = GetAll().Values;
            var rootNode = new NodeBase<CategoryTypeRefDataModelValueNode>();
            foreach (CategoryTypeRefDataModel model in cachedItems)
            {
                rootNode.AddChildNode(new CategoryTypeRefDataModelValueNode(model));
            }
            return rootNode;
        }

        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            var additionalInfo = new ConcurrentDictionary<string, string>();
            ConcurrentDictionary<string, CategoryTypeRefDataModel> allRecords = GetAll();
            foreach (string key in allRecords.Keys)
            {
                // Each key maps to text such as "Code: A1", built from the model's own code value.
                additionalInfo.TryAdd(key, string.Format("Code: {0}", allRecords[key].Code.Value));
            }
            return additionalInfo;
        }

  public override void RemoveSingleEntry(string key)
  {
    Remove(key);
  }
}
}
