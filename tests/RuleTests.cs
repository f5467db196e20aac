/*
 * Checks the rules of push jobs and how the error action decides what happens after a failure,
 * using Company to push records and read back the table files. Some tests call Client directly to
 * take order numbers concurrently or to request a module's sysdata. Each test builds its own
 * Company and asserts on the audit events, the error reasons, the captured failure and the rows
 * left in the tables.
 */
using System;
using System.Linq;
using Realisable.Data.Transform;
using Realisable.Resources;
using Xunit;

namespace ObviNo.Connectors45.DBF.Tests
{
    /// <summary>
    /// The rules and error paths the push jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ANumberThatDoesNotParseFailsTheRecordAndIsHeard()
        {
            using (var company = new Company())
            {
                // "lots" cannot be parsed as a number, so the record is heard as an error and
                // never inserted; the table keeps its two sample rows.
                Audit audit = company.Push("2", eTransformErrorAction.DiscardTransaction,
                    company.Transaction("2", "Customers", "custno", "C300", "credlim", "lots"));

                Assert.Equal(new[] { "process Customers", "error Customers" }, audit.Events);
                Assert.Contains("Unable to parse 'lots' to Decimal.", audit.Errors.Single());
                Assert.Equal(2, company.Rows("arcust01").Count);
            }
        }

        [Theory]
        [InlineData(eTransformErrorAction.Continue, 1)]
        [InlineData(eTransformErrorAction.Abort, 0)]
        public void AnOrderForAnUnknownCustomerIsLoggedAndTheErrorActionDecidesTheRest(eTransformErrorAction errorAction, int ordersWritten)
        {
            using (var company = new Company())
            {
                // C999 does not exist, so its error is the first one heard. Under Continue the
                // C200 order is still written, while Abort stops the job with a failure and
                // nothing written.
                Audit audit = company.Push("3", errorAction,
                    company.Transaction("3", "SalesOrder", "custno", "C999"),
                    company.Transaction("3", "SalesOrder", "custno", "C200"));

                Assert.Contains("Unable to find custno C999 in system.", audit.Errors.First());
                Assert.Equal(ordersWritten, company.Rows("somast01").Count);
                // Abort fails the whole transform.
                Assert.Equal(errorAction == eTransformErrorAction.Abort, audit.Failure != null);
            }
        }

        [Fact]
        public void ALineThatFailsUnderSkipEndsItsOrderAndTheNextOrderIsStillWritten()
        {
            using (var company = new Company())
            {
                Transaction first = company.Transaction("3", "SalesOrder", "custno", "C100");
                first.Children.Add(company.Transaction("3", "SalesOrderDetail", "item", "W100", "qtyord", "lots"));
                first.Children.Add(company.Transaction("3", "SalesOrderDetail", "item", "B200", "qtyord", "2"));

                // Under Skip, the failed line is reported, then its header; the second line is
                // never processed. The first order's header row still appears in somast01, but no
                // line from either order is written.
                Audit audit = company.Push("3", eTransformErrorAction.Skip, first,
                    company.Transaction("3", "SalesOrder", "custno", "C200"));

                Assert.Equal(new[] { "process SalesOrder", "process SalesOrderDetail", "error SalesOrderDetail", "error SalesOrder",
                    "process SalesOrder", "insert SalesOrder" }, audit.Events);
                Assert.Equal(new object[] { "C100", "C200" }, company.Rows("somast01").Select(r => r["custno"]));
                Assert.Empty(company.Rows("sotran01"));
            }
        }

        [Fact]
        public void CallersTakingOrderNumbersTogetherEachGetTheirOwn()
        {
            using (var company = new Company())
            {
                // Sixteen Clients each take a number at the same time; the counter starts at 1041,
                // so the numbers must be exactly 1042 to 1057 with none repeated.
                int[] numbers = Enumerable.Range(0, 16).AsParallel().WithDegreeOfParallelism(16)
                    .Select(_ => new Client(company.System).GetNextSono()).ToArray();

                Assert.Equal(Enumerable.Range(1042, 16), numbers.OrderBy(n => n));
                Assert.Equal(1057L, company.Rows("sysdata").Single(r => (string)r["sysid"] == "SO01")["int1"]);
            }
        }

        [Fact]
        public void ACustomerWithoutCustnoIsSkipped()
        {
            using (var company = new Company())
            {
                // Built directly, this transaction lacks a custno field altogether. It is heard as
                // processed, with no error or insert, and the next record is still inserted.
                var nameless = new Transaction("Customers", new[] { "company" });
                nameless.SetFieldValue("company", "No Number Ltd", true);

                Audit audit = company.Push("2", eTransformErrorAction.DiscardTransaction, nameless,
                    company.Transaction("2", "Customers", "custno", "C300"));

                Assert.Equal(new[] { "process Customers", "process Customers", "insert Customers" }, audit.Events);
                Assert.DoesNotContain(company.Rows("arcust01"), r => (string)r["company"] == "No Number Ltd");
            }
        }

        [Fact]
        public void AFirstRecordWithTheWrongIdWritesNothing()
        {
            using (var company = new Company())
            {
                // The first top-level record's id is not the import's view name, so the job fails
                // before processing anything, and even the valid second record is not written.
                Audit audit = company.Push("2", eTransformErrorAction.DiscardTransaction,
                    new Transaction("Vendors", new[] { "custno" }),
                    company.Transaction("2", "Customers", "custno", "C300"));

                Assert.Empty(audit.Events);
                Assert.Contains("Invalid Data Structure", audit.Failure.Message);
                Assert.Equal(2, company.Rows("arcust01").Count);
            }
        }

        [Fact]
        public void AModuleWithoutSysdataIsRefused()
        {
            using (var company = new Company())
            {
                var client = new Client(company.System);

                // The module id has company 01 appended to form the sysid, PO01. Assert.Throws
                // requires exactly Exception, not a subclass.
                Exception error = Assert.Throws<Exception>(() => client.GetSysdataDictionaryForModule("PO"));
                Assert.Equal("Found 0 rows in Sysdata where sysId = 'PO01'.", error.Message);
            }
        }
    }
}
