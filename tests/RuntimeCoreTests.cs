/*
 * Tests AgentCore parts that keep state: the local SQLite store at DatabaseMap.FilePath, NLog
 * settings changed through LogConfig, and the ConnectManager singleton's WebSocket link to the
 * orchestrator. Plugin settings behave as a single record that each Upsert replaces, while log and
 * advanced settings are kept per client id. The connection test takes one manager through a
 * refused token, a connect, a disconnect, and a restart of the orchestrator on the same url.
 */
using AgentCore.Connect.Websocket;
using AgentCore.Model;
using AgentCore.Model.Context;
using AgentCore.Model.Map;
using AgentCore.Util;
using Microsoft.Data.Sqlite;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Tests;

/// <summary>The local settings store beside the program (here, beside the tests).</summary>
public class LocalStoreTests
{
    [Fact]
    public void PluginSettingsAreStoredAsOneRecord()
    {
        // Pooled connections are released before the file is deleted, so Get starts from no
        // record.
        SqliteConnection.ClearAllPools();
        File.Delete(DatabaseMap.FilePath);
        Assert.Null(PluginSettingsContext.Get());

        PluginSettingsContext.Upsert(new PluginSettingsDto { ClientId = "a", Name = "first", Host = "http://127.0.0.1:1", ProcessId = 5 });
        // Every field of the second Upsert must win, with no trace left of the first record.
        PluginSettingsContext.Upsert(new PluginSettingsDto { ClientId = "b", Name = "second", Host = "http://127.0.0.1:2", TokenIntegration = "t", UrlBase = "http://127.0.0.1:2/api", StartupWithWindows = 1, ProcessId = 7 });

        var stored = PluginSettingsContext.Get();
        Assert.Equal(("b", "second", "http://127.0.0.1:2", "t", "http://127.0.0.1:2/api", 1, 7),
            (stored.ClientId, stored.Name, stored.Host, stored.TokenIntegration, stored.UrlBase, stored.StartupWithWindows, stored.ProcessId));
    }

    [Fact]
    public void LogSettingsAreKeptByClientId()
    {
        // A new GUID per run keeps this client's record apart from rows left in the shared file.
        string client = Guid.NewGuid().ToString();
        Assert.Null(ConfigsLoggerContext.GetConfigLogByClientId(client));

        ConfigsLoggerContext.UpdateConfigLog(new ConfigsLoggerDto(client, 524288000, 7, "Info"));
        ConfigsLoggerContext.UpdateConfigLog(new ConfigsLoggerDto(client, 4294967296, 3, "Warn"));
        // Writing another client's record must leave this one unchanged.
        ConfigsLoggerContext.UpdateConfigLog(new ConfigsLoggerDto(client + "-other", 1, 1, "Error"));

        // The comparison relies on ConfigsLoggerDto equality, which the test below pins field by
        // field.
        Assert.Equal(new ConfigsLoggerDto(client, 4294967296, 3, "Warn"), ConfigsLoggerContext.GetConfigLogByClientId(client));
    }

    [Fact]
    public void AdvancedSettingsAreKeptByClientId()
    {
        string client = Guid.NewGuid().ToString();
        Assert.Null(PluginsAdvancedSettings.GetPluginsAdvancedSettingsByClientId(client));

        PluginsAdvancedSettings.UpdatePluginsAdvancedSettings(new PluginsAdvancedSettingsDto { ClientId = client, RunAsAdmin = true, UnlockSession = false });
        PluginsAdvancedSettings.UpdatePluginsAdvancedSettings(new PluginsAdvancedSettingsDto { ClientId = client, RunAsAdmin = false, UnlockSession = true });

        var stored = PluginsAdvancedSettings.GetPluginsAdvancedSettingsByClientId(client);
        Assert.Equal((client, false, true), (stored.ClientId, stored.RunAsAdmin, stored.UnlockSession));
    }

    [Fact]
    public void LogSettingsAreEqualOnlyWithTheSameValues()
    {
        var config = new ConfigsLoggerDto("c", 100, 7, "Info");

        Assert.True(config.Equals(new ConfigsLoggerDto("c", 100, 7, "Info")));
        Assert.False(config.Equals(new ConfigsLoggerDto("d", 100, 7, "Info")));
        Assert.False(config.Equals(new ConfigsLoggerDto("c", 200, 7, "Info")));
        Assert.False(config.Equals(new ConfigsLoggerDto("c", 100, 8, "Info")));
        Assert.False(config.Equals(new ConfigsLoggerDto("c", 100, 7, "Warn")));
        // Comparing with null gives false rather than throwing.
        Assert.False(config.Equals(null));
    }
}

