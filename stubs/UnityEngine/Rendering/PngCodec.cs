// Stand-in helper for UnityEngine's PNG import and export (Unity is not available here): a plain PNG reader and writer.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Reads 8- and 16-bit, non-interlaced PNGs of every colour type (palette and grey also at 1, 2 and 4 bits),
	/// and writes 8-bit RGBA PNGs. Pixel arrays are bottom row first, as Texture2D keeps them.
	/// </summary>
	internal static class PngCodec
	{
		private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		private static uint[] crcTable;

		public static byte[] Encode(Color32[] pixels, int width, int height)
		{
			byte[] raw = new byte[(width * 4 + 1) * height];
			int p = 0;
			for (int y = height - 1; y >= 0; y--)
			{
				raw[p++] = 0;
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw[p++] = c.r;
					raw[p++] = c.g;
					raw[p++] = c.b;
					raw[p++] = c.a;
				}
			}
			byte[] compressed;
			using (MemoryStream ms = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
				{
					z.Write(raw, 0, raw.Length);
				}
				compressed = ms.ToArray();
			}
			using (MemoryStream png = new MemoryStream())
			{
				png.Write(Signature, 0, Signature.Length);
				byte[] ihdr = new byte[13];
				WriteUInt(ihdr, 0, (uint)width);
				WriteUInt(ihdr, 4, (uint)height);
				ihdr[8] = 8;
				ihdr[9] = 6;
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		public static Color32[] Decode(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (data == null || data.Length < 8) return null;
			for (int i = 0; i < 8; i++)
			{
				if (data[i] != Signature[i]) return null;
			}
			int bitDepth = 0, colorType = 0, interlace = 0;
			byte[] palette = null, transparency = null;
			MemoryStream idat = new MemoryStream();
			int pos = 8;
			while (pos + 8 <= data.Length)
			{
				int length = (int)ReadUInt(data, pos);
				string type = Encoding.ASCII.GetString(data, pos + 4, 4);
				int start = pos + 8;
				if (length < 0 || start + length > data.Length) return null;
				if (type == "IHDR")
				{
					width = (int)ReadUInt(data, start);
					height = (int)ReadUInt(data, start + 4);
					bitDepth = data[start + 8];
					colorType = data[start + 9];
					interlace = data[start + 12];
				}
				else if (type == "PLTE")
				{
					palette = new byte[length];
					Array.Copy(data, start, palette, 0, length);
				}
				else if (type == "tRNS")
				{
					transparency = new byte[length];
					Array.Copy(data, start, transparency, 0, length);
				}
				else if (type == "IDAT")
				{
					idat.Write(data, start, length);
				}
				else if (type == "IEND")
				{
					break;
				}
				// Each chunk's four CRC bytes are stepped over without being checked, though the
				// PNG standard has a decoder check them; a file that runs out without an IEND
				// chunk is still decoded if its image data are complete.
				pos = start + length + 4;
			}
			if (width <= 0 || height <= 0 || interlace != 0) return null;
			int channels;
			switch (colorType)
			{
				case 0: channels = 1; break;
				case 2: channels = 3; break;
				case 3: channels = 1; break;
				case 4: channels = 2; break;
				case 6: channels = 4; break;
				default: return null;
			}
			// These depths are accepted with every colour type here, while the PNG standard allows
			// RGB, grey-with-alpha and RGBA only at 8 and 16 bits, and palette images only up to 8
			// bits.
			if (bitDepth != 1 && bitDepth != 2 && bitDepth != 4 && bitDepth != 8 && bitDepth != 16) return null;
			int bitsPerPixel = channels * bitDepth;
			int stride = (width * bitsPerPixel + 7) / 8;
			int bpp = Math.Max(1, bitsPerPixel / 8);
			byte[] raw = new byte[(stride + 1) * height];
			try
			{
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
				{
					int read = 0;
					while (read < raw.Length)
					{
						int n = z.Read(raw, read, raw.Length - read);
						if (n == 0) return null;
						read += n;
					}
				}
			}
			catch (InvalidDataException)
			{
				return null;
			}

			byte[] current = new byte[stride];
			byte[] previous = new byte[stride];
			Color32[] pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				int rowStart = y * (stride + 1);
				byte filter = raw[rowStart];
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? current[i - bpp] : 0;
					int b = previous[i];
					int c = i >= bpp ? previous[i - bpp] : 0;
					int value = raw[rowStart + 1 + i];
					switch (filter)
					{
						case 0: break;
						case 1: value += a; break;
						case 2: value += b; break;
						case 3: value += (a + b) / 2; break;
						case 4: value += Paeth(a, b, c); break;
						default: return null;
					}
					current[i] = (byte)value;
				}
				int destRow = height - 1 - y;
				for (int x = 0; x < width; x++)
				{
					pixels[destRow * width + x] = ReadPixel(current, x, colorType, bitDepth, channels, palette, transparency);
				}
				byte[] swap = previous;
				previous = current;
				current = swap;
			}
			return pixels;
		}

		private static Color32 ReadPixel(byte[] row, int x, int colorType, int bitDepth, int channels, byte[] palette, byte[] transparency)
		{
			if (bitDepth < 8)
			{
				int bit = x * bitDepth;
				int mask = (1 << bitDepth) - 1;
				int v = (row[bit / 8] >> (8 - bitDepth - bit % 8)) & mask;
				if (colorType == 3) return PaletteColor(v, palette, transparency);
				byte grey = (byte)(v * 255 / mask);
				byte alpha = transparency != null && transparency.Length >= 2 && ((transparency[0] << 8) | transparency[1]) == v ? (byte)0 : (byte)255;
				return new Color32(grey, grey, grey, alpha);
			}
			int bytesPerSample = bitDepth / 8;
			int offset = x * channels * bytesPerSample;
			byte s0 = row[offset];
			if (colorType == 3) return PaletteColor(s0, palette, transparency);
			byte s1 = channels > 1 ? row[offset + bytesPerSample] : (byte)0;
			byte s2 = channels > 2 ? row[offset + 2 * bytesPerSample] : (byte)0;
			byte s3 = channels > 3 ? row[offset + 3 * bytesPerSample] : (byte)0;
			switch (colorType)
			{
				case 0:
					return new Color32(s0, s0, s0, GreyOrRgbAlpha(row, offset, 1, bytesPerSample, transparency));
				case 2:
					return new Color32(s0, s1, s2, GreyOrRgbAlpha(row, offset, 3, bytesPerSample, transparency));
				case 4:
					return new Color32(s0, s0, s0, s1);
				default:
					return new Color32(s0, s1, s2, s3);
			}
		}

		private static byte GreyOrRgbAlpha(byte[] row, int offset, int samples, int bytesPerSample, byte[] transparency)
		{
			if (transparency == null || transparency.Length < samples * 2) return 255;
			for (int i = 0; i < samples; i++)
			{
				int key = (transparency[i * 2] << 8) | transparency[i * 2 + 1];
				int value = bytesPerSample == 2
					? (row[offset + i * 2] << 8) | row[offset + i * 2 + 1]
					: row[offset + i];
				if (key != value) return 255;
			}
			return 0;
		}

		private static Color32 PaletteColor(int index, byte[] palette, byte[] transparency)
		{
			if (palette == null || index * 3 + 2 >= palette.Length) return new Color32(0, 0, 0, 255);
			byte alpha = transparency != null && index < transparency.Length ? transparency[index] : (byte)255;
			return new Color32(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2], alpha);
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc) return a;
			return pb <= pc ? b : c;
		}

		private static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] header = new byte[8];
			WriteUInt(header, 0, (uint)body.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, header, 4);
			s.Write(header, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = Crc32(header, 4, 4, 0xFFFFFFFFu);
			crc = Crc32(body, 0, body.Length, crc) ^ 0xFFFFFFFFu;
			byte[] crcBytes = new byte[4];
			WriteUInt(crcBytes, 0, crc);
			s.Write(crcBytes, 0, 4);
		}

		private static uint Crc32(byte[] buffer, int offset, int count, uint crc)
		{
			if (crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				crcTable = table;
			}
			for (int i = 0; i < count; i++)
			{
				crc = crcTable[(crc ^ buffer[offset + i]) & 0xFF] ^ (crc >> 8);
			}
			return crc;
		}

		private static void WriteUInt(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static uint ReadUInt(byte[] buffer, int offset)
		{
			return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
		}
	}
}
