/*
 * Each test calls one clientdetail job with input that fails before its query can run: a folder
 * that cannot be created, an out-of-range user-defined number, or a closed connection. Every test
 * expects a null result and an exact gcErrormessage text. Some also check that the out table stays
 * null, that gcConn was set to null, or that no folder was created.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Veldevio.Tests
{
    /// <summary>
    /// The jobs whose query cannot run (its text blanked, hidden or broken in structure): the checks
    /// they make before it.
    /// </summary>
    public class ChecksBeforeTheQueryTests
    {
        /// <summary>
        /// Writes a real file and returns a path beneath it. A directory cannot be created inside a
        /// file, so any attempt to make this folder fails.
        /// </summary>
        private static string UnmakeableFolder()
        {
            string lcFile = Path.Combine(Db.Folder(), "plain.txt");
            File.WriteAllText(lcFile, "x");
            return Path.Combine(lcFile, "out");
        }

        [Fact]
        public void DealermappingReportsAFolderItCannotMake()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            string lcFolder = UnmakeableFolder();
            using (clientdetail loClientdetail = new clientdetail())
            {
                Assert.Null(loClientdetail.dealermapping(0, 1, "", 0, 0, DateTime.Today, DateTime.Today, lcFolder, "MAP.txt", loSession, out DataTable loFiles,
                    DateTime.Today, 0, 0, "", "", 0, 0, 0));
                // The out table stays null when the folder check fails.
                Assert.Null(loFiles);
            }
            // The path appears in quotes, and two spaces come before the closing sentence.
            Assert.Equal("Export could not save files to the Save files in path \"" + lcFolder + "\".  Contact Mellelin support", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void DealerdeletionReportsAFolderItCannotMake()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            string lcFolder = UnmakeableFolder();
            using (clientdetail loClientdetail = new clientdetail())
            {
                Assert.Null(loClientdetail.dealerdeletion(DateTime.Today, lcFolder, "DEL.txt", loSession, out DataTable loFiles, ""));
            }
            // The message is the folder path placed between two fixed numeric strings, with no
            // other text.
            Assert.Equal("27361" + lcFolder + "27388", loSession.gcErrormessage);
        }

        [Fact]
        public void GSTtemplateRefusesAUserDefinedNumberOutOfRange()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            using (clientdetail loClientdetail = new clientdetail())
            {
                // 31 is the user-defined number the test name calls out of range; nothing else in
                // the call is set.
                Assert.Null(loClientdetail.getGSTtemplate(loSession, 1, "", 31, "", 0, DateTime.Today, DateTime.Today, 0, "", "", 0));
            }
            Assert.Equal("27861", loSession.gcErrormessage);
        }

        [Fact]
        public void FrontendprefNeedsAnOpenConnection()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            // The connection is closed but left on the session, so the job has to check its state
            // rather than test for null.
            loSession.gcConn.Close();
            using (clientdetail loClientdetail = new clientdetail())
            {
                Assert.Null(loClientdetail.Frontendpref(loSession, "D", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 0, 0));
            }
            Assert.Equal("Connection is not open.", loSession.gcErrormessage);
        }

        [Fact]
        public void FrontendprefexportStopsWhenItsFolderCannotBeMade()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            loSession.gcConn.Close();
            using (clientdetail loClientdetail = new clientdetail())
            {
                Assert.Null(loClientdetail.Frontendprefexport(loSession, 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 0, "", "", Db.Folder(), "004", 0, out DataTable loExport));
            }
            // This closed-connection text differs from the one Frontendpref gives for the same
            // state.
            Assert.Equal("Open Connection First", loSession.gcErrormessage);

            // The second half uses a fresh, open session, so the folder check is reached.
            loSession = Db.Session();
            string lcFolder = UnmakeableFolder();
            using (clientdetail loClientdetail = new clientdetail())
            {
                Assert.Null(loClientdetail.Frontendprefexport(loSession, 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 0, "", "", lcFolder, "004", 0, out DataTable loExport));
            }
            // The job stops without creating the folder and leaves gcConn null.
            Assert.False(Directory.Exists(lcFolder));
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void OfflinetoOnlineRefusesAUserDefinedNumberOutOfRange()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            using (clientdetail loClientdetail = new clientdetail())
            {
                Assert.Null(loClientdetail.OfflinetoOnline(1, "", Db.Folder(), "ONLINE.txt", loSession, out DataTable loFiles, "", 1, DateTime.Today, DateTime.Today, "1", 5, 0, 5));
                Assert.Null(loFiles);
            }
            // The expected text is the shared constant followed by exactly two spaces.
            Assert.Equal(Ldctxt.ldctxt.UserdefinedOutofRange + "  ", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void BankdetailsNeedsAnOpenConnection()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            loSession.gcConn.Close();
            using (clientdetail loClientdetail = new clientdetail())
            {
                // Each job reports a closed connection in its own wording.
                Assert.Null(loClientdetail.getbankdetails(loSession, 1, "", 0, DateTime.Today, DateTime.Today, "", ""));
            }
            Assert.Equal("Database connection is not open.", loSession.gcErrormessage);
        }
    }
}
