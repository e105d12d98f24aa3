// Stand-in for the Unity engine's built-in components (UnityEngine): physics bodies and
// colliders, renderers, animation, audio and cameras. They keep their state for the code and the
// host to read; the stand-in simulates no physics and renders nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float mass = 1f;
		public float gravityScale = 1f;
		/// <summary>A force acts over one fixed step: it changes the velocity by F / m * dt.</summary>
		public void AddForce(Vector2 force)
		{
			velocity = velocity + force * (Time.fixedDeltaTime / mass);
		}
		public void Sleep() { velocity = Vector2.zero; }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public PhysicsMaterial2D sharedMaterial;
		internal virtual bool Overlaps(Vector2 point, float radius) { return false; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override bool Overlaps(Vector2 point, float radius)
		{
			Vector3 c = transform.position;
			Vector3 s = transform.lossyScale;
			float hx = System.Math.Abs(size.x * s.x) / 2, hy = System.Math.Abs(size.y * s.y) / 2;
			float dx = System.Math.Max(System.Math.Abs(point.x - c.x) - hx, 0);
			float dy = System.Math.Max(System.Math.Abs(point.y - c.y) - hy, 0);
			return dx * dx + dy * dy <= radius * radius;
		}
	}

	/// <summary>A contact, made by the host when it delivers OnCollisionEnter2D.</summary>
	public class Collision2D
	{
		public Collider2D collider { get; private set; }
		public Collision2D(Collider2D other) { collider = other; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return OverlapCircle(point, 0f, layerMask); }
		/// <summary>The first active collider on a layer of the mask whose shape the circle touches.</summary>
		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
		{
			foreach (GameObject go in Engine.Live())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider2D c in go.components.OfType<Collider2D>())
					if (c.enabled && !c.destroyed && c.Overlaps(point, radius)) return c;
			}
			return null;
		}
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
		public Mesh sharedMesh { get { return mesh; } }
	}

	public class MeshCollider : Collider2D { }

	/// <summary>Keeps the parameters and triggers it was given, and the state it was told to play.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public readonly List<string> triggers = new List<string>();
		public string playing;
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetTrigger(string name) { triggers.Add(name); }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public void Play(string stateName, int layer, float normalizedTime) { playing = stateName; }
	}

	public class Animation : Behaviour
	{
		public bool Play() { return true; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public bool isPlaying { get; private set; }
		float playedTime;
		public void Play() { isPlaying = clip != null; playedTime = 0; }
		public void Stop() { isPlaying = false; }
		/// <summary>A clip that does not loop ends after its length.</summary>
		void Update()
		{
			playedTime += Time.deltaTime;
			if (isPlaying && !loop && playedTime >= clip.length) isPlaying = false;
		}
	}

	public class Camera : Behaviour { }
}
