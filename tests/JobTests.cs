/*
 * Runs the connector's jobs end to end through HostRun against a DriveServer of the test's own,
 * then checks the server's files, the local disk and the logs for where documents went. Each test
 * gets a fresh temporary directory holding the key file and report.pdf, and a server on a free
 * loopback port. Console input, set by Host, scripts the browse and text input windows, while
 * console output is captured for path checks. Host always puts the action first, then the
 * connection arguments, then the test's own arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Google.Drive.Client;
using PriraTor.Connectors.Google.Drive.Library;
using PriraTor.Connectors.Google.Drive.Stubs;
using PriraTor.Connectors.Google.Drive.UI;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using PriraTor.Connectors.Sdk.UI.Shared.Common;
using Xunit;

namespace PriraTor.Connectors.Google.Drive.Tests
{
    /// <summary>
    /// Each job as the host stand-in runs it, against a Drive stand-in of its own; the console browse
    /// window reads what each test types.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// A unique directory per instance keeps tests from seeing each other's files, since xUnit
        /// builds a new instance for each test.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _url;
        private readonly DriveServer _server;
        private readonly StringWriter _console = new StringWriter();

        public JobTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // DriveServer can listen on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            Directory.CreateDirectory(_directory);
            _server = new DriveServer(_url, Path.Combine(_directory, "key.json"));
            // The connection's "document=" argument points here, so every uploaded or output file
            // carries the text "report".
            File.WriteAllText(Path.Combine(_directory, "report.pdf"), "report");
            // Captured so tests can assert on what the browse window printed, such as its path
            // line.
            Console.SetOut(_console);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void UploadDocumentGoesIntoTheNamedSubFolderOfTheFolderBrowsed()
        {
            var chosen = Add("Chosen", DriveServer.FOLDER_MIMETYPE);
            var args = new[] {"UploadDocument", "@Folder", "Sub Folder Name=Inv", "Name=Report.pdf", "Customer=ACME"};

            // With no "Inv" under Chosen and CreateMissingFolders unset, the job must fail with a
            // user error rather than create the folder.
            var missing = Host("select 1", args);
            Assert.Equal(ActionResult.Error, missing.Run());
            Assert.Contains("User error: Unable to create the missing subfolder as 'Create Missing Folders' setting is not checked", missing.Context.Log);

            // Now Inv is created under Chosen, Name renames the upload, Customer becomes a Drive
            // property and DOCID returns the new file's id.
            var run = Host("select 1", args.Concat(new[] {"CreateMissingFolders=true"}).ToArray());
            Assert.Equal(ActionResult.OK, run.Run());
            var subFolder = Named("Inv").Single();
            Assert.Equal(chosen, Parent(subFolder));
            var uploaded = Named("Report.pdf").Single();
            Assert.Equal((string)subFolder["id"], Parent(uploaded));
            Assert.Equal("ACME", (string)uploaded["properties"]["Customer"]);
            Assert.Equal("report", Encoding.UTF8.GetString(_server.Contents[(string)uploaded["id"]]));
            Assert.Equal((string)uploaded["id"], run.DocumentReferences["DOCID"]);

            // The sub folder is found again without case, and with no folder chosen it is the root's.
            Assert.Equal(ActionResult.OK, Host("select 1", args.Select(arg => arg.Replace("Inv", "INV")).ToArray()).Run());
            // No browse setting and empty input, so the sub folder is looked for and made under
            // the root; with no Name the file keeps "report.pdf".
            Assert.Equal(ActionResult.OK, Host("", "UploadDocument", "Sub Folder Name=Inv", "CreateMissingFolders=true").Run());
            // Only two Inv folders exist: the "INV" run reused Chosen's instead of making a third.
            Assert.Equal(new[] {chosen, _server.RootId}, Named("Inv").Select(Parent));
            Assert.Equal(new[] {(string)subFolder["id"], (string)subFolder["id"]}, Named("Report.pdf").Select(Parent));
            Assert.Equal((string)Named("Inv")[1]["id"], Parent(Named("report.pdf").Single()));
        }

        [Theory]
        [InlineData("OutputDocument")]
        [InlineData("RouteOutputDocument")]
        public void OutputGoesIntoTheFolderBrowsedElseIntoTheRoot(string action)
        {
            Add("Document", "application/pdf");
            var chosen = Add("Chosen", DriveServer.FOLDER_MIMETYPE);

            // The test expects "select 2" to pick Chosen, so Document is listed before it; the
            // second run browses nothing and lands in the root.
            Assert.Equal(ActionResult.OK, Host("select 2", action, "@OutputFolder").Run());
            Assert.Equal(ActionResult.OK, Host("", action).Run());
            Assert.Equal(new[] {chosen, _server.RootId}, Named("report.pdf").Select(Parent));
        }

        [Fact]
        public void RouteImportDocumentsDownloadsFromTheFolderBrowsed()
        {
            var chosen = Add("Chosen", DriveServer.FOLDER_MIMETYPE);
            foreach (var name in new[] {"a.pdf", "b.PDF", "c.tif", "junk.tmp", "d.txt"})
                Add(name, "application/octet-stream", chosen, name);
            var target = Directory.CreateDirectory(Path.Combine(_directory, "in")).FullName;

            // Patterns split on '|' and match without case, so b.PDF counts as *.pdf and junk.tmp
            // as *.TMP. FileCountLimit=2 stops after a.pdf and b.PDF, leaving c.tif, and d.txt
            // matches neither list.
            var run = Host("select 1", "RouteImportDocuments", "@ImportFolder", "import=*.pdf|c.t?f", "delete=*.TMP",
                "FileCountLimit=2", "DeleteOnDownload=true", "target=" + target);
            Assert.Equal(ActionResult.OK, run.Run());
            Assert.Equal(new[] {"a.pdf", "b.PDF"}, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Equal("a.pdf", File.ReadAllText(Path.Combine(target, "a.pdf")));
            // The downloaded files were deleted with DeleteOnDownload and junk.tmp by the delete
            // pattern; c.tif and d.txt remain.
            Assert.Equal(new[] {"c.tif", "d.txt"}, _server.Files.Values.Where(file => Parent(file) == chosen).Select(file => (string)file["name"]));

            // The browsed folder is kept in the action settings and passed back as a plain value,
            // so the second run needs no browse.
            var folder = run.ActionSettings["ImportFolder"].Value;
            // "*" takes the two left, making four on disk; without DeleteOnDownload both stay on
            // Drive.
            Assert.Equal(ActionResult.OK, Host("", "RouteImportDocuments", "ImportFolder=" + folder, "import=*", "target=" + target).Run());
            Assert.Equal(4, Directory.GetFiles(target).Length);
            Assert.Equal(2, _server.Files.Values.Count(file => Parent(file) == chosen));
        }

        [Fact]
        public void ConnectingWithAKeyFileThatIsNotThereTellsTheUser()
        {
            // Coming after the connection arguments, this KeyFile takes the place of the good one.
            var run = Host("", "OutputDocument", "KeyFile=" + Path.Combine(_directory, "missing.json"));

            Assert.Equal(ActionResult.Error, run.Run());
            Assert.Contains(run.Context.Log, line => line.StartsWith("User error: Unable to connect to Google Drive") && line.Contains("missing.json"));
        }

        [Fact]
        public void BrowseFoldersOpensAtTheRootFolderAndKeepsTheDisplayValuesOnCancel()
        {
            var top = Add("Top", DriveServer.FOLDER_MIMETYPE);
            var inner = Add("Inner", DriveServer.FOLDER_MIMETYPE, top);
            // A serialised moniker in RootFolder makes the browse open inside Top, so "select 1"
            // picks Inner.
            var rootFolder = "RootFolder=" + new ItemMoniker {Id = top, Name = "Top"}.Serialise();

            var run = Host("select 1", "BrowseFolders", rootFolder);
            Assert.Equal(ActionResult.OK, run.Run());
            Assert.Equal(inner, ItemMoniker.Deserialise(run.DisplayValues.Single()).Id);

            // On cancel the display values set beforehand must come back untouched.
            var cancelled = Host("cancel", "BrowseFolders", rootFolder);
            cancelled.DisplayValues.Add("previous");
            Assert.Equal(ActionResult.Cancel, cancelled.Run());
            Assert.Equal(new[] {"previous"}, cancelled.DisplayValues);
        }

        [Fact]
        public void BrowseWindowShowsThePathCreatesRenamesAndGoesBack()
        {
            var top = Add("Top", DriveServer.FOLDER_MIMETYPE);
            var inner = Add("Inner", DriveServer.FOLDER_MIMETYPE, top);
            var outputFolder = "OutputFolder=" + new ItemMoniker {Id = inner, Name = "Inner"}.Serialise();

            // Opening at Inner, the script makes a folder called "New", renames it "Renamed",
            // opens it, goes back, then selects it; the path lines and asserts below bear this
            // out.
            var run = Host("menu 2\nNew\nrename 1\nRenamed\nopen 1\nmenu 1\nselect 1", "OutputDocument", outputFolder, "@OutputFolder");
            Assert.Equal(ActionResult.OK, run.Run());
            Assert.Contains("[My Drive / Top / Inner]", _console.ToString());
            Assert.Contains("[My Drive / Top / Inner / Renamed]", _console.ToString());
            var renamed = Named("Renamed").Single();
            Assert.Equal(inner, Parent(renamed));
            Assert.Empty(Named("New"));
            Assert.Equal((string)renamed["id"], Parent(Named("report.pdf").Single()));
        }

        [Fact]
        public void SearchFindsWhatThePermittedSelectionAllowsWithinTheFolder()
        {
            var folder = Add("Folder", DriveServer.FOLDER_MIMETYPE);
            Add("Reports", DriveServer.FOLDER_MIMETYPE, folder);
            Add("report.pdf", "application/pdf", folder);
            Add("other.pdf", "application/pdf", folder);
            Add("root report.pdf", "application/pdf");
            // Empty input is enough here: the run is only used for its context and connection
            // settings to build a client.
            var run = Host("", "BrowseFolders");
            new Connector().CreateClient(run.Context, run.ConnectionSettings, out var client);

            string[] Search(params BrowseObjectDefinition[] types)
            {
                // Each search starts at Folder, so "root report.pdf" is out of scope; "REPORT"
                // matches without case, and no types means folders and documents both.
                var presenter = new BrowseWindowPresenter(new GoogleDriveBrowseWindowMediator(client, types), folder);
                presenter.Open();
                presenter.Search("REPORT");
                return presenter.Items.Select(item => item.Name).ToArray();
            }

            Assert.Equal(new[] {"Reports", "report.pdf"}, Search());
            Assert.Equal(new[] {"Reports"}, Search(BrowseTypes.FOLDER));
            Assert.Equal(new[] {"report.pdf"}, Search(BrowseTypes.DOCUMENT));
        }

        #region Private

        private HostRun Host(string console_input, params string[] args)
        {
            // Replaces standard input so the console windows read the test's script line by line;
            // an empty string cancels the first prompt.
            Console.SetIn(new StringReader(console_input));
            var connection = new[] {"KeyFile=" + Path.Combine(_directory, "key.json"), "ServiceUrl=" + _url,
                "document=" + Path.Combine(_directory, "report.pdf")};
            return new HostRun(new Connector(), args.Take(1).Concat(connection).Concat(args.Skip(1)).ToArray());
        }

        /// <summary>
        /// Adds a file straight to the server and returns its id; with no parent_id the file has no
        /// parents, and with no content it is sent null bytes.
        /// </summary>
        private string Add(string name, string mime_type, string parent_id = null, string content = null)
        {
            var metadata = new JObject {["name"] = name, ["mimeType"] = mime_type};
            if (parent_id != null)
                metadata["parents"] = new JArray(parent_id);
            return _server.Add(metadata, content == null ? null : Encoding.UTF8.GetBytes(content));
        }

        private JObject[] Named(string name)
        {
            return _server.Files.Values.Where(file => (string)file["name"] == name).ToArray();
        }

        private static string Parent(JObject file)
        {
            // The first parent id, or null when the file has no parents list.
            return (string)file["parents"]?[0];
        }

        #endregion
    }
}
