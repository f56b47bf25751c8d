/*
 * Covers only the two early failures of Ftmtfposition: a closed connection and an output folder
 * that cannot be created. Positions passes the folder as the second argument and fixes every other
 * argument.
 */
using System;
using System.IO;
using Xunit;

namespace Veldevio.Tests
{
    public class FtmtfpositionTests
    {
        private static System.Data.DataSet Positions(Ldcommon.ldclasslibrary toSession, string tcFolder)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.Ftmtfposition(0, tcFolder, "", toSession, 0, new DateTime(2024, 6, 3), "BNS", "", new LdAddon.ldclasslibrary(), 1, DateTime.Today,
                    0, 0, 0, "NSE", "", "NSEEQ", 0, 0, 0, 0, 0);
            }
        }

        [Fact]
        public void ClosedConnectionAndUnmakeableFolderAreReported()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            loSession.gcConn.Close();
            Assert.Null(Positions(loSession, Db.Folder()));
            // A closed connection yields a null result and this exact message.
            Assert.Equal("Db connection error", loSession.gcErrormessage);

            // The folder path runs through an existing file, so creating a directory beneath it
            // must fail.
            string lcFile = Path.Combine(Db.Folder(), "plain.txt");
            File.WriteAllText(lcFile, "x");
            loSession = Db.Session();
            Assert.Null(Positions(loSession, Path.Combine(lcFile, "out")));
            Assert.Equal("Error creating directory " + Path.Combine(lcFile, "out") + " in FT Export module : Please contact support.", loSession.gcErrormessage);
            // The same message is also appended to the shared error log.
            Assert.Contains(loSession.gcErrormessage, File.ReadAllText(Ldcommon.ldclasslibrary.ErrorLogFile));
            Assert.Null(loSession.gcConn);
        }
    }
}
