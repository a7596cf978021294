// Stands in for the backend's data export and file hosts: fills the storage from seed/*.txt and makes
// the five .dat files, the welcome PNG and the voice files (blank mp3) from it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace WordServer
{
	internal partial class Store
	{
		//served files by path (the request path ends with it)
		public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

		/// <summary>
		/// Loads the seed folder into the store and builds the served files from it. config.txt and
		/// users.txt are read as key=value blocks, and the other seed files as '#'-separated rows,
		/// skipping blank lines and lines starting with "//". Users must be loaded before records,
		/// stats and mems, because those rows name their owner and ByName turns that name into an
		/// id. Words must be loaded before mems and the .dat files. The files come last, so each
		/// voice in Config["voices"] gets a word and two sentence clips for every word.
		/// </summary>
		public Store(string dir)
		{
			Func<string, List<string[]>> rows = name => File.ReadAllLines(Path.Combine(dir, name))
				.Where(l => l.Trim() != "" && !l.StartsWith("//")).Select(l => l.Split('#')).ToList();
			Config = Blocks(Path.Combine(dir, "config.txt"))[0];
			Users = Blocks(Path.Combine(dir, "users.txt"));
			// The block with id "0" is kept apart as Template; First throws if users.txt has none.
			Template = Users.First(u => u["id"] == "0");
			Users.Remove(Template);
			foreach (Row u in Users)
			{
				SetPassword(u, u["password"]);
				// After SetPassword the row keeps no plain "password" field.
				u.Remove("password");
			}
			Words = rows("words.txt");
			Books = rows("books.txt");
			Lessons = rows("lessons.txt");
			foreach (string[] r in rows("records.txt"))
				Records.Add(new Row { ["user_id"] = ByName(r[0])["id"], ["book_id"] = r[1], ["lesson_id"] = r[2], ["box_id"] = r[3],
					["study_time"] = DateTime.Now.AddDays(-I(r[4])).ToString(TimeFormat), ["study_loop"] = r[5], ["complete_word"] = r[6],
					["word_array"] = r[7], ["word_mem"] = r[8], ["word_status"] = r[9], ["lesson_timer"] = r[10] });
			foreach (string[] r in rows("stats.txt"))
			{
				Row day = new Row { ["user_id"] = ByName(r[0])["id"], ["date"] = Today(I(r[1])) };
				for (int i = 0; i < Counters.Length; i++)
					day[Counters[i]] = r[i + 2];
				Stats.Add(day);
			}
			foreach (string[] r in rows("mems.txt"))
			{
				// An empty owner column gives user id "0" instead of a seeded user.
				Row u = r[4] == "" ? new Row { ["id"] = "0" } : ByName(r[4]);
				// The word text is looked up by id in Words; First throws if the mem names an
				// unknown word id.
				Mems.Add(new Row { ["id"] = r[0], ["word_id"] = r[1], ["word"] = Words.First(w => w[0] == r[1])[1], ["mem_type"] = r[2],
					["context"] = r[3], ["user_id"] = u["id"], ["user_name"] = u["name"], ["nickname"] = u["nickname"], ["is_shared"] = r[5], ["used"] = r[6] });
			}

			//WordId#Word#IpaUk#IpaUs#Divide#Explain#Eng1#Chn1#Eng2#Chn2 (Eng2 may be empty) -> ipa, sen (SenId#Chn#Eng), word (WordId#Word#Explain#SenIds)
			Dat("w_ipa.dat", Words.Select(w => string.Join("#", w.Take(5))));
			// Word 12 gives "121#Chn1#Eng1" and "122#Chn2#Eng2", with Chinese before English; an
			// empty Eng2 drops the second line.
			Dat("w_sen.dat", Words.SelectMany(w => new[] { w[0] + "1#" + w[7] + "#" + w[6] }.Concat(w[8] == "" ? new string[0] : new[] { w[0] + "2#" + w[9] + "#" + w[8] })));
			// The last field lists the word's sentence ids, "121,122", or only "121" when Eng2 is
			// empty.
			Dat("w_word.dat", Words.Select(w => w[0] + "#" + w[1] + "#" + w[5] + "#" + w[0] + "1" + (w[8] == "" ? "" : "," + w[0] + "2")));
			Dat("w_book.dat", Books.Select(b => string.Join("#", b)));
			// Every lesson line ends with a trailing comma.
			Dat("w_lesson.dat", Lessons.Select(l => string.Join("#", l) + ","));

			Files["welcome.png"] = Png(64, 64);
			byte[] mp3 = Mp3();
			Files["test/1_1.mp3"] = mp3;
			foreach (string voice in Config["voices"].Split(','))
				foreach (string[] w in Words)
				{
					// Every path shares the same mp3 array, and sentence 2 clips are made even for
					// words with no second sentence.
					Files[voice + "/word/" + w[0] + ".mp3"] = mp3;
					Files[voice + "/sen/" + w[0] + "1.mp3"] = mp3;
					Files[voice + "/sen/" + w[0] + "2.mp3"] = mp3;
				}
		}

		//key=value lines, blocks split by blank lines
		static List<Row> Blocks(string path)
		{
			List<Row> blocks = new List<Row>();
			Row block = null;
			foreach (string line in File.ReadAllLines(path))
			{
				if (line.StartsWith("//"))
					continue;
				if (line.Trim() == "")
				{
					block = null;
					continue;
				}
				if (block == null)
					blocks.Add(block = new Row());
				int i = line.IndexOf('=');
				// The key is the text before the first '=', so values may contain '='; each
				// non-comment line needs one.
				block[line.Substring(0, i)] = line.Substring(i + 1);
			}
			return blocks;
		}

		static byte[] Zlib(byte[] data)
		{
			MemoryStream ms = new MemoryStream();
			using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal))
				z.Write(data);
			return ms.ToArray();
		}

		//base64 of zlib of the UTF-8 CRLF lines
		void Dat(string name, IEnumerable<string> lines)
		{
			// The last line is also followed by CRLF.
			string text = string.Join("\r\n", lines) + "\r\n";
			Files[name] = Encoding.ASCII.GetBytes(Convert.ToBase64String(Zlib(Encoding.UTF8.GetBytes(text))));
		}

		//blank white RGBA PNG
		static byte[] Png(int w, int h)
		{
			// Each scanline is a filter byte 0 followed by w * 4 bytes of 255, so 64 by 64 gives
			// 64 * 257 = 16448 bytes.
			byte[] raw = new byte[h * (w * 4 + 1)];
			for (int i = 0; i < raw.Length; i++)
				raw[i] = (byte)(i % (w * 4 + 1) == 0 ? 0 : 255);
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, w);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
			header[8] = 8;
			// Bit depth 8 and colour type 6 (RGBA); the zeroed compression, filter and interlace
			// bytes select the PNG defaults.
			header[9] = 6;
			MemoryStream ms = new MemoryStream();
			ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(ms, "IHDR", header);
			Chunk(ms, "IDAT", Zlib(raw));
			Chunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
			s.Write(b);
			byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			s.Write(body);
			// PNG's CRC-32 covers the type and the data but not the length, uses the reflected
			// polynomial, starts at all ones and is inverted at the end.
			uint crc = 0xFFFFFFFF;
			foreach (byte x in body)
			{
				crc ^= x;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BinaryPrimitives.WriteUInt32BigEndian(b, ~crc);
			s.Write(b);
		}

		//ten silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz, mono)
		static byte[] Mp3()
		{
			// A frame is 144 * 128000 / 44100 = 417.96 bytes, rounded down to 417 without padding;
			// after the four header bytes each frame is zero.
			byte[] b = new byte[417 * 10];
			for (int i = 0; i < b.Length; i += 417)
			{
				b[i] = 0xFF; b[i + 1] = 0xFB; b[i + 2] = 0x90; b[i + 3] = 0xC4;
			}
			return b;
		}
	}
}
