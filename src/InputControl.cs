using UnityEngine;

public class InputControl : MonoBehaviour {

	public float moveForward;
	public float moveSide;
	public float rotY;
	public float rotUp;
	// this frame's look change: x pitch, y yaw
	public Vector2 deltaviewRotation;
	public bool fireHold;
	public bool missileHold;
	public bool pauseHold;

	void Update () {
		moveForward=0;
		moveSide=0;
		if(Input.GetKey(KeyCode.W)||Input.GetKey(KeyCode.UpArrow)) moveForward+=1;
		if(Input.GetKey(KeyCode.S)||Input.GetKey(KeyCode.DownArrow)) moveForward-=1;
		if(Input.GetKey(KeyCode.D)||Input.GetKey(KeyCode.RightArrow)) moveSide+=1;
		if(Input.GetKey(KeyCode.A)||Input.GetKey(KeyCode.LeftArrow)) moveSide-=1;
		// Running doubles the input, so its magnitude reads above the 1.5 that PlayerControler takes
		// for run speed.
		if(Input.GetKey(KeyCode.LeftShift)){
			moveForward*=2;
			moveSide*=2;
		}
		deltaviewRotation=new Vector2(Input.GetAxis("Mouse Y"),Input.GetAxis("Mouse X"));
		rotUp+=deltaviewRotation.x;
		rotY+=deltaviewRotation.y;
		fireHold=Input.GetMouseButton(0);
		missileHold=Input.GetMouseButton(1);
		pauseHold=Input.GetKey(KeyCode.Pause);
	}
}
