// Stands in for the backend's database and its .php acts: users, verification codes (the SMS gateway
// is the console), lesson records, day statistics, exam results and mnemonics, in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using J = System.Collections.Generic.Dictionary<string, object>;

namespace WordServer
{
	//一行数据 (缺少的键为 "")
	internal class Row : Dictionary<string, string>
	{
		public Row() { }
		public Row(IDictionary<string, string> row) : base(row) { }
		public new string this[string key]
		{
			// Reading a missing key gives "" instead of the KeyNotFoundException the base
			// Dictionary indexer throws, so lookups of absent fields such as f["act"] or
			// u["school_id"] never fail; the setter adds or overwrites through the base indexer.
			get { string v; return TryGetValue(key, out v) ? v : ""; }
			set { base[key] = value; }
		}
	}

	internal partial class Store
	{
		const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
		static readonly string[] Counters = { "convert_word", "control_word", "learn_word", "show_word", "wrong_word", "complete_word",
			"study_sec", "valid_sec", "exam_sec", "white_valid_sec", "yellow_valid_sec", "green_valid_sec", "blue_valid_sec",
			"click_times", "right_click", "wrong_click", "yes_click", "no_click", "pass_click", "cantspell_click" };
		static readonly string[] FloatFigures = { "assist_memory_value", "memory_index", "effi", "focus" };

		class Code { public string Phone, Value; public DateTime Time; }

		Row Config, Template;
		List<string[]> Words, Books, Lessons;
		List<Row> Users = new List<Row>(), Records = new List<Row>(), Stats = new List<Row>(), Exams = new List<Row>(), Mems = new List<Row>();
		List<Code> Codes = new List<Code>();

