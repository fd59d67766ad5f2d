/*
 * Plain field holder for one log row in a report: id, time, category, message, user name.
 */
using System;

namespace ServerLogic
{
    public class LogReporter
    {
        public int LogId;
        public DateTime Timestamp;
        public string TimestampDate;
        public string Category;
        public string Message;
        public string FullName;
    }
}
