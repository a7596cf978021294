/*
 * Holds the app's process-wide state and fixed codes as static members, and turns server replies
 * into that state. The parsers (EndBook, LoadBookRecord, PostMem, Login and the bar loaders) take
 * a raw reply string and return 0 on success or a negative code on failure. On success they write
 * into AppData lists and the nested User fields. The save methods read those same User and lesson
 * fields back and build form posts to Server. Word progress travels in one text format both ways:
 * entries of id, right count, wrong count and memory method joined by ';'. SaveLessonRecord writes
 * that format and EndBook and LoadBookRecord read it back.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using System.Text;
using UnityEngine.Networking;
using SimpleJSON;




//=============== Static public data for the system .对比Android/Iphone 20150201 ===============
public class Global
{
	//=============== 版本 ===============
	public static int MajorVer = 0;
	public static int MinorVer = 0;
	public static int RevisionVer = 0;
	public static string SoftName = "word";

	//=============== Debug Mode ===============
	public static int DebugMode = 0;				//0 Release 1 Debug
	
	public static readonly string DebugFile = "config.txt";		//调试配置文档路径
	public static int DebugDayNum = 0;				//调试学习天数
	//欢迎窗口图片
	public static Texture2D Welcome= null;
	public static string WebServer = "http://www.word-app.example/api/";			//网站服务器 注册 找回密码
	/// <summary>
	/// Base address for the requests built here; SaveUserDayStatistic and SaveLessonRecord each
	/// append their own script name to it.
	/// </summary>
	public static string Server = "http://203.0.113.10/api/word/";					//服务器端
	public static string DataServer = "http://www.word-app.example/api/word/";				//数据服务器
	public static string VoiceServer = "http://voice.word-app.example/";	//声音数据服务器

	public const int TIME_SCALE = 20;

	//=============== 盒子类型 ===============
	public const int INITBOX = 0;			//初始盒
	/// <summary>
	/// These box codes double as the lesson statuses below and as the BoxId values that
	/// GetStudyDays switches on.
	/// </summary>
	public const int ALLBOX = 1;			//全部
	public const int WHITEBOX = 2;			//白
	public const int YELLOWBOX = 3;			//黄
	public const int GREENBOX = 4;			//绿
	public const int BLUEBOX = 5;			//蓝
	public const int PURPLEBOX = 6;		//紫

	//=============== 课程状态(词盒的另一名字) ===============
	public const int LSTATUS_WHITE = WHITEBOX;
	public const int LSTATUS_YELLOW = YELLOWBOX;
	public const int LSTATUS_GREEN = GREENBOX;
	public const int LSTATUS_BLUE = BLUEBOX;
	public const int LSTATUS_COMPLETE = PURPLEBOX;

	//=============== 词汇量 ===============
	public const int FREE_BOOK_ID = 30001;//入门单词
	/// <summary>
	/// Each LEXICON_ value is the index of its name in LEXICON_LIST: LEXICON_CET4 = 4 selects
	/// "cet4" and LEXICON_FREE = 3 selects "free", while index 0 is unused.
	/// </summary>
	public const int LEXICON_FREE = 3;
	public const int LEXICON_PRIMARY = 5;
	public const int LEXICON_JUNIOR = 1;
	public const int LEXICON_SENIOR = 2;
	public const int LEXICON_CET4 = 4;
	public const int LEXICON_CET6 = 6;
	public const int LEXICON_POST = 7;
	public const int LEXICON_IELTS = 8;
	public const int LEXICON_TOEFL = 9;

	//=============== 平台 ===============
	public const string PLATFORM_WIN = "win";
	public const string PLATFORM_ANDROID = "android";
	public const string PLATFORM_IPHONE = "iphone";
	public const string PLATFORM_IPAD = "ipad";
	public const string PLATFORM_EDITOR = "editor";

	public const int CLIENT_TYPE_WIN = 1;
	public const int CLIENT_TYPE_ANDROID = 2;
	public const int CLIENT_TYPE_IPHONE = 3;
	public const int CLIENT_TYPE_IPAD = 4;
	public const int CLIENT_TYPE_EDITOR = 99;

	/// <summary>
	/// Starts as the Windows name, and ClinetType starts at 0, which matches none of the
	/// CLIENT_TYPE_ codes until something assigns one.
	/// </summary>
	public static string Platform = PLATFORM_WIN;				//平台名
	public static int ClinetType = 0;						//客户端标示

	public static int IsFirstLogin = 0;
	public static int StartIn = 0;

	//=============== 助教 ===============
	public const string ASSISTANT_WANZI = "AssistantWanzi";	//王子
	public const string ASSISTANT_FUZI = "AssistantFuzi";	//夫子  狐狸
	public const string ASSISTANT_LILY = "AssistantLily";	//莉莉
	public const string ASSISTANT_BOBO = "AssistantBobo";	//博博

	//=============== Engine List ===============
	public const int ENGINE_NORMAL = 0;//NORMAL	//标准模式
	public const int ENGINE_ONE_1 = 1;//A01	//发现多义词
	public const int ENGINE_ONE_2 = 2;//A02	//集中发现多义词
	public const int ENGINE_ONE_3 = 3;//A03	//集中发现多义词同义词
	public const int ENGINE_ONE_4 = 4;//A04	//发现多义词同义词
	public const int ENGINE_ONE_5 = 5;//A05	//发现多义词同义词
	public const int ENGINE_TWO_1 = 6;//B01	//发现同义词
	public const int ENGINE_TWO_2 = 7;//B02	//集中发现同义词
	public const int ENGINE_TWO_3 = 8;//B03	//集中发现同义词
	public const int ENGINE_TWO_4 = 9;//B04	//发现同义词
	public const int ENGINE_TWO_5 = 10;//B05	//发现同义词
	public const int ENGINE_THREE_1 = 11;//C01	//无特定同义词
	public const int ENGINE_THREE_2 = 12;//C02	//集中发现同义词
	public const int ENGINE_THREE_3 = 13;//C03	//集中发现同义词
	public const int ENGINE_THREE_4 = 14;//C04	//发现同义词
	public const int ENGINE_THREE_5 = 15;//C05	//发现同义词
	public const int ENGINE_FOUR_1 = 16;//D01	//自测发现词
	public const int ENGINE_FOUR_2 = 17;//D02	//集中自测发现词
	public const int ENGINE_FOUR_3 = 18;//D03	//集中自测发现词
	public const int ENGINE_FOUR_4 = 19;//D04	//发现同义词
	public const int ENGINE_FOUR_5 = 20;//D05	//发现同义词
	//=============== 记忆法类型 ===============
	public const int MEM_HOMOPHONIC = 1;	//谐音记忆
	public const int MEM_CODING = 2;		//字母编码
	public const int MEM_MORPHEME = 3;		//词素记忆 词缀法
	public const int MEM_ANALOGY = 4;		//词的侧写联想对比法 解词法；侧写联想对比法
	public const int MEM_NET = 5;			//网络无错记忆
	public const int MEM_USER = 6;			//用户自编记忆

	//=============== 书本类型 ===============
	public const int BOOKTYPE_FOLLOW = 0;			//跟背
	public const int BOOKTYPE_QUICK = 1;			//速背

	//=============== 学习单词相关 ===============
	public const string BUTTON_WRONG = "w";			//错误
	public const string BUTTON_RIGHT = "r";			//正确
	public const string BUTTON_YES = "y";			//重要
	public const string BUTTON_NO = "n";			//非重要
	public const string BUTTON_PASS = "p";			//跳过
	public const string BUTTON_CANT = "c";			//拼不出
	public const string BUTTON_OUTTIME = "o";		//超时
	public const string BUTTON_SPELLRIGHT = "s";	//拼写正确
	public const string BUTTON_SPELLWRONG = "e";	//拼写错误

	public static int FirstWhite = 0;		//没见过白盒时的引导
	public static int FirstYellow = 0;		//没见过黄盒时的引导
	public static int FirstGreen = 0;		//没见过绿盒时的引导
	public static int FirstBlue = 0;		//没见过蓝盒时的引导
	public static int FirstPurple = 0;		//没见过紫盒时的引导
	public static int FirstNetMem = 0;		//没见过记忆法时的引导
	public static int FirstUserMem = 0;		//没见过用户记忆法时的引导
	public static int FirstMem = 0;		//没见过记忆法时的引导 co
	public static int FirstChangeAssistant = 0;				//没见过转换助教时的引导


	public const int TIME_TO_SHOW = 5; //新学阶段记忆时间
	public const int TIME_TO_FILL = 30;	//填空详解阶段记忆时间
	public const int TIME_TO_SPELL = 30;	//拼写详解阶段记忆时间
	public const int TIME_TO_GUESS = 30;	//选义详解阶段记忆时间




	//重置用户当天统计缓存
	public static void UserStatisticReset()
	{
		// Zeroes only the Today counters, including TodayStudyDays. The Total counters,
		// LearnWordList and ConvertWordList are kept, so a word converted on an earlier day is not
		// counted again by AddConverWord.
		User.TodayConvertWord = 0;
		User.TodayControlWord  = 0;
		User.TodayLearnWord  = 0;
		User.TodayShowWord = 0;
		User.TodayWrongWord  = 0;
		User.TodayCompleteWord  = 0;
		User.TodayValidSec  = 0;
		User.TodayStudySec  = 0;
		User.TodayExamSec  = 0;
		User.TodayWhiteValidSec  = 0;
		User.TodayYellowValidSec = 0;
		User.TodayGreenValidSec  = 0;
		User.TodayBlueValidSec  = 0;
		User.TodayClickTimes  = 0;
		User.TodayRightClick  = 0;
		User.TodayWrongClick = 0;
		User.TodayYesClick  = 0;
		User.TodayNoClick  = 0;
		User.TodayPassClick  = 0;
		User.TodayCantSpellClick = 0;
		User.TodayStudyDays = 0;
	}

	//=============== 音源名(AssistantVoiceSource) ===============
	public class VoiceInfo 
	{
		public string VoiceName = null;			//音源名
		public string VoiceIntro = null;		//音源简介
	}
	/// <summary>
	/// Filled by CreateVoiceList; nothing in this class clears it.
	/// </summary>
	public static List<VoiceInfo> VoiceList = new List<VoiceInfo>();

	//=============== 音源列表 ===============
	public static void CreateVoiceList()
	{
		// Appends rather than rebuilds, so a second call leaves six entries with each voice listed
		// twice.
		VoiceInfo info;
		info = new VoiceInfo();
		info.VoiceName = "bridget";
		info.VoiceIntro = "Bridget(英式女音)";
		VoiceList.Add( info ); 

		info = new VoiceInfo();
		info.VoiceName = "kate";
		info.VoiceIntro = "Kate(美式女音)";
		VoiceList.Add( info ); 

		info = new VoiceInfo();
		info.VoiceName = "paul";
		info.VoiceIntro = "Paul(美式男音)";
		VoiceList.Add( info ); 
	}

	//词汇量列表
	public static readonly string[] LEXICON_LIST = new string[]{"null","junior","senior","free","cet4","primary","cet6","post","ielts","toefl"}; 
	//记忆法表
	public static string[] ENGINE_LIST = new string[]{ "NORMAL", "A01", "B03", "C04", "D05", "EV06", "F12", "GT6", "HU05", "I98", "JK8", "LM", "MK800", "N21", "OE9", "PIK3", "Q18", "R12", "SK2", "TO6", "U911" };

	//记录已转化的单词
	public static void AddConverWord(int wordId)
	{
		// A word counts only once WordSort reports it remembered, and only the first time its id
		// enters ConvertWordList. Repeat calls for the same id therefore leave TodayConvertWord
		// unchanged.
		if (!WordSort.IsWordRemember(wordId))
			return;
		if (!User.ConvertWordList.Contains(wordId))
		{
			User.ConvertWordList.Add(wordId);
			User.TodayConvertWord++;
		}
	}

	//MD5 小写十六进制字符串
	public static string Md5(string input)
	{
		// Hashes the UTF-8 bytes of the input and writes each of the 16 hash bytes as two
		// lower-case hex digits ("x2"), giving a 32-character string. Any failure, such as a null
		// input, is rethrown as a plain Exception that carries only the original message.
		try
		{
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
				sb.Append(hash[i].ToString("x2"));
			return sb.ToString();
		}
		catch (Exception e)
		{
			throw new Exception("Md5() fail,error:" + e.Message);
		}
	}

	//结束词书 读取服务器返回的课程
	public static int EndBook(string result)
	{
		// Blank text, or a reply whose error field is not 0, returns -1 and adds nothing.
		if (result == null || result.Trim() == "")
			return -1;
		JSONNode json = JSON.Parse(result.Trim());
		if (json["error"].AsInt != 0)
			return -1;

		// Builds a fresh lesson from the reply. BookPosition and LessonNumber are reset rather
		// than read, and the lesson is appended to AppData.LessonList even when some word entries
		// fail to parse.
		AppData.LessonInfo lesson = new AppData.LessonInfo();
		lesson.BookId = json["book_id"].AsInt;
		lesson.LessonId = json["lesson_id"].AsInt;
		lesson.BoxId = json["box_id"].AsInt;
		lesson.StudyLoop = json["study_loop"].AsInt;
		lesson.BookPosition = "";
		lesson.LessonNumber = 0;
		lesson.LessonName = json["lesson_name"].Value;

		string wordStatus = json["word_status"].Value;
		if (wordStatus != "" && wordStatus != null)
		{
			// Entries look like "12,3,1,2;", meaning word 12, 3 right, 1 wrong and memory method
			// 2. The empty piece after the trailing ';' is skipped.
			foreach (string item in wordStatus.Split(';'))
			{
				if (item == "")
					continue;
				// An entry with fewer than four fields or a non-number throws inside this try. It
				// is logged and dropped, and the loop goes on with the next entry.
				try
				{
					string[] parts = item.Split(',');
					AppData.LessonInfo.TinyWordInfo word = new AppData.LessonInfo.TinyWordInfo();
					word.WordId = int.Parse(parts[0]);
					word.RightTimes = int.Parse(parts[1]);
					word.WrongTimes = int.Parse(parts[2]);
					word.MemId = int.Parse(parts[3]);
					// The memory method is also written onto the shared word object from AppData,
					// not only into the lesson entry.
					AppData.GetWordById(word.WordId).UseMemId = word.MemId;
					lesson.WordList.Add(word);
				}
				catch (Exception)
				{
					Error("lesson id " + json["lesson_id"].AsInt + " book_id " + json["book_id"].AsInt + " box_id " + json["box_id"].AsInt + " word_status:" + wordStatus + "    GetError!!!!");
				}
			}
		}
		AppData.LessonList.Add(lesson);
		return 0;
	}

	//读取服务器上的学习记录
	public static int LoadBookRecord(string result)
	{
		// Same failure contract as EndBook: blank text or a nonzero error field gives -1 before
		// any state changes.
		if (result == null || result.Trim() == "")
			return -1;
		JSONNode json = JSON.Parse(result.Trim());
		if (json["error"].AsInt != 0)
			return -1;

		// Cleared before parsing, so RecordLesson stays null when the list is empty or when no
		// kept record qualifies in the final loop.
		User.RecordLesson = null;
		JSONNode lessonList = json["lesson_list"];
		if (lessonList.Count == 0)
			return 0;

		//同一课程只保留进度最新的记录
		List<JSONNode> records = new List<JSONNode>();
		// Records for the same book and lesson collapse to one. The kept record has the higher
		// study_loop, and on equal loops the higher box_id; on a full tie the later record wins.
		// For example, with loop 2 box 3 kept and loop 2 box 4 arriving, the kept one is removed
		// and the new one added.
		for (int i = 0; i < lessonList.Count; i++)
		{
			JSONNode node = lessonList[i];
			bool isOlder = false;
			foreach (JSONNode record in records)
			{
				if (record["book_id"].AsInt == node["book_id"].AsInt && record["lesson_id"].AsInt == node["lesson_id"].AsInt)
				{
					if (record["study_loop"].AsInt > node["study_loop"].AsInt || record["study_loop"].AsInt == node["study_loop"].AsInt && record["box_id"].AsInt > node["box_id"].AsInt)
						isOlder = true;
					else
						records.Remove(record);
					// The break right after Remove ends the foreach before it advances, which is
					// what stops the removal from disturbing the list being enumerated.
					break;
				}
			}
			if (isOlder)
				continue;

			records.Add(node);

			//难点单词汇总课程
			if (node["lesson_id"].AsInt == 0 && AppData.GetLessonById(node["lesson_id"].AsInt, node["book_id"].AsInt) == null)
			{
				AppData.LessonInfo difficultLesson = new AppData.LessonInfo();
				difficultLesson.BookId = node["book_id"].AsInt;
				difficultLesson.LessonId = node["lesson_id"].AsInt;
				difficultLesson.LessonName = AppData.GetBookById(node["book_id"].AsInt).BookName + "难点单词汇总";

				string nodeStatus = node["word_status"].Value;
				if (nodeStatus != "" && nodeStatus != null)
				{
					foreach (string item in nodeStatus.Split(';'))
					{
						if (item == "")
							continue;
						try
						{
							string[] parts = item.Split(',');
							AppData.LessonInfo.TinyWordInfo word = new AppData.LessonInfo.TinyWordInfo();
							word.WordId = int.Parse(parts[0]);
							word.RightTimes = int.Parse(parts[1]);
							word.WrongTimes = int.Parse(parts[2]);
							word.MemId = int.Parse(parts[3]);
							AppData.GetWordById(word.WordId).UseMemId = word.MemId;
							difficultLesson.WordList.Add(word);
						}
						catch (Exception)
						{
							Error("lesson id " + node["lesson_id"].AsInt + " book_id " + node["book_id"].AsInt + " box_id " + node["box_id"].AsInt + " word_status:" + nodeStatus + "    GetError!!!!");
						}
					}
				}
				AppData.LessonList.Add(difficultLesson);
			}
		}

		// The second pass applies each kept record to its existing lesson object in AppData,
		// updating that object in place.
		foreach (JSONNode record in records)
		{
			AppData.LessonInfo lesson = AppData.GetLessonById(record["lesson_id"].AsInt, record["book_id"].AsInt);
			lesson.BoxId = record["box_id"].AsInt;
			lesson.StudyTime = DateTime.Parse(record["study_time"].Value);
			lesson.StudyLoop = record["study_loop"].AsInt;
			lesson.LessonTimer = record["lesson_timer"].AsInt;

			//已完成单词
			string completeWord = record["complete_word"].Value;
			// "none" and "all" are markers, not lists, so they add no ids. Pieces that do not
			// parse stay 0 and are dropped, as are repeats; for example "5,9,5," adds 5 and 9.
			if (completeWord != "none" && completeWord != "" && completeWord != null && completeWord != "all")
			{
				foreach (string text in completeWord.Split(','))
				{
					int wordId = 0;
					int.TryParse(text, out wordId);
					if (wordId != 0 && !lesson.CompleteWordList.Contains(wordId))
						lesson.CompleteWordList.Add(wordId);
				}
			}

			//难点单词
			string wordArray = record["word_array"].Value;
			// Difficult and focus word lists use the same comma-separated id parsing, skipping
			// non-numbers and repeats.
			if (wordArray != "" && wordArray != null)
			{
				foreach (string text in wordArray.Split(','))
				{
					int wordId = 0;
					int.TryParse(text, out wordId);
					if (wordId != 0 && !lesson.DifficultVocabulary.Contains(wordId))
						lesson.DifficultVocabulary.Add(wordId);
				}
			}

			//重点单词
			string wordMem = record["word_mem"].Value;
			if (wordMem != "" && wordMem != null)
			{
				foreach (string text in wordMem.Split(','))
				{
					int wordId = 0;
					int.TryParse(text, out wordId);
					if (wordId != 0 && !lesson.FocusList.Contains(wordId))
						lesson.FocusList.Add(wordId);
				}
			}

			//单词状态
			string wordStatus = record["word_status"].Value;
			if (wordStatus != "" && wordStatus != null)
			{
				// Merges into WordList: an id already present gets its counts and memory method
				// overwritten, and a new id is appended. A summary lesson filled in the first pass
				// is therefore updated rather than duplicated.
				foreach (string item in wordStatus.Split(';'))
				{
					if (item == "")
						continue;
					try
					{
						string[] parts = item.Split(',');
						int wordId = int.Parse(parts[0]);
						bool found = false;
						foreach (AppData.LessonInfo.TinyWordInfo word in lesson.WordList)
						{
							if (word.WordId == wordId)
							{
								word.RightTimes = int.Parse(parts[1]);
								word.WrongTimes = int.Parse(parts[2]);
								word.MemId = int.Parse(parts[3]);
								AppData.GetWordById(word.WordId).UseMemId = word.MemId;
								found = true;
								break;
							}
						}
						if (!found)
						{
							AppData.LessonInfo.TinyWordInfo word = new AppData.LessonInfo.TinyWordInfo();
							word.WordId = wordId;
							word.RightTimes = int.Parse(parts[1]);
							word.WrongTimes = int.Parse(parts[2]);
							word.MemId = int.Parse(parts[3]);
							AppData.GetWordById(word.WordId).UseMemId = word.MemId;
							lesson.WordList.Add(word);
						}
					}
					catch (Exception)
					{
						Error("lesson id " + record["lesson_id"].AsInt + " book_id " + record["book_id"].AsInt + " box_id " + record["box_id"].AsInt);
						Error("word_status" + wordStatus);
					}
				}
			}

			// Each kept record adds one entry to AppData.LessonInBox, copying the box and study
			// time that were just set on the lesson.
			AppData.TinyLessonInfo tinyLesson = new AppData.TinyLessonInfo();
			tinyLesson.box_id = lesson.BoxId;
			tinyLesson.study_time = lesson.StudyTime;
			tinyLesson.book_id = lesson.BookId;
			tinyLesson.lesson_id = lesson.LessonId;
			AppData.LessonInBox.Add(tinyLesson);

			// Any record not marked "all" and not empty, including "none", becomes RecordLesson.
			// When several qualify, the last one in records order wins.
			if (completeWord != "all" && completeWord != "")
			{
				Log("RecordLesson - book_id:" + lesson.BookId + " lesson_id:" + lesson.LessonId + " box_id:" + lesson.BoxId + "study_loop:" + lesson.StudyLoop);
				User.RecordLesson = AppData.GetLessonById(lesson.LessonId, lesson.BookId);
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns the whole days left before a green, blue or purple lesson's wait runs out. The wait
	/// is 1 day for green, 2 days for blue in a follow book or 1 in a quick book, and 6 days for
	/// purple. Other boxes and other book types give 0.
	/// </summary>
	public static int GetStudyDays(AppData.LessonInfo lessonInfo)
	{
		// Both sides are cut to their date parts before subtracting from AppData.BelvotoNow, so
		// the span is a whole number of days and the int cast loses nothing.
		TimeSpan span = AppData.BelvotoNow.Date - lessonInfo.StudyTime.Date;
		int days = (int)span.TotalDays;
		if (lessonInfo.BookType != BOOKTYPE_FOLLOW && lessonInfo.BookType != BOOKTYPE_QUICK)
			return 0;
		// Days since study are subtracted from the wait. A blue lesson of a follow book studied
		// yesterday gives 2 - 1 = 1. A green lesson studied three days ago gives 1 - 3 = -2, so
		// the result goes negative once more days have passed than the wait.
		switch (lessonInfo.BoxId)
		{
			case GREENBOX:
				return 1 - days;
			case BLUEBOX:
				return (lessonInfo.BookType == BOOKTYPE_FOLLOW ? 2 : 1) - days;
			case PURPLEBOX:
				return 6 - days;
			default:
				return 0;
		}
	}

	//保存用户当天统计
	public static WWW SaveUserDayStatistic(int isToday)
	{
		// Any isToday other than 1 is sent as "oldday". TodayStudyDays is not among the fields
		// sent.
		string day = isToday == 1 ? "today" : "oldday";

		JSONStr form = new JSONStr();
		form.Add("act", "save");
		form.Add("day", day);
		form.Add("id", User.UserId.ToString());
		form.Add("pwd", User.PassWord);
		form.Add("convert_word", User.TodayConvertWord.ToString());
		form.Add("control_word", User.TodayControlWord.ToString());
		form.Add("learn_word", User.TodayLearnWord.ToString());
		form.Add("show_word", User.TodayShowWord.ToString());
		form.Add("wrong_word", User.TodayWrongWord.ToString());
		form.Add("complete_word", User.TodayCompleteWord.ToString());
		form.Add("study_sec", User.TodayStudySec.ToString());
		form.Add("valid_sec", User.TodayValidSec.ToString());
		form.Add("exam_sec", User.TodayExamSec.ToString());
		form.Add("white_valid_sec", User.TodayWhiteValidSec.ToString());
		form.Add("yellow_valid_sec", User.TodayYellowValidSec.ToString());
		form.Add("green_valid_sec", User.TodayGreenValidSec.ToString());
		form.Add("blue_valid_sec", User.TodayBlueValidSec.ToString());
		form.Add("click_times", User.TodayClickTimes.ToString());
		form.Add("right_click", User.TodayRightClick.ToString());
		form.Add("wrong_click", User.TodayWrongClick.ToString());
		form.Add("yes_click", User.TodayYesClick.ToString());
		form.Add("no_click", User.TodayNoClick.ToString());
		form.Add("pass_click", User.TodayPassClick.ToString());
		form.Add("cantspell_click", User.TodayCantSpellClick.ToString());

		string url = Server + "userstatistic.php";
		Log("SaveUserDayStatistic:" + url);
		// Returns the pending request from AppData.POST; the caller waits on it to read the reply.
		return AppData.POST(url, form);
	}

	//保存当前课程的学习记录
	public static WWW SaveLessonRecord(int isComplete, int OldBoxId = 0)
	{
		// With no current lesson no request is built and null is returned, so callers check for
		// null before waiting on the result.
		AppData.LessonInfo lesson = User.CurrentLesson;
		if (lesson == null)
			return null;

		// isComplete 1 sends "all", and 0 sends "none" or the unique completed ids each followed
		// by a comma, such as "5,9,". Any other value leaves the field empty, which LoadBookRecord
		// then does not take as RecordLesson.
		string completeWord = "";
		if (isComplete == 1)
		{
			completeWord = "all";
		}
		else if (isComplete == 0)
		{
			if (lesson.CompleteWordList.Count == 0)
			{
				completeWord = "none";
			}
			else
			{
				List<int> completeList = new List<int>();
				foreach (int wordId in lesson.CompleteWordList)
				{
					if (!completeList.Contains(wordId))
						completeList.Add(wordId);
				}
				foreach (int wordId in completeList)
					completeWord += wordId + ",";
			}
		}

		// Keeps the first entry per word id, so each id appears once in word_status. Each word is
		// written as "12,3,1,2;", the format that EndBook and LoadBookRecord parse.
		List<AppData.LessonInfo.TinyWordInfo> wordList = new List<AppData.LessonInfo.TinyWordInfo>();
		foreach (AppData.LessonInfo.TinyWordInfo word in lesson.WordList)
		{
			bool exists = false;
			foreach (AppData.LessonInfo.TinyWordInfo added in wordList)
			{
				if (word.WordId == added.WordId)
				{
					exists = true;
					break;
				}
			}
			if (!exists)
				wordList.Add(word);
		}

		string wordStatus = "";
		foreach (AppData.LessonInfo.TinyWordInfo word in wordList)
			wordStatus += word.WordId + "," + word.RightTimes + "," + word.WrongTimes + "," + word.MemId + ";";

		string wordArray = "";
		foreach (int wordId in lesson.DifficultVocabulary)
			wordArray += wordId + ",";

		string wordMem = "";
		foreach (int wordId in lesson.FocusList)
			wordMem += wordId + ",";

		// For an ordinary save the old box is the current one; for other isComplete values the
		// caller's OldBoxId, default 0, is sent as given.
		if (isComplete == 0)
			OldBoxId = lesson.BoxId;

		// An empty LessonName falls back to BookPosition.
		string lessonName = lesson.LessonName == "" ? lesson.BookPosition : lesson.LessonName;

		JSONStr form = new JSONStr();
		form.Add("act", "save");
		form.Add("id", User.UserId.ToString());
		form.Add("pwd", User.PassWord);
		form.Add("book_id", lesson.BookId.ToString());
		form.Add("lesson_id", lesson.LessonId.ToString());
		form.Add("box_id", lesson.BoxId.ToString());
		form.Add("old_box_id", OldBoxId.ToString());
		form.Add("complete_word", completeWord);
		form.Add("word_array", wordArray);
		form.Add("study_loop", lesson.StudyLoop.ToString());
		form.Add("word_mem", wordMem);
		form.Add("word_status", wordStatus);
		form.Add("word_queue", "");
		form.Add("lesson_timer", lesson.LessonTimer.ToString());
		form.Add("book_name", AppData.GetBookById(lesson.BookId).BookName);
		form.Add("lesson_name", lessonName);
		form.Add("word_num", lesson.WordList.Count.ToString());

		string url = Server + "userstudy.php";
		Log("SaveLessonRecord :" + url);
		return AppData.POST(url, form);
	}

	//提交记忆法的返回结果
	public static int PostMem(string result)
	{
		// The reply is a bare integer. 0 succeeds, and a positive value is stored as the Id of the
		// current user's memory post ("57" sets Id to 57). A negative value gives -1, and text
		// that is not an integer gives -2.
		try
		{
			int ret = int.Parse(result);
			Log("PostMem ret:" + ret);
			if (ret == 0)
				return 0;
			if (ret > 0)
			{
				AppData.FindMemPostByCurrentUser().Id = ret;
				return 0;
			}
			return -1;
		}
		catch (Exception)
		{
		}
		return -2;
	}

	//用户是否有词书权限
	public static bool UserPermission(int bookId)
	{
		return User.BookPermissionList.Contains(bookId);
	}

	/// <summary>
	/// The three bar loaders differ only in which User list they fill and the name they log under.
	/// </summary>
	public static int LoadUserBar(string result)
	{
		return LoadBarList(result, User.SheetBarList, "LoadUserBar");
	}

	public static int LoadUserClassBar(string result)
	{
		return LoadBarList(result, User.SheetClassBarList, "LoadUserClassBar");
	}

	public static int LoadUserSchoolBar(string result)
	{
		return LoadBarList(result, User.SheetSchoolBarList, "LoadUserSchoolBar");
	}

	//读取柱状图数据 返回数字表示出错
	private static int LoadBarList(string result, List<User.SheetBar> barList, string caller)
	{
		// A reply that parses as an integer is a server code, not data: it is logged and -1
		// returned with the list left untouched.
		try
		{
			int ret = int.Parse(result);
			Log(caller + " ret:" + ret);
			return -1;
		}
		catch (Exception)
		{
		}

		try
		{
			// The list is cleared before parsing, so a failed parse returning -2 can leave it
			// empty or partly filled.
			barList.Clear();
			JSONNode json = JSON.Parse(result);
			// Expects a JSON array whose elements each carry name, value, rank and total.
			for (int i = 0; i < json.Count; i++)
			{
				User.SheetBar bar = new User.SheetBar();
				bar.name = json[i]["name"].Value;
				bar.value = json[i]["value"].AsFloat;
				bar.rank = json[i]["rank"].AsInt;
				bar.total = json[i]["total"].AsInt;
				barList.Add(bar);
			}
		}
		catch (Exception e)
		{
			Log(e);
			return -2;
		}
		return 0;
	}

	public static int Login(string result)
	{
		// Only the exact replies "0" and "1" count as success; anything else, including null,
		// gives -1.
		if (result == "0" || result == "1")
			return 0;
		return -1;
	}

	public static void Log(object log)
	{
		Debug.Log(log);
	}

	public static void Warn(object log)
	{
		if (DebugMode == 1)
			Debug.LogWarning(log);
	}

	public static void Error(object log)
	{
		if (DebugMode == 1)
			Debug.LogError(log);
	}


	//============= 用户数据(User Data) ================
	public static class User
	{
		/// <summary>
		/// Static state for the signed-in user, shared by every method in Global. The parsers fill
		/// RecordLesson and the bar lists, SaveLessonRecord reads CurrentLesson, and both save
		/// methods send UserId and PassWord with each request.
		/// </summary>
		public static bool HasLogin = false;						//是否已在线登录
		public static int UserId = 0;						//用户ID(itemid)
		public static string UserName = "";							//账户名称(name) 长度不能超过15
		public static string NickName = "";					//昵称(nickname) 长度不能超过50
		public static int AvatarStatus = 0;							//头像有无(avatarstatus)
		public static string PassWord;							//登录密码(password)
		public static int Sex = 0;							//性别0/1(gender)因数据库中表不一致用此字段代替
		public static DateTime Birthday ; 						//生日(birthday)
		public static string Company = "";						//单位(company)
		public static string Intro = "";						//简介(intro)
		public static string Phone = "";						//手机(mobile)
		public static int UserGroup = 0;							//用户组(groupid)
		public static int MemoryEngine = 0;							//记忆引擎(groupid)
		public static int TrueMemoryEngine = 0;					//真实记忆引擎(groupid)
		public static DateTime MemoryTestTime = DateTime.MinValue;			//测记忆背单词后的时间(timeoffset)
		public static DateTime FirstLogin ;					//第一次登录时间(joindate)
		public static int Exp = 0;									//等级(extcredits4)
		public static string Title;						//头衔(customstatus)
		public static string Level;						//积分等级(newbegin 等级信息 可取代 int Level)
		public static int ExpMin = 0;								//升级所需经验下限(0)根据记忆引擎决定
		public static int ExpMax = 0;							//升级所需经验上限 根据记忆引擎决定 /LV0.5 /LV1 /LV1.5 /LV1.8 /LV2.5 /LV3.5 /LV4.5 /LV6 /LV7.5 /LV9 /LV111 /LV12
		public static int Grains = 0;								//金币(extcredits3)
		public static int ContinuousLoginDays = 0;				//连续登录天数(posts)
		public static string DiscuzSalt	= "";						//盐(salt)
		public static DateTime ActiveTime = new DateTime(1,1,1,0,0,0);			//激活日期(lastvisit)
		public static int LoginPoint = 0;									//登录累计得点(extcredits1)
		public static bool IsFirstLogin = false;						//是否已经有欢迎窗口Now_Welcome
		public static int EnablePrimary = 0;					//启用小学单词
		public static int EnableJunior = 0;						//启用中考单词
		public static int EnableSenior = 0;					//启用高考单词
		public static int EnableCet4 = 0;						//启用四六级单词
		public static int EnableCet6 = 0;						//启用考研单词
		public static int EnableToefl = 0;						//启用托福单词
		public static int EnableIelts = 0;						//启用雅思词汇
		public static int EnablePost = 0;						//启用职称英语词汇
		public static string RealName = "";						//真实姓名
		public static int SchoolId = 0;							//学校ID
		public static int ClassId = 0;							//班级ID
		public static int LogLevel = 4;		//输出日志的等级
		
		public static bool BuySomething = false;				//是否买过东西
		public static string Remark = "";							//用户备注
		public static List<int> BookPermissionList = new List<int>(); //词库权限列表
		public static int EnableFree = 1;					//启用0版词书
		public static int CurrentLexiconId = Global.LEXICON_FREE; //选中词库3000词入门
		public static int CurrentBookId = Global.FREE_BOOK_ID;	//选中词书

		/// <summary>
		/// SaveLessonRecord saves this lesson; while it is null that method sends nothing and
		/// returns null.
		/// </summary>
		public static AppData.LessonInfo CurrentLesson = null;	//当前继续学习的课程
		public static AppData.LessonInfo RecordLesson = null;	//学习记录背词过程中的记录
		public static int CurrentBoxId = Global.INITBOX;//当前显示词盒的ID 
		public static int CurrentStatus = 0;						//程序状态
		public static int LoginTimes = 0;							//累计登录次数  登录产生 LoginTimes =LoginTimes+1
		public static DateTime LastLogin;				//上次登录时间
		public static DateTime LastLogout;				//上次退出时间

		public static int EnableMem = 1;						//是否启用记忆法
		public static int EnableDivide = 1;						//是否启用画线

		public static string VoiceEngine;					//声音引擎

		public static int EnableSound = 0;						//启用声音
		public static int EnableAssistant = 0;					//启用助教
		public static int EnableAnima = 0;						//启用助教动画

		public static string Assistant;				//助教头像动画选择
		public static int Ipa = 0;						//强制显示音标
		public static int EnableVoiceSlow = 0;					//慢速发音
		public static int TodayConvertWord = 0;					//本日转化单词数量
		public static int TodayControlWord = 0;					//本日已控制单词数量
		public static int TodayLearnWord = 0;					//本日新学单词数量
		public static int TodayShowWord = 0;					//本日记忆单词数量
		public static int TodayWrongWord = 0;					//本日错误单词数量
		public static int TodayCompleteWord = 0;				//本日完成词数量
		public static int TodayValidSec = 0;					//有效学习时间 有效时间英文Valid Time 	//本日有效时间
		public static int TodayStudySec = 0;					//本日背单词时间
		public static int TodayExamSec = 0;						//本日测试时间
		public static int TodayWhiteValidSec = 0;				//本日新学所用有效时间
		public static int TodayYellowValidSec = 0;				//本日重学所用有效时间
		public static int TodayGreenValidSec = 0;				//本日学会所用有效时间
		public static int TodayBlueValidSec = 0;				//本日控制所用有效时间
		public static int TodayClickTimes = 0;					//本日用户点击次数
		public static int TodayRightClick = 0;					//本日用户答"对"次数
		public static int TodayWrongClick = 0;					//本日用户答"错"次数
		public static int TodayYesClick = 0;					//本日用户答"重要-Yes"次数
		public static int TodayNoClick = 0;						//本日用户答"不重要-No"次数
		public static int TodayPassClick = 0;					//本日用户答"已认识-Pass"次数
		public static int TodayCantSpellClick = 0;				//本日用户答"拼不出"次数
		public static int TodayStudyDays = 0;					//本日学习天数

		public static int TotalConvertWord = 0;					//所有转化单词数量
		public static int TotalLearnWord = 0;					//所有新学单词数量
		public static int TotalShowWord = 0;					//所有记忆单词数量
		public static int TotalWrongWord = 0;					//所有错误单词数量
		public static int TotalCompleteWord = 0;				//所有完成词数量
		public static int TotalValidSec = 0;					//所有用于背单词有效时间
		public static int TotalStudySec = 0;					//所有用于背单词时间
		public static int TotalExamSec = 0;						//所有用于测试时间

		public static List<int> LearnWordList = new List<int>();//新学过单词列表(用于非白盒选择中控制新学单词的重复)
		/// <summary>
		/// Grows through AddConverWord and is not cleared by UserStatisticReset, so it guards
		/// against counting a conversion twice across days.
		/// </summary>
		public static List<int> ConvertWordList = new List<int>();//已转化单词列表(用于控制转化单词的重复)
		public static int ThisLoginLearnWord = 0;				//本次登录新学单词数

		//游戏化数据
		public class SheetBar
		{				
			/// <summary>
			/// One bar read by LoadBarList, with each field taken from the JSON key of the same
			/// name.
			/// </summary>
			public string name;	//柱子的名字 绘制在柱子上
			public float value = 0;		//柱子的大小
			public int rank;		//排名
			public int total;		//总排名
		}

		/// <summary>
		/// Each of these lists is cleared and refilled in full by its own loader.
		/// </summary>
		public static List<SheetBar> SheetBarList = new List<SheetBar>();			//用户数据 
		public static List<SheetBar> SheetClassBarList = new List<SheetBar>();	//班级数据
		public static List<SheetBar> SheetSchoolBarList = new List<SheetBar>();	//学校数据

	}

	public static class UserStatus
	{
		public static int BackTimerStatus;
		public const int BACK_TIMER_PAUSE = 0;			//计时器暂停
		public const int BACK_TIMER_VALID = 1;			//计时器有效

		public const int CHECK_ONLINE_LOOP = 20;		//与服务器同步时间  20秒一次
		public const int CHECK_SAVE_USERINFO_LOOP = 300;	//词的记忆状态保存到记忆服务器时间 5分钟一次

		public static int BackTimerSec = 0;			//计时器时间      用记忆时间控制程序速度
		public static int BackTimerValidSec  = 0;		//计时器有效时间	用记忆时间控制程序速度

		//助教控制部分
		public const int ASSISTANT_BREAK_TIME = 60;	//判断休息连续时间60秒或者说休息数
		public static int AssistantBreakTimes = 0;		//休息次数大于20次 判定为有效学习时间

		public const int ASSISTANT_FIRST_REST = 1800;	//助教判定阈值第一级有效时间 1800秒 休息30分钟
		public const int ASSISTANT_SECOND_REST = 3600;	//助教判定阈值第二级有效时间 3600秒 休息60分钟
		public const int ASSISTANT_THIRD_REST = 7200;	//助教判定阈值第三级有效时间 7200秒 休息120分钟
		public static int AssistantTiredTimes = 0;		//助教判定阈值有效时间计数

		public static int AssistantTiredShortTimes = 0;	//助教判定累积x阈值计数
		public const int ASSISTANT_TOTAL_ERROR = 500;	//判断错误次数的阈值
		public static int AssistantTotalErrorTimes = 0;	//总体统计错误次数

		public const int ASSISTANT_VALID_LOOP = 300;	//判断一个循环词的有效时间阈值
		public static int AssistantValidLoopSec = 0;	//单个循环词有效时间

		public const double ASSISTANT_LOOP_ERROR_PERCENT = 0.6;	//判断单个循环词错误率阈值
		public static int AssistantErrorTimesInLoop = 0;	//单个循环词的错误次数
		public static int AssistantYesNoTimesInLoop = 0;	//单个循环词判断重要-yes 不重要-no的次数
		public static int AssistantTotalTimesInLoop = 0;	//单个循环词总次数

		public const int ASSISTANT_LOOP_CLICK = 15;	//判断单个循环词超过单次点击次数阈值
		public const int ASSISTANT_ACTION_TIME = 20;	//判断用户操控是否过快 连续20词拼写错误才触发

		//用户修养控制
		public static int AssistantStudyHardMode = 0;	//好学模式触发
		public static int AssistantErrorToMany = 0;		//错的单词过多

		//快捷键使用
		public static int UseShortKey = 0;				//是否在使用快捷键操作
	}
}
