// Stand-in for the Unity 4 engine (not the engine): assets, textures, meshes, cameras and (no-op) rendering.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
public static class Resources
{
	public static Object Load(string path)
	{
		return Load(path, typeof(Object));
	}

	/// <summary>
	/// Only a file named path plus .xml in a Resources folder under the app's base directory
	/// becomes a TextAsset here, whereas Unity also loads .txt, .bytes and other text assets from
	/// the project.
	/// </summary>
	public static Object Load(string path, Type type)
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", path) + ".xml";
		if (type.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file))
		{
			return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
		}
		return Engine.AssetLoader?.Invoke(path, type);
	}
}

public class TextAsset : Object
{
	public byte[] bytes { get; internal set; }

	public string text
	{
		get { return Encoding.UTF8.GetString(bytes); }
	}
}

public enum TextureFormat
{
	ARGB32 = 5
}

public enum FilterMode
{
	Trilinear = 2
}

public class Texture : Object
{
	public int width { get; protected set; }
	public int height { get; protected set; }
	public int anisoLevel { get; set; }
	public FilterMode filterMode { get; set; }
}

public class Texture2D : Texture
{
	private Color[] pixels;

	public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
	{
	}

	public Texture2D(int width, int height, TextureFormat format, bool mipmap)
	{
		this.width = width;
		this.height = height;
	}

	private Color[] Pixels
	{
		get { return pixels ?? (pixels = new Color[width * height]); }
	}

	/// <summary>
	/// Coordinates outside the texture are dropped here, whereas Unity clamps or repeats them by
	/// the wrap mode.
	/// </summary>
	public void SetPixel(int x, int y, Color color)
	{
		if (x >= 0 && y >= 0 && x < width && y < height)
		{
			Pixels[y * width + x] = color;
		}
	}

	public Color[] GetPixels()
	{
		return (Color[])Pixels.Clone();
	}

	public void SetPixels(Color[] colors)
	{
		Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));
	}

	public void Apply()
	{
	}

	public void Apply(bool updateMipmaps)
	{
	}
}

public class Shader : Object
{
}

public class Material : Object
{
	public Shader shader { get; set; }
	public Texture mainTexture { get; set; }
	public Color color { get; set; } = Color.white;

	/// <summary>
	/// The shader source in contents is ignored in this stub, whereas Unity builds the shader from
	/// it.
	/// </summary>
	public Material(string contents)
	{
		shader = new Shader();
	}

	public bool SetPass(int pass)
	{
		return true;
	}
}

public class Renderer : Component
{
	public bool enabled { get; set; } = true;
	public Material sharedMaterial { get; set; }
}

public class MeshRenderer : Renderer
{
}

public sealed class Mesh : Object
{
	public Vector3[] vertices { get; set; } = new Vector3[0];
	public Vector2[] uv { get; set; } = new Vector2[0];
	public int[] triangles { get; set; } = new int[0];
}

public sealed class MeshFilter : Component
{
	public Mesh sharedMesh { get; set; }
}

public sealed class Camera : Behaviour
{
	public static Camera current { get; internal set; }
	public float fieldOfView { get; set; } = 60f;
	public float nearClipPlane { get; set; } = 0.3f;
	public float farClipPlane { get; set; } = 1000f;
	public float orthographicSize { get; set; } = 5f;
	public bool orthographic { get; set; }
	public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

	public static Camera main
	{
		get
		{
			GameObject g = Engine.objects.Find(o => o.tag == "MainCamera" && o.activeInHierarchy && o.camera && o.camera.enabled);
			return g?.camera;
		}
	}

	public float aspect
	{
		get { return Screen.width * rect.width / Math.Max(1f, Screen.height * rect.height); }
	}
}

public static class GeometryUtility
{
	public static Plane[] CalculateFrustumPlanes(Camera camera)
	{
		Transform t = camera.transform;
		Vector3 p = t.position, f = t.forward, r = t.right, u = t.up;
		Plane[] planes = new Plane[6];
		if (camera.orthographic)
		{
			float hh = camera.orthographicSize, hw = hh * camera.aspect;
			planes[0] = new Plane(r, p - r * hw);
			planes[1] = new Plane(-r, p + r * hw);
			planes[2] = new Plane(u, p - u * hh);
			planes[3] = new Plane(-u, p + u * hh);
		}
		else
		{
			float tv = MathF.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2f), th = tv * camera.aspect;
			planes[0] = new Plane(r + f * th, p);
			planes[1] = new Plane(-r + f * th, p);
			planes[2] = new Plane(u + f * tv, p);
			planes[3] = new Plane(-u + f * tv, p);
		}
		planes[4] = new Plane(f, p + f * camera.nearClipPlane);
		planes[5] = new Plane(-f, p + f * camera.farClipPlane);
		return planes;
	}
}

public static class GL
{
	public const int LINES = 1;

	public static void PushMatrix() { }
	public static void PopMatrix() { }
	public static void MultMatrix(Matrix4x4 m) { }
	public static void Begin(int mode) { }
	public static void End() { }
	public static void Color(Color c) { }
	public static void Vertex(Vector3 v) { }
}
}
