using System;
using System.Collections.Generic;

namespace Garviza.Util
{
    /// <summary>
    /// A container for all user settings that are not public in the over classes. All data could be read and write by calling Set and Get with the data key.
    /// </summary>
    public class Settings : ICloneable
    {

        #region Variables

        /// <summary>
        /// The container that contains all keys to the values
        /// </summary>
        protected SDictionary<string, object> data;

        #endregion

        #region properties

        /// <summary>
        /// Assigning Data swaps the whole store by reference: every later Get and Set works on the
        /// assigned instance, and the caller shares it with this object.
        /// </summary>
        public SDictionary<string, object> Data
        {
            get { return data; }
            set { data = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize the new instance.
        /// </summary>
        public Settings()
        {
            data = new SDictionary<string, object>();
        }

        #endregion

        /// <summary>
        /// Sets the value to a specific key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value to set.</param>
        public virtual void Set(string key, object value)
        {
            // Adds a missing key or overwrites an existing one, so after two calls with the same
            // key only the last value is kept.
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
            // Removing a key that is absent does nothing.
            if (data.ContainsKey(key))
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
        public object Get(string key, object defaultValue)
        {
            // A miss stores the default, so a read also writes. The next call returns the stored
            // value even if it passes a different default, and Clone copies the entry.
            if (!(data.ContainsKey(key)))            
            {
                data.Add(key, defaultValue);
            }
            
            return data[key];
        }

        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public char GetChar(string key, char defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            // The stored object must be a boxed char, or the unboxing cast throws
            // InvalidCastException. The same exact-type rule holds for every typed getter below.
            return (char)data[key];
        }

        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public byte GetByte(string key, byte defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            return (byte)data[key];
        }


        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public int GetInt(string key, int defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            // A default stored here is a boxed int. Reading the same key through GetLong or
            // GetDouble then throws InvalidCastException instead of widening.
            return (int)data[key];
        }

        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public ushort GetUShort(string key, ushort defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            return (ushort)data[key];
        }

        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public long GetLong(string key, long defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            // Unboxing needs an exact long: a value first stored by GetInt("n", 5) throws here
            // instead of turning into 5L.
            return (long)data[key];
        }

        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public double GetDouble(string key, double defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            return (double)data[key];
        }

        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public string GetStr(string key, string defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            // ToString accepts any stored type, so 42 stored as int reads back as "42". A stored
            // null, including a null default, throws NullReferenceException here.
            return data[key].ToString();
        }

        /// <summary>
        ///Gets the specified key. If the key could not found, it gets the default value and insert them into the container.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value that should rise back if there is no valid key.</param>
        /// <returns></returns>
        public bool GetBool(string key, bool defaultValue)
        {
            if (!(data.ContainsKey(key)))
            {
                data.Add(key, defaultValue);
            }

            return (bool)data[key];
        }

        public object Clone()
        {
            Settings set = new Settings();
            // The copy is always a plain Settings, even when called on a subclass. It is filled
            // through the base Set, so a subclass override of Set is not used.
            foreach (KeyValuePair<String, object> kvp in data)
            {
                set.Set(kvp.Key, kvp.Value);
            }
            return set;
        }
    }
}
