/*
 * Maps the agent name from the command line to an agent instance. For DatabaseConnection, args[0]
 * is the JSON for DatabaseSandboxInfo and args[1] is the command. Any unknown name throws
 * ArgumentException.
 */
using CommunicationAgent.Database;
using CommunicationAgent.HttpRequest;
using Newtonsoft.Json;
using System;

namespace CommunicationAgent
{
    internal class CommunicationAgentFactory
    {
        public static ICommunicationAgent Create(string agentName, string[] args)
        {
            switch (agentName)
            {
                case "DatabaseConnection":
                    var info = JsonConvert.DeserializeObject<DatabaseSandboxInfo>(args[0]);

                    return new DatabaseSandbox(args[1], info);
                case "HttpRequestSandbox":
                    return new HttpRequestSandbox();
                default:
                    throw new ArgumentException("Unknown agent type: " + agentName);
            }
        }
    }
}
