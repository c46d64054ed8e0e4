// Stand-in for the Unity engine: the scene, the frame loop, the script messages (sent by name, by
// reflection), coroutines, Instantiate and Destroy. Written for this project; EngineHost (Host.cs) drives it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Drives the scene one frame at a time. Frame runs the actions queued for the next frame,
	/// sends Start to scripts that can run, then sends FixedUpdate as many times as the accumulated
	/// time allows, then Update, then steps coroutines, then sends LateUpdate. After that it
	/// carries out the destroys collected during the frame, and any level load that was asked for
	/// meanwhile. Instantiate copies an object tree, points references inside the copy at the
	/// copied objects, registers the copies and activates them. The object, script, coroutine and
	/// pending-destroy lists are static, are shared by every method here, and are emptied only by
	/// Reset.
	/// </summary>
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();   // live, in creation order
		internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly ConcurrentQueue<Action> nextFrameActions = new ConcurrentQueue<Action>();
		static string pendingLevel;
		static bool inFrame;
		static double fixedAccumulator;

		// ---- scene ----

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			go.activeInHierarchyState = go.activeSelfValue;
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
				scripts.Add(mb);
			GameObject go = c.gameObjectRef;
			if (go.activeInHierarchyState)
				Activate(c);
		}

		internal static GameObject Find(string name)
		{
			if (name == null)
				return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in objects)
				{
					if (!go.destroyed && go.activeInHierarchyState && go.nameValue == name)
						return go;
				}
				return null;
			}
			string[] parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return null;
			foreach (GameObject root in objects)
			{
				if (root.destroyed || !root.activeInHierarchyState || root.transformRef.parentRef != null || root.nameValue != parts[0])
					continue;
				GameObject found = FindPath(root.transformRef, parts, 1);
				if (found != null)
					return found;
			}
			return null;
		}

		static GameObject FindPath(Transform t, string[] parts, int index)
		{
			if (index == parts.Length)
				return t.gameObjectRef;
			foreach (Transform child in t.children)
			{
				GameObject go = child.gameObjectRef;
				if (!go.destroyed && go.activeInHierarchyState && go.nameValue == parts[index])
				{
					GameObject found = FindPath(child, parts, index + 1);
					if (found != null)
						return found;
				}
			}
			return null;
		}

		// Brings the active-in-hierarchy state of go and its children up to date, first all the flags,
		// then the messages (Awake/OnEnable for objects that became active, OnDisable for the others).
		internal static void UpdateActivation(GameObject go)
		{
			if (go.destroyed)
				return;
			Transform parent = go.transformRef.parentRef;
			bool parentActive = parent == null || parent.gameObjectRef.activeInHierarchyState;
			var changed = new List<GameObject>();
			ApplyActive(go, parentActive, changed);
			foreach (GameObject g in changed)
			{
				if (g.destroyed)
					continue;
				if (g.activeInHierarchyState)
				{
					foreach (Component c in g.components.ToArray())
					{
						if (!g.activeInHierarchyState)
							break;
						if (!c.destroyed && c.gameObjectRef == g)
							Activate(c);
					}
				}
				else
				{
					foreach (Component c in g.components.ToArray())
					{
						if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && mb.enabledValue)
							SendMessage(mb, "OnDisable");
					}
					StopCoroutines(g);
				}
			}
		}

		static void ApplyActive(GameObject go, bool parentActive, List<GameObject> changed)
		{
			bool now = parentActive && go.activeSelfValue;
			if (now != go.activeInHierarchyState)
			{
				go.activeInHierarchyState = now;
				changed.Add(go);
			}
			foreach (Transform child in go.transformRef.children)
			{
				if (!child.gameObjectRef.destroyed)
					ApplyActive(child.gameObjectRef, now, changed);
			}
		}

		// The component's object is active: Awake once, then OnEnable if enabled.
		static void Activate(Component c)
		{
			if (!c.awoken)
			{
				c.awoken = true;
				if (c is MonoBehaviour)
					SendMessage(c, "Awake");
			}
			if (c is MonoBehaviour mb && mb.enabledValue && !mb.destroyed && mb.gameObjectRef.activeInHierarchyState)
				SendMessage(mb, "OnEnable");
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || mb.destroyed || mb.gameObjectRef == null || !mb.awoken || !mb.gameObjectRef.activeInHierarchyState)
				return;
			SendMessage(mb, mb.enabledValue ? "OnEnable" : "OnDisable");
		}

		// ---- messages ----

		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		// Every instance method of that name, whatever its access, from the class and its bases (most derived first).
		static MethodInfo[] FindMethods(Type type, string name)
		{
			lock (methodCache)
			{
				if (methodCache.TryGetValue((type, name), out MethodInfo[] cached))
					return cached;
				var found = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && !m.IsGenericMethodDefinition)
							found.Add(m);
					}
				}
				MethodInfo[] result = found.ToArray();
				methodCache[(type, name)] = result;
				return result;
			}
		}

		// Picks the method that takes the given arguments (or, as Unity allows, none); null if there is none.
		static MethodInfo Resolve(Type type, string name, object[] args, out object[] callArgs)
		{
			MethodInfo withoutParameters = null;
			foreach (MethodInfo m in FindMethods(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					withoutParameters ??= m;
					if (args.Length == 0)
					{
						callArgs = null;
						return m;
					}
					continue;
				}
				if (ps.Length == args.Length && TryConvert(ps, args, out callArgs))
					return m;
			}
			callArgs = null;
			return args.Length <= 1 ? withoutParameters : null;
		}

		static bool TryConvert(ParameterInfo[] ps, object[] args, out object[] converted)
		{
			converted = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				Type pt = ps[i].ParameterType;
				object a = args[i];
				if (a == null)
				{
					if (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null)
						return false;
				}
				else if (!pt.IsInstanceOfType(a))
				{
					try
					{
						if (!(a is IConvertible) || !(pt.IsPrimitive || pt.IsEnum || pt == typeof(string) || pt == typeof(decimal)))
							return false;
						a = pt.IsEnum ? Enum.ToObject(pt, Convert.ChangeType(a, Enum.GetUnderlyingType(pt))) : Convert.ChangeType(a, pt);
					}
					catch (Exception)
					{
						return false;
					}
				}
				converted[i] = a;
			}
			return true;
		}

		// Calls target.method(args) by name; returns whether the method exists. Exceptions are logged.
		internal static bool SendMessage(Component target, string method, params object[] args)
		{
			args ??= new object[] { null };
			MethodInfo m = Resolve(target.GetType(), method, args, out object[] callArgs);
			if (m == null)
				return false;
			try
			{
				object result = m.Invoke(target, callArgs);
				if (result is IEnumerator routine && target is MonoBehaviour mb)
					StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				LogException(e);
			}
			return true;
		}

		internal static bool SendMessage(GameObject target, string method, object[] args)
		{
			bool found = false;
			foreach (Component c in target.components.ToArray())
			{
				if (!c.destroyed && SendMessage(c, method, args))
					found = true;
			}
			return found;
		}

		// Sends a message to every script on an active object (OnApplicationQuit, OnApplicationFocus, ...).
		internal static void SendToAllScripts(string method, params object[] args)
		{
			foreach (MonoBehaviour mb in scripts.ToArray())
			{
				if (!mb.destroyed && mb.gameObjectRef != null && mb.gameObjectRef.activeInHierarchyState)
					SendMessage(mb, method, args);
			}
		}

		internal static void LogException(Exception e)
		{
			EngineHost.AddLog("Exception: " + e);
		}

		// ---- the frame ----

		internal static void Frame(float deltaTime)
		{
			int queued = nextFrameActions.Count;
			for (int i = 0; i < queued && nextFrameActions.TryDequeue(out Action action); i++)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					LogException(e);
				}
			}

			inFrame = true;
			Time.BeginFrame(deltaTime);
			Input.BeginFrame();
			try
			{
				foreach (MonoBehaviour mb in scripts.ToArray())
				{
					if (!mb.started && CanRun(mb))
					{
						mb.started = true;
						SendMessage(mb, "Start");
					}
				}

				float step = Time.fixedDeltaTime;
				fixedAccumulator += Time.deltaTime;
				while (step > 0f && fixedAccumulator >= step - 1e-6)
				{
					fixedAccumulator -= step;
					Time.inFixedStep = true;
					try
					{
						SendToRunning("FixedUpdate");
					}
					finally
					{
						Time.inFixedStep = false;
					}
				}

				SendToRunning("Update");
				StepCoroutines();
				SendToRunning("LateUpdate");

				ProcessDestroys();
				for (int guard = 0; pendingLevel != null && guard < 16; guard++)
				{
					string level = pendingLevel;
					pendingLevel = null;
					LoadLevelNow(level);
				}
			}
			finally
			{
				inFrame = false;
				Input.EndFrame();
			}
		}

		static bool CanRun(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabledValue && mb.gameObjectRef != null && mb.gameObjectRef.activeInHierarchyState;
		}

		static void SendToRunning(string message)
		{
			foreach (MonoBehaviour mb in scripts.ToArray())
			{
				if (mb.started && CanRun(mb))
					SendMessage(mb, message);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("StartCoroutine: routine is null");
			if (owner.destroyed || owner.gameObjectRef == null || owner.gameObjectRef.destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the script is not on a live game object");
				return null;
			}
			if (!owner.gameObjectRef.activeInHierarchyState)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.gameObjectRef.nameValue + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void StepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
					continue;
				MonoBehaviour owner = co.owner;
				if (owner.destroyed || owner.gameObjectRef == null || !owner.gameObjectRef.activeInHierarchyState)
				{
					co.done = true;
					continue;
				}
				if (co.lastStepFrame >= Time.frameCount)
					continue;
				if (co.waitingFor is WWW www && !www.isDone)
					continue;
				if (co.waitingFor is Coroutine other && !other.done)
					continue;
				Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// Runs the coroutine until its next yield: a nested IEnumerator runs first, a WWW or a Coroutine
		// is waited for, anything else waits one frame.
		static void Step(Coroutine co)
		{
			co.waitingFor = null;
			while (!co.done)
			{
				if (co.stack.Count == 0)
				{
					Finish(co);
					return;
				}
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					LogException(e);
					Finish(co);
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.lastStepFrame = Time.frameCount;
				if (yielded is WWW || (yielded is Coroutine c && c != co))
					co.waitingFor = yielded;
				return;
			}
		}

		// As in Unity, a coroutine waiting for this one goes on at once.
		static void Finish(Coroutine co)
		{
			co.done = true;
			foreach (Coroutine waiting in coroutines.ToArray())
			{
				MonoBehaviour owner = waiting.owner;
				if (!waiting.done && waiting.waitingFor == co && !owner.destroyed && owner.gameObjectRef.activeInHierarchyState)
					Step(waiting);
			}
		}

		static void StopCoroutines(GameObject go)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner.gameObjectRef == go)
					co.done = true;
			}
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObjectRef;
			if (sourceRoot == null)
			{
				Object copy = original.CloneShallow();
				copy.destroyPending = false;
				copy.nameValue = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var newObjects = new List<GameObject>();
			GameObject root = CopyTree(sourceRoot, null, map, newObjects);
			root.nameValue = sourceRoot.nameValue + "(Clone)";
			foreach (GameObject go in newObjects)
			{
				foreach (Component c in go.components)
				{
					if (!(c is Transform))
						RewriteFields(c, map);
				}
			}
			if (position.HasValue)
				root.transformRef.localPositionValue = position.Value;
			if (rotation.HasValue)
				root.transformRef.localRotationValue = Quaternion.Normalized(rotation.Value);

			foreach (GameObject go in newObjects)
			{
				objects.Add(go);
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour mb)
						scripts.Add(mb);
				}
			}
			UpdateActivation(root);
			return original is GameObject ? root : map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> newObjects)
		{
			var copy = new GameObject(source.nameValue, true);
			copy.tagValue = source.tagValue;
			copy.activeSelfValue = source.activeSelfValue;
			map[source] = copy;
			newObjects.Add(copy);
			foreach (Component c in source.components)
			{
				if (c.destroyed)
					continue;
				var cc = (Component)c.CloneShallow();
				if (cc.GetType().Assembly != typeof(Engine).Assembly)
					KeepSerializedFields(cc);
				cc.gameObjectRef = copy;
				cc.destroyPending = false;
				cc.awoken = false;
				cc.started = false;
				if (cc is Transform t)
				{
					t.parentRef = parent;
					t.children = new List<Transform>();
					copy.transformRef = t;
				}
				copy.components.Add(cc);
				map[c] = cc;
			}
			parent?.children.Add(copy.transformRef);
			foreach (Transform child in source.transformRef.children.ToArray())
			{
				if (!child.gameObjectRef.destroyed)
					CopyTree(child.gameObjectRef, copy.transformRef, map, newObjects);
			}
			return copy;
		}

		// A game script's copy keeps what Unity's serializer keeps, its public fields (no script marks a
		// field [SerializeField]); its other fields start as in a new instance. The stand-in's own
		// components, and the fields that their types declare, are copied whole.
		static void KeepSerializedFields(Component copy)
		{
			object fresh = Activator.CreateInstance(copy.GetType(), true);
			for (Type t = copy.GetType(); t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(copy, f.GetValue(fresh));
			}
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] ReferenceFields(Type type)
		{
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
					return cached;
				var found = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						Type ft = f.FieldType;
						if (!ft.IsValueType && ft != typeof(string) && !typeof(Delegate).IsAssignableFrom(ft))
							found.Add(f);
					}
				}
				FieldInfo[] result = found.ToArray();
				fieldCache[type] = result;
				return result;
			}
		}

		// Points the copy's references into the original tree at the matching objects of the copy.
		static void RewriteFields(Component copy, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in ReferenceFields(copy.GetType()))
			{
				object value = f.GetValue(copy);
				if (value == null)
					continue;
				object remapped = Remap(value, map);
				if (!ReferenceEquals(remapped, value))
					f.SetValue(copy, remapped);
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
				return map.TryGetValue(o, out Object mapped) ? mapped : value;
			if (value is UnityEventBase unityEvent)
				return unityEvent.CloneFor(map);
			if (value is Array array && array.Rank == 1)
			{
				Type elementType = array.GetType().GetElementType();
				if (!typeof(Object).IsAssignableFrom(elementType))
					return value;
				Array changed = null;
				for (int i = 0; i < array.Length; i++)
				{
					if (array.GetValue(i) is Object e && map.TryGetValue(e, out Object mapped) && elementType.IsInstanceOfType(mapped))
					{
						changed ??= (Array)array.Clone();
						changed.SetValue(mapped, i);
					}
				}
				return changed ?? value;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]))
			{
				var list = (IList)value;
				Type elementType = type.GetGenericArguments()[0];
				IList changed = null;
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] is Object e && map.TryGetValue(e, out Object mapped) && elementType.IsInstanceOfType(mapped))
					{
						changed ??= (IList)Activator.CreateInstance(type, value);
						changed[i] = mapped;
					}
				}
				return changed ?? value;
			}
			return value;
		}

		// ---- Destroy ----

		internal static void Destroy(Object obj)
		{
			if (obj == null || obj.destroyPending)
				return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			obj.destroyPending = true;
			pendingDestroy.Add(obj);
		}

		static void ProcessDestroys()
		{
			for (int guard = 0; pendingDestroy.Count > 0 && guard < 64; guard++)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object obj in batch)
					DestroyNow(obj);
			}
			CleanUp();
		}

		static void CleanUp()
		{
			objects.RemoveAll(o => o.destroyed);
			scripts.RemoveAll(s => s.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			if (obj is GameObject go)
				DestroyGameObject(go);
			else if (obj is Component c)
				DestroyComponent(c);
			else
				obj.destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			var tree = new List<GameObject>();
			Collect(go, tree);
			foreach (GameObject g in tree)
			{
				if (!g.activeInHierarchyState)
					continue;
				foreach (Component c in g.components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && mb.enabledValue)
						SendMessage(mb, "OnDisable");
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken)
						SendMessage(mb, "OnDestroy");
				}
			}
			Transform t = go.transformRef;
			t.parentRef?.children.Remove(t);
			t.parentRef = null;
			foreach (GameObject g in tree)
			{
				g.destroyed = true;
				g.activeInHierarchyState = false;
				foreach (Component c in g.components)
					c.destroyed = true;
				StopCoroutines(g);
			}
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transformRef.children)
				Collect(child.gameObjectRef, into);
		}

		static void DestroyComponent(Component c)
		{
			GameObject go = c.gameObjectRef;
			if (c is MonoBehaviour mb && go != null)
			{
				if (mb.awoken && mb.enabledValue && go.activeInHierarchyState)
					SendMessage(mb, "OnDisable");
				if (mb.awoken)
					SendMessage(mb, "OnDestroy");
				foreach (Coroutine co in coroutines)
				{
					if (co.owner == mb)
						co.done = true;
				}
			}
			go?.components.Remove(c);
			c.destroyed = true;
		}

		// ---- levels ----

		internal static void LoadLevel(string name)
		{
			if (inFrame)
				pendingLevel = name;
			else
				LoadLevelNow(name);
		}

		static void LoadLevelNow(string name)
		{
			ProcessDestroys();
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && go.transformRef.parentRef == null && !go.keepOnLoad)
					DestroyGameObject(go);
			}
			CleanUp();
			Application.loadedLevel = name;
			Action<string> loader = EngineHost.SceneLoader;
			if (loader != null)
			{
				try
				{
					loader(name);
				}
				catch (Exception e)
				{
					LogException(e);
				}
			}
		}

		// Takes an inactive object tree out of the scene and makes it an asset that Instantiate copies
		// active, as a prefab: it gets no messages, is not found and is not destroyed by LoadLevel.
		internal static void MakePrefab(GameObject root)
		{
			var tree = new List<GameObject>();
			Collect(root, tree);
			foreach (GameObject go in tree)
			{
				objects.Remove(go);
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour mb)
						scripts.Remove(mb);
				}
			}
			root.activeSelfValue = true;
		}

		// ---- reset ----

		internal static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				go.activeInHierarchyState = false;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			foreach (Object obj in pendingDestroy)
				obj.destroyed = true;
			objects.Clear();
			scripts.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			while (nextFrameActions.TryDequeue(out _))
			{
			}
			pendingLevel = null;
			inFrame = false;
			fixedAccumulator = 0;
		}
	}
}
