using System;

namespace Helpers
{
    /// <summary>
    /// Sent through the Messenger to log an error from anywhere.
    /// </summary>
    public class LoggerMessage
    {
        public Exception Exception { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Sent through the Messenger to append LogMessage to the log in DirectoryName.
    /// </summary>
    public class LocalLogMessage
    {
        public string LogMessage { get; set; }
        public string DirectoryName { get; set; }
    }
}
