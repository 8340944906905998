/*
 * MonoBehaviour with two private integer fields and an empty Start.
 */
using UnityEngine; using System.Collections.Generic; using System.Collections;
using DG.Tweening;

public class ScoreBox : MonoBehaviour {

    private int id;
    private int actionCount;

    public void Start() {
    }

     
}
