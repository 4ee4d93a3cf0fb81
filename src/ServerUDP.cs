using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class ServerUDP : MonoBehaviour 
{
	Socket newsock;
	EndPoint Remote; 
	IPEndPoint sender;
	byte[] data = new byte[1024];
	int size;
		 
	public void InitServer(int port)
	{

		// Binds on all IPv4 interfaces.
		IPEndPoint ipep = new IPEndPoint( IPAddress.Any, port);
		newsock= new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		newsock.Bind(ipep);
		sender = new IPEndPoint(IPAddress.Any, 0 ); //initialise l'addresse IP du client, à remplir lors du reveiceFrom
		// Remote is overwritten by every ReceiveFrom, so sends always go to the sender of the last
		// datagram.
		Remote = sender; //adapte le sender en format endPoint pour SendTo
	}
	public int sendUDP(string dataToSend)
	{
		// Returns the UTF-8 byte count, which can exceed the string length.
		data = Encoding.UTF8.GetBytes(dataToSend);
		newsock.SendTo(data, data.Length, SocketFlags.None, Remote);
		return data.Length;
	}
	public void sendUDP2(byte[] dataToSend, int size)
	{
		newsock.SendTo(dataToSend, size, SocketFlags.None, Remote);
	}

	public string receiveUDP()
	{
		// A fresh 1024-byte buffer per call; larger datagrams do not fit.
		data = new byte[1024];   
		size = newsock.ReceiveFrom(data, ref Remote);     // cette fonction marche aussi pour TCP
		return Encoding.UTF8.GetString(data, 0, size); 
	}
	public byte[] receiveUDP2()
	{
		data = new byte[1024];      
		size = newsock.ReceiveFrom(data, ref Remote);     // cette fonction marche aussi pour TCP
		// Trimmed to the received length so callers get only the payload.
		System.Array.Resize(ref data, size);
		return data; 
	}
}
