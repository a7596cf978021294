// Word test and memory test: reached from main or the first log-in, run against the in-process backend.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test reaches a scene through LogIn, Load or Register, then steers the app with clicks, taps
/// and waits on the engine clock and checks screen text; Report() reads back what the exam scenes
/// saved to the backend.
/// </summary>
public class ExamTests : AppTest
{
	// the question on screen: its page (the test keeps a word page and a result page per word)
	static examword.PageInfo Question() =>
		UnityEngine.Object.FindObjectOfType<examword>().PageList[2 * examword.TestWordId + 1];

	// fills the blanks on screen with the letter buttons; a wrong answer ends on a wrong letter
	static void Answer(bool right = true)
	{
		// Each '_' in the shown word picks the answer's letter at the same index, so the two
		// strings must line up: shown "b__" with answer "buy" gives u and y, clicked as bU then
		// bY. For a wrong answer only the last letter changes, to z, or to q when it already is z,
		// so it can never match.
		string shown = Text("tWord"), answer = Question().originContent.ToLower();
		List<char> letters = Enumerable.Range(0, shown.Length).Where(i => shown[i] == '_').Select(i => answer[i]).ToList();
		if (!right)
			letters[letters.Count - 1] = letters.Last() == 'z' ? 'q' : 'z';
		foreach (char c in letters)
			Click("b" + char.ToUpper(c), 0.02);
	}

	/// <summary>
	/// A GET through the WWW stub; Store.Report answers with only its failure message unless id and
	/// pwd match the stored user, so the asserts that find results also show the log-in kept the
	/// matching values.
	/// </summary>
	static string Report() =>
		new WWW("http://info.example/report.php?id=" + Global.User.UserId + "&mode=0&pwd=" + Global.User.PassWord).text;

	/// <summary>
	/// The expected end page: with num 15 and right 13 the ratio is 13/15, about 0.867, which P1
	/// formats with one decimal as 86.7 percent; the app's text must use the same format and
	/// culture to compare equal.
	/// </summary>
	static string EndPage(int num, int right) =>
		"总计测试单词数量为：" + num + "个\n其中正确数量为：" + right + "个\n正确率为：" + ((float)right / num).ToString("P1") + "\n点击屏幕结束测试";

	static void Tap(double seconds = 0.1)
	{
		Engine.Tap();
		Engine.Wait(seconds);
	}

	[Fact]
	public void BookTestAsksTheBooksWordsAndSavesTheResult()
	{
		LogIn();
		Click("bBookTest", 2);
		Assert.Equal("examword", Engine.Scene);
		Assert.Contains("以判断您对本册书单词的掌握情况", Text("tIntro"));
		Tap();
		// PageMode 1 marks the word pages in PageList; ids 11 to 25 are the fifteen words of the
		// book, sorted so the check ignores their order.
		List<int> asked = UnityEngine.Object.FindObjectOfType<examword>().PageList.Where(p => p.PageMode == 1).Select(p => p.WordId).ToList();
		Assert.Equal(Enumerable.Range(11, 15), asked.OrderBy(i => i));
		Assert.Equal("题目 - 1/15", Text("tCount"));
		// The countdown starts at 15 seconds, so the Wait(16) below outlasts it.
		Assert.Equal("15", Text("tSec"));
		examword.PageInfo q = Question();
		Assert.Equal(q.fillContent, Text("tWord"));
		Assert.Equal(q.WordInfo.SenList[0].Chn, Text("tExplain"));
		AudioSource audio = Get<AudioSource>("pageAudio");
		Assert.Equal(q.WordInfo.SenList[0].SenId + ".mp3", audio.clip.name);
		// After a second the sentence audio is still not playing; it starts only from bPlay.
		Engine.Wait(1);
		Assert.False(audio.isPlaying);
		Click("bPlay");
		Assert.True(audio.isPlaying);

		Answer();
		Assert.Equal("正确！\n\n\n", Text("tIntro"));
		Assert.Equal(q.originContent, Text("tWord"));
		// The verdict stays about three seconds before the next question; 3.1 passes it with a
		// margin.
		Engine.Wait(3.1);
		Assert.Equal("题目 - 2/15", Text("tCount"));
		Answer(false);
		Assert.Equal("错误！正确答案是：\n\n\n", Text("tIntro"));
		Engine.Wait(3.1);
		// The third question's page, read now so its answer can be compared with the word shown
		// after the timeout.
		q = Question();
		Engine.Wait(16);
		Assert.Equal("超时！正确答案是：\n\n\n", Text("tIntro"));
		Assert.Equal(q.originContent, Text("tWord"));
		Engine.Wait(3);
		// Questions 4 to 15 are answered right; with the first right, the second wrong and the
		// third timed out this makes 13 of 15.
		for (int i = 3; i < 15; i++)
		{
			Assert.Equal("题目 - " + (i + 1) + "/15", Text("tCount"));
			Answer();
			Engine.Wait(3.1);
		}
		Assert.Equal(EndPage(15, 13), Text("tIntro"));
		// Frame lets the first tap start the save before the second tap arrives.
		Engine.Tap();
		Engine.Frame();
		Tap(0.5);       // a second tap while saving saves nothing more
		Assert.Equal("main", Engine.Scene);
		// Store.Act adds an exam row for each savebook request, so exactly one match shows the
		// second tap saved nothing.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(Report(), "词书测试：13/15"));
	}

