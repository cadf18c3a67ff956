/*
 * Viewer item for the top of a Google Drive path. It wraps a Drive File and marks itself with the
 * ROOT browse type and the ContainerRoot container type, which the browse mediator checks when
 * offering folder creation.
 */
namespace PriraTor.Connectors.Google.Drive.UI
{
    using global::Google.Apis.Drive.v3.Data;

    using System.Linq;
    using System.Collections.Generic;

    using PriraTor.Connectors.Google.Drive.Library;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
    using PriraTor.Connectors.Sdk.UI.Shared.Common;

    public class GoogleDriveViewerItemRoot : ViewerItem
	{
        public GoogleDriveViewerItemRoot(object root_folder) : base(root_folder)
        {
        }

		public override void Initialise()
		{
			// BaseObject must be a Drive File. Owner is the first owner's display name, or null
			// when the file lists no owners.
			var obj = (File)BaseObject;

			Id = obj.Id;
			Name = obj.Name;
			Properties = new Dictionary<string, object>
			{
				{ "MimeType", obj.MimeType },
				{ "Owner", obj.Owners?.FirstOrDefault()?.DisplayName }
			};

			this.Tag = BrowseTypes.ROOT;
			ContainerType = ContainerTypes.ContainerRoot;
		}
	}
}
