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
            Trace.TraceWarning(message);
        }   


        /// <summary>
        /// Just for log - no notification
        /// </summary>
        public static void Warning(Exception exc)
        {
            // The exception message is used as a format string, so braces in it are parsed as
            // placeholders.
            Trace.TraceWarning(exc.Message, exc);
        }


        /// <summary>
        /// Just for log - no notification
        /// </summary>
        public static void Error(string subject, string message, Exception exc)
        {
            Trace.TraceError(exc.Message, exc);
        }


        /// <summary>
        /// Notification via email
        /// </summary>
        public static void Critical(string subject, string message, Exception exc)
        {
            // A null exception throws here, before anything is traced or sent.
            Trace.TraceError(exc.Message, exc);

            // The body is the message followed directly by the error text, with no separator.
            var m      = new MailMessage(from, to, subject, message + exc.Message);
            // SmtpClient with no arguments takes its host and port from the application
            // configuration; a send failure throws to the caller after the trace entry is already
            // written.
            var client = new SmtpClient();

            client.Send(m);
        }
    }
}
