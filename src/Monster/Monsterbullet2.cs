/*
 * Moves a bullet every frame along an arc toward its target. It travels at a constant speed along
 * the direction fixed at Start, while a vertical speed shrinks under g. When the target is gone
 * the bullet destroys itself. Within 0.2 units it damages the target's RoleController and then
 * destroys itself.
 */
using UnityEngine; using System.Collections.Generic; using System.Collections; using DG.Tweening;

public class Monsterbullet2 : MonoBehaviour {
    public const float g = 8.8f;
    public GameObject target;
    private float verticalSpeed;
    private Vector3 moveDirection;
    private float angleSpeed;
    private float angle;
    private float time;
    private float speed = 1.8f;

    // Use this for initialization
    void Start () {
        float s = Vector3.Distance(transform.position, target.transform.position);
        float t = s / speed;
        float up;
        // Half the flight time is spent rising. Setting verticalSpeed to g*up makes it reach zero
        // at the midpoint; for example, a distance of 3.6 gives t = 2, up = 1 and verticalSpeed =
        // 8.8.
        float down = up = t / 2;
        this.verticalSpeed = g * up;

        transform.LookAt(target.transform.position);

        // The launch pitch is atan(vertical / horizontal speed); 8.8 / 1.8 gives about 78 degrees.
        float a = verticalSpeed / speed;

        double aDouble = System.Math.Atan(a);
        angle = (float)(180/System.Math.PI*aDouble);
        transform.eulerAngles = new Vector3(-angle, transform.eulerAngles.y, this.transform.eulerAngles.z);
        // At this rate the pitch moves from -angle to 0 by the apex, and to +angle by the end of
        // the flight time.
        angleSpeed = angle / up;
        // This direction is fixed at Start and keeps any height difference, so later moves of the
        // target change only the hit check.
        moveDirection = target.transform.position - transform.position;
    }
	
    void Update () {
        if (null == target) {
            Destroy(this.gameObject);
            return;
        }

        float distance = Vector3.Distance (transform.position, target.transform.position);
        if (distance < 0.2f) { //攻击距离
            if (null != target) {
                RoleController rc = (RoleController)target.GetComponent("RoleController");
                rc.damage();
            }
            Destroy(this.gameObject);
            return;
        }

        time += Time.deltaTime;
        // The vertical speed falls linearly and turns negative after time passes up.
        float vSpeed = this.verticalSpeed - g * this.time;

        transform.Translate (moveDirection.normalized * speed * Time.deltaTime, Space.World);
        transform.Translate (Vector3.up * vSpeed * Time.deltaTime, Space.World);
        float currentEulerAngleX = -this.angle + this.angleSpeed * this.time;
        // The pitch is written to Z with the other axes zeroed, so it replaces the orientation
        // LookAt set in Start.
        transform.eulerAngles = new Vector3(0, 0, -currentEulerAngleX);
    }

}
