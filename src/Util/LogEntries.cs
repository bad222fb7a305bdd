using System;
using System.Collections.Generic;

namespace Garviza.Util
{
    /// <summary>
    /// One message of the log with its time and level.
    /// </summary>
    public class Logentry
    {
        private DateTime time;
        private LogLevel level;
        private string message;

        /// <summary>
        /// When the message was logged.
        /// </summary>
        public DateTime Time
        {
            get { return time; }
        }

        /// <summary>
        /// How important the message is.
        /// </summary>
        public LogLevel Level
        {
            get { return level; }
        }

        /// <summary>
        /// The text of the message.
        /// </summary>
        public string Message
        {
            get { return message; }
        }

        public Logentry(DateTime time, LogLevel level, string message)
        {
            this.time = time;
            this.level = level;
            this.message = message;
        }
    }

    /// <summary>
    /// The program's log: keeps every message and tells the listeners of each new one.
    /// </summary>
    public class LogEntries
    {
        private static LogEntries instance;
        private List<Logentry> logs = new List<Logentry>();

        /// <summary>
        /// Raised for each new message, on the thread that logged it.
        /// </summary>
        public event LogDelegate LogAdded;

        /// <summary>
        /// The one log of the program, created on first access.
        /// </summary>
        public static LogEntries Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogEntries();
                }
                return instance;
            }
        }

        /// <summary>
        /// A copy of the messages logged so far, oldest first. The measuring threads log too, so
        /// the list itself is not handed out.
        /// </summary>
        public List<Logentry> Logs
        {
            get
            {
                lock (this.logs)
                {
                    return new List<Logentry>(this.logs);
                }
            }
        }

        private LogEntries()
        {
        }

        /// <summary>
        /// Keeps the message with the current time and raises LogAdded.
        /// </summary>
        /// <param name="level">The level of the message.</param>
        /// <param name="message">The message.</param>
        public void log(LogLevel level, string message)
        {
            Logentry entry = new Logentry(DateTime.Now, level, message);
            lock (this.logs)
            {
                this.logs.Add(entry);
            }
            LogDelegate added = this.LogAdded;
            if (added != null)
            {
                added(entry);
            }
        }
    }
}
