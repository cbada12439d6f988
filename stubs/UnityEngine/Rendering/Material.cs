// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock (Unity is not available here): named properties that are kept; no shader code runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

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
	}

	/// <summary>Property values by name, as Material and MaterialPropertyBlock keep them.</summary>
	[Serializable]
	internal sealed class ShaderProperties
	{
		public Dictionary<string, float> floats = new Dictionary<string, float>();
		public Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		public Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public ShaderProperties Copy()
		{
			ShaderProperties copy = new ShaderProperties();
			copy.floats = new Dictionary<string, float>(floats);
			copy.vectors = new Dictionary<string, Vector4>(vectors);
			copy.colors = new Dictionary<string, Color>(colors);
			copy.textures = new Dictionary<string, Texture>(textures);
			return copy;
		}

		public static T Get<T>(Dictionary<string, T> values, string name)
		{
			T value;
			values.TryGetValue(name, out value);
			return value;
		}
	}

	public class Material : Object
	{
		private ShaderProperties properties = new ShaderProperties();
		private Shader shader;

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
			properties = source.properties.Copy();
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetFloat(string name, float value) { properties.floats[name] = value; }
		public float GetFloat(string name) { return ShaderProperties.Get(properties.floats, name); }

		public void SetColor(string name, Color value) { properties.colors[name] = value; }

		public void SetVector(string name, Vector4 value) { properties.vectors[name] = value; }

		public void SetTexture(string name, Texture value) { properties.textures[name] = value; }
		public Texture GetTexture(string name) { return ShaderProperties.Get(properties.textures, name); }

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

		private Vector4 GetTextureST(string name)
		{
			Vector4 st;
			if (!properties.vectors.TryGetValue(name + "_ST", out st)) st = new Vector4(1f, 1f, 0f, 0f);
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
		internal ShaderProperties properties = new ShaderProperties();

		public void SetFloat(string name, float value) { properties.floats[name] = value; }
		public void SetColor(string name, Color value) { properties.colors[name] = value; }
		public void SetTexture(string name, Texture value) { properties.textures[name] = value; }
	}
}
