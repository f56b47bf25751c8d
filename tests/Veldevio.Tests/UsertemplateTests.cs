/*
 * Checks getUsertemplate over account-keyed tables seeded for accounts 1001 and 1002: master rows,
 * transactions, joint contacts, child index keys and two security tables. Template sets the
 * session's financial year and passes a full-year range, so only the user-defined number and the
 * firm-filter arguments change between tests. Each session here is built with "1001", and the
 * firm-filter test shows how both accounts can be reached at once.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Veldevio.Tests
{
    public class UsertemplateTests
    {
        public UsertemplateTests()
        {
            Db.Run("DELETE FROM MASTACCOUNTS", "DELETE FROM MASTER", "DELETE FROM MASTRANS", "DELETE FROM MASTCONTACT", "DELETE FROM MASTCHLD", "DELETE FROM MASTSEC", "DELETE FROM MASTSEC2",
                "INSERT INTO MASTACCOUNTS VALUES (1001, NULL, 'T', 2024, 'F', 'CT', 'CL1', 'FMT', 'BR1', 'KEY1', 'M1'), (1002, NULL, 'T', 2024, 'F', 'CT', 'CL2', 'FMT', 'BR2', 'KEY2', 'M2')",
                "INSERT INTO MASTER VALUES (1001, 'BA1', 'Ann', '', '', 'ANN', 'Biz', 'IN', '1', 'a@x', 'T', 'N', NULL, 'Active', '411', 'KEY1'),"
                + " (1002, 'BA2', 'Bob', '', '', 'BOB', 'Biz', 'IN', '2', 'b@x', 'T', 'Y', TO_DATE('01-02-2024', 'DD-MM-YYYY'), 'Active', '412', 'KEY2')",
                "INSERT INTO MASTRANS VALUES (1001, 'S1', 3, 2024, 'SYM1', 10.5, 'Buy', 'B1'), (1001, 'S2', 11, 2023, 'SYM2', 7, 'Buy', 'B1'), (1002, 'S1', 5, 2024, 'SYM1', 3, 'Sell', 'S1')",
                "INSERT INTO MASTCONTACT VALUES ('C1', 1001, 'Ann Joint', 'j@x'), ('C2', 1002, 'Bob Joint', 'k@x')",
                "INSERT INTO MASTCHLD VALUES ('KEY1', 1001, 'IDX1'), ('KEY2', 1002, 'IDX2')",
                "INSERT INTO MASTSEC VALUES ('S1', 'SY1', 'Security one'), ('S2', 'SY2', 'Security two')", "INSERT INTO MASTSEC2 VALUES ('S1', 'Security one b')");
        }

        private static DataTable Template(Ldcommon.ldclasslibrary toSession, int tnUserdefined, int tnIgnoreFirmnumber, string tcFirmfilter)
        {
            // The financial year is set on the session before each call.
            toSession.gcFinancialyear = "2024";
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.getUsertemplate(toSession, 1, "", tnUserdefined, "Single detail", 1, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), tnIgnoreFirmnumber, tcFirmfilter, "", 0, "");
            }
        }

        [Fact]
        public void ListsTheAccountsTransactionsInTheMonthRange()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session("1001");
            DataTable loResult = Template(loSession, 7, 0, "");

            Assert.True(loResult != null, loSession.gcErrormessage);
            // Account 1001 has one transaction in the requested year, and the other one's year
            // lies before the range.
            DataRow loRow = Assert.Single(loResult.Rows.Cast<DataRow>());
            // Both security descriptions for S1 come from the two security tables, and
            // NUSERDEFINED echoes the 7 passed in.
            Assert.Equal("CL1|SYM1|Security one|Security one b|Ann Joint|7", string.Join("|", loRow["ldclientcode"], loRow["FWTRANS_CSYMBOL"], loRow["FWMASTSEC_CSECDESCR_1"],
                loRow["FWMASTSEC_CSECDESCR_2"], loRow["FWCONTACT_CLEGALNAME"], loRow["NUSERDEFINED"]));
        }

        [Fact]
        public void FirmFilterTakesEveryListedAccount()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session("1001");
            // Ignoring the session's firm and listing both accounts takes every account in the
            // comma-separated filter.
            DataTable loResult = Template(loSession, 7, 1, "1001,1002");

            Assert.True(loResult != null, loSession.gcErrormessage);
            // The reference joins the child key, a dash and the account number, and account 1002,
            // flagged Y, shows "*Closed On" with its close date.
            Assert.Equal(new[] { "CL1|KEY1-1001|Active", "CL2|KEY2-1002|*Closed On 2024-02-01" },
                loResult.Rows.Cast<DataRow>().Select(r => r["ldclientcode"] + "|" + r["FWMASTER_CFORGNREFEREN"] + "|" + r["FWMASTER_CFSTATUS"]));
        }

        [Fact]
        public void UserDefinedNumberOutOfRangeIsRefused()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session("1001");
            Assert.Null(Template(loSession, 31, 0, ""));
            // Field number 31 is above the allowed range and is refused with this code.
            Assert.Equal("27861", loSession.gcErrormessage);
        }
    }
}
