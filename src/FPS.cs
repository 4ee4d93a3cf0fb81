using UnityEngine;

public class FPS : MonoBehaviour {

	// frames counted in the last second
	public static int fps;

	int frames;
	float dt;

	void Update () {
		frames++;
		dt+=Time.deltaTime;
		if(dt>=1){
			fps=frames;
			frames=0;
			dt-=1;
		}
	}
}
