using System;
using System.IO;
    
namespace FlaxClient.Utilities
{
    /// <summary>
    /// Event Logger.
    /// </summary>
    internal sealed class Logger : FlaxModule
    {
        static volatile Logger _instance = new Logger();

        object _locker;
        /// <summary>
        /// Null before OnStart and after OnExit, so every Write in those periods is silently
        /// dropped.
        /// </summary>
        StreamWriter _writer;

        /// <summary>
        /// Gets the instance of the event logger.
        /// </summary>
        public static Logger Instance => _instance;

        Logger()
        {
            _locker = new object();
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="message">The message.</param>
        public void Write(Exception ex, string message)
        {
            lock (_locker)
            {
                if (_writer != null)
                {
                    _writer.WriteLine("[ {0} ]: {1}", DateTime.Now.ToLongTimeString(), message);
                    _writer.WriteLine(Tools.ExceptionHierarchyToString(ex));
                }
            }
        }

        /// <summary>
        /// Write a message to log.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Write(string message)
        {
            lock (_locker)
            {
                _writer?.WriteLine("[ {0} ]: {1}", DateTime.Now.ToLongTimeString(), message);
            }
        }

        /// <summary>
        /// Write a message to log.
        /// </summary>
        /// <param name="format">The message formatting.</param>
        /// <param name="args">The message formatting arguments.</param>
        public void Write(string format, params object[] args)
        {
            // Reached only when arguments are passed. A message containing braces but no arguments
            // binds to Write(string) and is not formatted.
            Write(string.Format(format, args));
        }

		/// <inheritdoc />
		public override void OnStart()
		{
            lock (_locker)
            {
                // FileMode.Create truncates the previous log on each start. FileShare.Read lets
                // other processes read the file while it is open.
                var stream = new FileStream(Path.Combine(Constants.CacheFolderPath, "Client.log"), FileMode.Create, FileAccess.Write, FileShare.Read);
                // AutoFlush keeps written lines on disk even if the process ends without OnExit.
                _writer = new StreamWriter(stream, System.Text.Encoding.UTF8) {AutoFlush = true};
                // This Write takes _locker again on the same thread, which the reentrant lock
                // allows.
                Write("Start of the log " + DateTime.Now.ToShortDateString());
            }
        }

		/// <inheritdoc />
		public override void OnExit()
		{
            lock (_locker)
            {
                if (_writer != null)
                {
                    // Written before Close so the final line lands in the file.
                    Write("Log end.");
                    _writer.Close();
                    _writer = null;
                }
            }
        }
	}
}
