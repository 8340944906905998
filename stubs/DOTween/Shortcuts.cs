// Stand-in for DOTween's shortcut extensions (and DOTweenModuleUI's fades) that the scripts call.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Vector3 Lerp(Vector3 from, Vector3 to, float e) { return e == 1f ? to : from + (to - from) * e; }
		static float Lerp(float from, float to, float e) { return e == 1f ? to : from + (to - from) * e; }

		static Tweener To(object target, float duration, Func<bool, Action<float>> setup) {
			return DOTween.Add(new Tweener(target, duration, setup));
		}

		static Tweener ToVector(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) {
			return To(target, duration, relative => {
				Vector3 from = getter();
				Vector3 to = relative ? from + endValue : endValue;
				return e => setter(Lerp(from, to, e));
			});
		}

		static Tweener ToAxis(Transform target, int axis, float endValue, float duration) {
			return To(target, duration, relative => {
				float from = axis == 0 ? target.localPosition.x : target.localPosition.y;
				float to = relative ? from + endValue : endValue;
				return e => {
					Vector3 v = target.localPosition;
					if (axis == 0) {
						v.x = Lerp(from, to, e);
					} else {
						v.y = Lerp(from, to, e);
					}
					target.localPosition = v;
				};
			});
		}

		static Tweener ToAlpha(object target, Func<Color> getter, Action<Color> setter, float endValue, float duration) {
			return To(target, duration, relative => {
				float from = getter().a;
				return e => {
					Color c = getter();
					c.a = Lerp(from, endValue, e);
					setter(c);
				};
			});
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) {
			return ToVector(target, () => target.position, v => target.position = v, endValue, duration);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) {
			return ToVector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) {
			return ToAxis(target, 0, endValue, duration);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) {
			return ToAxis(target, 1, endValue, duration);
		}

		public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration) {
			return To(target, duration, relative => {
				Vector3 applied = Vector3.zero;
				return e => {
					Vector3 step = byValue * e;
					target.localPosition += step - applied;
					applied = step;
				};
			});
		}

		/// <summary>
		/// DOTween returns a Sequence from DOLocalJump, but this stub returns one linear Tweener.
		/// Each hop adds 4·jumpPower·h·(1−h) height, so it peaks at jumpPower when h is one half.
		/// </summary>
		public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration) {
			return To(target, duration, relative => {
				Vector3 from = target.localPosition;
				return e => {
					float hop = e * numJumps % 1f;
					target.localPosition = Lerp(from, endValue, e) + Vector3.up * (e == 1f ? 0f : 4f * jumpPower * hop * (1f - hop));
				};
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
			return ToVector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration) {
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleX(this Transform target, float endValue, float duration) {
			return ToVector(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, target.localScale.y, target.localScale.z), duration);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) {
			return ToVector(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);
		}

		/// <summary>
		/// The randomness argument is ignored here: the offset is a sine wave of vibrato·duration
		/// cycles fading linearly to zero, not DOTween's random shakes, and the end restores the
		/// start position.
		/// </summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness) {
			return To(target, duration, relative => {
				Vector3 from = target.position;
				return e => {
					float wave = (float)Math.Sin(e * vibrato * duration * 2 * Math.PI) * (1f - e);
					target.position = e == 1f ? from : from + Vector3.Scale(strength, new Vector3(wave, -wave, wave));
				};
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOFade(this Material target, float endValue, float duration) {
			return ToAlpha(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration) {
			return ToAlpha(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static int DOKill(this Component target) { return DOTween.Kill(target); }
		public static int DOKill(this Material target) { return DOTween.Kill(target); }
	}
}
