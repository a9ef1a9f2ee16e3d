using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// The users that hold a seat of a licence: a user takes a seat on the first check, while seats are left and the
    /// licence admits the user; further checks of the same user take no more seats.
    /// </summary>
    public class UserRegistry : IRegistry<string>
    {
        private readonly object _lock = new object();
        private readonly List<string> _users = new List<string>();
        private readonly Func<int> _maximum;
        private readonly Func<string, bool> _admit;

        /// <param name="maximum">the number of seats of the current licence</param>
        /// <param name="admit">the licence's check of a user about to take a seat</param>
        public UserRegistry(Func<int> maximum, Func<string, bool> admit)
        {
            _maximum = maximum;
            _admit = admit;
        }

        public bool CheckRegistry(string element)
        {
            lock (_lock)
            {
                // Known users are matched case-insensitively before any limit is checked. So
                // "Alice" and "ALICE" share one seat, and a seated user stays admitted even after
                // the maximum drops below the count.
                if (_users.Contains(element, StringComparer.OrdinalIgnoreCase))
                    return true;
                // The admit check runs only for users not yet seated, and it runs inside the lock.
                // A rejected user takes no seat.
                if (_users.Count >= _maximum() || !_admit(element))
                    return false;
                _users.Add(element);
                return true;
            }
        }

        public int GetRegisteredCount()
        {
            lock (_lock) { return _users.Count; }
        }

        public int GetMaximumCount()
        {
            return _maximum();
        }

        public List<string> Items
        {
            // Returns a copy taken under the lock, so callers can enumerate it while other threads
            // add users.
            get { lock (_lock) { return _users.ToList(); } }
        }
    }
}
