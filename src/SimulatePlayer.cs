/*
 * Simulates one moving player that talks to the UDP server on port 9300. Start builds a
 * compressor, picks a random start position, direction and UID, connects a ClientUDP and starts a
 * background thread. Update moves the position and stamps timeThread each frame. The thread reads
 * those fields, sends a compressed frame roughly every 10 ms and parses the reply. It stops itself
 * once timeThread goes stale, so it ends about a second after Update stops running.
 */
using UnityEngine;
using Compressor;
using System.Diagnostics;
using System;
using System.Text;
using System.Threading;

public class SimulatePlayer : MonoBehaviour {


	public bool modeLocal = false;

	int UID;


	int playerNumber;
	/// <summary>
	/// Counts instances that have run Start.
	/// </summary>
	public static int nextID;
	ClientUDP clientUDP;
	Thread _t1;
	
	bool t1Enabled;

	/// <summary>
	/// Heartbeat in ticks; it is written by Update and read by the thread to decide when to stop.
	/// </summary>
	long timeThread;
	int movement = 1;
	
	int rotY;
	int cockpitAngleX;
	int cockpitAngleY;
	int speed;
	int life;
	int pingToSend;
	int typeAttack;
	int enemyUIDHit;

	float posX;
	float posY;
	float posZ;

	int sensX = 1;
	int sensZ = 1;
	/// <summary>
	/// Set from server replies that start with '!', and mixed into the rd value of each frame.
	/// </summary>
	int secure;

	public Compressor.CompressorTree compress;

	/// <summary>
	/// Shared by all instances; each thread adds one per frame it sends.
	/// </summary>
	public static int count;
	// Use this for initialization
	void Start () 
	{

		compress = new Compressor.CompressorTree();
		// The compressor is built once from this fixed sample text before any frame is encoded.
		compress.Build("1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ.*@- |_+,!&%=/#;?()786;192736;0;192711;224;-2;21;1;3;100;1;0#147;92878;0;105878;0;0;0;1;0;100;0;0#412;271216;0;139784;0;0;0;1;0;100;0;0#627;164216;0;279216;0;0;0;1;0;100;0;0#952;99878;0;210122;0;0;0;1;0;100;0;0#806;193122;0;27761;0;0;0;1;0;100;0;0#664;250405;0;259405;0;0;0;1;0;100;0;0#429;146878;0;280878;0;0;0;1;0;100;0;0#518;186878;0;291878;0;0;0;1;0;100;0;0#122;279878;0;273122;0;0;0;1;0;100;0;0#304;151122;0;263122;0;0;0;1;0;100;0;0#98;112779;0;309779;0;0;0;1;0;100;0;0#576;126779;0;76221;0;0;0;1;0;100;0;0#882;24221;0;205779;0;0;0;1;0;100;0;0#486;171221;0;35221;0;0;0;1;0;100;0;0#587;340872;0;230872;0;0;0;1;0;100;0;0#187;329779;0;237779;0;0;0;1;0;100;0;0#693;233559;0;341441;0;0;0;1;0;100;0;0#588;302221;0;164779;0;0;0;1;0;100;0;0#422;235868;0;277132;0;0;0;1;0;100;0;0#182;236221;0;329779;0;0;0;1;0;100;0;0#853;206439;0;315439;0;0;0;1;0;100;0;0#534;59439;0;174561;0;0;0;1;0;100;0;0#894;266561;0;253561;0;0;0;1;0;100;0;0#155;182561;0;194439;0;0;0;1;0;100;0;0#308;86024;0;147976;0;0;0;1;0;100;0;0#917;135829;0;188829;0;0;0;1;0;100;0;0#11;100024;0;184976;0;0;0;1;0;100;0;0#389;123171;0;147829;0;0;0;1;0;100;0;0#986;224976;0;93024;0;0;0;1;0;100;0;0#126;245442;0;329558;0;0;0;1;0;100;0;0#224;136209;0;72791;0;0;0;1;0;100;0;0#961;202944;0;64056;0;0;0;1;0;100;0;0#326;275791;0;132791;0;0;0;1;0;100;0;0#840;319056;0;125944;0;0;0;1;0;100;0;0#551;308209;0;225791;0;0;0;1;0;100;0;0#971;197791;0;332791;0;0;0;1;0;100;0;0#552;174791;0;140791;0;0;0;1;0;100;0;0#************************************************");

		// The integer overload excludes its maximum, so start coordinates range from 0 to 999.
		posX = UnityEngine.Random.Range(0,1000);
		posY = 0;
		posZ = UnityEngine.Random.Range(0,1000);

		if(UnityEngine.Random.Range(0,100) < 50) sensX = 1;
		else sensX = -1;

		if(UnityEngine.Random.Range(0,100) < 50) sensZ = 1;
		else sensZ = -1;
		
		nextID ++;
		// UID may be negative, because the range covers the whole int span except int.MaxValue.
		UID = UnityEngine.Random.Range(int.MinValue,int.MaxValue);

		if (modeLocal)
		{
			clientUDP = new ClientUDP("127.0.0.1", 9300);
		}
		else
		{
			clientUDP = new ClientUDP("203.0.113.10", 9300);
		}
			
		clientUDP.ConnectToServer(300);

		
		t1Enabled = true;
		_t1 = new Thread(new ThreadStart(threadSocketUDP));
        _t1.Start();
	}
	
