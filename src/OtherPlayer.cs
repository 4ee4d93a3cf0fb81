/*
 * Drives a remote player's on-screen copy from values that other code writes into it: life,
 * typeAttack and movement. Update keeps a marker on the radar panel placed relative to
 * PlayerControler.myPos, plays muzzle flashes and the fire sound while attacking, and restores the
 * normal materials when life rises above zero again. FixedUpdate turns the movement code into the
 * Animator's Turn and Speed integers, with a delay between changes of move. On death it spawns an
 * explosion and swaps every collected renderer to the burn material.
 */
using UnityEngine;
using System.Collections.Generic;

public class OtherPlayer : MonoBehaviour {

	
	public int UID;
	/// <summary>
	/// Zero or below counts as dead in both Update and FixedUpdate; while dead, Update sets die
	/// every frame, so the first frame with life above 0 calls Revive once.
	/// </summary>
	public int life=100;
	
	public int typeAttack;
	private bool die=false;
	
	public int team;
	
	float waitBeforeNexAnim=0.5f;
	
	public Transform myTransform;
	public Transform myCockpit;
	
	private enum movementType {forward, back, turnL, turnR, idle, run, die};
	movementType currentMove=movementType.idle;
	
	private int moveXZ=1;
	private int speed=10;
	
	int rotateY=1;
	
	/// <summary>
	/// Counts down each FixedUpdate and is held at waitBeforeNexAnim while the current move
	/// repeats, so it reaches 0 only that many seconds after the move was left.
	/// </summary>
	float lastMove=0;
	
	/// <summary>
	/// Move code read by FixedUpdate: 0 idle, 1 forward, 2 run, 3 back, 4 turn left, 5 turn right,
	/// 9 burn; any other value leaves the animator as it is.
	/// </summary>
	public int movement;
	
	public GameObject PrefabExplosion;
	public AudioSource aSource;
	public AudioClip fireSound;
	
	List<ParticleSystem> muzzles;
	List<MeshRenderer> mRender;
	List<SkinnedMeshRenderer> sRender;
	
	GameObject MissileL1;
	GameObject MissileL2;
	GameObject MissileL3;
	
	GameObject MissileR1;
	GameObject MissileR2;
	GameObject MissileR3;
	
	public Material burnMat;
	public Material noBurnMat;

	public string playerName;
	
	public GameObject prefabEnemyOnRadar;
	GameObject EnemyOnRadar;
	RectTransform recEnemyOnRadar;
	Transform panelRadar;
	
	void Start () {
		myTransform=transform;
		muzzles=new List<ParticleSystem>();
		mRender=new List<MeshRenderer>();
		sRender=new List<SkinnedMeshRenderer>();
		_anim=GetComponent<Animator>();
		aSource=GetComponent<AudioSource>();
		
		panelRadar=GameObject.Find("screenRadar").transform;
		EnemyOnRadar=Instantiate(prefabEnemyOnRadar);
		EnemyOnRadar.transform.SetParent(panelRadar);
		EnemyOnRadar.transform.localScale=new Vector3(1,1,1);
		EnemyOnRadar.transform.localRotation=Quaternion.Euler(0,0,0);
		// The marker shows the ground-plane offset at one tenth scale: an enemy 150 units along X
		// and 80 along Z from the player sits at (15, 8) on the panel.
		EnemyOnRadar.transform.localPosition=new Vector3((transform.position.x-PlayerControler.myPos.x)/10,(transform.position.z-PlayerControler.myPos.z)/10,0);
		
		EnemyOnRadar.SetActive(false);
		onRadar=false;
		
		
		currentMove=movementType.idle;
		
		// The array includes this object's own transform; the renderers gathered here are the ones
		// later swapped between burn and no-burn materials.
		Transform[] children=gameObject.GetComponentsInChildren<Transform>();
		for(int i=0;i<children.Length;i++){
			if(children[i].name.Contains("Muzzle")){
				muzzles.Add(children[i].GetComponent<ParticleSystem>());	
			}
			if(children[i].GetComponent<MeshRenderer>()!=null){
				mRender.Add(children[i].GetComponent<MeshRenderer>());
				children[i].GetComponent<MeshRenderer>().receiveShadows=false;
			}
			if(children[i].GetComponent<SkinnedMeshRenderer>()!=null){
				sRender.Add(children[i].GetComponent<SkinnedMeshRenderer>());
				children[i].GetComponent<SkinnedMeshRenderer>().receiveShadows=false;
			}
		}	
	}
	void OnDestroy(){
		// The marker is parented to the radar panel rather than to this object, so it has to be
		// destroyed here.
		Destroy(EnemyOnRadar);
	}
	
	float dtSlow=0;
	
	bool onRadar=false;
	
