/*
 * Hosts an ASP.NET Core web server on the given URL. The startup object is a WebCommunicator built
 * by a factory the caller supplies. Starting and stopping never throw: every exception is caught
 * and reported as false, in both synchronous and asynchronous forms. The host must be started
 * before it listens, and disposing it stops it first and then releases it.
 */
using AutomationClassLibrary.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using ILogger = AutomationClassLibrary.Interfaces.ILogger;

namespace AutomationClassLibrary.Automation.Web
{
    internal class AutomationWebHost : IAsyncDisposable
    {
        public string Url { get; private set; }
        private IWebHost _webHost;

        /// <summary>
        /// Building the host does not start it, so nothing listens on Url until TryStart or
        /// TryStartAsync succeeds. UseStartup calls the factory with the builder context to get the
        /// startup instance.
        /// </summary>
        public AutomationWebHost(string url, Func<WebHostBuilderContext, WebCommunicator> webCommunicatorFactory)
        {
            Url = url;
            _webHost = new WebHostBuilder()
                .UseKestrel()
                .UseContentRoot(Directory.GetCurrentDirectory())
                .UseIISIntegration()
                .UseStartup(context => webCommunicatorFactory(context))
                .UseUrls(Url)
                .Build();
        }
        public bool TryStart()
        {
            try
            {
                _webHost.Start();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public async Task<bool> TryStartAsync()
        {
            try
            {
                await _webHost.StartAsync();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool TryStop()
        {
            try
            {
                // Waiting on StopAsync blocks the caller. A failure arrives wrapped in an
                // AggregateException, which the catch below turns into false like any other
                // exception.
                _webHost.StopAsync().Wait();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public async Task<bool> TryStopAsync()
        {
            try
            {
                await _webHost.StopAsync();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public async ValueTask DisposeAsync()
        {
            // The stop result is ignored, so the host is still disposed even when stopping fails.
            await TryStopAsync();
            _webHost.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
