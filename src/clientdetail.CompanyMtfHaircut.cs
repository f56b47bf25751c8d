/*
 * Exports company MTF haircut data as two text files of SQL INSERT statements, a master file and a
 * detail file. The single method checks that the shared connection on the passed ldclasslibrary
 * object is open and that the process is 64-bit, then picks an output folder. It runs one of two
 * Oracle queries, chosen by the exchange operation, and writes one line per row to each file only
 * for GETPAYOUT. It records statistics for both files, returns the queried table with both file
 * paths as out parameters, and reports status through gcErrormessage. On every return the finally
 * block disposes the shared data adapter and connection and sets both to null, so the caller must
 * supply a new connection before calling again.
 */
namespace Veldevio
{
    using BLL;
    using Oracle.ManagedDataAccess.Client;
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public partial class clientdetail : BllDisposable
    {
        /// <summary>
        /// Returns null with both out paths null on any failure; on success returns the filled
        /// table and sets gcErrormessage to the row count.
        /// </summary>
        public DataTable CompanyMtfHaircut(string tcFilepath, Ldcommon.ldclasslibrary loLdcommon, string tcExchangeOperation, out string tcProductfile, string tcVersionnumber, DateTime tdTransactiondate, out string tcSecondProductfile)
        {
            // The writers are declared outside the try so the catch block can close them after a
            // partial write.
            StreamWriter writer = null;
            StreamWriter writer2 = null;
            string lcSql = string.Empty;
            try
            {
                // This early return still passes through finally, so even here gcConn is disposed
                // and left null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Error establishing SQL database connection. Please login again.";
                    tcProductfile = null;
                    tcSecondProductfile = null;
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is rejected; a 32-bit OS passes this check.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Error loading 32-bit components in 64-bit process. Please run the application as 64-bit process in properties.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        tcSecondProductfile = null;
                        return null;
                    }
                }
                // A blank or whitespace path falls back to the temp folder. File names are
                // appended by plain concatenation, so a supplied folder must end with a separator:
                // "C:\exp\" gives "C:\exp\MstMTFCompanyMTFHaircut.xml", but "C:\exp" gives
                // "C:\expMstMTFCompanyMTFHaircut.xml".
                string path = (tcFilepath.Trim() == "") ? Path.GetTempPath() : tcFilepath.Trim();
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception exception)
                    {
                        string lnError = string.Empty;
                        if (Regex.IsMatch(exception.StackTrace, "line \\d+"))
                        {
                            Match match = Regex.Match(exception.StackTrace, "line \\d+");
                            if (match.Index > 0)
                            {
                                lnError = Convert.ToString(exception.StackTrace.Substring(exception.StackTrace.IndexOf("line", 0) + 6));
                            }
                        }
                        // The log call passes the still empty lcSql, since no query has been built
                        // yet.
                        loLdcommon.gcErrormessage = "Error in creating Directory" + path + ", Error=";
                        loLdcommon.WriteToErrorLog("Error", exception.StackTrace, loLdcommon.gcErrormessage, "", ",", lcSql);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        tcSecondProductfile = null;
                        return null;
                    }
                }
                string destFileName = string.Empty;
                string detailFileName = string.Empty;
                // GETPAYOUT adds the "Doc" prefix; the comparison is case-sensitive after
                // trimming, so "getpayout" takes the plain names and the other query.
                destFileName = (tcExchangeOperation.Trim() == "GETPAYOUT") ? (path + @"DocMstMTFCompanyMTFHaircut.xml") : (path + @"MstMTFCompanyMTFHaircut.xml");
                detailFileName = (tcExchangeOperation.Trim() == "GETPAYOUT") ? (path + @"DocMstMTFCompanyMTFHaircutDetail.xml") : (path + @"MstMTFCompanyMTFHaircutDetail.xml");
                DataTable dataTable = new DataTable();
                if (tcExchangeOperation.Trim() == "GETPAYOUT")
                {
                    // The GETPAYOUT query builds its codes by joining literal prefixes to
                    // FN_ADD_LEADING_CHAR results and the interest code.
                    lcSql = "Select Mtfinterestcode_PK,";
                    lcSql = lcSql + "'INS' || FN_ADD_LEADING_CHAR(:firmnumber,'0',3)||MTFINTERESTCODE_PK AS CPCODE,";
                    // DBMS_RANDOM.VALUE lies in [0,1), so the key suffix comes from a value up to
                    // 999999 and changes on every run; nothing here makes it unique.
                    lcSql = lcSql + "'D' || 'S' || 'E' || FN_TO_REAL_ZERO(ROUND(DBMS_RANDOM.VALUE,6)*1000000,6) AS REQUESTKEY,";
                    lcSql = lcSql + "'I' || FN_ADD_LEADING_CHAR(MTFINTERESTCODE_PK,'0',3) || FN_ADD_LEADING_CHAR(:firmnumber,'0',3) as INSCODE,";
                    lcSql = lcSql + "MTFINTERESTCODE_PK as CUSTOMERCODE,";
                    lcSql = lcSql + "Mtfinterestname as customername,";
                    lcSql = lcSql + "'CP' as cpccode,";
                    lcSql = lcSql + ":firmnumber as cpfirmnumber,";
                    lcSql = lcSql + "1 as haircutbatch,";
                    lcSql = lcSql + "Cbldttrandate as haircutdate,";
                    lcSql = lcSql + ":firmnumber as insblcustofirm,";
                    lcSql = lcSql + ":firmnumber as insblcustacfirm,";
                    lcSql = lcSql + "Cbldttrandate as digeneratedate,";
                    lcSql = lcSql + "'1' as haircutversion";
                    // The join has no key linking the tables, so each mtfinterest row is repeated
                    // for every controlbl row meeting the date condition.
                    lcSql = lcSql + " from mtfinterest inner join controlbl on cbldttrandate>'15-DEC-14'";
                }
                else
                {
                    // Other operations read only CONTROLBL, giving one row per CONTROLBL row;
                    // these rows are returned and counted but never written to the files.
                    lcSql = "Select 'BRANEFEN' AS DOCSENDER,'CP' || FN_ADD_LEADING_CHAR(:firmnumber,'0',3) AS CPCODE,";
                    lcSql = lcSql + "'INS' || FN_ADD_LEADING_CHAR(:firmnumber,'0',3) AS INSCODE,";
                    lcSql = lcSql + "'D' || 'S' || 'E' || FN_TO_REAL_ZERO(ROUND(DBMS_RANDOM.VALUE,6)*1000000,6) AS REQUESTKEY,";
                    lcSql = lcSql + ":firmnumber AS CPFIRMNUMBER,'I' ||";
                    lcSql = lcSql + "FN_ADD_LEADING_CHAR(:firmnumber,'0',3) AS INSBLCUSTOFIRM,";
                    lcSql = lcSql + ":firmnumber AS INSBLCUSTACFIRM,";
                    lcSql = lcSql + "Cbldttrandate as DIGENERATEDATE,1 AS haircutbatch,";
                    lcSql = lcSql + "Cbldttrandate as HAIRCUTDATE,1 haircutversion,";
                    lcSql = lcSql + "'N' as Staypositioncutoff ";
                    lcSql = lcSql + " FROM CONTROLBL";
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Binding by name lets the single firmnumber parameter fill every :firmnumber
                // placeholder; positional binding would need one parameter per occurrence.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                loLdcommon.moDataadapter.Fill(dataTable);
                // Both files are created or overwritten for every operation, so a non-GETPAYOUT
                // call leaves two empty files.
                writer = new StreamWriter(destFileName);
                writer2 = new StreamWriter(detailFileName);
                int rowcount = dataTable.Rows.Count;
                long numberofrowsexported = 0L;
                for (int i = 0; i <= (dataTable.Rows.Count - 1); i++)
                {
                    if (tcExchangeOperation.Trim() == "GETPAYOUT")
                    {
                        // Only CUSTOMERNAME has single quotes doubled, so O'Neil becomes O''Neil;
                        // the code values are trimmed and inserted as they are.
                        writer.WriteLine("INSERT INTO MTFCOMPANYMTFHAIRCUT (MTFINTERESTCODE_FK,SECURITITYCODE,INSBLCODERR,INSBLBARCODE,INSBLCUSTCODE,INSBLLSTNAME,INSBLIDNumber,INSBLNRIC,INSBLPassportno,StayPositionCutOff) VALUES ('" + Convert.ToString(dataTable.Rows[i]["CPCODE"]).Trim() + "','" + Convert.ToString(dataTable.Rows[i]["INSCODE"]).Trim() + "','" + Convert.ToString(dataTable.Rows[i]["CUSTOMERCODE"]).Trim() + "','" + Convert.ToString(dataTable.Rows[i]["CUSTOMERNAME"]).Replace("'", "''") + @"','000000000000','','','','','N');");
                    }
                    if (tcExchangeOperation.Trim() == "GETPAYOUT")
                    {
                        // The detail line repeats the first ten master values and appends an empty
                        // name, a zero rate and an empty type.
                        writer2.WriteLine("INSERT INTO MTFCOMPANYMTFHAIRCUTDETAIL (MTFINTERESTCODE_FK,SECURITITYCODE,INSBLCODERR,INSBLBARCODE,INSBLCUSTCODE,INSBLLSTNAME,INSBLIDNumber,INSBLNRIC,INSBLPassportno,StayPositionCutOff,SecInstrName,SecQCMarkingRateBL,SecIsinSharelotType) VALUES ('" + Convert.ToString(dataTable.Rows[i]["CPCODE"]).Trim() + "','" + Convert.ToString(dataTable.Rows[i]["INSCODE"]).Trim() + "','" + Convert.ToString(dataTable.Rows[i]["CUSTOMERCODE"]).Trim() + "','" + Convert.ToString(dataTable.Rows[i]["CUSTOMERNAME"]).Replace("'", "''") + @"','000000000000','','','','','N','',0,'');");
                    }
                    // Every row is counted, even when nothing was written, so this always ends
                    // equal to rowcount.
                    numberofrowsexported++;
                }
                // Closing before the statistics calls flushes the buffers, so FileInfo.Length
                // reports the full written size.
                if (writer != null)
                {
                    writer.Close();
                }
                if (writer2 != null)
                {
                    writer2.Close();
                }
                // One statistics record is written per file, with the path and version number
                // joined by a comma.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "Export" + tcExchangeOperation.Trim(), destFileName.Trim() + "," + tcVersionnumber.Trim(), ",", ",", 0, rowcount, numberofrowsexported, new FileInfo(destFileName).Length, File.GetLastWriteTime(destFileName), 0, 0.0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "ExportCompanyHaircutDetail" + tcExchangeOperation.Trim(), detailFileName.Trim() + "," + tcVersionnumber.Trim(), ",", ",", 0, rowcount, numberofrowsexported, new FileInfo(detailFileName).Length, File.GetLastWriteTime(detailFileName), 0, 0.0);
                tcProductfile = destFileName;
                tcSecondProductfile = detailFileName;
                // The success message reuses the error field, so callers read gcErrormessage on
                // both paths.
                loLdcommon.gcErrormessage = "Number of Rows = " + dataTable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Dispose after Close does no further work; clearing the variables keeps the catch
                // block from touching closed writers.
                writer?.Dispose();
                writer2?.Dispose();
                writer = null;
                writer2 = null;
                return dataTable;
            }
            catch (Exception exception)
            {
                // Any exception from the query, the file writes or the statistics calls lands
                // here, as does a null tcFilepath or tcExchangeOperation whose Trim throws.
                int lnError = 0;
                if (Regex.IsMatch(exception.StackTrace, "line \\d+"))
                {
                    Match match = Regex.Match(exception.StackTrace, "line \\d+");
                    if (match.Index > 0)
                    {
                        // The line number is the number in the first "line N" of the stack trace.
                        // It stays 0 when no match is found.
                        lnError = Convert.ToInt32(match.Value.Substring(5));
                    }
                }
                loLdcommon.gcErrormessage = "Error = " + exception.Message + Environment.NewLine + "Sub Routine=" + MethodBase.GetCurrentMethod().Name + ",Error Line No :" + lnError.ToString();
                // The log records firm, user and the SQL text, which is still empty if the failure
                // came before the query was built.
                loLdcommon.WriteToErrorLog("Error", exception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (writer != null)
                {
                    writer.Close();
                }
                if (writer2 != null)
                {
                    writer2.Close();
                }
                writer?.Dispose();
                writer2?.Dispose();
                writer = null;
                writer2 = null;
                tcProductfile = null;
                tcSecondProductfile = null;
                return null;
            }
            finally
            {
                // These run after every return above, so the shared adapter and connection are
                // disposed and nulled whether the method succeeded or failed.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
