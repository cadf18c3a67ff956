/*
 * Provides the Google Drive upload action: it declares the action's settings and fields, lets the
 * user pick a target folder in a browse window, and uploads a local file. The nested Settings and
 * Fields classes read the stored values. Both public action methods load them and get a drive
 * client from the connector, returning Error if the client cannot be created. During upload the
 * target folder is resolved first: the chosen folder, or a named sub-folder found or created
 * beneath it. The file is then sent there and its Drive id is recorded as a document reference.
 */
using PriraTor.Connectors.Google.Drive.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Client.ServiceClient;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using Google.Apis.Drive.v3.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using ItemMoniker = PriraTor.Connectors.Google.Drive.Library.ItemMoniker;

namespace PriraTor.Connectors.Google.Drive.Client.Actions
{
    /// <summary>
    /// Binds this provider to the upload-document action constant under the given display name and
    /// description.
    /// </summary>
    [ActionDescriptor(ConnectorActionConstants.UPLOAD_DOCUMENT, "Upload Document", Description = "Upload a New Document or Revised Document.")]
    class UploadDocumentProvider : IUploadDocument
    {
        /// <summary>
        /// Each action method asks this connector for a fresh drive client through CreateClient; no
        /// client is kept between calls.
        /// </summary>
        private readonly Connector _connector;

        public UploadDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        //call when setting the setting definitions
        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            return Settings.SettingDefinitions(context, upload_settings);
        }

        //call when setting the field definitions
        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
        {
            return Fields.GetBuiltinUploadFields(context, connection_settings, upload_settings, upload_field_set);
        }

        /// <summary>
        /// Returns OK without touching custom_fields, yet custom values still reach the upload:
        /// Fields.Load copies every non-ignored custom field into the file properties.
        /// </summary>
        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
        {
            // Custom fields not supported in this connector
            return ActionResult.OK;
        }

        //call when uploading a static value - to display exisitng value in the drop down
        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
        {
            // Any exception, whether from loading settings or fields, creating the client or
            // showing the window, is logged and turned into Error.
            try
            {
                var settings = new Settings();
                settings.Load(upload_settings);
                var fields = new Fields();
                fields.Load(current_field_set);

                // The client is created before the field name is checked, so a failed connection
                // returns Error even for fields that would otherwise end in Cancel.
                if (!_connector.CreateClient(context, connection_settings, out var driveClient))
                {
                    return ActionResult.Error;
                }

                if (field_name == Fields.FIELD_NAME_FOLDER)
                {
                    var mediator = new UI.GoogleDriveBrowseWindowMediator(driveClient, UI.BrowseTypes.FOLDER);
                    // The browse window opens at the folder currently stored in the field; if
                    // Folder is null the presenter gets a null starting id.
                    var presenter = new BrowseWindowPresenter(mediator, fields.Folder?.Id);
                    var loadModalResult = UI.DialogUtil.ShowBrowseWindow(presenter, context, settings.FormPosition, out File driveFolder);

                    // Only a true result stores a value; any other result falls through to Cancel
                    // with field_value left unchanged.
                    if (loadModalResult == true)
                    {
                        // folder name and id must be saved as moniker in field_value
                        var moniker = new ItemMoniker()
                        {
                            Id = driveFolder.Id,
                            Name = driveFolder.Name
                        };

                        // The serialised moniker is the text that Fields.Load later passes to
                        // ItemMoniker.DeserialiseOrNull, so the chosen folder id and name carry
                        // over to the upload.
                        field_value = moniker.Serialise();

                        context.LogDebugMessage(LogLevel.Flow, $"Item returned = {field_value}");

                        return ActionResult.OK;
                    }
                }

                // Reached for any field other than Folder, and whenever the dialog is not
                // confirmed.
                return ActionResult.Cancel;
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("BrowseStaticFieldValue Ex: " + ex.Message);
                return ActionResult.Error;
            }
        }

        //call when uploading the document
        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                if (!_connector.CreateClient(context, connection_settings, out var driveClient))
                {
                    return ActionResult.Error;
                }

                // Declared outside the progress scope so the final return can still read it after
                // the using block has disposed the progress item.
                Library.ClientResult<File> uploadRes = null;

                var totalSteps = 2;

                var settings = new Settings();
                settings.Load(upload_settings);

                var fields = new Fields();
                fields.Load(upload_field_set);

                // Default upload target, replaced below when a sub-folder name is given; it is
                // null when Folder is null.
                var folderId = fields.Folder?.Id;

