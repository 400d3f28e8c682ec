/*
 * Serves location reference data straight from XML files loaded into memory, one document per
 * norm, version and language, and never fills the base cache with per-key entries. WarmUp reads
 * every file in the configured folder into a dictionary keyed by the root's Norm, Version and Lang
 * attributes, and then sets a static flag. Lookups pick a document for a norm and version (from a
 * composed key or from ReferenceDataCurrentVersionNormCache) and run XPath queries against it.
 * CreateInstanceFromXmlNode turns each matched Location element into a fresh model, with its chain
 * of Location ancestors attached. A single lock object guards creation of the instance, the
 * warm-up and the clearing of the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using Fenlalio.CommonLibrary.AOP;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.MvcLib.Helpers;
using Fenlalio.CommonLibrary.MvcLib.StaticContent;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    /// <summary>
    /// Keyed by location code, or by a key composed from code, version and norm, as split by
    /// CacheKeyHelper.
    /// </summary>
    public class LocationRefDataCache : Cache<string, LocationRefDataModel>
    {
        #region ctor

        /// <summary>
        /// Private so that only Instance creates it; the loading happens here, so the first call to
        /// Instance pays for reading all files.
        /// </summary>
        private LocationRefDataCache()
        {
            this.WarmUp();
        }
        #endregion ctor

        #region props

        public static LocationRefDataCache Instance
        {
            get
            {
                // Double-checked: the outer test skips the lock once the instance exists, and the
                // inner test stops two threads that both waited on the lock from each building an
                // instance.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new LocationRefDataCache();
                        }
                    }
                }
                return _instance;
            }
        }


        #endregion props

        #region Const

        /// <summary>
        /// Used as the name of the folder under CacheFolder and as the key for looking up the
        /// current version and norm in ReferenceDataCurrentVersionNormCache.
        /// </summary>
        internal const string ReferenceDataName = "LocationRefData";
        /// <summary>
        /// Relative path joined with a lowercased code and ".png" in GetFlagUrl.
        /// </summary>
        private const string countryFlagPath = @"images\countryflags\";

        #endregion Const
        private static LocationRefDataCache _instance;
        /// <summary>
        /// Maps "Norm_Version_Lang" to a parsed document. This field is per instance, while
        /// warmupDone is static.
        /// </summary>
        private Dictionary<string, XmlDocument> internalCache = new Dictionary<string, XmlDocument>();

        // thread safe initialization
        private static object lockObject = new object();


        /// <summary>
        /// Items are never built on demand for the base cache; every lookup goes to the XML
        /// documents instead.
        /// </summary>
        protected override LocationRefDataModel AddInternal(string key)
        {
            throw new NotSupportedException("All items must be in xml document");
        }

        /// <summary>
        /// Documents hold nested trees in several versions, so no flat dictionary of models is
        /// offered.
        /// </summary>
        public override ConcurrentDictionary<string, LocationRefDataModel> GetAll()
        {
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }

        /// <summary>
        /// Static and shared with ClearCache, which resets it to force a reload; Get also reads it,
        /// without the lock.
        /// </summary>
        private static bool warmupDone = false;
        public override void WarmUp()
        {
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        // Plain concatenation, so the CacheFolder setting must end with a
                        // separator: "C:\cache\" gives "C:\cache\LocationRefData".
                        var filePathBase = string.Format("{0}{1}", ConfigurationManager.AppSettings["CacheFolder"],
                            ReferenceDataName);
                        var documents = new Dictionary<string, XmlDocument>();

                        // Every file in the folder is loaded whatever its extension, and each must
                        // parse as XML with a Locations root.
                        foreach (string file in Directory.EnumerateFiles(filePathBase))
                        {
                            var xmlDocument = new XmlDocument();

                            using (var reader = new XmlTextReader(file))
                            {
                                // With namespace handling off, elements get no namespace, so
                                // unprefixed XPath such as "Locations" or "//Location" matches
                                // even when the file declares a default namespace.
                                reader.Namespaces = false;
                                xmlDocument.Load(reader);
                            }

                            // For a root with Norm="ISO", Version="2" and Lang="en" the key is
                            // "ISO_2_en". A missing root or attribute throws
                            // NullReferenceException.
                            string cacheKey = string.Format("{0}_{1}_{2}",
                                                            xmlDocument.SelectSingleNode("Locations")
                                                            .Attributes["Norm"].Value,
                                                            xmlDocument.SelectSingleNode("Locations")
                                                            .Attributes["Version"].Value,
                                                            xmlDocument.SelectSingleNode("Locations")
                                                            .Attributes["Lang"].Value);
                            // Two files with the same key make Add throw ArgumentException. The
                            // loop then stops, warmupDone stays false and the previous documents
                            // stay in place.
                            documents.Add(cacheKey, xmlDocument);
                        }
                        // Replaced whole, so lookups reading it without the lock see either the
                        // old or the new documents.
                        this.internalCache = documents;

                        warmupDone = true;
                    }
                }
            }
        }

        /// <summary>
        /// Monitor locks are reentrant, so the WarmUp call below can take the same lock again while
        /// this one is held.
        /// </summary>
        public override void ClearCache()
        {
            lock (lockObject)
            {
                base.ClearCache();
                warmupDone = false;
                this.WarmUp();
            }
        }

        /// <summary>
        /// Each call builds a new model from the XML, so callers may change the result without
        /// affecting other lookups.
        /// </summary>
        public override LocationRefDataModel Get(string key)
        {
            if (!warmupDone)
                this.WarmUp();

            string code = key;
            string version;
            string norm;
            // For a composed key, GetKeyPart overwrites code with the code part. For a plain key,
            // the whole key is the code and the current version and norm are used.
            if (CacheKeyHelper.IsComposedKey(key))
            {
                CacheKeyHelper.GetKeyPart(key, out code, out version, out norm);
            }
            else
            {
                ReferenceDataVersionDataContract latestVersion = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
                version = latestVersion.Version;
                norm = latestVersion.Norm;
            }

            // Picks the loaded document for this norm and version; the language part of the
            // dictionary key is left to CacheHelper.
            XmlDocument xml = CacheHelper.GetXmlDocForLanguage(this.internalCache, norm, version);
            // The first Location with that code at any depth; ToXPathLiteral quotes the code so
            // that apostrophes cannot break the expression.
            XmlNode node = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(code) + "]");
            if (node != null)
            {
                return this.CreateInstanceFromXmlNode(xml, node);
            }
            // An unknown code gives null rather than throwing.
            return null;
        }

        /// <summary>
        /// Overrides only the returned copy's DefaultLanguage; the Lang attribute of the document
        /// stays as it was.
        /// </summary>
        public LocationRefDataModel Get(string key, string defaultLanguage)
        {
            LocationRefDataModel model = this.Get(key);
            model.DefaultLanguage.Value = defaultLanguage;
            return model;
        }

        /// <summary>
        /// Builds the composed key that Get(string) splits back into the same three parts.
        /// </summary>
        public LocationRefDataModel Get(string code, string version, string norm)
        {
            var key = CacheKeyHelper.GetKey(code, version, norm);
            return Get(key);
        }

        /// <summary>
        /// Recursive: when the parent is also a Location it builds the parent too, so the result
        /// carries the whole ancestor chain up to the Locations root.
        /// </summary>
        private LocationRefDataModel CreateInstanceFromXmlNode(XmlDocument xml, XmlNode node)
        {
            // An element without attributes yields null, and callers that read model.Code then
            // fail.
            if (node.Attributes.Count > 0)
            {
                var model = new LocationRefDataModel();
                model.Code.Value = node.Attributes.GetNamedItem("Code").InnerText;
                // Language is optional and becomes an empty string when absent. Lang on the root
                // falls back to the default culture code.
                model.Language.Value = node.Attributes.GetNamedItem("Language") != null ?
                    node.Attributes.GetNamedItem("Language").Value : string.Empty;
                // xml.DocumentElement is the Locations root, whatever declaration comes before it.
                model.DefaultLanguage.Value = xml.DocumentElement.Attributes.GetNamedItem("Lang") != null ?
                    xml.DocumentElement.Attributes.GetNamedItem("Lang").InnerText : CultureHelper.DefaultLanguageCode;
                model.Version.Value = xml.DocumentElement.Attributes.GetNamedItem("Version").InnerText;
                model.Norm.Value = xml.DocumentElement.Attributes.GetNamedItem("Norm").InnerText;
                model.Description.Value = node.Attributes.GetNamedItem("Desc").InnerText;
                model.HtmlCode.Value = node.Attributes.GetNamedItem("Desc").InnerText;
                // Code, Desc and Level must exist, and Level must parse as an integer, or this
                // throws.
                model.Level.Value = int.Parse(node.Attributes.GetNamedItem("Level").InnerText);
                model.NotSelectable.Value = false;
                // CallingCode is only set when the attribute exists and is not empty; otherwise
                // the model keeps its own default.
                if (node.Attributes.GetNamedItem("CallingCode") != null
                    && !string.IsNullOrEmpty(node.Attributes.GetNamedItem("CallingCode").Value))
                {
                    model.CallingCode.Value = node.Attributes.GetNamedItem("CallingCode").InnerText;
                }

                // The Locations root is not named Location, so recursion stops at the top-level
                // locations.
                if (node.ParentNode != null && node.ParentNode.Name.Equals("Location"))
                {
                    model.ParentLocationCode.Value = node.ParentNode.Attributes.GetNamedItem("Code").InnerText;
                    model.ParentLocationVersion.Value = model.Version;
                    model.ParentLocationNorm.Value = model.Norm;

                    model.ParentLocation = new LocationRefDataModelValueNode();
                    model.ParentLocation.Value = CreateInstanceFromXmlNode(xml, node.ParentNode);
                }
                return model;
            }
            return null;
        }

        /// <summary>
        /// Requires a non-null searchText, because GetNodeListByParent lowercases it. Only matches
        /// that have no children are kept, and each is inserted at index 0, so the list comes out
        /// in reverse document order.
        /// </summary>
        public List<LocationRefDataModel> SearchTreeNodesInParent(string parentCode, string searchText)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNodeList nodeList = GetNodeListByParent(parentCode, searchText, xml);
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    var model = this.CreateInstanceFromXmlNode(xml, node);
                    // Looks the code up again through a separate XPath query on the current
                    // document rather than using the child nodes of the matched node.
                    var children = Instance.GetChildrenByParentLocation(model.Code);
                    if (children == null || children.Count() <= 0)
                        list.Insert(0, model);
                }
            }
            return list;
        }

        public List<LocationRefDataModel> SearchTreeNodes(string searchText)
        {
            return SearchTreeNodes(searchText, null);
        }

        /// <summary>
        /// Each match starts a walk up its ancestors, re-finding every parent by its code. At every
        /// step a node is kept only if it has no children, and kept nodes go to the front of the
        /// list.
        /// </summary>
        public List<LocationRefDataModel> SearchTreeNodes(string searchText, string codePrefix)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNodeList nodeList = GetNodeList(searchText, xml, codePrefix);
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    XmlNode currentNode = node;
                    LocationRefDataModel model = this.CreateInstanceFromXmlNode(xml, currentNode);
                    var children = Instance.GetChildrenByParentLocation(model.Code);
                    if (children == null || children.Count() <= 0)
                        list.Insert(0, model);
                    // ParentLocationCode is only set when the XML parent is a Location, so the
                    // walk ends below the Locations root.
                    while (model.ParentLocationCode.Value != null
                        && currentNode.ParentNode != null
                        && currentNode.ParentNode.Name.Equals("Location"))
                    {
                        // Finds the first Location with the parent's code anywhere in the
                        // document, not necessarily node.ParentNode itself.
                        currentNode = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(model.ParentLocationCode.Value) + "]");
                        model = this.CreateInstanceFromXmlNode(xml, currentNode);
                        children = Instance.GetChildrenByParentLocation(model.Code);
                        if (children == null || children.Count() <= 0)
                            list.Insert(0, model);
                    }
                }
            }
            return list;

        }

        /// <summary>
        /// Every match, leaf or not, appended in document order with no parent walk.
        /// </summary>
        public List<LocationRefDataModel> SearchTreeNodesWithoutAncestors(string searchText)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNodeList nodeList = GetNodeList(searchText, xml);
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    var model = this.CreateInstanceFromXmlNode(xml, node);
                    list.Add(model);
                }
            }
            return list;

        }

        /// <summary>
        /// Builds an XPath string literal. "abc" becomes 'abc', "O'Brien" becomes "O'Brien" in
        /// double quotes, and a'b"c becomes concat('a',"'",'b"c'). Null is treated as an empty
        /// literal.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
                return "''";
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // Each apostrophe ends the single-quoted piece, adds it as a double-quoted piece, and
            // opens a new single-quoted piece.
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        private static XmlNodeList GetNodeList(string searchText, XmlDocument xml)
        {
            return GetNodeList(searchText, xml, null);
        }

        private static XmlNodeList GetNodeList(string searchText, XmlDocument xml, string codePrefix)
        {
            if (string.IsNullOrWhiteSpace(codePrefix))
            {
                return xml.SelectNodes("//Location[contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')," + ToXPathLiteral(searchText.ToLower()) + ") or contains(@Code," + ToXPathLiteral(searchText.ToLower()) + ")]");
            }
            else
            {
                // With a prefix, a node must start with that code and also match the text on Desc
                // or Code.
                return xml.SelectNodes("//Location[starts-with(@Code," + ToXPathLiteral(codePrefix) + ") and (contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')," + ToXPathLiteral(searchText.ToLower()) + ") or contains(@Code," + ToXPathLiteral(searchText.ToLower()) + "))]");
            }
        }

        /// <summary>
        /// Searches below a Level 1 Location with the given code, matching on Desc or Code like
        /// GetNodeList.
        /// </summary>
        private static XmlNodeList GetNodeListByParent(string parentCode, string searchText, XmlDocument xml)
        {
            return xml.SelectNodes("//Location[@Level='1' and @Code= " + ToXPathLiteral(parentCode) + "]//Location[contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')," + ToXPathLiteral(searchText.ToLower()) + ") or contains(@Code," + ToXPathLiteral(searchText.ToLower()) + ")]");
        }

        /// <summary>
        /// Takes Level 1 locations at any depth and returns them as children of a new root node,
        /// ordered by Description with the default string comparison.
        /// </summary>
        public NodeBase<LocationRefDataModelValueNode> GetAllCountries()
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNodeList nodeList = xml.SelectNodes("//Location[@Level='1']");
            var tree = new NodeBase<LocationRefDataModelValueNode>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    tree.AddChildNode(new LocationRefDataModelValueNode(CreateInstanceFromXmlNode(xml, node)));
                }
            }
            var sorted = new NodeBase<LocationRefDataModelValueNode>();
            // The results go into a second node because the first tree's children are only
            // enumerated, not reordered in place.
            sorted.AddChildNodes(tree.OrderBy(o => o.Value.Description.Value).ToList());
            return sorted;
        }

        /// <summary>
        /// Returns only the direct children of the Locations root. A null or empty list, or one
        /// whose first entry is "", returns every root: ["", "DE"] gives all roots, while ["DE"]
        /// gives only DE.
        /// </summary>
        public IEnumerable<LocationRefDataModel> GetLocationRoots(IList<string> parentLocationCodes)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNodeList nodeList = xml.SelectNodes("//Locations/Location");
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (nodeList.Count > 0)
            {
                // Only the first entry is tested for emptiness; later empty entries simply match
                // nothing.
                if (parentLocationCodes != null && parentLocationCodes.Count > 0 && parentLocationCodes[0] != string.Empty)
                {
                    foreach (XmlNode node in nodeList)
                    {
                        if (parentLocationCodes.Contains(node.Attributes.GetNamedItem("Code").InnerText))
                        {
                            list.Add(this.CreateInstanceFromXmlNode(xml, node));
                        }
                    }
                }
                else
                {
                    foreach (XmlNode node in nodeList)
                    {
                        list.Add(this.CreateInstanceFromXmlNode(xml, node));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Direct children only, in document order; an unknown code gives an empty list.
        /// </summary>
        public IEnumerable<LocationRefDataModel> GetChildrenByParentLocation(string parentCode)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNode node = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(parentCode) + "]");
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (node != null && node.ChildNodes != null)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    list.Add(this.CreateInstanceFromXmlNode(xml, childNode));
                }
            }
            return list;
        }

        /// <summary>
        /// Counts the child nodes without building models, and returns 0 for an unknown code.
        /// </summary>
        public int GetNumberOfChildrenByParentLocation(string parentCode)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNode node = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(parentCode) + "]");
            if (node != null && node.ChildNodes != null)
            {
                return node.ChildNodes.Count;
            }
            return 0;
        }

        /// <summary>
        /// Depth-first, each node before its descendants. For A with children B (holding B1) and C,
        /// the result is B, B1, C, without A itself.
        /// </summary>
        public IEnumerable<LocationRefDataModel> GetChildrenByParentLocationRecursively(string parentCode)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNode node = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(parentCode) + "]");
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (node != null && node.ChildNodes != null)
            {
                list.AddRange(this.GetChildrenByParentLocationRecursively(xml, node.ChildNodes));
            }
            return list;
        }

        /// <summary>
        /// Gathers the list level by level through recursion, so very deep trees use matching stack
        /// depth.
        /// </summary>
        private IEnumerable<LocationRefDataModel> GetChildrenByParentLocationRecursively(XmlDocument xml, XmlNodeList nodes)
        {
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    list.Add(this.CreateInstanceFromXmlNode(xml, node));

                    if (node.ChildNodes != null)
                    {
                        list.AddRange(this.GetChildrenByParentLocationRecursively(xml, node.ChildNodes));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Starts at the parent of the location, so the location itself is left out. Nearest comes
        /// first: a city under a region under a country gives region, then country.
        /// </summary>
        public IEnumerable<LocationRefDataModel> GetParentLocationRecursively(string locationCode)
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNode node = xml.SelectSingleNode("//Location[@Code=" + ToXPathLiteral(locationCode) + "]");
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            if (node != null && node.ParentNode != null)
            {
                list.AddRange(this.GetParentLocationRecursively(xml, node.ParentNode));
            }
            return list;
        }

        private IEnumerable<LocationRefDataModel> GetParentLocationRecursively(XmlDocument xml, XmlNode node)
        {
            List<LocationRefDataModel> list = new List<LocationRefDataModel>();
            // Stops at the Locations root or any other non-Location parent, ending the chain.
            if (node.Name == "Location")
            {
                list.Add(this.CreateInstanceFromXmlNode(xml, node));

                if (node.ParentNode != null)
                {
                    list.AddRange(this.GetParentLocationRecursively(xml, node.ParentNode));
                }
            }
            return list;
        }

        /// <summary>
        /// Removes only from the base cache, which this class never fills through AddInternal; the
        /// XML documents are untouched.
        /// </summary>
        public override void RemoveSingleEntry(string key)
        {
            Remove(key);
        }

        /// <summary>
        /// Flattens every Location at any depth into direct children of one node, in document
        /// order, with each model still carrying its ancestor chain.
        /// </summary>
        public NodeBase<LocationRefDataModelValueNode> GetAllAsNodeList()
        {
            ReferenceDataVersionDataContract dataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = this.internalCache.GetXmlDocForLanguage(dataContract.Norm, dataContract.Version);
            XmlNodeList nodeList = xml.SelectNodes("//Location");

            var tree = new NodeBase<LocationRefDataModelValueNode>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    tree.AddChildNode(new LocationRefDataModelValueNode(CreateInstanceFromXmlNode(xml, node)));
                }
            }
            return tree;
        }

        /// <summary>
        /// Returns an HTML img tag, or an empty string when the static content helper throws
        /// ArgumentException.
        /// </summary>
        public string GetFlagUrl(string key)
        {
            try
            {
                // The key is lowercased, so "DE" asks for images\countryflags\de.png. A null key
                // throws NullReferenceException, which is not caught.
                string url = ServiceLocator.GetService<IStaticContentHelper>().GetFileUrl(countryFlagPath + key.ToLower() + ".png");
                var img = "<img src='" + url + "'/>";
                return img;
            }
            catch (ArgumentException)
            {
                // Only ArgumentException is turned into an empty result; other exceptions reach
                // the caller.
                return string.Empty;
            }
        }

    }
}
