// Stand-in for the framework's tree model, value nodes, lists and service messages
// (Fenlalio.CommonLibrary.MvcLib.TreeModel, .ValueNodes, .Collections, .SOA).
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.MvcLib.Helpers;
using Fenlalio.CommonLibrary.MvcLib.STS;

namespace Fenlalio.CommonLibrary.MvcLib.TreeModel
{
    /// <summary>A node's children, in the order they were added.</summary>
    public class NodeBase<T> : List<T>
    {
        public void AddChildNode(T node) => Add(node);

        public void AddChildNodes(IEnumerable<T> nodes) => AddRange(nodes);
    }
}

namespace Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes
{
    public class ValueNode<T>
    {
        public ValueNode(T value = default) => Value = value;

        public T Value { get; set; }
    }

    public class StringValueNode : ValueNode<string>
    {
        /// <summary>An unset node reads as "".</summary>
        public static implicit operator string(StringValueNode node) => node?.Value ?? string.Empty;
    }

    public class BoolValueNode : ValueNode<bool?>
    {
    }

    public class IntValueNode : ValueNode<int?>
    {
    }

    /// <summary>A text in several cultures, keyed by culture code ("en", "fr-BE").</summary>
    public class MultiLanguageValue : Dictionary<string, string>
    {
        /// <summary>The text in the current user's language.</summary>
        public string CurrentValue => GetValueFromCulture(UserContext.CurrentUserContext.CurrentLanguage, false);

        /// <summary>
        /// The text of the culture, else of its language part; unless exactCulture is set, then of
        /// the default language, then of any culture.
        /// </summary>
        public string GetValueFromCulture(string cultureCode, bool exactCulture)
        {
            string value;
            if (cultureCode != null && (TryGetValue(cultureCode, out value) || TryGetValue(cultureCode.Split('-')[0], out value)))
            {
                return value;
            }
            if (exactCulture)
            {
                return null;
            }
            return TryGetValue(CultureHelper.DefaultLanguageCode, out value) ? value : Values.FirstOrDefault();
        }
    }
}

namespace Fenlalio.CommonLibrary.Collections
{
    public class CustomList<T> : List<T>
    {
        public CustomList(IEnumerable<T> items) : base(items)
        {
        }
    }
}

namespace Fenlalio.CommonLibrary.SOA
{
    public class CustomListDataContract<T>
    {
        public CustomListDataContract(IEnumerable<T> items) => Items = items.ToList();

        public List<T> Items { get; }

        public int Count => Items.Count;
    }

    /// <summary>A service request; Code, Version and Norm narrow what it asks for where set.</summary>
    public class RequestMessage(IRequestCaller context)
    {
        public IRequestCaller Context { get; } = context;

        public string Code { get; set; }

        public string Version { get; set; }

        public string Norm { get; set; }
    }

    public class ResponseMessage<T>
    {
        public T QueryResult { get; set; }
    }
}
