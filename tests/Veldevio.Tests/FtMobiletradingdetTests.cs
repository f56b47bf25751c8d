/*
 * Checks the mobile-trading detail export against a freshly seeded client-extract table and an
 * online-client list holding K2. Each constructor run leaves five rows: C1 and C2 for firm F1
 * inside the range, C3 for F1 dated just after the range ends, C4 for firm F9, and C5 under GG
 * instead of the FF code the helper passes. Details fixes the firm code, the one-month range and
 * the trailing flags, so the tests vary only the session, the entire-date flag and the version
 * string.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace Veldevio.Tests
{
    public class FtMobiletradingdetTests
    {
        public FtMobiletradingdetTests()
        {
            Db.Run("DELETE FROM CLIENTEXTRACT_ID", "DELETE FROM FT_FIRMONLINECLIENT", "INSERT INTO FT_FIRMONLINECLIENT VALUES ('K2')",
                "INSERT INTO CLIENTEXTRACT_ID VALUES ('FF', 'C1', 'F1', 'T1', 'XA', 'R', 'Ann', 'Mrs', 'K1', TO_DATE('10-06-2024 14:00', 'DD-MM-YYYY HH24:MI')),"
                + " ('FF', 'C2', 'F1', 'T2', 'XA', 'R', 'Online', 'Mr', 'K2', TO_DATE('10-06-2024 14:00', 'DD-MM-YYYY HH24:MI')),"
                + " ('FF', 'C3', 'F1', 'T3', 'XA', 'R', 'Later', 'Mr', 'K3', TO_DATE('01-07-2024 00:00', 'DD-MM-YYYY HH24:MI')),"
                + " ('FF', 'C4', 'F9', 'T4', 'XA', 'R', 'Other', 'Mr', 'K4', TO_DATE('10-06-2024 14:00', 'DD-MM-YYYY HH24:MI')),"
                + " ('GG', 'C5', 'F1', 'T5', 'XA', 'R', 'Filtered', 'Mr', 'K5', TO_DATE('10-06-2024 14:00', 'DD-MM-YYYY HH24:MI'))");
        }

        private static DataTable Details(Ldcommon.ldclasslibrary toSession, int tnEntiredate, string tcVersion)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                // Both range ends are midnight dates, so an entire-date flag of 0 limits rows to
                // those created within the month; 1 and 0 go through unchanged on every call.
                return loClientdetail.getFtMobiletradingdet("FF", toSession, tnEntiredate, new DateTime(2024, 6, 1), new DateTime(2024, 6, 30), tcVersion, 1, 0);
            }
        }

        [Fact]
        public void ListsTheFirmsNewClientsInTheRange()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            DataTable loResult = Details(loSession, 0, "170");

            // The failure message shows the session's error text, so a null result explains
            // itself.
            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal("Importing tax Details=1", loSession.gcErrormessage);
            // The column set depends on the version string: "170" gives 79 columns, and "160"
            // below gives 91.
            Assert.Equal(79, loResult.Columns.Count);
            Assert.Equal("C1|Ann|Y", loResult.Rows[0]["cl_cclient_no"] + "|" + loResult.Rows[0]["re_creg_name"] + "|" + loResult.Rows[0]["cc_ciol_config"]);

            loResult = Details(Db.Session(), 1, "160");
            Assert.Equal(91, loResult.Columns.Count);
            // With entire-date 1 the range no longer applies, so C3 joins C1 and C2, while F9's C4
            // and GG's C5 stay out; sorting keeps the check independent of row order.
            Assert.Equal(new[] { "C1", "C2", "C3" }, loResult.Rows.Cast<DataRow>().Select(r => r["cl_cclient_no"].ToString()).OrderBy(c => c));
            // Under version "160" the first row's config column is "N", where version "170" gave
            // "Y".
            Assert.Equal("N", loResult.Rows[0]["cc_ciol_config"]);

            // A caller whose culture names the months otherwise gets the same range.
            CultureInfo loCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            loSession = Db.Session();
            loResult = Details(loSession, 0, "170");
            // Restoring the culture before the assert keeps a failure from leaving French
            // formatting on the thread for later tests.
            Thread.CurrentThread.CurrentCulture = loCulture;
            Assert.Equal("Importing tax Details=1", loSession.gcErrormessage);
        }

        [Fact]
        public void ClosedConnectionIsReported()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            // Closing the session's connection before the call makes the export return null and
            // put a connect error in the session.
            loSession.gcConn.Close();
            Assert.Null(Details(loSession, 0, "170"));
            Assert.StartsWith("Error 1 - Failed to connect DB.", loSession.gcErrormessage);
        }
    }
}
