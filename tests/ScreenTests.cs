// Book, dictionary, profile and report screens, reached from main after a real log-in.
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : AppTest
{
	// The book the server keeps for the logged-in user (what the next log-in starts with).
	static string ServerBookId() => Ask("userinfo.php", "act", "login")["book_id"].Value;

	/// <summary>
	/// Returns the name of the sprite a button shows, which is how these screens mark selected,
	/// free and disabled choices.
	/// </summary>
	static string Sprite(string button) => Get<Button>(button).image.overrideSprite.name;

	/// <summary>
	/// Bar lengths are read as the x of each bar's sizeDelta.
	/// </summary>
	static Vector2 Bar(string name) => Get<RectTransform>(name).sizeDelta;

	[Fact]
	public void ChoosingAPermittedBookLoadsItAndMainShowsIt()
	{
		LogIn();
		Click("bBook");
		// The user's lexicon shows as selected and the free one as free. Every other lexicon shows
		// as disabled, with its Button component turned off.
		Assert.Equal("bookjunior_select", Sprite("bJunior"));
		Assert.Equal("bookfree", Sprite("bFree"));
		foreach (string b in new[] { "bPrimary", "bSenior", "bCet4", "bCet6", "bToefl", "bPost", "bIelts" })
		{
			Assert.Equal("bookdisable", Sprite(b));
			Assert.False(Get<Button>(b).enabled, b);
		}
		// current book first and on; 10003 of the same lexicon is not permitted
		Assert.Equal("初中英语七年级上册", Find("item0").GetComponentInChildren<Text>().text);
		Assert.True(Get<Toggle>("item0").isOn);
		Assert.Equal("初中英语七年级下册", Find("item1").GetComponentInChildren<Text>().text);
		Assert.Null(Find("item2"));

		Get<Toggle>("item1").isOn = true;
		// The toggles act as a group: turning item1 on turns item0 off.
		Assert.False(Get<Toggle>("item0").isOn);
		// bOk saves the choice on the server and returns to main on the new book's first unit. On
		// the next visit the new book is listed first.
		Click("bOk", 0.5);
		Assert.Equal("main", Engine.Scene);
		Assert.Equal("初中英语七年级下册\n第一单元", Text("tLesson"));
		Assert.Equal("10002", ServerBookId());

		Click("bBook");
		Assert.Equal("初中英语七年级下册", Find("item0").GetComponentInChildren<Text>().text);
		Assert.Equal("初中英语七年级上册", Find("item1").GetComponentInChildren<Text>().text);

		// with the network down the choice fails with a message and the book stays
		Get<Toggle>("item1").isOn = true;
		StopBackend();
		Click("bOk", 0.5);
		// With the backend stopped, saving fails: a message appears, the waiting panel is closed
		// after it, and cancel returns to main with the lesson unchanged.
		Assert.Equal("网络连接失败，请检查网络再重新尝试", Modal());
		Click("button1");
		Assert.False(ModalWaitting.Instance().modalPanelObject.activeSelf);
		Click("bCancel");
		Assert.Equal("初中英语七年级下册\n第一单元", Text("tLesson"));
	}

	[Fact]
	public void AnotherLexiconListsItsBooksAndCancelKeepsTheBook()
	{
		LogIn();
		Click("bBook");
		// Another lexicon swaps the selected sprites and lists its single book; cancel keeps the
		// book both locally and on the server.
		Click("bFree");
		Assert.Equal("bookfree_select", Sprite("bFree"));
		Assert.Equal("bookjunior", Sprite("bJunior"));
		Assert.Equal("入门单词", Find("item0").GetComponentInChildren<Text>().text);
		Assert.Null(Find("item1"));
		Click("bCancel");
		Assert.Equal("main", Engine.Scene);
		Assert.Equal("初中英语七年级上册\n第二单元", Text("tLesson"));
		Assert.Equal(10001, Global.User.CurrentBookId);
		Assert.Equal("10001", ServerBookId());
	}

	[Fact]
	public void DictionaryFindsExactThenOtherCaseThenNothing()
	{
		LogIn();
		Click("bDict");
		Type("iWord", " book ");
		// The spaces around the query are ignored. The result shows both phonetic forms, the
		// senses separated by CRLF, and two sentences with the word in brackets, each followed by
		// its Chinese line.
		Click("bSearch");
		Assert.Null(Find("tTip"));
		Assert.NotNull(Find("pWord"));
		Assert.Equal("book", Text("tWord"));
		Assert.Equal("[bʊk] [bʊk]", Text("tIpa"));
		Assert.Equal("n. 书\r\nv. 预订", Text("tExplain"));
		Assert.Equal("I am reading a [book] about animals.\n我正在读一本关于动物的[书]。", Text("tSen1"));
		Assert.Equal("Please open your [book] to page ten.\n请把你的[书]翻到第十页。", Text("tSen2"));

		// An upper-case query finds the lower-case entry, and Return searches just as the button
		// does.
		Type("iWord", "APPLE");
		Engine.PressKey(KeyCode.Return);
		Engine.Wait(0.1);
		Assert.Equal("apple", Text("tWord"));
		Assert.Equal("[ˈæpl] [ˈæpəl]", Text("tIpa"));

		Type("iWord", "zzz");
		Engine.PressKey(KeyCode.Return);
		Engine.Wait(0.1);
		// A failed search hides the word panel, shows the not-found tip and empties the fields
		// instead of keeping the last result.
		Assert.Null(Find("pWord"));
		Assert.Equal("没有找到", Text("tTip"));
		Assert.Equal("", Text("tWord"));
		Assert.Equal("", Text("tSen1"));

		Assert.NotSame(Get<InputField>("iWord"), Engine.Selected);
		// Tab moves the focus to the search field when it was not already selected.
		Engine.PressKey(KeyCode.Tab);
		Engine.Wait(0.1);
		Assert.Same(Get<InputField>("iWord"), Engine.Selected);
		Click("bBack");
		Assert.Equal("main", Engine.Scene);
	}

	[Fact]
	public void DictionaryShowsOneOrNoIpaAndOneSentence()
	{
		LogIn();
		Click("bDict");
		Type("iWord", "colour");
		Click("bSearch");
		// A word with one phonetic form shows a single bracket pair. For colour the sentence
		// appears in tSen2.
		Assert.Equal("[ˈkʌlə(r)]", Text("tIpa"));
		Assert.Equal("Red is my favourite [colour].\n红色是我最喜欢的[颜色]。", Text("tSen2"));
		Type("iWord", "pe");
		Click("bSearch");
		// pe finds PE, which has no phonetic form, so tIpa is empty, and its single sentence
		// leaves tSen2 empty.
		Assert.Equal("PE", Text("tWord"));
		Assert.Equal("", Text("tIpa"));
		Assert.Equal("n. 体育(课)", Text("tExplain"));
		Assert.Equal("We have [PE] on Monday.\n我们星期一上[体育课]。", Text("tSen1"));
		Assert.Equal("", Text("tSen2"));
	}

	[Fact]
	public void ProfileShowsTheUserWithClassAndSchoolFiguresAndSwitchesTabs()
	{
		LogIn();
		// Half a second is enough for the profile reply to arrive and close the waiting panel.
		Click("bUser", 0.5);
		Assert.False(ModalWaitting.Instance().modalPanelObject.activeSelf);
		Assert.Equal("student1", Text("tName"));
		Assert.Equal("小明", Text("tNick"));
		Assert.Equal("男", Text("tSex"));
		Assert.Equal("2011/05/12", Text("tBirthday"));
		Assert.Equal("实验中学", Text("tSchool"));
		Assert.Equal("喜欢英语和足球", Text("tIntro"));
		// class 701 = student1, student2; school 7 adds student3 of class 702
		Assert.Contains("用户掌握的单词数：10\n用户所学的全部单词数：10 + 15\n\n本班平均掌握的单词数：5\n本班平均所学的全部单词数：5 + 10\n\n"
			+ "本校平均掌握的单词数：5\n本校平均所学的全部单词数：5 + 9\n", Text("tChart1"));
		Assert.EndsWith("用户的学习效率指数：12.4\n本班的平均学习效率指数：6.2\n本校平均的学习效率指数：10.1", Text("tChart1"));
		Assert.Equal("用户总有效时间(分钟)：48\n本班平均总有效时间(分钟)：28\n本校平均总有效时间(分钟)：23\n\n用户总学习时间(分钟)：61\n"
			+ "本班平均学习时间(分钟)：37\n本校平均学习时间(分钟)：30\n\n用户专注度(满值100)：83.2\n本班平均专注度(满值100)：72.9\n本校平均专注度(满值100)：75.2\n\n", Text("tChart2"));
		// one scale: the longest time (user's 3700 s) * 1.2 is 447 wide
		Assert.Equal(3700 / 4440f * 447, Bar("iBar1User2").x, 2);
		// 3700 × 1.2 = 4440, so the user's 2900 s bar is 2900 / 4440 × 447 ≈ 292 wide and the 3700
		// s bar ≈ 372.
		Assert.Equal(2900 / 4440f * 447, Bar("iBar1User1").x, 2);
		Assert.Equal(2250 / 4440f * 447, Bar("iBar1Class2").x, 2);
		Assert.Equal(1833 / 4440f * 447, Bar("iBar1School2").x, 2);
		// The first pie is drawn as two child slices.
		Assert.Equal(2, Find("pChart1Pie1").transform.childCount);

		Assert.NotNull(Find("pUser"));
		Click("bChart1");
		// Only the open tab's button shows tabNormal, and only that tab's panel exists.
		Assert.Equal(new[] { "tabDisable", "tabNormal", "tabDisable" }, new[] { Sprite("bUser"), Sprite("bChart1"), Sprite("bChart2") });
		Assert.NotNull(Find("pChart1"));
		Assert.Null(Find("pUser"));
		Click("bChart2");
		Assert.Equal(new[] { "tabDisable", "tabDisable", "tabNormal" }, new[] { Sprite("bUser"), Sprite("bChart1"), Sprite("bChart2") });
		Assert.NotNull(Find("pChart2"));
		Assert.Null(Find("pChart1"));
		Click("bUser");
		Assert.Equal(new[] { "tabNormal", "tabDisable", "tabDisable" }, new[] { Sprite("bUser"), Sprite("bChart1"), Sprite("bChart2") });
		Assert.NotNull(Find("pUser"));
		Assert.Null(Find("pChart2"));
		Click("bBack");
		Assert.Equal("main", Engine.Scene);
	}

	[Fact]
	public void ProfileWithoutSchoolShowsOnlyTheUsersFigures()
	{
		LogIn("student4");
		Click("bUser", 0.5);
		Assert.Equal("女", Text("tSex"));
		Assert.Equal("", Text("tSchool"));
		// A user without a school gets no class or school lines, and those bars have zero length.
		// The scale comes from the user's own longest time: 600 s × 1.2 = 720.
		Assert.Equal("用户掌握的单词数：3\n用户所学的全部单词数：3 + 6\n\n学习效率(平均每小时掌握单词数)\n用户的学习效率指数：22.5", Text("tChart1"));
		Assert.Equal("用户总有效时间(分钟)：8\n\n用户总学习时间(分钟)：10\n\n用户专注度(满值100)：90\n\n", Text("tChart2"));
		Assert.Equal(0, Bar("iBar1School1").x);
		Assert.Equal(0, Bar("iBar1Class2").x);
		Assert.Equal(480 / 720f * 447, Bar("iBar1User1").x, 2);
		Assert.Equal(600 / 720f * 447, Bar("iBar1User2").x, 2);
	}

	[Fact]
	public void ProfileRejectedByTheServerClosesTheWaitingPanelAndDrawsNothing()
	{
		LogIn();
		Global.User.PassWord = "wrong";
		// With a wrong stored password the server refuses the profile request. The waiting panel
		// still closes and the charts stay empty, while the name is still shown.
		Click("bUser", 0.5);
		Assert.False(ModalWaitting.Instance().modalPanelObject.activeSelf);
		Assert.Equal("", Text("tChart1"));
		Assert.Equal(0, Find("pChart1Pie1").transform.childCount);
		Assert.Equal("student1", Text("tName"));
	}

	[Fact]
	public void ReportWaitsForTheUsersPageThenShowsIt()
	{
		LogIn();
		Get<Button>("bData").onClick.Invoke();
		Engine.Frame();     // the data scene loads at the frame's end
		Engine.Frame();     // Start: waiting panel, page requested
		ModalWaitting waiting = ModalWaitting.Instance();
		UniWebView view = Object.FindObjectOfType<UniWebView>();
		Assert.True(waiting.modalPanelObject.activeSelf);
		Assert.Equal("正在生成学习报告...", waiting.question.text);
		// The page text is still null at this point, so the reply lands on the next frame.
		Assert.Null(view.text);
		Engine.Frame();
		Assert.False(waiting.modalPanelObject.activeSelf);
		// The page address ends with this user's id and a mode.
		Assert.StartsWith("http://info.example/report.php?id=1001&mode=", view.url);
		Assert.Contains("小明(student1) 的学习报告", view.text);
		Assert.Contains("<td>掌握单词数</td><td>10</td><td>本班平均 5</td>", view.text);
		Click("bBack");
		Assert.Equal("main", Engine.Scene);

		// with the network down the waiting panel gives way to a message that leads back
		StopBackend();
		Click("bData", 0.1);
		// With the backend stopped, the report fails within a tenth of a second: the waiting panel
		// closes, the failure message appears, and its button leads back to main.
		Assert.False(ModalWaitting.Instance().modalPanelObject.activeSelf);
		Assert.Equal("学习报告加载失败，请检查网络再重新尝试", Modal());
		Click("button1");
		Assert.Equal("main", Engine.Scene);
	}
}
