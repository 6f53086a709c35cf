/*
 * Collects the XML element names and then the attribute names that migration code writes or looks
 * up, each as a compile-time string constant.
 */
namespace MigrationLib
{
    /// <summary>
    /// Element and attribute names of the XML documents, as the migration steps spell them.
    /// </summary>
    internal static class WwiseDocumentLiterals
    {
        /// <summary>
        /// Element names. XML names are case-sensitive, so each value must match the tag exactly as
        /// it appears in existing documents, or lookups find nothing.
        /// </summary>
        internal const string ELEMENT_CHILDREN_LIST = "ChildrenList";
        internal const string ELEMENT_PROPERTY_LIST = "PropertyList";
        internal const string ELEMENT_COMMENT = "Comment";
        internal const string ELEMENT_EXCLUDED_PLATFORM_LIST = "ExcludedPlatformList";
        internal const string ELEMENT_BUS = "Bus";
        internal const string ELEMENT_AUX_BUS = "AuxBus";
        internal const string ELEMENT_EFFECT_INFO = "EffectInfo";
        internal const string ELEMENT_EFFECT_REF = "EffectRef";
        internal const string ELEMENT_ELEMENT_LIST = "ElementList";
        internal const string ELEMENT_ELEMENT = "Element";
        internal const string ELEMENT_OBJECT_REF = "ObjectRef";

        /// <summary>
        /// Attribute names. As const fields, these values are copied into calling code at compile
        /// time, so another assembly keeps the old value until it is rebuilt.
        /// </summary>
        internal const string ATTRIBUTE_NAME = "Name";
        internal const string ATTRIBUTE_ID = "ID";
        internal const string ATTRIBUTE_VALUE = "Value";
        internal const string ATTRIBUTE_TYPE = "Type";
        internal const string ATTRIBUTE_PLATFORM = "Platform";
        internal const string ATTRIBUTE_COMPANY_ID = "CompanyID";
        internal const string ATTRIBUTE_PLUGIN_ID = "PluginID";
        internal const string ATTRIBUTE_PLUGIN_NAME = "PluginName";
        internal const string ATTRIBUTE_INDEX = "Index";
    }
}
