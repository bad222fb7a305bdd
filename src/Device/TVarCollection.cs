/*
 * Groups variables, possibly on different devices, behind one TVar so that a single value or zero
 * command reaches all of them. Each write overload and both zero methods walk the list in
 * insertion order. For each member they open its device link with the collection as owner, wake
 * the device, configure it as a Transmitter, run the operation, log the result and close in
 * finally. A failing member is logged and skipped, so the caller gets no exception. read asks each
 * member in turn, the conversions report only the first member, and addVar and removeVar keep the
 * collection's access levels at the lowest level among its members.
 */
using System.Collections.Generic;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /**
     * A collection of different variables
     */
    public class TVarCollection : TVar, IFZero
    {
        /// <summary>
        /// Members in insertion order; duplicates are allowed, and the same instance is then
        /// handled twice.
        /// </summary>
        private List<TVar> vars;
        /// <summary>
        /// Shared log instance that receives one line per member and operation.
        /// </summary>
        private LogEntries log;

        public List<TVar> Vars { get => vars; }

        public TVarCollection()
        {
            vars = new List<TVar>();
            log = LogEntries.Instance;
            // Admin is the starting point and addVar only lowers these levels, so an empty
            // collection requires Admin for both reading and writing.
            this.minReadLevel = SecurityLevel.Admin;
            this.minWriteLevel = SecurityLevel.Admin;
        }

        /// <summary>
        /// Each level becomes the lower of its current value and the new member's level, so the
        /// collection opens at the least restrictive level among its members, or Admin.
        /// </summary>
        public void addVar(TVar var)
        {
            vars.Add(var);
            if (var.MinReadLevel < minReadLevel)
            {
                this.minReadLevel = var.MinReadLevel;
            }
            if (var.MinWriteLevel < minWriteLevel)
            {
                this.minWriteLevel = var.MinWriteLevel;
            }
        }

        public void removeVar(TVar var)
        {
            // List.Remove drops only the first occurrence and does nothing when var is absent;
            // both levels are rebuilt from Admin either way, since the removed member may have set
            // the minimum.
            vars.Remove(var);

            this.minReadLevel = SecurityLevel.Admin;
            this.minWriteLevel = SecurityLevel.Admin;

            foreach (TVar tvar in vars)
            {
                if (tvar.MinReadLevel < minReadLevel)
                {
                    this.minReadLevel = tvar.MinReadLevel;
                }
                if (tvar.MinWriteLevel < minWriteLevel)
                {
                    this.minWriteLevel = tvar.MinWriteLevel;
                }
            }
        }

        /// <summary>
        /// Only members that are FZero are touched, and the others are skipped without a log entry;
        /// each member's Device must be a Transmitter, because it is cast for configCom and for the
        /// serial number in the log.
        /// </summary>
        public void zero()
        {
            foreach (TVar var in vars)
            {
                if (var is FZero)
                {
                    try
                    {
                        // Open, wakeUp and configCom run in this order before the member's
                        // command; the matching close in finally runs whether the zero succeeded
                        // or not.
                        var.Device.GarvizaCom.Com.open(this);
                        var.Device.GarvizaCom.wakeUp();
                        ((Transmitter)var.Device).configCom();
                        ((FZero)var).zero();
                        log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben"));
                    }
                    catch (System.Exception ex)
                    {
                        // The exception is logged with the member's serial number and swallowed,
                        // so the remaining members are still processed and the caller cannot tell
                        // a member failed.
                        log.log(Util.LogLevel.error, "TVarCollection.zero(): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                    }
                    finally
                    {
                        var.Device.GarvizaCom.Com.close(this);
                    }
                }
            }
        }

        /// <summary>
        /// Same per-member sequence as zero(), passing the same value to every FZero member.
        /// </summary>
        public void zero(double value)
        {
            foreach (TVar var in vars)
            {
                if (var is FZero)
                {
                    try
                    {
                        var.Device.GarvizaCom.Com.open(this);
                        var.Device.GarvizaCom.wakeUp();
                        ((Transmitter)var.Device).configCom();
                        ((FZero)var).zero(value);
                        log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben") + " " + this.GetType().ToString());
                    }
                    catch (System.Exception ex)
                    {
                        log.log(Util.LogLevel.error, "TVarCollection.zero(" + value.ToString() + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                    }
                    finally
                    {
                        var.Device.GarvizaCom.Com.close(this);
                    }
                }
            }
        }

        /// <summary>
        /// Every member receives the same b, and its own write(bool) decides what that means, for
        /// example a bit variable applying its invert flag.
        /// </summary>
        public override void write(bool b)
        {
            foreach (TVar var in vars)
            {
                try
                {
                    var.Device.GarvizaCom.Com.open(this);
                    var.Device.GarvizaCom.wakeUp();
                    ((Transmitter)var.Device).configCom();
                    var.write(b);
                    log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben"));
                }
                catch (System.Exception ex)
                {
                    log.log(Util.LogLevel.error, "TVarCollection.write(" + b.ToString() + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                }
                finally
                {
                    var.Device.GarvizaCom.Com.close(this);
                }
            }
        }

        /// <summary>
        /// Each member converts the double through its own write(double); a bit member treats any
        /// nonzero value as true.
        /// </summary>
        public override void write(double d)
        {
            foreach (TVar var in vars)
            {
                try
                {
                    var.Device.GarvizaCom.Com.open(this);
                    var.Device.GarvizaCom.wakeUp();
                    ((Transmitter)var.Device).configCom();
                    var.write(d);
                    log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben") + " " + this.GetType().ToString());
                }
                catch (System.Exception ex)
                {
                    log.log(Util.LogLevel.error, "TVarCollection.write(" + d.ToString() + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                }
                finally
                {
                    var.Device.GarvizaCom.Com.close(this);
                }
            }
        }

        /// <summary>
        /// Members keep their own limits, so a nibble member rejects values above 15 and a masked
        /// member rejects values above its maxValue; such rejections only show up in the log.
        /// </summary>
        public override void write(byte b)
        {
            foreach (TVar var in vars)
            {
                try
                {
                    var.Device.GarvizaCom.Com.open(this);
                    var.Device.GarvizaCom.wakeUp();
                    ((Transmitter)var.Device).configCom();
                    var.write(b);
                    log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben") + " " + this.GetType().ToString());
                }
                catch (System.Exception ex)
                {
                    log.log(Util.LogLevel.error, "TVarCollection.write(" + b.ToString() + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                }
                finally
                {
                    var.Device.GarvizaCom.Com.close(this);
                }
            }
        }

        /// <summary>
        /// The same list instance is passed to every member in turn.
        /// </summary>
        public override void write(List<byte> bs)
        {
            foreach (TVar var in vars)
            {
                try
                {
                    var.Device.GarvizaCom.Com.open(this);
                    var.Device.GarvizaCom.wakeUp();
                    ((Transmitter)var.Device).configCom();
                    var.write(bs);
                    log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben") + " " + this.GetType().ToString());
                }
                catch (System.Exception ex)
                {
                    log.log(Util.LogLevel.error, "TVarCollection.write(" + KUtil.ListToString(bs) + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                }
                finally
                {
                    var.Device.GarvizaCom.Com.close(this);
                }
            }
        }

        /// <summary>
        /// Parsing happens inside each member, so text that one member ignores may still be written
        /// by another.
        /// </summary>
        public override void write(string s)
        {
            foreach (TVar var in vars)
            {
                try
                {
                    var.Device.GarvizaCom.Com.open(this);
                    var.Device.GarvizaCom.wakeUp();
                    ((Transmitter)var.Device).configCom();
                    var.write(s);
                    log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben") + " " + this.GetType().ToString());
                }
                catch (System.Exception ex)
                {
                    log.log(Util.LogLevel.error, "TVarCollection.write(" + s + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                }
                finally
                {
                    var.Device.GarvizaCom.Com.close(this);
                }
            }
        }

        /// <summary>
        /// Same per-member open, wake, configure, write and close sequence for a 32-bit unsigned
        /// value.
        /// </summary>
        public override void write(uint i)
        {
            foreach (TVar var in vars)
            {
                try
                {
                    var.Device.GarvizaCom.Com.open(this);
                    var.Device.GarvizaCom.wakeUp();
                    ((Transmitter)var.Device).configCom();
                    var.write(i);
                    log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben") + " " + this.GetType().ToString());
                }
                catch (System.Exception ex)
                {
                    log.log(Util.LogLevel.error, "TVarCollection.write(" + i.ToString() + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                }
                finally
                {
                    var.Device.GarvizaCom.Com.close(this);
                }
            }
        }

        /// <summary>
        /// Same per-member sequence for a 16-bit unsigned value.
        /// </summary>
        public override void write(ushort w)
        {
            foreach (TVar var in vars)
            {
                try
                {
                    var.Device.GarvizaCom.Com.open(this);
                    var.Device.GarvizaCom.wakeUp();
                    ((Transmitter)var.Device).configCom();
                    var.write(w);
                    log.log(Util.LogLevel.normal, ((Transmitter)var.Device).SN.ToString() + "-> " + tr.translate("variableWritten", "Variable geschrieben") + " " + this.GetType().ToString());
                }
                catch (System.Exception ex)
                {
                    log.log(Util.LogLevel.error, "TVarCollection.write(" + w.ToString() + "): " + ((Transmitter)var.Device).SN.ToString() + " -> " + ex.GetType()?.ToString() + " : " + ex.Message);
                }
                finally
                {
                    var.Device.GarvizaCom.Com.close(this);
                }
            }
        }

        /// <summary>
        /// Unlike the writes, this neither opens nor wakes the link and does not catch, so the
        /// first failing member stops the loop and its exception reaches the caller, while earlier
        /// members keep their fresh values.
        /// </summary>
        public override void read()
        {
            foreach (TVar var in vars)
            {
                var.read();
            }
        }

        /// <summary>
        /// Conversions report only the first member; with no members they return false, 0, 0 or an
        /// empty string.
        /// </summary>
        public override bool ToBoolean()
        {
            if (vars.Count > 0)
            {
                return vars[0].ToBoolean();
            }
            else
            {
                return false;
            }
        }

        public override byte ToByte()
        {
            if (vars.Count > 0)
            {
                return vars[0].ToByte();
            }
            else
            {
                return 0;
            }
        }

        public override double ToDouble()
        {
            if (vars.Count > 0)
            {
                return vars[0].ToDouble();
            }
            else
            {
                return 0;
            }
        }

        public override string ToString()
        {
            if (vars.Count > 0)
            {
                return vars[0].ToString();
            }
            else
            {
                return "";
            }
        }
    }
}
