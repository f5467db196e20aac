/*
 * Runs each job end to end against a fresh sample company: pull metadata and rows, push metadata,
 * pushes of customers and sales orders, a refused import type, malformed company fields, and trace
 * logging. Tests reach the connector only through the host-facing types PullMetaExtender,
 * PushMetaExtender, PullDataInterop and PushDataInterop, and then check the table files directly
 * through Company. Two tests change process-wide state, the current culture and the PRODEBUG
 * variable, and each restores it in a finally block.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Realisable.Connectors;
using Realisable.Data.Transform;
using Realisable.Resources;
using SampleData;
using Xunit;

// One test changes the process's trace setting, which every test reads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObviNo.Connectors45.DBF.Tests
{
    /// <summary>
    /// One test a job, driven as the host drives the connector.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void BothExtendersGiveTheirNameAndLogo()
        {
            // Both extenders are checked through the shared ICustomMetaExtender interface; each
            // logo is disposed after its width is read.
            foreach (ICustomMetaExtender extender in new ICustomMetaExtender[] { new PullMetaExtender(), new PushMetaExtender() })
            {
                Assert.Equal("Sage Pro DBF Connector", extender.PrettifiedConnectorName("en"));
                using (Bitmap logo = extender.ConnectorBitmap)
                {
                    Assert.True(logo.Width > 0);
                }
            }
        }

        [Fact]
        public void PullMetadataOffersTheCompanysTablesWithTheirFields()
        {
            using (var company = new Company())
            {
                // A table that only company 02 has.
                SampleCompany.Insert(company.Folder, "sycpath", ("tablid", "GLMAST"), ("compid", "02"), ("cdosdbf", "/"));
                // Because these rows belong to company 02, the list asserted below must leave
                // glmast out for company 01.
                SampleCompany.Insert(company.Folder, "sydflds", ("tablid", "GLMAST"), ("fldno", 1), ("fldsid", "GLACNT"), ("dtype", "C"), ("fldlen", 6));
                var extender = new PullMetaExtender { ConnectorSettings = company.System };

                // The expected pull import ids are the lowercase table names of company 01, in
                // this order.
                Assert.Equal(new[] { "arcust", "iciloc", "icitem", "soaddr", "socomm", "somast", "sotran" }, extender.PermittedImports.Select(i => i.Id));
                extender.ImportType = "arcust";
                RecordAttributes arcust = extender.MetaDataDocument["arcust"].Single();
                Assert.Equal(new[] { "custno", "company", "address1", "city", "pterms" }, arcust.Fields.Take(5).Select(f => f.Id));
                // Every field's description is its own id.
                Assert.All(arcust.Fields, f => Assert.Equal(f.Id, f.Description));
            }
        }

        [Fact]
        public void PullDataReadsEveryRowOfTheTable()
        {
            using (var company = new Company())
            using (var reader = new PullDataInterop())
            {
                // A stored folder with no root lies under the company Path.
                Directory.CreateDirectory(Path.Combine(company.Folder, "co01"));
                File.Move(Path.Combine(company.Folder, "arcust01.dbf"), Path.Combine(company.Folder, "co01", "arcust01.dbf"));
                // The verbatim string keeps the backslash, so the stored folder is the relative
                // co01\ with no root.
                company.Execute("sycpath", @"UPDATE sycpath SET cdosdbf = 'co01\' WHERE tablid = 'ARCUST'");
                reader.Initialise(Company.Definition("arcust"), false, company.System);
                // The array passed by ref picks the columns and their order in each GetValues
                // result.
                string[] fieldIds = { "custno", "company", "gllink" };

                // RecordCount is known before the first MoveNext, and GetValues reads the row
                // MoveNext moved to.
                Assert.Equal(2, reader.RecordCount);
                Assert.True(reader.MoveNext());
                Assert.Equal(new[] { "C100", "Acme Hardware", "410" }, reader.GetValues(ref fieldIds));
                Assert.True(reader.MoveNext());
                // C200 has no gllink, so that position comes back as null rather than an empty
                // string.
                Assert.Equal(new[] { "C200", "Baker Supply", null }, reader.GetValues(ref fieldIds));
                Assert.False(reader.MoveNext());
            }
        }

        [Fact]
        public void PushMetadataOffersCustomersSalesOrdersAndItems()
        {
            using (var company = new Company())
            {
                var extender = new PushMetaExtender { ConnectorSettings = company.System };

                // Push import ids are numbers as strings, and MetaDataDocument is keyed by the
                // same string.
                Assert.Equal(new[] { "2", "3", "4" }, extender.PermittedImports.Select(i => i.Id));
                extender.ImportType = "3";
                RecordAttributes[] views = extender.MetaDataDocument["3"].ToArray();
                string[] header = views[0].Fields.Select(f => f.Id).ToArray();
                Assert.Equal("SalesOrder", views[0].Id);
                Assert.Equal(new[] { "adddate", "addtime" }, header.Take(2));
                // The Distinct check below shows that none of these ids repeats an earlier one in
                // the header view.
                Assert.Equal(new[] { "websono", "address1", "city", "company", "cshipno" }, header.Skip(header.Length - 5));
                Assert.Equal(header.Length, header.Distinct().Count());
                // The detail view names the header as its parent, which is why line transactions
                // are added to the header's Children.
                Assert.Equal("SalesOrder", views[1].ParentId);
                Assert.Equal("SalesOrderDetail", views[1].Id);
                Assert.Equal(new[] { "sku" }, extender.MetaDataDocument["4"].Single().Fields.Select(f => f.Id));
            }
        }

        [Fact]
        public void PushCustomersUpdatesAnExistingOneAndInsertsANewOne()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Day before month: a date must not be stored in the machine's order.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                using (var company = new Company())
                {
                    Audit audit = company.Push("2", eTransformErrorAction.DiscardTransaction,
                        company.Transaction("2", "Customers", "custno", "C100", "city", "Capital City"),
                        company.Transaction("2", "Customers", "custno", "C300", "company", "O'Brien Tools", "credlim", "7500",
                            "lastsale", "2026-12-01", "taxable", "true"));

                    // C100 exists, so its transaction is an update; C300 does not, so it is an
                    // insert, and each is heard as processed first.
                    Assert.Equal(new[] { "process Customers", "update Customers", "process Customers", "insert Customers" }, audit.Events);
                    var rows = company.Rows("arcust01").ToDictionary(r => r["custno"]);
                    Assert.Equal(3, rows.Count);
                    Assert.Equal("Capital City", rows["C100"]["city"]);
                    // Fields left unset on an update, here company, keep their stored values.
                    Assert.Equal("Acme Hardware", rows["C100"]["company"]);
                    // A new customer's values as given, over the table's defaults.
                    Assert.Equal("O'Brien Tools", rows["C300"]["company"]);
                    Assert.Equal(7500L, rows["C300"]["credlim"]);
                    Assert.Equal(new DateTime(2026, 12, 1), DateTime.Parse((string)rows["C300"]["lastsale"], CultureInfo.InvariantCulture));
                    // The value "true" for taxable is stored as the integer 1.
                    Assert.Equal(1L, rows["C300"]["taxable"]);
                    Assert.Equal(0L, rows["C300"]["pdays"]);
                    Assert.Equal("", rows["C300"]["terr"]);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PushSalesOrderNumbersItAndWritesHeaderAddressCommentAndLines()
        {
            using (var company = new Company())
            {
                Transaction order = company.Transaction("3", "SalesOrder", "custno", "C100", "address1", "12 Dock Rd");
                order.Children.Add(company.Transaction("3", "SalesOrderDetail", "item", "W100", "qtyord", "10"));
                order.Children.Add(company.Transaction("3", "SalesOrderDetail", "item", "B200", "qtyord", "2"));

                company.Push("3", eTransformErrorAction.Continue, order);

                // The order number is right-aligned in ten characters and is one more than the
                // counter in sysdata row SO01, which another test shows starts at 1041.
                const string sono = "      1042";
                Assert.Equal(1042L, company.Rows("sysdata").Single(r => (string)r["sysid"] == "SO01")["int1"]);
                var somast = company.Rows("somast01").Single();
                Assert.Equal(sono, somast["sono"]);
                // The transaction sets only custno and address1, so these header values come from
                // data outside it.
                Assert.Equal("2% 10 Net 30", somast["pterms"]);
                Assert.Equal(10L, somast["pdays"]);
                Assert.Equal("410", somast["glarec"]);
                Assert.Equal("Destination ", somast["fob"]);
                Assert.Equal(sono, company.Rows("socomm01").Single()["sono"]);
                Assert.Equal("12 Dock Rd", company.Rows("soaddr01").Single(r => (string)r["sono"] == sono)["address1"]);
                var lines = company.Rows("sotran01").OrderBy(r => r["transeq"]).ToArray();
                // Line numbers start at 1 for each order and are right-aligned in four characters.
                Assert.Equal(new object[] { "   1", "   2" }, lines.Select(l => l["transeq"]));
                Assert.All(lines, l => Assert.Equal(sono, l["sono"]));
                // Unit and factor differ by item, one line in EA with factor 1 and the other in
                // BOX with factor 12.
                Assert.Equal(new object[] { "EA", "BOX" }, lines.Select(l => l["umeasur"]));
                Assert.Equal(new object[] { 1L, 12L }, lines.Select(l => l["umfact"]));
                // A blank location link keeps the default link.
                Assert.Equal(new object[] { "120", "400" }, lines.Select(l => l["glasst"]));
                // The assigned number is also written back into the header transaction the host
                // passed in.
                Assert.Equal(sono, order.GetValue("sono"));
            }
        }

        [Fact]
        public void OtherImportTypesAreRefusedWithoutWriting()
        {
            using (var company = new Company())
            {
                const string refusal = "We do not support Import Type '4'";
                // Split returns one more piece than there are matches, so counting before and
                // after is unaffected by lines earlier tests left in the shared log.
                int refusals = Company.TraceLog().Split(refusal).Length;

                Audit audit = company.Push("4", eTransformErrorAction.HaltTransform,
                    company.Transaction("4", "Items", "sku", "X-1"));

                Assert.Empty(audit.Events);
                // The refusal reaches the host as a NotImplementedException, with no record
                // processed, no customer written and the order counter unchanged.
                Assert.IsType<NotImplementedException>(audit.Failure);
                Assert.Equal(refusals + 1, Company.TraceLog().Split(refusal).Length);
                Assert.Equal(2, company.Rows("arcust01").Count);
                Assert.Equal(1041L, company.Rows("sysdata").Single(r => (string)r["sysid"] == "SO01")["int1"]);
            }
        }

        [Theory]
        [InlineData("Path=/data", "does not have value for key 'Coid'")]
        [InlineData("Coid=01", "does not have value for key 'Path'")]
        [InlineData("Coid", "Unable to parse Company Id field (Coid)")]
        public void AnIncompleteCompanyFieldIsRefused(string companyField, string message)
        {
            using (var company = new Company())
            {
                var extender = new PullMetaExtender();

                // ThrowsAny accepts any exception type, since only the message is checked; the
                // exception is raised by assigning the settings.
                Exception error = Assert.ThrowsAny<Exception>(() => extender.ConnectorSettings = company.Settings(companyField));
                Assert.Contains(message, error.Message);
            }
        }

        [Fact]
        public void TraceLinesReachTheLogFileWithProDebugSet()
        {
            using (var company = new Company())
            {
                new PullMetaExtender { ConnectorSettings = company.System };

                // The encrypted connection string is traced as ***, while the company field
                // appears in full.
                Assert.Contains("Connect(***, Coid=01;Path=" + company.Folder + ")", Company.TraceLog());
            }
        }

        [Fact]
        public void ATraceSettingThatIsNotABooleanDoesNotStopTheJob()
        {
            // The setting is read once a process; this starts the trace writer afresh.
            Type traceWriter = typeof(Client).Assembly.GetType("ObviNo.Connectors45.DBF.TraceWriter");
            Action restart = () =>
            {
                // Clearing these two static fields makes the next trace call read PRODEBUG again.
                traceWriter.GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                traceWriter.GetField("_trace", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            };
            using (var company = new Company())
            {
                try
                {
                    // "maybe" is not a boolean, and the extender must still load all seven pull
                    // imports.
                    Environment.SetEnvironmentVariable("PRODEBUG", "maybe");
                    restart();

                    var extender = new PullMetaExtender { ConnectorSettings = company.System };
                    Assert.Equal(7, extender.PermittedImports.Count);
                }
                finally
                {
                    // Restoring true and restarting again leaves tracing on for the tests that
                    // read the log.
                    Environment.SetEnvironmentVariable("PRODEBUG", "true");
                    restart();
                }
            }
        }
    }
}
