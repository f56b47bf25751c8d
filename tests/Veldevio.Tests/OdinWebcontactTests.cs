/*
 * Checks getOdinWebcontact, which returns a DataSet with account rows in Odindatatable and
 * contact-file rows in BlankColumns. The constructor links three accounts to user accounts by id
 * and stores their CP ids and web ids inside tagged strings. A2 is read-only, and A3's user date
 * falls in an earlier year. Export fixes blank email and mobile values with surrounding spaces, a
 * default birth date and a five-day range, so the tests vary only the contact file and the
 * entire-date flag.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Veldevio.Tests
{
    public class OdinWebcontactTests
    {
        public OdinWebcontactTests()
        {
            Db.Run("DELETE FROM CRM_ACCOUNTS", "DELETE FROM SGT_USER_ACCOUNT", "DELETE FROM SGT_LDCONFIGURATIONUSERCOLUMN",
                "INSERT INTO SGT_LDCONFIGURATIONUSERCOLUMN VALUES ('F1', 'WEBSO', 'FINCAP_ODINWEBID', 3)",
                "INSERT INTO CRM_ACCOUNTS VALUES ('A1', 'C', 'F1', 'FULL CONTROL', '|#String#=CAN_FINCAPPEDID=CP1|'), ('A2', 'C', 'F1', 'READ ONLY', '|#String#=CAN_FINCAPPEDID=CP2|'),"
                + " ('A3', 'C', 'F1', 'FULL CONTROL', '|#String#=CAN_FINCAPPEDID=CP3|')",
                "INSERT INTO SGT_USER_ACCOUNT VALUES ('A1', 'C', 'ann', '|#String#=CAN_ODINWEBID=W1|', TO_DATE('05-06-2024', 'DD-MM-YYYY')),"
                + " ('A2', 'C', 'bob', '|#String#=CAN_ODINWEBID=W2|', TO_DATE('05-06-2024', 'DD-MM-YYYY')), ('A3', 'C', 'cy', '|#String#=CAN_ODINWEBID=W3|', TO_DATE('05-01-2023', 'DD-MM-YYYY'))");
        }

        private static DataSet Export(Ldcommon.ldclasslibrary toSession, string tcContactfile, int tnEntiredate)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.getOdinWebcontact(toSession, "", tcContactfile, "", " none@x ", " 000 ", new DateTime(1980, 1, 1), tnEntiredate,
                    new DateTime(2024, 6, 1), new DateTime(2024, 6, 5));
            }
        }

        [Fact]
        public void ReturnsTheFullControlAccountsAndTheContactFile()
        {
            string lcFile = Path.Combine(Db.Folder(), "contacts.csv");
            // The first contact has a birth date, while the second has none and carries a web id
            // that no account holds.
            File.WriteAllLines(lcFile, new[]
            {
                "header",
                "CP1,0999,,,,3/4/1975,,,,,,,,,,,W1,,2024-06-01",
                "CP9,0888,,,,,,,,,,,,,,,W9,,2024-06-02"
            });
            Ldcommon.ldclasslibrary loSession = Db.Session();
            DataSet loResult = Export(loSession, lcFile, 0);

            Assert.True(loResult != null, loSession.gcErrormessage);
            // Only A1 remains: A2 is not full control and A3's date lies outside the range.
            DataTable loAccounts = loResult.Tables["Odindatatable"];
            Assert.Single(loAccounts.Rows);
            // The CP id and web id are pulled out of the tagged strings, and the blank email and
            // mobile come back trimmed.
            Assert.Equal("CP1|W1|ann|F1|none@x|000", string.Join("|", loAccounts.Rows[0]["CPID"], loAccounts.Rows[0]["ODINWEBID"], loAccounts.Rows[0]["USERNAME"],
                loAccounts.Rows[0]["FIRMNUMBER"], loAccounts.Rows[0]["BLANKEMAIL"], loAccounts.Rows[0]["BLANKMOBILE"]));
            // ENDDATE is the range's end as passed in.
            Assert.Equal(new DateTime(2024, 6, 5), loAccounts.Rows[0]["ENDDATE"]);
            DataTable loContacts = loResult.Tables["BlankColumns"];
            Assert.Equal(2, loContacts.Rows.Count);
            // The birth field "3/4/1975" is read day first, giving the third of April.
            Assert.Equal(new DateTime(1975, 4, 3), loContacts.Rows[0]["Date_Of_Birth"]);
            // A contact with an empty birth field gets the default birth date passed in.
            Assert.Equal(new DateTime(1980, 1, 1), loContacts.Rows[1]["Date_Of_Birth"]);
            // The second contact keeps its own web id, takes the alternate mobile from its second
            // column and the entity date from its last column.
            Assert.Equal("W9|0888|2024-06-02", loContacts.Rows[1]["OdinWebid"] + "|" + loContacts.Rows[1]["ALT_MOBILE_NO"] + "|" + loContacts.Rows[1]["Entitydate"]);
            // With entire-date 1 the date range no longer applies, so A3 joins A1 while read-only
            // A2 stays out.
            Assert.Equal(2, Export(Db.Session(), lcFile, 1).Tables["Odindatatable"].Rows.Count);
        }

        [Fact]
        public void MissingContactFileIsReported()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            string lcFile = Path.Combine(Db.Folder(), "absent.csv");
            Assert.Null(Export(loSession, lcFile, 1));
            // A missing contact file yields null and a message quoting its path.
            Assert.Equal("Given File path '" + lcFile + "' doesn't exist", loSession.gcErrormessage);
        }
    }
}
