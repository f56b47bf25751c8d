// Stand-in for the ODP.NET client (Oracle.ManagedDataAccess.Client), with only the members that
// Veldevio and Ldcommon call. It hands on to Npgsql: a PostgreSQL 15 server with orafce stands in
// for the Oracle server (db/setup.sh). The command bridges what PostgreSQL cannot take and the
// server cannot be taught: bare SYSDATE and DBMS_RANDOM.VALUE, a derived table without an alias,
// a database-link suffix (table@link), the (+) outer-join mark, and :name placeholders, bound by
// name when BindByName is set and by position otherwise, as ODP.NET binds them. Values go to the
// server untyped, so it converts them where Oracle would; an empty string binds as NULL, as in
// Oracle. Columns of orafce's VARCHAR2 type, which Npgsql cannot read, are read as text.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Only two members here, whereas ODP.NET's OracleDbType has many more, such as Int32, Date and
    /// Clob.
    /// </summary>
    public enum OracleDbType
    {
        Char,
        Varchar2
    }

    public sealed class OracleConnection : DbConnection
    {
        private readonly NpgsqlConnection moConnection;

        public OracleConnection(string tcConnectionstring)
        {
            moConnection = new NpgsqlConnection(tcConnectionstring);
            moConnection.StateChange += (toSender, toArgs) => OnStateChange(toArgs);
        }

        internal NpgsqlConnection Connection => moConnection;

        public override string ConnectionString
        {
            get => moConnection.ConnectionString;
            set => moConnection.ConnectionString = value;
        }

        public override string Database => moConnection.Database;
        public override string DataSource => moConnection.DataSource;
        public override string ServerVersion => moConnection.ServerVersion;
        public override ConnectionState State => moConnection.State;
        public override void Open() => moConnection.Open();
        public override void Close() => moConnection.Close();
        public override void ChangeDatabase(string tcDatabase) => moConnection.ChangeDatabase(tcDatabase);
        protected override DbTransaction BeginDbTransaction(IsolationLevel tnIsolationlevel) => moConnection.BeginTransaction(tnIsolationlevel);

        // Nothing asks the connection for a command: callers build OracleCommand themselves.
        protected override DbCommand CreateDbCommand() => throw new NotSupportedException();

        protected override void Dispose(bool tlDisposing)
        {
            if (tlDisposing)
            {
                moConnection.Dispose();
            }
            base.Dispose(tlDisposing);
        }
    }

    /// <summary>
    /// Holds only a name and a value, whereas ODP.NET's parameter also carries OracleDbType,
    /// Direction and Size, which this stub does not keep.
    /// </summary>
    public sealed class OracleParameter
    {
        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string tcName, object toValue)
        {
            OracleParameter loParameter = new OracleParameter(tcName, toValue);
            Add(loParameter);
            return loParameter;
        }

        // Every value goes to the server untyped, so the type is not kept.
        public OracleParameter Add(string tcName, OracleDbType tnType)
        {
            return Add(tcName, (object)null);
        }

        internal OracleParameter Find(string tcName)
        {
            return Find(loParameter => string.Equals(loParameter.ParameterName.TrimStart(':'), tcName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// ODP.NET's OracleCommand derives from DbCommand and is disposable. This class is neither, and
    /// it offers ExecuteNonQuery but not ExecuteReader or ExecuteScalar.
    /// </summary>
    public sealed class OracleCommand
    {
        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            CommandText = tcCommandtext;
            Connection = toConnection;
        }

        public string CommandText { get; set; }
        public OracleConnection Connection { get; set; }
        public bool BindByName { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand loCommand = CreateNpgsqlCommand())
            {
                return loCommand.ExecuteNonQuery();
            }
        }

        internal NpgsqlCommand CreateNpgsqlCommand()
        {
            List<string> laNames = new List<string>();
            // ODP.NET sends CommandText to Oracle as written, but here it is rewritten first. Each
            // placeholder occurrence becomes its own $n in order, so "A = :firm OR B = :firm"
            // gives $1 and $2 with names firm, firm. With BindByName both are bound to the one
            // firm parameter; otherwise they take the first two parameters.
            NpgsqlCommand loCommand = new NpgsqlCommand(OracleSql.Translate(CommandText, laNames), Connection.Connection);
            for (int lnIndex = 0; lnIndex < laNames.Count; lnIndex++)
            {
                OracleParameter loParameter = BindByName ? Parameters.Find(laNames[lnIndex])
                    : lnIndex < Parameters.Count ? Parameters[lnIndex] : null;
                if (loParameter == null)
                {
                    loCommand.Dispose();
                    // ODP.NET reports an unbound variable as an OracleException raised by the
                    // server. This stub throws InvalidOperationException before anything is sent,
                    // so a handler that catches only OracleException does not see it.
                    throw new InvalidOperationException("ORA-01008: not all variables bound (:" + laNames[lnIndex] + ")");
                }
                loCommand.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = OracleSql.ToText(loParameter.Value) });
            }
            return loCommand;
        }
    }

    /// <summary>
    /// Offers only Fill into a DataTable or DataSet, whereas ODP.NET's adapter derives from
    /// DbDataAdapter and so also has Update and its commands.
    /// </summary>
    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(OracleCommand toSelectcommand)
        {
            SelectCommand = toSelectcommand;
        }

        public OracleDataAdapter(string tcSelectcommand, OracleConnection toConnection)
            : this(new OracleCommand(tcSelectcommand, toConnection))
        {
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable toDatatable)
        {
            return Fill(loAdapter => loAdapter.Fill(toDatatable));
        }

        public int Fill(DataSet toDataset)
        {
            return Fill(loAdapter => loAdapter.Fill(toDataset));
        }

        private int Fill(Func<NpgsqlDataAdapter, int> toFill)
        {
            using (NpgsqlCommand loCommand = SelectCommand.CreateNpgsqlCommand())
            using (NpgsqlDataAdapter loAdapter = new NpgsqlDataAdapter(loCommand))
            {
                if (loCommand.CommandText.IndexOf("VARCHAR2", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ReadVarchar2AsText(loCommand);
                }
                return toFill(loAdapter);
            }
        }

        // Npgsql cannot read orafce's VARCHAR2 type, which CAST(... AS VARCHAR2(n)) yields: a first
        // look at the result's columns asks for those as text.
        private static void ReadVarchar2AsText(NpgsqlCommand toCommand)
        {
            bool llOpened = toCommand.Connection.State != ConnectionState.Open;
            if (llOpened)
            {
                toCommand.Connection.Open();
            }
            try
            {
                using (NpgsqlDataReader loReader = toCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    bool[] laAstext = new bool[loReader.FieldCount];
                    for (int lnIndex = 0; lnIndex < laAstext.Length; lnIndex++)
                    {
                        laAstext[lnIndex] = loReader.GetDataTypeName(lnIndex).EndsWith("varchar2", StringComparison.OrdinalIgnoreCase);
                    }
                    toCommand.UnknownResultTypeList = laAstext;
                }
            }
            finally
            {
                if (llOpened)
                {
                    toCommand.Connection.Close();
                }
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The bridge from Oracle's SQL text to PostgreSQL's: only what the server cannot be taught.
    /// </summary>
    internal static class OracleSql
    {
        // Words after which a derived table's closing parenthesis has no alias.
        private static readonly HashSet<string> maClauseWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "INTERSECT", "MINUS", "EXCEPT", "CONNECT", "START",
            "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "JOIN", "FETCH", "ON"
        };

        // Words that join one query branch to the next.
        private static readonly HashSet<string> maSetoperators = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "UNION", "INTERSECT", "MINUS", "EXCEPT"
        };

        internal static object ToText(object toValue)
        {
            switch (toValue)
            {
                case null:
                case DBNull _:
                    return DBNull.Value;
                case string lcText:
                    return lcText.Length == 0 ? (object)DBNull.Value : lcText;
                case DateTime ldDate:
                    return ldDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case IFormattable loFormattable:
                    return loFormattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return toValue.ToString();
            }
        }

        /// <summary>
        /// Rewrites placeholders to $1..$n (their names, in order of occurrence, go to taNames),
        /// bare SYSDATE and DBMS_RANDOM.VALUE to calls, drops a database-link suffix, gives a derived
        /// table without an alias one and turns (+) marks into LEFT JOINs. Quoted text and comments
        /// are left as they are.
        /// </summary>
        internal static string Translate(string tcSql, List<string> taNames)
        {
            // ODP.NET leaves the SQL to the Oracle server, but this stub rewrites it. For example,
            // "SELECT * FROM T@LNK WHERE D < SYSDATE AND X = :id" becomes "SELECT * FROM T WHERE D
            // < SYSDATE() AND X = $1" with names [id]. A doubled colon is copied as a cast, not
            // taken as a placeholder.
            StringBuilder loOut = new StringBuilder(tcSql.Length + 16);
            int lnPos = 0;
            while (lnPos < tcSql.Length)
            {
                char lcChar = tcSql[lnPos];
                int lnEnd = SkipQuoted(tcSql, lnPos);
                if (lnEnd > lnPos)
                {
                    loOut.Append(tcSql, lnPos, lnEnd - lnPos);
                    lnPos = lnEnd;
                }
                else if (lcChar == ':' && lnPos + 1 < tcSql.Length && tcSql[lnPos + 1] == ':')
                {
                    loOut.Append("::");
                    lnPos += 2;
                }
                else if (lcChar == ':' && lnPos + 1 < tcSql.Length && IsWordStart(tcSql[lnPos + 1]))
                {
                    lnEnd = WordEnd(tcSql, lnPos + 1, false);
                    taNames.Add(tcSql.Substring(lnPos + 1, lnEnd - lnPos - 1));
                    loOut.Append('$').Append(taNames.Count);
                    lnPos = lnEnd;
                }
                else if (lcChar == '@' && lnPos > 0 && IsWordChar(tcSql[lnPos - 1]) && lnPos + 1 < tcSql.Length && IsWordStart(tcSql[lnPos + 1]))
                {
                    lnPos = WordEnd(tcSql, lnPos + 1, false);
                }
                else if (IsWordStart(lcChar) && (lnPos == 0 || !IsWordChar(tcSql[lnPos - 1])))
                {
                    lnEnd = WordEnd(tcSql, lnPos, true);
                    string lcWord = tcSql.Substring(lnPos, lnEnd - lnPos);
                    loOut.Append(lcWord);
                    if ((lcWord.Equals("SYSDATE", StringComparison.OrdinalIgnoreCase) || lcWord.Equals("DBMS_RANDOM.VALUE", StringComparison.OrdinalIgnoreCase))
                        && NextToken(tcSql, lnEnd) != "(")
                    {
                        loOut.Append("()");
                    }
                    lnPos = lnEnd;
                }
                else
                {
                    loOut.Append(lcChar);
                    lnPos++;
                }
            }
            return OuterJoins(AliasDerivedTables(loOut.ToString()));
        }

        /// <summary>
        /// Oracle's (+) outer-join mark. Per query block (the innermost parenthesised SELECT around
        /// the mark, or the whole text) and per UNION branch, the comma-joined FROM list becomes a
        /// CROSS JOIN of the unmarked tables, followed by LEFT JOIN table ON its marked conditions,
        /// which leave the WHERE clause. A branch in another form is left as it is.
        /// </summary>
        private static string OuterJoins(string tcSql)
        {
            int lnFrom = 0;
            int lnMark;
            while ((lnMark = FindMark(tcSql, lnFrom)) >= 0)
            {
                int lnStart = 0;
                int lnEnd = tcSql.Length;
                Stack<int> laOpen = new Stack<int>();
                for (int lnPos = 0; lnPos < lnMark; lnPos++)
                {
                    int lnSkip = SkipQuoted(tcSql, lnPos);
                    if (lnSkip > lnPos)
                    {
                        lnPos = lnSkip - 1;
                    }
                    else if (tcSql[lnPos] == '(')
                    {
                        laOpen.Push(lnPos);
                    }
                    else if (tcSql[lnPos] == ')' && laOpen.Count > 0)
                    {
                        laOpen.Pop();
                    }
                }
                // A Stack enumerates from the last pushed parenthesis, so the first one opening a
                // SELECT is the innermost subquery around the mark; without one, the whole text is
                // the block.
                foreach (int lnOpen in laOpen)
                {
                    if (NextToken(tcSql, lnOpen + 1).Equals("SELECT", StringComparison.OrdinalIgnoreCase))
                    {
                        lnStart = lnOpen + 1;
                        lnEnd = MatchingParenthesis(tcSql, lnOpen);
                        break;
                    }
                }
                foreach (KeyValuePair<int, string> loToken in TopLevelTokens(tcSql, lnStart, lnEnd))
                {
                    if (!maSetoperators.Contains(loToken.Value))
                    {
                        continue;
                    }
                    if (loToken.Key < lnMark)
                    {
                        lnStart = loToken.Key + loToken.Value.Length;
                    }
                    else
                    {
                        lnEnd = loToken.Key;
                        break;
                    }
                }
                string lcBranch = tcSql.Substring(lnStart, lnEnd - lnStart);
                // Oracle reads (+) itself. For example, "SELECT a.x FROM A a, B b WHERE a.id =
                // b.id(+) AND a.k = 1" becomes "SELECT a.x FROM A a LEFT JOIN B b ON a.id = b.id
                // WHERE a.k = 1 ", because the mark follows b's column.
                string lcJoined = JoinBranch(lcBranch);
                tcSql = tcSql.Substring(0, lnStart) + lcJoined + tcSql.Substring(lnEnd);
                // An unchanged branch means the mark could not be rewritten, so the search moves
                // past it. Otherwise the search restarts at the branch start, because the text
                // after it has shifted.
                lnFrom = lcJoined == lcBranch ? lnMark + 3 : lnStart;
            }
            return tcSql;
        }

        private static string JoinBranch(string tcBranch)
        {
            List<KeyValuePair<int, string>> laTokens = TopLevelTokens(tcBranch, 0, tcBranch.Length);
            int lnFromtoken = laTokens.FindIndex(loToken => loToken.Value.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            int lnWheretoken = laTokens.FindIndex(loToken => loToken.Value.Equals("WHERE", StringComparison.OrdinalIgnoreCase));
            if (lnFromtoken < 0 || lnWheretoken < lnFromtoken)
            {
                return tcBranch;
            }
            int lnWhereend = tcBranch.Length;
            List<string> laTables = new List<string>();
            List<string> laConditions = new List<string>();
            int lnPartstart = laTokens[lnFromtoken].Key + "FROM".Length;
            bool llBetween = false;
            for (int lnToken = lnFromtoken + 1; lnToken < laTokens.Count; lnToken++)
            {
                string lcToken = laTokens[lnToken].Value.ToUpperInvariant();
                int lnPos = laTokens[lnToken].Key;
                if (lnToken > lnWheretoken && (lcToken == "GROUP" || lcToken == "ORDER" || lcToken == "HAVING" || lcToken == "CONNECT" || lcToken == "START"))
                {
                    lnWhereend = lnPos;
                    break;
                }
                // A comma ends a table, WHERE ends the last table, and AND ends a condition.
                if ((lnToken < lnWheretoken && lcToken == ",") || lnToken == lnWheretoken || (lnToken > lnWheretoken && lcToken == "AND" && !llBetween))
                {
                    (lnToken <= lnWheretoken ? laTables : laConditions).Add(tcBranch.Substring(lnPartstart, lnPos - lnPartstart).Trim());
                    lnPartstart = lnPos + lcToken.Length;
                }
                // In "x BETWEEN 1 AND 5" the flag is set at BETWEEN and still set at the AND, so
                // that AND does not split the condition. It clears at that AND, so the next AND
                // splits as usual.
                llBetween = lcToken == "BETWEEN" || (llBetween && lcToken != "AND");
            }
            laConditions.Add(tcBranch.Substring(lnPartstart, lnWhereend - lnPartstart).Trim());

            // Each marked condition goes to the ON clause of the table whose column carries the mark.
            Dictionary<string, List<string>> laJoins = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> laWhere = new List<string>();
            foreach (string lcCondition in laConditions)
            {
                int lnMark = FindMark(lcCondition, 0);
                if (lnMark < 0)
                {
                    laWhere.Add(lcCondition);
                    continue;
                }
                Match loColumn = Regex.Match(lcCondition.Substring(0, lnMark), @"(\w+)\s*\.\s*[\w$#]+\s*$");
                if (!loColumn.Success)
                {
                    return tcBranch;
                }
                string lcUnmarked = lcCondition;
                for (int lnAt = lnMark; lnAt >= 0; lnAt = FindMark(lcUnmarked, lnAt))
                {
                    lcUnmarked = lcUnmarked.Remove(lnAt, 3);
                }
                if (!laJoins.ContainsKey(loColumn.Groups[1].Value))
                {
                    laJoins[loColumn.Groups[1].Value] = new List<string>();
                }
                laJoins[loColumn.Groups[1].Value].Add(lcUnmarked);
            }
            List<string> laCrossed = new List<string>();
            StringBuilder loJoined = new StringBuilder();
            foreach (string lcTable in laTables)
            {
                string lcAlias = Regex.Match(lcTable, @"[\w$#]+$").Value;
                if (laJoins.TryGetValue(lcAlias, out List<string> laOn))
                {
                    loJoined.Append(" LEFT JOIN ").Append(lcTable).Append(" ON ").Append(string.Join(" AND ", laOn));
                    laJoins.Remove(lcAlias);
                }
                else
                {
                    laCrossed.Add(lcTable);
                }
            }
            if (laJoins.Count > 0 || laCrossed.Count == 0)
            {
                return tcBranch;
            }
            return tcBranch.Substring(0, laTokens[lnFromtoken].Key) + "FROM " + string.Join(" CROSS JOIN ", laCrossed) + loJoined
                + (laWhere.Count > 0 ? " WHERE " + string.Join(" AND ", laWhere) : string.Empty) + " " + tcBranch.Substring(lnWhereend);
        }

        // The first (+) at or after tnFrom outside quoted text and comments, else -1.
        private static int FindMark(string tcSql, int tnFrom)
        {
            for (int lnPos = tnFrom; lnPos < tcSql.Length; lnPos++)
            {
                int lnSkip = SkipQuoted(tcSql, lnPos);
                if (lnSkip > lnPos)
                {
                    lnPos = lnSkip - 1;
                }
                else if (string.CompareOrdinal(tcSql, lnPos, "(+)", 0, 3) == 0)
                {
                    return lnPos;
                }
            }
            return -1;
        }

        // The words and commas of tcSql between tnStart and tnEnd that stand outside parentheses.
        private static List<KeyValuePair<int, string>> TopLevelTokens(string tcSql, int tnStart, int tnEnd)
        {
            List<KeyValuePair<int, string>> laTokens = new List<KeyValuePair<int, string>>();
            int lnDepth = 0;
            for (int lnPos = tnStart; lnPos < tnEnd; lnPos++)
            {
                char lcChar = tcSql[lnPos];
                int lnSkip = SkipQuoted(tcSql, lnPos);
                if (lnSkip > lnPos)
                {
                    lnPos = lnSkip - 1;
                }
                else if (lcChar == '(' || lcChar == ')')
                {
                    lnDepth += lcChar == '(' ? 1 : -1;
                }
                else if (lnDepth == 0 && lcChar == ',')
                {
                    laTokens.Add(new KeyValuePair<int, string>(lnPos, ","));
                }
                else if (IsWordStart(lcChar) && (lnPos == 0 || !IsWordChar(tcSql[lnPos - 1])))
                {
                    int lnWordend = WordEnd(tcSql, lnPos, false);
                    if (lnDepth == 0)
                    {
                        laTokens.Add(new KeyValuePair<int, string>(lnPos, tcSql.Substring(lnPos, lnWordend - lnPos)));
                    }
                    lnPos = lnWordend - 1;
                }
            }
            return laTokens;
        }

        private static string AliasDerivedTables(string tcSql)
        {
            StringBuilder loOut = new StringBuilder(tcSql);
            int lnAliases = 0;
            for (int lnPos = tcSql.Length - 1; lnPos >= 0; lnPos--)
            {
                if (tcSql[lnPos] != '(' || !NextToken(tcSql, lnPos + 1).Equals("SELECT", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string lcBefore = PreviousWord(tcSql, lnPos);
                if (!lcBefore.Equals("FROM", StringComparison.OrdinalIgnoreCase) && !lcBefore.Equals("JOIN", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                int lnClose = MatchingParenthesis(tcSql, lnPos);
                if (lnClose < 0)
                {
                    continue;
                }
                string lcNext = NextToken(tcSql, lnClose + 1);
                if (lcNext.Length == 0 || lcNext == ")" || lcNext == "," || lcNext == ";" || maClauseWords.Contains(lcNext))
                {
                    // For example, "FROM (SELECT 1 FROM DUAL) WHERE" becomes "FROM (SELECT 1 FROM
                    // DUAL) dt1  WHERE". The scan runs from the end, so the last derived table in
                    // the text gets dt1.
                    loOut.Insert(lnClose + 1, " dt" + (++lnAliases).ToString(CultureInfo.InvariantCulture) + " ");
                }
            }
            return loOut.ToString();
        }

        private static int MatchingParenthesis(string tcSql, int tnOpen)
        {
            int lnDepth = 0;
            int lnPos = tnOpen;
            while (lnPos < tcSql.Length)
            {
                int lnEnd = SkipQuoted(tcSql, lnPos);
                if (lnEnd > lnPos)
                {
                    lnPos = lnEnd;
                    continue;
                }
                if (tcSql[lnPos] == '(')
                {
                    lnDepth++;
                }
                else if (tcSql[lnPos] == ')' && --lnDepth == 0)
                {
                    return lnPos;
                }
                lnPos++;
            }
            return -1;
        }

        // The end of a quoted string, quoted name or comment that starts at tnPos, else tnPos.
        private static int SkipQuoted(string tcSql, int tnPos)
        {
            char lcChar = tcSql[tnPos];
            char lcNext = tnPos + 1 < tcSql.Length ? tcSql[tnPos + 1] : '\0';
            int lnEnd;
            if (lcChar == '\'' || lcChar == '"')
            {
                lnEnd = tnPos + 1;
                while (lnEnd < tcSql.Length)
                {
                    if (tcSql[lnEnd] == lcChar)
                    {
                        if (lnEnd + 1 < tcSql.Length && tcSql[lnEnd + 1] == lcChar)
                        {
                            lnEnd += 2;
                            continue;
                        }
                        return lnEnd + 1;
                    }
                    lnEnd++;
                }
                return tcSql.Length;
            }
            if (lcChar == '-' && lcNext == '-')
            {
                lnEnd = tcSql.IndexOf('\n', tnPos);
                return lnEnd < 0 ? tcSql.Length : lnEnd;
            }
            if (lcChar == '/' && lcNext == '*')
            {
                lnEnd = tcSql.IndexOf("*/", tnPos + 2, StringComparison.Ordinal);
                return lnEnd < 0 ? tcSql.Length : lnEnd + 2;
            }
            return tnPos;
        }

        private static string NextToken(string tcSql, int tnPos)
        {
            while (tnPos < tcSql.Length && char.IsWhiteSpace(tcSql[tnPos]))
            {
                tnPos++;
            }
            if (tnPos >= tcSql.Length)
            {
                return string.Empty;
            }
            return IsWordStart(tcSql[tnPos]) ? tcSql.Substring(tnPos, WordEnd(tcSql, tnPos, false) - tnPos) : tcSql[tnPos].ToString();
        }

        private static string PreviousWord(string tcSql, int tnPos)
        {
            int lnEnd = tnPos;
            while (lnEnd > 0 && char.IsWhiteSpace(tcSql[lnEnd - 1]))
            {
                lnEnd--;
            }
            int lnStart = lnEnd;
            while (lnStart > 0 && IsWordChar(tcSql[lnStart - 1]))
            {
                lnStart--;
            }
            return tcSql.Substring(lnStart, lnEnd - lnStart);
        }

        private static int WordEnd(string tcSql, int tnPos, bool tlDotted)
        {
            while (tnPos < tcSql.Length && (IsWordChar(tcSql[tnPos]) || (tlDotted && tcSql[tnPos] == '.' && tnPos + 1 < tcSql.Length && IsWordStart(tcSql[tnPos + 1]))))
            {
                tnPos++;
            }
            return tnPos;
        }

        private static bool IsWordStart(char tcChar) => char.IsLetter(tcChar) || tcChar == '_';
        private static bool IsWordChar(char tcChar) => char.IsLetterOrDigit(tcChar) || tcChar == '_' || tcChar == '$' || tcChar == '#';
    }
}
