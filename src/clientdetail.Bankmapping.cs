/*
 * Compares client rows from the Oracle client tables with a comma-separated ODIN response file and
 * writes two CSV exports. The first export holds database rows that have no matching response
 * line, ending in N. The second holds response lines that no database row matched, ending in M.
 * Database rows go into one DataTable, and the response lines go into a keyed clone of it. Each
 * database row is looked up by the same six-column key, and every matched response row is flagged
 * so the second pass skips it. The shared connection and adapter on loLdcommon are used
 * throughout, outcomes are reported through loLdcommon.gcErrormessage, and every path except
 * success returns null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace Veldevio
{
    public partial class clientdetail : BllDisposable
    {
        /// <summary>
        /// Returns the selected database rows and, through tblFilename, the paths of the two files
        /// written. A value of 0 in tnEntireclients limits the export to tcClientcode, and 1 in
        /// tnIncludedormant also admits flag H. A value of 1 in tnOnlymodified keeps only rows
        /// modified after the last day of the previous month, and 1 in tnTimeselection adds a
        /// newac_dt range. loLdcommon.gcConn must be non-null and open on entry.
        /// </summary>
        public DataTable Bankmapping(int tnEntireclients, string tcClientcode, string tcFilepath, string tcFilename,ldclasslibrary loLdcommon,out DataTable tblFilename,string tcFirmfilter, string tcOdinResponsefile,int tnIncludedormant, DateTime tdStartdate,DateTime tdEnddate, int tnOnlymodified,int tnTimeselection)
        {
            // These are declared outside the try so the catch block can still close whichever file
            // was opened before a failure.
            StreamWriter bankfilenewclients = null;
            StreamWriter bankfilemod = null;
            tblFilename = new DataTable();
            string lcSql = string.Empty;
            DataTable odtclientdetail = new DataTable();

            // This check and the 64-bit check run before the try, so the finally block does not
            // run on these returns and the connection is not disposed.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "No database connection is open";
                tblFilename = null;
                return null;
            }

            // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS the method carries
            // on.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!(Environment.Is64BitProcess))
                {
                    loLdcommon.gcErrormessage = "This application must run as a 64 bit process on this machine. Please get the 64 bit installer and install it again.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    tblFilename = null;
                    return null;
                }
            }
            
            try
            {
                string tcExportfolder;
                string tcBankfilenewclients;
                string tcBankfilemod;

                // File.Exists returns false for a null path, and the Trim in the message would
                // then throw, which sends control to the catch block instead.
                if (!(File.Exists(tcOdinResponsefile)))
                {
                    loLdcommon.gcErrormessage = "The ODIN response file " + tcOdinResponsefile.Trim() + " does not exist on this machine.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    tblFilename = null;
                    return null;
                }

                // A blank or all-space path falls back to the user's temp folder.
                if (tcFilepath.Trim() == "")
                {
                    tcExportfolder = System.IO.Path.GetTempPath();
                }
                else
                {
                    tcExportfolder = tcFilepath.Trim();
                }

                if (!(Directory.Exists(tcExportfolder)))
                {
                    try
                    {
                        Directory.CreateDirectory(tcExportfolder);
                    }
                    catch (Exception exc)
                    {
                        loLdcommon.gcErrormessage = "Unable to create folder " + tcExportfolder + ". Make sure the path is correct";
                        loLdcommon.WriteToErrorLog("Building the new BOT / HDFC / ICICI client files", exc.StackTrace, loLdcommon.gcErrormessage, "", "0", lcSql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        tblFilename = null;
                        return null;
                    }
                }

                // The query returns no rows but gives tblFilename its filename and bank columns,
                // so the two path rows can be added later.
                lcSql = "SELECT CAST(NULL AS VARCHAR2(500)) AS filename, ";
                lcSql += "0 AS bank ";
                lcSql += "FROM dual ";
                lcSql += "WHERE 1 = 0";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(tblFilename);

                // A comma list becomes an IN list with quotes doubled, e.g. "A1,B2" gives firmcode
                // IN ('A1','B2'). Spaces after commas stay inside the values.
                string lcFirmcondition = String.IsNullOrEmpty(tcFirmfilter) ? "mclientmaster.firmcode='" + loLdcommon.gcFirmnumber + "'" : "mclientmaster.firmcode IN ('" + tcFirmfilter.Replace("'", "''").Replace(",", "','") + "')";
                string tcTimecondition = string.Empty;
                
                // Select Accounts based on Time Period
                if (tnTimeselection == 1)
                {
                    // The newac_dt range reuses the :startdate and :enddate parameters, and it is
                    // appended to both halves of the union.
                    tcTimecondition = tcTimecondition + " and mclientmaster.newac_dt>= :startdate";
                    tcTimecondition = tcTimecondition + " and mclientmaster.newac_dt<= :enddate";
                }
                
                lcSql = string.Empty;
                // The clientadd CTE takes address rows for the selected firms whose mod_date lies
                // in the requested range.
                lcSql += "WITH clientadd AS (SELECT idrowid, firmcode, clientcode, accountholder, name1, name2, altname, countryct, mod_date, mod_by, mod_time, acflag ";
                lcSql += "FROM plgbl.mclientadd ";
                lcSql += "WHERE ";
                if (String.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSql = lcSql + "firmcode='" + loLdcommon.gcFirmnumber + "'";
                }
                else
                {
                    lcSql = lcSql + "firmcode IN ('" + tcFirmfilter.Replace("'", "''").Replace(",", "','") + "')";
                }
                lcSql = lcSql + " AND mod_date>= :startdate";
                lcSql = lcSql + " AND mod_date<= :enddate";
                // The flag is written directly before a literal 0. For 0 this yields "00 = 0",
                // which is true and disables the last-month test. For 1 it yields "10 = 0", which
                // is false, so only rows modified after the last day of the previous month remain.
                lcSql = lcSql + " AND (" + tnOnlymodified.ToString() + "0";
                lcSql += " = 0 OR to_date(mod_date || mod_time,'dd-MM-yyyy hh:mi:ss')>last_day(add_months(sysdate, -1)))), ";
                // The ROW_NUMBER numbers each firm, client and holder group by cldefault
                // descending, then acflag. Keeping rownocolumn = 1 later leaves one joint-holder
                // contact per group.
                lcSql += "clientcontact AS (SELECT ROW_NUMBER() OVER (PARTITION BY firmcode, clientcode, accountholder ORDER BY cldefault DESC, acflag) AS rownocolumn, ";
                lcSql += "idrowid, firmcode, clientcode, accountholder, cpname1, cpname2, altname, mod_date, mod_by, mod_time, acflag FROM plgbl.mcontactdetails WHERE accountholder = 'J' AND ";
                if (String.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSql = lcSql + "firmcode='" + loLdcommon.gcFirmnumber + "'";
                }
                else
                {
                    lcSql = lcSql + "firmcode IN ('" + tcFirmfilter.Replace("'", "''").Replace(",", "','") + "')";
                }
                lcSql = lcSql + " AND mod_date>= :startdate";
                lcSql = lcSql + " AND mod_date<= :enddate";
                lcSql = lcSql + " AND (" + tnOnlymodified.ToString() + "0";
                lcSql += " = 0 OR to_date(mod_date || mod_time,'dd-MM-yyyy hh:mi:ss')>last_day(add_months(sysdate, -1)))) ";
                // Both halves select the same seventeen columns in the same order, which the union
                // needs, and uploaded starts at 0 in each.
                lcSql += "SELECT clientdetail.* FROM (";
                lcSql += "SELECT clientadd.idrowid, clientadd.firmcode, clientadd.clientcode, clientadd.accountholder, clientadd.name1, clientadd.name2, clientadd.altname, clientadd.countryct AS country, ";
                lcSql += "clientadd.mod_date, clientadd.mod_by, clientadd.mod_time, clientadd.acflag, mclientmaster.accityniksh, mclientmaster.status, ";
                lcSql += "mclientmaster.panno, mclientmaster.sebirtnsh, 0 AS uploaded ";
                lcSql += "FROM clientadd ";
                lcSql += "INNER JOIN plgbl.mclientmaster mclientmaster ON ";
                lcSql += "clientadd.firmcode = mclientmaster.firmcode AND ";
                lcSql += "clientadd.clientcode = mclientmaster.clientcode ";
                lcSql += "WHERE mclientmaster.countryct='IN' ";
                lcSql += tcTimecondition;

                if (tnEntireclients == 0)
                {
                    // In this half the single client code is embedded as a quoted literal with
                    // quotes doubled. The second half binds the same code as :clientcode.
                    lcSql = lcSql + " and mclientmaster.clientcode = '" + (tcClientcode ?? string.Empty).Replace("'", "''") + "'";
                }

                // The space keeps the closing quote of the client condition apart from the acflag
                // condition that follows.
                lcSql += " ";

                // The acflag filter on the first character of mclientmaster.acflag applies only to
                // the address half; contact rows are not filtered by it.
                if (tnIncludedormant == 1)
                {
                    lcSql += "AND SUBSTR(mclientmaster.acflag,1,1) IN ('I', 'A', 'H') ";
                }
                else
                {
                    lcSql += "AND SUBSTR(mclientmaster.acflag,1,1) != 'H' ";
                }

                if (tnOnlymodified == 1)
                {
                    // This restates, on the joined rows, the last-month test that the CTE already
                    // applies when tnOnlymodified is 1.
                    lcSql = lcSql + " AND to_date(clientadd.mod_date || clientadd.mod_time,'dd-MM-yyyy hh:mi:ss')>last_day(add_months(sysdate, -1)) ";
                }

                // UNION, not UNION ALL, so a row identical in both halves appears once.
                lcSql += "union ";
                lcSql += "SELECT clientcontact.idrowid, clientcontact.firmcode, clientcontact.clientcode, clientcontact.accountholder, clientcontact.cpname1 as name1, clientcontact.cpname2 as name2, clientcontact.altname, mclientmaster.countryct AS country, ";
                lcSql += "clientcontact.mod_date, clientcontact.mod_by, clientcontact.mod_time, clientcontact.acflag, mclientmaster.accityniksh, mclientmaster.status, mclientmaster.panno, mclientmaster.sebirtnsh, 0 AS uploaded ";
                lcSql += "FROM clientcontact ";
                lcSql += "INNER JOIN plgbl.mclientmaster mclientmaster ON ";
                lcSql += "mclientmaster.firmcode = clientcontact.firmcode AND ";
                lcSql += "mclientmaster.clientcode = clientcontact.clientcode ";
                lcSql = lcSql + "WHERE " + lcFirmcondition;
                lcSql += " AND mclientmaster.countryct='IN'";
                // tcTimecondition starts with " and", so it can follow this clause directly.
                lcSql = lcSql + " AND rownocolumn = 1" + tcTimecondition;
                if (tnEntireclients == 0)
                    lcSql += " AND mclientmaster.clientcode = :clientcode";
                lcSql += ") clientdetail";
                lcSql += " order by firmcode, clientcode, accountholder, acflag";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // The dates appear in both halves, so they are bound by name, as calendar dates.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("startdate", tdStartdate.Date);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("enddate", tdEnddate.Date);
                // The clientcode parameter is added only under the same condition that put
                // :clientcode into the SQL.
                if (tnEntireclients == 0)
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("clientcode", tcClientcode);

                loLdcommon.moDataadapter.Fill(odtclientdetail);

                // An empty result stops the export before any file is opened.
                if (odtclientdetail.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loLdcommon.gcErrormessage = "No client records have been found";
                    tblFilename = null;
                    if (odtclientdetail != null)
                    {
                        odtclientdetail.Dispose();
                        odtclientdetail = null;
                    }

                    return null;
                }

                // Clone copies only the columns, so response rows share the database row layout
                // and can be compared field by field.
                DataTable odtodinresponse = odtclientdetail.Clone();
                // The key order (firmcode, clientcode, name2, panno, mod_date, acflag) must match
                // the object arrays passed to Rows.Find further down.
                odtodinresponse.PrimaryKey = new DataColumn[] { odtodinresponse.Columns["firmcode"],odtodinresponse.Columns["clientcode"],odtodinresponse.Columns["name2"], odtodinresponse.Columns["panno"], odtodinresponse.Columns["mod_date"],odtodinresponse.Columns["acflag"] };

                StreamReader ododinresponsefile = File.OpenText(tcOdinResponsefile);

                int lncheckint;
                // Each line must split into exactly 11 comma-separated fields. A single bad line
                // aborts the whole export and discards the rows loaded so far.
                while (ododinresponsefile.Peek() != -1)
                {
                    String[] values = ododinresponsefile.ReadLine().Split(',');

                    if (values.Length != 11)
                    {
                        ododinresponsefile.Close();
                        loLdcommon.gcErrormessage = "The selected ODIN response file is not a valid response file";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        tblFilename = null;
                        if (odtclientdetail != null)
                        {
                            odtclientdetail.Dispose();
                            odtclientdetail = null;
                        }
                        if (bankfilenewclients != null)
                        {
                            bankfilenewclients.Dispose();
                            bankfilenewclients = null;
                        }
                        if (ododinresponsefile != null)
                        {
                            ododinresponsefile.Dispose();
                            ododinresponsefile = null;
                        }
                        if (odtodinresponse != null)
                        {
                            odtodinresponse.Dispose();
                            odtodinresponse = null;
                        }
                        return null;
                    }
               
                    // Only lines whose eleventh field trims to "B" are kept; the rest are read and
                    // ignored.
                    if (Convert.ToString(values[10]).Trim() == "B")
                    {
                        // A non-numeric ninth field is keyed as 0; for example "12AB" fails
                        // TryParse. Only the first line with a given key is stored, and later
                        // duplicates are skipped.
                        if ((odtodinresponse.Rows.Find(new object[] { values[0],values[2],values[5],(int.TryParse(Convert.ToString(values[8]),out lncheckint) ? Convert.ToInt32(values[8]) : 0),values[1],values[10] })) == null)
                        {
                            DataRow orow = odtodinresponse.NewRow();
                            orow["firmcode"] = values[0];
                            orow["mod_date"] = values[1];
                            orow["mod_time"] = "0";
                            orow["clientcode"] = values[2];
                            orow["accountholder"] = values[3];
                            orow["name1"] = values[4];
                            orow["name2"] = values[5];
                            orow["altname"] = values[7];
                            // panno and sebirtnsh take 0 when the field is not a whole number.
                            // values[6] is not stored.
                            if(int.TryParse(Convert.ToString(values[8]), out lncheckint))
                            orow["panno"] = values[8];
                            else
                                orow["panno"] = 0;
                            if (int.TryParse(Convert.ToString(values[9]), out lncheckint))
                                orow["sebirtnsh"] = values[9];
                            else
                                orow["sebirtnsh"] = 0;
                            orow["acflag"] = values[10];
                            orow["uploaded"] = 0;
                            odtodinresponse.Rows.Add(orow);
                          } 
                    }
                }
                ododinresponsefile.Close();

                // The name is the folder, "INPSKPN", the first three characters of the firm
                // number, a timestamp between "DT_" markers, and the file name part of tcFilename.
                // The "hh" format is a 12-hour clock, and a firm number shorter than three
                // characters throws into the catch block.
                tcBankfilenewclients = tcExportfolder + "\\" + "INPSKPN" + loLdcommon.gcFirmnumber.Substring(0, 3) + "DT_" + DateTime.Now.ToString("dd_MM_yyyy_hh_mm_ss") + "DT_" + Path.GetFileName(tcFilename);
                bankfilenewclients = new StreamWriter(tcBankfilenewclients);
                bankfilenewclients.WriteLine("POSID,PANNO,TRADENM,PAN2,PAN3,ADDR1,ADDR2,ADDR3,CITYN,STATE,SECTB,ACFLAG");

                tcBankfilemod = tcExportfolder + "\\" + "INPSKPNMODIFY" + loLdcommon.gcFirmnumber.Substring(0, 3) + "DT_" + DateTime.Now.ToString("dd_MM_yyyy_hh_mm_ss") + "DT_" + Path.GetFileName(tcFilename);
                bankfilemod = new StreamWriter(tcBankfilemod);
                bankfilemod.WriteLine("POSID,PANNO,TRADENM,PAN2,PAN3,ADDR1,ADDR2,ADDR3,CITYN,STATE,SECTB,ACFLAG");

                long lnNumrecords;
                // The total counts every database row, matched or not. Both statistics calls
                // report it.
                lnNumrecords = odtclientdetail.Rows.Count;
                long lnNewnum = 0;

                long lnModnum = 0;

                // Both paths are listed with bank 0: the new-clients file first, then the modify
                // file.
                DataRow oRow = tblFilename.NewRow();
                oRow["filename"] = tcBankfilenewclients;
                oRow["bank"] = 0;
                tblFilename.Rows.Add(oRow);

                oRow = tblFilename.NewRow();
                oRow["filename"] = tcBankfilemod;
                oRow["bank"] = 0;
                tblFilename.Rows.Add(oRow);

                for (int i = 0; i <= odtclientdetail.Rows.Count - 1; i++)
                {
                    // Each database row is looked up with the same six values used to key the
                    // response rows.
                    DataRow osearchrow = (odtodinresponse.Rows.Find(new object[] { odtclientdetail.Rows[i]["firmcode"], odtclientdetail.Rows[i]["clientcode"], odtclientdetail.Rows[i]["name2"], odtclientdetail.Rows[i]["panno"], odtclientdetail.Rows[i]["mod_date"], odtclientdetail.Rows[i]["acflag"] }));

                    if (osearchrow == null)
                    {
                        // The line holds firmcode, mod_date, clientcode, accountholder, name1,
                        // name2, country, panno, sebirtnsh and acflag, in that order, followed by
                        // N.
                        bankfilenewclients.WriteLine(Convert.ToString(odtclientdetail.Rows[i]["firmcode"]).Trim() + "," + odtclientdetail.Rows[i]["mod_date"].ToString().Trim() + "," + odtclientdetail.Rows[i]["clientcode"].ToString().Trim() + "," + Convert.ToString(odtclientdetail.Rows[i]["accountholder"]).Trim() + "," + odtclientdetail.Rows[i]["name1"].ToString().Trim() + "," + odtclientdetail.Rows[i]["name2"].ToString().Trim() + "," + odtclientdetail.Rows[i]["country"].ToString().Trim() + "," + odtclientdetail.Rows[i]["panno"].ToString().Trim() + "," + odtclientdetail.Rows[i]["sebirtnsh"].ToString().Trim() + "," + odtclientdetail.Rows[i]["acflag"].ToString().Trim() + ",N");
                        lnNewnum = lnNewnum + 1;
                    }
                    else
                    {
                        // Marking the matched response row keeps it out of the modify file written
                        // below.
                        osearchrow["uploaded"] = 1;
                    }
                }

                // Statistics for the new-clients file count every database row as the total and
                // only the rows written here as new. The file is closed first, so its length and
                // write time are final.
                bankfilenewclients.Close();
                loLdcommon.setUserImportFilesstat(DateTime.Now, "PPI", tcBankfilenewclients, "0", "0", 0, lnNumrecords, lnNewnum, new FileInfo(tcBankfilenewclients).Length, File.GetLastWriteTime(tcBankfilenewclients), 0, 0);

                for (int i = 0; i <= odtodinresponse.Rows.Count - 1; i++)
                {
                    // Rows still at 0 are response lines that no database row matched.
                    if (Convert.ToInt16(odtodinresponse.Rows[i]["uploaded"]) == 0)
                    {
                        // The country column is never filled for response rows, so that field is
                        // written as an empty string.
                        bankfilemod.WriteLine(Convert.ToString(odtodinresponse.Rows[i]["firmcode"]).Trim() + "," + odtodinresponse.Rows[i]["mod_date"].ToString().Trim() + "," + odtodinresponse.Rows[i]["clientcode"].ToString().Trim() + "," + Convert.ToString(odtodinresponse.Rows[i]["accountholder"]).Trim() + "," + odtodinresponse.Rows[i]["name1"].ToString().Trim() + "," + odtodinresponse.Rows[i]["name2"].ToString().Trim() + "," + odtodinresponse.Rows[i]["country"].ToString().Trim() + "," + odtodinresponse.Rows[i]["panno"].ToString().Trim() + "," + odtodinresponse.Rows[i]["sebirtnsh"].ToString().Trim() + "," + odtodinresponse.Rows[i]["acflag"].ToString().Trim() + ",M");
                        lnModnum = lnModnum + 1;
                    }
                }

                // The new-clients writer was already closed above, and closing it again here has
                // no further effect.
                if (bankfilenewclients != null)
                {
                    bankfilenewclients.Close();
                }
                if (bankfilemod != null)
                {
                    bankfilemod.Close();
                }

                // The PPIMOD statistics use the same database total as PPI, but count only the
                // modify lines written.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "PPIMOD", tcBankfilemod, "0", "0", 0, lnNumrecords, lnModnum, new FileInfo(tcBankfilemod).Length, File.GetLastWriteTime(tcBankfilemod), 0, 0);

                // The message reports the number of database rows, not the number of lines written
                // to either file.
                loLdcommon.gcErrormessage = "Records exported: " + odtclientdetail.Rows.Count;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (bankfilenewclients != null)
                {
                    bankfilenewclients.Dispose();
                }
                if (bankfilemod != null)
                {
                    bankfilemod.Dispose();
                }
                bankfilenewclients = null;
                bankfilemod = null;
                if (odtodinresponse != null)
                {
                    odtodinresponse.Dispose();
                    odtodinresponse = null;
                }
                if (ododinresponsefile != null)
                {
                    ododinresponsefile.Dispose();
                    ododinresponsefile = null;
                }
                // The returned table contains every selected row, including those that already
                // matched a response line.
                return odtclientdetail;
            }
            catch (Exception exc)
            {
                int lnLineno = 0;

                // This takes the number after the first "line " in the stack trace as the number
                // reported in the error message. It stays 0 when the trace has no line
                // information.
                if ((System.Text.RegularExpressions.Regex.IsMatch(exc.StackTrace, @"line (\d+)")))
                {
                    // A match at index 0 is not used, so lnLineno stays 0 in that case.
                    if ((System.Text.RegularExpressions.Regex.Match(exc.StackTrace, @"line (\d+)").Index > 0))
                    {
                        lnLineno = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(exc.StackTrace, @"line (\d+)").Groups[1].Value);
                    }
                }

                // The message combines the exception text, this method's name and the extracted
                // number.
                loLdcommon.gcErrormessage = "Unable to export the required data! " + exc.Message + System.Environment.NewLine + "Error in: "  + System.Reflection.MethodBase.GetCurrentMethod().Name + " | Line Number: " + lnLineno.ToString();
                loLdcommon.WriteToErrorLog("Building the new BOT / HDFC / ICICI client files", exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (bankfilenewclients != null)
                {
                    bankfilenewclients.Close();
                }

                if (bankfilemod != null)
                {
                    bankfilemod.Close();
                }
                if (bankfilenewclients != null)
                {
                    bankfilenewclients.Dispose();
                }
                if (bankfilemod != null)
                {
                    bankfilemod.Dispose();
                }
                bankfilenewclients = null;
                bankfilemod = null;

                // On failure the caller gets null for both the result and tblFilename, even if
                // files were partly written.
                tblFilename = null;
                odtclientdetail = null;
                return null;
            }
            finally
            {
                // This runs on every exit from the try, early returns included. Afterwards
                // loLdcommon.gcConn is null, so a new connection must be assigned before the next
                // call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
   
        }
    }

}
