/*
 * Holds one client's advanced settings: the run-as-admin and unlock-session flags.
 */
namespace AgentCore.Model
{
    public class PluginsAdvancedSettingsDto
    {
        public string ClientId { get; set; }
        public bool RunAsAdmin { get; set; }
        public bool UnlockSession { get; set; }
    }
}
