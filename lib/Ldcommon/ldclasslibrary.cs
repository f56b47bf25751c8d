using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The caller's session: the open connection, the logged-in user's firm, branch and filters,
    /// and the services the jobs share (error log, file statistics, setup parameters, folders).
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// The file that WriteToErrorLog appends to, beside the program.
        /// </summary>
        public static readonly string ErrorLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ldcommon_errorlog.txt");

        private static readonly object moErrorLogLock = new object();

        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage;
        public string gcFirmnumber;
        public string gcUserid;
        public string gcBranchid;
        public string gcBranchcode;
        public string gcFinancialyear;
        public string gcLoginipaddress;
        public string[] gaSubbranchcode;
        public string[] gaSubbranchho;
        public int gnSubho;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;

        /// <summary>
        /// Appends one entry to the error log.
        /// </summary>
        public void WriteToErrorLog(string tcSource, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string tcSql)
        {
            string lcEntry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcSource + " | firm " + tcFirmnumber + " | user " + tcUserid + Environment.NewLine
                + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSql + Environment.NewLine + new string('-', 60) + Environment.NewLine;
            lock (moErrorLogLock)
            {
                File.AppendAllText(ErrorLogFile, lcEntry);
            }
        }

        /// <summary>
        /// Records one row per exported or imported file in USERIMPORTFILESSTAT and returns "OK",
        /// or the error's message when the row could not be written.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdRundate, string tcFiletype, string tcFilename, string tcReference1, string tcReference2, int tnStatus,
            long tnSourcerows, long tnFilerows, long tnFilesize, DateTime tdFiletime, int tnErrorrows, double tnAmount)
        {
            bool llOpened = false;
            try
            {
                if (gcConn.State != ConnectionState.Open)
                {
                    gcConn.Open();
                    llOpened = true;
                }
                OracleCommand loCommand = new OracleCommand("INSERT INTO USERIMPORTFILESSTAT (FIRMNUMBER, USERID, RUNDATE, FILETYPE, FILENAME, REFERENCE1, REFERENCE2, STATUS, "
                    + "SOURCEROWS, FILEROWS, FILESIZE, FILETIME, ERRORROWS, AMOUNT) VALUES (:firmnumber, :userid, :rundate, :filetype, :filename, :reference1, :reference2, "
                    + ":status, :sourcerows, :filerows, :filesize, :filetime, :errorrows, :amount)", gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loCommand.Parameters.Add("userid", gcUserid);
                loCommand.Parameters.Add("rundate", tdRundate);
                loCommand.Parameters.Add("filetype", tcFiletype);
                loCommand.Parameters.Add("filename", tcFilename);
                loCommand.Parameters.Add("reference1", tcReference1);
                loCommand.Parameters.Add("reference2", tcReference2);
                loCommand.Parameters.Add("status", tnStatus);
                loCommand.Parameters.Add("sourcerows", tnSourcerows);
                loCommand.Parameters.Add("filerows", tnFilerows);
                loCommand.Parameters.Add("filesize", tnFilesize);
                loCommand.Parameters.Add("filetime", tdFiletime);
                loCommand.Parameters.Add("errorrows", tnErrorrows);
                loCommand.Parameters.Add("amount", tnAmount);
                loCommand.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception loEx)
            {
                return loEx.Message;
            }
            finally
            {
                if (llOpened)
                {
                    gcConn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the firm's setup rows of one group and type, with gcErrormessage "OK" and the row
        /// count; on failure null, with the error in gcErrormessage.
        /// </summary>
        public DataTable getsetupparameters(int tnSetupgroup, int tnSetuptype)
        {
            try
            {
                OracleCommand loCommand = new OracleCommand("SELECT * FROM SETUPPARAMETERS WHERE FIRMNUMBER = :firmnumber AND SETUPGROUP = :setupgroup AND SETUPTYPE = :setuptype", gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loCommand.Parameters.Add("setupgroup", tnSetupgroup);
                loCommand.Parameters.Add("setuptype", tnSetuptype);
                DataTable loSetup = new DataTable();
                using (OracleDataAdapter loAdapter = new OracleDataAdapter(loCommand))
                {
                    loAdapter.Fill(loSetup);
                }
                gcErrormessage = "OK " + loSetup.Rows.Count.ToString();
                return loSetup;
            }
            catch (Exception loEx)
            {
                gcErrormessage = "Error: " + loEx.Message;
                return null;
            }
        }

        /// <summary>
        /// Makes the folder and its parents; false, with the reason in gcErrormessage, when it cannot.
        /// </summary>
        public bool Createdirectory(string tcPath)
        {
            try
            {
                Directory.CreateDirectory(tcPath);
                return true;
            }
            catch (Exception loEx)
            {
                gcErrormessage = loEx.Message;
                return false;
            }
        }
    }
}
