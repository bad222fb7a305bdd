/*
 * Presents several transmitters as one. addTransmitter merges each member's vars per key into
 * TVarCollection entries and its channels per key into ChannelCollection entries.
 * removeTransmitter undoes both and drops keys that no member holds any more. Type checks look at
 * the members' exact types, and com configuration changes are passed on to every member.
 */
using System;
using System.Collections.Generic;
using Garviza.Communication;
using System.Windows.Forms;
using Garviza.Util;
using System.Xml.Serialization;

namespace Garviza.Device
{
    public class TCollection : Transmitter
    {
        List<Transmitter> coll;
        
        public TCollection()
        {
            coll = new List<Transmitter>();
        }

        /// <summary>
        /// The protocol object and a copy of the com config come from the most recently added
        /// member whose Com.Interface is not null. A member without one leaves the current
        /// connection in place.
        /// </summary>
        public void addTransmitter(Transmitter t)
        {
            
            coll.Add(t);
            if (t.GarvizaCom.Com.Interface != null) {
                GarvizaCom = t.GarvizaCom;
                comConfig = t.GarvizaCom.Com.getConfigCopy();
            }

            foreach (KeyValuePair<String, TVar> kv in t.Vars)
            {
                if (!vars.ContainsKey(kv.Key))
                {
                    vars.Add(kv.Key, new TVarCollection());
                }
                ((TVarCollection)vars[kv.Key]).addVar(kv.Value);
            }

            foreach (KeyValuePair<String, Channel> kv in t.Channels)
            {
                if (!channels.ContainsKey(kv.Key))
                {
                    // A merged channel takes Number and Unit from the first member added under
                    // that key; later members with the same key only join its list.
                    ChannelCollection cData = new ChannelCollection(this);
                    cData.Number = kv.Value.Number;
                    cData.Unit = kv.Value.Unit;
                    channels.Add(kv.Key, cData);
                }
                ((ChannelCollection)channels[kv.Key]).addChannel(kv.Value);
            }

            
            if (t.Calculations != null)
            {
                // The members' calculations are merged; the first entry for a key wins.
                if (calculations == null)
                {
                    calculations = new Dictionary<int, string>();
                }
                foreach (KeyValuePair<int, string> t2 in t.Calculations)
                {
                    if (!this.calculations.ContainsKey(t2.Key))
                    {
                        this.calculations.Add(t2.Key, t2.Value);
                    }
                }
            }
            
        }

        /// <summary>
        /// Expects t to have been added before with the same var and channel keys, since each key
        /// is looked up directly. Calculations and the com settings taken from t stay as they are.
        /// </summary>
        public void removeTransmitter(Transmitter t)
        {
            coll.Remove(t);
            foreach (KeyValuePair<String, TVar> kv in t.Vars)
            {
                ((TVarCollection)vars[kv.Key]).removeVar(kv.Value);
                if (((TVarCollection)vars[kv.Key]).Vars.Count == 0)
                {
                    vars.Remove(kv.Key);
                }
            }
            foreach (KeyValuePair<String, Channel> kv in t.Channels)
            {
                ((ChannelCollection)channels[kv.Key]).removeChannel(kv.Value);
                if (((ChannelCollection)channels[kv.Key]).Coll.Count == 0)
                {
                    channels.Remove(kv.Key);
                }
            }
        }

        /// <summary>
        /// Answers from the first merged channel that holds a member of channelType. With a TS30
        /// among the transmitters and a switch channel that has switchOutputEnabled, that flag
        /// decides. For an analog channel with a unit var, a unit of 0 means false. In every other
        /// matching case the answer is true, and it is false when no channel matches.
        /// </summary>
        public override bool hasChannel(Type channelType)
        {
            foreach (Channel c in channels.Values)
            {
                if (((ChannelCollection)c).isType(channelType))
                {
                    if (isType(typeof(TS30)) && c.isType(typeof(SChannel)))
                    {
                        if (c.Vars.ContainsKey("switchOutputEnabled"))
                        {
                            if (c.Vars["switchOutputEnabled"].ToBoolean())
                            {   
                                return true;
                            }
                            else { return false; }
                        }
                    }
                    if (c.isType(typeof(AChannel)))
                    {
                        //Analogkanal der D10
                        if(c.Vars.ContainsKey("unit"))
                        {
                           if(c.Vars["unit"].ToByte() == 0)
                           {
                               return false;
                           }
                           return true;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when some member's runtime type is exactly t, so the TS30 check in hasChannel
        /// ignores subclasses.
        /// </summary>
        public override bool isType(Type t)
        {
            foreach (Transmitter tr in coll)
            {
                if (tr.GetType() == t)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards the setting to every member in turn; an empty collection changes nothing.
        /// </summary>
        public override void setComConfig(String key, Object value)
        {
            foreach (Transmitter t in coll)
            {
                t.setComConfig(key, value);
            }
        }
    }
}
