using UnityEngine;

public class LoadScene : MonoBehaviour {

	public static int level;
}
