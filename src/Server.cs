/*
 * Runs a UDP game relay on a background thread. Start opens a log file, creates the player list
 * and one Cars snapshot per tracked Transform, then starts ThreadServerUDP on port 9300. The
 * thread loop receives one datagram at a time and splits it on ';'. A packet of type 0 registers
 * an unknown UID. Any other game packet rewrites the stored records and is answered with every
 * record joined together. The player list is shared with the main thread, and the thread locks it
 * while editing. The pps and size counters are written by the thread and logged and reset by
 * Update once per second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine.UI;


/// <summary>
/// State of one connected client. playerData holds the record already serialized as ';'-separated
/// fields ending in '#', so that replies can join records without formatting them again.
/// </summary>
class Player
{
	public int UID;
	public int packetId;
	public string playerData;
	/// <summary>
	/// Compared against the current packet time; a record unrefreshed for more than 10 seconds is
	/// removed by the sweep.
	/// </summary>
	public DateTime lastUpdate;
	public DateTime dieTime;
}

/// <summary>
/// Snapshot of a tracked Transform: its world position and its rotation as Euler angles.
/// </summary>
class Cars
{
	public Vector3 position;
	public Vector3 rotation;
}

class Server : MonoBehaviour 
{

	public Text txtData;
	public Text txtLog;
	public Text txtPPS;

	/// <summary>
	/// Static and shared by the Unity main thread and the UDP thread; the UDP thread holds its lock
	/// while reading or editing records.
	/// </summary>
	private static List<Player> playerList;

	public Transform[] tCars;
	/// <summary>
	/// Parallel to tCars: listCars[i] mirrors tCars[i], with the same length set in Start.
	/// </summary>
	private Cars[] listCars;

	/// <summary>
	/// Incremented once per received datagram by the UDP thread; Update logs it and resets it each
	/// second.
	/// </summary>
	int pps;
	int size;

	private string serverData = string.Empty;

	Thread _t1;

	byte[] split = {35};
	string sep = ";";

	int port = 9000;
	/// <summary>
	/// Loop condition of the UDP thread; clearing it ends the loop at its next check, after the
	/// blocking receive returns.
	/// </summary>
	public bool threadON = true;
	int count;

	int nbPacket;

	/// <summary>
	/// Starts at DateTime's default value, so the first non-join packet always triggers a
	/// stale-player sweep.
	/// </summary>
	DateTime lastCheckDelete;
	DateTime currentTime;
	/// <summary>
	/// Seconds accumulated by Update since the last log line.
	/// </summary>
	float dt;
	StreamWriter file;
	
	// Use this for initialization
	void Start () 
	{

		if(Application.platform == RuntimePlatform.LinuxPlayer)
		{
			threadON = true;	
		}

		// Relative path, resolved against the process working directory.
		file = new System.IO.StreamWriter("./test.log");
		file.WriteLine("START");

		file.AutoFlush = true;
		playerList = new List<Player>();

		listCars = new Cars[tCars.Length];

		for(int i=0;i<tCars.Length;i++)
		{
			listCars[i] = new Cars();
		}

		// Keeps Update and logging running while the window is unfocused.
		Application.runInBackground = true;

		if(threadON)
		{
			var t =  new Thread(() => ThreadServerUDP(9300));
	        t.Start();
		}
	}

	/// <summary>
	/// Each iteration handles exactly one datagram and sends exactly one reply, which goes to the
	/// last sender that ServerUDP recorded. Any exception is caught and logged, so one bad packet
	/// does not end the loop.
	/// </summary>
	public void ThreadServerUDP(int _port)
	{
		Stopwatch sw = new Stopwatch();
		int uid;
		int packetType;
		int nbSwitch = 0;
		// Stays 0 in this method, so every new record stores 0 in that slot.
		int timeOffset = 0;
		int r;
		int index;
		int time;
		

		ServerUDP serverUDP = new ServerUDP();
		serverUDP.InitServer(_port);

		currentTime = DateTime.UtcNow;
		
		StringBuilder sb = new StringBuilder(50); 

		while(threadON)
		{
            try
            {

                sw.Start();
                string recvData = serverUDP.receiveUDP();
                string[] fullData = recvData.Split(';');
                string sendData = string.Empty; 
                pps++;
                currentTime = DateTime.UtcNow;

                // Game packets need more than 10 fields. Shorter messages are only checked for
                // PING.
                if (fullData.Length > 10)
                {
                    // TryParse leaves 0 when parsing fails, so an unparsable type is handled as a
                    // join request.
                    int.TryParse(fullData[0], out packetType);
                    int.TryParse(fullData[1], out uid);




                    lock (playerList)
                    {
                        // Join: the UID is added only if it is absent. A repeated join leaves
                        // sendData empty, so it is answered with "R".
                        if (packetType == 0)
                        {
                            index = -1;
                            for (int i = 0; i < playerList.Count; i++)
                            {
                                if (playerList[i].UID == uid)
                                {
                                    index = i;
                                    break;
                                }
                            }

                            if (index < 0)
                            {

                                sendData = uid + "!";

                                Player p = new Player();
                                p.UID = uid;
                                // Example: the packet "0;42;a;b;c;d;e;f;g;h;i;j;k" stores
                                // "42;a;b;c;d;e;f;g;h;i;0;k#". Packet field 11 is dropped, and
                                // timeOffset is inserted in its place.
                                p.playerData = uid + ";" + fullData[2] + ";" + fullData[3] + ";" +
                                fullData[4] + ";" + fullData[5] + ";" + fullData[6] + ";" + fullData[7] + ";" +
                                fullData[8] + ";" + fullData[9] + ";" + fullData[10] + ";";
                                p.playerData += timeOffset + ";";
                                p.playerData += fullData[12];
                                p.playerData += "#";
                                p.lastUpdate = currentTime;
                                playerList.Add(p);

                            }

                        }
                        else
                        {
                            int typeShoot;
                            // A positive packet field 6 is treated as the UID of a second player
                            // whose record is also rewritten.
                            int.TryParse(fullData[6], out typeShoot);
                            bool foundPlayer = false;
                            bool foundPlayer2 = false;
                            //Update each players position
                            if (typeShoot > 0)
                            {
                                // A single pass updates both the target's record and the sender's
                                // record, and stops early once both are found.
                                for (int i = 0; i < playerList.Count; i++)
                                {

                                    if (playerList[i].UID == typeShoot)
                                    {
                                        string[] playerValue = playerList[i].playerData.Split(';');
                                        int.TryParse(playerValue[7], out time);
                                        time -= nbSwitch;
                                        // The target keeps fields 0–4 of its own record, takes
                                        // packet fields 5, 6, 10 and 11, and keeps its stored
                                        // field 7 minus nbSwitch. Its lastUpdate is not refreshed,
                                        // so only its own packets keep it alive.
                                        playerList[i].playerData = playerValue[0] + ";" + playerValue[1] + ";" + playerValue[2] + ";" + playerValue[3] + ";" + playerValue[4] + ";";
                                        playerList[i].playerData += fullData[5] + ";";
                                        playerList[i].playerData += fullData[6] + ";";
                                        playerList[i].playerData += time + ";";
                                        playerList[i].playerData += fullData[10] + ";";
                                        playerList[i].playerData += fullData[11];
                                        playerList[i].playerData += "#";
                                        foundPlayer = true;
                                    }
                                    else if (playerList[i].UID == uid)
                                    {
                                        string[] playerValue = playerList[i].playerData.Split(';');
                                        int.TryParse(playerValue[7], out time);
                                        // The sender's record is rebuilt from packet fields 2–7,
                                        // 10 and 11, and its stored field 7 is kept. A sender that
                                        // never joined matches nothing here, yet still receives
                                        // the full list.
                                        playerList[i].playerData = uid + ";" + fullData[2] + ";" + fullData[3] + ";" + fullData[4] + ";" + fullData[5] + ";";
                                        playerList[i].playerData += fullData[6] + ";";
                                        playerList[i].playerData += fullData[7] + ";";
                                        playerList[i].playerData += time + ";";
                                        playerList[i].playerData += fullData[10] + ";";
                                        playerList[i].playerData += fullData[11];
                                        playerList[i].playerData += "#";
                                        playerList[i].lastUpdate = currentTime;
                                        foundPlayer2 = true;
                                    }
                                    if (foundPlayer && foundPlayer2)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                for (int i = 0; i < playerList.Count; i++)
                                {
                                    if (playerList[i].UID == uid)
                                    {
                                        string[] playerValue = playerList[i].playerData.Split(';');
                                        int.TryParse(playerValue[7], out time);
                                        int.TryParse(playerValue[6], out index);
                                        playerList[i].playerData = uid + ";" + fullData[2] + ";" + fullData[3] + ";" + fullData[4] + ";" + fullData[5] + ";";
                                        playerList[i].playerData += fullData[6] + ";";
                                        playerList[i].playerData += fullData[7] + ";";

                                        playerList[i].playerData += time + ";";
                                        playerList[i].playerData += fullData[10] + ";";
                                        playerList[i].playerData += fullData[11];

                                        playerList[i].playerData += "#";
                                        playerList[i].lastUpdate = currentTime;
                                        break;
                                    }
                                }
                            }

                            // Runs at most once a second and removes only the first record that
                            // has been silent for over 10 seconds. Three stale players therefore
                            // disappear over about three seconds of incoming traffic.
                            if ((currentTime - lastCheckDelete).TotalSeconds > 1)
                            {
                                lastCheckDelete = currentTime;

                                r = -1;
                                for (int i = 0; i < playerList.Count; i++)
                                {
                                    if ((currentTime - playerList[i].lastUpdate).TotalSeconds > 10)
                                    {
                                        r = i;
                                        break;
                                    }
                                }
                                if (r > -1)
                                {
                                    playerList.RemoveAt(r);
                                }
                            }



                            // The capacity assumes about 50 characters per record.
                            StringBuilder sb2 = new StringBuilder(playerList.Count * 50);

                            for (int i = 0; i < playerList.Count; i++)
                            {
                                sb2.Append(playerList[i].playerData);
                            }

                            // '*' ends the list. Clients split on '*' first and then on '#'.
                            sb2.Append("*");

                            sendData = sb2.ToString();
                        }
                    }


                }
                else
                {
                    // on vérifie si le packet recus est un PING. Si oui, on envois juste le nombre de joueur en cours
                    if(recvData.Equals("PING"))
                    {
                        sendData = string.Empty + playerList.Count;
                    }
                }


                // Every datagram gets a reply, and an empty answer becomes "R".
                if (sendData.Length == 0)
                {
                    sendData = "R";
                }


                // Retourne la taille du packet que le serveur à envoyé
                size = serverUDP.sendUDP(sendData);

                sw.Stop();
                sw.Reset() ;

            }
            catch (Exception e)
            {
                // Only the stack trace is written, and the loop then continues with the next
                // datagram.
                file.WriteLine("" + e.StackTrace);

            }
		}
	}


	// Update is called once per frame
	void Update () 
	{
		// une fois par seconde on écrit dans le fichier le nombre de packet traité
		dt += Time.deltaTime;
		
		// Resetting to 0 rather than subtracting 1 drops the fraction above one second.
		if(dt > 1)
		{
			dt = 0;

			file.WriteLine("PPS:"+ pps + " Size:" + size+ " P:" + playerList.Count + " t:");
			pps = 0;
			size = 0;
		}

		for(int i=0;i<listCars.Length;i++)
		{
			// Copied every frame so listCars always holds the latest transform state.
			listCars[i].position = tCars [i].position;
			listCars [i].rotation = tCars [i].rotation.eulerAngles;
		}



		count++;

	}

	private void OnApplicationQuit()
	{
		file.Close();
		threadON = false;
	}

	/// <summary>
	/// Clears threadON, waits half a second, then quits the application.
	/// </summary>
	private IEnumerator QuitTheGame()
	{
		threadON = false;
		yield return new WaitForSeconds(0.5f);

		Application.Quit();
		yield return null;
	}




}
