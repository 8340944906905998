// Stand-in for UnityEngine.UI and UnityEngine.EventSystems: the UI components the scripts use, and the pointer
// events that EngineHost.Click sends.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { _listeners.Add(call); }

		public void Invoke() {
			foreach (UnityAction call in _listeners.ToArray()) {
				call();
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;

		public bool IsActive() { return enabled && gameObject.activeInHierarchy; }
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Image : Graphic
	{
		public Sprite sprite;

		/// <summary>
		/// The body is empty, so the size is left unchanged, unlike Unity, which resizes the image
		/// to its sprite's pixel size.
		/// </summary>
		public void SetNativeSize() {
		}
	}

	public class Button : Behaviour
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class LayoutElement : Behaviour
	{
		public float minHeight;
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 position;
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
