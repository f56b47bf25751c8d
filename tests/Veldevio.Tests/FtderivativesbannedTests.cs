/*
 * Checks Ftderivativesbanned, which reads a market CSV and a ban-list CSV from one folder and
 * returns a table plus the paths of a banned and an unbanned output file through out parameters.
 * The constructor clears the file-statistics table and stores two securities, so the test can show
 * that only the files decide what gets written. The first test runs under a day-first culture and
 * checks the returned rows, both written files and the statistics rows. The second shows that an
 * unknown operation is refused before any file is read.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace Veldevio.Tests
{
    public class FtderivativesbannedTests
    {
        public FtderivativesbannedTests()
        {
            Db.Run("DELETE FROM SDC_SECURITIES", "DELETE FROM USERIMPORTFILESSTAT",
                // Securities already stored are neither returned nor banned: only the files count.
                "INSERT INTO SDC_SECURITIES VALUES ('N', 'EARLY', '25-JAN-2024', 0, 'SUSPENDED', 1, 1, 1, 1, 1, 1, 1, 1, 1, 'Db Co', '1'),"
                + " ('N', 'SKIPPED', '25-JAN-2024', 0, 'ACTIVE', 1, 1, 1, 1, 1, 1, 1, 1, 1, 'Type 13', '13')");
        }

        [Fact]
        public void WritesTheContractsPastTheCutOffOrBanned()
        {
            // The caller runs with a day-first culture: the job reads its cut-off back from "dd-MM-yyyy".
            CultureInfo loCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-IN");
            string lcFolder = Db.Folder();
            // After the header come three contracts: LATE dates past the cut-off, EARLY is also
            // stored in the database, and BANNED appears in ban.csv.
            File.WriteAllLines(Path.Combine(lcFolder, "market.csv"), new[]
            {
                "header",
                "N,LATE,28-MAR-2024,1,ACTIVE,10.5,9.5,100,10,0,0,0,0,0,Late Co,x",
                "N,EARLY,29-FEB-2024,1,ACTIVE,10.5,9.5,100,10,0,0,0,0,0,Early Co,x",
                "N,BANNED,25-JAN-2024,0,ACTIVE,10.5,9.5,100,10,0,0,0,0,0,Banned Co,x"
            });
            File.WriteAllLines(Path.Combine(lcFolder, "ban.csv"), new[] { "no,symbol", "1,BANNED" });
            Ldcommon.ldclasslibrary loSession = Db.Session();
            DataTable loResult;
            string lcBanned, lcUnbanned;
            using (clientdetail loClientdetail = new clientdetail())
            {
                // "TXTFILE" is the operation these tests accept; the cut-off date sits between the
                // BANNED contract's date and the later ones.
                loResult = loClientdetail.Ftderivativesbanned(lcFolder, "market.csv", "ban.csv", loSession, "TXTFILE", out lcBanned, new DateTime(2024, 1, 15), out lcUnbanned);
            }
            // The culture is restored before any assert, so a failing check cannot leave en-IN on
            // the thread.
            Thread.CurrentThread.CurrentCulture = loCulture;

            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal("27773", loSession.gcErrormessage);
            Assert.Equal(3, loResult.Rows.Count);
            // Backslashes become forward slashes so a path built with Windows separators can still
            // be opened on other systems.
            Assert.StartsWith("FOBANNEDSEC_", Path.GetFileName(lcBanned.Replace('\\', '/')));
            // LATE is written as FUTIDX with its flag 1 and BANNED as FUFUT, both with two-digit
            // years, and EARLY does not appear.
            Assert.Equal(new[] { "U,FUTIDX,N,LATE,28-MAR-24,1,,,", "U,FUFUT,N,BANNED,25-JAN-24,,,," },
                File.ReadAllLines(lcBanned.Replace('\\', '/')));
            // The unbanned file starts with the same LATE record, marked D instead of U.
            Assert.Equal("D,FUTIDX,N,LATE,28-MAR-24,1,,,", File.ReadAllLines(lcUnbanned.Replace('\\', '/'))[0]);
            // Two statistics rows are expected, each with 2 file rows out of 3 source rows.
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM USERIMPORTFILESSTAT WHERE FILEROWS = 2 AND SOURCEROWS = 3")));
        }

        [Fact]
        public void UnknownOperationIsRefusedBeforeTheFiles()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            using (clientdetail loClientdetail = new clientdetail())
            {
                // "CSV" is refused with a null result, and the banned-file path stays null.
                Assert.Null(loClientdetail.Ftderivativesbanned(Db.Folder(), "market.csv", "ban.csv", loSession, "CSV", out string lcBanned, DateTime.Today, out string lcUnbanned));
                Assert.Null(lcBanned);
            }
            Assert.Equal("449199", loSession.gcErrormessage);
            // After the refusal the session's connection is cleared to null.
            Assert.Null(loSession.gcConn);
        }
    }
}
