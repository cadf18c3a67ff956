/*
 * Downloads files from a chosen Google Drive folder into a target folder for a routing import,
 * with an optional per-session file count limit and optional deletion after download.
 * SettingDefinitions declares the folder browse setting, the limit, the delete check box and a
 * hidden form-position setting. It also subscribes OnBrowseSetting so the folder can be picked in
 * a dialog. ImportDocuments reads those settings back, gets a drive client from the shared
 * Connector and hands everything to DownloadFilesAsync in a single call. Unlike the output
 * actions, Load substitutes no default folder when none is stored.
 */
using System.Collections.Generic;
using PriraTor.Connectors.Google.Drive.Library;
using PriraTor.Connectors.Google.Drive.UI;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using Google.Apis.Drive.v3.Data;

namespace PriraTor.Connectors.Google.Drive.Client.Actions
{
    [ActionDescriptor("RouteImportDocuments", "Route Import Documents",
        Description = "Import Documents using Routing.")]
    internal class RoutingImportDocumentsProvider : IRoutingImportDocuments
    {
        /// <summary>
        /// A fresh drive client is created from this in every browse and import call; none is kept.
        /// </summary>
        private readonly Connector _connector;

        public RoutingImportDocumentsProvider(Connector connector)
        {
            _connector = connector;
        }

        #region Private

        /// <summary>
        /// Each constant id both declares a setting and reads it back in Load. Renaming one side
        /// alone would make Load look up a different key.
        /// </summary>
        private class Settings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string IMPORT_FOLDER_PROPERTY_ID = "ImportFolder";
            public const string FILE_LIMIT_PROPERTY_ID = "FileCountLimit";
            public const string DELETE_ON_DOWNLOAD_PARAM_ID = "DeleteOnDownload";

            public ISetting FormPosition { get; private set; }
            public ItemMoniker ImportFolder { get; private set; }
            public int FileCountLimit { get; private set; }
            public bool DeleteOnDownload { get; private set; }

            public void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];
                string importFolder = action_settings[IMPORT_FOLDER_PROPERTY_ID].Value;
                // ImportFolder stays null for an empty stored value, and the download then
                // receives a null folder id.
                ImportFolder = string.IsNullOrEmpty(importFolder) ? null : ItemMoniker.Deserialise(importFolder);
                // 0 is passed to ValueAsInt32 as the fallback. The setting's own description
                // treats 0 as "unlimited".
                FileCountLimit = action_settings[FILE_LIMIT_PROPERTY_ID].ValueAsInt32(0);
                DeleteOnDownload = action_settings[DELETE_ON_DOWNLOAD_PARAM_ID].Checked;
            }

            public static bool SettingDefinitions(IContext context, ISettings import_documents_settings)
            {
                import_documents_settings.AddTextSetting(FORM_POSITION, "Form Position");

                import_documents_settings.AddBrowseSetting(IMPORT_FOLDER_PROPERTY_ID,
                    "Folder", "Enter the folder on Google Drive to import from.");

                // Declared with a non-negative numeric validation and a default of "0", matching
                // the fallback used in Load.
                import_documents_settings.AddTextSetting(
                    FILE_LIMIT_PROPERTY_ID, "File import limit",
                    "Specify the maximum number of files to import per session, or leave as 0 for unlimited.",
                    ConnectorTextBoxValidations.NumericNonNegative, "0");

                // Declared unchecked by default; Load reads only its Checked state.
                import_documents_settings.AddCheckBoxSetting(
                    DELETE_ON_DOWNLOAD_PARAM_ID, "Delete on Download",
                    "Delete the downloaded file from Google Drive, after download.", "true", "false", false);

                import_documents_settings[FORM_POSITION].Visible = false;
                return true;
            }
        }

        #endregion

        #region IRoutingImportDocuments Members

        public bool SettingDefinitions(IContext context, ISettings import_documents_settings)
        {
            import_documents_settings.SettingBrowsing += OnBrowseSetting;

            return Settings.SettingDefinitions(context, import_documents_settings);
        }

        /// <summary>
        /// Opens a folder-only dialog for the import folder setting, starting at the stored folder
        /// id (null when none is stored). A confirmed pick writes the serialised moniker to
        /// e.NewValue and returns. A client failure, any other setting id, a declined dialog or an
        /// exception ends with e.Cancel set.
        /// </summary>
        private void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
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

                if (e.CurrentSetting.Id == Settings.IMPORT_FOLDER_PROPERTY_ID)
                {
                    BrowseWindowPresenter presenter = new BrowseWindowPresenter(
                        new GoogleDriveBrowseWindowMediator(driveClient, BrowseTypes.FOLDER),
                        settings.ImportFolder?.Id);

                    File file = null;

                    e.Context.LogDebugMessage(LogLevel.Trace, "Showing Browse Form");
                    // Only an explicit true counts as a selection; false or null fall through to
                    // cancel.
                    bool? result = DialogUtil.ShowBrowseWindow(presenter, e.Context, settings.FormPosition, out file);
                    if (result == true)
                    {
                        var itemMoniker = new ItemMoniker() {Id = file.Id, Name = file.Name};
                        // Uses the same serialised form that Settings.Load deserialises.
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

        /// <summary>
        /// returned_document_path is set to an empty string before anything else, so the out
        /// parameter is assigned on every path, including errors; nothing later changes it.
        /// document_references is not read. Returns OK only when the download result reports
        /// success.
        /// </summary>
        public ActionResult ImportDocuments(IContext context, ISettings connection_settings,
            ISettings import_documents_settings, IEnumerable<string> files_to_import,
            IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path,
            IDocumentReferenceCollection document_references)
        {
            returned_document_path = "";

            try
            {
                var settings = new Settings();
                settings.Load(import_documents_settings);

                // create Google Drive client
                if (!_connector.CreateClient(context, connection_settings, out var driveClient))
                    return ActionResult.Error;

                // import files from drive
                var importFiles = string.Join("|", files_to_import.NonNull());
                // Both sequences pass through NonNull and are joined into one pipe-separated
                // string each. For example, files "a.pdf" and "b.pdf" become "a.pdf|b.pdf", and an
                // empty sequence becomes "".
                var deleteFiles = string.Join("|", files_to_delete.NonNull());

                // Blocks on the async download so the synchronous action can return a result. An
                // exception from it surfaces unwrapped into the catch below.
                var result = driveClient
                    .DownloadFilesAsync(
                        settings.ImportFolder?.Id, importFiles, deleteFiles, 
                        target_folder, settings.DeleteOnDownload, settings.FileCountLimit)
                    .GetAwaiter().GetResult();

                // Any unsuccessful result is reported as Error with a message for the user.
                if (result.Success) return ActionResult.OK;


                // An unsuccessful result gets this fixed user message, while an exception gets its
                // own message in the catch.
                context.LogUserErrorMessage("Download of files from Google Drive failed");
                return ActionResult.Error;
            }
            catch (System.Exception ex)
            {
                // Logs the exception in full and also shows its message to the user, prefixed
                // "ImportDocuments Ex: ".
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("ImportDocuments Ex: " + ex.Message);
                return ActionResult.Error;
            }
        }

        #endregion
    }
}
