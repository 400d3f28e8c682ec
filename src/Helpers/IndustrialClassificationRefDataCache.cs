/*
 * Serves industrial classification records from XML files held in memory, not through the base
 * cache's per-key store. WarmUp loads every file in the configured folder, keys each document by
 * its root Norm, Version and Lang attributes, and swaps the whole set into internalCache at once.
 * Get, the two tree searches, GetRoots and GetChildrenByParent choose a document with
 * CacheHelper.GetXmlDocForLanguage and run XPath queries on it, building new models from the
 * matching nodes on each call. When no version or norm is given, they come from
 * ReferenceDataCurrentVersionNormCache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using Fenlalio.CommonLibrary.Caching;
using Fenlalio.CommonLibrary.MvcLib.STS;
using Fenlalio.ReferenceData.Mvc.Core.Models;
using Fenlalio.ReferenceData.Services.Contracts;
using Fenlalio.ReferenceData.Services.Contracts.Core;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    public class IndustrialClassificationRefDataCache : Cache<string, IndustrialClassificationRefDataModel>
    {
        internal const string ReferenceDataName = "IndustrialClassificationRefData";
        private static IndustrialClassificationRefDataCache _instance;
        /// <summary>
        /// Created lazily with double-checked locking. The constructor runs WarmUp while this lock
        /// is still held, which works because the same thread may re-enter lockObject.
        /// </summary>
        public static IndustrialClassificationRefDataCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new IndustrialClassificationRefDataCache();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Replaced whole under lockObject at the end of WarmUp; lookups read it without locking
        /// and see either the old or the new documents, never a half-filled set.
        /// </summary>
        private Dictionary<string, XmlDocument> internalCache = new Dictionary<string, XmlDocument>();
        
        private IndustrialClassificationRefDataCache()
        {
            WarmUp();
        }

        /// <summary>
        /// Entries come only from the loaded XML documents, so there is no per-key load path.
        /// </summary>
        protected override IndustrialClassificationRefDataModel AddInternal(string key)
        {
            throw new NotSupportedException("All items must be in xml document");
        }

        public override ConcurrentDictionary<string, IndustrialClassificationRefDataModel> GetAll()
        {
            throw new NotSupportedException("It is not possible to return all nodes at once!");
        }

        /// <summary>
        /// Double-checked on the static warmupDone flag. Documents go into a local dictionary and
        /// are published only after every file has loaded.
        /// </summary>
        public override void WarmUp()
        {
            if (!warmupDone)
            {
                lock (lockObject)
                {
                    if (!warmupDone)
                    {
                        // The setting and the name are joined with no separator, so CacheFolder
                        // must end with one. For example, "D:\data\" gives
                        // "D:\data\IndustrialClassificationRefData".
                        string path = string.Format("{0}{1}", ConfigurationManager.AppSettings["CacheFolder"], ReferenceDataName);
                        var documents = new Dictionary<string, XmlDocument>();

                        foreach (string fileName in Directory.EnumerateFiles(path))
                        {
                            var xml = new XmlDocument();
                            using (XmlTextReader xmlReader = new XmlTextReader(fileName))
                            {
                                // With namespace processing off, xmlns declarations are read as
                                // plain attributes and elements carry no namespace, so the
                                // unprefixed XPath names used in this class can match them.
                                xmlReader.Namespaces = false;
                                xml.Load(xmlReader);
                            }
                            // Builds Norm_Version_Lang; for example, Norm "N", Version "2" and
                            // Lang "en" give "N_2_en". If a file's root is not
                            // IndustrialClassifications, or it lacks one of these attributes, this
                            // line throws and the warm-up stops with the previous documents and
                            // warmupDone left as they were.
                            string key = string.Format("{0}_{1}_{2}", xml.SelectSingleNode("IndustrialClassifications").Attributes["Norm"].Value, xml.SelectSingleNode("IndustrialClassifications").Attributes["Version"].Value, xml.SelectSingleNode("IndustrialClassifications").Attributes["Lang"].Value);

                            // Dictionary.Add throws on a duplicate key, so two files with the same
                            // norm, version and language stop the whole load.
                            documents.Add(key, xml);
                        }
                        internalCache = documents;

                        // Set only after a successful load, so a failed load is tried again on the
                        // next Get.
                        warmupDone = true;
                    }
                }
            }
        }

        /// <summary>
        /// The base store is never filled here. Clearing the flag and calling WarmUp inside the
        /// same lock reloads the files, and readers keep the old documents until the swap.
        /// </summary>
        public override void ClearCache()
        {
            lock (lockObject)
            {
                base.ClearCache();
                warmupDone = false;
                WarmUp();
            }
        }

        /// <summary>
        /// The key is either composed (code, version, norm as parsed by CacheKeyHelper) or a bare
        /// code, which is then resolved against the current version and norm.
        /// </summary>
        public override IndustrialClassificationRefDataModel Get(string key)
        {
            if (!warmupDone)
            {
                WarmUp();
            }

            string indClass = key;
            string version;
            string norm;

            if (CacheKeyHelper.IsComposedKey(key))
            {
                CacheKeyHelper.GetKeyPart(key, out indClass, out version, out norm);
            }
            else
            {
                ReferenceDataVersionDataContract versionNormDataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);

                version = versionNormDataContract.Version;
                norm = versionNormDataContract.Norm;
            }

            var xml = CacheHelper.GetXmlDocForLanguage(internalCache, norm, version);
            // The code is quoted through ToXPathLiteral. "//" searches nested IndClass elements at
            // any depth and takes the first match in document order. An unknown code returns null.
            var node = xml.SelectSingleNode("//IndClass[@Code=" + ToXPathLiteral(indClass) + "]");
            if (node != null)
            {
                return CreateInstanceFromXmlNode(xml, node);
            }

            return null;
        }

        /// <summary>
        /// Composes the key and sends it through Get, which splits it again into code, version and
        /// norm in that order.
        /// </summary>
        public IndustrialClassificationRefDataModel Get(string code, string version, string norm)
        {
            string key = CacheKeyHelper.GetKey(code, version, norm);
            return this.Get(key);
        }

        /// <summary>
        /// Version and Norm come from the document's root element. Returns null for a node with no
        /// attributes, such as a text or whitespace child.
        /// </summary>
        private IndustrialClassificationRefDataModel CreateInstanceFromXmlNode(XmlDocument xml, XmlNode node)
        {
            // Each required attribute is read with GetNamedItem, so an IndClass element missing
            // Code, Desc, DivisionCode, GroupCode or ClassCode throws here.
            if (node.Attributes.Count > 0)
            {
                IndustrialClassificationRefDataModel model = new IndustrialClassificationRefDataModel();
                model.Code.Value = node.Attributes.GetNamedItem("Code").InnerText;
                model.Version.Value = xml.DocumentElement.Attributes.GetNamedItem("Version").InnerText;
                model.Norm.Value = xml.DocumentElement.Attributes.GetNamedItem("Norm").InnerText;
                model.Description.Value = node.Attributes.GetNamedItem("Desc").InnerText;
                model.DivisionCode.Value = node.Attributes.GetNamedItem("DivisionCode").InnerText;
                model.GroupCode.Value = node.Attributes.GetNamedItem("GroupCode").InnerText;
                model.ClassCode.Value = node.Attributes.GetNamedItem("ClassCode").InnerText;
                // Only a node nested inside another IndClass gets parent fields. Top-level nodes
                // under the root leave them unset.
                if (node.ParentNode != null && node.ParentNode.Name.Equals("IndClass"))
                {
                    model.ParentCode.Value = node.ParentNode.Attributes.GetNamedItem("Code").InnerText;
                    model.ParentVersion.Value = model.Version;
                    model.ParentNorm.Value = model.Norm;
                }
                return model;
            }

            return null;
        }

        /// <summary>
        /// For each match, this climbs through its ancestors, inserting each one at index 0. If
        /// match C sits under B under A, the list becomes A, B, C. A later match D under A then
        /// gives A, D, A, B, C, so later chains come first and shared ancestors repeat.
        /// </summary>
        public List<IndustrialClassificationRefDataModel> SearchTreeNodes(string searchText)
        {
            ReferenceDataVersionDataContract versionNormDataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = CacheHelper.GetXmlDocForLanguage(internalCache, versionNormDataContract.Norm, versionNormDataContract.Version);
            XmlNodeList nodeList = GetNodeList(searchText, xml);

            List<IndustrialClassificationRefDataModel> modelsList = new List<IndustrialClassificationRefDataModel>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    XmlNode childNode = node;
                    var model = this.CreateInstanceFromXmlNode(xml, childNode);
                    modelsList.Insert(0, model);
                    while (childNode.ParentNode != null && childNode.ParentNode.Name.Equals("IndClass"))
                    {
                        // The parent is found again by its code, not through ParentNode, so the
                        // first IndClass in the document with that code is used.
                        childNode = xml.SelectSingleNode("//IndClass[@Code=" + ToXPathLiteral(model.ParentCode.Value) + "]");
                        model = this.CreateInstanceFromXmlNode(xml, childNode);
                        modelsList.Insert(0, model);
                    }
                }
            }

            return modelsList;
        }

        /// <summary>
        /// Returns the matches in document order, with no ancestors added.
        /// </summary>
        public List<IndustrialClassificationRefDataModel> SearchTreeNodesWithoutAncestors(string searchText)
        {
            ReferenceDataVersionDataContract versionNormDataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = CacheHelper.GetXmlDocForLanguage(internalCache, versionNormDataContract.Norm, versionNormDataContract.Version);
            XmlNodeList nodeList = GetNodeList(searchText, xml);

            List<IndustrialClassificationRefDataModel> modelsList = new List<IndustrialClassificationRefDataModel>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    IndustrialClassificationRefDataModel model = this.CreateInstanceFromXmlNode(xml, node);
                    modelsList.Add(model);
                }
            }

            return modelsList;
        }

        private static XmlNodeList GetNodeList(string searchText, XmlDocument xml)
        {
            return xml.SelectNodes("//IndClass[contains(translate(@Desc, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')," + ToXPathLiteral(searchText.ToLower()) + ") or contains(@Code," + ToXPathLiteral(searchText.ToLower()) + ")]");
        }

        /// <summary>
        /// XPath 1.0 literals have no escape character. Text without an apostrophe is wrapped in
        /// single quotes, otherwise in double quotes. Text containing both is split on apostrophes
        /// into concat; for example, It's "x" becomes concat('It',"'",'s "x"').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
            {
                return "''";
            }
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
         
        /// <summary>
        /// Only IndClass elements that are direct children of an IndustrialClassifications element
        /// are returned, in document order.
        /// </summary>
        public IEnumerable<IndustrialClassificationRefDataModel> GetRoots()
        {
            ReferenceDataVersionDataContract versionNormDataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = CacheHelper.GetXmlDocForLanguage(internalCache, versionNormDataContract.Norm, versionNormDataContract.Version);
            XmlNodeList nodeList = xml.SelectNodes("//IndustrialClassifications/IndClass");

            List<IndustrialClassificationRefDataModel> modelsList = new List<IndustrialClassificationRefDataModel>();
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    modelsList.Add(this.CreateInstanceFromXmlNode(xml, node));
                }
            }

            return modelsList;
        }
        
        /// <summary>
        /// Returns the direct children of the first IndClass with that code, not deeper
        /// descendants.
        /// </summary>
        public IEnumerable<IndustrialClassificationRefDataModel> GetChildrenByParent(string parentCode)
        {
            ReferenceDataVersionDataContract versionNormDataContract = ReferenceDataCurrentVersionNormCache.Instance.Get(ReferenceDataName);
            XmlDocument xml = CacheHelper.GetXmlDocForLanguage(internalCache, versionNormDataContract.Norm, versionNormDataContract.Version);
            XmlNode node = xml.SelectSingleNode("//IndClass[@Code=" + ToXPathLiteral(parentCode) + "]");

            List<IndustrialClassificationRefDataModel> modelsList = new List<IndustrialClassificationRefDataModel>();
            // An unknown parentCode gives a null node and an empty list. Whitespace or text
            // children come back as null entries.
            if (node != null && node.ChildNodes != null)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    modelsList.Add(this.CreateInstanceFromXmlNode(xml, childNode));
                }
            }

            return modelsList;
        }

        /// <summary>
        /// Static and shared by singleton creation, WarmUp and ClearCache.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Static, while the documents it guards live on the single instance.
        /// </summary>
        private static bool warmupDone = false;
    }
}
