using System;
using System.Collections.Generic;

namespace Garviza.Util
{
    /// <summary>
    /// A container for all user settings that are not public in the over classes. All data could be read and write by calling Set and Get with the data key.
    /// </summary>
    public class Settings<valueType> : ICloneable
    {
        /// <summary>
        /// The container that contains all keys to the values
        /// </summary>
        protected SDictionary<string, valueType> data;

        /// <summary>
        /// Assigning Data swaps the whole store by reference, shared with the caller.
        /// </summary>
        public SDictionary<string, valueType> Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Initialize the new instance.
        /// </summary>
        public Settings()
        {
            data = new SDictionary<string, valueType>();
        }

        /// <summary>
        /// Sets the value to a specific key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value to set.</param>
        public virtual void Set(string key, valueType value)
        {
            // Adds or overwrites; the last value set for a key wins.
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, value);
            }
            else
            {
                data[key] = value;
            }
        }

        /// <summary>
        ///Unset the key and remove the key and the value from memory.
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual void Unset(string key)
        {
            // Removing an absent key does nothing.
            if(data.ContainsKey(key))
            {
                data.Remove(key);
            }
        }


        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public valueType Get(string key, valueType defaultValue)
        {
            // A miss stores the default, so later reads return it even when they pass a different
            // default.
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            return data[key];
        }

        public object Clone()
        {
            Settings<valueType> sets = new Settings<valueType>();
            // The copy is always a plain Settings<valueType>, filled through the base Set; a
            // subclass override of Set is not called.
            foreach(KeyValuePair<String,valueType> kvp in data)
            {
                sets.Set(kvp.Key, kvp.Value);
            }
            return sets;
        }
    }
}
