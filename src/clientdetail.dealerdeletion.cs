/*
 * Exports the rows of an Oracle query into text files, one file per value of a grouping column,
 * and returns those rows with a table listing the file paths written. The method checks that the
 * shared connection is open and that the process is 64-bit on a 64-bit OS, then picks or creates
 * the output folder. It gives tblFilename its columns from a first query and assembles a large
 * second query with the firm number, firm filter and transaction date. It then walks the result,
 * switching files when the grouping value changes and recording stats for each finished file. The
 * connection, adapter and error message live on the loLdcommon object, and the finally block
 * disposes and clears the connection and adapter on every exit.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Reflection;

using System.Data.Common;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace Veldevio
{
    public partial class clientdetail : BLL.BllDisposable
    {

        /// <summary>
        /// Returns the full query result, or null when the connection is closed, when a 32-bit
        /// process runs on a 64-bit OS, when the folder cannot be created, when the query returns
        /// no rows, or when any exception is caught. Each of those null returns also sets
        /// tblFilename to null and writes a message to loLdcommon.gcErrormessage. tcFilename is
        /// appended to every generated file name, and tdTransactiondate is used only inside the SQL
        /// text. The caller's loLdcommon.gcConn is disposed and set to null before the method
        /// returns, so the caller needs a new connection for the next call.
        /// </summary>
        public DataTable dealerdeletion(DateTime tdTransactiondate, string tcFilepath, string tcFilename, Ldcommon.ldclasslibrary loLdcommon, out DataTable tblFilename,string tcFirmfilter) 
        {
            // Declared outside the try so that the catch block can close a file that was left open
            // partway through the loop.
            StreamWriter sw = null;
            // Assigned up front because an out parameter must be set on every path. Each failure
            // path later replaces it with null.
            tblFilename = new DataTable();
           
            string filepath;
            // Despite its name, this holds SQL text once the queries are built. The catch block
            // passes it to the error log, so a failure records whatever statement was being built
            // or run at that moment.
            string copyTofilepath = string.Empty;
            string lcWhere;
            // Both counters start at 0 and the loop below does not change them, so every stats
            // call reports 0 for each.
            long nTotalLineCount;
            long nCountUpload;
            string lcTemp;
            string filename;
            DataRow dr;

            try
            {
                // The method does not open the connection itself. It must arrive open. On this
                // early return the finally block still disposes the connection and sets it to
                // null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = NullToConstant(1);
                    tblFilename = null;

                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is refused. On a 32-bit OS the check is
                // skipped and any process continues.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = NullToConstant(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tblFilename = null;
                        return null;
                    }
                }
                // A null tcFilepath throws here and ends in the outer catch. An empty or
                // whitespace-only value falls back to the current user's temp folder.
                if (tcFilepath.Trim() == "")
                {
                    filepath = Path.GetTempPath();
                }
                else
                {
                    filepath = tcFilepath.Trim();
                }

                // The folder is created only when it is missing. An existing folder is used as it
                // is.
                if (!System.IO.Directory.Exists(filepath))
                {
                    try
                    {
                        // CreateDirectory also creates any missing parent folders, so a nested
                        // path such as a\b\c needs no separate steps.
                        System.IO.Directory.CreateDirectory(filepath);
                    }
                    catch (Exception eErr)
                    {
                        string lcLinetext = "";

                        // Reads the text after a marker in the stack trace. lcLinetext stays empty
                        // when the marker is absent or found at index 0.
                        if (System.Text.RegularExpressions.Regex.IsMatch(eErr.StackTrace, NullToConstant(27337)))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(eErr.StackTrace, NullToConstant(27337)).Index > 0)
                            {
                                lcLinetext = System.Convert.ToString(eErr.StackTrace.Substring(eErr.StackTrace.IndexOf(NullToConstant(27348), 0) + 6));
                            }
                        }
                        // The message joins two constants around the folder path, so the logged
                        // text names the folder that could not be created.
                        loLdcommon.gcErrormessage = NullToConstant(27361) + filepath + NullToConstant(27388);
                        // No query has been built yet, so copyTofilepath is still empty and the
                        // log entry carries no SQL text.
                        loLdcommon.WriteToErrorLog(NullToConstant(228781), eErr.StackTrace, loLdcommon.gcErrormessage, "", NullToConstant(27454), copyTofilepath);
                        // The connection is closed here, and the finally block then disposes it.
                        // Both run on this path.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tblFilename = null;
                        return null;
                    }
                }
                // This first query is used to give tblFilename its columns. The rows added for
                // each file below rely on the column names they use being present in its result.
                copyTofilepath = NullToConstant(29460);
                // The first query is assembled from four constant pieces, appended in order.
                copyTofilepath += NullToConstant(29531);
                copyTofilepath += NullToConstant(29574);
                copyTofilepath += NullToConstant(29595);

                loLdcommon.moDataadapter = new OracleDataAdapter(copyTofilepath, loLdcommon.gcConn);
                // Filling a DataTable that has no columns makes the adapter add a column for each
                // one in the result. Any rows this query returns also stay in tblFilename, ahead
                // of the rows added for each file.
                loLdcommon.moDataadapter.Fill(tblFilename);
                // An empty tcFirmfilter restricts to the current firm number. Otherwise the
                // caller's filter text is embedded with each single quote doubled, so O'Neil
                // becomes O''Neil and cannot end the SQL literal early. The filter also has one
                // constant replaced by another, and that first constant is the same one used as
                // the field separator of the written lines.
                lcWhere = (string.IsNullOrEmpty(tcFirmfilter)) ? NullToConstant(171075) + loLdcommon.gcFirmnumber + NullToConstant(4315) : NullToConstant(170983) + tcFirmfilter.Replace("'", "''").Replace(NullToConstant(29709), NullToConstant(171026)) + NullToConstant(29785);
                
                // The main export query is built piece by piece. The firm number, the firm filter
                // and the transaction date are inserted further down.
                copyTofilepath = string.Empty;
                // The pieces are appended in SQL text order. Inserting, removing or moving a line
                // changes the statement itself, and several pieces appear more than once on
                // purpose.
                copyTofilepath+=NullToConstant(171116);
                copyTofilepath +=NullToConstant(208684);
                copyTofilepath +=NullToConstant(171196);
                copyTofilepath +=NullToConstant(171297);
                copyTofilepath +=NullToConstant(171408);
                copyTofilepath +=NullToConstant(171505);
                copyTofilepath +=NullToConstant(171568);
                copyTofilepath +=NullToConstant(171657);
                copyTofilepath +=NullToConstant(171714);
                copyTofilepath +=NullToConstant(171771);
                copyTofilepath +=NullToConstant(228866);
                copyTofilepath +=NullToConstant(172218);
                copyTofilepath +=NullToConstant(172273);
                copyTofilepath +=NullToConstant(172326);
                copyTofilepath +=NullToConstant(172403);
                copyTofilepath +=NullToConstant(172462);
                copyTofilepath +=NullToConstant(228947);
                copyTofilepath +=NullToConstant(229004);
                copyTofilepath +=NullToConstant(172608);
                copyTofilepath +=NullToConstant(172677);
                copyTofilepath +=NullToConstant(172742);
                copyTofilepath +=NullToConstant(172803);
                copyTofilepath +=NullToConstant(172864);
                copyTofilepath +=NullToConstant(172925);
                copyTofilepath +=NullToConstant(36518);
                copyTofilepath +=NullToConstant(171873);
                copyTofilepath +=NullToConstant(172986);
                copyTofilepath +=NullToConstant(36915);
                copyTofilepath +=NullToConstant(36860);
                copyTofilepath +=NullToConstant(173087);
                copyTofilepath +=NullToConstant(173164);
                copyTofilepath +=NullToConstant(173229);
                copyTofilepath +=NullToConstant(173290);
                copyTofilepath +=NullToConstant(173357);
                copyTofilepath +=NullToConstant(173509);
                copyTofilepath +=NullToConstant(173572);
                copyTofilepath +=NullToConstant(173641);
                copyTofilepath +=NullToConstant(173708);
                copyTofilepath +=NullToConstant(173773);
                copyTofilepath +=NullToConstant(173828);
                copyTofilepath +=NullToConstant(173885);
                copyTofilepath +=NullToConstant(173944);
                copyTofilepath +=NullToConstant(174005);
                copyTofilepath +=NullToConstant(174076);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(174143);
                copyTofilepath +=NullToConstant(174345);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(174595);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(174143);
                copyTofilepath +=NullToConstant(174688);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(174832);
                copyTofilepath +=NullToConstant(229063);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(175081);
                copyTofilepath +=NullToConstant(175353);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(175499);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(175081);
                copyTofilepath +=NullToConstant(175588);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(175736);
                copyTofilepath +=NullToConstant(175813);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(175951);
                copyTofilepath +=NullToConstant(176153);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(176295);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(175951);
                copyTofilepath +=NullToConstant(176388);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(176532);
                copyTofilepath +=NullToConstant(36518);
                copyTofilepath +=NullToConstant(171873);
                copyTofilepath +=NullToConstant(176613);
                copyTofilepath +=NullToConstant(36915);
                copyTofilepath +=NullToConstant(36860);
                copyTofilepath +=NullToConstant(176714);
                copyTofilepath +=NullToConstant(229193);
                copyTofilepath +=NullToConstant(229252);
                copyTofilepath +=NullToConstant(229315);
                copyTofilepath +=NullToConstant(229368);
                copyTofilepath +=NullToConstant(229417);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(177080);
                copyTofilepath +=NullToConstant(177282);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(177428);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(177080);
                copyTofilepath +=NullToConstant(177517);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(177665);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(177742);
                copyTofilepath +=NullToConstant(177944);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(178090);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(177742);
                copyTofilepath +=NullToConstant(178181);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(178327);
                copyTofilepath +=NullToConstant(178398);
                copyTofilepath +=NullToConstant(178465);
                copyTofilepath +=NullToConstant(178534);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(178599);
                copyTofilepath +=NullToConstant(178801);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(178947);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(178599);
                copyTofilepath +=NullToConstant(177517);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(179038);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(179117);
                copyTofilepath +=NullToConstant(179387);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(179533);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(179117);
                copyTofilepath +=NullToConstant(179612);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(179760);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(179835);
                copyTofilepath +=NullToConstant(175353);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(180037);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(179835);
                copyTofilepath +=NullToConstant(180128);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(180276);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(180355);
                copyTofilepath +=NullToConstant(180557);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(180699);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(180355);
                copyTofilepath +=NullToConstant(174688);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(180792);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(180873);
                copyTofilepath +=NullToConstant(175353);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(181145);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(181236);
                copyTofilepath +=NullToConstant(177517);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(181508);
                copyTofilepath +=NullToConstant(181587);
                copyTofilepath +=NullToConstant(181654);
                copyTofilepath +=NullToConstant(36518);
                copyTofilepath +=NullToConstant(171873);
                copyTofilepath +=NullToConstant(172986);
                copyTofilepath +=NullToConstant(36915);
                copyTofilepath +=NullToConstant(36860);
                copyTofilepath +=NullToConstant(181719);
                copyTofilepath +=NullToConstant(181808);
                copyTofilepath +=NullToConstant(181885);
                copyTofilepath +=NullToConstant(181956);
                copyTofilepath +=NullToConstant(182027);
                copyTofilepath +=NullToConstant(182094);
                copyTofilepath +=NullToConstant(182161);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(182230);
                copyTofilepath +=NullToConstant(175353);
                copyTofilepath +=NullToConstant(174487);
                copyTofilepath +=NullToConstant(174538);
                copyTofilepath +=NullToConstant(182428);
                copyTofilepath +=NullToConstant(171828);
                copyTofilepath +=NullToConstant(182230);
                copyTofilepath +=NullToConstant(177517);
                copyTofilepath +=NullToConstant(229466);
                copyTofilepath +=NullToConstant(182717);
                copyTofilepath +=NullToConstant(182764);
                copyTofilepath +=NullToConstant(182821);
                copyTofilepath +=NullToConstant(182932);
                copyTofilepath +=NullToConstant(183035);
                copyTofilepath +=NullToConstant(183152);
                copyTofilepath +=NullToConstant(183296);
                copyTofilepath +=NullToConstant(183428);
                copyTofilepath +=NullToConstant(183493);
                copyTofilepath +=NullToConstant(183641);
                copyTofilepath +=NullToConstant(183773);
                copyTofilepath +=NullToConstant(183878);
                copyTofilepath +=NullToConstant(184016);
                // The firm number is placed into the SQL text between two constants as it stands,
                // with no quote doubling.
                copyTofilepath += NullToConstant(184170) + loLdcommon.gcFirmnumber + NullToConstant(4315);
                copyTofilepath +=NullToConstant(184235);
                copyTofilepath +=NullToConstant(184302);
                copyTofilepath +=NullToConstant(184373);
                copyTofilepath +=NullToConstant(184434);
                copyTofilepath +=NullToConstant(184491);
                copyTofilepath +=NullToConstant(184546);
                copyTofilepath +=NullToConstant(184688);
                copyTofilepath +=NullToConstant(184787);
                copyTofilepath +=NullToConstant(208754);
                copyTofilepath +=NullToConstant(165427);
                copyTofilepath +=NullToConstant(184849);
                copyTofilepath +=NullToConstant(184952);
                copyTofilepath +=NullToConstant(229543);
                copyTofilepath +=NullToConstant(185096);
                copyTofilepath +=NullToConstant(185177);
                copyTofilepath +=NullToConstant(185226);
                copyTofilepath +=NullToConstant(185275);
                copyTofilepath +=NullToConstant(229598);
                copyTofilepath +=NullToConstant(185674);
                copyTofilepath +=NullToConstant(185721);
                copyTofilepath +=NullToConstant(185766);
                copyTofilepath +=NullToConstant(185835);
                copyTofilepath +=NullToConstant(185886);
                copyTofilepath +=NullToConstant(229671);
                copyTofilepath +=NullToConstant(229720);
                copyTofilepath +=NullToConstant(185956);
                copyTofilepath +=NullToConstant(186017);
                copyTofilepath +=NullToConstant(186074);
                copyTofilepath +=NullToConstant(186127);
                copyTofilepath +=NullToConstant(186180);
                copyTofilepath +=NullToConstant(186233);
                copyTofilepath +=NullToConstant(186286);
                copyTofilepath +=NullToConstant(185361);
                copyTofilepath +=NullToConstant(186323);
                copyTofilepath +=NullToConstant(53731);
                copyTofilepath +=NullToConstant(186416);
                copyTofilepath +=NullToConstant(186463);
                copyTofilepath +=NullToConstant(186532);
                copyTofilepath +=NullToConstant(186589);
                copyTofilepath +=NullToConstant(186642);
                copyTofilepath +=NullToConstant(186701);
                copyTofilepath +=NullToConstant(186845);
                copyTofilepath +=NullToConstant(186900);
                copyTofilepath +=NullToConstant(186961);
                copyTofilepath +=NullToConstant(187020);
                copyTofilepath +=NullToConstant(187077);
                copyTofilepath +=NullToConstant(187124);
                copyTofilepath +=NullToConstant(187173);
                copyTofilepath +=NullToConstant(187224);
                copyTofilepath +=NullToConstant(187277);
                copyTofilepath +=NullToConstant(187340);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(187399);
                copyTofilepath +=NullToConstant(187589);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(187772);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(187857);
                copyTofilepath +=NullToConstant(188051);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(188187);
                copyTofilepath +=NullToConstant(229771);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(188420);
                copyTofilepath +=NullToConstant(188684);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(188822);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(188420);
                copyTofilepath +=NullToConstant(188903);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(189043);
                copyTofilepath +=NullToConstant(189112);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(189242);
                copyTofilepath +=NullToConstant(189436);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(189570);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(189242);
                copyTofilepath +=NullToConstant(189655);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(189791);
                copyTofilepath +=NullToConstant(186286);
                copyTofilepath +=NullToConstant(185361);
                copyTofilepath +=NullToConstant(186323);
                copyTofilepath +=NullToConstant(53731);
                copyTofilepath +=NullToConstant(186416);
                copyTofilepath +=NullToConstant(189864);
                copyTofilepath +=NullToConstant(229892);
                copyTofilepath +=NullToConstant(229943);
                copyTofilepath +=NullToConstant(229998);
                copyTofilepath +=NullToConstant(230043);
                copyTofilepath +=NullToConstant(230084);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(190182);
                copyTofilepath +=NullToConstant(190376);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(190514);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(190182);
                copyTofilepath +=NullToConstant(190595);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(190735);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(190804);
                copyTofilepath +=NullToConstant(190998);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(191136);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(190804);
                copyTofilepath +=NullToConstant(191219);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(191357);
                copyTofilepath +=NullToConstant(191428);
                copyTofilepath +=NullToConstant(191487);
                copyTofilepath +=NullToConstant(191548);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(191605);
                copyTofilepath +=NullToConstant(191799);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(191937);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(191605);
                copyTofilepath +=NullToConstant(190595);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(192022);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(192093);
                copyTofilepath +=NullToConstant(192355);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(192493);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(192093);
                copyTofilepath +=NullToConstant(192564);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(192704);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(192771);
                copyTofilepath +=NullToConstant(192965);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(193103);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(192771);
                copyTofilepath +=NullToConstant(193186);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(193326);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(193397);
                copyTofilepath +=NullToConstant(193591);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(193725);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(193397);
                copyTofilepath +=NullToConstant(193810);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(193946);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(194019);
                copyTofilepath +=NullToConstant(191799);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(194283);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(194366);
                copyTofilepath +=NullToConstant(193186);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(194628);
                copyTofilepath +=NullToConstant(194699);
                copyTofilepath +=NullToConstant(194758);
                copyTofilepath +=NullToConstant(186286);
                copyTofilepath +=NullToConstant(194815);
                copyTofilepath +=NullToConstant(194949);
                copyTofilepath +=NullToConstant(53731);
                copyTofilepath +=NullToConstant(186416);
                copyTofilepath +=NullToConstant(195042);
                copyTofilepath +=NullToConstant(195123);
                copyTofilepath +=NullToConstant(195192);
                copyTofilepath +=NullToConstant(195255);
                copyTofilepath +=NullToConstant(195318);
                copyTofilepath +=NullToConstant(195377);
                copyTofilepath +=NullToConstant(195436);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(195497);
                copyTofilepath +=NullToConstant(190376);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(195687);
                copyTofilepath +=NullToConstant(185324);
                copyTofilepath +=NullToConstant(195497);
                copyTofilepath +=NullToConstant(193186);
                copyTofilepath +=NullToConstant(47199);
                copyTofilepath +=NullToConstant(187723);
                copyTofilepath +=NullToConstant(230125);
                copyTofilepath +=NullToConstant(195952);
                copyTofilepath +=NullToConstant(182764);
                copyTofilepath +=NullToConstant(195999);
                copyTofilepath +=NullToConstant(196104);
                copyTofilepath +=NullToConstant(183035);
                copyTofilepath +=NullToConstant(196201);
                copyTofilepath +=NullToConstant(196339);
                copyTofilepath +=NullToConstant(183428);
                copyTofilepath +=NullToConstant(196464);
                copyTofilepath +=NullToConstant(196606);
                copyTofilepath +=NullToConstant(183773);
                copyTofilepath +=NullToConstant(196731);
                copyTofilepath +=NullToConstant(196863);
                // lcWhere is inserted into the SQL text as it stands. The quote doubling done where
                // it is built is the only escaping it gets.
                copyTofilepath += NullToConstant(197013) + lcWhere + NullToConstant(27454);
                copyTofilepath += NullToConstant(184235);
                copyTofilepath += NullToConstant(184302);
                copyTofilepath += NullToConstant(184373);
                copyTofilepath += NullToConstant(184434);
                copyTofilepath += NullToConstant(184491);
                copyTofilepath += NullToConstant(184546);
                copyTofilepath += NullToConstant(184688);
                copyTofilepath += NullToConstant(197038);
                copyTofilepath += NullToConstant(197051);
                copyTofilepath += NullToConstant(197166);
                copyTofilepath += NullToConstant(197306);
                copyTofilepath += NullToConstant(197464);
                copyTofilepath += NullToConstant(197585);
                copyTofilepath += NullToConstant(197706);
                copyTofilepath += NullToConstant(197827);
                copyTofilepath += NullToConstant(197930);
                copyTofilepath += NullToConstant(198033);
                copyTofilepath += NullToConstant(198136);
                copyTofilepath += NullToConstant(198247);
                copyTofilepath += NullToConstant(198344);
                copyTofilepath += NullToConstant(198435);
                copyTofilepath += NullToConstant(198538);
                copyTofilepath += NullToConstant(198647);
                copyTofilepath += NullToConstant(198768);
                copyTofilepath += NullToConstant(198883);
                copyTofilepath += NullToConstant(199004);
                copyTofilepath += NullToConstant(199156);
                copyTofilepath += NullToConstant(199283);
                copyTofilepath += NullToConstant(199398);
                copyTofilepath += NullToConstant(199513);
                copyTofilepath += NullToConstant(199628);
                copyTofilepath += NullToConstant(199743);
                copyTofilepath += NullToConstant(199885);
                copyTofilepath += NullToConstant(200025);
                copyTofilepath += NullToConstant(200152);
                copyTofilepath += NullToConstant(200286);
                copyTofilepath += NullToConstant(230194);
                copyTofilepath += NullToConstant(200568);
                copyTofilepath += NullToConstant(230324);
                copyTofilepath += NullToConstant(230460);
                copyTofilepath += NullToConstant(230590);
                copyTofilepath += NullToConstant(201083);
                copyTofilepath += NullToConstant(230693);
                copyTofilepath += NullToConstant(201307);
                copyTofilepath += NullToConstant(201428);
                copyTofilepath += NullToConstant(201580);
                copyTofilepath += NullToConstant(201720);
                copyTofilepath += NullToConstant(201902);
                copyTofilepath += NullToConstant(230808);
                copyTofilepath += NullToConstant(202178);
                copyTofilepath += NullToConstant(202348);
                copyTofilepath += NullToConstant(202482);
                copyTofilepath += NullToConstant(230938);
                copyTofilepath += NullToConstant(231120);
                copyTofilepath += NullToConstant(202968);
                copyTofilepath += NullToConstant(203120);
                copyTofilepath += NullToConstant(203241);
                copyTofilepath += NullToConstant(203362);
                copyTofilepath += NullToConstant(203465);
                copyTofilepath += NullToConstant(203556);
                copyTofilepath += NullToConstant(203647);
                copyTofilepath += NullToConstant(203817);
                copyTofilepath += NullToConstant(203951);
                copyTofilepath += NullToConstant(204127);
                copyTofilepath += NullToConstant(204267);
                copyTofilepath += NullToConstant(204401);
                copyTofilepath += NullToConstant(204541);
                copyTofilepath += NullToConstant(204668);
                copyTofilepath += NullToConstant(204844);
                copyTofilepath += NullToConstant(204984);
                copyTofilepath += NullToConstant(205124);
                copyTofilepath += NullToConstant(205251);
                copyTofilepath += NullToConstant(205427);
                copyTofilepath += NullToConstant(205567);
                copyTofilepath += NullToConstant(205749);
                copyTofilepath += NullToConstant(205895);
                copyTofilepath += NullToConstant(206071);
                copyTofilepath += NullToConstant(206211);
                copyTofilepath += NullToConstant(206345);
                copyTofilepath += NullToConstant(206472);
                copyTofilepath += NullToConstant(206650);
                copyTofilepath += NullToConstant(206814);
                copyTofilepath += NullToConstant(206960);
                copyTofilepath += NullToConstant(207106);
                copyTofilepath += NullToConstant(207240);
                copyTofilepath += NullToConstant(207374);
                copyTofilepath += NullToConstant(207514);
                copyTofilepath += NullToConstant(231266);
                copyTofilepath += NullToConstant(208014);
                copyTofilepath += NullToConstant(208039);
                copyTofilepath += NullToConstant(208096);
                copyTofilepath += NullToConstant(208197);
                copyTofilepath += NullToConstant(208210);
                copyTofilepath += NullToConstant(208265);
                // The date is written into the SQL as text, using a format string taken from a
                // constant. DateTime.ToString with a format uses the current culture for any
                // culture-sensitive specifiers, so the text depends on that format and on the
                // culture.
                copyTofilepath += NullToConstant(208352) + tdTransactiondate.ToString(NullToConstant(4429)) + NullToConstant(2511);
                copyTofilepath += NullToConstant(220063);
                copyTofilepath += NullToConstant(231404);
                copyTofilepath += NullToConstant(231485);
                copyTofilepath += NullToConstant(231586);
                copyTofilepath += NullToConstant(231711);
                copyTofilepath += NullToConstant(231738);
                copyTofilepath += NullToConstant(231781);
                copyTofilepath += NullToConstant(231872);
                copyTofilepath += NullToConstant(231929);
                // The firm number is inserted a second time, in the same way as the earlier
                // insertion.
                copyTofilepath += NullToConstant(232054) + loLdcommon.gcFirmnumber + NullToConstant(4315);
                copyTofilepath += NullToConstant(232137);
                copyTofilepath += NullToConstant(232254);
                copyTofilepath += NullToConstant(232406);
                copyTofilepath += NullToConstant(232578);
                copyTofilepath += NullToConstant(232752);
                copyTofilepath += NullToConstant(232857);
                copyTofilepath += NullToConstant(232942);
                copyTofilepath += NullToConstant(233035);
                copyTofilepath += NullToConstant(233116);
                copyTofilepath += NullToConstant(233213);
                copyTofilepath += NullToConstant(233310);
                copyTofilepath += NullToConstant(233403);
                copyTofilepath += NullToConstant(233484);
                copyTofilepath += NullToConstant(233579);
                copyTofilepath += NullToConstant(233662);
                copyTofilepath += NullToConstant(233757);
                copyTofilepath += NullToConstant(233842);
                copyTofilepath += NullToConstant(233937);
                copyTofilepath += NullToConstant(234020);
                copyTofilepath += NullToConstant(234117);
                copyTofilepath += NullToConstant(234202);
                copyTofilepath += NullToConstant(234297);
                copyTofilepath += NullToConstant(234380);
                copyTofilepath += NullToConstant(234475);
                copyTofilepath += NullToConstant(234554);
                copyTofilepath += NullToConstant(234581);
                copyTofilepath += NullToConstant(89973);
                copyTofilepath += NullToConstant(234634);
                // The whole assembled text goes to the database as a single command. An error from
                // the database surfaces from Fill below and is logged with this text.
                loLdcommon.moDataadapter = new OracleDataAdapter(copyTofilepath, loLdcommon.gcConn);

                // Fill leaves an already open connection open, so the connection is still usable
                // for the steps that follow.
                DataTable dt = new DataTable();
                loLdcommon.moDataadapter.Fill(dt);
                // An empty result writes no file. The connection is closed, tblFilename is set to
                // null, and the caller gets null with a message rather than an empty table.
                if (dt.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    
                    loLdcommon.gcErrormessage = NullToConstant(133467);
                    tblFilename = null;
                    dt?.Dispose();
                    dt = null;
                    return null;
                
                }
                // Both counters are reset here so that every call to setUserImportFilesstat below
                // receives a defined value.
                nTotalLineCount = 0;
                nCountUpload = 0;

                // lcTemp holds the current group value, trimmed, and starts with the first row's
                // value. A missing column name makes the indexer throw, and that exception is
                // handled by the catch block.
                lcTemp = System.Convert.ToString(dt.Rows[0][NullToConstant(133574)]).Trim();
                // File name pattern: folder + constant + trimmed group value + constant +
                // tcFilename. The group value is compared trimmed too, so values that differ only
                // by surrounding spaces share one group and one file.
                filename = filepath + NullToConstant(234721) + System.Convert.ToString(dt.Rows[0][NullToConstant(133574)]).Trim() + NullToConstant(133603) + tcFilename;
                // StreamWriter(string) creates the file, or overwrites it if it already exists,
                // and writes UTF-8 text.
                sw = new StreamWriter(filename);
                // One row is added to tblFilename for each file opened. It holds the file's full
                // path in one column and 0 in another.
                dr = tblFilename.NewRow();
                dr[NullToConstant(133606)] = filename;
                // This column is set to 0 for every file, and no later code changes it.
                dr[NullToConstant(133625)] = 0;
                tblFilename.Rows.Add(dr);
                // Rows are expected to arrive grouped by the grouping column. For rows A, A, B,
                // the file for A is already open from before the loop, rows 0 and 1 go into it,
                // and at row 2 A is closed, its stats are recorded and B is opened. If a value
                // came back after a different one, its path would be opened again and overwritten,
                // and tblFilename would get a second row for it.
                for (int iLoop = 0; iLoop <= dt.Rows.Count - 1; iLoop++)
                {
                    if (lcTemp != System.Convert.ToString(dt.Rows[iLoop][NullToConstant(133574)]).Trim())
                    {
                        // sw is always set at this point. The null check guards the Close call.
                        if (sw != null)
                        {
                            sw.Close();
                        }
                        // The new group value becomes the one that later rows are compared
                        // against.
                        lcTemp = System.Convert.ToString(dt.Rows[iLoop][NullToConstant(133574)]).Trim();
                        // The stats are recorded after Close has flushed the file, so the FileInfo
                        // length and the last write time describe the finished file. The filename
                        // used here is still the previous group's file, because the name is
                        // reassigned on the next line.
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, NullToConstant(234758), filename, NullToConstant(27454), NullToConstant(27454), 0, nTotalLineCount, nCountUpload, new System.IO.FileInfo(filename).Length, System.IO.File.GetLastWriteTime(filename), 0, 0);
                        // The name is built the same way as the first file's name, so every file
                        // for this call shares the folder, the constant parts and the tcFilename
                        // suffix, and differs only in the group value.
                        filename = filepath + NullToConstant(234721) + System.Convert.ToString(dt.Rows[iLoop][NullToConstant(133574)]).Trim() + NullToConstant(133603) + tcFilename;
                        sw = new StreamWriter(filename);
                        dr = tblFilename.NewRow();
                        dr[NullToConstant(133606)] = filename;
                        dr[NullToConstant(133625)] = 0;
                        tblFilename.Rows.Add(dr);
                    }
                    // Each line is two trimmed columns joined by the same separator constant that
                    // the firm filter rewrites. DBNull becomes an empty field through
                    // Convert.ToString.
                    sw.WriteLine(System.Convert.ToString(dt.Rows[iLoop][NullToConstant(143326)]).Trim() + NullToConstant(29709) + System.Convert.ToString(dt.Rows[iLoop][NullToConstant(27690)]).Trim());

                }
                // The last group's file is closed here, because the loop closes a file only when a
                // new group starts.
                if (sw != null)
                {
                    sw.Close();
                }
                // Records the stats for the last file. The stats for every earlier file were
                // recorded inside the loop.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, NullToConstant(234758), filename, NullToConstant(27454), NullToConstant(27454), 0, nTotalLineCount, nCountUpload, new System.IO.FileInfo(filename).Length, System.IO.File.GetLastWriteTime(filename), 0, 0);
                // The count reported is the total number of rows across all the files, not the
                // number of files.
                loLdcommon.gcErrormessage = NullToConstant(27773)  + dt.Rows.Count.ToString();
                // The connection is closed before the normal return, and the finally block then
                // disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The writer was already closed above. Dispose after Close has no further effect,
                // and sw is cleared.
                sw?.Dispose();
                sw = null;
                copyTofilepath = null;
                dr = null;
                // The caller gets all exported rows in dt, while tblFilename lists one path per
                // group file.
                return dt;
            }
            catch (Exception eErr)
            {
                // liErrorloc stays 0 when the stack trace has no marker or the marker is found at
                // index 0. Otherwise the number that starts 6 characters past the marker is read.
                int liErrorloc = 0;
                // Reading a line number from the stack trace only works when the trace contains
                // line information. When it does not, liErrorloc keeps the value 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(eErr.StackTrace, NullToConstant(27337)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(eErr.StackTrace, NullToConstant(27337)).Index > 0)
                    {
                        // Only the leading digits are taken. For example, text starting with 45
                        // gives 45, while text starting with a non-digit gives an empty match, so
                        // TryParse fails and sets liErrorloc to 0.
                        System.Int32.TryParse(System.Text.RegularExpressions.Regex.Match(eErr.StackTrace.Substring(eErr.StackTrace.IndexOf(NullToConstant(27348), 0) + 6), @"^\d+").Value, out liErrorloc);
                    }
                }
                // The message combines the exception text, the method name found through
                // reflection, and the line number found above, which may be 0.
                loLdcommon.gcErrormessage = NullToConstant(27780) + eErr.Message + System.Environment.NewLine + NullToConstant(27827) + System.Reflection.MethodBase.GetCurrentMethod().Name + NullToConstant(27846) + liErrorloc.ToString();
                // Unlike the folder-creation log, this entry includes the firm number, the user id
                // and whatever SQL text copyTofilepath held when the exception occurred.
                loLdcommon.WriteToErrorLog(NullToConstant(234795), eErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, copyTofilepath);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // If the failure happened partway through the loop, the open file is closed here.
                // It stays on disk with the lines already written, and its stats are not recorded.
                if (sw != null)
                {
                    sw.Close();
                }
                sw?.Dispose();
                sw = null;

                // The caller gets no file list after a failure, even when some files were already
                // written.
                tblFilename = null;
                return null;

            }
            finally
            {
                // The finally block runs on every return path, including the early ones, so only
                // the last adapter stored on loLdcommon is disposed here.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing and clearing gcConn here means the connection passed in by the caller
                // never outlives this call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }


    }
}
