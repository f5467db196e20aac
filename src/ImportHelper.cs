/*
 * Lets import code report errors and warnings against a transaction with a single call, using the
 * audit controller and transform id it was built with. Each method wraps its text in a one-entry
 * ErrorEntry list and passes it to the controller together with the stored id.
 */
using Realisable.Data.Transform;
using Realisable.JobDefinition;
using Realisable.Log;
using Realisable.Resources;
using Realisable.Utils.DTO;
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace ObviNo.Connectors45.DBF
{
    public class ImportHelper
    {
        private string _transformId;

        public ITransformAuditController AuditController
        {
            get;
            private set;
        }

        public ImportHelper(string transformId, ITransformAuditController auditController)
        {
            _transformId = transformId;
            AuditController = auditController;
        }

        #region Public Functions

        /// <summary>
        /// Builds the reason from both texts. For example, a message of "Error processing" and an
        /// exception message of "Timeout" give "Error processing - Timeout". With a null exception
        /// the message is used unchanged, and ResultCode stays null.
        /// </summary>
        public void LogError(Transaction transaction, Exception exception, string errorMessage)
        {
            string errorReason = "Unknown error.";
            if (exception != null)
            {
                if (exception != null)
                {
                    errorReason = String.Format("{0} - {1}", errorMessage, exception.Message);
                }
            }
            else
            {
                errorReason = errorMessage;
            }
            // ResultCode carries the exception's type name, for example InvalidOperationException,
            // so entries can be grouped by kind of failure.
            AuditController.OnError(_transformId,
                new List<ErrorEntry> { new ErrorEntry { ErrorReason = errorReason, ResultCode = exception != null ? exception.GetType().Name : null } }, transaction);
        }

        /// <summary>
        /// This overload sets only the reason, so ResultCode is left at its default.
        /// </summary>
        public void LogError(Transaction transaction, string error)
        {
            AuditController.OnError(_transformId,
                new List<ErrorEntry> { new ErrorEntry { ErrorReason = error } }, transaction);
        }

        public void LogWarning(Transaction transaction, string warning)
        {
            AuditController.OnWarning(_transformId,
                new List<ErrorEntry> { new ErrorEntry { ErrorReason = warning } }, transaction);
        }

        #endregion
    }
}
