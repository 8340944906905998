// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy, local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component
	{
		Transform _parent;
		List<Transform> _children = new List<Transform>();

		/// <summary>
		/// A plain field, so localPosition.x can be assigned in place, unlike Unity, where
		/// localPosition is a property returning a copy.
		/// </summary>
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		Quaternion _localRotation = Quaternion.identity;

		public Quaternion localRotation {
			get { return _localRotation; }
			set { _localRotation = value.Normalized(); }
		}

		public Transform parent {
			get { return _parent; }
			set { SetParent(value); }
		}

		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (_parent != null) {
				_parent._children.Remove(this);
			}
			EngineHost.SetRoot(gameObject, p == null);
			_parent = p;
			if (p != null) {
				p._children.Add(this);
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				localScale = p != null ? Divide(scale, p.lossyScale) : scale;
			}
		}

		internal void Detach() {
			if (_parent != null) {
				_parent._children.Remove(this);
			}
		}

		internal virtual void CopyFrom(Transform other) {
			localPosition = other.localPosition;
			_localRotation = other._localRotation;
			localScale = other.localScale;
		}

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value.Normalized(); }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles {
			get { return _localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// Scales component-wise and ignores rotation, unlike Unity, whose lossyScale comes from
		/// the world matrix.
		/// </summary>
		public Vector3 lossyScale {
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 p = localPosition + _localRotation * Vector3.Scale(localScale, point);
			return _parent == null ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 p = Quaternion.Inverse(_localRotation) * ((_parent == null ? point : _parent.InverseTransformPoint(point)) - localPosition);
			return Divide(p, localScale);
		}

		static Vector3 Divide(Vector3 a, Vector3 b) {
			return new Vector3(b.x != 0f ? a.x / b.x : a.x, b.y != 0f ? a.y / b.y : a.y, b.z != 0f ? a.z / b.z : a.z);
		}

		public void Translate(Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.World ? translation : rotation * translation;
		}

		public void LookAt(Vector3 worldPosition) {
			rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
		}

		public Transform FindChild(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				t = t._children.Find(c => c.name == part && !c._destroyed);
				if (t == null) {
					return null;
				}
			}
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector3 anchoredPosition3D;

		internal override void CopyFrom(Transform other) {
			base.CopyFrom(other);
			RectTransform rect = other as RectTransform;
			sizeDelta = rect.sizeDelta;
			anchoredPosition3D = rect.anchoredPosition3D;
		}
	}
}
