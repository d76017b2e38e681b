/*
 * Tracks string settings in two layers: values holds the accepted state, and modified holds
 * pending changes that differ from it. Get reads pending changes first. SetModified records or
 * drops a change by comparing it with the accepted value. GetModifiedValuesAndReset commits the
 * pending changes into the accepted state and returns them.
 */
using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    public abstract class ConfigBase
    {

        public string Get(string key)
        {
            // Keys use the default ordinal string comparer, so case matters; a null key throws
            // ArgumentNullException.
            if (this.modified.ContainsKey(key))
                return this.modified[key];
            if (this.values.ContainsKey(key))
                return this.values[key];
            return null;
        }


        public void SetValue(string key, string value)
        {
                        
            if (value == null)
                value = "";
                

            // Sets the accepted value without touching pending changes, so an existing modified
            // entry for the key still wins in Get.
            if (this.values.ContainsKey(key))
            {
                this.values[key] = value;
            }
            else
            {
                this.values.Add(key, value);
            }
        }

        public void SetModified(string key, string value)
        {
            if (value == null)
                value = "";

            // With values["A"] = "1", SetModified("A", "2") stores a pending "2" and HasModified
            // turns true. A later SetModified("A", "1") removes that pending entry again.
            if (!this.values.ContainsKey(key) || (this.values.ContainsKey(key) && !value.Equals(this.values[key])))
            {
                if (this.modified.ContainsKey(key))
                {
                    this.modified[key] = value;
                }
                else
                {
                    this.modified.Add(key, value);
                }
            }
            else
            {
                if (this.modified.ContainsKey(key))
                {
                    this.modified.Remove(key);
                }

            }
        }

        public bool HasModified()
        {
            return this.modified.Count > 0;
        }

        /// <summary>
        /// Liefert ein Dictionary mit den seit dem letzten Aufruf dieser Methode geänderten Werten und reseted das Modifkiziertflag. 
        /// Die Werte des Rückgabe-Dictionaries werden in dieser Instanz als "unveränderte Werte" verwaltet.
        /// </summary>
        public Dictionary<string, string> GetModifiedValuesAndReset()
        {
            // Swaps in a fresh map before merging, so the returned dictionary is the old pending
            // set and this instance no longer references it.
            Dictionary<string, string> backup = this.modified;
            this.modified = new Dictionary<string, string>();
            foreach (string k in backup.Keys)
            {
                if (this.values.ContainsKey(k))
                {
                    this.values[k] = backup[k];
                }
                else
                {
                    this.values.Add(k, backup[k]);
                }
            }
            return backup;
        }

        private Dictionary<string, string> values = new Dictionary<string, string>();

        private Dictionary<string, string> modified = new Dictionary<string, string>();

    }
}
