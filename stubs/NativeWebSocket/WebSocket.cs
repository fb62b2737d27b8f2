// Replacement of the NativeWebSocket library (not on NuGet), on System.Net.WebSockets.ClientWebSocket:
// the members that Connection and DeepgramTranscription call. Received messages queue until
// DispatchMessageQueue, which the caller runs each frame on the main thread.
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }

    public enum WebSocketCloseCode { NotSet = 0, Normal = 1000, Away = 1001, Abnormal = 1006 }

    public delegate void WebSocketOpenEventHandler();
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

    public class WebSocket
    {
        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        private readonly Uri uri;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly ConcurrentQueue<Action> received = new ConcurrentQueue<Action>();
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public WebSocket(string url)
        {
            uri = new Uri(url);
        }

        public WebSocketState State => socket.State switch
        {
            System.Net.WebSockets.WebSocketState.Open => WebSocketState.Open,
            System.Net.WebSockets.WebSocketState.CloseSent or System.Net.WebSockets.WebSocketState.CloseReceived => WebSocketState.Closing,
            System.Net.WebSockets.WebSocketState.None or System.Net.WebSockets.WebSocketState.Connecting => WebSocketState.Connecting,
            _ => WebSocketState.Closed
        };

        /// <summary>
        /// Completes once the connection is open; messages are then read in the background.
        /// </summary>
        public async Task Connect()
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
                OnClose?.Invoke(WebSocketCloseCode.Abnormal);
                return;
            }
            OnOpen?.Invoke();
            // Receive runs without being awaited, so Connect's task ends as soon as the socket
            // opens; the NativeWebSocket library awaits its receive loop inside Connect, so there
            // that task ends only when the connection closes.
            _ = Task.Run(Receive);
        }

        private async Task Receive()
        {
            var buffer = new byte[8192];
            var message = new System.IO.MemoryStream();
            try
            {
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        byte[] data = message.ToArray();
                        message.SetLength(0);
                        received.Enqueue(() => OnMessage?.Invoke(data));
                    }
                }
            }
            catch (Exception e)
            {
                received.Enqueue(() => OnError?.Invoke(e.Message));
            }
            var code = (WebSocketCloseCode)(int)(socket.CloseStatus ?? WebSocketCloseStatus.Empty);
            received.Enqueue(() => OnClose?.Invoke(socket.CloseStatus == null ? WebSocketCloseCode.Abnormal : code));
        }

        public Task Send(byte[] bytes)
        {
            return SendAsync(bytes, WebSocketMessageType.Binary);
        }

        public Task SendText(string message)
        {
            return SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);
        }

        private async Task SendAsync(byte[] bytes, WebSocketMessageType type)
        {
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(bytes, type, true, CancellationToken.None);
            }
            finally
            {
                sending.Release();
            }
        }

        public async Task Close()
        {
            if (socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
        }

        /// <summary>
        /// Raises the events of the messages received since the last call, on the caller's thread.
        /// </summary>
        public void DispatchMessageQueue()
        {
            while (received.TryDequeue(out Action raise))
            {
                raise();
            }
        }
    }
}
