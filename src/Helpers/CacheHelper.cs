/*
 * Picks one XmlDocument out of a dictionary of documents for the current user's language and runs
 * XPath queries against it. The dictionary is keyed either by language alone or by norm, version
 * and language. Both lookups try the full language tag first, then each dash-separated part in
 * lowercase, then English, and finally whatever document the dictionary yields first. The four
 * node helpers only select a document through these lookups and query it, so they all share the
 * same fallback order.
 */
namespace AlneDex.ReferenceData.Mvc.Client.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Fenlalio.CommonLibrary.MvcLib.STS;

    public static class CacheHelper
    {
        public const int CHUNK_SIZE = 2000;

        /// <summary>
        /// For a language of "fr-BE" the lookup tries the key "fr-BE" as given, then "fr", then
        /// "be", then "en", and then the first value. An empty dictionary makes First throw
        /// InvalidOperationException.
        /// </summary>
        public static XmlDocument GetXmlDocForLanguage(Dictionary<string, XmlDocument> internalCache)
        {
            if (UserContext.CurrentUserContext.CurrentLanguage != null && internalCache.ContainsKey(UserContext.CurrentUserContext.CurrentLanguage))
            {
                return internalCache[UserContext.CurrentUserContext.CurrentLanguage];
            }
            if (UserContext.CurrentUserContext.CurrentLanguage != null)
            {
                string[] sArrLang = UserContext.CurrentUserContext.CurrentLanguage.Split('-');
                for (int i = 0; i < sArrLang.Count(); i++)
                {
                    if (!string.IsNullOrWhiteSpace(sArrLang[i]) && internalCache.ContainsKey(sArrLang[i].ToLower()))
                    {
                        return internalCache[sArrLang[i].ToLower()];
                    }
                }
            }
            if (internalCache.ContainsKey("en"))
            {
                return internalCache["en"];
            }
            return internalCache.Values.First();
        }

        /// <summary>
        /// This extension form uses keys that join norm, version and language with underscores. For
        /// norm "N", version "3" and language "fr-BE" it tries "N_3_fr-BE", "N_3_fr", "N_3_be",
        /// then "N_3_en". The final fallback takes the first value of the whole dictionary, which
        /// may belong to another norm or version.
        /// </summary>
        public static XmlDocument GetXmlDocForLanguage(this Dictionary<string, XmlDocument> internalCache, string norm,
            string version)
        {
            if (UserContext.CurrentUserContext.CurrentLanguage != null)
            {
                string key = $"{norm}_{version}_{UserContext.CurrentUserContext.CurrentLanguage}";
                if (internalCache.ContainsKey(key))
                {
                    return internalCache[key];
                }

                string[] sArrLang = UserContext.CurrentUserContext.CurrentLanguage.Split('-');
                for (int i = 0; i < sArrLang.Count(); i++)
                {
                    if (!string.IsNullOrWhiteSpace(sArrLang[i]))
                    {
                        key = $"{norm}_{version}_{sArrLang[i].ToLower()}";
                        if (internalCache.ContainsKey(key))
                        {
                            return internalCache[key];
                        }
                    }
                }
            }

            if (internalCache.ContainsKey($"{norm}_{version}_en"))
            {
                return internalCache[$"{norm}_{version}_en"];
            }

            return internalCache.Values.First();
        }

        /// <summary>
        /// SelectNodes yields an empty list and SelectSingleNode yields null when the XPath matches
        /// nothing in the chosen document.
        /// </summary>
        public static XmlNodeList GetNodeList(Dictionary<string, XmlDocument> internalCache, string xpath)
        {
            var doc = GetXmlDocForLanguage(internalCache);
            return doc.SelectNodes(xpath);
        }

        public static XmlNode GetNode(Dictionary<string, XmlDocument> internalCache, string xpath)
        {
            var doc = GetXmlDocForLanguage(internalCache);
            return doc.SelectSingleNode(xpath);
        }

        public static XmlNodeList GetNodeList(Dictionary<string, XmlDocument> internalCache, string norm, string version,
            string xpath)
        {
            var doc = GetXmlDocForLanguage(internalCache, norm, version);
            return doc.SelectNodes(xpath);
        }

        public static XmlNode GetNode(Dictionary<string, XmlDocument> internalCache, string norm, string version,
            string xpath)
        {
            var doc = GetXmlDocForLanguage(internalCache, norm, version);
            return doc.SelectSingleNode(xpath);
        }
    }
}
