/*
 * Reads an import file of client variation rows, matches each row against client details fetched
 * over an Oracle database link for the firm in gcFirmnumber, and writes a new variation file with
 * a recalculated percentage under a random name. The operation string picks the path:
 * UPDVARTOCURDETAILS reads comma-separated lines after a header and writes CSV, while
 * IMPORTVARDETAILS reads fixed-width lines and writes fixed-width lines. Both paths build an empty
 * typed DataTable from a WHERE 1 = 0 query, fill it from the file, set a primary key on the
 * fetched client table and look each parsed row up with Rows.Find. The ldclasslibrary object
 * carries the open connection, the adapter and the error message. Every early exit sets
 * gcErrormessage, nulls tcVarfile and returns null. The finally block disposes both the adapter
 * and the connection, so each call needs a freshly opened connection.
 */
using System;
using System.Data;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System.IO;

namespace Veldevio
{
    public partial class clientdetail : BLL.BllDisposable
    {
        /// <summary>
        /// Builds the variation file from the import file and the client detail
        /// </summary>
        /// <returns>DataTable representing Client Detail</returns>

        public DataTable Ftodinvar(string tcFilepath, string tcFilename, Ldcommon.ldclasslibrary loLdcommon, String tcOperation,out string tcVarfile,double tnAddpercentage, int tnAddVartocurrent)
        {
            // Kept at method scope so the outer catch can log the last SQL text that was built
            // before the failure.
            string lcSql = String.Empty;
            DataTable loDatatable = new DataTable();

            // Declared outside the try so the catch blocks can still close a writer that was
            // already opened.
            StreamWriter loFiletocreate = null;
            string lcOutputfile = string.Empty;
            StreamReader loFiletoimport = null;
            string lcFiletocheck = string.Empty;
            string lcVardetail = string.Empty;

            // Any return inside this try, including the early validation returns, still runs the
            // finally block, so the connection is disposed on every path.
            try
            {
                // The caller must open the connection first. This check does not close it, but the
                // finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Resources.CommonConnectionclosecheckparallel;
                    tcVarfile = null;
                    return null;
                }

                //if the process runs as 32-bit on a 64-bit host, then return error
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = Resources.Ftodpostrun32bitissue;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcVarfile = null;
                        loDatatable = null;
                        return null;
                    }
                }

                // Trim lets surrounding spaces through, but the comparison is ordinal and
                // case-sensitive, so "importvardetails" is rejected. After this check the else
                // branch further down can only be IMPORTVARDETAILS.
                if (tcOperation.Trim() != "IMPORTVARDETAILS" && tcOperation.Trim() != "UPDVARTOCURDETAILS")
                {
                    loLdcommon.gcErrormessage = "Variables - Wrong Operation supplied. Supply member - [IMPORTVARDETAILS] OR [UPDVARTOCURDETAILS]";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tcVarfile = null;
                    loDatatable = null;
                    return null;
                }
                // Joined with a backslash, so the path follows Windows rules, and tcFilepath is
                // used untrimmed here, unlike the output folder below.
                lcFiletocheck = tcFilepath + "\\" + tcFilename;

                // Checked before any database query runs, so a missing file costs no round trip.
                if (!File.Exists(lcFiletocheck))
                {
                    loLdcommon.gcErrormessage = "Import file - [" + lcFiletocheck + "] does not specified location";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tcVarfile = null;
                    loDatatable = null;
                    return null;
                }

                // Only negative values are rejected; zero is allowed. There is no upper bound here
                // because each branch caps the final percentage later.
                if (tnAddpercentage < 0.0)
                {
                    loLdcommon.gcErrormessage = "Value for percentage entered is invalid";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tcVarfile = null;
                    loDatatable = null;
                    return null;
                }

                string lcFilePath = string.Empty;
                // A blank or whitespace-only folder falls back to the user's temp path for the
                // output file.
                if (tcFilepath.Trim() == "")
                    lcFilePath = Path.GetTempPath();
                else
                    lcFilePath = tcFilepath.Trim();

