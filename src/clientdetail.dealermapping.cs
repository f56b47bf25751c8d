/*
 * Exports the clients mapped to each dealer from an Oracle source into pipe-delimited text files,
 * one file per dealer, and returns the rows it read. It checks that the shared connection on
 * loLdcommon is open and that a 64-bit OS runs a 64-bit process, then settles the output folder
 * and reads the schema of the table that will list the written files. It builds one of two large
 * SQL queries from the flags, fills a table with the results and walks it row by row, starting a
 * new file each time the dealer value changes. Every exit, whether success, validation failure or
 * exception, disposes and clears loLdcommon.gcConn and loLdcommon.moDataadapter in the finally
 * block, so loLdcommon needs a new connection before any further call.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.IO;
using Ldcommon;
using BLL;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;

namespace Veldevio
{
    #region Client Class
    public partial class clientdetail : BllDisposable
    {
        /// <summary>
        /// Returns the fetched client rows and, through tblFilename, one row per file written. It
        /// returns null when the connection is not open, when a 64-bit OS runs a 32-bit process,
        /// when the folder cannot be created, when the query finds nothing, when any exception is
        /// caught, or when tnOnlyFileexport is 1. In each case gcErrormessage on loLdcommon holds
        /// the reason, or the row count on success. Integer flags are tested against 0 or 1, and
        /// tcExportdatafor is compared with the text "1".
        /// </summary>
        public DataTable dealermapping(int tnOptionselected, int tnEntireclients, string tcClientcode, int tnIgnoreInternetclients, int tnTimeselection
                                                        , DateTime tdStartdate, DateTime tdEnddate, string tcFilepath, string tcFilename,
                                                            ldclasslibrary loLdcommon, out DataTable tblFilename,
                                                            DateTime tdTodaydate, int tnExportactiveclients, int tnMapclientacrossdealers, string tcExportdatafor, 
                                                            string tcFirmfilter, int tnCntDealermapping, int tnDealerHomapping, int tnOnlyFileexport)
        {
            // Declared outside the try so the catch can close a writer left open by a failure
            // during the export loop.
            StreamWriter SW = null;
            // Assigned first because it is an out parameter. The failure paths below reset it to
            // null, so callers see a file list only when the export reached the writing stage.
            tblFilename = new DataTable();
            // Declared here rather than inside the try so both error-log calls can record the
            // query that was being built or run when the failure happened.
            String Sqlquery = string.Empty;
            string pcFilepath;
            string pcExportfile;
            // Set only at the end of a successful try, the only path that reaches the final
            // return.
            DataTable outTable;

            try         //<10212024>
            {
                // The connection must already be open when this method is called. Because the
                // finally block still runs on this early return, the connection is disposed and
                // cleared here as well.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Data Server Connection may not be open";
                    tblFilename = null;
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected. On a 32-bit OS the check is skipped
                // and the export carries on.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "BI Tool utilities and FT Export application are compiled under 64 bit architecture. Please select the option ‘Any CPU’ or ‘x64’ for the utility and the application to be run. Either of which is selected based on the architecture of the source system where the source systems tables exists. ";
                        // Closed before returning, although the finally block disposes the
                        // connection anyway.
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                        tblFilename = null;
                        return null;
                    }
                }

                // A blank or all-space path falls back to the temp folder. A null tcFilepath
                // throws on Trim, and the outer catch turns that into a null return.
                if (tcFilepath.Trim() == "")
                {
                    pcFilepath = Path.GetTempPath();            // C:\Users\<user>\AppData\Local\Temp would be FilePath in Release PC if no FilePath chosen
                }
                else
                {
                    pcFilepath = tcFilepath.Trim();
                }

                // Creates the folder when it is missing. A creation failure is handled by its own
                // catch with a separate message and log code, instead of the generic handler
                // below.
                if (!System.IO.Directory.Exists(pcFilepath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(pcFilepath);
                    }
                    catch (Exception ex1)
                    {
                        // Looks for a run of digits in the stack trace, and requires the first
                        // match not to start at position 0, before cutting the text that follows
                        // the first "line".
                        string lcRegex = @"\d+(?!\d)";
                        string lnLineNumber = string.Empty;
                        if (System.Text.RegularExpressions.Regex.IsMatch(ex1.StackTrace, lcRegex))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(ex1.StackTrace, @"\d+(?!\d)").Index > 0)                // RegEx to find only numbers
                            {
                                lnLineNumber = Convert.ToString(ex1.StackTrace.Substring(ex1.StackTrace.IndexOf("line", 0) + 6));   // Get the Number
                            }
                        }

                        // The message names the folder that could not be created, so the user can
                        // see which path failed.
                        loLdcommon.gcErrormessage = "Export could not save files to the Save files in path \"" + pcFilepath + "\".  Contact Mellelin support";
                        // Logs the stack trace and the current query text. Sqlquery is still empty
                        // here because no query has been built yet.
                        loLdcommon.WriteToErrorLog("158945", ex1.StackTrace, loLdcommon.gcErrormessage, "", "27454", Sqlquery);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                        tblFilename = null;
                        return null;
                    }
                }

                // This first query is run only to fill tblFilename. Its result supplies the
                // FileName and Flag columns that are filled in later, one row per exported file.
                Sqlquery = "";
                Sqlquery += "";
                Sqlquery += "";
                Sqlquery += "";

                loLdcommon.moDataadapter = new OracleDataAdapter(Sqlquery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                string lcFirmcondition, lcMappedfirmcondition;

                // tnCntDealermapping chooses between two query shapes. A value of 0 builds a
                // single select, and any other value builds the longer multi-section query in the
                // else branch.
                if (tnCntDealermapping == 0)
                {
                    // With no firm filter, the condition looks up the setup row for
                    // loLdcommon.gcFirmnumber. Otherwise the filter text goes through SqlLiteral
                    // and every pipe character is then stripped from the result.
                    lcFirmcondition = string.IsNullOrEmpty(tcFirmfilter) ? "from syspro_local_setup where firmnumber = '" + SqlLiteral(loLdcommon.gcFirmnumber) + "' " : "" + SqlLiteral(tcFirmfilter).Replace("|", "") + "";

                    // Many output columns are fixed values or typed casts of empty strings, so
                    // each row carries the same column set whether or not the source has a value.
                    Sqlquery = "select distinct 'T' as export_id,b.dealer,b.pos,";
                    Sqlquery += "( trim(Account_Number) || trim(account_suffix) ) AS clientcode,";
                    Sqlquery += "system_generated_pan_detail AS agent_pan_code,";
                    Sqlquery += "system_generated_account_id,";
                    Sqlquery += "a.cli_pers_contId,";
                    Sqlquery += "nvl( A.dbtName, a.cli_Org_Name ) client,";
                    Sqlquery += "cast('' as varchar2(200)) as agent_name,";
                    Sqlquery += "system_generated_pan_detail as sebi_reg_no,";
                    Sqlquery += "'' broker_code,";
                    Sqlquery += "cast('' as  date) sebi_reg_date,";
                    Sqlquery += "cast('' as  date) Kyc_date,";
                    Sqlquery += "cast('' as varchar2(20)) mellelin_Id,";
                    Sqlquery += "cast('' as varchar2(20)) brancode,";
                    Sqlquery += "cast('' as  date) sysregdate,";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    // The process-date range is added only when tnTimeselection is 1 and
                    // tcExportdatafor is "1". Any other combination leaves the query without a
                    // date limit.
                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "1")
                        {
                            // The dates are embedded as text formatted "dd-MMM-yyyy" and parsed
                            // back by to_date with the same mask. The month abbreviation therefore
                            // comes from the current culture of the process.
                            Sqlquery += " AND	fund.PO_PROCESS_DATETIME BETWEEN " + " to_date ( '" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                            Sqlquery += " AND " + "  to_date ( '" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                        }
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    // tnIgnoreInternetclients is tested once in this branch and once per section
                    // in the else branch. Only the value 1 changes the query.
                    if (tnIgnoreInternetclients == 1)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    // Both branches embed tdTodaydate with the same "dd-MMM-yyyy" mask. They
                    // differ only in the text around it, depending on whether a firm filter was
                    // given.
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        Sqlquery += "";
                        Sqlquery += "";
                        Sqlquery += "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }
                    else
                    {
                        Sqlquery += "";
                        Sqlquery += "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }

                    Sqlquery += "";

                    // This picks one of four fragments: no firm filter or a firm filter, each with
                    // tnDealerHomapping equal to 1 or not.
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        Sqlquery += "";
                        if (tnDealerHomapping == 1)
                        {
                            Sqlquery += "";
                        }
                        else
                        {
                            Sqlquery += "";
                        }
                    }
                    else if (tnDealerHomapping == 1)
                    {
                        Sqlquery += "";
                    }
                    else
                    {
                        Sqlquery += "";
                    }

                    // tnMapclientacrossdealers is tested here and again after the firm condition.
                    // Both tests use the same flag, so a value of 0 adds to both places together.
                    if (tnMapclientacrossdealers == 0)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "" + lcFirmcondition + "";
                    Sqlquery += "";

                    if (tnMapclientacrossdealers == 0)
                    {
                        Sqlquery += "";
                    }

                    // With tnEntireclients equal to 0, the query is narrowed to one client. The
                    // code is trimmed and passed through SqlLiteral, and a null tcClientcode
                    // throws here and is caught below.
                    if (tnEntireclients == 0)
                    {
                        Sqlquery += "" + SqlLiteral(tcClientcode.Trim()) + "";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                }
                else
                {
                    // This is the else-branch form of the firm condition. It is appended at the
                    // end of each section below, so all sections share one firm scope.
                    lcMappedfirmcondition = string.IsNullOrEmpty(tcFirmfilter) ? "" + SqlLiteral(loLdcommon.gcFirmnumber) + "' " : "" + SqlLiteral(tcFirmfilter).Replace("|", "") + "";

                    // Clients mapped directly to the dealer
                    Sqlquery = "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    // Each section below repeats the same date, internet-client and firm checks,
                    // so one set of flags applies to every section alike.
                    if (tnTimeselection == 1 && tcExportdatafor == "1")
                    {
                        Sqlquery += "" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                        Sqlquery += "" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnIgnoreInternetclients == 1)
                    {
                        Sqlquery += "";
                    }

                    // This is the end of the first section. Three more sections follow with the
                    // same date, internet-client and firm pieces.
                    Sqlquery += "" + lcMappedfirmcondition;
                    Sqlquery += "";

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "1")
                        {
                            Sqlquery += "" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                            Sqlquery += "" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                        }
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnIgnoreInternetclients == 1)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "" + lcMappedfirmcondition;
                    Sqlquery += "";

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "1")
                        {
                            Sqlquery += "" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                            Sqlquery += "" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                        }
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnIgnoreInternetclients == 1)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "" + lcMappedfirmcondition;
                    Sqlquery += "";

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "1")
                        {
                            Sqlquery += "" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                            Sqlquery += "" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                        }
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnIgnoreInternetclients == 1)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "" + lcMappedfirmcondition;
                    Sqlquery += "";

                    // The two select statements at the end repeat the column list of the
                    // single-query branch. This keeps the row shape the same for the export loop,
                    // whichever branch built the query.
                    Sqlquery += "select distinct 'T' as export_id,b.dealer,b.pos,";
                    Sqlquery += "";
                    Sqlquery += "system_generated_pan_detail AS agent_pan_code,";
                    Sqlquery += "system_generated_account_id,";
                    Sqlquery += "a.cli_pers_contId,";
                    Sqlquery += "nvl( A.dbtName, a.cli_Org_Name ) client,";
                    Sqlquery += "";
                    Sqlquery += "system_generated_pan_detail as sebi_reg_no,";
                    Sqlquery += "'' broker_code,";
                    Sqlquery += "cast('' as  date) sebi_reg_date,";
                    Sqlquery += "cast('' as  date) Kyc_date,";
                    Sqlquery += "cast('' as varchar2(20)) mellelin_Id,";
                    Sqlquery += "cast('' as varchar2(20)) brancode,";
                    Sqlquery += "cast('' as  date) sysregdate,";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    // This date test is written as one combined condition, but it means the same
                    // as the nested tests elsewhere: tnTimeselection is 1 and tcExportdatafor is
                    // "1".
                    if (tnTimeselection == 1 && tcExportdatafor == "1")
                    {
                        Sqlquery += " AND	fund.PO_PROCESS_DATETIME BETWEEN " + " to_date ( '" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                        Sqlquery += " AND " + "  to_date ( '" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnIgnoreInternetclients == 1)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        Sqlquery += "";
                        Sqlquery += "";
                        Sqlquery += "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }
                    else
                    {
                        Sqlquery += "";
                        Sqlquery += "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }

                    Sqlquery += "";

                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        Sqlquery += "";
                        Sqlquery += "";
                    }
                    else
                    {
                        Sqlquery += "";
                    }

                    if (tnMapclientacrossdealers == 0)
                    {
                        Sqlquery += "";
                    }

                    // The firm condition and the single-client filter are added the same way as in
                    // the first branch.
                    Sqlquery += "" + lcMappedfirmcondition + "";
                    Sqlquery += "";

                    if (tnMapclientacrossdealers == 0)
                    {
                        Sqlquery += "";
                    }

                    if (tnEntireclients == 0)
                    {
                        Sqlquery += "" + SqlLiteral(tcClientcode.Trim()) + "";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    // The last select repeats the previous block with the same flags, so a change
                    // to one block usually needs the same change in the other.
                    Sqlquery += "select distinct 'T' as export_id,b.dealer,b.pos,";
                    Sqlquery += "";
                    Sqlquery += "system_generated_pan_detail AS agent_pan_code,";
                    Sqlquery += "system_generated_account_id,";
                    Sqlquery += "a.cli_pers_contId,";
                    Sqlquery += "nvl( A.dbtName, a.cli_Org_Name ) client,";
                    Sqlquery += "";
                    Sqlquery += "system_generated_pan_detail as sebi_reg_no,";
                    Sqlquery += "'' broker_code,";
                    Sqlquery += "cast('' as  date) sebi_reg_date,";
                    Sqlquery += "cast('' as  date) Kyc_date,";
                    Sqlquery += "cast('' as varchar2(20)) mellelin_Id,";
                    Sqlquery += "cast('' as varchar2(20)) brancode,";
                    Sqlquery += "cast('' as  date) sysregdate,";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "1")
                        {
                            Sqlquery += " AND	fund.PO_PROCESS_DATETIME BETWEEN " + " to_date ( '" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                            Sqlquery += " AND " + "  to_date ( '" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                        }
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (tnIgnoreInternetclients == 1)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";

                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        Sqlquery += "";
                        Sqlquery += "";
                        Sqlquery += "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }
                    else
                    {
                        Sqlquery += "";
                        Sqlquery += "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','dd-MMM-yyyy') ";
                    }

                    Sqlquery += "";

                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        Sqlquery += "";
                        Sqlquery += "";
                    }
                    else
                    {
                        Sqlquery += "";
                    }

                    if (tnMapclientacrossdealers == 0)
                    {
                        Sqlquery += "";
                    }

                    Sqlquery += "" + lcMappedfirmcondition + "";
                    Sqlquery += "";

                    if (tnMapclientacrossdealers == 0)
                    {
                        Sqlquery += "";
                    }

                    if (tnEntireclients == 0)
                    {
                        Sqlquery += "" + SqlLiteral(tcClientcode.Trim()) + "";
                    }

                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                    Sqlquery += "";
                }

                // The adapter on loLdcommon is replaced by one for the dealer query. The finally
                // block disposes only the adapter held at exit.
                loLdcommon.moDataadapter = new OracleDataAdapter(Sqlquery, loLdcommon.gcConn);
                
                DataTable SelectedDealerChild = new DataTable();
                loLdcommon.moDataadapter.Fill(SelectedDealerChild);
                                    
                // An empty result is reported as "No data found" and returns null, so no file is
                // created and tblFilename stays empty.
                if (SelectedDealerChild.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                    loLdcommon.gcErrormessage = "No data found for the parameters selected ";
                    tblFilename = null;
                    SelectedDealerChild?.Dispose();
                    SelectedDealerChild = null;
                    return null;
                }

                //===============================================================================================
                var cursorValue = "";

                //Initializing SW.
                cursorValue = Convert.ToString(SelectedDealerChild.Rows[0]["dealer"]);
                // The file name is the folder, a backslash, the dealer value, an underscore and
                // tcFilename. For example, folder C:\out, dealer D1 and file map.txt give
                // C:\out\D1_map.txt. A DBNull dealer becomes an empty string through
                // Convert.ToString, which gives a name starting with an underscore.
                pcExportfile = pcFilepath + "\\" + Convert.ToString(SelectedDealerChild.Rows[0]["dealer"]) + "_" + tcFilename;
                // Opens the first dealer's file before the loop, so the loop only has to react to
                // changes of dealer.
                SW = new StreamWriter(pcExportfile);

                // Each file opened is recorded in tblFilename straight away, so the list includes
                // a file even if none of its rows pass the checks below.
                DataRow Newrow = tblFilename.NewRow();              //Registering the exported Filename of the dealer in the log file.
                Newrow["FileName"] = pcExportfile;
                Newrow["Flag"] = 0;                                 // Flag is just used to identify if the FileName field has been populated.
                tblFilename.Rows.Add(Newrow);

                // The output file changes only when consecutive rows have different dealer values.
                // Rows for one dealer therefore go to one file only when they are next to each
                // other in the result.
                for (int i = 0; i <= SelectedDealerChild.Rows.Count - 1; i++)
                {
                    // On a change of dealer, the current file is closed before the next one is
                    // opened. This flushes the previous dealer's lines to disk.
                    if (cursorValue != Convert.ToString(SelectedDealerChild.Rows[i]["dealer"]))
                    {
                        if (SW != null)
                            SW.Close();

                        cursorValue = Convert.ToString(SelectedDealerChild.Rows[i]["dealer"]);
                        pcExportfile = pcFilepath + "\\" + Convert.ToString(SelectedDealerChild.Rows[i]["dealer"]) + "_" + tcFilename;
                        // The StreamWriter path constructor creates or overwrites the file, so a
                        // name that is reached again replaces the earlier content.
                        SW = new StreamWriter(pcExportfile);

                        Newrow = tblFilename.NewRow();              //Registering the exported Filename of the dealer in the log file.
                        Newrow["FileName"] = pcExportfile;
                        Newrow["Flag"] = 0;                         // Flag is just used to identify if the FileName field has been populated.
                        tblFilename.Rows.Add(Newrow);
                    }

                    // A row is written only when agent_pan_code is non-empty after trimming. The
                    // line is the marker ("T" when tcExportdatafor is "1", otherwise "X"), then
                    // client code, PAN code, dealer id, commission config and insert date, joined
                    // by pipes. For example: T|C001|P1|7|Y| followed by the date text.
                    if (!(string.IsNullOrEmpty(Convert.ToString(SelectedDealerChild.Rows[i]["agent_pan_code"]).Trim())))         //null handling is not required as it is been assigned as blank value in date object
                    {
                        SW.WriteLine((tcExportdatafor == "1" ? "T" : "X") + "|" +                      
                                                            SelectedDealerChild.Rows[i]["clientcode"].ToString().Trim() + "|" +
                                                            SelectedDealerChild.Rows[i]["agent_pan_code"].ToString().Trim() + "|" +
                                                            Convert.ToInt32(SelectedDealerChild.Rows[i]["dealerid"]).ToString() + "|" +
                                                            SelectedDealerChild.Rows[i]["commissionconfig"].ToString().Trim() + "|" + 
                                                            SelectedDealerChild.Rows[i]["his_rcd_insert_date"].ToString());
                    }

                    // A second line is written when agent_pan_code differs from
                    // system_generated_pan_detail. It carries the system-generated value in the
                    // PAN position, so one row can produce zero, one or two lines.
                    if (Convert.ToString(SelectedDealerChild.Rows[i]["agent_pan_code"]) != Convert.ToString(SelectedDealerChild.Rows[i]["system_generated_pan_detail"]))
                    {
                        // This test uses the untrimmed value, unlike the first write. For example,
                        // an agent_pan_code of only spaces skips the first line but can still
                        // produce this one if it differs from system_generated_pan_detail.
                        if (!(string.IsNullOrEmpty(Convert.ToString(SelectedDealerChild.Rows[i]["agent_pan_code"]))))           //null handling is not required as it is been assigned as blank value in date object
                        {
                            SW.WriteLine((tcExportdatafor == "1" ? "T" : "X") + "|" +
                                                        SelectedDealerChild.Rows[i]["clientcode"].ToString().Trim() + "|" +
                                                        SelectedDealerChild.Rows[i]["system_generated_pan_detail"].ToString().Trim() + "|" +
                                                        Convert.ToInt32(SelectedDealerChild.Rows[i]["dealerid"]).ToString() + "|" +
                                                        SelectedDealerChild.Rows[i]["commissionconfig"].ToString().Trim() + "|" +
                                                        SelectedDealerChild.Rows[i]["his_rcd_insert_date"].ToString());
                        }
                    }
                }

                // Closes the last dealer's file, which the loop never closes itself.
                if (SW != null)
                    SW.Close();

                // The count reported is the number of rows fetched, not the number of lines
                // written. Each row can produce zero, one or two lines.
                loLdcommon.gcErrormessage = "No of records selected : " + SelectedDealerChild.Rows.Count.ToString();

                //Closing the connection which was open before before calling the CusProfileadvAns
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                // With tnOnlyFileexport equal to 1, the method returns null even after a
                // successful export. Callers must then rely on tblFilename and gcErrormessage, not
                // on the return value, to tell success from failure.
                if (tnOnlyFileexport == 1)
                {
                    SelectedDealerChild = null;
                }

                if (SW != null) SW.Dispose();                   // Safty disposal with double null check
                SW = null;
                Newrow = null;
                // This is the only place outTable gets a value. Every other path returns early,
                // which is what lets the final return compile.
                outTable = SelectedDealerChild;                                                               //<09122024>
            }
            catch (Exception ex2)
            {
                // Stays 0 when the text after the first "line" in the stack trace does not parse
                // as a whole integer, because TryParse leaves 0 on failure.
                int lnLineNo = 0;
                string lcRegex = @"\d+(?!\d)";

                if (System.Text.RegularExpressions.Regex.IsMatch(ex2.StackTrace, lcRegex))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex2.StackTrace, @"\d+(?!\d)").Index > 0)                // RegEx to find only numbers
                    {
                        int.TryParse(ex2.StackTrace.Substring(ex2.StackTrace.IndexOf("line", 0) + 6), out lnLineNo);       // Get the Number
                    }
                }

                // Builds the user-facing error from the exception message, the method name found
                // through reflection, and the line number that was extracted, or 0.
                loLdcommon.gcErrormessage = "Error generating file for dealer within BLL DLL" + ex2.Message +
                                            Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                                            " Line Number: " + lnLineNo.ToString();
                // Unlike the folder-creation log, this call passes the firm number and user id
                // from loLdcommon, along with the query text as it stood at the failure.
                loLdcommon.WriteToErrorLog("158980", ex2.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, Sqlquery);

                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close(); //Closing the connection which was open before calling the CusProfileadvAns

                // Releases a file left open by an exception in the export loop. That file may be
                // only partly written.
                if (SW != null) SW.Close();
                if (SW != null) SW.Dispose();                   // Safety disposal with double null check
                SW = null;
                // Setting tblFilename to null discards the list of files already written, even
                // though those files stay on disk.
                tblFilename = null;
                return null;

            }
            finally
            {
                // Runs on every exit, including the early returns inside the try. The adapter and
                // the connection are always released, and both references on loLdcommon are
                // cleared.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose(); //dispose the dataadapter object,
                loLdcommon.moDataadapter = null;
                // Disposing and clearing gcConn means every later use of loLdcommon must set up a
                // new connection first, since the open-state check at the start reads
                // gcConn.State.
                loLdcommon.gcConn.Dispose();        //dispose the connection object,
                loLdcommon.gcConn = null;
            }

            // Reached only when the try finished without returning. The value is the fetched rows,
            // or null when tnOnlyFileexport is 1.
            return outTable;
        }
    }
    #endregion
}
