/*
 * Checks Ftodinvar's update and import operations. Each reads var.txt from a folder, writes a
 * rewritten copy whose path comes back through tcVarfile, and reports a processed-record count in
 * the session's message. The constructor seeds two firms, variation rows for firm code FC1 on two
 * days, and stored percentages of 12, 30 and 5 for clients CC1, CC2 and CC3 under split codes SP1
 * to SP3. In update mode var.txt is a CSV whose last column is the percentage. In import mode it
 * holds fixed-width records whose seven-digit field after the client block is the percentage in
 * hundredths.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Veldevio.Tests
{
    public class FtodinvarTests
    {
        public FtodinvarTests()
        {
            Db.Run("DELETE FROM SFRX_FIRM", "DELETE FROM TRSMEXP_VAR", "DELETE FROM STBL_CLIENTDTL", "DELETE FROM USERIMPORTFILESSTAT",
                "INSERT INTO SFRX_FIRM VALUES ('F1', 'FC1'), ('F2', 'FC2')",
                "INSERT INTO TRSMEXP_VAR (C_FIRMCODE, C_CLIENT_CODE, D_DATE, FD_DATE, FT_TIME, FN_VAT, FN_SURCHG, FN_CESS) VALUES"
                + " ('FC1', 'CC1', TO_DATE('03-06-2024', 'DD-MM-YYYY'), 20240603, 930, 1, 0, 0), ('FC1', 'CC2', TO_DATE('03-06-2024', 'DD-MM-YYYY'), 20240603, 930, 1, 0, 0),"
                + " ('FC1', 'CC3', TO_DATE('01-06-2024', 'DD-MM-YYYY'), 20240601, 930, 1, 0, 0), ('FC1', 'CC1', TO_DATE('01-06-2024', 'DD-MM-YYYY'), 20240601, 1000, 2, 0, 0),"
                + " ('FC1', 'CC4', TO_DATE('03-06-2024', 'DD-MM-YYYY'), 20240603, 930, 1, 0, 0)",
                "INSERT INTO STBL_CLIENTDTL VALUES ('100101', 'SP1', 'CC1', 999, 12), ('100102', 'SP2', 'CC2', 999, 30), ('100103', 'SP3', 'CC3', 999, 5)");
        }

        /// <summary>
        /// The input file name is always "var.txt"; the last two arguments are the added percentage
        /// and the add-to-current flag.
        /// </summary>
        private static DataTable Variation(Ldcommon.ldclasslibrary toSession, string tcFolder, string tcOperation, double tnAddpercentage, int tnAddVartocurrent, out string tcVarfile)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.Ftodinvar(tcFolder, "var.txt", toSession, tcOperation, out tcVarfile, tnAddpercentage, tnAddVartocurrent);
            }
        }

        [Fact]
        public void UpdateModeKeepsTheHigherPercentageOfTheLatestDay()
        {
            string lcFolder = Db.Folder();
            File.WriteAllLines(Path.Combine(lcFolder, "var.txt"), new[]
            {
                "split,client,firm,code,date,time,vat,surcharge,cess,percentage",
                "100101,SP1,FC1,CC1,20240603,930,1.5,0.5,0.25,15",
                "100102,SP2,FC1,CC2,20240603,930,1,0,0,20",
                "100109,SP9,FC1,CC9,20240603,930,1,0,0,20"
            });
            Ldcommon.ldclasslibrary loSession = Db.Session();
            // Update mode runs with no added percentage and the flag off.
            DataTable loResult = Variation(loSession, lcFolder, "UPDVARTOCURDETAILS", 0, 0, out string lcVarfile);

            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal("Total number of records processed for export - 2", loSession.gcErrormessage);
            // The header passes through unchanged. CC1's 15 beats its stored 12 and stays 15,
            // CC2's 20 loses to its stored 30, and CC9, with no stored row, becomes 100.
            Assert.Equal(new[]
            {
                "split,client,firm,code,date,time,vat,surcharge,cess,percentage",
                "100101,SP1,FC1,CC1,20240603,930,1.5,0.5,0.25,15",
                "100102,SP2,FC1,CC2,20240603,930,1,0,0,30",
                "100109,SP9,FC1,CC9,20240603,930,1,0,0,100"
            }, File.ReadAllLines(lcVarfile.Replace('\\', '/')));
            // One statistics row records 2 source rows and 3 file rows, with a file name ending in
            // "|" plus the operation name.
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM USERIMPORTFILESSTAT WHERE SOURCEROWS = 2 AND FILEROWS = 3 AND FILENAME LIKE '%|UPDVARTOCURDETAILS'")));
        }

        [Fact]
        public void ImportModeRewritesTheFixedWidthRecords()
        {
            string lcFolder = Db.Folder();
            // The seven-digit fields 0001250 and 0009900 hold 12.50 and 99.00.
            File.WriteAllLines(Path.Combine(lcFolder, "var.txt"), new[]
            {
                "Z0001SP1   BRANCH000001CLIENT0000010001250VAT0001SURCH001CESS0001FILL0010000500FILL002FILL003",
                "Z0002SP9   BRANCH000002CLIENT0000020009900VAT0002SURCH002CESS0002FILL0010000100FILL002FILL003"
            });
            Ldcommon.ldclasslibrary loSession = Db.Session();
            // Import mode adds 2.5 with the add-to-current flag set.
            DataTable loResult = Variation(loSession, lcFolder, "IMPORTVARDETAILS", 2.5, 1, out string lcVarfile);

            Assert.True(loResult != null, loSession.gcErrormessage);
            Assert.Equal("Total number of records processed for export - 3", loSession.gcErrormessage);
            // 12.50 plus 2.5 gives 0001500, and 99.00 plus 2.5 would pass 100, so it is written as
            // 0010000; the rest of each record keeps its width.
            Assert.Equal(new[]
            {
                "Z0001SP1   BRANCH000001CLIENT0000010001500VAT0001SURCH001CESS0001FILL0010000500FILL002FILL003",
                "Z0002SP9   BRANCH000002CLIENT0000020010000VAT0002SURCH002CESS0002FILL0010000100FILL002FILL003"
            }, File.ReadAllLines(lcVarfile.Replace('\\', '/')));

            // Without the added percentage, the file's client code finds its stored percentage:
            // SP1's 17.50 beats its stored 12, and SP9, with no stored row, gets 100.00.
            loSession = Db.Session();
            Assert.NotNull(Variation(loSession, lcFolder, "IMPORTVARDETAILS", 0, 0, out lcVarfile));
            Assert.Equal(new[]
            {
                "Z0001SP1   BRANCH000001CLIENT0000010001750VAT0001SURCH001CESS0001FILL0010000000FILL002FILL003",
                "Z0002SP9   BRANCH000002CLIENT0000020010000VAT0002SURCH002CESS0002FILL0010000000FILL002FILL003"
            }, File.ReadAllLines(lcVarfile.Replace('\\', '/')));
        }

        [Fact]
        public void WrongOperationAndNegativePercentageAreRefused()
        {
            string lcFolder = Db.Folder();
            // var.txt is empty, so both refusals below come from the arguments, not from file
            // content.
            File.WriteAllText(Path.Combine(lcFolder, "var.txt"), "");
            Ldcommon.ldclasslibrary loSession = Db.Session();
            // Any operation other than the two modes is refused with a null result.
            Assert.Null(Variation(loSession, lcFolder, "EXPORT", 0, 0, out string lcVarfile));
            Assert.StartsWith("Variables - Wrong Operation supplied.", loSession.gcErrormessage);

            loSession = Db.Session();
            // A negative added percentage is refused before processing.
            Assert.Null(Variation(loSession, lcFolder, "IMPORTVARDETAILS", -1, 0, out lcVarfile));
            Assert.Equal("Value for percentage entered is invalid", loSession.gcErrormessage);
        }
    }
}