                // If the output folder cannot be created, the error is logged and null is returned
                // before any query runs.
                if (!System.IO.Directory.Exists(lcFilePath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(lcFilePath);
                    }
                    catch (System.Exception lc_Exception)
                    {
                        String lc_line = string.Empty;
                        if (System.Text.RegularExpressions.Regex.IsMatch(lc_Exception.StackTrace, "line"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(lc_Exception.StackTrace, "line").Index > 0)
                                lc_line = Convert.ToString(lc_Exception.StackTrace.Substring((lc_Exception.StackTrace.IndexOf("line", 0)) + 6));
                        }
                        loLdcommon.gcErrormessage =  "Ftodintvar: Error - " + lcFilePath + " does not specified location";
                        // At this point the firm number and user id are passed as empty strings,
                        // and lcSql is still empty.
                        loLdcommon.WriteToErrorLog(Resources.Errdetails, lc_Exception.StackTrace, loLdcommon.gcErrormessage, "", "", lcSql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcVarfile = null;
                        return null;
                    }
                }

                // Both branches follow the same order: fetch the client rows, build an empty
                // schema table, parse the file into it, set the key, then write the output row by
                // row.
                if (tcOperation.Trim() == "UPDVARTOCURDETAILS")
                {
                    // The MAX(d_date) subquery runs over the whole trsmexp_var table, not per
                    // firm. Only rows on the latest date in the table are joined. Because an inner
                    // join follows the left outer join, firms with no matching variation row drop
                    // out.
                    lcSql = "SELECT stbl_clientdtl.c_client_splnl, stbl_clientdtl.c_splnl_client, stbl_clientdtl.n_int_percentage,";
                    lcSql += " sfrx_var.c_firmcode, trsmexp_var.c_client_code, trsmexp_var.fd_date,";
                    lcSql += " trsmexp_var.ft_time, trsmexp_var.fn_vat, trsmexp_var.fn_surchg, trsmexp_var.fn_cess";

                    lcSql += " FROM (select *";
                    lcSql +=   " from sfrx_firm@bofrmx_link";
                    lcSql +=  " where sfrx_firm.c_firmnumb = :firmnumber ) sfrx_var";

                    lcSql +=   " LEFT OUTER JOIN trsmexp_var@bofrmx_link ON (sfrx_var.c_firmcode = trsmexp_var@bofrmx_link.c_firmcode";
                    lcSql +=   " AND trsmexp_var@bofrmx_link.d_date = (SELECT MAX(trsmexp_var@bofrmx_link.d_date) "; 
                    lcSql +=                                       " FROM trsmexp_var@bofrmx_link))";

                    lcSql +=   " INNER JOIN stbl_clientdtl@bofrmx_link  ON (trsmexp_var@bofrmx_link.c_client_code = stbl_clientdtl@bofrmx_link.c_client_code"; 
                    // Client details are joined only for rows with n_code 999. Clients without
                    // such a row are left out, since a null key cannot be looked up.
                    lcSql +=                  " AND stbl_clientdtl@bofrmx_link.n_code = 999)";

                    // :firmnumber is bound by name from gcFirmnumber, so the firm number is never
                    // concatenated into the SQL.
                    OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                    loCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                    // The adapter is stored on the shared object so the finally block can dispose
                    // it.
                    loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                    loLdcommon.moDataadapter.Fill(loDatatable);

                    // An empty result counts as an error, and no output file is written.
                    if (loDatatable.Rows.Count == 0)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        loLdcommon.gcErrormessage = Resources.Nodatafound;
                        tcVarfile = null;
                        loDatatable = null;
                        return null;
                    }

                    // liGetcount_Actual is the number of database rows and liDatacount is the
                    // number of output rows. Both are reported in the import statistics.
                    int liGetcount_Actual = loDatatable.Rows.Count;
                    int liDatacount = 0;
                    DataTable loDatavar = new DataTable();

                    //Get columns details
                    lcSql = "SELECT trsmexp_var.d_date, trsmexp_var.ft_time, trsmexp_var.c_procesid,";
                    lcSql += " trsmexp_var.c_usercode, trsmexp_var.u_bookcoll, trsmexp_var.c_user,";
                    lcSql += " trsmexp_var.c_mailnumber, trsmexp_var.c_firmcode, trsmexp_var.c_client_code,";

                    lcSql += " trsmexp_var.fd_date, trsmexp_var.ft_time, trsmexp_var.ft_etime,";
                    lcSql += " trsmexp_var.fc_curcode, trsmexp_var.fn_lieni, trsmexp_var.fn_uitv,";
                    lcSql += " trsmexp_var.fn_vat, trsmexp_var.fn_surchg, trsmexp_var.fn_cess,";
                    // The three CAST(NULL ...) columns only add typed slots for the file values
                    // that have no source column in trsmexp_var.
                    lcSql += " CAST(NULL AS VARCHAR2(20)) AS c_client_splnl, CAST(NULL AS VARCHAR2(20)) AS c_splnl_client, CAST(NULL AS NUMERIC) AS n_var_percentage";

                    // WHERE 1 = 0 returns no rows. The query only gives loDatavar its columns,
                    // and the parsed file rows are then added to it.
                    lcSql += " FROM trsmexp_var@bofrmx_link WHERE 1 = 0";

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatavar);

