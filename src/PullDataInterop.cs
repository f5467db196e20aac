/*
 * Serves imported records as an XML tree and exposes it through a reader cursor held on a stack of
 * level states. Initialise connects the client, fetches the record XML for the chosen import type
 * and pushes the root "/Records" level. MoveChild pushes the child level named by an id, MoveNext
 * steps through the Record nodes of the top level, GetValues reads Field values from the current
 * record, and MoveParent pops back up. Callers must call MoveNext before GetValues, because a
 * fresh level has no current record.
 */
using System;
using System.Collections.Generic;
using Realisable.Data.Transform;
using Realisable.JobDefinition;
using System.Xml;
using Realisable.Resources;
using System.Data.OleDb;
using Realisable.Utils;
using System.Xml.Serialization;
using Realisable.Utils.DTO;

namespace ObviNo.Connectors45.DBF
{
    public class PullDataInterop : IReader, IDisposable
    {
        readonly XmlDocument _data = new XmlDocument();
        readonly Stack<ReaderPositionState> _readerState = new Stack<ReaderPositionState>();
        SystemConnectorDTO _system;
        bool _testMode;

        #region IReader Members

        public void Initialise(TransformDefinition transformDef, bool testMode, SystemConnectorDTO system)
        {
            String importId;
                                   
            importId = transformDef.Options.GetProperty(GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT);

            _testMode = testMode;
            _system = system;
            // The connection is opened before OpenDataDocument, which fetches the records through
            // the same client.
            helper.Connect(system);
            GetReaderOptions(transformDef);

            OpenDataDocument(importId);

        }

        /// <summary>
        /// Returns the values of the given fields for the current record.
        /// </summary>
        /// <param name="fieldIds"></param>
        /// <returns></returns>
        public string[] GetValues(ref string[] fieldIds)
        {
            // CurrentNode is set only by MoveNext, so this needs at least one successful MoveNext
            // on the top level.
            XmlNode currentRecord = _readerState.Peek().CurrentNode;

            string[] fieldValues = new string[fieldIds.Length];

            for (int i = 0; i < fieldIds.Length; i++)
            {
                string fieldId = fieldIds[i];
                // A field is matched by its name attribute among the record's direct Field
                // children.
                XmlNode node = currentRecord.SelectSingleNode("Field[@name='" + fieldId + "']");
                
                if (node != null)
                {
                    // Ids with no matching Field keep a null entry, so the array always has one
                    // slot per requested id.
                    fieldValues[i] = node.Attributes["value"].Value;
                }
            }
            return fieldValues;

        }

        /// <summary>
        /// Moves to the child records with the given id.
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public bool MoveChild(string recordId)
        {
            XmlNode currentNode = _readerState.Peek().CurrentNode;

            // Only a direct Records child whose name attribute equals recordId is matched.
            XmlNode childNode = currentNode.SelectSingleNode("Records[@name='" + recordId + "']");
            // A state is pushed even when no child matches, so every MoveChild can be undone by
            // one MoveParent. The empty state makes MoveNext return false and RecordCount return
            // 0.
            PushReaderState(childNode);

            return (childNode != null);
        }

        public bool MoveNext()
        {
            ReaderPositionState state = _readerState.Peek();

            // Position starts at -1, so the first MoveNext lands on index 0 and returns false for
            // a level with no records, or for the empty state of a missing level.
            if (state.CurrentNodes != null && state.CurrentNodes.Count > state.CurrentPosition + 1)
            {
                state.CurrentNode = state.CurrentNodes[++state.CurrentPosition];
                return true;
            }

            return false;
        }

        public bool MoveParent()
        {
            // The root level can be popped too. Once the stack is empty, Peek in the other members
            // throws.
            if(_readerState.Count > 0)
            {
                _readerState.Pop();
                return true;
            }

            return false;
        }

        public int RecordCount
        {
            get
            {
                ReaderPositionState state = _readerState.Peek();
                if (state.CurrentNodes != null)
                {
                    return state.CurrentNodes.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public string Source
        {
            get { return string.Empty; }
        }



        public void Dispose()
        {
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// The client is created with the reader, and Initialise connects it.
        /// </summary>
        Client helper = new Client();

        private void PushReaderState(XmlNode node)
        {
            if (node != null)
            {
                // Position -1 means no record is selected until the first MoveNext.
                ReaderPositionState state = new ReaderPositionState
                {
                    CurrentId = node.Attributes["name"].Value,
                    CurrentNodes = node.SelectNodes("Record"),
                    CurrentPosition = -1
                };

                _readerState.Push(state);
            }
            else
            {
                _readerState.Push(new ReaderPositionState());
            }
        }

        private void OpenDataDocument(string importId)
        {
            string responseXml = string.Empty;
            
            // This is the XML List or Records to import.
            responseXml = helper.XmlDocumentTable(importId);
            
            _data.LoadXml(responseXml);

            // If the XML has no top-level Records element, an empty state is pushed and the reader
            // simply reports no records.
            PushReaderState(_data.SelectSingleNode("/Records"));            
        }

        private void GetReaderOptions(TransformDefinition transformDef)
        {
            //There are no beviour options for this Reader
        }

        #endregion
    }
}
