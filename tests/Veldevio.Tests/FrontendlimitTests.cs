/*
 * Seeds three parties, P1 and P3 in branch B1 and P2 in B2, with their city, state, branch, region
 * and visit data, plus a job card for P3 dated today. Limits calls Frontendlimit with every filter
 * pair set to 1 and blank, and changes only the software provider. The tests check which parties
 * come back for a given branch id and branch code on the session, and that provider 9 adds branch
 * rows.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Veldevio.Tests
{
    public class FrontendlimitTests
    {
        public FrontendlimitTests()
        {
            // P3's job card for today keeps it out of every expected list.
            Db.Run("DELETE FROM PO_PARTY", "DELETE FROM VIMST_SPRING", "DELETE FROM VIMST_CITY", "DELETE FROM VIMST_STATE", "DELETE FROM VIMST_BRANCH",
                "DELETE FROM PO_PARTYCOM", "DELETE FROM JOBCARD_FOR_PARTY", "DELETE FROM PO_PARTYVISITSEQ", "DELETE FROM VIMST_REFINST_X",
                "INSERT INTO PO_PARTY (DO_PARTY, PERSONTYPE, REFCODE, CITYCODE, SECTION, FIRMNUMBER, BRANCHCODE, BRANCHID, FIRMNAME, ITEM)"
                + " VALUES ('P1', 'P', 'R1', 'CY', 'CY', 'F1', 'B1', 'B1', 'Acme', 'IT'), ('P2', 'P', 'R2', 'CY', 'CY', 'F1', 'B2', 'B2', 'Bolt', 'IT'),"
                + " ('P3', 'P', 'R3', 'CY', 'CY', 'F1', 'B1', 'B1', 'Busy', 'IT')",
                "INSERT INTO VIMST_SPRING VALUES ('P1', 'SprTo', 'North', '3'), ('P2', 'Therm', 'South', '4'), ('P3', 'AccTo', 'East', '5')",
                "INSERT INTO VIMST_CITY VALUES ('CY', 'DS')", "INSERT INTO VIMST_STATE VALUES ('DS', 'Maharashtra')",
                "INSERT INTO VIMST_BRANCH VALUES ('B1', 'Z1', 'RG1', 'West', 'Bk', 'N', 'F1', 'Main'), ('B2', 'Z1', 'RG1', 'West', 'Bk', 'N', 'F1', 'Second')",
                "INSERT INTO PO_PARTYCOM VALUES ('B1', 'P1', 5, 'F1', 'P', 'D'), ('B2', 'P2', 6, 'F1', 'P', 'D'), ('B1', 'P3', 7, 'F1', 'P', 'D')",
                "INSERT INTO JOBCARD_FOR_PARTY VALUES ('B1', 'P3', 1, NULL, 'Y', 7, TRUNC(SYSDATE()), 'F1', 0, 0)",
                "INSERT INTO PO_PARTYVISITSEQ VALUES ('P1', 'B1', 0, 0, 'D', 'D'), ('P2', 'B2', 0, 0, 'D', 'D'), ('P3', 'B1', 0, 0, 'D', 'D')",
                "INSERT INTO VIMST_REFINST_X VALUES ('RG1', 'REGION', 'RegionOne', 'RG1', 'R-One')");
        }

        /// <summary>
        /// Only the software provider changes; the other arguments stay fixed.
        /// </summary>
        private static DataTable Limits(Ldcommon.ldclasslibrary toSession, int tnSoftwareprovider = 0)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.Frontendlimit(toSession, "D", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", 1, "", tnSoftwareprovider, 0);
            }
        }

        [Fact]
        public void ListsThePartiesDueForAVisitWithoutAJobToday()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            // Branch id B9 matches no seeded branch, and parties from both B1 and B2 are returned.
            loSession.gcBranchid = "B9";
            DataTable loResult = Limits(loSession);

            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal("Records Found: 2", loSession.gcErrormessage);
            // The visit sequence comes from the fourth VIMST_SPRING column, and the region name is
            // looked up through RG1 in VIMST_REFINST_X. The zone comes from VIMST_BRANCH and the
            // district from the state name.
            Assert.Equal(new[] { "Acme|B1|3|R-One|West|Maharashtra|IT", "Bolt|B2|4|R-One|West|Maharashtra|IT" },
                loResult.Rows.Cast<DataRow>().Select(r => string.Join("|", r["cName"], r["branch"], r["nPvisitseq"], r["region"], r["zone"], r["district"], r["family"])));
        }

        [Fact]
        public void HeadOfficeUserSeesOnlyItsBranch()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            // With this branch id, gcBranchcode B2 limits the list to B2's one party, Bolt.
            loSession.gcBranchid = "H5";
            loSession.gcBranchcode = "B2";
            DataTable loResult = Limits(loSession);

            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal(new[] { "Bolt" }, loResult.Rows.Cast<DataRow>().Select(r => r["cName"]));
        }
    
        [Fact]
        public void ProviderNineAddsTheBranchRows()
        {
            // This extra PO_PARTYCOM row has type 'B' instead of 'P'.
            Db.Run("INSERT INTO PO_PARTYCOM VALUES ('B1', 'P1', 8, 'F1', 'B', 'D')");
            Ldcommon.ldclasslibrary loSession = Db.Session();
            loSession.gcBranchid = "B9";
            DataTable loResult = Limits(loSession, 9);

            Assert.True(loResult != null, loSession.gcErrormessage);
            // The branch row's name joins the branch code to the last VIMST_BRANCH column.
            Assert.Contains("Branch|B1-Main", loResult.Rows.Cast<DataRow>().Select(r => r["partytype"] + "|" + r["cName"]));
        }
    }
}
