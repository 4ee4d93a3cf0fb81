using UnityEngine;

// The menu's screen is not in this code: only the statics that it sets for the game.
public class MenuControler : MonoBehaviour {

	public static string serverIP;
	// 0: no server chosen
	public static int serverPort;
}
