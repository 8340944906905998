/*
 * Holds one monster ("prey") on the board and fires delayed bullets at it. Awake publishes the
 * instance through a static Instance. Init must run first: it finds the BlockBoard that createPrey
 * and play parent objects to, then spawns the prey. play schedules a Monsterbullet aimed at
 * whatever prey exists when the delay ends, and destroyPrey plays the death animation and marks
 * the prey dead.
 */
using UnityEngine; using System.Collections.Generic; using System.Collections;
using DG.Tweening;

public class  Plot : MonoBehaviour {

    private GameObject _prey;
    private GameObject _blockBoard; 


    GameObject[] aTribe = new GameObject[3];

    private static Plot _instance = null;

    void Awake()
    {

        // The last Awake wins, and Instance is null until some Awake has run.
        _instance = this;

    }
    // Use this for initialization
    void Start () {
        Debug.Log("plot start");
    }

    public static Plot Instance
    {
        get {return _instance;}
    }


    /// <summary>
    /// blockPosition is used as a local position on the board, and the bullet spawns at z = -0.2.
    /// </summary>
    public void play(Vector3 blockPosition, float time) {

        Sequence seq = DOTween.Sequence();
        // The empty sequence finishes after the delay, so OnComplete acts as a timer; _prey is
        // checked at fire time, not call time.
        seq.SetDelay(time).OnComplete(() => {

            if (null != _prey) {

                GameObject go = Instantiate(Resources.Load("effects/zidan/zd")) as GameObject;
                go.transform.SetParent(_blockBoard.transform);
                go.transform.localPosition = new Vector3(blockPosition.x, blockPosition.y, -0.2f);
                go.transform.localScale = new Vector3(0.4f, 0.25f, 0.25f);
                // Unity runs Start after Instantiate returns, so the target assigned here is in
                // place when Monsterbullet.Start reads it.
                Monsterbullet m =(Monsterbullet)go.GetComponent("Monsterbullet");
                m.target = _prey;
            }
        });
    }

    public void createPrey() {

        // Only one prey is kept; an old one is destroyed before the new one spawns.
        if (null != _prey) {
            Destroy(_prey);
            _prey = null;
        }

        _prey = Instantiate(Resources.Load("prefabs/guai1/guai1")) as GameObject;

        _prey.transform.SetParent(_blockBoard.transform);
        _prey.transform.localPosition = new Vector3(1.013f, 3.03f, -0.073f);
        _prey.transform.localRotation = Quaternion.identity;
        _prey.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
        _prey.transform.GetComponent<Animation>().Play("stand");

		RoleController rc = (RoleController)_prey.GetComponent("RoleController");
		rc.updateBlood ();

        Sequence seq = DOTween.Sequence();
        // The prey drops from y 3.03 to 2.4 in 0.3 s, then settles to 2.36 in 0.05 s.
        seq.Append(_prey.transform.DOLocalMove(new Vector3(1.013f, 2.4f, -0.073f), 0.3f));
        seq.Append(_prey.transform.DOLocalMove(new Vector3(1.013f, 2.36f, -0.073f), 0.05f));
    }

    public void destroyPrey() {

        if (null != _prey) {
            _prey.transform.GetComponent<Animation>().Stop();
            // Stop clears any queued animation, such as the stand queued by attack or damage.
            _prey.transform.GetComponent<Animation>().Play("dead");

			RoleController rc = (RoleController)_prey.GetComponent("RoleController");
			// After this, damage calls return early.
			rc.setIsDead ();
        }
    }

	public void Init(){
		_blockBoard = GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard");
		createPrey ();

		// createPrey already refreshed the bar, so this refreshes it a second time.
		RoleController rc = (RoleController)_prey.GetComponent("RoleController");
		rc.updateBlood ();
	}

}
