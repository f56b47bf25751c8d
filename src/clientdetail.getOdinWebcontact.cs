/*
 * Reads web contact data for one firm and returns it as a DataSet with two tables, or returns null
 * with the reason left in loLdcommon.gcErrormessage. It first checks that the connection is open,
 * that a 64-bit OS is not running a 32-bit process, and that the contact file exists. It then
 * queries the account rows, creates an empty typed table from a zero-row query, and fills that
 * table from the comma-delimited file, skipping its header line. The finally block disposes both
 * the adapter and the connection, so every call, whether it succeeds or not, leaves
 * loLdcommon.gcConn null and the caller must supply a new open connection.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Ldcommon;
namespace Veldevio
{
    public partial class clientdetail : BllDisposable
    {
        //To Import client detail on Webcontacts datafile provided by SiebelDataManagement
        public DataSet getOdinWebcontact(ldclasslibrary loLdcommon, string tcFirmnumber, string tcContactfile, string tcfilepath, string tcBlankemailaddress, string tcBlankmobilenumber, DateTime tdDateofbirth, int tnEntiredate, DateTime tdStartdate, DateTime tdEnddate)
        {
            DataSet dsWebcontact = new DataSet();
            string sqlString = string.Empty;
            string sqlstringWhere = string.Empty;
            StreamReader srContactfile = null;
            DataTable dtPartytype = null;
            DataTable dtWCCons = null;
            // Holds the CPID of the file line being read, so that a failure is reported against
            // that row.
            string lccontactfileaccountnumber = string.Empty;

            try
            {
                // The connection must already be open; this method never opens it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Firm connection is not valid";
                    return null;
                }

                // Check for OS platform
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Client Odinweb Global cannot be run in 32 bit mode. Download 64 bit integrator & run.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // The same test is used again when the parameters are bound, so the :firmnumber
                // placeholder and its parameter are always added together.
                if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                {
                    sqlstringWhere = "  AND crm_accounts.firmnumber = :firmnumber";
                }
                if (string.IsNullOrEmpty(tcContactfile))
                {
                    loLdcommon.gcErrormessage = "Please select Comma delimited file to be Imported ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    dsWebcontact = null;
                    srContactfile = null;
                    return null;
                }
                if (!File.Exists(tcContactfile))
                {
                    loLdcommon.gcErrormessage = "Given File path '" + tcContactfile + "' doesn't exist";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    dsWebcontact = null;
                    srContactfile = null;
                    return null;
                }

                dtPartytype = new DataTable();
                // The CTE joins accounts to user accounts on account number and filename. It keeps
                // only firms that have the configured WEBSO field row and only FULL CONTROL
                // accounts of loLdcommon.gcFirmnumber. The dates are written into the SQL as
                // yyyy-MM-dd literals rather than bound.
                sqlString = "WITH WEBCONTACTS AS (";
                sqlString = sqlString + "SELECT SGCM_VARCHAR.GETVALUE(crm_accounts.U_FIELDNAME,'|#String#='||'CAN_FINCAPPEDID') CPID";
                sqlString = sqlString + ",SGCM_VARCHAR.GETVALUE(T2.U_FIELDNAME,'|#String#='||'CAN_ODINWEBID') ODINWEBID";
                sqlString = sqlString + ",T2.U_NAME Username,crm_accounts.FILENAME";
                sqlString = sqlString + ",:gcfirmnumber FIRMNUMBER";
                sqlString = sqlString + ",TO_DATE('" + tdStartdate.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD') StartDate";
                sqlString = sqlString + ",TO_DATE('" + tdEnddate.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD') EndDate";
                sqlString = sqlString + " FROM crm_accounts INNER JOIN SGT_USER_ACCOUNT T2 ON crm_accounts.ACCOUNTNUMBER=T2.U_ACCOUNT AND crm_accounts.FILENAME = T2.U_FILENAME";
                sqlString = sqlString + " INNER JOIN sgt_ldconfigurationusercolumn ON sgt_ldconfigurationusercolumn.u_filename =crm_accounts.firmnumber";
                sqlString = sqlString + " AND sgt_ldconfigurationusercolumn.u_groupname ='WEBSO' AND sgt_ldconfigurationusercolumn.u_fieldname='FINCAP_ODINWEBID' AND sgt_ldconfigurationusercolumn.u_sortorder =3";
                sqlString = sqlString + " WHERE crm_accounts.firmnumber = :gcfirmnumber";
                sqlString = sqlString + " AND crm_accounts.accounttype ='FULL CONTROL'";
                // A value of 0 limits rows to the created-date range. The upper bound is the end
                // date plus one day, so rows created at any time on the end day are included.
                if (tnEntiredate == 0)
                {
                    sqlString = sqlString + " AND T2.U_CREATEDDATE >= TO_DATE('" + tdStartdate.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD')";
                    sqlString = sqlString + " AND T2.U_CREATEDDATE < TO_DATE('" + tdEnddate.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD') + 1";
                }
                sqlString = sqlString + sqlstringWhere + ")";
                sqlString = sqlString + " SELECT CPID,ODINWEBID,Username,FILENAME,FIRMNUMBER,StartDate,EndDate";
                sqlString = sqlString + ",:blankemail BlankEmail";
                sqlString = sqlString + ",:blankmobile BlankMobile";
                sqlString = sqlString + ",TO_DATE('" + tdDateofbirth.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD') Date_Of_Birth";
                sqlString = sqlString + " FROM WEBCONTACTS";
                // BindByName lets a single gcfirmnumber parameter serve both :gcfirmnumber
                // placeholders, whatever order the parameters are added in.
                OracleDataAdapter loAdapter = new OracleDataAdapter(sqlString, loLdcommon.gcConn);
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.Add("gcfirmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
                if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                    loAdapter.SelectCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value = tcFirmnumber.Replace("'", string.Empty);
                // A null blank email or blank mobile argument makes Trim throw, and the catch
                // block then returns null.
                loAdapter.SelectCommand.Parameters.Add("blankemail", OracleDbType.Varchar2).Value = tcBlankemailaddress.Trim();
                loAdapter.SelectCommand.Parameters.Add("blankmobile", OracleDbType.Varchar2).Value = tcBlankmobilenumber.Trim();
                // The adapter is stored on loLdcommon so that the finally block can dispose it.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(dtPartytype); //To Fill the Table
                // An empty account result ends the import before the file is read.
                if (dtPartytype.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Sllelect Query inside datatable dtPartytype returned with 0 rows.. Please check with Development.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    dtPartytype.Dispose();
                    dtPartytype = null;
                    dsWebcontact = null;
                    srContactfile = null;
                    return null;
                }

                dtWCCons = new DataTable();
                // The WHERE 1 = 0 condition returns no rows and only supplies the schema: four
                // VARCHAR2(50) columns and a date column for the file data.
                sqlString = "SELECT CAST('' AS VARCHAR2(50)) CPID";
                sqlString = sqlString + ",CAST('' AS VARCHAR2(50)) ALT_MOBILE_NO";
                sqlString = sqlString + ",CAST('' AS VARCHAR2(50)) OdinWebid";
                sqlString = sqlString + ",CAST('' AS VARCHAR2(50)) Entitydate";
                sqlString = sqlString + ",SYSDATE Date_Of_Birth";
                sqlString = sqlString + " FROM DUAL";
                sqlString = sqlString + " WHERE 1 = 0";
                // The first adapter is disposed before it is replaced, because the finally block
                // only disposes whichever adapter is stored last.
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = new OracleDataAdapter(sqlString, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dtWCCons); //To Fill the Table

                srContactfile = File.OpenText(tcContactfile);
                // The first line of the file is treated as a header and discarded.
                srContactfile.ReadLine();
                string[] values;
                while (srContactfile.Peek() != -1) //Load datafile to datatable
                {
                    // The split is a plain comma split, so quoted commas are not handled. Each
                    // line needs at least 19 fields, because index 18 is read. A shorter line
                    // throws, and the whole import then returns null. The fields used are 0 CPID,
                    // 1 alternate mobile, 5 date of birth, 16 web id and 18 entity date.
                    values = srContactfile.ReadLine().Split(',');
                    DataRow dr = dtWCCons.NewRow();
                    //CPID
                    dr["CPID"] = values[0];
                    lccontactfileaccountnumber = Convert.ToString(values[0]);
                    //Odinweb
                    dr["OdinWebid"] = values[16];
                    dr["Entitydate"] = values[18];
                    //Alternate Phone Number
                    dr["ALT_MOBILE_NO"] = values[1];

                    //Date of Birth
                    if (!string.IsNullOrEmpty(Convert.ToString(values[5])) && values[5].Contains("/"))
                    {
                        string[] arrDOB = values[5].Split(new string[] { "/" }, StringSplitOptions.None);
                        string dob = string.Format("{0}/{1}/{2}", arrDOB[0].PadLeft(2, '0'), arrDOB[1].PadLeft(2, '0'), arrDOB[2]);
                        dr["Date_Of_Birth"] = DateTime.ParseExact(dob, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-GB"));
                    }
                    else
                    {
                        dr["Date_Of_Birth"] = tdDateofbirth;
                    }

                    dtWCCons.Rows.Add(dr);
                }

                // The reader is closed here, and the Dispose call further down is harmless after
                // Close.
                if (srContactfile != null)
                    srContactfile.Close();

                // The caller can look up the two tables by these names.
                dtPartytype.TableName = "Odindatatable";
                dsWebcontact.Tables.Add(dtPartytype);

                dtWCCons.TableName = "BlankColumns";
                dsWebcontact.Tables.Add(dtWCCons);

                srContactfile.Dispose();
                srContactfile = null;
                sqlString = null;

                // The connection is closed before the result is returned, and the finally block
                // then disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return dsWebcontact;

            }
            catch (Exception e)
            {
                // The stack trace ends in ":line N" only when line information is available;
                // otherwise the line number is reported as 0.
                int linenumber = 0;
                if (Regex.IsMatch(e.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(e.StackTrace, @":line \d+$").Index > 0)
                    {
                        linenumber = Convert.ToInt32(Regex.Match(e.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                // The message combines the exception text, the method name, the line number and
                // the last CPID read. The log also gets the SQL text, which is whichever query
                // string was built last.
                loLdcommon.gcErrormessage = "The error message reported back from the database was : " + e.Message + System.Environment.NewLine + "It is in Function Name: " +System.Reflection.MethodBase.GetCurrentMethod().Name+ " Linenumber :" +linenumber.ToString()+ " with Account Number" +lccontactfileaccountnumber;
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "The Account Number:"+lccontactfileaccountnumber+ " SQL Query "+ sqlString);
                // The reader may still be open if parsing failed partway through the file.
                if (srContactfile != null)
                    srContactfile.Close();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // These steps run after every return, including the early error returns, so
                // loLdcommon never keeps a usable connection or adapter after this method.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
           //End of Function 
        }
    }
}