                    // The whole file is parsed into loDatavar before any output is written, so a
                    // bad line aborts with no partial output file.
                    loFiletoimport = File.OpenText(lcFiletocheck);

                    // The first line is treated as a header, is not validated, and is copied
                    // unchanged to the output.
                    string lcHeader = loFiletoimport.ReadLine();
                    double dblParsCheck = 0; // declared as defualt number to check is number parseres smooth

                    String[] lcDataarray;
                    DataRow loDatarow;

                    // Peek returns -1 at end of stream, so the loop reads every remaining line.
                    while (loFiletoimport.Peek() != -1)
                    {
                        // This is a plain split with no quoting. A line such as
                        // 1001,AB,F1,C1,45000,0.5,10,2,1,25 gives exactly ten fields, and a comma
                        // inside a value changes the count.
                        lcDataarray = loFiletoimport.ReadLine().Split(',');

                        // Any line with a field count other than ten aborts the whole import.
                        if (lcDataarray.Length != 10)
                        {
                            loFiletoimport.Close();
                            loLdcommon.gcErrormessage = Resources.Ftodintvarfilerepl;
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }

                        loDatarow = loDatavar.NewRow();
                        // Field 0 must parse as a number but is stored as its original text. The
                        // key lookup later matches on that text, so 0100 and 100 are different
                        // keys.
                        if (double.TryParse(Convert.ToString(lcDataarray[0]), out dblParsCheck))
                        {
                            loDatarow["c_client_splnl"] = lcDataarray[0];
                        }
                        else
                        {
                            loLdcommon.gcErrormessage = "Wrongly formatted Value - "+Convert.ToString(lcDataarray[0])+" for export client-"+ Convert.ToString(lcDataarray[1]);
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }
                        // Fields 1 to 3 are copied as they are, with no format check.
                        loDatarow["c_splnl_client"] = lcDataarray[1];
                        loDatarow["c_firmcode"] = lcDataarray[2];
                        loDatarow["c_client_code"] = lcDataarray[3];

                        if (double.TryParse(Convert.ToString(lcDataarray[4]), out dblParsCheck))
                        {
                            loDatarow["fd_date"] = Convert.ToDouble(lcDataarray[4]);
                        }
                        else
                        {
                            // From here on, each parse error names the value of field 1 to
                            // identify the row, not the value that failed.
                            loLdcommon.gcErrormessage = "Wrongly formatted Value - " + Convert.ToString(lcDataarray[1]) + " for Date as double";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }

                        if (double.TryParse(Convert.ToString(lcDataarray[5]), out dblParsCheck))
                        {
                            loDatarow["ft_time"] = Convert.ToDouble(lcDataarray[5]);
                        }
                        else
                        {
                            loLdcommon.gcErrormessage = "Wrongly formatted Value - " + Convert.ToString(lcDataarray[1]) + " for Time as double";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }

                        if (double.TryParse(Convert.ToString(lcDataarray[6]), out dblParsCheck))
                        {
                            loDatarow["fn_vat"] = Convert.ToDouble(lcDataarray[6]);
                        }
                        else
                        {
                            loLdcommon.gcErrormessage = "Wrongly formatted Value - " + Convert.ToString(lcDataarray[1]) + " for VAT as double";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }

                        if (double.TryParse(Convert.ToString(lcDataarray[7]), out dblParsCheck))
                        {
                            loDatarow["fn_surchg"] = Convert.ToDouble(lcDataarray[7]);
                        }
                        else
                        {
                            loLdcommon.gcErrormessage = "Wrongly formatted Value - " + Convert.ToString(lcDataarray[1]) + " for Surcharge as double";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }

                        if (double.TryParse(Convert.ToString(lcDataarray[8]), out dblParsCheck))
                        {
                            loDatarow["fn_cess"] = Convert.ToDouble(lcDataarray[8]);
                        }
                        else
                        {
                            loLdcommon.gcErrormessage = "Wrongly formatted Value - " + Convert.ToString(lcDataarray[1]) + " for Cess as double";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }

                        // Field 9 is the row's own percentage. The output value is derived from
                        // it.
                        if (double.TryParse(Convert.ToString(lcDataarray[9]), out dblParsCheck))
                        {
                            loDatarow["n_var_percentage"] = Convert.ToDouble(lcDataarray[9]);
                        }
                        else
                        {
                            loLdcommon.gcErrormessage = "Wrongly formatted Value - " + Convert.ToString(lcDataarray[1]) + " for Percentage as double";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            tcVarfile = null;
                            loDatatable = null;
                            loDatavar = null;
                            return null;
                        }

                        // A row is added only after all ten fields have passed their checks.
                        loDatavar.Rows.Add(loDatarow);
                    }
                    loFiletoimport.Close();

