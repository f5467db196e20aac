#region Header
using System;
using System.Collections.Generic;
using Realisable.Utils.DTO;
using Realisable.Resources;
using Realisable.Data.Transform;
using Realisable.Utils;
using System.Data;
using ObviNo.Connectors45.DBF.ExtensionMethods;
using System.Linq;
#endregion

namespace ObviNo.Connectors45.DBF
{
    // ReSharper disable once InconsistentNaming
    class PushDataSalesOrder : IImportProcess, IDisposable
    {
        // These represent the expected transaction id's in the transform.
        #region Constants

        private const String SALES_INV_HDR = "SalesOrder";
        /// <summary>
        /// Only these two transaction ids are recognised; the first record read must be the header,
        /// and details are read only as children of a header.
        /// </summary>
        private const String SALES_INV_DTL = "SalesOrderDetail";

        #endregion

        #region fields and properties
        private String _transformId;
        // Processing error action...
        private eTransformErrorAction _errAction;
        // Atomic or Batch...
        private eERPUpdateOperation _updateOperation;
        // Iterator that we use to move through the transaction list...
        private Realisable.Data.Transform.TransactionIterator _iterator;
        // Helper class instance...
        private Client helper = new Client();
        // Helper wrapper class instance, used to get references to system error
        // logger and other functions required to simplify connectors...
        private ImportHelper _wrapper;
        // Inbound integration system instance passed in from 
        // the Transform Service...
        private SystemConnectorDTO _system;
        // Integration Manager Audit Controller, used 
        // to log status updates and message processing information...
        private ITransformAuditController _auditController;
        /// <summary>
        /// Both dictionaries are reloaded from the system data table on every CreateTransactions
        /// call, before any record is read.
        /// </summary>
        private Dictionary<String, String> sysdataICDic;
        private Dictionary<String, String> sysdataARDic;
        private String _stkloc;
        private String _decprc;
        private String _shiptyp;
        private String _deflink;
        private String _deflink3;
        /// <summary>
        /// These three GL links start as the first three characters of the AR default link; the
        /// ARCUST and ICILOC lookups may override them per order or line.
        /// </summary>
        private String _arcust_gllink;
        private String _iciloc_gllink;
        private String _glarec;
        /// <summary>
        /// Order state shared between CreateEntry and CreateDetailEntry; it holds the current
        /// header while its children are being read.
        /// </summary>
        String _custno;
        String _newSono;
        /// <summary>
        /// Line counter for the current order; CreateEntry resets it to zero and each detail line
        /// increments it before use, so lines number from 1.
        /// </summary>
        private Int32 lineNum;
        #endregion

        #region public void Initialise()
        /// <summary>
        /// Initialising sets all the properties for the import,
        /// </summary>
        public void Initialise(
          String transformId,
          Realisable.Data.Transform.TransactionIterator iterator,
          eERPUpdateOperation updateOperation,
          eTransformErrorAction errorAction,
          ImportHelper wrapper,
          SystemConnectorDTO system,
          ITransformAuditController auditController)
        {
            TraceWriter.Write("Initialize()");
            _auditController = auditController;
            _transformId = transformId;
            _iterator = iterator;
            _errAction = errorAction;
            _updateOperation = updateOperation;
            _wrapper = wrapper;
            _system = system;
            // Connects the helper straight away, so Initialise fails if the system cannot be
            // reached.
            Logon(system);
        }
        #endregion