public class LogConfigTests
{
    [Fact]
    public void SettersChangeTheNamedFileTargetAndItsRule()
    {
        var config = new LoggingConfiguration();
        var all = new FileTarget("logfileAll") { FileName = Path.Combine(Path.GetTempPath(), "all.log") };
        var errors = new FileTarget("logfile") { FileName = Path.Combine(Path.GetTempPath(), "errors.log") };
        config.AddRule(LogLevel.Info, LogLevel.Fatal, all);
        config.AddRule(LogLevel.Error, LogLevel.Fatal, errors);
        // Two file targets under the names that LogConfig is given below: logfileAll with a rule
        // from Info up, logfile from Error up.
        LogManager.Configuration = config;

        LogConfig.Initialize();
        // 1048576L times 4096 is 4294967296, the value asserted; the L keeps the product in long.
        LogConfig.SetArchiveAboveSize("logfileAll", 1048576L * 4096);
        LogConfig.SetMaxArchiveDays("logfileAll", 3);
        LogConfig.SetMaxArchiveDays("logfile", 9);
        LogConfig.SetLevel("logfileAll", LogLevel.Warn);
        // The asserts read LogManager.Configuration after ApplyConfig, so the setters must reach
        // the active configuration.
        LogConfig.ApplyConfig();

        var active = LogManager.Configuration!;
        Assert.Equal(4294967296, active.FindTargetByName<FileTarget>("logfileAll").ArchiveAboveSize);
        Assert.Equal(3, active.FindTargetByName<FileTarget>("logfileAll").MaxArchiveDays);
        Assert.Equal(9, active.FindTargetByName<FileTarget>("logfile").MaxArchiveDays);
        var logger = LogManager.GetLogger("test");
        // With logfileAll moved to Warn and logfile still from Error, Info is off and Warn is on.
        Assert.False(logger.IsInfoEnabled);
        Assert.True(logger.IsWarnEnabled);
        // The second rule, logfile, keeps only Error and Fatal because its level was never set.
        Assert.Equal(new[] { LogLevel.Error, LogLevel.Fatal }, active.LoggingRules[1].Levels);
    }
}

/// <summary>The runtime's connection to the stand-in orchestrator; one manager for the process, so one test.</summary>
public class ConnectManagerTests
{
    [Fact]
    public void ConnectsRefusesAWrongTokenDisconnectsAndReconnects()
    {
        var (orchestrator, url) = Helpers.StartOrchestrator();
        // One instance per process, so the whole sequence runs in a single test.
        var manager = ConnectManager.Instance;
        try
        {
            manager.ConnectManagerConfig.Host = url;
            manager.ConnectManagerConfig.TokenIntegration = "wrong";
            manager.WsConnectStart();
            // Eventually returning false means the manager stayed disconnected for the full ten
            // seconds, since the orchestrator answers 401 to a wrong token.
            Assert.False(Helpers.Eventually(() => !manager.IsDisconnected));

            manager.ConnectManagerConfig.TokenIntegration = "company-token-1";
            manager.WsConnectStart();
            Assert.True(Helpers.Eventually(() => !manager.IsDisconnected));

            manager.Disconnect();
            Assert.True(Helpers.Eventually(() => manager.IsDisconnected));

            manager.WsConnectStart();
            // The monitor is started so that the link is rebuilt after the orchestrator goes away.
            manager.RunningTaskMonitorStart();
            Assert.True(Helpers.Eventually(() => !manager.IsDisconnected));
            orchestrator.Kill();
            // Waiting for exit lets the same url be served again below.
            orchestrator.WaitForExit();
            Assert.True(Helpers.Eventually(() => manager.IsDisconnected));
            (orchestrator, _) = Helpers.StartOrchestrator(url);
            Assert.True(Helpers.Eventually(() => !manager.IsDisconnected));
        }
        finally
        {
            // Runs even after a failed assert, so neither the link nor the orchestrator process is
            // left running.
            manager.Disconnect();
            orchestrator.Kill();
        }
    }
}
