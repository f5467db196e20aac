// Stand-in for the FoxPro OLE DB provider reached through System.Data.OleDb, which can't be had
// here. Each free table is a file named like the .dbf that holds one SQLite table of the same name;
// a statement's tables are attached from their files and SQLite runs it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        private static readonly Regex TableReference = new Regex(@"(\b(?:FROM|JOIN|INTO|UPDATE)\s+)([^\s,()]+)", RegexOptions.IgnoreCase);

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; private set; }

        public OleDbConnection Connection { get; private set; }

        /// <summary>
        /// Returns the number of rows affected.
        /// </summary>
        public int ExecuteNonQuery()
        {
            return Execute(command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the statement on a SQLite connection to which its tables are attached.
        /// </summary>
        internal T Execute<T>(Func<SqliteCommand, T> run)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            if (string.IsNullOrWhiteSpace(CommandText))
            {
                throw new InvalidOperationException("Command contains unrecognized phrase/keyword.");
            }
            using (var sqlite = new SqliteConnection("Data Source=:memory:;Pooling=False"))
            {
                sqlite.Open();
                using (SqliteCommand command = sqlite.CreateCommand())
                {
                    command.CommandText = Translate(sqlite);
                    return run(command);
                }
            }
        }

        /// <summary>
        /// Outside quoted strings: attaches each table named after FROM, JOIN, INTO or UPDATE and
        /// points the reference at it, and rewrites FoxPro literals: {date} and {^date} to a string,
        /// {} to NULL, .T. and .F. to 1 and 0.
        /// </summary>
        private string Translate(SqliteConnection sqlite)
        {
            var aliases = new Dictionary<string, string>();
            string[] parts = Regex.Split(CommandText, "('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2)
            {
                string part = TableReference.Replace(parts[i], m => m.Groups[1].Value + Attach(sqlite, m.Groups[2].Value, aliases));
                part = Regex.Replace(part, @"\{\s*\}", "NULL");
                part = Regex.Replace(part, @"\{([^{}]*)\}", m => "'" + m.Groups[1].Value.Trim().TrimStart('^') + "'");
                part = Regex.Replace(part, @"\.T\.", "1", RegexOptions.IgnoreCase);
                parts[i] = Regex.Replace(part, @"\.F\.", "0", RegexOptions.IgnoreCase);
            }
            return string.Concat(parts);
        }

        /// <summary>
        /// A bare name is &lt;Data Source&gt;/&lt;name&gt;.dbf; a path is taken as it is, with '\' as a
        /// folder separator. Names match the files' names in any case, as on the provider's system.
        /// </summary>
        private string Attach(SqliteConnection sqlite, string reference, Dictionary<string, string> aliases)
        {
            string file = reference.Replace('\\', '/');
            if (!file.Contains('/'))
            {
                file = Path.Combine(Connection.DataSource, file + ".dbf");
            }
            string folder = Path.GetDirectoryName(file);
            string found = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), Path.GetFileName(file), StringComparison.OrdinalIgnoreCase))
                : null;
            if (found == null)
            {
                throw new FileNotFoundException(string.Format("File '{0}' does not exist.", reference), file);
            }
            string alias;
            if (!aliases.TryGetValue(found, out alias))
            {
                alias = "t" + aliases.Count;
                using (SqliteCommand attach = sqlite.CreateCommand())
                {
                    attach.CommandText = "ATTACH DATABASE @file AS " + alias;
                    attach.Parameters.AddWithValue("@file", found);
                    attach.ExecuteNonQuery();
                }
                aliases[found] = alias;
            }
            return string.Format("{0}.\"{1}\"", alias, Path.GetFileNameWithoutExtension(found));
        }
    }
}
