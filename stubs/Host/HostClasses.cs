// Stand-in for the capture host: its side of the SDK (context, settings, upload fields, document
// references). The log, the progress and the message box are on the console.
using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Google.Drive.Stubs
{
    public class HostContext : IContext, IFormTools, IProgressItems, IProgressItem
    {
        public List<string> Log { get; } = new List<string>();
        public object OwnerWindow => null;
        public IFormTools FormTools => this;
        public IProgressItems ProgressItems => this;
        public string StatusMessage { get; set; }

        public void LogException(LogLevel log_level, Exception ex, bool log_inner_exceptions = false)
        {
            Log.Add($"{log_level}: {ex.GetType().Name}: {ex.Message}");
        }

        public void LogUserErrorMessage(string message)
        {
            Log.Add("User error: " + message);
        }

        public void LogDebugMessage(LogLevel log_level, string message, params object[] args)
        {
            Log.Add($"{log_level}: " + (args.Length == 0 ? message : string.Format(message, args)));
        }

        public int ShowCustomMessageBox(string text, string caption, List<CustomMessageBoxButton> buttons,
            CustomMessageBoxIcons icon, int default_button, int cancel_button, object owner)
        {
            Console.WriteLine($"{caption} {text}");
            for (var i = 0; i < buttons.Count; i++)
                Console.WriteLine($"{i + 1}. {buttons[i].Text}");

            return int.TryParse(Console.ReadLine(), out var number) && number >= 1 && number <= buttons.Count
                ? number - 1
                : cancel_button;
        }

        public IProgressItem CreateItem(string title, string message, int total_steps, int current_step, object owner)
        {
            Log.Add("Progress: " + title);
            return this;
        }

        public void Complete(string message)
        {
            Log.Add("Progress: " + message);
        }

        public void Dispose()
        {
        }
    }

    public class HostSetting : ISetting
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public string CheckedValue { get; set; }
        public bool Checked => Value == CheckedValue;
        public bool Visible { get; set; } = true;
    }

    public class HostSettings : ISettings
    {
        private readonly Dictionary<string, HostSetting> _settings = new Dictionary<string, HostSetting>();

        public ISetting this[string id] => _settings[id];

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        public bool Contains(string id)
        {
            return _settings.ContainsKey(id);
        }

        public void RaiseSettingBrowsing(SettingBrowsingEventArgs e)
        {
            SettingBrowsing?.Invoke(this, e);
        }

        public void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation,
            string default_value, string tool_tip, string group)
        {
            _settings[id] = new HostSetting {Id = id, Value = default_value};
        }

        public void AddBrowseSetting(string id, string name, string description)
        {
            _settings[id] = new HostSetting {Id = id, Value = ""};
        }

        public void AddCheckBoxSetting(string id, string name, string description, string checked_value,
            string unchecked_value, bool default_checked, string tool_tip, string group)
        {
            _settings[id] = new HostSetting
            {
                Id = id,
                CheckedValue = checked_value,
                Value = default_checked ? checked_value : unchecked_value
            };
        }
    }

    public class HostFieldSet : IFieldSet, IFieldSetDefinition
    {
        public IDictionary<string, Field> Fields { get; } = new Dictionary<string, Field>();
        public IList<Field> CustomFields { get; } = new List<Field>();
        public string[] AvailableFieldTypes { get; set; }
        public bool AllowArbitraryFieldNameEntry { get; set; }

        public void AddField(string name, string default_value, bool is_built_in, string[] field_types, string field_type,
            int min_length, int max_length, ValueRequiredTypes value_required, bool allow_browse)
        {
            Fields[name] = new Field {Name = name, Value = default_value};
        }
    }

    /// <summary>
    /// The value of each reference by its id.
    /// </summary>
    public class HostDocumentReferences : Dictionary<string, string>, IDocumentReferenceCollection
    {
        public void Add(string id, string name, string value, string display_value, string hidden_value,
            DocumentReferenceTypes reference_type)
        {
            this[id] = value;
        }
    }
}