	[Fact]
	public void QuitPausesTheCountdownResumesItOrLeavesForMain()
	{
		LogIn();
		Click("bLessonTest", 2);
		Tap();
		// The wait leaves a countdown value below 15 to compare; with pQuit open five seconds must
		// not lower it, and after bQuitNo two seconds must.
		Engine.Wait(3);
		string sec = Text("tSec");
		Click("bQuit");
		Assert.NotNull(Find("pQuit"));
		Engine.Wait(5);
		Assert.Equal(sec, Text("tSec"));
		Click("bQuitNo");
		Assert.Null(Find("pQuit"));
		Engine.Wait(2);
		Assert.True(int.Parse(Text("tSec")) < int.Parse(sec));
		Click("bQuit");
		Click("bQuitYes");
		Assert.Equal("main", Engine.Scene);
		// Leaving through bQuitYes saves no lesson result, so the report lists no lesson test.
		Assert.DoesNotContain("课程测试", Report());

		// the memory test's quit panel
		Load("exammem");
		Tap();
		Click("bQuit");
		Assert.NotNull(Find("pQuit"));
		Click("bQuitYes");
		Assert.Equal("main", Engine.Scene);
	}

	/// <summary>
	/// Spell maps the last line of a spelling question to the word to type; Right holds the correct
	/// answers of the choice questions, matched by the end of the choice text.
	/// </summary>
	static readonly Dictionary<string, string> Spell = new Dictionary<string, string> { ["魔法师"] = "circe", ["水神"] = "oceanus",
		["过剩的，剩余的"] = "surplus", ["固若金汤的，无法攻破的"] = "impregnable", ["美丽"] = "metis", ["死神"] = "thanatos" };
	static readonly string[] Right = { "centripetal", "discreet", "stalagmite", "Zeus", "Medusa", "Prometheus", "Mnemosyne" };

	// a new user as login's bReg flow makes one, with the code the server sends
	static void Register(string name)
	{
		// The username and pwd pass Store.Register's check of six or more letters, digits or
		// underscores, and the phone its eleven-digit check; the from field is not read by Store.
		string code = SentCode(() => Post("act=send&username=" + name + "&phone=13900000123&from=android_reg"));
		Post("act=reg&username=" + name + "&pwd=secret12&phone=13900000123&vcode=" + code + "&from=soft");
	}

	/// <summary>
	/// The backend parses a POST body into form fields the same way as a query string.
	/// </summary>
	static void Post(string body) => new WWW("http://www.word-app.example/api/userreg.php", Encoding.UTF8.GetBytes(body));

