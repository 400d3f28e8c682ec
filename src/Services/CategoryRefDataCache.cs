/*
 * Keeps one child category cache per norm, built by AddInternal from composed or plain keys and
 * filled in bulk by WarmUp from the current-version norms whose keys start with "CategoryRefData".
 * Most lookup, search and tree methods select a child by norm or category type, forward the call,
 * and return null when no child is found. The variants named CurrentCatalogVersion first ask
 * CurrentCategorizationCatalogVersionResolver for the version. A single static lock guards both
 * the lazy singleton and the warm-up flag, so ClearCache and WarmUp cannot interleave.
 */
namespace AlneDex.ReferenceData.Mvc.Client.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using AlneDex.CommonBusiness.Services.Contracts.Categories;
    using AlneDex.ReferenceData.Mvc.Client.Helpers;
    using Fenlalio.CommonLibrary.Caching;
    using Fenlalio.CommonLibrary.MvcLib.STS;
    using Fenlalio.CommonLibrary.SOA;
    using Fenlalio.ReferenceData.Mvc.Core.Models;
    using Fenlalio.ReferenceData.Services.Contracts;
    using Fenlalio.ReferenceData.Services.Contracts.Core;

    public class CategoryRefDataCache : Cache<string, ChildCategoryRefDataCache>
    {
        /// <summary>
        /// This flag is static and so shared by the single instance; GetAll warms up while it is
        /// false, and ClearCache resets it.
        /// </summary>
        private static bool warmupDone = false;

        /// <summary>
        /// The same lock serves singleton creation, WarmUp and ClearCache, so none of their locked
        /// sections run at the same time.
        /// </summary>
        private static object lockObject = new object();

        internal const string ReferenceDataName = "CategoryRefData";

        private static CategoryRefDataCache _instance;

        public static CategoryRefDataCache Instance
        {
            get
            {
                //this works because this static variable is initialized once. 
                //this line is executed every time _instance is null
                if (_instance == null)
                {
                    //this lock prevents multiple threads from acessing this block at the same time
                    //once we are inside the lock, only one thread is executing this code
                    lock (lockObject)
                    {
                        //we do the check again, because if _instance was null BEFORE
                        //and is still null NOW, then this is the FIRST thread checking
                        //otherwise, if _instance is not null now, means that that the first thread
                        //initialized the singleton while this thread was waiting in the lock

                        if (_instance == null)
                        {
                            _instance = new CategoryRefDataCache();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain the cache.
        /// </summary>
        private CategoryRefDataCache()
        {
        }

        /// <summary>
        /// A composed key is split into code, version and norm, and only the norm names the child,
        /// so keys that differ only in code or version yield equal children. A plain key is treated
        /// as a norm and produces a child only when a current-version entry carries that norm;
        /// otherwise the result is null.
        /// </summary>
        protected override ChildCategoryRefDataCache AddInternal(string key)
        {
            if (CacheKeyHelper.IsComposedKey(key))
            {
                string code;
                string version;
                string norm;
                CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
                return new ChildCategoryRefDataCache(norm);
            }
            // Finds the current-version entry whose Norm equals the key; when none matches, Find
            // returns a default pair with a null Value, and no child is made.
            var currentVersion = ReferenceDataCurrentVersionNormCache.Instance.GetAll()
                .Where(o => o.Key.StartsWith(ReferenceDataName)).ToList().Find(o => o.Value.Norm == key).Value;
            return currentVersion == null ? null : new ChildCategoryRefDataCache(currentVersion.Norm);

        }

        /// <summary>
        /// Runs the warm-up before the first read, so callers see a child for every current-version
        /// norm even if none was requested yet.
        /// </summary>
        public override ConcurrentDictionary<string, ChildCategoryRefDataCache> GetAll()
        {
            if (!warmupDone)
            {
                WarmUp();
            }
            return base.GetAll();
        }

        public override void WarmUp()
        {
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        // Each entry whose key starts with "CategoryRefData" becomes a child keyed
                        // by its Norm. The flag is set only after all children are added, so an
                        // exception part-way leaves it false and the next call tries again.
                        var currentVersionNorms =
                            ReferenceDataCurrentVersionNormCache.Instance.GetAll()
                                .Where(o => o.Key.StartsWith(ReferenceDataName))
                                .ToList();
                        foreach (var normKeyValue in currentVersionNorms)
                        {
                            Add(normKeyValue.Value.Norm, new ChildCategoryRefDataCache(normKeyValue.Value.Norm));
                        }
                        warmupDone = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resetting the flag before clearing lets the next GetAll rebuild the children; the lock
        /// keeps a warm-up from running between the two.
        /// </summary>
        public override void ClearCache()
        {
            lock (lockObject)
            {
                warmupDone = false;
                base.ClearCache();
            }
        }

        /// <summary>
        /// Only composed keys are accepted: the norm selects the child, and the code and version
        /// are passed to it. A plain key raises NotSupportedException.
        /// </summary>
        public CategoryRefDataModel GetCategory(string key)
        {
            if (CacheKeyHelper.IsComposedKey(key))
            {
                string code;
                string version;
                string norm;
                CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
                return Get(norm).Get(code, version);
            }

            throw new NotSupportedException();
        }


        /// <summary>
        /// An empty category type falls back to the user's main categorization system code. The
        /// child is then asked with a null version, and a missing child gives null.
        /// </summary>
        public CategoryRefDataModel Get(string categoryCode, string categoryTypeCode)
        {
            if (string.IsNullOrEmpty(categoryTypeCode))
            {
                categoryTypeCode = UserContext.CurrentUserContext.MainCategorizationSystemCode;
            }
            var cache = Get(categoryTypeCode);
            var result = cache?.Get(categoryCode, null);
            return result;
        }

        /// <summary>
        /// Uses the same defaulting as above, but passes an explicit version.
        /// </summary>
        public CategoryRefDataModel Get(string code, string version, string norm)
        {
            if (string.IsNullOrEmpty(norm))
            {
                norm = UserContext.CurrentUserContext.MainCategorizationSystemCode;
            }
            var result = Get(norm)?.Get(code, version);
            return result;
        }

        public CategoryRefDataModel GetCurrentCatalogVersion(string code, string norm)
        {
            return GetCurrentCatalogVersion(code, norm, UserContext.CurrentUserContext);
        }

        /// <summary>
        /// The version comes from the resolver using the given context, while an empty norm is
        /// still defaulted from the current user context rather than from that argument.
        /// </summary>
        public CategoryRefDataModel GetCurrentCatalogVersion(string code, string norm, IRequestCaller context)
        {
            if (string.IsNullOrEmpty(norm))
            {
                norm = UserContext.CurrentUserContext.MainCategorizationSystemCode;
            }
            string version = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(context, norm);
            var result = Get(code, version, norm);
            return result;
        }

        public List<CategoryRefDataModel> SearchTreeNodes(string searchText, string categoryTypeCode,
            CategorizationRulesDataContract categorizationRule, string catalogVersion)
        {
            var result = Get(categoryTypeCode)?.SearchTreeNodes(searchText, categorizationRule, catalogVersion);
            return result;
        }

        public List<CategoryRefDataModel> SearchTreeNodesCurrentCatalogVersion(string searchText, string categoryTypeCode,
            CategorizationRulesDataContract categorizationRule)
        {
            // The category type is passed to the resolver unchanged; when it is empty, the
            // resolver returns version 1 without any service call.
            string version = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(UserContext.CurrentUserContext, categoryTypeCode);
            var result = SearchTreeNodes(searchText, categoryTypeCode, categorizationRule, version);
            return result;
        }

        public IEnumerable<CategoryRefDataModel> GetRootsByCategoryType(string categoryType, string catalogVersion)
        {
            var result = Get(categoryType)?.GetRoots(catalogVersion);
            return result;
        }

        public IEnumerable<CategoryRefDataModel> GetChildrenByParentCategory(string categoryCode, string categoryTypeCode,
            string catalogVersion)
        {
            var result = Get(categoryTypeCode)?.GetChildrenByParentCategory(categoryCode, catalogVersion);
            return result;
        }

        public IEnumerable<CategoryRefDataModel> GetChildrenByParentCategoryCurrentCatalogVersion(string categoryCode,
            string categoryTypeCode)
        {
            string version = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(UserContext.CurrentUserContext, categoryTypeCode);

            var result = GetChildrenByParentCategory(categoryCode, categoryTypeCode, version);
            return result;
        }

        /// <summary>
        /// Performs the same lookup as GetRootsByCategoryType.
        /// </summary>
        public IEnumerable<CategoryRefDataModel> GetRootsByCategoryTypeOwner(string categoryTypeCode,
            string catalogVersion)
        {
            var result = Get(categoryTypeCode)?.GetRoots(catalogVersion);
            return result;
        }
        /// <summary>
        /// maxElements defaults to Int32.MaxValue and distinctCategItemCode to false; both are
        /// forwarded unchanged to the child.
        /// </summary>
        public List<CategoryRefDataModel> SearchTreeNodesWithoutAncestors(string searchText, string categoryTypeCode,
            string catalogVersion, CategorizationRulesDataContract categorizationRule, int maxElements = Int32.MaxValue,
            bool distinctCategItemCode = false)
        {
            var result = Get(categoryTypeCode)?.SearchTreeNodesWithoutAncestors(searchText, catalogVersion,
                categorizationRule, maxElements, distinctCategItemCode);
            return result;
        }

        public List<CategoryRefDataModel> SearchTreeNodesWithoutAncestorsCurrentCatalogVersion(string searchText,
            string categoryTypeCode, CategorizationRulesDataContract categorizationRule,
            int maxElements = Int32.MaxValue, bool distinctCategItemCode = false)
        {
            var version = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(UserContext.CurrentUserContext, categoryTypeCode);

            var result = SearchTreeNodesWithoutAncestors(searchText, categoryTypeCode, version,
                categorizationRule, maxElements, distinctCategItemCode);
            return result;
        }
        /// <summary>
        /// Counts parent hops until it reaches a category with an empty ParentCategoryCode or a
        /// lookup fails, so a root gives 0 and its child gives 1. When a parent cannot be found,
        /// the hop to it still counts: a category whose parent "B" is missing also gives 1.
        /// </summary>
        public int GetNodeLevelByCode(string categoryCode, string categoryTypeCode, string catalogVersion)
        {
            var category = Get(categoryCode, catalogVersion, categoryTypeCode);
            int result = 0;
            while (category != null && category.ParentCategoryCode != "")
            {
                category = Get(category.ParentCategoryCode, catalogVersion, categoryTypeCode);
                result++;
            }
            return result;
        }

        public int GetNodeLevelByCodeCurrentCatalogVersion(string categoryCode, string categoryTypeCode)
        {
            var version = CurrentCategorizationCatalogVersionResolver.GetCurrentCatalogVersionAsString(UserContext.CurrentUserContext, categoryTypeCode);

            var result = GetNodeLevelByCode(categoryCode, categoryTypeCode, version);
            return result;
        }

        /// <summary>
        /// This static entry point goes through Instance. It returns null for an empty category
        /// type or when no child exists for it, and passes maxElements through as given.
        /// </summary>
        public static IEnumerable<CategoryRefDataModel> SearchCategory(string searchText, string categoryType,
            CategorizationRulesDataContract categorizationRule, string catalogVersion, int? maxElements)
        {
            IEnumerable<CategoryRefDataModel> result = null;
            if (!string.IsNullOrEmpty(categoryType))
            {
                var cache = Instance.Get(categoryType);
                if (cache != null)
                {
                    result = cache.SearchCategory(searchText, categorizationRule, catalogVersion, maxElements);
                }
            }
            return result;
        }
    }
}
