/*
 * Builds one long Oracle SQL text from the caller's filter flags and filter fragments and from
 * session values held on the shared ldclasslibrary object, runs it through an OracleDataAdapter on
 * that object's connection, and returns the rows as a DataTable. Each tnEntire flag equal to 0
 * adds a fragment made from the caller's filter with every '|' replaced by CCODE. The branch id
 * and the sub-branch arrays decide which site codes restrict the rows. The connection must already
 * be open on entry. Once the try block is entered, the adapter and connection are disposed and set
 * to null, so each call needs a freshly assigned, open gcConn. Failures set gcErrormessage, are
 * logged, and return null.
 */
using System;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Diagnostics;
using System.Data;
using System.Text.RegularExpressions;
using BLL;
using System.Security.Cryptography;

namespace Veldevio
{
    public partial class clientdetail : BllDisposable
    {
        // -------------------------------------------------------------
        /// <summary>
        /// Frontendpref(read data from SQL(exact select from SQL) eg.groupbox-template preference)
        /// </summary>
        /// <param name="loLdcommon">A business layer for global variables that are used thru all the other libraries</param>
        /// <returns>a DataTable of selected data from database </returns>
        // -------------------------------------------------------------

        public DataTable Frontendpref(ldclasslibrary loLdcommon, string tcPeriodicity, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter, int tnEntireFamily, string tcFamilyfilter, int tnEntiredealer, string tcDealerfilter, int tnEntireteam, string tcTeamfilter, int tnEntireintroducer, string tcIntrofilter, int tnEntireRelationship, string tcRelationfilter, int tnEntiresubfamily, string tcSubfamilyfilter, int tnSoftwareprovider,int tnTemplateselection)
        {
            // Nothing here opens the connection. A closed connection returns null with the message
            // set, before the try, so gcConn is left in place and not disposed.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not open.";
                return null;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                // Only a 32-bit process on a 64-bit OS stops here; on a 32-bit OS the check is
                // skipped. The connection is closed but not disposed, because the finally block
                // below is not yet in effect.
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Your WelriVel Client is 32 Bit application. Please install WelriVel Client 64 Bit application.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
            }

            // Declared outside the try so the catch can pass whatever text was built so far to
            // WriteToErrorLog.
            string lcSqlStatement = string.Empty;

