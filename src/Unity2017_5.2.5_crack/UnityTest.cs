/*
 * Hides LogView at start and toggles its visibility each time the logBtn child button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityTest : MonoBehaviour
{
	private GameObject log;

	void Start()
	{
		log = GameObject.Find("LogView");
		log.SetActive(false);
		transform
			.FindChild("logBtn")
			.GetComponent<Button>()
			.onClick
			.AddListener(() => {
				log.SetActive(!log.activeSelf);
			});
	}
}
