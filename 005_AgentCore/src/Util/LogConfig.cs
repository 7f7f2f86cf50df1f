using NLog;
using NLog.Config;
using NLog.Targets;

namespace AgentCore.Util
{
    /// <summary>
    /// Changes NLog's current configuration: Initialize takes it, the setters change its named file
    /// targets and their rules, and ApplyConfig puts the changes in force for every logger.
    /// </summary>
    public static class LogConfig
    {
        private static LoggingConfiguration _config;

        public static void Initialize()
        {
            _config = LogManager.Configuration;
        }

        public static void SetArchiveAboveSize(string targetName, long size)
        {
            _config.FindTargetByName<FileTarget>(targetName).ArchiveAboveSize = size;
        }

        public static void SetMaxArchiveDays(string targetName, int days)
        {
            _config.FindTargetByName<FileTarget>(targetName).MaxArchiveDays = days;
        }

        /// <summary>
        /// The rules that write to the target log from the level up.
        /// </summary>
        public static void SetLevel(string targetName, LogLevel level)
        {
            foreach (var rule in _config.LoggingRules.Where(rule => rule.Targets.Any(target => target.Name == targetName)))
                rule.SetLoggingLevels(level, LogLevel.Fatal);
        }

        public static void ApplyConfig()
        {
            LogManager.Configuration = _config;
            LogManager.ReconfigExistingLoggers();
        }
    }
}
