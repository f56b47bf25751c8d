using System;
using System.IO;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Veldevio.Tests
{
    /// <summary>
    /// The test database (db/setup.sh) and a caller's session on it.
    /// </summary>
    internal static class Db
    {
        internal static readonly string ConnectionString = Environment.GetEnvironmentVariable("VELDEVIO_DB")
            ?? "Host=localhost;Port=5432;Username=veldevio;Password=veldevio;Database=veldevio";

        /// <summary>
        /// A fresh session with an open connection, as the caller makes it.
        /// </summary>
        internal static Ldcommon.ldclasslibrary Session(string tcFirmnumber = "F1")
        {
            Ldcommon.ldclasslibrary loSession = new Ldcommon.ldclasslibrary
            {
                gcFirmnumber = tcFirmnumber,
                gcUserid = "TESTER",
                gcBranchid = "H001",
                gcBranchcode = "H001",
                gcConn = new OracleConnection(ConnectionString)
            };
            loSession.gcConn.Open();
            return loSession;
        }

        /// <summary>
        /// Runs SQL statements straight on the server, for the rows a test inserts.
        /// </summary>
        internal static void Run(params string[] taSql)
        {
            using (NpgsqlConnection loConnection = new NpgsqlConnection(ConnectionString))
            {
                loConnection.Open();
                foreach (string lcSql in taSql)
                {
                    using (NpgsqlCommand loCommand = new NpgsqlCommand(lcSql, loConnection))
                    {
                        loCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        internal static object Scalar(string tcSql)
        {
            using (NpgsqlConnection loConnection = new NpgsqlConnection(ConnectionString))
            {
                loConnection.Open();
                using (NpgsqlCommand loCommand = new NpgsqlCommand(tcSql, loConnection))
                {
                    return loCommand.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// A new empty folder for a job's files.
        /// </summary>
        internal static string Folder()
        {
            string lcFolder = Path.Combine(Path.GetTempPath(), "veldevio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcFolder);
            return lcFolder;
        }
    }
}
