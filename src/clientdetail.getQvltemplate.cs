/*
 * Exports rows from eight sources as one DataTable: clients, two kinds of contacts, vendors,
 * staff, qualifiers, local counsel and matters. It builds a single Oracle statement that wraps
 * eight selects joined by UNION ALL inside an outer select *. The caller's ldclasslibrary supplies
 * the open connection, firm number and fiscal year that shape the query, and its gcErrormessage
 * explains any null result. Flags choose between scoping to the session firm or a LIKE filter, and
 * bind variables are added only when their placeholders are in the text. Every exit disposes the
 * adapter and connection and clears both fields on loLdcommon.
 */
using System;
using BLL;
using System.Data;
using System.Diagnostics;
using Ldcommon;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using System.Reflection;
using System.Data.Odbc;
using Microsoft.Win32;


namespace Veldevio
{
    public partial class clientdetail : BllDisposable
    {
        #region Export Qvl template
        /// <summary>
        /// Returns the filled table, or null with loLdcommon.gcErrormessage set in these cases: the
        /// connection is not open, the process is 32-bit on a 64-bit OS, tnUserdefinedforQvl is
        /// outside 1..30, no rows match, or an exception is thrown. The int flags are tested
        /// against 0 or 1. tnEntireclients 0 means one client, tnTimeselection 1 adds the date
        /// range, tnIgnoreFirmnumber 0 scopes to gcFirmnumber, and tnExportactiveclients 1 keeps
        /// only active rows.
        /// </summary>
        public DataTable getQvltemplate(ldclasslibrary loLdcommon, int tnEntireclients, string tcClientcode, int tnUserdefinedforQvl, string tcExportdatafor, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnIgnoreFirmnumber, string tcFirmfilter, string tcCtclBranchcode, int tnExportactiveclients)
        {
            // Declared outside the try so the catch block can pass whatever statement text had
            // been built so far to the error log; it stays empty if the failure comes before the
            // text is assembled.
            string lcSqlcmd = String.Empty;
            try
            {
                // gcConn must already be assigned and open. This path sets the message and returns
                // without closing, and the finally block still disposes and clears the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Unable to process at this point. Connect Services could not be established. Please contact Lorrobex customer support.";
                    return null;
                }
                else
                {
                    // Only a 64-bit OS running a 32-bit process is rejected; on a 32-bit OS the
                    // check is skipped and processing goes on.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (Environment.Is64BitProcess == false)
                        {
                            // The user is asked to run the 64-bit build; the connection is closed
                            // before the null return.
                            loLdcommon.gcErrormessage = "Please launch FastTools 64 bit version to register or verify the registration status.";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                    }
                    // The number is spliced straight into column names below, so this range check
                    // is what keeps the column name valid. For example, 7 gives a.userdef7 in the
                    // Client and Contacts1 selects and the alias userdef7Encode.
                    if (tnUserdefinedforQvl < 1 || tnUserdefinedforQvl > 30)
                    {
                        loLdcommon.gcErrormessage = "Specify value between 1 and 30 for Qvl User defined field number.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    // Collects the conditions that narrow the Contacts select (clents2). Each
                    // piece starts with 'and' so it can follow that select's where clause.
                    string lcFilter = String.Empty;

                    // Any value other than 0 exports all clients. 0 restricts rows to one client
                    // through :pClientcode, which is bound further down under the same test.
                    if (tnEntireclients == 0)
                    {
                        lcFilter = " and ctcllink = :pClientcode ";
                    }
                    //For Qvl Client -> Select ctclcode=2
                    int lnQvl = 2;
                    // The comparison is exact and case sensitive. Only the string Client keeps
                    // ctclcode '2'; any other value, including null or a different case, selects
                    // every ctclcode except '2'.
                    if (tcExportdatafor == "Client")
                    {
                        // ctclcode is compared as text, so the number is written quoted, giving
                        // and ctclcode='2'.
                        lcFilter = lcFilter + " and ctclcode='" + lnQvl.ToString() + "' ";
                    }
                    else
                    {
                        lcFilter = lcFilter + " and ctclcode<>'" + lnQvl.ToString() + "' ";
                    }
                    // The dates are bound as calendar days, whatever the culture. Like the rest of
                    // lcFilter, this reaches only the contacts branch.
                    if (tnTimeselection == 1)
                    {
                        lcFilter = lcFilter + "  and dlastactivitydate >= :pStartdate ";
                        lcFilter = lcFilter + "  and dlastactivitydate <= :pEnddate ";
                    }

                    // Four LIKE fragments share the single :pFirmfilter placeholder, chosen by the
                    // table being filtered. lcFirmfilter tests a.qrmastnum on clmast, and
                    // lcUserdefinedFirmfilter tests b.userfieldnum on vendor and staff rows. These
                    // fragments are appended only on the paths where tnIgnoreFirmnumber is
                    // nonzero.
                    string lcFirmfilter = string.Empty;
                    string lcUserdefinedFirmfilter = string.Empty;
                    string lcClientfilter = string.Empty;
                    string lcActvClientFilter = string.Empty;
                    // Blank or whitespace-only input leaves all four fragments empty. tcFirmfilter
                    // must be non-null because Trim is called on it; the untrimmed value is what
                    // gets bound later.
                    if (tcFirmfilter.Trim() != string.Empty)
                    {
                        lcClientfilter = lcClientfilter + "and firmlist LIKE  '%' || :pFirmfilter || '%'" + " ";
                        lcUserdefinedFirmfilter = lcUserdefinedFirmfilter + "and b.userfieldnum LIKE '%' || :pFirmfilter || '%'" + " ";
                        lcFirmfilter = lcFirmfilter + "and a.qrmastnum LIKE '%' || :pFirmfilter || '%'" + " ";
                        lcActvClientFilter = lcActvClientFilter + "and b.userfieldnum LIKE '%' || :pFirmfilter || '%'" + " ";
                    }
                    // Compared without trimming, so a string of spaces still adds the filter. The
                    // fragment is appended only to the final Matter select, at the end of the
                    // statement.
                    string lcOfficefilter = string.Empty;
                    if (tcCtclBranchcode != string.Empty)
                    {
                        lcOfficefilter = lcOfficefilter + "and a.ctclBranch LIKE '%' || :pBranchcode || '%'" + " ";
                    }
                    // Client select from clmast; its column list fixes the count, order and names
                    // of every result column. Each later select must return the same number of
                    // columns in the same order. Because the outer select * takes its names from
                    // this branch, aliases written in later branches rename nothing.
                    lcSqlcmd = "select * from (select a.framework,a.countrycode,a.ctcode,a.ctcodeact,a.cfullname,a.caddress1,a.caddress2,a.caddress3,";
                    lcSqlcmd += " a.city,a.state,a.postalcode,a.telephone,a.fax,a.email,a.ccompweb,";
                    // The user-defined field number picks one userdefN column. The Tablename
                    // column, added further down, tags each row with the select it came from.
                    lcSqlcmd = lcSqlcmd + " a.userdef" + tnUserdefinedforQvl.ToString().Trim() + ",a.altuserdef,a.txtbox,";
                    lcSqlcmd += " a.coffice,a.cstatus,a.contact,a.contactnick,a.ccategory,to_char(a.dactive)dactive,a.manager,";
                    lcSqlcmd += " a.setuptype,a.elecbank,a.renewdate,";
                    lcSqlcmd += " a.remsgacct,a.remsgattn,a.billingcode,a.invoiceto,a.invoicecontact,a.invoicehold,";
                    lcSqlcmd += " a.invoicefreeze,a.suspended,a.rate,a.cftlid,a.linkaccount,a.linknick,a.ccurrcode,a.cgroupname,a.cbranch,";
                    lcSqlcmd += " a.brand,a.statement,a.privilege,a.quotesend,a.molargetyp,a.sourcecode,a.contacttitle,";
                    lcSqlcmd += " a.contacttitle2,a.chldename,a.chldetitle,a.fullname2,a.chldenick,a.ctclBranch,a.ctclcode,";
                    lcSqlcmd += " a.ctcllink,a.lasttagdate,a.cspclasst1,";
                    lcSqlcmd += " a.cspclasst2,a.ctimezone,a.explanatn,a.ooaddress,a.nooaddress,";
                    lcSqlcmd += " a.cpostingmethod,a.cDayorNight,a.ceincard,a.NCID,to_char(a.dchecked) as dchecked,a.cface,";
                    lcSqlcmd += " a.ccertificate,a.cscan,a.cemail,a.cmail,a.chold,";
                    // cfscpid is selected twice; the second copy, cfscpidcc, is the column the
                    // Matter select fills from matteref's fiscalperiod.
                    lcSqlcmd += " a.cspretax,a.cspaftax,to_char(a.dinrATE)dinrATE,to_char(a.dexRATE) as dexrate,a.caccttype,a.cfscpid,a.cfscpid as cfscpidcc,";
                    lcSqlcmd += " a.caccesscode,a.cmsgAcct,a.cmsgPas,a.cproxy,a.cproxypas,'' userdefEncode,";
                    // A null comment comes back as a single space rather than null.
                    lcSqlcmd += "nvl(TRIM(a.ccomment),' ') ccomment,a.ccommask,a.mpwdhint,to_char(a.NPWDVALID)NPWDVALID,to_char(a.CCLIENTSESS)CCLIENTSESS,";
                    lcSqlcmd += " to_char(a.mnotes)mnotes,a.cnotesmask,'Client' Tablename,a.cpstnendi,";
                    lcSqlcmd += " a.cbillno,to_char(a.NLFEVT) as NLFEVT,to_char(a.NLFTASK) as NLFTASK,to_char(a.NLFDIS) as NLFDIS,";
                    lcSqlcmd += " to_char(a.NLFREV) as NLFREV,to_char(a.NLFPAY)NLFPAY,to_char(a.NLFTI)NLFTI,to_char(a.NLFSC)NLFSC,";
                    lcSqlcmd += " to_char(a.NLFRE)NLFRE,to_char(a.NLFPD)NLFPD,to_char(a.NLFGR)NLFGR,to_char(a.NLFFOI)NLFFOI,";
                    lcSqlcmd += " to_char(a.NLFATO) NLFATO,to_char(a.NLFIN)NLFIN,to_char(a.NLFMISC)NLFMISC,";
                    lcSqlcmd += " to_char(a.NDEVTCOST)NDEVTCOST,to_char(a.NLABOR)NLABOR,to_char(a.NDISCOST)NDISCOST,to_char(a.NDREVCOST)NDREVCOST,";
                    lcSqlcmd += " to_char(a.NDPAYCOST)NDPAYCOST,to_char(a.NDTICOST)NDTICOST,to_char(a.NDSCCOST)NDSCCOST,";
                    lcSqlcmd += " to_char(a.NDRECOST)NDRECOST,to_char(a.NDPDCOST)NDPDCOST,to_char(a.NDGRCOST)NDGRCOST,";
                    lcSqlcmd += " to_char(a.NDFOICOST)NDFOICOST,to_char(a.NDATOCOST) NDATOCOST,";
                    lcSqlcmd += " to_char(a.NDINCOST)NDINCOST,to_char(a.NDMISCCOST)NDMISCCOST,clitxntaxbased,";
                    // Both flags come from a substring search in clitxntaxbased. A value
                    // containing GST:Service[RCHRG] gives clitaxreversechargeincome 'True', and
                    // one containing GST:Sourcing gives clitaxreversechargeexpense 'True'. A value
                    // with neither gives 'False' for both.
                    lcSqlcmd += " case when instr(clitxntaxbased,'GST:Service[RCHRG]') > 0 then 'True' else 'False' end clitaxreversechargeincome,cexpremindersent,";
                    lcSqlcmd += " case when instr(clitxntaxbased,'GST:Sourcing') > 0 then 'True' else 'False' end clitaxreversechargeexpense,";
                    lcSqlcmd += " cclienttype,to_char(nstartnumber)nstartnumber,to_char(dbirthdate)dbirthdate,";
                    lcSqlcmd += " to_char(ntargetagerise)ntargetagerise,ctargetagerise,to_char(dlastactivitydate)dlastactivitydate,to_char(dinHouse) as dinHouse,cmattercode,ccloseLogic ";
                    // 1=1 lets every following condition be appended with a leading 'and',
                    // whichever optional pieces are present.
                    lcSqlcmd += " from clmast a where 1=1 ";
                    // With 0, rows are limited to the session firm number from loLdcommon.
                    // Otherwise lcFirmfilter applies, which is empty when no firm filter text was
                    // given, leaving every firm's rows.
                    if (tnIgnoreFirmnumber == 0)
                    {
                        lcSqlcmd = lcSqlcmd + " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                    }
                    else
                    {
                        lcSqlcmd = lcSqlcmd + lcFirmfilter;
                    }
                    // Client rows are limited to cdivtype 'a' whatever the firm setting.
                    lcSqlcmd = lcSqlcmd + "  and a.cdivtype='a'  ";
                    // 1 keeps only rows whose casestatus is 'active'. This test is added here and
                    // in the Matter select only.
                    if (tnExportactiveclients == 1)
                    {
                        lcSqlcmd = lcSqlcmd + "  and casestatus = 'active' ";
                    }
                    // Contacts select: joins clmast rows with cdivtype 'e' to clents2 and to
                    // entity rows of type 'a'. The telephone decode uses telephone1 when telephone
                    // holds a fixed marker value. Constants fill the columns this source lacks,
                    // such as ccurrcode 'INR' and zero for each cost column.
                    lcSqlcmd += "  union all" +
                                        " Select b.adatatype,b.countrycode,a.ctcode,c.entitynum ctcodeact,b.username cTitle,b.address1 cAddress1,b.address2 cAddress2,'' cAddress3," +
                                            " b.city,b.state,b.postcode,decode(b.telephone,'LORROBEX-SYSTEM',b.telephone1,b.telephone) telephone,b.telefax,b.email Email,''," +
                                            " '' userdef,''," +
                                            " decode(b.printoption,'CC',b.prtoptreport,'TO',b.prtoptmemo,'FROM',b.prtoptmemo,b.ghostptr),''," +
                                            " '' cstatus,b.setrefno contact,'','' ccategory,to_char(b.datelastchg),''," +
                                            " '' setuptype,b.chargefrw elecbank,'' renewdate," +
                                            " '' remsgacct,'' remsgattn,'' billingcode,'' invoiceto,'' invoicecontact,'' invoicehold," +
                                            " '' invoicefreeze,'' suspended,'' rate,'' cftlid,'' linkaccount,'' linknick,'INR' ccurrcode,'' cgroupname,'' cbranch,'' brand,'' statement,'' privilege,a.quotesend quotesend,'' molargetyp,a.sourcecode,b.plist contacttitle,b.plist contacttitle2,b.name1 chldename,b.name1 chldetitle,b.name fullname2,b.name1 chldenick,b.umonarchprime ctclBranch,'' ctclcode," +
                                            " a.ctcode ctcllink,a.dtlastact lasttagdate,'' cspclasst1," +
                                            " '' cspclasst2,'' ctimezone,'' explanatn,'' ooaddress,'' nooaddress,'' cpostingmethod,'' cDayorNight,'' ceincard,'' NCID,to_char(a.dtdateadd),'' cface,'' ccertificate,'' cscan," +
                                            " '' cemail,'' cmail,'' chold,'' cspretax,'' cspaftax,to_char('')," +
                                            " to_char(0)dexRATE,'' caccttype,'' cfscpid,'' cfscpid,'' caccesscode,'' cmsgAcct,'' cmsgPas,'' cproxy,'' cproxypas," +
                                            "decode(b.printoption,'CC',b.prtoptreport,'TO',b.prtoptmemo,'FROM',b.prtoptmemo,b.ghostptr ) userdefEncode," +
                                            " '' ccomment,'' ccommask,'' mpwdhint,'' NPWDVALID,'' CCLIENTSESS," +
                                            " '' mnotes,'' cnotesmask,'Contacts' Tablename,'' cpstnendi," +
                                            " '' cbillno,to_char(0) as NLFEVT,to_char(0) as NLFTASK,to_char(0) as NLFDIS," +
                                            " to_char(0) as NLFREV,to_char(0)NLFPAY,to_char(0)NLFTI,to_char(0)NLFSC," +
                                            " to_char(0)NLFRE,to_char(0)NLFPD,to_char(0)NLFGR,to_char(0)NLFFOI,to_char(0)NLFATO,to_char(0)NLFIN,to_char(0)NLFMISC," +
                                            " to_char(0)" +
                                            ",to_char(0)" +
                                            ",to_char(0)NDBILLCOST" +
                                            ",to_char(0)NDREVCOST" +
                                            ",to_char(0)NDPAYCOST" +
                                            ",to_char(0)NDTICOST" +
                                            ",to_char(0)NDSCCOST" +
                                            ",to_char(0)NDRECOST" +
                                            ",to_char(0)NDPDCOST" +
                                            ",to_char(0)NDGRCOST" +
                                            ",to_char(0)NDFOICOST" +
                                            ",to_char(0)NDATOCOST," +
                                            " to_char(0)NDINCOST,to_char(0)NDMISCCOST,'' clitxntaxbased,'' clitaxreversechargeincome,'' cexpremindersent,'' clitaxreversechargeexpense, b.namecxtypes cclienttype,to_char(b.cxvouchconfignum)nstartnumber,to_char('')dbirthdate," +
                                            " to_char(b.TARGETAGERISE) ntargetagerise,b.TARGETECODE ctargetagerise,to_char('')dlastactivitydate,to_char(0) as dinHouse ,'' cmattercode,'' ccloseLogic " +
                                            " from clmast a, clents2 b,entity c" +
                                            " where a.ctcode = b.entityref " +
                                            " and a.cdivtype = 'e'";
                    // Only this Contacts select is limited to the session fiscal year.
                    lcSqlcmd = lcSqlcmd + " and a.cfiscalyear='" + loLdcommon.gcFinancialyear + "' ";
                    lcSqlcmd += " and c.entitytype = 'a'" +
                                " and b.entityref = c.entityrefnum";
                    // lcFilter goes after the join conditions, so its pieces extend this where
                    // clause. It is never empty, because it always carries the ctclcode test, plus
                    // the client and date conditions when requested.
                    lcSqlcmd = lcSqlcmd + " " + lcFilter;
                    // Contacts1 select from clents1 joined to entity rows of type 'C'.
                    lcSqlcmd += " union all " +
                                " select b.adatatype,b.countrycode,b.ctcode,c.entitynum ctcodeact,b.ctitle,b.caddress1,b.caddress2,b.caddress3 ," +
                                "b.ccity,b.cstate,b.cpostal,b.telephone,b.fax,b.email,b.cftlapp1,";
                    // Uses the same userdefN column as the Client select, so the user-defined
                    // value lands in the same result column.
                    lcSqlcmd = lcSqlcmd + " a.userdef" + tnUserdefinedforQvl.ToString().Trim() + " ,b.ccomment,b.ctype,";
                    lcSqlcmd += " '' ccomment1,'' cstatus,b.contact,b.contactnick,'' ccategory,to_char(b.dupdate),b.cofficelinks1," +
                                " '' setuptype,'' elecbank,'' renewdate," +
                                " '' remsgacct,'' remsgattn,'' billingcode,'' invoiceto,'' invoicecontact,'' invoicehold," +
                                " '' invoicefreeze,'' suspended,'' rate,'' cftlid,'' linkaccount,'' linknick,'INR' ccurrcode,'' cgroupname,'' cbranch,'' brand,'' statement,'' privilege,a.quotesend quotesend,'' molargetyp,a.sourcecode,b.contact contacttitle,b.contact contacttitle2,b.chlName chldename,b.chlName chldetitle,b.cContact fullname2,b.chldenick chldenick ,b.cofficelinks1 ctclBranch,'' ctclcode," +
                                "a.ctcode ctcllink,a.dtlastact lasttagdate,'' cspclasst1," +
                                "'' cspclasst2,'' ctimezone,'' explanatn,'' ooaddress,'' nooaddress,'' cpostingmethod,'' cDayorNight,'' ceincard,'' NCID,to_char(a.dtdateadd),'' cface,'' ccertificate,'' cscan," +
                                "'' cemail,'' cmail,'' chold,'' cspretax,'' cspaftax,to_char('')dinrATE," +
                                "to_char(0)dexRATE,'' caccttype,'' cfscpid,'' cfscpid,b.cpassword caccesscode,'' cmsgAcct,'' cmsgPas,'' cproxy,'' cproxypas,";
                    // Rows with ctype 'clCONT' export their ccomment in this column; any other row
                    // exports its ctype instead.
                    lcSqlcmd = lcSqlcmd + " decode(b.ctype,'clCONT',b.ccomment,b.ctype ) userdef" + tnUserdefinedforQvl.ToString().Trim() + "Encode,";
                    lcSqlcmd += "'' ccomment,'' ccommask,'' mpwdhint,'' NPWDVALID,'' CCLIENTSESS," +
                                "'' mnotes,'' cnotesmask,'Contacts1' Tablename,'' cpstnendi," +
                                "'' cbillno,to_char(0) as NLFEVT,to_char(0) as NLFTASK,to_char(0) as NLFDIS," +
                                "to_char(0) as NLFREV,to_char(0)NLFPAY,to_char(0)NLFTI,to_char(0)NLFSC," +
                                "to_char(0)NLFRE,to_char(0)NLFPD,to_char(0)NLFGR,to_char(0)NLFFOI,to_char(0)NLFATO,to_char(0)NLFIN,to_char(0)NLFMISC," +
                                "to_char(0)NDEVTCOST,to_char(0)NLABOR,to_char(0)NDDISCOST,to_char(0)NDREVCOST," +
                                "to_char(0)NDPAYCOST,to_char(0)NDTICOST,to_char(0)NDSCCOST," +
                                "to_char(0)NDRECOST,to_char(0)NDPDCOST,to_char(0)NDGRCOST," +
                                "to_char(0)NDFOICOST,to_char(0)NDATOCOST," +
                                "to_char(0)NDINCOST,to_char(0)NDMISCCOST,'' clitxntaxbased," +
                                "'' clitaxreversechargeincome,'' cexpremindersent,'' clitaxreversechargeexpense, b.cDlinks cclienttype,to_char(b.cxvouchconfignum)nstartnumber,b.dbirthdate dbirthdate," +
                                " to_char(b.TARGETAGERISE) ntargetagerise,b.TARGETECODE ctargetagerise,to_char('')dlastactivitydate,to_char(0) as dinHouse ,'' cmattercode,'' ccloseLogic";
                    // The extra cdivtype='a' condition is added only when tnIgnoreFirmnumber is
                    // exactly 1. A value such as 2 still takes the firm-filter path below, but
                    // without this condition.
                    lcSqlcmd = lcSqlcmd + " from clmast a, clents1 b,entity c where a.ctcode=b.entityref " + (tnIgnoreFirmnumber == 1 ? " and a.cdivtype='a' " : "") + " AND C.ENTITYTYPE='C' ";
                    lcSqlcmd += "AND B.ENTITYREF=C.ENTITYREFNUM ";
                    // Firm scoping for Contacts1 checks the firmnumber on clmast.
                    if (tnIgnoreFirmnumber == 0)
                    {
                        lcSqlcmd = lcSqlcmd + " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                    }
                    else
                    {
                        lcSqlcmd = lcSqlcmd + lcFirmfilter;
                    }
                    // Vendorext select from vendor joined to entity type 'V'. ctcode is left blank
                    // and currency comes from the vendor's currtype. userdefEncode takes the
                    // trimmed cmemoprt when crprtsvia is CC, TO or FROM, and the trimmed cemsg
                    // otherwise, with a single space in place of null.
                    lcSqlcmd = lcSqlcmd + " union all " +
                                            "Select  b.adatatype,b.countrycode,'' ctcode,c.entitynum ctcodeact,b.vendnan cTitle,b.address1 cAddress1,b.address2 cAddress2,'' cAddress3, " +
                                            "b.vendcity city,b.vendstate state,b.postalcode,'' telephone,'' fax,'' Email,'',''," +
                                            " '' userdef," +
                                            " '' ccomment,'' ctype,'' explanatn,b.vendattn contact,b.vendnick contactnick,'' ccategory,to_char(b.datechg),'' cofficelinks1," +
                                            " '' setuptype,'' elecbank,'' renewdate," +
                                            " '' remsgacct,'' remsgattn,'' billingcode,'' invoiceto,'' invoicecontact,'' invoicehold," +
                                            " '' invoicefreeze,'' suspended,'' rate,'' cftlid,'' linkaccount,'' linknick,b.currtype ccurrcode,'' cgroupname,'' cbranch,'' brand,'' statement,'' privilege,'' quotesend,'' molargetyp,'' sourcecode,b.vendattn contacttitle1,'' contacttitle2,'' chldename,'' chldetitle,b.vendattn fullname2,b.vendnick chldenick,b.branch ctclBranch,'' ctclcode," +
                                            "'' ctcllink,'' lasttagdate,'' cspclasst1," +
                                            "'' cspclasst2,'' ctimezone,'' explanatn,'' ooaddress,'' nooaddress,'' cpostingmethod,'' cDayorNight,'' ceincard,'' NCID,to_char(dsetup),'' cface,'' ccertificate,''cscan," +
                                            "'' cemail,'' cmail,'' chold,'' cspretax,'' cspaftax,to_char('')dinrATE," +
                                            " to_char(0)dexRATE,'' caccttype,'' cfscpid,'' cfscpid,'' caccesscode,'' cmsgAcct,'' cmsgPas,'' cproxy,'' cproxypas," +
                                            " decode(b.crprtsvia,'CC',nvl(TRIM(b.cmemoprt),' '),'TO',nvl(TRIM(b.cmemoprt),' '),'FROM',nvl(TRIM(b.cmemoprt),' '),nvl(TRIM(b.cemsg),' ')) userdefEncode," +
                                            "'' ccomment,'' ccommask,'' mpwdhint,'' NPWDVALID,'' CCLIENTSESS," +
                                            "'' mnotes,'' cnotesmask,'Vendorext' Tablename,'' cpstnendi," +
                                            "'' cbillno,to_char(0) as NLFEVT,to_char(0) as NLFTASK,to_char(0) as NLFDIS," +
                                            "to_char(0) as NLFREV,to_char(0)NLFPAY,to_char(0)NLFTI,to_char(0)NLFSC," +
                                            "to_char(0)NLFRE,to_char(0)NLFPD,to_char(0)NLFGR,to_char(0)NLFFOI,to_char(0)NLFATO,to_char(0)NLFIN,to_char(0)NLFMISC," +
                                            "to_char(0)" +
                                            ",to_char(0)" +
                                            ",to_char(0)NDBILLCOST" +
                                            ",to_char(0)NDREVCOST" +
                                            ",to_char(0)NDPAYCOST" +
                                            ",to_char(0)NDTICOST" +
                                            ",to_char(0)NDSCCOST" +
                                            ",to_char(0)NDRECOST" +
                                            ",to_char(0)NDPDCOST" +
                                            ",to_char(0)NDGRCOST" +
                                            ",to_char(0)NDFOICOST" +
                                            ",to_char(0)NDATOCOST," +
                                            "to_char(0)NDINCOST,to_char(0)NDMISCCOST,'' clitxntaxbased," +
                                            "'' clitaxreversechargeincome,b.crmreminder cexpremindersent,case when instr(b.clitxntaxbased,'GST:Sourcing')>0 then 'True' else 'False' end clitaxreversechargeexpense, b.vtype cclienttype,to_char(b.cxvouchconfignum)nstartnumber,to_char('')dbirthdate," +
                                            "to_char(b.TARGETAGERISE) ntargetagerise,b.TARGETECODE ctargetagerise,to_char('')dlastactivitydate,to_char(0) as dinHouse,'' cmattercode ,'' ccloseLogic" +
                                            " from clmast a,vendor b,entity c where a.ctcode=b.entityref " + (tnIgnoreFirmnumber == 1 ? " and a.cdivtype='a' " : "") + " AND C.ENTITYTYPE='V' ";
                    lcSqlcmd += "AND B.ENTITYREF=C.ENTITYREFNUM ";
                    // Here the firm number is checked on the vendor row itself, and the firm
                    // filter runs against b.userfieldnum rather than clmast.
                    if (tnIgnoreFirmnumber == 0)
                    {
                        lcSqlcmd = lcSqlcmd + " and b.firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                    }
                    else
                    {
                        lcSqlcmd = lcSqlcmd + lcUserdefinedFirmfilter;
                    }
                    // Staffext select from coauthor1 joined to entity type 'o'. cclienttype is the
                    // constant Staff, and dlastactivitydate comes from DLASTACTVT, the only
                    // non-Client, non-Matter source of that column.
                    lcSqlcmd = lcSqlcmd + " union all select b.adatatype,b.countrycode,b.ccode cTcode,c.entitynum ctcodeact,b.cttle,b.caddress,b.caddress1," +
                                        "b.caddress2 cAddress3,b.ccity,b.cstate,b.cpostalcode,b.ctelephone,b.cfax,b.email,b.cftlapp1,'' userdef,'' ccomment,'' ctype,'','' cstatus," +
                                        "b.ccontact,b.ccontactnick,b.ccategory,to_char(b.dcdate),b.cOfficelinks1,'' setuptype,'' elecbank,'' renewdate,'' remsgacct,'' remsgattn,'' billingcode," +
                                        "'' invoiceto,'' invoicecontact,'' invoicehold,'' invoicefreeze,'' suspended,'' rate,'' cftlid,'' linkaccount,'' linknick,b.ccurrcode ccurrcode,'' cgroupname,'' cbranch,'' brand,'' statement,'' privilege,'' quotesend,'' molargetyp,'' sourcecode,b.ccontact contacttitle1,'' contacttitle2," +
                                        "'' chldename,'' chldetitle,b.ccontact fullname2,'' chldenick,a.ctclBranch ctclBranch,'' ctclcode,'' ctcllink,'' lasttagdate,'' cspclasst1,'' cspclasst2,'' ctimezone,'' explanatn,'' ooaddress," +
                                        "'' nooaddress,'' cpostingmethod,'' cDayorNight,'' ceincard,'' NCID,to_char(dsetup), '' cface,'' ccertificate,'' cscan,'' cemail,'' cmail,'' chold,'' cspretax,'' cspaftax,to_char(0)," +
                                        "to_char(0)dexRATE,'' caccttype," +
                                        "'' cfscpid,'' cfscpid ,'' caccesscode,'' cmsgAcct,'' cmsgPas,'' cproxy,'' cproxypas,'' userdefEncode,'' ccomment," +
                                        "'' ccommask,'' mpwdhint,'' NPWDVALID,'' CCLIENTSESS,'' mnotes,'' cnotesmask,'Staffext' Tablename,'' cpstnendi,'' cbillno,to_char(0) as NLFEVT," +
                                        "to_char(0) as NLFTASK,to_char(0) as NLFDIS,to_char(0) as NLFREV,to_char(0)NLFPAY,to_char(0)NLFTI,to_char(0)NLFSC,to_char(0)NLFRE,to_char(0)NLFPD,to_char(0)NLFGR,to_char(0)NLFFOI," +
                                        "to_char(0)NLFATO,to_char(0)NLFIN,to_char(0)NLFMISC,to_char(0)" +
                                        ",to_char(0)" +
                                        ",to_char(0)NDBILLCOST" +
                                        ",to_char(0)NDREVCOST" +
                                        ",to_char(0)NDPAYCOST" +
                                        ",to_char(0)NDTICOST" +
                                        ",to_char(0)NDSCCOST" +
                                        ",to_char(0)NDRECOST" +
                                        ",to_char(0)NDPDCOST" +
                                        ",to_char(0)NDGRCOST" +
                                        ",to_char(0)NDFOICOST" +
                                        ",to_char(0)NDATOCOST," +
                                        "to_char(0)NDINCOST,to_char(0)NDMISCCOST,'' clitxntaxbased," +
                                        "'' clitaxreversechargeincome,'' cexpremindersent,'' clitaxreversechargeexpense, 'Staff' cclienttype,to_char(b.cxvouchconfignum)nstartnumber,b.dbirthdate dbirthdate," +
                                        "to_char(b.TARGETAGERISE) ntargetagerise,b.TARGETECODE ctargetagerise,to_char(b.DLASTACTVT)dlastactivitydate,to_char(0) as dinHouse,'' cmattercode ,'' ccloseLogic" +
                                        " from clmast a,coauthor1 b,entity c where a.ctcode=b.entityref " + (tnIgnoreFirmnumber == 1 ? " and a.cdivtype='a' " : "") + " AND C.ENTITYTYPE='o' ";
                    lcSqlcmd += "AND B.ENTITYREF=C.ENTITYREFNUM ";
                    // Same firm scoping as the vendor select, on b.firmnumber or b.userfieldnum.
                    if (tnIgnoreFirmnumber == 0)
                    {
                        lcSqlcmd = lcSqlcmd + " and b.firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                    }
                    else
                    {
                        lcSqlcmd = lcSqlcmd + lcUserdefinedFirmfilter;
                    }
                    // Qvlext select from qualifier joined to entity type 'q'. Most columns are
                    // constants; cTitle and cgroupname both carry cappltbrand, and the dates are
                    // empty.
                    lcSqlcmd += " union all " +
                                            " select b.adatatype,b.countrycode,b.matappcleid ctcode,c.entitynum ctcodeact,b.cappltbrand cTitle,'' cAddress1,''cAddress2,'' cAddress3,'' city,'' state,'' postcode,'' telephone," +
                                            " '' telefax,'' Email,'' ,'' ,'' userdef,'' ccomment,'' ctype,'' explanatn,'' contact,'' contactnick,'' ccategory,to_char(b.dmatappap)dmatappap,'' cofficelinks1,'' setuptype," +
                                            " '' elecbank,'' renewdate,'' remsgacct,'' remsgattn,'' billingcode,'' invoiceto,'' invoicecontact,'' invoicehold,'' invoicefreeze,'' suspended,'' rate,'' cftlid,''" +
                                            " linkaccount,'' linknick,'INR' ccurrcode,b.cappltbrand cgroupname,'' cbranch,'' brand,'' statement,'' privilege,'' quotesend,'' molargetyp,'' sourcecode," +
                                            " '' contacttitle,'' contacttitle2,'' chldename,'' chldetitle,'' fullname2,'' chldenick,'' ctclBranch,'' ctclcode,'' ctcllink, '' lasttagdate,'' cspclasst1,'' cspclasst2," +
                                            " '' ctimezone,'' explanatn,'' ooaddress," +
                                            " '' nooaddress,'' cpostingmethod,'' cDayorNight,'' ceincard,'' NCID,to_char(''),'' cface,'' ccertificate,'' cscan,'' cemail,'' cmail,'' chold,'' cspretax,'' cspaftax,to_char(''),to_char(0)dexRATE," +
                                            " '' caccttype,'' cfscpid,'' cfscpid,'' caccesscode,'' cmsgAcct,'' cmsgPas,'' cproxy,'' cproxypas,'' userdefEncode," +
                                            " '' ccomment,'' ccommask,'' mpwdhint,'' NPWDVALID,'' CCLIENTSESS,'' mnotes,'' cnotesmask,'Qvlext' Tablename,'' cpstnendi,'' cbillno,to_char(0) as NLFEVT,to_char(0) as NLFTASK," +
                                            " to_char(0) as NLFDIS,to_char(0) as NLFREV,to_char(0)NLFPAY,to_char(0)NLFTI,to_char(0)NLFSC,to_char(0)NLFRE,to_char(0)NLFPD,to_char(0)NLFGR," +
                                            " to_char(0)NLFFOI,to_char(0)NLFATO,to_char(0)NLFIN,to_char(0)NLFMISC,to_char(0)" +
                                            ",to_char(0)" +
                                            " ,to_char(0)NDBILLCOST" +
                                            ",to_char(0)NDREVCOST" +
                                            ",to_char(0)NDPAYCOST" +
                                            ",to_char(0)NDTICOST" +
                                            ",to_char(0)NDSCCOST" +
                                            ",to_char(0)NDRECOST" +
                                            ",to_char(0)NDPDCOST" +
                                            ",to_char(0)NDGRCOST" +
                                            ",to_char(0)NDFOICOST" +
                                            ",to_char(0)NDATOCOST," +
                                            " to_char(0)NDINCOST,to_char(0)NDMISCCOST,'' clitxntaxbased," +
                                            "'' clitaxreversechargeincome,'' cexpremindersent,'' clitaxreversechargeexpense,'' cclienttype,to_char(b.cxvouchconfignum)nstartnumber,to_char('')dbirthdate," +
                                            " to_char(0)ntargetagerise, '' ctargetagerise,to_char('')dlastactivitydate,to_char(0) as dinHouse ,'' cmattercode ,'' ccloseLogic" +
                                            " from clmast a,qualifier b,entity c where a.ctcode=b.entityref " +
                                            " and a.cdivtype='a' AND C.ENTITYTYPE='q' " +
                                            "AND B.ENTITYREF=C.ENTITYREFNUM ";
                    // Scoping here uses the entity row. When firm numbers are ignored, the
                    // c.firmlist filter is added even if tcFirmfilter was blank, so :pFirmfilter
                    // is in the text whenever tnIgnoreFirmnumber is nonzero.
                    if (tnIgnoreFirmnumber == 0)
                    {
                        lcSqlcmd = lcSqlcmd + " and c.firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                    }
                    else
                    {
                        lcSqlcmd = lcSqlcmd + "and c.firmlist LIKE '%' || :pFirmfilter || '%'" + " ";
                    }
                    // Localcounsel select from clagents. The join requires d.entitytype 'k', so
                    // the decode on d.entitytype yields 'Case'. Only agents whose cdivtype is
                    // 'Case' and whose caseref links to d survive, and for those rows ctcodeact is
                    // d.entitynum.
                    lcSqlcmd += " union all " +
                                            "select b.adatatype,b.countrycode,b.ctagentcode ctcode, decode(b.cdivtype,'Case',d.entitynum,c.entitynum) ctcodeact,b.cagentname cTitle,b.cagentadr cAddress1,b.cagentadr2 cAddress2,b.cagentadr3 cAddress3,b.cagentcity city," +
                                            " b.cagentstate state,b.cagentpost postcode,b.cagenttel telephone,b.cagentfax telefax,'' Email,'' ,'' ,'' userdef," +
                                            " '' ccomment,'' ctype,'' explanatn,b.cagentcon contact,b.cagentconnk contactnick,'' ccategory,to_char(b.dagentdate),'' cofficelinks1,'' setuptype," +
                                            " '' elecbank,'' renewdate,'' remsgacct,'' remsgattn,'' billingcode,'' invoiceto,'' invoicecontact,'' invoicehold,'' invoicefreeze,b.csuspense suspended,'' rate,'' cftlid,''" +
                                            " linkaccount,'' linknick,'INR' ccurrcode,'' cgroupname,'' cbranch,'' brand,'' statement,'' privilege,'' quotesend,'' molargetyp,'' sourcecode," +
                                            " b.cagentcon contacttitle,'' contacttitle2,'' chldename,'' chldetitle,b.cagentcon fullname2,'' chldenick,b.cagentbrnc ctclBranch,'' ctclcode,'' ctcllink, '' lasttagdate,'' cspclasst1," +
                                            "'' cspclasst2,'' ctimezone,'' explanatn,'' ooaddress," +
                                            " '' nooaddress,'' cpostingmethod,'' cDayorNight,'' ceincard,'' NCID,to_char(''),'' cface,'' ccertificate,'' cscan,'' cemail,'' cmail,'' chold,'' cspretax,'' cspaftax,to_char(''),to_char(0)dexRATE," +
                                            " '' caccttype,'' cfscpid,'' cfscpid,'' caccesscode,'' cmsgAcct,'' cmsgPas,'' cproxy,'' cproxypas,'' userdefEncode," +
                                            " '' ccomment,'' ccommask,'' mpwdhint,'' NPWDVALID,'' CCLIENTSESS,'' mnotes,'' cnotesmask,'Localcounsel' Tablename,'' cpstnendi,'' cbillno,to_char(0) as NLFEVT,to_char(0) as NLFTASK," +
                                            " to_char(0) as NLFDIS,to_char(0) as NLFREV,to_char(0)NLFPAY,to_char(0)NLFTI,to_char(0)NLFSC,to_char(0)NLFRE,to_char(0)NLFPD,to_char(0)NLFGR," +
                                            " to_char(0)NLFFOI,to_char(0)NLFATO,to_char(0)NLFIN,to_char(0)NLFMISC,to_char(0)" +
                                            ",to_char(0)" +
                                            " ,to_char(0)NDBILLCOST" +
                                            ",to_char(0)NDREVCOST" +
                                            ",to_char(0)NDPAYCOST" +
                                            ",to_char(0)NDTICOST" +
                                            ",to_char(0)NDSCCOST" +
                                            ",to_char(0)NDRECOST" +
                                            ",to_char(0)NDPDCOST" +
                                            ",to_char(0)NDGRCOST" +
                                            ",to_char(0)NDFOICOST" +
                                            ",to_char(0)NDATOCOST," +
                                            " to_char(0)NDINCOST,to_char(0)NDMISCCOST,'' clitxntaxbased," +
                                            "'' clitaxreversechargeincome,'' cexpremindersent,'' clitaxreversechargeexpense,'' cclienttype,to_char(b.cxvouchconfignum)nstartnumber,to_char('')dbirthdate," +
                                            " to_char(0)ntargetagerise, '' ctargetagerise ,to_char('')dlastactivitydate,to_char(0) as dinHouse,'' cmattercode ,'' ccloseLogic" +
                                            " from clmast a,clagents b,entity c,entity d where a.ctcode=b.entityref " +
                                            " and a.cdivtype='a' AND (C.ENTITYTYPE='a'  or C.ENTITYTYPE='k') " +
                                            "and  d.entitytype='k' and b.cdivtype=decode(d.entitytype,'k','Case','Client') and b.caseref=d.entityrefnum " +
                                            "AND B.ENTITYREF=C.ENTITYREFNUM ";
                    // Firm scoping on clmast, as in the Client select.
                    if (tnIgnoreFirmnumber == 0)
                    {
                        lcSqlcmd = lcSqlcmd + " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                    }
                    else
                    {
                        lcSqlcmd = lcSqlcmd + lcFirmfilter;
                    }
                    // Matter select from reffile joined to loc, matter, matteref and clmast, with
                    // outer joins to attygrp and casexp. Status follows flowstatus and caseclosd:
                    // null flowstatus with caseclosd 0 gives ctcode 'A' plus matrefnum, ctclcode
                    // 'A' and cstatus Active. INACTIVE with 0 gives 'R', 'I' and Inactive, and
                    // caseclosd 1 gives 'C'. Example: open matter M100 with null flowstatus
                    // exports AM100. Other flowstatus values with caseclosd 0 match no case and
                    // give null. NDTICOST is rlabamt minus rlabcost, so 500 and 300 give 200.
                    lcSqlcmd += " union all " +
                                        "select a.framework,a.countrycode,(case when (a.flowstatus is null and a.caseclosd=0) then 'A' || b.matrefnum  " +
                                        " when (upper(a.flowstatus)='INACTIVE' and a.caseclosd=0) then 'R' || b.matrefnum when a.caseclosd=1  then " +
                                        "'C' || b.matrefnum end) ctcode,(case when (a.flowstatus is null and a.caseclosd=0) then a.prcode " +
                                        "when (upper(a.flowstatus)='INACTIVE' and caseclosd=0) then a.rrcode when a.caseclosd=1 then a.crcode end)ctcodeact, " +
                                        "  b.matrename cfullname,c.address1 caddress1,c.address2 caddress2,c.address3 caddress3,c.city city,c.state state,c.postcode postalcode,a.areacode || ' ' || a.acctel telephone,a.acctel fax,a.accemail email,a.matranum ccompweb,'' userdef,a.crefnote altuserdef,'M' txtbox,a.branch coffice,(case when (a.flowstatus is null and caseclosd=0) then 'Active' when (upper(a.flowstatus)='INACTIVE' and caseclosd=0) then 'Inactive' when caseclosd=1 then to_char(b.dtprclose) || ' Actual' end) cstatus ,matinameops contact,' ' contactnick,b.catcode ccategory,to_char(b.dtopened) dactive,'' manager,(case when a.matagrproc='900' then '900' when a.matagrproc='901' then '901' when a.matagrproc='902' then 'Onetime' when a.matagrproc='903' then 'Retainer' when a.matagrproc='904' then 'Subscription' end) Matagrproc,d.setuprefno elecbank,to_char(d.renwldate) renewdate,'' remsgacct,'' remsgattn,'' billingcode,'' invoiceto,'' invoicecontact,'' invoicehold,'' invoicefreeze,'' suspended,'' rate,'' cftlid,a.matiname linkaccount,a.matiname linknick,(case when a.matcurrctc ='' then 'INR' else  a.matcurrctc end) ccurrcode,g.hadescri cgroupname,'' cbranch,a.cbanddesc brand,(case when matstatemnt ='NYN' then 'NYN' when a.matstatemnt ='NDN' then 'Statement Off' when a.matstatemnt ='NOX' then 'OFF' when a.matstatemnt ='YES' then 'YES' end) statement,((case when matclprivl ='N' then 'N' when matclprivl ='Yes' then 'YES' when matclprivl ='No' then 'NO' end) || (case when matattyprvl ='N' then 'N' when matattyprvl ='Yes' then 'YES' when matattyprvl ='No' then 'NO' end)) privilege,a.matqutena quotesend,'' molargetyp,'' sourcecode,a.matinameops contacttitle,'' contacttitle2,'' chldename,'' chldetitle,a.matinameops fullname2,a.matiname chldenick,c.branch ctclBranch,(case when (a.flowstatus is null and a.caseclosd=0) then 'A' when (upper(a.flowstatus)='INACTIVE' and a.caseclosd=0) then 'I' when a.caseclosd=1 then 'C' end) ctclcode,(i.ctcode) ctcllink,to_char(a.dtlastact) lasttagdate," +
                                        "'' cspclasst1,'' cspclasst2,'' ctimezone,'' explanatn,'' ooaddress,'' nooaddress,'' cpostingmethod,(case when a.matacctt='Day' then 'D' when a.matacctt='Night' then 'N' else '' end) cDayorNight,'' ceincard,'' NCID,'' dchecked,(case when a.clphysad='face' then 'T' when a.clphysad='letter' then 'F' end) cface,(case when a.matprivl='Y' then 'T' When a.matprivl='N' then 'F' end)  ccertificate,(case when a.daysup='Hardcopy' then 'T' when a.daysup='Electronic' then 'F' end) cscan,(case when a.cmtlauet='first act' then 'T' when a.cmtlauet='each act' then 'F' end) cemail,(case when a.cmtlaut='first act' then 'T' When a.cmtlaut='each act' then 'F' end) cmail,'' chold,(case when lower(a.flowstatus)='inactive' then 'F' else 'T' end) cspretax,(case when lower(a.flowstatus)='inactive' then 'F' else 'T' end) cspaftax,'' dinrATE,a.matamndate dexRATE,(case when a.billmattyp='900' then '900' when a.billmattyp='901' then '901' when a.billmattyp='902' then 'Onetime' when a.billmattyp='903' then 'Retainer' when a.billmattyp='904' then 'Subscription' end) caccttype,a.cfiscal1 cfscpid,d.fiscalperiod cfscpidcc ,'' caccesscode,'' cmsgAcct,'' cmsgPas,'' cproxy,'' cproxypas,'' userdefEncode,d.caseremark ccomment,a.clpassfrmm ccommask,a.nextreview mpwdhint,to_char(a.daysrsever) nPWDVALID,to_char(a.RNPPCT) CCLIENTSESS, " +
                                        "'' mnotes,'' cnotesmask,'Matter' Tablename,'' cpstnendi,'' cbillno,to_char(a.rlabamt) as NLFEVT,'0' NLFTASK,'0' NLFDIS,'0' NLFREV,'0' NLFPAY,'0' NLFTI,'0' NLFSC,'0' NLFRE,'0' NLFPD,a.clpswitch NLFGR,'0' NLFFOI,'0' NLFATO,'0' NLFIN,'0' NLFMISC,to_char(a.nbcoststd) NDEVTCOST,to_char(a.rlabamt) NLABOR,'0' NDDISCOST,'0' NDREVCOST,to_char(a.rlabcost) NDPAYCOST,to_char(a.rlabamt-rlabcost) NDTICOST,'0' NDSCCOST,'0' NDRECOST,'0' NDPDCOST,a.clpmovbln NDGRCOST,'0' NDFOICOST,'' NDATOCOST,'0' NDINCOST,'0' NDMISCCOST,a.matusrptbl2 clitxntaxbased," +
                                        "case when instr(a.matusrptbl2,'GST:Service[RCHRG]') > 0 then 'True' else 'False' end clitaxreversechargeincome,'' cexpremindersent,case when instr(a.matusrptbl2,'GST:Sourcing') > 0 then 'True' else 'False' end clitaxreversechargeexpense," +
                                        "a.matagrproc cclienttype,to_char(a.cxvouchconfignum)nstartnumber,to_char('')dbirthdate,(case when (a.TARGETAGERISE is null or a.TARGETAGERISE=0) then '0' else to_char(a.TARGETAGERISE)end) ntargetagerise,TARGETECODE ctargetagerise,to_char(a.dtlastact)dlastactivitydate,to_char(a.dtsysdate) as dinHouse, a.matrefnum cmattercode ,(case when (a.matcloslog='M')  then 'MANUAL' when (a.matcloslog = 'A')  then 'AUTO' end) ccloseLogic" +
                                        " from reffile a,loc b,matter c,matteref d,attygrp g,casexp h,clmast i " +
                                        "where  a.branch=b.loccode and a.mattercode=c.mattercode  and a.matrefnum=d.matrefnum and a.matagrpouox=g.hacode(+) " +
                                        "and decode('',null,a.casemastnum,'')=h.caseref(+) and a.ctcode=i.ctcode and a.matactnum<>'A' ";
                    // Active filter for matters, the same test as in the Client select.
                    if (tnExportactiveclients == 1)
                    {
                        lcSqlcmd = lcSqlcmd + "  and casestatus = 'active' ";
                    }
                    // Matter rows are limited to cdivtype 'a' on reffile; this select gets no
                    // firm-number condition.
                    lcSqlcmd += "  and a.cdivtype='a'  ";
                    // The office filter is appended last, so :pBranchcode appears only in the
                    // Matter select.
                    lcSqlcmd = lcSqlcmd + " " + lcOfficefilter;
                    // Closes the inner union; the outer select * returns its columns unchanged
                    // under the alias A.
                    lcSqlcmd += ")A ";

                    // The command runs on loLdcommon's connection, which is open here because the
                    // early check returns otherwise.
                    OracleCommand loCommand = new OracleCommand(lcSqlcmd, loLdcommon.gcConn);
                    // Binding by name lets one parameter serve every occurrence of :pFirmfilter
                    // and makes the order of the Add calls irrelevant. With positional binding,
                    // each occurrence would need its own parameter in text order.
                    loCommand.BindByName = true;
                    // Same test as the client condition in lcFilter, so :pClientcode has a value
                    // exactly when it is in the text. The code is trimmed before binding.
                    if (tnEntireclients == 0)
                    {
                        loCommand.Parameters.Add("pClientcode", OracleDbType.Varchar2).Value = tcClientcode.Trim();
                    }
                    // Bound only under the same test that put the date conditions into lcFilter.
                    if (tnTimeselection == 1)
                    {
                        loCommand.Parameters.Add(new OracleParameter("pStartdate", tdStartdate.Date));
                        loCommand.Parameters.Add(new OracleParameter("pEnddate", tdEnddate.Date));
                    }
                    // Mirrors the text: :pFirmfilter appears only on the nonzero
                    // tnIgnoreFirmnumber paths, through the firm fragments and the qualifier's
                    // c.firmlist filter. The raw tcFirmfilter is bound, so leading or trailing
                    // spaces become part of the LIKE pattern.
                    if (tnIgnoreFirmnumber != 0)
                    {
                        loCommand.Parameters.Add("pFirmfilter", OracleDbType.Varchar2).Value = tcFirmfilter;
                    }
                    // This must use the same test as the office filter, so the parameter exists
                    // exactly when :pBranchcode is in the text.
                    if (tcCtclBranchcode != string.Empty)
                    {
                        loCommand.Parameters.Add("pBranchcode", OracleDbType.Varchar2).Value = tcCtclBranchcode;
                    }
                    // The adapter is kept on loLdcommon so the finally block can dispose it
                    // whether Fill succeeds or throws.
                    loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);

                    DataTable loClientdetail = new DataTable();

                    // Fill runs the statement and loads all rows. A failure here goes to the catch
                    // block with the statement text still in lcSqlcmd.
                    loLdcommon.moDataadapter.Fill(loClientdetail);
                    // An empty result is reported like an error. The caller gets null and must
                    // read gcErrormessage to tell it apart from a failure.
                    if (loClientdetail.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "Records not found.Please specify correct range to export.";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loClientdetail.Dispose();
                        loClientdetail = null;
                        return null;
                    }
                    else
                    {
                        lcSqlcmd = null;
                        // The connection is closed before the table is returned; the rows are
                        // already loaded, and the finally block then disposes the connection.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return loClientdetail;
                    }
                }
            }
            catch (Exception ex)
            {

                int lnLineNumber = 0;

                if (Regex.IsMatch(ex.StackTrace, @":line (\d+)"))
                {
                    // A match at index 0 is not used, so the number is taken only when some text
                    // precedes ':line'.
                    if (Regex.Match(ex.StackTrace, @":line (\d+)").Index > 0)
                    {
                        lnLineNumber = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }
                // Example result: 'Error : ' plus the exception message, a new line, then '
                // Calling method : getQvltemplate Line Number : 412'.
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + " Calling method : " + MethodBase.GetCurrentMethod().Name + " Line Number : " + lnLineNumber;

                // The statement text goes to the log with the stack trace, so the failing SQL is
                // recorded with its placeholders.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "' ", lcSqlcmd);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return above: the adapter and connection are disposed and both
                // fields set to null. A caller must give loLdcommon a new open connection before
                // the next call that needs one.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
