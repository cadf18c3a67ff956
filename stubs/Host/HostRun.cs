// Stand-in for the capture host: loads the connector, defines the connection and action settings,
// sets the values given, browses the settings or upload fields named with '@', and calls the action
// as the host would.
//   mono Host.exe ACTION [NAME=VALUE ...] [@NAME ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PriraTor.Connectors.Google.Drive.Client;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;

namespace PriraTor.Connectors.Google.Drive.Stubs
{
    public class HostRun
    {
        // What the host itself hands the actions: the document to upload or output, and the import
        // patterns, delete patterns and target folder of Route Import Documents.
        private static readonly string[] HANDED = {"document", "import", "delete", "target"};

        private readonly IConnectorAction _action;
        private readonly Dictionary<string, string> _handed = new Dictionary<string, string>();
        private readonly List<string> _browsed;

        public HostRun(IConnector connector, params string[] args)
        {
            _action = connector.Actions.Single(action =>
                action.GetType().GetCustomAttribute<ActionDescriptorAttribute>().Id == args[0]);
            connector.ConnectionSettingDefinitions(Context, ConnectionSettings);
            _action.SettingDefinitions(Context, ActionSettings);
            (_action as IUploadDocument)?.GetBuiltinUploadFields(Context, ConnectionSettings, ActionSettings, FieldSet);

            foreach (var arg in args.Skip(1).Where(arg => !arg.StartsWith("@")))
            {
                var name = arg.Split('=')[0];
                var value = arg.Substring(name.Length + 1);
                if (ConnectionSettings.Contains(name))
                    ConnectionSettings[name].Value = value;
                else if (ActionSettings.Contains(name))
                    ActionSettings[name].Value = value;
                else if (FieldSet.Fields.ContainsKey(name))
                    FieldSet.Fields[name].Value = value;
                else if (HANDED.Contains(name))
                    _handed[name] = value;
                else
                    FieldSet.CustomFields.Add(new Field {Name = name, Value = value});
            }

            _browsed = args.Skip(1).Where(arg => arg.StartsWith("@")).Select(arg => arg.Substring(1)).ToList();
        }

        public HostContext Context { get; } = new HostContext();
        public HostSettings ConnectionSettings { get; } = new HostSettings();
        public HostSettings ActionSettings { get; } = new HostSettings();
        public HostFieldSet FieldSet { get; } = new HostFieldSet();
        public HostDocumentReferences DocumentReferences { get; } = new HostDocumentReferences();
        public List<string> DisplayValues { get; } = new List<string>();

        /// <summary>
        /// Browses what was named with '@', printing each value chosen, then calls the action.
        /// </summary>
        public ActionResult Run()
        {
            foreach (var name in _browsed)
            {
                var chosen = Browse(name);
                Console.WriteLine($"@{name}: " + (chosen ?? "cancelled"));
            }

            switch (_action)
            {
                case IUploadDocument upload:
                    return upload.UploadDocument(Context, ConnectionSettings, ActionSettings, FieldSet,
                        Handed("document"), null, DocumentReferences, null);
                case IJobOutputDocument output:
                    return output.OutputDocument(Context, ConnectionSettings, ActionSettings, Handed("document"),
                        DocumentReferences, null);
                case IRoutingOutputDocument output:
                    return output.OutputDocument(Context, ConnectionSettings, ActionSettings, Handed("document"),
                        DocumentReferences, null);
                case IRoutingImportDocuments import:
                    return import.ImportDocuments(Context, ConnectionSettings, ActionSettings,
                        Handed("import").Split('|'), Handed("delete").Split('|'), Handed("target"), out _, DocumentReferences);
                default:
                    return ((IKfiBrowse)_action).Browse(Context, ConnectionSettings, ActionSettings, DisplayValues,
                        new List<string>());
            }
        }

        /// <summary>
        /// An upload field is browsed through BrowseStaticFieldValue, a setting through its
        /// SettingBrowsing event; gives the value chosen, or null.
        /// </summary>
        private string Browse(string name)
        {
            if (_action is IUploadDocument upload && FieldSet.Fields.TryGetValue(name, out var field))
            {
                var value = field.Value;
                if (upload.BrowseStaticFieldValue(Context, ConnectionSettings, ActionSettings, FieldSet, name, ref value) != ActionResult.OK)
                    return null;
                return field.Value = value;
            }

            var e = new SettingBrowsingEventArgs
            {
                Context = Context,
                ConnectionSettings = ConnectionSettings,
                ActionSettings = ActionSettings,
                CurrentSetting = ActionSettings[name]
            };
            ActionSettings.RaiseSettingBrowsing(e);
            return e.Cancel ? null : ActionSettings[name].Value = e.NewValue;
        }

        private string Handed(string name)
        {
            return _handed.TryGetValue(name, out var value) ? value : "";
        }
    }
}
