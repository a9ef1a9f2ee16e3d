/*
 * Measures time since construction: the Stopwatch starts in the constructor and Elapsed reads it
 * live.
 */
using System;
using System.Diagnostics;

namespace Com.JalteRix.Util.Util {
    public class ASRuntime {
        private Stopwatch _starttime;

        public ASRuntime() {
            _starttime = new Stopwatch();
            _starttime.Start();
        }

        public TimeSpan Elapsed {
            get { return _starttime.Elapsed; }
        }
    }
}
