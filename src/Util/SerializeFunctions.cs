using System;
using System.Collections.Generic;
using System.Collections;
using Garviza.Device;

namespace Garviza.Util
{
    /// <summary>
    /// This is only a help class. The struct DictionaryEntry of the .NET-Framework should be serialized into
    /// an XML-Document. It's easier to handle strings instead of DictionaryEntries. For subclasses they could override the
    /// function that convert the Dictionary into a List of DictionaryEntries.
    /// </summary>
    public class SerializeFunctions
    {
        private static SerializeFunctions instance;

        public static SerializeFunctions Inst
        {
            get
            {
                // Inst always builds a base SerializeFunctions. A subclass override of
                // DictionaryToListUser is therefore reached only through an instance of that
                // subclass, not through Inst.
                if (instance == null)
                {
                    instance = new SerializeFunctions();
                }
                return instance;
            }
        }

        /// <summary>
        /// Convert the dictionary into a list. For the play of XmlSerialization and Deserialization no dictionary can
        /// be stored successful into a XML-Document. Therefore, it is necessary to seporate it into a List and read them
        /// again after loading.
        /// </summary>
        /// <param name="dictionary">The dictionary that should be convert. It could be every dictionary whose key and value types
        /// are listed below.</param>
        /// <returns>Returns the generic List of DictionaryEntry. If somebody likes to store an own type e.g. string[] he
        /// have to overwrite the the function DictionaryToListUser to configurate it.</returns>
        public List<DictionaryEntry> DictionarytoList(ICollection dictionary)
        {
            // XmlSerializer cannot store types that implement IDictionary, so the pairs are
            // flattened into DictionaryEntry items that a list can hold and that can be rebuilt
            // after loading.
            List<DictionaryEntry> entries = new List<DictionaryEntry>();

            // Each branch matches one exact closed Dictionary type or a subclass of it. Generic
            // dictionaries are not variant, so a Dictionary<string, string> never enters the
            // Dictionary<string, object> branch, and the order of the branches does not matter.
            if (dictionary is Dictionary<long, string>)
            {
                Dictionary<long, string> sic = (Dictionary<long, string>)dictionary;
                foreach (KeyValuePair<long, string> kvp in sic)
                {
                    // Keys and values are kept as they are, boxed: {5: "x"} gives one entry with
                    // Key 5L and Value "x".
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, Transmitter>)
            {
                Dictionary<string, Transmitter> sic = (Dictionary<string, Transmitter>)dictionary;
                foreach (KeyValuePair<string, Transmitter> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, TVar>)
            {
                Dictionary<string, TVar> sic = (Dictionary<string, TVar>)dictionary;
                foreach (KeyValuePair<string, TVar> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<Channel, double>)
            {
                Dictionary<Channel, double> sic = (Dictionary<Channel, double>)dictionary;
                foreach (KeyValuePair<Channel, double> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<Channel, System.Drawing.Color>)
            {
                Dictionary<Channel, System.Drawing.Color> sic = (Dictionary<Channel, System.Drawing.Color>)dictionary;
                foreach (KeyValuePair<Channel, System.Drawing.Color> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, string>) // string - string
            {
                Dictionary<string, string> sic = (Dictionary<string, string>)dictionary;
                foreach (KeyValuePair<string, string> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, Channel>)
            {
                Dictionary<string, Channel> sic = (Dictionary<string, Channel>)dictionary;
                foreach (KeyValuePair<string, Channel> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, bool>) // it s conceivable that Settings could be loaded
            {
                Dictionary<string, bool> sic = (Dictionary<string, bool>)dictionary;
                foreach (KeyValuePair<string, bool> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, byte>) // it s conceivable that Settings could be loaded
            {
                Dictionary<string, byte> sic = (Dictionary<string, byte>)dictionary;
                foreach (KeyValuePair<string, byte> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, int>)
            {
                Dictionary<string, int> sic = (Dictionary<string, int>)dictionary;
                foreach (KeyValuePair<string, int> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, long>)
            {
                Dictionary<string, long> sic = (Dictionary<string, long>)dictionary;
                foreach (KeyValuePair<string, long> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, double>)
            {
                Dictionary<string, double> sic = (Dictionary<string, double>)dictionary;
                foreach (KeyValuePair<string, double> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            else if (dictionary is Dictionary<string, object>)
            {
                // Values pass through as plain objects, so whatever types they hold end up in the
                // list unchanged.
                Dictionary<string, object> sic = (Dictionary<string, object>)dictionary;
                foreach (KeyValuePair<string, object> kvp in sic)
                {
                    entries.Add(new DictionaryEntry(kvp.Key, kvp.Value));
                }
            }
            // no type has been found now it must be user var type
            if (entries.Count > 0)
            {
                // An empty dictionary of a listed type also lands in the else branch, and so does
                // an unlisted type, which matches no branch and leaves entries empty. The base hook
                // returns an empty list, so the result is never null.
                return entries;
            }
            else
            {
                return (DictionaryToListUser(dictionary));
            }
        }

        protected virtual List<DictionaryEntry> DictionaryToListUser(ICollection dictionary)
        {
            // Override this to convert dictionary types not listed above. It is also called for
            // empty dictionaries of listed types.
            return new List<DictionaryEntry>();
        }
    }
}
