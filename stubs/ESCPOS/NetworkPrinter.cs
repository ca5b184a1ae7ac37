// Stand-in for the ESCPOS receipt-printing package, which no registry serves: a receipt printer
// reached over TCP (raw port, usually 9100), as Helper/TerminalPrinting.cs opens it.
using System;
using System.Net.Sockets;

namespace ESCPOS
{
    public class NetworkPrinter : IDisposable
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;

        public NetworkPrinter(string ipAddress, int port)
        {
            _client = new TcpClient();
            _client.Connect(ipAddress, port);
            _stream = _client.GetStream();
        }

        public void Write(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Shutting down the send side first lets the printer read everything before the close.
            _client.Client.Shutdown(SocketShutdown.Send);
            _stream.Dispose();
            _client.Close();
        }
    }
}
