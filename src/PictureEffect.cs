/*
 * When type is 1, the Image's X scale bounces between about 0.8 and 3 in steps of 0.01 per frame;
 * other types do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PictureEffect : MonoBehaviour {

	public int type;

	Image imgToChange;
	RectTransform rect;
	
	Vector3 v3;
	
	int sens=1;	
	
	void Start () {
		imgToChange=GetComponent<Image>();
		rect=GetComponent<RectTransform>();
		
		v3=rect.localScale;
	}
	
	void Update () {
		if(type==1){
			v3.x+=sens*0.01f;
			if(v3.x<0.8f){
				sens=1;
			}
			if(v3.x>3){
				sens=-1;
			}
			
			rect.localScale=v3;
		}
	}
}
