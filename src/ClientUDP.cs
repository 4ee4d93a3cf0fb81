using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class ClientUDP
{
	Socket socket;
	IPEndPoint server;
	// replies can be several kB long
	byte[] data = new byte[65536];

	public ClientUDP(string ip, int port)
	{
		server = new IPEndPoint(IPAddress.Parse(ip), port);
	}

	public void ConnectToServer(int timeout)
	{
		socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		socket.ReceiveTimeout = timeout;
		socket.Connect(server);
	}

	// Sends one datagram and returns the reply, or "KO:" and the error on a time-out or a refused peer.
	public byte[] ExchangeData(byte[] dataToSend)
	{
		try
		{
			socket.Send(dataToSend);
			int size = socket.Receive(data);
			byte[] received = new byte[size];
			Array.Copy(data, received, size);
			return received;
		}
		catch (SocketException e)
		{
			return Encoding.ASCII.GetBytes("KO:" + e.SocketErrorCode);
		}
	}
}
