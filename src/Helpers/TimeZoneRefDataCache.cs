/*
 * Keeps time-zone reference records in a process-wide cache keyed by code, filled from the core
 * reference-data service. The single instance loads every record on creation through WarmUp, and a
 * code requested on its own is fetched by AddInternal. ClearCache empties the store and reloads
 * it. The two node-list methods wrap the cached records as children of one root node for tree
 * views.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.MvcLib;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    public class TimeZoneRefDataCache : Cache<string, TimeZoneRefDataModel>
    {
        internal const string ReferenceDataName = "TimeZoneRefData";

        #region Singleton

        private static object lockObject = new Object();

        private static TimeZoneRefDataCache _instance;

        public static TimeZoneRefDataCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            // The constructor runs WarmUp, which takes lockObject again; C#
                            // monitor locks are reentrant, so the thread already holding the lock
                            // here is not blocked.
                            _instance = new TimeZoneRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion

        private TimeZoneRefDataCache()
        {
            WarmUp();
        }

        protected override TimeZoneRefDataModel AddInternal(string key)
        {
            using (var svc = new CoreServiceClient())
            {
                // The single-record request runs under the calling user's context, unlike WarmUp,
                // which uses the default context.
                var request = new TimeZoneRefDataGetByIdRequestMessage(UserContext.CurrentUserContext);
                request.Code = key;

                var response = svc.TimeZoneRefDataGetById(
                    request);

                return CoreModelsAdapter.Transform((TimeZoneRefDataModel)null, response.QueryResult);
            }
        }

        public override void WarmUp()
        {
            lock (lockObject)
            {
                // Loading only when the cache is empty makes repeat calls cheap, and ClearCache
                // relies on the emptied store to force a full reload.
                if (GetAll().Count == 0)
                {
                    TimeZoneRefDataGetAllResponseMessage response = null;

                    using (var svc = new CoreServiceClient())
                    {
                        var request = new TimeZoneRefDataGetAllRequestMessage(Utils.GetDefaultUserContext());
                        response = svc.TimeZoneRefDataGetAll(request);
                    }

                    // A null or empty reply leaves the cache empty, so the next WarmUp call asks
                    // the service again.
                    if (response != null && response.QueryResult != null && response.QueryResult.Count > 0)
                    {
                        foreach (var item in response.QueryResult.Items)
                        {
                            Add(item.Code, CoreModelsAdapter.Transform((TimeZoneRefDataModel)null, item));
                        }
                    }
                }
            }
        }

        public override void ClearCache()
        {
            base.ClearCache();
            WarmUp();
        }

        /// <summary>
        /// The version and norm arguments are ignored, and lookup is by code alone.
        /// </summary>
        public TimeZoneRefDataModel Get(string code, string version, string norm)
        {
            return this.Get(code);
        }

        #region UnitTesting

        public override ConcurrentDictionary<string, string> GetFullInfo()
        {
            var retDict = new ConcurrentDictionary<string, string>();
            var timeZoneRefDataModels = GetAll();

            foreach (var item in timeZoneRefDataModels.Keys)
            {
                // Each value holds the record's description in the current user's language,
                // prefixed with "Description: ".
                retDict.TryAdd(item, string.Format("Description: {0}",
                    timeZoneRefDataModels[item].Description.GetValueFromCulture(UserContext.CurrentUserContext.GetLanguageCode(), false)));
            }

            return retDict;
        }

        public override void RemoveSingleEntry(string key)
        {
            Remove(key);
        }


        #endregion


        public NodeBase<TimeZoneRefDataModelValueNode> GetAllAsNodeList()
        {
            var timeZones = GetAll().Values;
            NodeBase<TimeZoneRefDataModelValueNode> timeZoneNode = new NodeBase<TimeZoneRefDataModelValueNode>();

            foreach (var timeZone in timeZones)
            {
                // Each record becomes one direct child of a parameterless root, so the resulting
                // tree is flat.
                timeZoneNode.AddChildNode(new TimeZoneRefDataModelValueNode(timeZone));
            }

            return timeZoneNode;
        }

        public NodeBase<TimeZoneRefDataModelValueNode> GetAllActiveAsNodeList()
        {
            // Only records whose IsActive value holds true are kept, and the rest are left out of
            // the tree.
            var timeZones = GetAll().Values
                .Where(timeZone => timeZone.IsActive.Value.Value);

            var timeZoneNode = new NodeBase<TimeZoneRefDataModelValueNode>();

            foreach (var timeZone in timeZones)
            {
                timeZoneNode.AddChildNode(new TimeZoneRefDataModelValueNode(timeZone));
            }

            return timeZoneNode;

        }


    }
}
