// Stand-in for the capture host's SDK (PriraTor.Connectors.Sdk.Client): only what the connector and
// the host stand-in use. The host stand-in implements these interfaces.
using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ActionResult
    {
        OK,
        Error,
        Cancel,
        Accept
    }

    public enum ConnectorTextBoxValidations
    {
        None,
        NumericNonNegative
    }

    /// <summary>
    /// The class that the host loads: it defines the connection settings and hands out the actions.
    /// </summary>
    public interface IConnector
    {
        bool ConnectionSettingDefinitions(IContext context, ISettings connection_settings);
        IEnumerable<IConnectorAction> Actions { get; }
    }

    public interface IContext
    {
        object OwnerWindow { get; }
        IFormTools FormTools { get; }
        IProgressItems ProgressItems { get; }
        void LogException(LogLevel log_level, Exception ex, bool log_inner_exceptions = false);
        void LogUserErrorMessage(string message);
        void LogDebugMessage(LogLevel log_level, string message, params object[] args);
    }

    public interface IFormTools
    {
        /// <summary>
        /// Returns the index of the button clicked.
        /// </summary>
        int ShowCustomMessageBox(string text, string caption, List<Tools.CustomMessageBoxButton> buttons,
            Tools.CustomMessageBoxIcons icon, int default_button, int cancel_button, object owner);
    }

    public interface IProgressItems
    {
        IProgressItem CreateItem(string title, string message, int total_steps, int current_step, object owner);
    }

    public interface IProgressItem : IDisposable
    {
        string StatusMessage { get; set; }
        void Complete(string message);
    }

    public interface ISetting
    {
        string Id { get; }
        string Value { get; set; }
        bool Checked { get; }
        bool Visible { get; set; }
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }

        /// <summary>
        /// Raised when the user browses a browse setting; a handler sets NewValue or Cancel.
        /// </summary>
        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        void AddTextSetting(string id, string name, string description = "",
            ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None, string default_value = "",
            string tool_tip = "", string group = "");
        void AddBrowseSetting(string id, string name, string description);
        void AddCheckBoxSetting(string id, string name, string description, string checked_value,
            string unchecked_value, bool default_checked, string tool_tip = "", string group = "");
    }
}

namespace PriraTor.Connectors.Sdk.Client.Tools
{
    public enum WindowStartupLocation
    {
        CenterOwner
    }

    public enum CustomMessageBoxIcons
    {
        Question
    }

    public class CustomMessageBoxButton
    {
        public CustomMessageBoxButton(string text, string tool_tip, bool enabled)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public static class DialogHelper
    {
        /// <summary>
        /// Shows the dialog modally; the stand-in runs it on the console and keeps no position.
        /// </summary>
        public static bool? ShowDialog(IContext context, UI.BrowseWindow.BrowseWindowView view, ISetting position,
            object owner, WindowStartupLocation location)
        {
            return view.ShowDialog();
        }
    }
}
