// Stand-in for the host's vault application framework: the log level, the loggable dashboard
// data that the caller hands to the Parser, and the configuration namespace that some files
// import. Only the members this library calls. The real assemblies are not served by any
// package registry.
using MFiles.Extensibility.Framework.IntelligenceServices;
using MFiles.VAF.Configuration.Logging;

namespace MFiles.VAF.Configuration.Logging
{
    public enum LogLevel
    {
        Debug,
    }
}

namespace MFiles.VAF.Configuration.AdminConfigurations
{
}

namespace MFiles.AIVaultAppFramework.Models
{
    /// <summary>
    /// Dashboard data that also takes a log level. Every message is kept in Messages, whatever its
    /// level.
    /// </summary>
    public class LoggableDashboardMessageData : IntelligenceServiceDashboardData
    {
        public void AddMsg(string message, LogLevel level)
        {
            AddMsg(message);
        }
    }
}
