using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Hands out loggers that write through log4net.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new Log4NetLog(log4net.LogManager.GetLogger(type));
        }

        private class Log4NetLog : ILog
        {
            private readonly log4net.ILog _log;

            public Log4NetLog(log4net.ILog log)
            {
                this._log = log;
            }

            public void Debug(string message)
            {
                _log.Debug(message);
            }

            public void Info(string message)
            {
                _log.Info(message);
            }

            public void Warn(string message)
            {
                _log.Warn(message);
            }

            public void Error(string message)
            {
                _log.Error(message);
            }
        }
    }
}
