/*
 * Moves a projectile along its forward axis by a fixed step per physics tick, randomly scaled
 * once, and destroys it on any collision or beyond maxDistance.
 */
using UnityEngine;

public class Tracer : MonoBehaviour {
	public float maxDistance = 100.0f;
	public float speed = 0.2f;

	private Transform myTrans;
	private Vector3 initPos;

	void Start () {
		myTrans = transform;
		initPos = myTrans.position;
		this.speed = speed * Random.Range(1.0f,2f);
	}

	void FixedUpdate () {
		myTrans.position += myTrans.forward *speed;

		if(Vector3.Distance(myTrans.position, initPos) > maxDistance)
		{
			Destroy(gameObject);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		Destroy(gameObject);
	}

}
