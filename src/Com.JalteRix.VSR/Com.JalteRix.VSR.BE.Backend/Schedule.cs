using System;
using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.VSR.BE.Backend
{
    /// <summary>
    /// Implement a set of functions which help to evaluate the `schedule`
    ///  attributes found in the model for tasks and jobs. An instance of
    ///  the Schedule wraps the result of a decoding opperation.
    ///  
    /// Functionality
    ///  
    ///  A schedule specification allows to specify points in time for activating
    ///   a task execution or for starting a job. In most cases it specifies a day
    ///   and a minut in each day.
    /// 
    /// Usage:
    /// Since each schedule needs to be decoded for NextSchedule the next schedule
    ///   should be calculated and cached and re-evaluated with DateTime.Now if the
    ///   time in the schedule has passed and when the schedule itself changes.
    /// </summary>
    public class Schedule
    {
        private DecodedSchedule _schedule;

        /// <summary>
        /// Separates the parts of a schedule string, while LIST_SEPARATOR separates values within a
        /// part.
        /// </summary>
        private const char STRG_SEPARATOR = ';';           
        private const char LIST_SEPARATOR = ',';
        private const String MODE_M = "M";
        private const String MODE_X = "X";
        public const String PART_TIMES = "Hours;Minutes";
        public const String PART_HOURS = "Hours";
        public const String PART_MINUTES = "Minutes";
        public const String PART_WDAYS = "Weekdays";
        public const String PART_MWEEKS = "Monthweeks";
        public const String PART_YMONTHS = "Months";
        public const String PART_MDAYS = "MonthDays";
        public const String PART_EXCEPT = "ExceptHours";

        private const String _defaultPart = "";

        public Schedule(String encodedSchedule)
        {
            // Null is normalised to an empty string so Decode and Split never receive null.
            if ( String.IsNullOrEmpty(encodedSchedule) )
            {
                encodedSchedule = String.Empty;
            }

            this._schedule = Decode(encodedSchedule);
        }

        /// <summary>
        /// If the schedule was parsed without an error what means that The schedule
        ///  string defines a valid schedule which can be calculated.
        ///  Of course the calculated schedule can be in the past so this
        ///  result does not mean the schedule actuall is active 
        ///  (neither will the method NextSchedule produce a result.
        /// </summary>
        public Boolean Active
        {
            get { return _schedule.Active; }
        }

        /// <summary>
        ///  If the result of decoding was an error in the syntax of the schedule string
        ///  the error will be defined witch more detail as additional info on this
        ///  error.
        /// </summary>
        public String DbgParseError
        {
            // Formatted from the stored error fields whether or not decoding failed.
            get { return $"'{this._schedule.SchedString}': Failed in part {_schedule.SchedErrorPart} - {_schedule.SchedError}"; }
        }

        public ScheduleMode Mode
        {
            get { return this._schedule.SchedMode; }
        }

        /// <summary>
        /// Calculates the next schedule starting with the given `now` DateTime.
        /// The result is allways > now.
        /// 
        /// Requirements for calculation are:
        ///  - A shedule wich can be decoded without an error (Schedule.Active == true) and
        ///  - A now which resolves to a time in the (near) future and
        ///  - A schedule for these times.
        ///  
        /// So the result is DateTime.MinValue if the model did not contain a schedule string or
        ///  - the schedule string could not be decoded without an error or
        ///  - the schedule can not produce a result for now.
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public DateTime NextSchedule(DateTime now)
        {
            // Deactivation persists: after one call finds no candidate, later calls return
            // MinValue without searching until a new Schedule is built.
            if(!this.Active){
                return DateTime.MinValue;
            }
            
            var candidates = this._GetCandidates(now);
            if ( candidates.Count == 0 )
            {
                this._schedule.Active = false;
                Log.ASR.WarnFormat("No schedule candidates found for schedule {0}", this._schedule.SchedString);
                return DateTime.MinValue;
            }
            else if (candidates.Count > 30)
            {
                // Only a warning; every candidate is still sorted and the earliest returned.
                Log.ASR.WarnFormat("{0} schedule candidates produced for schedule {1}", candidates.Count, this._schedule.SchedString);
            }
            // Candidates come from every list combination in no set order. Sorting makes the first
            // one the earliest.
            candidates.Sort();
            return candidates.FirstOrDefault();
        }

        /// <summary>
        /// Monday to Sunday in _MyDayOfWeek numbering.
        /// </summary>
        private static int[] _ALLDAYS() { return new int[] { 1, 2, 3, 4, 5, 6, 7 }; }

        /// <summary>
        /// The mode decides the search. In daily mode allYMonths searches once with month 0 (any
        /// month), otherwise once per listed month.
        /// </summary>
        private List<DateTime> _GetCandidates(DateTime now)
        {
            var result = new List<DateTime>();

            if(this._schedule.SchedMode == ScheduleMode.schedMODE_MINUTES)
            {
                var cand = this._GetCandidateInMinutes(now);
                if(cand != null)
                {
                    result.Add(cand.Value);
                }
            }
            else if(this._schedule.SchedMode == ScheduleMode.schedMODE_XMONTH)
            {
                this._AddCandidatesInXMonth(result, now);
            }
            else if(this._schedule.allYMonths){
                this._AddCandidatesInMonth(result, now, 0);
            }
            else
            {
                foreach(int month in this._schedule.YMonths)
                {
                    this._AddCandidatesInMonth(result, now, month);
                }
            }

            return result;
        }

        private void _AddCandidatesInMonth(List<DateTime> cands, DateTime now, int month)
        {
            var atTimes = AtTime.AtTimes(this._schedule.AtHours, this._schedule.AtMinutes);

            if(this._schedule.IsOnceMode){
                foreach(AtTime attime in atTimes){
                    // A null for this year means the occurrence is before now, so the same month
                    // is searched one year later.
                    var cand = this._GetONCECandidate(now, month, now.Year, attime) ?? this._GetONCECandidate(now, month, now.Year + 1, attime);
                    if(cand != null){
                        cands.Add(cand.Value);
                    }
                }
                
            }
            else{
                // Non-ONCE daily mode tries every combination of week of month, weekday and time.
                // A part set to all contributes the single 0.
                foreach (int mweek in this._schedule.MWeeks)
                {
                    foreach (Int32 wday in this._schedule.WDays)
                    {
                        foreach(AtTime attime in atTimes)
                        {
                            DateTime? cand = this._GetNextTime(now, month, mweek, wday, attime);
                            if (cand != null)
                            {
                                cands.Add(cand.Value);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Minutes mode steps from now in multiples of NMinutes and returns the first step whose
        /// hour lies outside the except window. It returns null when all 1500 steps are excepted,
        /// and NextSchedule then deactivates the schedule.
        /// </summary>
        private DateTime? _GetCandidateInMinutes(DateTime now)
        {
            int EXCEPT_DURATION = this._schedule.NExceptHours;
            Log.ASR.DbgAssertFormat(0 <= EXCEPT_DURATION && !(EXCEPT_DURATION > 23), "except duration out-of-range: {0}", EXCEPT_DURATION);

            // if not -> dont care    

            var result = now.AddMinutes(this._schedule.NMinutes);
            // Duration 0 disables the except window. The decoder then also leaves NExceptHour at
            // 0.
            if(EXCEPT_DURATION == 0)
            {
                return result;
            }
            // else -> check the time added for result in except-range and if it fails skip
            // do a maximum of 1500 iterations of NextSchedule for the case of 1 minute and
            // a 25 hour block, which is a bit strange but possible. And still in one of 12 months...
            int max = 1500;
            // 1500 steps cover a 23-hour window stepped one minute at a time, which takes at most
            // 1380 steps to leave. A step that is a multiple of 1440 keeps landing on the same
            // hour, so an excepted first step runs the whole loop and yields null.
            for(int i = 0; i < max; i++)
            {
                // check if now within exception
                if( !_isExcepted(result, this._schedule.NExceptHour, this._schedule.NExceptHour + EXCEPT_DURATION))
                {
                    return result; // is not -> return
                }
                // else -> 
                result = result.AddMinutes(this._schedule.NMinutes);
            }
            Log.ASR.WarnFormat("Stop on GetNextTime after {0} iterations before {1} with schedule: {2}", max, result.ToShortDateString(), this._schedule.SchedString);
            return null;
        }

        /// <summary>
        /// Tests whether cand's hour lies in the half-open window [fromHour, toHour). toHour may
        /// exceed 24 because the caller passes start hour plus duration. Equal bounds mean no
        /// window.
        /// </summary>
        private static Boolean _isExcepted(DateTime cand, int fromHour, int toHour)
        {
            if(fromHour == toHour){
                return false;
            }
            // prevent overflow
            if( toHour <= 24)
            {
                // A window ending on or before midnight, e.g. 8 to 12, excepts hours 8 through 11.
                return cand.Hour >= fromHour && cand.Hour < toHour;
            }
            else // to pass 0 (modulo 24)
            {
                // The window wraps past midnight: start 22 with duration 4 gives toHour 26, so
                // hours 22, 23, 0 and 1 are excepted.
                return cand.Hour >= fromHour || cand.Hour < (toHour-24);
            }
        }

        private void _AddCandidatesInXMonth(List<DateTime> cands, DateTime now)
        {
            foreach (Int32 mday in this._schedule.MDays)
            {
                foreach (AtTime attime in AtTime.AtTimes(this._schedule.AtHours, this._schedule.AtMinutes))
                {
                    DateTime? cand = this._GetNextXTime(now, mday, attime);
                    if (cand != null)
                    {
                        cands.Add(cand.Value);
                    }
                }
            }
        }

        /// <summary>
        /// X mode first tries mday in start's own month at the given time, accepting a result equal
        /// to start. Otherwise it searches forward from the following month.
        /// </summary>
        private DateTime? _GetNextXTime(DateTime start, Int32 mday, AtTime time)
        {
            Log.ASR.DbgAssertFormat(-30 <= mday && 31 >= mday, "day of the month out-of-range: {0}", mday);

            DateTime next = new DateTime(start.Year, start.Month, start.Day, time.AtHour, time.AtMinute, 0);

            DateTime? cand = _MakeCandidate(next, mday);
            if (cand != null && cand >= start)
            {
                return cand.Value;
            }

            // if not next month
            next = next.AddMonths(1);
            // AddMonths clamps the day for shorter months, which does not matter here because
            // _MakeCandidate reads only year, month and time.
            return _GetNextMDay(next, mday);
        }

        /// <summary>
        /// Maps a signed month day to a date in next's month, keeping next's time of day. A
        /// positive mday is the day itself, while zero or a negative value counts back from the
        /// end: in a 30-day month 0 gives day 30 and -2 gives day 28. Returns null when the month
        /// is too short, e.g. mday 31 or -30 in a 30-day month.
        /// </summary>
        private static DateTime? _MakeCandidate(DateTime next, int mday)
        {
            int daysOFthisMonth = DateTime.DaysInMonth(next.Year, next.Month);
            if (mday > daysOFthisMonth || mday <= -daysOFthisMonth)
            {
                return null;
            }

            int d = mday > 0 ? mday : daysOFthisMonth + mday;
            return new DateTime(next.Year, next.Month, d, next.Hour, next.Minute, next.Second);
        }

        /// <summary>
        /// determine the next result on the next months (including start)
        /// normal mday is result = mday. Negative mday is result = daysOfMonth - mday
        /// </summary>
        /// <param name="next"></param>
        /// <param name="mday"></param>
        /// <returns></returns>
        private static DateTime? _GetNextMDay(DateTime next, Int32 mday)
        {
            Log.ASR.DbgAssertFormat(-30 <= mday && 31 >= mday, "day of the month out-of-range: {0}", mday);
            // Twelve consecutive months always include a 31-day month, so mday 31 is found within
            // this loop.
            for (int i = 0; i < 12; i++)
            {
                DateTime? cand = _MakeCandidate(next, mday);
                if (cand != null)
                {
                    return cand.Value;
                }
                
                // else -> make next month
                next = next.AddMonths(1);
            }
            return null;
        }

        #region ONCE
        /// <summary>
        /// ONCE mode finds the first (n = 1) or last (n = -1) matching weekday of candMonth in the
        /// given year at the given time. It takes the earliest result across weekdays for first and
        /// the latest for last. Returns null when that moment is before now. With month 0 (now's
        /// month) it then tries the following month once.
        /// </summary>
        private DateTime? _GetONCECandidate(DateTime now, int month, int year, AtTime time)
        {
            var cands = new List<DateTime>();

            int candMonth = month == 0 ?  now.Month : month;
            int n = this._schedule.isONCEFirst() ? 1 : -1;

            // The search starts at midnight on the 1st of candMonth, independent of now. Now is
            // only compared against the chosen result.
            DateTime onceMonth = new DateTime(year, candMonth, 1);

            // All weekdays are expanded to 1..7 instead of the single 0. With 0 the last-week
            // search would stop at the first of the last seven days, while the latest of the seven
            // per-weekday results is the month's final day.
            int[] days = this._schedule.allWDays ? _ALLDAYS() : this._schedule.WDays.ToArray();
            foreach(var wday in days)
            {
                var cand = this._GetNextTime(onceMonth, candMonth, n, wday, time);
                Log.ASR.DbgAssertFormat(cand != null, "Always expect a ONCE candidate for n={0}", n);
                if(cand != null){
                    cands.Add(cand.Value);
                }
            }

            DateTime? result = null;
            if(this._schedule.isONCEFirst()){
                result = this._GetONCEFirst(cands, now);
            }
            else if(this._schedule.isONCELast()){
                result = this._GetONCELast(cands, now);
            }

            if(result != null){
                return result.Value;
            }
            else if(month == 0)
            {
                int nextMonth = _GetNextMonth(candMonth);
                // Month 12 wraps to 1, so the year advances. The recursive call passes a nonzero
                // month and therefore recurses no further.
                result = this._GetONCECandidate(now, nextMonth, nextMonth > candMonth ? year : year +1, time);
            }

            Log.ASR.DbgAssertFormat(result != null, "Always expect a ONCE candidate for {0}", n);
            return result;
        }

        /// <summary>
        /// On an empty list FirstOrDefault yields DateTime.MinValue. The result is then null unless
        /// now is DateTime.MinValue itself.
        /// </summary>
        private DateTime? _GetONCEFirst(List<DateTime> cands, DateTime now)
        {
            cands.Sort();
            var first = cands.FirstOrDefault();
            if(now > first){
                return null;
            }
            return first;
        }

        private DateTime? _GetONCELast(List<DateTime> cands, DateTime now)
        {
            cands.Sort();
            var last = cands.LastOrDefault();
            if(now > last){
                return null;
            }
            return last;
        }
        #endregion

        /// <summary>
        /// Calculates the next time after `start` on which both the specified
        /// weekday(s) and the specified nth (and month) are true.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="month"></param>
        /// <param name="n"></param>
        /// <param name="wday"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private DateTime? _GetNextTime(DateTime start, Int32 month, Int32 n, Int32 wday, AtTime time)
        {
            Log.ASR.DbgAssertFormat(0 <= wday && 7 >= wday, "weekday out-of-range: {0}", wday);
            Log.ASR.DbgAssertFormat(-1 <= n && 4 >= n, "n'th out-of-range: {0}", n);
            Log.ASR.DbgAssertFormat(0 <= month && 12 >= month, "month out-of-range: {0}", month);

            // The first candidate is start's own day at the requested time. It must lie strictly
            // after start, so a time already passed today falls through to the searches below.
            var sho = new DateTime(start.Year, start.Month, start.Day, time.AtHour, time.AtMinute, 0);

            if (_CheckCandidate(sho, month, n, wday) && sho > start)
            {
                return sho; // first try with wday
            }
            else if(month > 0)
            {
                // on next month -> check that first
                DateTime nextMonth = new DateTime(start.Year, month, 1, time.AtHour, time.AtMinute, 0);
                // If start lies before the target month, the walk begins on that month's 1st. If
                // start is already past it this year, sho stays put and the month check below
                // moves it to the next year.
                if(nextMonth > sho){
                    sho = nextMonth; // because of first try with wday which might result in a day not in month
                }
                int max = 50;
                for(int i = 0; i< max; i++)
                {
                    // take next found wday sho
                    if(sho > start && _CheckCandidate(sho, month, n, wday))
                    {
                        return sho;
                    }

                    // check next nth + wday
                    int year = sho.Year+1;
                    // Each step moves to the next matching weekday, or to the next day for 0. year
                    // was taken before the step, so leaving the target month restarts on its 1st
                    // in the year after sho's.
                    sho = _GetWDayAfter(sho, wday);
                    if(sho.Month != month){
                        sho = new DateTime(year, month, 1, time.AtHour, time.AtMinute, 0); // like today next year
                    }
                }
                Log.ASR.DbgAssertFormat("Stop on GetNextTime after {0} iterations before {1} with schedule: {2}", max, sho.ToShortDateString(), this._schedule.SchedString);
            }
            else if (n != 0)
            {
                // if (only nth)
                int max = 100;
                // Month is 0 here, so only weekday and week of month must match. 100 steps are 100
                // weeks for a specific weekday, or 100 days when wday is 0.
                for(int i = 0; i< max; i++)
                {
                    sho = _GetWDayAfter(sho, wday);
                    if (_CheckCandidate(sho, month, n ,wday)){
                        return sho;
                    }
                }
                Log.ASR.DbgAssertFormat("Stop on GetNextTime after {0} iterations on {1} with schedule: {2}", max, sho.ToShortDateString(), this._schedule.SchedString);
            }
            else
            {
                // if not (both or only nth in this month of whatAt (mday))
                return _GetWDayAfter(sho, wday);
            }

            return null;
        }

        private static Boolean _CheckCandidate(DateTime cand, Int32 month, Int32 n, Int32 wday)
        {
            Int32 doW = _MyDayOfWeek(cand); //Convert day of Week to my 
            // wday 0 accepts every weekday.
            if(wday != 0 && wday != doW)
            {
                return false;
            }
            // across monthweek (across years?)
            if(!_IsNth(cand, month, n))
            {
                return false;
            }
            return true;
        }

        private static Int32 _GetNextMonth(Int32 month)
        {
            if (month >= 12)
            {
                return 1;
            }
            return month + 1;
        }

        private static DateTime _GetWDayBefore(DateTime now, Int32 wday)
        {
            Log.ASR.DbgAssertFormat(0 <= wday && 7 >= wday, "weekday out-of-range: {0}", wday);

            if (wday == 0)  // Every day
            {
                return now.AddDays(-1);
            }

            Int32 corr = wday - _MyDayOfWeek(now);
            if (corr >= 0)
            {
                corr -= 7;      // goes before
            }

            return now.Subtract(TimeSpan.FromDays(-corr));
        }

        private static DateTime _GetWDayAfter(DateTime now, Int32 wday)
        {
            Log.ASR.DbgAssertFormat(0 <= wday && 7 >= wday, "weekday out-of-range: {0}", wday);

            if (wday == 0)  // Every day
            {
                return now.AddDays(1);
            }

            // Returns the next occurrence strictly after now with the same time of day. From a
            // Wednesday (3) to Monday (1), corr is -2 + 7 = 5 days; the same weekday gives 7 days.
            Int32 corr = wday - _MyDayOfWeek(now);
            if (corr <= 0)
            {
                corr += 7;      // goes after
            }

            return now.AddDays(corr);
        }

        private static Int32 _MyDayOfWeek(DateTime day)
        {
            // DayOfWeek numbers Sunday as 0. This maps Monday..Sunday to 1..7, the numbering the
            // weekday part is compared against.
            Int32 my = (Int32)day.DayOfWeek;
            if (my == 0)
            {
                return 7;  // Sunday is last day of week (7) not first (0)
            }
            return my;
        }

        private static Boolean _IsNth(DateTime date, Int32 month, Int32 n)
        {
            Log.ASR.DbgAssertFormat(-1 <= n && 4 >= n, "n'th out-of-range: {0}", n);
            Log.ASR.DbgAssertFormat(0 <= month && 12 >= month, "month out-of-range: {0}", month);
                        
            if (month != 0 && date.Month != month){
                return false;
            }
            return _IsNth(date, n);
        }

        private static bool _IsNth(DateTime date, int n)
        {
            Log.ASR.DbgAssertFormat(-1 <= n && 4 >= n, "n'th out-of-range: {0}", n);
            Boolean result = false;
            if (n == 0)
            {
                return true;  // Every day of every week
            }
            else if (n > 0)
            {
                var day = date.Day;
                // Week of month by day number: days 1–7 are week 1 and 8–14 week 2, so day 15
                // gives 1 + 14 / 7 = 3. Days 29–31 form week 5, which no n from 1 to 4 matches.
                if (1 + (day - 1) / 7 == n)
                {
                    result = true;
                }
            }
            else if (n == -1) // last (7 day after is next month)
            {
                // A day counts as last when the date one week later falls in another month, so all
                // of the month's last seven days qualify. In a 30-day month these are days 24–30.
                var checkMonth = date.AddDays(7);
                if (date.Month != checkMonth.Month)
                {
                    result = true;
                }
            }
            return result;
        }

        #region Default
        /// <summary>
        /// This is the definition of default for each attribute used in the Schedule.
        ///  The schedule string does not allow to specify each daily schedule with 
        ///  Each element and there is no possibility to model the omission of any
        ///  element.
        ///  Each new attribute added to the schedule can overlap with existing attribute, but
        ///  to easily distinguish new from default behaviour each such new attribute will
        ///  have an omitted part by default.
        /// </summary>
        private static int[] _ALL()
        {
            // {0} is the all marker for list parts. Weekday, week-of-month and month checks treat
            // 0 as a wildcard.
            int[] result = new int[] { 0 };
            return result;
        }

        private static int[] _defaultList()
        {
            return _ALL(); // so that _Next works for all
        }

        #region ONCE
        private static int[] _ONCEFIRST()
        {
            // 6 is the week-of-month value the decoder maps to first-occurrence ONCE mode.
            return new Int32[] { 6 };
        }

        private static int[] _ONCELAST()
        {
            // 5 is the week-of-month value the decoder maps to last-occurrence ONCE mode.
            return new Int32[] { 5 };
        }
        #endregion
        #endregion
        #region Decoding String
        /// <summary>
        /// reads the string and produce the first error or
        /// produce Decoded Schedule.
        /// </summary>
        /// <param name="schedule"> As found in the model: string $8/x$ | "Mx" with x as decode below </param>
        /// <returns></returns>
        public static DecodedSchedule Decode(String schedule)
        {
            var result = new DecodedSchedule();
            result.SchedString = schedule;            
            
            result.SchedMode = _decodeMode(schedule);

            if (result.SchedMode == ScheduleMode.schedMODE_MINUTES)
            {
                _decodeMinutesMode(schedule, result);
            }
            else if (result.SchedMode == ScheduleMode.schedMODE_XMONTH)
            {
                _decodeXMonthMode(schedule, result);
            }
            else
            {
                _decodeDailyMode(schedule, result);
            }

            return result;
        }

        /// <summary>
        /// Mode letters are matched case-insensitively at the start, so "m;15" is minutes mode.
        /// Anything else, including an empty string, is daily.
        /// </summary>
        private static ScheduleMode _decodeMode(String schedule)
        {            
            if (String.IsNullOrEmpty(schedule))
            {
                return ScheduleMode.schedMODE_DAILY;
            }

            if (schedule.StartsWith(MODE_M, StringComparison.OrdinalIgnoreCase))
            {
                return ScheduleMode.schedMODE_MINUTES;
            }

            if (schedule.StartsWith(MODE_X, StringComparison.OrdinalIgnoreCase))
            {
                return ScheduleMode.schedMODE_XMONTH;
            } 

            return ScheduleMode.schedMODE_DAILY;
        }

        private static Boolean _decodeMinutesMode(String schedule, DecodedSchedule sched)
        {
            // part names the element being decoded, so the catch can report in SchedErrorPart
            // where decoding failed.
            String part = "";
            try
            {
                // Element 0 holds the mode letter and is not read. The layout is
                // M;minutes;exceptDuration;exceptStartHour.
                var sched_elems = schedule.Split(Schedule.STRG_SEPARATOR);
                part = Schedule.PART_MINUTES;
                if (sched_elems.Length > 1)
                {
                    sched.NMinutes = Schedule._decodeNumber(sched_elems[1], 1, 9999, Schedule.PART_MINUTES, schedule);
                }
                else
                {
                    throw new Exception("MINUTES value required");
                }

                part = Schedule.PART_EXCEPT;

                if (sched_elems.Length > 2)
                {
                    sched.NExceptHours = Schedule._decodeNumber(sched_elems[2], 0, 23, Schedule.PART_EXCEPT, schedule);
                }
                else
                {
                    sched.NExceptHours = 0;
                }

                // The except start hour is read only with a nonzero duration, otherwise it stays
                // 0.
                if (sched.NExceptHours > 0 && sched_elems.Length > 3)
                {
                    sched.NExceptHour = Schedule._decodeNumber(sched_elems[3], 0, 23, Schedule.PART_EXCEPT, schedule);
                }
                else
                {
                    sched.NExceptHour = 0;
                }

                sched.Active = true;
            }
            catch (Exception e)
            {
                sched.SchedError = ILog.GetInnerExceptionsString(e, "", "", false, false);
                sched.SchedErrorPart = part;
                Log.ASR.ErrorFormat(e, "Error decoding '{0}' ('M;MINUTES')", schedule);
                sched.Active = false;
            }

            return sched.Active;
        }

        private static Boolean _decodeXMonthMode(String schedule, DecodedSchedule sched)
        {
            String part = "";
            try
            {
                var sched_elems = schedule.Split(Schedule.STRG_SEPARATOR);

                part = Schedule.PART_HOURS;
                if (sched_elems.Length > 1)
                {
                    sched.AtHours = Schedule._decodeNumbers(sched_elems[1], 0, 23, Schedule.PART_HOURS);
                }
                else
                {
                    sched.AtHours = _defaultList();
                }

                part = Schedule.PART_MINUTES;
                if (sched_elems.Length > 2)
                {
                    sched.AtMinutes = Schedule._decodeNumbers(sched_elems[2], 0, 59, Schedule.PART_MINUTES);
                }
                else
                {
                    sched.AtMinutes = _defaultList();
                }

                part = Schedule.PART_MDAYS;
                if (sched_elems.Length > 3)
                {
                    // Month days range -31..31. 0 and negative values count back from the month
                    // end.
                    sched.MDays = Schedule._decodeMDays(sched_elems[3]);
                }
                else
                {
                    throw new Exception("MDAYS value required");
                }
                sched.Active = true;
            }
            catch (Exception e)
            {
                sched.SchedError = ILog.GetInnerExceptionsString(e, "", "", false, false);
                sched.SchedErrorPart = part;
                Log.ASR.ErrorFormat(e, "Error decoding '{0}' ('X;hours;minutes;monthdays')", schedule);
                sched.Active = false;
            }

            return sched.Active;
        }

        private static Boolean _decodeDailyMode(String schedule, DecodedSchedule sched)
        {
            String part = "";
            try
            {
                // The daily layout is hours;minutes;weekdays;monthweeks;months with no mode
                // letter. Any missing trailing part takes its all default.
                var sched_elems = schedule.Split(Schedule.STRG_SEPARATOR);

                part = Schedule.PART_HOURS;
                if (sched_elems.Length > 0)
                {
                    sched.AtHours = Schedule._decodeNumbers(sched_elems[0], 0, 23, Schedule.PART_HOURS);
                }
                else
                {
                    sched.AtHours = _defaultList();
                }

                part = Schedule.PART_MINUTES;
                if (sched_elems.Length > 1)
                {
                    sched.AtMinutes = Schedule._decodeNumbers(sched_elems[1], 0, 59, Schedule.PART_MINUTES);
                }
                else
                {
                    sched.AtMinutes = _defaultList();
                }

                part = Schedule.PART_WDAYS;
                if (sched_elems.Length > 2)
                {
                    sched.WDays = Schedule._decodeWDays(sched_elems[2], out Boolean allWDays);
                    sched.allWDays = allWDays;
                }
                else
                {
                    sched.WDays = Schedule._decodeWDays("", out Boolean allWDays);
                    sched.allWDays = allWDays;
                }

                part = Schedule.PART_MWEEKS;
                if (sched_elems.Length > 3)
                {
                    sched.MWeeks = Schedule._decodeMWeeks(sched_elems[3], out Boolean allMWeeks, out Boolean OnceMode);
                    sched.allMWeeks = allMWeeks;
                    sched.IsOnceMode = OnceMode;
                }
                else
                {
                    sched.MWeeks = Schedule._decodeMWeeks("", out Boolean allMWeeks, out Boolean OnceMode);
                    sched.allMWeeks = allMWeeks;
                    sched.IsOnceMode = OnceMode;
                }

                part = Schedule.PART_YMONTHS;
                if (sched_elems.Length > 4)
                {
                    sched.YMonths = Schedule._decodeYMonths(sched_elems[4], out Boolean allYMonths);
                    sched.allYMonths = allYMonths;
                }
                else
                {
                    sched.YMonths = Schedule._decodeYMonths("", out Boolean allYMonths);
                    sched.allYMonths = allYMonths;
                }

                sched.Active = true;
            }
            catch (Exception e)
            {
                sched.SchedError = ILog.GetInnerExceptionsString(e, "", "", false, false);
                sched.SchedErrorPart = part;
                Log.ASR.ErrorFormat(e, "Error decoding '{0}' ('hour;minute;weekdays;monthweeks;months')", schedule);
                sched.Active = false;
            }

            return sched.Active;
        }

        private static Int32 _decodeNumber(String p, Int32 minval, Int32 maxval, String part, String dbgContext)
        {
            if (String.IsNullOrWhiteSpace(p))
            {
                // A blank number is treated as 0 and still range-checked, so a blank minutes count
                // in M mode fails against its minimum of 1.
                _checkRange(0, minval, maxval, part);
                return 0;
            }

            Int32 val = (Int32)StrHelper.StringToLong(p, -1, $"Decoding schedule number from part {part} from '{dbgContext}'");
            _checkRange(val, minval, maxval, part);
            return val;
        }

        private static IEnumerable<Int32> _decodeNumbers(String p, Int32 minval, Int32 maxval, String part)
        {
            if (String.IsNullOrWhiteSpace(p))
            {
                return _defaultList();
            }
            return _parseListString(p, minval, maxval, part, false);
        }

        private static Int32[] _decodeYMonths(String p, out Boolean allYMonths)
        {
            Int32[] result = _parseListString(p, 0, 12, Schedule.PART_YMONTHS);
            Boolean all = result.Contains(0);
            if (!all && result.Contains(1) && result.Contains(2) && result.Contains(3) && result.Contains(4) && result.Contains(5) && result.Contains(6) && result.Contains(7) && result.Contains(8) && result.Contains(9) && result.Contains(10) && result.Contains(11) && result.Contains(12))
            {
                all = true; // 1 - 12 can also be specifed as ALL = 0
            }

            allYMonths = all;

            if (!all)
            {
                return result;
            }

            return _ALL();
        }

        /// <summary>
        /// Lists reach this check sorted ascending, so a first entry of 5 or more means every entry
        /// is 5 or 6.
        /// </summary>
        private static Boolean _check4Once(Int32[] list)
        {
            if (list.Length > 0 && list[0] >= 5)
            {
                return true;
            }
            return false;
        }

        private static Int32[] _decodeMWeeks(String p, out Boolean allMWeeks, out Boolean OnceMode)
        {
            Int32[] result = _parseListString(p, -1, 6, Schedule.PART_MWEEKS);
            Boolean all = result.Contains(0);
            OnceMode = false;
            if (!all && Schedule._check4Once(result))
            {
                OnceMode = true;
            }

            if (all)
            {
                all = true;
            }
            else if (OnceMode)
            {
                // In ONCE mode a 5 anywhere selects the last-occurrence list, otherwise only 6s
                // are present. Either way the result holds exactly one value.
                if (result.Contains(5)) 
                {
                    result = _ONCELAST(); // sort order and exactly these
                } 
                else 
                {
                    result = _ONCEFIRST();
                }
            }
            else if (result.Contains(-1) && result.Contains(1) && result.Contains(2) && result.Contains(3) && result.Contains(4))
            {
                // Last week plus weeks 1 to 4 cover every day, since days 29–31 always fall within
                // the last seven.
                all = true; // -1, 1 - 4 can be specifed as ALL = 0
            }

            allMWeeks = all;

            if (!all)
            {
                return result;
            }
            return _ALL();
        }

        private static Int32[] _decodeWDays(String p, out Boolean allWDays)
        {
            Int32[] result = _parseListString(p, 0, 7, Schedule.PART_WDAYS);
            Boolean all = result.Contains(0);
            if (!all && result.Contains(1) && result.Contains(2) && result.Contains(3) && result.Contains(4) && result.Contains(5) && result.Contains(6) && result.Contains(7))
            {
                all = true; // 1 - 7 can be specifed as ALL = 0
            }

            allWDays = all;

            if (!all)
            {
                return result;
            }
            return _ALL();
        }

        private static IEnumerable<Int32> _decodeMDays(String p)
        {
            return _parseListString(p, -31, 31, Schedule.PART_MDAYS);
        }

        private static Int32[] _parseListString(String p, Int32 minval, Int32 maxval, String context, Boolean sort = true)
        {
            if (String.IsNullOrWhiteSpace(p))
            {
                // A blank part yields {0}, the all marker. For month days in X mode that is day 0,
                // which _MakeCandidate maps to the month's last day.
                return _defaultList();
            }

            // decode from string
            Int32[] list = _ToArray(p, context).ToArray();

            // Hours and minutes skip sorting and keep their given order. Other lists are sorted
            // ascending, which _check4Once relies on. Duplicates are kept in both cases.
            if (sort)
            {
                list = list.OrderBy(l => l).ToArray();
            }

            // and check all in range
            _checkRange(list, minval, maxval, context);

            return list;
        }

        private static IEnumerable<Int32> _ToArray(String list, String context)
        {
            var result = new List<Int32>();
            if (String.IsNullOrWhiteSpace(list))
            {
                return result;
            }

            foreach (var item in list.Split(LIST_SEPARATOR))
            {
                try
                {
                    // An empty item, as in "1,,2", fails to convert and is rethrown with the part
                    // name. Convert.ToInt32 accepts surrounding spaces.
                    var num = Convert.ToInt32(item);
                    result.Add(num);
                }
                catch (Exception e)
                {
                    throw new Exception(String.Format("{0}: Value '{1}' is not an int", context, item), e);
                }
            }

            return result; 
        }

        private static void _checkRange(Int32 val, Int32 minval, Int32 maxval, String context)
        {
            if (val < minval || val > maxval)
            {
                throw new Exception(String.Format("{0}: Value '{1}' is out of range [{2}..{3}]", context, val, minval, maxval));
            }
        }

        private static void _checkRange(Int32[] list, Int32 minval, Int32 maxval, String context)
        {
            foreach (int val in list)
            {
                _checkRange(val, minval, maxval, context);
            }
        }
        #endregion
    }
}