                    // Rows.Find needs a primary key. Setting this composite key throws if two
                    // fetched rows share the same pair of values, or if either column holds a
                    // null.
                    try
                    {
                        //for improving fetching efficiency
                        loDatatable.PrimaryKey = new DataColumn[] { loDatatable.Columns["c_client_splnl"], loDatatable.Columns["c_splnl_client"] };
                    }
                    catch (System.Exception lc_Exception)
                    {
                        int liLine = 0;
                        if (System.Text.RegularExpressions.Regex.IsMatch(lc_Exception.StackTrace, @"line (\d+)"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(lc_Exception.StackTrace, @"line (\d+)").Index > 0)
                                liLine = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(lc_Exception.StackTrace, @"line (\d+)").Groups[1].Value);
                        }

                        loLdcommon.gcErrormessage = "Error - Primary key duplicate. clientdetail.ftodnvar";

                        loLdcommon.WriteToErrorLog(Resources.Errdetails, lc_Exception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        if (loFiletocreate != null)
                            loFiletocreate.Close();
                        tcVarfile = null;
                        return null;
                    }

                    // Path.GetRandomFileName returns a name like abcdefgh.ijk, so the output
                    // becomes abcdefgh.ijk.csv under lcFilePath. Every call creates a new file,
                    // and this method never deletes one.
                    lcOutputfile = lcFilePath + "\\" + Path.GetRandomFileName() + ".csv";
                    loFiletocreate = new StreamWriter(lcOutputfile);
                    // The output keeps the input's header line unchanged.
                    loFiletocreate.WriteLine(lcHeader);

