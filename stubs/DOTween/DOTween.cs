// Stand-in for DOTween: tweens and sequences advanced once a frame by EngineHost, in the order they were made.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	/// <summary>
	/// Only six of DOTween's ease values exist in this stub; the library also has the Sine, Cubic,
	/// Expo, Bounce and other families.
	/// </summary>
	public enum Ease
	{
		Unset,
		Linear,
		OutQuad,
		InBack,
		OutBack,
		OutElastic
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public delegate void TweenCallback();

	public static class DOTween
	{
		static List<Tween> _tweens = new List<Tween>();

		public static Sequence Sequence() { return Add(new Sequence()); }

		internal static T Add<T>(T tween) where T : Tween {
			_tweens.Add(tween);
			return tween;
		}

		internal static void Remove(Tween tween) { _tweens.Remove(tween); }

		public static int Kill(object target) {
			int count = 0;
			foreach (Tween t in _tweens) {
				if (!t.killed && t.target != null && t.target.Equals(target)) {
					t.killed = true;
					count++;
				}
			}
			return count;
		}

		public static void KillAll() {
			foreach (Tween t in _tweens) {
				t.killed = true;
			}
			_tweens.Clear();
		}

		internal static void Update(float deltaTime) {
			int count = _tweens.Count;
			for (int i = 0; i < count; i++) {
				Tween t = _tweens[i];
				if (!t.killed) {
					t.Tick(deltaTime);
				}
			}
			_tweens.RemoveAll(t => t.killed);
		}

		internal static void Call(TweenCallback callback) {
			if (callback == null) {
				return;
			}
			try {
				callback();
			} catch (Exception e) {
				UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
			}
		}
	}

	public abstract class Tween
	{
		internal object target;
		internal float delay;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool isRelative;
		internal TweenCallback onComplete;
		internal bool killed;
		internal bool completed;
		float _elapsed;

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		internal void Tick(float deltaTime) {
			UnityEngine.Object unityTarget = target as UnityEngine.Object;
			if (!ReferenceEquals(unityTarget, null) && unityTarget == null) {
				killed = true;
				return;
			}
			_elapsed += deltaTime;
			if (_elapsed >= delay + FullDuration) {
				Finish();
				killed = true;
			} else if (_elapsed >= delay) {
				Goto(_elapsed - delay);
			}
		}

		// Sets the tween at a position of its whole timeline (loops included), the end state at or past its end.
		internal void Goto(float position) {
			if (duration <= 0f || position >= FullDuration) {
				int last = loops < 0 ? 1 : loops;
				GotoLoop(last - 1, duration);
				return;
			}
			int loop = (int)(position / duration);
			GotoLoop(loop, position - loop * duration);
		}

		void GotoLoop(int loop, float time) {
			bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
			SetLoop(loop, backwards ? duration - time : time);
		}

		internal abstract void SetLoop(int loop, float time);

		internal void Finish() {
			Goto(FullDuration);
			completed = true;
			DOTween.Call(onComplete);
		}

		internal float Eased(float time) {
			float p = duration > 0f ? Math.Min(time / duration, 1f) : 1f;
			const float s = 1.70158f;
			switch (ease) {
			case Ease.Linear:
				return p;
			case Ease.InBack:
				return p * p * ((s + 1f) * p - s);
			case Ease.OutBack:
				p -= 1f;
				return p * p * ((s + 1f) * p + s) + 1f;
			case Ease.OutElastic:
				if (p == 0f || p == 1f) {
					return p;
				}
				return (float)(Math.Pow(2, -10 * p) * Math.Sin((p - 0.075f) * (2 * Math.PI) / 0.3f) + 1);
			default:
				return -p * (p - 2f);
			}
		}
	}

	public sealed class Tweener : Tween
	{
		Func<bool, Action<float>> _setup;
		Action<float> _apply;

		internal Tweener(object target, float duration, Func<bool, Action<float>> setup) {
			this.target = target;
			this.duration = duration;
			_setup = setup;
		}

		internal override void SetLoop(int loop, float time) {
			if (_apply == null) {
				_apply = _setup(isRelative);
			}
			_apply(Eased(time));
		}

		internal void Rewind() {
			completed = false;
			if (_apply != null) {
				_apply(0f);
			}
		}
	}

	public sealed class Sequence : Tween
	{
		class Item
		{
			public float start;
			public Tweener tween;
			public TweenCallback callback;
			public bool fired;
		}

		List<Item> _items = new List<Item>();
		int _loop;

		internal Sequence() {
		}

		public Sequence Append(Tween t) { return Insert(duration, t); }

		public Sequence Insert(float atPosition, Tween t) {
			DOTween.Remove(t);
			Item item = new Item();
			item.start = atPosition;
			// Only a Tweener can be nested in this stub: inserting a Sequence throws an
			// InvalidCastException, whereas DOTween lets one sequence hold another.
			item.tween = (Tweener)t;
			_items.Add(item);
			duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
			return this;
		}

		public Sequence AppendInterval(float interval) {
			duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback) {
			Item item = new Item();
			item.start = duration;
			item.callback = callback;
			_items.Add(item);
			return this;
		}

		internal override void SetLoop(int loop, float time) {
			while (_loop < loop) {
				Play(duration);
				_loop++;
				for (int i = _items.Count - 1; i >= 0; i--) {
					_items[i].fired = false;
					if (_items[i].tween != null) {
						_items[i].tween.Rewind();
					}
				}
			}
			Play(time);
		}

		void Play(float time) {
			foreach (Item item in _items) {
				float local = time - item.start;
				if (item.callback != null) {
					if (local >= 0f && !item.fired) {
						item.fired = true;
						DOTween.Call(item.callback);
					}
				} else if (!item.tween.completed && local >= item.tween.delay + item.tween.FullDuration) {
					item.tween.Finish();
				} else if (!item.tween.completed && local >= item.tween.delay) {
					item.tween.Goto(local - item.tween.delay);
				}
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetDelay<T>(this T t, float delay) where T : Tween {
			t.delay = delay;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween {
			t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween {
			t.loops = loops == 0 ? 1 : loops;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
			t.loopType = loopType;
			return t.SetLoops(loops);
		}

		public static T SetRelative<T>(this T t, bool isRelative) where T : Tween {
			t.isRelative = isRelative;
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween {
			t.target = target;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
			t.onComplete = action;
			return t;
		}
	}
}
