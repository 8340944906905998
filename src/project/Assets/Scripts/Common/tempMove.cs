using UnityEngine;

public class tempMove : MonoBehaviour {
	public GameObject obj;
	public Vector3 subVec;
	// Use this for initialization
	void Start () {
		// The offset is captured once at Start, so the object follows obj at that fixed distance.
		subVec = this.gameObject.transform.position-obj.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		this.gameObject.transform.position=obj.transform.position+subVec;
	}
}
