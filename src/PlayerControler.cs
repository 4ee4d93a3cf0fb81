/*
 * Drives the local mech from player input, animates the cockpit and HUD, and syncs game state with
 * a server over UDP from a background thread. Start builds the shared lists and the compressor,
 * connects, and starts threadSocketUDP. Each pass of that thread packs position, queued hits and
 * fired missiles into a text record, compresses it, exchanges it, and parses the reply into lists
 * of other players, drones and missiles. Update, LateUpdate and FixedUpdate on the main thread
 * fill the outgoing lists and turn incoming entries into spawned objects, with lock statements on
 * the lists. FixedUpdate copies the position into posX/posY/posZ for the thread, and Update
 * refreshes timeThread, which the thread checks to stop itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Compressor;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CinematicEffects;
using UnityStandardAssets.ImageEffects;
using System.Net.Sockets;
using System;
using System.Text;
using System.Threading;
 
/// <summary>
/// Start fetches InputControl, Rigidbody and AudioSource with GetComponent, so all three must sit
/// on the same GameObject.
/// </summary>
public class PlayerControler : MonoBehaviour {
 
	//Variables for movements

	enum movementType {forward, back, turnL, turnR, idle, run, die, left, right};
 
	/// <summary>
	/// Set only to idle or die; die is used so that movement becomes 9 once after death.
	/// </summary>
	private movementType currentMove;
	/// <summary>
	/// Movement code sent to the server: 0 idle, 1 walk, 2 run, 9 dead, as set in FixedUpdate.
	/// </summary>
	private int movement;
	/// <summary>
	/// Attack code sent to the server: 0 when not firing, 1 while the guns fire, plus 2 on the tick
	/// a missile is launched.
	/// </summary>
	private int typeAttack;
	private int oldTypeAttack;
	private Rigidbody rg;
	/// <summary>
	/// Its sign flips on every shot, so the muzzle light alternates between x = 2 and x = -2.
	/// </summary>
	private int weaponLightSide = 2;
	private float waitBeforeNexAnim = 0.5f;
 
	public float rotY;
	private float moveForward;
	private float moveSide;
	private float rotateY;
	/// <summary>
	/// walkSpeed and runSpeed are speed caps, and FixedUpdate also compares askSpeed against them
	/// by equality to choose the movement code.
	/// </summary>
	private float walkSpeed = 3.0f;
	private float runSpeed=8.0f;
	public Transform joysticR;
	public Transform joysticL;
	public Transform cockpit;
	public Transform pilot;
	public Transform legs;
	public GameObject weaponLight;
	public GameObject canvasGUI;
 
	private float lastMove = 0.0f;
	private Transform _camera;
	private float mouseX = -1;
	private float mouseY = -1;
	private float lastMouseX = -1;
	private float lastMouseY = -1;
	private float camAngleX =0;
	private float camAngleY = 0;
	/// <summary>
	/// Current vertical cockpit offset. Update eases it toward a cosine wave between minCockpitPosY
	/// and maxCockpitPosY to make the walking bob.
	/// </summary>
	private float cockpitPosY = 0;
	private float cockpitPosX = 0;
 
	/// <summary>
	/// FixedUpdate sets frequency and the bob limits for each movement state: idle, walk or run.
	/// </summary>
	private float frequency = 1f;
	private float minCockpitPosY = 3.7F;
	private float maxCockpitPosY = 3.8F;
 
	/// <summary>
	/// Set from input once messageid passes 1. X is halved when applied to the cockpit and when
	/// sent.
	/// </summary>
	private float cockpitAngleX=0;
	private float cockpitAngleY=0;
	private float playerAngleY=0;
 
	public MeshRenderer windows;
	/// <summary>
	/// Indexed by windowsImpact, which runs from 0 to 4, so it needs at least five materials.
	/// </summary>
	public Material[] glass;
 
	//Variables for weapons
	private float elapsedTime;
	private float weaponRTime=0;
	private float weaponLTime=0;
	private float missileTime=0;
	private bool MuzzleEnabled=false;
	private float dtMuzzle=0;
	/// <summary>
	/// Grows by 1 per shot up to 25 and cools by 0.5 per tick down to 1. It is shown as the width
	/// of imgGraph1.
	/// </summary>
	private float weaponHeat=1;
	private int windowsImpact = 0;
	private int windowsRImpact = 0;
	private int windowsLImpact = 0;
	private int oldImpact = 0;
 
	/// <summary>
	/// Remaining missiles on each side. Each launch decrements one, and a side at zero is skipped.
	/// </summary>
	private int missileR = 1000;
	private int missileL = 1000;
 
	public Text txtMessage;
 
	//Life and status
	public int life=100;
	public int life_weaponR=100;
	public int life_weaponL = 100;
	/// <summary>
	/// StatusColor overwrites this with life on every call.
	/// </summary>
	public int life_chest = 100;
	public int life_legs = 100;
	public RectTransform imgGraph1;
	public RectTransform imgGraph2;
	public RectTransform imgGraph3;
	public RectTransform imgGraph4;
	public RectTransform imgAngle;
	public RectTransform imgRadar;
 
	//Audio
	public AudioSource aSource;
	public AudioClip hitSound;
	public AudioClip fireSound;
	public AudioClip walkEngine;
	public GameObject redLight;
	public GameObject criticalDamage;
 
	//Client
	private List<ParticleSystem> muzzles;
	private List<MeshRenderer> mRender;
	private List<SkinnedMeshRenderer> sRender;
	public GameObject metalImpact;
	/// <summary>
	/// Camera position, written each FixedUpdate while alive and readable from other classes
	/// through this static.
	/// </summary>
	public static Vector3 myPos;
	/// <summary>
	/// Written by the UDP thread and applied to the transform by Update, because only the main
	/// thread moves the player.
	/// </summary>
	private Vector3 revivePos;
	public GameObject prefabMissile;
	public GameObject prefabMissileFromServer;
	/// <summary>
	/// Toggled on each missile press so launches alternate between the right and left sides.
	/// </summary>
	private bool switchMissile=false;
	/// <summary>
	/// Written by both Update and the UDP thread.
	/// </summary>
	private bool launchMissile=false;
	/// <summary>
	/// Compared with life on each tick so the pilot model jolts sideways when life changes.
	/// </summary>
	public int lastLife=0;
	public Transform tracer;
 
	//Thread UDPSocket
	private Transform _transform;
	/// <summary>
	/// Copied from the transform in FixedUpdate so the UDP thread reads plain floats; Unity objects
	/// cannot be used from that thread.
	/// </summary>
	private float posX;
	private float posY;
	private float posZ;
	private Thread _t1;
	private ClientUDP clientUDP;
	/// <summary>
	/// Keeps the UDP loop running. It is cleared by ReturnMenu or by the thread's own timeout
	/// check.
	/// </summary>
	private bool t1Enabled = false;
	/// <summary>
	/// Tick stamp that Update refreshes every frame. The thread exits once it is more than 10
	/// seconds old, for example while the game is frozen.
	/// </summary>
	private long timeThread = 0;
	/// <summary>
	/// Built in Start before the thread starts. The thread uses it to encode every outgoing record.
	/// </summary>
	public Compressor.CompressorTree compress;
	public RectTransform screenRadar;
	/// <summary>
	/// playerNumber and secure come from a server reply that starts with "!". Both stay 0 until
	/// then.
	/// </summary>
	private int playerNumber = 0;
	private int secure = 0;
	/// <summary>
	/// Chosen in Start with Random.Range(10,10000), an integer range that gives 10 to 9999.
	/// </summary>
	private int UID = 0;
	private int weaponArmR = 0;
	private int weaponArmL = 0;
	private int weaponShoulderR = 0;
	private int weaponShoulderL = 0;
	private int weaponHead = 0;
	private int myTeam = 0;
	private int missileX;
	private int missileY;
	private int missileZ;
	private int missileRotX;
	private int missileRotY;
	private int missileRotZ;
	/// <summary>
	/// Set to the platform name in Start. It is sent in the descriptor section of the first nine
	/// messages.
	/// </summary>
	private string myName = string.Empty;
	/// <summary>
	/// Copied from Time.timeSinceLevelLoad in Update so the thread can stamp lastUpdate without
	/// calling Unity.
	/// </summary>
	private float timeSinceLoad = 0;
	private int myRobot = 1;
 
	//Scene
	public GameObject prefabMech;
	public GameObject prefabDrone;
 
	//Missiles and Drone on server
	private List<Enemy> listEnemy;
	/// <summary>
	/// Filled by the UDP thread and consumed by processData, which spawns, moves and expires remote
	/// mechs.
	/// </summary>
	private List<OtherPlayers> listPlayer;
	/// <summary>
	/// Missiles waiting to be sent. Each stays until it has been included in five outgoing
	/// messages.
	/// </summary>
	private List<Missile> listMissileTmp;
	/// <summary>
	/// Missiles reported by the server. Entries stay in the list, so their ids keep filtering out
	/// repeats in later replies.
	/// </summary>
	private List<Missile> listMissileFromServer;
	/// <summary>
	/// Ids of missiles fired here, kept sorted so processData can BinarySearch them.
	/// </summary>
	private List<int> listMyMissileID;
	private List<Drone> listDrones;
	/// <summary>
	/// Ids hit by missiles, filled from outside this class. Update drains it each tick into
	/// listEnemy with 40 damage per id.
	/// </summary>
	public static List<int> listEnemyHitByMissile;
	/// <summary>
	/// Last reply and last request, shown on txtInput and txtOuput each frame.
	/// </summary>
	private string testFromServer = string.Empty;
	private string testToServer = string.Empty;
	public Text txtInput;
	public Text txtOuput;
 
	/// <summary>
	/// Round-trip time of the last exchange in milliseconds, or 9999 after a "KO" reply.
	/// </summary>
	public static long ping=0;
	/// <summary>
	/// Coarse ping bucket sent to the server: 1, 2, 4, 8, 16 or 32.
	/// </summary>
	private int pingToSend=1;
 
	//Screen Effect
	public GameObject imgFade;
	public Image fade;
	private bool fadeOut = true;
	private bool fadeIn = false;
	/// <summary>
	/// Fade overlay alpha, moved by 0.01 per frame. A full fade therefore takes about 100 frames,
	/// whatever the frame rate.
	/// </summary>
	private float fadeAlpha = 1.0f;
	private bool revive = false;
 
	//Input
	private InputControl _inputControl;
 
	//Variables
	private float diffAngle;
	/// <summary>
	/// Cockpit and leg yaw, wrapped into -180..180 before being sent.
	/// </summary>
	private float cockpitYY;
	private float legYY;
	/// <summary>
	/// Counts 0.05 s ticks. Starting at -85 delays the first status refresh by 105 ticks (about
	/// 5.25 s); after that it comes every 20 ticks.
	/// </summary>
	private int dtSecond = -85;
	public GameObject PrefabZone1;
	private bool isMobile=false;
	private float tt;
 
	private float lastSound = 0;
	private float zRadar = 0;
	/// <summary>
	/// Accumulates frame time. The work in Update that sits behind it runs at most once per 0.05 s.
	/// </summary>
	private float dtSlow = 0;
	/// <summary>
	/// Tick counter for the boot text: dots before tick 100, then "System OK" with the screen size
	/// and FPS.
	/// </summary>
	private int messageid = 0;
	private GameObject player;
 
	/// <summary>
	/// Rigidbody speed. It is sent to the server and compared with askSpeed to limit thrust.
	/// </summary>
	private float speed=0;
	private float askSpeed = 0;
	private float hitPilotZ=0;
	public Image imgChest;
	public Image imgLegs;
	public Image imgWeaponR;
	public Image imgWeaponL;
	private Color Orange=new Color(1.0f,0.5f,0);
 
	private Vector3 targetPosition;
 
	private float triggerAngle;
 
	public Bloom effect_bloom;
	public AmbientOcclusion effect_ao;
	public SunShafts effect_sun;
	private bool returnMenu = false;

	/// <summary>
	/// Scratch values reused each frame to avoid allocations.
	/// </summary>
	private float distance;
	private float dtRotation;
	private Quaternion quatLeg;
	private Vector3 dir;
	private float rotateJoysticR;
 
	/// <summary>
	/// Network loop on the worker thread. Each pass builds one record, exchanges it, and parses the
	/// reply into the shared lists until t1Enabled is cleared.
	/// </summary>
	void threadSocketUDP(){
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		int c;
		int g;
		int count = 0;
		timeThread = System.DateTime.UtcNow.Ticks;
 
		// These strings persist across passes. A section is resent until the code below clears it.
		string myRemovingMissiles = string.Empty;
		bool updateRemoveMissile = false;
		string myMissiles = string.Empty;
		string mySecure = string.Empty;
		string myEnemies = string.Empty;
		bool updateEnemies = false;
		while(t1Enabled){
			//Remove Thread After 10 Seconds
			if(System.DateTime.UtcNow.Ticks-timeThread>10*System.TimeSpan.TicksPerSecond){
				t1Enabled = false;
			}
			else{
				// Horizontal coordinates in thousandths, so x = 12.3456 is sent as 12346.
				c = Mathf.RoundToInt(posX*1000f);
				g = Mathf.RoundToInt(posZ*1000f);
				// Check value from the sum s = secure+UID+c+g: s%13 + 3*(s%2) + s%4. For s = 101
				// this gives 10 + 3 + 1 = 14. For a non-negative s the result falls between 0 and
				// 18.
				int secure2 = (secure+UID+c+g)%13+(3*((secure+UID+c+g)%2))+(secure+UID+c+g)%4;
				// Pending hits are taken and the list is cleared, so each batch goes in one
				// message. The next pass with no hits empties the section once.
				lock(listEnemy) if(listEnemy.Count>0){
					updateEnemies = true;
					myEnemies = string.Empty;
					for(int i=listEnemy.Count-1;i>-1;i--){
						myEnemies = myEnemies+listEnemy[i].UID+";"+listEnemy[i].damage+"#";
					}
					listEnemy.Clear();
				}
				else if(updateEnemies){
					updateEnemies = false;
					myEnemies = string.Empty;
				}
 
				// Each queued missile goes out in up to five messages, counted down through send.
				// Iterating backwards lets Remove drop finished entries during the loop.
				lock(listMissileTmp) if(listMissileTmp.Count>0){
					launchMissile = true;
					myMissiles = string.Empty;
					for(int i=listMissileTmp.Count-1;i>-1;i--){
						myMissiles = myMissiles+listMissileTmp[i].id+";"+Mathf.RoundToInt(listMissileTmp[i].position.x*1000f)+";"+Mathf.RoundToInt(listMissileTmp[i].position.y*1000f)+";"+Mathf.RoundToInt(listMissileTmp[i].position.z*1000f)
							+";"+Mathf.RoundToInt(listMissileTmp[i].rotation.x*1000f)+";"+Mathf.RoundToInt(listMissileTmp[i].rotation.y*1000f)+";"+Mathf.RoundToInt(listMissileTmp[i].rotation.z*1000f)+"#";
						listMissileTmp[i].send--;
						if(listMissileTmp[i].send==0)listMissileTmp.Remove(listMissileTmp[i]);
					}
				}
				else{
					if(launchMissile){
						launchMissile = false;
						myMissiles = string.Empty;
					}
				}
				// The descriptor section (name, robot, weapons, team) rides on passes 1 to 9 and
				// is blanked at pass 10. The count keeps rising and is sent as the last field.
				count++;
				if(count<10){
					mySecure = myName+";"+myRobot+";"+weaponArmR+";"+weaponArmL+";"+weaponShoulderR+";"+weaponShoulderL+";"+weaponHead+";"+myTeam;
				}else if(count==10){
					mySecure = string.Empty;
				}
				// Fifteen ';' fields, then four '*' sections: hits, unknown player ids, missiles,
				// descriptor. The cast happens before the halving, so cockpitAngleX = 15 sends -7.
				string myData = playerNumber+";"+UID+";"+c+";"+Mathf.Round((posY)*1000f)+";"
					+g+";"+(int)legYY+";"+(int)(-cockpitAngleX)/2+";"+(int)cockpitYY+";"
					+movement+";"+Mathf.RoundToInt(speed)+";"+life+";"+pingToSend+";"+typeAttack+";"+secure2+";"+count+"*"+myEnemies+"*"+myRemovingMissiles+"*"+myMissiles+"*"+mySecure+"*";
				// The ids are cleared right after they are put in this message. Ids found while
				// parsing this reply go in the next message, so each id is sent once.
				if(updateRemoveMissile){
					myRemovingMissiles = string.Empty;
					updateRemoveMissile = false;
				}
				byte[] send = compress.EncodeToBytes(myData);
				// Only the exchange itself is timed.
				watch.Start();
				byte[] receivedData = clientUDP.ExchangeData(send);
 
				// A reply starting with "KO" is treated as an error and forces ping to
				// 9999, so the loop does not sleep and remote players snap to position.
				if(receivedData.Length>1&&receivedData[0]=='K'&&receivedData[1]=='O'){
					Debug.Log("Receive:"+receivedData[0]+"#"+ping+"#"+System.Text.Encoding.UTF8.GetString(receivedData, 0, receivedData.Length));
					ping = 9999;
					watch.Reset();
				}
				else{
					watch.Stop();
					ping = watch.ElapsedMilliseconds; 
					// Buckets of 100 ms that double each step, so 150 ms sends 2 and anything of
					// 500 ms or more sends 32.
					if(ping<100){
						pingToSend = 1;
					}
					else if(ping<200){
						pingToSend = 2;
					}
					else if(ping<300){
						pingToSend = 4;
					}
					else if(ping<400){
						pingToSend = 8;
					}
					else if(ping<500){
						pingToSend = 16;
					}
					else{
						pingToSend = 32;
					}
					watch.Reset();
					string str = System.Text.Encoding.UTF8.GetString(receivedData, 0, receivedData.Length);
					testFromServer = count+" "+str;
					testToServer = myData;
					// A reply of the form "!;playerNumber;secure" assigns the session values and
					// carries no world data.
					if(str.StartsWith("!")){
						string[] info = str.Split(';');
						if(info.Length>2){
							int.TryParse(info[1],out playerNumber);
							int.TryParse(info[2],out secure);
						}
					}
					else{
						// World replies hold '*' sections of '#'-terminated records for players,
						// drones and missiles. The trailing empty piece after each final '#' is
						// why the loops stop at Length-1.
						string[] pData = str.Split('*');
						if(pData.Length>2){
							string[] data = pData[0].Split('#');
							string[] data2 = pData[1].Split('#');
							string[] missile = pData[2].Split('#');
							string[] st;
							string[] bData;
							int UIDTemp=0;
							Vector3 temp = Vector3.zero;
							if(data.Length>0) lock(listPlayer){
								for(int i=0;i<data.Length-1;i++){
									st = data[i].Split(';');
									// Player fields: 0 UID, 1-3 position in thousandths, 4 yaw,
									// 5-6 cockpit angles, 7 movement, 9 life, 10 ping bucket, 11
									// attack, then 12 name, 13 team and 14 robot in the long form.
									// Field 8 is not read.
									if(st.Length>=12){
										int.TryParse(st[0],out UIDTemp);
										// For this player's own record only life is taken. While
										// life is -1, a positive value revives: it sets life and
										// raises revive for Update to apply.
										if(UIDTemp==UID){	
											int.TryParse(st[9],out c);
											if(life==-1){
												if(c>0){
													life = c;
													float.TryParse(st[1],out temp.x);
													float.TryParse(st[2],out temp.y);
													float.TryParse(st[3],out temp.z);
													revivePos =temp/1000f;
													revivePos = new Vector3(250,8,270);
													revive = true;
												}
											} else {
												life = c;
											}
										}
										else{
											// Linear search by UID through the known remote
											// players.
											int position = -1;
											for(int f=0;f<listPlayer.Count;f++){
												if(listPlayer[f].UID==UIDTemp){
													position = f;
													break;
												}
											}
											if(position>-1){
												float.TryParse(st[1],out temp.x);
												float.TryParse(st[2],out temp.y);
												float.TryParse(st[3],out temp.z);
												listPlayer[position].pos=temp/1000f;
												temp.x = 0;
												temp.z = 0;
												float.TryParse(st[4],out temp.y);
												// Angles come in whole degrees, not thousandths.
												// Only yaw is applied to the body; the cockpit takes
												// pitch from field 5 and yaw from field 6.
												listPlayer[position].rot=Quaternion.Euler(temp);
												temp.z = 0;
												float.TryParse(st[5],out temp.x);
												float.TryParse(st[6],out temp.y);
												listPlayer[position].rotCockpit=Quaternion.Euler(temp);
												int.TryParse(st[7],out c);
												listPlayer[position].movement=c;
												int.TryParse(st[9],out c);
												listPlayer[position].life=c;
												int.TryParse(st[10],out c);
												listPlayer[position].ping=c;
												int.TryParse(st[11],out c);
												listPlayer[position].typeAttack=c;
												listPlayer[position].lastUpdate=timeSinceLoad;
											}
											else{
												// An unknown UID is reported back in the next
												// message. A player is created only from a long
												// record (15 or more fields) with a robot number
												// above 0.
												updateRemoveMissile = true;
												myRemovingMissiles = myRemovingMissiles+UIDTemp+";";
												if(st.Length>=15){
													float.TryParse(st[1],out temp.x);
													float.TryParse(st[2],out temp.y);
													float.TryParse(st[3],out temp.z);
													int.TryParse(st[14],out c);
													if(c>0){
														OtherPlayers newPlayer = new OtherPlayers();
														newPlayer.robot=c;
														newPlayer.UID=UIDTemp;
														newPlayer.pos = temp/1000f;
														temp.x = 0;
														temp.z = 0;
														float.TryParse(st[4],out temp.y);
														newPlayer.rot=Quaternion.Euler(temp);
														temp.z = 0;
														float.TryParse(st[5],out temp.x);
														float.TryParse(st[6],out temp.y);
														newPlayer.rotCockpit=Quaternion.Euler(temp);
														int.TryParse(st[7],out c);
														newPlayer.movement=c;
														int.TryParse(st[9],out c);
														newPlayer.life=c;
														int.TryParse(st[10],out c);
														newPlayer.ping=c;
														int.TryParse(st[11],out c);
														newPlayer.typeAttack=c;
														newPlayer.name=st[12];
														int.TryParse(st[13],out c);
														newPlayer.team=c;
														newPlayer.lastUpdate=timeSinceLoad;
														listPlayer.Add(newPlayer);
													}
												}
											}
										}
									}
								}
							}			
							// Drone fields: 0 UID, 1-3 position in thousandths, 4-6 rotation in
							// thousandths of a degree, 7 life, and an optional 8 for attack. A new
							// drone is added only when its life is above 0.
							if(data2.Length>0) lock(listDrones){
								for(int i=0;i<data2.Length-1;i++){
									bData = data2[i].Split(';');
									if(bData.Length<8) continue;
									int droneUID= 0;
									int.TryParse(bData[0],out droneUID);
									int position = -1;
									for(int f=0;f<listDrones.Count;f++){
										if(listDrones[f].UID==droneUID){
											position = f;
											break;
										}
									}
									if(position>-1){
										float.TryParse(bData[1],out temp.x);
										float.TryParse(bData[2],out temp.y);
										float.TryParse(bData[3],out temp.z);
										listDrones[position].positionReceive=temp/1000f;
										listDrones[position].lastUpdate = timeSinceLoad;
										float.TryParse(bData[4],out temp.x);
										float.TryParse(bData[5],out temp.y);
										float.TryParse(bData[6],out temp.z);
										listDrones[position].rotation=Quaternion.Euler(temp/1000f);
										int.TryParse(bData[7],out listDrones[position].life);
										if(bData.Length>8) int.TryParse(bData[8],out listDrones[position].typeAttack);
									}
									else{
										int droneLife;
										int.TryParse(bData[7],out droneLife);
										if(droneLife>0){
											Drone newDrone = new Drone();
											newDrone.UID= droneUID;
											float.TryParse(bData[1],out temp.x);
											float.TryParse(bData[2],out temp.y);
											float.TryParse(bData[3],out temp.z);
											newDrone.positionReceive=temp/1000f;
											newDrone.lastUpdate = timeSinceLoad;
											float.TryParse(bData[4],out temp.x);
											float.TryParse(bData[5],out temp.y);
											float.TryParse(bData[6],out temp.z);
											newDrone.rotation=Quaternion.Euler(temp/1000f);
											newDrone.life=droneLife;
											listDrones.Add(newDrone);
										}
									}
								}
							}
							// A missile id already in listMissileFromServer is ignored, so a
							// repeated report spawns nothing new. New entries wait for processData
							// to spawn them.
							if(missile.Length>0){
								for(int i=0;i<missile.Length-1;i++){
									bData = missile[i].Split(';');
									if(bData.Length<7) continue;
									int id = 0;
									bool match = false;
									int.TryParse(bData[0],out id);
									// Scan backwards through every missile received so far.
									for(int f=listMissileFromServer.Count-1;f>-1;f--){
										if(listMissileFromServer[f].id==id){
											match=true;
											break;
										}
									}
									if(!match){
										Missile newMissile = new Missile();
										newMissile.id=id;
										float.TryParse(bData[1],out temp.x);
										float.TryParse(bData[2],out temp.y);
										float.TryParse(bData[3],out temp.z);
										newMissile.position=temp/1000f;
										float.TryParse(bData[4],out temp.x);
										float.TryParse(bData[5],out temp.y);
										float.TryParse(bData[6],out temp.z);
										newMissile.rotation=temp/1000f;
										lock(listMissileFromServer) listMissileFromServer.Add(newMissile);
									}
								}
							}
						}
					}
				}
			}
			// Sleeps only on fast round trips. A slower exchange already paces the loop.
			if(ping<50){
				Thread.Sleep(10);
			}
		}
		Debug.Log("Thread END");
	}
 
	// Use this for initialization
	void Start () {
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		// Objects on layer 8 do not collide with each other.
		Physics.IgnoreLayerCollision(8,8);
		UID = UnityEngine.Random.Range(10,10000);
		_inputControl = this.GetComponent<InputControl>();
		weaponLight.SetActive(false);
		redLight.SetActive(false);
		criticalDamage.SetActive(false);
		myName = string.Empty+Application.platform;
 
		LoadScene.level = 0;
		listEnemy = new List<Enemy>();
		listPlayer = new List<OtherPlayers>();
		listMissileTmp = new List<Missile>();
		listMissileFromServer = new List<Missile>();
		listMyMissileID = new List<int>();
		listEnemyHitByMissile = new List<int>();
		listDrones = new List<Drone>();
		compress = new CompressorTree();
		// The tree is built from this fixed string, and the thread's EncodeToBytes depends on it,
		// so the build must stay ahead of _t1.Start.
		compress.Build("1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ.*@- |_+,!&%=/#;?()786;192736;0;192711;224;-2;21;1;3;100;1;0#147;92878;0;105878;0;0;0;1;0;100;0;0#412;271216;0;139784;0;0;0;1;0;100;0;0#627;164216;0;279216;0;0;0;1;0;100;0;0#952;99878;0;210122;0;0;0;1;0;100;0;0#806;193122;0;27761;0;0;0;1;0;100;0;0#664;250405;0;259405;0;0;0;1;0;100;0;0#429;146878;0;280878;0;0;0;1;0;100;0;0#518;186878;0;291878;0;0;0;1;0;100;0;0#122;279878;0;273122;0;0;0;1;0;100;0;0#304;151122;0;263122;0;0;0;1;0;100;0;0#98;112779;0;309779;0;0;0;1;0;100;0;0#576;126779;0;76221;0;0;0;1;0;100;0;0#882;24221;0;205779;0;0;0;1;0;100;0;0#486;171221;0;35221;0;0;0;1;0;100;0;0#587;340872;0;230872;0;0;0;1;0;100;0;0#187;329779;0;237779;0;0;0;1;0;100;0;0#693;233559;0;341441;0;0;0;1;0;100;0;0#588;302221;0;164779;0;0;0;1;0;100;0;0#422;235868;0;277132;0;0;0;1;0;100;0;0#182;236221;0;329779;0;0;0;1;0;100;0;0#853;206439;0;315439;0;0;0;1;0;100;0;0#534;59439;0;174561;0;0;0;1;0;100;0;0#894;266561;0;253561;0;0;0;1;0;100;0;0#155;182561;0;194439;0;0;0;1;0;100;0;0#308;86024;0;147976;0;0;0;1;0;100;0;0#917;135829;0;188829;0;0;0;1;0;100;0;0#11;100024;0;184976;0;0;0;1;0;100;0;0#389;123171;0;147829;0;0;0;1;0;100;0;0#986;224976;0;93024;0;0;0;1;0;100;0;0#126;245442;0;329558;0;0;0;1;0;100;0;0#224;136209;0;72791;0;0;0;1;0;100;0;0#961;202944;0;64056;0;0;0;1;0;100;0;0#326;275791;0;132791;0;0;0;1;0;100;0;0#840;319056;0;125944;0;0;0;1;0;100;0;0#551;308209;0;225791;0;0;0;1;0;100;0;0#971;197791;0;332791;0;0;0;1;0;100;0;0#552;174791;0;140791;0;0;0;1;0;100;0;0#************************************************");
		_transform = this.transform;
		// Integer ranges exclude the maximum, so the spawn falls within x 230-249, y 0-9 and z
		// 250-269.
		_transform.position = new Vector3(UnityEngine.Random.Range(230,250),UnityEngine.Random.Range(0,10),UnityEngine.Random.Range(250,270));
		if (Application.isMobilePlatform) {
			isMobile = true;
		}
		else{
			effect_bloom.enabled = true;
			effect_sun.enabled = true;
		}
		// Falls back to port 9300 and a fixed address when the menu never set a port.
		if(MenuControler.serverPort==0){
			MenuControler.serverPort = 9300;
			MenuControler.serverIP = "192.168.1.6";
		}
		clientUDP = new ClientUDP(MenuControler.serverIP,MenuControler.serverPort);
		clientUDP.ConnectToServer(300);
		// The flag has to be set before Start on the thread, or the loop would exit at once.
		t1Enabled = true;
		_t1 = new Thread (new ThreadStart (threadSocketUDP));
		_t1.Start ();
		muzzles = new List <ParticleSystem>();
		mRender = new List <MeshRenderer>();
		sRender = new List <SkinnedMeshRenderer>();
		rg = this.GetComponent<Rigidbody>();
		aSource = this.GetComponent<AudioSource>();
		_camera = GameObject.Find("Camera").transform;
		// Scans all cockpit children: muzzle particle systems are collected by tag, and shadows
		// are turned off on every mesh.
		Transform[] all = cockpit.gameObject.GetComponentsInChildren<Transform>();
		for (int i=0;i<all.Length;i++){
 
			if(all[i].CompareTag("Muzzle")){
				muzzles.Add(all[i].GetComponent<ParticleSystem>());
			}
			if(all[i].GetComponent<MeshRenderer>()){
				all[i].GetComponent<MeshRenderer>().receiveShadows = false;
				all[i].GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}
		rotY = this.transform.localEulerAngles.y;
		cockpitPosY = 3.8F;
		moveForward = 0;
		currentMove = movementType.idle;
		movement = 0;
	}
 
	/// <summary>
	/// Clearing t1Enabled lets the UDP loop finish its current pass and exit before the scene
	/// changes.
	/// </summary>
	IEnumerator ReturnMenu ()
	{	
		t1Enabled = false;
		SceneManager.LoadScene("Empty");
		yield return null;
	}
 
	void Update(){
		// Applies the revive flagged by the UDP thread, because only the main thread may move the
		// transform.
		if(revive){
			revive = false;
			currentMove = movementType.idle;
			_transform.position = revivePos;
			fadeOut = true;
			fadeIn = false;
			redLight.SetActive(false);
			criticalDamage.SetActive(false);
		}
		// Escape or the pause input starts a fade to black. Once the fade completes, it returns to
		// the menu.
		if((Input.GetKeyDown (KeyCode.Escape)||_inputControl.pauseHold)){
			imgFade.SetActive(true);
			fadeIn = true;
			returnMenu = true;
		}
 
		txtInput.text=testFromServer;
		txtOuput.text=testToServer;
		// Keeps the UDP thread's timeout check from firing while frames keep coming.
		timeThread = System.DateTime.UtcNow.Ticks;
		timeSinceLoad = Time.timeSinceLevelLoad;
		if(fadeOut){
			if(fadeAlpha>0f){
				fadeAlpha-=0.01f;
				fade.color = new Color(0.0f,0.0f,0.0f,fadeAlpha);
			}
			else{
				fadeOut = false;
				imgFade.SetActive(false);
			}
		}
		if(fadeIn){
			// Alpha climbs just past 1 before the else branch runs. Only then does ReturnMenu
			// start, if it was requested.
			if(fadeAlpha<=1f){
				fadeAlpha+=0.01f;
				fade.color = new Color(0.0f,0.0f,0.0f,fadeAlpha);
			}
			else{
				fadeIn=false;
				if(returnMenu){
					MusicControler.askMusic = 0;
					StartCoroutine("ReturnMenu");
				}
			}
		}
		if(life>0){
			elapsedTime += Time.deltaTime;
			float cosValue = Mathf.Cos(2*Mathf.PI*frequency*elapsedTime);
			// The target moves from max when cos = 1 to min when cos = -1. For walking, 3.8 to 3.3
			// at about 1.85 Hz. The 0.1 lerp smooths the change between states.
			cockpitPosY = Mathf.Lerp(cockpitPosY,(maxCockpitPosY+((minCockpitPosY-maxCockpitPosY)*.5f*(1 - cosValue))),0.1f);
			// Only walking and running lower min to 3.3, so the footstep sound plays only while
			// moving, at most once per 0.4 s.
			if(cockpitPosY<3.5f){
				if(Time.time-lastSound>0.4){
					lastSound = Time.time;
					aSource.pitch = UnityEngine.Random.Range(0.95f,1.05f);
					aSource.PlayOneShot(hitSound);
				}
			}
			// Input is ignored for the first ticks after load.
			if(messageid>1){
				cockpitAngleX = _inputControl.rotUp;
				cockpitAngleY = _inputControl.rotY;
			}
			playerAngleY = this.transform.eulerAngles.y;
			imgGraph1.sizeDelta=new Vector2(weaponHeat,5);
			_camera.localRotation = Quaternion.Euler(5-camAngleX/2,camAngleY/2,0);
			cockpit.localPosition = new Vector3(0,cockpitPosY,0);
			// A factor of 0.8 keeps the cockpit close behind the aim while still smoothing jumps.
			cockpit.rotation = Quaternion.Lerp(cockpit.rotation,Quaternion.Euler(-cockpitAngleX/2,cockpitAngleY,0),0.8f);
			// The particles stop 0.2 s after the last shot. The light is cleared the next frame,
			// so each flash lasts one frame.
			if(MuzzleEnabled){
				dtMuzzle-=(Time.deltaTime);
				if(dtMuzzle<=0){
					MuzzleEnabled=false;
					for (int i=0;i<muzzles.Count;i++){
						muzzles[i].Stop ();
					}
				}
				weaponLight.SetActive(false);
			}
			dtSlow+=Time.deltaTime;
			if(dtSlow>0.05){
				dtSlow=0;
				messageid++;
				dtSecond++;
				// With 0.05 s ticks, 20 ticks make about one second between status and glass
				// refreshes.
				if(dtSecond==20){
					dtSecond = 0;
					StatusColor();
					WindowsDamage();
					if(messageid>101){
						txtMessage.text="System OK\n"+Screen.width+"x"+Screen.height+"\nFPS:"+FPS.fps;
					}
				}
				// Tick 100 falls in neither branch, so the text stays as it is until tick 101.
				if(messageid<100){
					txtMessage.text+=".";
				}
				else if(messageid==101){
					txtMessage.text="System OK\n"+Screen.width+"x"+Screen.height+"\n"+FPS.fps;
				}
				zRadar+=2;
				if(zRadar>360)zRadar=0;
				imgRadar.localRotation = Quaternion.Euler (new Vector3(0,0,-zRadar));
				// Fires every 0.2 s. Each muzzle casts the same ray from the cockpit centre, so
				// with two muzzles a hit queues two 1-damage entries for that UID.
				if(_inputControl.fireHold){
					if(Time.time-weaponLTime>(0.2f)){
						hitPilotZ=0.01f;
						weaponLTime=Time.time;
						if(weaponHeat<25){
							weaponHeat+=1f;
						}
						MuzzleEnabled=true;
						weaponLight.SetActive(true);
						weaponLightSide=-weaponLightSide;
						weaponLight.transform.localPosition = new Vector3(weaponLightSide,0.9f,3.1f);
						typeAttack = 1;
						for (int i=0;i<muzzles.Count;i++){
							Instantiate(tracer,muzzles[i].transform.position,cockpit.rotation);
							muzzles[i].Play ();
							aSource.pitch = UnityEngine.Random.Range(0.95f,1.05f);
							aSource.PlayOneShot(fireSound);
							RaycastHit hit;
							Ray ray = new Ray(cockpit.position+cockpit.forward,cockpit.forward);
							if(Physics.Raycast(ray,out hit,100)){
								Instantiate(metalImpact,hit.point,Quaternion.identity);
								if(hit.collider.name.Equals("Chest")){
									Enemy enemy = new Enemy();
									enemy.UID = hit.transform.GetComponent<OtherPlayer>().UID;
									enemy.damage = 1;
									lock(listEnemy) listEnemy.Add(enemy);
								}
								if(hit.collider.name.Equals("Legs")){
									Enemy enemy = new Enemy();
									enemy.UID = hit.transform.GetComponent<OtherPlayer>().UID;
									enemy.damage = 1;
									lock(listEnemy) listEnemy.Add(enemy);
								}
								if(hit.collider.name.Equals("Weapon_R")){
									Enemy enemy = new Enemy();
									enemy.UID = hit.transform.GetComponent<OtherPlayer>().UID;
									enemy.damage = 1;
									lock(listEnemy) listEnemy.Add(enemy);
								}
								if(hit.collider.name.Equals("Weapon_L")){
									Enemy enemy = new Enemy();
									enemy.UID = hit.transform.GetComponent<OtherPlayer>().UID;
									enemy.damage = 1;
									lock(listEnemy) listEnemy.Add(enemy);
								}
								// Bots are damaged locally. Other players and drones are hit only
								// through the server.
								if(hit.collider.name.Equals("prefabBot")){
									hit.transform.GetComponent<BotControler>().ChestHit(5);
								}
								if(hit.collider.CompareTag("Drone")){
									Enemy enemy = new Enemy();
									enemy.UID = hit.transform.GetComponent<DroneOnServer>().UID;
									enemy.damage = 1;
									lock(listEnemy) listEnemy.Add(enemy);
								}
							}
						}
						dtMuzzle=0.2f;
					}
				}
				else {
					typeAttack = 0;
					if(weaponHeat>1f){
						weaponHeat-=0.5f;
					}
				}
				for(int i=listEnemyHitByMissile.Count-1;i>-1;i--){
					Enemy enemy = new Enemy();
					enemy.UID = listEnemyHitByMissile[i];
					enemy.damage = 40;
					lock(listEnemy) listEnemy.Add(enemy);
					listEnemyHitByMissile.RemoveAt(i);
				}
				// Presses are limited to one every 0.5 s. When the right side is empty, the shot
				// falls through to the left, and typeAttack becomes 2 or 3.
				if(_inputControl.missileHold&&(Time.time-missileTime>0.5f)){
					typeAttack +=2;
					switchMissile = !switchMissile;
					missileTime = Time.time;
					if(switchMissile&&missileR>0){
						missileR--;
						launchMissile = true;
						Missile newMissile = new Missile();
						// Launch point: 2 ahead, 1 up and 1 to the side of the cockpit, with a
						// small yaw offset toward the centre.
						Vector3 pos = (cockpit.position+2*cockpit.forward+(cockpit.up)+cockpit.right);
						newMissile.position=pos;
						newMissile.rotation=cockpit.rotation.eulerAngles + new Vector3(3f,-1f,0f);
						// The id is random, from -99999 to 99999. Sorting after each add keeps
						// processData's BinarySearch valid.
						newMissile.id = UnityEngine.Random.Range(-99999,100000);
						lock(listMissileTmp) listMissileTmp.Add(newMissile);
						listMyMissileID.Add(newMissile.id);
						listMyMissileID.Sort();
					}
					else if(missileL>0){
						missileL--;
						launchMissile = true;
						Missile newMissile = new Missile();
						Vector3 pos = (cockpit.position+2*cockpit.forward+(cockpit.up)-cockpit.right);
						newMissile.position=pos;
						newMissile.rotation=cockpit.rotation.eulerAngles + new Vector3(3f,1f,0f);
						newMissile.id = UnityEngine.Random.Range(-99999,100000);
						lock(listMissileTmp) listMissileTmp.Add(newMissile);
						listMyMissileID.Add(newMissile.id);
						listMyMissileID.Sort();
					}
				}
				if(life!=lastLife){
					// Nudges the pilot 0.1 left or right for one tick when life changes; hitPilotZ
					// adds a push on firing ticks.
					if(UnityEngine.Random.Range(0,10)<5)  pilot.localPosition = new Vector3(0.1f,(cockpitPosY-3.8F)/5f,hitPilotZ);
					else pilot.localPosition = new Vector3(-0.1f,(cockpitPosY-3.8F)/5f,hitPilotZ);
					lastLife = life;
				}else{
					pilot.localPosition = new Vector3(0,(cockpitPosY-3.8F)/5f,hitPilotZ);
				}
				hitPilotZ=0;
			}
		}else{
			// When dead, the screen fades to black without returnMenu, so it stays dark until a
			// revive resets the fade.
			fadeIn=true;
			imgFade.SetActive(true);
		}
 
		processData();
	}
 
	/// <summary>
	/// Runs every frame, even while dead. It turns network entries into scene objects and eases
	/// them toward the latest reported state.
	/// </summary>
	void processData(){
		//Process Player
		lock(listPlayer) for(int i=listPlayer.Count-1;i>-1;i--){
			// A missing player component means the entry is new, so its mech is spawned at the
			// reported position.
			if(listPlayer[i].player==null){	
				GameObject _newPlayer = Instantiate(prefabMech, listPlayer[i].pos,Quaternion.identity);
				_newPlayer.name = "Player"+i;
				listPlayer[i].GO = _newPlayer;
				OtherPlayer _otherPlayer = _newPlayer.GetComponent<OtherPlayer>();
				_otherPlayer.UID = listPlayer[i].UID;
				_otherPlayer.life = listPlayer[i].life;
				_otherPlayer.typeAttack = listPlayer[i].typeAttack;
				_otherPlayer.team = listPlayer[i].team;
				_otherPlayer.playerName = listPlayer[i].name;
				listPlayer[i].player=_otherPlayer;
			}
			else{
				// On a slow link (over 500 ms) remote mechs snap to their reported pose instead of
				// interpolating.
				if((ping>500)){
					listPlayer[i].player.myTransform.position = listPlayer[i].pos;
					listPlayer[i].player.myTransform.rotation = listPlayer[i].rot;
				}
				else{
					distance = Vector3.Distance(listPlayer[i].player.myTransform.position,listPlayer[i].pos);
					// Jumps of more than 10 units, such as respawns, snap instead of sliding.
					if(distance>10){
						listPlayer[i].player.myTransform.position=listPlayer[i].pos;
						listPlayer[i].player.myTransform.rotation = listPlayer[i].rot;
					}
					else{
						// The factor shrinks with both pings: dt 0.016, remote bucket 1 and local
						// 50 ms give 0.24/1.5 = 0.16. With both at 0 the factor is infinite and
						// Lerp clamps to a snap.
						listPlayer[i].player.myTransform.position = Vector3.Lerp(listPlayer[i].player.myTransform.position,listPlayer[i].pos,15 * Time.deltaTime/(listPlayer[i].ping+ping/100f));
						listPlayer[i].player.myTransform.rotation = Quaternion.Lerp (listPlayer[i].player.myTransform.rotation, listPlayer[i].rot, 15 * Time.deltaTime);
						listPlayer[i].player.myCockpit.rotation = Quaternion.Lerp(listPlayer[i].player.myCockpit.rotation,listPlayer[i].rotCockpit,15 * Time.deltaTime);
					}
				}
				listPlayer[i].player.movement=listPlayer[i].movement;
				listPlayer[i].player.typeAttack=listPlayer[i].typeAttack;
				listPlayer[i].player.life=listPlayer[i].life;
				// Players with no update for more than one second are destroyed. The backward loop
				// keeps Remove from skipping entries.
				if((timeSinceLoad-listPlayer[i].lastUpdate)>1){
					Destroy(listPlayer[i].GO);
					listPlayer.Remove(listPlayer[i]);
				}
			}
		}
 
		//Process Missiles
		lock(listMissileFromServer) for(int i=listMissileFromServer.Count-1;i>-1;i--){
			// A createdTime of 0 marks a missile not yet spawned, so each one is instantiated
			// once.
			if(listMissileFromServer[i].createdTime==0){
				listMissileFromServer[i].createdTime = timeSinceLoad;
 
				// Missiles fired here use prefabMissile, and everyone else's use
				// prefabMissileFromServer.
				if(listMyMissileID.BinarySearch(listMissileFromServer[i].id)>-1){
					Instantiate(prefabMissile,listMissileFromServer[i].position,Quaternion.Euler(listMissileFromServer[i].rotation));
				}else{
					Instantiate(prefabMissileFromServer,listMissileFromServer[i].position,Quaternion.Euler(listMissileFromServer[i].rotation));
				}
			}
		}
	}
 
	/// <summary>
	/// Spawns drones reported by the UDP thread and moves the existing ones. Entries whose life
	/// reaches 0 leave the list after their life is passed on.
	/// </summary>
	void LateUpdate(){
		lock(listDrones) for(int i=listDrones.Count-1;i>-1;i--){
			if(listDrones[i]._droneOnServer==null){	
				GameObject _newDrone = Instantiate(prefabDrone, listDrones[i].positionReceive, listDrones[i].rotation);
				_newDrone.name = "Drone"+listDrones[i].UID;
				listDrones[i].GO = _newDrone;
				DroneOnServer _ds = _newDrone.GetComponent<DroneOnServer>();
				_ds.UID = listDrones[i].UID;
				_ds.life = listDrones[i].life;
				_ds.typeAttack = listDrones[i].typeAttack;
				listDrones[i]._droneOnServer=_ds;
			}
			else{
				listDrones[i]._droneOnServer.life = listDrones[i].life;
				if(listDrones[i].life>0){
					// With no new report since the last frame, the drone is pushed along its
					// forward direction at 30 units per second until fresh data arrives.
					if(listDrones[i].positionReceive==listDrones[i].lastPosition){
						listDrones[i].estimatedPosition = listDrones[i]._droneOnServer.myTransform.position+listDrones[i]._droneOnServer.myTransform.forward*Time.deltaTime*30f;
					}
					else{
						listDrones[i].estimatedPosition = listDrones[i].positionReceive;
						listDrones[i].lastPosition = listDrones[i].positionReceive;
					}
					listDrones[i]._droneOnServer.myTransform.position=Vector3.Lerp(listDrones[i]._droneOnServer.myTransform.position,listDrones[i].estimatedPosition,15 * Time.deltaTime);
					listDrones[i]._droneOnServer.myTransform.rotation = Quaternion.Lerp (listDrones[i]._droneOnServer.myTransform.rotation, listDrones[i].rotation, 15 * Time.deltaTime);
					listDrones[i]._droneOnServer.typeAttack=listDrones[i].typeAttack;
				}
				else{
					listDrones.RemoveAt(i);
				}
			}
		}
	}
 
	/// <summary>
	/// Physics-step movement. It turns input into thrust, leg facing and the bob parameters, and
	/// records the position for the UDP thread.
	/// </summary>
	void FixedUpdate(){
		if(life>0){
			myPos = _camera.position;
			lastMove-=Time.deltaTime;
			moveForward = _inputControl.moveForward;
			moveSide = _inputControl.moveSide;
			speed = rg.velocity.magnitude;
			askSpeed = Mathf.Sqrt(moveForward*moveForward+moveSide*moveSide);
			// An input magnitude below 1.5 walks and above 1.5 runs. Exactly 1.5 matches neither,
			// so the movement code is left unchanged.
			if(askSpeed<1.5) askSpeed = walkSpeed;
			else if(askSpeed>1.5) askSpeed=runSpeed;
			cockpitYY = cockpit.rotation.eulerAngles.y;
			screenRadar.localRotation = Quaternion.Euler(0,0,cockpitYY);
			legYY = legs.eulerAngles.y;
			if(cockpitYY>180){
				cockpitYY-=360;
			}
			if(cockpitYY<-180){
				cockpitYY+=360;
			}
			if(legYY>180){
				legYY-=360;
			}
			if(legYY<-180){
				legYY+=360;
			}
			// Movement is relative to where the cockpit faces, not to the legs.
			dir = cockpit.forward*moveForward+cockpit.right*moveSide;
			if(dir==Vector3.zero){
				movement = 0;
				frequency = 0.10f;
				minCockpitPosY = 3.7F;
				maxCockpitPosY = 3.8F;
			}
			else{
				// When there is no input, quatLeg keeps its last value, so the legs keep turning
				// toward the last direction moved.
				quatLeg = Quaternion.LookRotation(dir);
				if(askSpeed==walkSpeed){
					movement =1;
					frequency = 1.851851f;
					minCockpitPosY = 3.3F;
					maxCockpitPosY = 3.8F;
				}
				else if(askSpeed==runSpeed){
					movement = 2;
					frequency = 1.45f;
					minCockpitPosY = 3.3F;
					maxCockpitPosY = 4.0F;
				}
			}
			legs.rotation = Quaternion.Lerp(legs.rotation,quatLeg,0.1f);
			// A constant force of 30 is applied only while below the chosen speed, which caps
			// velocity without setting it directly.
			if(speed<askSpeed) rg.AddRelativeForce(dir.normalized*30);
			rotateJoysticR = Mathf.Lerp(rotateJoysticR,-_inputControl.deltaviewRotation.y*5,0.1f);
			joysticR.localRotation = Quaternion.Euler(-cockpitAngleX/3f,0f,rotateJoysticR);
			joysticL.localRotation = Quaternion.Euler(moveForward*10f,0f,-moveSide*10f);
 
			posX = _transform.position.x;
			posY = _transform.position.y;
			posZ = _transform.position.z;
		}
		else{
			// The die branch runs once, leaving movement at 9 for the server.
			if(currentMove!=movementType.die){
				currentMove = movementType.die;
				movement=9;
			}
		}
	}
 
	/// <summary>
	/// Maps life to a cracked-glass stage: above 200 is 0, above 150 is 1, above 100 is 2, above 50
	/// is 3, and 50 or below is 4. Starting life 100 gives stage 3 on the first call.
	/// </summary>
	void WindowsDamage() {
		if(life>200){
			windowsImpact = 0;
		}else if(life>150){
			windowsImpact = 1;
		}else if(life>100){
			windowsImpact = 2;
		}else if(life>50){
			windowsImpact = 3;
		}else{
			windowsImpact = 4;
		}
		if(windowsImpact!=oldImpact){
			oldImpact = windowsImpact;
			windows.material = glass[windowsImpact];
			// The alarm only switches on here. Update's revive branch turns it off again.
			if(windowsImpact==4){
				redLight.SetActive(true);
				criticalDamage.SetActive(true);
			}
		}
	}
 
	/// <summary>
	/// Colours each damage icon by its value: below 20 red, below 50 orange, below 75 yellow,
	/// otherwise green. For example, a life of 60 shows yellow.
	/// </summary>
	void StatusColor(){
		life_chest = life;
		if(life_legs<20){
			imgLegs.color = Color.red;
		}
		else if(life_legs<50){
			imgLegs.color = Orange;
		}
		else if(life_legs<75){
			imgLegs.color = Color.yellow;
		}
		else{
			imgLegs.color = Color.green;
		}
		if(life_chest<20){
			imgChest.color = Color.red;
		}
		else if(life_chest<50){
			imgChest.color = Orange;
		}
		else if(life_chest<75){
			imgChest.color = Color.yellow;
		}
		else{
			imgChest.color = Color.green;
		}
		if(life_weaponL<20){
			imgWeaponL.color = Color.red;
		}
		else if(life_weaponL<50){
			imgWeaponL.color = Orange;
		}
		else if(life_weaponL<75){
			imgWeaponL.color = Color.yellow;
		}
		else{
			imgWeaponL.color = Color.green;
		}
		if(life_weaponR<20){
			imgWeaponR.color = Color.red;
		}
		else if(life_weaponR<50){
			imgWeaponR.color = Orange;
		}
		else if(life_weaponR<75){
			imgWeaponR.color = Color.yellow;
		}
		else{
			imgWeaponR.color = Color.green;
		}
	}
 
	/// <summary>
	/// One hit to report to the server: target UID and damage (1 per bullet, 40 per missile).
	/// </summary>
	private class Enemy{
		public int UID;
		public int damage;
	}
 
	/// <summary>
	/// Missile record. send counts the outgoing messages left, createdTime of 0 means not yet
	/// spawned, and rotation holds Euler degrees.
	/// </summary>
	private class Missile{
		public Vector3 position;
		public Vector3 rotation;
		public int id;
		public float createdTime;
		public int send = 5;
	}
	/// <summary>
	/// Drone state from the server. lastPosition lets LateUpdate tell a fresh report from a repeat.
	/// </summary>
	private class Drone{
		public int UID;
		public int typeAttack;
		public int life;
		public int team;
		public float lastUpdate;
		public Vector3 positionReceive;
		public Vector3 lastPosition;
		public Vector3 estimatedPosition;
		public Quaternion rotation;
		public GameObject GO;
		public DroneOnServer _droneOnServer;
	}
 
	/// <summary>
	/// Remote player state. player and GO stay null until processData spawns the mech.
	/// </summary>
	private class OtherPlayers{
		public int UID;
		public int typeAttack;
		public int life;
		public int ping;
		public int movement;
		public int robot;
		public int team = -1;
		public string name;
		public float lastUpdate;
		public Vector3 pos;
		public Quaternion rot;
		public Quaternion rotCockpit;
		public OtherPlayer player;
		public GameObject GO;
	}
}
