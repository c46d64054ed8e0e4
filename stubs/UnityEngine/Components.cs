// Stand-in for the Unity engine: the built-in components the scripts use (physics 2D, rendering, camera,
// audio, animation, particles). Written for this project. Nothing is simulated: each holds its state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		bool sleeping;

		internal Rigidbody2D()
		{
		}

		public Vector2 velocity { get; set; }

		public float angularVelocity { get; set; }

		public bool isKinematic { get; set; }

		public float mass { get; set; } = 1f;

		public float gravityScale { get; set; } = 1f;

		public Vector2 centerOfMass { get; set; }

		public bool useAutoMass { get; set; }

		public Vector2 worldCenterOfMass
		{
			get
			{
				Transform t = transform;
				if (t == null)
					return centerOfMass;
				return t.position + Quaternion.Rotate(t.rotation, centerOfMass);
			}
		}

		public void Sleep()
		{
			sleeping = true;
		}

		public void WakeUp()
		{
			sleeping = false;
		}

		public bool IsSleeping()
		{
			return sleeping;
		}
	}

	public class Collider2D : Behaviour
	{
		internal Collider2D()
		{
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		internal BoxCollider2D()
		{
		}

		public Vector2 size { get; set; } = new Vector2(1f, 1f);
	}

	public sealed class CircleCollider2D : Collider2D
	{
		internal CircleCollider2D()
		{
		}
	}

	public sealed class PolygonCollider2D : Collider2D
	{
		internal PolygonCollider2D()
		{
		}
	}

	public sealed class HingeJoint2D : Behaviour
	{
		internal HingeJoint2D()
		{
		}

		public bool useMotor { get; set; }
	}

	public class Collision2D
	{
		readonly GameObject other;

		internal Collision2D(GameObject other)
		{
			this.other = other;
		}

		public GameObject gameObject => other;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider => null;

		public Vector2 point => Vector2.zero;
	}

	public static class Physics2D
	{
		// No physics here: the ray hits nothing.
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			return default(RaycastHit2D);
		}
	}

	public struct LayerMask
	{
		/// <summary>
		/// Only Unity's built-in layer names are known here, so a layer defined in the project's
		/// settings gives -1, which Unity returns only for an undefined name.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			switch (layerName)
			{
				case "Default": return 0;
				case "TransparentFX": return 1;
				case "Ignore Raycast": return 2;
				case "Water": return 4;
				case "UI": return 5;
				default: return -1;
			}
		}
	}

	public class Renderer : Component
	{
		internal Renderer()
		{
		}

		public bool enabled { get; set; } = true;

		public Bounds bounds => ComputeBounds();

		/// <summary>
		/// This gives a zero-size box at the transform's position, unlike Unity, whose renderers
		/// give the box of what they draw; MeshRenderer always gets this box.
		/// </summary>
		internal virtual Bounds ComputeBounds()
		{
			Transform t = transform;
			return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		internal SpriteRenderer()
		{
		}

		public Color color { get; set; } = Color.White;

		public Sprite sprite { get; set; }

		// The sprite's box put through the transform (position, rotation, scale of the whole tree).
		internal override Bounds ComputeBounds()
		{
			Transform t = transform;
			if (sprite == null || t == null)
				return base.ComputeBounds();
			Bounds local = sprite.bounds;
			Vector3 lo = local.min, hi = local.max;
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < 8; i++)
			{
				var corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
				Vector3 p = t.TransformPoint(corner);
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
			return new Bounds(Vector3.Mul(min + max, 0.5f), max - min);
		}
	}

	public sealed class MeshRenderer : Renderer
	{
		internal MeshRenderer()
		{
		}
	}

	public sealed class Canvas : Behaviour
	{
		internal Canvas()
		{
		}
	}

	// An orthographic camera looking along z; the screen is EngineHost.ScreenWidth x ScreenHeight pixels.
	public sealed class Camera : Behaviour
	{
		internal Camera()
		{
		}

		public float orthographicSize { get; set; } = 5f;

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float w = Math.Max(1, EngineHost.ScreenWidth), h = Math.Max(1, EngineHost.ScreenHeight);
			return ViewportToWorldPoint(new Vector3(position.x / w, position.y / h, position.z));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float aspect = Math.Max(1, EngineHost.ScreenWidth) / (float)Math.Max(1, EngineHost.ScreenHeight);
			Vector3 eye = transform != null ? transform.position : Vector3.zero;
			return new Vector3(
				eye.x + (position.x - 0.5f) * 2f * orthographicSize * aspect,
				eye.y + (position.y - 0.5f) * 2f * orthographicSize,
				position.z + eye.z);
		}
	}

	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		internal AudioClip lastOneShot;
		internal double scheduledTime;

		internal AudioSource()
		{
		}

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public bool mute { get; set; }

		public bool loop { get; set; }

		/// <summary>
		/// This stays true until Stop, unlike Unity, where it turns false when a non-looping clip
		/// ends.
		/// </summary>
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void PlayScheduled(double time)
		{
			scheduledTime = time;
			isPlaying = true;
		}

		public void PlayOneShot(AudioClip clip)
		{
			lastOneShot = clip;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public sealed class Animation : Behaviour
	{
		internal Animation()
		{
		}

		public bool isPlaying { get; private set; }

		/// <summary>
		/// This always returns true here, while Unity returns false when there is no default clip
		/// to play.
		/// </summary>
		public bool Play()
		{
			isPlaying = true;
			return true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public sealed class Animator : Behaviour
	{
		internal string stateName;
		internal int stateHash;
		internal int layer = -1;
		internal float normalizedTime = float.NegativeInfinity;
		internal Dictionary<string, bool> bools = new Dictionary<string, bool>();  // replaced, never changed: a copy made by Instantiate may share it

		internal Animator()
		{
		}

		public void Play(int stateNameHash)
		{
			stateName = null;
			stateHash = stateNameHash;
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			this.stateName = stateName;
			// string.GetHashCode is not Animator.StringToHash, so this hash does not match a hash
			// given to Play(int), unlike Unity.
			stateHash = stateName == null ? 0 : stateName.GetHashCode();
			this.layer = layer;
			this.normalizedTime = normalizedTime;
		}

		public void SetBool(string name, bool value)
		{
			bools = new Dictionary<string, bool>(bools) { [name] = value };
		}
	}

	public sealed class ParticleSystem : Component
	{
		internal bool playing;
		internal int clears;

		internal ParticleSystem()
		{
		}

		public bool enableEmission { get; set; } = true;

		public float playbackSpeed { get; set; } = 1f;

		public void Clear()
		{
			clears++;
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public sealed class HostData
	{
	}
}
