// Replacement of the reporting web service: the blank icon image and the PDF download, made in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Backend
{
	static class Files
	{
		static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

		static uint Crc(byte[] data)
		{
			uint c = 0xFFFFFFFF;
			foreach (var b in data)
			{
				c ^= b;
				for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (uint)-(int)(c & 1));
			}
			return ~c;
		}

		/// <summary>A transparent square PNG.</summary>
		public static byte[] Png(int size)
		{
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			void Chunk(string type, byte[] data)
			{
				var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
				png.Write(BigEndian(data.Length));
				png.Write(typed);
				png.Write(BigEndian((int)Crc(typed)));
			}
			Chunk("IHDR", BigEndian(size).Concat(BigEndian(size)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Optimal))
				z.Write(new byte[size * (size * 4 + 1)]);
			Chunk("IDAT", pixels.ToArray());
			Chunk("IEND", Array.Empty<byte>());
			return png.ToArray();
		}

		/// <summary>A one-page PDF showing a title and lines of text.</summary>
		public static byte[] Pdf(string title, IEnumerable<string> lines)
		{
			static string Esc(string t) => t.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
			var text = "BT /F1 12 Tf 16 TL 50 810 Td " + string.Concat(lines.Prepend(title).Select(l => $"({Esc(l)}) ' ")) + "ET";
			var objects = new[]
			{
				"<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
				"<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
				"<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>", $"<</Length {text.Length}>>\nstream\n{text}\nendstream"
			};
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (int i = 0; i < objects.Length; i++)
			{
				offsets.Add(pdf.Length);
				pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
			}
			int xref = pdf.Length;
			pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n").Append(string.Concat(offsets.Select(o => $"{o:D10} 00000 n \n")));
			pdf.Append($"trailer\n<</Size {objects.Length + 1}/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF\n");
			return Encoding.Latin1.GetBytes(pdf.ToString());
		}
	}
}
