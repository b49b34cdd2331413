using System.Diagnostics;
using NLog;

namespace Talrotro.FunctionBuilder.Common.Logging
{
    public interface IFbLogger
    {
        Logger GetLogger(string name);
        Logger GetLogger(object owner);
        Logger GetCurrentClassLogger();
    }

    /// <summary>Hands out NLog's loggers.</summary>
    public class FbLogger : IFbLogger
    {
        public Logger GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        /// <summary>The logger named after the owner's class.</summary>
        public Logger GetLogger(object owner)
        {
            return LogManager.GetLogger(owner.GetType().FullName);
        }

        /// <summary>The logger named after the calling method's class.</summary>
        public Logger GetCurrentClassLogger()
        {
            return LogManager.GetLogger(new StackFrame(1).GetMethod().DeclaringType.FullName);
        }
    }
}
