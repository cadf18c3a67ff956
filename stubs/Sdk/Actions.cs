// Stand-in for the capture host's SDK (PriraTor.Connectors.Sdk.Client.Actions and its Upload and
// ServiceClient namespaces): the action interfaces and what they pass, only what the connector uses.
using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    /// <summary>
    /// What every action has: the definitions of its settings.
    /// </summary>
    public interface IConnectorAction
    {
        bool SettingDefinitions(IContext context, ISettings action_settings);
    }

    public interface IJobOutputDocument : IConnectorAction
    {
        ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings,
            string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }

    public interface IRoutingOutputDocument : IConnectorAction
    {
        ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings,
            string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }

    public interface IRoutingImportDocuments : IConnectorAction
    {
        ActionResult ImportDocuments(IContext context, ISettings connection_settings,
            ISettings import_documents_settings, IEnumerable<string> files_to_import,
            IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path,
            IDocumentReferenceCollection document_references);
    }

    public interface IKfiBrowse : IConnectorAction
    {
        ActionResult Browse(IContext context, ISettings connection_settings, ISettings browse_settings,
            List<string> display_values, List<string> hidden_values);
    }

    public class SettingBrowsingEventArgs : EventArgs
    {
        public IContext Context { get; set; }
        public ISettings ConnectionSettings { get; set; }
        public ISettings ActionSettings { get; set; }
        public ISetting CurrentSetting { get; set; }
        public string NewValue { get; set; }
        public bool Cancel { get; set; }
    }

    public enum DocumentReferenceTypes
    {
        Default
    }

    public interface IDocumentReferenceCollection
    {
        void Add(string id, string name, string value, string display_value, string hidden_value,
            DocumentReferenceTypes reference_type);
    }

    public interface IDocumentInfo
    {
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
    public interface IUploadDocument : IConnectorAction
    {
        ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSetDefinition upload_field_set);
        ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSet current_field_set, ICustomFields custom_fields);
        ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSet current_field_set, string field_name, ref string field_value);
        ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings,
            IFieldSet upload_field_set, string document_path, string index_file_path,
            IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }

    public enum ValueRequiredTypes
    {
        ValueNotRequired
    }

    public class Field
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsIgnored { get; set; }
    }

    public interface IFieldSet
    {
        IDictionary<string, Field> Fields { get; }
        IList<Field> CustomFields { get; }
    }

    public interface IFieldSetDefinition
    {
        string[] AvailableFieldTypes { get; set; }
        bool AllowArbitraryFieldNameEntry { get; set; }
        void AddField(string name, string default_value, bool is_built_in, string[] field_types, string field_type,
            int min_length, int max_length, ValueRequiredTypes value_required, bool allow_browse);
    }

    public interface ICustomFields
    {
    }
}

namespace PriraTor.Connectors.Sdk.Client.ServiceClient
{
    public static class ConnectorActionConstants
    {
        public const string UPLOAD_DOCUMENT = "UploadDocument";
    }
}
