// Stand-in for the Unity engine's UI: UnityEngine.UI (Text, Image, Button, ScrollRect, ...),
// UnityEngine.EventSystems.EventSystem and UnityEngine.Events.UnityEvent. Written for this project;
// the components hold their state, a button's listeners run when EngineHost.Click invokes them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
		internal List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		// Calls each listener; an exception is logged and the others still run.
		internal void InvokeListeners(object[] args)
		{
			foreach (Delegate d in listeners.ToArray())
			{
				try
				{
					d.DynamicInvoke(args);
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					Engine.LogException(e.InnerException ?? e);
				}
				catch (Exception e)
				{
					Engine.LogException(e);
				}
			}
		}

		// A copy for an instantiated object: its own listener list, with listeners on objects of the
		// original tree pointed at their copies.
		internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.listeners = new List<Delegate>();
			foreach (Delegate d in listeners)
			{
				Delegate listener = d;
				if (d.Target is Object target && !d.Method.IsStatic && map.TryGetValue(target, out Object mapped))
					listener = Delegate.CreateDelegate(d.GetType(), mapped, d.Method, false) ?? d;
				copy.listeners.Add(listener);
			}
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		internal void Invoke()
		{
			InvokeListeners(null);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public int pixelDragThreshold { get; set; } = 5;
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.White;
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";

		// No font here: about ten pixels a character.
		public float preferredWidth => 10f * (text?.Length ?? 0);
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }

		public Color highlightedColor { get; set; }

		public Color pressedColor { get; set; }

		internal Color disabledColor { get; set; }

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = new Color(1f, 1f, 1f, 1f),
			highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
			pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
			disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
		};
	}

	public class Selectable : MonoBehaviour
	{
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent clicked = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return clicked; }
			set { clicked = value; }
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content { get; set; }
	}
}
