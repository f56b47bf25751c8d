/*
 * Runs one Oracle query that returns client rows from clientextract_id for a single firm as a
 * DataTable, with most output columns filled by constant defaults. The ldclasslibrary argument
 * supplies the open connection, the firm number and the error-message slot. The finally block runs
 * on every path, early returns included, and disposes the adapter stored on that object and the
 * connection, then sets gcConn to null, so each call needs a freshly opened connection. Three
 * arguments shape the SQL: tnOnlymodified, tnEntiredate and tcVersioncontrol. On success
 * gcErrormessage holds a row count; on any failure it holds an error text and null is returned.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Text.RegularExpressions;

using BLL;
using Ldcommon;

namespace Veldevio
{
    public partial class clientdetail:BllDisposable
    {
        /// <summary>
        /// tcFirmfilter is bound to :firmfilter and compared with firmnumber, while
        /// loLdcommon.gcFirmnumber is bound to :firmnumber and compared with firm_id. The dates are
        /// used only when tnOnlymodified is 1 or tnEntiredate is 0. Only the values 1 and 0 of the
        /// two flags change the text. Any other value behaves like "not 1" in one test and "not 0"
        /// in the other.
        /// </summary>
        public DataTable getFtMobiletradingdet(string tcFirmfilter,ldclasslibrary loLdcommon, int tnEntiredate,DateTime tdStartdate,DateTime tdEnddate,string tcVersioncontrol,int tnConverttoonline,int tnOnlymodified)
        {
         
            // This starts empty rather than null because the catch block passes it to the error
            // log. A failure before the SQL is built then logs an empty text.
            string lcSqlcommand = String.Empty;


            try
            {
              
                // The connection must already be open. This method never opens it, and returning
                // here still runs the finally block, which disposes the connection.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Error 1 - Failed to connect DB. Please try again or contact support(support@helpdesk.example).";
                    return null;

                }


                // A 32-bit process on a 64-bit OS is refused with a message. On a 32-bit OS the
                // check is skipped and the query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Should run client veldevio.exe by using AnyCPU (64 bit setting), while the client is still 32 bit. Please change your project file. More info see ticket 201112123098";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }


                // Flag value 1 adds a text built on two aliases of Client_id. It takes a rows
                // whose same-firmnumber, same-client_no b row under this firm_id has acctref
                // 'PRINAC' and a modified day in range, where a is not deleted. No
                // other-firmnumber Client_id row may share a's client_no and thirdparty, carry a
                // listed trnstype, and be modified by :enddate.
                lcSqlcommand = string.Empty;
                if (tnOnlymodified == 1)
                {
                    lcSqlcommand = "SELECT a.firmnumber AS f1_fi";
                    lcSqlcommand = lcSqlcommand + " ,a.client_no AS f2_cl";
                    lcSqlcommand = lcSqlcommand + " ,b.firmnumber AS a1_fi";
                    lcSqlcommand = lcSqlcommand + " ,a.thirdparty AS f3_tp";
                    lcSqlcommand = lcSqlcommand + " from Client_id a";
                    lcSqlcommand = lcSqlcommand + " INNER JOIN Client_id b";
                    lcSqlcommand = lcSqlcommand + " ON b.firm_id=:firmnumber";
                    // The same bound dates as the main range filter. The modified timestamp is
                    // truncated to the day before the comparison.
                    lcSqlcommand = lcSqlcommand + " AND trunc( b.tsmodified) BETWEEN :startdate";
                    lcSqlcommand = lcSqlcommand + "        AND :enddate";
                    lcSqlcommand = lcSqlcommand + " AND b.acctref = 'PRINAC'";
                    lcSqlcommand = lcSqlcommand + " AND b.firmnumber=a.firmnumber";
                    lcSqlcommand = lcSqlcommand + " AND b.client_no=a.client_no";
                    lcSqlcommand = lcSqlcommand + " AND a.isdeleted != 1";
                    lcSqlcommand = lcSqlcommand + " AND NOT EXISTS (SELECT 1"; 
                    lcSqlcommand = lcSqlcommand + "                  from Client_id aa"; 
                    lcSqlcommand = lcSqlcommand + "                 WHERE aa.firm_id=:firmnumber";
                    lcSqlcommand = lcSqlcommand + "                   and aa.firmnumber<>a.firmnumber"; 
                    lcSqlcommand = lcSqlcommand + "                   AND aa.client_no = a.client_no"; 
                    lcSqlcommand = lcSqlcommand + "                   AND aa.thirdparty=a.thirdparty"; 
                    lcSqlcommand = lcSqlcommand + "                   AND aa.trnstype in ('XA','XB','XC','XF','XL','HD','UD','DV','SS'";
                    // The trailing ")" appended here closes the IN list opened on the previous
                    // line.
                    lcSqlcommand = lcSqlcommand + "                                                      ,'FA','AQ','BQ','BU','CX','FF','FT','LR','QQ','RA','RV','SB','SC','SD','BA','CF','UE','IT'" + ")";
                    lcSqlcommand = lcSqlcommand + "                   AND aa.tsmodified <= :enddate";
                    lcSqlcommand = lcSqlcommand + "                )";
                }
                // The leading space keeps this SELECT separate from whatever text precedes it.
                // Every output column except the first nine is a literal, so each returned row
                // carries the same default values in those columns.
                lcSqlcommand = lcSqlcommand + " SELECT ";
                lcSqlcommand = lcSqlcommand + "  a.firmnumber AS ff_ffirmnumber";
                lcSqlcommand = lcSqlcommand + " ,a.client_no AS cl_cclient_no";
                lcSqlcommand = lcSqlcommand + " ,a.firm_id AS fi_ffirm_id";
                lcSqlcommand = lcSqlcommand + " ,a.thirdparty AS tp_cthirdparty";
                lcSqlcommand = lcSqlcommand + " ,a.trnstype AS tr_ctrnstype";
                lcSqlcommand = lcSqlcommand + " ,a.client_role AS cl_cclient_role";
                lcSqlcommand = lcSqlcommand + " ,'' AS cc_ccollective_client";
                lcSqlcommand = lcSqlcommand + " ,a.reg_name AS re_creg_name";
                lcSqlcommand = lcSqlcommand + " ,a.reg_style AS re_creg_style";
                lcSqlcommand = lcSqlcommand + " ,'900100' AS cb_ccountrycode";
                lcSqlcommand = lcSqlcommand + " ,NULL AS bf_dbirth_date";
                lcSqlcommand = lcSqlcommand + " ,''  AS sx_csex";
                lcSqlcommand = lcSqlcommand + " ,'79' AS cn_ccountryofbirth";
                lcSqlcommand = lcSqlcommand + " ,'' AS di_cidtype";
                lcSqlcommand = lcSqlcommand + " ,'' AS di_cdocissuer";
                lcSqlcommand = lcSqlcommand + " ,'' AS id_cidentifier";
                lcSqlcommand = lcSqlcommand + " ,'' AS iv_did_version";
                lcSqlcommand = lcSqlcommand + " ,NULL AS id_iddate";
                lcSqlcommand = lcSqlcommand + " ,NULL AS id_idexpiredate";
                lcSqlcommand = lcSqlcommand + " ,'' AS tx_ctaxformstatus";
                lcSqlcommand = lcSqlcommand + " ,'' AS tx_ctaxresidcountry";
                lcSqlcommand = lcSqlcommand + " ,'' AS tx_ctaxresidcntbrcd";
                lcSqlcommand = lcSqlcommand + " ,'' AS tx_ctaxextfinref1";
                lcSqlcommand = lcSqlcommand + " ,'' AS tx_ctaxextfinref2";
                lcSqlcommand = lcSqlcommand + " ,'' AS tx_ctaxext1flag";
                lcSqlcommand = lcSqlcommand + " ,'' AS tx_ctaxext2flag";
                lcSqlcommand = lcSqlcommand + " ,NULL AS tx_dformsignedate";
                lcSqlcommand = lcSqlcommand + " ,NULL AS tx_dformexpiredate";
                lcSqlcommand = lcSqlcommand + " ,'' AS cu_ccustomerriskrating";
                lcSqlcommand = lcSqlcommand + " ,NULL AS cu_dcustomerriskdate";
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_linvestment_objective";
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lage";
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lgender";
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lcitizenship";
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lcountry_of_residence";
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_ledu_qual";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lwork_exp";  
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lnum_periods";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lemployment";   
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_loccupation";   
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lincome";  
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lquali_date";   
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lint_rates";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lfunds"; 
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lasset_liquidity";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lderivatives";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lforeign_exchange"; 
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lmargin_fx";   
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lpreciousmetals";   
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lbonds";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lmargin_bonds";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lequities";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lmanaged_funds";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lfutures";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lmargin_futures";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_loverseas_markets";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_larb_derivatives";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cu_lcall_derivatives";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS mm_lmob_num";   
                lcSqlcommand = lcSqlcommand + " ,'N' AS cm_lclearer";    
                lcSqlcommand = lcSqlcommand + " ,'N' AS cf_lclearer_fee";    
                lcSqlcommand = lcSqlcommand + " ,'' AS ll_clevel";
                lcSqlcommand = lcSqlcommand + " ,NULL AS ll_dlicence_date";
                lcSqlcommand = lcSqlcommand + " ,'N' AS nc_lcomment";
                lcSqlcommand = lcSqlcommand + " ,NULL AS cd_tsclose";
                lcSqlcommand = lcSqlcommand + " ,'' AS cd_cclose_reason";
                lcSqlcommand = lcSqlcommand + " ,0 AS ll_nlicence_amt";
                lcSqlcommand = lcSqlcommand + " ,0 AS tr_ntransactions_num";
                lcSqlcommand = lcSqlcommand + " ,'N' AS ll_lskip_client_date_prc";  
               
                // The CASTs fix these literal columns to a declared Oracle type and length instead
                // of leaving the type to be inferred from an empty string or NULL.
                lcSqlcommand = lcSqlcommand + " ,CAST('' AS CHAR(1)) AS ar_iapproved_referred";
                lcSqlcommand = lcSqlcommand + " ,CAST('' AS CHAR(2)) AS kc_ckyc_code";
                lcSqlcommand = lcSqlcommand + " ,'N' AS uc_lumrn";
                lcSqlcommand = lcSqlcommand + " ,CAST(NULL AS DATE) AS km_dkyc_modified";
                lcSqlcommand = lcSqlcommand + " ,CAST('' AS CHAR(1)) AS kf_ikyc_fatcactive";
                lcSqlcommand = lcSqlcommand + " ,CAST('' AS CHAR(30)) AS ru_ccurrent_user";
                lcSqlcommand = lcSqlcommand + " ,'N' AS rt_agree_risk_rating";
                // The comparison is an exact string match, so "170" with any extra characters
                // takes the other layout. That layout omits aa_lassumed_standing.
                if (tcVersioncontrol == "170")
                {
                    lcSqlcommand = lcSqlcommand + " ,'N' AS aa_lassumed_standing";
                }

                lcSqlcommand = lcSqlcommand + " ,'N' AS dj_tax_fn_required";
                if (tcVersioncontrol == "170")
                {
                    // In this branch the column is 'Y' when tnConverttoonline is 1 and 'N'
                    // otherwise.
                    lcSqlcommand = lcSqlcommand + " ," + ((tnConverttoonline == 1 && tcVersioncontrol == "170") ? "'Y' AS cc_ciol_config" : "'N' AS cc_ciol_config");
                }
                else
                {
                    // The else branch adds thirteen more columns after cc_ciol_config, so the
                    // table's column count depends on tcVersioncontrol. Code that reads the result
                    // should look up columns by name.
                    lcSqlcommand = lcSqlcommand + " ," + ((tnConverttoonline == 1 && tcVersioncontrol == "170") ? "'Y' AS cc_ciol_config" : "'N' AS cc_ciol_config");
                    lcSqlcommand = lcSqlcommand + " ,CAST(NULL AS DATE) AS tx_ddeclaration_dt";
                    lcSqlcommand = lcSqlcommand + " ,'' AS mm_contact_number";
                    lcSqlcommand = lcSqlcommand + " ,'' AS ce_client_email";
                    lcSqlcommand = lcSqlcommand + " ,'N' AS ob_onrewa_brok_client";
                    lcSqlcommand = lcSqlcommand + " ,'' AS cr_client_rel";
                    lcSqlcommand = lcSqlcommand + " ,'' AS br_branch_code";
                    lcSqlcommand = lcSqlcommand + " ,CAST(NULL AS DATE) AS cs_ts_created";
                    lcSqlcommand = lcSqlcommand + " ,'' AS cf_created_gate";
                    lcSqlcommand = lcSqlcommand + " ,'<company-key>' AS ck_compazy_key";
                    lcSqlcommand = lcSqlcommand + " ,'' AS cs_created_by";
                    lcSqlcommand = lcSqlcommand + " ,CAST(NULL AS DATE) AS ms_ts_modified";
                    lcSqlcommand = lcSqlcommand + " ,'' AS mf_modifyby_gate";
                    lcSqlcommand = lcSqlcommand + " ,'' AS ms_modifyby_user";
                }

                lcSqlcommand = lcSqlcommand + " FROM clientextract_id a ";
                lcSqlcommand = lcSqlcommand + " WHERE 1=1";
                // With both flags 0, clients whose clientcode appears in FT_FirmOnlineClient are
                // left out, and the added-date range below applies. With tnEntiredate 1 and
                // tnOnlymodified 0, neither filter is added and the whole firm is returned.
                if (tnEntiredate == 0 && tnOnlymodified == 0)
                {
                    lcSqlcommand = lcSqlcommand + " AND clientcode NOT IN(SELECT DISTINCT clientcode FROM FT_FirmOnlineClient)";
                }
                if (tnOnlymodified == 1)
                {
                    // A row is kept only if FT_ClientCHG holds a row with the same client_no,
                    // firmnumber and thirdparty. That table spells the thirdparty column thridpty.
                    lcSqlcommand = lcSqlcommand + " AND EXISTS (SELECT 1 FROM FT_ClientCHG b WHERE a.client_no = b.client_no";
                    lcSqlcommand = lcSqlcommand + " AND a.thirdparty = b.thridpty AND a.firmnumber = b.firmnumber)";
                }
                // These two firm filters are always present, so :firmnumber and :firmfilter are
                // bound unconditionally below.
                lcSqlcommand = lcSqlcommand + " AND firmnumber=:firmfilter";
              
                lcSqlcommand = lcSqlcommand + " AND (a.firm_id=:firmnumber)";
                if (tnEntiredate == 0 && tnOnlymodified == 0)
                {
                    // The dates are bound with their time part, whatever the culture. The added
                    // date is truncated to the day, so the end date's time part decides whether
                    // that last day is included.
                    lcSqlcommand = lcSqlcommand + " AND TRUNC(" + "addedodate" + ") BETWEEN :startdate";
                    lcSqlcommand = lcSqlcommand + "  AND :enddate";
                }
                lcSqlcommand = lcSqlcommand + " ";
              
                OracleDataAdapter loDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                // Binding by name lets the single "firmnumber" parameter fill every :firmnumber
                // placeholder in the text. :enddate likewise appears twice. Positional binding
                // would expect one parameter per occurrence, in order.
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                loDataadapter.SelectCommand.Parameters.Add("firmfilter", tcFirmfilter);
                if (tnOnlymodified == 1 || tnEntiredate == 0)
                {
                    // :startdate and :enddate appear only in the modified-only text or the date
                    // range, so they are bound only then, keeping the parameter list matched to
                    // the placeholders.
                    loDataadapter.SelectCommand.Parameters.Add("startdate", tdStartdate);
                    loDataadapter.SelectCommand.Parameters.Add("enddate", tdEnddate);
                }
                // The adapter is kept on the shared object so the finally block can dispose it
                // whether Fill succeeds or throws.
                loLdcommon.moDataadapter = loDataadapter;
                DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
               
                // After this point a failure logs a null SQL text rather than the query.
                lcSqlcommand = null;
                // On success gcErrormessage carries a row count, for example "Importing tax
                // Details=42" for 42 rows, not an error.
                loLdcommon.gcErrormessage = "Importing tax Details=" + loDatatable.Rows.Count.ToString();
              
                // The close runs before the finally block disposes the connection and clears
                // gcConn.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDatatable;
            }
            catch (Exception loEx)
            {
                int lnErrors = 0;
                if (Regex.IsMatch(loEx.StackTrace, @"(?<=line )(\d)+"))
                {
                    if (Regex.Match(loEx.StackTrace, @"(?<=line )(\d)+").Index > 0)
                        lnErrors = Convert.ToInt32(Regex.Match(loEx.StackTrace, @"(?<=line )(\d)+").Value);
                }


                // MethodBase.GetCurrentMethod().Name yields this method's name, so the message
                // names the method and the parsed line number next to the exception text.
                loLdcommon.gcErrormessage = "Error - could not  get data .Please try again or contact support(support@helpdesk.example) and give the following:" + loEx.Message + Environment.NewLine + " Name=" + MethodBase.GetCurrentMethod().Name + ",Line No=" + lnErrors.ToString();

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // User id and login IP address are concatenated with no separator into one
                // argument. lcSqlcommand is the text as built so far, or null if Fill had already
                // finished.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid +  loLdcommon.gcLoginipaddress), lcSqlcommand);

                // Every exception is absorbed here. Callers detect failure only by the null return
                // and read the reason from gcErrormessage.
                return null;
            }
            finally
            {
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // The connection is disposed and cleared on every exit, including both early
                // returns. Callers must open a new one before calling again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }
        }

    }

}
