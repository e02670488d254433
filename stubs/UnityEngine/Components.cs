// Stand-in for the Unity engine: physics, rendering, audio and animation components and assets (state only).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public float sleepVelocity { get; set; } = 0.14f;

		// Placement is the Transform's.
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		// One force step changes the velocity (a continuous force acts for Time.deltaTime).
		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				// Velocity changes at once here, while Unity applies an added force only during
				// its next physics step.
				case ForceMode.Force: velocity += force * (Time.deltaTime / mass); break;
				case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}
		public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }

		public bool IsSleeping() { return velocity.magnitude <= sleepVelocity && angularVelocity.magnitude <= sleepVelocity; }
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 relativeForce { get; set; }
		public Vector3 relativeTorque { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		// No geometry exists: rays hit nothing.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
	}
	public class SphereCollider : Collider { }
	public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }

	public class Renderer : Component
	{
		public bool enabled = true;
		Material mat;
		public Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
		// Each renderer has its own material instance.
		internal override Object Copy() { Renderer r = (Renderer)base.Copy(); if (mat != null) r.mat = (Material)mat.Copy(); return r; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		/// <summary>
		/// These calls are dropped in this stub; Unity's LineRenderer keeps the count, positions
		/// and widths and draws with them.
		/// </summary>
		public void SetVertexCount(int count) { }
		public void SetPosition(int index, Vector3 position) { }
		public void SetWidth(float start, float end) { }
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	public class ParticleSystem : Component
	{
		// Nothing plays: no frames pass inside the stand-in.
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Stop() { }
		public float emissionRate { get; set; }
		public bool enableEmission { get; set; }
		public bool playOnAwake { get; set; }
		public float startLifetime { get; set; }
		public float startSpeed { get; set; }
		public float time { get; set; }
	}

	public class Light : Behaviour { public float intensity { get; set; } = 1f; }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		/// <summary>
		/// isPlaying stays false even after Play in this stub, unlike Unity, where it is true while
		/// a clip is sounding.
		/// </summary>
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class AnimationClip : Object { }
	public class AnimationState { public float speed { get; set; } = 1f; }

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public bool isPlaying { get { return false; } }
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				// An unknown name gets a new state here; Unity's indexer gives null for a clip
				// that was never added.
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState();
				return s;
			}
		}
		public void AddClip(AnimationClip clip, string newName) { AnimationState s = this[newName]; }
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }
		/// <summary>
		/// Both Play calls answer true for any name; Unity returns false when there is no clip to
		/// play.
		/// </summary>
		public bool Play() { return true; }
		public bool Play(string animation) { return true; }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { }
		public void Rewind() { }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();

		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

		/// <summary>
		/// HasProperty is true only for names passed to a Set method here, while Unity asks the
		/// material's shader.
		/// </summary>
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_Offset"] = offset; }
		internal override Object Copy() { Material m = (Material)base.Copy(); m.props = new Dictionary<string, object>(props); return m; }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}
	public class Texture2D : Texture { }

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
		public static RenderTexture active { get; set; }
		public void MarkRestoreExpected() { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
	}

	public class Camera : Behaviour
	{
		static Camera main;

		public int cullingMask { get; set; } = -1;
		public float farClipPlane { get; set; } = 1000f;
		public float fieldOfView { get; set; } = 60f;
		public Rect pixelRect { get; set; }
		public RenderTexture targetTexture { get; set; }

		// The host may set it; otherwise the first live camera tagged "MainCamera".
		public static Camera mainCamera
		{
			get
			{
				if (main != null) return main;
				foreach (GameObject go in GameObject.all)
					if (go.active && go.CompareTag("MainCamera") && go.GetComponent<Camera>() != null) return go.GetComponent<Camera>();
				return null;
			}
			set { main = value; }
		}

		// A plain perspective projection through the camera's Transform; viewport (0..1, 0..1, depth).
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = transform.InverseTransformPoint(position);
			float h = HalfHeight(p.z), w = h * Aspect;
			return new Vector3(0.5f + p.x / (2f * w), 0.5f + p.y / (2f * h), p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z), w = h * Aspect;
			return transform.TransformPoint(new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		float HalfHeight(float depth) { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * depth; }
		static float Aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public int triangleIndex { get; set; }
		public Vector3 barycentricCoordinate { get; set; }
	}

	public class Collision { }

	public static class Physics
	{
		// No geometry exists: rays hit nothing.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
	}
}
