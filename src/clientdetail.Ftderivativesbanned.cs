/*
 * Imports a market file and a ban file of derivative contracts from one folder and writes two text
 * files. A market row is written when its instrument date is on or after a cut-off date, or when
 * its symbol appears in the ban file. The same rows go into both files, as U lines in the first
 * and D lines in the second. After each file is closed, a statistics record is saved for it. The
 * method returns the parsed market rows and passes both output paths back through out parameters.
 * Every exit, whether it succeeds, is refused or fails, disposes and clears the shared connection
 * and data adapter held by loLdcommon.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Text.RegularExpressions;
using BLL;


namespace Veldevio
{  public partial class clientdetail : BllDisposable
    {        
        
       /// <summary>
       /// Returns the market rows in a DataTable and sets tcBannedscrips and tcUnbannedscrips to
       /// the paths of the new files. On any refusal or error it returns null, sets both out paths
       /// to null, and leaves the reason in loLdcommon.gcErrormessage. loLdcommon.gcConn must be
       /// open on entry. The finally block disposes it and sets it to null, so the caller has to
       /// supply a fresh open connection before the next call.
       /// </summary>
       public DataTable Ftderivativesbanned(string tcFilepath, string tcMarketfile, string tcBannedfile, Ldcommon.ldclasslibrary loLdcommon, string tcOperation, out string tcBannedscrips, DateTime tdTransactiondate, out string tcUnbannedscrips)
        {
            // Starts as null so the dispose-and-null calls on early exits do nothing before a
            // writer exists.
            StreamWriter loFilewrite = null;
            string lcSql = string.Empty;
            string lcMarketpathfile, lcBannedpathfile, lcRequiredPath;
            DataTable dtEnquiry;
            StreamReader sr;
            double dParsed;
            // Counts the lines written to the current output file. It is reset before each file
            // and passed to the statistics record.
            var WriteCount = 0;
            string lcBannedscrips;
            DateTime dBannedPositionDate;
            string lcUnbannedscrips;
            DataTable dtbanseries;



            try
            {
                // The first guard leaves the connection as it is, because it is not open. The
                // later guards close it before returning.
                if (loLdcommon.gcConn.State!=ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(1);
                    tcUnbannedscrips = null;
                    tcBannedscrips = null;
                    return null;
                }
                // Refuses to run as a 32-bit process on a 64-bit operating system.
                if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tcUnbannedscrips = null;
                    tcBannedscrips = null;
                    return null;
                }
                // Only the "TXTFILE" operation is handled. Surrounding whitespace is ignored, but
                // case is not.
                if (tcOperation.Trim() != "TXTFILE")
                {
                    loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(449199);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tcUnbannedscrips = null;
                    tcBannedscrips = null;
                    return null;
                }
                // The input paths join the untrimmed tcFilepath and the file name with a
                // backslash. Only the output folder below uses the trimmed value.
                lcMarketpathfile = tcFilepath + @"\" + tcMarketfile;
                if (File.Exists(lcMarketpathfile) == false)
                {
                    loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(449268) + lcMarketpathfile + "." + " Procedure terminated.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tcUnbannedscrips = null;
                    tcBannedscrips = null;
                    return null;
                }
                lcBannedpathfile = tcFilepath + @"\" + tcBannedfile;
                if (File.Exists(lcBannedpathfile) == false)
                {
                    loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(449313) + lcBannedpathfile + "." + " Procedure terminated.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tcUnbannedscrips = null;
                    tcBannedscrips = null;
                    return null;
                }

                // Output files go to the trimmed input folder, or to the system temp folder when
                // tcFilepath is blank.
                if (tcFilepath.Trim() == "")
                {
                    lcRequiredPath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcRequiredPath = tcFilepath.Trim();
                }

                // Creates the output folder if needed. If creation fails, the method logs the
                // stack trace and the message, closes the connection and returns null.
                if (Directory.Exists(lcRequiredPath) == false)
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(lcRequiredPath);
                    }
                    catch (Exception loException)
                    {
                        if (Regex.IsMatch(loException.StackTrace, @"\d+$"))
                        {
                            Match match = Regex.Match(loException.StackTrace, @"\d+$");
                            if (match.Index > 0)
                            {
                                var lcLinetext = Convert.ToString(loException.StackTrace.Substring(loException.StackTrace.IndexOf("line", 0) + 6));
                            }
                        }

                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(27361) + lcRequiredPath + "." + " Procedure terminated.";
                        loLdcommon.WriteToErrorLog("clslocaladmin:btnShowProcess_Click", loException.StackTrace, loLdcommon.gcErrormessage, "", "", lcSql);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        return null;
                    }
                }

                dtEnquiry = new DataTable();

                lcSql = "SELECT CENTRALIZED_PROCESS ";
                lcSql = lcSql + ", SYMBOL ";
                lcSql = lcSql + ", INSTRUMENT ";
                lcSql = lcSql + ", CATEGORY ";
                lcSql = lcSql + ", STATUS ";
                lcSql = lcSql + ", UPPER_PRICE_BAND ";
                lcSql = lcSql + ", LOWER_PRICE_BAND ";
                lcSql = lcSql + ", VOLUME_FREEZE_QUANTITY ";
                lcSql = lcSql + ", BASE_PRICE ";
                lcSql = lcSql + ", INDEX_NAME ";
                lcSql = lcSql + ", INST_DATE1 ";
                lcSql = lcSql + ", INST_DATE2 ";
                lcSql = lcSql + ", POSITION_DATE ";
                lcSql = lcSql + ", PROSPECTURS_IND ";
                lcSql = lcSql + ", COMPANY_NAME ";
                lcSql = lcSql + "FROM SDC_SECURITIES ";
                lcSql = lcSql + "where INSTRUMENT_TYPE <> '13' AND 1 = 0 ";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // The query returns no rows: it only gives the table its column layout, so the
                // returned table holds only the rows from the market file.
                loLdcommon.moDataadapter.Fill(dtEnquiry);

                // The first line of the market file is read and discarded as a header. An empty
                // file gives an empty table and no error.
                sr = File.OpenText(lcMarketpathfile);
                sr.ReadLine();
                while (sr.Peek() != -1)
                {
                    string[] parts = sr.ReadLine().Split(',');
                    // Every data line must split into exactly 16 comma-separated fields. A line
                    // that fails this, a blank one included, stops the whole import. Commas inside
                    // a field are not handled as quoting, so they also change the count.
                    if (parts.Length != 16)
                    {
                        sr.Close();
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450119);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        // Disposes the table and the reader and nulls them along with the writer,
                        // so nothing stays open on this exit.
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    DataRow drToInsert = dtEnquiry.NewRow();
                    drToInsert["CENTRALIZED_PROCESS"] = parts[0];
                    drToInsert["SYMBOL"] = parts[1];

                    drToInsert["INSTRUMENT"] = Convert.ToString(parts[2]);
                    drToInsert["CATEGORY"] = parts[3];
                    drToInsert["STATUS"] = parts[4];
                    // Fields 5 through 13 must each parse as a double under the current culture.
                    // The row receives the original text, not dParsed. The first field that fails
                    // ends the import, with a message naming the value and the symbol.
                    if (double.TryParse(Convert.ToString(parts[5]), out dParsed) == true)
                    {
                        drToInsert["UPPER_PRICE_BAND"] = parts[5];
                    }   
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450309) + Convert.ToString(parts[5]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[6]), out dParsed) == true)
                    {
                         drToInsert["LOWER_PRICE_BAND"] = parts[6];
                    }                 
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450355) + Convert.ToString(parts[6]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[7]), out dParsed) == true)
                    {
                        drToInsert["VOLUME_FREEZE_QUANTITY"] = parts[7];
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450393) + Convert.ToString(parts[7]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[8]), out dParsed) == true)
                    {
                        drToInsert["BASE_PRICE"] = parts[8];
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450433) + Convert.ToString(parts[8]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[9]), out dParsed) == true)
                    {
                        drToInsert["INDEX_NAME"] = parts[9];
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450489) + Convert.ToString(parts[9]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[10]), out dParsed) == true)
                    {
                        drToInsert["INST_DATE1"] = parts[10];
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450543) + Convert.ToString(parts[10]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[11]), out dParsed) == true)
                    {
                        drToInsert["INST_DATE2"] = parts[11];
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450607) + Convert.ToString(parts[11]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[12]), out dParsed) == true)
                    {
                        drToInsert["POSITION_DATE"] = parts[12];
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450683) + Convert.ToString(parts[12]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    if (double.TryParse(Convert.ToString(parts[13]), out dParsed) == true)
                    {
                        drToInsert["PROSPECTURS_IND"] = parts[13];
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(450739) + Convert.ToString(parts[13]) + " for symbol " + Convert.ToString(parts[1]) + " is not numeric.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcUnbannedscrips = null;
                        tcBannedscrips = null;
                        dtEnquiry?.Dispose(); dtEnquiry = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null;
                        return null;
                    }
                    // Only fields 0 to 14 are copied into the row. Fields 2, 3 and 4 are stored
                    // without checks. Because of that, a field 2 that is not a date, or a field 3
                    // that is not a number, fails later, in the output loops.
                    drToInsert["COMPANY_NAME"] = parts[14];
                    dtEnquiry.Rows.Add(drToInsert);
                }
                sr.Close();

                dtbanseries = new DataTable();
                lcSql = "SELECT ";
                lcSql = lcSql + "SYMBOL ";
                lcSql = lcSql + "FROM SDC_SECURITIES ";
                lcSql = lcSql + "where INSTRUMENT_TYPE <> '13' AND 1 = 0 ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // The query returns no rows: it only gives the table its SYMBOL column, so only
                // the ban file's symbols count as banned.
                loLdcommon.moDataadapter.Fill(dtbanseries);

                // The ban file is also read with its first line skipped as a header. A line with
                // no commas yields one field.
                sr = File.OpenText(lcBannedpathfile);
                sr.ReadLine();
                while (sr.Peek() != -1)
                {
                    DataRow drToInsert = dtbanseries.NewRow();
                    string[] parts = sr.ReadLine().Split(',');
                    // A line with exactly two fields takes its symbol from the second field. Any
                    // other count takes it from the first field.
                    if (parts.Length != 2)
                    {
                        // Symbols are padded or cut to exactly ten characters. "ABC" becomes "ABC"
                        // followed by seven spaces, and a longer name keeps its first ten
                        // characters. The market row's SYMBOL is looked up against this
                        // ten-character value.
                        drToInsert["SYMBOL"] = parts[0].PadRight(10, ' ').Substring(0, 10);
                    }
                    else
                    {
                        drToInsert["SYMBOL"] = parts[1].PadRight(10, ' ').Substring(0, 10);
                    }

                    dtbanseries.Rows.Add(drToInsert);
                }
                sr.Close();
                // The key is set after loading, so a duplicate symbol in the ban file throws here
                // and ends in the catch block. The key makes Rows.Find
                // usable below.
                dtbanseries.PrimaryKey = new DataColumn[] { dtbanseries.Columns["SYMBOL"] };

                var liMarketrows = dtEnquiry.Rows.Count;
                WriteCount = 0;
                // Path.GetRandomFileName returns a random name that has its own short extension,
                // so the file ends up as FOBANNEDSEC_ followed by that name and ".txt". Each call
                // therefore creates a new file and does not overwrite an earlier one.
                lcBannedscrips = lcRequiredPath + @"\FOBANNEDSEC_" + Path.GetRandomFileName() + ".txt";
                loFilewrite = new StreamWriter(lcBannedscrips);
                dBannedPositionDate = tdTransactiondate.AddMonths(2);
                // The cut-off is the 20th of the month two months after the transaction date: for
                // 15-01-2024 it is 20-03-2024.
                dBannedPositionDate = new DateTime(dBannedPositionDate.Year, dBannedPositionDate.Month, 20);
                // Goes through the market rows in file order, so output lines keep the market
                // file's order.
                for (var i = 0; i <= dtEnquiry.Rows.Count - 1; i++)
                {
                    bool llBanned = false;
                    if (dtbanseries.Rows.Find(dtEnquiry.Rows[i]["SYMBOL"]) != null)
                    {
                        llBanned = true;
                    }
                    // A row is written when its INSTRUMENT value, read as a date, falls on or
                    // after the cut-off, or when its symbol is banned. The cut-off is formatted as
                    // dd-MM-yyyy and parsed back with the current culture. With a cut-off of
                    // 20-03-2024, a row dated 28-03-2024 is written, and a row dated 27-02-2024 is
                    // written only if its symbol is banned.
                    if (DateTime.Compare(Convert.ToDateTime(dtEnquiry.Rows[i]["INSTRUMENT"]), Convert.ToDateTime(dBannedPositionDate.ToString("dd-MM-yyyy"))) >= 0 || llBanned == true)
                    {
                        // The line holds U, then FUFUT when CATEGORY is 0 and FUTIDX otherwise,
                        // CENTRALIZED_PROCESS, SYMBOL, the date, CATEGORY (blank when 0), STATUS
                        // (blank when ACTIVE), and two empty fields. The date keeps INSTRUMENT
                        // characters 0–6 and 9–10, so "28-MAR-2024" becomes "28-MAR-24". A symbol
                        // ABC with category 0 and status ACTIVE gives
                        // "U,FUFUT,…,ABC,28-MAR-24,,,,". INSTRUMENT must be at least 11 characters
                        // long.
                        loFilewrite.WriteLine("U," + (Convert.ToDouble(dtEnquiry.Rows[i]["CATEGORY"]) == 0 ? "FUFUT" : "FUTIDX") + "," + Convert.ToString(dtEnquiry.Rows[i]["CENTRALIZED_PROCESS"]).Trim() + "," + Convert.ToString(dtEnquiry.Rows[i]["SYMBOL"]).Trim() + "," + Convert.ToString(dtEnquiry.Rows[i]["INSTRUMENT"]).Substring(0, 7) + Convert.ToString(dtEnquiry.Rows[i]["INSTRUMENT"]).Substring(9, 2) + "," + (Convert.ToDouble(dtEnquiry.Rows[i]["CATEGORY"]) == 0 ? "" : Convert.ToString(dtEnquiry.Rows[i]["CATEGORY"])) + "," + (Convert.ToString(dtEnquiry.Rows[i]["STATUS"]).Trim() == "ACTIVE" ? "" : Convert.ToString(dtEnquiry.Rows[i]["STATUS"])) + ",,");
                        WriteCount++;
                    }
                }

                if (loFilewrite != null)
                    loFilewrite.Close();
                // The statistics record uses the market file's row count as the input count, and
                // the number of lines written as the output count.
                // It is recorded only after the writer is closed, so the file length and write
                // time are final.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Banned Securities", lcBannedscrips, "", "", 0, liMarketrows, WriteCount, new FileInfo(lcBannedscrips).Length, File.GetLastWriteTime(lcBannedscrips), 0, 0);
                tcBannedscrips = lcBannedscrips;

                // The second file is named the same way, with the FOUNBANNEDSEC_ prefix.
                lcUnbannedscrips = lcRequiredPath + @"\FOUNBANNEDSEC_" + Path.GetRandomFileName() + ".txt";

                WriteCount = 0;
                loFilewrite = new StreamWriter(lcUnbannedscrips);

                // This loop applies the same selection as the first one, so it writes the same
                // rows in the same order, marked D instead of U.
                for (var i = 0; i <= dtEnquiry.Rows.Count - 1; i++)
                {
                    bool llBanned = false;
                    if (dtbanseries.Rows.Find(dtEnquiry.Rows[i]["SYMBOL"]) != null)
                    {
                        llBanned = true;
                    }
                    if (DateTime.Compare(Convert.ToDateTime(dtEnquiry.Rows[i]["INSTRUMENT"]), Convert.ToDateTime(dBannedPositionDate.ToString("dd-MM-yyyy"))) >= 0 || llBanned==true)
                    {
                        loFilewrite.WriteLine("D," + (Convert.ToDouble(dtEnquiry.Rows[i]["CATEGORY"]) == 0 ? "FUFUT" : "FUTIDX") + "," + Convert.ToString(dtEnquiry.Rows[i]["CENTRALIZED_PROCESS"]).Trim() + "," + Convert.ToString(dtEnquiry.Rows[i]["SYMBOL"]).Trim() + "," + Convert.ToString(dtEnquiry.Rows[i]["INSTRUMENT"]).Substring(0, 7) + Convert.ToString(dtEnquiry.Rows[i]["INSTRUMENT"]).Substring(9, 2) + "," + (Convert.ToDouble(dtEnquiry.Rows[i]["CATEGORY"]) == 0 ? "" : Convert.ToString(dtEnquiry.Rows[i]["CATEGORY"])) + "," + (Convert.ToString(dtEnquiry.Rows[i]["STATUS"]).Trim() == "ACTIVE" ? "" : Convert.ToString(dtEnquiry.Rows[i]["STATUS"])) + ",,");
                        WriteCount++;
                    }
                }

                if (loFilewrite != null)
                    loFilewrite.Close();
                // Records the second file in the same way as the first, again with the market row
                // count as the input count.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Unbanned Securities", lcUnbannedscrips, "", "", 0, liMarketrows, WriteCount, new FileInfo(lcUnbannedscrips).Length, File.GetLastWriteTime(lcUnbannedscrips), 0, 0);
                tcBannedscrips = lcBannedscrips;
                tcUnbannedscrips= lcUnbannedscrips;
                // Sets the success message and closes the connection before the table is returned.
                loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(27773);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Releases the ban table, the reader and the writer. dtEnquiry is not disposed
                // here, because ownership passes to the caller.
                dtbanseries?.Dispose(); dtbanseries = null; sr?.Dispose(); sr = null; loFilewrite?.Dispose(); loFilewrite = null; lcSql = null;

                // The returned table holds every parsed market row, including rows that were not
                // written to either file.
                return dtEnquiry;
            }
            catch (Exception loException)
            {
                var liLinenumber = 0;
                // This takes the number that ends the stack trace, after "line" in the last stack
                // frame, as the line number for the message.
                if (Regex.IsMatch(loException.StackTrace, @"\d+$"))
                {
                    Match match = Regex.Match(loException.StackTrace, @"\d+$");
                    if (match.Index > 0)
                    {
                        liLinenumber = Convert.ToInt32(match.Value);
                    }
                }
                // The message combines the exception text, the method name and the line number
                // found above. If no trailing number was found, the line number is 0.
                loLdcommon.gcErrormessage = Lorrivik.MessageManager.GetSysMessage(27780) + loException.Message + Environment.NewLine + Lorrivik.MessageManager.GetSysMessage(27827) + System.Reflection.MethodBase.GetCurrentMethod().Name + Lorrivik.MessageManager.GetSysMessage(27846) + "" + liLinenumber.ToString();
                loLdcommon.WriteToErrorLog(Lorrivik.MessageManager.GetSysMessage(147038), loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                // Closes the connection and writer left open by the failure. A file that was
                // already completed stays on disk, but both out paths come back null.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                if (loFilewrite != null)
                    loFilewrite.Close();
                loFilewrite?.Dispose(); loFilewrite = null;
                tcBannedscrips = null;
                tcUnbannedscrips = null;
                return null;
            }
            finally
            {
                // The finally block runs on every return, including the early ones, when
                // moDataadapter may not be assigned yet.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Runs after every return, including the first guard, which found the connection
                // not open. Afterwards loLdcommon.gcConn is null for every caller that shares it.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }        
    }    
}
