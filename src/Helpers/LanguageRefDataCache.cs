/*
 * Holds language records in the base Cache, keyed by composed code, version and norm keys. WarmUp
 * fetches every language from the core service, ordered by description, but only when the store is
 * empty. AddInternal fetches a single record by its composed key. Get accepts a composed key, or a
 * bare code that it completes with the current version and norm from
 * ReferenceDataCurrentVersionNormCache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Fenlalio.CommonLibrary.SOA;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    public class LanguageRefDataCache : Cache<string, LanguageRefDataModel>
    {
        internal const string ReferenceDataName = "LanguageRefData";
        private static LanguageRefDataCache _instance;
        /// <summary>
        /// Created lazily with double-checked locking. The constructor's WarmUp takes the same
        /// lockObject again on the same thread, which the lock allows.
        /// </summary>
        public static LanguageRefDataCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new LanguageRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        private LanguageRefDataCache()
        {
            WarmUp();
        }

        protected override LanguageRefDataModel AddInternal(string key)
        {
            string code;
            string version;
            string norm;
            // The key must be composed, and its parts come back in the order code, version, norm.
            CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);

            LanguageRefDataModel model = null;
            using (CoreServiceClient client = new CoreServiceClient())
            {
                var request = new LanguageRefDataGetByIdRequestMessage(Utils.GetCurrentUserContext());
                request.Code = code;
                request.Version = version;
                request.Norm = norm;

                var response = client.LanguageRefDataGetById(request);

                model = CoreModelsAdapter.Transform(model, response.QueryResult);
            }

            return model;
        }

        public override void WarmUp()
        {
            lock (lockObject)
            {
                // An empty store is the only warm-up guard, so a store that already holds even one
                // entry skips the full load.
                if (GetAll().Count == 0)
                {
                    NodeBase<LanguageRefDataModelValueNode> refDataNode = null;
                    ReferenceDataVersionDataContract refDataVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
                    using (CoreServiceClient client = new CoreServiceClient())
                    {
                        var request = new LanguageRefDataGetAllRequestMessage(UserContext.CurrentUserContext);

                        var response = client.LanguageRefDataGetAll(request);

                        // Items are ordered by their description's current value before they are
                        // converted into a node tree.
                        CustomList<LanguageRefDataDataContract> queryResultPaggingSorting =
                            new CustomList<LanguageRefDataDataContract>(
                                response.QueryResult.Items.OrderBy(o => o.Description.CurrentValue).ToList());
                        refDataNode = CoreModelsAdapter.Transform(refDataNode,
                            new CustomListDataContract<LanguageRefDataDataContract>(queryResultPaggingSorting));
                    }

                    if (refDataNode != null)
                    {
                        foreach (LanguageRefDataModelValueNode languageNode in refDataNode)
                        {
                            LanguageRefDataModel languageModel = languageNode.Value;
                            // Each key uses the record's own code, version and norm, so records
                            // for different versions or norms returned by the service are stored
                            // side by side.
                            var languageCode = CacheKeyHelper.GetKey(languageModel.Code, languageModel.Version, languageModel.Norm);

                            this.Add(languageCode, languageModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the lock-wrapped reload elsewhere, the base clear here runs outside lockObject.
        /// WarmUp then refills the store only if it is empty at that point.
        /// </summary>
        public override void ClearCache()
        {
            base.ClearCache();
            WarmUp();
        }

        /// <summary>
        /// A bare code such as "de" is combined with the current version and norm through
        /// CacheKeyHelper.GetKey, so it is looked up under the same key shape WarmUp stored.
        /// </summary>
        public override LanguageRefDataModel Get(string key)
        {
            if (CacheKeyHelper.IsComposedKey(key))
            {
                return base.Get(key);
            }
            var currentVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            key = CacheKeyHelper.GetKey(key, currentVersion.Version, currentVersion.Norm);

            return base.Get(key);
        }

        public LanguageRefDataModel Get(string code, string version, string norm)
        {
            string key = CacheKeyHelper.GetKey(code, version, norm);
            return this.Get(key);
        }
        
        /// <summary>
        /// Values are read from a ConcurrentDictionary, whose enumeration order is not defined, so
        /// the description order used during WarmUp is not guaranteed here.
        /// </summary>
        public NodeBase<LanguageRefDataModelValueNode> GetAllAsNodeList()
        {
            IEnumerable<LanguageRefDataModel> languageList = this.GetAll().Values;

            NodeBase<LanguageRefDataModelValueNode> nodeList = new NodeBase<LanguageRefDataModelValueNode>();
            foreach (LanguageRefDataModel language in languageList)
            {
                nodeList.AddChildNode(new LanguageRefDataModelValueNode(language));
            }
            return nodeList;
        }

        /// <summary>
        /// Builds one readable line per cached key. Keys from the source dictionary are unique, so
        /// each TryAdd into the new dictionary succeeds.
        /// </summary>
        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            ConcurrentDictionary<string, string> dic = new ConcurrentDictionary<string, string>();
            var cacheDic = this.GetAll();
            foreach (var key in cacheDic.Keys)
            {
                dic.TryAdd(key, string.Format("Code: {0}, Version: {1}, Norm:{2}", cacheDic[key].Code.Value, cacheDic[key].Version.Value, cacheDic[key].Norm.Value));
            }

            return dic;
        }

        /// <summary>
        /// Removes only this key. Nothing in this class reloads it until AddInternal or a
        /// ClearCache runs.
        /// </summary>
        public override void RemoveSingleEntry(string key)
        {
            this.Remove(key);
        }

        /// <summary>
        /// Serializes singleton creation and WarmUp.
        /// </summary>
        private static object lockObject = new object();
    }
}
