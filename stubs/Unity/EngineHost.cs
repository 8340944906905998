// The stand-in engine's own class for the host program (not a Unity API): it registers scenes and assets, drives
// the mouse and UI clicks, and runs frames at a fixed step, sending the MonoBehaviour messages in Unity's order.
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class EngineHost
	{
		class Invocation
		{
			public MonoBehaviour behaviour;
			public string method;
			public float due;
			public float repeat;
			public bool cancelled;
		}

		public static float FrameTime = 1f / 30f;

		internal static bool BuildingAsset;
		internal static string PendingScene;
		static bool _buildingScene;
		static List<GameObject> _roots = new List<GameObject>();
		static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		static List<Invocation> _invokes = new List<Invocation>();
		static List<KeyValuePair<float, Object>> _destroys = new List<KeyValuePair<float, Object>>();
		static Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

		public static void RegisterScene(string name, Action build) { _scenes[name] = build; }
		public static void RegisterAsset(string path, Func<Object> build) { Resources._builders[path] = build; }

		public static void LoadScene(string name) {
			PendingScene = null;
			foreach (GameObject root in Roots()) {
				DestroyNow(root);
			}
			_buildingScene = true;
			try {
				_scenes[name]();
			} finally {
				_buildingScene = false;
			}
			foreach (GameObject root in Roots()) {
				Awaken(root);
			}
		}

		public static void Reset() {
			foreach (GameObject root in Roots()) {
				DestroyNow(root);
			}
			_behaviours.Clear();
			_invokes.Clear();
			_destroys.Clear();
			DOTween.KillAll();
			Resources.Clear();
			PendingScene = null;
			Application._quit = false;
			Time.time = 0f;
		}

		public static void Run(float seconds) {
			for (float t = 0f; t < seconds - FrameTime / 2f && !Application._quit; t += FrameTime) {
				Frame();
			}
		}

		public static void MouseDown(Vector3 position) {
			Input.mousePosition = position;
			Input._down = Input._held = true;
			Frame();
			Input._down = false;
		}

		public static void MouseMove(Vector3 position) {
			Input.mousePosition = position;
			Frame();
		}

		public static void MouseUp(Vector3 position) {
			Input.mousePosition = position;
			Input._held = false;
			Input._up = true;
			Frame();
			Input._up = false;
		}

		/// <summary>
		/// Events go only to the target's own components, with no raycast or search up the parents
		/// as Unity's EventSystem does. Pointer down, pointer up and then the Button's onClick all
		/// run at once.
		/// </summary>
		public static void Click(GameObject target) {
			PointerEventData data = new PointerEventData();
			data.position = Input.mousePosition;
			foreach (Component c in target._components.ToArray()) {
				if (c is IPointerDownHandler && IsActive(c)) {
					((IPointerDownHandler)c).OnPointerDown(data);
				}
			}
			foreach (Component c in target._components.ToArray()) {
				if (c is IPointerUpHandler && IsActive(c)) {
					((IPointerUpHandler)c).OnPointerUp(data);
				}
			}
			Button button = target.GetComponent<Button>();
			if (button != null && IsActive(button)) {
				button.onClick.Invoke();
			}
		}

		public static void Frame() {
			Time.deltaTime = FrameTime;
			Time.time += FrameTime;
			MonoBehaviour[] behaviours = _behaviours.ToArray();
			foreach (MonoBehaviour b in behaviours) {
				if (IsActive(b) && !b._started) {
					b._started = true;
					Send(b, "Start");
				}
			}
			// FixedUpdate runs exactly once per frame, just before Update, rather than as many
			// fixed steps as the elapsed time needs. LateUpdate and other per-frame messages are
			// never sent.
			foreach (string message in new string[] { "FixedUpdate", "Update" }) {
				foreach (MonoBehaviour b in behaviours) {
					if (IsActive(b) && b._started) {
						Send(b, message);
					}
				}
			}
			DOTween.Update(FrameTime);
			foreach (Invocation call in _invokes.ToArray()) {
				if (call.behaviour._destroyed) {
					call.cancelled = true;
				} else if (!call.cancelled && Time.time >= call.due - 0.0001f) {
					if (call.repeat < 0f) {
						call.cancelled = true;
					}
					call.due += call.repeat;
					Send(call.behaviour, call.method);
				}
			}
			_invokes.RemoveAll(call => call.cancelled);
			foreach (KeyValuePair<float, Object> d in _destroys.ToArray()) {
				if (Time.time >= d.Key) {
					_destroys.Remove(d);
					DestroyNow(d.Value);
				}
			}
			_behaviours.RemoveAll(b => b._destroyed);
			if (PendingScene != null) {
				LoadScene(PendingScene);
			}
		}

		static bool IsActive(Behaviour b) {
			return !b._destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		static bool IsActive(Component c) {
			Behaviour b = c as Behaviour;
			return b != null ? IsActive(b) : !c._destroyed && c.gameObject.activeInHierarchy;
		}

		static void Send(MonoBehaviour b, string message) {
			MethodInfo method;
			string key = b.GetType().FullName + "." + message;
			if (!_methods.TryGetValue(key, out method)) {
				method = _methods[key] = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			}
			if (method == null) {
				return;
			}
			try {
				// A message method that returns IEnumerator is not run as a coroutine here: its
				// enumerator is dropped, so the iterator body never executes.
				method.Invoke(b, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		internal static IEnumerable<GameObject> Roots() {
			return _roots.FindAll(go => !go._destroyed);
		}

		internal static void SetRoot(GameObject go, bool isRoot) {
			if (go._isAsset) {
				return;
			}
			_roots.Remove(go);
			if (isRoot) {
				_roots.Add(go);
			}
		}

		internal static void Register(MonoBehaviour b) { _behaviours.Add(b); }

		internal static void Awaken(GameObject go) {
			if (_buildingScene || go._isAsset || !go.activeInHierarchy) {
				return;
			}
			foreach (Component c in go._components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b._awoken) {
					b._awoken = true;
					Send(b, "Awake");
				}
			}
			for (int i = 0; i < go.transform.childCount; i++) {
				if (go.transform.GetChild(i).gameObject._active) {
					Awaken(go.transform.GetChild(i).gameObject);
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour b, string method, float time, float repeat) {
			Invocation call = new Invocation();
			call.behaviour = b;
			call.method = method;
			call.due = Time.time + time;
			call.repeat = repeat;
			_invokes.Add(call);
		}

		internal static void CancelInvoke(MonoBehaviour b, string method) {
			foreach (Invocation call in _invokes) {
				if (call.behaviour == b && call.method == method) {
					call.cancelled = true;
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float t) {
			_destroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
		}

		static void DestroyNow(Object obj) {
			if (obj._destroyed) {
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null) {
				go.transform.Detach();
				_roots.Remove(go);
			}
			obj.DestroyNow();
		}
	}
}
