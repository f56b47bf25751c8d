/*
 * Exports client details from the database into five CSV files in one pass, for one firm or for a
 * caller-supplied filter. The method first checks the shared connection, a 64-bit process, the
 * three user-defined field numbers and the output folder, and returns early with an error message
 * if any check fails. It then builds a single aggregating query and fills one table from it. Each
 * file is written from that same table, added as a row in tblFilename and recorded through
 * setUserImportFilesstat. The finally block disposes the shared adapter and connection on every
 * exit, so loLdcommon.gcConn is null after any call.
 */
#pragma warning disable 1591

namespace Veldevio
{
    using System;
    using System.Data;
    using System.IO;
    using BLL;
    using Ldcommon;
    using Oracle.ManagedDataAccess.Client;
    
    /// <summary>
    /// Procedures to download client details
    /// </summary>
    public partial class clientdetail : BllDisposable
    {
        /// <summary>
        /// On success it returns the query's result table and fills tblFilename with one row per
        /// written file; on any failure it returns null, sets tblFilename to null and leaves the
        /// reason in loLdcommon.gcErrormessage. The connection must already be open, and a fresh
        /// one must be supplied before the next call because the finally block disposes and clears
        /// it.
        /// </summary>
        public DataTable OfflinetoOnline (Int32 tnEntireclients, String tcClientcode, string tcFilepath, String tcFilename, Ldcommon.ldclasslibrary loLdcommon, out DataTable tblFilename , 
            String tcFirmfilter, Int32 tnEntiredate, DateTime tdStartdate, DateTime tdEnddate, String tcVersioncontrol, Int32 tnUserdefinedfield, Int32 tnUserdefinedfield1, Int32 tnUserdefinedfield2)
        {
            // Declared outside the try so that the catch block can still close a writer left open
            // by a failed write.
            StreamWriter loStreamwriter = null;
            // Created up front so the out parameter is always assigned; every early return below
            // replaces it with null.
            tblFilename = new DataTable();

            String lcFilepath;
            String lcFullfilename;
            String lcString = String.Empty;

            String lcFirmfilter = String.Empty;

            DataTable loDatatable = null;
            DataTable loClientdetail = null;
            long liRowtotal;
            long liRowcount;

            DataRow dr;


            // The early returns inside this try still run the finally block, so the adapter and
            // connection are disposed on those paths too.
            try
            {
                //Check for connection
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Ldctxt.ldctxt.Cannotconnect;
                    tblFilename = null;
                    return loClientdetail;
                }

                // The export requires a 64-bit process on a 64-bit operating system.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        // The export is not supported in 32-bit
                        loLdcommon.gcErrormessage = Ldctxt.ldctxt.NotSupportedon32Bit;

                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        tblFilename = null;
                        return loClientdetail;
                    }
                }
                // Check for Userdefine fields
                if (tnUserdefinedfield < 1 | tnUserdefinedfield > 30 || tnUserdefinedfield1 < 1 | tnUserdefinedfield1 > 30 || tnUserdefinedfield2 < 1 | tnUserdefinedfield2 > 30)
                {
                    loLdcommon.gcErrormessage = Ldctxt.ldctxt.UserdefinedOutofRange + "  ";
                   
                     if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return loClientdetail;
                }
                //*** (FILEPATH) ***
                if (tcFilepath.Trim() == "")
                {

                    lcFilepath = Path.GetTempPath();

                }
                else
                {

                    lcFilepath = tcFilepath.Trim();

                }

