/*
 * Builds a reverse lookup from an XML mapping file, where each item's text maps to the list of
 * Name attributes of the elements that contain it. WarmUp reads the whole file, first when the
 * singleton is created and again whenever AddInternal meets a key that is not yet stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using Fenlalio.CommonLibrary.Caching;

namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    public class TypeContractCategoryBaseCacheManager : Cache<string, List<string>>
    {
        private static object lockObject = new Object();

        private static TypeContractCategoryBaseCacheManager _instance;

        public static TypeContractCategoryBaseCacheManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new TypeContractCategoryBaseCacheManager();
                            // Warm-up runs inside the same lock as creation, and the nested lock
                            // in WarmUp re-enters it.
                            _instance.WarmUp();
                        }
                    }
                }
                return _instance;
            }
        }

        private TypeContractCategoryBaseCacheManager()
        {
           
        }

        public override void WarmUp()
        {
            lock (lockObject)
            {
                Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();

                XmlDocument document = new XmlDocument();
                // The file lies under the folder named by the FunctionalDomainFolder app setting,
                // at Caching/TypeContractCategoryMappingBaseData/Mapping.xml.
                document.Load(System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings["FunctionalDomainFolder"], "Caching", "TypeContractCategoryMappingBaseData", "Mapping.xml"));

                // The walk goes three levels down: top-level nodes, then their children carrying a
                // Name attribute, then those children's own nodes, whose text becomes the key. For
                // example, an element A containing X and Y, plus an element B containing X, yields
                // X mapped to A and B, and Y mapped to A.
                foreach (XmlNode node in document.ChildNodes)
                {
                    foreach (XmlNode xmlNode in node.ChildNodes)
                    {
                        foreach (XmlNode item in xmlNode.ChildNodes)
                        {
                            List<string> chList;
                            result.TryGetValue(item.InnerText, out chList);
                            if (chList == null)
                            {
                                chList = new List<string>();
                                chList.Add(xmlNode.Attributes["Name"].Value);
                                result.Add(item.InnerText, chList);
                            }
                            else
                            {
                                chList.Add(xmlNode.Attributes["Name"].Value);
                            }
                        }
                    }
                }

                foreach (var res in result)
                {
                    Add(res.Key, res.Value);
                }
            }
        }

        protected override List<string> AddInternal(string key)
        {
            if (!this.ContainsKey(key))
            {
                lock (lockObject)
                {
                    if (!this.ContainsKey(key))
                    {
                        // The key is checked again under the lock so that only one thread reloads
                        // the file for a missing key.
                        WarmUp();
                    }
                }
            }

            if (this.ContainsKey(key))
            {
                return this.Get(key);
            }
            else
            {
                // A key the file does not list yields a new empty list on each call.
                return new List<string>();
            }
        }
    }
}
