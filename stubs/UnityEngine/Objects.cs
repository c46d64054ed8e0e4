// Stand-in for the Unity engine: Object, GameObject, components, MonoBehaviour and the Transform tree.
// Written for this project from Unity's documented behaviour; the scene bookkeeping is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal string nameValue = "";
		internal bool destroyed;       // gone: compares equal to null from now on
		internal bool destroyPending;  // Destroy was called; it happens at the end of the frame

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return nameValue;
		}

		internal virtual void SetName(string value)
		{
			nameValue = value ?? "";
		}

		internal Object CloneShallow()
		{
			return (Object)MemberwiseClone();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Instantiate(original, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Engine.Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// Any object gets the flag here, child or root; Unity acts only on root objects or
			// components on them, and logs a warning for the rest.
			GameObject go = target as GameObject ?? (target as Component)?.gameObjectRef;
			if (go != null)
				go.keepOnLoad = true;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		// Like Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public override bool Equals(object other)
		{
			if (other == null)
				return destroyed;
			return other is Object o && this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return GetName() + " (" + GetType().FullName + ")";
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformRef;
		internal bool activeSelfValue = true;
		internal bool activeInHierarchyState;  // as last applied, with Awake/OnEnable/OnDisable sent
		internal bool keepOnLoad;
		internal string tagValue = "Untagged";
		internal long tagOrder = ++tagCount;   // when the tag was last set: FindGameObjectsWithTag lists in that order
		static long tagCount;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			nameValue = name ?? "";
			transformRef = new Transform();
			transformRef.gameObjectRef = this;
			components.Add(transformRef);
			Engine.Register(this);
		}

		// An object without a transform, not yet in the scene: Instantiate fills it.
		internal GameObject(string name, bool bare)
		{
			nameValue = name;
		}

		public Transform transform => transformRef;

		public string tag
		{
			get { return tagValue; }
			// Any string is accepted here and null becomes Untagged; Unity throws when the tag is
			// not defined in the project.
			set { tagValue = value ?? "Untagged"; tagOrder = ++tagCount; }
		}

		public bool activeSelf => activeSelfValue;

		public void SetActive(bool value)
		{
			// A destroyed object ignores the call here; Unity throws MissingReferenceException for
			// it.
			if (activeSelfValue == value || destroyed)
				return;
			activeSelfValue = value;
			Engine.UpdateActivation(this);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T found)
					return found;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T t)
					found.Add(t);
			}
			return found.ToArray();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
				throw new ArgumentException("AddComponent: " + componentType + " is not a component type");
			if (componentType == typeof(Transform))
				return transformRef;
			if (componentType == typeof(RectTransform))
			{
				if (!(transformRef is RectTransform))
					transformRef.ReplaceWith(new RectTransform());
				return transformRef;
			}
			var component = (Component)Activator.CreateInstance(componentType, true);
			component.gameObjectRef = this;
			components.Add(component);
			Engine.ComponentAdded(component);
			return component;
		}

		public static GameObject Find(string name)
		{
			return Engine.Find(name);
		}

		/// <summary>
		/// Here, and in FindGameObjectsWithTag, a tag that no object carries finds nothing (null or
		/// an empty array); Unity throws when the tag is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Engine.objects)
			{
				if (!go.destroyed && go.activeInHierarchyState && go.tagValue == tag)
					return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var found = new List<GameObject>();
			foreach (GameObject go in Engine.objects)
			{
				if (!go.destroyed && go.activeInHierarchyState && go.tagValue == tag)
					found.Add(go);
			}
			found.Sort((a, b) => a.tagOrder.CompareTo(b.tagOrder));
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject gameObjectRef;
		internal bool awoken;
		internal bool started;

		public GameObject gameObject => gameObjectRef;

		public Transform transform => gameObjectRef?.transformRef;

		public string tag
		{
			get { return gameObjectRef.tag; }
			set { gameObjectRef.tag = value; }
		}

		public T GetComponent<T>()
		{
			return gameObjectRef.GetComponent<T>();
		}

		internal override string GetName()
		{
			return gameObjectRef != null ? gameObjectRef.nameValue : nameValue;
		}

		internal override void SetName(string value)
		{
			if (gameObjectRef != null)
				gameObjectRef.name = value;
			else
				base.SetName(value);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value)
					return;
				enabledValue = value;
				Engine.EnabledChanged(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;   // a WWW or a Coroutine; null waits one frame
		internal int lastStepFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPositionValue;
		internal Quaternion localRotationValue = Quaternion.identity;
		internal Vector3 localScaleValue = new Vector3(1f, 1f, 1f);
		internal Transform parentRef;
		internal List<Transform> children = new List<Transform>();

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = Quaternion.Normalized(value); }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position
		{
			get { return parentRef == null ? localPositionValue : parentRef.TransformPoint(localPositionValue); }
			set { localPositionValue = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentRef == null ? localRotationValue : Quaternion.Mul(parentRef.rotation, localRotationValue); }
			set
			{
				Quaternion q = Quaternion.Normalized(value);
				localRotationValue = parentRef == null ? q : Quaternion.Normalized(Quaternion.Mul(Quaternion.Inverse(parentRef.rotation), q));
			}
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Transform parent
		{
			get { return parentRef; }
			set { SetParent(value, true); }
		}

		public int childCount => children.Count;

		public Transform GetChild(int index)
		{
			// An out-of-range index throws ArgumentOutOfRangeException here; Unity throws a
			// UnityException with this message.
			if (index < 0 || index >= children.Count)
				throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
			return children[index];
		}

		public int GetSiblingIndex()
		{
			if (parentRef != null)
				return parentRef.children.IndexOf(this);
			int index = 0;
			foreach (GameObject go in Engine.objects)
			{
				if (go.destroyed || go.transformRef.parentRef != null)
					continue;
				if (go.transformRef == this)
					return index;
				index++;
			}
			return 0;
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform stays where it is; Unity reorders root objects in the scene as
			// well.
			if (parentRef == null)
				return;
			List<Transform> siblings = parentRef.children;
			siblings.Remove(this);
			siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentRef || destroyed)
				return;
			for (Transform t = parent; t != null; t = t.parentRef)
			{
				if (t == this)
				{
					Debug.LogError("SetParent: '" + name + "' cannot become a child of its own child");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = LossyScale;
			parentRef?.children.Remove(this);
			parentRef = parent;
			parent?.children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				localScaleValue = parent == null ? worldScale : Vector3.InverseScale(worldScale, parent.LossyScale);
			}
			if (gameObjectRef != null)
				Engine.UpdateActivation(gameObjectRef);
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(children).GetEnumerator();
		}

		internal Vector3 LossyScale
		{
			get
			{
				Vector3 s = localScaleValue;
				for (Transform t = parentRef; t != null; t = t.parentRef)
					s = Vector3.Scale(s, t.localScaleValue);
				return s;
			}
		}

		internal Vector3 TransformPoint(Vector3 p)
		{
			for (Transform t = this; t != null; t = t.parentRef)
				p = Quaternion.Rotate(t.localRotationValue, Vector3.Scale(t.localScaleValue, p)) + t.localPositionValue;
			return p;
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentRef != null)
				p = parentRef.InverseTransformPoint(p);
			return Vector3.InverseScale(Quaternion.Rotate(Quaternion.Inverse(localRotationValue), p - localPositionValue), localScaleValue);
		}

		// Puts another transform (a RectTransform) in this one's place on its object and in the tree.
		internal void ReplaceWith(Transform other)
		{
			other.gameObjectRef = gameObjectRef;
			other.localPositionValue = localPositionValue;
			other.localRotationValue = localRotationValue;
			other.localScaleValue = localScaleValue;
			other.parentRef = parentRef;
			other.children = children;
			foreach (Transform child in children)
				child.parentRef = other;
			if (parentRef != null)
				parentRef.children[parentRef.children.IndexOf(this)] = other;
			List<Component> list = gameObjectRef.components;
			list[list.IndexOf(this)] = other;
			gameObjectRef.transformRef = other;
			parentRef = null;
			children = new List<Transform>();
			destroyed = true;
		}
	}

	public sealed class RectTransform : Transform
	{
		internal Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		internal Vector2 pivotValue = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		/// <summary>
		/// The size is sizeDelta alone, as if the anchors met in one point; in Unity the anchors'
		/// spread across the parent adds to it.
		/// </summary>
		public Rect rect => new Rect(-pivotValue.x * sizeDeltaValue.x, -pivotValue.y * sizeDeltaValue.y, sizeDeltaValue.x, sizeDeltaValue.y);

		// The anchors are taken to sit at the parent's pivot, so this is the local position's x and y.
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPositionValue.x, localPositionValue.y); }
			set { localPositionValue = new Vector3(value.x, value.y, localPositionValue.z); }
		}

		public Vector2 sizeDelta
		{
			get { return sizeDeltaValue; }
			set { sizeDeltaValue = value; }
		}
	}
}
