using System;
using System.Diagnostics;
using System.IO;

namespace MobileDeviceProcess
{
    // Defines a logger to log data to a file
    class Logger
    {
        /// <summary>
        /// Timestamp prefix for every log line, in local time.
        /// </summary>
        const string FormatDateTime = "MM/dd/yyyy HH:mm:ss";
        /// <summary>
        /// Size in bytes that triggers trimming when the logger is created.
        /// </summary>
        const long FileLengthMaximum = 10000000;
        static Logger instance = null;
        string fileName;

        // Gets the logger instance
        public static Logger Instance
        {
            get
            {
                return instance;
            }
        }

        // Initializes an instance of the logger class
        protected Logger(string fileName)
        {
            this.fileName = fileName;
        }

        // Creates an instance of the logger class
        public static Logger CreateInstance(string fileName)
        {
            // Only the first call creates the logger. Later calls return that logger and ignore
            // their fileName. Instance stays null until this runs.
            if (instance == null)
            {
                try
                {
                    // Clear log file of old data
                    if (File.Exists(fileName))
                    {
                        if (new FileInfo(fileName).Length >= FileLengthMaximum)
                        {
                            string content = File.ReadAllText(fileName);
                            // Keeps text from the first newline at or after character 5,000,000.
                            // For example, a 10,400,000-character file keeps about the last
                            // 5,400,000. If no newline follows that point, Substring(-1) throws,
                            // the catch reports it, and the file is left unchanged.
                            File.WriteAllText(fileName, content.Substring(content.IndexOf(Environment.NewLine, 5000000)));
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine("ERROR: " + e.Message);
                }

                instance = new Logger(fileName);
            }

            return instance;
        }

        // Logs the specified error message
        public void LogError(string message)
        {
            Log("Error: " + message);
        }

        // Logs the specified information message
        public void LogInfo(string message)
        {
            Log(message);
        }

        // Logs the specified message
        void Log(string message)
        {
            // Create log data
            string messageLog = string.Format("{0} {1}{2}", DateTime.Now.ToString(FormatDateTime), message, Environment.NewLine);

            // Write failures go to debug output instead of reaching the caller.
            try
            {
                // Log to debugger
                Debug.Write(messageLog);
                Console.Out.Write(messageLog);

                // Log to file
                File.AppendAllText(fileName, messageLog);
            }
            catch (Exception e)
            {
                Debug.WriteLine("ERROR: " + e.Message);
            }
        }
    }
}
