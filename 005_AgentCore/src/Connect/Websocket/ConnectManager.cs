using AgentCore.Model;
using AgentCore.Util.LoadConfig;
using NLog;
using System.Net.WebSockets;
using System.Text.RegularExpressions;

namespace AgentCore.Connect.Websocket
{
    /// <summary>
    /// The runtime's WebSocket connection to the orchestrator, and the monitor that reconnects it.
    /// </summary>
    public class ConnectManager
    {
        private static readonly Lazy<ConnectManager> _instance = new Lazy<ConnectManager>(() => new ConnectManager());
        public static ConnectManager Instance => _instance.Value;

        private const int MonitorIntervalMs = 5000;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ClientWebSocket _socket;
        private volatile bool _connected;
        private CancellationTokenSource _monitor;

        /// <summary>
        /// The settings the connection uses, copied from LoadConfig.Config when the manager is first used.
        /// </summary>
        public PluginSettingsDto ConnectManagerConfig { get; } = new PluginSettingsDto
        {
            ClientId = Config.ClientId,
            Name = Config.Name,
            Host = Config.Host,
            TokenIntegration = Config.TokenIntegration,
            UrlBase = Config.UrlBase
        };

        /// <summary>
        /// True until the connection is open, and again once it closes.
        /// </summary>
        public bool IsDisconnected => !_connected;

        /// <summary>
        /// Opens, in the background, a connection to the configured host (http becomes ws, https wss) with
        /// the company token, replacing an open one, and reads from it until it closes.
        /// </summary>
        public void WsConnectStart()
        {
            var socket = new ClientWebSocket();
            socket.Options.SetRequestHeader("Authorization", "Company " + ConnectManagerConfig.TokenIntegration);

            var previous = Interlocked.Exchange(ref _socket, socket);
            _connected = false;
            previous?.Abort();

            Task.Run(() => ReadAsync(socket));
        }

        private async Task ReadAsync(ClientWebSocket socket)
        {
            try
            {
                // A missing or malformed host fails here, in the background, like a refused connection.
                var uri = new Uri(Regex.Replace(ConnectManagerConfig.Host, "^http", "ws", RegexOptions.IgnoreCase));
                await socket.ConnectAsync(uri, CancellationToken.None);
                _connected = socket == _socket;
                _logger.Info("Conectado ao orquestrador: " + uri);

                var buffer = new ArraySegment<byte>(new byte[4096]);
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Conexão com o orquestrador falhou: " + e.Message);
            }
            finally
            {
                if (socket == _socket)
                    _connected = false;
                socket.Dispose();
            }
        }

        /// <summary>
        /// Stops the monitor and closes the connection.
        /// </summary>
        public void Disconnect()
        {
            RunningTaskMonitorStop();
            var socket = _socket;
            if (socket != null && socket.State == WebSocketState.Open)
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
        }

        /// <summary>
        /// Starts a loop that reconnects, with the current ConnectManagerConfig, while disconnected.
        /// </summary>
        public void RunningTaskMonitorStart()
        {
            var monitor = new CancellationTokenSource();
            _monitor = monitor;
            Task.Run(async () =>
            {
                while (!monitor.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(MonitorIntervalMs, monitor.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }
                    if (IsDisconnected)
                        WsConnectStart();
                }
            });
        }

        public void RunningTaskMonitorStop()
        {
            _monitor?.Cancel();
        }
    }
}