        #region public void CreateTransactions()
        // Transaction processing starts here, it is called from the iManConnector
        // primary settings loop...
        public void CreateTransactions()
        {
            TraceWriter.Write("CreateTransactions()");

            // With no transactions the system data is never read, so an empty import makes no
            // database calls.
            if (!_iterator.EOF)
            {
                // Local variables for record tracking in the transform...
                int recordCount = 0;
                // Set GL Control Account from SYSDT.DBF "IC" Module Str1
                sysdataICDic = helper.GetSysdataDictionaryForModule("IC");
                sysdataARDic = helper.GetSysdataDictionaryForModule("AR");
                // The fixed Substring offsets need the stored strings to be long enough; a shorter
                // value throws ArgumentOutOfRangeException and stops the whole run.
                _stkloc = sysdataICDic["str1"].Substring(0, 6);
                _decprc = sysdataICDic["str3"].Substring(6, 1);
                _shiptyp = sysdataICDic["str6"].Substring(0, 15);
                // The AR default link is the six characters starting at offset 39 of the "link"
                // value.
                _deflink = sysdataARDic["link"].Substring(39, 6);
                // A blank link falls back to the literal "DEFDEF", so the three-character prefix
                // is "DEF".
                if (_deflink.Trim().Length == 0)
                {
                    _deflink = "DEFDEF";
                }
                _deflink3 = _deflink.Substring(0, 3);
                _arcust_gllink = _deflink3;
                _iciloc_gllink = _deflink3;
                _glarec = _deflink3;
                // Transaction iterator excepts a transaction and 
                // permits the developer to move one step by calling
                // _iterator.Read(), and peek at the parent and the 
                // next child.
                while (_iterator.Read())
                {
                    // This is a local representation of the record in the 
                    // SageProDBF.transform under development, it is temporary
                    // and just used to increase efficiency of the connector.
                    Transaction t = _iterator.Item();

                    // Only the first record is checked, because the iterator returns header
                    // records here and the details are consumed inside CreateEntry.
                    if (recordCount == 0)
                    {
                        if (t.TransactionId != SALES_INV_HDR)
                        {
                            throw new Exception(String.Format("Invalid Data Structure. The {0} Import does not contain a [{1}] record.", t.TransactionId, SALES_INV_HDR));
                        }
                    }

                    // Saves the transaction push to the log...
                    _wrapper.AuditController.OnProcess(_transformId, t);
                    // CreateEntry also reads the header's child details, so the iterator is back
                    // on the header when this loop reads again.
                    CreateEntry(t);
                    recordCount++;
                }
            }
        }
        #endregion

