/*
 * Holds the step count for one span between a start hour and an end hour.
 */
using System;

namespace BeSafePlus.Models
{
    public  class HourlySteps
    {
        public int Steps { get; set; }
        public DateTime StartHour { get; set; }
        public DateTime EndHour { get; set; }
    }  
}
