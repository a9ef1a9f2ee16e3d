/*
 * Guard that disposes a held IDisposable when its using block ends, through SectionGuard's call to
 * LeaveNotify.
 */
using System;

namespace Com.JalteRix.Util.Util {
    public abstract class DispHolder<T> : SectionGuard where T : class , IDisposable {
        private T _t;

        protected DispHolder(T t) {
            _t = t;
        }

        protected T Value { get { return _t; } }

        protected override void LeaveNotify(TimeSpan duration) {
            if (_t != null) {
                _t.Dispose();
                // Clearing the field makes any repeated call a no-op.
                _t = default(T);
            }
        }
    }
}
