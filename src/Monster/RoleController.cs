/*
 * Drives a monster's animations, sounds and blood bar. The bar fill is Logic's _totalScore divided
 * by nextBoxScore. Three flags gate calls: bAttacking blocks new attacks until attackOver, bNoHp
 * stops bar updates once the bar is full, and bIsDead silences damage entirely. shootBullet fires
 * a Monsterbullet from this monster's position toward the target field.
 */
using UnityEngine; using System.Collections.Generic; using System.Collections;
using DG.Tweening;
using ixteria;

public class RoleController : MonoBehaviour {

	private GameObject _tripleGame;

	public GameObject target;
	public GameObject bloodBar;

	/// <summary>
	/// Logic.Instance is read once, when the component is created.
	/// </summary>
	private Logic _logic = Logic.Instance;

    private bool bAttacking;
    private bool bIsDead;

    private bool bNoHp;

	// Use this for initialization
	void Start () {
		_tripleGame = GameObject.FindGameObjectWithTag ("tripGame");

	}
	
	// Update is called once per frame
	void Update () {
	}


    public void attack() {
        
        // Further attack calls are ignored until attackOver clears the flag.
        if (!bAttacking) {
            bAttacking = true;

		    this.transform.GetComponent<Animation> ().Stop ();
		    this.transform.GetComponent<Animation> ().Play("attack");
		    this.transform.GetComponent<Animation> ().PlayQueued ("stand");
        }
    }

    void shootBullet() {
        GameObject go = Instantiate (Resources.Load ("prefabs/bullet/monsterbullet")) as GameObject;

        go.transform.SetParent (_tripleGame.transform);
        // The bullet copies this monster's local position but sits under the tripGame object, so
        // the two match only if both share a parent space.
        go.transform.localPosition = this.transform.localPosition;

        go.transform.localScale = new Vector3 (0.3f, 0.3f, 0.3f);
        Monsterbullet mb = (Monsterbullet)go.GetComponent ("Monsterbullet");
        mb.target = target;
    }

    public void attackOver() {
        bAttacking = false;
    }

	public bool isAttacking() {
	
		return bAttacking;
	}

	public void damage() {
        if (bIsDead) {
            return;
        }

        TTSoundManager.PlaySoundEffect("audios/Monster");
		transform.GetComponent<Animation>().Play("aida");
		transform.GetComponent<Animation>().PlayQueued("stand");

        if (bNoHp) {
            return;
        }

		BloodBar bb = (BloodBar)bloodBar.GetComponent("BloodBar");
		// The fill is the score fraction toward the next box; for example, 30 / 120 gives 0.25.
		// Reaching 1 clamps it and sets bNoHp, so later hits only animate.
		float fPercent = (float)_logic._totalScore/(float)_logic.nextBoxScore;
		if (fPercent >= 1.0f) {
			fPercent = 1.0f;
			bNoHp = true;
		}
		bb.updatePercent (fPercent);

		Debug.Log ("fPercent = "+fPercent);

	}

	public void updateBlood(){
		BloodBar bb = (BloodBar)bloodBar.GetComponent("BloodBar");
		// Unlike damage, this neither clamps the fraction nor sets bNoHp.
		float fPercent = (float)_logic._totalScore/(float)_logic.nextBoxScore;
		bb.updatePercent (fPercent);
	}

    /// <summary>
    /// Plays the death sound and fills the bar only on the first call.
    /// </summary>
    public void setIsDead() {
        if (!bIsDead) {
            TTSoundManager.PlaySoundEffect("audios/MonsterDie");
            BloodBar bb = (BloodBar)bloodBar.GetComponent("BloodBar");
            bb.updatePercent(1.0f);
            bIsDead = true;
        }
    }
}
