/*
 * Sets a UI element's position and size once at Start from 800×480 reference coordinates, scaled
 * with integer math to the real screen; respectRatio scales height by screen width.
 */
using UnityEngine;

public class positionImage : MonoBehaviour {

    public int posX;
    public int posY;
	public int tailleX;
	public int tailleY;
	
	
	private RectTransform tmpTransform ;

	public bool respectRatio ;

	// Use this for initialization
	void Start () {
	
		tmpTransform =(RectTransform) transform;
		if(respectRatio)
		{
			tmpTransform.sizeDelta = new Vector2((tailleX*Screen.width/800),(tailleY*Screen.width/800)) ;
		}
		else
		{
			tmpTransform.sizeDelta = new Vector2((tailleX*Screen.width/800),(tailleY*Screen.height/480)) ;
		}
			
		tmpTransform.position = new Vector2( posX*Screen.width/800 , posY*Screen.height/480 );
	}
	
}
