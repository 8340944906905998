/*
 * Flies a bullet in a straight line to where its target stood at Start, and turns it about Z so it
 * faces that point. A static counter shared by every bullet moves the landing point to one of four
 * offsets in turn. When the DOTween move ends, the target's RoleController takes damage and a hit
 * effect spawns under the bullet's parent. The effect is removed 0.7 seconds later, and the bullet
 * destroys itself at once. The caller must set target before Start runs.
 */
using UnityEngine; using System.Collections.Generic; using System.Collections;
using DG.Tweening;

public class  Monsterbullet : MonoBehaviour {
    public const float g = 10.8f;
    public GameObject target;
    /// <summary>
    /// Shared by all instances; it cycles 0, 1, 2, 3 so that four shots in a row land at different
    /// offsets.
    /// </summary>
    public static int s_shootTimes = 0;
    private float verticalSpeed;
    private float angleSpeed;
    private float angle;
    private float time;
    private float speed = 1.8f;
    private Vector3 targetPosition = new Vector3(0, 0, 0);
    // Use this for initialization
    void Start () {
        // The position is read once, so the tween does not follow a target that moves later.
        targetPosition = target.transform.position;

        float a = GetAngle(this.transform.position, targetPosition);
        // GetAngle gives a heading measured from +Z toward +X; subtracting it from 90 measures it
        // from +X instead, for the Z rotation.
        a = 90f - a;
        Debug.Log("angle = "+  a);
        this.transform.rotation = Quaternion.Euler(0, 0, a);


        Vector3 move_to_pos;
        // Every case pulls the point 0.1 toward -Z; cases 0, 2 and 3 also shift it by small
        // amounts in y or x.
        if (0 == s_shootTimes) {
            move_to_pos = new Vector3(targetPosition.x, targetPosition.y+0.15f, targetPosition.z -0.1f);

        } else if (1 == s_shootTimes) {

              move_to_pos = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z -0.1f);

        } else if (2 == s_shootTimes) {

               move_to_pos = new Vector3(targetPosition.x+0.05f , targetPosition.y, targetPosition.z -0.1f);

        } else {

             move_to_pos = new Vector3(targetPosition.x-0.02f , targetPosition.y, targetPosition.z -0.1f);

        }
        s_shootTimes++;

        // After the fourth shot the counter is back at 0, so it stays in the range 0 to 3.
        if (s_shootTimes > 3){
            s_shootTimes = 0;
        }
        // The duration keeps the speed constant: a distance of 0.9 at speed 1.8 gives a 0.5 second
        // move.
        float time = Vector3.Distance(this.transform.position, move_to_pos) / speed;
        Sequence seq = DOTween.Sequence();
        seq.Insert(0, this.transform.DOMove(move_to_pos, time));
        seq.AppendCallback(() => {
            if (null != target) {
                RoleController rc = (RoleController)target.GetComponent("RoleController");
                rc.damage();
            }

            // The effect goes under the bullet's parent, not the bullet, so it outlives the bullet
            // destroyed below.
            var effectGo = Instantiate(Resources.Load("effects/xiao/xiao_0_normal")) as GameObject;
            effectGo.transform.SetParent(transform.parent);
            effectGo.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 0.2f, transform.localPosition.z);

             Sequence seq1 = DOTween.Sequence();
             seq1.AppendInterval(0.7f);
             seq1.AppendCallback(() => {
                 Destroy(effectGo.gameObject);
             });

            // The bullet goes right away; the separate seq1 timer then removes the effect.
            Destroy(this.gameObject);
        });
    }

    void Update () {

    }

    /// <summary>
    /// Uses only the x and z of the offset and returns degrees in (-180, 180]. Axis-aligned offsets
    /// return exact values, and a zero offset returns 0. For example, offset (1, -1) gives atan(-1)
    /// = -45, plus 180, so 135.
    /// </summary>
    float GetAngle(Vector3 a, Vector3 b) {
        // Vector3 is a struct, so b is a copy; overwriting it with the offset leaves the caller's
        // vector as it was.
        b.x = b.x - a.x;
        b.z = b.z - a.z;

        float angle=0f;
        if (0 == b.x && 0 == b.z) {
            return 0;
        }

        if (b.x > 0 && b.z > 0) {
            angle = 0;
        } else if (b.x > 0 && 0 == b.z) {
            return 90;
        } else if (b.x > 0 && b.z < 0) {
            angle = 180;
        } else if (0 == b.x && b.z < 0) {
            return 180;
        } else if ( b.x<0 && b.z < 0) {
            angle = -180;
        } else if ( b.x<0 && b.z==0) {
            return -90;
        } else if ( b.x<0 && b.z > 0) {
            angle = 0;
        }
        float a1 = (Mathf.Atan(b.x/b.z))*180/Mathf.PI+angle;
        return a1;

    }


}
