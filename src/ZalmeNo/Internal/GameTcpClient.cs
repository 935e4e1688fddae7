/*
 * Wraps a TcpClient whose calls must come in the order Init, CreateClient, Connect. Connect only
 * starts the connection and discards its task, so Connected reads false until the attempt
 * completes. Flush does nothing while the client is not connected.
 */
using System;
using System.Net.Sockets;

namespace ZalmeNo.Internal
{
    public class GameTcpClient
    {
        public Action<byte[]> OnReceiveEvent;

        private TcpConfig _config;
        private TcpClient _client;

        public bool Connected => _client != null && _client.Connected;

        public void Init(TcpConfig config)
        {
            _config = config;
        }

        public void CreateClient()
        {
            _client = new TcpClient();
        }

        public void Connect()
        {
            _ = _client.ConnectAsync(_config.Host, _config.Port);
        }

        public void Flush()
        {
            if (Connected)
                _client.GetStream().Flush();
        }

        public void Disconnect()
        {
            _client?.Close();
        }
    }
}
