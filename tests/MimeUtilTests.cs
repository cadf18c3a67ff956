/*
 * Checks MimeUtil's lookups against keys it writes under HKEY_CLASSES_ROOT, removing them
 * afterwards whether or not the asserts pass.
 */
using Microsoft.Win32;
using PriraTor.Connectors.Sdk.Common;
using Xunit;

namespace PriraTor.Connectors.Google.Drive.Tests
{
    public class MimeUtilTests
    {
        private const string CONTENT_TYPES = @"MIME\Database\Content Type\";

        [Fact]
        public void TableWinsOverTheRegistryWhateverTheCaseAndTheRegistryAnswersTheRest()
        {
            try
            {
                // The registry claims ".registry" for image/x-pdf, yet the mixed-case query must
                // still get ".pdf".
                using (var key = Registry.ClassesRoot.CreateSubKey(CONTENT_TYPES + "image/x-pdf"))
                    key.SetValue("Extension", ".registry");
                // A type known only to the registry, registered both ways so each lookup direction
                // can be checked.
                using (var key = Registry.ClassesRoot.CreateSubKey(CONTENT_TYPES + "application/x-stand-in"))
                    key.SetValue("Extension", ".sti");
                using (var key = Registry.ClassesRoot.CreateSubKey(".sti"))
                    key.SetValue("Content Type", "application/x-stand-in");

                Assert.Equal(".pdf", MimeUtil.GetExtensionFromMimeType("Image/X-PDF"));
                Assert.Equal(".sti", MimeUtil.GetExtensionFromMimeType("application/x-stand-in"));
                Assert.Equal("application/x-stand-in", MimeUtil.GetMimeTypeFromExtension("sti"));
            }
            finally
            {
                // The false argument stops cleanup from throwing when an earlier step failed
                // before creating a key.
                Registry.ClassesRoot.DeleteSubKeyTree(CONTENT_TYPES + "image/x-pdf", false);
                Registry.ClassesRoot.DeleteSubKeyTree(CONTENT_TYPES + "application/x-stand-in", false);
                Registry.ClassesRoot.DeleteSubKeyTree(".sti", false);
            }

            // Empty input gives null for an extension but an empty string for a MIME type.
            Assert.Null(MimeUtil.GetExtensionFromMimeType(""));
            Assert.Equal("", MimeUtil.GetMimeTypeFromExtension(""));
        }
    }
}