            try //begin exception
            {
                // Each fragment starts empty, so a filter that is not selected adds nothing when
                // all fragments are concatenated near the end of the try.
                string lcZoneFilterhoSQL = string.Empty;
                string lcZoneFilterSQL = string.Empty;
                string lcRegionFilterSQL = string.Empty;
                string lcBranchFilterSQL = string.Empty;
                string lcFamilyfilterSQL = string.Empty;
                string lcDealerfilterSQL = string.Empty;
                string lcTeamfilterSQL = string.Empty;
                string lcIntroFilterSQL = string.Empty;
                string lcRelationshipfilterSQL = string.Empty;
                string lcSubFamilyfilterSQL = string.Empty;
                string lcFieldname = string.Empty;

                if (tnEntireFamily == 0)
                {
                    // The filter is pasted between "AND" and "ORDER BY" with no spaces added, so
                    // it must carry its own blanks. For example, " | IN ('A','B') " yields "...AND
                    // CCODE IN ('A','B') ORDER BY CCODE;". A null filter with the flag at 0 throws
                    // here and ends in the catch.
                    lcFamilyfilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'GCFAMILY' AND" + tcFamilyfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                if (tnEntiredealer == 0)
                {
                    lcDealerfilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'DEALER' AND" + tcDealerfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                if (tnEntireteam == 0)
                {
                    lcTeamfilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'TEAM_LEADER' AND" + tcTeamfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                if (tnEntireintroducer == 0)
                {
                    lcIntroFilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'INTRO' AND" + tcIntrofilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                if (tnEntireRelationship == 0)
                {
                    lcRelationshipfilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'FSC_REFERRAL_CODE' AND" + tcRelationfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                if (tnEntiresubfamily == 0)
                {
                    lcSubFamilyfilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'SUB_FAMILY' AND" + tcSubfamilyfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                // A zone filter puts one GCZONE row into lcFieldname, which is used as the join's
                // IN list below. It puts four more field names into lcZoneFilterhoSQL, which is
                // only appended after the main query.
                if (tnEntireZone == 0)
                {
                    lcFieldname += "SELECT 'GCZONE'  AS CFIELDNAME FROM DUAL";
                    lcZoneFilterhoSQL += "  	UNION  	SELECT 'COM_ZONE'  AS CFIELDNAME FROM DUAL";
                    lcZoneFilterhoSQL += "  	UNION  	SELECT 'DEALER_ZONE'  AS CFIELDNAME FROM DUAL";
                    lcZoneFilterhoSQL += "  	UNION  	SELECT 'SALES_ZONE' AS CFIELDNAME FROM DUAL";
                    lcZoneFilterhoSQL += "  	UNION  	SELECT 'IPOBUSIZONE' AS CFIELDNAME FROM DUAL;";
                    lcZoneFilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'GCZONE' AND" + tcZonefilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                if (tnEntireregion == 0)
                {
                    // With the zone filter already on, only the region fragment is added. Without
                    // it, the else branch adds GCZONE and two of the four extra names. As a
                    // result, lcFieldname is non-empty whenever either zone or region is filtered.
                    if (tnEntireZone == 0)
                    {
                        lcRegionFilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'IPOBUSIREGN' AND" + tcRegionfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                    }
                    else
                    {
                        lcFieldname += "SELECT 'GCZONE'  AS CFIELDNAME FROM DUAL";
                        lcZoneFilterhoSQL += "  	UNION  	SELECT 'COM_ZONE'  AS CFIELDNAME FROM DUAL";
                        lcZoneFilterhoSQL += "  	UNION  	SELECT 'DEALER_ZONE'  AS CFIELDNAME FROM DUAL";
                        lcRegionFilterSQL = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'IPOBUSIREGN' AND" + tcRegionfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                    }
                }

                if (tnEntirebranch == 0)
                {
                    // Unlike the other fragments, this one begins with UNION. lcBranchFilterSQL is
                    // still empty at this point, so the concatenation only prefixes that keyword.
                    lcBranchFilterSQL = lcBranchFilterSQL + "  	UNION  	SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'IPOBUSINESS' AND" + tcBranchfilter.Replace("|", "CCODE") + "ORDER BY CCODE;";
                }

                // The periodicity fragment is always built and always gains a 'CUSTOM' row through
                // UNION. A null tcPeriodicity therefore throws here and ends in the catch with
                // null returned.
                string lcPeriodicity = "SELECT CODE FROM FIELDLABEL_T WHERE CFIELDNAME = 'DATEPERIODICITY' AND" + tcPeriodicity.Replace("|", "CCODE") + "UNION  SELECT 'CUSTOM' AS CODE FROM DUAL;";

                string lcSubBranchSQL = string.Empty;

                // A site list is built only for branch ids starting with "M", except "MYE9999999".
                // Every other id leaves lcSubBranchSQL empty, which skips the site restriction
                // later. An empty or null gcBranchid throws here into the catch.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "M")
                {
                    if (loLdcommon.gcBranchid != "MYE9999999")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Seeded with an empty-string row so that each array entry can be
                            // added with a leading UNION.
                            lcSubBranchSQL = "SELECT '' AS CODE FROM DUAL";

                            for (var i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                {
                                    lcSubBranchSQL = lcSubBranchSQL + "  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchho[i]) + "' AS CODE FROM DUAL";

                                    // This look-ahead stops at the first blank entry after the
                                    // current one and appends ";". For example, {"A","B"," "}
                                    // gives rows '', 'A' and 'B', then ";". An entry at index 0 is
                                    // never tested for blankness. If no blank follows, no ";" is
                                    // added.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                            lcSubBranchSQL = lcSubBranchSQL + " ";
                                        else
                                        {
                                            lcSubBranchSQL += ";";
                                            break;
                                        }
                                    }
                                }
                            }

                            // A second list over gaSubbranchcode is appended only when at least
                            // one of these seven session flags is 1.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                int j = 0;
                                lcSubBranchSQL += " UNION ";
                                for (j = 0; j <= loLdcommon.gaSubbranchcode.Length - 1; j++)
                                {
                                    // Only the first set flag, in this order, decides the marker
                                    // literal placed before each code; gnCurDealerfilter is tested
                                    // ahead of gnTeamleaderfilter. The final else is reached only
                                    // when gnRelationshipfilter is the sole flag set, since it has
                                    // no branch of its own.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubBranchSQL = lcSubBranchSQL + "  SELECT 'ZZZZZZ' AS CODE FROM DUAL  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchcode[j]) + "' AS CODE FROM DUAL";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubBranchSQL = lcSubBranchSQL + "  SELECT '000' AS CODE FROM DUAL  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchcode[j]) + "' AS CODE FROM DUAL";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubBranchSQL = lcSubBranchSQL + "  SELECT 'XXXX' AS CODE FROM DUAL  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchcode[j]) + "' AS CODE FROM DUAL";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubBranchSQL = lcSubBranchSQL + "  SELECT 'CDCDCD' AS CODE FROM DUAL  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchcode[j]) + "' AS CODE FROM DUAL";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubBranchSQL = lcSubBranchSQL + "  SELECT 'YYYYYY' AS CODE FROM DUAL  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchcode[j]) + "' AS CODE FROM DUAL";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubBranchSQL = lcSubBranchSQL + "  SELECT '000AA' AS CODE FROM DUAL  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchcode[j]) + "' AS CODE FROM DUAL";
                                    }
                                    else
                                    {
                                        lcSubBranchSQL = lcSubBranchSQL + "  SELECT '' AS CODE FROM DUAL  UNION  SELECT '" + SqlLiteral(loLdcommon.gaSubbranchcode[j]) + "' AS CODE FROM DUAL";
                                    }

                                    // Same look-ahead as the first loop: the list ends with ";" at
                                    // the first blank code after the current one.
                                    if (j + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[j + 1].Trim() != string.Empty)
                                            lcSubBranchSQL = lcSubBranchSQL + " ";
                                        else
                                        {
                                            lcSubBranchSQL += ";";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, the list is the single row of the user's own
                            // gcBranchcode.
                            lcSubBranchSQL = "SELECT '" + SqlLiteral(loLdcommon.gcBranchcode) + "' AS CODE FROM DUAL";
                        }
                    }
                }

                // The outer select reads from a parenthesised UNION. That UNION holds the
                // FIELDLABEL_T join, fixed literal rows, and the fragments built above.
                lcSqlStatement = "SELECT XXX,  CODE, NAME2, NAME3, CODENAME, HOCODENAME";
                lcSqlStatement += "	 FROM ((SELECT DISTINCT ZZZ.CCODE AS CODE, ZZZ.CCODE || CHR(13) || ZZZ.CNAME AS NAME2, ZZZ.CNAME AS NAME3, ZZZ.CCODE || ' - ' || ZZZ.CNAME AS CODENAME, CSITE_ID || ' - ' || B.CBRANCHNAME AS HOCODENAME,XXX.MHQTTACODE AS XXX";
                lcSqlStatement += " FROM FIELDLABEL_T ZZZ";
                lcSqlStatement += " LEFT JOIN (SELECT CSITE_ID, CBRANCH_ID FROM COMPANY_T WHERE CSITE_ID = CBRANCH_ID) XXX";
                // The join pairs each label with every site row whose trimmed id differs from the
                // label's trimmed code. The optional AND below further limits those pairs to the
                // field names in lcFieldname.
                lcSqlStatement += " ON LTRIM(RTRIM(ZZZ.CCODE)) <> LTRIM(RTRIM(XXX.CSITE_ID))";
                // With neither a zone nor a region filter there is no field name to join on.
                if (lcFieldname != string.Empty)
                {
                    lcSqlStatement = lcSqlStatement + " AND ZZZ.CFIELDNAME IN (" + lcFieldname;
                    lcSqlStatement += ")";
                }
                lcSqlStatement += " LEFT JOIN BRANCH_T B ON LTRIM(XXX.CSITE_ID) = LTRIM(B.CBRANCHCODE)";
                // The firm number is quoted through SqlLiteral; the same value is reused in the
                // later EXISTS clauses.
                lcSqlStatement = lcSqlStatement + " WHERE ZZZ.CFIRMNUMBER IN (SELECT '" + SqlLiteral(loLdcommon.gcFirmnumber) + "' AS CODE FROM DUAL";
                lcSqlStatement = lcSqlStatement + ")";
                // A user with no sub-branch list is not narrowed to sites.
                if (lcSubBranchSQL != string.Empty)
                {
                    // Restricts rows to the sites in the sub-branch list, when one was built.
                    lcSqlStatement = lcSqlStatement + " AND XXX.CSITE_ID IN (" + lcSubBranchSQL;
                    lcSqlStatement += ")";
                }
                lcSqlStatement += " AND ZZZ.CFIELDNAME IN (SELECT CFIELDNAME FROM FIELDLABEL_T";
                // tnSoftwareprovider comes from int.ToString, so it is inserted unquoted. The
                // periodicity fragment follows directly after the repeated provider condition.
                lcSqlStatement = lcSqlStatement + " WHERE NSOFTWAREPROVIDER = " + tnSoftwareprovider.ToString() + " ";
                lcSqlStatement = lcSqlStatement + " AND NSOFTWAREPROVIDER = " + tnSoftwareprovider.ToString() + " " + lcPeriodicity + ")";
                lcSqlStatement += " UNION";
                // Fixed rows are added by UNION regardless of the data, so they appear in every
                // result.
                lcSqlStatement += " SELECT '000AA' AS CODE, '000AA' AS NAME2, 'Introducer' AS NAME3, '000AA-Introducer','000AA-Introducer'";
                lcSqlStatement += " From DUAL";
                lcSqlStatement += " UNION";
                lcSqlStatement = lcSqlStatement + " SELECT CODE, NAME2, NAME3, CODENAME, HOCODENAME FROM FIELDLABEL_T WHERE CFIRMNUMBER IN (SELECT '" + SqlLiteral(loLdcommon.gcFirmnumber) + "' AS CODE FROM DUAL";
                lcSqlStatement += ")";
                lcSqlStatement += " UNION";
                lcSqlStatement += " SELECT '000AA/000AA' AS CODE, '000AA/000AA' AS NAME2, 'Introducer' AS NAME3, '000AA/000AA-Introducer(Internal)','000AA/000AA-Introducer(Internal)'";
                lcSqlStatement = lcSqlStatement + " From DUAL WHERE EXISTS (SELECT '" + SqlLiteral(loLdcommon.gcFirmnumber) + "' AS CODE FROM DUAL";
                lcSqlStatement += ")";
                lcSqlStatement += " UNION";
                lcSqlStatement += " SELECT 'MRBENGOP' AS CODE, 'MRBENGOP' AS NAME2, 'Operations' AS NAME3, 'MRBENGOP-Operations','MRBENGOP-Operations'";
                lcSqlStatement += " From DUAL";
                lcSqlStatement += " UNION";
                // The WHERE opened here, with the provider number as its condition, is continued
                // by the AND EXISTS appended after the template block. When tnTemplateselection is
                // 1, the extra row is inserted between them.
                lcSqlStatement = lcSqlStatement + " SELECT 'MRBENGOPMRBDSAOP' AS CODE, 'MRBENGOP/MRBDSAOP' AS NAME2, 'Operations' AS NAME3,'MRBENGOP/MRBDSAOP-Operations(Internal)', 'MRBENGOP/MRBDSAOP-Operations(Internal)' From DUAL WHERE " + tnSoftwareprovider.ToString() + " ";

                if (tnTemplateselection == 1)
                {
                    lcSqlStatement += " UNION";
                    lcSqlStatement += " SELECT '00000/000AA' AS CODE, '00000/000AA' AS NAME2, '3rd Party' AS NAME3, '00000/000AA-3rd Party(Internal)','00000/000AA-3rd Party(Internal)' From DUAL";
                }

                lcSqlStatement = lcSqlStatement + " AND EXISTS (SELECT '" + SqlLiteral(loLdcommon.gcFirmnumber) + "' AS CODE FROM DUAL";
                // After the closing parentheses come the site list, then the zone, region and
                // branch fragments, then the six user-filter fragments, in this fixed order.
                lcSqlStatement = lcSqlStatement + ")  )" + lcSubBranchSQL; // Zone & Region & Branch Filter Start
                lcSqlStatement = lcSqlStatement + lcZoneFilterhoSQL + lcZoneFilterSQL + lcRegionFilterSQL + lcBranchFilterSQL;
                lcSqlStatement = lcSqlStatement + lcFamilyfilterSQL + lcDealerfilterSQL + lcTeamfilterSQL + lcIntroFilterSQL + lcRelationshipfilterSQL + lcSubFamilyfilterSQL; //family filter
                lcSqlStatement += "  )";
                // Sorts by HOCODENAME descending, then by NAME3.
                lcSqlStatement += " ORDER BY HOCODENAME DESC, NAME3";

                // The adapter is stored on the shared object so that the finally block can dispose
                // of it on every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success the message carries the row count. For example, 12 rows gives "Rows
                // Processed : 12".
                loLdcommon.gcErrormessage = "Rows Processed : " + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlStatement = null;
                return loDatatable;
            } //end try

            catch (Exception ex)
            {
                int lnError = 0;

                if (Regex.IsMatch(ex.StackTrace, @"(\.cs):line (\d+)"))
                {

                    if (Regex.Match(ex.StackTrace, @"(\.cs):line (\d+)").Index > 0)
                    {

                        lnError = Convert.ToInt32(Regex.Match(ex.StackTrace, @"(\.cs):line (\d+)").Groups[2].Value);
                    }
                }

                // The message combines the exception text, the current method name obtained by
                // reflection, and the extracted line number.
                loLdcommon.gcErrormessage = "MY SQL Error: " + ex.Message + Environment.NewLine + "Error Line " + MethodInfo.GetCurrentMethod().Name + " : " + lnError.ToString();

                // display and log error message
                loLdcommon.WriteToErrorLog("Program Error", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlStatement);
                // The connection is closed here and then disposed again in the finally block,
                // which runs after this return.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }//end exception
            finally
            {
                // This runs after either return inside the try. Afterwards loLdcommon.gcConn and
                // moDataadapter are both null, so the caller must assign a new open connection
                // before calling any method that uses them.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }
        }

        // Doubles single quotes so a value can be placed inside an SQL string literal.
        private static string SqlLiteral(string tcValue)
        {
            // A null value stays null, which string concatenation treats as empty text, giving ''.
            // For example, A'B becomes A''B, which reads back as A'B inside the quotes.
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
    }
}
