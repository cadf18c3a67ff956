/*
 * Helpers for connector dialogs. ShowBrowseWindow shows a browse window presenter's view modally,
 * centred on the context's owner window. When the dialog is accepted, it unwraps the selected
 * Google Drive item into its underlying object. AppendOrOverwriteFieldValue writes a new value
 * into a list of display values, and asks the user whether to append or overwrite when
 * multi-select is allowed and a value already exists.
 */
namespace PriraTor.Connectors.Google.Drive.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using PriraTor.Connectors.Google.Drive.Library;
    using PriraTor.Connectors.Sdk.Client;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
    using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
    using PriraTor.Connectors.Sdk.UI.Shared.Common;
    using PriraTor.Connectors.Sdk.UI.TextInputWindow;
    using PriraTor.Connectors.Sdk.UI.TextInputWindow.ViewModels;
    using PriraTor.UI.Wpf.Framework;

    using Tools = PriraTor.Connectors.Sdk.Client.Tools;

    internal static class DialogUtil
    {
        public static bool? ShowBrowseWindow<TBrowseWindowPresenter, TReturnType>(
            TBrowseWindowPresenter browse_window_presenter,
            IContext context,
            ISetting position,
            out TReturnType value_out)
            where TBrowseWindowPresenter : BrowseWindowPresenter
        {
            var result =
                Tools
                .DialogHelper
                .ShowDialog(
                    context, 
                    browse_window_presenter.View,
                    position,
                    context.OwnerWindow,
                    Tools.WindowStartupLocation.CenterOwner);

            // Stays default when the dialog is not accepted, or when the selected item is none of
            // the three Drive item kinds.
            value_out = default(TReturnType);

            if (result == true)
            {
                // Each case casts BaseObject to TReturnType, so the caller must choose a type that
                // the selected item's object actually is; otherwise the cast throws
                // InvalidCastException.
                switch (browse_window_presenter.SelectedItem)
                {
                    case GoogleDriveViewerItemRoot x:
                        value_out = (TReturnType) x.BaseObject;
                        break;

                    case GoogleDriveViewerItemFolder x:
                        value_out = (TReturnType) x.BaseObject;
                        break;

                    case GoogleDriveViewerItemDocument x:
                        value_out = (TReturnType) x.BaseObject;
                        break;
                }
            }

            return result;
        }

        public static ActionResult AppendOrOverwriteFieldValue(
            IContext context,
            List<string> display_values,
            string new_value,
            string delimiter,
            bool allow_multi_select)
        {
            // Prompts only when multi-select is on and the first entry holds text; otherwise the
            // list is replaced outright.
            if (allow_multi_select && display_values.Any() && !
                String.IsNullOrEmpty(display_values[0]))
            {
                var messageBoxButtons = new List<Tools.CustomMessageBoxButton>();

                messageBoxButtons.Add(
                    new Tools.CustomMessageBoxButton(
                        "&Append To", String.Empty, true));

                messageBoxButtons.Add(
                    new Tools.CustomMessageBoxButton(
                        "&Overwrite", String.Empty, true));

                messageBoxButtons.Add(
                    new Tools.CustomMessageBoxButton(
                        "&Cancel", String.Empty, true));

                var buttonClicked =
                    context
                    .FormTools
                    .ShowCustomMessageBox(
                        String.Empty, 
                        "Existing value detected",
                        messageBoxButtons,
                        Tools.CustomMessageBoxIcons.Question,
                        0,
                        2, context.OwnerWindow);

                // The returned index follows the order the buttons were added: 0 appends, 1
                // overwrites, and 2 or any other value cancels without touching the list. Example:
                // with first entry "a", delimiter ";" and new value "b", appending gives "a;b" and
                // overwriting gives "b".
                switch (buttonClicked)
                {
                    case 0:
                        display_values[0] += delimiter + new_value;
                        return ActionResult.Accept;

                    case 1:
                        display_values[0] = new_value;
                        return ActionResult.Accept;

                    default:
                        return ActionResult.Cancel;
                }
            }
            else
            {
                // Reached when multi-select is off, when the list is empty, or when its first
                // entry is null or empty. Existing entries are dropped, and the list ends with
                // only the new value.
                display_values.Clear();
                display_values.Add(new_value);
                return ActionResult.Accept;

            }
        }
    }
}
