/*
 * Holds one named table row as a map of lower-cased field names to values, so field lookups
 * through SetValue and GetValue ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviNo.Connectors45.DBF
{
    public class ProTable
    {

        #region Public Properties

        public string Name { get; set; }
        
        public Dictionary<string,object> FieldDictionary { get; set; }

        #endregion


        public ProTable(string name)
        {
            FieldDictionary = new Dictionary<string, object>();
            Name = name;
        }

        public void SetValue(string key, object value)
        {
            // Setting an existing key again replaces its value. Writes made straight to
            // FieldDictionary skip the lower-casing.
            FieldDictionary[key.ToLower()] = value;
        }

        /// <summary>
        /// Returns null both when the field is absent and when null was stored for it.
        /// </summary>
        public object GetValue(string key)
        {
            if (FieldDictionary.ContainsKey(key.ToLower()))
            {
                return FieldDictionary[key.ToLower()];
            }
            else
            {
                return null;
            }
        }

        public List<string> GetKeys()
        {
             return FieldDictionary.Keys.ToList();
        }

    }
}
