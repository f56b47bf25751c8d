/*
 * Seeds two MTFINTEREST rows, one with a quote in its name, and two CONTROLBL rows, then runs
 * CompanyMtfHaircut through Export. GETPAYOUT writes one SQL INSERT line per interest code into
 * each of two files whose names start with "Doc", and records a stat row for each. Another
 * operation writes the same two files without that prefix and leaves them empty. A closed
 * connection ends the call before any file is written.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Veldevio.Tests
{
    public class CompanyMtfHaircutTests
    {
        public CompanyMtfHaircutTests()
        {
            Db.Run("DELETE FROM MTFINTEREST", "DELETE FROM CONTROLBL", "DELETE FROM USERIMPORTFILESSTAT",
                "INSERT INTO MTFINTEREST VALUES (7, 'Margin seven'), (12, 'O''Neil twelve')",
                "INSERT INTO CONTROLBL VALUES (TO_DATE('03-06-2024', 'DD-MM-YYYY')), (TO_DATE('01-01-2014', 'DD-MM-YYYY'))");
        }

        private static DataTable Export(Ldcommon.ldclasslibrary toSession, string tcFolder, string tcOperation, out string tcMaster, out string tcDetail)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                // The folder is passed with a trailing backslash, and the tests then look for the
                // files directly inside that folder.
                return loClientdetail.CompanyMtfHaircut(tcFolder + "\\", toSession, tcOperation, out tcMaster, "V1", DateTime.Today, out tcDetail);
            }
        }

        [Fact]
        public void PayoutWritesOneInsertPerInterestCodeIntoBothFiles()
        {
            string lcFolder = Db.Folder();
            // The session's firm is "5", which appears padded as "CP005" in the second test.
            Ldcommon.ldclasslibrary loSession = Db.Session("5");
            DataTable loResult = Export(loSession, lcFolder, "GETPAYOUT", out string lcMaster, out string lcDetail);

            Assert.Equal("Number of Rows = 2", loSession.gcErrormessage);
            Assert.Equal(2, loResult.Rows.Count);
            // The request key is "DSE" followed by exactly six digits.
            Assert.Matches("^DSE[0-9]{6}$", loResult.Rows[0]["REQUESTKEY"].ToString());
            string[] laMaster = File.ReadAllLines(Path.Combine(lcFolder, "DocMstMTFCompanyMTFHaircut.xml"));
            // The two lines are joined because the test does not fix the order of the codes.
            Assert.Contains("VALUES ('INS0057','I007005','7','Margin seven','000000000000','','','','','N');", laMaster[0] + laMaster[1]);
            // The quote in the name is doubled in the output, as in an SQL string literal.
            Assert.Contains("'12','O''Neil twelve','000000000000'", laMaster[0] + laMaster[1]);
            string[] laDetail = File.ReadAllLines(Path.Combine(lcFolder, "DocMstMTFCompanyMTFHaircutDetail.xml"));
            Assert.Equal(2, laDetail.Length);
            // Detail lines end with four extra values after the 'N' that closes each master line.
            Assert.EndsWith("'N','',0,'');", laDetail[1]);
            Assert.Contains("'12','O''Neil twelve','000000000000'", laDetail[0] + laDetail[1]);
            Assert.EndsWith("DocMstMTFCompanyMTFHaircutDetail.xml", lcDetail);
            // There is one stat row per file, and both file types match the Export…GETPAYOUT
            // pattern.
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM USERIMPORTFILESSTAT WHERE FILEROWS = 2 AND FILESIZE > 0 AND FILETYPE LIKE 'Export%GETPAYOUT'")));
        }

        [Fact]
        public void OtherOperationsWriteBothFilesEmpty()
        {
            string lcFolder = Db.Folder();
            Ldcommon.ldclasslibrary loSession = Db.Session("5");
            DataTable loResult = Export(loSession, lcFolder, "GETMASTER", out string lcMaster, out string lcDetail);

            Assert.Equal("Number of Rows = 2", loSession.gcErrormessage);
            Assert.Equal("CP005", loResult.Rows[0]["CPCODE"]);
            Assert.Equal(0, new FileInfo(Path.Combine(lcFolder, "MstMTFCompanyMTFHaircut.xml")).Length);
            Assert.Equal(0, new FileInfo(Path.Combine(lcFolder, "MstMTFCompanyMTFHaircutDetail.xml")).Length);
        }

        [Fact]
        public void ClosedConnectionStopsBeforeAnyFile()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            loSession.gcConn.Close();
            Assert.Null(Export(loSession, Db.Folder(), "GETPAYOUT", out string lcMaster, out string lcDetail));
            Assert.Equal("Error establishing SQL database connection. Please login again.", loSession.gcErrormessage);
            // The out parameters are left null when the call ends early.
            Assert.Null(lcMaster);
        }
    }
}
