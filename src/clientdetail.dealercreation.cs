/*
 * Exports company messages stamped with one transaction date into pipe-delimited text files, one
 * file per distinct SOURCE_UNIQUEID, and records each file's statistics through the shared
 * Ldcommon object. The method checks the connection and process bitness, resolves the export
 * folder, then runs one Oracle query whose rows arrive ordered so that rows sharing a key sit
 * together. Rows are then streamed to disk, and a new file is opened whenever the key changes. On
 * every exit, the finally block disposes and clears the adapter and connection held on loLdcommon,
 * so that object needs a new connection before it is used again.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace Veldevio
{
    public partial class clientdetail: BllDisposable
    {
        /// <summary>
        /// Returns the query result on success, or null when there is nothing to export or an error
        /// occurs; gcErrormessage carries the outcome text. tblFilename lists each created file
        /// with ExportFlag 0, and is null on every failure path.
        /// </summary>
        public DataTable dealercreation(DateTime tdTransactiondate, string tcFilepath, string tcFilename, Ldcommon.ldclasslibrary loLdcommon, out DataTable tblFilename, string tcFirmfilter, int tnSurvFlag, int tnSurvOnoff)
        {
            // Declared outside the try so the catch block can close a half-written file.
            StreamWriter swfileopen = null;
            tblFilename = new DataTable();
            // Kept in scope so the error log can include whatever SQL text was built before a
            // failure.
            string lcsqlcmd = string.Empty;
            string lcfilepath;
            DataTable lodatatable;
            long lnexportcount, lnrowcount;
            string lcfilename;
            DataRow ldRow;
            try
            {
                // Returns before any work; the finally block still disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "The connection to the database is closed exiting from client file export.";
                    tblFilename = null;
                    return null;
                }
                #region 64bit Operating System
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "This is 64-bit OS and the program must run as a 64-bit process, exiting from client file export.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return null;

                }
                #endregion
                // An empty or blank path falls back to the user temp folder; a null path throws
                // here and is handled by the catch block.
                if (tcFilepath.Trim() == "")
                {
                    lcfilepath = Path.GetTempPath();
                }
                else
                {
                    lcfilepath = tcFilepath.Trim();
                }

                if (!Directory.Exists(lcfilepath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcfilepath);
                    }
                    catch (Exception sectionException)
                    {
                        loLdcommon.gcErrormessage =
                            "The Export path is not accessible, try using a different path, " + lcfilepath +
                            " is not accessible, exiting from client file export.";
                        loLdcommon.WriteToErrorLog("Directory.CreateDirectory", sectionException.StackTrace,
                            loLdcommon.gcErrormessage, "", "", lcsqlcmd);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tblFilename = null;
                        return null;
                    }
                }

                // Columns are added only after every early exit, so the caller gets these columns
                // only once the export is really under way.
                tblFilename.Columns.Add("FileName", typeof(string));
                tblFilename.Columns.Add("ExportFlag", typeof(int));

                // With no filter, frm_comp rows are matched against the bound firm number.
                // Otherwise every "FIRMNO" is stripped from the filter and the remainder is
                // appended to FIRMNO, e.g. "FIRMNO IN ('01','02')" becomes "FIRMNO IN ('01','02')
                // ".
                string lcFilter = string.IsNullOrEmpty(tcFirmfilter)
                    ? "FIRMNO = :firmno"
                    : "FIRMNO" + tcFirmfilter.Replace("FIRMNO", string.Empty) + " ";
                lcsqlcmd = string.Empty;
                lcsqlcmd +=
                    "SELECT";
                // Key is 'S', then ASSOCIATEID, then msgc_ID+20 left-padded with zeros to five
                // characters, e.g. ASSOCIATEID 123 and msgc_ID 20 give 'S12300040'. Oracle LPAD
                // also cuts longer values to five characters.
                lcsqlcmd +=
                    " 'S' || ASSOCIATEID || '' || LPAD(TO_CHAR(msgc_ID+20), 5, 0) || ''           SOURCE_UNIQUEID, ";
                // Same expression as SOURCE_UNIQUEID; this alias is the one the ORDER BY uses.
                lcsqlcmd +=
                    " 'S' || ASSOCIATEID || '' || LPAD(TO_CHAR(msgc_ID+20), 5, 0) || ''           UNIQUE_ID, ";
                lcsqlcmd += "'COM_MESSAGES'           TABLENAME, ";
                lcsqlcmd += "ASSOCIATEID            CIF_NUMBER, ";
                lcsqlcmd += "' '           TYPE, ";
                lcsqlcmd += "'CLIENT'           CLIENT, ";
                lcsqlcmd += "COM_MESSAGE            TEXT1, ";
                lcsqlcmd += "PROC_META            TEXT2, ";
                lcsqlcmd += "ATTACH_META            TEXT3, ";
                lcsqlcmd += "PROCESSED           TEXT4, ";
                lcsqlcmd += "' '           TEXT5, ";
                lcsqlcmd += "' '           TEXT6, ";
                lcsqlcmd += "' '           TEXT7, ";
                lcsqlcmd += "' '           TEXT8, ";
                lcsqlcmd += "' '           TEXT9, ";
                lcsqlcmd += "'EC9120008'            TEXT10, ";
                lcsqlcmd += "DOC           TEXT11, ";
                lcsqlcmd += "' '           TEXT12, ";
                lcsqlcmd += "' '           TEXT13, ";
                lcsqlcmd += "' '           TEXT14, ";
                lcsqlcmd += "' '           TEXT15, ";
                // The integer arguments are placed into the SQL as quoted text literals, here and
                // again in the inner query.
                lcsqlcmd = lcsqlcmd + "'" + tnSurvFlag.ToString() + "'           SURV_FLAG, ";
                lcsqlcmd = lcsqlcmd + "'" + tnSurvOnoff.ToString() + "'           SURV_ONOFF, ";
                lcsqlcmd += "' '           TEXT16, ";
                lcsqlcmd += "'ZZZ'           TEXT17, ";
                lcsqlcmd += "' '           TEXT18, ";
                lcsqlcmd += "' '           TEXT19, ";
                lcsqlcmd += "' '           TEXT20, ";
                // Blank ' ' columns become empty fields, because every column after the first is
                // trimmed when written.
                lcsqlcmd += "NULL           DATE1, ";
                lcsqlcmd += "' '           DATE2, ";
                lcsqlcmd += "' '           DATE3, ";
                lcsqlcmd += "' '           DATE4, ";
                lcsqlcmd += "' '           DATE5, ";
                // Concatenates four columns behind a space; the leading space disappears when the
                // value is trimmed on output.
                lcsqlcmd += "' ' || logo_id || num_id || seq_id || priority           NUMBER1, ";
                lcsqlcmd += "' '           NUMBER2, ";
                lcsqlcmd += "' '           NUMBER3, ";
                lcsqlcmd += "' '           NUMBER4, ";
                lcsqlcmd += "' '           NUMBER5, ";
                // The output FIRMNO is the bound gcFirmnumber, not the row's own firm, which the
                // inner query exposes as FRM_FIRMNO.
                lcsqlcmd += ":firmno";
                lcsqlcmd += "           FIRMNO";
                // Joins messages to frm_comp on ASSOCIATEID and skips companies without an
                // ASSOCIATEID.
                lcsqlcmd += " FROM (SELECT com_messages.*, ";
                lcsqlcmd = lcsqlcmd + " '" + tnSurvFlag.ToString() + "'           SURV_FLAG, ";
                lcsqlcmd = lcsqlcmd + " '" + tnSurvOnoff.ToString() + "'           SURV_ONOFF, ";
                lcsqlcmd += "frm_comp.FIRMNO FRM_FIRMNO FROM com_messages, frm_comp";
                lcsqlcmd +=
                    " WHERE (frm_comp.ASSOCIATEID IS NOT NULL)";
                lcsqlcmd = lcsqlcmd + " AND (FRM_COMP." + lcFilter + ")";
                // With MSGC_ID at least 20, the padded number in the key starts at 40.
                lcsqlcmd +=
                    " AND COM_MESSAGES.MSGC_ID >= 20 AND com_messages.ASSOCIATEID = frm_comp.ASSOCIATEID ";
                // Only messages whose COM_ESAPPEXPORT equals the given timestamp to the second are
                // selected.
                lcsqlcmd = lcsqlcmd + " AND COM_ESAPPEXPORT = TO_DATE('" + tdTransactiondate.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')";
                lcsqlcmd += ")";
                // TABLENAME and TEXT15 are constants, so the rows are in effect ordered by
                // UNIQUE_ID. This keeps equal keys adjacent, so each file is opened once.
                lcsqlcmd += " ORDER BY tablename, ";
                lcsqlcmd += "TEXT15, ";
                lcsqlcmd += "UNIQUE_ID";
                // The adapter is stored on loLdcommon, and the finally block disposes it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsqlcmd, loLdcommon.gcConn);
                // Binding by name lets the single firmno parameter fill every :firmno placeholder.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmno", loLdcommon.gcFirmnumber);
                lodatatable = new DataTable();

                loLdcommon.moDataadapter.Fill(lodatatable);
                if (lodatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    loLdcommon.gcErrormessage = "Nothing to export, exiting from client file export.";
                    tblFilename = null;
                    lodatatable?.Dispose();
                    tblFilename?.Dispose();
                    lodatatable = null;
                    tblFilename = null;
                    return null;
                }
                lnrowcount = lodatatable.Rows.Count;
                lnexportcount = 0;
                // lcPrefix holds the current file's key untrimmed; it is trimmed only when it goes
                // into the file name.
                var lcPrefix = Convert.ToString(lodatatable.Rows[0]["SOURCE_UNIQUEID"]);
                // The file name is folder, backslash, key, underscore, then tcFilename, e.g.
                // C:\exp\S12300040_msgs.txt. An existing file with that name is overwritten.
                lcfilename = lcfilepath + "\\" + Convert.ToString(lodatatable.Rows[0]["SOURCE_UNIQUEID"]).Trim() + "_" + tcFilename;
                swfileopen = new StreamWriter(lcfilename);
                ldRow = tblFilename.NewRow();
                ldRow["FileName"] = lcfilename;
                ldRow["ExportFlag"] = 0;
                tblFilename.Rows.Add(ldRow);
                for (var lni = 0; lni <= (lodatatable.Rows.Count - 1); lni++)
                {
                    // When the key changes, the finished file is closed before its size and write
                    // time are read for the statistics call. The call gets the total query row
                    // count plus this file's own row count, and the counter then resets for the
                    // next file.
                    if (lcPrefix != Convert.ToString(lodatatable.Rows[lni]["SOURCE_UNIQUEID"]))
                    {
                        if (swfileopen != null)
                            swfileopen.Close();
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "Client", lcfilename, string.Empty, string.Empty, 0, lnrowcount, lnexportcount, new FileInfo(lcfilename).Length, File.GetLastWriteTime(lcfilename), 0, 0);
                        lnexportcount = 0;
                        lcPrefix = Convert.ToString(lodatatable.Rows[lni]["SOURCE_UNIQUEID"]);
                        lcfilename = lcfilepath + "\\" + Convert.ToString(lodatatable.Rows[lni]["SOURCE_UNIQUEID"]).Trim() + "_" + tcFilename;
                        swfileopen = new StreamWriter(lcfilename);
                        ldRow = tblFilename.NewRow();
                        ldRow["FileName"] = lcfilename;
                        ldRow["ExportFlag"] = 0;
                        tblFilename.Rows.Add(ldRow);
                    }
                    // The first column is written untrimmed, the rest trimmed, all joined by '|'
                    // with a trailing '|'. Database nulls become empty fields.
                    var lcline = Convert.ToString(lodatatable.Rows[lni][0]);
                    for (var lncol = 1; lncol < lodatatable.Columns.Count; lncol++)
                        lcline += "|" + Convert.ToString(lodatatable.Rows[lni][lncol]).Trim();
                    swfileopen.WriteLine(lcline + "|");
                    lnexportcount++;

                    }
                // Closes the last file so its length is final before the statistics call below.
                if (swfileopen != null) 
                    swfileopen.Close();
                swfileopen?.Dispose();
                swfileopen = null;

                ldRow = null;
                lcsqlcmd = null;
                // Statistics for the last file, which the loop never reaches.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "Client", lcfilename, string.Empty, string.Empty, 0, lnrowcount, lnexportcount, new FileInfo(lcfilename).Length, File.GetLastWriteTime(lcfilename), 0, 0);
                // Reports the total rows across all files, not the number of files.
                loLdcommon.gcErrormessage = "Exported records: " + lodatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return lodatatable;
            }
            catch (Exception sectionException)
            {
                // Section is the number after the first "line " in the stack trace, or 0 when
                // there is none or the match starts at index 0.
                var currentSection = 0;
                if (Regex.IsMatch(sectionException.StackTrace, @"line \d+"))
                {
                    if (Regex.Match(sectionException.StackTrace, @"line \d+").Index > 0)
                    {
                        currentSection = Convert.ToInt32(Regex.Match(sectionException.StackTrace, @"line (\d+)").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "An error occurred during the execution. The error description is " + sectionException.Message + Environment.NewLine + "Class: [clientdetail] Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Section: " + currentSection.ToString();
                loLdcommon.WriteToErrorLog("clientdetail.dealercreation", sectionException.StackTrace,
                    loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcsqlcmd);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Files already written stay on disk, but the caller receives no file list.
                if (swfileopen != null) 
                    swfileopen.Close();
                swfileopen?.Dispose();
                swfileopen = null;
                tblFilename = null;
                return null;
            }
            finally
            {
                // Runs after every return above, so both the adapter and the connection are always
                // disposed and cleared.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
