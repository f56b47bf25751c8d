/*
 * Runs one export from the command line. It builds a session whose firm number is the first
 * argument, or empty without one, and opens a connection from the VELDEVIO_DB variable or a local
 * default. It then calls getOdin2faexport once with today as both dates and prints each row's
 * values joined by " | ", followed by the row count and gcErrormessage.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Veldevio.Example
{
    /// <summary>
    /// Plays the front end: a fresh session with an open connection, one call of getOdin2faexport,
    /// then the rows and gcErrormessage printed.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] taArgs)
        {
            Ldcommon.ldclasslibrary loSession = new Ldcommon.ldclasslibrary
            {
                gcFirmnumber = taArgs.Length > 0 ? taArgs[0] : "",
                gcUserid = "EXAMPLE",
                gcConn = new OracleConnection(Environment.GetEnvironmentVariable("VELDEVIO_DB")
                    ?? "Host=localhost;Port=5432;Username=veldevio;Password=veldevio;Database=veldevio")
            };
            loSession.gcConn.Open();

            DataTable loUsers;
            using (clientdetail loClientdetail = new clientdetail())
            {
                loUsers = loClientdetail.getOdin2faexport(loSession, loSession.gcFirmnumber, 1, DateTime.Today, DateTime.Today, 7, 2);
            }

            // A null table from the export is treated as empty, so no rows are printed and the
            // count below shows 0.
            foreach (DataRow loRow in loUsers?.Rows ?? new DataTable().Rows)
            {
                Console.WriteLine(string.Join(" | ", loRow.ItemArray));
            }
            Console.WriteLine("rows: " + (loUsers?.Rows.Count ?? 0) + ", gcErrormessage: " + loSession.gcErrormessage);
            return 0;
        }
    }
}
