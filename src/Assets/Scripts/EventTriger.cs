/*
 * Uses actionObj's name as a message slot. On each physics step, a nonzero numeric name is handled
 * as an Action and then reset to "0", and non-numeric names are left alone.
 */
using UnityEngine;

public class EventTriger : MonoBehaviour {

	public enum Action
	{
		defaultAction=0,
		updateTripple=1
	}
	
	public Transform actionObj;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

	}

	void FixedUpdate()
	{
		string str = actionObj.name;
		
		int num = 0;
	 	bool ret =	int.TryParse(str,out num);
		if(ret == true) {
			if(num ==0) {
				return;
	 		}
			
			Action mActionType = (Action)num;
			
			switch(mActionType) {
			case Action.updateTripple:
				Debug.Log("更新三消");
				break;
			default:
				break;
			}
			
			// Any nonzero number is cleared here, even one with no matching case, so it is handled
			// only once.
			actionObj.name = "0";
		}
	}

}
