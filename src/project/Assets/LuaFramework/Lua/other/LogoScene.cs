using UnityEngine;
using UnityEngine.SceneManagement;

public class LogoScene : MonoBehaviour {

	private float fDelta;
	private bool bFirstEnter = true;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Loads the main scene once after one second of frame time. The flag stops repeat loads in
		// later frames.
		if (bFirstEnter) {
			fDelta += Time.deltaTime;
			
			if (fDelta >= 1f) {
				bFirstEnter = false;
				SceneManager.LoadScene("main",LoadSceneMode.Single);
			}
		}
	}
}
