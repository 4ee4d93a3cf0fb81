using UnityEngine;

// A drone of the server, moved by PlayerControler; it handles its own death.
public class DroneOnServer : MonoBehaviour {

	public int UID;
	public int life;
	public int typeAttack;
	public Transform myTransform;

	void Awake () {
		myTransform=transform;
	}

	void Update () {
		if(life<=0){
			Destroy(gameObject);
		}
	}
}
