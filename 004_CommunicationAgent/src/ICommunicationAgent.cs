/*
 * Contract for the agents the factory builds; Main calls Start once on the created agent.
 */
namespace CommunicationAgent
{
    internal interface ICommunicationAgent
    {
        void Start();
    }
}
