// Login screen jobs: start-up, log-in, registration, password reset, activation, quit, test screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class LoginTests : AppTest
{
	// The program started again on the same data folder.
	static void Restart(double seconds = 2)
	{
		FreshStart();
		Load("login", seconds);
	}

	/// <summary>
	/// Clicks the button with half a second of frames and returns the code sent during that click,
	/// which the test types back.
	/// </summary>
	static string SentCode(string button) => SentCode(() => Click(button, 0.5));

	/// <summary>
	/// Posts a form body straight to the user-info endpoint, without going through the screens, and
	/// parses the JSON reply so a test can check what the server stored.
	/// </summary>
	static JSONNode Server(string body) =>
		JSON.Parse(new WWW("http://www.word-app.example/api/word/userinfo.php", Encoding.UTF8.GetBytes(body)).text);

	/// <summary>
	/// Asserts the open message and closes it with its first button. The seconds value is how long
	/// frames run after the close, for example 1 when the close leads on to the main scene.
	/// </summary>
	static void Modal(string text, double seconds = 0.1)
	{
		Assert.Equal(text, Modal());
		Click("button1", seconds);
	}

	// tMsg at each frame of a start (or, with login, of a log-in with the fields filled).
	static List<string> StartFrames(bool login = false)
	{
		// With login, the button's handler is invoked directly instead of clicked, so no frames
		// run before collection starts. Each of the 50 frames adds tMsg's text, which is null once
		// tMsg is gone; that is why the checks below test for null.
		if (login)
			Get<UnityEngine.UI.Button>("bLogin").onClick.Invoke();
		else
			Load("login", 0);
		List<string> msgs = new List<string>();
		for (int i = 0; i < 50; i++)
		{
			Engine.Frame();
			msgs.Add(Text("tMsg"));
		}
		return msgs;
	}

	[Fact]
	public void StartDownloadsTheDataOnceThenReadsTheCache()
	{
		List<string> msgs = StartFrames();
		// The first start has no cache, so phonetics, sentences and words are fetched, each with
		// its own message; book and lesson data follow only at log-in.
		Assert.Equal("Version 4.31.0", Text("tVer"));
		Assert.Contains("正在初始化音标数据", msgs);
		Assert.Contains("正在初始化例句数据", msgs);
		Assert.Contains("正在初始化单词数据", msgs);
		Assert.NotNull(Find("iUserName"));
		Assert.NotNull(Find("iPassword"));
		Assert.Null(Find("tMsg"));
		Assert.Null(Find("bLeft"));
		AudioSource welcome = Get<AudioSource>("aWelcome");
		Assert.True(welcome.isPlaying);
		Assert.Equal("welcome", welcome.clip.name);

		Type("iUserName", "student1");
		Type("iPassword", "pass123");
		msgs = StartFrames(true);
		Assert.Contains("正在初始化课本数据", msgs);
		Assert.Contains("正在初始化助记法", msgs);
		Assert.Equal("main", Engine.Scene);
		// Each fetched table is left in the data folder as w_<name>.dat, and the second start must
		// reuse these files.
		foreach (string f in new[] { "ipa", "sen", "word", "book", "lesson" })
			Assert.True(File.Exists(Path.Combine(Engine.DataPath, "w_" + f + ".dat")));

		Restart(0);
		// Log is cleared so the checks below see only the second start. The cache is decompressed,
		// nothing is downloaded, and the 29 words come from the cached word file.
		Log = "";
		msgs = StartFrames();
		Assert.DoesNotContain(msgs, m => m != null && (m.StartsWith("正在初始化") || m.StartsWith("检查到新版")));
		Assert.Contains("##Start Decompress", Log);
		Assert.DoesNotContain("DownLoad :", Log);
		Assert.Equal(29, AppData.WordList.Count);
		Assert.True(Get<AudioSource>("aWelcome").isPlaying);
		// The name is kept from the first log-in, so only the password is typed.
		Type("iPassword", "pass123");
		msgs = StartFrames(true);
		// The second log-in also reads book and lesson data from the cache: only the configuring
		// message appears, and 6 lessons are still built.
		Assert.Contains("正在配置人工智能教师和助记法", msgs);
		Assert.DoesNotContain(msgs, m => m != null && (m.StartsWith("正在初始化") || m.StartsWith("检查到新版")));
		Assert.Equal("main", Engine.Scene);
		Assert.Equal(6, AppData.LessonList.Count);
	}

	[Fact]
	public void StartWithTheServerStoppedShowsTheNetworkErrorAndItsButtonQuits()
	{
		// With HttpClient's default proxy pointing at a local address, the start request fails.
		// The 1010A message appears, the login button never appears, and the message's button ends
		// the program.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
		Load("login", 0.5);
		Assert.Equal("网络连接失败(id:1010A)，请检查网络再重新尝试", Modal());
		Assert.Null(Find("bLogin"));
		Click("button1");
		Assert.True(Engine.Quitting);
	}

	[Fact]
	public void LogInChecksTheFieldsAndTheServerThenRemembersTheName()
	{
		Load("login", 2);
		// Empty fields are checked in order, name first and then password, before anything is
		// sent. After that, the server tells an unknown name (10203) from a wrong password
		// (10304).
		Click("bLogin");
		Modal("请输入用户名");
		Type("iUserName", "student1");
		Click("bLogin");
		Modal("请输入密码");
		Type("iUserName", "nobody99");
		Type("iPassword", "pass123");
		Click("bLogin");
		Modal("用户不存在(id:10203)，请检查用户名并重新输入");
		Type("iUserName", "student1");
		Type("iPassword", "wrong1");
		Click("bLogin");
		Modal("密码错误(id:10304)，请重新尝试");
		Type("iPassword", "pass123");
		// A successful log-in needs a second of frames to reach main, which then shows the user's
		// current book and unit.
		Click("bLogin", 1);
		Assert.Equal("main", Engine.Scene);
		Assert.Equal("初中英语七年级上册\n第二单元", Text("tLesson"));

		Restart();
		// After a restart the saved name appears as text in place of the name field. bLeft swaps
		// it back to an empty field and bRight brings the saved name back.
		Assert.Equal("student1", Text("tUserName"));
		Assert.Null(Find("iUserName"));
		Click("bLeft");
		Assert.Null(Find("tUserName"));
		Assert.Equal("", Get<UnityEngine.UI.InputField>("iUserName").text);
		Click("bRight");
		Assert.Equal("student1", Text("tUserName"));
		Type("iPassword", "pass123");
		Click("bLogin", 1);
		Assert.Equal("main", Engine.Scene);
	}

	[Fact]
	public void RegisterChecksTheFieldsGetsACodeAndTheNewUserLogsIn()
	{
		Load("login", 2);
		Assert.Null(Find("pReg"));
		Click("bReg");
		Assert.NotNull(Find("pReg"));
		Click("bRegVcode");
		Modal("请输入你要注册的用户名");
		// A name needs six or more characters, all letters or digits: abc12 fails on length (5)
		// and abc_def1 fails on the underscore.
		foreach (string bad in new[] { "abc12", "abc_def1" })
		{
			Type("iRegName", bad);
			Click("bRegVcode");
			Modal("用户名只能包含字母和数字，并且不能小于6位。");
		}
		Type("iRegName", "newuser1");
		// A ten-digit phone number is refused; the accepted number further down has eleven digits.
		Type("iRegPhone", "1390000000");
		Click("bRegVcode");
		Modal("请输入正确的手机号");
		// With valid input, an existing name is refused only by the server.
		Type("iRegName", "student1");
		Type("iRegPhone", "13900000003");
		Click("bRegVcode");
		Modal("用户名已存在，换个用户名吧！");
		Type("iRegName", "newuser1");
		string code = SentCode("bRegVcode");
		Modal("验证码发送成功");
		// Once a code is sent the button is disabled and counts down. It shows 57 about 3.6 s
		// after the click (0.5 s click, 0.1 s message, 3 s wait).
		Assert.False(Get<UnityEngine.UI.Button>("bRegVcode").interactable);
		Engine.Wait(3);
		Assert.Equal("57", Get<UnityEngine.UI.Button>("bRegVcode").GetComponentInChildren<UnityEngine.UI.Text>().text);

		UnityEngine.UI.Toggle term = Get<UnityEngine.UI.Toggle>("toTerm");
		// Switching the terms toggle on and then off must leave OK disabled, so the toggle both
		// enables and disables the button.
		term.isOn = true;
		term.isOn = false;
		Assert.False(Get<UnityEngine.UI.Button>("bRegOk").interactable);
		term.isOn = true;
		// Mismatched passwords are caught before the code is checked; the server then refuses
		// 000000 as a wrong code.
		Type("iRegVcode", "000000");
		Type("iRegPwd", "secret1");
		Type("iRegPwd2", "secret2");
		Click("bRegOk");
		Modal("两次密码不一样");
		Type("iRegPwd2", "secret1");
		Click("bRegOk");
		Modal("验证码错误，请重新输入");
		Type("iRegVcode", code);
		Click("bRegOk");
		Modal("注册成功！请登录");
		Assert.Null(Find("pReg"));

		Click("bTerm");
		Assert.NotNull(Find("pTerm"));
		Click("bTermOk");
		Assert.Null(Find("pTerm"));

		Type("iUserName", "newuser1");
		Type("iPassword", "secret1");
		Click("bLogin", 1);
		// A newly registered user's first log-in goes to exammem instead of main, and the server
		// has kept the phone number given at registration.
		Assert.Equal("exammem", Engine.Scene);
		Assert.Equal("13900000003", Server("act=check&name=newuser1")["phone"].Value);
	}

	[Fact]
	public void ForgottenPasswordIsResetWithTheSentCode()
	{
		Load("login", 2);
		Click("bForget");
		Assert.NotNull(Find("pForget"));
		Click("bForgetReg");
		Modal("请输入您的用户名");
		Type("iForgetName", "student1");
		string code = SentCode("bForgetReg");
		Modal("验证码发送成功！");
		Type("iForgetReg", code);
		Type("iForgetPwd", "newpass1");
		Type("iForgetPwd2", "newpass2");
		Click("bForgetOk");
		Modal("两次密码输入请保持一致！");
		Type("iForgetPwd2", "newpass1");
		Click("bForgetOk");
		Modal("重置密码成功！");
		Assert.Null(Find("pForget"));
		// the code is the server's: one named in the request does not reset another user's password
		new WWW("http://www.word-app.example/api/userreg.php", Encoding.UTF8.GetBytes("act=forget&username=student3&vcode=123456&from=android_forget"));
		// The reset must be refused with error -5 even though the request just before named the
		// same code.
		Assert.Equal(-5, Server("act=reset&username=student3&pwd=hacked1&vcode=123456")["error"].AsInt);

		Type("iUserName", "student1");
		Type("iPassword", "pass123");
		// The old password now fails and the new one logs in.
		Click("bLogin");
		Modal("密码错误(id:10304)，请重新尝试");
		Type("iPassword", "newpass1");
		Click("bLogin", 1);
		Assert.Equal("main", Engine.Scene);
	}

	[Fact]
	public void NotActivatedUserCanSkipOrActivateWithTheSentCode()
	{
		Load("login", 2);
		Type("iUserName", "student2");
		Type("iPassword", "pass123");
		Click("bLogin");
		// This user is not activated, so log-in stops at the activation panel, which shows the
		// registered phone. bActiveNext skips activation and still reaches main.
		Assert.NotNull(Find("pActive"));
		Assert.Equal("注册手机号:13800000002", Text("tPhone"));
		Click("bActiveNext", 1);
		Assert.Equal("main", Engine.Scene);
		Assert.Equal("入门单词\n第一课 水果与动物", Text("tLesson"));

		Restart();
		Type("iPassword", "pass123");
		Click("bLogin");
		Assert.NotNull(Find("pActive"));
		string code = SentCode("bActiveSend");
		Modal("验证码发送成功");
		Assert.False(Get<UnityEngine.UI.Button>("bActiveSend").interactable);
		// A code different from the sent one is chosen by switching between two fixed values, so
		// the refusal (-27) is certain.
		Type("iCode", code == "111111" ? "222222" : "111111");
		Click("bActiveOk");
		Modal("激活失败(error id:-27)，请重新尝试");
		Type("iCode", code);
		Click("bActiveOk");
		// The panel closes before the success message appears, and closing that message with a
		// second of frames lands on main.
		Assert.Null(Find("pActive"));
		Modal("激活成功!", 1);
		Assert.Equal("main", Engine.Scene);

		Restart();
		Type("iPassword", "pass123");
		// Once the user is activated, the next log-in reaches main after a second.
		Click("bLogin", 1);
		Assert.Equal("main", Engine.Scene);
	}

	[Fact]
	public void QuitButtonAndEscapeEndTheProgram()
	{
		Load("login", 2);
		Click("bQuit");
		Assert.True(Engine.Quitting);
		Restart();
		Engine.PressKey(KeyCode.Escape);
		// The key is read during a frame, so a short wait follows the press before quitting is
		// checked.
		Engine.Wait(0.1);
		Assert.True(Engine.Quitting);
	}

	[Fact]
	public void TestScreenPlaysTheDownloadedClip()
	{
		Load("login", 2);
		// bTest on the login screen opens the test scene, where a button of the same name plays
		// the clip 1_1.mp3.
		Click("bTest");
		Assert.Equal("test", Engine.Scene);
		Click("bTest");
		AudioSource word = Get<AudioSource>("aWord");
		Assert.True(word.isPlaying);
		Assert.Equal("1_1.mp3", word.clip.name);
	}

	// A cached file whose md5 differs from the server's is fetched again.
	[Fact]
	public void ChangedCacheFileIsDownloadedAgain()
	{
		Load("login", 2);
		string sen = Path.Combine(Engine.DataPath, "w_sen.dat");
		string good = File.ReadAllText(sen);
		// The cached sentence file is replaced with a one-line table, compressed and
		// base64-encoded, whose md5 differs from the server's.
		File.WriteAllText(sen, Convert.ToBase64String(Ionic.Zlib.ZlibStream.CompressBuffer(Encoding.UTF8.GetBytes("1#旧#Old\r\n"))));
		Restart(0);
		List<string> msgs = StartFrames();
		// Only the changed file is fetched again. The sentence update message appears and the
		// phonetics one does not, the file ends equal to the saved copy, and 57 sentences load.
		Assert.Contains("检查到新版词库文件，正在更新例句", msgs);
		Assert.DoesNotContain("检查到新版词库文件，正在更新音标", msgs);
		Assert.Equal(good, File.ReadAllText(sen));
		Assert.Equal(57, AppData.SenList.Count);
		Assert.NotNull(Find("iUserName"));
	}

	// Server-side refusals the screens turn into messages.
	[Fact]
	public void CodeRequestsAndResetAreRefusedForUsedPhoneAndUnknownUser()
	{
		Load("login", 2);
		Click("bReg");
		Type("iRegName", "newuser2");
		Type("iRegPhone", "13800000001");
		Click("bRegVcode");
		// The server refuses a phone number already in use, and the code button stays usable.
		Modal("手机号已使用，请重新尝试");
		Assert.True(Get<UnityEngine.UI.Button>("bRegVcode").interactable);

		Click("bForget");
		Type("iForgetName", "nobody99");
		Click("bForgetReg");
		Modal("没有这个用户名，请重新尝试");
		Type("iForgetReg", "123456");
		Type("iForgetPwd", "newpass1");
		Type("iForgetPwd2", "newpass1");
		Click("bForgetOk");
		// An unknown name is refused both when a code is requested and at reset, and the forget
		// panel stays open.
		Modal("没有这个用户名，请重新尝试");
		Assert.NotNull(Find("pForget"));
	}
}
