/*
 * Reports whether the build has expired. That happens once more than 90 days, counted with
 * fractions in local time, have passed since a fixed start date, so exactly 90.0 days still
 * passes. When it returns true, Connect skips all setup.
 */
using System;

namespace RapidTest.Addin
{
    internal class TimeBomb
    {
        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof (TimeBomb));

        private const int BOMB_DURATION = 90; //days
        private static DateTime Start = new DateTime(2011, 7, 4);

        public bool HasExploded()
        {
            if ((DateTime.Now - Start).TotalDays > BOMB_DURATION)
            {
                _log.Debug(string.Format("Time Has Expired - Start date was {0}", Start));
                return true;
            }
            else
            {
                _log.Debug(string.Format("Time Test passed", Start));
                return false;
            }
            
        }
    }
}
