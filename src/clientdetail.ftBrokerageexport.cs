/*
 * Builds two tab-delimited export files from Oracle cost-basis data for one firm and date range,
 * and returns the rows it used. It first checks for an open connection, process bitness, a
 * non-blank position file name and the setup-parameter status. It then runs one large union query
 * over DMP_CLIENT, ftcoicker, ftaccmap and ftcostbasis and writes one "CT" line per row to the
 * position file. Next it writes one "A0" line per client change to the master position file,
 * logging each file through setUserImportFilesstat. Status goes back through
 * loLdcommon.gcErrormessage, and the finally block disposes the shared adapter and connection on
 * every path.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Ldcommon;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace Veldevio
{
    public partial class clientdetail : BllDisposable
    {
        /// <summary>
        /// Returns the fetched DataTable on success, with the two out parameters holding the full
        /// paths written; on every failure it returns null and leaves a code or message in
        /// loLdcommon.gcErrormessage. The caller owns the returned table. Because the finally block
        /// disposes and nulls loLdcommon.gcConn, the caller must open a new connection on
        /// loLdcommon before calling this again.
        /// </summary>
        public DataTable ftBrokerageexport(DateTime tdStartdate, DateTime tdEnddate,
                                                                          string tcFilepath, out string tcBrokerageOutputFilename, string tcPositionfile,
                                                                          ldclasslibrary loLdcommon, string tcMasterPositionfile, out string tcMasterpostionOutputFilename)
        {
            // Declared outside the try so the catch block can close a writer left open by an
            // exception thrown mid-write.
            StreamWriter loStreamwriter = null;
            // Kept outside the try so both the directory-creation handler and the catch block can
            // pass the SQL text to WriteToErrorLog.
            string tcSQLStatement = string.Empty;
            // Assigned up front so every early return satisfies the out-parameter rule; the
            // brokerage name is instead assigned separately on each exit path.
            tcMasterpostionOutputFilename = null;
            try
            {
                #region test the database connection        
                // The caller must pass an already opened connection; this method never opens it,
                // only closes and disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB_CONNECTION_FAILED";
                    tcBrokerageOutputFilename = null;
                    return null;
                }
                #endregion

                #region check the application running in 64bit or not
                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS the check is
                // skipped and execution continues.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "PROCESSOR_ARCHITECTURE";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcBrokerageOutputFilename = null;
                        return null;
                    }
                }
                #endregion

                #region check whether the firm positionfilename parameter value is blank or not
                // The position file name is the output file's name inside the chosen folder, so a
                // blank value would leave nothing to write to.
                if (String.IsNullOrEmpty(tcPositionfile))
                {
                    loLdcommon.gcErrormessage = "POSITIONFILENAME_IS_BLANK";
                    tcBrokerageOutputFilename = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }                
                #endregion

                #region get setup parameters
                DataTable loSetupparameter;
                // getsetupparameters reports success through gcErrormessage rather than its return
                // value; any message not starting with "OK" ends the export with that message left
                // in place for the caller.
                loSetupparameter = loLdcommon.getsetupparameters(1, 1);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcBrokerageOutputFilename = null;
                    loSetupparameter?.Dispose();
                    return null;
                }                
                #endregion

                DataTable loFetchdata;
                loFetchdata = new DataTable();

                // Stays null until the output path is built, so an early return from the directory
                // step reports no brokerage file.
                tcBrokerageOutputFilename = null;                
                #region get data
                string lcClient;                                                         
                // The client table name is spliced into the SQL text in several places rather than
                // bound, since Oracle bind variables cannot stand for table names.
                lcClient = "DMP_CLIENT";

                // First block: DMP_CLIENT lots tagged costbasistype 1, with ftsymbol falling back
                // to the raw ticker when no ftcoicker coicker matches.
                tcSQLStatement = tcSQLStatement + "select distinct a.client, ";
                tcSQLStatement = tcSQLStatement + "                   a.ticker, ";
                tcSQLStatement = tcSQLStatement + "                   nvl(b.coicker,A.TICKER) as ftsymbol, ";
                tcSQLStatement = tcSQLStatement + "                   a.dateacquired as dateacquired1, ";
                tcSQLStatement = tcSQLStatement + "                   (case ";
                // A 1900-01-01 acquisition date is treated as "no date" and returned as null, so
                // the export writes an empty date field for it.
                tcSQLStatement = tcSQLStatement + "                      when a.dateacquired = to_date('1900-01-01','yyyy-mm-dd') then ";
                tcSQLStatement = tcSQLStatement + "                      null ";
                tcSQLStatement = tcSQLStatement + "                      else ";
                tcSQLStatement = tcSQLStatement + "                      a.dateacquired ";
                tcSQLStatement = tcSQLStatement + "                   end) as dateacquired, ";
                tcSQLStatement = tcSQLStatement + "                   a.costbasis as costbasispershare, ";
                tcSQLStatement = tcSQLStatement + "                   a.taxstatus, ";
                // Maps tax status to taxstatus1: 1 stays 1, 2 becomes 2, and anything else,
                // including null, becomes 0.
                tcSQLStatement = tcSQLStatement + "                   (case ";
                tcSQLStatement = tcSQLStatement + "                      when a.taxstatus = 1 then ";
                tcSQLStatement = tcSQLStatement + "                      1 ";
                tcSQLStatement = tcSQLStatement + "                      else ";
                tcSQLStatement = tcSQLStatement + "                                  (case ";
                tcSQLStatement = tcSQLStatement + "                                     when (case when a.taxstatus = 2 then 1 else 0 end) = 1 then ";
                tcSQLStatement = tcSQLStatement + "                                     2 ";
                tcSQLStatement = tcSQLStatement + "                                     else ";
                tcSQLStatement = tcSQLStatement + "                                     0 ";
                tcSQLStatement = tcSQLStatement + "                                  end) ";
                tcSQLStatement = tcSQLStatement + "                      end) as taxstatus1, ";
                tcSQLStatement = tcSQLStatement + "                 sum(a.costbasis) as totalcostbasis, ";
                // The constant marks these rows as type 1, which later selects the date and
                // trailing tax-status fields in the CT line.
                tcSQLStatement = tcSQLStatement + "                 to_number(1) as costbasistype ";
                // Subquery c is a union of coicker/client pairs touched within the range:
                // ftcoicker changed or updated, or DMP_CLIENT rows updated, purchased or acquired.
                tcSQLStatement = tcSQLStatement + "   from " + lcClient + " a left outer join ";
                tcSQLStatement = tcSQLStatement + " (select a.coicker,b.client ";
                tcSQLStatement = tcSQLStatement + " 	 from ftcoicker a left outer join ftaccmap b on a.coicker = b.coicker ";
                // Dates are spliced as yyyy-MM-dd literals matching the to_date mask; to_date
                // yields midnight, so BETWEEN on changedate includes the start day but not end-day
                // times after midnight.
                tcSQLStatement = tcSQLStatement + " 	where a.firmnumber = :firmnumber and (a.changedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')) ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " select a.coicker,b.client ";
                tcSQLStatement = tcSQLStatement + " 	 from ftcoicker a left outer join ftaccmap b on a.coicker = b.coicker ";
                tcSQLStatement = tcSQLStatement + " 	where a.firmnumber = :firmnumber and (a.updatedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')) ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " select distinct b.coicker,a.client ";
                tcSQLStatement = tcSQLStatement + " 	from " + lcClient + " a left outer join ftcoicker b on a.ticker = b.ticker ";
                tcSQLStatement = tcSQLStatement + " 		where a.updatedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " 	select distinct b.coicker,a.client from " + lcClient + " a left outer join ftcoicker b on a.ticker = b.ticker ";
                tcSQLStatement = tcSQLStatement + " 		where trunc(a.purchasedate) > to_date('1900-01-01','yyyy-mm-dd') and a.purchasedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " 	select distinct b.coicker,a.client from " + lcClient + " a left outer join ftcoicker b on a.ticker = b.ticker ";
                tcSQLStatement = tcSQLStatement + " 		where trunc(a.dateacquired) > to_date('1900-01-01','yyyy-mm-dd') and a.dateacquired between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')) ";
                tcSQLStatement = tcSQLStatement + " c on rtrim(ltrim(a.ticker)) = rtrim(ltrim(c.coicker)) and a.client = c.client ";
                // Tickers and coickers are compared after trimming both sides, so padded values in
                // either table still match.
                tcSQLStatement = tcSQLStatement + " 	left outer join ftcoicker b on rtrim(ltrim(a.ticker)) = rtrim(ltrim(b.ticker)) ";
                // Testing b.firmnumber in the WHERE clause drops lots whose ticker has no
                // ftcoicker row for this firm, because b.firmnumber is null for those rows.
                tcSQLStatement = tcSQLStatement + "where b.firmnumber = :firmnumber and ";                
                tcSQLStatement = tcSQLStatement + "      a.costbasis > 0 ";
                tcSQLStatement = tcSQLStatement + "group by a.client, a.ticker,b.coicker, a.dateacquired, a.costbasis, a.taxstatus ";

                // Second block: lots whose client is itself a coicker, reported with c.coicker as
                // the client column. It uses comma-style inner joins, so a row needs a match in
                // both c and d.
                tcSQLStatement = tcSQLStatement + "union all ";
                tcSQLStatement = tcSQLStatement + " select distinct c.coicker as client,";
                tcSQLStatement = tcSQLStatement + "                 a.ticker, ";
                tcSQLStatement = tcSQLStatement + "                   nvl(d.coicker,A.TICKER) as ftsymbol, ";
                tcSQLStatement = tcSQLStatement + "                   a.dateacquired, ";
                tcSQLStatement = tcSQLStatement + "                   (case ";
                tcSQLStatement = tcSQLStatement + "                      when a.dateacquired = to_date('1900-01-01','yyyy-mm-dd') then ";
                tcSQLStatement = tcSQLStatement + "                      null ";
                tcSQLStatement = tcSQLStatement + "                      else ";
                tcSQLStatement = tcSQLStatement + "                      a.dateacquired ";
                tcSQLStatement = tcSQLStatement + "                   end) as dateacquired, ";
                tcSQLStatement = tcSQLStatement + "                   a.costbasis as costbasispershare, ";
                tcSQLStatement = tcSQLStatement + "                   a.taxstatus, ";
                tcSQLStatement = tcSQLStatement + "                   (case ";
                tcSQLStatement = tcSQLStatement + "                      when a.taxstatus = 1 then ";
                tcSQLStatement = tcSQLStatement + "                      1 ";
                tcSQLStatement = tcSQLStatement + "                      else ";
                tcSQLStatement = tcSQLStatement + "                                  (case ";
                tcSQLStatement = tcSQLStatement + "                                     when (case when a.taxstatus = 2 then 1 else 0 end) = 1 then ";
                tcSQLStatement = tcSQLStatement + "                                     2 ";
                tcSQLStatement = tcSQLStatement + "                                     else ";
                tcSQLStatement = tcSQLStatement + "                                     0 ";
                tcSQLStatement = tcSQLStatement + "                                  end) ";
                tcSQLStatement = tcSQLStatement + "                      end) as taxstatus1, ";
                tcSQLStatement = tcSQLStatement + "                 sum(a.costbasis) as totalcostbasis, ";
                tcSQLStatement = tcSQLStatement + "                 to_number(1) as costbasistype ";
                tcSQLStatement = tcSQLStatement + "   from " + lcClient + " a, ";
                tcSQLStatement = tcSQLStatement + " (select b.client,a.coicker ";
                tcSQLStatement = tcSQLStatement + " 	from ftcoicker a left outer join ftaccmap b on a.coicker = b.coicker ";
                // Keeps only ftaccmap mappings where the client equals its coicker, the
                // self-mapped accounts this block exports.
                tcSQLStatement = tcSQLStatement + " 	where b.client = a.coicker";
                tcSQLStatement = tcSQLStatement + " 	 and a.firmnumber = :firmnumber ";
                tcSQLStatement = tcSQLStatement + " 	 and a.changedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " select distinct b.client,a.coicker ";
                tcSQLStatement = tcSQLStatement + " 	from ftcoicker a left outer join ftaccmap b on a.coicker = b.coicker ";
                tcSQLStatement = tcSQLStatement + " 	where b.client = a.coicker";
                tcSQLStatement = tcSQLStatement + "		and a.firmnumber = :firmnumber ";
                tcSQLStatement = tcSQLStatement + " 	and a.updatedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " select distinct a.client,b.coicker ";
                tcSQLStatement = tcSQLStatement + " 	from " + lcClient + " a left outer join ftcoicker b on a.ticker = b.ticker ";
                tcSQLStatement = tcSQLStatement + "  where a.client = b.coicker";
                tcSQLStatement = tcSQLStatement + " 	 and a.updatedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " select distinct a.client,b.coicker ";
                tcSQLStatement = tcSQLStatement + "  from " + lcClient + " a left outer join ftcoicker b on a.ticker = b.ticker ";
                tcSQLStatement = tcSQLStatement + "   where a.client = b.coicker";
                tcSQLStatement = tcSQLStatement + " 		and trunc(a.purchasedate) > to_date('1900-01-01','yyyy-mm-dd') and a.purchasedate between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                tcSQLStatement = tcSQLStatement + " union ";
                tcSQLStatement = tcSQLStatement + " select distinct a.client,b.coicker ";
                tcSQLStatement = tcSQLStatement + "  from " + lcClient + " a left outer join ftcoicker b on a.ticker = b.ticker ";
                tcSQLStatement = tcSQLStatement + "   where a.client = b.coicker";
                tcSQLStatement = tcSQLStatement + " 		and trunc(a.dateacquired) > to_date('1900-01-01','yyyy-mm-dd') and a.dateacquired between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')) ";
                // c and d are joined through the WHERE conditions below, matching trimmed ticker
                // to d.ticker and trimmed client to c.client.
                tcSQLStatement = tcSQLStatement + "  c, ftcoicker d  ";
                tcSQLStatement = tcSQLStatement + "where rtrim(ltrim(a.ticker)) = rtrim(ltrim(d.ticker)) and ";
                tcSQLStatement = tcSQLStatement + "      rtrim(ltrim(a.client)) = rtrim(ltrim(c.client)) and ";
                tcSQLStatement = tcSQLStatement + "      d.firmnumber = :firmnumber and ";
                tcSQLStatement = tcSQLStatement + "      a.costbasis > 0 ";

                // Each DMP_CLIENT block aggregates with its own group by.
                tcSQLStatement = tcSQLStatement + "group by c.coicker, a.ticker, d.coicker, a.dateacquired, a.costbasis, a.taxstatus ";
                // Oracle applies UNION ALL and UNION left to right with equal precedence, so this
                // UNION removes duplicates from the combined first two blocks as well as from the
                // blocks that follow.
                tcSQLStatement = tcSQLStatement + "union ";
                // Third block: firm cost-basis records from ftcostbasis, tagged costbasistype 2
                // with taxstatus1 fixed at 0. Result column names come from the first block, so
                // the repeated dateacquired fills the dateacquired1 and dateacquired slots by
                // position.
                tcSQLStatement = tcSQLStatement + "select distinct a.client, a.ticker, a.ticker as ftsymbol, a.dateacquired, a.dateacquired, a.costbasispershare, taxstatus, ";
                tcSQLStatement = tcSQLStatement + "        to_number(0) as taxstatus1, ";
                tcSQLStatement = tcSQLStatement + "        sum(a.costbasispershare) as totalcostbasis, ";
                tcSQLStatement = tcSQLStatement + "        to_number(2) as costbasistype ";
                tcSQLStatement = tcSQLStatement + "from ftcostbasis a ";
                tcSQLStatement = tcSQLStatement + "where  a.firmnumber = :firmnumber and ";
                // Adding 0.99999 of a day pushes the upper bound to just before midnight of the
                // end date. A record acquired at 15:00 on the end date is therefore included,
                // unlike the plain to_date bounds above.
                tcSQLStatement = tcSQLStatement + "       a.dateacquired between to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and (to_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')+0.99999) and ";
                tcSQLStatement = tcSQLStatement + "       a.costbasispershare > 0 and ";
                tcSQLStatement = tcSQLStatement + "       a.client in (select client from ftaccmap where firmnumber = :firmnumber) and ";
                tcSQLStatement = tcSQLStatement + "       a.ticker in (select ticker from ftcoicker where firmnumber = :firmnumber) and ";
                // Only records whose client equals the ticker are taken, and both must be mapped
                // for this firm in ftaccmap and ftcoicker respectively.
                tcSQLStatement = tcSQLStatement + "       a.client = a.ticker and ";
                // Records already stored as type 2 are excluded here even though every row this
                // block returns is labelled type 2.
                tcSQLStatement = tcSQLStatement + "       a.costbasistype <> 2 ";
                tcSQLStatement = tcSQLStatement + "group by a.client, a.ticker, a.dateacquired, a.costbasispershare, taxstatus ";
                tcSQLStatement = tcSQLStatement + "union ";
                tcSQLStatement = tcSQLStatement + "select distinct a.client, a.ticker, a.ticker as ftsymbol, a.dateacquired, a.dateacquired, a.costbasispershare, taxstatus, ";
                tcSQLStatement = tcSQLStatement + "        to_number(0) as taxstatus1, ";
                tcSQLStatement = tcSQLStatement + "        sum(a.costbasispershare) as totalcostbasis, ";
                tcSQLStatement = tcSQLStatement + "        to_number(2) as costbasistype ";
                tcSQLStatement = tcSQLStatement + "from ftcostbasis a ";
                tcSQLStatement = tcSQLStatement + "where  a.firmnumber = :firmnumber and ";
                // Fourth block: older records acquired before the start date, limited to coickers
                // that appear among self-mapped DMP_CLIENT lots for this firm.
                tcSQLStatement = tcSQLStatement + "       a.dateacquired <  to_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and ";
                tcSQLStatement = tcSQLStatement + "       a.costbasistype <> 2 and ";
                tcSQLStatement = tcSQLStatement + "       a.costbasispershare > 0 and ";
                tcSQLStatement = tcSQLStatement + "       a.client in (select client from ftaccmap where firmnumber = :firmnumber) and ";
                tcSQLStatement = tcSQLStatement + "       a.ticker in (select ticker from ftcoicker where firmnumber = :firmnumber) and ";
                tcSQLStatement = tcSQLStatement + "       a.client = a.ticker and ";
                tcSQLStatement = tcSQLStatement + "       a.coicker in (select distinct coicker from " + lcClient + " a ";
                tcSQLStatement = tcSQLStatement + " left outer join ftcoicker b on rtrim(ltrim(a.ticker)) = rtrim(ltrim(b.ticker)) where a.client = a.ticker and b.firmnumber = :firmnumber) ";
                tcSQLStatement = tcSQLStatement + "group by a.client, a.ticker, a.dateacquired, a.costbasispershare, taxstatus ";

                // The command runs on the caller's connection; the adapter is stored on loLdcommon
                // so the finally block can dispose it.
                OracleCommand loCommand = new OracleCommand(tcSQLStatement, loLdcommon.gcConn);
                // With name binding, the single firmnumber parameter fills every :firmnumber
                // occurrence. Positional binding would instead need one parameter per occurrence.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loFetchdata);
                // An empty result is a failure: no files are written and CT_RECORD_NOT_FOUND is
                // left for the caller.
                if (loFetchdata.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "CT_RECORD_NOT_FOUND";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loSetupparameter?.Dispose();
                    loFetchdata?.Dispose();
                    return null;
                }
                #endregion

                #region check whether the output folder is exists or not
                string lcFilepath;
                // A blank folder argument falls back to the user's temp folder; otherwise the
                // trimmed path is used.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }
                // A missing folder is created, including any missing parents, before any file is
                // opened.
                if (Directory.Exists(lcFilepath) != true)
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception ex)
                    {
                        // Creation failures are handled here rather than by the outer catch, so
                        // the message names the folder and the error log records this method's
                        // location and SQL.
                        loLdcommon.gcErrormessage = "CANT_CREATE_DIRECTORY" + " " + lcFilepath + ". Please Contact Lending Desk Support for Assistance.";
                        loLdcommon.WriteToErrorLog("", ex.StackTrace, loLdcommon.gcErrormessage, "", "veldevio_client.cs:ftBrokerageexport", tcSQLStatement);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                #endregion

                #region generate output file
                // The path is joined with a literal backslash, and StreamWriter overwrites any
                // existing file of that name.
                tcBrokerageOutputFilename = lcFilepath + "\\" + tcPositionfile;
                loStreamwriter = new StreamWriter(tcBrokerageOutputFilename);
                int lnSourcerow;
                int lnTransferrow;
                // lnSourcerow holds every fetched row, while lnTransferrow counts only rows
                // actually written; both are reported in the file statistics.
                lnSourcerow = loFetchdata.Rows.Count;
                lnTransferrow = 0;
                for (int i = 0; i <= loFetchdata.Rows.Count - 1; i++)
                {
                    // The query only yields types 1 and 2, so every fetched row passes this test
                    // and is written.
                    if (Convert.ToInt32(loFetchdata.Rows[i]["COSTBASISTYPE"]) > 0)
                    {
                        // Writes 11 tab-separated fields plus a trailing tab: CT, trimmed client,
                        // type, trimmed symbol, date (type 1 only), two tax fields (non-type-1
                        // only), two per-share fields (types 3, 5, 8, 10, 12, 15, 17, 23, 44, so
                        // always empty here), then two tax fields (type 1 only). A tax field holds
                        // taxstatus1 only when taxstatus is empty. Example: type 1, client "ABC ",
                        // symbol XYZ, no date, null taxstatus gives
                        // "CT\tABC\t1\tXYZ\t\t\t\t\t\t0\t0\t".
                        loStreamwriter.WriteLine("CT" + "\t" + Convert.ToString(loFetchdata.Rows[i]["CLIENT"]).Trim() + "\t" + loFetchdata.Rows[i]["COSTBASISTYPE"].ToString() + "\t" + loFetchdata.Rows[i]["FTSYMBOL"].ToString().Trim() + "\t"
                            + (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 1 ? ((Convert.ToString(loFetchdata.Rows[i]["DATEACQUIRED"]).Trim() == "") ? "" : Convert.ToString(loFetchdata.Rows[i]["DATEACQUIRED"])) : "") + "\t"
                            + (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) != 1 ? ((Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS"]).Trim() == "") ? Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS1"]) : "") : "") + "\t"
                            + (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) != 1 ? ((Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS"]).Trim() == "") ? Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS1"]) : "") : "") + "\t"
                            + (((Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 3) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 5) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 8) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 10) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 12) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 15) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 17) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 23) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 44)) ? Convert.ToString(loFetchdata.Rows[i]["COSTBASISPERSHARE"]) : "") + "\t"
                            + (((Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 3) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 5) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 8) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 10) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 12) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 15) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 17) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 23) || (Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 44)) ? Convert.ToString(loFetchdata.Rows[i]["COSTBASISPERSHARE"]) : "") + "\t"
                            + ((Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 1) ? ((Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS"]).Trim() == "") ? Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS1"]) : "") : "") + "\t"
                            + ((Convert.ToInt16(loFetchdata.Rows[i]["COSTBASISTYPE"]) == 1) ? ((Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS"]).Trim() == "") ? Convert.ToString(loFetchdata.Rows[i]["TAXSTATUS1"]) : "") : "") + "\t");
                        // Counts written rows for the statistics call below.
                        lnTransferrow = lnTransferrow + 1;
                    }
                }
                // Closing flushes buffered text, so the file size and last-write time read next
                // reflect the finished file.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }

                // Records the brokerage file under code "150" with its name, row counts, size and
                // write time; the master file is recorded separately under "149".
                loLdcommon.setUserImportFilesstat(tdStartdate, "150", tcBrokerageOutputFilename, "", "", 0, lnSourcerow, lnTransferrow, new FileInfo(tcBrokerageOutputFilename).Length, File.GetLastWriteTime(tcBrokerageOutputFilename), 0, 0);                

                // The master file goes into the same folder and is built from the same fetched
                // rows.
                tcMasterpostionOutputFilename = lcFilepath + "\\" + tcMasterPositionfile;                
                loStreamwriter = new StreamWriter(tcMasterpostionOutputFilename);
                lnTransferrow = 0;
                string lcHoldclacc;
                lcHoldclacc = string.Empty;

                // The same loop variable is reused from the first pass, and lnTransferrow was
                // reset so this count covers master lines only.
                for (int i = 0; i <= loFetchdata.Rows.Count - 1; i++)
                {
                    if (Convert.ToInt32(loFetchdata.Rows[i]["COSTBASISTYPE"]) > 0)
                    {
                        // A line is written only when CLIENT differs from the previous written
                        // row's raw, untrimmed value. The query has no ORDER BY, so a client whose
                        // rows are not adjacent gets more than one line.
                        if(lcHoldclacc!= Convert.ToString(loFetchdata.Rows[i]["CLIENT"]))
                        {
                            // Each A0 line repeats the trimmed client in three fields and ends
                            // with a fixed 1.0000 value.
                            loStreamwriter.WriteLine("A0" + "\t" + Convert.ToString(loFetchdata.Rows[i]["CLIENT"]).Trim() + "\t" + Convert.ToString(loFetchdata.Rows[i]["CLIENT"]).Trim() + "\t" + Convert.ToString(loFetchdata.Rows[i]["CLIENT"]).Trim() + "\t" + "1.0000");
                            lcHoldclacc = Convert.ToString(loFetchdata.Rows[i]["CLIENT"]);
                            lnTransferrow = lnTransferrow + 1;
                        }                       
                    }
                }
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }

                // The written count here is the number of A0 lines, while the source count is
                // still the total number of fetched rows.
                loLdcommon.setUserImportFilesstat(tdStartdate, "149", tcMasterpostionOutputFilename, "", "", 0, lnSourcerow, lnTransferrow, new FileInfo(tcMasterpostionOutputFilename).Length, File.GetLastWriteTime(tcMasterpostionOutputFilename), 0, 0);
                // On success the status is "OK" followed by the row count, e.g. "OK42" for 42
                // rows, which matches the "OK" prefix test used above.
                loLdcommon.gcErrormessage = "OK" + loFetchdata.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                #endregion

                // The writer was already closed after the master file; disposing it again is
                // harmless.
                loStreamwriter?.Dispose();
                loStreamwriter = null;                
                loSetupparameter?.Dispose();
                loSetupparameter = null;
                tcSQLStatement = null;
                // The table is returned undisposed for the caller to use.
                return loFetchdata;
            }
            catch (System.Exception ex)
            {
                // Pulls the first source line number from the stack trace for the error message;
                // it stays 0 when the trace has no ":line N" text.
                int loLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                        loLinenumber = Convert.ToInt32(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6), @"^\d+").Value);
                }

                // The message joins METHOD_FAILED, the exception text, the method name and the
                // line number, so callers testing for an "OK" prefix see it as a failure.
                loLdcommon.gcErrormessage = "METHOD_FAILED" + ex.Message + Environment.NewLine + "Program - " + MethodBase.GetCurrentMethod().Name + " Line #" + loLinenumber.ToString();
                loLdcommon.WriteToErrorLog("", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "veldevio_client.cs:ftBrokerageexport", tcSQLStatement);
                // Closing here releases the file handle if the exception hit while a file was
                // being written.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                // The brokerage name is cleared so callers do not take a partly written file as
                // output, but the master name keeps whatever value it had when the exception was
                // thrown.
                tcBrokerageOutputFilename = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the adapter never survives
                // the call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and nulled even after a successful run, so
                // loLdcommon.gcConn must be replaced before this or any other method on loLdcommon
                // uses it again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }   
    }
}
