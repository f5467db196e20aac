// Plays the integration host's part for the connector, and no more: hands in the settings as the
// host does, asks the meta extenders for their metadata, reads a table through PullDataInterop and
// pushes transactions from an XML file through PushDataInterop.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Realisable.Connectors;
using Realisable.Data.Transform;
using Realisable.JobDefinition;
using Realisable.Log;
using Realisable.Resources;
using Realisable.Utils;
using Realisable.Utils.DTO;
using SampleData;

namespace ObviNo.Connectors45.DBF.Example
{
    /// <summary>
    /// Stands in for the integration host when it drives the connector. Main reads the command line
    /// and builds the connector settings, then hands them to one of three routines: Meta prints an
    /// extender's metadata, Pull prints every record of a table, and Push sends transactions read
    /// from an XML file.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Three forms are accepted, and the folder always comes first. For example, "data push SO
        /// orders.xml" pushes the transactions in orders.xml as import SO against the folder data.
        /// </summary>
        private const string Usage = "usage: <folder> meta pull|push | <folder> pull <table> | <folder> push <import id> <transactions.xml> [error action]";

        private static int Main(string[] args)
        {
            // Every form needs at least three arguments, and push needs a fourth for the XML file.
            // Anything shorter prints the usage text and exits with code 2.
            if (args.Length < 3 || (args[1] == "push" && args.Length < 4))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            // The folder is made absolute because it is written into both the connection string
            // and the company Path.
            string folder = Path.GetFullPath(args[0]);
            // A missing sysdata.dbf is the only sign used to build the sample company. A folder
            // that already holds sysdata.dbf is used as it is found.
            if (!File.Exists(Path.Combine(folder, "sysdata.dbf")))
            {
                SampleCompany.Build(folder);
                Console.WriteLine("Built a sample company in " + folder);
            }
            // The host stores the connection string encrypted and the company as Coid and Path.
            var system = new SystemConnectorDTO
            {
                SystemId = 1,
                ConnectionString = Encryption.EncryptString("Provider=VFPOLEDB.1;Data Source=" + folder, string.Empty),
                Company = "Coid=" + SampleCompany.CompanyId + ";Path=" + folder
            };
            // An unknown second argument skips every case, falls through to the usage text and
            // exits with code 2.
            switch (args[1])
            {
                case "meta":
                    // Any third argument other than "pull" selects the push extender, so "meta
                    // xyz" lists the push metadata.
                    Meta(args[2] == "pull" ? new PullMetaExtender() : (ICustomMetaExtender)new PushMetaExtender(), system);
                    return 0;
                case "pull":
                    Pull(args[2], system);
                    return 0;
                case "push":
                    // Without a fifth argument, the error action is DiscardTransaction. The chosen
                    // name is converted to eTransformErrorAction inside Push.
                    Push(args[2], args[3], args.Length > 4 ? args[4] : "DiscardTransaction", system);
                    return 0;
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }

        /// <summary>
        /// ConnectorSettings is assigned before any other member is read, as the host does.
        /// ImportType is then set to each import before that import's records are read.
        /// </summary>
        private static void Meta(ICustomMetaExtender extender, SystemConnectorDTO system)
        {
            extender.ConnectorSettings = system;
            // The bitmap is disposed once its size has been printed.
            using (Bitmap logo = extender.ConnectorBitmap)
            {
                Console.WriteLine("{0} (logo {1}x{2})", extender.PrettifiedConnectorName("en"), logo.Width, logo.Height);
            }
            foreach (SystemImport import in extender.PermittedImports)
            {
                Console.WriteLine("import {0}: {1}", import.Id, import.Name);
                extender.ImportType = import.Id;
                foreach (RecordAttributes record in extender.MetaDataDocument[import.Id])
                {
                    // An empty ParentId marks a top-level record, and any other value names the
                    // parent record.
                    Console.WriteLine("  record {0}{1}", record.Id, string.IsNullOrEmpty(record.ParentId) ? "" : " under " + record.ParentId);
                    Console.WriteLine("    " + string.Join(", ", record.Fields.Select(f => f.Id + " (" + f.Description + ")")));
                }
            }
            // Only an extender that also implements ICustomReader has its options listed and its
            // settings checked.
            var reader = extender as ICustomReader;
            if (reader != null)
            {
                IList<ReaderOption> options = reader.GetReaderOptions("en");
                // The settings are checked with an empty transform definition and no option
                // values. PermittedImports is read again afterwards so the printed count reflects
                // that call.
                reader.ValidateSettings(new TransformDefinition(), options, new string[0]);
                Console.WriteLine("reader options: {0}; settings valid, {1} imports after reload", options.Count, extender.PermittedImports.Count);
            }
        }

        private static void Pull(string table, SystemConnectorDTO system)
        {
            var meta = new PullMetaExtender { ConnectorSettings = system };
            // The field list is every field of every record in the table's metadata, flattened in
            // order. With the metadata document shown, an unknown table gives no fields.
            string[] fieldIds = meta.MetaDataDocument[table].SelectMany(r => r.Fields).Select(f => f.Id).ToArray();
            var definition = new TransformDefinition { TransformId = "pull-" + table };
            // The reader finds the table to read through the transaction type option.
            definition.Options[GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT] = table;
            using (var reader = new PullDataInterop())
            {
                // Initialise must come before RecordCount and MoveNext.
                reader.Initialise(definition, false, system);
                Console.WriteLine("{0}: {1} records", table, reader.RecordCount);
                while (reader.MoveNext())
                {
                    // fieldIds is passed by ref, and the next line uses whatever array the call
                    // leaves, so ids and values stay paired by index.
                    string[] values = reader.GetValues(ref fieldIds);
                    // Fields whose value is null are left out. For example, ids [custno, city]
                    // with values ["C100", null] print only "custno=C100".
                    Console.WriteLine("  " + string.Join(", ", fieldIds.Select((id, i) => id + "=" + values[i]).Where((_, i) => values[i] != null)));
                }
            }
        }

        private static void Push(string importId, string file, string errorAction, SystemConnectorDTO system)
        {
            var meta = new PushMetaExtender { ConnectorSettings = system };
            // These views give each transaction its full field list in NewTransaction.
            List<RecordAttributes> views = meta.MetaDataDocument[importId];
            var document = new XmlDocument();
            document.Load(file);
            // Only Transaction elements directly under the root become top-level transactions.
            // Deeper ones become children of their parent transaction.
            List<Transaction> transactions = document.DocumentElement.SelectNodes("Transaction").Cast<XmlElement>()
                .Select(element => NewTransaction(element, views)).ToList();
            var definition = new TransformDefinition { TransformId = "push-" + importId };
            definition.Options[GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT] = importId;
            using (var process = new PushDataInterop())
            {
                process.Initialise(definition, new TransactionIterator(transactions), false,
                    errorAction.ConvertTo<eTransformErrorAction>(), eERPUpdateOperation.Batch, system, new PrintingAuditController());
                try
                {
                    // A failure prints its message and returns before "done". The using block
                    // still disposes the process, and Main still returns 0.
                    process.Process();
                }
                catch (Exception ex)
                {
                    // The host marks the transform failed.
                    Console.WriteLine("transform failed: " + ex.Message);
                    return;
                }
            }
            Console.WriteLine("done");
        }

        /// <summary>
        /// Every field of the transaction's view is present; those in the file are set. A nested
        /// Transaction is a child.
        /// </summary>
        private static Transaction NewTransaction(XmlElement element, List<RecordAttributes> views)
        {
            string id = element.GetAttribute("id");
            // A view is matched by the element's id attribute. An id with no matching view gives a
            // transaction that starts with no fields.
            RecordAttributes view = views.FirstOrDefault(v => v.Id == id);
            var transaction = new Transaction(id, view == null ? new string[0] : view.Fields.Select(f => f.Id));
            foreach (XmlElement field in element.SelectNodes("Field"))
            {
                transaction.SetFieldValue(field.GetAttribute("name"), field.GetAttribute("value"), true);
            }
            foreach (XmlElement child in element.SelectNodes("Transaction"))
            {
                // A child is looked up in the same view list, so its id must name a view of the
                // same import.
                transaction.Children.Add(NewTransaction(child, views));
            }
            return transaction;
        }

        /// <summary>
        /// Prints one console line for each audit event and ignores transformId.
        /// </summary>
        private class PrintingAuditController : ITransformAuditController
        {
            public void OnProcess(string transformId, Transaction transaction)
            {
                Print("process", transaction);
            }

            public void OnInsert(string transformId, Transaction transaction)
            {
                Print("insert", transaction);
            }

            public void OnUpdate(string transformId, Transaction transaction)
            {
                Print("update", transaction);
            }

            public void OnError(string transformId, List<ErrorEntry> errors, Transaction transaction)
            {
                Print("error", transaction, errors);
            }

            public void OnWarning(string transformId, List<ErrorEntry> warnings, Transaction transaction)
            {
                Print("warning", transaction, warnings);
            }

            private static void Print(string what, Transaction transaction, List<ErrorEntry> entries = null)
            {
                // Only custno and sono are shown, and only when set. For example, an insert with
                // custno C100 prints "insert <id> custno='C100'".
                string keys = string.Concat(new[] { "custno", "sono" }.Where(transaction.IsFieldSet)
                    .Select(name => string.Format(" {0}='{1}'", name, transaction.GetValue(name))));
                // Errors and warnings are appended after a colon, with their reasons joined by ";
                // ".
                string reasons = entries == null ? "" : ": " + string.Join("; ", entries.Select(e => e.ErrorReason));
                Console.WriteLine("{0} {1}{2}{3}", what, transaction.TransactionId, keys, reasons);
            }
        }
    }
}
