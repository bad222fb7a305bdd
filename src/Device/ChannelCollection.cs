/*
 * Groups several channels so they can be handled as one channel. The values A, B and Source come
 * from the first member only. The vars of all members are merged per key into TVarCollection
 * entries, which addChannel and removeChannel keep in step with the member list.
 */
using System;
using System.Collections.Generic;

namespace Garviza.Device
{
    public class ChannelCollection : Channel, IAChannel
    {
        List<Channel> coll;

        /// <summary>
        /// Reads the first member and gives 0 when the list is empty or that member is not an
        /// AChannel; B below follows the same rule.
        /// </summary>
        public double A
        {
            get
            {
                if (coll.Count > 0 && coll[0] is AChannel)
                {
                    return ((AChannel)coll[0]).A;
                }
                else { return 0; }
            }
        }
        public double B
        {
            get
            {
                if (coll.Count > 0 && coll[0] is AChannel)
                {
                    return ((AChannel)coll[0]).B;
                }
                else { return 0; }
            }
        }
        public Channel Source
        {
            get
            {
                // Null when the collection is empty or its first member is not an AChannel.
                if (coll.Count > 0 && coll[0] is AChannel)
                {
                    return ((AChannel)coll[0]).Source;
                }
                else { return null; }
            }
        }

        public List<Channel> Coll
        {
            get { return coll; }
        }

        public ChannelCollection(Transmitter trans):base(trans)
        {
            coll = new List<Channel>();
        }

        public ChannelCollection()
        { }

        public void addChannel(Channel c)
        {
            coll.Add(c);
            foreach (KeyValuePair<String, TVar> kv in c.Vars)
            {
                if (!vars.ContainsKey(kv.Key))
                {
                    vars.Add(kv.Key, new TVarCollection());
                }
                ((TVarCollection)vars[kv.Key]).addVar(kv.Value);
            }
        }

        /// <summary>
        /// Takes each of the member's vars out of its merged entry and drops a key once no member
        /// holds it. Every key of c is looked up directly, so c is expected to have been added
        /// earlier with the same vars.
        /// </summary>
        public void removeChannel(Channel c)
        {
            coll.Remove(c);
            foreach (KeyValuePair<String, TVar> kv in c.Vars)
            {
                ((TVarCollection)vars[kv.Key]).removeVar(kv.Value);
                if (((TVarCollection)vars[kv.Key]).Vars.Count == 0)
                {
                    vars.Remove(kv.Key);
                }
            }
        }

        /// <summary>
        /// True when the runtime type of any member equals t exactly; a subclass of t does not
        /// count.
        /// </summary>
        public override bool isType(Type t)
        {
            foreach (Channel c in coll)
            {
                if (c.GetType() == t)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
