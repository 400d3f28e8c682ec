// Stand-in for the reference-data models of the framework (Fenlalio.ReferenceData.Mvc.Core.Models):
// the models, their value-node wrappers, and the adapter that builds them from data contracts.
using System;
using System.Reflection;
using Fenlalio.CommonLibrary.MvcLib.TreeModel;
using Fenlalio.CommonLibrary.MvcLib.TreeModel.ValueNodes;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.ReferenceData.Mvc.Core.Models
{
    public class RefDataModel
    {
        public StringValueNode Code { get; } = new StringValueNode();

        public StringValueNode Version { get; } = new StringValueNode();

        public StringValueNode Norm { get; } = new StringValueNode();
    }

    public class CategoryRefDataModel : RefDataModel
    {
        public StringValueNode Description { get; } = new StringValueNode();

        public BoolValueNode NotSelectableForInterests { get; } = new BoolValueNode();

        public BoolValueNode NotSelectableForMainCategory { get; } = new BoolValueNode();

        public BoolValueNode HasChilds { get; } = new BoolValueNode();

        public BoolValueNode VisibleNode { get; } = new BoolValueNode();

        public StringValueNode ParentCategoryCode { get; } = new StringValueNode();

        public StringValueNode ParentCategoryVersion { get; } = new StringValueNode();

        public StringValueNode ParentCategoryNorm { get; } = new StringValueNode();
    }

    public class LocationRefDataModel : RefDataModel
    {
        public StringValueNode Language { get; } = new StringValueNode();

        public StringValueNode DefaultLanguage { get; } = new StringValueNode();

        public StringValueNode Description { get; } = new StringValueNode();

        public StringValueNode HtmlCode { get; } = new StringValueNode();

        public IntValueNode Level { get; } = new IntValueNode();

        public BoolValueNode NotSelectable { get; } = new BoolValueNode();

        public StringValueNode CallingCode { get; } = new StringValueNode();

        public StringValueNode ParentLocationCode { get; } = new StringValueNode();

        public StringValueNode ParentLocationVersion { get; } = new StringValueNode();

        public StringValueNode ParentLocationNorm { get; } = new StringValueNode();

        public LocationRefDataModelValueNode ParentLocation { get; set; }
    }

    public class IndustrialClassificationRefDataModel : RefDataModel
    {
        public StringValueNode Description { get; } = new StringValueNode();

        public StringValueNode DivisionCode { get; } = new StringValueNode();

        public StringValueNode GroupCode { get; } = new StringValueNode();

        public StringValueNode ClassCode { get; } = new StringValueNode();

        public StringValueNode ParentCode { get; } = new StringValueNode();

        public StringValueNode ParentVersion { get; } = new StringValueNode();

        public StringValueNode ParentNorm { get; } = new StringValueNode();
    }

    public class CategoryTypeRefDataModel : RefDataModel
    {
    }

    public class CommercialTermRefDataModel : RefDataModel
    {
    }

    public class CultureRefDataModel : RefDataModel
    {
    }

    public class LanguageRefDataModel : RefDataModel
    {
    }

    public class CurrencyRefDataModel : RefDataModel
    {
        public MultiLanguageValue Description { get; set; }

        public MultiLanguageValue HtmlCode { get; set; }

        public BoolValueNode IsActive { get; } = new BoolValueNode();
    }

    public class TimeZoneRefDataModel : RefDataModel
    {
        public MultiLanguageValue Description { get; set; }

        public BoolValueNode IsActive { get; } = new BoolValueNode();
    }

    public class CategoryTypeRefDataModelValueNode(CategoryTypeRefDataModel value = null) : ValueNode<CategoryTypeRefDataModel>(value);

    public class CommercialTermRefDataModelValueNode(CommercialTermRefDataModel value = null) : ValueNode<CommercialTermRefDataModel>(value);

    public class CultureRefDataModelValueNode(CultureRefDataModel value = null) : ValueNode<CultureRefDataModel>(value);

    public class CurrencyRefDataModelValueNode(CurrencyRefDataModel value = null) : ValueNode<CurrencyRefDataModel>(value);

    public class LanguageRefDataModelValueNode(LanguageRefDataModel value = null) : ValueNode<LanguageRefDataModel>(value);

    public class LocationRefDataModelValueNode(LocationRefDataModel value = null) : ValueNode<LocationRefDataModel>(value);

    public class TimeZoneRefDataModelValueNode(TimeZoneRefDataModel value = null) : ValueNode<TimeZoneRefDataModel>(value);

    /// <summary>
    /// Builds models from data contracts: each contract property fills the model's property of the
    /// same name, or that property's value node.
    /// </summary>
    public static class CoreModelsAdapter
    {
        public static TModel Transform<TModel, TContract>(TModel model, TContract contract) where TModel : class, new()
        {
            return contract == null ? null : (TModel)Fill(model ?? new TModel(), contract);
        }

        public static NodeBase<TNode> Transform<TNode, TContract>(NodeBase<TNode> nodes, CustomListDataContract<TContract> list)
        {
            if (list == null)
            {
                return null;
            }
            nodes = nodes ?? new NodeBase<TNode>();
            Type modelType = typeof(TNode).GetProperty("Value").PropertyType;
            foreach (TContract contract in list.Items)
            {
                nodes.AddChildNode((TNode)Activator.CreateInstance(typeof(TNode), Fill(Activator.CreateInstance(modelType), contract)));
            }
            return nodes;
        }

        private static object Fill(object model, object contract)
        {
            foreach (PropertyInfo source in contract.GetType().GetProperties())
            {
                PropertyInfo target = model.GetType().GetProperty(source.Name);
                if (target == null)
                {
                    continue;
                }
                if (target.PropertyType.IsAssignableFrom(source.PropertyType))
                {
                    target.SetValue(model, source.GetValue(contract));
                }
                else
                {
                    object node = target.GetValue(model);
                    node.GetType().GetProperty("Value").SetValue(node, source.GetValue(contract));
                }
            }
            return model;
        }
    }
}
