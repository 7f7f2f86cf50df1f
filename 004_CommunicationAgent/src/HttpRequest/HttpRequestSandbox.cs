/*
 * Agent chosen by the name HttpRequestSandbox; starting it always throws NotSupportedException.
 */
using System;

namespace CommunicationAgent.HttpRequest
{
    internal class HttpRequestSandbox : ICommunicationAgent
    {
        public void Start()
        {
            throw new NotSupportedException();
        }
    }
}
