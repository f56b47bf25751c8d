/*
 * Builds and runs one Oracle query that lists parties with a visit-sequence row for the requested
 * periodicity and no jobcard_for_Party row dated today. When the software provider is 9, it also
 * adds summary rows for branches, families, dealers, zones, regions and sub families.
 * Frontendlimit reads its session values from the ldclasslibrary object: connection, firm number,
 * branch ids, sub-branch arrays and filter flags. It turns each scope flag and filter text into an
 * SQL fragment and appends those fragments to every part of a UNION ALL. Results come back as a
 * DataTable, and messages come back through gcErrormessage. Once the try block is entered, the
 * shared adapter and connection are disposed before the method returns, so each call needs a
 * freshly opened connection on loLdcommon.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Veldevio
{
    public partial class clientdetail : BLL.BllDisposable
    {
        /// <summary>
        /// Each tnEntireX flag works the same way: 0 limits that dimension to the matching filter
        /// text, and any other value leaves it unfiltered. Filter texts are SQL conditions with the
        /// placeholder stritem, which is replaced by the column being tested. tnSoftwareprovider
        /// enters every Softwareprovider comparison, and the value 9 adds the summary parts. A
        /// tnIgnoreprovider of 0 adds the Ignore tests. The method returns null on a closed
        /// connection, on a 32-bit process under a 64-bit OS, or on any exception.
        /// </summary>
        public DataTable Frontendlimit(Ldcommon.ldclasslibrary loLdcommon, string tcPeriodicity, Int32 tnEntireZone, string tcZonefilter, Int32 tnEntireregion, string tcRegionfilter, Int32 tnEntirebranch, string tcBranchfilter, Int32 tnEntireFamily, string tcFamilyfilter, Int32 tnEntiredealer, string tcDealerfilter, Int32 tnEntireteam, string tcTeamfilter, Int32 tnEntireintroducer, string tcIntrofilter, Int32 tnEntireRelationship, string tcRelationfilter, Int32 tnEntiresubfamily, string tcSubfamilyfilter, Int32 tnSoftwareprovider, Int16 tnIgnoreprovider)
        {
            // The connection must already be open on entry. This return comes before the try
            // block, so the finally disposal does not run and gcConn is left as it was.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection could not established.";
                return null;
            }
            // On a 64-bit OS the process itself must be 64-bit. A 32-bit process gets a message,
            // the connection is closed but not disposed, because finally is not reached, and null
            // is returned. On a 32-bit OS the check is skipped entirely.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "64 bit CPU is not found, please run the application on SaaS server.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            // Declared outside the try so the catch block can hand whatever SQL has been built so
            // far to the error log.
            string lcsql = String.Empty;

            try
            {
                // Each fragment starts empty and stays empty when its dimension is unrestricted,
                // so it can be appended later without checks. hoSQL filters the inner po_party
                // select, zoneRegionSQL requires populated ids on the joined branch e, and the
                // rest each restrict one dimension.
                string hoSQL = string.Empty;
                string zoneRegionSQL = string.Empty;
                string zoneSQL = string.Empty;
                string regionSQL = string.Empty;
                string branchSQL = string.Empty;
                string familySQL = string.Empty;
                string dealerSQL = string.Empty;
                string teamSQL = string.Empty;
                string introducerSQL = string.Empty;
                string relationSQL = string.Empty;
                string subFamilySQL = string.Empty;
                // The six classification filters share one pattern. A flag of 0 limits the party
                // column to Left(Code,5) of vichr_item_classification rows under a fixed Typeid:
                // 001 family, 002 dealer, 003 team, 004 introducer, 005 relationship, 006 sub
                // family. The caller's text is wrapped in parentheses with stritem renamed to
                // Code. For example, stritem Like 'AB%' becomes Code Like 'AB%'.
                if (tnEntireFamily == 0)
                    familySQL = " And a.Family in(Select Left(Code,5) From vichr_item_classification Where Typeid='001' And (" + tcFamilyfilter.Replace("stritem", "Code") + "))";

                if (tnEntiredealer == 0)
                    dealerSQL = " And a.Dealer in(Select Left(Code,5) From vichr_item_classification Where Typeid='002' And (" + tcDealerfilter.Replace("stritem", "Code") + "))";

                if (tnEntireteam == 0)
                    teamSQL = " And a.Teamname in(Select Left(Code,5) From vichr_item_classification Where Typeid='003' And (" + tcTeamfilter.Replace("stritem", "Code") + "))";

                if (tnEntireintroducer == 0)
                    introducerSQL = " And a.Introducer in(Select Left(Code,5) From vichr_item_classification Where Typeid='004' And (" + tcIntrofilter.Replace("stritem", "Code") + "))";

                if (tnEntireRelationship == 0)
                    relationSQL = " And a.Relationship in(Select Left(Code,5) From vichr_item_classification Where Typeid='005' And (" + tcRelationfilter.Replace("stritem", "Code") + "))";

                if (tnEntiresubfamily == 0)
                    subFamilySQL = " And a.SubFamily in(Select Left(Code,5) From vichr_item_classification Where Typeid='006' And (" + tcSubfamilyfilter.Replace("stritem", "Code") + "))";

                // Restricting by zone also drops parties whose branch has no zone. This happens
                // twice: through the BranchCode subquery on the inner po_party select, and through
                // null and empty-string checks on e.ZoneId and e.RegionId.
                if (tnEntireZone == 0)
                {
                    hoSQL += " And BranchCode In (Select BranchId From vimst_branch Where ZoneId Is Not Null)";
                    zoneRegionSQL += " And e.ZoneId Is Not Null";
                    zoneRegionSQL += " And e.RegionId Is Not Null";
                    zoneRegionSQL += " And e.ZoneId <> ''";
                    zoneRegionSQL += " And e.RegionId <> ''";
                    zoneSQL = " And e.ZoneId in(Select ZoneId From vimst_zone Where (" + tcZonefilter.Replace("stritem", "ZoneId") + "))";
                }

                // When the zone is already restricted, its checks are reused and only the region
                // list is added. Otherwise the region filter adds its own branch restriction and
                // the two null checks before the region list.
                if (tnEntireregion == 0)
                {
                    if (tnEntireZone == 0)
                    {
                        regionSQL = " And e.RegionId in(Select RegionId From vimst_region Where (" + tcRegionfilter.Replace("stritem", "RegionId") + "))";
                    }
                    else
                    {
                        hoSQL += " And BranchCode In (Select BranchId From vimst_branch Where RegionId Is Not Null)";
                        zoneRegionSQL += " And e.ZoneId Is Not Null";
                        zoneRegionSQL += " And e.RegionId Is Not Null";
                        regionSQL = " And e.RegionId in(Select RegionId From vimst_region Where (" + tcRegionfilter.Replace("stritem", "RegionId") + "))";
                    }
                }
                // Branch ids are matched against the caller's filter with stritem renamed to
                // branchid, and only when tnEntirebranch is 0.
                if (tnEntirebranch == 0)
                    branchSQL = branchSQL + " And e.BranchId in(Select BranchId From vimst_branch Where (" + tcBranchfilter.Replace("stritem", "branchid") + "))";

                // Opens a subquery that is left unclosed here. Each part appends the closing
                // parenthesis straight after this fragment. :periodicity is the only named
                // parameter, and it is bound just before the query runs.
                string lcFrequency = " And v.Dwmy In (Select Dwmy From po_PartyVisitSeq Where Type='D' And Dwmy=:periodicity";
                // Criterion stays empty unless gcBranchid starts with H and is not H1. Whatever it
                // holds must end with And, because it is placed between a leading And and the next
                // condition. When empty, that leading And joins directly to the next condition.
                string Criterion = string.Empty;
                DataTable loDatatable;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H1")
                    {
                        // With gnSubho equal to 1, the ids in gaSubbranchho are joined with Or.
                        // The list ends at the first blank entry, which closes the parenthesis,
                        // adds the trailing And and stops the loop. Example: {B01, B02, ''} gives
                        // (a.Branchid ='B01' Or a.Branchid ='B02' ) And .
                        if (loLdcommon.gnSubho == 1)
                        {
                            Criterion = "(";
                            for (int lnCount = 0; lnCount <= loLdcommon.gaSubbranchho.Length - 1; lnCount++)
                            {
                                Criterion = Criterion + "a.Branchid ='" + loLdcommon.gaSubbranchho[lnCount] + "'";
                                if (lnCount + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnCount + 1].Trim() != string.Empty)
                                    {
                                        Criterion = Criterion + " Or ";
                                    }
                                    else
                                    {
                                        Criterion = Criterion + " ) And ";
                                        break;
                                    }
                                }
                            }
                            // If any of the seven customer-attribute flags equals 1, a second
                            // parenthesised Or list is appended. It has one entry per
                            // gaSubbranchcode element, up to the first blank one. Each entry pairs
                            // a.Branchid with a non-null, non-empty test on a single attribute
                            // column.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                int lnCtr = 0;
                                Criterion += " (";
                                for (lnCtr = 0; lnCtr <= loLdcommon.gaSubbranchcode.Length - 1; lnCtr++)
                                {
                                    // Each entry tests one attribute, chosen by the first flag set
                                    // in this order: family, sub family, dealer, current dealer,
                                    // team leader, introducer. Relationship is used only when none
                                    // of those six is set, which means gnRelationshipfilter must
                                    // be the flag that brought control here.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        Criterion = Criterion + "(cust_family is not null And cust_family <> '') And a.Branchid = '" + loLdcommon.gaSubbranchcode[lnCtr] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        Criterion = Criterion + "(sub_cust_fam is not null And sub_cust_fam <>'') And a.Branchid = '" + loLdcommon.gaSubbranchcode[lnCtr] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        Criterion = Criterion + "(cust_dealer_id is not null And cust_dealer_id <> '') And a.Branchid = '" + loLdcommon.gaSubbranchcode[lnCtr] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        Criterion = Criterion + "(cur_cust_dealer_id is not null And cur_cust_dealer_id <> '') And a.Branchid = '" + loLdcommon.gaSubbranchcode[lnCtr] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        Criterion = Criterion + "(cust_teamleader is not null And cust_teamleader <> '') And a.Branchid = '" + loLdcommon.gaSubbranchcode[lnCtr] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        Criterion = Criterion + "(cust_introducer is not null And cust_introducer <> '') And a.Branchid = '" + loLdcommon.gaSubbranchcode[lnCtr] + "'";
                                    }
                                    else
                                    {
                                        Criterion = Criterion + "(cust_relationship is not null And cust_relationship <> '') And a.Branchid = '" + loLdcommon.gaSubbranchcode[lnCtr] + "'";
                                    }
                                    // Same terminator rule as the first list: a blank next entry
                                    // closes the group with ) And and ends the loop.
                                    if (lnCtr + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnCtr + 1].Trim() != string.Empty)
                                        {
                                            Criterion = Criterion + " Or ";
                                        }
                                        else
                                        {
                                            Criterion = Criterion + " ) And ";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without gnSubho, the user's branch code is matched with LIKE, so any
                            // % or _ inside gcBranchcode acts as a wildcard. The trailing And
                            // keeps the shape the later concatenation expects.
                            Criterion = "a.Branchid LIKE '" + loLdcommon.gcBranchcode + "' And ";
                        }
                    }
                }

                // Joins shared by all seven parts. b keeps only parties whose partygrp_i is one of
                // the three listed groups. d and c supply city and state, using nested LEFT OUTER
                // JOIN syntax so the state join sits inside the city join. e is the party's
                // branch, and every zone, region and branch fragment refers to it. a1 takes the
                // highest cComm_id per branch, refcode and party among level P, remarks D rows; h
                // fetches that row, and i adds today's jobcard_for_Party row with the same
                // cComm_id.
                string lcJoins = @" JOIN vimst_Spring AS b ON a.do_party = b.refcode 
                                        And (b.partygrp_i = 'SprTo' OR b.partygrp_i = 'Therm' OR b.partygrp_i = 'AccTo') 
                                        LEFT OUTER JOIN vimst_city AS d 
                                        LEFT OUTER JOIN vimst_state AS c ON d.district = c.district 
                                        ON a.citycode = d.CODE 
                                        LEFT OUTER JOIN vimst_branch AS e ON a.BranchCode = e.BranchId 
                                        left outer Join (Select Branchid bankId,Alias Bank From vimst_branch Where Digimirrkstatus='D') bank
                                        On bank.bankId=e.BranchId 
                                        left outer Join (Select distinct a.branchid,refcode,cParty,max(cComm_id) cComm_id From po_partycom a 
                                        JOIN po_party b ON a.cParty=b.do_party and b.persontype='P' and commonlevel='P' and remarks='D'
                                        Group By a.branchid,refcode,cParty) a1 On a.branchcode=a1.branchid and a.refcode=a1.REFCODE and a.do_party=a1.cParty 
                                        LEFT OUTER JOIN po_partycom AS h 
                                        ON a1.cParty = h.cParty AND a1.cComm_id = h.cComm_id and a1.branchid=h.branchid 
                                        LEFT OUTER JOIN
                                                  (SELECT     branchcode, REFCODE, No_Of_Mtgs, Last_Mtg, due,
                                                  max(cComm_id) cComm_id
                                                    FROM          jobcard_for_Party where daterunning=TRUNC(SYSDATE) 
                                                    Group By branchcode, REFCODE, No_Of_Mtgs,Last_Mtg,due) i
                                        ON i.cComm_id = h.cComm_id ";
                // x maps the branch's RegionId to its REGION refinst row. The summary parts read
                // their REGION column from x.refcodename.
                string lcRegionJoin = @" LEFT OUTER JOIN  vimst_refinst_x x On e.RegionId=x.RegionId 
                                                And x.RefInstName='REGION' ";
                // y is matched by comparing e.zoneid with y.regionid under RefInstName ZONE. The
                // summary parts read their ZONE column from y.refcodename.
                string lcZoneJoin = @" left outer Join vimst_refinst_x y On e.zoneid=y.regionid 
                                  And y.RefInstName='ZONE' ";
                // A party qualifies only if a po_PartyVisitSeq row exists for its refcode at its
                // own branch. The provider and periodicity conditions appended after this narrow
                // the matching row, and lcVisitEnd closes the subquery.
                string lcVisitStart = @"b.refcode In (Select refcode From po_PartyVisitSeq v 
                                        Where v.Branchid=e.BranchId ";
                string lcVisitEnd = ") ";
                // Limits the jobcard exclusion to rows dated today, so a party that only appears
                // on an earlier job card is still listed.
                string lcJobcard = " And daterunning=TRUNC(SYSDATE) ";
                // Placeholder columns for the summary parts. Each summary select is built from
                // five leading columns, this block, the pvisitseq group, lcUnionColumnsTail and
                // six closing columns. That makes 44 columns, in the same positions as the party
                // select. UNION ALL matches by position and takes names from the first select, so
                // adding or moving a column here needs the same change in the party select.
                string lcUnionColumns = @" '' cParty, 
                                '' sepWiseCriteria,  
                                '' Branchcode,
                                '' sepcode,
                                '' acode ,
                                '' cgl7str,
                                '' uscid,
                                '' uscname,
                                '' Frdealer,
                                0 salesdealerqty,
                                'Nothing' district,
                                'Others' area,
                                '' cFxSchid, 
                                '' cCom,  
                                '' cTelephoneNo,
                                '' cMobileNo,
                                '' cFaxNo, 
                                '' cEmail, 
                                '' cStatus, 
                                '' cLastVisitDt,  
                                '' cLastVisitExecutive,  
                                '' cLastVisitRemarks,  
                                '' cLastFinalRemarks, 
                                'Daily' dwmy, ";
                string lcUnionColumnsTail = @" '' nDwmyVisit, 
                                '' sourcetype,
                                '' ignore,
                                '' item, ";

                // The outer select reads the derived table built below and renames some columns
                // for the caller: Persontype to partytype, FirmName to cName, Branchcode to
                // branch, pvisitseq to nPvisitseq. Unquoted Oracle identifiers are
                // case-insensitive, so DueDays matches dueDays, and branchcode is returned a
                // second time under its own name.
                lcsql = " SELECT " + Environment.NewLine;
                lcsql += "  Persontype partytype, " + Environment.NewLine;
                lcsql += "  region," + Environment.NewLine;
                lcsql += "  zone," + Environment.NewLine;
                lcsql += "  FirmName cName, " + Environment.NewLine;
                lcsql += "  Branchcode branch, " + Environment.NewLine;
                lcsql += "  acode, " + Environment.NewLine;
                lcsql += "  uscid," + Environment.NewLine;
                lcsql += "  uscname," + Environment.NewLine;
                lcsql += "  district, " + Environment.NewLine;
                lcsql += "  Cgl7str, " + Environment.NewLine;
                lcsql += "  area, " + Environment.NewLine;
                lcsql += "  cStatus, " + Environment.NewLine;
                lcsql += "  cLastVisitDt, " + Environment.NewLine;
                lcsql += "  cLastVisitExecutive, " + Environment.NewLine;
                lcsql += "  cLastVisitRemarks, " + Environment.NewLine;
                lcsql += "  cLastFinalRemarks, " + Environment.NewLine;
                lcsql += "  nDueDays," + Environment.NewLine;
                lcsql += "  DueDays," + Environment.NewLine;
                lcsql += "  cDue, " + Environment.NewLine;
                lcsql += "  cTelephoneNo, " + Environment.NewLine;
                lcsql += "  pvisitseq nPvisitseq, " + Environment.NewLine;
                lcsql += "  DWMY," + Environment.NewLine;
                lcsql += "  cDwmyVisit," + Environment.NewLine;
                lcsql += "  nDwmyVisit," + Environment.NewLine;
                lcsql += "  branchcode," + Environment.NewLine;
                lcsql += "  family," + Environment.NewLine;
                lcsql += "  subfamily," + Environment.NewLine;
                lcsql += "  dealer," + Environment.NewLine;
                lcsql += "  teamname," + Environment.NewLine;
                lcsql += "  introducer," + Environment.NewLine;
                lcsql += "  relation" + Environment.NewLine + "from (";
                // Party part, with the type and persontype literals set to Party. It returns one
                // row per qualifying po_party record. Family comes from a.item, district and area
                // from the joins, and most other columns are constants.
                lcsql += @" SELECT 'Party' type,
                                'Party' persontype,
                                E.ZONE,
                                x.REGION,
                                A.FirmName, 
                                do_party cParty, 
                                'Dealer' sepWiseCriteria,   
                                a.Branchcode,
                                cust_dealer_id sepcode,
                                '' acode ,
                                '' cgl7str,
                                '' uscid,
                                '' uscname,
                                '' Frdealer,
                                0 salesdealerqty,
                                c.FullName district,
                                b.area,
                                '' cFxSchid, 
                                '' cCom,  
                                '' cTelephoneNo,
                                '' cMobileNo,
                                '' cFaxNo, 
                                '' cEmail, 
                                '' cStatus, 
                                '' cLastVisitDt,  
                                '' cLastVisitExecutive,  
                                '' cLastVisitRemarks,  
                                '' cLastFinalRemarks,  
                                'Daily' dwmy,
                                b.pvisitseq, 
                                0 nDueDays, 
                                '' dueDays, 
                                '' cDue,
                                '' cDwmyVisit, 
                                '' nDwmyVisit,
                                '' sourcetype,
                                '' ignore, 
                                '' item,
                                '' subfamily, 
                                a.item family, 
                                '' dealer,
                                '' teamname, 
                                '' introducer, 
                                '' relation ";
                // hoSQL is applied only inside this inner select. Its zone or region branch
                // restriction therefore limits the party rows but not the summary parts, which
                // read po_party directly.
                lcsql = lcsql + " From (Select * From po_party Where 1=1 " + hoSQL;
                lcsql += " ) a ";
                lcsql += lcJoins;
                lcsql += @" LEFT OUTER JOIN vimst_city AS f 
                                LEFT OUTER JOIN vimst_state AS g ON f.district = g.district 
                                ON a.section = f.CODE ";
                lcsql += lcRegionJoin;
                lcsql += lcZoneJoin;
                // where 1=1 lets every following condition start with And, whether or not earlier
                // ones were added.
                lcsql += " where 1=1 ";
                lcsql = lcsql + " And a.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                // The firm number comes first, then Criterion, whose trailing And leads straight
                // into the visit-sequence subquery.
                lcsql = lcsql + " And " + Criterion;
                lcsql += lcVisitStart;
                // Only when tnIgnoreprovider is 0 must the visit row have Ignore=0 or belong to
                // the caller's provider. Any other value drops the test.
                if (tnIgnoreprovider == 0)
                    lcsql = lcsql + " And (v.Ignore=0 Or v.Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                // Visit rows from provider 0 or from the caller's provider both count. The extra
                // parenthesis closes lcFrequency's subquery. Example with provider 3: And
                // v.Softwareprovider In (0,3) And v.Dwmy In (Select Dwmy From po_PartyVisitSeq
                // Where Type='D' And Dwmy=:periodicity).
                lcsql = lcsql + " And v.Softwareprovider In (0," + tnSoftwareprovider.ToString() + ")" + lcFrequency + ")";
                lcsql += lcVisitEnd;
                // The party must have a po_partycom row for this firm at level P with remarks D.
                // The summary parts repeat this check with their own level letters: B, F, D, Z, R
                // and S.
                lcsql = lcsql + " And a.do_party In (Select cParty From po_partycom Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                lcsql += " And commonlevel='P' And remarks='D'";
                // Excludes parties already on today's job card for this firm. The final )) closes
                // both the firm-branch subquery and the exclusion subquery.
                lcsql = lcsql + ") And a.do_party Not In (Select refcode From jobcard_for_Party Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                lcsql += lcJobcard;
                if (tnIgnoreprovider == 0)
                    lcsql = lcsql + " And (Ignore=0 Or Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                lcsql = lcsql + " And BranchCode In (Select BranchId From vimst_branch Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                lcsql = lcsql + ")) ";
                // The party part receives every scope fragment, including zoneRegionSQL, which
                // none of the summary parts uses.
                lcsql = lcsql + zoneRegionSQL + zoneSQL + regionSQL + branchSQL;
                lcsql = lcsql + familySQL + dealerSQL + teamSQL + introducerSQL + relationSQL + subFamilySQL;

                // Provider 9 appends six summary parts. Each one reuses lcJoins, Criterion, the
                // visit and jobcard conditions, and a subset of the scope fragments. Any other
                // provider returns party rows only.
                if (tnSoftwareprovider == 9)
                {
                    // Branch rows
                    lcsql += " UNION ALL ";
                    // Branch rows: FirmName is branchid-branchname, with zone and region names
                    // taken from the refinst joins.
                    lcsql += @" SELECT 'Branch' type,
                                'Branch' persontype,
                                y.refcodename ZONE,
                                x.refcodename REGION,
                                e.branchid||'-'||e.branchname FirmName, ";
                    lcsql += lcUnionColumns;
                    lcsql += @" '01' pvisitseq, 
                                0 nDueDays, 
                                '' dueDays, 
                                '' cDue, 
                                '' cDwmyVisit, ";
                    lcsql += lcUnionColumnsTail;
                    lcsql += @" '' subfamily,
                                '' family,
                                '' dealer,
                                '' teamname,
                                '' introducer, 
                                '' relation 
                                From po_party a ";
                    lcsql += lcJoins;
                    lcsql += " LEFT OUTER JOIN vimst_branch AS k ON e.BranchId = k.BranchId ";
                    lcsql += lcRegionJoin;
                    lcsql += " LEFT OUTER JOIN vimst_refinst_x xb On e.BranchId=xb.refcodevalue And xb.RefInstName='BRANCH' ";
                    lcsql += lcZoneJoin;
                    lcsql += " where 1=1 ";
                    lcsql = lcsql + " And a.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " And " + Criterion;
                    // Placed right after Criterion, so this text supplies its own trailing And
                    // before the visit subquery.
                    lcsql += "e.BranchId Is Not Null And e.BranchId <> '' And ";
                    lcsql += lcVisitStart;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (v.Ignore=0 Or v.Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And v.Softwareprovider In (0," + tnSoftwareprovider.ToString() + ")" + lcFrequency + ")";
                    lcsql += lcVisitEnd;
                    lcsql = lcsql + " And a.do_party In (Select cParty From po_partycom Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += " And commonlevel='B' And remarks='D'";
                    lcsql = lcsql + ") And a.do_party Not In (Select refcode From jobcard_for_Party Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += lcJobcard;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (Ignore Is Null Or Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And BranchCode In (Select BranchId From vimst_branch Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " )) ";
                    // Only the branch filter applies to branch rows; the zone, region and
                    // classification filters do not.
                    lcsql += branchSQL;

                    // Family rows
                    lcsql += " UNION ALL ";
                    // Family rows: FirmName is the classification Code whose first five characters
                    // equal a.Family under Typeid 001.
                    lcsql += @" SELECT 'Family' type,
                                'Family' persontype,
                                y.refcodename ZONE,
                                x.refcodename REGION,
                                k.Code FirmName, ";
                    lcsql += lcUnionColumns;
                    lcsql += @" '01' pvisitseq, 
                                0 nDueDays, 
                                '' dueDays, 
                                '' cDue, 
                                '' cDwmyVisit, ";
                    lcsql += lcUnionColumnsTail;
                    lcsql += @" '' subfamily,
                                a.Family family,
                                '' dealer,
                                '' teamname,
                                '' introducer, 
                                '' relation 
                                From po_party a ";
                    lcsql += lcJoins;
                    lcsql += " LEFT OUTER JOIN vichr_item_classification AS k ON a.Family = Left(k.Code,5) And k.Typeid='001' ";
                    lcsql += lcRegionJoin;
                    lcsql += " LEFT OUTER JOIN vimst_refinst_x xf On a.Family=xf.refcodevalue And xf.RefInstName='FAMILY' ";
                    lcsql += lcZoneJoin;
                    lcsql += " where 1=1 ";
                    lcsql = lcsql + " And a.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " And " + Criterion;
                    // A family with no matching classification row is dropped here by k.Code Is
                    // Not Null, as are empty or null families.
                    lcsql += "a.Family Is Not Null And a.Family <> '' And k.Code Is Not Null And ";
                    lcsql += lcVisitStart;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (v.Ignore Is Null Or v.Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And v.Softwareprovider In (0," + tnSoftwareprovider.ToString() + ")" + lcFrequency + ")";
                    lcsql += lcVisitEnd;
                    lcsql = lcsql + " And a.do_party In (Select cParty From po_partycom Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += " And commonlevel='F' And remarks='D'";
                    lcsql = lcsql + ") And a.do_party Not In (Select refcode From jobcard_for_Party Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += lcJobcard;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (Ignore Is Null Or Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And BranchCode In (Select BranchId From vimst_branch Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " )) ";
                    // Only the branch and family filters apply to these rows.
                    lcsql = lcsql + branchSQL + familySQL;

                    // Dealer rows
                    lcsql += " UNION ALL ";
                    // Dealer rows follow the family pattern with Typeid 002, a.Dealer and level D.
                    // The branch and dealer filters apply.
                    lcsql += @" SELECT 'Dealer' type,
                                'Dealer' persontype,
                                y.refcodename ZONE,
                                x.refcodename REGION,
                                k.Code FirmName, ";
                    lcsql += lcUnionColumns;
                    lcsql += @" '01' pvisitseq, 
                                0 nDueDays, 
                                '' dueDays, 
                                '' cDue, 
                                '' cDwmyVisit, ";
                    lcsql += lcUnionColumnsTail;
                    lcsql += @" '' subfamily,
                                '' family,
                                a.Dealer dealer,
                                '' teamname,
                                '' introducer, 
                                '' relation 
                                From po_party a ";
                    lcsql += lcJoins;
                    lcsql += " LEFT OUTER JOIN vichr_item_classification AS k ON a.Dealer = Left(k.Code,5) And k.Typeid='002' ";
                    lcsql += lcRegionJoin;
                    lcsql += " LEFT OUTER JOIN vimst_refinst_x xd On a.Dealer=xd.refcodevalue And xd.RefInstName='DEALER' ";
                    lcsql += lcZoneJoin;
                    lcsql += " where 1=1 ";
                    lcsql = lcsql + " And a.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " And " + Criterion;
                    lcsql += "a.Dealer Is Not Null And a.Dealer <> '' And k.Code Is Not Null And ";
                    lcsql += lcVisitStart;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (v.Ignore Is Null Or v.Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And v.Softwareprovider In (0," + tnSoftwareprovider.ToString() + ")" + lcFrequency + ")";
                    lcsql += lcVisitEnd;
                    lcsql = lcsql + " And a.do_party In (Select cParty From po_partycom Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += " And commonlevel='D' And remarks='D'";
                    lcsql = lcsql + ") And a.do_party Not In (Select refcode From jobcard_for_Party Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += lcJobcard;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (Ignore Is Null Or Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And BranchCode In (Select BranchId From vimst_branch Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " )) ";
                    lcsql = lcsql + branchSQL + dealerSQL;

                    // Zone rows
                    lcsql += " UNION ALL ";
                    // Zone rows: FirmName is the zone name from y. The where clause requires all
                    // of these: zone and region ids on the branch, a named ZONE refinst row, a
                    // vimst_region row in that zone, a vimst_zone row, and some vimst_refinst_x
                    // row whose refcodevalue equals the zone id.
                    lcsql += @" SELECT 'Zone' type,
                                'Zone' persontype,
                                y.refcodename ZONE,
                                x.refcodename REGION,
                                y.refcodename FirmName, ";
                    lcsql += lcUnionColumns;
                    lcsql += @" '01' pvisitseq, 
                                0 nDueDays, 
                                '' dueDays, 
                                '' cDue, 
                                '' cDwmyVisit, ";
                    lcsql += lcUnionColumnsTail;
                    lcsql += @" '' subfamily,
                                '' family,
                                '' dealer,
                                '' teamname,
                                '' introducer, 
                                '' relation 
                                From po_party a ";
                    lcsql += lcJoins;
                    lcsql += " LEFT OUTER JOIN vimst_zone AS k ON e.ZoneId = k.ZoneId ";
                    lcsql += lcRegionJoin;
                    lcsql += " LEFT OUTER JOIN vimst_refinst_x AS y1 ON e.zoneid = y1.refcodevalue ";
                    lcsql += lcZoneJoin;
                    lcsql += " LEFT OUTER JOIN vimst_region AS z ON e.RegionId = z.RegionId ";
                    lcsql += " And z.ZoneId = e.ZoneId ";
                    lcsql += " where 1=1 ";
                    lcsql = lcsql + " And a.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " And " + Criterion;
                    lcsql += "e.ZoneId Is Not Null And e.RegionId Is Not Null And y.refcodename Is Not Null And z.RegionId Is Not Null And k.ZoneId Is Not Null And y1.refcodevalue Is Not Null And ";
                    lcsql += lcVisitStart;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (v.Ignore Is Null Or v.Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And v.Softwareprovider In (0," + tnSoftwareprovider.ToString() + ")" + lcFrequency + ")";
                    lcsql += lcVisitEnd;
                    lcsql = lcsql + " And a.do_party In (Select cParty From po_partycom Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += " And commonlevel='Z' And remarks='D'";
                    lcsql = lcsql + ") And a.do_party Not In (Select refcode From jobcard_for_Party Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += lcJobcard;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (Ignore Is Null Or Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And BranchCode In (Select BranchId From vimst_branch Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " )) ";
                    // Zone, region and branch filters apply to zone rows.
                    lcsql = lcsql + zoneSQL + regionSQL + branchSQL;

                    // Region rows
                    lcsql += " UNION ALL ";
                    // Region rows: FirmName is the region name from x. Both k and z join
                    // vimst_region on RegionId and must be found.
                    lcsql += @" SELECT 'Region' type,
                                'Region' persontype,
                                y.refcodename ZONE,
                                x.refcodename REGION,
                                x.refcodename FirmName, ";
                    lcsql += lcUnionColumns;
                    lcsql += @" '01' pvisitseq, 
                                0 nDueDays, 
                                '' dueDays, 
                                '' cDue, 
                                '' cDwmyVisit, ";
                    lcsql += lcUnionColumnsTail;
                    lcsql += @" '' subfamily,
                                '' family,
                                '' dealer,
                                '' teamname,
                                '' introducer, 
                                '' relation 
                                From po_party a ";
                    lcsql += lcJoins;
                    lcsql += " LEFT OUTER JOIN vimst_region AS k ON e.RegionId = k.RegionId ";
                    lcsql += lcRegionJoin;
                    lcsql += lcZoneJoin;
                    lcsql += " LEFT OUTER JOIN vimst_region AS z ON e.RegionId = z.RegionId ";
                    lcsql += " LEFT OUTER JOIN vimst_state AS g ON c.district = g.district ";
                    lcsql += " where 1=1 ";
                    lcsql = lcsql + " And a.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " And " + Criterion;
                    lcsql += "e.ZoneId Is Not Null And e.RegionId Is Not Null And k.RegionId Is Not Null And z.RegionId Is Not Null And ";
                    lcsql += lcVisitStart;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (v.Ignore Is Null Or v.Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And v.Softwareprovider In (0," + tnSoftwareprovider.ToString() + ")" + lcFrequency + ")";
                    lcsql += lcVisitEnd;
                    lcsql = lcsql + " And a.do_party In (Select cParty From po_partycom Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += " And commonlevel='R' And remarks='D'";
                    lcsql = lcsql + ") And a.do_party Not In (Select refcode From jobcard_for_Party Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += lcJobcard;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (Ignore Is Null Or Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And BranchCode In (Select BranchId From vimst_branch Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " )) ";
                    // Region and branch filters apply to region rows.
                    lcsql = lcsql + regionSQL + branchSQL;

                    // Sub family rows
                    lcsql += " UNION ALL ";
                    // Sub family rows match a.SubFamily to Typeid 006. Only a non-empty
                    // a.SubFamily is required, so FirmName is null when no classification row
                    // matches.
                    lcsql += @" SELECT 'SubFamily' type,
                                'SubFamily' persontype,
                                y.refcodename ZONE,
                                x.refcodename REGION,
                                k.Code FirmName, ";
                    lcsql += lcUnionColumns;
                    lcsql += @" '01' pvisitseq, 
                                0 nDueDays, 
                                '' dueDays, 
                                '' cDue, 
                                '' cDwmyVisit, ";
                    lcsql += lcUnionColumnsTail;
                    lcsql += @" a.SubFamily subfamily,
                                '' family,
                                '' dealer,
                                '' teamname,
                                '' introducer, 
                                '' relation 
                                From po_party a ";
                    lcsql += lcJoins;
                    lcsql += " LEFT OUTER JOIN vichr_item_classification AS k ON a.SubFamily = Left(k.Code,5) And k.Typeid='006' ";
                    lcsql += lcRegionJoin;
                    lcsql += lcZoneJoin;
                    lcsql += " LEFT OUTER JOIN vimst_region AS z ON e.RegionId = z.RegionId And z.ZoneId = e.ZoneId ";
                    lcsql += " LEFT OUTER JOIN vimst_state AS g ON c.district = g.district ";
                    lcsql += " where 1=1 ";
                    lcsql = lcsql + " And a.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " And " + Criterion;
                    lcsql += "a.SubFamily Is Not Null And a.SubFamily <> '' And ";
                    lcsql += lcVisitStart;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (v.Ignore Is Null Or v.Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And v.Softwareprovider In (0," + tnSoftwareprovider.ToString() + ")" + lcFrequency + ")";
                    lcsql += lcVisitEnd;
                    lcsql = lcsql + " And a.do_party In (Select cParty From po_partycom Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += " And commonlevel='S' And remarks='D'";
                    lcsql = lcsql + ") And a.do_party Not In (Select refcode From jobcard_for_Party Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql += lcJobcard;
                    if (tnIgnoreprovider == 0)
                        lcsql = lcsql + " And (Ignore Is Null Or Softwareprovider=" + tnSoftwareprovider.ToString() + ")";
                    lcsql = lcsql + " And BranchCode In (Select BranchId From vimst_branch Where Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " )) ";
                    // Sub family and branch filters apply to these rows.
                    lcsql = lcsql + subFamilySQL + branchSQL;
                }
                // Closes the derived table opened after the outer column list.
                lcsql += " )a ";
                // With summary rows present, results are ordered by region and zone names before
                // the display name. Otherwise they are ordered by cName alone.
                if (tnSoftwareprovider == 9)
                    lcsql += " Order By region, zone, cName ";
                else
                    lcsql += " Order By cName ";

                // The adapter is stored on the shared object so the finally block can dispose it
                // on every path through the try.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
                // The periodicity appears once in every part, so it is bound by name.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // tcPeriodicity gets the same stritem substitution as the filter texts, here to
                // dwmy. The result is bound as the parameter's value.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("periodicity", tcPeriodicity.Replace("stritem", "dwmy"));
                loDatatable = new DataTable();
                // Fill leaves an already open connection open, so it is closed explicitly after
                // reading.
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage holds the row count, for example Records Found: 12,
                // rather than an error.
                loLdcommon.gcErrormessage = "Records Found: " + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The statement text is cleared once the table is filled, so nothing later in this
                // method sees it.
                lcsql = null;
                return loDatatable;
            }
            catch (Exception ex)
            {
                // The line number is taken from the :line N text in the stack trace, which appears
                // only when debugging symbols are available. Otherwise it stays 0. The first
                // pattern needs just one digit; the second captures the whole number.
                int liLineNumber = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d").Index > 0)
                        liLineNumber = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                }
                loLdcommon.gcErrormessage = "Error Found: " + ex.Message + Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + liLineNumber.ToString();
                // lcsql is logged as built up to the failure. An exception inside Fill therefore
                // logs the complete statement, while an earlier one logs a partial string.
                loLdcommon.WriteToErrorLog("FTI", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcsql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Callers recognise failure by the null result and read the reason from
                // gcErrormessage.
                return null;
            }
            finally
            {
                // Runs after the return in either the try or the catch. The adapter and connection
                // are both disposed and their references set to null, so gcConn must be given a
                // new, opened connection before this method is called again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
