// Stand-in for the SimpleTCP package (not served by the registry): only the members that
// SocketLibrary calls, over a real TcpListener.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SimpleTCP
{
    /// <summary>
    /// A TCP server that raises DataReceived for each chunk read from any client, on that client's
    /// background thread. It listens on every address, or on the one named by the environment
    /// variable SIMPLETCP_LISTEN_ADDRESS.
    /// </summary>
    public class SimpleTcpServer
    {
        public const string ListenAddressVariable = "SIMPLETCP_LISTEN_ADDRESS";

        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public event EventHandler<TcpClient> ClientConnected;
        public event EventHandler<TcpClient> ClientDisconnected;
        public event EventHandler<Message> DataReceived;

        public SimpleTcpServer Start(int port, bool noDelay)
        {
            string address = Environment.GetEnvironmentVariable(ListenAddressVariable);
            listener = new TcpListener(string.IsNullOrEmpty(address) ? IPAddress.Any : IPAddress.Parse(address), port);
            listener.Start();

            TcpListener acceptingListener = listener;
            new Thread(() => Accept(acceptingListener, noDelay)) { IsBackground = true }.Start();
            return this;
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            lock (clients)
            {
                clients.ForEach(client => client.Close());
                clients.Clear();
            }
        }

        /// <summary>
        /// Writes the UTF-8 bytes of the text to every connected client.
        /// </summary>
        public void Broadcast(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.GetStream().Write(bytes, 0, bytes.Length);
                }
            }
        }

        private void Accept(TcpListener acceptingListener, bool noDelay)
        {
            try
            {
                while (true)
                {
                    TcpClient client = acceptingListener.AcceptTcpClient();
                    client.NoDelay = noDelay;
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    ClientConnected?.Invoke(this, client);
                    new Thread(() => Read(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Read(TcpClient client)
        {
            byte[] buffer = new byte[8192];
            try
            {
                NetworkStream stream = client.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);
                    DataReceived?.Invoke(this, new Message(data));
                }
            }
            catch (Exception)
            {
                // The connection was reset or closed by Stop.
            }
            lock (clients)
            {
                clients.Remove(client);
            }
            client.Close();
            ClientDisconnected?.Invoke(this, client);
        }
    }

    /// <summary>
    /// One chunk of bytes read from a client.
    /// </summary>
    public class Message
    {
        internal Message(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        public string MessageString => Encoding.UTF8.GetString(Data);
    }
}
