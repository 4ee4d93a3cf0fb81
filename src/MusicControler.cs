using UnityEngine;

public class MusicControler : MonoBehaviour {

	public static int askMusic;
}