                    int liCount = 0;

                    // Rows are written in file order, one output line for each parsed row.
                    while (liCount <= loDatavar.Rows.Count - 1)
                    {
                        // The key values are passed in the same order as the PrimaryKey columns
                        // above.
                        DataRow foundRow = loDatatable.Rows.Find(new object[] { loDatavar.Rows[liCount]["c_client_splnl"], loDatavar.Rows[liCount]["c_splnl_client"] });

                        double dblCurrReceiveHold = 0;
                        if (foundRow != null)
                        {
                            // For a match, the larger of the database n_int_percentage and the
                            // file percentage is kept. For example, database 40 and file 25 gives
                            // 40.
                            dblCurrReceiveHold = Convert.ToDouble(foundRow["n_int_percentage"]) > Convert.ToDouble(loDatavar.Rows[liCount]["n_var_percentage"]) ?
                                Convert.ToDouble(foundRow["n_int_percentage"]) : Convert.ToDouble(loDatavar.Rows[liCount]["n_var_percentage"]);
                        }
                        else
                        {
                            // A row with no matching client falls back to 100, the cap value.
                            dblCurrReceiveHold = 100;
                        }

                        // With tnAddVartocurrent 1, tnAddpercentage is added to the file
                        // percentage: 25 + 10 = 35. With 0, the next step replaces the result. Any
                        // other value keeps the file percentage unchanged.
                        double dblVardetail = Convert.ToDouble(loDatavar.Rows[liCount]["n_var_percentage"]) +
                            (tnAddVartocurrent == 1 ? tnAddpercentage : 0);

                        if (tnAddVartocurrent == 0)
                            dblVardetail = dblCurrReceiveHold;

                        // Results are capped at 100: 95 + 10 gives 100. There is no lower bound,
                        // but tnAddpercentage is never negative, so only a negative file value can
                        // go below zero.
                        dblVardetail = dblVardetail > 100.00 ? 100.00 : dblVardetail;

                        // The ten fields are written in input order. Numeric fields are
                        // re-formatted through double in the current culture, so 10.50 is written
                        // as 10.5.
                        loFiletocreate.WriteLine(
                            Convert.ToString(loDatavar.Rows[liCount]["c_client_splnl"]) + "," +
                            Convert.ToString(loDatavar.Rows[liCount]["c_splnl_client"]) + "," +
                            Convert.ToString(loDatavar.Rows[liCount]["c_firmcode"]) + "," +
                            Convert.ToString(loDatavar.Rows[liCount]["c_client_code"]) + "," +
                            Convert.ToString(Convert.ToDouble(loDatavar.Rows[liCount]["fd_date"])).Trim() + "," +
                            Convert.ToString(Convert.ToDouble(loDatavar.Rows[liCount]["ft_time"])).Trim() + "," +
                            Convert.ToString(Convert.ToDouble(loDatavar.Rows[liCount]["fn_vat"])).Trim() + "," +
                            Convert.ToString(Convert.ToDouble(loDatavar.Rows[liCount]["fn_surchg"])).Trim() + "," +
                            Convert.ToString(Convert.ToDouble(loDatavar.Rows[liCount]["fn_cess"])).Trim() + "," +
                            Convert.ToString(dblVardetail).Trim()
                       );
                        liDatacount = liDatacount + 1;
                        liCount = liCount + 1;
                    }

                    if (loFiletocreate != null)
                        loFiletocreate.Close();

                    // Records the run with the output path and operation joined by " |", the
                    // database row count, the written row count, and the file's size and last
                    // write time.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Resources.Ftodpostrunimported, String.Concat(lcOutputfile, " |", tcOperation), "", "", 0, liGetcount_Actual, liDatacount, new FileInfo(lcOutputfile).Length, System.IO.File.GetLastWriteTime(lcOutputfile), 0, 0);

