/*
 * Checks getQvltemplate, which returns a single table whose tablename column tags each row as
 * Client, Contacts or Matter. Rows keeps one tag and joins six columns into a line per row, sorted
 * so the checks ignore result order. Template defaults to all clients with no client code and no
 * firm filter, and passes the user-defined field number.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Veldevio.Tests
{
    public class QvltemplateTests
    {
        private static DataTable Template(Ldcommon.ldclasslibrary toSession, int tnUserdefined, int tnEntireclients = 1, string tcClientcode = "", int tnIgnoreFirmnumber = 0, string tcFirmfilter = "")
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.getQvltemplate(toSession, tnEntireclients, tcClientcode, tnUserdefined, "Client", 0, DateTime.Today, DateTime.Today, tnIgnoreFirmnumber, tcFirmfilter, "", 0);
            }
        }

        private static string[] Rows(DataTable toResult, string tcTablename)
        {
            // Ordinal sorting keeps the expected order the same under any culture.
            return toResult.Rows.Cast<DataRow>().Where(r => r["tablename"].ToString() == tcTablename)
                .Select(r => string.Join("|", r["ctcode"], r["cfullname"], r["ctclcode"], r["cstatus"], r["cgroupname"], r["userdef7"])).OrderBy(l => l, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ExportsClientsContactsAndMattersWithTheirOuterJoinedGroup()
        {
            // Clients have division 'a' and contacts 'e'; contact E2 links to CL9, which has no
            // client row.
            Db.Run("DELETE FROM CLMAST", "DELETE FROM CLENTS2", "DELETE FROM ENTITY", "DELETE FROM REFFILE", "DELETE FROM LOC", "DELETE FROM MATTER", "DELETE FROM MATTEREF", "DELETE FROM ATTYGRP",
                "INSERT INTO CLMAST (CTCODE, CFULLNAME, CDIVTYPE, FIRMNUMBER, QRMASTNUM, CTCLCODE, CTCLLINK, CFISCALYEAR, USERDEF7) VALUES ('CL1', 'Client One', 'a', 'F1', 'F1', '2', NULL, NULL, 'u7'),"
                + " ('CL2', 'Client Two', 'a', 'F2', 'F2', '2', NULL, NULL, NULL), ('E1', 'Contact of CL1', 'e', 'F1', 'F1', '2', 'CL1', '2024', NULL), ('E2', 'Contact of CL9', 'e', 'F1', 'F1', '2', 'CL9', '2024', NULL)",
                "INSERT INTO CLENTS2 (ENTITYREF, USERNAME) VALUES ('E1', 'Asha'), ('E2', 'Ravi')",
                "INSERT INTO ENTITY (ENTITYREFNUM, ENTITYTYPE, ENTITYNUM) VALUES ('E1', 'a', 'N1'), ('E2', 'a', 'N2')",
                "INSERT INTO REFFILE (CTCODE, MATREFNUM, BRANCH, MATTERCODE, MATACTNUM, CDIVTYPE, FLOWSTATUS, CASECLOSD, MATAGRPOUOX) VALUES ('CL1', 'R1', 'L1', 'MC', 'X', 'a', NULL, 0, 'G1'),"
                + " ('CL1', 'R2', 'L1', 'MC', 'X', 'a', 'Inactive', 0, 'G9'), ('CL2', 'R3', 'L1', 'MC', 'X', 'a', NULL, 1, 'G1'), ('CL2', 'R4', 'L1', 'MC', 'A', 'a', NULL, 0, 'G1')",
                "INSERT INTO LOC (LOCCODE, MATREFNUM, MATRENAME, DTPRCLOSE) VALUES ('L1', '77', 'Lease', TO_DATE('05-03-2024', 'DD-MM-YYYY'))",
                "INSERT INTO MATTER (MATTERCODE) VALUES ('MC')",
                "INSERT INTO MATTEREF (MATREFNUM) VALUES ('R1'), ('R2'), ('R3'), ('R4')",
                "INSERT INTO ATTYGRP (HACODE, HADESCRI) VALUES ('G1', 'Group One')");

            Ldcommon.ldclasslibrary loSession = Db.Session();
            // The seeded contacts carry the same fiscal year that is set here.
            loSession.gcFinancialyear = "2024";
            DataTable loResult = Template(loSession, 7);
            Assert.True(loResult != null, loSession.gcErrormessage);
            // Only F1's client appears, with its userdef7 value from field number 7.
            Assert.Equal(new[] { "CL1|Client One|2|||u7" }, Rows(loResult, "Client"));
            // Contacts take their name from CLENTS2, and E2 appears even though its linked client
            // is missing.
            Assert.Equal(new[] { "E1|Asha||||", "E2|Ravi||||" }, Rows(loResult, "Contacts"));
            // The expected matters match R4 with action 'A' as Active, closed R3 as C with LOC's
            // close date and "Actual", and R2 with status Inactive as I; group G9 has no ATTYGRP
            // row, so its group is empty. Each code is the status letter followed by LOC's 77.
            Assert.Equal(new[] { "A77|Lease|A|Active|Group One|", "C77|Lease|C|2024-03-05 00:00:00 Actual|Group One|", "R77|Lease|I|Inactive||" }, Rows(loResult, "Matter"));
            // The session's connection is cleared to null after a successful call.
            Assert.Null(loSession.gcConn);

            loSession = Db.Session();
            loSession.gcFinancialyear = "2024";
            // With entire clients 0, the client code padded with spaces still matches CL1, so only
            // E1 is listed.
            loResult = Template(loSession, 7, 0, " CL1 ");
            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal(new[] { "E1|Asha||||" }, Rows(loResult, "Contacts"));

            loSession = Db.Session();
            loSession.gcFinancialyear = "2024";
            // Ignoring the session's firm and filtering on F2 returns CL2 alone.
            loResult = Template(loSession, 7, 1, "", 1, "F2");
            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal(new[] { "CL2|Client Two|2|||" }, Rows(loResult, "Client"));
        }

        [Fact]
        public void UserDefinedNumberOutOfRangeAndClosedConnectionAreRefused()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            Assert.Null(Template(loSession, 0));
            // Field number 0 is refused, since only 1 to 30 is allowed, and the connection is
            // cleared.
            Assert.Equal("Specify value between 1 and 30 for Qvl User defined field number.", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);

            loSession = Db.Session();
            loSession.gcConn.Close();
            Assert.Null(Template(loSession, 5));
            // A closed connection is refused with this message.
            Assert.StartsWith("Unable to process at this point. Connect Services could not be established.", loSession.gcErrormessage);
        }
    }
}
