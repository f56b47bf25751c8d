/*
 * Seeds tickers, an account map, client positions and cost-basis rows, then runs ftBrokerageexport
 * over a fixed one-month period. The run writes a tab-separated position file and a master file,
 * reports the row count in gcErrormessage and logs a stat row for each file. A blank position file
 * name is refused before anything is written.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Veldevio.Tests
{
    public class FtBrokerageexportTests
    {
        public FtBrokerageexportTests()
        {
            // CL1 holds XYZ.T twice, once with a far earlier date. CL2's OTH.T belongs to firm F2
            // and does not appear in the output. Of the two cost-basis rows, one falls on the
            // period's last day and the other after it.
            Db.Run("DELETE FROM DMP_CLIENT", "DELETE FROM FTCOICKER", "DELETE FROM FTACCMAP", "DELETE FROM FTCOSTBASIS", "DELETE FROM USERIMPORTFILESSTAT",
                "INSERT INTO FTCOICKER VALUES ('XYZ', 'XYZ.T', 'F1', TO_DATE('05-06-2024', 'DD-MM-YYYY'), NULL), ('CO9', 'AC9', 'F1', NULL, NULL), ('OTH', 'OTH.T', 'F2', NULL, NULL)",
                "INSERT INTO FTACCMAP VALUES ('CO9', 'AC9', 'F1')",
                "INSERT INTO DMP_CLIENT VALUES ('CL1', 'XYZ.T', TO_DATE('01-05-2024', 'DD-MM-YYYY'), 100, 1, NULL, NULL), ('CL1', 'XYZ.T', TO_DATE('01-01-1900', 'DD-MM-YYYY'), 50, NULL, NULL, NULL),"
                + " ('CL2', 'OTH.T', TO_DATE('01-05-2024', 'DD-MM-YYYY'), 70, 1, NULL, NULL)",
                "INSERT INTO FTCOSTBASIS VALUES ('AC9', 'AC9', 'CO9', TO_DATE('30-06-2024 15:00', 'DD-MM-YYYY HH24:MI'), 10.5, NULL, 'F1', 1),"
                + " ('AC9', 'AC9', 'CO9', TO_DATE('01-07-2024 09:00', 'DD-MM-YYYY HH24:MI'), 11, NULL, 'F1', 1)");
        }

        private static DataTable Export(Ldcommon.ldclasslibrary toSession, string tcFolder, string tcPositionfile, out string tcPosition, out string tcMaster)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.ftBrokerageexport(new DateTime(2024, 6, 1), new DateTime(2024, 6, 30), tcFolder, out tcPosition, tcPositionfile, toSession, "MASTER.txt", out tcMaster);
            }
        }

        [Fact]
        public void WritesThePositionAndMasterFiles()
        {
            string lcFolder = Db.Folder();
            Ldcommon.ldclasslibrary loSession = Db.Session();
            DataTable loResult = Export(loSession, lcFolder, "POS.txt", out string lcPosition, out string lcMaster);

            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal("OK3", loSession.gcErrormessage);
            // The lines are sorted by ordinal comparison because their written order is not
            // asserted. The date is formatted with Convert.ToString, so the expected text follows
            // the current culture.
            Assert.Equal(new[]
            {
                "CT\tAC9\t2\tAC9\t\t0\t0\t\t\t\t\t",
                "CT\tCL1\t1\tXYZ\t\t\t\t\t\t0\t0\t",
                "CT\tCL1\t1\tXYZ\t" + Convert.ToString(new DateTime(2024, 5, 1)) + "\t\t\t\t\t\t\t"
            }, File.ReadAllLines(Path.Combine(lcFolder, "POS.txt")).OrderBy(l => l, StringComparer.Ordinal));
            string[] laMaster = File.ReadAllLines(Path.Combine(lcFolder, "MASTER.txt"));
            // Each client or account gets a master line with the value 1.0000.
            Assert.Contains("A0\tCL1\tCL1\tCL1\t1.0000", laMaster);
            Assert.Contains("A0\tAC9\tAC9\tAC9\t1.0000", laMaster);
            // Both stat rows count 3 source rows, which matches the 3 in the "OK3" message.
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM USERIMPORTFILESSTAT WHERE FILETYPE IN ('150', '149') AND SOURCEROWS = 3")));
        }

        [Fact]
        public void BlankPositionFileNameIsRefused()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            Assert.Null(Export(loSession, Db.Folder(), "", out string lcPosition, out string lcMaster));
            Assert.Equal("POSITIONFILENAME_IS_BLANK", loSession.gcErrormessage);
            // The refused run also leaves gcConn null.
            Assert.Null(loSession.gcConn);
        }
    }
}