	// pages through the memory test up to its score page; answer = false leaves every question to time out
	static List<string> RunMemoryTest(bool answer)
	{
		List<string> seen = new List<string>();
		// Runs until the score page; the 2000-step cap ends the loop if that page never comes, and
		// the null check covers frames without tIntro.
		for (int i = 0; i < 2000 && Text("tIntro")?.StartsWith("测试结束") != true; i++)
		{
			string intro = Text("tIntro");
			// The branches go by what is on screen: the start button, a tap-through page without
			// countdown, an arithmetic item whose second choice reads 正确, a choice item, a
			// spelling item, or else a wait.
			if (Find("bStart") != null)
				Click("bStart");
			else if (intro != null && intro.Contains("点击屏幕") && Find("tSec") == null)
				Tap();
			else if (answer && Text("tChoice2") == "正确")
			{
				// The intro reads like "7 - 2 = 5": t[0] and t[2] are the operands, t[1] the sign
				// and t[4] the stated result; 7 - 2 equals 5, so tChoice2 is clicked, otherwise
				// tChoice4.
				string[] t = intro.Split(' ');
				int x = int.Parse(t[0]), y = int.Parse(t[2]);
				Click((t[1] == "+" ? x + y : x - y) == int.Parse(t[4]) ? "tChoice2" : "tChoice4");
				seen.Add(intro + " " + Text("tIntro"));
			}
			else if (answer && Find("tChoice1") != null)
			{
				// The choice clicked is the visible one whose text ends with a word from Right;
				// the picture name is kept so the asserts can check which picture went with it.
				string choice = new[] { "tChoice1", "tChoice2", "tChoice3" }.First(c => Find(c) != null && Right.Any(Text(c).EndsWith));
				seen.Add(Text(choice) + (Find("iPic") != null ? " " + Get<Image>("iPic").overrideSprite.name : ""));
				Click(choice);
				seen.Add(Text("tIntro"));
			}
			else if (answer && Find("tQuestion") != null)
			{
				// The answer is recorded before Z, after it and after Backspace, to show a letter
				// filling the first blank and going away; thanatos is typed as thanatoz, so one
				// spelled word is wrong.
				string word = Spell[Text("tQuestion").Split('\n').Last()];
				seen.Add(Text("tAnswer"));
				Click("bZ");
				seen.Add(Text("tAnswer"));
				Click("bBackspace");
				seen.Add(Text("tAnswer"));
				if (word == "thanatos")
					word = "thanatoz";
				foreach (char c in word)
					Click("b" + char.ToUpper(c), 0.02);
				seen.Add(Text("tIntro"));
			}
			else
			{
				// Any other page is logged once, then half a second passes.
				if (intro != null && !seen.Contains(intro))
					seen.Add(intro);
				Engine.Wait(0.5);
			}
		}
		return seen;
	}

	[Fact]
	public void MemoryTestAfterTheFirstLogInAssignsAnEngineFromTheWordRate()
	{
		Register("memtest01");
		LogIn("memtest01", "secret12");
		Assert.Equal("exammem", Engine.Scene);
		Assert.EndsWith("（点击屏幕进入下一页）", Text("tIntro"));
		Tap();
		Assert.EndsWith("点击开始键开始测试", Text("tIntro"));
		Click("bStart");
		Tap();
		Assert.Equal("zeus", Get<Image>("iPic").overrideSprite.name);
		Assert.Equal("Zeus\n宙斯", Text("tTip"));
		Assert.Equal("15", Text("tSec"));
		Engine.Wait(2);
		Click("bQuit");
		Engine.Wait(5);
		Assert.Equal("13", Text("tSec"));
		Click("bQuitNo");
		Engine.Wait(2);
		Assert.Equal("10", Text("tSec"));

		List<string> seen = RunMemoryTest(true);
		Assert.Contains("circe（魔法师）\n记忆方法：\n编码：circle（圆）去掉l（一个人）\n联想：魔法师能够将圆里面的人变消失。", seen);
		// All 45 arithmetic items answered right give the 100 percent distractor rate checked
		// below.
		Assert.Equal(45, seen.Count(s => s.EndsWith(" 正确")));
		int typed = seen.IndexOf("z____");
		Assert.Equal(new[] { "_____", "z____", "_____" }, seen.Skip(typed - 1).Take(3));
		Assert.Contains("正确\n正确答案是:\ncirce", seen);
		Assert.Contains("错误\n正确答案是:\nthanatos", seen);
		Assert.Contains("1.   centripetal", seen);
		Assert.Contains("2.   Medusa medusa", seen);
		// 12 of 13 words right, the one miss being the misspelled thanatos.
		Assert.Equal("测试结束，您的成绩为：\n干扰物正确率为 " + 1f.ToString("P1") + "\n单词正确率为 " + (12f / 13).ToString("P1") + "\n点击屏幕继续", Text("tIntro"));
		Tap();
		// With these rates the engine must be one of 1 to 5; the unanswered run in the last test
		// must give 16 to 20.
		Assert.InRange(Global.User.MemoryEngine, 1, 5);
		Assert.Contains("您将要使用的是 " + Global.ENGINE_LIST[Global.User.MemoryEngine] + " 号记忆引擎", Text("tIntro"));
		Tap();
		Assert.Equal("main", Engine.Scene);
		Assert.Equal("入门单词\n第一课 水果与动物", Text("tLesson"));
	}

