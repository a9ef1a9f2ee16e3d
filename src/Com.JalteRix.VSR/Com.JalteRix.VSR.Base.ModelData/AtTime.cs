/*
 * Holds an hour and minute pair, builds lists of pairs from two parallel sequences, compares pairs
 * by value and formats them as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class AtTime
    {
        public AtTime(int hour, int minute)
        {
            AtHour = hour;
            AtMinute = minute;
        }

        public int AtHour { get; private set; }
        public int AtMinute { get; private set; }

        /// <summary>
        /// Pairs entries by index and counts only atHours: a missing minute becomes 0 and extra
        /// minutes are dropped, so hours {8, 17} with minutes {30} give 8:30 and 17:0.
        /// </summary>
        public static IEnumerable<AtTime> AtTimes(IEnumerable<int> atHours, IEnumerable<int> atMinutes)
        {
            List<AtTime> result = new List<AtTime>();
            int lenHours = atHours.Count();

            for (int i = 0; i < lenHours; i++)
            {
                int h = atHours.ElementAtOrDefault(i);
                int m = atMinutes.ElementAtOrDefault(i);
                result.Add(new AtTime(h, m));
            }

            return result;
        }

        public bool Equals(AtTime other)
        {
            if (other == null)
            {
                return false;
            }
            return (AtHour == other.AtHour && AtMinute == other.AtMinute);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", AtHour, AtMinute);
        }
    }
}
