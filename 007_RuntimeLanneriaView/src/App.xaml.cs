using AgentCore.Model.Context;
using AgentCore.Util.LoadConfig;
using System.Windows;

namespace RuntimeLanneria.View
{
    public partial class App : Application
    {
        /// <summary>
        /// Loads the stored plugin settings into LoadConfig.Config before Main opens and reads them.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            var plugin = PluginSettingsContext.Get();
            if (plugin != null)
            {
                Config.ClientId = plugin.ClientId;
                Config.Name = plugin.Name;
                Config.Host = plugin.Host;
                Config.TokenIntegration = plugin.TokenIntegration;
                Config.UrlBase = plugin.UrlBase;
            }
            base.OnStartup(e);
        }
    }
}
