/*
 * Checks three services of the session class: recording file statistics, reading setup parameters,
 * and writing the error log alongside directory creation. The statistics test closes the session's
 * connection first, yet expects success and a closed connection afterwards, so the method opens
 * the connection for its own use and closes it again. The expected row shows that a Db session
 * carries firm F1 and user TESTER.
 */
using System;
using System.IO;
using Xunit;

namespace Veldevio.Tests
{
    public class LdcommonTests
    {
        [Fact]
        public void FileStatisticsAreRecordedThroughTheSessionsConnection()
        {
            Db.Run("DELETE FROM USERIMPORTFILESSTAT");
            Ldcommon.ldclasslibrary loSession = Db.Session();
            loSession.gcConn.Close();

            // The arguments land in the columns in the order the query below lists them; the
            // second timestamp becomes FILETIME and the last value AMOUNT.
            string lcResult = loSession.setUserImportFilesstat(new DateTime(2024, 6, 3, 10, 0, 0), "PPI", "/tmp/new.txt", "", "0", 0, 5, 4, 120, new DateTime(2024, 6, 3, 9, 59, 0), 0, 0.5);

            Assert.Equal("OK", lcResult);
            Assert.Equal("F1|TESTER|PPI|/tmp/new.txt||0|5|4|120|2024-06-03 09:59:00|0.5", Db.Scalar(
                "SELECT FIRMNUMBER || '|' || USERID || '|' || FILETYPE || '|' || FILENAME || '|' || REFERENCE1 || '|' || REFERENCE2 || '|' || SOURCEROWS || '|' || FILEROWS"
                + " || '|' || FILESIZE || '|' || TO_CHAR(FILETIME, 'YYYY-MM-DD HH24:MI:SS') || '|' || AMOUNT FROM USERIMPORTFILESSTAT"));
            // The connection the call opened is closed again when it returns.
            Assert.Equal(System.Data.ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void SetupParametersAnswerOkWithTheFirmsRows()
        {
            // The rows cover two firms and two second keys, and only F1's row for keys 1 and 1
            // holds 'A'.
            Db.Run("DELETE FROM SETUPPARAMETERS", "INSERT INTO SETUPPARAMETERS VALUES ('F1', 1, 1, 'A', '1'), ('F2', 1, 1, 'B', '2'), ('F1', 1, 2, 'C', '3')");
            Ldcommon.ldclasslibrary loSession = Db.Session();

            Assert.Equal("A", loSession.getsetupparameters(1, 1).Rows[0]["PARAMETERNAME"]);
            // A successful read leaves a message starting with "OK".
            Assert.StartsWith("OK", loSession.gcErrormessage);
        }

        [Fact]
        public void ErrorLogIsAppendedAndUnmakeableFolderIsRefused()
        {
            Ldcommon.ldclasslibrary loSession = new Ldcommon.ldclasslibrary();
            // A fresh marker lets the check find this run's entry in a log that other tests also
            // write to.
            string lcMarker = Guid.NewGuid().ToString("N");
            loSession.WriteToErrorLog("first", "trace", lcMarker, "F1", "TESTER", "SELECT 1");
            loSession.WriteToErrorLog("second", "trace", lcMarker, "F1", "TESTER", "SELECT 2");
            string lcLog = File.ReadAllText(Ldcommon.ldclasslibrary.ErrorLogFile);
            // Entries are appended, so the first message comes before the second.
            Assert.True(lcLog.IndexOf("first") < lcLog.LastIndexOf("second"));
            // Each entry puts the marker, the trace and the SQL on consecutive lines.
            Assert.Contains(lcMarker + Environment.NewLine + "trace" + Environment.NewLine + "SELECT 2", lcLog);

            string lcFile = Path.Combine(Db.Folder(), "plain.txt");
            File.WriteAllText(lcFile, "x");
            // Createdirectory returns false when an existing file stands in the path, and true
            // when it creates several missing levels at once.
            Assert.False(loSession.Createdirectory(Path.Combine(lcFile, "sub")));
            Assert.True(loSession.Createdirectory(Path.Combine(Db.Folder(), "a", "b")));
        }
    }
}
