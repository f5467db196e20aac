/*
 * Builds a sample company in its own temp folder for each test, hands the connector the settings
 * the host would, and drives the push connector as the host does. Push runs Initialise and then
 * Process on one PushDataInterop and keeps whatever Process throws on the Audit, so a test can
 * check both the events heard and the failure. Execute and Rows open a table's file directly with
 * SQLite, without the connector, to change data before a job or check what it wrote. Dispose
 * deletes the folder, so all reads must happen before the Company is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using ObviNo.Connectors45.DBF;
using Realisable.Data.Transform;
using Realisable.JobDefinition;
using Realisable.Log;
using Realisable.Resources;
using Realisable.Utils;
using Realisable.Utils.DTO;
using SampleData;

namespace ObviNo.Connectors45.DBF.Tests
{
    /// <summary>
    /// A sample company in a fresh temp folder, with the settings the host hands in for it.
    /// </summary>
    internal sealed class Company : IDisposable
    {
        public Company()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each instance gets a folder
            // no other test shares.
            Folder = Path.Combine(Path.GetTempPath(), "dbf-" + Guid.NewGuid().ToString("N"));
            SampleCompany.Build(Folder);
            // The company field holds Coid and Path as key=value pairs separated by ';'; tests
            // that need a different field call Settings themselves.
            System = Settings("Coid=01;Path=" + Folder);
        }

        public string Folder { get; private set; }

        public SystemConnectorDTO System { get; private set; }

        public SystemConnectorDTO Settings(string company)
        {
            return new SystemConnectorDTO
            {
                SystemId = 1,
                ConnectionString = Encryption.EncryptString("Provider=VFPOLEDB.1;Data Source=" + Folder, string.Empty),
                Company = company
            };
        }

        /// <summary>
        /// TransformId "T1" is the id the connector passes back to each audit callback; only the
        /// import type option is set.
        /// </summary>
        public static TransformDefinition Definition(string importType)
        {
            var definition = new TransformDefinition { TransformId = "T1" };
            definition.Options[GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT] = importType;
            return definition;
        }

        /// <summary>
        /// A transaction as the host builds it: every field of its view present, the given ones set.
        /// </summary>
        public Transaction Transaction(string importId, string view, params string[] fieldValues)
        {
            var meta = new PushMetaExtender { ConnectorSettings = System };
            // The transaction's id is the view name, such as "Customers", which is what the audit
            // lines show; Single throws if the import has no view of that name.
            var transaction = new Transaction(view, meta.MetaDataDocument[importId].Single(r => r.Id == view).Fields.Select(f => f.Id));
            // The values alternate name and value, so ("custno", "C100", "city", "Capital City")
            // sets custno to C100 and city to Capital City.
            for (int i = 0; i < fieldValues.Length; i += 2)
            {
                transaction.SetFieldValue(fieldValues[i], fieldValues[i + 1], true);
            }
            return transaction;
        }

        public Audit Push(string importType, eTransformErrorAction errorAction, params Transaction[] transactions)
        {
            var audit = new Audit();
            using (var process = new PushDataInterop())
            {
                // Test mode is off and the update operation is always Batch; the iterator holds
                // only the top-level transactions, and their lines are reached through each one's
                // Children.
                process.Initialise(Definition(importType), new TransactionIterator(transactions.ToList()), false, errorAction,
                    eERPUpdateOperation.Batch, System, audit);
                try
                {
                    process.Process();
                }
                catch (Exception ex)
                {
                    // Catching here keeps the events heard before the failure, where a rethrow
                    // would lose them from the test's view.
                    audit.Failure = ex;
                }
            }
            return audit;
        }

        /// <summary>
        /// Runs a statement on a table's file directly.
        /// </summary>
        public void Execute(string table, string sql)
        {
            // With pooling off, closing the connection releases the file, so later reads see the
            // change and Dispose can delete the folder.
            using (var connection = new SqliteConnection("Pooling=False;Data Source=" + Path.Combine(Folder, table + ".dbf")))
            {
                connection.Open();
                new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads a table's file directly.
        /// </summary>
        public List<Dictionary<string, object>> Rows(string table)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var connection = new SqliteConnection("Pooling=False;Data Source=" + Path.Combine(Folder, table + ".dbf")))
            {
                connection.Open();
                // The file and the table inside it share a name, so "arcust01" opens arcust01.dbf
                // and selects from arcust01.
                using (SqliteCommand command = new SqliteCommand("SELECT * FROM " + table, connection))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row is keyed by column name with values as SQLite returns them, so
                        // integer columns come back as long and tests compare against values like
                        // 7500L.
                        rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// What TraceWriter has written to its log file so far.
        /// </summary>
        public static string TraceLog()
        {
            // OpenOrCreate gives an empty log rather than an error when nothing has been traced
            // yet, and FileShare.ReadWrite allows reading while the writer still holds the file.
            using (var stream = new FileStream(Path.Combine(Path.GetTempPath(), "SageProLog.txt"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }

        public void Dispose()
        {
            // The recursive delete fails if any connection still holds a file in the folder.
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Records what the audit controller hears, as "event transactionId" lines.
    /// </summary>
    internal sealed class Audit : ITransformAuditController
    {
        /// <summary>
        /// Events are kept in the order the callbacks arrive, so tests can assert on the sequence.
        /// </summary>
        public List<string> Events { get; } = new List<string>();

        /// <summary>
        /// Every error reason from every OnError call, in order, across all transactions.
        /// </summary>
        public List<string> Errors { get; } = new List<string>();

        /// <summary>
        /// What Process threw, which the host takes as a failed transform.
        /// </summary>
        public Exception Failure { get; set; }

        public void OnProcess(string transformId, Transaction transaction) { Events.Add("process " + transaction.TransactionId); }

        public void OnInsert(string transformId, Transaction transaction) { Events.Add("insert " + transaction.TransactionId); }

        public void OnUpdate(string transformId, Transaction transaction) { Events.Add("update " + transaction.TransactionId); }

        public void OnError(string transformId, List<ErrorEntry> errors, Transaction transaction)
        {
            Events.Add("error " + transaction.TransactionId);
            Errors.AddRange(errors.Select(e => e.ErrorReason));
        }

        public void OnWarning(string transformId, List<ErrorEntry> warnings, Transaction transaction) { Events.Add("warning " + transaction.TransactionId); }
    }
}
