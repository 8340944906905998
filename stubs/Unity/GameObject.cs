// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour: components looked up by type and
// by name, active state, find by path and by tag, and the messages and invokes that EngineHost sends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> _components = new List<Component>();
		internal bool _active = true;
		internal bool _isAsset;
		Transform _transform;

		public string tag = "Untagged";

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name, params Type[] components) {
			this.name = name;
			_isAsset = EngineHost.BuildingAsset;
			Type transformType = Array.Find(components, t => typeof(Transform).IsAssignableFrom(t));
			_transform = (Transform)Attach((Component)Activator.CreateInstance(transformType ?? typeof(Transform)));
			_transform.SetParent(null, false);
			foreach (Type t in components) {
				if (t != transformType) {
					AddComponent(t);
				}
			}
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy {
			get { return _active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only Awake is sent from here, and only on activation. Unity also sends OnEnable and
		/// OnDisable, which this method does not.
		/// </summary>
		public void SetActive(bool value) {
			_active = value;
			if (value) {
				EngineHost.Awaken(this);
			}
		}

		internal Component Attach(Component component) {
			component._gameObject = this;
			_components.Add(component);
			if (component is MonoBehaviour && !_isAsset) {
				EngineHost.Register((MonoBehaviour)component);
			}
			return component;
		}

		public Component AddComponent(Type type) {
			Component component = Attach((Component)Activator.CreateInstance(type, true));
			EngineHost.Awaken(this);
			return component;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public T GetComponent<T>() where T : class {
			foreach (Component c in _components) {
				if (c is T && !c._destroyed) {
					return c as T;
				}
			}
			return null;
		}

		public Component GetComponent(string type) {
			return _components.Find(c => c.GetType().Name == type && !c._destroyed);
		}

		internal override void DestroyNow() {
			base.DestroyNow();
			foreach (Component c in _components) {
				c._destroyed = true;
			}
			for (int i = 0; i < _transform.childCount; i++) {
				_transform.GetChild(i).gameObject.DestroyNow();
			}
		}

		public static GameObject Find(string name) {
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject root in EngineHost.Roots()) {
				GameObject found = path.Length == 1 ? FindActive(root, go => go.name == name) : (root.name == path[0] ? FindPath(root, path) : null);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		static GameObject FindPath(GameObject go, string[] path) {
			for (int i = 1; go != null && i < path.Length; i++) {
				Transform child = go.transform.FindChild(path[i]);
				go = child != null ? child.gameObject : null;
			}
			return go != null && go.activeInHierarchy ? go : null;
		}

		/// <summary>
		/// A tag that is not defined simply gives null here, whereas Unity throws an exception for
		/// it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) {
			foreach (GameObject root in EngineHost.Roots()) {
				GameObject found = FindActive(root, go => go.tag == tag);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		static GameObject FindActive(GameObject go, Predicate<GameObject> match) {
			if (!go._active) {
				return null;
			}
			if (match(go)) {
				return go;
			}
			for (int i = 0; i < go.transform.childCount; i++) {
				GameObject found = FindActive(go.transform.GetChild(i).gameObject, match);
				if (found != null) {
					return found;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name {
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		public T GetComponent<T>() where T : class { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return _gameObject.GetComponent(type); }

		internal override void DestroyNow() {
			base.DestroyNow();
			_gameObject._components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;

		public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke(string methodName) { EngineHost.CancelInvoke(this, methodName); }
	}
}
