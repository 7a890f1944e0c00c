// Stand-in for the mail library's appointment, as read from and written to the local folder
// store that stands in for an Exchange server (see EWSClient.cs): plain iCalendar text.
using System;
using System.Collections.Generic;
using System.Text;

namespace Aspose.Email.Calendar
{
    /// <summary>An appointment: its iCalendar (VEVENT) text, with the VALARM blocks held apart
    /// in Reminders so that they can be dropped before it is written again.</summary>
    public class Appointment
    {
        private readonly string text;

        /// <summary>The VALARM blocks, each the text from BEGIN:VALARM to END:VALARM.</summary>
        public List<string> Reminders { get; } = new List<string>();

        internal Appointment(string icalendar)
        {
            var rest = new StringBuilder();
            StringBuilder alarm = null;
            foreach (string line in icalendar.Split('\n'))
            {
                string name = line.Trim();
                if (name.Equals("BEGIN:VALARM", StringComparison.OrdinalIgnoreCase))
                {
                    alarm = new StringBuilder();
                }
                if (alarm == null)
                {
                    rest.Append(line).Append('\n');
                }
                else
                {
                    alarm.Append(line).Append('\n');
                    if (name.Equals("END:VALARM", StringComparison.OrdinalIgnoreCase))
                    {
                        Reminders.Add(alarm.ToString());
                        alarm = null;
                    }
                }
            }
            text = rest.ToString(0, rest.Length - 1);
        }

        /// <summary>The iCalendar text, the reminders put back before the first END:VEVENT.</summary>
        internal string ToICalendar()
        {
            int end = text.IndexOf("END:VEVENT", StringComparison.OrdinalIgnoreCase);
            if (end < 0 || Reminders.Count == 0)
            {
                return text;
            }
            return text.Substring(0, end) + string.Concat(Reminders) + text.Substring(end);
        }
    }
}