        #region private void CreateEntry(Transaction transaction)
        /// <summary>
        /// Writes SOMAST, SOCOMM and SOADDR for one header, then one SOTRAN per child. Errors are
        /// logged and rethrown only when the error action is Abort.
        /// </summary>
        private void CreateEntry(Transaction transaction)
        {
            TraceWriter.Write("CreateEntry()");
            try
            {
                try
                {
                    // Entry to hold the SOMAST instance...
                    lineNum = 0;
                    // Values set later override earlier ones: table defaults first, then system
                    // and customer values, then the transaction's own fields.
                    ProTable somast = new ProTable("somast");

                    if (transaction.HasField("custno") && transaction.IsFieldSet("custno"))
                    {
                        _custno = transaction.GetValue("custno").ToString();
                        // The order number is right-aligned in ten characters; for example, 123
                        // becomes seven spaces followed by "123".
                        _newSono = String.Format("{0,10}", helper.GetNextSono().ToString());

                        // SOMAST now...
                        helper.PopulateProTableWithDefaults(ref somast);
                        somast.SetValue("sono", _newSono);
                        somast.SetValue("custno", _custno);
                        somast.SetValue("fob", helper.GetFOB());
                        somast.SetValue("defloc", _stkloc);
                        somast.SetValue("glarec", _glarec);
                        // SOADDR now...
                        ProTable soaddr = new ProTable("soaddr");
                        helper.PopulateProTableWithDefaults(ref soaddr);
                        soaddr.SetValue("sono", _newSono);
                        soaddr.SetValue("custno", _custno);
                        // SOCOMM now...
                        ProTable socomm = new ProTable("socomm");
                        helper.PopulateProTableWithDefaults(ref socomm);
                        socomm.SetValue("sono", _newSono);
                        helper.PopulateProTableFromTransaction(ref socomm, transaction);
                        // Get ARCUST specific settings...
                        DataTable dt = helper.GetARCUSTForCustno(_custno);
                        // Exactly one ARCUST row is required; zero or several rows both raise the
                        // "Unable to find custno" error.
                        if (dt.Rows.Count == 1)   // Should only be one row...
                        {
                            Dictionary<String, String> dict = helper.GetDictionaryFromDataTableOnlyRow(dt);
                            if (dict.ContainsKey("pterms"))
                            {
                                somast.SetValue("pterms", dict["pterms"]);
                            }
                            if (dict.ContainsKey("pdisc"))
                            {
                                somast.SetValue("pdisc", dict["pdisc"]);
                            }
                            if (dict.ContainsKey("pdays"))
                            {
                                somast.SetValue("pdays", dict["pdays"]);
                            }
                            if (dict.ContainsKey("pnet"))
                            {
                                somast.SetValue("pnet", dict["pnet"]);
                            }
                            if (dict.ContainsKey("disc"))
                            {
                                somast.SetValue("disc", dict["disc"]);
                            }
                            if (dict.ContainsKey("terr"))
                            {
                                somast.SetValue("terr", dict["terr"]);
                            }
                            if (dict.ContainsKey("gllink"))
                            {
                                // The customer's link also becomes the sale GL for every line of
                                // this order. The field keeps that value into later orders whose
                                // customer has no gllink.
                                _arcust_gllink = dict["gllink"];
                                somast.SetValue("glarec", _arcust_gllink);
                            }
                            if (dict.ContainsKey("salesmn"))
                            {
                                somast.SetValue("salesmn", dict["salesmn"]);
                            }
                        }
                        else
                        {
                            TraceWriter.WriteError("No ARCUST record for that guid");
                            throw new Exception(
                                 String.Format("Unable to find custno {0} in system.", _custno)
                            );
                        }
                        // This is applied after the customer values so mapped transaction fields
                        // can override terms, territory and salesperson.
                        helper.PopulateProTableFromTransaction(ref somast, transaction);
                        TraceWriter.Write("About to insert SOMAST...");
                        // Do the insert and pad and trim...
                        if (helper.Insert(somast))
                        {
                            TraceWriter.Write("Insert successful!");
                            // The generated order number is written back to the transaction so the
                            // audit shows the number the accounting system assigned.
                            if (transaction.HasField("sono"))
                            {
                                // Set the new Sono as from Pro...
                                transaction.SetFieldValue("sono", _newSono, true);
                            }
                        }
                        else
                        {
                            // A failed header insert stops this order before its comment, address
                            // and lines.
                            TraceWriter.Write("Insert failed.");
                            throw new Exception("SOMAST insert failed.");
                        }
                        if (helper.Insert(socomm))
                        {
                        }
                        else
                        {
                            _wrapper.LogWarning(transaction, "SOCOMM 'INSERT' failed.");
                        }
                        // The address gets the transaction's fields only here, after the header
                        // and comment inserts.
                        helper.PopulateProTableFromTransaction(ref soaddr, transaction);
                        TraceWriter.Write("About to insert SOADDR...");
                        if (helper.Insert(soaddr))
                        {
                            TraceWriter.Write("Insert successful!");
                        }
                        else
                        {
                            TraceWriter.Write("Insert failed.");
                            // An address failure only logs a warning; the order is still counted
                            // as inserted.
                            _wrapper.LogWarning(transaction, "SOADDR 'INSERT' failed.");
                        }
                    }
                    else
                    {
                        TraceWriter.Write("'Custno' field not set.");
                        throw new Exception("'Custno' field not set.");
                    }

                    // Check to see if the transaction has children
                    // and if it does, move the iterator to process
                    // those children.
                    if (_iterator.HasChild(SALES_INV_DTL))
                    {
                        // Ok, we got a child, so lets move into the children collection
                        // for processing.
                        if (_iterator.MoveChild(SALES_INV_DTL))
                        {
                            // Keep a counter of the current position in the child list.
                            int recordPosition = 0;

                            // Now we iterate through the transaction child list, and 
                            // process the line detail.
                            while (_iterator.Read())
                            {
                                recordPosition++;
                                // Each line copies its shared values from the in-memory somast,
                                // including values that came from the transaction mapping.
                                CreateDetailEntry(somast, _iterator.Item());
                            }

                            // Finally, before we leave the iteration of the parent 
                            // transactions, move the child iterator back to the 
                            // parent.
                            _iterator.MoveParent();
                        }
                    }

                    // Save the audit details to database...

                    _wrapper.AuditController.OnInsert(_transformId, transaction);
                }
                catch (Exception ex)
                {
                    _wrapper.LogError(transaction, ex.Message);
                    // Continue and Skip both swallow the error, so the next header is still
                    // processed.
                    switch (_errAction)
                    {
                        case eTransformErrorAction.Abort:
                            throw;
                        case eTransformErrorAction.Continue:
                            break;
                        case eTransformErrorAction.Skip:
                            break;
                    }
                }
            }
            finally
            {
                // A detail error that left the child loop leaves the iterator on a detail; it goes
                // back to the header so the next header is read at the right level.
                if (_iterator.Item().TransactionId != SALES_INV_HDR)
                {
                    _iterator.MoveParent();
                }
            }
        }

