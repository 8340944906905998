/*
 * Each frame, resizes this RectTransform to fit its active children by summing their heights plus
 * one spacing per active child, and copies the total into the LayoutElement's minimum height.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalStretchElement : MonoBehaviour {
	public int spacing;
	public LayoutElement element ;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		RectTransform rect = this.gameObject.GetComponent<RectTransform>();
		float height = 0;
		int num = this.gameObject.transform.childCount;
		int active = 0;
		for (int i=0; i<num; i++) {
			Transform child = this.gameObject.transform.GetChild(i);
			if(child.gameObject.activeSelf == true) {
				RectTransform re = child.GetComponent<RectTransform>();
				height += re.sizeDelta.y;
				active++;
			}
		}
		// For example, two active children of heights 100 and 50 with spacing 10 give 150 + 20 =
		// 170.
		height += (spacing*active);
		rect.sizeDelta = new Vector2(rect.sizeDelta.x,height);
		element.minHeight = height;
	}
}
