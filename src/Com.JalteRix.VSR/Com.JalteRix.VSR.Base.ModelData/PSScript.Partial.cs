/*
 * Adds four runtime properties to PSScript that read and write lock, owner and last-edited state
 * on the script proxy returned by GetMyScriptProxy rather than on fields of the entity. It also
 * adds a ScriptVersion computed from the entity itself. Each accessor fetches the proxy anew on
 * every call, so a value set here is held only by whatever proxy that call returns. When no proxy
 * is found, getters report through Log.ASR.DbgAssertFormat and fall back to a fixed default, while
 * setters report and drop the value.
 */
using System;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Logging;
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// PSScript
    /// </summary>
    public partial class PSScript
    {
        /// <summary>
        /// Gets or sets a value indicating whether RT_Locked
        /// </summary>
        public bool RT_Locked
        {
            // Without a proxy this returns true, so a script that has no proxy reads as locked.
            get
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    return proxy.Locked;
                Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! Assume locked.", this.ToStringD());
                return true;
            }
            set
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    proxy.Locked = value;
                else
                    Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! Can't set Locked to {1}.", this.ToStringD(), value ? "true" : "false");
            }
        }
        /// <summary>
        /// Gets or sets RT_LockOwner
        /// </summary>
        public string RT_LockOwner
        {
            get
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    return proxy.LockOwner;
                Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! No lock owner.", this.ToStringD());
                return "";
            }
            set
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    proxy.LockOwner = value;
                else
                    Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! Can't set LockOwner to {1}.", this.ToStringD(), value);
            }
        }
        /// <summary>
        /// Gets or sets RT_Owner
        /// </summary>
        public string RT_Owner
        {
            get
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    return proxy.Owner;
                Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! No onwer.", this.ToStringD());
                return string.Empty;
            }
            set
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    proxy.Owner = value;
                else
                    Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! Can't set Owner to {1}.", this.ToStringD(), value);
            }
        }
        /// <summary>
        /// Gets or sets RT_LastEdited
        /// </summary>
        public DateTime RT_LastEdited
        {
            get
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    return proxy.LastEdited;
                Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! No RT_LastEdited.", this.ToStringD());
                // DateTime.MinValue stands in for no edit time when there is no proxy; in a date
                // comparison it is earlier than any real value.
                return DateTime.MinValue;
            }
            set
            {
                var proxy = this.GetMyScriptProxy();
                if (proxy != null)
                    proxy.LastEdited = value;
                else
                    Log.ASR.DbgAssertFormat("{0} has no ScriptProxy! Can't set RT_LastEdited to {1}.", this.ToStringD(), value);
            }
        }

        // script/ScriptVersion (formerly scriptProperties/version) poluted with too
        // low-level DB specifics type info.   v5.2   2014-6-9
        /// <summary>
        /// File string for ScriptVersion maintanance.  (e.g. RealScript version keeping)
        /// Usually also the file string of MyRealScript
        /// </summary>
        public override string ScriptVersion
        {
            // Derived on every read by ModelHelper.GetScriptVersionFileString applied to this
            // script; nothing is stored.
            get { return ModelHelper.GetScriptVersionFileString(this); }
            // The setter ignores the value and only reports, so any assignment to ScriptVersion,
            // including one made through a base-typed reference, has no effect.
            set { Log.ASR.DbgAssertFormat("{0} has no ScriptVersion setter! Can't set ScriptVersion to {1}.", this.ToStringD(), value); }
        }
    }
}