	[Fact]
	public void LessonTestBlanksTheBracketedWordTheWordInAPlainSentenceOrAllButItsFirstLetterAndSavesTheResult()
	{
		LogIn();
		// Lesson 302 is set directly and main reloaded so that bLessonTest tests that lesson.
		Global.User.CurrentLesson = AppData.GetLessonById(302, 0);
		Load("main");
		Click("bLessonTest", 2);
		Assert.Contains("以判断您对本课程单词的掌握情况", Text("tIntro"));
		Tap();
		List<int> asked = UnityEngine.Object.FindObjectOfType<examword>().PageList.Where(p => p.PageMode == 1).Select(p => p.WordId).ToList();
		Assert.Equal(new[] { 6, 7, 8, 9, 10, 28, 29 }, asked.OrderBy(i => i));
		// One word of each blank form: a bracketed word in the Chinese sentence, a word in a plain
		// sentence, and a bare word with all but its first letter blanked, each with the clip it
		// must play.
		var forms = new Dictionary<int, string[]> {
			[9] = new[] { "Please give me a glass of _____.", "请给我一杯[水]。", "91.mp3" },
			[28] = new[] { "I drink a glass of ______ juice every morning.", "我每天早上喝一杯橙汁。", "281.mp3" },
			[29] = new[] { "b__", "v. 买", "29.mp3" } };
		for (int i = 0; i < 7; i++)
		{
			examword.PageInfo q = Question();
			string shown = Text("tWord");
			if (forms.TryGetValue(q.WordId, out string[] form))
				Assert.Equal(form, new[] { shown, Text("tExplain"), Get<AudioSource>("pageAudio").clip.name });
			// Typing a letter that differs from the first blank's answer and then Backspace must
			// change the word and restore it.
			char first = q.originContent[shown.IndexOf('_')];
			Click(first == 'z' ? "bQ" : "bZ");
			Assert.NotEqual(shown, Text("tWord"));
			Click("bBackspace");
			Assert.Equal(shown, Text("tWord"));
			Answer();
			Assert.Equal("正确！\n\n\n", Text("tIntro"));
			Engine.Wait(3.1);
		}
		Assert.Equal(EndPage(7, 7), Text("tIntro"));
		Tap(0.5);
		Assert.Equal("main", Engine.Scene);
		string report = Report();
		Assert.Contains("课程测试：7/7", report);
		Assert.DoesNotContain("词书测试", report);
	}

	[Fact]
	public void MemoryTestLeftUnansweredTimesOutEveryQuestionAndAssignsTheLastEngines()
	{
		LogIn();
		Load("exammem");
		// Every question is left to time out, so both rates end at zero.
		List<string> seen = RunMemoryTest(false);
		Assert.Contains("超时", seen);
		Assert.Contains("超时\n正确答案是:\ncirce", seen);
		Assert.Contains("超时\n正确答案是:\nmnemosyne", seen);
		Assert.Equal("测试结束，您的成绩为：\n干扰物正确率为 " + 0f.ToString("P1") + "\n单词正确率为 " + 0f.ToString("P1") + "\n点击屏幕继续", Text("tIntro"));
		Tap();
		Assert.InRange(Global.User.MemoryEngine, 16, 20);
		Assert.Contains(" " + Global.ENGINE_LIST[Global.User.MemoryEngine] + " 号记忆引擎", Text("tIntro"));
	}
}
