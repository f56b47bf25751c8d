/*
 * Exports margin trading facility positions held before a trading date into CSV files in a working
 * folder, and returns both the rows and the file paths to the caller. Ftmtfposition first checks
 * the shared Oracle connection and the process bitness, then reads the FT settings from the
 * Developer table and runs one two-part position query. It walks the result twice: once to write
 * SESSION.CSV files, and once to route each row into a list file or a NEW list file, with optional
 * MASTER copies. Both passes start a new file whenever the row's constant value changes, and each
 * finished file is recorded through setUserImportFilesstat. The connection and data adapter held
 * on the Ldcommon object are disposed and cleared on every exit, so each call needs a freshly
 * opened connection.
 */
using System;
using System.IO;
using System.Data;
using Ldcommon;
using LdAddon;
using BLL;

namespace Veldevio
{
    public partial class clientdetail : BllDisposable
    {
        /// <summary>
        /// Returns a DataSet of two tables. The first holds the FT Developer rows, followed by one
        /// added row per written file path in its constant column. The second holds the exported
        /// position rows. The method returns null, with gcErrormessage set, when the connection is
        /// not open, when the process is 32-bit on a 64-bit OS, when the folder cannot be created,
        /// when the query finds nothing, or when any step throws.
        /// </summary>
        public DataSet Ftmtfposition(int tnOptionselected, string tcFilepath, string tcFilename, Ldcommon.ldclasslibrary loLdcommon, int tnProductcode, DateTime tdTransactiondate, string tcVersioncontrol, string tcBackend, LdAddon.ldclasslibrary loLdAddon, int tnIgnoreprovider, DateTime tdMarketdate, int tnIpaddress, int tnVarmargin, int tnHasindicator, string tcExchangecode, string tcBooktypecode, string tcExchangeoperation, int tnDealermaster, int tnDealerfrontcode, int tnLowestdealer, int tnUsecommonscripmaster, int tnPartialsquareoff)
        {
            // Up to four writers can be open at once: the current session or list file, the NEW
            // list file, and the MASTER and MASTERNEW files when tnIpaddress is 1. They are
            // declared outside the try, so the catch block can close whichever ones were opened
            // before a failure.
            StreamWriter loStreamwriter = null;
            StreamWriter loStreamwriter1 = null;
            StreamWriter loStreamwriter2 = null;
            StreamWriter loStreamwriter3 = null;

            string lcCommand = string.Empty;
            string lcFilepath;
            string lcSession;
            string lcSessioncode;
            string lcClients;
            string lcText;
            string lcFilename;
            string lcTextnew;
            long lnMasterclients;
            long lnSlaveclients;
            long lnClientson;
            long lnClientsnew;

            int lnI;
            int lnreccount;
            int lnCounter;
            int lnRec;
            DataSet loDataset;
            DataTable loDevdatatable = null;
            DataRow loConrow;

            DataTable loDatatable = null;

            try
            {
                // The DataSet is filled and returned only on success; on the no-records path both
                // tables are disposed instead.
                loDataset = new DataSet();
                loDatatable = new DataTable();
                loDevdatatable = new DataTable();

                // An unopened connection ends the call at once. The finally block still disposes
                // gcConn and sets it to null, so the caller gets no connection back on this path
                // either.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Db connection error";
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS stops the export. A 32-bit OS, or a 64-bit
                // process, passes through.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please ensure 64-bit Export!";

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // A blank or whitespace-only path falls back to the temp folder; otherwise the
                // trimmed path is used. Every output file is later named as this folder plus a
                // backslash plus its file name. A null tcFilepath throws here and is handled by
                // the catch block.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                // A missing folder is created. If creation fails, the error is logged under the FT
                // Export tag, the connection is closed and null is returned from inside this inner
                // handler, without reaching the outer catch.
                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception oException)
                    {
                        loLdcommon.gcErrormessage = "Error creating directory " + lcFilepath + " in FT Export module : Please contact support.";
                        loLdcommon.WriteToErrorLog("FT Export", oException.StackTrace, loLdcommon.gcErrormessage, "", "", lcCommand);

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Loads the FT configuration rows from Developer. NVL turns null columns into a
                // single space, only rows with a non-null CONSTANT are kept, and the rows are
                // sorted by CONSTANT. This table becomes the first table of the returned DataSet,
                // and the file paths written later are appended to it as extra rows.
                lcCommand = "SELECT NVL(DEVCODE, ' ') AS DEVCODE,NVL(ASSIGNDEV,' ') AS ASSIGNDEV," +
                            "NVL(CONSTANT, ' ') AS CONSTANT," +
                            "NVL(CONSTANTCD, ' ') as CONSTANTCD From Developer  WHERE NVL(DEVCODE, ' ') = 'FT' AND CONSTANT is not null ORDER BY CONSTANT";
                // Keeping the adapter on loLdcommon lets the finally block dispose it; the
                // position query assigns a second adapter to the same field.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDevdatatable);

                lcText = string.Empty;
                lcClients = string.Empty;
                // The branch-scope SQL fragments are built only for branch ids that start with H
                // and are not H99. An empty gcBranchid makes Substring throw, which ends in the
                // catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1).Equals("H"))
                {
                    if (loLdcommon.gcBranchid != "H99")
                    {
                        // With gnSubho set to 1, lcText becomes an IN list over gaSubbranchho,
                        // with each code in single quotes. For the codes A and B followed by a
                        // blank entry, the text ends as IN ( 'A', 'B' AND BRANCH.SUBHOCODE <>
                        // BRANCH.HOCODE). If no later entry is blank, the loop stops after the
                        // last code and the closing text is never added.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcText = "(SELECT '1' ROWID,(BRANCH.HOCODE) As ParentCode, (BRANCH.SUBHOCODE) As ChildCode From BRANCH Where BRANCH.HOCODE IN (";
                            for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                            {
                                lcText = lcText + " '" + loLdcommon.gaSubbranchho[lnI] + "'";

                                if ((lnI + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                {
                                    if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                    {
                                        lcText = lcText + ",";
                                    }
                                    else
                                    {
                                        lcText = lcText + " AND BRANCH.SUBHOCODE <> BRANCH.HOCODE)";
                                        break;
                                    }
                                }
                            }

                            // Any one of the seven filter flags turns on the lcClients fragment,
                            // which is built over gaSubbranchcode the same way as lcText. Every
                            // branch of the if chain below appends the same quoted code, so which
                            // flag is set does not change the text.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lnI = 0;
                                lcClients += "(SELECT '1' ROWID,(BRANCH.HOCODE) As ParentCode, (BRANCH.SUBHOCODE) As ChildCode From BRANCH Where BRANCH.HOCODE IN (";
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcClients = lcClients + " '" + loLdcommon.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcClients = lcClients + " '" + loLdcommon.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcClients = lcClients + " '" + loLdcommon.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcClients = lcClients + " '" + loLdcommon.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcClients = lcClients + " '" + loLdcommon.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcClients = lcClients + " '" + loLdcommon.gaSubbranchcode[lnI] + "'";
                                    }
                                    else
                                    {
                                        lcClients = lcClients + " '" + loLdcommon.gaSubbranchcode[lnI] + "'";
                                    }

                                    if ((lnI + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcClients = lcClients + ",";
                                        }
                                        else
                                        {
                                            lcClients = lcClients + " AND BRANCH.SUBHOCODE <> BRANCH.HOCODE)";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without gnSubho, lcText gets a UNION clause that names only
                            // gcBranchcode, and the IN list is left open after that code.
                            lcText = lcText + " UNION (SELECT '1' ROWID, (BRANCH.HOCODE) As ParentCode, (BRANCH.SUBHOCODE) As ChildCode From BRANCH  Where BRANCH.HOCODE IN ('" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // The position query is two SELECTs joined by UNION ALL. Both read OPENP with
                // client and product joins and two branch joins: BRANCH01 is the position's branch
                // and BRANCH02 is the client's home branch. Both are limited to the bound exchange
                // code and firm number.
                lcCommand = string.Empty;
                lcCommand += " SELECT ";
                lcCommand += " max(OPENP.CMOPDT) as CMID,OPENP.PRODCD,PRODUCT.PRODCD as PRODUCT_PRODCD, PRODUCT.TYPECODE,";
                lcCommand += " OPENP.SETTNO,OPENP.SETTNOC,OPENP.CLTCD,CLIENTS.CLTCD AS CLIENTS_CLTCD, CLIENTS.SHORTNAME, OPENP.QNTY,";
                lcCommand += "  OPENP.NETPRICE,OPENP.RATE, OPENP.BKBRK, PRODUCT.SCRIP_CD,PRODUCT.MULTIPLIER,";

                // With tnPartialsquareoff set to 1, the branch, quantity, rate and client-grouping
                // columns of the first SELECT are folded with GROUP_CONCAT, and some aliases
                // differ, such as Brokerage_Rate in place of BRKRATE01. Otherwise those columns
                // are selected as they are. The second SELECT always uses the plain column list.
                if (tnPartialsquareoff == 1)
                {
                    lcCommand += " GROUP_CONCAT(OPENP.BRANCHCD) as BRANCH01,GROUP_CONCAT(OPENP.TRADEQTY) as TRADEQTY,";
                    lcCommand += " GROUP_CONCAT(OPENP.BROKCLOS) as BKRATE01,";
                    lcCommand += " GROUP_CONCAT(OPENP.BRKRATE01) as Brokerage_Rate,GROUP_CONCAT(OPENP.BKBR) as BKBUY,";
                    lcCommand += " GROUP_CONCAT(OPENP.BKRATE) as BKBUYRATE,GROUP_CONCAT(OPENP.BKRATE01) as BKSLRATE,";
                    lcCommand += " GROUP_CONCAT(OPENP.BRKRATE) as BRKRATE,";
                    lcCommand += " GROUP_CONCAT(BRANCH01.SUBhoCODE) as SUBhoCODE,GROUP_CONCAT(CLIENTS.FAMILY) as FAMILY,";
                    lcCommand += " GROUP_CONCAT(CLIENTS.CONTPERSON) as CONTPERSON, GROUP_CONCAT(BRANCH02.SUBHOCODE) as SUBHOCODE,";
                    lcCommand += " GROUP_CONCAT(BRANCH02.BRANCHCODE) as BRANCHCODE,GROUP_CONCAT(CLIENTS.INTRODUCEBY) as INTRODUCEBY,";
                    lcCommand += " GROUP_CONCAT(CLIENTS.RELATIONSHIPMGR) as RELATIONSHIPMGR FROM OPENP";
                }
                else
                {
                    lcCommand += " OPENP.BRANCHCD AS BRANCH01,OPENP.TRADEQTY AS TRADEQTY,OPENP.BROKCLOS AS BKRATE01,OPENP.BRKRATE01 as BRKRATE01 ," +
                    "OPENP.BKBR AS BKBUY,OPENP.BKRATE AS BKBUYRATE,OPENP.BKRATE01 AS BKSLRATE,OPENP.BRKRATE AS BRKRATE,BRANCH01.SUBHOCODE AS SUBhoCODE,CLIENTS.FAMILY,CLIENTS.CONTPERSON," +
                    "BRANCH02.SUBHOCODE AS SUBHOCODE,BRANCH02.BRANCHCODE AS BRANCHCODE,CLIENTS.INTRODUCEBY AS INTRODUCEBY, CLIENTS.RELATIONSHIPMGR AS RELATIONSHIPMGR FROM OPENP";
                }

                lcCommand += " INNER JOIN CLIENTS ON OPENP.CLTCD=CLIENTS.CLTCD ";
                lcCommand += " INNER JOIN PRODUCT ON OPENP.PRODCD = PRODUCT.PRODCD ";
                lcCommand += " INNER JOIN BRANCH AS BRANCH01 ON OPENP.BRANCHCD = BRANCH01.BRANCHCODE ";
                lcCommand += " LEFT OUTER JOIN EXCODE02 ON PRODUCT.EXCH = EXCODE02.EXCH AND PRODUCT.SUBTYPE=EXCODE02.SUBTYPE ";
                lcCommand += " LEFT OUTER JOIN BRANCH AS BRANCH02 ON CLIENTS.BRANCHCD = BRANCH02.BRANCHCODE ";
                // Both halves keep only rows with trade type F, source T, quantity above zero, an
                // empty frmpasset, opiscfd other than 1, an active client, a positive multiplier,
                // a charge type other than EXP, and provisional check P with status D.
                lcCommand += " WHERE EXCODE02.EXCHCD = :exchcd ";
                lcCommand += " AND OPENP.tradeatcode ='F' AND OPENP.SOURCEP = 'T' AND OPENP.QNTY > 0 AND OPENP.frmpasset = '' ";
                lcCommand += " AND NVL(OPENP.opiscfd, '0') <> '1' ";
                lcCommand = lcCommand + " AND (BRANCH01.HOCODE =:firmno OR BRANCH02.HOCODE =:firmno)";
                // The transaction date goes into the SQL text as a dd/MM/yyyy literal, parsed by
                // to_date with the same mask. The exchange code and firm number are bound as
                // parameters instead.
                lcCommand = lcCommand + " AND OPENP.CMDT <to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/MM/yyyy')";
                lcCommand += "  AND NVL(CLIENTS.DEACTIVE,'N') = 'N' AND PRODUCT.MULTIPLIER > 0 ";
                // Unless tnIgnoreprovider is nonzero, a row is kept only when SORDERP holds an
                // entry for the same product with SCTAKEN 9 on one of the branch dates worked out
                // by the PROCESS package functions.
                if (tnIgnoreprovider == 0)
                {
                    lcCommand += " AND EXISTS (SELECT 'X' FROM SORDERP WHERE SORDERP.CMDT IN (PROCESS.GETBRANCHDATE(:firmno ,'" + tdTransactiondate.ToString("dd/MM/yyyy") + "', " + "PROCESS.GETPARENTBRANCH(OPENP.BRANCHCD),:firmno), " +
                                   " PROCESS.GETBRANCHDATE(:firmno ,'" + tdTransactiondate.ToString("dd/MM/yyyy") + "',OPENP.BRANCHCD,:firmno),PROCESS.GETBRANCHPARENT(PROCESS.GETBRANCHPARENT(OPENP.BRANCHCD))) " +
                                   " AND SORDERP.PRODCD = OPENP.PRODCD AND SORDERP.SCTAKEN = '9')";
                }

                lcCommand += " AND TRIM(CLIENTS.CHRGTYP) <> 'EXP' ";
                // This first half keeps clients whose branch date is earlier than the current date
                // of the position's branch. The second half tests for equality instead, so a row
                // can pass this test in at most one half.
                lcCommand += "  AND process.getbranchdate(:firmno, '" + tdTransactiondate.ToString("dd/MM/yyyy") + "', '',CLIENTS.BRANCHCD,2) < PROCESS.GETCURRENTBRANCH(BRANCH01.BRANCHCODE) ";

                lcCommand += "  AND BRANCH02.HOCODE =:firmno ";
                lcCommand += "  AND OPENP.CHKPROV='P' AND OPENP.PROVSTATUS = 'D' ";
                // The nested subqueries limit each first-half row to CMOPDT values no later than
                // the latest one for the client's branch, family and group. They also tie it to
                // the highest SETTNO and SETTNOC among MC or VT positions with quantity above zero
                // for the same branch and client.
                lcCommand += "  AND OPENP.CMOPDT<=(SELECT MAX(OPENP.CMOPDT) FROM CLIENTS CLIENTS1 WHERE OPENP.CLTCD=CLIENTS1.CLTCD ";
                lcCommand += "  AND CLIENTS1.BRANCHCD=CLIENTS.BRANCHCD AND CLIENTS1.FAMILY=CLIENTS.FAMILY ";
                lcCommand += "  AND OPENP.PRODCD = PRODUCT.PRODCD AND OPENP.SETTNO = CLIENTS1.SUBCTGRY AND OPENP.SETTNOC = CLIENTS1.CATEGORY ";
                lcCommand += "  AND OPENP.CMOPDT <to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/MM/yyyy') AND NVL(CLIENTS1.GROUPCODE,' ') = NVL(Clients.GROUPCODE,' ')   ";
                lcCommand += "  AND OPENP.SETTNO=(SELECT MAX(OP1.SETTNO) FROM OPENP OP1 where OP1.BRANCHCD=OPENP.BRANCHCD ";
                lcCommand += "  AND OP1.CLTCD=CLIENTS1.CLTCD AND OP1.QNTYTYPE IN ('MC','VT') AND OP1.QNTY>0 ";
                lcCommand += "  AND OP1.CMOPDT <to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/MM/yyyy'))  ";
                lcCommand += "  AND OPENP.SETTNOC=(SELECT MAX(OP1.SETTNOC) FROM OPENP OP1 where OP1.BRANCHCD=OPENP.BRANCHCD  ";
                lcCommand += "  AND OP1.CLTCD=CLIENTS1.CLTCD AND OP1.QNTYTYPE IN ('MC','VT') AND OP1.QNTY>0)) ";
                lcCommand += " GROUP BY OPENP.CMOPDT ";
                lcCommand += "  AND OPENP.CLTCD=CLIENTS.CLTCD HAVING (OPENP.SETTNO>0 or OPENP.SETTNOC>0) ";
                // The second half takes positions whose SETTNO and SETTNOC are both 1 and whose
                // client has PROVLEDGER set to Y. Its CMDT must also be the latest one before the
                // transaction date for the same branch, client, product and settlement pair.
                lcCommand += " UNION ALL (SELECT OPENP.CMOPDT as CMID,OPENP.PRODCD,PRODUCT.PRODCD as PRODUCT_PRODCD, PRODUCT.TYPECODE,OPENP.SETTNO,OPENP.SETTNOC,OPENP.CLTCD,CLIENTS.CLTCD AS CLIENTS_CLTCD, CLIENTS.SHORTNAME, OPENP.QNTY,OPENP.NETPRICE,OPENP.RATE, ";
                lcCommand += "  OPENP.BKBRK,PRODUCT.SCRIP_CD,PRODUCT.MULTIPLIER,OPENP.BRANCHCD AS BRANCH01,OPENP.TRADEQTY AS TRADEQTY,OPENP.BROKCLOS AS BKRATE01,OPENP.BRKRATE01 as BRKRATE01, ";
                lcCommand += "  OPENP.BKBR AS BKBUY,OPENP.BKRATE AS BKBUYRATE,OPENP.BKRATE01 AS BKSLRATE,OPENP.BRKRATE AS BRKRATE,BRANCH01.SUBHOCODE AS SUBhoCODE,CLIENTS.FAMILY,CLIENTS.CONTPERSON, ";
                lcCommand += "  BRANCH02.SUBHOCODE AS SUBHOCODE,BRANCH02.BRANCHCODE AS BRANCHCODE,CLIENTS.INTRODUCEBY AS INTRODUCEBY,CLIENTS.RELATIONSHIPMGR AS RELATIONSHIPMGR ";

                lcCommand += "  FROM  Openp ";
                lcCommand += "      INNER JOIN Clients ON Openp.cltcd = Clients.cltcd ";
                lcCommand += "      INNER JOIN product ON Openp.prodcd = product.prodcd ";
                lcCommand += "      INNER JOIN Branch AS Branch01 ON Openp.branchcd = Branch01.Branchcode ";
                lcCommand += "      LEFT OUTER JOIN excode02 ON Product.exch = excode02.exch AND Product.subtype = excode02.subtype ";
                lcCommand += "      LEFT OUTER JOIN Branch AS Branch02 ON Clients.branchcd = Branch02.branchcode ";
                lcCommand += "      WHERE  Excode02.EXCHCD =:exchcd AND Openp.SOURCEP ='T' AND Openp.tradeatcode='F' ";
                lcCommand += "      AND Openp.QNTY>0 AND openp.frmpasset = '' ";
                lcCommand += "      AND NVL(OPENP.opiscfd, '0') <> '1' ";
                lcCommand = lcCommand + " AND ( Branch01.HOCODE =:firmno OR Branch02.HOCODE =:firmno)";
                lcCommand = lcCommand + " AND Openp.cmdt <to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/MM/yyyy')";
                lcCommand += "      AND NVL(Clients.DEACTIVE,'N')= 'N' AND Product.MULTIPLIER > 0 ";
                if (tnIgnoreprovider == 0)
                {
                    lcCommand += "      AND EXISTS( SELECT 'X' FROM Sorderp WHERE  Sorderp.cmdt IN (Process.GETBRANCHDATE(:firmno,'" + tdTransactiondate.ToString("dd/MM/yyyy") + "', Process.GETPARENTBRANCH(Openp.Branchcd)," +
                                      ":firmno), Process.GETBRANCHDATE(:firmno,'" + tdTransactiondate.ToString("dd/MM/yyyy") + "',Openp.Branchcd,:firmno)," +
                                      "Process.GETBRANCHPARENT(Process.GETBRANCHPARENT(Openp.branchcd)))  AND  Sorderp.PRODCD = Openp.PRODCD AND Sorderp.sctaken = '9') ";
                }
                lcCommand += " AND TRIM(Clients.CHRGTYP) <> 'EXP' ";

                lcCommand += " AND Process.getbranchdate(:firmno,'" + tdTransactiondate.ToString("dd/MM/yyyy") + "', '',Clients.Branchcd,2) = Process.GETCURRENTBRANCH(Branch01.Branchcode)  ";
                lcCommand += " AND Openp.Chkprov='P' AND Openp.Provstatus = 'D' ";
                lcCommand += " AND Branch02.HOCODE=:firmno ";
                lcCommand += " AND Openp.SETTNO = 1 AND Openp.SETTNOC = 1  ";
                lcCommand += " AND NVL(CLIENTS.PROVLEDGER,'N') = 'Y' ";
                lcCommand += " AND (Openp.cmdt) = (SELECT Max(CMDT) FROM OPENP OP2 WHERE OP2.source ='T' AND OP2.tradeatcode ='F' " +
                             " AND OP2.branchcd =Openp.branchcd AND OP2.cltcd=Openp.cltcd  AND OP2.prodcd = Openp.prodcd AND OP2.SETTNO = Openp.SETTNO AND OP2.SETTNOC =  Openp.SETTNOC " +
                             " AND OP2.cmdt <to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/MM/yyyy'))";
                lcCommand += " GROUP  BY OPENP.OPENPRD,OPENP.PRODCD,PRODUCT.PRODCD , PRODUCT.TYPECODE,OPENP.SETTNO,OPENP.SETTNOC,OPENP.CLTCD,CLIENTS.BALNAME, CLIENTS.CLTCD , CLIENTS.SHORTNAME, OPENP.QNTY,OPENP.NETPRICE, ";
                lcCommand += " OPENP.RATE, OPENP.BKBRK,PRODUCT.SCRIP_CD,PRODUCT.MULTIPLIER,OPENP.CMOPDT,OPENP.BRANCHCD,OPENP.TRADEQTY,OPENP.BROKCLOS,OPENP.BRKRATE01,OPENP.BKBR,OPENP.BKRATE,OPENP.BKRATE01 , ";
                lcCommand += " OPENP.BRKRATE,BRANCH01.SUBHOCODE,CLIENTS.FAMILY,CLIENTS.CONTPERSON,BRANCH02.SUBHOCODE,BRANCH02.BRANCHCODE ,CLIENTS.INTRODUCEBY,CLIENTS.RELATIONSHIPMGR )";
                // Ordering by sub-head-office, family, introducer, relationship manager, contact
                // person, CMID, client and product fixes the row order that both file passes walk
                // through.
                lcCommand += "  ORDER BY SUBHOCODE ASC, FAMILY ASC, INTRODUCEBY ASC, RELATIONSHIPMGR ASC,";
                lcCommand += "  CONTPERSON ASC , CMID ASC, CLIENTS_CLTCD ASC, PRODUCT_PRODCD ASC ";

                Oracle.ManagedDataAccess.Client.OracleCommand loOraclecommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcCommand, loLdcommon.gcConn);
                // BindByName is needed because :firmno appears many times in the text. Binding by
                // name lets the single firmno parameter fill every occurrence, while positional
                // binding would expect one value per placeholder. A null exchange code or firm
                // number is sent as an empty string.
                loOraclecommand.BindByName = true;
                loOraclecommand.Parameters.Add("exchcd", Oracle.ManagedDataAccess.Client.OracleDbType.Char).Value = tcExchangecode ?? string.Empty;
                loOraclecommand.Parameters.Add("firmno", Oracle.ManagedDataAccess.Client.OracleDbType.Char).Value = loLdcommon.gcFirmnumber ?? string.Empty;
                // The second adapter replaces the Developer one on loLdcommon and fills
                // loDatatable with the position rows.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loOraclecommand);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // An empty result is reported with the date in dd/MM/yyyy, both tables are
                // disposed and null is returned. No output file has been created at this point.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No records found for " + tdTransactiondate.ToString("dd/MM/yyyy");

                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    if (loDevdatatable != null) { loDevdatatable.Dispose(); } loDevdatatable = null;
                    if (loDatatable != null) { loDatatable.Dispose(); } loDatatable = null;
                    return null;
                }

                // A session file is named from the folder, a backslash, the date as yyyyMMdd, the
                // trimmed constant and SESSION.CSV. The first file is opened for the first row's
                // value before the loop, so the loop only has to react when the value changes.
                lcSession = string.Empty;
                lcSessioncode = System.Convert.ToString(loDatatable.Rows[0]["constant"]);
                lcSession = lcFilepath + "\\" + tdTransactiondate.ToString("yyyyMMdd") + lcSessioncode.Trim() + "SESSION.CSV";

                // StreamWriter creates the file, or overwrites an existing file of the same name.
                loStreamwriter = new System.IO.StreamWriter(lcSession);

                // Each created file path is added as a new Developer-table row with only its
                // constant column set; this is how the caller learns which files were written.
                loConrow = loDevdatatable.NewRow();
                loConrow["constant"] = lcSession;
                loDevdatatable.Rows.Add(loConrow);

                // lnreccount is the total row count. It is passed with every statistics call, next
                // to the per-file line count held in lnCounter.
                lnreccount = loDatatable.Rows.Count;

                lnCounter = 0;
                lnRec = 0;

                // The first pass splits rows into session files on the constant column. When the
                // value differs from the previous row, the open file is closed, its statistics are
                // recorded with its line count, the counter is reset and a new file is opened.
                // Rows with the same value need to be next to each other: a value that comes back
                // later opens the same name again and overwrites its earlier lines.
                for (lnI = 0; lnI <= loDatatable.Rows.Count - 1; lnI++)
                {
                    // Convert.ToString maps a database null to an empty string, so a null constant
                    // and an empty one count as the same session.
                    if (lcSessioncode != System.Convert.ToString(loDatatable.Rows[lnI]["constant"]))
                    {
                        if (loStreamwriter != null)
                        {
                            loStreamwriter.Close();
                            loLdcommon.setUserImportFilesstat(System.DateTime.Now, "FT", lcSession.Trim(), "", "", 0, lnreccount, lnCounter, new System.IO.FileInfo(lcSession).Length, System.IO.File.GetLastWriteTime(lcSession), 0, 0.00);
                            lnCounter = 0;
                        }

                        lcSessioncode = System.Convert.ToString(loDatatable.Rows[lnI]["constant"]);
                        lcSession = lcFilepath + "\\" + tdTransactiondate.ToString("yyyyMMdd") + lcSessioncode.Trim() + "SESSION.CSV";

                        loStreamwriter = new System.IO.StreamWriter(lcSession);

                        loConrow = loDevdatatable.NewRow();
                        loConrow["constant"] = lcSession;
                        loDevdatatable.Rows.Add(loConrow);
                    }

                    double lnVarmargin = 0d;
                    double lnBuyrate = 0d;

                    // tnVarmargin equal to 1 writes a variable margin of zero; any other value
                    // writes the product multiplier.
                    if (tnVarmargin == 1)
                    {
                        lnVarmargin = 0d;
                    }
                    else
                    {
                        lnVarmargin = System.Convert.ToDouble(loDatatable.Rows[lnI]["multiplier"]);
                    }

                    lnBuyrate = System.Convert.ToDouble(loDatatable.Rows[lnI]["bkbuy"]) < System.Convert.ToDouble(loDatatable.Rows[lnI]["bkslrate"]) ? System.Convert.ToDouble(loDatatable.Rows[lnI]["bkbuy"]) : System.Convert.ToDouble(loDatatable.Rows[lnI]["bkslrate"]);

                    // Each session line holds family, branch code, constantcd, quantity, variable
                    // margin and buy rate, then quantity, margin and rate again. It ends with NA
                    // when tnHasindicator is nonzero, or nothing when it is 0, followed by a
                    // trailing comma.
                    loStreamwriter.WriteLine(System.Convert.ToString(loDatatable.Rows[lnI]["family"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["branchcode"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["constantcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Convert.ToString(lnVarmargin) + "," + System.Convert.ToString(lnBuyrate) + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Convert.ToString(lnVarmargin) + "," + System.Convert.ToString(lnBuyrate) + "," + (tnHasindicator == 0 ? "" : "NA") + ",");

                    lnRec = lnRec + 1;
                    lnCounter = lnCounter + 1;
                }

                // The last session file is still open after the loop. Closing it here and
                // recording its statistics covers the final group, which the change check inside
                // the loop never reaches.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "FT", lcSession.Trim(), "", "", 0, lnreccount, lnCounter, new System.IO.FileInfo(lcSession).Length, System.IO.File.GetLastWriteTime(lcSession), 0, 0.00);
                }

                // The first list and NEW list names use the first row's constant. They follow the
                // session file name, with the MTFPOSITIONLIST prefix and the exchange operation
                // placed before the date.
                lcFilename = lcFilepath + "\\MTFPOSITIONLIST" + tcExchangeoperation.Trim() + tdTransactiondate.ToString("yyyyMMdd") + System.Convert.ToString(loDatatable.Rows[0]["constant"]).Trim() + "SESSION.CSV";
                lcTextnew = lcFilepath + "\\MTFPOSITIONLISTNEW" + tcExchangeoperation.Trim() + tdTransactiondate.ToString("yyyyMMdd") + System.Convert.ToString(loDatatable.Rows[0]["constant"]).Trim() + "SESSION.CSV";

                loConrow = loDevdatatable.NewRow();
                loConrow["constant"] = lcFilename;
                loDevdatatable.Rows.Add(loConrow);

                loConrow = loDevdatatable.NewRow();
                loConrow["constant"] = lcTextnew;
                loDevdatatable.Rows.Add(loConrow);

                string lcMasterfile = string.Empty;
                string lcMasterfilenew = string.Empty;

                // With tnIpaddress set to 1, one MASTER file and one MASTERNEW file are opened for
                // the whole run and are not split by session. Their names use lcSessioncode, which
                // after the first pass holds the last row's constant, not the first.
                if (tnIpaddress == 1)
                {
                    lcMasterfile = lcFilepath + "\\MASTER" + tcExchangeoperation.Trim() + tdTransactiondate.ToString("yyyyMMdd") + lcSessioncode.Trim() + "SESSION.CSV";
                    lcMasterfilenew = lcFilepath + "\\MASTERNEW" + tcExchangeoperation.Trim() + tdTransactiondate.ToString("yyyyMMdd") + lcSessioncode.Trim() + "SESSION.CSV";

                    loConrow = loDevdatatable.NewRow();
                    loConrow["constant"] = lcMasterfile;
                    loDevdatatable.Rows.Add(loConrow);

                    loConrow = loDevdatatable.NewRow();
                    loConrow["constant"] = lcMasterfilenew;
                    loDevdatatable.Rows.Add(loConrow);

                    loStreamwriter2 = new System.IO.StreamWriter(lcMasterfile);
                    loStreamwriter3 = new System.IO.StreamWriter(lcMasterfilenew);
                }

                // These writers reuse the session-pass variable. The last session writer was
                // closed just above, so the variable can take the new writer.
                loStreamwriter = new System.IO.StreamWriter(lcFilename);
                loStreamwriter1 = new System.IO.StreamWriter(lcTextnew);

                lnI = 0;

                lnMasterclients = 0;
                lnSlaveclients = 0;
                lnClientson = 0;
                lnClientsnew = 0;

                int lnDealerlen;
                int lnMasterlen;

                // For NSEEQ, the list file gets 1 in its second column and the NEW file gets 8.
                // Every other exchange operation swaps these to 8 and 1.
                if (tcExchangeoperation.Trim() == "NSEEQ")
                {
                    lnMasterlen = 1;
                    lnDealerlen = 8;
                }
                else
                {
                    lnMasterlen = 8;
                    lnDealerlen = 1;
                }

                string lcSubhocode = string.Empty;
                string lcSubbranch = string.Empty;
                string lcCurrentsession = string.Empty;

                // The second pass uses the same split on the constant column, but the list file
                // and the NEW list file roll over together. Their line counters, lnMasterclients
                // and lnSlaveclients, restart with each session. The MASTER counters, lnClientson
                // and lnClientsnew, are never reset because those files span all sessions.
                lcCurrentsession = System.Convert.ToString(loDatatable.Rows[0]["constant"]);

                for (lnI = 0; lnI <= loDatatable.Rows.Count - 1; lnI++)
                {
                    if (lcCurrentsession != System.Convert.ToString(loDatatable.Rows[lnI]["constant"]))
                    {
                        if (loStreamwriter != null)
                        {
                            loStreamwriter.Close();
                        }

                        if (loStreamwriter1 != null)
                        {
                            loStreamwriter1.Close();
                        }

                        // The name recorded in the statistics is the file path with the version
                        // code and CLIENTS.csv appended. The size and write time are read from the
                        // real file path.
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Mtf poistion list", lcFilename + tcVersioncontrol + "CLIENTS.csv", "", "", 0, lnreccount, lnMasterclients, new System.IO.FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0.00);
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Mtf poistion list", lcTextnew + tcVersioncontrol + "CLIENTS.csv", "", "", 0, lnreccount, lnSlaveclients, new System.IO.FileInfo(lcTextnew).Length, System.IO.File.GetLastWriteTime(lcTextnew), 0, 0.00);

                        lnSlaveclients = 0;
                        lnMasterclients = 0;

                        lcCurrentsession = System.Convert.ToString(loDatatable.Rows[lnI]["constant"]);
                        // The next pair of files is named after the new session's constant, in the
                        // same pattern as the first pair.
                        lcFilename = lcFilepath + "\\MTFPOSITIONLIST" + tcExchangeoperation.Trim() + tdTransactiondate.ToString("yyyyMMdd") + lcCurrentsession.Trim() + "SESSION.CSV";
                        lcTextnew = lcFilepath + "\\MTFPOSITIONLISTNEW" + tcExchangeoperation.Trim() + tdTransactiondate.ToString("yyyyMMdd") + lcCurrentsession.Trim() + "SESSION.CSV";

                        loStreamwriter = new System.IO.StreamWriter(lcFilename);
                        loStreamwriter1 = new System.IO.StreamWriter(lcTextnew);

                        loConrow = loDevdatatable.NewRow();
                        loConrow["constant"] = lcFilename;
                        loDevdatatable.Rows.Add(loConrow);

                        loConrow = loDevdatatable.NewRow();
                        loConrow["constant"] = lcTextnew;
                        loDevdatatable.Rows.Add(loConrow);
                    }

                    // lcClients is reused here to hold the row's branch code.
                    lcSubhocode = loDatatable.Rows[lnI]["subhocode"].ToString();

                    lcClients = System.Convert.ToString(loDatatable.Rows[lnI]["branchcode"]);

                    // The sub-branch field falls back to the sub-head-office code when family is
                    // empty. Convert.ToString turns a database null into an empty string, so a
                    // null family also takes the fallback.
                    if (System.Convert.ToString(loDatatable.Rows[lnI]["family"]) != string.Empty)
                    {
                        lcSubbranch = loDatatable.Rows[lnI]["family"].ToString();
                    }
                    else
                    {
                        lcSubbranch = lcSubhocode;
                    }

                    // The margin value is Round(qnty * bkbuy * lnExchangemargin / 100, 2). With
                    // lnExchangemargin fixed at 100 this equals qnty times bkbuy, so quantity 10
                    // and bkbuy 45.678 give 456.78.
                    double lnMargin = System.Convert.ToDouble(loDatatable.Rows[lnI]["bkbuy"]);

                    double lnExchangemargin = 100.00;

                    // Lines are written only for the version codes BNS, NCC, BH, NCP and TV. For
                    // any other code the rows are still read, but the list, NEW and MASTER files
                    // stay empty; they are still created and recorded.
                    if (tcVersioncontrol.Trim() == "BNS" || (tcVersioncontrol.Trim() == "NCC" || tcVersioncontrol.Trim() == "BH" ||
                        tcVersioncontrol.Trim() == "NCP" || tcVersioncontrol.Trim() == "TV"))
                    {
                        string lcCharge = string.Empty;
                        // NCP adds one extra comma after the margin value, so each line ends with
                        // an empty field. Other versions end with the single comma after the
                        // margin.
                        if (tcVersioncontrol.Trim() == "NCP")
                        {
                            lcCharge = ",";
                        }

                        // For NSEEQ, a row with a non-blank SUBhoCODE goes to the list file and a
                        // row with a blank one goes to the NEW file. The else branch for other
                        // exchanges applies the opposite test.
                        if (tcExchangeoperation.Trim() == "NSEEQ")
                        {

                            if (!string.IsNullOrEmpty(System.Convert.ToString(loDatatable.Rows[lnI]["SUBhoCODE"]).Trim()))
                            {
                                // List lines hold an empty first field, the column flag, scrip
                                // code, branch code, sub-branch, client code, introducer,
                                // relationship manager, quantity, margin value and the
                                // version-dependent ending. The MASTER file receives the same
                                // line.
                                loStreamwriter.WriteLine("," + lnMasterlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["introduceby"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["relationshipmgr"]) + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                lnMasterclients++;

                                if (tnIpaddress == 1)
                                {
                                    loStreamwriter2.WriteLine("," + lnMasterlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["introduceby"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["relationshipmgr"]) + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                    lnClientson++;
                                }
                            }
                            else
                            {
                                // After the client code, NEW lines carry SUBHOCODE in place of
                                // introducer and relationship manager, so they have one field
                                // fewer before the quantity than list lines.
                                loStreamwriter1.WriteLine("," + lnDealerlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["SUBHOCODE"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                lnSlaveclients++;

                                if (tnIpaddress == 1)
                                {
                                    loStreamwriter3.WriteLine("," + lnDealerlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["SUBHOCODE"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                    lnClientsnew++;
                                }
                            }
                        }
                        else
                        {
                            // Outside NSEEQ the routing is reversed. A blank SUBHOCODE sends the
                            // row to the list file with column flag 8, and a filled one sends it
                            // to the NEW file with flag 1.
                            if (string.IsNullOrEmpty(System.Convert.ToString(loDatatable.Rows[lnI]["SUBHOCODE"]).Trim()))
                            {
                                loStreamwriter.WriteLine("," + lnMasterlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["introduceby"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["relationshipmgr"]) + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                lnMasterclients++;

                                if (tnIpaddress == 1)
                                {
                                    loStreamwriter2.WriteLine("," + lnMasterlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["introduceby"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["relationshipmgr"]) + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                    lnClientson++;
                                }
                            }
                            else
                            {
                                loStreamwriter1.WriteLine("," + lnDealerlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["SUBHOCODE"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                lnSlaveclients++;

                                if (tnIpaddress == 1)
                                {
                                    loStreamwriter3.WriteLine("," + lnDealerlen.ToString() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["scrip_cd"]) + "," + lcClients.Trim() + "," + lcSubbranch.Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["cltcd"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["SUBHOCODE"]).Trim() + "," + System.Convert.ToString(loDatatable.Rows[lnI]["qnty"]) + "," + System.Math.Round(System.Convert.ToDouble(loDatatable.Rows[lnI]["qnty"]) * lnMargin * lnExchangemargin / 100, 2).ToString() + "," + lcCharge);
                                    lnClientsnew++;
                                }
                            }
                        }
                    }
                }

                // All four writers are closed before any statistics are read, so FileInfo.Length
                // and the last write time reflect the flushed contents and not a partly buffered
                // file.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }

                if (loStreamwriter1 != null)
                {
                    loStreamwriter1.Close();
                }

                if (loStreamwriter2 != null)
                {
                    loStreamwriter2.Close();
                }

                if (loStreamwriter3 != null)
                {
                    loStreamwriter3.Close();
                }

                // These statistics cover the final list and NEW files, which belong to the last
                // session group that the change check in the loop does not record.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Mtf poistion list", lcFilename + tcVersioncontrol + "CLIENTS.csv", "", "", 0, lnreccount, lnMasterclients, new System.IO.FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0.00);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Mtf poistion list", lcTextnew + tcVersioncontrol + "CLIENTS.csv", "", "", 0, lnreccount, lnSlaveclients, new System.IO.FileInfo(lcTextnew).Length, System.IO.File.GetLastWriteTime(lcTextnew), 0, 0.00);

                // The MASTER statistics use the run-wide counters, so their line counts cover
                // every session.
                if (tnIpaddress == 1)
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Mtf poistion list", lcMasterfile + tcVersioncontrol + "CLIENTS.csv", "", "", 0, lnreccount, lnClientson, new System.IO.FileInfo(lcMasterfile).Length, System.IO.File.GetLastWriteTime(lcMasterfile), 0, 0.00);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Mtf poistion list", lcMasterfilenew + tcVersioncontrol + "CLIENTS.csv", "", "", 0, lnreccount, lnClientsnew, new System.IO.FileInfo(lcMasterfilenew).Length, System.IO.File.GetLastWriteTime(lcMasterfilenew), 0, 0.00);
                }

                // The reported total is the query's row count. For the five listed version codes
                // it equals the combined list and NEW lines; for any other code no lines were
                // written.
                loLdcommon.gcErrormessage = "Total no of Records dumped: " + loDatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // loDevdatatable becomes table 0 and loDatatable becomes table 1 of the result.
                // Callers read file paths from the first and position rows from the second.
                loDataset.Tables.Add(loDevdatatable);
                loDataset.Tables.Add(loDatatable);

                lcCommand = null;

                // Calling Dispose after Close has no further effect on a StreamWriter; the
                // variables are then cleared.
                if (loStreamwriter != null) { loStreamwriter.Dispose(); }
                if (loStreamwriter1 != null) { loStreamwriter1.Dispose(); }
                if (loStreamwriter2 != null) { loStreamwriter2.Dispose(); }
                if (loStreamwriter3 != null) { loStreamwriter3.Dispose(); }

                loStreamwriter = null;
                loStreamwriter1 = null;
                loStreamwriter2 = null;
                loStreamwriter3 = null;
                loConrow = null;

                return loDataset;
            }
            catch (Exception oException)
            {
                // The line number comes from the first ":line N" text in the stack trace, which
                // .NET includes only when debug symbols are available; otherwise it stays 0. A
                // match at index 0 is also ignored.
                int lnLineNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(oException.StackTrace, "[:][L][i][n][e][ ]([0-9]+)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(oException.StackTrace, @"[:][L][i][n][e][ ]([0-9]+)").Index > 0)
                    {
                        lnLineNumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(oException.StackTrace, @"[:][L][i][n][e][ ]([0-9]+)").Groups[1].Value);
                    }
                }
                // The message names this method and the parsed line number. The log entry includes
                // whatever SQL text lcCommand held when the exception was thrown.
                loLdcommon.gcErrormessage = "Error creating records for the date : " + oException.Message + System.Environment.NewLine + " at " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Linenumber" + lnLineNumber.ToString();
                loLdcommon.WriteToErrorLog("MTF POSITION LIST", oException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcCommand);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Writers opened before the failure are closed so their files are released. Partly
                // written files stay in the folder, and the file that was open at the failure gets
                // no statistics entry.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }

                if (loStreamwriter1 != null)
                {
                    loStreamwriter1.Close();
                }

                if (loStreamwriter2 != null)
                {
                    loStreamwriter2.Close();
                }

                if (loStreamwriter3 != null)
                {
                    loStreamwriter3.Close();
                }

                if (loStreamwriter != null) { loStreamwriter.Dispose(); }
                if (loStreamwriter1 != null) { loStreamwriter1.Dispose(); }
                if (loStreamwriter2 != null) { loStreamwriter2.Dispose(); }
                if (loStreamwriter3 != null) { loStreamwriter3.Dispose(); }

                loStreamwriter = null;
                loStreamwriter1 = null;
                loStreamwriter2 = null;
                loStreamwriter3 = null;

                return null;
            }
            finally
            {
                // The finally block runs on every return, including the early ones. It disposes
                // both the adapter and the connection held on loLdcommon and sets them to null, so
                // callers must open a new connection before the next call.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
