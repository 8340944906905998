/*
 * At start, scales each object in pages by the screen's width-to-height ratio, and leaves them
 * unchanged when the ratio is 0.62 or below.
 */
using UnityEngine;
using UnityEngine.UI;

public class screenAdapter : MonoBehaviour {
	
	public GameObject[] pages;
	void Start () {
		float screenRadio = (float)Screen.width/(float)Screen.height;

		UnityEngine.Debug.Log("screenRadio = "+screenRadio  +"   Screen.width="+Screen.width+"   Screen.height="+Screen.height);

		// For example, a ratio of 0.75 gives 2.8 * 0.25 = 0.7, and a ratio of 0.66 gives 2.5 *
		// 0.34 = 0.85.
		if(screenRadio > 0.72){
			foreach(GameObject page in pages){
				page.transform.localScale = new Vector2(2.8f*(1f-screenRadio),2.8f*(1f-screenRadio));
			}
		}else if(screenRadio > 0.62){
			foreach(GameObject page in pages){
				page.transform.localScale = new Vector2(2.5f*(1f-screenRadio),2.5f*(1f-screenRadio));
			}
		}
		}

	// Update is called once per frame
	void Update () {
	
	}
}
