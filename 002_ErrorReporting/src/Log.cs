using System;
using System.Net.Mail;
using System.Diagnostics;

namespace ErrorReporting
{
    public static class Log
    {
        private static string from = "error@reports.example";
        private static string to = "support@reports.example";

        /// <summary>
        /// Just for log - no notification
        /// </summary>
        public static void Information(string message)
        {
            Trace.TraceInformation(message);
        }   


        /// <summary>
        /// Just for log - no notification
        /// </summary>
        public static void Warning(Exception exc)
        {
            // The exception message is traced as it is, never as a format string.
            Trace.TraceWarning("{0}", exc.Message);
        }


        /// <summary>
        /// Just for log - no notification
        /// </summary>
        public static void Error(string subject, string message, Exception exc)
        {
            Trace.TraceError("{0}: {1}{2}", subject, message, exc.Message);
        }


        /// <summary>
        /// Notification via email
        /// </summary>
        public static void Critical(string subject, string message, Exception exc)
        {
            // A null exception throws here, before anything is traced or sent.
            Trace.TraceError("{0}", exc.Message);

            // The body is the message followed directly by the error text, with no separator.
            using (var m      = new MailMessage(from, to, subject, message + exc.Message))
            // SmtpClient with no arguments takes its host and port from the application
            // configuration; a send failure throws to the caller after the trace entry is already
            // written.
            using (var client = new SmtpClient())
            {
                client.Send(m);
            }
        }
    }
}