                // Fields.Load turns an empty Sub Folder Name into null, which skips this branch,
                // but a value of only spaces trims to an empty string and still takes it.
                if (fields.SubFolderName != null)
                {
                    // we'll need to search the sub-folder to find the named sub folder
                    var folderContentsRes = driveClient.GetFolderChildrenAsync(fields.Folder?.Id).GetAwaiter().GetResult();
                    // A failed listing stops the upload before any folder is created or file sent.
                    if (!folderContentsRes.Success)
                    {
                        context.LogUserErrorMessage(folderContentsRes?.ErrorMessage);
                        return ActionResult.Error;
                    }

                    // Only direct children with the folder mime type count, and names compare
                    // case-insensitively under the invariant culture, so the value 'reports'
                    // matches an existing 'Reports' folder; if several match, the first one
                    // returned is used.
                    var subfolder = folderContentsRes.Value
                        .Where(x => x.MimeType == Constants.FOLDER_MIMETYPE)
                        .FirstOrDefault(x => string.Equals(x.Name, fields.SubFolderName, StringComparison.InvariantCultureIgnoreCase));

                    // if no match, then we will need to create the folder first before we can upload the file to that folder
                    if (subfolder == null)
                    {
                        // check settings to see if user wants to create missing sub folders
                        if (settings.CreateMissingFolders)
                        {
                            // The new folder is created inside the chosen folder, the drive root
                            // when none is chosen, and its id becomes the upload target.
                            var createFolderRes = driveClient.CreateFolderAsync(fields.SubFolderName, fields.Folder?.Id).GetAwaiter().GetResult();
                            if (!createFolderRes.Success)
                            {
                                context.LogUserErrorMessage(createFolderRes?.ErrorMessage);
                                return ActionResult.Error;
                            }

                            folderId = createFolderRes.Value.Id;
                        }
                        else
                        {
                            context.LogUserErrorMessage($@"Unable to create the missing subfolder as 'Create Missing Folders' setting is not checked");
                            return ActionResult.Error;

                        }
                    }
                    else
                    {
                        // The existing sub-folder's id replaces the chosen folder as the upload
                        // target.
                        folderId = subfolder.Id;
                    }
                }

                // The using block disposes the progress item on every exit, including the early
                // Error return inside it.
                using (var progress = context.ProgressItems.CreateItem("Uploading file to Google Drive ... Please wait", "", totalSteps, 0, context.OwnerWindow))
                {
                    progress.StatusMessage = @"Uploading document to Google Drive";

                    // Builds the Drive metadata from the Name field and the custom properties; the
                    // local file path is passed to the upload separately.
                    var file = fields.LoadDocument();

                    // Blocks on the async upload; folderId is the chosen folder, the matched or
                    // created sub-folder, or null.
                    uploadRes = driveClient.UploadFileAsync(document_path, file, folderId).GetAwaiter().GetResult();

                    if (uploadRes?.Success == true)
                    {
                        progress.Complete(@"Uploading document completed");

                        context.LogDebugMessage(LogLevel.Debug, $@"Adding document reference: DocumentId={uploadRes.Value.Id}");
                        // The new Drive id is stored as the DOCID reference and passed in all
                        // three value slots.
                        document_references.Add("DOCID", "Document ID", uploadRes.Value.Id, uploadRes.Value.Id, uploadRes.Value.Id, DocumentReferenceTypes.Default);
                    }
                    else
                    {
                        context.LogUserErrorMessage(uploadRes?.ErrorMessage);
                        return ActionResult.Error;
                    }
                }

