using AlneDex.CommonBusiness.Services.Contracts.Categories;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.ReferenceData.Mvc.Core.Models;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    /// <summary>
    ///   Cache for the CategoryRefData reference data
    ///   xmlcache containes the versions of the catalogs allready loaded
    /// </summary>
    public class ChildCategoryRefDataCache : Cache<string, CategoryRefDataModel>
    {
        internal const string ReferenceDataName = @"CategoryRefData";
        
        private bool warmupDone=false;

        private object lockObject = new object();

        /// <summary>
        /// cache of the loaded xml documents
        /// </summary>
        private Dictionary<string, XmlDocument> internalCache = new Dictionary<string, XmlDocument>();

        /// <summary>
        /// gets the norm for which the catalog was loaded
        /// </summary>
        public string Norm { get; private set; }  

        /// <summary>
        /// The catalogs are loaded from disk during construction, so a missing cache folder makes
        /// the constructor throw.
        /// </summary>
        public ChildCategoryRefDataCache(string norm)
        {
            this.Norm = norm;
            WarmUp();
        }

        /// <summary>
        /// Get all items in the cache
        /// </summary>
        /// <returns>Dictionary of key-value pairs</returns>
        public override ConcurrentDictionary<string, CategoryRefDataModel> GetAll()
        {
            // Catalog nodes live only in the xml documents, so the base dictionary cannot list
            // them.
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }

        /// <summary>
        /// Add an item in the cache. Called from the Get when the requested item is not present
        /// </summary>
        /// <param name="key">the key of the item requested</param>
        /// <returns>the requested item if it exists</returns>
        protected override CategoryRefDataModel AddInternal(string key)
        {
            throw new NotSupportedException("All items must be in xml document");
        }

        /// <summary>
        /// Clear the entire cache
        /// </summary>
        public override void ClearCache()
        {
            // The flag is reset before WarmUp so the files are scanned again into a new
            // internalCache, which replaces the old documents.
            lock (lockObject)
            {
                base.ClearCache();
                warmupDone = false;
                WarmUp();
            }
        }

        /// <summary>
        /// Returns the requested item from cache in a specific language
        /// </summary>
        /// <param name="key">the key of the requested item</param>
        /// <param name="catalogVersion">the catalog version</param>
        /// <returns>the requested item</returns>
        public CategoryRefDataModel Get(string key, string catalogVersion)
        {
            if (!warmupDone)
            {
                WarmUp();
            }

            string natKey = key;
            string natCat, natNorm;

            // A composed key carries its own catalog version, which overrides the argument when it
            // is not empty.
            if (CacheKeyHelper.IsComposedKey(key))
            {
                CacheKeyHelper.GetKeyPart(key, out natKey, out natCat, out natNorm);
                if (!string.IsNullOrEmpty(natCat))
                {
                    catalogVersion = natCat;
                }
            }

            XmlDocument natCatDoc = GetXmlDocForVersionAndLanguage(catalogVersion);

            if (natCatDoc == null)
            {
                return null;
            }

            // The code is passed through ToXPathLiteral so quotes in it cannot break the
            // expression.
            XmlNode node = natCatDoc.SelectSingleNode(@"//Category[@Code=" + ToXPathLiteral(natKey) + @"]");
            if (node != null)
            {
                return CreateInstanceFromXmlNode(node, catalogVersion);
            }

            return null;
        }

        /// <summary>
        /// Gets the xml document of the specified version and language
        /// </summary>
        /// <param name="version">catalog version</param>
        /// <returns>Xml document or null if not found</returns>
        private XmlDocument GetXmlDocForVersionAndLanguage(string version)
        {
            return CacheHelper.GetXmlDocForLanguage(internalCache, Norm, version);
        }

        /// <summary>
        /// Loads the xml files from disc drive
        /// </summary>
        public override void WarmUp()
        {
            if (!warmupDone)
            {
              lock (lockObject)
                {
                  if (!warmupDone) {

              // The CacheFolder setting is joined with no separator, so it must end with a path
              // separator.
              string cacheDir = string.Format("{0}{1}", ConfigurationManager.AppSettings["CacheFolder"], ReferenceDataName);

              //all the files for this norm with all the versions and languages
              string searchStr = string.Format("{0}_*_*.xml", Norm);
              var documents = new Dictionary<string, XmlDocument>();

              foreach (string xmlDoc in Directory.EnumerateFiles(cacheDir, searchStr))
              {
                try
                {
                  //load the xml doc for this norm-version-language in memory
                  string fileName = Path.GetFileNameWithoutExtension(xmlDoc);

                  string[] nVL = fileName.Split('_');
                  if (nVL.Length >= 3)
                  {
                    string version = nVL[1];
                    string lang = nVL[2];

                    XmlDocument doc = new XmlDocument();
                    using (XmlTextReader reader = new XmlTextReader(xmlDoc))
                    {
                      reader.Namespaces = false;
                      reader.XmlResolver = null;
                      doc.Load(reader);
                    }


                    // look for the lang attribute in node categories - this will specify actual lang of the doc
                    XmlNode categ = doc.SelectSingleNode("Categories");
                    // A Lang attribute on the root Categories element overrides the language taken
                    // from the file name.
                    if (categ != null && categ.Attributes["Lang"] != null)
                    {
                      string actLang = categ.Attributes["Lang"].Value;
                      if (!string.IsNullOrEmpty(actLang))
                        lang = actLang;
                    }

                    //cache key - Norm_VERSION_LANGUAGE
                    string natVersionLangKey = string.Format("{0}_{1}_{2}", Norm, version, lang);

                    // The first document loaded for a key wins; later files mapping to the same
                    // norm, version and language are ignored.
                    if (!documents.ContainsKey(natVersionLangKey))
                      {
                        documents.Add(natVersionLangKey, doc);
                      }
                  }
                }
                catch (Exception)
                {
                }
              }
              // Replaced whole, so lookups reading it without the lock never see a half-filled set.
              internalCache = documents;
              // The flag is set even if no file loaded, so an empty folder is not rescanned until
              // ClearCache.
              warmupDone = true;
            } // warmup not done
            } // lock
            } // warmup not done
        }

        /// <summary>
        /// Returns the root categories for the specified catalog version
        /// </summary>
        /// <param name="version">the cataolog version</param>
        /// <returns>the root categories. Empty list if nothing found</returns>
        public IEnumerable<CategoryRefDataModel> GetRoots(string version)
        {
            XmlNodeList nodes = CacheHelper.GetNodeList(internalCache, Norm, version, @"//Categories/Category[@Visible='1']");
            var rootCategories = new List<CategoryRefDataModel>();
            if (nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    rootCategories.Add(CreateInstanceFromXmlNode(node, version));
                }
            }

            return rootCategories;
        }

        /// <summary>
        /// Gets the children of a given category
        /// </summary>
        /// <param name="categoryCode">the parent category code</param>
        /// <param name="catalogVersion">the catalog version of the parent category</param>
        /// <returns>the models of the children categories. Empty list if nothing found</returns>
        public IEnumerable<CategoryRefDataModel> GetChildrenByParentCategory(string categoryCode, string catalogVersion)
        {
            XmlNode node = CacheHelper.GetNode(internalCache, Norm, catalogVersion, @"//Category[@Visible='1'][@Code=" + ToXPathLiteral(categoryCode) + @"]");
            var childCategories = new List<CategoryRefDataModel>();
            if (node != null && node.ChildNodes != null)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    childCategories.Add(CreateInstanceFromXmlNode(childNode, catalogVersion));
                }
            }

            return childCategories;
        }

        /// <summary>
        /// Gets the visible ancestors of the nodes that match a searched value. For each matched node its ancestors are 
        /// returned with the closest ancestor first and the root last
        /// </summary>
        /// <param name="searchText">The text to search, optionally followed by '_' and a page number</param>
        /// <param name="categorizationRule">the rule used to filter the categories</param>
        /// <param name="catalogVersion">the catalog version</param>
        /// <returns>The list of ancestor nodes. Empty list if not found</returns>
        public List<CategoryRefDataModel> SearchTreeNodes(string searchText, CategorizationRulesDataContract categorizationRule, string catalogVersion)
        {
            // search text may contain a page suffix
            string[] searchTextSplit = searchText.Split('_');

            // Only the text before the first underscore is searched, so search text can never
            // contain an underscore itself.
            string text = searchTextSplit[0];

            int page = 0;

            // perform the search 
            List<XmlNode> listMatchedNodes = SearchNodes(text, categorizationRule, internalCache, catalogVersion).Cast<XmlNode>().ToList();

            // if page suffix exists then slice the list and return on the specified page
            if (searchTextSplit.Length > 1)
            {
                 // A non-numeric suffix reads page 0, all the nodes; a negative page is turned
                 // positive, so "abc_-2" reads page 2.
                 page = int.TryParse(searchTextSplit[1], out page) ? Math.Abs(page) : 0;
                 listMatchedNodes = getNodesFromPagination(page, listMatchedNodes.ToArray());
            }


            // now for the found item reads it's ancestors and builds a list of categories and subcategories
            var categoryBranches = new List<CategoryRefDataModel>();
            if (listMatchedNodes.Count > 0)
            {
                foreach (XmlNode node in listMatchedNodes)
                {
                    // The ancestor axis excludes the matched node itself, and hidden ancestors are
                    // skipped, so a match directly under the root element adds nothing.
                    XmlNodeList ancestors = node.SelectNodes(@"ancestor::Category[@Visible='1']");
                    foreach (XmlNode ancNode in ancestors)
                    {
                        var anc = CreateInstanceFromXmlNode(ancNode, catalogVersion);
                        // Inserting at index 0 reverses document order, so for each matched node
                        // the closest ancestor ends up before the root; branches of later matches
                        // come first in the list.
                        categoryBranches.Insert(0, anc);
                    }
                }
            }

            return categoryBranches;
        }

    /// <summary>
    /// Gets the visible items that fits the search name, but only the items without any ancestors info
    /// </summary>
    /// <param name="searchText">The text to search</param>
    /// <param name="catalogVersion">the catalog version</param>
    /// <param name="categorizationRule">the rule used to filter the categories</param>
    /// <param name="maxElements">the maximum number of elements returned</param>
    /// <param name="distinctCategItemCode">whether items with an already returned code are skipped</param>
    /// <returns>the items found for the given search text. The number of items can not exceed the maximum limit</returns>
    public List<CategoryRefDataModel> SearchTreeNodesWithoutAncestors(string searchText, string catalogVersion, CategorizationRulesDataContract categorizationRule,  int maxElements = int.MaxValue, bool distinctCategItemCode = false)
        {
            XmlNodeList nodes = SearchNodes(searchText,  categorizationRule, internalCache, catalogVersion);

            var itemsWithoutAncestors = new List<CategoryRefDataModel>();
            if (nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    var item = CreateInstanceFromXmlNode(node, catalogVersion);
                    // The duplicate check scans the list for every node, so distinct mode costs
                    // time in proportion to the square of the result count.
                    if (!distinctCategItemCode || !itemsWithoutAncestors.Exists(elem => elem.Code.Value == item.Code.Value))
                    {
                        itemsWithoutAncestors.Add(item);
                        // The limit counts only items actually added, so skipped duplicates do not
                        // use up slots.
                        if (itemsWithoutAncestors.Count >= maxElements)
                        {
                            break;
                        }
                    }
                }
            }

            return itemsWithoutAncestors;
        }

        /// <summary>
        /// Search all the nodes that containts the search parameter - assigned to service provider for recommendation/quick search
        /// </summary>
        /// <param name="searchText">search criteria</param>
        /// <param name="selectionRule">the selection rule used for quick searches in selectable and normal category list</param>
        /// <param name="catalogVersion">catalog in use</param>
        /// <param name="maxElements">the maximum number of categories to return</param>
        /// <returns>All the category which contains the search text . Null if nothing is found</returns>
        public IEnumerable<CategoryRefDataModel> SearchCategory(string searchText, CategorizationRulesDataContract selectionRule, string catalogVersion, int? maxElements)
        {
            XmlNodeList nodes = null;
            List<CategoryRefDataModel> matchedCategories = null;

            //maybe the norm/catalog is not loaded
            nodes = SearchNodes(searchText, selectionRule, internalCache, catalogVersion);

            //get the search result
            if (nodes != null && nodes.Count > 0)
            {
                matchedCategories = new List<CategoryRefDataModel>();

                //to improve the performance when maxElements is given load only needed items
                if (maxElements.HasValue && maxElements.Value < nodes.Count)
                {
                    for (int i = 0; i < maxElements.Value; i++)
                    {
                        matchedCategories.Add(CreateInstanceFromXmlNode(nodes[i], catalogVersion));
                    }
                }
                else
                {
                    foreach (XmlNode node in nodes)
                    {
                        // convert the xmlnode to the model
                        matchedCategories.Add(CreateInstanceFromXmlNode(node, catalogVersion));
                    }

                }
            }

            // Null, not an empty list, when nothing matches.
            return matchedCategories;
        }

        /// <summary>
        /// Performs a search of matching nodes based on the given text
        /// </summary>
        /// <param name="searchText">the text searched in the code and description</param>
        /// <param name="categorizationRule">the rule used to filter the categories</param>
        /// <param name="internalCache">the loaded xml documents</param>
        /// <param name="catalogVersion">the catalog version</param>
        /// <param name="onlyVisible">whether only visible categories are searched</param>
        /// <returns>the matching nodes</returns>
        private XmlNodeList SearchNodes(string searchText, CategorizationRulesDataContract categorizationRule, Dictionary<string, XmlDocument> internalCache, string catalogVersion, bool onlyVisible = true)
        {
            var xpath = new StringBuilder();

            if (onlyVisible)
            {
                xpath.Append(@"//Category[@Visible='1']");
            }

            // Each rule adds a predicate that keeps only nodes whose matching Not4 flag is exactly
            // '0'; any other rule adds no extra filter.
            switch (categorizationRule) 
            {
                case CategorizationRulesDataContract.QuickSearchInterests:
                    xpath.Append(@"[@Not4Int='0']");
                    break;
                case CategorizationRulesDataContract.QuickSearchMainCategory:
                    xpath.Append(@"[@Not4MainCat='0']");
                    break;
                case CategorizationRulesDataContract.CategorySelector:
                    xpath.Append(@"[@Not4PriceList='0']");
                    break;
                default:
                    break;
            }

            // XPath 1.0 has no case-insensitive compare, so Desc is lowered with translate and
            // matched against the lowered text; only ASCII capitals are folded. Code matching
            // stays case sensitive.
            xpath.AppendFormat(@"[contains(@Code,{0}) or contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'),{0})]", ToXPathLiteral(searchText.ToLower()));

            return CacheHelper.GetNodeList(internalCache, Norm, catalogVersion, xpath.ToString());
        }

        /// <summary>
        /// Builds an XPath string literal for the given value
        /// </summary>
        /// <param name="value">the value to quote</param>
        /// <returns>the quoted value</returns>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
                return "''";
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // Values holding both quote kinds are split at each apostrophe and rejoined with
            // concat, e.g. a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Builds a model from an xmlnode
        /// </summary>
        /// <param name="node">the source of data</param>
        /// <param name="catalogVersion">the id of the catalog version</param>
        /// <returns>The model of the category</returns>
        private CategoryRefDataModel CreateInstanceFromXmlNode(XmlNode node, string catalogVersion)
        {
            // A node without attributes becomes null, and callers add that null to their lists; an
            // attributed node missing Code, Desc, Not4Int or Not4MainCat throws.
            if (node.Attributes.Count > 0)
            {
                var model = new CategoryRefDataModel();
                model.Code.Value = node.Attributes.GetNamedItem("Code").InnerText;
                model.Version.Value = catalogVersion;
                model.Norm.Value = Norm;
                model.Description.Value = node.Attributes.GetNamedItem("Desc").InnerText;
                // Any value other than "0" counts as not selectable.
                model.NotSelectableForInterests.Value = node.Attributes.GetNamedItem("Not4Int").InnerText == "0" ? false : true;
                model.NotSelectableForMainCategory.Value = node.Attributes.GetNamedItem("Not4MainCat").InnerText == "0" ? false : true;
                model.HasChilds.Value = node.ChildNodes != null && node.ChildNodes.Count > 0;
                if (node.Attributes.GetNamedItem("Visible") != null)
                {
                    model.VisibleNode.Value = node.Attributes.GetNamedItem("Visible").InnerText == "0" ? false : true;
                }

                // Only a Category parent sets parent fields; root categories sit under the
                // Categories element and keep them empty.
                if (node.ParentNode != null && node.ParentNode.Name.Equals(@"Category"))
                {
                    model.ParentCategoryCode.Value = node.ParentNode.Attributes.GetNamedItem("Code").InnerText;
                    model.ParentCategoryVersion.Value = catalogVersion;
                    model.ParentCategoryNorm.Value = Norm;
                }

                return model;
            }
            return null;
        }
    /// <summary>Slice the nodes over which the pagination is done</summary>
    /// <param name="page">the page number, 0 for all the nodes</param>
    /// <param name="nodeArray">the nodes to slice</param>
    /// <returns>List of xml nodes</returns> 
    private List<XmlNode> getNodesFromPagination(int page, XmlNode[] nodeArray)
    {
      int nodesPerPage = 700;

      int startIndex = page == 0 ? 0 : nodesPerPage * (page - 1);

      int endIndex = page == 0 ? nodeArray.Length : nodesPerPage * page;

      var newXmlNodeList = new List<XmlNode>();

      // resize the nodelist between the selected interval
      for (int x = startIndex; x < endIndex; x++)
      {
        if (x >= nodeArray.Length)
          break;

        newXmlNodeList.Add(nodeArray[x]);
      }

      return newXmlNodeList;
    }
  }
}