                    // The output path goes back to the caller only after the file has been closed.
                    tcVarfile = lcOutputfile;

                    loDatavar?.Dispose();
                    loDatavar = null;
                }
                else
                {
                    // Unlike the other branch, there is no latest-date filter here. DISTINCT
                    // collapses the repeats that several variation dates would otherwise produce
                    // for the same client.
                    lcSql = "SELECT DISTINCT stbl_clientdtl.c_client_splnl, stbl_clientdtl.c_splnl_client, stbl_clientdtl.n_int_percentage,";
                    lcSql += " sfrx_var.c_firmcode, trsmexp_var.c_client_code";
                    lcSql += " FROM (select *";
                    lcSql += " from sfrx_firm@bofrmx_link";
                    lcSql += " where sfrx_firm.c_firmnumb = :firmnumber )sfrx_var";
                    lcSql += " LEFT OUTER JOIN trsmexp_var@bofrmx_link ON (sfrx_var.c_firmcode = trsmexp_var@bofrmx_link.c_firmcode)";

                    lcSql +=   " INNER JOIN stbl_clientdtl@bofrmx_link  ON (trsmexp_var@bofrmx_link.c_client_code = stbl_clientdtl@bofrmx_link.c_client_code"; 
                    lcSql +=                  " AND stbl_clientdtl@bofrmx_link.n_code = 999)";

                    OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                    loCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                    loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                    loLdcommon.moDataadapter.Fill(loDatatable);

                    if (loDatatable.Rows.Count == 0)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        loLdcommon.gcErrormessage = Resources.Nodatafound;
                        tcVarfile = null;
                        loDatatable = null;
                        return null;
                    }

                    DataTable loDatavar = new DataTable();

                    //Get columns details
                    lcSql = "SELECT CAST(NULL AS VARCHAR2(5)) AS c_zone_code, CAST(NULL AS VARCHAR2(6)) AS c_splnl_client,";
                    lcSql += " CAST(NULL AS VARCHAR2(12)) AS c_branch, CAST(NULL AS VARCHAR2(12)) AS c_client_code,";
                    lcSql += " CAST(NULL AS VARCHAR2(7)) AS n_var_percentage, CAST(NULL AS VARCHAR2(7)) AS fn_vat,";
                    lcSql += " CAST(NULL AS VARCHAR2(8)) AS fn_surchg, CAST(NULL AS VARCHAR2(8)) AS fn_cess,";
                    lcSql += " CAST(NULL AS VARCHAR2(7)) AS c_filler1, CAST(NULL AS VARCHAR2(7)) AS n_cur_percentage,";
                    lcSql += " CAST(NULL AS VARCHAR2(7)) AS c_filler2, CAST(NULL AS VARCHAR2(7)) AS c_filler3";
                    // Selecting from dual with WHERE 1 = 0 gives the twelve column definitions and
                    // no rows.
                    lcSql += " FROM dual WHERE 1 = 0";

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatavar);

                    int liGetcount_Actual = loDatatable.Rows.Count;
                    int liDatacount = 0;

                    // This format has no header, so every line is parsed as data.
                    loFiletoimport = File.OpenText(lcFiletocheck);

                    string lcLine;
                    DataRow loDatarow;

                    while (loFiletoimport.Peek() != -1)
                    {
                        // Each line must be at least 93 characters long. A shorter or empty line
                        // makes Substring throw, and the outer catch returns null.
                        lcLine = loFiletoimport.ReadLine();
                        loDatarow = loDatavar.NewRow();
                        // The fields are sliced at fixed offsets and stored untrimmed, with their
                        // padding kept.
                        loDatarow["c_zone_code"] = lcLine.Substring(0, 5);
                        loDatarow["c_splnl_client"] = lcLine.Substring(5, 6);
                        loDatarow["c_branch"] = lcLine.Substring(11, 12);
                        loDatarow["c_client_code"] = lcLine.Substring(23, 12);
                        loDatarow["n_var_percentage"] = lcLine.Substring(35, 7);
                        loDatarow["fn_vat"] = lcLine.Substring(42, 7);
                        loDatarow["fn_surchg"] = lcLine.Substring(49, 8);
                        loDatarow["fn_cess"] = lcLine.Substring(57, 8);
                        loDatarow["c_filler1"] = lcLine.Substring(65, 7);
                        loDatarow["n_cur_percentage"] = lcLine.Substring(72, 7);
                        loDatarow["c_filler2"] = lcLine.Substring(79, 7);
                        loDatarow["c_filler3"] = lcLine.Substring(86, 7);
                        loDatavar.Rows.Add(loDatarow);
                    }
                    // The reader is closed and released before the output file is created.
                    loFiletoimport.Close();
                    loFiletoimport?.Dispose();
                    loFiletoimport = null;

                    // The key here is only c_splnl_client, so setting it throws if two fetched
                    // rows share that value, even when DISTINCT kept them apart on other columns.
                    try
                    {
                        //for improving fetching efficiency
                        loDatatable.PrimaryKey = new DataColumn[] { loDatatable.Columns["c_splnl_client"] };
                    }
                    catch (System.Exception lc_Exception)
                    {
                        int liLine = 0;
                        if (System.Text.RegularExpressions.Regex.IsMatch(lc_Exception.StackTrace, @"line (\d+)"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(lc_Exception.StackTrace, @"line (\d+)").Index > 0)
                                liLine = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(lc_Exception.StackTrace, @"line (\d+)").Groups[1].Value);
                        }

                        loLdcommon.gcErrormessage = "Error - Primary key duplicate. clientdetail.ftodnvar";

                        loLdcommon.WriteToErrorLog(Resources.Errdetails, lc_Exception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        if (loFiletocreate != null)
                            loFiletocreate.Close();
                        loFiletocreate?.Dispose();
                        loFiletocreate = null;
                        tcVarfile = null;
                        loDatatable = null;
                        loDatavar = null;
                        return null;
                    }

                    // The output gets a .csv extension, but its lines are fixed-width and there is
                    // no header.
                    lcOutputfile = lcFilePath + "\\" + Path.GetRandomFileName() + ".csv";
                    loFiletocreate = new StreamWriter(lcOutputfile);

                    int liCount = 0;

                    while (liCount <= loDatavar.Rows.Count - 1)
                    {
                        // The lookup uses the raw six-character slice, padding included, so it
                        // must match the database value exactly.
                        DataRow foundRow = loDatatable.Rows.Find(new object[] { loDatavar.Rows[liCount]["c_splnl_client"] });

                        double dblCurrReceiveHold = 0;
                        if (foundRow != null)
                        {
                            // The file percentages are in hundredths. The sum of the two file
                            // percentages, divided by 100, is compared with the database
                            // percentage. For example, 1500 + 500 = 2000 gives 20, which is larger
                            // than 15, so 2000 is kept. With a database value of 25 the result is
                            // 2500.
                            dblCurrReceiveHold = (Convert.ToDouble(loDatavar.Rows[liCount]["n_var_percentage"]) + Convert.ToDouble(loDatavar.Rows[liCount]["n_cur_percentage"])) / 100 > Convert.ToDouble(foundRow["n_int_percentage"]) ?
                                Convert.ToDouble(loDatavar.Rows[liCount]["n_var_percentage"]) + Convert.ToDouble(loDatavar.Rows[liCount]["n_cur_percentage"]) : Convert.ToDouble(foundRow["n_int_percentage"]) * 100;
                        }
                        else
                        {
                            // 10000 is 100 percent on the hundredths scale, so unmatched rows get
                            // the cap value.
                            dblCurrReceiveHold = 10000;
                        }

                        // tnAddpercentage is scaled to hundredths: 10 becomes 1000, so 1500 + 1000
                        // = 2500.
                        double dblVardetail = Convert.ToDouble(loDatavar.Rows[liCount]["n_var_percentage"]) +
                            (tnAddVartocurrent == 1 ? tnAddpercentage * 100 : 0);

                        if (tnAddVartocurrent == 0)
                            dblVardetail = dblCurrReceiveHold;

                        // The cap is 10000, which is 100 percent in hundredths.
                        dblVardetail = dblVardetail > 10000.00 ? 10000.00 : dblVardetail;

                        // Zone and client are trimmed and re-padded to 5 and 6 characters. Branch
                        // and client code are copied with their original padding.
                        lcVardetail = Convert.ToString(loDatavar.Rows[liCount]["c_zone_code"]).Trim().PadLeft(5, '0');
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["c_splnl_client"]).Trim().PadRight(6, ' ');
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["c_branch"]);
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["c_client_code"]);
                        // The new percentage is zero-padded to seven characters: 2500 becomes
                        // 0002500. A fractional value such as 2512.5 becomes 02512.5.
                        lcVardetail += Convert.ToString(dblVardetail).Trim().PadLeft(7, '0');
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["fn_vat"]);
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["fn_surchg"]);
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["fn_cess"]);
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["c_filler1"]);
                        // The original current-percentage field is kept, zero-padded, only when
                        // tnAddVartocurrent is 1. Otherwise it is written as 0000000.
                        lcVardetail += tnAddVartocurrent == 1 ? Convert.ToString(loDatavar.Rows[liCount]["n_cur_percentage"]).Trim().PadLeft(7, '0') : "0".PadLeft(7, '0');
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["c_filler2"]);
                        lcVardetail += Convert.ToString(loDatavar.Rows[liCount]["c_filler3"]);

                        // When every field keeps its width, each output line has the same
                        // 93-character layout as the input.
                        loFiletocreate.WriteLine(lcVardetail);
                        liDatacount = liDatacount + 1;
                        liCount = liCount + 1;
                    }

                    if (loFiletocreate != null)
                        loFiletocreate.Close();

                    tcVarfile = lcOutputfile;

                    loDatavar?.Dispose();
                    loDatavar = null;

                    // Records the same run statistics as the comma-separated branch.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Resources.Ftodpostrunimported, String.Concat(lcOutputfile, " |", tcOperation), "", "", 0, liGetcount_Actual, liDatacount, new FileInfo(lcOutputfile).Length, System.IO.File.GetLastWriteTime(lcOutputfile), 0, 0);
                }

                // On success gcErrormessage carries an informational count of the fetched database
                // rows, not the number of lines written.
                loLdcommon.gcErrormessage = "Total number of records processed for export - " + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                loFiletocreate?.Dispose();
                loFiletocreate = null;
                lcSql = null;
                // The returned table is the fetched client data, with the primary key from its
                // branch still set.
                return loDatatable;
            }
            catch (System.Exception lc_Exception)
            {
                int liLine = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(lc_Exception.StackTrace, @"line (\d+)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(lc_Exception.StackTrace, @"line (\d+)").Index > 0)
                        liLine = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(lc_Exception.StackTrace, @"line (\d+)").Groups[1].Value);
                }

                // The line number is taken from the first "line N" text in the stack trace. It
                // stays 0 when the trace has no such text.
                loLdcommon.gcErrormessage = "Error - " + lc_Exception.Message + Environment.NewLine + "Proc Name - " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number - " + liLine.ToString();

                loLdcommon.WriteToErrorLog(Resources.Errdetails, lc_Exception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Closing here flushes whatever part of the output file was already written. The
                // out parameter is still set to null.
                if (loFiletocreate != null)
                    loFiletocreate.Close();
                tcVarfile = null;
                return null;
            }
            finally
            {
                // Runs after every return and after the catch blocks. It nulls gcConn, so the
                // caller must assign and open a new connection before the next call reads
                // gcConn.State.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
