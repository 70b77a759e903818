// Part of the headless stand-in for the Unity engine: renderers, cameras (real projection math), materials, textures, sprites and particles as holders of their values; nothing is drawn.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		Default = 7
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public Material[] sharedMaterials { get; set; } = new Material[0];

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				if (sharedMaterials.Length == 0)
				{
					sharedMaterials = new Material[1];
				}
				sharedMaterials[0] = value;
			}
		}

		// The first use makes this renderer's own copy of the shared material (a blank one when there is none).
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null || (object)shared.owner != this)
				{
					shared = shared == null ? new Material () : new Material (shared);
					shared.name += " (Instance)";
					shared.owner = this;
					sharedMaterial = shared;
				}
				return shared;
			}
		}

		internal virtual Bounds LocalBounds { get { return new Bounds (); } }

		// The world box around the local bounds as the transform places them.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				return transform.WorldBox (local.center, Vector3.Scale (local.size, transform.lossyScale) * 0.5f);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		internal override Bounds LocalBounds { get { return sprite == null ? new Bounds () : sprite.bounds; } }
	}

	// Nothing is simulated or drawn: playing changes nothing that can be seen here.
	public class ParticleSystem : Component
	{
		public Color startColor { get; set; } = Color.white;

		public void Play (bool withChildren = true)
		{
		}

		public void Stop ()
		{
		}

		public void Clear ()
		{
		}
	}

	// Looks along its transform's forward; the screen is pixelWidth x pixelHeight with the origin at the bottom left.
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public void Render ()
		{
		}

		// Half the view's height and width at depth z.
		Vector2 HalfExtents (float z)
		{
			float h = orthographic ? orthographicSize : z * Mathf.Tan (fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2 (h * pixelWidth / pixelHeight, h);
		}

		public Vector3 WorldToViewportPoint (Vector3 position)
		{
			Vector3 local = Quaternion.Inverse (transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents (local.z);
			return new Vector3 (0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
		}

		public Vector3 ViewportToWorldPoint (Vector3 position)
		{
			Vector2 half = HalfExtents (position.z);
			Vector3 local = new Vector3 ((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint (Vector3 position)
		{
			Vector3 v = WorldToViewportPoint (position);
			return new Vector3 (v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint (Vector3 position)
		{
			return ViewportToWorldPoint (new Vector3 (position.x / pixelWidth, position.y / pixelHeight, position.z));
		}
	}

	// Properties are what was set on the material: HasProperty tells whether a colour of that name was set.
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors;

		// The renderer whose own copy this is, if any.
		internal Renderer owner;

		internal Material ()
		{
			colors = new Dictionary<string, Color> ();
		}

		public Material (Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			colors = new Dictionary<string, Color> (source.colors);
		}

		public Texture mainTexture { get; set; }

		public void SetColor (string propertyName, Color color)
		{
			colors[propertyName] = color;
		}

		public Color GetColor (string propertyName)
		{
			Color color;
			colors.TryGetValue (propertyName, out color);
			return color;
		}

		public bool HasProperty (string propertyName)
		{
			return colors.ContainsKey (propertyName);
		}
	}

	public sealed class Shader : Object
	{
		Shader ()
		{
		}

		public static void WarmupAllShaders ()
		{
		}
	}

	public class Texture : Object
	{
		internal Texture ()
		{
		}

		public int width { get; protected set; }
		public int height { get; protected set; }
		public float mipMapBias { get; set; }
	}

	// Pixels start transparent black, bottom row first as in Unity.
	public class Texture2D : Texture
	{
		readonly Color32[] pixels;
		readonly TextureFormat format;

		public Texture2D (int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			pixels = new Color32[width * height];
		}

		// Copies from RenderTexture.active: nothing is drawn, so the copied area is opaque black.
		public void ReadPixels (Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
			{
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
				{
					pixels[(destY + y) * width + destX + x] = new Color32 (0, 0, 0, 255);
				}
			}
		}

		// Uploads to the graphics card: there is none.
		public void Apply (bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public byte[] EncodeToPNG ()
		{
			int channels = format == TextureFormat.RGB24 ? 3 : 4;
			MemoryStream raw = new MemoryStream ();
			using (ZLibStream z = new ZLibStream (raw, CompressionLevel.Optimal, true))
			{
				for (int y = height - 1; y >= 0; y--)
				{
					z.WriteByte (0);
					for (int x = 0; x < width; x++)
					{
						Color32 p = pixels[y * width + x];
						z.WriteByte (p.r);
						z.WriteByte (p.g);
						z.WriteByte (p.b);
						if (channels == 4)
						{
							z.WriteByte (p.a);
						}
					}
				}
			}
			MemoryStream png = new MemoryStream ();
			png.Write (new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteInt (header, 0, width);
			WriteInt (header, 4, height);
			header[8] = 8;
			header[9] = (byte)(channels == 3 ? 2 : 6);
			WriteChunk (png, "IHDR", header);
			WriteChunk (png, "IDAT", raw.ToArray ());
			WriteChunk (png, "IEND", new byte[0]);
			return png.ToArray ();
		}

		static void WriteInt (byte[] buffer, int at, int value)
		{
			buffer[at] = (byte)(value >> 24);
			buffer[at + 1] = (byte)(value >> 16);
			buffer[at + 2] = (byte)(value >> 8);
			buffer[at + 3] = (byte)value;
		}

		static void WriteChunk (MemoryStream png, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteInt (chunk, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				chunk[4 + i] = (byte)type[i];
			}
			data.CopyTo (chunk, 8);
			WriteInt (chunk, data.Length + 8, (int)Crc32.Compute (chunk, 4, data.Length + 4));
			png.Write (chunk, 0, chunk.Length);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture (int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }

		public static RenderTexture GetTemporary (int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return new RenderTexture (width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary (RenderTexture temp)
		{
		}
	}

	public sealed class Sprite : Object
	{
		Rect rect;
		Vector2 pivot;
		float pixelsPerUnit;

		Sprite ()
		{
		}

		public Texture2D texture { get; private set; }

		// In local units: the rect in pixels around the pivot (given as a fraction of the rect).
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3 (rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				return new Bounds (new Vector3 ((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f), size);
			}
		}

		public static Sprite Create (Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite ();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = pivot;
			sprite.pixelsPerUnit = pixelsPerUnit;
			return sprite;
		}
	}

	public static class Gizmos
	{
		public static void DrawSphere (Vector3 center, float radius)
		{
		}
	}
}
