/*
 * Maps firm codes 77 and 88 to F1 and F2 and seeds five COM_MESSAGES rows, then runs
 * dealercreation for one export moment. Each selected message gets its own pipe-delimited file,
 * which is listed in the out table and recorded in USERIMPORTFILESSTAT. A run that finds no
 * messages returns null and leaves the out table null.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Veldevio.Tests
{
    public class DealercreationTests
    {
        /// <summary>
        /// Four seeded rows carry exactly this moment; the row for id 30 is a day later.
        /// </summary>
        private static readonly DateTime mdExport = new DateTime(2024, 6, 3, 18, 30, 0);

        public DealercreationTests()
        {
            Db.Run("DELETE FROM COM_MESSAGES", "DELETE FROM FRM_COMP", "DELETE FROM USERIMPORTFILESSTAT",
                "INSERT INTO FRM_COMP VALUES ('77', 'F1'), ('88', 'F2')",
                "INSERT INTO COM_MESSAGES VALUES ('77', 21, 'Hello', 'pm', 'am', 'Y', 'd.pdf', 1, 2, 3, NULL, TO_DATE('03-06-2024 18:30:00', 'DD-MM-YYYY HH24:MI:SS')),"
                + " ('77', 5, 'Second', 'pm', 'am', 'N', 'e.pdf', 4, 5, 6, 7, TO_DATE('03-06-2024 18:30:00', 'DD-MM-YYYY HH24:MI:SS')),"
                + " ('77', 19, 'Too low', 'pm', 'am', 'N', 'f.pdf', 4, 5, 6, 7, TO_DATE('03-06-2024 18:30:00', 'DD-MM-YYYY HH24:MI:SS')),"
                + " ('77', 30, 'Other day', 'pm', 'am', 'N', 'g.pdf', 4, 5, 6, 7, TO_DATE('04-06-2024 18:30:00', 'DD-MM-YYYY HH24:MI:SS')),"
                + " ('88', 40, 'Other firm', 'pm', 'am', 'N', 'h.pdf', 4, 5, 6, 7, TO_DATE('03-06-2024 18:30:00', 'DD-MM-YYYY HH24:MI:SS'))");
        }

        [Fact]
        public void WritesOneFilePerMessageAndListsTheFiles()
        {
            // Raising id 5 to 25 makes it one of the exported messages; id 19, the later row and
            // firm 88's row give no file.
            Db.Run("UPDATE COM_MESSAGES SET MSGC_ID = 25 WHERE MSGC_ID = 5");
            string lcFolder = Db.Folder();
            Ldcommon.ldclasslibrary loSession = Db.Session();
            DataTable loResult;
            using (clientdetail loClientdetail = new clientdetail())
            {
                loResult = loClientdetail.dealercreation(mdExport, lcFolder, "MSG.txt", loSession, out DataTable loFiles, "", 1, 0);
                Assert.True(loResult != null, loSession.gcErrormessage);
                // Files come back in id order, 21 then 25, each with ExportFlag 0.
                Assert.Equal(new[] { "S7700041_MSG.txt|0", "S7700045_MSG.txt|0" },
                    loFiles.Rows.Cast<DataRow>().Select(r => Path.GetFileName(r["FileName"].ToString().Replace('\\', '/')) + "|" + r["ExportFlag"]));
            }

            Assert.Equal("Exported records: 2", loSession.gcErrormessage);
            // The single line ends with F1, the firm mapped to code 77 and held by the session.
            Assert.Equal("S7700041|S7700041|COM_MESSAGES|77||CLIENT|Hello|pm|am|Y||||||EC9120008|d.pdf|||||1|0||ZZZ|||||||||123|||||F1|",
                File.ReadAllText(Path.Combine(lcFolder, "S7700041_MSG.txt")).TrimEnd());
            // Each file's stat row records 1 file row out of 2 source rows.
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM USERIMPORTFILESSTAT WHERE FILETYPE = 'Client' AND FILEROWS = 1 AND SOURCEROWS = 2")));
        }

        [Fact]
        public void NothingToExportIsReported()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            using (clientdetail loClientdetail = new clientdetail())
            {
                // A week later there are no messages; the firm filter is passed as a ready SQL
                // fragment.
                Assert.Null(loClientdetail.dealercreation(mdExport.AddDays(7), Db.Folder(), "MSG.txt", loSession, out DataTable loFiles, " IN ('F1','F2')", 1, 0));
                Assert.Null(loFiles);
            }
            Assert.Equal("Nothing to export, exiting from client file export.", loSession.gcErrormessage);
        }
    }
}
