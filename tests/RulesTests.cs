// Rules the study jobs rest on: WordSort's queue, Global's record and due-day readers, AppData's due lesson,
// joined as the program joins them: AppData filled by the real log-in from the server's .dat files and records.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests : AppTest
{
	// A lesson of words 21..25 with hard word 23 and focus word 24, as login.cs builds one.
	static AppData.LessonInfo Lesson(int bookType, int box, int loop)
	{
		// Lesson 103 of book 10001 with five words. bookType, box and loop are the inputs InitWord
		// uses to choose the first-pass queue, as the theory below checks.
		AppData.LessonInfo l = new AppData.LessonInfo { LessonId = 103, BookId = 10001, BookType = bookType, BoxId = box, StudyLoop = loop };
		for (int id = 21; id <= 25; id++)
			l.WordList.Add(new AppData.LessonInfo.TinyWordInfo { WordId = id });
		l.DifficultVocabulary.Add(23);
		l.FocusList.Add(24);
		return l;
	}

	/// <summary>
	/// Where order does not matter, the ids are sorted before comparing.
	/// </summary>
	static int[] Sorted(IEnumerable<int> ids) => ids.OrderBy(i => i).ToArray();

	static AppData.LessonInfo.TinyWordInfo Word(AppData.LessonInfo l, int id) => l.WordList.First(w => w.WordId == id);

	[Fact]
	public void LoginPicksTheDueBlueLessonAndQueuesOnlyItsHardAndFocusWords()
	{
		LogIn();
		AppData.LessonInfo lesson = Global.User.CurrentLesson;
		Assert.Equal(102, lesson.LessonId);           // blue, studied 2 days ago: due before green 101
		Assert.Equal(0, Global.GetStudyDays(lesson));
		WordSort.InitWord(lesson, Global.User.TrueMemoryEngine);
		// Of lesson 102's words, only 17 and 19 are queued: its hard word and its focus word.
		Assert.Equal(new[] { 17, 19 }, Sorted(WordSort.GetQueue()));
	}

	[Fact]
	public void NothingDueGivesTheFirstNewLessonInTheWhiteBox()
	{
		LogIn();
		// Setting now to lesson 101's study time leaves 102 one day away, so nothing is due. With
		// the current lesson cleared, SetLessonAbleStudy falls back to the first new lesson, 103,
		// in the white box.
		AppData.BelvotoNow = AppData.GetLessonById(101, 10001).StudyTime;   // the day 101 went green
		Global.User.CurrentLesson = null;
		Assert.Equal(1, Global.GetStudyDays(AppData.GetLessonById(102, 10001)));
		AppData.SetLessonAbleStudy();
		Assert.Equal(103, Global.User.CurrentLesson.LessonId);
		Assert.Equal(Global.LSTATUS_WHITE, Global.User.CurrentLesson.BoxId);
	}

	[Fact]
	public void DueCompleteLessonComesBackInTheYellowBox()
	{
		LogIn("student4");
		Assert.Equal(301, Global.User.CurrentLesson.LessonId);   // complete, studied 7 days ago
		Assert.Equal(Global.LSTATUS_YELLOW, Global.User.CurrentLesson.BoxId);
	}

	[Theory]
	[InlineData(0, Global.BLUEBOX, 0, false)]    // follow book: every word
	[InlineData(1, Global.WHITEBOX, 0, false)]   // quick book, white/yellow: every word
	[InlineData(1, Global.BLUEBOX, 0, true)]     // quick book, green/blue: hard and focus words only
	[InlineData(0, Global.YELLOWBOX, 1, false)]  // own loop, up to yellow: every word
	[InlineData(0, Global.GREENBOX, 1, true)]    // own loop, green/blue: hard and focus words only
	public void FirstPassQueuesByBookTypeBoxAndLoop(int bookType, int box, int loop, bool hardOnly)
	{
		WordSort.InitWord(Lesson(bookType, box, loop), 0);
		// The queue holds only 23 and 24 when the pass is limited to hard and focus words;
		// otherwise it holds all five words once each.
		Assert.Equal(hardOnly ? new[] { 23, 24 } : new[] { 21, 22, 23, 24, 25 }, Sorted(WordSort.GetQueue()));
	}

	[Fact]
	public void LaterPassQueuesEveryWordWithHardAndFocusWordsInFront()
	{
		AppData.LessonInfo lesson = Lesson(1, Global.BLUEBOX, 0);
		// One word already complete makes this a later pass. Every word is queued once, and hard
		// word 23 and focus word 24 get a second copy, with one copy of each at the front: 7
		// entries for 5 words.
		lesson.CompleteWordList.Add(21);
		WordSort.InitWord(lesson, 0);
		List<int> q = WordSort.GetQueue();
		Assert.Equal(new[] { 21, 22, 23, 23, 24, 24, 25 }, Sorted(q));
		Assert.Equal(new[] { 23, 24 }, Sorted(q.Take(2)));
	}

	[Fact]
	public void WrongAnswerComesBackWithinThreeWordsAndOnceMoreAtTheEndOnlyTheFirstTime()
	{
		AppData.LessonInfo lesson = Lesson(0, Global.WHITEBOX, 0);
		// With the hard list cleared, after a mistake the list holds only the wrong word.
		lesson.DifficultVocabulary.Clear();
		WordSort.InitWord(lesson, 0);
		List<int> before = WordSort.GetQueue().ToList();
		int a = before[0];
		// On a first mistake the word leaves the front of the queue, is reinserted at index 1 to 3
		// and is also appended at the end; the others keep their order. Its WrongTimes becomes 1
		// and it joins the hard words.
		WordSort.SetResult(a, false);
		List<int> q = WordSort.GetQueue();
		Assert.Equal(before.Skip(1), q.Where(i => i != a));
		Assert.Equal(a, q.Last());
		Assert.InRange(q.IndexOf(a), 1, 3);
		Assert.Equal(1, Word(lesson, a).WrongTimes);
		Assert.Equal(new[] { a }, lesson.DifficultVocabulary);

		// The other words are answered right until the wrong word is next again.
		while (WordSort.GetNextWord() != a)
			WordSort.SetResult(WordSort.GetNextWord(), true);
		WordSort.SetResult(a, false);                  // second mistake: back once, no extra copy
		// After the second mistake WordNumAfter must be 2 and WrongTimes 2, and the hard list must
		// not gain a duplicate.
		Assert.Equal(2, WordSort.WordNumAfter(a));
		Assert.Equal(2, Word(lesson, a).WrongTimes);
		Assert.Equal(new[] { a }, lesson.DifficultVocabulary);
	}

	[Fact]
	public void WordIsRememberedAndConvertedOnceWhenItsLastCopyIsAnsweredRight()
	{
		AppData.LessonInfo lesson = Lesson(0, Global.WHITEBOX, 0);
		WordSort.InitWord(lesson, 0);
		int a = WordSort.GetNextWord();
		WordSort.SetResult(a, false);
		Assert.False(WordSort.IsWordRemember(a));
		// After one mistake, a has two copies. Each turn copies study's right-answer handling and
		// also tries to convert a. The check shows a counts as converted only once WordSort treats
		// it as remembered, so answering its earlier copy right is not enough.
		for (int w = WordSort.GetNextWord(); w != 0; w = WordSort.GetNextWord())
		{
			// study.cs's right answer
			WordSort.SetResult(w, true);
			if (WordSort.IsWordRemember(w))
			{
				lesson.CompleteWordList.Add(w);
				Global.AddConverWord(w);
			}
			Global.AddConverWord(a);
			Assert.Equal(WordSort.IsWordRemember(a), Global.User.ConvertWordList.Contains(a));
		}
		Assert.Equal(new[] { 21, 22, 23, 24, 25 }, Sorted(lesson.CompleteWordList));
		Assert.Equal(new[] { 21, 22, 23, 24, 25 }, Sorted(Global.User.ConvertWordList));
		// Converting a on every turn still counts it once: 5 words and a day's count of 5. a was
		// answered right once per copy, and with the queue empty, SetResult returns -1.
		Assert.Equal(5, Global.User.TodayConvertWord);
		Assert.Equal(2, Word(lesson, a).RightTimes);
		Assert.Equal(-1, WordSort.SetResult(a, true));
	}

	[Fact]
	public void BookRecordKeepsTheFurthestOfRepeatedLessonsAndBuildsEachBooksHardWordsLesson()
	{
		LogIn();
		// Doubled braces are literal braces for string.Format. The five slots are lesson id, box,
		// day of September, study loop and word status.
		string row = "{{\"user_id\":\"1001\",\"book_id\":\"10001\",\"lesson_id\":\"{0}\",\"box_id\":\"{1}\",\"study_time\":\"2024-09-0{2} 10:00:00\","
			+ "\"study_loop\":\"{3}\",\"complete_word\":\"all\",\"word_array\":\"\",\"word_mem\":\"\",\"word_status\":\"{4}\",\"lesson_timer\":\"60\"}}";
		// Lesson 101 appears four times. The test expects the 2 September row to be kept (loop 1,
		// box 5), ahead of the box 4 row of loop 1 and the box 6 rows of loop 0.
		string reply = "{\"error\":0,\"lesson_list\":[" + string.Join(",",
			string.Format(row, 101, 6, 1, 0, ""), string.Format(row, 101, 4, 1, 1, ""), string.Format(row, 101, 5, 2, 1, ""),
			string.Format(row, 101, 6, 3, 0, ""), string.Format(row, 0, 2, 4, 0, "12,0,3,0;99,0,1,0;x;13,1,2,7;"),
			string.Format(row, 0, 3, 5, 0, "26,0,1,0;").Replace("10001", "10002")) + "]}";
		AppData.LessonInBox.Clear();
		Assert.Equal(0, Global.LoadBookRecord(reply));
		AppData.LessonInfo l101 = AppData.GetLessonById(101, 10001);
		Assert.Equal(Global.BLUEBOX, l101.BoxId);
		Assert.Equal(new DateTime(2024, 9, 2, 10, 0, 0), l101.StudyTime);
		// Rows with lesson id 0 are a book's hard-words lesson, named after the book. Their word
		// status items are separated by ';' and their fields by ','.
		AppData.LessonInfo hard = AppData.GetLessonById(0, 10001);
		Assert.Equal("初中英语七年级上册难点单词汇总", hard.LessonName);
		Assert.Equal(new[] { 12, 13 }, hard.WordList.Select(w => w.WordId));   // unknown and broken items skipped
		// For word 13, the item's fourth field, 7, becomes its mnemonic id, and box 2 gives the
		// white box.
		Assert.Equal(7, AppData.GetWordById(13).UseMemId);
		Assert.Equal(Global.WHITEBOX, hard.BoxId);
		Assert.Equal(Global.YELLOWBOX, AppData.GetLessonById(0, 10002).BoxId);   // each book's hard words lesson keeps its own record
		// LessonInBox gets one entry per book and lesson in the order first seen, with the repeats
		// of 101 merged.
		Assert.Equal(new[] { "10001:101", "10001:0", "10002:0" }, AppData.LessonInBox.Select(t => t.book_id + ":" + t.lesson_id));
		Assert.Null(Global.User.RecordLesson);

		// An error reply and blank text both return -1. A good reply with an empty list returns 0
		// and clears RecordLesson.
		Assert.Equal(-1, Global.LoadBookRecord("{\"error\":-4}"));
		Assert.Equal(-1, Global.LoadBookRecord(" "));
		Global.User.RecordLesson = l101;
		Assert.Equal(0, Global.LoadBookRecord("{\"error\":0,\"lesson_list\":[]}"));
		Assert.Null(Global.User.RecordLesson);
	}

	[Theory]
	[InlineData(Global.GREENBOX, 0, 0, 1)]
	[InlineData(Global.BLUEBOX, Global.BOOKTYPE_FOLLOW, 1, 1)]
	[InlineData(Global.BLUEBOX, Global.BOOKTYPE_QUICK, 1, 0)]
	[InlineData(Global.PURPLEBOX, Global.BOOKTYPE_QUICK, 8, -2)]
	[InlineData(Global.YELLOWBOX, 0, 5, 0)]
	[InlineData(Global.GREENBOX, 2, 0, 0)]
	public void StudyDaysLeftByBoxAndBookType(int box, int bookType, int daysAgo, int left)
	{
		// Now is 00:30 on 10 September and each study time is 23:00, so daysAgo counts calendar
		// days even when few hours have passed: 1 day ago is only 1.5 hours. For example, a purple
		// quick-book lesson studied 8 days ago is 2 days overdue.
		AppData.BelvotoNow = new DateTime(2024, 9, 10, 0, 30, 0);
		AppData.LessonInfo lesson = new AppData.LessonInfo { BoxId = box, BookType = bookType, StudyTime = new DateTime(2024, 9, 10 - daysAgo, 23, 0, 0) };
		Assert.Equal(left, Global.GetStudyDays(lesson));
	}
}