	// Update is called once per frame
	void Update () 
	{

		timeThread = DateTime.UtcNow.Ticks;

		// Direction flips only after a bound is crossed, so a coordinate can pass 0 or 1000 by one
		// frame's step.
		if(posX > 1000)
		{
			sensX = - 1;
		}

		if(posX < 0)
		{
			sensX = 1;
		}
		
		if(posZ > 1000)
		{
			sensZ = - 1;
		}

		if(posZ < 0)
		{
			sensZ = 1;
		}

		// Each axis moves 10 units per second.
		posX += sensX*Time.deltaTime*10;
		posZ += sensZ*Time.deltaTime*10;

	}

	void threadSocketUDP()
	{

	    Stopwatch sw = Stopwatch.StartNew();
	    timeThread = DateTime.UtcNow.Ticks;




		while(t1Enabled)
		{
			
			// Ends the thread once Update has not stamped timeThread for over one second, which is
			// 10,000,000 ticks.
			if (DateTime.UtcNow.Ticks - timeThread > TimeSpan.TicksPerSecond) 
			{
				t1Enabled = false;
			}
			else
			{


					// position
				int valueX = Mathf.RoundToInt(posX * 1000);
				// Coordinates are sent as integers scaled by 1000, so 12.3456 becomes 12346.
				int valueZ = Mathf.RoundToInt(posZ * 1000);


					//mathfRandom

				int rd = (secure + UID + valueX + valueZ) % 13 + 3 * ((secure + UID + valueX + valueZ) % 2)
					+ (secure + UID + valueX + valueZ) % 4;

					//trame

				string clientData =
					playerNumber + ";" +
					UID  + ";" +
					 valueX + ";" +
					Mathf.Round(posY * 1000) + ";" +
					 valueZ + ";" +
					 rotY + ";" +
						  (-cockpitAngleX / 4) + ";" +
					       (cockpitAngleY / 4) + ";" +
					    movement + ";" +
					    Mathf.RoundToInt(speed) + ";" +
					     life + ";" +
					  pingToSend + ";" +
					    typeAttack + ";" +
						rd +
						"*" + enemyUIDHit + "*";

				// conpression de la trame
				byte[] bData = compress.EncodeToBytes(clientData);


				// Interlocked is needed because every instance's thread increments the same static
				// counter.
				Interlocked.Increment(ref count);

				// envoie de la trame et recupération de celle du serveur
				byte[] server;
				server = clientUDP.ExchangeData(bData);







				// décodage de la trame du serveur

				string[] fullData;

				string serverData = Encoding.UTF8.GetString (server, 0, server.Length);


					// A reply starting with '!' carries playerNumber in field 1 and secure in
					// field 2.
					if (serverData.StartsWith ("!")) 
					{
						fullData = serverData.Split (';');
						int.TryParse (fullData [1], out playerNumber);
						int.TryParse (fullData [2], out secure);
					} 
					else 
					{
						if (serverData.StartsWith ("KO:")) 
						{
							// Le joueur est déjà enregistré sous un autre UID
						}


						// Only the part before the first '*' is read. The Length - 1 bound skips
						// the empty piece after the last '#'.
						fullData = serverData.Split('*');

						string[] serverCar = fullData[0].Split('#');

						for (int i = 0; i < serverCar.Length - 1; i++) 
						{
							string[] value = serverCar[i].Split(';');



							// Records with at least 12 fields are parsed, but only their UID is
							// read.
							if (value.Length >= 12) 
							{


									int uidServer;
				      			    int.TryParse(value[0], out uidServer);


								} 





						}
					}
				
			}

			// Caps each thread at about 100 frames per second.
			Thread.Sleep(10);

			UnityEngine.Debug.Log(UID + ":" + count);



		 }


	}



}
