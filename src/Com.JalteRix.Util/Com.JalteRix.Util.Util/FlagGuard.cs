using System;



namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Sets the flag for the guarded section and clears it on leaving, whatever value it had before
    /// entry.
    /// </summary>
    public class FlagGuard : SectionGuard {
        private GuardedFlag _flag;

        public FlagGuard(GuardedFlag flag) {
            _flag = flag;
            _flag.Flag = true;
        }

        protected override void LeaveNotify(TimeSpan span) {
            _flag.Flag = false;
        }
    }

    /// <summary>
    /// A flag (boolean) that can be guarded by FlagGuard.
    /// </summary>
    public class GuardedFlag {
        public Boolean Flag;

        public GuardedFlag(Boolean flag = false) {
            Flag = flag;
        }
    }
}
