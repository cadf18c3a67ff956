/*
 * Shows a folder-only Google Drive browse window for a browse action built on
 * KfiBrowseBaseProvider, and returns the picked folder as a serialised ItemMoniker. The base class
 * supplies the settings, the client and the value lists. This override only opens the dialog at
 * the configured root folder and fills display_values.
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
    [ActionDescriptor("BrowseFolders", "Browse or search Folders",
        Description = "Browse or search for a Folder.")]
    internal class KfiBrowseFolderProvider : KfiBrowseBaseProvider, IKfiBrowse
    {
        public KfiBrowseFolderProvider(Connector connector)
            : base(connector)
        {
        }


        #region Private

        /// <summary>
        /// When the user confirms, display_values is cleared and left holding exactly one entry,
        /// the serialised moniker, and OK is returned. hidden_values is never touched. Any dialog
        /// result other than true returns Cancel and leaves both lists unchanged.
        /// </summary>
        protected override ActionResult ShowWindow(IContext context, Settings settings,
            IDriveClient client, System.Collections.Generic.List<string> display_values,
            System.Collections.Generic.List<string> hidden_values)
        {
            BrowseWindowPresenter presenter = new BrowseWindowPresenter(new GoogleDriveBrowseWindowMediator(client,
                BrowseTypes.FOLDER), settings.RootFolder?.Id);

            File file = null;

            context.LogDebugMessage(LogLevel.Trace, "Showing Browse Form");
            bool? result = DialogUtil.ShowBrowseWindow(presenter, context, settings.FormPosition, out file);
            if (result == true)
            {
                var itemMoniker = new ItemMoniker() {Id = file.Id, Name = file.Name};

                display_values.Clear();
                display_values.Add(itemMoniker.Serialise());
                return ActionResult.OK;
            }

            return ActionResult.Cancel;
        }

        #endregion
    }
}