		static string Now { get { return DateTime.Now.ToString(TimeFormat); } }
		static string Today(int daysAgo = 0) { return DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd"); }
		static int I(string s) { int v; int.TryParse(s, out v); return v; }
		static J Err(int error) { return new J { ["error"] = error }; }
		static J Sent(int error) { J r = Err(error); if (error == 0) r["send_ret"] = 1; return r; }
		public static string Md5(string s) { return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s))); }

		Row ByName(string name) { return Users.FirstOrDefault(u => u["name"].ToLower() == name.Trim().ToLower()); }
		Row ById(string id) { return Users.FirstOrDefault(u => u["id"] == id); }
		Row Auth(Row f) { Row u = ById(f["id"]); return u != null && u["pwd"] == f["pwd"] ? u : null; }

		static void SetPassword(Row u, string password)
		{
			u["salt"] = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(3));
			u["pwd"] = Md5(Md5(password) + u["salt"]);
		}

		//posted fields without act/id/pwd, for the user
		static Row Posted(Row f, Row u)
		{
			Row r = new Row(f);
			r.Remove("act"); r.Remove("id"); r.Remove("pwd");
			r["user_id"] = u["id"];
			return r;
		}

		//file = the .php name; null = no such file
		public J Act(string file, Row f)
		{
			string act = file + ":" + f["act"];
			switch (act)
			{
				case "version.php:check": return Version(f);
				case "userreg.php:check": return new J { ["error"] = 0, ["is_register"] = ByName(f["username"]) != null ? 1 : 0 };
				case "userreg.php:send":
					if (!Regex.IsMatch(f["phone"], @"^[0-9]{11}$")) return Err(-24);
					if (Users.Any(u => u["phone"] == f["phone"])) return Err(-25);
					if (ByName(f["username"]) != null) return Err(-26);
					return Sent(SendCode(f["phone"]));
				case "userreg.php:reg": return Register(f);
				case "userreg.php:forget":
				{
					Row u = ByName(f["username"]);
					return u == null ? Err(-26) : Sent(SendCode(u["phone"]));
				}
				case "userreg.php:getvcode":
					if (!Regex.IsMatch(f["phone"], @"^[0-9]{11}$")) return Err(-24);
					if (!Users.Any(u => u["phone"] == f["phone"])) return Err(-25);
					return Sent(SendCode(f["phone"]));
				case "userreg.php:active":
				{
					Row u = ById(f["id"]);
					if (u == null) return Err(-2);
					int c = CheckCode(u["phone"], f["vcode"]);
					if (c != 0) return Err(c == 1 ? -27 : -30);
					u["active_time"] = Now;
					return Err(0);
				}
				case "userinfo.php:check":
				{
					Row u = ByName(f["name"]);
					if (u == null) return Err(-3);
					J r = Err(I(u["check_error"]));
					r["info"] = u["check_info"];
					foreach (string k in new[] { "id", "salt", "phone", "firstlogin", "online", "active_time" })
						r[k] = u[k];
					return r;
				}
				case "userinfo.php:login": return Login(f);
				case "userinfo.php:reset":
				{
					Row u = ByName(f["username"]);
					if (u == null) return Err(-4);
					int c = CheckCode(u["phone"], f["vcode"]);
					if (c != 0) return Err(c == 1 ? -5 : -2);
					SetPassword(u, f["pwd"]);
					return Err(0);
				}
			}

			if (!new[] { "userstudy.php", "userstatistic.php", "userdata.php", "userexam.php", "wordmem.php" }.Contains(file))
				return null;
			Row user = Auth(f);
			if (user == null)
				return Err(-4);
			string uid = user["id"];
			switch (act)
			{
				case "userstudy.php:load":
					if (Books.Any(b => b[0] == f["book"] && (b[3] == "3" || user["book_list"].Split(',').Contains(f["book"]))))
						user["book_id"] = f["book"];
					return new J { ["error"] = 0, ["lesson_list"] = Records.Where(r => r["user_id"] == uid && r["book_id"] == f["book"]).ToList() };
				case "userstudy.php:save":
				{
					Row rec = Posted(f, user);
					rec["study_time"] = Now;
					Records.RemoveAll(r => r["user_id"] == uid && r["book_id"] == rec["book_id"] && r["lesson_id"] == rec["lesson_id"]);
					Records.Add(rec);
					return Err(0);
				}
				case "userstatistic.php:save":
				{
					string date = Today(f["day"] == "oldday" ? 1 : 0);
					Stats.RemoveAll(s => s["user_id"] == uid && s["date"] == date);
					Row day = new Row { ["user_id"] = uid, ["date"] = date };
					foreach (string k in Counters)
						day[k] = I(f[k]).ToString();
					Stats.Add(day);
					return Err(0);
				}
				case "userdata.php:load": return UserData(user);
				case "userexam.php:savelesson":
				case "userexam.php:savebook":
				{
					Row exam = Posted(f, user);
					exam["kind"] = f["act"];
					Exams.Add(exam);
					return Err(0);
				}
				case "wordmem.php:add":
				{
					Row m = Mems.FirstOrDefault(x => x["id"] == f["mem_id"]);
					if (m == null) return Err(-1);
					m["used"] = (I(m["used"]) + 1).ToString();
					return Err(0);
				}
				case "wordmem.php:post":
				{
					string[] w = Words.FirstOrDefault(x => x[1].ToLower() == f["word"].Trim().ToLower());
					if (w == null) return Err(-1);
					Row m = Mems.FirstOrDefault(x => x["user_id"] == uid && x["word_id"] == w[0] && x["mem_type"] == "5");
					if (m == null)
						Mems.Add(m = new Row { ["id"] = (Mems.Max(x => I(x["id"])) + 1).ToString(), ["word_id"] = w[0], ["word"] = w[1], ["mem_type"] = "5",
							["user_id"] = uid, ["user_name"] = user["name"], ["nickname"] = user["nickname"], ["used"] = "1" });
					m["context"] = f["context"];
					m["is_shared"] = I(f["is_shared"]).ToString();
					return new J { ["error"] = 0, ["log_id"] = I(m["id"]) };
				}
				case "wordmem.php:load":
				{
					string[] ids = f["word_ids"].Split(',');
					return new J { ["error"] = 0, ["mem_list"] = Mems.Where(m => ids.Contains(m["word_id"])
						&& (m["mem_type"] != "5" || m["is_shared"] == "1" || m["user_id"] == uid)).ToList() };
				}
			}
			return Err(-2);
		}

		J Version(Row f)
		{
			Version ver = new Version(I(f["major"]), I(f["minor"]), I(f["revision"]));
			J r = Err(0);
			r["info"] = Config["info"];
			r["update"] = ver < System.Version.Parse(Config["min_version"]) ? 2 : ver < System.Version.Parse(Config["version"]) ? 1 : 0;
			foreach (string k in new[] { "server", "voice_server", "data_server", "welcome", "fuzi_welcome", "bobo_welcome", "wanzi_welcome", "lily_welcome" })
				r[k] = Config[k];
			foreach (string k in new[] { "ipa", "sen", "word", "book", "lesson" })
				r["md5_" + k] = Md5(Encoding.UTF8.GetString(Files["w_" + k + ".dat"]));
			return r;
		}

		//0 sent; -27 within 60 s; -28 too many a day
		//the code is the server's own: whoever asks for it does not learn it
		int SendCode(string phone)
		{
			string code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
			List<Code> mine = Codes.Where(c => c.Phone == phone).ToList();
			if (mine.Any(c => c.Time > DateTime.Now.AddSeconds(-60))) return -27;
			if (mine.Count(c => c.Time > DateTime.Now.AddDays(-1)) >= I(Config["code_per_day"])) return -28;
			Codes.Add(new Code { Phone = phone, Value = code, Time = DateTime.Now });
			Console.WriteLine("SMS to " + phone + ": code " + code);
			return 0;
		}

		//0 right (used up); 1 wrong; 2 expired
		int CheckCode(string phone, string code)
		{
			Code c = Codes.LastOrDefault(x => x.Phone == phone);
			if (c == null || c.Value != code.Trim()) return 1;
			if (c.Time < DateTime.Now.AddMinutes(-I(Config["code_minutes"]))) return 2;
			c.Value = null;
			return 0;
		}

		J Register(Row f)
		{
			Regex valid = new Regex("^[a-zA-Z0-9_]{6,}$");
			if (!valid.IsMatch(f["username"]) || !valid.IsMatch(f["pwd"])) return Err(-28);
			if (ByName(f["username"]) != null) return Err(-24);
			if (Users.Any(u => u["phone"] == f["phone"])) return Err(-26);
			int c = CheckCode(f["phone"], f["vcode"]);
			if (c != 0) return Err(c == 1 ? -27 : -30);
			Row user = new Row(Template) { ["id"] = (Users.Max(u => I(u["id"])) + 1).ToString(), ["name"] = f["username"],
				["phone"] = f["phone"], ["active_time"] = Now, ["first_login"] = Now };
			SetPassword(user, f["pwd"]);
			Users.Add(user);
			return Err(0);
		}

		J Login(Row f)
		{
			Row u = ById(f["id"]);
			if (u == null) return Err(-2);
			if (u["pwd"] != f["pwd"]) return Err(-4);
			J r = Err(0);
			foreach (KeyValuePair<string, string> kv in u)
				if (kv.Key != "pwd" && kv.Key != "salt")
					r[kv.Key] = kv.Value;
			r["book_list"] = u["book_list"].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
			List<Row> today = Stats.Where(s => s["user_id"] == u["id"] && s["date"] == Today()).ToList();
			r["statistic"] = today.Count == 0 ? new J() : (object)Sum(today);
			r["statistic_total"] = Sum(Stats.Where(s => s["user_id"] == u["id"] && string.Compare(s["date"], Today()) < 0));
			r["server_time"] = Now;
			r["lesson_list"] = Records.Where(x => x["user_id"] == u["id"] && x["book_id"] == u["book_id"]).ToList();
			u["firstlogin"] = "0";
			return r;
		}

		static Dictionary<string, int> Sum(IEnumerable<Row> days)
		{
			return Counters.ToDictionary(k => k, k => days.Sum(d => I(d[k])));
		}

		//the user.cs figures of one user, from all their days
		Dictionary<string, double> Figures(Row u)
		{
			Dictionary<string, int> t = Sum(Stats.Where(s => s["user_id"] == u["id"]));
			int right = t["right_click"], wrong = t["wrong_click"];
			return new Dictionary<string, double> {
				["valid_sec"] = t["valid_sec"], ["valid_white"] = t["white_valid_sec"], ["valid_yellow"] = t["yellow_valid_sec"],
				["valid_green"] = t["green_valid_sec"], ["valid_blue"] = t["blue_valid_sec"], ["study_sec"] = t["study_sec"],
				["assist_memory_value"] = t["convert_word"], ["memory_index"] = right + wrong == 0 ? 0 : 100.0 * right / (right + wrong),
				["study_word"] = t["learn_word"], ["complete_word"] = t["complete_word"],
				["effi"] = t["valid_sec"] == 0 ? 0 : t["complete_word"] * 3600.0 / t["valid_sec"],
				["focus"] = t["study_sec"] == 0 ? 0 : 100.0 * (t["valid_sec"] + t["exam_sec"]) / t["study_sec"] };
		}

		//the user's figures, and class and school figures as averages over their users
		J UserData(Row u)
		{
			J r = Err(0);
			r["school_id"] = I(u["school_id"]);
			r["class_id"] = I(u["class_id"]);
			var groups = new Dictionary<string, List<Row>> { [""] = new List<Row> { u } };
			if (u["school_id"] != "0")
			{
				groups["class_"] = Users.Where(x => x["school_id"] == u["school_id"] && x["class_id"] == u["class_id"]).ToList();
				groups["school_"] = Users.Where(x => x["school_id"] == u["school_id"]).ToList();
			}
			foreach (var g in groups)
			{
				List<Dictionary<string, double>> all = g.Value.Select(Figures).ToList();
				foreach (string k in all[0].Keys)
				{
					double v = all.Average(x => x[k]);
					r[g.Key + k] = FloatFigures.Contains(k) ? Math.Round(v, 1) : (object)(int)Math.Round(v);
				}
			}
			return r;
		}

		//report.php?id&mode&pwd: the learning report page
		public string Report(Row q)
		{
			Row u = Auth(q);
			if (u == null)
				return "<html><body><p>用户验证失败，无法生成学习报告</p></body></html>";
			J d = UserData(u);
			StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>学习报告</title></head><body>");
			sb.Append("<h1>" + u["nickname"] + "(" + u["name"] + ") 的学习报告</h1><table>");
			foreach (string[] row in new[] { new[] { "掌握单词数", "complete_word" }, new[] { "所学单词数", "study_word" },
				new[] { "有效学习时间(秒)", "valid_sec" }, new[] { "学习时间(秒)", "study_sec" }, new[] { "学习效率指数", "effi" }, new[] { "专注度", "focus" } })
				sb.Append("<tr><td>" + row[0] + "</td><td>" + d[row[1]] + "</td><td>本班平均 " + (d.ContainsKey("class_" + row[1]) ? d["class_" + row[1]] : "-") + "</td></tr>");
			sb.Append("</table><h2>课程进度</h2><ul>");
			foreach (Row rec in Records.Where(x => x["user_id"] == u["id"]))
				sb.Append("<li>" + rec["book_id"] + " / " + rec["lesson_id"] + "：词盒 " + rec["box_id"] + "，" + rec["study_time"] + "</li>");
			sb.Append("</ul><h2>测试成绩</h2><ul>");
			foreach (Row e in Exams.Where(x => x["user_id"] == u["id"]))
				sb.Append("<li>" + e["test_time"] + " " + (e["kind"] == "savebook" ? "词书测试" : "课程测试") + "：" + (I(e["word_right"]) + I(e["explain_right"]) + I(e["listen_right"]))
					+ "/" + (I(e["word_num"]) + I(e["explain_num"]) + I(e["listen_num"])) + "</li>");
			return sb.Append("</ul></body></html>").ToString();
		}
	}
}
