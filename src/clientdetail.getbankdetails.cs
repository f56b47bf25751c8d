/*
 * Builds one large Oracle SQL text for a client contact export, runs it through a data adapter on
 * the connection held by the ldclasslibrary object, and returns the rows as a DataTable, or null
 * with gcErrormessage set. Firm and client filters arrive as '|'-separated strings that
 * AddListParameters turns into named bind parameters, while dates are written into the SQL text as
 * literals. When tcExportcriteria is "Between Dates", a change-tracking block is placed in front
 * and joined by UNION to the fixed set of members that always runs. The caller must pass in an
 * open connection. Every exit through the try, including early returns and errors, disposes the
 * adapter and connection and sets both fields on loLdcommon to null, so each call needs a fresh
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Reflection;
using System.Net.Mail;



namespace Veldevio
{
    public partial class clientdetail : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null on every failure path, with the reason in loLdcommon.gcErrormessage, so
        /// callers must check for null before using the table. tcFirmfilter and tcClientcode are
        /// '|'-separated lists, and an empty firm filter falls back to loLdcommon.gcFirmnumber.
        /// tdStartdate and tdEnddate feed the time filter when tnTimeselection is 1. They also set
        /// the change window when tcExportcriteria is exactly "Between Dates", which is a
        /// case-sensitive string compare.
        /// </summary>
        public DataTable getbankdetails(Ldcommon.ldclasslibrary loLdcommon, int tnEntireclients, string tcClientcode, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, string tcFirmfilter, string tcExportcriteria)
        {
            // Declared outside the try so that the catch block can log whatever SQL had been built
            // when the failure happened.
            string strQuery = string.Empty;
            try
            {
                // Checked before anything else. Returning here still runs the finally block, which
                // disposes the connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
                }
                // Only a 32-bit process on a 64-bit operating system is stopped here. A 64-bit
                // process, or any process on a 32-bit system, goes on. The message is stored as
                // given for the caller to show.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Programmier-Fehler (FS#205): Debug-Modus von Microsoft Visual Studio kann nicht mit der aktuellen Einstellung des Projekts 'Zielplatform' auf 32-bit ausgeführt werden, da das Betriebssystem 64-bit unterstützt. Um den Fehler zu beheben ändern Sie bitte in 'Projekteigenschaften > Zielplatform' dieses Projekts die Einstellung auf 'Beliebige CPU'.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }
                // An empty table returned from this method means the query ran and matched
                // nothing, while null means failure.
                DataTable loDt = new DataTable();

                // Collects every bind parameter from the firm and client lists. They are added to
                // the command only after the SQL text is complete, and their order does not matter
                // because binding is by name.
                List<OracleParameter> loParameters = new List<OracleParameter>();
                // With no firm filter, the single placeholder :firmnr is used and bound to
                // gcFirmnumber. Otherwise "10|20", for example, gives ":firm0,:firm1" and two
                // parameters. A filter made only of spaces is not empty here, so it becomes one
                // parameter holding those spaces.
                string lcFirmparams = string.IsNullOrEmpty(tcFirmfilter) ? ":firmnr" : AddListParameters(tcFirmfilter, "firm", loParameters);
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    loParameters.Add(new OracleParameter("firmnr", loLdcommon.gcFirmnumber));
                }
                // There are two variants of the same firm condition because the table alias
                // differs. lcFirmlist1 (alias B) goes into the change window of the "Between
                // Dates" block, and lcFirmlist (alias A) is appended at the very end. Both reuse
                // the same placeholders, which binding by name allows.
                string lcFirmlist = string.IsNullOrEmpty(tcFirmfilter) ? "And A.cFirmnr = " + lcFirmparams + " " : "And A.cFirmnr In(" + lcFirmparams + ") ";
                string lcFirmlist1 = string.IsNullOrEmpty(tcFirmfilter) ? "And B.cFirmnr = " + lcFirmparams + " " : "And B.cFirmnr In(" + lcFirmparams + ") ";
                // IsNullOrWhiteSpace is used here, so a blank client code adds no condition and no
                // parameters. "C1|C2" becomes " And client_code In (:client0,:client1) ".
                string lcClientlist = !string.IsNullOrWhiteSpace(tcClientcode) ? " And client_code In (" + AddListParameters(tcClientcode, "client", loParameters) + ") " : "";
                string lcTimefilter = string.Empty;
                // Only the value 1 turns the time filter on. Any other value leaves lcTimefilter
                // empty.
                if (tnTimeselection == 1)
                {
                    // Dates are written into the SQL as yyyy-MM-dd literals, so any time of day in
                    // tdStartdate and tdEnddate is dropped.
                    lcTimefilter += " And a.modified_date >= Trunc(To_Date('" + tdStartdate.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD hh24:mi:ss'))";
                    // Adding 1 to the end date before Trunc gives midnight at the start of the
                    // following day. Rows modified at any time on the end date therefore still
                    // pass, along with rows stamped exactly at that next midnight.
                    lcTimefilter += " And a.modified_date <= Trunc(To_Date('" + tdEnddate.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD hh24:mi:ss') + 1)";
                }

                // The whole block below is built only for this exact string. It ends with UNION so
                // that the fixed query after it is joined on.
                if (tcExportcriteria == "Between Dates")
                {
                    // The CTE collects the distinct clients that have a change row whose day falls
                    // inside the window. Every member in this block joins to it, which limits that
                    // member to those clients.
                    strQuery += " With eit_client_details_temp As";
                    strQuery += " (";
                    strQuery += "    Select DISTINCT a.client_no";
                    strQuery += "    From rsclient_changes a";
                    strQuery += "    Inner Join rsclient B";
                    strQuery += "    On a.client_no = B.cClient";
                    // Trunc on modified_date compares whole days, so the start day and the end day
                    // are both included in full.
                    strQuery += "    Where Trunc(a.modified_date) Between To_Date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') AND To_Date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')";
                    strQuery += lcFirmlist1 + lcClientlist;
                    strQuery += " )";
                    // count(*) over() with no partition puts on each row the number of rows in
                    // this Q only, not the number in the whole union result.
                    strQuery += " Select count(*) over() as total_count ,Q.* ";
                    strQuery += " From";
                    strQuery += " (";
                    strQuery += "    Select B.cFirmnr as firm_id, B.cClient As client_id, nvl(B.cPostbox,B.cStreet) as c_street_postbox, B.cCity As c_city_town, B.cZipcode As c_post_code, NVL(CI.name,'BEL') As c_country, c.new_fax_no, c.new_telephone_no, c.new_cell_no, c.new_email, CI.com_email_extract_flag, c.all_fields_updated_flag, c.last_updated_date, 'UPDATED' As MODIFIED_TABLE,  C.MODIFIED_DATE As LAST_MODIFIED_DATE";
                    strQuery += "    From";
                    strQuery += "    (";
                    // DECODE treats two NULLs as equal, so each term is 0 when a field is
                    // unchanged (or null on both sides) and 1 otherwise. If fax and email differ
                    // while telephone and cell match, the sum is 1+0+0+1 = 2.
                    strQuery += "        Select client_no, A.old_fax_no, new_fax_no, old_telephone_no, new_telephone_no, old_cell_no, new_cell_no, old_email, new_email, A.modified_date, null As last_updated_date, DECODE(A.old_fax_no,A.new_fax_no,0,1) + DECODE(A.old_telephone_no,A.new_telephone_no,0,1) + DECODE(A.old_cell_no,A.new_cell_no,0,1) + DECODE(A.old_email,A.new_email,0,1) As all_fields_updated_flag";
                    strQuery += "        From (";
                    // In Oracle, || skips NULLs, so the concatenation is NULL only when all four
                    // new values are NULL or empty. The CASE then yields 1 for rows carrying any
                    // new value and NULL otherwise. Desc Nulls Last puts those rows first, and
                    // among them the newest modified_date comes first.
                    strQuery += "        Select a.client_no, a.old_fax_no, a.new_fax_no, a.old_telephone_no, a.new_telephone_no, a.old_cell_no, a.new_cell_no, a.old_email, a.new_email,  Row_number () Over (Partition By a.client_no Order By Case When a.new_fax_no || a.new_telephone_no || a.new_cell_no || a.new_email Is Not Null Then 1 End Desc Nulls Last, modified_date Desc Nulls Last) As rn, a.modified_date";
                    strQuery += "        From rsclient_changes a";
                    strQuery += "        Inner Join eit_client_details_temp T";
                    strQuery += "        On a.client_no = t.client_no";
                    strQuery += "        Order By Case When a.new_fax_no || a.new_telephone_no || a.new_cell_no || a.new_email Is Not Null Then 1 End Desc Nulls Last, modified_date Desc Nulls Last";
                    strQuery += "        )";
                    // Keeps one row per client: the top row from the ranking above.
                    strQuery += "        Where rn=1";
                    strQuery += "    ) C";
                    strQuery += "    Inner Join rsclient B";
                    strQuery += "    On B.cClient = C.client_no";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    // Oracle treats '' as NULL, so the Max picks out the COM_EMAIL_EXTRACT_FLAG
                    // value for each country and ignores every other field code. The same subquery
                    // is repeated in each union member.
                    strQuery += "        Select CI.ccountry As country, C.name As name, C.language As language, Max(Decode(field_code, 'COM_EMAIL_EXTRACT_FLAG', CI.value, '') ) As com_email_extract_flag";
                    strQuery += "        From rzngncustominfo CI";
                    strQuery += "        Inner Join rsamcountry C";
                    strQuery += "        On CI.ccountry = C.cid";
                    strQuery += "        Group By CI.ccountry, C.name, C.language";
                    strQuery += "    )CI";
                    // The join is on the country name, not its id. A client whose cCountry finds
                    // no match keeps its row, with a NULL flag, and c_country falls back to 'BEL'.
                    strQuery += "    On CI.name = B.cCountry";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select firm_nr As firm_id, client_no As client_no, Max(Decode(field_code, 'LAST_UPDATED_DATE', FIELD_VALUE,null) ) As last_updated_date";
                    strQuery += "        From eit_export_fields";
                    // Matches rows whose FILE_DOWNLOAD_DATE has today's day and month with the
                    // year 9999, comparing formatted text rather than dates.
                    strQuery += "        Where to_char(FILE_DOWNLOAD_DATE,'DD/MM/YYYY') = to_char(sysdate,'DD/MM')||'/9999'";
                    strQuery += "        Group By firm_nr, client_no ";
                    strQuery += "    )d";
                    strQuery += "    On d.firm_id = B.cFirmnr And d.client_no = B.cClient";
                    // A client drops out when such a row with a LAST_UPDATED_DATE value exists for
                    // today. It also drops out when none of the four contact fields changed.
                    strQuery += "    Where d.last_updated_date is null and c.all_fields_updated_flag > 0";
                    // This is UNION, not UNION ALL, so identical rows coming from more than one
                    // member appear only once.
                    strQuery += " UNION";
                    // This member rebuilds old and new values from eit_export_fields, which stores
                    // one row per field code, rather than from rsclient_changes.
                    strQuery += "    Select B.cFirmnr as firm_id, B.cClient As client_id, nvl(B.cPostbox,B.cStreet) as c_street_postbox, B.cCity As c_city_town, B.cZipcode As c_post_code, NVL(CI.name,'BEL') As c_country, C.NEW_FAX_NO, C.NEW_TELEPHONE_NO, C.NEW_CELL_NO, C.new_email, CI.com_email_extract_flag, all_fields_updated_flag, last_updated_date, 'UPDATED' As MODIFIED_TABLE, NULL As LAST_MODIFIED_DATE";
                    strQuery += "    From";
                    strQuery += "    (";
                    strQuery += "        Select A.* ,DECODE(A.old_fax_no,A.new_fax_no,0,1) + DECODE(A.old_telephone_no,A.new_telephone_no,0,1) + DECODE(A.old_cell_no,A.new_cell_no,0,1) + DECODE(A.old_email,A.new_email,0,1) As all_fields_updated_flag";
                    strQuery += "        From";
                    strQuery += "        (";
                    // Within each firm, client and field code, rn 1 goes to the earliest
                    // File_download_date. Among rows with the same download date, it goes to the
                    // newest create_date.
                    strQuery += "            Select firm_id, client_id, field_code, FIELD_VALUE,  last_updated_date, row_number() over(Partition By firm_id, client_id,field_code Order by File_download_date, create_date desc) As rn ";
                    strQuery += "            From eit_export_fields";
                    strQuery += "        )A";
                    strQuery += "        Inner Join eit_client_details_temp B";
                    strQuery += "        On a.client_id = b.client_no";
                    strQuery += "        Where a.rn = 1";
                    strQuery += "    )pivot_table";
                    strQuery += "    PIVOT";
                    strQuery += "    (";
                    // PIVOT turns the field_code rows into columns. Each listed code becomes one
                    // column holding the Max of its FIELD_VALUE, and codes not listed are dropped.
                    // The grouping is implied by every other column of pivot_table.
                    strQuery += "        Max(FIELD_VALUE) FOR field_code IN ('OLD_FAX_NO'  AS old_fax_no,'OLD_TELEPHONE_NO'  AS old_telephone_no,'OLD_CELL_NO' As old_cell_no,'NEW_FAX_NO'  AS new_fax_no,'NEW_TELEPHONE_NO'  AS new_telephone_no,'NEW_CELL_NO' As new_cell_no,'OLD_EMAIL'  AS old_email,'NEW_EMAIL'  AS new_email)";
                    strQuery += "    ) C ";
                    strQuery += "    Inner Join rsclient B";
                    strQuery += "    On B.cClient = C.client_id";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select CI.ccountry As country, C.name As name, C.language As language, Max(Decode(field_code, 'COM_EMAIL_EXTRACT_FLAG', CI.value, '') ) As com_email_extract_flag";
                    strQuery += "        From rzngncustominfo CI";
                    strQuery += "        Inner Join rsamcountry C";
                    strQuery += "        On CI.ccountry = C.cid";
                    strQuery += "        Group By CI.ccountry, C.name, C.language";
                    strQuery += "    )CI";
                    strQuery += "    On CI.name = B.cCountry";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select firm_id, client_id, Max(Decode(field_code, 'LAST_UPDATED_DATE', FIELD_VALUE,null) ) As last_updated_date";
                    strQuery += "        From";
                    strQuery += "        (";
                    strQuery += "            Select firm_id,client_id ,Field_code , field_value         ";
                    strQuery += "            From EIT_EXPORT_FIELDS  a";
                    strQuery += "            Inner Join eit_client_details_temp b";
                    strQuery += "            on a.client_id = b.client_no";
                    strQuery += "            Where to_char(FILE_DOWNLOAD_DATE,'DD/MM/YYYY') = to_char(sysdate,'DD/MM')||'/9999'";
                    strQuery += "        ) PIVOT(MAX (field_value) FOR field_code IN('LAST_UPDATED_DATE')) ";
                    strQuery += "        Group BY firm_id, client_id";
                    strQuery += "    )d";
                    strQuery += "    On d.firm_id = B.cFirmnr And d.client_id = B.cClient";
                    strQuery += "    Where d.last_updated_date is null and all_fields_updated_flag > 0";
                    strQuery += " UNION";
                    // Same as the member before, except that the old fax, telephone, cell and
                    // email values are put into the new_* columns. The previous values are
                    // therefore exported under the same column names as the current ones.
                    strQuery += "    select B.cFirmnr as firm_id, B.cClient As client_id, nvl(B.cPostbox,B.cStreet) as c_street_postbox, B.cCity As c_city_town, B.cZipcode As c_post_code, NVL(CI.name,'BEL') As c_country, C.Old_Fax_No As NEW_FAX_NO,  C.Old_Telephone_No As NEW_TELEPHONE_NO,  C.Old_Cell_No As NEW_CELL_NO, C.Old_Email As new_email, CI.com_email_extract_flag,  all_fields_updated_flag, last_updated_date, 'UPDATED' As MODIFIED_TABLE, NULL As LAST_MODIFIED_DATE";
                    strQuery += "    From";
                    strQuery += "    (";
                    strQuery += "        Select A.* ,DECODE(A.old_fax_no,A.new_fax_no,0,1) + DECODE(A.old_telephone_no,A.new_telephone_no,0,1) + DECODE(A.old_cell_no,A.new_cell_no,0,1) +DECODE(A.old_email,A.new_email,0,1) As all_fields_updated_flag";
                    strQuery += "        From";
                    strQuery += "        (";
                    strQuery += "            Select firm_id, client_id, field_code, FIELD_VALUE,  last_updated_date, row_number() over(Partition By firm_id, client_id,field_code Order by File_download_date, create_date desc) As rn ";
                    strQuery += "            From eit_export_fields";
                    strQuery += "        )A";
                    strQuery += "        Inner Join eit_client_details_temp B";
                    strQuery += "        On a.client_id = b.client_no";
                    strQuery += "        Where a.rn = 1";
                    strQuery += "    )pivot_table";
                    strQuery += "    PIVOT";
                    strQuery += "    (";
                    // Only the four old codes are pivoted here, because only they are selected.
                    strQuery += "        Max(FIELD_VALUE) FOR field_code IN ('OLD_FAX_NO'  AS old_fax_no,'OLD_TELEPHONE_NO'  AS old_telephone_no,'OLD_CELL_NO' As old_cell_no,'OLD_EMAIL' As old_email)";
                    strQuery += "    ) C ";
                    strQuery += "    Inner Join rsclient B";
                    strQuery += "    On B.cClient = C.client_id";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select CI.ccountry As country, C.name As name, C.language As language, Max(Decode(field_code, 'COM_EMAIL_EXTRACT_FLAG', CI.value, '') ) As com_email_extract_flag";
                    strQuery += "        From rzngncustominfo CI";
                    strQuery += "        Inner Join rsamcountry C";
                    strQuery += "        On CI.ccountry = C.cid";
                    strQuery += "        Group By CI.ccountry, C.name, C.language";
                    strQuery += "    )CI";
                    strQuery += "    On CI.name = B.cCountry";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select firm_id, client_id, Max(Decode(field_code, 'LAST_UPDATED_DATE', FIELD_VALUE,null) ) As last_updated_date";
                    strQuery += "        From";
                    strQuery += "        (";
                    // Unlike the member above, field values are grouped first with Max per firm,
                    // client and field code. Duplicate rows for a field therefore collapse before
                    // the pivot.
                    strQuery += "            Select firm_id,client_id ,Field_code , Max(field_value)as field_value      ";
                    strQuery += "            From EIT_EXPORT_FIELDS  a";
                    strQuery += "            Inner Join eit_client_details_temp b";
                    strQuery += "            on a.client_id = b.client_no";
                    strQuery += "            Where to_char(FILE_DOWNLOAD_DATE,'DD/MM/YYYY') = to_char(sysdate,'DD/MM')||'/9999'";
                    strQuery += "            group by firm_id,client_id ,Field_code";
                    strQuery += "        ) PIVOT(MAX (field_value) FOR field_code IN('LAST_UPDATED_DATE'))";
                    strQuery += "        Group By firm_id, client_id";
                    strQuery += "    )d";
                    strQuery += "    On d.firm_id = B.cFirmnr And d.client_id = B.cClient";
                    strQuery += "    Where d.last_updated_date is null and all_fields_updated_flag > 0";
                    strQuery += " UNION";
                    // This member uses the latest snapshot per firm and client instead of rn
                    // ranking. It keeps a client whose stored LAST_UPDATED_DATE is older than its
                    // last_modified_date.
                    strQuery += "    Select B.cFirmnr as firm_id, B.cClient As client_id, nvl(B.cPostbox,B.cStreet) as c_street_postbox, B.cCity As c_city_town, B.cZipcode As c_post_code, NVL(CI.name,'BEL') As c_country, C.NEW_FAX_NO, C.NEW_TELEPHONE_NO, C.NEW_CELL_NO, C.new_email, CI.com_email_extract_flag, all_fields_updated_flag, last_updated_date, 'UPDATED' As MODIFIED_TABLE, NULL As LAST_MODIFIED_DATE";
                    strQuery += "    From";
                    strQuery += "    (";
                    strQuery += "        Select A.* ,DECODE(A.old_fax_no,A.new_fax_no,0,1) + DECODE(A.old_telephone_no,A.new_telephone_no,0,1) + DECODE(A.old_cell_no,A.new_cell_no,0,1) +DECODE(A.old_email,A.new_email,0,1) As all_fields_updated_flag";
                    strQuery += "        From";
                    strQuery += "        (";
                    strQuery += "            Select firm_id, client_id, field_code, FIELD_VALUE,  last_updated_date";
                    strQuery += "            From eit_export_fields";
                    // The tuple In keeps every field row written at the highest create_date of its
                    // firm and client, so all fields saved in that one batch survive together.
                    strQuery += "            Where (firm_id, client_id, create_date) in (select firm_id, client_id, max(create_date) as create_date from EIT_EXPORT_FIELDS group by firm_id, client_id)";
                    strQuery += "        )A";
                    strQuery += "        Inner Join eit_client_details_temp B";
                    strQuery += "        On a.client_id = b.client_no";
                    strQuery += "    )pivot_table";
                    strQuery += "    PIVOT";
                    strQuery += "    (";
                    strQuery += "        Max(FIELD_VALUE) FOR field_code IN ('OLD_FAX_NO'  AS old_fax_no,'OLD_TELEPHONE_NO'  AS old_telephone_no,'OLD_CELL_NO' As old_cell_no,'NEW_FAX_NO'  AS new_fax_no,'NEW_TELEPHONE_NO'  AS new_telephone_no,'NEW_CELL_NO' As new_cell_no,'OLD_EMAIL'  AS old_email,'NEW_EMAIL'  AS new_email)";
                    strQuery += "    ) C ";
                    strQuery += "    Inner Join rsclient B";
                    strQuery += "    On B.cClient = C.client_id";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select CI.ccountry As country, C.name As name, C.language As language, Max(Decode(field_code, 'COM_EMAIL_EXTRACT_FLAG', CI.value, '') ) As com_email_extract_flag";
                    strQuery += "        From rzngncustominfo CI";
                    strQuery += "        Inner Join rsamcountry C";
                    strQuery += "        On CI.ccountry = C.cid";
                    strQuery += "        Group By CI.ccountry, C.name, C.language";
                    strQuery += "    )CI";
                    strQuery += "    On CI.name = B.cCountry";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select firm_id, client_id, Max(Decode(field_code, 'LAST_UPDATED_DATE', FIELD_VALUE,null) ) As last_updated_date , last_modified_date";
                    strQuery += "        From";
                    strQuery += "        (";
                    strQuery += "            Select firm_id,client_id ,Field_code , field_value , last_modified_date         ";
                    strQuery += "            From EIT_EXPORT_FIELDS  a";
                    strQuery += "            Where (firm_id, client_id, create_date) in (select firm_id, client_id, max(create_date) as create_date from EIT_EXPORT_FIELDS group by firm_id, client_id)";
                    strQuery += "        ) PIVOT(MAX (field_value) FOR field_code IN('LAST_UPDATED_DATE')) ";

                    strQuery += "        Group BY firm_id, client_id,last_modified_date ";
                    strQuery += "    )d";
                    strQuery += "    On d.firm_id = B.cFirmnr And d.client_id = B.cClient";
                    // LAST_UPDATED_DATE is kept as text and parsed with the dd/mm/yyyy hh24:mi:ss
                    // mask, so a stored value in another shape makes TO_DATE raise an error and
                    // the query fails. A row passes when at least one field differs and the client
                    // either changed after that stamp or has no stamp at all.
                    strQuery += "    Where all_fields_updated_flag > 0 and ((last_updated_date is not null and last_modified_date >DECODE(last_updated_date,null,NULL,TO_DATE(last_updated_date, 'dd/mm/yyyy hh24:mi:ss'))) Or (last_updated_date is null ))";
                    strQuery += " UNION";
                    strQuery += "    Select B.cFirmnr as firm_id, B.cClient As client_id, nvl(B.cPostbox,B.cStreet) as c_street_postbox, B.cCity As c_city_town, B.cZipcode As c_post_code, NVL(CI.name,'BEL') As c_country, C.NEW_FAX_NO, C.NEW_TELEPHONE_NO, C.NEW_CELL_NO, C.new_email, CI.com_email_extract_flag, all_fields_updated_flag, last_updated_date, 'UPDATED' As MODIFIED_TABLE, NULL As LAST_MODIFIED_DATE";
                    strQuery += "    From";
                    strQuery += "    (";
                    strQuery += "        Select A.* ,DECODE(A.old_fax_no,A.new_fax_no,0,1) + DECODE(A.old_telephone_no,A.new_telephone_no,0,1) + DECODE(A.old_cell_no,A.new_cell_no,0,1) +DECODE(A.old_email,A.new_email,0,1) As all_fields_updated_flag";
                    strQuery += "        From";
                    strQuery += "        (";
                    strQuery += "            Select firm_id, client_id, field_code, FIELD_VALUE,  last_updated_date";
                    strQuery += "            From eit_export_fields";
                    strQuery += "            Where (firm_id, client_id, create_date) in (select firm_id, client_id, max(create_date) as create_date from EIT_EXPORT_FIELDS group by firm_id, client_id)";
                    strQuery += "        )A";
                    strQuery += "        Inner Join eit_client_details_temp B";
                    strQuery += "        On a.client_id = b.client_no";
                    strQuery += "    )pivot_table";
                    strQuery += "    PIVOT";
                    strQuery += "    (";
                    strQuery += "        Max(FIELD_VALUE) FOR field_code IN ('OLD_FAX_NO'  AS old_fax_no,'OLD_TELEPHONE_NO'  AS old_telephone_no,'OLD_CELL_NO' As old_cell_no,'NEW_FAX_NO'  AS new_fax_no,'NEW_TELEPHONE_NO'  AS new_telephone_no,'NEW_CELL_NO' As new_cell_no,'OLD_EMAIL'  AS old_email,'NEW_EMAIL'  AS new_email)";
                    strQuery += "    ) C ";
                    strQuery += "    Inner Join rsclient B";
                    strQuery += "    On B.cClient = C.client_id";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select CI.ccountry As country, C.name As name, C.language As language, Max(Decode(field_code, 'COM_EMAIL_EXTRACT_FLAG', CI.value, '') ) As com_email_extract_flag";
                    strQuery += "        From rzngncustominfo CI";
                    strQuery += "        Inner Join rsamcountry C";
                    strQuery += "        On CI.ccountry = C.cid";
                    strQuery += "        Group By CI.ccountry, C.name, C.language";
                    strQuery += "    )CI";
                    strQuery += "    On CI.name = B.cCountry";
                    strQuery += "    Left Join";
                    strQuery += "    (";
                    strQuery += "        Select firm_id, client_id, Max(Decode(field_code, 'LAST_UPDATED_DATE', FIELD_VALUE,null) ) As last_updated_date , last_modified_date";
                    strQuery += "        From";
                    strQuery += "        (";
                    strQuery += "            Select firm_id,client_id ,Field_code , field_value , last_modified_date         ";
                    strQuery += "            From EIT_EXPORT_FIELDS  a";
                    strQuery += "            Where (firm_id, client_id, create_date) in (select firm_id, client_id, max(create_date) as create_date from EIT_EXPORT_FIELDS group by firm_id, client_id)";
                    strQuery += "        ) PIVOT(MAX (field_value) FOR field_code IN('LAST_UPDATED_DATE')) ";

                    strQuery += "        Group BY firm_id, client_id,last_modified_date ";
                    strQuery += "    )d";
                    strQuery += "    On d.firm_id = B.cFirmnr And d.client_id = B.cClient";
                    strQuery += "    Where all_fields_updated_flag > 0 and ((last_updated_date is not null and last_modified_date >DECODE(last_updated_date,null,NULL,TO_DATE(last_updated_date, 'dd/mm/yyyy hh24:mi:ss'))) Or (last_updated_date is null ))";
                    // Closes the change-tracking Q. The trailing UNION joins it to the first
                    // member of the fixed query that follows.
                    strQuery += " ) Q";
                    strQuery += " UNION";
                }
                // From here on, the SQL is built for every call, with or without the "Between
                // Dates" block.
                strQuery += " Select count(*) over() as total_count ,Q.* ";
                strQuery += " From";
                // This member lists the address and country of clients taken from
                // eit_client_master. Its contact columns are NULL placeholders.
                strQuery += "(Select B.cFirmnr As firm_id, B.cClient As client_id, NVL(B.cPostbox,B.cStreet) As c_street_postbox, B.cCity As c_city_town, B.cZipcode As c_post_code, NVL(CI.name,'BEL') As c_country,CI.com_email_extract_flag As com_email_extract_flag,NULL As new_fax_no,NULL As new_telephone_no,NULL As new_cell_no,NULL As new_email, 'ALL' As MODIFIED_TABLE,NULL AS LAST_MODIFIED_DATE";
                strQuery += "      From";
                strQuery += "      (";
                // Distinct keeps one row per firm and client, however many eit_client_master rows
                // exist. The join on both firm and client keeps rsclient rows of other firms out.
                strQuery += "          Select Distinct Firm_ID,client_id From eit_client_master  where modified_table <> 'ALL'";
                strQuery += "      )A";
                strQuery += "      Inner Join rsclient B";
                strQuery += "      On B.cClient = A.client_id And B.cFirmnr = A.Firm_ID ";
                strQuery += "      Left Join";
                strQuery += "      (";
                strQuery += "          Select CI.ccountry As country, C.name As name, C.language As language, Max(Decode(field_code, 'COM_EMAIL_EXTRACT_FLAG', CI.value, '') ) As com_email_extract_flag";
                strQuery += "          From rzngncustominfo CI";
                strQuery += "          Inner Join rsamcountry C";
                strQuery += "          On CI.ccountry = C.cid";
                strQuery += "      Group By CI.ccountry, C.name, C.language";
                strQuery += "      )CI";
                strQuery += "      On CI.name = B.cCountry";
                strQuery += ") Q";

                strQuery += " Union";
                strQuery += " Select count(*) over() as total_count ,Q.* ";
                strQuery += " From";
                strQuery += " (";
                // This is the email member. It reads accounts from the UKFINON schema and takes
                // the email address from the rsanschrift row that each account points to through
                // cadressnr.
                strQuery += "SELECT distinct EAD.cFirmnr as firm_id, EAD.Client AS client_id, nvl(EAD.cPostbox,EAD.cStreet) as c_street_postbox, EAD.cCity As c_city_town, EAD.cZipcode As c_post_code, NVL(CI.NAME,'BEL') As c_country, NULL As NEW_FAX_NO, NULL As NEW_TELEPHONE_NO, NULL As NEW_CELL_NO, L.cadress As new_email, CI.COM_EMAIL_EXTRACT_FLAG FROM UKFINON.RSBACCOUNTS EAD inner join rsanschrift L on EAD.cadressnr = L.cnr";
                strQuery += " LEFT Join";
                strQuery += " (";
                strQuery += "     SELECT CI.ccountry As country, C.name As name, C.language As language, Max(Decode(field_code, 'COM_EMAIL_EXTRACT_FLAG', CI.value, '') ) As com_email_extract_flag";
                strQuery += "                  From rzngncustominfo CI";
                strQuery += "        Inner Join rsamcountry C";
                strQuery += "              On CI.ccountry = C.cid";
                strQuery += "        Group By CI.ccountry, C.name, C.language";

                strQuery += "  )CI";
                strQuery += "  On CI.name = EAD.cCountry";
                // This filter block is repeated word for word in the two members below. A change
                // to which accounts are selected has to be made in all three places to keep the
                // members in step.
                strQuery += "  WHERE EAD.cDebIt = 'SPAN' AND EAD.NSTATE = 9 AND CLIENT in (SELECT cClient FROM rsAmClient WHERE NSTATE = 0 AND cLangue = 'EN') AND Kante = 'ED' AND cadress NOT LIKE '%@bank.example%' AND L.CFLAG NOT Like '%N%' AND NSPERRE IN('N','A') and (lcvekmut <> 0 or dedatumstand <> '07/09/2010') ";
                strQuery += " ) Q";
                // Union All keeps duplicates coming from the email member, unlike the Union joins
                // used elsewhere.
                strQuery += " Union All";
                strQuery += " Select count(*) over() as total_count ,Q.* ";
                strQuery += " From";
                strQuery += " (";
                // Rows here carry a shorter column set, with EXTRACT_TYPE 'EMAIL'. Clients are
                // left out if they have a change row whose modified_table is not 'ALL', or if
                // eit_client_master already lists them as 'ALL'. upper() makes both tests
                // case-insensitive.
                strQuery += "     SELECT distinct Client as client_id, Client AS client_code, L.cadress AS c_email, 'EMAIL' AS EXTRACT_TYPE, 'MRL' AS MODIFIED_TABLE from UKFINON.RSBACCOUNTS B inner join rsanschrift L on B.cadressnr = L.cnr WHERE B.cDebIt = 'SPAN' AND B.NSTATE = 9 AND CLIENT in (SELECT cClient FROM rsAmClient WHERE NSTATE = 0 AND cLangue = 'EN') AND Kante = 'ED' AND cadress NOT LIKE '%@bank.example%' AND L.CFLAG NOT Like '%N%' AND NSPERRE IN('N','A') and (lcvekmut <> 0 or dedatumstand <> '07/09/2010') and Client not in(Select client_no From rsclient_changes Where upper(modified_table) <> 'ALL'  ) and Client not in(Select Distinct client_id From eit_client_master Where upper(modified_table) = 'ALL'  )";
                // Where 1=1 lets later conditions be appended, each with a leading And.
                strQuery += " ) Q Where 1=1 ";

                strQuery += " Union";
                strQuery += " Select count(*) over() as total_count ,Q.* ";
                strQuery += " From";
                strQuery += " (";
                // This is the SMS member. The mobile number with spaces removed is returned in the
                // c_email column, and cFirmnr is returned as client_id. The two Like prefixes are
                // tested on the stored number, before the spaces are removed.
                strQuery += " SELECT distinct EAD.cFirmnr As client_id, EAD.Client AS client_code, REPLACE(EAD.cMobile,' ','') AS c_email, 'SMS' AS EXTRACT_TYPE, 'MRL' AS MODIFIED_TABLE from UKFINON.RSBACCOUNTS EAD inner join rsanschrift L on EAD.cadressnr = L.cnr";
                strQuery += "  WHERE EAD.cDebIt = 'SPAN' AND EAD.NSTATE = 9 AND CLIENT in (SELECT cClient FROM rsAmClient WHERE NSTATE = 0 AND cLangue = 'EN') AND Kante = 'ED' AND cadress NOT LIKE '%@bank.example%' AND L.CFLAG NOT Like '%N%' AND NSPERRE IN('N','A') and (lcvekmut <> 0 or dedatumstand <> '07/09/2010') AND EAD.cMobile Is Not Null AND(EAD.cMobile Like '+32%' Or EAD.cMobile Like '0%') and Client not in(Select client_no From rsclient_changes Where upper(modified_table) <> 'ALL' ) and Client not in(Select Distinct client_id From eit_client_master Where upper(modified_table) = 'ALL' ) ";

                strQuery += " ) Q Where 1=1 ";
                // The firm, time and client conditions are appended after the last Where 1=1, so
                // in SQL they belong to that last member only. lcFirmlist is always present, which
                // means a firm placeholder is always in the text and its parameter must always be
                // bound.
                strQuery += " " + lcFirmlist + lcTimefilter + lcClientlist;

                // The adapter is kept on the shared loLdcommon object and disposed in the finally
                // block.
                loLdcommon.moDataadapter = new OracleDataAdapter(strQuery, loLdcommon.gcConn);
                // Binding by name lets a placeholder such as :firm0 appear in several places and
                // still match one parameter. The ODP.NET default is to bind by position.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParameter in loParameters)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParameter);
                }
                // Fill uses the connection that is already open and leaves it open, which is why
                // it is closed explicitly right after.
                loLdcommon.moDataadapter.Fill(loDt);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Cleared on success. Only the catch path logs the SQL text.
                strQuery = null;
                return loDt;
            }
            catch (Exception ex)
            {
                Int32 i = 0;
                // The line number comes from the ':line N' text in the stack trace, which is
                // present only when line information is available. Otherwise i stays 0. The first
                // frame that carries a line number is the one used.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line (\d+)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Index > 0)
                        i = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                }
                // The message always begins with "Oracle Server Error", whatever the exception
                // type. The method name comes from reflection.
                loLdcommon.gcErrormessage = "Oracle Server Error : " + ex.Message + Environment.NewLine + "On Function: " + MethodBase.GetCurrentMethod().Name + " at line #" + i.ToString();
                // strQuery still holds the full SQL at this point, so the log records the
                // statement that failed.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, strQuery);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns and the catch path. The adapter
                // and connection are disposed and the shared fields set to null, so loLdcommon
                // holds no connection afterwards.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // Dispose also closes a connection that is still open. On the normal paths, the
                // explicit Close calls above have already run.
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// This splits tcValues on tcSeparator ('|' unless given) and adds one parameter per
        /// piece, named prefix plus index, such as client0 and client1. It returns the
        /// comma-joined placeholders. Empty pieces are kept: "A||B" gives three parameters, with
        /// the middle one empty. Each list needs its own prefix so that names do not collide.
        /// </summary>
        private static string AddListParameters(string tcValues, string tcPrefix, List<OracleParameter> toParameters, char tcSeparator = '|')
        {
            // An empty tcValues still splits into one empty piece and gives one parameter. The
            // callers above skip empty lists before calling.
            string[] laValues = tcValues.Split(tcSeparator);
            string[] laNames = new string[laValues.Length];
            for (int lnIndex = 0; lnIndex < laValues.Length; lnIndex++)
            {
                // The colon belongs only in the SQL placeholder; the OracleParameter itself is
                // named without it. For example, the placeholder is :client1 and the parameter is
                // client1.
                laNames[lnIndex] = ":" + tcPrefix + lnIndex;
                toParameters.Add(new OracleParameter(tcPrefix + lnIndex, laValues[lnIndex]));
            }
            // The caller places this comma-joined text inside an In (...) list, or after an equals
            // sign when there is a single value.
            return string.Join(",", laNames);
        }
    }
}
