/*
 * Runs a push transform. Initialise stores the run's settings, and Process picks the import class
 * for the configured import type and drives it through Initialise and CreateTransactions. Process
 * disposes the import object whether it succeeds or fails, and it traces exceptions before passing
 * them on to the caller.
 */
using System;
using Realisable.JobDefinition;
using Realisable.Utils;
using Realisable.Utils.DTO;
using Realisable.Data.Transform;

namespace ObviNo.Connectors45.DBF
{
    public class PushDataInterop : ITransformProcess, IDisposable
    {
        #region Private Members

        TransformDefinition _transformDef;
        TransactionIterator _iterator;

        bool _testMode;
        Realisable.Resources.eTransformErrorAction _errAction;
        Realisable.Resources.eERPUpdateOperation _updateOperation;
        SystemConnectorDTO _system;
        ITransformAuditController _auditController;

        #endregion

        #region Implementation of IImportProcess

        /// <summary>
        /// Only stores its arguments, so no connection or import object exists until Process is
        /// called.
        /// </summary>
        public void Initialise(TransformDefinition transformDef,
            TransactionIterator iterator,
            bool testMode,
            Realisable.Resources.eTransformErrorAction errAction,
            Realisable.Resources.eERPUpdateOperation updateOperation,
            SystemConnectorDTO system,
            ITransformAuditController auditController)
        {

            _transformDef = transformDef;
            _iterator = iterator;

            _testMode = testMode;
            _errAction = errAction;
            _updateOperation = updateOperation;

            _system = system;

            _auditController = auditController;

        }

        public void Process()
        {
                        
            IImportProcess import = null;
            
            try
            {
                // A new ImportHelper is made on each Process call, tied to this transform's id and
                // audit controller.
                ImportHelper helper = new ImportHelper(_transformDef.TransformId, _auditController);

                import = CreateImportObject();

                import.Initialise(_transformDef.TransformId, _iterator, _updateOperation, _errAction, helper, _system, _auditController);

                import.CreateTransactions();
            }
            catch (Exception ex)
            {
                // Every exception, including a HaltTransform rethrow or an unsupported type, is
                // traced here and passed on, so the caller sees the transform fail.
                TraceWriter.WriteError("PushDataInterop.Process(EXCEPTION) - {0}", ex.Message);
                throw;
            }
            finally
            {
                // Disposal runs on both success and failure, but only when the import object
                // implements IDisposable and was created before any exception.
                if (import != null)
                {
                    if (import is IDisposable)
                    {
                        ((IDisposable)import).Dispose();
                        import = null;
                    }
                }
            }
        }


        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No resources are held, so disposing does nothing beyond following the standard pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        #endregion

        #region Private Functions

        private IImportProcess CreateImportObject()
        {
            // The import-type option text is converted to ImportTypeEnum. Any type other than
            // Customers or SalesOrder throws NotImplementedException, which Process traces and
            // passes on.
            ImportTypeEnum impType = _transformDef.Options.GetProperty<string>(Realisable.Resources.GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT).ConvertTo<ImportTypeEnum>();
            

            // Customers maps to PushDataCustomer and SalesOrder maps to PushDataSalesOrder.
            switch (impType)
            {

                case ImportTypeEnum.Customers:
                    return new PushDataCustomer();

                case ImportTypeEnum.SalesOrder:
                    return new PushDataSalesOrder();
                
                default:
                    throw new NotImplementedException(string.Format("We do not support Import Type '{0}'", impType));
            }

        }



        #endregion

        #region Destructors

        /// <summary>
        /// The finalizer passes false so that only unmanaged cleanup would run. Dispose suppresses
        /// it once the object has been disposed explicitly.
        /// </summary>
        ~PushDataInterop()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion
    }
}
