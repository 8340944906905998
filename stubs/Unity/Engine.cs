// Stand-in for the rest of the engine that the scripts touch: Time, Screen, Input, Debug, Application, Resources,
// Animation, Camera (one plain orthographic mapping), Physics.Raycast against box colliders, audio and rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Screen
	{
		public static int width = 640;
		public static int height = 1136;
	}

	public static class Input
	{
		internal static bool _down;
		internal static bool _held;
		internal static bool _up;

		public static Vector3 mousePosition { get; internal set; }

		/// <summary>
		/// Only button 0 is ever reported down, held or up; any other button always gives false,
		/// unlike Unity.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && _down; }
		public static bool GetMouseButton(int button) { return button == 0 && _held; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && _up; }
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }
		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

		static void Write(object message, LogType type) {
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			if (Application.logMessageReceived != null) {
				Application.logMessageReceived(text, "", type);
			}
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static LogCallback logMessageReceived;
		internal static bool _quit;

		public static void OpenURL(string url) { Debug.Log("[Application] open " + url); }
		public static void Quit() { _quit = true; }
	}

	public static class Resources
	{
		internal static Dictionary<string, Func<Object>> _builders = new Dictionary<string, Func<Object>>();
		static Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(GameObject)); }

		public static Object Load(string path, Type systemTypeInstance) {
			Object asset;
			string key = systemTypeInstance.Name + ":" + path;
			if (!_loaded.TryGetValue(key, out asset)) {
				Func<Object> build;
				EngineHost.BuildingAsset = true;
				try {
					// A path with no registered builder gives a placeholder here instead of
					// Unity's null. That is a blank object of the asked type, or a GameObject with
					// an Animation and an Animation child named model.
					asset = _builders.TryGetValue(path, out build) ? build() : Placeholder(path, systemTypeInstance);
				} finally {
					EngineHost.BuildingAsset = false;
				}
				_loaded[key] = asset;
			}
			return asset;
		}

		static Object Placeholder(string path, Type type) {
			if (type != typeof(GameObject)) {
				Object blank = (Object)Activator.CreateInstance(type, true);
				blank.name = path.Substring(path.LastIndexOf('/') + 1);
				return blank;
			}
			GameObject root = new GameObject(path.Substring(path.LastIndexOf('/') + 1), typeof(Animation));
			new GameObject("model", typeof(Animation)).transform.SetParent(root.transform, false);
			return root;
		}

		internal static void Clear() { _loaded.Clear(); }
	}

	public sealed class Animation : Behaviour
	{
		string _playing;

		public void Play(string animation) { _playing = animation; }

		// clips have no length here: a queued clip starts only when nothing plays
		public void PlayQueued(string animation) {
			if (_playing == null) {
				_playing = animation;
			}
		}

		public void Stop() { _playing = null; }
		public bool IsPlaying(string name) { return _playing == name; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 1.5f;

		/// <summary>
		/// Only the camera's position counts, unlike Unity: rotation is ignored and the mapping is
		/// always orthographic, e.g. 1136 / (2 × 1.5) ≈ 378.7 pixels per unit by default.
		/// </summary>
		float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 d = position - transform.position;
			return new Vector3(d.x * PixelsPerUnit + Screen.width / 2f, d.y * PixelsPerUnit + Screen.height / 2f, d.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - Screen.width / 2f) / PixelsPerUnit, c.y + (position.y - Screen.height / 2f) / PixelsPerUnit, c.z + position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 s = WorldToScreenPoint(position);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) {
			return ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
			return new Ray(origin, new Vector3(0f, 0f, 1f));
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit
	{
		public Transform transform;
		public float distance;
	}

	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit();
			hitInfo.distance = float.MaxValue;
			foreach (GameObject root in EngineHost.Roots()) {
				Cast(root, ray, ref hitInfo);
			}
			return hitInfo.transform != null;
		}

		static void Cast(GameObject go, Ray ray, ref RaycastHit hit) {
			if (!go.activeSelf) {
				return;
			}
			BoxCollider box = go.GetComponent<BoxCollider>();
			if (box != null) {
				Vector3 c = go.transform.TransformPoint(box.center);
				Vector3 half = Vector3.Scale(go.transform.lossyScale, box.size) / 2f;
				float near = 0f;
				float far = float.MaxValue;
				// Boxes are tested axis-aligned, so rotation moves the centre but doesn't turn the
				// box. A ray starting inside a box hits it at distance 0, whereas Unity's Raycast
				// ignores colliders that contain the origin.
				if (Slab(ray.origin.x, ray.direction.x, c.x, half.x, ref near, ref far) &&
					Slab(ray.origin.y, ray.direction.y, c.y, half.y, ref near, ref far) &&
					Slab(ray.origin.z, ray.direction.z, c.z, half.z, ref near, ref far) && near < hit.distance) {
					hit.distance = near;
					hit.transform = go.transform;
				}
			}
			for (int i = 0; i < go.transform.childCount; i++) {
				Cast(go.transform.GetChild(i).gameObject, ray, ref hit);
			}
		}

		static bool Slab(float origin, float dir, float center, float half, ref float near, ref float far) {
			half = Math.Abs(half);
			if (dir == 0f) {
				return Math.Abs(origin - center) <= half;
			}
			float t1 = (center - half - origin) / dir;
			float t2 = (center + half - origin) / dir;
			near = Math.Max(near, Math.Min(t1, t2));
			far = Math.Min(far, Math.Max(t1, t2));
			return near <= far;
		}
	}

	public sealed class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { Debug.Log("[audio] " + clip.name); }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new Shader here; Unity returns null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) {
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Shader shader;
	}

	public class Renderer : Component
	{
		Material _material;

		public Material material {
			get { return _material ?? (_material = new Material()); }
			set { _material = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
	}

	public class Sprite : Object
	{
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}
}
