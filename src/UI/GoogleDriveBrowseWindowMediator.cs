/*
 * Supplies Google Drive data and actions to a generic browse window through an IDriveClient. It
 * resolves a folder id into its ancestor path, lists folder children, runs searches, and creates,
 * renames or deletes objects. AttachParent must be called before the editing actions, because each
 * one refreshes the parent presenter after a success. Client results pass through ThrowIfFailed,
 * so a failure becomes an exception that the public method catches, logs and shows in a message
 * box, and then returns a list, null or false instead of throwing. PermittedSelection decides
 * which items are selectable and whether children are listed at all.
 */
namespace PriraTor.Connectors.Google.Drive.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PriraTor.Connectors.Google.Drive.Library;
    using PriraTor.Connectors.Sdk.Core;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
    using PriraTor.Connectors.Sdk.UI.Shared.Common;
    using PriraTor.Connectors.Sdk.UI.TextInputWindow;
    using PriraTor.Connectors.Sdk.UI.TextInputWindow.ViewModels;
    using PriraTor.UI.Wpf.Framework;

    using Constants = PriraTor.Connectors.Google.Drive.Library.Constants;

	public partial class GoogleDriveBrowseWindowMediator : IBrowseWindowBaseMediator, IBrowseWindowSearchMediator
	{
		internal IDriveClient Client { get; }

		public IBrowseWindowPresenter Parent { get; private set; }

		/// <summary>
		/// Navigation flags fed into the cached viewer context menu; the Update methods set them
		/// and rebuild the cache.
		/// </summary>
		bool _backPermitted;
		bool _forwardPermitted;

		public BrowseObjectDefinitions PermittedSelection { get; }

		public string WindowTitle { get; } = "Google Drive Browse Window";

		public GoogleDriveBrowseWindowMediator(
			IDriveClient client,
			params BrowseObjectDefinition[] args)
		{
			Client = client;
			// With no args, BrowseTypes permits root, folder and document selection.
			this.PermittedSelection = new BrowseTypes(args);
		}

		public void AttachParent(IBrowseWindowPresenter parent)
		{
			Parent = parent;
		}

		public async Task<List<IViewerItem>> GotoRootFolderAsync(
			string root_folder_id)
		{
			var viewer_items = new List<IViewerItem>();

			try
			{
				// A null id starts the walk from Constants.DEFAULT_ID.
				root_folder_id = root_folder_id ?? Constants.DEFAULT_ID;

				var result =
					await Client
					.GetFileAsync(root_folder_id)
					.ConfigureAwait(false);

				ThrowIfFailed(result);

				// Walks up the first parent of each file until it reaches a file with no parents,
				// inserting at the front so the list ends up root first. Example: C under B under
				// A gives Root(A), Folder(B), Folder(C). If a lookup fails partway, the catch
				// returns the folders collected so far, without a root.
				while (result.Value?.Parents?.Any() == true)
				{
					var folder = new GoogleDriveViewerItemFolder(result.Value);
					viewer_items.Insert(0, folder);
					var parent_id = result.Value.Parents.First();

					result =
						await Client
						.GetFileAsync(parent_id)
						.ConfigureAwait(false);

					ThrowIfFailed(result);
				}

				var root_folder = new GoogleDriveViewerItemRoot(result.Value);
				viewer_items.Insert(0, root_folder);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return viewer_items;
		}

		public async Task<List<IViewerItem>> GetDataAsync(
			IViewerItem browse_item)
		{
			List<IViewerItem> values = null;

			try
			{
				// Only root and folder items are listed. Any other item type, a selection that
				// permits neither folders nor documents, or a failure leaves the result null
				// rather than an empty list.
				switch (browse_item)
				{
					case GoogleDriveViewerItemRoot x:

						if (this.PermittedSelection.Overlaps(
							new BrowseTypes(
							BrowseTypes.FOLDER,
							BrowseTypes.DOCUMENT)))
						{
							var result =
								await Client
								.GetFolderChildrenAsync(x.Id)
								.ConfigureAwait(false);

							ThrowIfFailed(result);

							values =
								result
								.Value
								.Select(file => FromObject(file))
								.ToList();
						}
						break;

					case GoogleDriveViewerItemFolder x:

						if (this.PermittedSelection.Overlaps(
							new BrowseTypes(
							BrowseTypes.FOLDER,
							BrowseTypes.DOCUMENT)))
						{
							var result =
								await Client
								.GetFolderChildrenAsync(x.Id)
								.ConfigureAwait(false);

							ThrowIfFailed(result);

							values =
								result
								.Value
								.Select(file => this.FromObject(file))
								.ToList();
						}
						break;
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return values;
		}

		private void ThrowIfFailed(
			ClientResult result)
		{
			if(!result.Success)
			{
				throw new Exception(
					result.ErrorMessage);
			}
		}

		private void ThrowIfFailed<T>(
			ClientResult<T> result)
		{
			if(!result.Success)
			{
				throw new Exception(
					result.ErrorMessage);
			}
		}

		public void LogException(
			Exception ex)
		{
			// Flatten unwraps nested aggregates, and its InnerException is the first inner
			// exception, so only that one is logged and shown.
			if (ex is AggregateException ae)
				ex = ae.Flatten().InnerException;

			Client.LogException(LogLevel.Error, ex, false);
			System.Windows.MessageBox.Show(
				ex.Message,
				String.Empty,
				System.Windows.MessageBoxButton.OK,
				System.Windows.MessageBoxImage.Error);
		}

		public IViewerItem FromObject(object obj)
		{
			if(obj is global::Google.Apis.Drive.v3.Data.File fi)
			{
				// Folders and documents come from the same Drive File type and are told apart by
				// DriveClient.IsDirectory. CanSelect reflects whether PermittedSelection contains
				// that kind, and any non-File object yields null.
				return 
					DriveClient.IsDirectory(fi)
					? 
					(IViewerItem)
					new GoogleDriveViewerItemFolder(fi)
					{
						CanSelect = this.PermittedSelection.Contains(BrowseTypes.FOLDER)
					}
					:
					new GoogleDriveViewerItemDocument(fi)
					{
						CanSelect = this.PermittedSelection.Contains(BrowseTypes.DOCUMENT)
					};
			}

			return null;
		}

		List<ViewerContextMenuViewModel> MakeViewerContextMenu()
		{
			return MakeViewerContextMenu(_backPermitted, _forwardPermitted);
		}

		List<ViewerContextMenuViewModel> _viewerContextItems;

		/// <summary>
		/// Built lazily on first use and kept until UpdateBackPermitted or UpdateForwardPermitted
		/// rebuilds it.
		/// </summary>
		List<ViewerContextMenuViewModel> ViewerContextItems
		{
			get
			{
				if (_viewerContextItems == null)
				{
					_viewerContextItems = MakeViewerContextMenu();
				}

				return _viewerContextItems;
			}
		}

		public List<ViewerContextMenuViewModel> GetViewerContextMenu(IViewerItem browse_item)
		{
			// Copies the cached list, so adding the folder entry below does not grow the cache on
			// every call.
			var vcml =
				new List<ViewerContextMenuViewModel>(
					ViewerContextItems);

			// Folder creation is offered only on root and multi-result containers, and the
			// captured item becomes the new folder's parent.
			if (
				browse_item.ContainerType == ContainerTypes.ContainerRoot ||
				browse_item.ContainerType == ContainerTypes.MultiResultContainer)
			{
				vcml.Add(
					new ViewerContextMenuViewModel()
					{
						Name = "Create new folder",
						ItemCommand = new AsyncDelegateCommand(async() =>
						{
							await CreateFolderAsync(browse_item).ConfigureAwait(false);
						})
					});
			}

			return vcml;
		}

		public List<ViewerContextMenuViewModel> GetViewerItemContextMenu(IViewerItem browse_item)
		{
			var vcml = new List<ViewerContextMenuViewModel>();

			return vcml;
		}

		public void UpdateBackPermitted(bool permitted)
		{
			_backPermitted = permitted;
			_viewerContextItems = MakeViewerContextMenu();
		}

		public void UpdateForwardPermitted(bool permitted)
		{
			_forwardPermitted = permitted;
			_viewerContextItems = MakeViewerContextMenu();
		}

		async Task<bool> CreateFolderAsync(IViewerItem parent_item)
		{
			try
			{
				var window =
					new TextInputWindow();
				
				window.DataContext =
					new TextInputWindowViewModel(
						window,
						"New folder name",
						"Enter a folder name");

				var result = window.ShowDialog();

				// A cancelled or closed dialog returns false without calling the client.
				if (result == true)
				{
					var folder_name =
						((TextInputWindowViewModel) window.DataContext)
						.InputTerm;

					var folder_created =
						await
						Client
						.CreateFolderAsync(folder_name, parent_item.Id)
						.ConfigureAwait(false);

					ThrowIfFailed(folder_created);

					Parent.NavigateRefresh();
					return true;
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return false;
		}

		public async Task<bool> DeleteObjectAsync(IViewerItem item)
		{
			try
			{
				var message_result =
					System.Windows.MessageBox.Show(
						$"Are you sure you want to delete {item.Name}?",
						"Deletion confirmation",
						System.Windows.MessageBoxButton.YesNoCancel,
						System.Windows.MessageBoxImage.Warning);

				// No and Cancel both leave the object in place and return false.
				if(message_result == System.Windows.MessageBoxResult.Yes)
				{
					var result =
						await Client
						.DeleteObjectAsync(item.Id)
						.ConfigureAwait(false);

					this.ThrowIfFailed(result);

					Parent.NavigateRefresh();
					return true;
				}
			}
			catch(Exception ex)
			{
				this.LogException(ex);
			}

			return false;
		}

		public async Task<bool> RenameObjectAsync(IViewerItem item)
		{
			try
			{
				var window =
					new TextInputWindow();

				// Pre-fills the input with the current name so the user edits it rather than
				// retyping it.
				window.DataContext =
					new TextInputWindowViewModel(
						window,
						"New name",
						"Enter a new name")
				{
					InputTerm = item.Name
				};

				var result = window.ShowDialog();

				if (result == true)
				{
					var new_name =
						((TextInputWindowViewModel)window.DataContext)
						.InputTerm;

					var object_renamed =
						await Client
						.RenameObjectAsync(new_name, item.Id)
						.ConfigureAwait(false);

					ThrowIfFailed(object_renamed);

					Parent.NavigateRefresh();
					return true;
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return false;
		}

		// The search context id can be used to store a folder id to
		// constrain the results to just the specified folder
		public async Task<List<IViewerItem>> SearchAsync(
			IViewerItem browse_item)
		{
			List<IViewerItem> values = null;

			try
			{
				// Items that are not ViewerItemSearch return null. A folder search context, when
				// present, limits results to that folder; otherwise the search runs from
				// Constants.DEFAULT_ID.
				if (browse_item is ViewerItemSearch vis)
				{
					var search = vis.BaseObject;

					search.SearchContexts.TryGetValue(
						BrowseTypes.FOLDER,
						out var folder_context);

					var parent_id = folder_context?.ContextId ?? Constants.DEFAULT_ID;

					// Search all types
					if (search.Scope.IsSupersetOf(
						new BrowseObjectDefinitions(
							BrowseTypes.FOLDER,
                            BrowseTypes.DOCUMENT)))
					{
						// Reached only when the scope holds both folders and documents. Otherwise
						// the branches below choose a folder-only or document-only search, and a
						// scope with neither leaves the result null.
						var result =
							await Client
							.SearchAsync(search.SearchTerm, parent_id)
							.ConfigureAwait(false);

						this.ThrowIfFailed(result);

						values = result.Value.Select(x => FromObject(x)).ToList();
					}

					// Search for folders
					else if (search.Scope.Contains(BrowseTypes.FOLDER))
					{
						var result =
							await Client
							.SearchFoldersAsync(search.SearchTerm, parent_id)
							.ConfigureAwait(false);

						this.ThrowIfFailed(result);

						values = result.Value.Select(x => FromObject(x)).ToList();
					}

					// Search for documents
					else if (search.Scope.Contains(BrowseTypes.DOCUMENT))
					{
						var result =
							await Client
							.SearchDocumentsAsync(search.SearchTerm, parent_id)
							.ConfigureAwait(false);

						this.ThrowIfFailed(result);

						values = result.Value.Select(x => FromObject(x)).ToList();
					}
				}
			}
			catch(Exception ex)
			{
				LogException(ex);
			}

			return values;
		}

        // Return the permitted selection scope
        public async Task<BrowseObjectDefinitions> GetSearchScopeAsync(
            SearchContext context_item)
        {
            // Ignores the search context and always offers the mediator's permitted selection as
            // the scope.
            return this.PermittedSelection;
        }
    }
}
