/*
 * Exports client-detail rows for one firm into pipe-delimited text files, one file for each
 * consecutive run of rows that share a cMainBranch value. The method first checks the connection
 * and process bitness and resolves the output folder. It then builds optional IN filters with
 * bound parameters and a role clause from the session state held in loLdcommon, and runs one
 * query. It reads the stored filename list, writes the files and adds each new filename to that
 * list. Every exit path runs the finally block, which disposes the shared adapter and connection
 * and sets them to null, so each call needs a freshly opened loLdcommon.gcConn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Runtime.InteropServices;

namespace Veldevio
{
    public partial class clientdetail : BLL.BllDisposable
    {
        #region "New Feature "

        /// <summary>
        /// Returns the filled query rows, or null on failure or on an empty result, with the reason
        /// left in loLdcommon.gcErrormessage; tblFrontfileexport is filled only on success. When a
        /// tnEntire flag equals 0, its matching ';'-separated list filters the query; any other
        /// value leaves that dimension unfiltered.
        /// </summary>
        public DataTable Frontendprefexport(Ldcommon.ldclasslibrary loLdcommon, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter, int tnEntireFamily, string tcFamilyfilter, int tnEntiredealer, string tcDealerfilter, int tnEntireteam, string tcTeamfilter, int tnEntireintroducer, string tcIntrofilter, int tnEntireRelationship, string tcRelationfilter, int tnEntiresubfamily, string tcSubfamilyfilter, int tnSoftwareprovider, string tcComFirmnumber, string tcPeriodicityfilter, string tcFilepath, string tcVersioncontrol, int tnTemplateselection, out DataTable tblFrontfileexport)
        {

            //Declation for Variables/objects
            tblFrontfileexport = null;
			// Declared outside the try so the catch can send the last statement text to the error
			// log.
			string cSQL = string.Empty;
			
            // Held outside the try so the catch can close a file that was only partly written.
            StreamWriter lofile = null;
            DataTable loDatatable, curDatatable;
            string cWHERESUBFAMILY, cWHEREFAMILY, cWHEREBRANCH, cWHEREZONE, cWHEREREGION, cWHEREDEALER, cWHERETEAM, cWHEREINTRODUCER, cWHERERELATIONSHIP, cWHEREPERIODICITY, cLwhere, cWherehierarchy;
            string cMainbranch;
            string lcFilepath;
            DataRow dr;
            string fname;

            try
            {

                //To check the Connection
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // This early return still runs the finally block, which disposes gcConn and
                    // sets it to null even though it was never opened here.
                    loLdcommon.gcErrormessage = "Open Connection First";
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS this check is
                // skipped entirely.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Application not in 64 bit mode";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                //Initalization of Variables/objects
                loDatatable = new DataTable();
                curDatatable = new DataTable();
                // The filter lists are bound, one parameter per code.
                List<OracleParameter> loParameters = new List<OracleParameter>();
                cWHERESUBFAMILY = string.Empty;
                cWHEREFAMILY = string.Empty;
                cWHEREBRANCH = string.Empty;
                cWHEREZONE = string.Empty;
                cWHEREDEALER = string.Empty;
                cWHERETEAM = string.Empty;
                cWHEREINTRODUCER = string.Empty;
                cWHERERELATIONSHIP = string.Empty;
                cWHEREPERIODICITY = string.Empty;
                cWHEREREGION = string.Empty;
                // cWherehierarchy is built by appending, so it must start empty.
                cWherehierarchy = string.Empty;
                lcFilepath = string.Empty;

                //25-Oct-2021 N032 - Check Directory exists or not to place the input file
                if (tcFilepath.Trim() == "")
                    lcFilepath = System.IO.Path.GetTempPath();
                else
                    lcFilepath = tcFilepath.Trim();

                //25-Oct-2021 N032 - Directory Creation 
                if (!System.IO.Directory.Exists(lcFilepath))
                {
                    // The folder is created only when missing; a blank tcFilepath falls back to
                    // the user temp folder.
                    if (loLdcommon.Createdirectory(lcFilepath) == false)
                        return null;
                }

                //Family
                if (tnEntireFamily == 0)
                    cWHEREFAMILY = " AND familycode IN (" + AddListParameters(tcFamilyfilter, "family", loParameters, ';') + ") ";

                //Dealer
                if (tnEntiredealer == 0)
                    cWHEREDEALER = " AND dealercode IN (" + AddListParameters(tcDealerfilter, "dealer", loParameters, ';') + ") ";

                //TeamLeader
                if (tnEntireteam == 0)
                    cWHERETEAM = " AND teamleadercode IN (" + AddListParameters(tcTeamfilter, "team", loParameters, ';') + ") ";

                //Introducer
                if (tnEntireintroducer == 0)
                    cWHEREINTRODUCER = " AND introducercode IN (" + AddListParameters(tcIntrofilter, "introducer", loParameters, ';') + ") ";

                //Relationship
                if (tnEntireRelationship == 0)
                    cWHERERELATIONSHIP = " AND relationshipcode IN (" + AddListParameters(tcRelationfilter, "relationship", loParameters, ';') + ") ";

                // Subfamily filter, enabled by tnEntiresubfamily equal to 0 like the others.
                if (tnEntiresubfamily == 0)
                    cWHERESUBFAMILY = " AND csubfamilycode IN (" + AddListParameters(tcSubfamilyfilter, "subfamily", loParameters, ';') + ") ";

                //24-AUG-2022 24-AUG-2022 for similar like function
                if (!string.IsNullOrEmpty(tcPeriodicityfilter))
                {
                    // Unlike the other filters, periodicity has no tnEntire flag: a null or empty
                    // list means no filter, and any text turns the filter on.
                    cWHEREPERIODICITY = " AND PERIODICITYCODE  IN (" + AddListParameters(tcPeriodicityfilter, "periodicity", loParameters, ';') + ") ";
                }

                //Zone
                if (tnEntireZone == 0)
                {
                    // Hierarchy filter                    
                    cWherehierarchy += " AND companycode IN (";
                    // The company-code subquery text goes into cWherehierarchy, which is placed in
                    // the SQL ahead of the zone clause.
                    cWherehierarchy += " SELECT DISTINCT ZONECOLL FROM SACCDEF WHERE";
                    cWherehierarchy += " MY_BRANCH IN (";
                    cWherehierarchy += " SELECT BRANCH_CODE FROM SYS_PARENT_BRANCH_MASTER WHERE";

                    // Zone Level
                    cWHEREZONE = " AND zonecode IN (" + AddListParameters(tcZonefilter, "zone", loParameters, ';') + ") ";
                }

                // Region level
                if (tnEntireregion == 0)
                {
                    // With a zone filter active, the region filter is only an IN clause; without
                    // one, the company-code subquery opening is appended to cWherehierarchy first.
                    if(tnEntireZone==0)
                        cWHEREREGION = " AND regioncode IN (" + AddListParameters(tcRegionfilter, "region", loParameters, ';') + ") ";
                    else
                    {
                        cWherehierarchy += " AND companycode IN (";
                        cWherehierarchy += " SELECT DISTINCT ZONECOLL FROM SACCDEF WHERE";
                        cWHEREREGION = " AND regioncode IN (" + AddListParameters(tcRegionfilter, "region", loParameters, ';') + ") ";
                    }
                }


                //Branch
                if (tnEntirebranch == 0)
                    cWHEREBRANCH = cWHEREBRANCH + " AND branchcode IN (" + AddListParameters(tcBranchfilter, "branch", loParameters, ';') + ") ";

                //16-May-2022 Filter the export based on role
                cLwhere = string.Empty;
                // The role clause applies only to branch ids that start with "H", other than
                // "H001"; "H001" and non-H ids get no role restriction. An empty gcBranchid makes
                // Substring throw, which lands in the catch.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H001")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            // The leading '' gives the list a first element, so every code can be
                            // added with a comma before it.
                            cLwhere = " AND (''";
                            for (int loidx = 0; loidx <= loLdcommon.gaSubbranchho.Length - 1; loidx++)
                            {
                                cLwhere += ",'" + SqlLiteral(loLdcommon.gaSubbranchho[loidx]) + "'";
                                // After each code, the loop peeks at the next entry: a non-blank
                                // entry adds "|", and a blank entry closes the list with ")" and
                                // ends the loop. For ["A","B",""], this gives " AND
                                // ('','A'|,'B')".
                                if (loidx + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[loidx + 1].Trim() != string.Empty)
                                        cLwhere += "|";
                                    else
                                    {
                                        cLwhere += ")";
                                        break;
                                    }
                                }
                            }
                            //11-Jul-2022
                            //If role filter set then it search the subbranch list from branch interior link master 
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                // The second list is built only when at least one of the seven
                                // role-filter flags equals 1.
                                int lnIndex = 0;
                                cLwhere += " AND $HOBR=''";
                                for (lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                {
                                    // Only one prefix applies to every code, chosen in this order:
                                    // family, subfamily, dealer, current dealer, team leader,
                                    // introducer. When the family and dealer flags are both set,
                                    // only $BROJCOL is used.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        cLwhere += ",'$BROJCOL" + SqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        cLwhere += ",'$BRGFAMILY" + SqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        cLwhere += ",'$BRDEFFAMILY" + SqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        cLwhere += ",'$BRCOMFAMILY" + SqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        cLwhere += ",'$BRZOCFAMILY" + SqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        cLwhere += ",'$TOWNCODE" + SqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + "'";
                                    }
                                    else
                                    {
                                        // Reached when only the relationship flag is set, because
                                        // none of the branches above tests gnRelationshipfilter;
                                        // the codes then go in without a prefix.
                                        cLwhere = cLwhere + ",'" + SqlLiteral(loLdcommon.gaSubbranchcode[lnIndex]) + "'";
                                    }

                                    // Uses the same peek-ahead rule as the gaSubbranchho loop: the
                                    // first blank entry closes the list and stops the loop.
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            cLwhere += "|";
                                        }
                                        else
                                        {
                                            cLwhere += ")";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-sub-HO users under an H branch id see only their own branch
                            // code.
                            cLwhere = " AND branchcode IN( '" + SqlLiteral(loLdcommon.gcBranchcode) + "')";
                        }
                    }
                }

                //Query Based On ORACLE
                cSQL = "";
                // The writer loop reads columns by name from the filled table, including
                // CCUSTCODE, CFAMILYCODE and cMainBranch. Each one must be present in the result,
                // or the DataRow indexer throws an ArgumentException into the catch.
                cSQL += "select siorqs(JOINCOLL) Companyname,OFFICECODE,BRANCHCODE,BRANCHNAME,SORACODE,PeriodicityCode,";
                cSQL += "NRCCODE,NRCNAME,ZONECODE,ZONECODE||'-'||Zonename Zonename,";
                cSQL += "REGIONCODE,(Select oname from OXSDEFREGION where Onrccode=@S And Oregion=@P And Regionname not like '***%' And Substr(Oregion,1,1)||'001'=NRCCODE) RegionName,";
                cSQL += "TANKCODE,TANKNAME,LEVELCODE,LEVELNAME,";
                cSQL += "PENDCODE,PENDNAME,TEAMLEADERCODE,TEAMLEADERNAME,";
                cSQL += "TOWNCODE,TOWNNAME,FAMILYCODE,FAMILYNAME,FAMILYMAXLIMIT,";
                cSQL += "DEALERCODE,DEALERNAME,TEAMINGDATE,OFFICE_NAME,";
                cSQL += "RELATIONSHIPCODE,RELATIONSHIPNAME,ZRANK,ZIntroDate,ZTeamCode,";
                cSQL += "ZMonthlyCreditDays,BusinessPartnerid,C101PartnerStatus,COMPLIANCESERVICECODE,NOMINEECOMPLIANCESERVICECODE,";
                cSQL += "siorqs(JOINCOLL) Companyname,FIRMNUMBER,TELEPH1,TELEPH2,TELEPH3,TELEPH4,TELEFAX,CREATEPROJECTCODE,CSUBFAMILYCODE,CSUBFAMILYNAME,ACTIVITYCODE        ";
                cSQL += "FROM VIEW_CLIENTDETAIL WHERE ";
                // The firm number is the only condition that is always present. It is put in as
                // literal text through SqlLiteral, not as a bound parameter.
                cSQL = cSQL + " firmnumber =('" + SqlLiteral(tcComFirmnumber) + "') " + cLwhere;
                // The clause order is firm, role, hierarchy, zone, region, branch, then the code
                // filters and periodicity. Each clause starts with " AND ", so any clause can be
                // left empty.
                cSQL = cSQL + cWherehierarchy + cWHEREZONE + cWHEREREGION + cWHEREBRANCH;
                cSQL = cSQL + cWHEREFAMILY + cWHEREDEALER + cWHERETEAM + cWHEREINTRODUCER + cWHERERELATIONSHIP + cWHERESUBFAMILY;
                //24-AUG-2022 PeriodicityCode added for similar like function
                cSQL = cSQL + cWHEREPERIODICITY;
                // The file split depends on this ordering: only adjacent rows with the same
                // cMainBranch share a file.
                cSQL += " ORDER BY BRANCHCODE,FAMILYCODE";
                      
                //Fills the returned data to General dataset
                loLdcommon.moDataadapter = new OracleDataAdapter(cSQL, loLdcommon.gcConn);
                // BindByName makes Oracle match the parameters from loParameters by name rather
                // than by their order in the list.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParameter in loParameters)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParameter);
                }
                loLdcommon.moDataadapter.Fill(loDatatable);

                // With no rows, nothing is written and both out values are null; the connection is
                // closed here and then disposed again in finally.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No rows found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    curDatatable?.Dispose();
                    curDatatable = null;
                    tblFrontfileexport?.Dispose();
                    tblFrontfileexport = null;
                    return null;
                }

                // The stored filenames load first, ordered by LINENUM; the names created in this
                // run are appended after them.
                cSQL = "SELECT FILENAME from SREFPREFFLNM ORDER BY LINENUM";
                loLdcommon.moDataadapter = new OracleDataAdapter(cSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(curDatatable);
                loLdcommon.gcErrormessage = "TOTAL ROWS FOUND  :" + loDatatable.Rows.Count;
                // The connection closes before any file I/O, so writing the files holds no open
                // database connection.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                //16-Apr-13 T1 gcFilename -new logic 
                fname = lcFilepath + @"\EXP" + Convert.ToString(loDatatable.Rows[0]["cMainBranch"]).Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("ddMMyyhhmmss") + ".txt";

                // Adds the first file's name to the returned list before anything is written to
                // that file.
                dr = curDatatable.NewRow();
                dr["FILENAME"] = fname;
                curDatatable.Rows.Add(dr);

                // Tracks the cMainBranch value of the current file; a change of this value starts
                // a new file.
                cMainbranch = Convert.ToString(loDatatable.Rows[0]["cMainBranch"]);

                // StreamWriter(string) creates the file or overwrites an existing one.
                lofile = new StreamWriter(fname);
                // Example: rows with cMainBranch values B01, B01, B02 produce two files,
                // EXPB01_... with two lines and EXPB02_... with one line.
                for (int liRowIndex = 0; liRowIndex <= loDatatable.Rows.Count - 1; liRowIndex++)
                {
                    //16-Apr-13 T1 gcFilename -new logic 
                    if (cMainbranch != Convert.ToString(loDatatable.Rows[liRowIndex]["cMainBranch"]))
                    {
                        // Closing flushes the previous file before the variable is pointed at the
                        // next writer.
                        if (lofile != null)
                            lofile.Close();
                        cMainbranch = Convert.ToString(loDatatable.Rows[liRowIndex]["cMainBranch"]);

                        // The timestamp has second resolution and uses the 12-hour "hh". If the
                        // same cMainBranch shows up again later in the same second, the earlier
                        // file of that name is overwritten.
                        fname = lcFilepath + @"\EXP" + Convert.ToString(loDatatable.Rows[liRowIndex]["cMainBranch"]).Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("ddMMyyhhmmss") + ".txt";

                        dr = curDatatable.NewRow();
                        dr["FILENAME"] = fname;
                        curDatatable.Rows.Add(dr);

                        lofile = new StreamWriter(fname);

                    }
                    // Version "004" writes a short three-field line that ends with "|". Every
                    // other value writes the full record, whose last field, PeriodicityCode, has
                    // no trailing pipe. Convert.ToInt32 on CFAMILYCODE throws on DBNull or
                    // non-numeric text, which aborts the export into the catch.
                    if (tcVersioncontrol.Trim() == "004")
                        lofile.WriteLine(Convert.ToString(loDatatable.Rows[liRowIndex]["OFFICECODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CCUSTCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CSUBCUSTCODE"]).Trim() + "|");
                    else
                        lofile.WriteLine(Convert.ToString(loDatatable.Rows[liRowIndex]["OFFICECODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CCUSTCODE"]).Trim() + "|" + Convert.ToString(Convert.ToInt32(loDatatable.Rows[liRowIndex]["CFAMILYCODE"])).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["NRCCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["ZONECODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["REGIONCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TANKCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["LEVELCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["PENDCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TEAMLEADERCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TOWNCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["FAMILYCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["FAMILYMAXLIMIT"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["DEALERCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TEAMINGDATE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["RELATIONSHIPCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["ZRANK"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["ZINTRODATE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["ZTEAMCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["ZMONTHLYCREDITDAYS"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["BusinessPartnerid"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["C101PartnerStatus"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["COMPLIANCESERVICECODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["NOMINEECOMPLIANCESERVICECODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CFAMILYNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["DEALERNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["PENDNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TEAMLEADERNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["NRCCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TOWNNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["LEVELNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["ZONENAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["REGIONNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TANKNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["RELATIONSHIPNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CFAMILYCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["FIRMNUMBER"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TELEPH1"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TELEPH2"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TELEPH3"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TELEPH4"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["TELEFAX"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["Zintrocode"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CREATEPROJECTCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CSUBFAMILYCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["CSUBFAMILYNAME"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["ACTIVITYCODE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[liRowIndex]["PeriodicityCode"]).Trim());
                }

                // Closes the last file; the files before it were closed in the loop when their
                // branch changed.
                if (lofile != null)
                    lofile.Close();
                lofile?.Dispose();
                lofile = null;

                // The copy keeps the returned filename table valid after curDatatable is disposed
                // on the next line.
                tblFrontfileexport = curDatatable.Copy();
                curDatatable?.Dispose();
                curDatatable = null;
				cSQL = null;

                // loDatatable is not disposed here, so the caller owns the returned table.
                return loDatatable;
            }
            catch (Exception loEx)
            {
                Int64 lnErrline = 0;
                // Pulls the first "line N" from the stack trace; N stays 0 when the trace has no
                // line information.
                if (Regex.IsMatch(loEx.StackTrace, @"line (\d+)"))
                {
                    // A match at index 0 is ignored, so only a match later in the trace text is
                    // used.
                    if (Regex.Match(loEx.StackTrace, @"line (\d+)").Index > 0)
                    {
                        // The captured digits are parsed as Int32 and stored in an Int64 holder.
                        lnErrline = Convert.ToInt32(Regex.Match(loEx.StackTrace, @"line (\d+)").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + loEx.Message + Environment.NewLine + "Function : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " and the error Line is : " + lnErrline.ToString();
                // cSQL holds whichever statement was last assigned, either the main export query
                // or the filename query.
                loLdcommon.WriteToErrorLog("ERROR", loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, cSQL);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // A failure in the middle of the loop leaves the files written so far on disk;
                // this only releases the open writer.
                lofile?.Close();
                lofile?.Dispose();
                lofile = null;
                // On any exception both out values are null, including files already listed in
                // curDatatable.
                tblFrontfileexport = null;
                return null;
            }
            finally
            {
                // Runs after every return above, so moDataadapter and gcConn are always left null
                // on loLdcommon.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed here, not just closed, so it cannot be reopened; the
                // caller must assign a new one before the next call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
