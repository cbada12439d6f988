// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock (Unity is not available here): named properties that are kept and read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

		private Shader(string name)
		{
			this.name = name;
		}

		/// <summary>The shader with that name; every name is known here, as no shader code runs.</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader shader;
			if (!shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader(name);
				shaders[name] = shader;
			}
			return shader;
		}

		/// <summary>A number for a property name, the same for the whole run.</summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!propertyIds.TryGetValue(name, out id))
			{
				id = propertyIds.Count + 1;
				propertyIds[name] = id;
			}
			return id;
		}
	}

	/// <summary>Property values by property id, shared by Material and MaterialPropertyBlock.</summary>
	[Serializable]
	internal sealed class ShaderProperties
	{
		public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		public readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
		public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

		public ShaderProperties Copy()
		{
			ShaderProperties copy = new ShaderProperties();
			foreach (var kv in floats) copy.floats[kv.Key] = kv.Value;
			foreach (var kv in vectors) copy.vectors[kv.Key] = kv.Value;
			foreach (var kv in colors) copy.colors[kv.Key] = kv.Value;
			foreach (var kv in textures) copy.textures[kv.Key] = kv.Value;
			return copy;
		}

		public void Clear()
		{
			floats.Clear();
			vectors.Clear();
			colors.Clear();
			textures.Clear();
		}

		public static T Get<T>(Dictionary<int, T> values, int id)
		{
			T value;
			values.TryGetValue(id, out value);
			return value;
		}
	}

	public class Material : Object
	{
		private ShaderProperties properties = new ShaderProperties();

		public Material(Shader shader)
		{
			if (ReferenceEquals(shader, null)) throw new ArgumentNullException(nameof(shader));
			this.shader = shader;
			name = shader.name;
		}

		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			properties = source.properties.Copy();
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { properties.floats[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return ShaderProperties.Get(properties.floats, nameID); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { properties.colors[nameID] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return ShaderProperties.Get(properties.colors, nameID); }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { properties.vectors[nameID] = value; }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return ShaderProperties.Get(properties.vectors, nameID); }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { properties.textures[nameID] = value; }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return ShaderProperties.Get(properties.textures, nameID); }

		/// <summary>Kept as the property name + "_ST" (scale in x, y; offset in z, w), as Unity's shaders see it.</summary>
		public void SetTextureOffset(string name, Vector2 value)
		{
			Vector4 st = GetTextureST(name);
			SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y));
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			Vector4 st = GetTextureST(name);
			SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w));
		}

		public Vector2 GetTextureOffset(string name)
		{
			Vector4 st = GetTextureST(name);
			return new Vector2(st.z, st.w);
		}

		public Vector2 GetTextureScale(string name)
		{
			Vector4 st = GetTextureST(name);
			return new Vector2(st.x, st.y);
		}

		private Vector4 GetTextureST(string name)
		{
			Vector4 st;
			if (!properties.vectors.TryGetValue(Shader.PropertyToID(name + "_ST"), out st)) st = new Vector4(1f, 1f, 0f, 0f);
			return st;
		}

		/// <summary>Makes the pass current for GL drawing in Unity; there is nothing to draw with here.</summary>
		public bool SetPass(int pass)
		{
			return pass >= 0;
		}
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly ShaderProperties properties = new ShaderProperties();

		public void Clear() { properties.Clear(); }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { properties.floats[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return ShaderProperties.Get(properties.floats, nameID); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { properties.colors[nameID] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return ShaderProperties.Get(properties.colors, nameID); }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { properties.vectors[nameID] = value; }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return ShaderProperties.Get(properties.vectors, nameID); }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { properties.textures[nameID] = value; }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return ShaderProperties.Get(properties.textures, nameID); }

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			properties.Clear();
			ShaderProperties copy = other.properties.Copy();
			foreach (var kv in copy.floats) properties.floats[kv.Key] = kv.Value;
			foreach (var kv in copy.vectors) properties.vectors[kv.Key] = kv.Value;
			foreach (var kv in copy.colors) properties.colors[kv.Key] = kv.Value;
			foreach (var kv in copy.textures) properties.textures[kv.Key] = kv.Value;
		}
	}
}
