/*
 * Wraps one DateTime value that can be read and changed one component at a time, and converts
 * implicitly to and from DateTime so either can be assigned to the other. Each setter subtracts
 * the current component and then adds the new value. Out-of-range values therefore roll into
 * neighbouring units instead of being rejected, and the other components stay unless a shorter
 * month clamps the day.
 */
using System;
using System.Linq;

namespace Nordetra.Services
{
    public class DateTimeExtended
    {
        /// <summary>
        /// The only state; every setter, conversion and ToString reads or replaces it.
        /// </summary>
        private DateTime _val;

        #region Constructors

        public DateTimeExtended()                       // defaults to now
        {
            _val = DateTime.Now;
        }

        public DateTimeExtended(DateTime dt) // called automatically from = operator
        {
            _val = dt;
        }

        /// <summary>
        /// Returns the clock time on each read, independent of the stored value.
        /// </summary>
        public DateTime Now {
            get { return DateTime.Now; }
        }

        public DateTimeExtended(int hour, int minute, int second) // defaults to the current date
        {
            // Takes today's date through the implicit conversion; new DateTime throws
            // ArgumentOutOfRangeException if hour, minute or second is out of range.
            DateTimeExtended d = DateTime.Now;

            _val = new DateTime(d.Year, d.Month, d.Day, hour, minute, second, 0);
        }

        public DateTimeExtended(long ticks)     // construct via ticks
        {
            _val = new DateTime(ticks);
        }

        #endregion

        #region Operators
        
        public static implicit operator DateTimeExtended(DateTime x)   // from DateTime
        {
            DateTimeExtended d = new DateTimeExtended(x);
            return d;
        }

        public static implicit operator DateTime(DateTimeExtended x)       // to DateTime
        {
            return x._val;
        }
        #endregion

        #region Properties
        
        public int Month
        {
            get { return _val.Month; }
            set
            {
                // AddMonths clamps the day to the target month, so 31 March set to 2 goes back 3
                // months to 31 December, then forward 2 to the last day of February.
                _val = _val.AddMonths(-_val.Month);
                _val = _val.AddMonths(value);              // add the months in
            }
        }

        public int Day
        {
            get { return _val.Day; }
            set
            {
                // Stepping back by the day lands on the last day of the previous month, and value
                // counts from there: 0 keeps that last day, and 32 runs into the following month.
                _val = _val.AddDays(-_val.Day);
                _val = _val.AddDays(value);
            }
        }

        public int Year
        {
            get { return _val.Year; }
            set
            {
                // Passing through year 1 turns 29 February into 28 February; a target past 9999
                // makes AddYears throw.
                _val = _val.AddYears(1 - _val.Year);            // roll back to year 1
                _val = _val.AddYears(value - 1);
            }
        }

        public int Hour
        {
            get { return _val.Hour; }
            set
            {
                _val -= new TimeSpan(_val.Hour, 0, 0);
                _val = _val.AddHours(value);
            }
        }

        public int Minute
        {
            get { return _val.Minute; }
            set
            {
                _val -= new TimeSpan(0, _val.Minute, 0);
                _val = _val.AddMinutes(value);
            }
        }

        public int Second
        {
            get { return _val.Second; }
            set
            {
                _val -= new TimeSpan(0, 0, _val.Second);
                _val = _val.AddSeconds(value);
            }
        }

        public int Millisecond
        {
            get { return _val.Millisecond; }
            set
            {
                _val = _val.AddMilliseconds(-_val.Millisecond);  // roll back to zero
                _val = _val.AddMilliseconds(value);
            }
        }

        #endregion

        #region Methods, etc

        public override string ToString()
        {
            return _val.ToString();
        }

        public string ToString(string format)
        {
            return _val.ToString(format);
        }

        public DateTime ToDateTime()
        {
            return _val;
        }

        #endregion
    }
}
