/*
 * Builds one SQL statement from text fragments in a fixed order plus filters taken from the
 * arguments, runs it through an OracleDataAdapter on the connection held by loLdcommon, and
 * returns the resulting rows as a DataTable. Every failure path returns null and leaves the reason
 * in loLdcommon.gcErrormessage: a closed connection, a 32-bit process on a 64-bit OS, an
 * out-of-range tnUserdefinedGST, an empty result or any exception. The connection and adapter on
 * loLdcommon are shared state, and the finally block disposes both and sets them to null on every
 * exit, so each call needs a newly opened gcConn.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.WindowsRuntime;
using Ldcommon;
using System.Data.Common;
using Microsoft.Win32;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Diagnostics;
using A;
using BLL;
using Strings = A.c5017699bd238949a5e6169185bb7bd00;

namespace Veldevio
{
    public partial class clientdetail : BllDisposable
    {
        /// <summary>
        /// The int flags are compared with 0 or 1, and a few checks treat 1 and other nonzero
        /// values differently. tcFirmfilter must not be null, because it is trimmed
        /// unconditionally, and neither may tcClientcode when tnEntireclients is 0. A null in
        /// either throws inside the try, so the call ends in the catch path and returns null.
        /// </summary>
        public DataTable getGSTtemplate(ldclasslibrary loLdcommon, int tnEntireclients, string tcClientcode, int tnUserdefinedGST
                                                                , string tcExportdatafor, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate
                                                                , int tnIgnoreFirmnumber, string tcFirmfilter ,string tcCtclBranchcode,int tnExportactiveclients)
        {
            // The SQL is declared outside the try so the catch can pass the partly built text to
            // the error log, showing how far the build got before the failure.
            string lcSQLString = string.Empty;
            
            try
            {
                // An unopened connection is reported at once. Even on this early return, the
                // finally block still disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(1);
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected before any query is built, and the
                // connection is closed first.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // The accepted range is 1 to 30 inclusive, so 0 and 31 are rejected. A value such
                // as 5 passes and is later written into the query text as "5".
                if (tnUserdefinedGST < 1 || tnUserdefinedGST > 30)
                {
                    loLdcommon.gcErrormessage = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27861);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                string lcClientOptions = string.Empty;
                // When tnEntireclients is 0, the trimmed client code is wrapped into a
                // restriction. Any other value leaves lcClientOptions empty at this point, so no
                // single-client restriction is added.
                if (tnEntireclients == 0)
                    lcClientOptions = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27988) + tcClientcode.Trim() + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(28043);

                // The value is always 2. tcExportdatafor only decides which of two fragments
                // precedes it, and both are closed by entry 27454.
                var lnCtrlClientCheck = 2;
                if (tcExportdatafor == Strings.cefacc22d6b4f97f3e9b910add22e9b3f(28135))
                    lcClientOptions = lcClientOptions + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(28162) + lnCtrlClientCheck.ToString() + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27454);
                else
                    lcClientOptions = lcClientOptions + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(28237) + lnCtrlClientCheck.ToString() + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27454);
                
                string lcFirmFilter2 = string.Empty;
                string lcFirmFilter = string.Empty;
                string lcFirmFilter3 = string.Empty;

                // Each of the three firm filters wraps the same list and replaces separator entry
                // 29709 with a different text, so each suits a different part of the query. A
                // blank tcFirmfilter leaves all three empty, and the branches that append them
                // then add nothing.
                if (tcFirmfilter.Trim() != string.Empty)
                {
                    lcFirmFilter = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29792) + tcFirmfilter.Replace(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29709), Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29857)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29785);
                    lcFirmFilter2 = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29920) + tcFirmfilter.Replace(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29709), Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29971)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29785);
                    lcFirmFilter3 = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(30020) + tcFirmfilter.Replace(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29709), Strings.cefacc22d6b4f97f3e9b910add22e9b3f(30059)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29785);
                }

                string lcCtclBranchOptions = string.Empty;
                // This test compares with string.Empty without trimming, unlike the firm-filter
                // test above, so a value of only spaces still produces a branch restriction.
                if (tcCtclBranchcode != string.Empty)
                {
                    lcCtclBranchOptions = lcCtclBranchOptions + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(30204) + tcCtclBranchcode.Replace(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29709), Strings.cefacc22d6b4f97f3e9b910add22e9b3f(30263)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29785);
                }


                #region Main Query

                // The fragments are appended strictly in order, and the conditional pieces below
                // are placed between specific fragments. Moving or dropping a line changes the
                // structure of the statement sent to Oracle.
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(90083);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(30617);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(30734);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(486672);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(35245);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(35354);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(35447);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(35625);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(35722);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(35625);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(35906);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(36082);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(36197);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487050);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487270);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487325);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487418);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487531);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487661);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487724);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487854);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(487979);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(488026);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(488149);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(488268);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(488375);
                // The financial year from loLdcommon is placed directly into the query text.
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(488498) + loLdcommon.gcFinancialyear + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4315);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(504796);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(488696);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(488807);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(100323);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(100465);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(489017);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(100675);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(504919);
                // Only tnTimeselection equal to 1 adds the start and end bounds, both formatted
                // with the same format entry. Any other value applies no date range from these
                // lines.
                if (tnTimeselection == 1)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(28991) + tdStartdate.ToString(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4429)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4450);
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29096) + tdEnddate.ToString(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4429)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4450);
                }
                // When tnIgnoreFirmnumber is 0, the current firm number from loLdcommon is used.
                // Any nonzero value switches to the caller's firm list instead, with its
                // separators replaced inline.
                if (tnIgnoreFirmnumber == 0)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(100770) + loLdcommon.gcFirmnumber + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4315);
                }
                else
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(489817) + tcFirmfilter.Replace(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29709), Strings.cefacc22d6b4f97f3e9b910add22e9b3f(41720)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(42305);
                }
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(43886);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(43915);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(101491);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(489878);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(104440);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(104574);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(104643);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(104797);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(104931);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(105063);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(108704);
                // The validated GST number is placed into the query text between two fixed
                // fragments.
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(109606) + tnUserdefinedGST.ToString().Trim() + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(489977);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505053);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505180);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505301);
                // These ternaries add their extra fragment only when tnIgnoreFirmnumber is exactly
                // 1. The if/else blocks take the firm-list branch for any nonzero value, so a
                // value of 2 uses the list without the extra fragments.
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505433) + (tnIgnoreFirmnumber == 1 ? Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117016) : "") + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117033);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491007);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491062);
                if (tnIgnoreFirmnumber == 0)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117216) + loLdcommon.gcFirmnumber + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4315);
                }
                else
                {
                    // Uses the second filter variant built before the query. It is empty if
                    // tcFirmfilter was blank.
                    lcSQLString = lcSQLString + lcFirmFilter2;
                }
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491210) + (tnIgnoreFirmnumber == 1 ? Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117296) : "") + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117315);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491249);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491338);
                if (tnIgnoreFirmnumber == 0)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117560) + loLdcommon.gcFirmnumber + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4315);
                }
                else
                {
                    lcSQLString = lcSQLString + lcFirmFilter;
                }
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491524);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491545) + (tnIgnoreFirmnumber == 1 ? Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117296) : "") + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117653);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491249);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491576);
                if (tnIgnoreFirmnumber == 0)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117560) + loLdcommon.gcFirmnumber + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4315);
                }
                else
                {
                    lcSQLString = lcSQLString + lcFirmFilter;
                }
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491687);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(491889);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(41310);
                if (tnIgnoreFirmnumber == 0)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(41512) + loLdcommon.gcFirmnumber + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4315);
                }
                else
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(41613) + tcFirmfilter.Replace(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29709), Strings.cefacc22d6b4f97f3e9b910add22e9b3f(41720)) + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(29785);
                }
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(41727);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117137);
                if (tnIgnoreFirmnumber == 0)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(117216) + loLdcommon.gcFirmnumber + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(4315);
                }
                else
                {
                    lcSQLString = lcSQLString + lcFirmFilter2;
                }
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(130488);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(130591);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(130686);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(130775);
                // The fragment at entry 131082 is added only when tnExportactiveclients is exactly
                // 1. Any other value leaves it out.
                if (tnExportactiveclients == 1)
                {
                    lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131082);
                }
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131402);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131501);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131592);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131683);
                // lcCtclBranchOptions is empty when no branch code was given, so only the fixed
                // fragment is appended.
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131768) + lcCtclBranchOptions;
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131845);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(131956);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(132265);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(132368);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505458);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505543);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505632);
                // The client restriction built at the start is appended here. For a full export
                // with tnEntireclients nonzero, it holds only the lnCtrlClientCheck fragment.
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(505735) + lcClientOptions;
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(133304);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(133323);
                lcSQLString = lcSQLString + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(494035);
                #endregion

                // The adapter is stored on loLdcommon rather than in a local, and the finally
                // block disposes it and clears the field.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQLString, loLdcommon.gcConn);

                var loRstable = new DataTable();
                loLdcommon.moDataadapter.Fill(loRstable);

                // An empty result counts as a failure. The table is disposed and null is returned
                // with message 27246, so callers cannot tell "no rows" from other failures except
                // through gcErrormessage.
                if (loRstable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27246);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    loRstable?.Dispose();
                    loRstable = null;
                    return null;
                }
              
                lcSQLString = null;

                //Disconnect the connection
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // On success, the caller owns the returned table. The connection is already closed
                // here and is disposed by finally.
                return loRstable;
            }
            catch (Exception lo_Err)
            {
                // i stays 0 unless a line number can be read from the stack trace.
                int i = 0;
                if (Regex.IsMatch(lo_Err.StackTrace, Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27337)))
                {
                    // A match at position 0 is ignored. Otherwise, the text from six characters
                    // past the start of marker 27348 is read, and its leading digits are parsed.
                    // If that text starts with 42, i becomes 42; if no digits follow, TryParse
                    // leaves i at 0.
                    if (Regex.Match(lo_Err.StackTrace, Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27337)).Index > 0)
                        int.TryParse(Regex.Match(lo_Err.StackTrace.Substring(lo_Err.StackTrace.IndexOf(Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27348),0)+6), @"^\d+").Value, out i);
                }
                // The message combines the exception text, the name of this method and the parsed
                // number i.
                loLdcommon.gcErrormessage = Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27780) + lo_Err.Message + Environment.NewLine + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27827) + MethodBase.GetCurrentMethod().Name + Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27846) + i.ToString();
                // The log receives the partial or complete SQL text, which lets the failing
                // statement be inspected.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, Strings.cefacc22d6b4f97f3e9b910add22e9b3f(27454),lcSQLString);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // This runs after every return, including the early validation returns. Disposing
                // gcConn and setting it to null here means loLdcommon holds no usable connection
                // after any call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
