/*
 * A set of browse object kinds that holds three shared definitions for root, folder and document,
 * and fills itself with all three when it is constructed with no arguments.
 */
namespace PriraTor.Connectors.Google.Drive.UI
{
    using System.Linq;

    using PriraTor.Connectors.Sdk.UI.Shared.Common;

    public class BrowseTypes : BrowseObjectDefinitions
    {
        public static readonly BrowseObjectDefinition ROOT = new BrowseObjectDefinition("Root");

        public static readonly BrowseObjectDefinition FOLDER = new BrowseObjectDefinition("Folder");

        public static readonly BrowseObjectDefinition DOCUMENT = new BrowseObjectDefinition("Document");

        public BrowseTypes(params BrowseObjectDefinition[] args) : base(args)
        {
            // The defaults are added only when no arguments are given. For new
            // BrowseTypes(FOLDER), nothing is added here beyond what the base constructor
            // receives.
            if (!args.Any())
            {
                Add(ROOT);
                Add(FOLDER);
                Add(DOCUMENT);
            }
        }
    }
}
