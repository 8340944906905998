/*
 * Spawns effect prefabs from Resources under this transform and lets callers show, hide and
 * destroy them by numeric id. createFBXEffect records each instance in _List, and the other
 * methods act on the first entry whose id matches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class AnimationContrller : MonoBehaviour {

	private System.Collections.ArrayList _List = new System.Collections.ArrayList();


	void  Start (){
		
	}

	void  Update (){
	}


	//创建FBX特效
	public void createFBXEffect(string fileInfo){

		// fileInfo is "prefabPath|x,y,z|id". For example, "fx/hit|1.5,0,-2|7" spawns the prefab at
		// local (1.5, 0, -2) with id 7.
		string[] infos = fileInfo.Split('|');
		string scFileName = infos[0];
		string[] point = infos[1].Split(',');
		float point_x = float.Parse ( point[0], CultureInfo.InvariantCulture);
		float point_y = float.Parse ( point[1], CultureInfo.InvariantCulture);
		float point_z = float.Parse ( point[2], CultureInfo.InvariantCulture);
		int unique_id =  int.Parse (  infos[2] );

		EffectObject eo = new EffectObject();
		Debug.Log("scFileName = "+scFileName);
		eo.gameObject = Instantiate (Resources.Load(scFileName)) as GameObject;


		// Saved before SetParent, which keeps world rotation by default, and restored afterwards
		// so the prefab keeps its own local rotation.
		Quaternion   q        = eo.gameObject.transform.localRotation;
		eo.gameObject.transform.SetParent (transform);
		eo.gameObject.transform.localPosition = new  Vector3( point_x ,point_y, point_z );
		eo.gameObject.transform.localRotation = q;
		eo.gameObject.transform.localScale = new Vector3(1,1,1);

		eo.setId(unique_id);
		_List.Add (eo);

	}

	//删除FBX特效
	public void removeEffect(int id){
		foreach(object  obj in _List ){
			EffectObject  eff = (EffectObject)obj;
			if( eff.getId() == id ){
				// The break right after Remove is required, because continuing to enumerate a
				// modified ArrayList throws.
				_List.Remove( obj );
				Destroy( eff.gameObject );
				eff = null;
				break;
			}
		}
	}

	//移除所有特效
	public void removeAllEffect(){
		foreach (object obj in _List) {
			EffectObject obje = (EffectObject)obj;
			Destroy( obje.gameObject );
			obje = null;
		}
		_List.Clear ();
	}


	//显示特效
	public void showEffect(int id){
		foreach(object obj in _List ){
			EffectObject obje =  (EffectObject)obj;
			if( obje.getId() == id  ){
				obje.gameObject.SetActive(true);
				break;
			}
		}
	}


	//隐藏特效
	public void hideEffect(int id){
		foreach(object obj in _List ){
			EffectObject obje =  (EffectObject)obj;
			if( obje.getId() == id  ){
				obje.gameObject.SetActive(false);
				break;
			}
		}
	}

	//删除自身
	public void destroySelf(){
		Destroy (gameObject);
	}

}
