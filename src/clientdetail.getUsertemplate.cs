/*
 * Builds one Oracle query that exports per-account client detail rows for a user-defined template,
 * and returns them as a DataTable or null. getUsertemplate first checks that the shared connection
 * on loLdcommon is open and, on a 64-bit OS, that the process is 64-bit. It also checks that the
 * user-defined number is between 1 and 30 and that the template type holds only identifier
 * characters. It then assembles filter fragments and a chain of WITH subqueries as text, scoped
 * either to loLdcommon.gcFirmnumber or to the caller's firm list, and fills a DataTable through an
 * adapter kept on loLdcommon. Exceptions are caught and reported through
 * loLdcommon.gcErrormessage, and the finally block disposes and nulls both the adapter and the
 * connection on every exit, so each call needs a freshly opened connection.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Resources;
using InitConnect;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Veldevio
{
    public partial class clientdetail : BLL.BllDisposable
    {
        public DataTable getUsertemplate(Ldcommon.ldclasslibrary loLdcommon
            , int tnEntireclients, string tcClientcode, int tnUserdefinedfortemplate, string tcExportdatafor, int tnTimeselection
            , DateTime tdStartdate, DateTime tdEnddate, int tnIgnoreFirmnumber, string tcFirmfilter, string tcCtclBranchcode
            , int tnExportactiveclients, string tctemplatetype)
        {
            // Starts empty outside the try so the catch block can log whatever part of the SQL had
            // been built when an exception occurred.
            string getUsertemplate_query = string.Empty;
            try
            {
                // A connection that is not open ends the call at once with the message from
                // Common.displayMessage; the finally block still disposes it and sets gcConn to
                // null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Common.displayMessage(1);
                    return null;
                }

                // On a 64-bit OS, run only when the process is 64-bit too.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    // A 32-bit process on a 64-bit OS is refused: the error message is set, an
                    // open connection is closed and null is returned.
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = Common.displayMessage(205);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // The value ends up as the single NUSERDEFINED column, so only 1 through 30 are
                // accepted; 0 or 31 set the error message and return null.
                if (tnUserdefinedfortemplate < 1 || tnUserdefinedfortemplate > 30)
                {
                    loLdcommon.gcErrormessage = Common.displayMessage(27861);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // the template type becomes part of column aliases, so it may only hold identifier characters
                if (tctemplatetype != null && !Regex.IsMatch(tctemplatetype, @"^[A-Za-z0-9_$#]*\z"))
                {
                    // Thrown inside the try, so it is caught below and becomes an error message
                    // and a null result rather than reaching the caller. A null template type
                    // passes the check and concatenates as nothing, and an empty string also
                    // matches because the pattern allows zero characters.
                    throw new ArgumentException("Invalid template type.", nameof(tctemplatetype));
                }

                // Collects conditions that are appended after the final WHERE, so each fragment
                // begins with " and ".
                string mcClientfilter = string.Empty;
                if (tnEntireclients == 0)
                {
                    // Used only when tnEntireclients is 0. Single quotes are doubled, so a code
                    // such as AB'C becomes the literal 'AB''C'. A null client code throws on Trim
                    // and lands in the catch.
                    mcClientfilter = " and mastaccounts.ldclientcode = '" + tcClientcode.Trim().Replace("'", "''") + "' " + Environment.NewLine;
                }

                // Both branches below add the same rn cap. With lnExportfor at 2, only the first
                // two accounts by account number in each client, type and format partition of
                // FTMASTSUM survive.
                int lnExportfor = 2;
                if (tcExportdatafor == "Single detail")
                {
                    mcClientfilter += " and ftmastsum.rn <= " + lnExportfor.ToString() + Environment.NewLine;
                }
                else
                {
                    mcClientfilter += " and ftmastsum.rn <= " + lnExportfor.ToString() + Environment.NewLine;
                }

                if (tnTimeselection == 1)
                {
                    // Year and month are turned into six-digit text, with month 7 formatting as
                    // 07, so string comparison against yyyyMM orders them like numbers. These
                    // conditions test FWTRANS columns in the outer WHERE, so with time selection 1
                    // an account with no transaction in range is dropped even though FWTRANS is
                    // left-joined.
                    mcClientfilter += " and trim(to_char(FWTRANS.ccyear,'9999')) || trim(to_char(FWTRANS.ccmonth, '09'))>= '" + tdStartdate.ToString("yyyyMM") + "'" + Environment.NewLine;

                    mcClientfilter += " and trim(to_char(FWTRANS.ccyear,'9999')) || trim(to_char(FWTRANS.ccmonth, '09'))<= '" + tdEnddate.ToString("yyyyMM") + "'" + Environment.NewLine;
                }

                string mcFirmnumberfilter = string.Empty;
                string mcFirmnumberfilter_1 = string.Empty;

                // A null tcFirmfilter throws on Trim and goes to the catch. Two variants are built
                // because FWCONTACT and FWMSTCHLD use the bare column, while FWMASTER and
                // ACCOUNTLIST qualify it with mastaccounts.
                if (!(tcFirmfilter.Trim() == string.Empty))
                {
                    // Double quotes in the list become single quotes, so "A","B" turns into the
                    // SQL list 'A','B'.
                    mcFirmnumberfilter_1 += " and fftotaccountnum in (" + tcFirmfilter.Replace("\"", "\'") + ") " + Environment.NewLine;
                    mcFirmnumberfilter += " and mastaccounts.fftotaccountnum in (" + tcFirmfilter.Replace("\"", "\'") + ") " + Environment.NewLine;
                }

                string mcBranchfilter = string.Empty;
                // The branch codes become an IN list on ctaccountusercode, applied in the final
                // WHERE, with double quotes turned into single quotes as for the firm list.
                if (tcCtclBranchcode != string.Empty)
                {
                    mcBranchfilter += " and mastaccounts.ctaccountusercode in (" + tcCtclBranchcode.Replace("\"", "\'") + ") " + Environment.NewLine;
                }

                getUsertemplate_query += "with FTMASTSUM as (" + Environment.NewLine;
                getUsertemplate_query += "SELECT" + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.fftotaccountnum," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.fcclosedate," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.fcfrgnrffaccttype," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.ccusrdefyear," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.fiscloseout," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.ctclienttypeaccountdata," + Environment.NewLine;
                // rn numbers each account within a client, client type and template format,
                // ordered by account number; the rn cap in mcClientfilter later keeps only the
                // lowest-numbered ones.
                getUsertemplate_query += "    ROW_NUMBER() OVER (PARTITION BY mastaccounts.ldclientcode," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.ctclienttypeaccountdata," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.cttemplatedataformat" + Environment.NewLine;
                getUsertemplate_query += "    ORDER BY mastaccounts.fftotaccountnum) AS rn," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.cttemplatedataformat," + Environment.NewLine;
                getUsertemplate_query += "    master.totbrokaccount," + Environment.NewLine;
                getUsertemplate_query += "    master.fctitleline1," + Environment.NewLine;
                getUsertemplate_query += "    master.fctitleline2," + Environment.NewLine;
                getUsertemplate_query += "    master.fctitleline3," + Environment.NewLine;
                getUsertemplate_query += "    master.fkshortname," + Environment.NewLine;
                getUsertemplate_query += "    master.fkbusiness," + Environment.NewLine;
                getUsertemplate_query += "    master.fccountry," + Environment.NewLine;
                getUsertemplate_query += "    master.fctelephone," + Environment.NewLine;
                getUsertemplate_query += "    master.fcemail," + Environment.NewLine;
                getUsertemplate_query += "    mastaccounts.ctaccountusercode AS CUSTOMDATA1" + Environment.NewLine;
                getUsertemplate_query += "FROM mastaccounts" + Environment.NewLine;
                getUsertemplate_query += "    INNER JOIN master ON master.totfreignacct = mastaccounts.fftotaccountnum" + Environment.NewLine;
                getUsertemplate_query += "WHERE 1 = 1" + Environment.NewLine;
                // Limits the base account set to the financial year held on loLdcommon.
                getUsertemplate_query += "    AND mastaccounts.ccusrdefyear = " + loLdcommon.gcFinancialyear + Environment.NewLine;
                getUsertemplate_query += ")," + Environment.NewLine;
                getUsertemplate_query += "FWTRANS AS (" + Environment.NewLine;
                getUsertemplate_query += "    SELECT mastrans.fftotaccountnum," + Environment.NewLine;
                getUsertemplate_query += "        mastrans.ldscripid," + Environment.NewLine;
                getUsertemplate_query += "        mastrans.ccmonth," + Environment.NewLine;
                getUsertemplate_query += "        mastrans.ccyear," + Environment.NewLine;
                getUsertemplate_query += "        mastrans.fcstockidsymbol FWTRANS_CSYMBOL," + Environment.NewLine;
                // tctemplatetype is spliced into these aliases, so a type of _B yields
                // FWTRANS_NCREDIT_Bacctstmnt and FWTRANS_B_CCURRENCY.
                getUsertemplate_query += "        mastrans.fflocalamount FWTRANS_NCREDIT" + tctemplatetype + "acctstmnt," + Environment.NewLine;
                getUsertemplate_query += "        'n/a' FWTRANS" + tctemplatetype + "_CCURRENCY," + Environment.NewLine;
                getUsertemplate_query += "        'n/a' FWTRANS" + tctemplatetype + "_CEXCHANGE," + Environment.NewLine;
                getUsertemplate_query += "        'n/a' FWTRANS" + tctemplatetype + "_CSOURCE" + Environment.NewLine;
                // With tnIgnoreFirmnumber 0 the transactions come from the single firm on
                // loLdcommon; any other value uses the caller's firm list instead.
                if (tnIgnoreFirmnumber == 0)
                {
                    getUsertemplate_query += "    FROM mastrans WHERE mastrans.fftotaccountnum = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                }
                else
                {
                    getUsertemplate_query += "    FROM mastrans WHERE mastrans.fftotaccountnum in (" + tcFirmfilter.Replace("\"", "\'") + ")" + Environment.NewLine;
                }
                // Transactions with that exact description, or with a transaction code starting
                // with *V5, are left out.
                getUsertemplate_query += "    AND mastrans.fctransdescription <> ' -*'" + Environment.NewLine;
                getUsertemplate_query += "    AND mastrans.cctrancode not like '*V5%'" + Environment.NewLine;
                getUsertemplate_query += ")," + Environment.NewLine;

                getUsertemplate_query += "FWOPTION as (" + Environment.NewLine;
                getUsertemplate_query += "    select mastoption.fftotaccountnum," + Environment.NewLine;
                getUsertemplate_query += "        cast(mastoption.fcsrsupplimentindex as integer) FWOPTION_NOPTIONSR," + Environment.NewLine;
                getUsertemplate_query += "        mastoption.fcoldsecurityname FWOPTION_CSECDESCR," + Environment.NewLine;
                getUsertemplate_query += "        mastoption.fdexpirydate FWOPTION_DEXPIRE," + Environment.NewLine;
                getUsertemplate_query += "        mastoption.ffstrikeprice FWOPTION_NSTRIKEPRC" + Environment.NewLine;
                getUsertemplate_query += "    from mastoption" + Environment.NewLine;
                getUsertemplate_query += "    where mastoption.fcsrsupplimentindex <> '99999')," + Environment.NewLine;
                // A one-row subquery holding the template number; the cross join in the final
                // select puts that same value, for example 5, on every result row.
                getUsertemplate_query += "FWUSERDEF as (select " + tnUserdefinedfortemplate.ToString().Trim() + " NUSERDEFINED from dual)," + Environment.NewLine;

                getUsertemplate_query += "FWMASTER as (" + Environment.NewLine;
                // The broker account alias also takes the template type, and ORDER BY names the
                // same alias later, so both must be built from the same tctemplatetype.
                getUsertemplate_query += "select master.totfreignacct NACCOUNT, master.totbrokaccount FWMASTER_CBROKACCT" + tctemplatetype + "," + Environment.NewLine;
                getUsertemplate_query += "    master.fctitleline1 FWMASTER_CTITLELINE1," + Environment.NewLine;
                getUsertemplate_query += "    'n/a' FWMASTER" + tctemplatetype + "_CCMREPTO," + Environment.NewLine;
                getUsertemplate_query += "    master.fkshortname FWMASTER_CSHORTNAME," + Environment.NewLine;
                getUsertemplate_query += "    'n/a' FWMASTER" + tctemplatetype + "_CHOLDCMISS," + Environment.NewLine;
                getUsertemplate_query += "    master.fccountry FWMASTER_CCOUNTRY," + Environment.NewLine;
                getUsertemplate_query += "    'n/a' FWMASTER" + tctemplatetype + "_CSHARCMISS," + Environment.NewLine;
                getUsertemplate_query += "    master.fcemail FWMASTER_CEMAIL," + Environment.NewLine;
                getUsertemplate_query += "    master.fctaxstatus FWMASTER_CTAXSTATUS," + Environment.NewLine;
                // Closed businesses show '*Closed On ' followed by the close date as YYYY-MM-DD in
                // place of the stored status.
                getUsertemplate_query += "    case when master.ccbussclosed = 'Y' then '*Closed On ' || to_char(master.fdaccountclosed,'YYYY-MM-DD') else master.fcfstatus end FWMASTER_CFSTATUS," + Environment.NewLine;
                getUsertemplate_query += "    master.fkzipcode FWMASTER_CZIP," + Environment.NewLine;
                getUsertemplate_query += "    'FWMASTER' CSOURCE," + Environment.NewLine;
                // The account number is appended only when tnIgnoreFirmnumber is exactly 1, so key
                // K in account 12 becomes K-12 and keys stay distinct across firms. Contacts and
                // child rows below use the same suffix.
                getUsertemplate_query += "    master.flforeignsystemkey" + (tnIgnoreFirmnumber == 1 ? " || '-' || master.totfreignacct" : "") + " FWMASTER_CFORGNREFEREN" + Environment.NewLine;
                getUsertemplate_query += "from master" + Environment.NewLine;
                getUsertemplate_query += "    inner join mastaccounts on master.totfreignacct = mastaccounts.fftotaccountnum where 1 = 1" + Environment.NewLine;
                if (tnIgnoreFirmnumber == 0)
                {
                    getUsertemplate_query += "    and mastaccounts.fftotaccountnum = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                }
                else
                {
                    // With any nonzero tnIgnoreFirmnumber, FWMASTER is limited by the caller's
                    // firm list, qualified with mastaccounts because of the join.
                    getUsertemplate_query += mcFirmnumberfilter;
                }
                // The contact, child and security subqueries each carry NACCOUNT or ldscripid so
                // they can be joined back to the account list in the final select.
                getUsertemplate_query += "), FWCONTACT as (select ftotcontactindex" + (tnIgnoreFirmnumber == 1 ? " || '-' || fftotaccountnum" : "") + " FWCONTACT_CFORGNREFEREN," + Environment.NewLine;
                getUsertemplate_query += "    fftotaccountnum NACCOUNT," + Environment.NewLine;
                getUsertemplate_query += "    fullname FWCONTACT_CLEGALNAME, fcemail FWCONTACT_CEMAIL from mastcontact where 1 = 1" + Environment.NewLine;
                if (tnIgnoreFirmnumber == 0)
                {
                    getUsertemplate_query += "    and fftotaccountnum = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                }
                else
                {
                    getUsertemplate_query += mcFirmnumberfilter_1;
                }
                getUsertemplate_query += ")," + Environment.NewLine;
                getUsertemplate_query += "FWMSTCHLD as (select flforeignsystemkey" + (tnIgnoreFirmnumber == 1 ? " || '-' || fftotaccountnum" : "") + " FWMSTCHLD_CFORGNREFEREN," + Environment.NewLine;
                getUsertemplate_query += "    fftotaccountnum NACCOUNT," + Environment.NewLine;
                getUsertemplate_query += "    fcsymbolindex FWMSTCHLD_CSYMBOLHLD from mastchld where 1 = 1" + Environment.NewLine;
                if (tnIgnoreFirmnumber == 0)
                {
                    getUsertemplate_query += "  and fftotaccountnum = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                }
                else
                {
                    getUsertemplate_query += mcFirmnumberfilter_1;
                }
                getUsertemplate_query += ")," + Environment.NewLine;
                getUsertemplate_query += "FWMASTSEC as (select mastsec.ldscripid, mastsec.fspcstksym FWMASTSEC_CSYMBOLMSEC, mastsec.fcsecuritydescription FWMASTSEC_CSECDESCR_1, mastsec2.fcsecuritydescription2 FWMASTSEC_CSECDESCR_2" + Environment.NewLine;
                // Securities are limited to those appearing in the selected firm's transactions,
                // without the description and code exclusions that FWTRANS applies.
                getUsertemplate_query += "    from mastsec left join mastsec2 on mastsec.ldscripid = mastsec2.ldscripid where mastsec.ldscripid in (select mastrans.ldscripid from mastrans" + Environment.NewLine;
                if (tnIgnoreFirmnumber == 0)
                {
                    getUsertemplate_query += "    where mastrans.fftotaccountnum = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                }
                else
                {
                    getUsertemplate_query += "    where mastrans.fftotaccountnum in (" + tcFirmfilter.Replace("\"", "\'") + ") " + Environment.NewLine;
                }
                getUsertemplate_query += "))," + Environment.NewLine;
                // ACCOUNTLIST is the driving set of the final select and is aliased back as
                // mastaccounts, so the client and branch filters can name its columns.
                getUsertemplate_query += "ACCOUNTLIST as (select mastaccounts.fftotaccountnum, mastaccounts.flforeignsystemkey, mastaccounts.ldclientcode, mastaccounts.maccode, mastaccounts.ctaccountusercode from mastaccounts where 1 = 1" + Environment.NewLine;
                if (tnIgnoreFirmnumber == 0)
                {
                    getUsertemplate_query += "    and mastaccounts.fftotaccountnum = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                }
                else
                {
                    getUsertemplate_query += mcFirmnumberfilter;
                }
                getUsertemplate_query += ")" + Environment.NewLine;
                // DISTINCT drops rows that repeat exactly across all columns of the joined
                // subqueries.
                getUsertemplate_query += "select distinct mastaccounts.ldclientcode, mastaccounts.maccode, FTMASTSUM.*, FWMASTER.*, FWCONTACT.*, FWMSTCHLD.*, FWTRANS.*, FWMASTSEC.*, FWUSERDEF.NUSERDEFINED" + Environment.NewLine;
                getUsertemplate_query += "from ACCOUNTLIST mastaccounts cross join FWUSERDEF" + Environment.NewLine;
                getUsertemplate_query += "    inner join FTMASTSUM on FTMASTSUM.fftotaccountnum = mastaccounts.fftotaccountnum" + Environment.NewLine;
                // Placed in the inner join condition, so with tnExportactiveclients 1, accounts
                // whose FTMASTSUM row has a close date are excluded from the result entirely.
                if (tnExportactiveclients == 1)
                {
                    getUsertemplate_query += "    and FTMASTSUM.fcclosedate is null" + Environment.NewLine;
                }
                getUsertemplate_query += "    left join FWMASTER on FWMASTER.NACCOUNT = mastaccounts.fftotaccountnum" + Environment.NewLine;
                getUsertemplate_query += "    left join FWCONTACT on FWCONTACT.NACCOUNT = mastaccounts.fftotaccountnum" + Environment.NewLine;
                getUsertemplate_query += "    left join FWMSTCHLD on FWMSTCHLD.NACCOUNT = mastaccounts.fftotaccountnum" + Environment.NewLine;
                getUsertemplate_query += "    left join FWTRANS on FWTRANS.fftotaccountnum = mastaccounts.fftotaccountnum" + Environment.NewLine;
                // The branch fragment follows WHERE 1 = 1 directly, which is why every appended
                // fragment starts with " and ".
                getUsertemplate_query += "    left join FWMASTSEC on FWMASTSEC.ldscripid = FWTRANS.ldscripid where 1 = 1" + Environment.NewLine + mcBranchfilter;
                getUsertemplate_query += "    and FTMASTSUM.fiscloseout = 'F'" + Environment.NewLine;
                getUsertemplate_query += "    and FTMASTSUM.ctclienttypeaccountdata is not null" + Environment.NewLine;
                getUsertemplate_query += "    and mastaccounts.flforeignsystemkey is not null" + Environment.NewLine;
                // The client, rn cap and date conditions built earlier are attached after this
                // line, ahead of ORDER BY.
                getUsertemplate_query += "    and FTMASTSUM.rn > 0" + Environment.NewLine + mcClientfilter;
                // Rows are grouped by client and then by account, so all rows for one account come
                // out together.
                getUsertemplate_query += "order by mastaccounts.ldclientcode," + Environment.NewLine;
                getUsertemplate_query += "    FTMASTSUM.fftotaccountnum," + Environment.NewLine;
                getUsertemplate_query += "    FWCONTACT.FWCONTACT_CFORGNREFEREN," + Environment.NewLine;
                getUsertemplate_query += "    FWMSTCHLD.FWMSTCHLD_CFORGNREFEREN," + Environment.NewLine;
                getUsertemplate_query += "    FWMASTER.FWMASTER_CBROKACCT" + tctemplatetype + Environment.NewLine;
                getUsertemplate_query += "    , FWTRANS.fftotaccountnum" + Environment.NewLine;
                getUsertemplate_query += "    , FWMASTSEC.ldscripid" + Environment.NewLine;
                getUsertemplate_query += "    , FWMASTER.FWMASTER_CFORGNREFEREN" + Environment.NewLine;

                // The adapter is stored on loLdcommon so the finally block can dispose it
                // whichever path the method takes.
                loLdcommon.moDataadapter = new OracleDataAdapter(getUsertemplate_query, loLdcommon.gcConn);
                DataTable loDataTable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDataTable);

                // An empty result is treated as a failure: a message is set, the table is disposed
                // and null is returned. A null result therefore means either no data or an error,
                // and gcErrormessage tells which.
                if (loDataTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Common.displayMessage(27246);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDataTable?.Dispose();
                    loDataTable = null;
                    return null;
                }
                getUsertemplate_query = null;
                // On success the connection is closed here, and the finally block then disposes it
                // and clears the field.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDataTable;
            }
            catch (Exception ex)
            {
                int line = 0;
                // Without Multiline, $ anchors to the end of the trace, so the number is taken
                // from the last frame, the one in this method; if the trace carries no line
                // information, line stays 0.
                if (Regex.IsMatch(ex.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(ex.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        line = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + " line : " + line.ToString();
                // The partly or fully built SQL is logged along with the stack trace and firm
                // number, so the failing query can be seen as it was sent.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, string.Empty, getUsertemplate_query);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;


            }
            finally
            {
                // Runs after every return, including the early ones, so loLdcommon.gcConn is null
                // afterwards and the caller must set a new connection before calling again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }

        }
    }
}
