/*
 * Handles the credits panel buttons: one opens an external web page, the other plays a close sound
 * and hides the settings object.
 */
using UnityEngine;

public class credits : MonoBehaviour {

	public GameObject settingObj;
	public void onClickUrl(){
		Application.OpenURL("http://www.game-studio.example");
	}
	public void onClickClose(){
		ixteria.TTSoundManager.PlaySoundEffect("audios/ClosePanel");
		settingObj.gameObject.SetActive(false);
	}

}
