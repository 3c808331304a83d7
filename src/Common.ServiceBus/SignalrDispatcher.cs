/*
 * Tells a SignalR hub about created, updated and deleted items by invoking its hub methods with
 * the id as a string. Start builds the connection and proxy, and it must run before any send or
 * Stop, because they use those fields. Each send connects if needed, and on any failure reconnects
 * and retries once; an error from the retry reaches the caller.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;

namespace Common.ServiceBus
{
    public class SignalrDispatcher
    {
        private readonly string _hubName;

        private readonly string _url;

        private HubConnection _hubConnection;

        private IHubProxy _hubProxy;

        public SignalrDispatcher(string url, string hubName)
        {
            _url = url;
            _hubName = hubName;
        }

        public void Start()
        {
            GetSignalRHubConnection(_url, _hubName);
            // The start task is not awaited, so Start returns before the connection is
            // established.
            _hubConnection.Start();
        }

        public void Stop()
        {
            _hubConnection.Stop();
        }

        private void GetSignalRHubConnection(string url, string hubName)
        {
            _hubConnection = new HubConnection(url);
            // The TimeSpan arguments are days, hours, minutes and seconds, so the transport gets
            // 30 minutes to connect.
            _hubConnection.TransportConnectTimeout = new TimeSpan(0, 0, 30, 0);
            _hubProxy = _hubConnection.CreateHubProxy(hubName);
        }

        public async Task SendCreateMessage(Guid id)
        {
            await StartHub();
            try
            {
                await _hubProxy.Invoke("Create", id.ToString());
            }
            catch
            {
                // A failed invoke may mean the connection dropped, so reconnect before the single
                // retry.
                await StartHub();
                await _hubProxy.Invoke("Create", id.ToString());
            }
        }

        private async Task StartHub()
        {
            // Starts only when not connected, so repeated sends reuse one open connection.
            if (_hubConnection.State != ConnectionState.Connected)
                await _hubConnection.Start();
        }

        public async Task SendUpdateMessage(Guid id)
        {
            await StartHub();
            try
            {
                await _hubProxy.Invoke("Update", id.ToString());
            }
            catch
            {
                await StartHub();
                await _hubProxy.Invoke("Update", id.ToString());
            }
        }

        public async Task SendDeleteMessage(Guid id)
        {
            await StartHub();
            try
            {
                await _hubProxy.Invoke("Delete", id.ToString());
            }
            catch
            {
                await StartHub();
                await _hubProxy.Invoke("Delete", id.ToString());
            }
        }
    }
}
