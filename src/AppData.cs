/*
 * Holds the program's data in static lists: words, sentences, phonetics, books, lessons, box
 * entries and test records, along with the current word and the test choice. Lookups scan a list
 * and give its first match or null. WordInfo resolves its sentences and phonetics from the static
 * lists the first time they are read and keeps the result, so those lists must be filled first.
 * SetLessonAbleStudy picks the user's current lesson from the recorded lesson, the box (earliest
 * first after SortLessonInBox) or the lesson list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SimpleJSON;

//=============== 程序数据: 词库 课本 课程 测试 ===============
public class AppData
{
	//单词
	public class WordInfo
	{
		public int WordId;
		public string Word = "";
		public string Explain = "";
		public string SenText = "";			//例句id列表 "12,34"
		public AudioClip WordAudio = null;
		public int UseMemId = 0;				//0 未选 -1 用户记忆法
		public List<Mnemonic> MemList = new List<Mnemonic>();

		/// <summary>
		/// Null until SenList is first read. After that it is never rebuilt, so later changes to
		/// SenText or AppData.SenList are not seen.
		/// </summary>
		private List<SenInfo> senList;
		private WordIdInfo ipa;

		//例句 (按SenText从SenList取出)
		public List<SenInfo> SenList
		{
			get
			{
				if (senList == null)
				{
					senList = new List<SenInfo>();
					// Pieces that are not numbers are skipped, and ids with no sentence are
					// dropped. "12,,x,34" gives sentences 12 and 34 in that order, and a null
					// SenText gives an empty list.
					foreach (string text in (SenText ?? "").Split(','))
					{
						int senId;
						if (!int.TryParse(text, out senId))
							continue;
						foreach (SenInfo sen in AppData.SenList)
						{
							if (sen.SenId == senId)
							{
								senList.Add(sen);
								break;
							}
						}
					}
				}
				return senList;
			}
		}

		//音标 (来自音标数据)
		public string Ipauk
		{
			// Gives an empty string when no phonetic record has this WordId.
			get { return Ipa() == null ? "" : ipa.IpaUk; }
		}

		public string Ipaus
		{
			get { return Ipa() == null ? "" : ipa.IpaUs; }
		}

		/// <summary>
		/// Only a hit is kept. A word with no record scans WordIdList again on every read.
		/// </summary>
		private WordIdInfo Ipa()
		{
			if (ipa == null)
			{
				foreach (WordIdInfo info in WordIdList)
				{
					if (info.WordId == WordId)
					{
						ipa = info;
						break;
					}
				}
			}
			return ipa;
		}
	}

	//例句
	public class SenInfo
	{
		public int SenId;
		public string Chn = "";
		public string Eng = "";
		public AudioClip SenAudio = null;
	}

	//音标 拆分
	public class WordIdInfo
	{
		public int WordId;
		public string Word = "";
		public string IpaUk = "";
		public string IpaUs = "";
		public string Divide = "";
	}

	//课本
	public class BookInfo
	{
		public int BookId;
		public string BookName = "";
		public string BookIntro = "";
		public int LexiconId;
		public int BookVerId;
		public int BookType;
		public bool UserPermission;
	}

	//课程
	public class LessonInfo
	{
		public class TinyWordInfo
		{
			public int WordId;
			public int RightTimes;
			public int WrongTimes;
			public int MemId;
		}

		public int LessonId;
		public int BookId;
		public string BookPosition = "";
		public int LessonNumber;
		public string LessonName = "";
		public int BookType;
		public int BoxId = Global.INITBOX;
		public DateTime StudyTime;
		public int StudyLoop;
		public int LessonTimer;
		public List<TinyWordInfo> WordList = new List<TinyWordInfo>();
		public List<int> CompleteWordList = new List<int>();		//已完成单词
		public List<int> DifficultVocabulary = new List<int>();	//难点单词
		public List<int> FocusList = new List<int>();				//重点单词

		public bool IsWordComplete(int wordId)
		{
			return CompleteWordList.Contains(wordId);
		}

		public bool IsWordFocus(int wordId)
		{
			return FocusList.Contains(wordId);
		}

		//加入重点词 已存在返回1
		public int WordFocus(int wordId)
		{
			if (FocusList.Contains(wordId))
				return 1;
			FocusList.Add(wordId);
			return 0;
		}

		//删除重点词 不存在返回-1
		public int WordDelFocus(int wordId)
		{
			// Remove takes the first occurrence only. Since WordFocus keeps ids unique, that is
			// the only one.
			return FocusList.Remove(wordId) ? 0 : -1;
		}
	}

	//词盒中的课程
	public class TinyLessonInfo
	{
		public int box_id;
		public DateTime study_time;
		public int book_id;
		public int lesson_id;
	}

	//课程测试
	public class LessonTestInfo
	{
		public int book_id, lesson_id, test_id;
		public DateTime test_time;
		public int word_num, word_right, explain_num, explain_right, listen_num, listen_right, valid_exam_sec, total_exam_sec;
	}

	//课本测试
	public class BookTestInfo
	{
		public int book_id, test_id;
		public DateTime test_time;
		public int word_num, word_right, explain_num, explain_right, listen_num, listen_right, valid_exam_sec, total_exam_sec;
	}

	//助记法
	public class Mnemonic
	{
		public int Id;
		public string Word = "";
		public string Context = "";
		public bool IsShared;
		public int UserId;
		public int Used;
		public int OldUsed;
		public int MemType;
		public string UserName = "";
		public string NickName = "";
	}

	public static List<WordInfo> WordList = new List<WordInfo>();
	public static List<SenInfo> SenList = new List<SenInfo>();
	public static List<WordIdInfo> WordIdList = new List<WordIdInfo>();
	public static List<BookInfo> BookList = new List<BookInfo>();
	public static List<LessonInfo> LessonList = new List<LessonInfo>();
	public static List<TinyLessonInfo> LessonInBox = new List<TinyLessonInfo>();
	public static List<int> StudyWordList = new List<int>();
	public static List<LessonTestInfo> LessonTestList = new List<LessonTestInfo>();
	public static List<BookTestInfo> BookTestList = new List<BookTestInfo>();

	public static WordInfo CurrentWord = null;
	public static DateTime CurrentUserLoginTime;

	//服务器时间 (登录时设置), 两个名字同一个值
	public static DateTime BelvotoNow;
	public static DateTime MemoryerNow
	{
		get { return BelvotoNow; }
		set { BelvotoNow = value; }
	}

	//单词测试: 0 课本测试 1 课程测试
	public static int TestKind = 0;
	public static int TestLexiconId = 0;
	public static int TestBookId = 0;
	public static int TestLessonId = 0;

	//POST k=v&k=v
	public static WWW POST(string url, JSONStr pars)
	{
		// Values are sent exactly as added. The body is the UTF-8 bytes of "k=v&k=v", and passing
		// a body makes WWW send a POST.
		return new WWW(url, Encoding.UTF8.GetBytes(pars.ToUrlPar()));
	}

	public static WordInfo GetWordById(int wordId)
	{
		foreach (WordInfo word in WordList)
		{
			if (word.WordId == wordId)
				return word;
		}
		return null;
	}

	//bookId 0 匹配任何课本
	public static LessonInfo GetLessonById(int lessonId, int bookId)
	{
		foreach (LessonInfo lesson in LessonList)
		{
			// With bookId 0, GetLessonById(5, 0) gives the first lesson with id 5 from any book.
			if (lesson.LessonId == lessonId && (bookId == 0 || lesson.BookId == bookId))
				return lesson;
		}
		return null;
	}

	public static BookInfo GetBookById(int bookId)
	{
		foreach (BookInfo book in BookList)
		{
			if (book.BookId == bookId)
				return book;
		}
		return null;
	}

	//某课程的测试记录
	public static List<LessonTestInfo> GetLessonList(int bookId, int lessonId)
	{
		return LessonTestList.FindAll(t => t.book_id == bookId && t.lesson_id == lessonId);
	}

	//某课本的测试记录
	public static List<BookTestInfo> GetBookList(int bookId)
	{
		return BookTestList.FindAll(t => t.book_id == bookId);
	}

	//当前单词中当前用户的记忆法
	public static Mnemonic FindMemPostByCurrentUser()
	{
		// Needs CurrentWord and Global.User to be set, and gives the first mnemonic whose UserId
		// matches.
		foreach (Mnemonic mem in CurrentWord.MemList)
		{
			if (mem.UserId == Global.User.UserId)
				return mem;
		}
		return null;
	}

	public static WordIdInfo FindDivideInWordIdList(string word)
	{
		foreach (WordIdInfo info in WordIdList)
		{
			// Only the argument is lowercased. A stored Word with capitals, such as "Apple", never
			// matches.
			if (info.Word == word.ToLower())
				return info;
		}
		return null;
	}

	//按学习时间排序, 最早的在前
	public static void SortLessonInBox()
	{
		// Ties on study_time go by lesson_id: two lessons studied at the same time with ids 7 and
		// 3 give 3 first.
		LessonInBox.Sort((a, b) => a.study_time != b.study_time ? a.study_time.CompareTo(b.study_time) : a.lesson_id.CompareTo(b.lesson_id));
	}

	//没有当前课程时选一课: 学习中的课程, 否则当前课本中第一个到期的课程, 否则第一个新课程(放入白盒)
	public static void SetLessonAbleStudy()
	{
		if (Global.User.CurrentLesson != null)
			return;
		LessonInfo record = Global.User.RecordLesson;
		// The recorded lesson is resumed only while it belongs to the current book.
		if (record != null && record.BookId == Global.User.CurrentBookId)
		{
			Global.User.CurrentLesson = record;
			return;
		}
		foreach (TinyLessonInfo tiny in LessonInBox)
		{
			LessonInfo lesson = GetLessonById(tiny.lesson_id, tiny.book_id);
			// Takes the first due entry (GetStudyDays <= 0) in box order, which is earliest first
			// only after SortLessonInBox. A completed lesson that is due again goes back to
			// yellow.
			if (tiny.book_id == Global.User.CurrentBookId && lesson != null && Global.GetStudyDays(lesson) <= 0)
			{
				if (lesson.BoxId == Global.LSTATUS_COMPLETE)
					lesson.BoxId = Global.LSTATUS_YELLOW;
				Global.User.CurrentLesson = lesson;
				return;
			}
		}
		foreach (LessonInfo lesson in LessonList)
		{
			// A new lesson must be in the current book, have a nonzero id and not be in the box,
			// and it is taken in LessonList order. If none qualifies, CurrentLesson stays null.
			if (lesson.BookId == Global.User.CurrentBookId && lesson.LessonId != 0 && !LessonInBox.Exists(t => t.book_id == lesson.BookId && t.lesson_id == lesson.LessonId))
			{
				lesson.BoxId = Global.LSTATUS_WHITE;
				Global.User.CurrentLesson = lesson;
				return;
			}
		}
	}
}
