// Stand-in for Unity's engine API: asset types (TextAsset, Texture, Texture2D, Font, Material).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public string text
		{
			get
			{
				// A UTF-8 byte order mark is not part of the text.
				int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class Texture : Object
	{
		protected Texture()
		{
		}
	}

	/// <summary>A blank texture: neither its size nor its pixels are kept (there is no renderer).</summary>
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
		}
	}

	public class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}
	}

	public class Material : Object
	{
	}
}
