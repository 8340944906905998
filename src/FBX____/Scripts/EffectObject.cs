/*
 * Plain holder pairing a spawned effect object with its numeric id.
 */
using UnityEngine;

public class EffectObject   {
	public  GameObject gameObject;
	private int        _uId  ;

	void  Start (){
		
	}

	void  Update (){
		
	}
	
	public void setId( int id ){
		_uId = id;
	}
	
	public int  getId(){
		return _uId;
	}

}
