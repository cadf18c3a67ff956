namespace PriraTor.Connectors.Google.Drive.UI
{
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;

    /// <summary>
    /// A folder is a Drive file read as a document is, then tagged as folder.
    /// </summary>
    public class GoogleDriveViewerItemFolder : GoogleDriveViewerItemDocument
	{
        public GoogleDriveViewerItemFolder(object folder) : base(folder)
        {
        }

		public override void Initialise()
		{
			base.Initialise();

			// Given the multi-result container type, which enables "Create new folder" on it.
			this.Tag = BrowseTypes.FOLDER;
			ContainerType = ContainerTypes.MultiResultContainer;
		}
	}
}
