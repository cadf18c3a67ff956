namespace PriraTor.Connectors.Google.Drive.UI
{
    using global::Google.Apis.Drive.v3.Data;

    using System.Linq;
    using System.Collections.Generic;

    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;

    public class GoogleDriveViewerItemDocument : ViewerItem
	{
        public GoogleDriveViewerItemDocument(object document) : base(document)
        {
        }

		public override void Initialise()
		{
			var obj = (File)BaseObject;

			Id = obj.Id;
			Name = obj.Name;
			Properties = new Dictionary<string, object>
			{
				{ "MimeType", obj.MimeType },
				{ "Owner", obj.Owners?.FirstOrDefault()?.DisplayName }
			};

			// Tagged as document; a document holds nothing, so it is no container.
			this.Tag = BrowseTypes.DOCUMENT;
			ContainerType = ContainerTypes.NonContainer;
		}
	}
}
