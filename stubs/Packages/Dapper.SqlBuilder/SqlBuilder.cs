// Stand-in for Dapper.SqlBuilder (not served here): SqlBuilder fills the /**where**/, /**orderby**/, /**innerjoin**/
// and /**leftjoin**/ markers of its templates with the clauses added, and gathers the clauses' parameters into a
// Dapper DynamicParameters in the order the clauses appear in the SQL (the app binds them to positional `?`).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dapper
{
    public class SqlBuilder
    {
        static readonly Dictionary<string, (string Prefix, string Joiner)> formats = new Dictionary<string, (string, string)>
        {
            ["where"] = ("WHERE ", " AND "),
            ["orderby"] = ("ORDER BY ", " , "),
            ["innerjoin"] = ("INNER JOIN ", "\nINNER JOIN "),
            ["leftjoin"] = ("LEFT JOIN ", "\nLEFT JOIN "),
        };

        readonly List<(string Kind, string Sql, object Parameters, bool Or)> clauses = new List<(string, string, object, bool)>();

        public Template AddTemplate(string sql, object parameters = null) => new Template(this, sql, parameters);

        public SqlBuilder Where(string sql, object parameters = null) => Add("where", sql, parameters, false);
        public SqlBuilder OrWhere(string sql, object parameters = null) => Add("where", sql, parameters, true);
        public SqlBuilder OrderBy(string sql, object parameters = null) => Add("orderby", sql, parameters, false);
        public SqlBuilder InnerJoin(string sql, object parameters = null) => Add("innerjoin", sql, parameters, false);
        public SqlBuilder LeftJoin(string sql, object parameters = null) => Add("leftjoin", sql, parameters, false);

        SqlBuilder Add(string kind, string sql, object parameters, bool or)
        {
            clauses.Add((kind, sql, parameters, or));
            return this;
        }

        // The AND clauses, then the OR clauses as one parenthesised group.
        string Resolve(string kind, DynamicParameters parameters)
        {
            var and = clauses.Where(c => c.Kind == kind && !c.Or).ToList();
            var or = clauses.Where(c => c.Kind == kind && c.Or).ToList();
            if (and.Count + or.Count == 0)
                return "";
            var parts = and.Select(c => c.Sql).ToList();
            if (or.Count > 0)
                parts.Add("( " + string.Join(" OR ", or.Select(c => c.Sql)) + " )");
            foreach (var c in and.Concat(or))
                parameters.AddDynamicParams(c.Parameters);
            return formats[kind].Prefix + string.Join(formats[kind].Joiner, parts) + "\n";
        }

        public class Template
        {
            readonly SqlBuilder builder;
            readonly string sql;
            readonly object initialParameters;

            public Template(SqlBuilder builder, string sql, object parameters)
            {
                this.builder = builder;
                this.sql = sql;
                initialParameters = parameters;
            }

            // Built again on each read, so clauses added after AddTemplate count.
            public string RawSql => Build(out _);
            public object Parameters { get { Build(out var p); return p; } }

            string Build(out DynamicParameters parameters)
            {
                var p = parameters = new DynamicParameters(initialParameters);
                return Regex.Replace(sql, @"/\*\*(\w+)\*\*/", m => formats.ContainsKey(m.Groups[1].Value) ? builder.Resolve(m.Groups[1].Value, p) : "");
            }
        }
    }
}
