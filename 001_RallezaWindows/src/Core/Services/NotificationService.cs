/*
 * Opens, replaces and closes one websocket connection and reads its messages.
 * RefreshConnectionAndStartListening and CloseConnection both take _connectionLock before touching
 * _socket, _listenCts, _listenTask and _expiresUtc, so connecting and closing never overlap. A new
 * connection starts Listen on the thread pool, which joins the frames of each message and passes
 * text messages to HandleMessage. HandleMessage picks the model by BaseType. Closing cancels the
 * listener's token and waits for Listen to end before the socket is disposed.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralleza.Windows.ApiModels;
using Serilog;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Keeps one websocket client to the notification hub while the company allows desktop
    /// notifications. The hub's address comes from WebService.NegotiateNotifications; each text
    /// message is one JSON notification. Regular notifications go to the handler given at
    /// construction (the main window, see NotificationService.App.cs); command notifications are
    /// only logged, as the app has nothing that acts on one.
    /// </summary>
    public partial class NotificationService
    {
        private readonly Action<RallezaRegularNotificationApiModel> _onRegularNotification;
        /// <summary>
        /// One slot, taken with WaitAsync because the guarded code awaits; an unforced second
        /// refresh waits, then can find the first one's socket open and return.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);

        private ClientWebSocket _socket;
        private CancellationTokenSource _listenCts;
        private Task _listenTask;
        /// <summary>
        /// Once UtcNow passes this, an unforced refresh reconnects even while the socket is still
        /// open.
        /// </summary>
        private DateTime _expiresUtc;

        internal NotificationService(Action<RallezaRegularNotificationApiModel> onRegularNotification)
        {
            _onRegularNotification = onRegularNotification;
        }

        /// <summary>
        /// An open, unexpired connection is kept unless forced; otherwise the old one is closed
        /// and a new one negotiated. Failures are logged; the next refresh tries again.
        /// </summary>
        internal async Task RefreshConnectionAndStartListening(WebService webService, bool force)
        {
            await _connectionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // A socket the server closed or that broke is no longer Open, so the next refresh
                // replaces it without force.
                if (!force && _socket?.State == WebSocketState.Open && DateTime.UtcNow < _expiresUtc)
                {
                    return;
                }

                // Done before negotiating so at most one socket exists; if negotiation then fails,
                // the service stays disconnected until a later refresh.
                await CloseConnectionCore().ConfigureAwait(false);

                var negotiate = webService == null ? null : await webService.NegotiateNotifications().ConfigureAwait(false);
                if (string.IsNullOrEmpty(negotiate?.Url))
                {
                    Log.Warning("Notifications negotiate returned no url");
                    return;
                }

                var socket = new ClientWebSocket();
                var cts = new CancellationTokenSource();
                try
                {
                    await socket.ConnectAsync(new Uri(negotiate.Url), cts.Token).ConfigureAwait(false);
                }
                catch
                {
                    // The new socket and source are not stored yet, so they are disposed here. The
                    // rethrow reaches the outer catch, which logs it, and the fields stay null.
                    socket.Dispose();
                    cts.Dispose();
                    throw;
                }

                _socket = socket;
                _listenCts = cts;
                // A missing expiration date means the address does not expire.
                _expiresUtc = negotiate.ExpirationDate == default(DateTime) ? DateTime.MaxValue : negotiate.ExpirationDate.ToUniversalTime();
                // Listen gets the local socket and token rather than the fields, which
                // CloseConnectionCore clears before it waits for this task.
                _listenTask = Task.Run(() => Listen(socket, cts.Token));
                Log.Information("Notifications websocket client connected");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Notifications websocket client connect failed");
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        public async Task CloseConnection()
        {
            await _connectionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await CloseConnectionCore().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to dispose websocket client");
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// Callers must hold _connectionLock. The fields are cleared first, so even a failure below
        /// leaves nothing for a later close to dispose twice.
        /// </summary>
        private async Task CloseConnectionCore()
        {
            var socket = _socket;
            var cts = _listenCts;
            var listenTask = _listenTask;
            _socket = null;
            _listenCts = null;
            _listenTask = null;
            if (socket == null)
            {
                return;
            }

            try
            {
                if (socket.State == WebSocketState.Open)
                {
                    // The close handshake is bounded at five seconds, so a silent server can't
                    // hold the lock.
                    using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, timeout.Token).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Notifications websocket close failed");
            }

            // Cancelling ends a pending ReceiveAsync. Listen swallows the cancellation, so
            // awaiting it does not throw, and the socket is disposed only after the read loop has
            // stopped.
            cts.Cancel();
            if (listenTask != null)
            {
                await listenTask.ConfigureAwait(false);
            }

            socket.Dispose();
            cts.Dispose();
            Log.Information("Notifications websocket client closed");
        }

        /// <summary>
        /// Reads messages until the server closes the socket or the connection is closed here.
        /// Never throws.
        /// </summary>
        private async Task Listen(ClientWebSocket socket, CancellationToken ct)
        {
            // A message longer than the buffer arrives over several receives: a 10000-byte message
            // takes at least three, each appended to the stream until EndOfMessage.
            var buffer = new byte[4096];
            try
            {
                while (socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(false);
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                Log.Information("Notifications websocket closed by the server: {status}", result.CloseStatus);
                                return;
                            }

                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        // Binary messages are read in full and dropped.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            // This runs on the listener's thread pool task, so the handler is
                            // called off the UI thread.
                            HandleMessage(Encoding.UTF8.GetString(message.ToArray()));
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (WebSocketException ex)
            {
                // The connection ends here and Listen does not reconnect; recovery is left to the
                // next refresh.
                Log.Warning(ex, "Notifications websocket connection lost");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Notifications websocket listen failed");
            }
        }

        /// <summary>
        /// Hands one JSON notification to the handler; a bad message is logged and skipped.
        /// </summary>
        internal void HandleMessage(string json)
        {
            try
            {
                // Date-like text (CreatedAt) stays as sent, as WebService reads it.
                var obj = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                // The JObject is read twice: once as the base model for BaseType, then as the
                // matching model.
                var baseType = obj.ToObject<RallezaNotificationApiModel>().BaseType;
                switch (baseType)
                {
                    case RallezaNotificationBaseType.Regular:
                        _onRegularNotification?.Invoke(obj.ToObject<RallezaRegularNotificationApiModel>());
                        break;
                    case RallezaNotificationBaseType.Command:
                        var command = obj.ToObject<RallezaCommandNotificationApiModel>();
                        Log.Information("Notification command {name} received; nothing handles it. Content: {content}", command.Name, command.Content);
                        break;
                    default:
                        Log.Warning("Notification of unknown type {baseType} skipped", baseType);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches bad JSON and handler exceptions alike, so one message can't end the
                // Listen loop.
                Log.Error(ex, "Handle notification message failed");
            }
        }
    }
}
