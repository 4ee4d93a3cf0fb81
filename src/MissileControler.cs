using UnityEngine;

// The own missile: it flies straight ahead and reports the remote mech or drone that it hits.
public class MissileControler : MonoBehaviour {
	public float speed = 60.0f;
	public float maxDistance = 300.0f;

	private Transform myTrans;
	private Vector3 initPos;
	private bool hit = false;

	void Start () {
		myTrans = transform;
		initPos = myTrans.position;
	}

	void FixedUpdate () {
		myTrans.position += myTrans.forward * speed * Time.deltaTime;

		if(Vector3.Distance(myTrans.position, initPos) > maxDistance)
		{
			Destroy(gameObject);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		OtherPlayer otherPlayer = collision.transform.GetComponent<OtherPlayer>();
		DroneOnServer drone = collision.transform.GetComponent<DroneOnServer>();
		if(hit || (otherPlayer == null && drone == null)) return;
		hit = true;
		// PlayerControler sends 40 damage for each UID in this list.
		PlayerControler.listEnemyHitByMissile.Add(otherPlayer != null ? otherPlayer.UID : drone.UID);
		Destroy(gameObject);
	}
}
