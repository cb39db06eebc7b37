using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.WebSockets;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using FentaZa.Core.Interfaces.Services;
using CALTANOR.Interfaces;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace CALTANOR.Utilities
{
    public class WebSocketHelper
    {
        CancellationTokenSource cts;
        private static ILogger logger = DependencyService.Get<ILogManager>().GetLogger();
        /// <summary>
        /// Read from the current client's state each time, so its value can change without any
        /// notice unless UpdateClientState is called.
        /// </summary>
        public bool IsConnected => client.State == WebSocketState.Open;
        private ILogService logService = DependencyService.Get<ILogService>();

        private ClientWebSocket client = new ClientWebSocket();
        public WebSocketHelper()
        {
            client = new ClientWebSocket();
            cts = new CancellationTokenSource();
            // The method is async void, so the constructor returns before the connection finishes,
            // and connect errors are handled only inside that method.
            ConnectToServerAsync(0);
        }
        public async void ConnectToServerAsync(int times)
        {
            try
            {
                // Disconnect always leaves client null, so the check below always builds a new
                // ClientWebSocket for this attempt.
                Disconnect();
                                if (client == null)
                {
                    client = new ClientWebSocket();
                }
                logger.Info("WebSocketHelper.ConnectToServerAsync  ENTRY   times=" + times.ToString() + "  client.State=" + client.State.ToString());
                await client.ConnectAsync(new Uri("ws://127.0.0.1:8080"), cts.Token);
                UpdateClientState();
            }
            catch (Exception e)
            {
                logger.Error(e, "WebSocketHelper.ConnectToServerAsync  " + e.Message);
                logService.SaveLog(CALTANOR.Shared.App.defaulDbPath, "[WebSocketHelper] Error:" + e.Message);
                // A failure with times other than 3 is only logged. At 3 the main page becomes the
                // kiosk error screen and one more attempt starts with times set to 4.
                if (times == 3)
                {
                    Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new NavigationPage(new CALTANOR.Shared.Views.KioskErrorScreen("Can not connect to devices", true)));
                    times += 1;
                    ConnectToServerAsync(times);
                }
            }
        }
        private void Disconnect()
        {
            if (client.State == WebSocketState.Open)
            {
                // CloseAsync is not awaited, so the close handshake may still be running when the
                // reference is dropped.
                client.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing connection", cts.Token);
            }
            client = null;
        }

        Task ReadMessage()
        {
            return null;
        }
        public async Task<string> GetMessageAsync()
        {
            var buffer = new ArraySegment<byte>(new byte[4096]);
            var messageBytes = new List<byte>();
            WebSocketReceiveResult result;
            do
            {
                // A message can span several receives; each fills at most the 4096-byte buffer,
                // and the loop runs until EndOfMessage. The bytes are decoded once at the end, so a
                // character split across two receives stays whole.
                result = await client.ReceiveAsync(buffer, cts.Token);
                messageBytes.AddRange(buffer.Skip(buffer.Offset).Take(result.Count));
            } while (!result.EndOfMessage);
            var message = Encoding.UTF8.GetString(messageBytes.ToArray());
            // A binary or close message is still read in full, but the method then returns null
            // instead of the decoded text.
            return (result.MessageType == WebSocketMessageType.Text) ? message : default;
        }
        public void SendMessageAsync(string message)
        {
            var messageBytes = Encoding.UTF8.GetBytes(message);
            var toSend = new ArraySegment<byte>(messageBytes);
            // Wait blocks the calling thread until the frame is sent, and a send failure surfaces
            // as an AggregateException.
            client.SendAsync(toSend, WebSocketMessageType.Text, true, cts.Token).Wait();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        bool CanSendMessage(string message)
        {
            return IsConnected && !string.IsNullOrEmpty(message);
        }
        public void UpdateClientState()
        {
            // The name is passed explicitly because CallerMemberName would otherwise supply
            // UpdateClientState.
            OnPropertyChanged(nameof(IsConnected));
            Console.WriteLine("******************************\n");
            Console.WriteLine($"Websocket state {client.State}\n");
            Console.WriteLine("******************************\n");
        }
        /// <summary>
        /// When no name is given, the compiler supplies the calling member's name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
                        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
