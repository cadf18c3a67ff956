// Stand-in for the capture host's SDK (PriraTor.Connectors.Sdk.UI.BrowseWindow and .Presenters): the
// browse window runs on the console. It lists the current folder and reads commands until one selects
// an item or cancels; the connector's mediator does the browsing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PriraTor.Connectors.Sdk.UI.BrowseWindow
{
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
    using PriraTor.Connectors.Sdk.UI.Shared.Common;

    public interface IBrowseWindowPresenter
    {
        void NavigateRefresh();
        void NavigateBack();
        void NavigateForward();
    }

    public interface IBrowseWindowBaseMediator
    {
        string WindowTitle { get; }
        void AttachParent(IBrowseWindowPresenter parent);
        Task<List<IViewerItem>> GotoRootFolderAsync(string root_folder_id);
        Task<List<IViewerItem>> GetDataAsync(IViewerItem browse_item);
        List<ViewerContextMenuViewModel> GetViewerContextMenu(IViewerItem browse_item);
        void UpdateBackPermitted(bool permitted);
        void UpdateForwardPermitted(bool permitted);
        Task<bool> DeleteObjectAsync(IViewerItem item);
        Task<bool> RenameObjectAsync(IViewerItem item);
    }

    public interface IBrowseWindowSearchMediator
    {
        Task<List<IViewerItem>> SearchAsync(IViewerItem browse_item);
        Task<BrowseObjectDefinitions> GetSearchScopeAsync(SearchContext context_item);
    }

    public class BrowseWindowView
    {
        private readonly BrowseWindowPresenter _presenter;

        public BrowseWindowView(BrowseWindowPresenter presenter)
        {
            _presenter = presenter;
        }

        /// <summary>
        /// True when an item was selected; a command that throws is printed and the window goes on.
        /// </summary>
        public bool? ShowDialog()
        {
            Console.WriteLine(_presenter.Mediator.WindowTitle);
            var line = "open";

            while (line != null)
            {
                var command = line.Trim().Split(new[] {' '}, 2);
                var argument = command.Length > 1 ? command[1] : null;
                try
                {
                    switch (command[0])
                    {
                        case "open":
                            if (argument == null)
                                _presenter.Open();
                            else if (Item(argument).ContainerType == ContainerTypes.NonContainer)
                                Console.WriteLine(Item(argument).Name + " can't be opened");
                            else
                                _presenter.OpenItem(Item(argument));
                            break;
                        case "search":
                            _presenter.Search(argument ?? "");
                            break;
                        case "menu":
                            var menu = _presenter.Mediator.GetViewerContextMenu(_presenter.Current);
                            if (argument == null)
                                Print(menu.Select(entry => entry.Name));
                            else
                                menu[int.Parse(argument) - 1].ItemCommand.ExecuteAsync().GetAwaiter().GetResult();
                            break;
                        case "rename":
                            _presenter.Mediator.RenameObjectAsync(Item(argument)).GetAwaiter().GetResult();
                            break;
                        case "delete":
                            _presenter.Mediator.DeleteObjectAsync(Item(argument)).GetAwaiter().GetResult();
                            break;
                        case "select":
                            var item = Item(argument);
                            if (item.CanSelect)
                            {
                                _presenter.SelectedItem = item;
                                return true;
                            }
                            Console.WriteLine(item.Name + " can't be selected");
                            break;
                        case "cancel":
                            return false;
                        default:
                            Console.WriteLine("Commands: open N, search TEXT, menu, menu N, rename N, delete N, select N, cancel");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }

                Console.WriteLine("[" + string.Join(" / ", _presenter.Path.Select(entry => entry.Name)) + "]");
                Print(_presenter.Items.Select(entry =>
                    entry.Name + (entry.ContainerType == ContainerTypes.NonContainer ? "" : "/")));
                line = Console.ReadLine();
            }

            return false;
        }

        private IViewerItem Item(string number)
        {
            return _presenter.Items[int.Parse(number) - 1];
        }

        private static void Print(IEnumerable<string> lines)
        {
            var number = 0;
            foreach (var line in lines)
                Console.WriteLine($"{++number}. {line}");
        }
    }
}

namespace PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters
{
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
    using PriraTor.Connectors.Sdk.UI.Shared.Common;

    /// <summary>
    /// Keeps where the window is: each place is the path from the root, the current item last.
    /// </summary>
    public class BrowseWindowPresenter : IBrowseWindowPresenter
    {
        private readonly List<List<IViewerItem>> _history = new List<List<IViewerItem>> {new List<IViewerItem>()};
        private readonly string _startId;
        private int _position;

        public BrowseWindowPresenter(IBrowseWindowBaseMediator mediator, string start_id)
        {
            Mediator = mediator;
            _startId = start_id;
            View = new BrowseWindowView(this);
            mediator.AttachParent(this);
        }

        public IBrowseWindowBaseMediator Mediator { get; }
        public BrowseWindowView View { get; }
        public IViewerItem SelectedItem { get; set; }
        public List<IViewerItem> Items { get; private set; } = new List<IViewerItem>();
        public List<IViewerItem> Path => _history[_position];
        public IViewerItem Current => Path.LastOrDefault();

        public void Open()
        {
            _history[_position] = Mediator.GotoRootFolderAsync(_startId).GetAwaiter().GetResult();
            NavigateRefresh();
        }

        public void OpenItem(IViewerItem item)
        {
            Go(item);
        }

        /// <summary>
        /// Searches from the current item: its type (the item's Tag) names the context that holds its id.
        /// </summary>
        public void Search(string search_term)
        {
            var contexts = new Dictionary<BrowseObjectDefinition, SearchContext>();
            if (Current is ViewerItem current && current.Tag is BrowseObjectDefinition type)
                contexts[type] = new SearchContext {ContextId = current.Id};

            var scope = ((IBrowseWindowSearchMediator)Mediator)
                .GetSearchScopeAsync(contexts.Values.FirstOrDefault()).GetAwaiter().GetResult();
            Go(new ViewerItemSearch(new ViewerSearch {SearchTerm = search_term, Scope = scope, SearchContexts = contexts}));
        }

        public void NavigateRefresh()
        {
            var items = Current is ViewerItemSearch
                ? ((IBrowseWindowSearchMediator)Mediator).SearchAsync(Current)
                : Mediator.GetDataAsync(Current);
            Items = items.GetAwaiter().GetResult() ?? new List<IViewerItem>();
        }

        public void NavigateBack()
        {
            Move(-1);
        }

        public void NavigateForward()
        {
            Move(1);
        }

        private void Go(IViewerItem item)
        {
            _history.RemoveRange(_position + 1, _history.Count - _position - 1);
            _history.Add(Path.Concat(new[] {item}).ToList());
            Move(1);
        }

        private void Move(int step)
        {
            _position += step;
            Mediator.UpdateBackPermitted(_position > 0);
            Mediator.UpdateForwardPermitted(_position < _history.Count - 1);
            NavigateRefresh();
        }
    }
}