                return uploadRes?.Success == true ? ActionResult.OK : ActionResult.Cancel;
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("UploadDocument Ex: " + ex.Message);
                return ActionResult.Error;
            }
        }

        /// <summary>
        /// Reads and declares the two action-level settings by their name constants; Load must run
        /// before the properties are read, or they keep their defaults of false and null.
        /// </summary>
        private class Settings
        {
            // Unique setting programmatic name
            private const string FORM_POSITION = "FormPosition";
            private const string CREATE_MISSING_FOLDERS = "CreateMissingFolders";

            public bool CreateMissingFolders { get; private set; }

            public ISetting FormPosition { get; private set; }

            public void Load(ISettings action_settings)
            {
                // Indexing by name relies on both settings having been declared by
                // SettingDefinitions; this checkbox decides whether a missing sub-folder is
                // created during upload.
                CreateMissingFolders = action_settings[CREATE_MISSING_FOLDERS].Checked;
                // The setting object itself is kept, not its value, and BrowseStaticFieldValue
                // hands it to the browse window dialog.
                FormPosition = action_settings[FORM_POSITION];
            }

            //setting definitions
            public static bool SettingDefinitions(IContext context, ISettings upload_settings)
            {
                // Declared with the values "true" and "false"; while it is unchecked, a missing
                // sub-folder makes the upload fail with a user error.
                upload_settings.AddCheckBoxSetting(CREATE_MISSING_FOLDERS, "Create Missing Folders", "Check this option to automatically create missing sub folders, or leave unchecked to force the upload to fail when a sub folder is missing", "true", "false", false, "", "");

                // Hidden setting to save browse window form's position
                upload_settings.AddTextSetting(FORM_POSITION, "Form Position", String.Empty, ConnectorTextBoxValidations.None, String.Empty, String.Empty, "");
                // Hidden from the settings form but still declared, so Load can read it and the
                // dialog can use it.
                upload_settings[FORM_POSITION].Visible = false;

                return true;
            }
        }
        

        /// <summary>
        /// Holds the three built-in field values and the custom properties read from a field set;
        /// Load fills them and LoadDocument turns them into Drive file metadata.
        /// </summary>
        private class Fields
        {
            internal const string FIELD_NAME_FOLDER = "Folder";
            internal const string FIELD_NAME_SUB_FOLDER_NAME = "Sub Folder Name";
            internal const string FIELD_NAME_NAME = "Name";

            /// <summary>
            /// Uses FIELD_TYPE_STRING, which is declared below; because it is a const it is fixed
            /// at compile time, so the array holds "String" whatever the declaration order.
            /// </summary>
            internal static readonly string[] FIELD_TYPES =
            {
                FIELD_TYPE_STRING
            };

            internal const string FIELD_TYPE_STRING = "String";

            public ItemMoniker Folder { get; private set; }
            public string SubFolderName { get; private set; }
            public string Name { get; private set; }
            public Dictionary<string, string> CustomProperties { get; private set; }

            public void Load(IFieldSet action_field_set)
            {
                // Null and empty values are treated alike and replaced with default_value.
                string GetFieldValue(string field_name, string default_value)
                {
                    var result = action_field_set.Fields[field_name].Value;

                    if (string.IsNullOrEmpty(result))
                    {
                        result = default_value;
                    }

                    return result;
                }

                // An empty Folder field falls back to Constants.DEFAULT_ID, and the trimmed text
                // is then parsed as a moniker.
                var folderValue = GetFieldValue(FIELD_NAME_FOLDER, Constants.DEFAULT_ID)?.Trim();
                Folder = ItemMoniker.DeserialiseOrNull(folderValue);

                // Passing null as the default lets an empty field yield a null SubFolderName,
                // which UploadDocument reads as no sub-folder.
                SubFolderName = GetFieldValue(FIELD_NAME_SUB_FOLDER_NAME, null)?.Trim();

                Name = GetFieldValue(FIELD_NAME_NAME, null)?.Trim();

                // Ignored custom fields are dropped; ToDictionary throws if two remaining fields
                // share a name, and UploadDocument's catch then returns Error.
                var customFields = action_field_set.CustomFields.Where(field => !field.IsIgnored);
                CustomProperties = customFields.ToDictionary(field => field.Name, field => field.Value);
            }

            //Define the field used in the Upload Configuration
            public static ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
            {
                // Only string fields are offered, and users may enter field names beyond the three
                // defined here.
                upload_field_set.AvailableFieldTypes = FIELD_TYPES;
                upload_field_set.AllowArbitraryFieldNameEntry = true;

                // All three built-in fields are string typed and need no value; Folder and Name
                // start from an empty default, Sub Folder Name from null.
                upload_field_set.AddField(FIELD_NAME_FOLDER, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.ValueNotRequired, true);
                upload_field_set.AddField(FIELD_NAME_SUB_FOLDER_NAME, null, true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.ValueNotRequired, false);
                upload_field_set.AddField(FIELD_NAME_NAME, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.ValueNotRequired, true);

                return ActionResult.OK;
            }

            public File LoadDocument()
            {
                // Name is null when the field was empty; Properties is the same dictionary
                // instance that Load built, not a copy.
                return new File()
                {
                    Name = Name,
                    Properties = this.CustomProperties
                };
            }
        }
    }
}