        #endregion

        #region private void CreateDetailEntry(Transaction transaction)
        /// <summary>
        /// Builds one SOTRAN line from the header values plus item and location data. A line with
        /// no item is skipped silently, and no record is inserted for it.
        /// </summary>
        private void CreateDetailEntry(ProTable somast, Transaction transaction)
        {
            TraceWriter.Write("CreateDetailEntry()");

            // Save the details to database...
            _wrapper.AuditController.OnProcess(_transformId, transaction);
            try
            {
                // Detail entry we need to put the data into...
                lineNum++;
                ProTable sotran = new ProTable("sotran");
                helper.PopulateProTableWithDefaults(ref sotran);
                sotran.SetValue("sono",somast.GetValue("sono"));
                sotran.SetValue("custno",somast.GetValue("custno"));
                sotran.SetValue("disc",somast.GetValue("disc"));
                sotran.SetValue("taxrate",somast.GetValue("taxrate"));
                sotran.SetValue("ordate",somast.GetValue("ordate"));
                sotran.SetValue("terr",somast.GetValue("terr"));
                sotran.SetValue("salesmn",somast.GetValue("salesmn"));
                sotran.SetValue("sostat",somast.GetValue("sostat"));
                sotran.SetValue("sotype",somast.GetValue("sotype"));
                sotran.SetValue("adduser",somast.GetValue("adduser"));
                sotran.SetValue("adddate",somast.GetValue("adddate"));
                sotran.SetValue("addtime",somast.GetValue("addtime"));
                sotran.SetValue("lckstat",somast.GetValue("lckstat"));
                sotran.SetValue("lckuser",somast.GetValue("lckuser"));
                sotran.SetValue("lckdate",somast.GetValue("lckdate"));
                sotran.SetValue("lcktime",somast.GetValue("lcktime"));
                sotran.SetValue("currid",somast.GetValue("currid"));
                sotran.SetValue("exchrat",somast.GetValue("exchrat"));
                sotran.SetValue("prnpktk",somast.GetValue("prnpktk"));
                sotran.SetValue("websono",somast.GetValue("websono"));
                sotran.SetValue("currhist",somast.GetValue("currhist"));
                // transeq and tranlineno are the line number right-aligned in four characters, so
                // line 7 becomes "   7".
                sotran.SetValue("transeq",String.Format("{0,4}",lineNum));
                sotran.SetValue("tranlineno",String.Format("{0,4}",lineNum));
                sotran.SetValue("glsale",_arcust_gllink);
                sotran.SetValue("glasst",_iciloc_gllink);
                String umeasur = "";
                String umfactor = "";
                // -1 marks a factor that could not be found. It is stored if the units differ and
                // sumfact is missing or does not parse.
                Decimal umfact = -1;
                Decimal sumfact = -1;
                // Check product code (required) and update other required product fields...
                if (transaction.HasField("item") && transaction.IsFieldSet("item"))
                {
                    // DataTable to hold ICITEM search results...
                    String item = transaction.GetValue("item").ToString();
                    DataTable dt = helper.GetICITEMForItem(item);
                    if (dt != null && dt.Rows != null && dt.Rows.Count == 1)
                    {
                        Dictionary<String, String> dict = helper.GetDictionaryFromDataTableOnlyRow(dt);
                        if (dict.Count > 0)
                        {
                            if (dict.ContainsKey("stkcode"))
                            {
                                sotran.SetValue("stkcode", dict["stkcode"]);
                            }
                            if (dict.ContainsKey("sunmsid"))
                            {
                                umeasur = dict["sunmsid"];
                                sotran.SetValue("umeasur", umeasur);
                            }
                            if (dict.ContainsKey("stkumid"))
                            {
                                umfactor = dict["stkumid"];
                            }
                            // If neither unit id is found, both are empty and compare equal, so
                            // the factor becomes 1.
                            if (umfactor == umeasur)
                            {
                                umfact = 1;
                            }
                            else
                            {
                                if (dict.ContainsKey("sumfact"))
                                {
                                    // If parsing fails, TryParse sets sumfact to 0, and that 0 is
                                    // stored as the factor.
                                    Decimal.TryParse(dict["sumfact"], out sumfact);
                                }
                                umfact = sumfact;
                            }
                            sotran.SetValue("umfact", umfact);
                        }
                    }
                    DataTable dt2 = helper.GetICILOCForItem(item);
                    if (dt2 != null && dt2.Rows != null && dt2.Rows.Count == 1)
                    {
                        Dictionary<String, String> dict = helper.GetDictionaryFromDataTableOnlyRow(dt2);
                        if (dict.Count > 0)
                        {
                            if (dict.ContainsKey("gllink"))
                            {
                                // A blank location link keeps the customer or default GL asset
                                // link set earlier.
                                if (dict["gllink"] != "")
                                {
                                    sotran.SetValue("glasst", dict["gllink"]);
                                }
                            }
                        }
                    }

                    helper.PopulateProTableFromTransaction(ref sotran, transaction);
                    // Do the insert and pad and trim...
                    if (helper.Insert(sotran))
                    {
                        if (transaction.HasField("sono"))
                        {
                            transaction.SetFieldValue("sono", _newSono, true);
                            // Save the details to database...
                            _wrapper.AuditController.OnInsert(_transformId, transaction);
                        }
                    }
                    else
                    {
                        throw new Exception("SOTRAN insert failed.");
                    }
                }
            }
            catch (Exception ex)
            {
                _wrapper.LogError(transaction, ex, "Error processing Sales Invoice detail. The detail record will be discarded.");
                // Unlike the header handler, Skip rethrows here. The header's catch then logs the
                // error, and the remaining lines of that order are not processed.
                switch (_errAction)
                {
                    case eTransformErrorAction.Abort:
                        throw;
                    case eTransformErrorAction.Continue:
                        break;
                    case eTransformErrorAction.Skip:
                        throw;
                }
            }
        }
        #endregion

        #region private void Logon(SystemConnectorDTO system)
        private void Logon(SystemConnectorDTO system)
        {
            helper.Connect(system);
        }
        #endregion        

        #region private void DisposeObj(IDisposable obj)
        private void DisposeObj(IDisposable obj)
        {
            if (obj != null)
            {
                obj.Dispose(); obj = null;
            }
        }
        #endregion        

        #region 'Dispose' support
        // Additional 'Dispose' code from MS documentation.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing)
            Dispose(true);
            // Dispose(bool) does nothing, so disposing releases nothing, including the helper's
            // connection.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Hook Dispose functions for managed objects here.
            }
        }

        ~PushDataSalesOrder()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing)
            Dispose(false);
        }
        #endregion 'Dispose' support
    }
}
