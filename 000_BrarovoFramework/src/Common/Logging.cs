using System;
using log4net;

namespace Brarovo.Framework.Common
{
    /// <summary>
    /// Hands out log4net loggers; where they write is up to the log4net configuration.
    /// </summary>
    public sealed class LogFactory
    {
        public static readonly LogFactory Instance = new LogFactory();

        private LogFactory()
        {
        }

        public ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }
    }

    public sealed class LogWrapper
    {
        public LogWrapper(Type type)
        {
            Log = LogFactory.Instance.GetLogger(type);
        }

        public ILog Log { get; private set; }
    }
}
