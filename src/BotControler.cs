using UnityEngine;

// The local bot that the player's guns hit.
public class BotControler : MonoBehaviour {

	public int life=100;

	public void ChestHit(int damage){
		life-=damage;
	}
}
