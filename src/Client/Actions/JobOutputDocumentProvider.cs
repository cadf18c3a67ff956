/*
 * Uploads one document file to a Google Drive folder chosen in the action's settings, and lets the
 * user pick that folder in a browse window. SettingDefinitions declares a hidden form-position
 * setting and a folder browse setting, and subscribes OnBrowseSetting to the settings' browsing
 * event. OutputDocument and OnBrowseSetting each rebuild a Settings object from the stored values
 * and get a drive client from the shared Connector before doing any work. The folder travels as a
 * serialised ItemMoniker: the browse handler writes it and Settings.Load reads it back.
 */
using PriraTor.Connectors.Google.Drive.Library;
using PriraTor.Connectors.Google.Drive.UI;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using Google.Apis.Drive.v3.Data;

namespace PriraTor.Connectors.Google.Drive.Client.Actions
{
    /// <summary>
    /// Job Output Document Action
    /// </summary>
    [ActionDescriptor("OutputDocument", "Output Document",
        Description = "Output a Document without Upload mapping.")]
    internal class JobOutputDocumentProvider : IJobOutputDocument
    {
        /// <summary>
        /// Creates a fresh drive client inside each action and browse call; no client is kept
        /// between calls.
        /// </summary>
        private readonly Connector _connector;

        public JobOutputDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        #region Private

        /// <summary>
        /// Typed view of the stored action settings. SettingDefinitions declares the keys and Load
        /// reads them, so both must use the same constant ids.
        /// </summary>
        private class Settings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string OUTPUT_FOLDER_PARAM_ID = "OutputFolder";

            public ISetting FormPosition { get; private set; }
            public ItemMoniker OutputFolder { get; private set; }

            public void Load(ISettings action_settings)
            {
                this.FormPosition = action_settings[FORM_POSITION];
                string outputFolder = action_settings[OUTPUT_FOLDER_PARAM_ID].Value;
                // Deserialise is only reached with non-empty text.
                this.OutputFolder = string.IsNullOrEmpty(outputFolder) ? null : ItemMoniker.Deserialise(outputFolder);
                // Covers both an empty stored value and a Deserialise that yields null. After
                // Load, OutputFolder is therefore always set, falling back to Constants.DEFAULT_ID
                // under the name "Root".
                if (OutputFolder == null)
                    OutputFolder = new ItemMoniker {Id = Constants.DEFAULT_ID, Name = "Root"};
            }

            public static bool SettingDefinitions(IContext context, ISettings output_settings)
            {
                output_settings.AddTextSetting(FORM_POSITION, "Form Position");

                output_settings.AddBrowseSetting(OUTPUT_FOLDER_PARAM_ID,
                    "Output Folder", "Enter the target folder on Google Drive");

                // The form position is hidden from the user; it is only handed to ShowBrowseWindow
                // to place the dialog.
                output_settings[FORM_POSITION].Visible = false;
                return true;
            }
        }

        #endregion

        #region IJobOutputDocument Members

        /// <summary>
        /// Attaches the browse handler to this settings collection so that browse requests for its
        /// settings reach OnBrowseSetting, then declares the settings themselves.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings output_settings)
        {
            output_settings.SettingBrowsing += OnBrowseSetting;

            return Settings.SettingDefinitions(context, output_settings);
        }

        /// <summary>
        /// Returns OK only when a client is created and the upload reports success. Every other
        /// outcome returns Error. Exceptions are logged twice, once as an exception and once as a
        /// user message prefixed "OutputDocument Ex: ". document_references and document_info are
        /// not read.
        /// </summary>
        public ActionResult OutputDocument(IContext context, ISettings connection_settings, ISettings output_settings,
            string document_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                var settings = new Settings();
                settings.Load(output_settings);

                // create Google Drive client
                if (!_connector.CreateClient(context, connection_settings, out var driveClient))
                    return ActionResult.Error;

                // Blocks on the async upload so the synchronous action can return its result.
                // GetAwaiter().GetResult() rethrows the upload's own exception rather than an
                // AggregateException, and the catch below handles it.
                var result = driveClient.UploadFileAsync(document_path, settings.OutputFolder?.Id)
                    .GetAwaiter().GetResult();

                // A failed upload is reported as Error, like a client that cannot be built or an
                // exception.
                return result.Success ? ActionResult.OK : ActionResult.Error;
            }
            catch (System.Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("OutputDocument Ex: " + ex.Message);
                return ActionResult.Error;
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Ends in one of two ways. A confirmed folder selection writes the serialised moniker to
        /// e.NewValue and returns. Client failure, any other setting id, a declined dialog or an
        /// exception all end with e.Cancel set. The dialog starts at the stored folder id, or at
        /// the root default when none is stored.
        /// </summary>
        protected void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                var settings = new Settings();
                settings.Load(e.ActionSettings);

                // create Google Drive client
                if (!_connector.CreateClient(e.Context, e.ConnectionSettings, out var driveClient))
                {
                    e.Cancel = true;
                    return;
                }

                // Only the output folder setting opens a dialog; a browse request for any other id
                // falls through to the cancel at the end.
                if (e.CurrentSetting.Id == Settings.OUTPUT_FOLDER_PARAM_ID)
                {
                    BrowseWindowPresenter presenter = new BrowseWindowPresenter(
                        new GoogleDriveBrowseWindowMediator(driveClient, BrowseTypes.FOLDER), settings.OutputFolder?.Id);

                    File file = null;

                    e.Context.LogDebugMessage(LogLevel.Trace, "Showing Browse Form");
                    // The result is a bool?, so only an explicit true counts as a selection; false
                    // and null both lead to cancel.
                    bool? result = DialogUtil.ShowBrowseWindow(presenter, e.Context, settings.FormPosition, out file);
                    if (result == true)
                    {
                        var itemMoniker = new ItemMoniker() {Id = file.Id, Name = file.Name};
                        // Written in the same serialised form that Settings.Load deserialises, so
                        // the next load resolves this folder.
                        e.NewValue = itemMoniker.Serialise();

                        e.Context.LogDebugMessage(LogLevel.Trace,
                            $"Item returned = {file.Id}");
                        return;
                    }
                }
            }
            catch (System.Exception ex)
            {
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage("OnBrowseSetting Ex: " + ex.Message);
            }

            // Reached after a non-true dialog result, an unrelated setting id or a caught
            // exception.
            e.Cancel = true;
        }

        #endregion
    }
}
