// The backend replacement's rules the jobs rest on (issue 3), posted straight to an in-process server as the app posts them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Xunit;

public class ServerTests : IDisposable
{
	readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false });
	readonly List<WebApplication> servers = new List<WebApplication>();
	readonly List<string> dirs = new List<string>();
	string url;

	// A server from the seed, the lines given appended to config.txt of a copy of it.
	void Start(string config = "")
	{
		string seed = Path.Combine(AppContext.BaseDirectory, "seed");
		if (config != "")
		{
			string dir = Path.Combine(Path.GetTempPath(), "word-seed-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string f in Directory.GetFiles(seed))
				File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
			File.AppendAllText(Path.Combine(dir, "config.txt"), config);
			dirs.Add(seed = dir);
		}
		WebApplication app = BackendServer.Start(0, seed);
		servers.Add(app);
		url = BackendServer.Url(app) + "/api/";
	}

	public void Dispose()
	{
		servers.ForEach(BackendServer.Stop);
		dirs.ForEach(d => Directory.Delete(d, true));
	}

	JsonNode Post(string file, string body) =>
		JsonNode.Parse(http.PostAsync(url + file, new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result);

	int Err(string file, string body) => (int)Post(file, body)["error"];

	// id and pwd as login.cs posts them: md5(md5(password) + salt)
	string Auth(string name, string password = "pass123")
	{
		JsonNode c = Post("userinfo.php", "act=check&name=" + name);
		return "id=" + c["id"] + "&pwd=" + Global.Md5(Global.Md5(password) + c["salt"]);
	}

	[Fact]
	public void CodesGoOnlyToGoodFreeOrKnownPhonesAndNotTwiceInAMinute()
	{
		Start();
		string send = "userreg.php", to = "act=send&vcode=1234&from=soft&username=";
		Assert.Equal(-24, Err(send, to + "newuser1&phone=1390000"));
		Assert.Equal(-25, Err(send, to + "newuser1&phone=13800000001"));
		Assert.Equal(-26, Err(send, to + "Student1&phone=13900000001"));
		Assert.Equal(1, (int)Post(send, to + "newuser1&phone=13900000001")["send_ret"]);
		Assert.Equal(-27, Err(send, to + "newuser2&phone=13900000001"));
		Assert.Equal(0, Err(send, to + "newuser2&phone=13900000002"));

		Assert.Equal(-24, Err(send, "act=getvcode&vcode=1&phone=13800x00002"));
		Assert.Equal(-25, Err(send, "act=getvcode&vcode=1&phone=13900000003"));
		Assert.Equal(0, Err(send, "act=getvcode&vcode=1&phone=13800000002"));
		Assert.Equal(-27, Err(send, "act=forget&vcode=2&username=student2"));   // the same phone
		Assert.Equal(-26, Err(send, "act=forget&vcode=2&username=nobody"));
		Assert.Equal(0, Err(send, "act=forget&vcode=2&username=student1"));

		Start("code_per_day=0\n");
		Assert.Equal(-28, Err(send, to + "newuser1&phone=13900000001"));
	}

	[Fact]
	public void RegistrationChecksNamePhoneAndCodeThenTheNewUserLogsIn()
	{
		Start();
		Assert.Equal(0, Err("userreg.php", "act=send&vcode=5678&from=soft&username=newuser1&phone=13900000001"));
		string reg = "act=reg&from=soft&pwd=secret1&";
		Assert.Equal(-28, Err("userreg.php", reg + "username=new%20user&phone=13900000001&vcode=5678"));
		Assert.Equal(-28, Err("userreg.php", "act=reg&pwd=abc&username=newuser1&phone=13900000001&vcode=5678"));
		Assert.Equal(-24, Err("userreg.php", reg + "username=STUDENT1&phone=13900000001&vcode=5678"));
		Assert.Equal(-26, Err("userreg.php", reg + "username=newuser1&phone=13800000002&vcode=5678"));
		Assert.Equal(-27, Err("userreg.php", reg + "username=newuser1&phone=13900000001&vcode=5679"));
		Assert.Equal(0, Err("userreg.php", reg + "username=newuser1&phone=13900000001&vcode=5678"));

		Assert.Equal(1, (int)Post("userreg.php", "act=check&username=NewUser1")["is_register"]);
		JsonNode login = Post("userinfo.php", "act=login&client_type=1&" + Auth("newuser1", "secret1"));
		Assert.Equal(0, (int)login["error"]);
		Assert.Equal("1003", (string)login["id"]);
		Assert.Equal("30001", (string)login["book_id"]);

		Start("code_minutes=0\n");
		Assert.Equal(0, Err("userreg.php", "act=send&vcode=5678&from=soft&username=newuser1&phone=13900000001"));
		Assert.Equal(-30, Err("userreg.php", reg + "username=newuser1&phone=13900000001&vcode=5678"));
	}

	[Fact]
	public void CheckLoginAndPasswordResetAnswerTheirErrors()
	{
		Start();
		Assert.Equal(-3, Err("userinfo.php", "act=check&name=nobody"));
		JsonNode check = Post("userinfo.php", "act=check&name=student2");
		Assert.Equal(new[] { "1002", "13800000002", "0001-01-01 00:00:00" }, new[] { (string)check["id"], (string)check["phone"], (string)check["active_time"] });
		Assert.Equal(-4, Err("userinfo.php", "act=login&" + Auth("student2", "pass124")));
		Assert.Equal(0, Err("userinfo.php", "act=login&" + Auth("student2")));

		Assert.Equal(-4, Err("userinfo.php", "act=reset&username=nobody&pwd=newpass1&vcode=4321"));
		Assert.Equal(0, Err("userreg.php", "act=forget&vcode=4321&from=soft&username=student2"));
		Assert.Equal(-5, Err("userinfo.php", "act=reset&username=student2&pwd=newpass1&vcode=4322"));
		Assert.Equal(0, Err("userinfo.php", "act=reset&username=student2&pwd=newpass1&vcode=4321"));
		Assert.Equal(-5, Err("userinfo.php", "act=reset&username=student2&pwd=newpass2&vcode=4321"));   // used up
		Assert.Equal(-4, Err("userinfo.php", "act=login&" + Auth("student2")));
		Assert.Equal(0, Err("userinfo.php", "act=login&" + Auth("student2", "newpass1")));

		Start("code_minutes=0\n");
		Assert.Equal(0, Err("userreg.php", "act=forget&vcode=4321&from=soft&username=student2"));
		Assert.Equal(-2, Err("userinfo.php", "act=reset&username=student2&pwd=newpass1&vcode=4321"));
	}

	[Fact]
	public void UserDataGivesClassAndSchoolFiguresAsAveragesOverTheirUsers()
	{
		Start();
		string s1 = Auth("student1"), s2 = Auth("student2");
		JsonNode d = Post("userdata.php", "act=load&" + s1);
		// valid seconds: student1 2900, student2 500 (class 701), student3 800 (class 702); right/wrong clicks 210/45, 30/12, 20/5
		Assert.Equal(new[] { 2900, 1700, 1400 }, new[] { (int)d["valid_sec"], (int)d["class_valid_sec"], (int)d["school_valid_sec"] });
		Assert.Equal(new[] { 82.4, 76.9, 77.9 }, new[] { (double)d["memory_index"], (double)d["class_memory_index"], (double)d["school_memory_index"] });

		Assert.Equal(0, Err("userstatistic.php", "act=save&day=today&valid_sec=1000&right_click=8&" + s2));
		d = Post("userdata.php", "act=load&" + s1);
		Assert.Equal(new[] { 2200, 1733 }, new[] { (int)d["class_valid_sec"], (int)d["school_valid_sec"] });
		Assert.Equal(1000, (int)Post("userdata.php", "act=load&" + s2)["valid_sec"] - 500);

		JsonNode alone = Post("userdata.php", "act=load&" + Auth("student4"));
		Assert.Equal(480, (int)alone["valid_sec"]);
		Assert.Null(alone["class_valid_sec"]);
		Assert.Equal(-4, Err("userdata.php", "act=load&id=1001&pwd=x"));
	}

	[Fact]
	public void MnemonicsArePostedOncePerUserAndWordCountedAndSharedOnlyWhenAsked()
	{
		Start();
		string s1 = Auth("student1"), s2 = Auth("student2");
		Func<string, string, int[]> load = (who, ids) =>
			Post("wordmem.php", "act=load&word_ids=" + ids + "&" + who)["mem_list"].AsArray().Select(m => int.Parse((string)m["id"])).ToArray();
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 13 }, load(s1, "1,8"));

		Assert.Equal(13, (int)Post("wordmem.php", "act=post&word=Apple&context=a-p-p-l-e&is_shared=0&" + s2)["log_id"]);
		Assert.Equal(13, (int)Post("wordmem.php", "act=post&word=apple&context=ap+ple&is_shared=0&" + s2)["log_id"]);
		Assert.Equal(-1, Err("wordmem.php", "act=post&word=zzz&context=x&is_shared=1&" + s2));
		Assert.Equal(new[] { 1, 2, 3 }, load(s1, "1"));
		JsonNode own = Post("wordmem.php", "act=load&word_ids=1&" + s2)["mem_list"][3];
		Assert.Equal(new[] { "13", "ap ple", "student2" }, new[] { (string)own["id"], (string)own["context"], (string)own["user_name"] });
		Assert.Equal(13, (int)Post("wordmem.php", "act=post&word=apple&context=ap+ple&is_shared=1&" + s2)["log_id"]);
		Assert.Equal(new[] { 1, 2, 3, 13 }, load(s1, "1"));

		Assert.Equal(0, Err("wordmem.php", "act=add&mem_id=4&" + s1));
		Assert.Equal("21", (string)Post("wordmem.php", "act=load&word_ids=8&" + s1)["mem_list"][0]["used"]);
		Assert.Equal(-1, Err("wordmem.php", "act=add&mem_id=99&" + s1));
		Assert.Equal(-4, Err("wordmem.php", "act=add&mem_id=4&id=1001&pwd=x"));
	}
}
