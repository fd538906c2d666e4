/*
 * Tracks an OK count for a one-hour window: setting StartTime moves EndTime to one hour later, and
 * both times print as HH:mm.
 */
using System;

namespace Calnoren.Common.Model
{
    public class UPHModel
    {
        /// <summary>
        /// The initializer bypasses the setter, so EndTime stays at its default until StartTime is
        /// assigned.
        /// </summary>
        DateTime startTime = DateTime.Now;
        public DateTime StartTime
        {
            get { return startTime; }
            set {
                startTime = value;               
                this.EndTime = startTime.AddHours(1); 
            }
        }
        public DateTime EndTime { get; set; }

        public string StartTimeStr
        {
            get { return this.StartTime.ToString("HH:mm"); }
        }
        public string EndTimeStr
        {
            get { return this.EndTime.ToString("HH:mm"); }
        }
        public int OKNums { get; set; }        
    }
}
