// Stand-in for the capture host's SDK (PriraTor.Connectors.Sdk.UI.Shared.Common, .UI.BrowseWindow.ViewModels
// and PriraTor.UI.Wpf.Framework): the browse window's items, searches and commands.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraTor.Connectors.Sdk.UI.Shared.Common
{
    public class BrowseObjectDefinition
    {
        public BrowseObjectDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A set of the kinds of object that a browse window shows or selects.
    /// </summary>
    public class BrowseObjectDefinitions : HashSet<BrowseObjectDefinition>
    {
        public BrowseObjectDefinitions(params BrowseObjectDefinition[] args) : base(args)
        {
        }
    }
}

namespace PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels
{
    using PriraTor.Connectors.Sdk.UI.Shared.Common;
    using PriraTor.UI.Wpf.Framework;

    public enum ContainerTypes
    {
        NonContainer,
        ContainerRoot,
        MultiResultContainer
    }

    public interface IViewerItem
    {
        object BaseObject { get; }
        string Id { get; }
        string Name { get; }
        ContainerTypes ContainerType { get; }
        bool CanSelect { get; }
    }

    /// <summary>
    /// An item of the browse window around the connector's own object; made, it calls Initialise.
    /// </summary>
    public abstract class ViewerItem : IViewerItem
    {
        protected ViewerItem(object base_object)
        {
            BaseObject = base_object;
            Initialise();
        }

        public object BaseObject { get; }
        public string Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, object> Properties { get; set; }
        public object Tag { get; set; }
        public ContainerTypes ContainerType { get; set; }
        public bool CanSelect { get; set; } = true;

        public abstract void Initialise();
    }

    public class SearchContext
    {
        public string ContextId { get; set; }
    }

    public class ViewerSearch
    {
        public string SearchTerm { get; set; }
        public BrowseObjectDefinitions Scope { get; set; }
        public Dictionary<BrowseObjectDefinition, SearchContext> SearchContexts { get; set; }
    }

    /// <summary>
    /// The item that stands for a search while its results are shown.
    /// </summary>
    public class ViewerItemSearch : ViewerItem
    {
        public ViewerItemSearch(ViewerSearch search) : base(search)
        {
        }

        public new ViewerSearch BaseObject => (ViewerSearch)base.BaseObject;

        public override void Initialise()
        {
            Name = "Search: " + BaseObject.SearchTerm;
        }
    }

    public class ViewerContextMenuViewModel
    {
        public string Name { get; set; }
        public AsyncDelegateCommand ItemCommand { get; set; }
    }
}

namespace PriraTor.UI.Wpf.Framework
{
    public class AsyncDelegateCommand
    {
        private readonly Func<Task> _execute;

        public AsyncDelegateCommand(Func<Task> execute)
        {
            _execute = execute;
        }

        public Task ExecuteAsync()
        {
            return _execute();
        }
    }
}
