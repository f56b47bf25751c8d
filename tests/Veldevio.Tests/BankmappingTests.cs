/*
 * Runs clientdetail.Bankmapping against seeded client, address and contact rows and checks what it
 * returns, writes and records. xUnit builds a new instance for each test, so the constructor wipes
 * and reseeds the tables before every test and each test starts from clients C1, C2 and C3. Those
 * clients have address rows 1 to 4 and contact rows 5 and 6. Most tests set the thread culture
 * before calling Map and put it back afterwards, because the exported date text follows that
 * culture. Results are read from the returned table, the session's gcErrormessage, the files
 * listed in the out table and USERIMPORTFILESSTAT.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Veldevio.Tests
{
    public class BankmappingTests
    {
        public BankmappingTests()
        {
            // Address row 4 belongs to C2 but is dated after the period end that Map passes, so
            // period runs leave it out. Contact rows 5 and 6 differ in their last column, and only
            // row 5 reaches the exported file in the first test.
            Db.Run("DELETE FROM PLGBL.MCLIENTADD", "DELETE FROM PLGBL.MCONTACTDETAILS", "DELETE FROM PLGBL.MCLIENTMASTER", "DELETE FROM USERIMPORTFILESSTAT",
                "INSERT INTO PLGBL.MCLIENTMASTER VALUES ('F01', 'C1', 'Pune', 'A', 111, 1, 'IN', 'A', NULL), ('F01', 'C2', 'Pune', 'A', 222, 2, 'IN', 'B', NULL),"
                + " ('F01', 'C3', 'Pune', 'A', 333, 3, 'IN', 'H', NULL)",
                "INSERT INTO PLGBL.MCLIENTADD VALUES (1, 'F01', 'C1', 'P', 'One', 'Uno', '', 'IN', TO_DATE('03-06-2024', 'DD-MM-YYYY'), 'u', '10:00:00', 'A'),"
                + " (2, 'F01', 'C2', 'P', 'Two', 'Dos', '', 'IN', TO_DATE('03-06-2024', 'DD-MM-YYYY'), 'u', '10:00:00', 'B'),"
                + " (3, 'F01', 'C3', 'P', 'Three', 'Tres', '', 'IN', TO_DATE('03-06-2024', 'DD-MM-YYYY'), 'u', '10:00:00', 'H'),"
                + " (4, 'F01', 'C2', 'P', 'Late', 'Tarde', '', 'IN', TO_DATE('03-08-2024', 'DD-MM-YYYY'), 'u', '10:00:00', 'A')",
                "INSERT INTO PLGBL.MCONTACTDETAILS VALUES (5, 'F01', 'C1', 'J', 'Joint', 'Holder', '', TO_DATE('04-06-2024', 'DD-MM-YYYY'), 'u', '10:00:00', 'A', 'Y'),"
                + " (6, 'F01', 'C1', 'J', 'Second', 'Holder', '', TO_DATE('04-06-2024', 'DD-MM-YYYY'), 'u', '10:00:00', 'A', 'N')");
        }

        /// <summary>
        /// Wraps Bankmapping with a fixed output name and a fixed period start. tnEntireclients 1
        /// means every client, and with 0 only tcClientcode is taken, as the second test shows. The
        /// clientdetail is disposed after the call, and the returned table and toFiles are used
        /// after that.
        /// </summary>
        private static DataTable Map(Ldcommon.ldclasslibrary toSession, string tcFolder, string tcResponsefile, out DataTable toFiles, int tnEntireclients = 1, string tcClientcode = "", int tnOnlymodified = 0, int tnTimeselection = 0)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                // With tnOnlymodified 1 the period end becomes today, so a row dated today, like
                // row 7 in the second test, falls inside it.
                return loClientdetail.Bankmapping(tnEntireclients, tcClientcode, tcFolder, "BANK.csv", toSession, out toFiles, "", tcResponsefile, 0, new DateTime(2024, 6, 1), tnOnlymodified == 1 ? DateTime.Today : new DateTime(2024, 6, 30), tnOnlymodified, tnTimeselection);
            }
        }

        [Fact]
        public void SplitsNewClientsFromUnmatchedResponses()
        {
            // The caller's culture is day-first, as the dates in the SQL text and the response file are.
            CultureInfo loCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-IN");
            string lcFolder = Db.Folder();
            string lcResponse = Path.Combine(lcFolder, "response.csv");
            // C2 matches a seeded client, while C9 and C8 exist only in the response file.
            File.WriteAllLines(lcResponse, new[]
            {
                "F01,03-06-2024,C2,P,Two,Dos,x,,222,2,B",
                "F01,05-06-2024,C9,P,Nine,Nueve,x,,999,9,B",
                "F01,05-06-2024,C8,P,Eight,Ocho,x,,888,8,A"
            });
            Ldcommon.ldclasslibrary loSession = Db.Session("F01");
            DataTable loResult = Map(loSession, lcFolder, lcResponse, out DataTable loFiles);
            // The culture is restored before the assertions, so a failed assert cannot leave en-IN
            // set for later tests.
            Thread.CurrentThread.CurrentCulture = loCulture;

            Assert.True(loResult != null, loSession.gcErrormessage);
            // The message counts 3, while the first file holds two data rows and the stat row at
            // the end records 2.
            Assert.Equal("Records exported: 3", loSession.gcErrormessage);
            // Backslashes become slashes so that Path.GetFileName also splits the path on hosts
            // whose separator is '/'.
            string[] laFiles = loFiles.Rows.Cast<DataRow>().Select(r => r["filename"].ToString().Replace('\\', '/')).ToArray();
            Assert.StartsWith("INPSKPNF01DT_", Path.GetFileName(laFiles[0]));
            Assert.Equal(new[]
            {
                "POSID,PANNO,TRADENM,PAN2,PAN3,ADDR1,ADDR2,ADDR3,CITYN,STATE,SECTB,ACFLAG",
                "F01,04-06-2024 00:00:00,C1,J,Joint,Holder,IN,111,1,A,N",
                "F01,03-06-2024 00:00:00,C1,P,One,Uno,IN,111,1,A,N"
            }, File.ReadAllLines(laFiles[0]));
            // The second file ends with the unmatched C9 response row, with its seventh field "x"
            // emptied and "M" appended.
            Assert.Equal("F01,05-06-2024 00:00:00,C9,P,Nine,Nueve,,999,9,B,M", File.ReadAllLines(laFiles[1]).Last());
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM USERIMPORTFILESSTAT WHERE FILETYPE = 'PPI' AND FILEROWS = 2 AND FILESIZE > 100")));
        }

        [Fact]
        public void OneClientAndOnlyModifiedNarrowTheRows()
        {
            CultureInfo loCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-IN");
            // Row 7 is dated today, after every seeded row, so it is the only row the
            // only-modified run should return.
            Db.Run("INSERT INTO PLGBL.MCLIENTADD VALUES (7, 'F01', 'C2', 'P', 'Now', 'Ahora', '', 'IN', TRUNC(SYSDATE()), 'u', '10:00:00', 'A')");
            string lcFolder = Db.Folder();
            string lcResponse = Path.Combine(lcFolder, "response.csv");
            // An empty response file passes the existence check but adds no response rows.
            File.WriteAllText(lcResponse, "");
            Ldcommon.ldclasslibrary loSession = Db.Session("F01");
            DataTable loOneclient = Map(loSession, lcFolder, lcResponse, out DataTable loFiles, 0, "C2");
            // The second run uses its own session, so each run's gcErrormessage is checked on its
            // own.
            Ldcommon.ldclasslibrary loModifiedsession = Db.Session("F01");
            DataTable loModified = Map(loModifiedsession, lcFolder, lcResponse, out loFiles, tnOnlymodified: 1);
            Thread.CurrentThread.CurrentCulture = loCulture;

            Assert.True(loOneclient != null, loSession.gcErrormessage);
            Assert.Equal(new[] { "C2" }, loOneclient.Rows.Cast<DataRow>().Select(r => r["clientcode"].ToString()).Distinct());
            Assert.True(loModified != null, loModifiedsession.gcErrormessage);
            Assert.Equal(new[] { "7" }, loModified.Rows.Cast<DataRow>().Select(r => r["idrowid"].ToString()));
        }

        [Fact]
        public void TimePeriodNarrowsBothHalvesInAMonthFirstCulture()
        {
            // Only C1 opened its account in the period; the caller's culture writes dates month first.
            CultureInfo loCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // C3 keeps a NULL NEWAC_DT. C2's date lies a year before the period, so only C1
            // qualifies.
            Db.Run("UPDATE PLGBL.MCLIENTMASTER SET NEWAC_DT = TO_DATE('15-06-2024', 'DD-MM-YYYY') WHERE CLIENTCODE = 'C1'",
                "UPDATE PLGBL.MCLIENTMASTER SET NEWAC_DT = TO_DATE('15-06-2023', 'DD-MM-YYYY') WHERE CLIENTCODE = 'C2'");
            string lcFolder = Db.Folder();
            string lcResponse = Path.Combine(lcFolder, "response.csv");
            File.WriteAllText(lcResponse, "");
            Ldcommon.ldclasslibrary loSession = Db.Session("F01");
            // tnTimeselection 1 filters on the account-opening date rather than the row dates.
            DataTable loResult = Map(loSession, lcFolder, lcResponse, out DataTable loFiles, tnTimeselection: 1);
            Thread.CurrentThread.CurrentCulture = loCulture;

            Assert.True(loResult != null, loSession.gcErrormessage);
            // Row 1 is C1's address and row 5 is its contact, and contact row 6 is left out as in
            // the first test. The ids are compared as strings after sorting.
            Assert.Equal(new[] { "1", "5" }, loResult.Rows.Cast<DataRow>().Select(r => r["idrowid"].ToString()).OrderBy(i => i));
        }

        [Fact]
        public void MissingResponseFileIsReported()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session("F01");
            // Db.Folder is called twice, so the missing response path and the output folder are
            // two different new folders.
            string lcResponse = Path.Combine(Db.Folder(), "none.csv");
            Assert.Null(Map(loSession, Db.Folder(), lcResponse, out DataTable loFiles));
            Assert.Equal("The ODIN response file " + lcResponse + " does not exist on this machine.", loSession.gcErrormessage);
            // The failed run leaves gcConn null.
            Assert.Null(loSession.gcConn);
        }
    }
}
