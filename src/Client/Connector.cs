using System.Collections.Generic;
using PriraTor.Connectors.Google.Drive.Client.Actions;
using PriraTor.Connectors.Google.Drive.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.Google.Drive.Client
{
    /// <summary>
    /// The connector that the host loads: it defines the connection settings, hands out the actions
    /// and builds the Google Drive client that they use.
    /// </summary>
    public class Connector : IConnector
    {
        public const string KEY_FILE = "KeyFile";
        public const string SERVICE_URL = "ServiceUrl";

        public Connector()
        {
            Actions = new IConnectorAction[]
            {
                new UploadDocumentProvider(this),
                new JobOutputDocumentProvider(this),
                new RoutingOutputDocumentProvider(this),
                new RoutingImportDocumentsProvider(this),
                new KfiBrowseFolderProvider(this)
            };
        }

        public IEnumerable<IConnectorAction> Actions { get; }

        public bool ConnectionSettingDefinitions(IContext context, ISettings connection_settings)
        {
            connection_settings.AddTextSetting(KEY_FILE, "Key File",
                "Path of the Google service account key (JSON).");
            connection_settings.AddTextSetting(SERVICE_URL, "Service URL",
                "Address of the Google Drive service, or leave empty for Google's own.");
            return true;
        }

        /// <summary>
        /// Builds and connects the client, with the context's logging; on failure the user is told
        /// why and false is returned.
        /// </summary>
        public bool CreateClient(IContext context, ISettings connection_settings, out IDriveClient drive_client)
        {
            drive_client = new DriveClient(connection_settings[KEY_FILE].Value, connection_settings[SERVICE_URL].Value)
            {
                LoggerCallback = context.LogDebugMessage,
                ExceptionLoggerCallback = context.LogException
            };

            var result = drive_client.ConnectAsync().GetAwaiter().GetResult();
            if (!result.Success)
                context.LogUserErrorMessage("Unable to connect to Google Drive: " + result.ErrorMessage);

            return result.Success;
        }
    }
}
