using UnityEngine;

public class Printscreen : MonoBehaviour
{	
	
	public int scale;

	void Awake()
	{
		// on disable le composant lors du lancement du jeu sur l'application Android
		if(Application.platform == RuntimePlatform.Android)
		{
			// Screenshot capture is turned off on Android.
			enabled = false;
		}

	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Y)) 
		{
			// The file is named after seconds since startup; scale multiplies the resolution.
			Application.CaptureScreenshot(Time.time.ToString() + ".png", scale );
		}
	}
}
