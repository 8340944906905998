// Stand-in for UnityEngine.Object: names, Instantiate (a clone of the hierarchy, its components and the
// references into it) and Destroy (at the end of the frame, or after a delay); destroyed objects equal null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		internal bool _destroyed;

		public virtual string name {
			get { return _name; }
			set { _name = value; }
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) {
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && _destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (!IsNull(obj)) {
				EngineHost.ScheduleDestroy(obj, t);
			}
		}

		internal virtual void DestroyNow() { _destroyed = true; }

		public static Object Instantiate(Object original) {
			if (IsNull(original)) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (go == null && component == null) {
				// Any other object is rebuilt as a fresh instance of its type that gets only the
				// new name, with no field values copied, unlike Unity, which also copies the
				// original's serialized fields.
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go != null ? go : component.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(source, null, map);
			clone.name = source.name + "(Clone)";
			clone.transform.localPosition = source.transform.position;
			clone.transform.localRotation = source.transform.rotation;
			foreach (KeyValuePair<Object, Object> kv in map) {
				if (kv.Key is Component && !(kv.Key is Transform)) {
					CopyFields(kv.Key, kv.Value, map);
				}
			}
			EngineHost.Awaken(clone);
			return go != null ? (Object)clone : map[component];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name, source.transform.GetType());
			go.tag = source.tag;
			go._active = source._active;
			go.transform.SetParent(parent, false);
			go.transform.CopyFrom(source.transform);
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source._components) {
				if (!(c is Transform)) {
					map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				}
			}
			for (int i = 0; i < source.transform.childCount; i++) {
				CloneTree(source.transform.GetChild(i).gameObject, go.transform, map);
			}
			return go;
		}

		// Unity copies the serialized fields (public or [SerializeField]) of scripts, and the whole state of its own components.
		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
			bool builtIn = from.GetType().Assembly == typeof(Object).Assembly;
			for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType) {
				if (type == typeof(MonoBehaviour)) {
					continue;
				}
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!builtIn && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) {
						continue;
					}
					Type ft = f.FieldType;
					// Only value types, strings, engine objects and arrays of engine objects are
					// copied; lists and other reference-type fields keep the clone's own defaults,
					// unlike Unity, which also copies serialized lists and serializable classes.
					if (ft.IsValueType || ft == typeof(string)) {
						f.SetValue(to, f.GetValue(from));
					} else if (typeof(Object).IsAssignableFrom(ft)) {
						f.SetValue(to, Remap((Object)f.GetValue(from), map));
					} else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()) && f.GetValue(from) != null) {
						Array src = (Array)f.GetValue(from);
						Array dst = Array.CreateInstance(ft.GetElementType(), src.Length);
						for (int i = 0; i < src.Length; i++) {
							dst.SetValue(Remap((Object)src.GetValue(i), map), i);
						}
						f.SetValue(to, dst);
					}
				}
			}
		}

		static Object Remap(Object o, Dictionary<Object, Object> map) {
			Object mapped;
			return !ReferenceEquals(o, null) && map.TryGetValue(o, out mapped) ? mapped : o;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}
}
