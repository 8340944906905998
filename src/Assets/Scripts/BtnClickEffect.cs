using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class BtnClickEffect : MonoBehaviour,IPointerDownHandler, IPointerUpHandler {
	public float scaleValue = 0.8f;
	public float scaleTime = 0.3f;
	public float popTime = 0.1f;
    /// <summary>
    /// when pointer first down, change animation
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
		this.transform.DOScale(scaleValue, scaleTime).SetEase(Ease.OutElastic);
    }

    /// <summary>
    /// when pointer up, change animation
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
		// Kills the press tween first, so a release during the shrink doesn't leave two scale
		// tweens running on the same transform.
		this.transform.DOKill();
		
		this.transform.DOScale(1, popTime).SetEase(Ease.OutElastic);
    }
}
