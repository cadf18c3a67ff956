using System.Collections.Generic;
using PriraTor.Connectors.Google.Drive.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Google.Drive.Client.Actions
{
    /// <summary>
    /// Base of the browse actions: defines and loads their settings, builds the client and leaves
    /// the window to ShowWindow.
    /// </summary>
    internal abstract class KfiBrowseBaseProvider : IKfiBrowse
    {
        private readonly Connector _connector;

        protected KfiBrowseBaseProvider(Connector connector)
        {
            _connector = connector;
        }

        #region Protected

        /// <summary>
        /// Reads and defines the browse settings; the ids here must match the keys stored with the
        /// action.
        /// </summary>
        protected class Settings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string ROOT_FOLDER_PARAM_ID = "RootFolder";

            public ISetting FormPosition { get; private set; }
            public ItemMoniker RootFolder { get; private set; }

            public void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];
                // An empty value means no root folder was chosen, and the window opens at the root.
                string rootFolder = action_settings[ROOT_FOLDER_PARAM_ID].Value;
                RootFolder = string.IsNullOrEmpty(rootFolder) ? null : ItemMoniker.Deserialise(rootFolder);
            }

            public static bool SettingDefinitions(IContext context, ISettings browse_settings)
            {
                browse_settings.AddTextSetting(FORM_POSITION, "Form Position");

                browse_settings.AddBrowseSetting(ROOT_FOLDER_PARAM_ID,
                    "Root Folder", "Enter the folder on Google Drive that browsing starts at.");

                browse_settings[FORM_POSITION].Visible = false;
                return true;
            }
        }

        protected abstract ActionResult ShowWindow(IContext context, Settings settings, IDriveClient client,
            List<string> display_values, List<string> hidden_values);

        #endregion

        #region IKfiBrowse Members

        public bool SettingDefinitions(IContext context, ISettings browse_settings)
        {
            browse_settings.SettingBrowsing += OnBrowseSetting;

            return Settings.SettingDefinitions(context, browse_settings);
        }

        public ActionResult Browse(IContext context, ISettings connection_settings, ISettings browse_settings,
            List<string> display_values, List<string> hidden_values)
        {
            try
            {
                var settings = new Settings();
                settings.Load(browse_settings);

                // create Google Drive client
                if (!_connector.CreateClient(context, connection_settings, out var driveClient))
                    return ActionResult.Error;

                return ShowWindow(context, settings, driveClient, display_values, hidden_values);
            }
            catch (System.Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("Browse Ex: " + ex.Message);
                return ActionResult.Error;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// The root folder is chosen in the same window, which stores it as a serialised moniker.
        /// </summary>
        private void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            var displayValues = new List<string>();
            if (e.CurrentSetting.Id == Settings.ROOT_FOLDER_PARAM_ID &&
                Browse(e.Context, e.ConnectionSettings, e.ActionSettings, displayValues, new List<string>()) == ActionResult.OK)
            {
                e.NewValue = displayValues[0];
                return;
            }

            e.Cancel = true;
        }

        #endregion
    }
}
