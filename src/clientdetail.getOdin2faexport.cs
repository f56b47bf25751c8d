/*
 * Lists a firm's users for a 2FA export by running a parameterised Oracle query over
 * FIRMSETTINGSRETURN joined to EVTENEXUSER_FF2639, then returns the rows as a DataTable. Filters
 * for vendor, login level, optional firm and optional last-login date range are added as the SQL
 * text is built. Failures return null and leave a code or message in the caller's gcErrormessage.
 * The caller's shared connection and adapter are disposed and set to null in the finally block, so
 * the caller must give gcConn a new connection before the next call.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Oracle.ManagedDataAccess.Client;
namespace Veldevio
{
    public partial class clientdetail:BllDisposable
    {

        /// <summary>
        /// Returns null with code 626 when the connection is not open, 208 for a 32-bit process on
        /// a 64-bit OS, 8761 when no rows match, or an error text when an exception is thrown.
        /// </summary>
        public DataTable getOdin2faexport(Ldcommon.ldclasslibrary loLdcommon, string tcFirmnumber, int tnEntiredate, DateTime tdStartdate, DateTime tdEnddate, int tnVendornumber, int tnLoginLevel)
        {

            var lcSql = "";
            var lcfirmClause = "";

            try
            {
                #region "Exceptions"
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "626";
                    return null;
                }

                // On a 32-bit OS this check is skipped entirely.
                if ((Environment.Is64BitOperatingSystem))
                {
                    switch (Environment.Is64BitProcess)
                    {
                        case false:
                            loLdcommon.gcErrormessage = "208";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                            
                    }
                }
                #endregion 


                // The firm test at the parameter step must stay identical, or the placeholder and
                // parameter counts will not match.
                if(!string.IsNullOrWhiteSpace(tcFirmnumber))
                {
                    lcfirmClause = " AND W.FIRMNUMBER = :firmnumber ";
                }

                lcSql = "SELECT ";

                lcSql += " W.FIRMNUMBER, ";
                lcSql += " U.FULLNAME,  ";
                lcSql += " U.UUID, ";
                lcSql += " U.LOGINLEVEL, ";
                // LASTLOGIN and the four 2FA columns are fixed literals, not read from either
                // table.
                lcSql += " 'NA' AS LASTLOGIN, ";

                lcSql +=" 'Not Turned On' OFTASKS, ";
                lcSql += " 'Not Turned On' AS EMAILFIRM, ";
                lcSql += " 'Not Turned On' AS TURNONWHEN, ";
                lcSql += " 'Not Turned On' as reset_2fa ";
                lcSql += "FROM  ";

                lcSql += " FIRMSETTINGSRETURN W ";

                lcSql += " LEFT OUTER JOIN ";

                lcSql +=" EVTENEXUSER_FF2639 U ";

                lcSql +=" ON (W.FIRMNUMBER = U.FIRMNUMBER) ";
                
                // Because these conditions test U columns in the WHERE clause, firms without a
                // matching user drop out despite the outer join.
                lcSql += "WHERE  ";
                // Vendor and login level are integers written straight into the text rather than
                // bound.
                lcSql += "U.VENDORNUMBER =  " + tnVendornumber.ToString() + " ";

                lcSql += " AND U.LOGINLEVEL =  "+tnLoginLevel.ToString() +" ";
                lcSql += "AND  W.blocked = 'N' ";
                lcSql += "AND U.ATTORNEYID <> 'USER-AUTO-GENERATED' ";
                lcSql +=" AND W.FIRMNUMBER NOT IN ('_zzzerofirm','____FIRM','____NEW','_1DR0AR7PP','30TCPR6QM') ";


                lcSql +=lcfirmClause;

                // Only 0 applies the last-login range. Any other value returns all dates. Both
                // days are inclusive: the range runs from the start day's midnight to the
                // midnight after the end day.
                if (tnEntiredate == 0)
                {
                    lcSql += "AND W.LASTLOGIN >= :startdate ";
                    lcSql += "AND W.LASTLOGIN < :enddate ";
                }

                lcSql +=" ORDER BY W.FIRMNUMBER, U.FULLNAME,";


                lcSql +="U.uuid";


                OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                // ODP.NET binds by position unless BindByName is set, so parameters must be added
                // in the order their placeholders appear in the SQL: firm first, then start and
                // end.
                if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                {
                    loCommand.Parameters.Add(new OracleParameter("firmnumber", tcFirmnumber));
                }
                if (tnEntiredate == 0)
                {
                    // Time of day is dropped from both bounds, so any time on the chosen days
                    // gives the same range.
                    loCommand.Parameters.Add(new OracleParameter("startdate", tdStartdate.Date));
                    loCommand.Parameters.Add(new OracleParameter("enddate", tdEnddate.Date.AddDays(1)));
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                
                DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty result counts as a failure: the table is disposed and null returned.
                if(loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "8761";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDatatable?.Dispose();
                    return null;
                }
                lcSql = null; 
                
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDatatable;
                
            }
            catch (Exception loEx)
            {
                int lnLineNumber = 0;

                // lnLineNumber stays 0 when the trace carries no "line N" text or the match starts
                // at its first character.
                if (Regex.IsMatch(loEx.StackTrace, @"line (\d+)"))
                {
                    if (Regex.Match(loEx.StackTrace, @"line (\d+)").Index > 0)
                    {
                        lnLineNumber = Convert.ToInt32(Regex.Match(loEx.StackTrace, @"line (\d+)").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "Error:" + Environment.NewLine + loEx.Message + Environment.NewLine + "Class.Method: " + MethodBase.GetCurrentMethod().Name + " : " + lnLineNumber.ToString();
                // lcSql holds whatever SQL had been built when the exception occurred, which is
                // empty if it came before the SELECT was started.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs after every return, including the early ones, so gcConn is disposed
                // even when it was never opened here.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
