namespace PriraTor.Connectors.Google.Drive.UI
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
    using PriraTor.UI.Wpf.Framework;

	public partial class GoogleDriveBrowseWindowMediator
	{
		/// <summary>
		/// The viewer context menu: Back and Forward while they are permitted, and Refresh, each
		/// carried out by the window through Parent.
		/// </summary>
		List<ViewerContextMenuViewModel> MakeViewerContextMenu(
			bool back_permitted,
			bool forward_permitted)
		{
			var vcml = new List<ViewerContextMenuViewModel>();

			if (back_permitted)
				vcml.Add(MakeViewerContextMenuItem("Back", () => Parent.NavigateBack()));

			if (forward_permitted)
				vcml.Add(MakeViewerContextMenuItem("Forward", () => Parent.NavigateForward()));

			vcml.Add(MakeViewerContextMenuItem("Refresh", () => Parent.NavigateRefresh()));

			return vcml;
		}

		ViewerContextMenuViewModel MakeViewerContextMenuItem(
			string name,
			Action navigate)
		{
			return
				new ViewerContextMenuViewModel()
				{
					Name = name,
					ItemCommand = new AsyncDelegateCommand(() => Task.Run(navigate))
				};
		}
	}
}
