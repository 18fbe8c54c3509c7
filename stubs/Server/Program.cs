// Stand-in for the collaboration server: it passes every packet of a client on to the other
// clients, and sends each line typed on its console to every client as a STARTANIM packet.
// Usage: SYROFEN.Server <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SYROFEN.Server
{
    class Program
    {
        private static readonly List<ClientData> clients = new List<ClientData>();

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on port " + args[0] + ". Type an animation set's name to start it on every client.");
            Thread acceptThread = new Thread(() => Accept(listener));
            acceptThread.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                MemoryStream packet = new MemoryStream();
                byte[] name = Encoding.UTF8.GetBytes(line);
                packet.Write(BitConverter.GetBytes((int)CommandType.STARTANIM), 0, 4);
                packet.Write(BitConverter.GetBytes(name.Length), 0, 4);
                packet.Write(name, 0, name.Length);
                SendToAllBut(null, packet.ToArray());
            }
            acceptThread.Join();
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                ClientData client = new ClientData();
                client.TCPSocket = listener.AcceptSocket();
                client.Name = client.TCPSocket.RemoteEndPoint.ToString();
                client.DataReceived += SendToAllBut;
                client.ClientDisconnected += Forget;
                lock (clients) clients.Add(client);
                Console.WriteLine("Client " + client.Name + " connected.");
                client.ReceiveData();
            }
        }

        private static void SendToAllBut(ClientData sender, byte[] data)
        {
            lock (clients)
            {
                foreach (ClientData client in clients)
                {
                    if (client != sender)
                        client.SendData(data, data.Length);
                }
            }
        }

        private static void Forget(ClientData client)
        {
            lock (clients) clients.Remove(client);
            Console.WriteLine("Client " + client.Name + " left.");
        }
    }
}