                // A missing folder is created here, and any failure to create it ends the export
                // with an error log entry instead of failing later when the files are opened.
                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);

                    }
                    catch (Exception Ex)
                    {
                        String lcSource = String.Empty;

                        if (System.Text.RegularExpressions.Regex.IsMatch(Ex.StackTrace, @"_LINEERR:"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, @"_LINEERR:").Index > 0)
                            {

                                lcSource = Convert.ToString(Ex.StackTrace.Substring(Ex.StackTrace.IndexOf("_LINEERR:", 0) + 6));
                            }
                        }

                        loLdcommon.gcErrormessage = Ldctxt.ldctxt.Getfileerrormsg + lcFilepath + " does not exist and could not be created. ";
                        loLdcommon.WriteToErrorLog("Veldevio.GotoFTOnlineclientdetail", Ex.StackTrace, loLdcommon.gcErrormessage,"", "", lcString);

                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        tblFilename = null;
                        return loClientdetail;

                    }

                }

                //*************************

                // This query returns no rows. It only gives tblFilename its FILEPATH and Result
                // columns, before the file paths are added.
                lcString = "SELECT CAST(NULL AS VARCHAR2(500)) AS FILEPATH, 0 AS Result FROM dual WHERE 1 = 0";
                // The adapter is kept on loLdcommon rather than locally, which is why the finally
                // block disposes loLdcommon.moDataadapter.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcString, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(tblFilename);

                // With no filter the export is limited to the current firm number; a supplied
                // filter has its double quotes turned into single quotes, so a.firmno = "001"
                // becomes and a.firmno = '001'. Both forms start with "and" because they are
                // appended after the where clause below.
                lcFirmfilter = String.IsNullOrEmpty(tcFirmfilter) ? "and a.firmno = " + loLdcommon.gcFirmnumber + " \n " : "and " + tcFirmfilter.Replace("\"", "\'") + " \n ";

                lcString = String.Empty;
                lcString += "select distinct e.address as client_id \n ";
                lcString += ",f.catflagname as client_cat  \n ";
                lcString += ",g.description as client_status  \n ";


                // When tnEntiredate is 0 the contract start and end dates are selected, each
                // followed by the requested date as a dd-MMM-yyyy text literal; these literals
                // appear only in the select list and are not used in the where clause.
                if (tnEntiredate == 0)
                {
                    lcString = lcString + ",a.startdate as contract_start_date  \n ,'" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                    lcString = lcString + ",a.effdate as contract_end_date \n  ,'" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";
                }

                // The firm filter is also selected as a text literal, with its single quotes
                // changed to underscores so they cannot close the literal early; and a.firmno =
                // '001' becomes and a.firmno = _001_.
                lcString = lcString + ",'" + lcFirmfilter.Replace("\'", "_") + "'";
               
                lcString += ",indus.name as industry_type ";
                lcString += ",'' as organisation_type ";
                
                lcString += ",h.catsubitem as country_code ";
 

                lcString += ",'' as language ";

                lcString += ",  e.address as license_id  \n ";
                lcString += ", '03.00.0000' as license_product_version  \n ";
                // Carriage returns, line feeds and tabs are stripped from the name, so each client
                // still fits on one line of the CSV files written below.
                lcString += ", replace(replace(replace(trim(i.cdesc),chr(13),''),chr(10),''),'	','') as client_name \n ";
                lcString += ", 'http://www.vendor.example' as contact_url  \n ";

                lcString += ", replace(replace(replace(trim(i.cdesc),chr(13),''),chr(10),''),'	','') as company_name  \n ";
                lcString += ", trim(j.name) as first_name  \n ";
                lcString += ", trim(j.lastname) as surname  \n ";
                lcString += ", trim(j.emailaddress) as email_address   \n ";
                lcString += ", trim(k.area) as area_code   \n ";
                lcString += ", trim(k.phonenum) as phone_number   \n ";
                lcString += ", trim(k.ext) as extension   \n ";
                // Communication keys 0 to 3 map to EMAIL, NEWS, MEETING and ISSUE and any other
                // key to OTHER; DISTINCT keeps each label once, so keys 0, 0 and 3 give a list
                // such as EMAIL,ISSUE.
                lcString += ", string_agg(DISTINCT CASE WHEN m.communicationkey = 0 then 'EMAIL' when m.communicationkey = 1 then 'NEWS' when m.communicationkey = 2 then 'MEETING' when m.communicationkey = 3 then 'ISSUE' else 'OTHER' end, ',') AS message_types_accepted";
                // Without DISTINCT this repeats EMAIL once for every joined row in the group.
                lcString += ", string_agg('EMAIL',',') AS message_applications_accepted " ;
                lcString += "\n , string_agg(CASE";
                // Only rows whose fieldkey matches one of the three requested numbers contribute
                // their value; other rows contribute an empty string. With fields 3, 7 and 12, a
                // row with fieldkey 7 adds its memvalue, while a row with fieldkey 9 adds an empty
                // entry between the commas.
                lcString = lcString + " WHEN n.fieldkey = " + tnUserdefinedfield.ToString().Trim() + " then n.memvalue::varchar";
                lcString = lcString + " WHEN n.fieldkey = " + tnUserdefinedfield1.ToString().Trim() + " then n.memvalue::varchar ";
                lcString = lcString + " WHEN n.fieldkey = " + tnUserdefinedfield2.ToString().Trim() + " then n.memvalue::varchar else '' end,',') as userdefinedfields ";


                // Add the tables
                lcString = lcString + " from " + "accpac_ldg51_sys.swcontract" + " a " + " ";
                lcString = lcString + " \n left join accpac_ldg51_sys.swclient e on a.subentkey = e.clientkey \n left join accpac_ldg51_sys.swcontractcat f on a.contractcat = f.catkey  \n left join accpac_ldg51_sys.swclientstatus g on a.itskey = g.itskey  ";

                lcString += "\n left join accpac_ldg51_sys.swus as n on a.subentkey = n.subentkey";
                lcString += "\n left join accpac_ldg51_sys.swclienttab as o on a.subentkey = o.ientitykey";
                lcString += "\n left join accpac_ldg51_sys.swclientofficer as p on o.itabkey = p.itabkey";

                lcString += "\n left join accpac_ldg51_sys.swindus as indus on o.industype = indus.industypekey";
                lcString += "\n left join accpac_ldg51_sys.swcountry as h on o.countrykey = h.countrykey";

                lcString += "\n LEFT JOIN accpac_ldg51_sys.swsubentityusercount as cust2";
                lcString += "\n ON (cust2.subentkey = e.clientkey AND cust2.firmno = e.firmno)";
                lcString += "\n left JOIN accpac_ldg51_sys.swfirm AS firm";
                lcString += "\n ON (firm.firmno = e.firmno)";
                lcString += "\n left JOIN accpac_ldg51_sys.swsubentity AS sub";
                lcString += "\n ON sub.subentkey = e.clientkey";
                // Derived per client and firm: offtype 2 counts as Online when tabkey is positive
                // and the latest order date has passed, and as Offline when tabkey is 0 and the
                // start or latest order date is still ahead; offtype 1 counts as Online once its
                // order date has passed; everything else is Offline.
                lcString += "\n left JOIN (SELECT subentkey,firmno,tabkey,(CASE WHEN offtype = '2' AND tabkey > 0 AND (MAX(torderdate) <= CURRENT_DATE) THEN 'Online'  WHEN offtype = '2' AND tabkey = 0 AND (start > CURRENT_DATE OR MAX(torderdate) > CURRENT_DATE) THEN 'Offline'   WHEN (offtype = '1' AND torderdate <= CURRENT_DATE) THEN 'Online' ELSE 'Offline' END) Status,(CASE WHEN COALESCE(COUNT(toutlookkey),0) = 0 THEN 0 ELSE 1 END) TrialSubs,MIN(cast((COALESCE(EFTlogoutDate,NULL)) as timestamp with time zone)) As MinLogoutDate,  MAX( cast((COALESCE(EFTlogoutDate,NULL)) as timestamp with time zone)) As MaxLogoutDate FROM accpac_ldg51_sys.swtrialoutlook GROUP BY subentkey ,firmno ,tabkey,offtype ,start)trial ON (trial.subentkey = e.clientkey AND trial.firmno = e.firmno)";
                lcString += "\n left join accpac_ldg51_sys.swclient as i on a.subentkey = i.clientkey";
                // Only principal contacts that are not inactive are joined, so contact name, email
                // and phone come from that contact alone.
                lcString += "\n left join (select * from accpac_ldg51_sys.swclientoffcont where principal = 1 and inactive = 0) offcont on i.clientkey = offcont.subentkey";
                lcString += "\n left join accpac_ldg51_sys.swcontact as j on offcont.contkey = j.contkey";
                lcString += "\n left join accpac_ldg51_sys.swmobunitcomm as k on j.contkey = k.subentkey";
                lcString += "\n left join accpac_ldg51_sys.swsubentcomm as m on e.clientkey = m.subentkey";

                lcString += " \n ";

                // Add the filters
                lcString = lcString + " where type = 'C' " + lcFirmfilter + " ";

                lcString += "group by  städt,Company_ID,Company_Category,Company_Status,Company_Name,Contact_URL,Contact_highest_Level,Licensing_Agreement,Usergroup,Product \n";
                
                // Rows come back in client key order, so every file below lists clients in the
                // same order.
                lcString = lcString + " order by e.clientkey" + " ";
                

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcString, loLdcommon.gcConn);

                loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);

                // With no rows no file is created, and the caller gets a null result with the
                // no-record message.
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loLdcommon.gcErrormessage = Ldctxt.ldctxt.Norecordfound;
                    tblFilename = null;
                    if (loDatatable != null)
                        loDatatable.Dispose();
                    loDatatable = null;
                    return loClientdetail;
                }
                //***** csv ***** -- Client Details
                lcFullfilename = Path.Combine(lcFilepath, @"clientdetail." + loLdcommon.gcFirmnumber.Substring(0, 3) + "." + DateTime.Now.ToString("yyyyMMdd") + @"." + tcFilename + @"03.00.0000" + ".csv");
                loStreamwriter = new StreamWriter(lcFullfilename);
                liRowtotal = loDatatable.Rows.Count;
                liRowcount = 0;
                // The path is recorded in tblFilename with Result 0 before any line is written, so
                // a failure during the write still leaves the row in the table that the catch
                // block then discards.
                dr = tblFilename.NewRow();
                dr["FILEPATH"] = lcFullfilename;
                dr["Result"] = 0;
                tblFilename.Rows.Add(dr);

                for (int lnRowCount = 0; lnRowCount <= loDatatable.Rows.Count - 1; lnRowCount++)
                {
                    // This first file has no header line; each row is the client id and the joined
                    // user-defined values, each wrapped in double quotes.
                    loStreamwriter.WriteLine("\""+ loDatatable.Rows[lnRowCount]["client_id"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["userdefinedfields"].ToString().Trim() + "\"");
                    liRowcount = liRowcount + 1;
                }
       
                // The statistics record the file kind, path, source row total, rows written, file
                // size and last write time, and they are read before this writer is closed on the
                // next line.
                loLdcommon.setUserImportFilesstat(DateTime.Now,
                  "ClientDetail", lcFullfilename, "", "", 0, liRowtotal, liRowcount, (new FileInfo(lcFullfilename)).Length, File.GetLastWriteTime(lcFullfilename), 0, 0);
             
                if (loStreamwriter != null) loStreamwriter.Close();

                // Client Details with names
                lcFullfilename = Path.Combine(lcFilepath, @"clientdetailudf." + loLdcommon.gcFirmnumber.Substring(0, 3) + "." + DateTime.Now.ToString("yyyyMMdd") + @"." + tcFilename + @"02.11.0000" + ".csv");
                loStreamwriter = new StreamWriter(lcFullfilename);
                liRowtotal = loDatatable.Rows.Count;
                liRowcount = 0;
                dr = tblFilename.NewRow();
                dr["FILEPATH"] = lcFullfilename;
                dr["Result"] = 0;
                tblFilename.Rows.Add(dr);

                for (int lnRowCount = 0; lnRowCount <= loDatatable.Rows.Count - 1; lnRowCount++)
                {
                    // Field order here puts the user-defined values first, then client id and
                    // client name.
                    loStreamwriter.WriteLine("\"" + loDatatable.Rows[lnRowCount]["userdefinedfields"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["client_id"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["client_name"].ToString().Trim() + "\"");
                    

                    liRowcount = liRowcount + 1;
                }

                loLdcommon.setUserImportFilesstat(DateTime.Now,
                  "ClientDetail", lcFullfilename, "", "", 0, liRowtotal, liRowcount, (new FileInfo(lcFullfilename)).Length, File.GetLastWriteTime(lcFullfilename), 0, 0);

                if (loStreamwriter != null) loStreamwriter.Close();

                // Client Details with contacts
                lcFullfilename = Path.Combine(lcFilepath, @"clientdetailcontact." + loLdcommon.gcFirmnumber.Substring(0, 3) + "." + DateTime.Now.ToString("yyyyMMdd") + @"." + tcFilename + @"02.11.0000" + ".csv");
                loStreamwriter = new StreamWriter(lcFullfilename);
                liRowtotal = loDatatable.Rows.Count;
                liRowcount = 0;
                dr = tblFilename.NewRow();
                dr["FILEPATH"] = lcFullfilename;
                dr["Result"] = 0;
                tblFilename.Rows.Add(dr);

                for (int lnRowCount = 0; lnRowCount <= loDatatable.Rows.Count - 1; lnRowCount++)
                {
                    // Each client produces two lines, one for email and one for phone; the email
                    // line ends with a trailing comma and the phone line does not.
                    loStreamwriter.WriteLine("\"" + loDatatable.Rows[lnRowCount]["client_id"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["userdefinedfields"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["email_address"].ToString().Trim() + "\",");
                    loStreamwriter.WriteLine("\"" + loDatatable.Rows[lnRowCount]["client_id"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["userdefinedfields"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["phone_number"].ToString().Trim() + "\"");

                    // The counter rises once per client, not once per line, so this file holds
                    // twice as many lines as the count recorded for it.
                    liRowcount = liRowcount + 1;
                }

                loLdcommon.setUserImportFilesstat(DateTime.Now,
                  "ClientDetailContact", lcFullfilename, "", "", 0, liRowtotal, liRowcount, (new FileInfo(lcFullfilename)).Length, File.GetLastWriteTime(lcFullfilename), 0, 0);

                if (loStreamwriter != null) loStreamwriter.Close();

                // Client Details with user defined fields
                lcFullfilename = Path.Combine(lcFilepath, @"clientdetailfield." + loLdcommon.gcFirmnumber.Substring(0, 3) + "." + DateTime.Now.ToString("yyyyMMdd") + @"." + tcFilename + @"02.09.0000" + ".csv");
                loStreamwriter = new StreamWriter(lcFullfilename);
                // Unlike the first three files, this file and the next start with a header line
                // naming their columns.
                loStreamwriter.WriteLine("userdefinedfields,company_name");
                liRowtotal = loDatatable.Rows.Count;
                liRowcount = 0;
                dr = tblFilename.NewRow();
                dr["FILEPATH"] = lcFullfilename;
                dr["Result"] = 0;
                tblFilename.Rows.Add(dr);

                for (int lnRowCount = 0; lnRowCount <= loDatatable.Rows.Count - 1; lnRowCount++)
                {
                    loStreamwriter.WriteLine("\"" + loDatatable.Rows[lnRowCount]["userdefinedfields"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["company_name"].ToString().Trim() + "\"");


                    liRowcount = liRowcount + 1;
                }
                

                loLdcommon.setUserImportFilesstat(DateTime.Now,
                  "ClientDetail", lcFullfilename, "", "", 0, liRowtotal, liRowcount, (new FileInfo(lcFullfilename)).Length, File.GetLastWriteTime(lcFullfilename), 0, 0);

                if (loStreamwriter != null) loStreamwriter.Close();

                // Client Details with client keys
                lcFullfilename = Path.Combine(lcFilepath, @"clientdetailkey." + loLdcommon.gcFirmnumber.Substring(0, 3) + "." + DateTime.Now.ToString("yyyyMMdd") + @"." + tcFilename + @"02.09.0000" + ".csv");
                // Last of the five files; like the others it is built from the same result table,
                // so all five have the same number of clients.
                loStreamwriter = new StreamWriter(lcFullfilename);
                loStreamwriter.WriteLine("userdefinedfields,client_id");
                liRowtotal = loDatatable.Rows.Count;
                liRowcount = 0;
                dr = tblFilename.NewRow();
                dr["FILEPATH"] = lcFullfilename;
                dr["Result"] = 0;
                tblFilename.Rows.Add(dr);

                for (int lnRowCount = 0; lnRowCount <= loDatatable.Rows.Count - 1; lnRowCount++)
                {
                    loStreamwriter.WriteLine("\"" + loDatatable.Rows[lnRowCount]["userdefinedfields"].ToString().Trim() + "\",\"" + loDatatable.Rows[lnRowCount]["client_id"].ToString().Trim() + "\"");

                    liRowcount = liRowcount + 1;
                }

                loLdcommon.setUserImportFilesstat(DateTime.Now,
                  "ClientDetail", lcFullfilename, "", "", 0, liRowtotal, liRowcount, (new FileInfo(lcFullfilename)).Length, File.GetLastWriteTime(lcFullfilename), 0, 0);

                if (loStreamwriter != null) loStreamwriter.Close();

                // Close has already released the file, so this Dispose only clears up before the
                // writer reference is dropped.
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                lcString = null;
                dr = null;
                // The success message carries the number of clients exported, which is the only
                // count returned besides the table itself.
                loLdcommon.gcErrormessage = "Success - Client Details On Server " + loDatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                // The filled result table is returned to the caller, who takes over disposing it.
                return loDatatable;

            }
            catch (Exception Ex)
            {
                // The line number stays 0 unless the stack trace carries a _LINEERR: marker
                // followed by digits at a position past its start; those digits are then reported.
                Int32 lnLinenumber = 0;

                if (System.Text.RegularExpressions.Regex.IsMatch(Ex.StackTrace, @"_LINEERR:(\d+)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, @"_LINEERR:(\d+)").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, @"_LINEERR:(\d+)").Groups[1].Value);
                    }
                }

                loLdcommon.gcErrormessage = Ldctxt.ldctxt.ErrorMessage + Ex.Message + Environment.NewLine + Ldctxt.ldctxt.InmethodNamed
                    + System.Reflection.MethodBase.GetCurrentMethod().Name + Ldctxt.ldctxt.Atlinenumber + lnLinenumber.ToString();

                // The log entry includes the firm, the user and the SQL text in lcString at the
                // time of failure, which is the last query built if the error came after it.
                loLdcommon.WriteToErrorLog("Veldevio.ClientDetail", Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcString);


                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                // Closes any file still open from an interrupted write so the handle is released
                // before returning.
                if (loStreamwriter != null) loStreamwriter.Close();
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                tblFilename = null;
                // loClientdetail is never assigned, so every failure path returns null.
                return loClientdetail;
            }
            finally
            {
                // Runs after every return above, success or failure, leaving both the shared
                // adapter and the shared connection disposed and null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        
    }

   
}
