/*
 * Writes customer transactions into the arcust table, updating a customer whose custno already
 * exists and inserting one otherwise. Initialise stores the run settings and connects the client,
 * and after that CreateTransactions reads the iterator and hands each transaction to CreateEntry.
 * Errors inside an entry are logged through ImportHelper and then rethrown or passed over,
 * depending on the configured error action.
 */
using Realisable.Data.Transform;
using Realisable.Resources;
using Realisable.JobDefinition;
using Realisable.Utils;
using System;
using System.Data;
using ObviNo.Connectors45.DBF.ExtensionMethods;
using Realisable.Utils.DTO;
namespace ObviNo.Connectors45.DBF
{
    class PushDataCustomer : IImportProcess
    {
        #region Private Static Members

        
        /// <summary>
        /// The first transaction read must carry this id, otherwise the whole run is rejected.
        /// </summary>
        private const string CUSTOMER_RECORD_ID = "Customers";

        #endregion

        #region Implementation of IImportProcess

        private string _transformId;
        private TransactionIterator _iterator;
        private Realisable.Resources.eERPUpdateOperation _updateOperation;
        private Realisable.Resources.eTransformErrorAction _errorAction;
        private ImportHelper _helper;
        private SystemConnectorDTO _systemConnector;
        private Realisable.Data.Transform.ITransformAuditController _auditController;

        /// <summary>
        /// The client is created with the object and connected in Logon, and all lookups, updates
        /// and inserts go through it.
        /// </summary>
        private Client _client = new Client();

        /// <summary>
        /// Initialises the import.
        /// </summary>
        /// <param name="transformId">The transform id.</param>
        /// <param name="iterator">The iterator.</param>
        /// <param name="updateOperation"></param>
        /// <param name="errorAction"></param>
        /// <param name="helper"></param>
        /// <param name="systemConnector"></param>
        /// <param name="auditController"></param>
        public void Initialise(string transformId, 
            TransactionIterator iterator, 
           
            Realisable.Resources.eERPUpdateOperation updateOperation,
            Realisable.Resources.eTransformErrorAction errorAction,
            
            ImportHelper helper,
            SystemConnectorDTO systemConnector, Realisable.Data.Transform.ITransformAuditController auditController)
        {
            this._transformId = transformId;
            this._iterator = iterator;
            this._updateOperation = updateOperation;
            this._errorAction = errorAction;
            
            this._helper = helper;
            this._systemConnector = systemConnector;
            this._auditController = auditController;

            

            // The connection is made during Initialise, so a connection failure surfaces before
            // any transaction is read.
            Logon(systemConnector);
        }

        /// <summary>
        /// Processes each customer transaction.
        /// </summary>

        public void CreateTransactions()
        {
            // The structure check runs only on the first transaction, before the entry's try
            // block. Its exception is therefore not handled by the error action and ends the run.
            if (_iterator.EOF == false)
            {
                int count = 0;
                while (_iterator.Read())
                {
                    Transaction transaction = _iterator.Item();
                    if (count == 0)
                    {
                        //Ensure we have the correct top level record
                        if (transaction.TransactionId != CUSTOMER_RECORD_ID)
                        {
                            throw new Exception(String.Format("Invalid Data Structure. The {0} Import does not contain a [{1}] record.", transaction.TransactionId, CUSTOMER_RECORD_ID));
                        }
                    }
                    // The audit is told a transaction is being processed before its outcome is
                    // reported by OnUpdate or OnInsert, or by an error.
                    _helper.AuditController.OnProcess(_transformId, transaction);
                    CreateEntry(transaction);
                    count++;
                }
            }
        }

        #endregion

        #region Customer Object

        private void CreateEntry(Transaction transaction)
        {
            try
            {
                // A transaction with no settable custno is skipped with no audit event.
                if (transaction.CanFieldBeSet("custno"))
                {
                    string custno = transaction.GetValue("custno").ToString();
                    ProTable proTable = new ProTable("arcust");
                    
                    // An existing customer gets only the transaction's values, while a new one
                    // starts from defaults that the transaction's values then overwrite.
                    if (DoesCustnoExist(custno))
                    {
                        _client.PopulateProTableFromTransaction(ref proTable, transaction);
                        if (_client.UpdateARCUST(proTable, custno))
                        {
                            _helper.AuditController.OnUpdate(_transformId, transaction);
                        }
                        else
                        {
                            // A failed update or insert is thrown here so that the catch below
                            // applies the error action to it.
                            throw new Exception(string.Format("ARCUST update query failed for Custno '{0}'.", custno));
                        }
                    }
                    else
                    {
                        _client.PopulateProTableWithDefaults(ref proTable);
                        _client.PopulateProTableFromTransaction(ref proTable, transaction);
                        if (_client.Insert(proTable))
                        {
                            _helper.AuditController.OnInsert(_transformId, transaction);
                        }
                        else
                        {
                            throw new Exception("ARCUST Insert query failed.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // HaltTransform logs the error and rethrows, which stops CreateTransactions.
                // ReSaveRow and DiscardTransaction log it and go on to the next transaction. Any
                // other action matches no case, so the error is neither logged nor rethrown.
                switch (_errorAction)
                {
                    case Realisable.Resources.eTransformErrorAction.HaltTransform:
                        {
                            _helper.LogError(transaction, e, "Error processing Customer record. The entry will be discarded.");

                            throw;
                        }
                    case Realisable.Resources.eTransformErrorAction.ReSaveRow:
                        {
                            _helper.LogError(transaction, e, "Error processing Customer record. The entry will be attempt resave.");

                            break;
                        }
                    case Realisable.Resources.eTransformErrorAction.DiscardTransaction:
                        {
                            _helper.LogError(transaction, e, "Error processing Customer record. The entry will be discarded.");

                            break;
                        }
                }
            }
        }
        #endregion
        
        #region Private Functions

        private void Logon(SystemConnectorDTO system)
        {
                _client.Connect(system);
        }

        private bool DoesCustnoExist(string custno)
        {
            TraceWriter.Write(string.Format("DoesCustnoExist({0})", custno));

            DataTable table = _client.GetARCUSTForCustno(custno);

            // Any row returned for the custno counts as existing, so two matching rows still lead
            // to a single update.
            return (table.Rows.Count > 0);
        }
        #endregion
    }
}
