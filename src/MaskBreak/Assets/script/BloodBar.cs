/*
 * Slides a mask object sideways with a one-second DOTween move, so its local x follows a given
 * fraction while y and z are reset to zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class BloodBar : MonoBehaviour
{
    public GameObject _mask;
    private float _percent;
    private Logic _logic = Logic.Instance;

    private void Start()
    {
    }

    private void Update()
    {
    }


    public void updatePercent(float percent)
    {
        _percent = percent;
        
        // Linear mapping: percent 0 gives x 0.032, percent 1 gives 0.2488, and percent 0.5 gives
        // 0.1404.
        var lx = 0.032f + 0.2168f * percent;
        var mySequence = DOTween.Sequence();
        mySequence.Append(_mask.gameObject.transform.DOLocalMove(new Vector3(lx, 0.0f, 0.0f), 1.0f));
    }
}
