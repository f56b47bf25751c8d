using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Veldevio.Tests
{
    public class Odin2faexportTests
    {
        public Odin2faexportTests()
        {
            Db.Run("DELETE FROM FIRMSETTINGSRETURN", "DELETE FROM EVTENEXUSER_FF2639",
                "INSERT INTO FIRMSETTINGSRETURN VALUES ('F1', 'N', TO_DATE('10-06-2024', 'DD-MM-YYYY')), ('F2', 'N', TO_DATE('20-07-2024', 'DD-MM-YYYY')), ('F3', 'Y', TO_DATE('10-06-2024', 'DD-MM-YYYY'))",
                "INSERT INTO EVTENEXUSER_FF2639 VALUES ('F1', 'Zoe', 'u3', 2, 7, 'A1'), ('F1', 'Adam', 'u1', 2, 7, 'A2'), ('F1', 'Bot', 'u9', 2, 7, 'USER-AUTO-GENERATED'),"
                + " ('F1', 'Other vendor', 'u4', 2, 8, 'A3'), ('F2', 'Bea', 'u2', 2, 7, 'A4'), ('F3', 'Blocked', 'u5', 2, 7, 'A5')");
        }

        private static DataTable Export(Ldcommon.ldclasslibrary toSession, string tcFirm, int tnEntiredate)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                // The empty firm argument means every firm, and the entire-date flag decides
                // whether last logins must fall in the range.
                return loClientdetail.getOdin2faexport(toSession, tcFirm, tnEntiredate, new DateTime(2024, 6, 1), new DateTime(2024, 6, 30), 7, 2);
            }
        }

        [Fact]
        public void ListsTheUsersOfUnblockedFirmsInOrder()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            DataTable loResult = Export(loSession, "", 1);

            Assert.NotNull(loResult);
            Assert.Equal(new[] { "F1|Adam|u1", "F1|Zoe|u3", "F2|Bea|u2" },
                loResult.Rows.Cast<DataRow>().Select(r => r["FIRMNUMBER"] + "|" + r["FULLNAME"] + "|" + r["UUID"]));
            // The first row's reset column reads "Not Turned On".
            Assert.Equal("Not Turned On", loResult.Rows[0]["RESET_2FA"]);
            // The session's connection is cleared to null once the export is built.
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void FirmAndDateRangeNarrowTheList()
        {
            Assert.Equal(new[] { "Bea" }, Export(Db.Session(), "F2", 1).Rows.Cast<DataRow>().Select(r => r["FULLNAME"]));
            // With entire-date 0, F2's last login after the range drops Bea.
            Assert.Equal(new[] { "Adam", "Zoe" }, Export(Db.Session(), "", 0).Rows.Cast<DataRow>().Select(r => r["FULLNAME"]));

            // A login late on the range's last day is inside the range.
            Db.Run("UPDATE FIRMSETTINGSRETURN SET LASTLOGIN = TO_DATE('30-06-2024 18:00', 'DD-MM-YYYY HH24:MI') WHERE FIRMNUMBER = 'F2'");
            // Bea now sorts after F1's users because ordering is by firm first.
            Assert.Equal(new[] { "Adam", "Zoe", "Bea" }, Export(Db.Session(), "", 0).Rows.Cast<DataRow>().Select(r => r["FULLNAME"]));
        }

        [Fact]
        public void ClosedConnectionAndNoRowsAreReported()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            loSession.gcConn.Close();
            Assert.Null(Export(loSession, "", 1));
            // A closed connection gives a null result and this code.
            Assert.Equal("626", loSession.gcErrormessage);

            loSession = Db.Session();
            Assert.Null(Export(loSession, "NOFIRM", 1));
            // A firm with no matching rows also gives null, with a different code.
            Assert.Equal("8761", loSession.gcErrormessage);
        }
    }
}
