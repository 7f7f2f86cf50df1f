/*
 * Entry point: checks the launch arguments, copies environment settings from a JSON argument into
 * AgentCore's static configuration, then builds the named agent and starts it. ApplyEnvironment
 * runs before the agent is created, so those settings are already in place when it starts. Any
 * exception from creating or starting the agent is printed as one error line, followed by the exit
 * message.
 */
using AgentCore.Connect.protocol.http;
using AgentCore.Entity;
using AgentCore.Util.LoadConfig;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace CommunicationAgent
{
    internal static class Program
    {
        private class EnvironmentInfo
        {
            public string TokenIntegration { get; set; }
            public string UrlBase { get; set; }
            public string Language { get; set; }
            public string ClientId { get; set; }
            public string CompanyName { get; set; }
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Main continues only when there are at least four arguments and the first one equals
            // this key. Otherwise it returns without printing anything, not even the exit message.
            string key = "AGENT_LAUNCH_KEY_PLACEHOLDER";

            try
            {
                Console.OutputEncoding = Encoding.UTF8;

                // args[0] = key
                // args[1] = JSON environment
                // args[2] = agentName
                // args[3...] = agent-specific parameters
                if (args.Length < 4 || args[0] != key)
                    return;

                ApplyEnvironment(args[1]);

                string agentName = args[2];

                // Arguments from index 3 on go to the factory, so for a database agent args[3] is
                // the settings JSON and args[4] is the command. If args[4] is absent, the
                // resulting exception is caught below.
                CommunicationAgentFactory
                    .Create(agentName, args.Skip(3).ToArray())
                    .Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }

            Console.WriteLine("Exiting CommunicationAgent.");
        }

        /// <summary>
        /// Deserializes the environment JSON sent by the orchestrator and applies
        /// every non-empty value onto AgentCore's static Config.
        /// This is the Orchestrator → Agent one-way communication path.
        /// </summary>
        private static void ApplyEnvironment(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return;

            EnvironmentInfo info;
            try
            {
                // A JSON null yields an empty object, so every check below is skipped. Unparsable
                // JSON returns early and leaves the configuration untouched.
                info = JsonConvert.DeserializeObject<EnvironmentInfo>(json) ?? new EnvironmentInfo();
            }
            catch
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(info.UrlBase))
            {
                // Trailing slashes are removed, e.g. "base/api//" becomes "base/api". The same
                // value is then set as the Orchestrator and Config base URLs and as Config.Host.
                string urlBase = info.UrlBase.TrimEnd('/');
                AgentCore.Connect.protocol.http.Orchestrator.UrlBase = urlBase;
                Config.UrlBase = urlBase;
                Config.Host = urlBase;
            }

            if (!string.IsNullOrWhiteSpace(info.TokenIntegration))
            {
                Config.TokenIntegration = info.TokenIntegration;
                new ObdavelDto().CompanyToken(info.TokenIntegration);
            }

            if (!string.IsNullOrWhiteSpace(info.ClientId))
                Config.ClientId = info.ClientId;

            if (!string.IsNullOrWhiteSpace(info.CompanyName))
                Config.Name = info.CompanyName;

            // A language string containing "pt-br", matched case-sensitively, leaves the culture
            // unchanged; any other value is passed to ChangeCulture.
            if (!string.IsNullOrWhiteSpace(info.Language) && !info.Language.Contains("pt-br"))
            {
                try
                {
                    AgentCore.Languages.Language.ChangeCulture(info.Language);
                }
                catch
                {
                    // keep default language when culture is unsupported
                }
            }
        }
    }
}
