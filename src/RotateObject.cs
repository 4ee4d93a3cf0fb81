using UnityEngine;

public class RotateObject : MonoBehaviour {

    private Transform myTransform;
    public bool xRotate;
    public bool yRotate;
    public bool zRotate;
    public float speed;

	// Use this for initialization
	void Start () 
    {
        myTransform = transform; //allows you to save a little performance.
	}
	
	// Update is called once per frame
	void Update () 
    {
        //rotate the object on the selected axes, at the specified speed
        if (xRotate)
        {
            // Speed is in degrees per second, in local space. Enabled axes are applied as separate
            // rotations, in x, y, z order.
            myTransform.Rotate(new Vector3(speed * Time.deltaTime, 0, 0));
        } 
        
        if (yRotate) 
        {
            myTransform.Rotate(new Vector3(0,speed * Time.deltaTime, 0));
        } 
        
        if (zRotate) 
        {
            myTransform.Rotate(new Vector3(0, 0, speed * Time.deltaTime));
        }
	}
}