	void Update () {
		dtSlow+=Time.deltaTime;
		// The radar is refreshed about every 0.05 s rather than every frame; the marker is shown
		// only within 400 units and is toggled only when that state changes.
		if(dtSlow>0.05f){
			if(Vector3.Distance(PlayerControler.myPos,transform.position)<400){
				if(!onRadar){
					onRadar=true;
					EnemyOnRadar.SetActive(true);
				}
				EnemyOnRadar.transform.localPosition=new Vector3((transform.position.x-PlayerControler.myPos.x)/10,(transform.position.z-PlayerControler.myPos.z)/10,0);
			}else{
				if(onRadar){
					onRadar=false;
					EnemyOnRadar.SetActive(false);						
				}
			}
			dtSlow=0;
		}

		if(life>0){
			if(die){
				die=false;
				Revive();	
			}
			
			if(typeAttack==1){
				// At most one shot every 0.1 s, and each shot resets the 0.2 s flash timer, so
				// during steady fire the muzzles keep playing and they stop 0.2 s after the last
				// shot.
				if(Time.time-weaponLTime>0.1f){
					weaponLTime=Time.time;
				
					MuzzleEnabled=true;
					aSource.pitch=Random.Range(0.95f,1.05f);
					aSource.PlayOneShot(fireSound);
					for(int i=0;i<muzzles.Count;i++){
						muzzles[i].Play();			
					}
					dtMuzzle=0.2f;
				}
			}
			
			if(MuzzleEnabled){
				dtMuzzle-=Time.deltaTime;
				if(dtMuzzle<=0){
					MuzzleEnabled=false;
					for(int i=0;i<muzzles.Count;i++){
						muzzles[i].Stop();			
					}			
				}
			}
			
		}else{
			die=true;
		}		
	}
	
	void Revive(){
		
		for(int i=0;i<mRender.Count;i++){
			mRender[i].material=noBurnMat;
		}
		for(int i=0;i<sRender.Count;i++){
			sRender[i].material=noBurnMat;
		}	
		
	}

	
	void FixedUpdate () {	
		if(life>0){
			lastMove-=Time.deltaTime;
			if(movement==0){
				if(currentMove!=movementType.idle){
					_anim.SetInteger("Turn",0);
					_anim.SetInteger("Speed",0);
					currentMove=movementType.idle;
				}		
			}else if(movement==1){
				if(currentMove==movementType.forward){
					lastMove=waitBeforeNexAnim;
				}else{
					// A different move waits for lastMove to reach 0, sending idle parameters
					// meanwhile without changing currentMove; with a 0.02 s fixed step, going from
					// forward to back takes 25 steps at Speed 0.
					if(lastMove<=0){
						currentMove=movementType.forward;
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",1);
					}else{
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",0);					
					}
				}

			}else if(movement==2){
				if(currentMove==movementType.run){
					lastMove=waitBeforeNexAnim;
				}else{
					if(lastMove<=0 || currentMove==movementType.forward){
						currentMove=movementType.run;
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",2);
					}else{
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",0);					
					}
				}
			}else if(movement==3){
				if(currentMove==movementType.back){
					lastMove=waitBeforeNexAnim;
				}else{
					if(lastMove<=0){
						currentMove=movementType.back;
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",-1);
					}else{
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",0);					
					}
				}
				
			}else if(movement==4){
				if(currentMove==movementType.turnL){
					lastMove=waitBeforeNexAnim;
				}else{
					if(lastMove<=0){
						currentMove=movementType.turnL;
						_anim.SetInteger("Turn",1);
						_anim.SetInteger("Speed",0);
					}else{
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",0);					
					}
				}	
			
			}else if(movement==5){
				if(currentMove==movementType.turnR){
					lastMove=waitBeforeNexAnim;
				}else{
					if(lastMove<=0){
						currentMove=movementType.turnR;
						_anim.SetInteger("Turn",-1);
						_anim.SetInteger("Speed",0);
					}else{
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",0);					
					}
				}
				
			}else if(movement==9){ //BURN
				if(currentMove!=movementType.die){
						currentMove=movementType.die;
						_anim.SetInteger("Turn",0);
						_anim.SetInteger("Speed",0);
					for(int i=0;i<mRender.Count;i++){
						mRender[i].material=burnMat;
					}
					for(int i=0;i<sRender.Count;i++){
						sRender[i].material=burnMat;
					}	
					for(int i=0;i<muzzles.Count;i++){
						muzzles[i].Stop();			
					}			
					
				}
			}
			
			
			
		}else{
			if(currentMove!=movementType.die){
				currentMove=movementType.die;
				_anim.SetInteger("Turn",0);
				_anim.SetInteger("Speed",0);
				Debug.Log("DIE");
			
				
				// Runs once per death, because currentMove stays die until a move code changes it
				// after life rises again.
				Instantiate(PrefabExplosion,myTransform.position+new Vector3(0,1,0),Quaternion.Euler(-90,0,0));
				
				for(int i=0;i<mRender.Count;i++){
					mRender[i].material=burnMat;
				}
				
				for(int i=0;i<sRender.Count;i++){
					sRender[i].material=burnMat;
				}
				
				for(int i=0;i<muzzles.Count;i++){
					muzzles[i].Stop();			
				}			
				
			}
		}
	}
		
	Animator _anim;
	
	float dtMuzzle;
	float weaponLTime;
	
	bool MuzzleEnabled;
}
