namespace PriraTor.Connectors.Google.Drive.Library
{
    public static class Constants
    {
        /// <summary>
        /// Google Drive's alias of the root folder.
        /// </summary>
        public const string DEFAULT_ID = "root";

        public const string FOLDER_MIMETYPE = "application/vnd.google-apps.folder";
    }
}
