/*
 * Sorts PowerShell output objects into buckets keyed by the computer name each object reports, so
 * remote output can be read per target. The name comes from a PSComputerName property, from a
 * remoting error record's origin, or from a leading bracketed tag in a message. Objects with no
 * name go to a separate local bucket. The factories choose the mode: local keeps everything in one
 * bucket, single puts every named object under the first name seen, and multi keeps one bucket per
 * name. Buckets are created on demand, including when output is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost
{
    internal class PSOutputCollector
    {
#pragma warning disable S1450 // Private fields only used as local variables in methods should become local variables
        private IDictionary<string, PSObjects> _Outs;
#pragma warning restore S1450 // Private fields only used as local variables in methods should become local variables

        /// <summary>
        /// The PSComputerName property wins when present; a present property with a null value
        /// gives "". Without the property, the wrapped object is tried as a remoting ErrorRecord,
        /// and anything else gives "".
        /// </summary>
        public static string GetPSComputerName(PSObject obj)
        {
            if (obj == null) return "";
            string target = "";
            var pocn = obj.Properties["PSComputerName"];
            if (pocn == null)
            {
                if (obj.ImmediateBaseObject != null) { target = GetPSComputerName(obj.ImmediateBaseObject as ErrorRecord); }
                else if (obj.BaseObject != null) { target = GetPSComputerName(obj.BaseObject as ErrorRecord); }
            }
            else if (pocn.Value != null)
                target = pocn.Value.ToString();
            return target;
        }

        public static string GetPSComputerName(ErrorRecord er)
        {
            if (er == null) return ""; //pipelinestopped missing
            RemotingErrorRecord rer = er as RemotingErrorRecord;
            if (rer != null) // grab target
            {
                OriginInfo orig = rer.OriginInfo;
                if (orig != null && orig.PSComputerName != null) { return orig.PSComputerName; }
            }
            return "";
        }

        /// <summary>
        /// Reads a leading bracketed tag: "[S1] text" gives "S1", "[] text" gives "", and text that
        /// does not start with "[" or has no "]" gives "".
        /// </summary>
        public static string GetPSComputerName(string message)
        {
            if (string.IsNullOrEmpty(message)) return "";
            if (!message.StartsWith("[", StringComparison.Ordinal)) return "";
            var close = message.IndexOf(']');
            if (close > 0) return message.Substring(1, close - 1); // [S1] blub...
            return "";
        }

        /// <summary>
        /// In single mode this holds the first target name seen, and all later named objects go to
        /// its bucket whatever name they report.
        /// </summary>
        private string _singletarget = "";// for Scriptblock only one target in pipelines........
        private PSObjects _Local = new PSObjects();

        public PSOutputCollector() { _Outs = new Dictionary<string, PSObjects>(); }

        static public PSOutputCollector CreateLocalOutput(IEnumerable<PSObject> items) { return new PSOutputCollector(items, true); }
        static public PSOutputCollector CreateSingleOutput(IEnumerable<PSObject> items) { return new PSOutputCollector(items, false, true); }
        static public PSOutputCollector CreateMultiOutput(IEnumerable<PSObject> items) { return new PSOutputCollector(items, false, false); }

        private PSOutputCollector(IEnumerable<PSObject> items, bool isLocal = false, bool isSingle = false)
            : this()
        {
            if (isLocal) { _Local.Add(items); return; }
            AddPSObject(items, isSingle);
        }

        private void AddPSObject(IEnumerable<PSObject> items, bool isSingle = false)
        {
            foreach (var item in items)
            {
                if (item != null) { AddPSObject(item, isSingle); }
            }
        }
        /// <summary>
        /// In single mode, objects reporting "A" then "B" both land in bucket "A", and "A" is
        /// returned both times. In multi mode they land in "A" and "B".
        /// </summary>
        private string AddPSObject(PSObject item, bool isSingle = false)
        {
            if (item == null) return "";
            string target = GetPSComputerName(item);
            if (string.IsNullOrWhiteSpace(target)) { _Local.Add(item); }
            else if (!isSingle)
            {
                _GrantTarget(target).Add(item);
            }
            else
            {
                if (string.IsNullOrEmpty(_singletarget))
                    _singletarget = target;
                _GrantTarget(_singletarget).Add(item);
                return _singletarget;
            }
            return target;
        }

        public ICollection<string> GetTargets() { return _Outs.Keys; }
        /// <summary>
        /// A null or blank target returns the local bucket. Any other name creates an empty bucket
        /// if missing, so it then appears in GetTargets.
        /// </summary>
        public IEnumerable<PSObject> GetTargetOutput(string target = null)
        {
            if (string.IsNullOrWhiteSpace(target)) return _Local.GetPSObjects();
            return _GrantTarget(target).GetPSObjects();//calleds always wants result
        }

        private PSObjects _GrantTarget(string target)
        {
            PSObjects ps;
            if (!_Outs.TryGetValue(target, out ps)) { ps = _AddTarget(target); }
            return ps;
        }
        private PSObjects _AddTarget(string target)
        {
            var ps = new PSObjects();
            _Outs.Add(target, ps);
            return ps;
        }

        /// <summary>
        /// Null items are skipped; GetPSObjects returns the live list, so later additions show up
        /// in an enumeration taken earlier.
        /// </summary>
        class PSObjects
        {
            List<PSObject> _Objects = new List<PSObject>();

            public void Add(PSObject item) { if (item != null) _Objects.Add(item); }
            public void Add(IEnumerable<PSObject> items)
            {
                foreach (var item in items)
                {
                    if (item != null) _Objects.Add(item);
                }
            }

            public IEnumerable<PSObject> GetPSObjects()
            {
                return _Objects;
            }
        }
    }
}
