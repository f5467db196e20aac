/*
 * Defines the two-step contract an import process follows: Initialise stores the transform's
 * iterator and settings, then CreateTransactions walks that iterator to push records.
 */
using Realisable.Data.Transform;
using Realisable.Resources;
using Realisable.Utils.DTO;

namespace ObviNo.Connectors45.DBF
{
    /// <summary>
    /// An import process which pushes transactions into the system.
    /// </summary>
    internal interface IImportProcess
    {
        /// <summary>
        /// Must run first, since CreateTransactions relies on the iterator and connection set up
        /// here.
        /// </summary>
        void Initialise(
          string transformId,
          TransactionIterator iterator,
          eERPUpdateOperation updateOperation,
          eTransformErrorAction errorAction,
          ImportHelper wrapper,
          SystemConnectorDTO system,
          ITransformAuditController auditController);

        void CreateTransactions();
    }
}
