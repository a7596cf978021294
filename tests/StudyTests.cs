// The study screen's jobs: main -> study, the white, yellow, green and blue rounds, the end of a lesson,
// focus words, mnemonics and the assistant, run through the host's scenes against the in-process backend.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StudyTests : AppTest
{
	/// <summary>
	/// These shortcuts are read again on each use, so they always give the word and lesson
	/// currently on screen.
	/// </summary>
	static AppData.WordInfo Word => AppData.CurrentWord;
	static AppData.LessonInfo Lesson => Global.User.CurrentLesson;

	/// <summary>
	/// Loads the current book's records from the backend and returns the one for lessonId, or null
	/// when there is none, so a test can check what study saved.
	/// </summary>
	static JSONNode Record(int lessonId)
	{
		JSONNode list = Ask("userstudy.php", "act", "load", "book", Global.User.CurrentBookId.ToString())["lesson_list"];
		for (int i = 0; i < list.Count; i++)
			if (list[i]["lesson_id"].AsInt == lessonId)
				return list[i];
		return null;
	}

	// main -> book: the free book, whose lessons are new (white box)
	static void FreeBook()
	{
		Click("bBook");
		Click("bFree");
		// bOk gets a second to save the choice and return to main.
		Click("bOk", 1);
	}

	// A new start of the program on the same data folder, logging in as the saved user.
	static void Restart()
	{
		// This goes through the login scene, so it shows what a new start reloads: the saved name
		// is reused and only the password is typed.
		FreshStart();
		Load("login", 2);
		Type("iPassword", "pass123");
		Click("bLogin", 3);
	}

	// White box: past the point, a tap skips the spelling to the word shown for 5 s.
	static void ShowWord()
	{
		Engine.Wait(1.2);
		Engine.Tap();
		Engine.Wait(0.04);
	}

	static void Key(char c)
	{
		// KeyCode's letter values run in order from A, so the letter's offset from 'a' picks its
		// key: 'c' gives KeyCode.A + 2.
		Engine.PressKey(KeyCode.A + (char.ToLower(c) - 'a'));
		Engine.Wait(0.04);
	}

	// The letters behind tWord's blanks: from the word, or from the sentence being filled.
	static string Missing()
	{
		string shown = Text("tWord");
		// When tWord has the word's length it is a spelling puzzle; otherwise it is the first
		// sentence with its brackets removed. Each '_' at index i takes the answer's character at
		// i: 'ap_le' against 'apple' gives 'p'.
		string answer = shown.Length == Word.Word.Length ? Word.Word : Word.SenList[0].Eng.Replace("[", "").Replace("]", "");
		return string.Concat(shown.Select((c, i) => c == '_' ? answer[i].ToString() : ""));
	}

	/// <summary>
	/// Builds the expected sentence text: the English without brackets, a newline, then the
	/// Chinese.
	/// </summary>
	static string Sen(int i) => Word.SenList[i].Eng.Replace("[", "").Replace("]", "") + "\n" + Word.SenList[i].Chn;

	[Fact]
	public void WhiteBoxShowsEachWordThenExplainsPassesOrTimesOut()
	{
		LogIn();
		FreeBook();
		Assert.Equal("入门单词\n第一课 水果与动物", Text("tLesson"));
		Click("bStudy", 1.3);
		// The animation spells the word across Anima0's text children. A tap ends it and opens the
		// show panel with 5 seconds.
		Assert.Equal(Word.Word, string.Concat(Find("Anima0").GetComponentsInChildren<Text>().Select(t => t.text)));
		Engine.Tap();
		Engine.Wait(0.04);
		Assert.Null(Find("pAnima"));
		Assert.NotNull(Find("pShow"));
		Assert.Equal("5", Text("tSec"));

		Click("bYes");
		AppData.WordInfo first = Word;
		Assert.Equal(first.Explain, Text("tExplain"));
		Assert.Equal("[" + first.Ipauk + "]", Text("tIpa"));
		Assert.Equal(Sen(0), Text("tSen"));
		Click("bSen2");
		Assert.Equal(Sen(1), Text("tSen"));
		Click("bSpeak", 0.02);
		Assert.True(Get<AudioSource>("Sen2Source").isPlaying);
		Assert.Null(Find("pInfo"));
		Click("bInfo");
		Assert.NotNull(Find("pInfo"));
		Click("bInfoBack");
		Assert.Null(Find("pInfo"));
		Click("bKeySound");
		// The on or off icon is the second Image found under the button, and two clicks bring it
		// back to on.
		Assert.Equal("key_sound_off", Find("bKeySound").GetComponentsInChildren<Image>()[1].overrideSprite.name);
		Click("bKeySound");
		Assert.Equal("key_sound_on", Find("bKeySound").GetComponentsInChildren<Image>()[1].overrideSprite.name);

		// A wrong answer opens the pass panel and puts the word back 1 to 3 places ahead; bPass
		// moves on to the next word.
		Click("bWrong");
		Assert.NotNull(Find("pPass"));
		Assert.Equal("请仔细记忆这个单词", Text("tPass"));
		Assert.InRange(WordSort.GetQueue().IndexOf(first.WordId), 1, 3);
		Click("bPass");
		Assert.NotSame(first, Word);

		ShowWord();
		Click("bYes");
		AppData.WordInfo known = Word;
		Click("bRight");
		Assert.NotSame(known, Word);
		// After a word is answered right, no copy of it is left in the queue.
		Assert.DoesNotContain(known.WordId, WordSort.GetQueue());
		ShowWord();
		// bNo leads to the same panel and message as bWrong.
		Click("bNo");
		Assert.NotNull(Find("pPass"));
		Assert.Equal("请仔细记忆这个单词", Text("tPass"));
		Click("bPass");
		ShowWord();
		// Letting the 5 s run out also opens the pass panel, this time with the time-out message.
		Engine.Wait(5.1);
		Assert.NotNull(Find("pPass"));
		Assert.Equal("超时!", Text("tPass"));
	}

	[Fact]
	public void WhiteRoundEndSavesTheDayAndTheRecordThenContinuesToSpelling()
	{
		LogIn();
		FreeBook();
		Click("bStudy");
		// Answering every word right at first sight ends the white round.
		while (Find("pEnd") == null)
		{
			ShowWord();
			Click("bYes");
			Click("bRight");
		}
		Assert.NotNull(Find("bContinue"));
		Assert.Null(Find("bEndBack"));
		Assert.StartsWith("您今日使用时间为", Text("tEndTip"));
		// Lesson 301's record moves from box 2 to box 3 with every word complete, and the local
		// box list agrees.
		JSONNode rec = Record(301);
		Assert.Equal("3", rec["box_id"].Value);
		Assert.Equal("2", rec["old_box_id"].Value);
		Assert.Equal("all", rec["complete_word"].Value);
		Assert.Contains(AppData.LessonInBox, t => t.lesson_id == 301 && t.box_id == Global.LSTATUS_YELLOW);
		Assert.True(Global.User.TodayWhiteValidSec > 0);
		// The backend adds the day's white-box seconds to the 800 it already held.
		Assert.Equal(800 + Global.User.TodayWhiteValidSec, Ask("userdata.php", "act", "load")["valid_white"].AsInt);

		// yellow: some letters blank; backspace clears only typed letters
		Click("bContinue", 1.2);
		Assert.Equal(Global.LSTATUS_YELLOW, Lesson.BoxId);
		Assert.Equal("请正确拼写单词", Text("tSpell"));
		string blank = Text("tWord");
		Assert.InRange(blank.Count(c => c == '_'), 2, 3);
		Click("bBackspace");
		Assert.Equal(blank, Text("tWord"));
		// A letter other than the first missing one is typed and then removed, and the blanks must
		// come back exactly.
		Click(Missing()[0] == 'z' ? "bQ" : "bZ");
		Click("bBackspace");
		Assert.Equal(blank, Text("tWord"));
		foreach (char c in Missing())
			Click("b" + char.ToUpper(c), 0.02);
		Assert.Equal("拼写正确", Text("tPass"));
		Assert.Equal(Word.Word, Text("tWord"));
	}

	[Fact]
	public void FillAndGuessTakeLettersAndCountMistakesSpellClicksAndTimeouts()
	{
		LogIn();
		Click("bStudy", 1.2);
		// The user's current lesson is blue, so study asks for the bracketed word of the first
		// sentence, with the Chinese sentence as the hint.
		Assert.Equal(Global.LSTATUS_BLUE, Lesson.BoxId);
		Assert.Equal("请正确补全句子里的空白.", Text("tSpell"));
		Assert.Equal(Word.SenList[0].Chn, Text("tExplain"));
		string blank = Regex.Replace(Word.SenList[0].Eng, @"\[(.*?)\]", m => Regex.Replace(m.Groups[1].Value, "[A-Za-z]", "_"));
		Assert.Equal(blank, Text("tWord"));
		Key('q');
		Assert.NotEqual(blank, Text("tWord"));
		Click("bBackspace");
		Assert.Equal(blank, Text("tWord"));
		foreach (char c in Missing())
			Key(c);
		Assert.Equal("拼写正确", Text("tPass"));
		// A right fill marks the word complete in the lesson.
		Assert.Contains(Word.WordId, Lesson.CompleteWordList);

		Click("bPass", 1.2);
		AppData.WordInfo w = Word;
		blank = Text("tWord");
		string[] notes = { "错误一次,请正确拼写", "错误两次,请正确拼写" };
		// Three wrong fills use 'z', or 'q' where 'z' would be right. The first two show a
		// counting note and restore the blanks; the third shows the word in red text and keeps it
		// queued.
		for (int k = 0; k < 3; k++)
		{
			foreach (char c in Missing())
				Click(c == 'z' ? "bQ" : "bZ", 0.02);
			if (k < 2)
			{
				Assert.Equal(notes[k], Text("tSpell"));
				Assert.Equal(blank, Text("tWord"));
			}
		}
		Assert.Equal(w.Word, Text("tWord"));
		Assert.Equal("<color='red'>错三次，请看下面的正确例句</color>", Text("tPass"));
		Assert.Contains(w.WordId, WordSort.GetQueue());

		Func<int> wrongs = () => Lesson.WordList.First(x => x.WordId == w.WordId).WrongTimes;
		int before = wrongs();
		Click("bPass", 1.2);
		// bSpell gives up and counts one wrong answer. Waiting 31 s also ends in the pass panel
		// and counts another.
		Click("bSpell");
		Assert.Equal("请仔细记忆这个单词", Text("tPass"));
		Assert.Equal(before + 1, wrongs());
		Click("bPass", 1.2);
		Engine.Wait(31);
		Assert.NotNull(Find("pPass"));
		Assert.Equal(before + 2, wrongs());
		Click("bPass", 1.2);
		// Filling each remaining word right ends the lesson.
		while (Find("pEnd") == null)
		{
			foreach (char c in Missing())
				Key(c);
			Click("bPass", 1.2);
		}

		// green: the next due lesson's difficult word, every letter blank
		Click("bEndBack", 1);
		Assert.Equal("初中英语七年级上册\n第一单元", Text("tLesson"));
		Click("bStudy", 1.2);
		// The next lesson's difficult word, library, is blanked in full, with its meaning shown as
		// the hint.
		Assert.Equal("library", Word.Word);
		Assert.Equal("_______", Text("tWord"));
		Assert.Equal("n. 图书馆", Text("tExplain"));
		foreach (char c in Missing())
			Click("b" + char.ToUpper(c), 0.02);
		Assert.Equal("拼写正确", Text("tPass"));
	}

	[Fact]
	public void BackKeepsTheDoneWordsAndEndBackMovesTheLessonToItsNextBox()
	{
		LogIn();
		Click("bStudy", 1.2);
		int done = Word.WordId;
		foreach (char c in Missing())
			Key(c);
		Click("bPass", 1.2);
		Click("bSpell");
		// Takes a snapshot of each word's right and wrong counts plus the difficult and focus
		// lists, compared after the restart to show that all of it is saved and loaded back.
		Func<string> status = () => string.Join(";", Lesson.WordList.Select(w => w.WordId + "," + w.RightTimes + "," + w.WrongTimes))
			+ "|" + string.Join(",", Lesson.DifficultVocabulary) + "|" + string.Join(",", Lesson.FocusList);
		string saved = status();
		Click("bBack", 0.2);
		Assert.Equal("main", Engine.Scene);
		JSONNode rec = Record(102);
		// Back saves only the done word, with a trailing comma, and keeps the lesson in box 5.
		Assert.Equal(done + ",", rec["complete_word"].Value);
		Assert.Equal("5", rec["box_id"].Value);

		Restart();
		Assert.Equal("初中英语七年级上册\n第二单元", Text("tLesson"));
		// After the restart the record loaded from the server is the current lesson itself.
		Assert.Same(Global.User.RecordLesson, Lesson);
		Assert.Equal(new[] { done }, Lesson.CompleteWordList);
		Assert.Equal(saved, status());
		Click("bStudy", 1.2);
		while (Find("pEnd") == null)
		{
			foreach (char c in Missing())
				Key(c);
			Click("bPass", 1.2);
		}
		string tip = Text("tEndTip");
		// The end tip adds today's figures to the server's earlier totals of 10 words and 2900 s,
		// shown in minutes to one decimal: 2900 + 100 s gives 50.
		Assert.Contains("您今日掌握单词为" + Global.User.TodayCompleteWord + "个\n", tip);
		Assert.Contains("您总计掌握单词为" + (10 + Global.User.TodayCompleteWord) + "个\n", tip);
		Assert.Contains("您总计有效学习时间为" + Math.Round((2900 + Global.User.TodayValidSec) / 60.0f, 1) + "分\n", tip);

		Click("bEndBack", 1);
		Assert.Equal("初中英语七年级上册\n第一单元", Text("tLesson"));
		rec = Record(102);
		// End back moves lesson 102 from box 5 to box 6 with every word complete, and main moves
		// on to the first unit.
		Assert.Equal("6", rec["box_id"].Value);
		Assert.Equal("5", rec["old_box_id"].Value);
		Assert.Equal("all", rec["complete_word"].Value);
	}

	[Fact]
	public void FocusMarksAndUnmarksTheWordAndIsSavedWithTheLesson()
	{
		LogIn();
		Click("bStudy", 1.2);
		Image focus = Get<Image>("bFocus");
		for (int k = 0; k < 2; k++)
		{
			int id = Word.WordId;
			// The queue holds 17 and 19, and only 19 starts focused. bFocus toggles each one after
			// bSpell, so back saves word_mem as "17,".
			bool marked = id == 19;
			Assert.Equal(marked ? "focused" : "focus", focus.overrideSprite.name);
			Click("bSpell");
			Click("bFocus");
			Assert.Equal(marked ? "focus" : "focused", focus.overrideSprite.name);
			Assert.Equal(!marked, Lesson.IsWordFocus(id));
			if (k == 0)
				Click("bPass", 1.2);
		}
		Click("bBack", 0.2);
		Assert.Equal("17,", Record(102)["word_mem"].Value);

		// with the network down, back still leaves for main
		Click("bStudy", 1.2);
		Click("bSpell");
		StopBackend();
		// Back still returns to main when the save cannot reach the backend.
		Click("bBack", 0.2);
		Assert.Equal("main", Engine.Scene);
	}

	[Fact]
	public void MnemonicsShowByTypeListSharedOnesAndPostTheUsersOwn()
	{
		LogIn();
		FreeBook();
		Click("bStudy");
		ShowWord();
		// Words are passed until apple comes up.
		while (Word.Word != "apple")
		{
			Click("bYes");
			Click("bRight");
			ShowWord();
		}
		Click("bYes");
		Click("bMem");
		// bMem slides the mnemonic panel up. Each type button shows its title and tip and is
		// disabled while it is selected.
		Assert.Equal("隐藏助记法", Text("tMem"));
		Assert.Equal("study_pmem_up", Get<Animator>("aMem").state);
		Click("bMemH");
		Assert.Equal("谐音法:", Text("tMemTitle"));
		Assert.Equal("apple 读作“爱剖”：爱剖开吃的水果就是苹果", Text("tMemTip"));
		Assert.False(Get<Button>("bMemH").interactable);
		Click("bMemC");
		Assert.Equal("联想法:", Text("tMemTitle"));
		Click("bMemA");
		Assert.Equal("类比法:", Text("tMemTitle"));
		Click("bMemM");   // apple has none by word parts
		Assert.Equal("暂无:", Text("tMemTitle"));
		Assert.Equal("暂无", Text("tMemTip"));

		Assert.Null(Find("pMemShowN"));
		Click("bMemN");
		Assert.NotNull(Find("pMemShowN"));
		// The shared list gives contributor, adoption count and text. Choosing an entry closes the
		// list and shows that text as the chosen mnemonic.
		Assert.Equal(new[] { "贡献者:student2", "采纳数:4", "apple 像“爱剖”：把苹果一刀剖开，一人一半" },
			Find("MemItem(Clone)").GetComponentsInChildren<Text>().Select(t => t.text));
		Click("bNUse");
		Assert.Null(Find("pMemShowN"));
		Assert.Equal("网友记忆法:", Text("tMemTitle"));
		Assert.Equal("apple 像“爱剖”：把苹果一刀剖开，一人一半", Text("tMemTip"));

		Assert.Null(Find("pMemShowU"));
		Click("bMemU");
		Assert.NotNull(Find("pMemShowU"));
		Type("iMemU", "红红的苹果 a red apple");
		Click("bUUse");   // not posted yet: nothing of the user's to show or select
		Assert.Null(Find("pMemShowU"));
		Click("bMemU");
		Type("iMemU", "红红的苹果 a red apple");
		Click("bUPost");
		// Once the text is posted, bUUse shows the user's own mnemonic.
		Click("bUUse");
		Assert.Null(Find("pMemShowU"));
		Assert.Equal("我的记忆法:", Text("tMemTitle"));
		Assert.Equal("红红的苹果 a red apple", Text("tMemTip"));
		int mine = AppData.FindMemPostByCurrentUser().Id;
		// The right answer saves the choice. The server then holds the own mnemonic under user
		// 1001 with used 2, and shared mnemonic 13 still at 4.
		Click("bRight");

		JSONNode mems = Ask("wordmem.php", "act", "load", "word_ids", "1")["mem_list"];
		JSONNode own = null, shared = null;
		for (int i = 0; i < mems.Count; i++)
		{
			if (mems[i]["id"].AsInt == mine) own = mems[i];
			if (mems[i]["id"].AsInt == 13) shared = mems[i];
		}
		Assert.Equal("红红的苹果 a red apple", own["context"].Value);
		Assert.Equal("1001", own["user_id"].Value);
		Assert.Equal("2", own["used"].Value);
		Assert.Equal("4", shared["used"].Value);
	}

	[Fact]
	public void AssistantWelcomesByNicknameAndAMinuteIdlePausesUntilItsButton()
	{
		LogIn();
		FreeBook();
		Click("bStudy");
		// About 20 s in, the assistant plays its welcome and greets the user by nickname, with no
		// message yet. At about 60 s without input, the pause message opens.
		Engine.Wait(20.2);
		Assert.Equal("welcome", Get<Animator>("sA").state);
		Assert.Equal("小明，欢迎回来！今天也要认真背单词哦。", Text("tTalk"));
		Assert.Null(Modal());
		Engine.Wait(40.2);
		Assert.Equal("您长时间没有操作，计时暂停", Modal());
		int sec = Global.UserStatus.BackTimerSec;
		// While the message is open the back timer stays still; 20 s after the close it has grown
		// by exactly 20 and the assistant suggests a break.
		Engine.Wait(5);
		Assert.Equal(sec, Global.UserStatus.BackTimerSec);
		Click("button1", 20);
		Assert.Null(Modal());
		Assert.Equal(sec + 20, Global.UserStatus.BackTimerSec);
		Assert.Equal("break", Get<Animator>("sA").state);
		Assert.Equal("小明，你已经一分钟没有操作了，休息一下吧。", Text("tTalk"));
	}

	[Theory]
	[InlineData(0, 0, 2, false, 3)]   // follow book: white -> yellow
	[InlineData(0, 0, 6, false, 3)]   // complete -> yellow again
	[InlineData(0, 1, 2, false, 4)]   // quick book: white -> green
	[InlineData(0, 1, 4, false, 6)]   // quick book: green -> complete when nothing is difficult or focused
	[InlineData(0, 1, 4, true, 5)]    // ... else -> blue
	[InlineData(1, 0, 2, false, 4)]   // tried loop: white -> green when nothing is difficult or focused
	[InlineData(1, 0, 2, true, 3)]    // ... else -> yellow
	public void CompletingALessonMovesItToItsNextBox(int loop, int bookType, int box, bool difficult, int next)
	{
		AppData.LessonInfo l = new AppData.LessonInfo { StudyLoop = loop, BookType = bookType, BoxId = box };
		if (difficult)
			l.FocusList.Add(1);
		l.CompleteWordList.Add(1);
		// SetLessonComplete is private, so it is called by reflection on a new study component.
		// The next box depends on loop, book type and whether any word is focused, and the
		// complete list is emptied.
		typeof(study).GetMethod("SetLessonComplete", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(new GameObject("study").AddComponent<study>(), new object[] { l });
		Assert.Equal(next, l.BoxId);
		Assert.Empty(l.CompleteWordList);
	}
}
