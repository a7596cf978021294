/*
 * Runs a timed dictation test over the words of one book or one lesson. It builds a shuffled list
 * of word ids, downloads their audio, and turns each word into a fill-in page where the letters to
 * type are shown as underscores. The pages run in a fixed order: an intro, then a word page and a
 * result page for each word, then an end page. PageId walks PageList, and ShowPage draws the
 * current page and restarts the SecCount countdown, which moves on by itself when time runs out.
 * On-screen letter keys fill the blanks left to right through OnClick, and filling the last blank
 * grades the answer. A tap on the end page saves the counts and seconds locally, posts them to the
 * server and returns to the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;

public class examword : MonoBehaviour {
	public Text tSec, tIntro, tWord, tExplain, tCount;
	public GameObject pQuit,pBoard;
	/// <summary>
	/// TotalExamSec counts every second while StartCountExamSec is nonzero; ValidExamSec counts
	/// only seconds ticked down on word pages.
	/// </summary>
	public int TotalExamSec,ValidExamSec,StartCountExamSec;
	public Button bQuit,bQuitYes,bQuitNo,bPlay,bPass;
	public Button bA,bB,bC,bD,bE,bF,bG,bH,bI,bJ,bK,bL,bM,bN,bO,bP,bQ,bR,bS,bT,bU,bV,bW,bX,bY,bZ,bBackspace;
	/// <summary>
	/// Upper limit for a book test; a book with fewer distinct words tests all of them.
	/// </summary>
	public const int TEST_KIND_BOOK_WORD_NUM = 30;
	public const int TEST_WAIT_SEC = 15;
	public const int TEST_WRONG_CHOICE_NUM = 3;
	public const int SHOW_RESULT_SEC = 3;
	/// <summary>
	/// The counters are reset in GenerateTestWordList; ListenNum becomes the question count and
	/// ListenRight rises once per correct answer, while ContinusRight is the current streak that
	/// picks the praise clip.
	/// </summary>
	public static int TestWordId,WordNum,WordRight,ExplainNum,ExplainRight,ListenNum,ListenRight,ContinusRight;
	/// <summary>
	/// -1 while loading (Update ignores input and the first ShowPage starts a background download),
	/// 0 while running, 1 while the quit panel is shown or the result is being saved.
	/// </summary>
	private int IsPause;
	/// <summary>
	/// Each GenPageInfo call overwrites this shared value for the word it builds.
	/// </summary>
	private int fillInMode = 1;//第一种：完全挖空；第二种：单词在句子括号内，括号内挖空，括号外无括号；第三种：单词完全挖空，句子全部展现
	/// <summary>
	/// Bracket positions (mode 2) or the inclusive start and end of the first word match (mode 3);
	/// both lists are refilled on each GenPageInfo call.
	/// </summary>
	private List<int> senStartIndex = new List<int>();
	private List<int> senEndIndex = new List<int>();
	private int RemainSec,RightAnswer,PageId;
	/// <summary>
	/// currentIndexOfSen is a scratch cursor reused by GenPageInfo and OnClick; tmpMilliSec
	/// collects FixedUpdate ticks toward one second.
	/// </summary>
	private int currentIndexOfSen,tmpMilliSec;
	/// <summary>
	/// Index 0 is the intro, word k has its word page at 2k+1 and its result page at 2k+2, and the
	/// last entry is the end page, so 30 words give 62 pages.
	/// </summary>
	public List<PageInfo> PageList = new List<PageInfo>();
	public AudioSource WordAudio,pageAudio;
	/// <summary>
	/// Word is the masked text shown, fillContent keeps that masked form as the backspace
	/// reference, and originContent is the full answer; audioSource 0 plays the word, 1 and 2 play
	/// the first or second sentence.
	/// </summary>
	public class PageInfo{
		public int PageMode,Sec,WordId,audioSource;
		public string Word = "";	
		public AppData.WordInfo WordInfo = new AppData.WordInfo();
		public string Explain = "";
		public string originContent = "";
		public string fillContent = "";
	}	
	const int MODE_PRESS = 0,MODE_WORD = 1,MODE_RESULT = 2,MODE_END =3;
	/// <summary>
	/// Passed to ShowPage only to choose the heading of the result page.
	/// </summary>
	const int RESULT_RIGHT = 1,RESULT_WRONG = 2,RESULT_OUTTIME = 3;
	//filInMode 第一种：完全挖空；第二种：单词在句子括号内，括号内挖空，括号外无括号；第三种：单词完全挖空，句子全部展现
	private List<int> AllWordList = new List<int>();
	private List<int> TestWordList = new List<int>();
	/// <summary>
	/// The word lists must be built before LoadCoroutine runs, because it queues their ids for
	/// audio download.
	/// </summary>
	void Start () {	 
		Global.Log("StartTest mode:" + AppData.TestKind + ", testlexiconid - " + AppData.TestLexiconId + ", testbookid - " + AppData.TestBookId + ", testlessonid - " + AppData.TestLessonId);
		Init();
		bQuit.onClick.AddListener(OnQuitClick);
		bQuitYes.onClick.AddListener(OnQuitYesClick);
		bQuitNo.onClick.AddListener(OnQuitNoClick);
		bPlay.onClick.AddListener(OnPlayClick);
		bPass.onClick.AddListener(OnPassClick);
		
		bA.onClick.AddListener(OnAClick);
		bB.onClick.AddListener(OnBClick);
		bC.onClick.AddListener(OnCClick);
		bD.onClick.AddListener(OnDClick);
		bE.onClick.AddListener(OnEClick);
		bF.onClick.AddListener(OnFClick);
		bG.onClick.AddListener(OnGClick);
		bH.onClick.AddListener(OnHClick);
		bI.onClick.AddListener(OnIClick);
		bJ.onClick.AddListener(OnJClick);
		bK.onClick.AddListener(OnKClick);
		bL.onClick.AddListener(OnLClick);
		bM.onClick.AddListener(OnMClick);
		bN.onClick.AddListener(OnNClick);
		bO.onClick.AddListener(OnOClick);
		bP.onClick.AddListener(OnPClick);
		bQ.onClick.AddListener(OnQClick);
		bR.onClick.AddListener(OnRClick);
		bS.onClick.AddListener(OnSClick);
		bT.onClick.AddListener(OnTClick);
		bU.onClick.AddListener(OnUClick);
		bV.onClick.AddListener(OnVClick);
		bW.onClick.AddListener(OnWClick);
		bX.onClick.AddListener(OnXClick);
		bY.onClick.AddListener(OnYClick);
		bZ.onClick.AddListener(OnZClick);
		bBackspace.onClick.AddListener(OnBackspaceClick);

		GenerateAllWordList();
		GenerateTestWordList();
		
		tIntro.gameObject.SetActive(true);
		tIntro.text = "正在加载数据，请稍候....";
		// Keeps Update idle until LoadCoroutine reaches ShowPage, which sets IsPause to 0.
		IsPause = -1;
		if (Global.DebugMode == 1) {
			bPass.gameObject.SetActive(true);
		}
		StartCoroutine("LoadCoroutine");
	}

	public void Init(){
		ContinusRight = 0;
	}
	/// <summary>
	/// Queues each test word once, waits for the audio download, then builds the pages and shows
	/// the intro.
	/// </summary>
	public IEnumerator LoadCoroutine(){
		TotalExamSec = 0;
		ValidExamSec = 0;
		Sound.WordIdQueue.Clear();
		// The linear scan keeps each id once: ids 5, 7, 5 queue as 5, 7, which matters when a
		// lesson lists a word twice.
		foreach (int wordid in TestWordList){
			int exist = 0;
			foreach (int id in Sound.WordIdQueue){
				if(id == wordid) {
					exist = 1;
					break;
				}
			}
			if(exist == 0) Sound.WordIdQueue.Add(wordid);
		}
		Sound.IsDownComplete = false;
		yield return StartCoroutine(Sound.DownNetAudio(true));
		PageId = 0;
		TestWordId = 0;
		InitPage();
		ShowPage();
	}
	/// <summary>
	/// Only sid 1 restarts pageAudio; any other value just stops it, which OnClick uses to cut the
	/// prompt once an answer is complete.
	/// </summary>
	void PlaySound(int sid){
		Global.Log("PlaySound " + sid);
		Sound.Stop(pageAudio);
		if(sid == 1) Sound.Play(pageAudio);// 单词读音播放
	}
	/// <summary>
	/// Treats each call as 20 ms, so 50 calls add one second to both the daily and the total
	/// counters.
	/// </summary>
	void FixedUpdate(){
		if(StartCountExamSec == 0) return;
		tmpMilliSec += 20;
		if(tmpMilliSec >= 1000)	{			
			tmpMilliSec = 0;
			Global.User.TodayExamSec += 1;
			TotalExamSec += 1;
		}
	}
	/// <summary>
	/// Builds the whole page sequence up front; for a TestKind other than 0 or 1 the intro text
	/// stays empty.
	/// </summary>
	void InitPage(){
		PageInfo page = new PageInfo();		
		PageList.Clear();
		if(AppData.TestKind == 0)
		{
			page.Word = "程序将对您进行一次测试，\n以判断您对本册书单词的掌握情况。\n题目全部为听写填空题，使用虚拟键盘填入正确答案\n测试过程中您可以随时退出。\n点击屏幕开始测试";
		}
		else if(AppData.TestKind == 1)
		{
			page.Word = "程序将对您进行一次测试，\n以判断您对本课程单词的掌握情况。\n题目全部为听写填空题，使用虚拟键盘填入正确答案\n测试过程中您可以随时退出。\n点击屏幕开始测试";
		}
		page.PageMode = MODE_PRESS;
		PageList.Add(page);
		for(int i=0;i<TestWordList.Count;i++)
		{
			page = GenPageInfo(TestWordList[i]);
			page.PageMode = MODE_WORD;
			PageList.Add(page);
			
			page = new PageInfo();
			page.PageMode = MODE_RESULT;
			page.Sec = SHOW_RESULT_SEC;
			PageList.Add(page);
		}
		page = new PageInfo();
		page.PageMode = MODE_END;
		PageList.Add(page);
	}
	void HideAll(){
		tSec.gameObject.SetActive(false);
		tIntro.gameObject.SetActive(false);
		tWord.gameObject.SetActive(false);
		tExplain.gameObject.SetActive(false);
		tCount.gameObject.SetActive(false);
		pBoard.SetActive(false);

		pQuit.SetActive(false);
	}	
	/// <summary>
	/// Ticks RemainSec down once per second, first waiting an extra delay based on the clip while
	/// the prompt audio plays. At zero it marks a word page wrong, then advances PageId and calls
	/// ShowPage; RESULT_OUTTIME only changes the heading when the next page is a result page.
	/// </summary>
	IEnumerator SecCount(){		//正确和错误的答案最多只停留3秒，15秒没有点击屏幕选项则超时自动提交
		Global.Log("SecCount" + RemainSec);
		while(RemainSec != 0){
			tSec.text = RemainSec.ToString();
			if(pageAudio.isPlaying){
				yield return new WaitForSeconds(Sound.Length(pageAudio.clip,10));
			}
			RemainSec --;
			// A word left to time out adds all 15 seconds here.
			if(PageList[PageId].PageMode == MODE_WORD) ValidExamSec += 1;
			yield return new WaitForSeconds(1f);
		}
		// The answer is written into tWord, which the result page keeps visible.
		if(PageList[PageId].PageMode == MODE_WORD){
			tWord.text = PageList[PageId].originContent;
			AnswerWrong();
		}
		PageId ++;
		ShowPage(RESULT_OUTTIME);
	}
	/// <summary>
	/// Takes the first sentence that has a '[' (mode 2) or that contains the word
	/// case-insensitively once brackets are removed (mode 3). It falls back to mode 1, the word
	/// alone, when no sentence qualifies, when the brackets are unbalanced or nested, or when an
	/// exception is thrown.
	/// </summary>
	PageInfo GenPageInfo(int wordId){
		string chn = "";
		string sen = "";
		int senNumber = 0;
		PageInfo page = new PageInfo();
		AppData.WordInfo word = AppData.GetWordById(wordId);
		senStartIndex.Clear();
		senEndIndex.Clear();
		fillInMode = 1;
		page.WordId = wordId;
		page.WordInfo = word;
		try{
			for (int i = 0; i < word.SenList.Count; i++) //找到单词第一次出现的位置，成功则跳出循环。要么单词在方括号内，要么在句子中
			{
				// GetIndexOfSen appends, so the lists hold the positions of every bracket in
				// sentence i.
				GetIndexOfSen(senStartIndex, word.SenList[i].Eng, '[');
				GetIndexOfSen(senEndIndex, word.SenList[i].Eng, ']');
				if(senStartIndex.Count > 0)
				{
					chn = word.SenList[i].Chn;
					sen = word.SenList[i].Eng;
					senNumber = i;
					fillInMode = 2; //第一种：完全挖空；第二种：单词在句子括号内，括号内挖空，括号外无括号；第三种：单词完全挖空，句子全部展现
					break;
				} 
				else
				{
					// Example: word "apple" in "Apples are red" gives position 0 and end 4, so
					// mode 3 shows "_____s are red".
					int wordPos = word.SenList[i].Eng.ToLower().Replace("[", "").Replace("]", "").IndexOf(word.Word.ToLower()); //左方括号和右方括号都不用大小写。
					if(wordPos != -1)
					{
						senStartIndex.Add(wordPos);
						senEndIndex.Add(wordPos + word.Word.Length - 1); //这个结束下标值为单词在句子中的开始下标值加上单词长度再减1
						chn = word.SenList[i].Chn.Replace("[", "").Replace("]", "");
						sen = word.SenList[i].Eng.Replace("[", "").Replace("]", "");
						senNumber = i;
						fillInMode = 3;
						break;
					}
				}
			}

			// Nested or unmatched brackets return a negative value and force mode 1; when no
			// sentence matched, sen is empty, returns 0, and mode 1 stays.
			if(CheckSenBracket(sen) < 0)
			{
				fillInMode = 1;		// 第一种：完全挖空；第二种：单词在句子括号内，括号内挖空，括号外无括号；第三种：单词完全挖空，句子全部展现
			}

			if(fillInMode == 2)		//句子中存在方括号，且没有缺失
			{	
				currentIndexOfSen = 0;
				for(int i = 0; i < senStartIndex.Count; i ++)
				{
					while(currentIndexOfSen < senStartIndex[i]){
						page.Word += sen[currentIndexOfSen];
						currentIndexOfSen ++;
					}
					currentIndexOfSen ++;
					while(currentIndexOfSen < senEndIndex[i])
					{
						// Non-letters inside the brackets, such as spaces or apostrophes, stay
						// visible, so only letters need typing.
						if(IsLetter(sen[currentIndexOfSen].ToString())) page.Word += "_";
						else page.Word += sen[currentIndexOfSen];
						currentIndexOfSen ++;
					}
					currentIndexOfSen ++;
				}
				while(currentIndexOfSen < sen.Length){
					page.Word += sen[currentIndexOfSen];
					currentIndexOfSen ++;
				}
				
				page.Explain = chn;
				page.originContent = sen.Replace("[", "").Replace("]", "");
				page.fillContent = page.Word;
				currentIndexOfSen = 0;
			}
			else if(fillInMode == 3)
			{
				// Masks only letters inside the inclusive range of the first match; the rest of
				// the sentence shows in full.
				for(int i = 0; i < sen.Length; i ++)	//这种情况不用考虑有多个单词的情况，只要知道第一次匹配的结果就行了。
				{
					if(IsLetter(sen[i].ToString()))//说明当前字符是一个字母
					{
						if((i >= senStartIndex[0] && i <= senEndIndex[0])) page.Word += "_";	// 从相对于整个句子第几个字符开始 到 几结束
						else page.Word += sen[i].ToString();
					}
					else page.Word += sen[i].ToString();
				}
				
				page.Explain = chn;
				page.originContent = sen;
				page.fillContent = page.Word;
				currentIndexOfSen = 0;
			}
		}
		catch(Exception e){
			Global.Error("SetWord" + e);
			fillInMode = 1;
		}

		// Example: "ice-cream" becomes "i__-_____", keeping the first letter and any non-letters;
		// a one-character word becomes "_" whatever it is.
		if(fillInMode == 1)//句子中不存在方括号，或者fillInMode == 1情况。设置为单词完全挖空。
		{
			page.Word = "";
			if(word.Word.Length == 1) 
			{
				page.Word = "_";
			}
			else
			{
				for(int i = 0; i < word.Word.Length; i ++)
				{
					if(IsLetter(word.Word[i].ToString())) 
					{
						if(i == 0) page.Word += word.Word[i].ToString(); //第一个字母不挖掉
						else page.Word += "_"; 
					}
					else page.Word += word.Word[i].ToString();
				}
			}
			page.originContent = word.Word;
			page.Explain = word.Explain;
			page.fillContent = page.Word;
			currentIndexOfSen = 0;
			// -1 makes the audio choice below fall to the word's own recording.
			senNumber = -1;
		}
		// A match in a third or later sentence also leaves audioSource at its default 0, so the
		// word audio plays.
		if(fillInMode == 1) page.audioSource = 0;//读音郑重的单词
		else if(senNumber == 0) page.audioSource = 1;//读音为第一句语音
		else if(senNumber == 1) page.audioSource = 2;//第二句语音

		return page;
	}
	/// <summary>
	/// The first call starts a background audio download and sets IsPause to 0, which lets Update
	/// react to taps.
	/// </summary>
	void ShowPage(int result = 0){
		if(IsPause == -1)
		{
			Sound.IsDownComplete = false;
			StartCoroutine(Sound.DownNetAudio());
			IsPause = 0;
		}
		Global.Log("ShowPage PageId - " + PageId + "/" + PageList.Count + "  TestWordId - " + TestWordId + "/" + TestWordList.Count + "  result - " + result);
		if(PageId >= PageList.Count)	
		{
			Global.Log("ShowPage: " + PageId + "/" + PageList.Count);
			return ;
		}
		// Stops the previous countdown so it cannot advance the pages a second time after this
		// page is shown.
		StopCoroutine("SecCount");
		HideAll();
		if(PageList[PageId].PageMode == MODE_PRESS){//测试页
			tIntro.gameObject.SetActive(true);
			tIntro.text = PageList[PageId].Word; //第一页
			return ;
		}
		if(PageList[PageId].PageMode == MODE_END){
			tIntro.gameObject.SetActive(true);
			// Example: 30 questions with 24 right shows 80.0% (format P1, one decimal).
			int num = WordNum + ExplainNum + ListenNum;
			int right = WordRight + ExplainRight + ListenRight;
			float per = (float)right/num;
			tIntro.text = "总计测试单词数量为：" + num + "个\n其中正确数量为：" + right + "个\n正确率为：" + per.ToString("P1") + "\n点击屏幕结束测试";
			return ;
		}

		// tWord still holds the answer written just before ShowPage was called; TestWordId is
		// raised here so the next word page numbers its question correctly.
		if(PageList[PageId].PageMode == MODE_RESULT){//结果显示页
			AppData.GetWordById(TestWordList[TestWordId]);
			if(result == RESULT_WRONG) tIntro.text = "错误！正确答案是：\n\n\n";
			else if(result == RESULT_OUTTIME) tIntro.text = "超时！正确答案是：\n\n\n";
			else if(result == RESULT_RIGHT) tIntro.text = "正确！\n\n\n";
			TestWordId ++;
			tIntro.gameObject.SetActive(true);
			tWord.gameObject.SetActive(true);
			tCount.gameObject.SetActive(true);
			RemainSec = SHOW_RESULT_SEC;
			StartCoroutine("SecCount");
			return ;
		}
		
		if(PageList[PageId].PageMode == MODE_WORD){//测试中的页面
			PageInfo page = PageList[PageId];
			if(TestWordId >= TestWordList.Count) return ;
			// Longer text gets a smaller font: more than 90 characters uses 27, 61 to 90 uses 40,
			// and anything shorter uses 60.
			if(page.Word.Length > 90) tWord.fontSize = 27;
			else if(page.Word.Length > 60) tWord.fontSize = 40;
			else tWord.fontSize = 60;
			if(page.Explain.Length > 90) tExplain.fontSize = 27;
			else if(page.Explain.Length > 60) tExplain.fontSize = 40;
			else tExplain.fontSize = 60;
			if(page.audioSource == 0) pageAudio.clip = page.WordInfo.WordAudio;//读音为整个单词
			else if(page.audioSource == 1) pageAudio.clip = page.WordInfo.SenList[0].SenAudio;//读音为句子
			else if(page.audioSource == 2) pageAudio.clip = page.WordInfo.SenList[1].SenAudio;//读音为句子
			PlaySound(1);
			tWord.text = page.Word;
			tExplain.text = page.Explain;
			
			
			// PlaySound stops before it plays, so this second call restarts the same clip from the
			// start.
			PlaySound(1);
			RemainSec = TEST_WAIT_SEC;
			tWord.gameObject.SetActive(true);
			tExplain.gameObject.SetActive(true);
			tSec.gameObject.SetActive(true);
			tCount.text = "题目 - " + (TestWordId + 1) + "/" + TestWordList.Count;
			tCount.gameObject.SetActive(true);
			pBoard.SetActive(true);
			StartCoroutine("SecCount");
		}		
	}

	/// <summary>
	/// Collects the distinct word ids of every lesson in the test book, in first-seen order; only
	/// the book test reads this list.
	/// </summary>
	void GenerateAllWordList()
	{
		foreach(AppData.LessonInfo lesson in AppData.LessonList){//遍历所有课程
			if(lesson.BookId == AppData.TestBookId){//课程对应的书本id与测试范围相同，则继续。
				foreach(AppData.LessonInfo.TinyWordInfo word in lesson.WordList)
				{
					if(!FindWordInAllList(word.WordId)) AllWordList.Add(word.WordId);//单词是新的，且课程对应的书本id与测试范围相同，则将这个单词的id保存
				}
			}
		}
	}

	/// <summary>
	/// Resets the score counters, then picks min(30, distinct book words) shuffled words for a book
	/// test, or every word of the lesson in shuffled order for a lesson test.
	/// </summary>
	void GenerateTestWordList()
	{
		TestWordId = 0; 
		TestWordList.Clear();
		WordNum = 0;
		WordRight = 0;
		ExplainNum = 0;
		ExplainRight = 0;
		ListenNum = 0;
		ListenRight = 0;
		int num = 0;
		if(AppData.TestKind == 0) //测试种类为根据本册词汇随机测试
		{
			if(TEST_KIND_BOOK_WORD_NUM > AllWordList.Count) num = AllWordList.Count;
			else num = TEST_KIND_BOOK_WORD_NUM;
			AllWordList = ReOrder(AllWordList);
			for(int i=0;i<num;i++)
			{
				TestWordList.Add(AllWordList[i]);
			}
			
		}
		else if(AppData.TestKind == 1)//测试种类为根据某课程词汇测试
		{
			foreach(AppData.LessonInfo.TinyWordInfo word in AppData.GetLessonById(AppData.TestLessonId,0).WordList)//课程包含的词汇有多少单词就进行多少次随机测试
			{
				TestWordList.Add(word.WordId);
			}
			TestWordList = ReOrder(TestWordList);
		}
		// The end page totals the three Num counters, so this makes each question count once.
		ListenNum = TestWordList.Count;
	}
	/// <summary>
	/// Sorts by a random key per element and returns a new list; a new Random is seeded on each
	/// call.
	/// </summary>
	List<int> ReOrder(List<int> list)//self-defining sort function
	{
		var rnd = new System.Random();
		return list.OrderBy(key => rnd.Next()).ToList();
	}
	
	bool FindWordInAllList(int wordId)
	{
		foreach(int id in AllWordList){
			if(wordId == id) return true;
		}
		return false;
	}
	/// <summary>
	/// Stopping SecCount freezes RemainSec, so OnQuitNoClick can resume the countdown where it
	/// stopped.
	/// </summary>
	void ShowQuit(){
		Global.Log("ShowQuit");
		StopCoroutine("SecCount");
		IsPause = 1;
		pQuit.SetActive(true);
	}
	/// <summary>
	/// Reacts only to taps on the intro and end pages; word and result pages are driven by the
	/// buttons and SecCount.
	/// </summary>
	void Update () {
		if(IsPause == -1) return ;
		if(IsPause == 1) return ;
		if(PageList[PageId].PageMode == MODE_PRESS)
		{
			if(Input.anyKeyDown){
				// The first tap on the intro starts the exam-time counting in FixedUpdate.
				if(PageId == 0) StartCountExamSec = 1;
				PageId ++;
				ShowPage();
			}
			return ;
		} 
		else if(PageList[PageId].PageMode ==  MODE_WORD) 
		{
			return ;
		}
		else if(PageList[PageId].PageMode == MODE_RESULT) 
		{
			return ;
		}
		else if(PageList[PageId].PageMode == MODE_END) {
			if(Input.anyKeyDown) {
				// Setting IsPause first stops further taps from starting a second save.
				IsPause = 1;
				StartCoroutine("SaveExam");
			}
			return ;
		}
	}
	/// <summary>
	/// Adds the result to the local test list, posts the same fields to the server, and loads the
	/// main scene on every path, whether the post succeeds or fails.
	/// </summary>
	IEnumerator SaveExam(){
		pQuit.SetActive(false);
		tIntro.gameObject.SetActive(true);
		tIntro.text  = "正在保存数据，请稍候....";	
		StartCountExamSec = 0;
		if(AppData.TestKind == 1) //课程测试
		{
			AppData.LessonTestInfo lesson = new AppData.LessonTestInfo();
			lesson.book_id = AppData.TestBookId;
			lesson.lesson_id = AppData.TestLessonId;
			lesson.test_id = AppData.GetLessonList(AppData.TestBookId,AppData.TestLessonId).Count;
			lesson.test_time = DateTime.Now;
			lesson.word_num = WordNum;
			lesson.word_right = WordRight;
			lesson.explain_num = ExplainNum;
			lesson.explain_right = ExplainRight;
			lesson.listen_num = ListenNum;
			lesson.listen_right = ListenRight;
			lesson.valid_exam_sec = ValidExamSec;
			lesson.total_exam_sec = TotalExamSec;
			AppData.LessonTestList.Add(lesson);

			string url = Global.Server + "userexam.php";
			JSONStr json = new JSONStr();
			json.Add("act","savelesson");
			json.Add("id",Global.User.UserId.ToString());
			json.Add("pwd",Global.User.PassWord);
			json.Add("book_id",lesson.book_id.ToString());
			json.Add("lesson_id",lesson.lesson_id.ToString());
			json.Add("test_id",lesson.test_id.ToString());
			// The time is formatted as text and URL-escaped before it is added.
			json.Add("test_time",WWW.EscapeURL(lesson.test_time.ToString("yyyy-MM-dd HH:mm:ss")));
			json.Add("word_num",lesson.word_num.ToString());
			json.Add("word_right",lesson.word_right.ToString());
			json.Add("explain_num",lesson.explain_num.ToString());
			json.Add("explain_right",lesson.explain_right.ToString());
			json.Add("listen_num",lesson.listen_num.ToString());
			json.Add("listen_right",lesson.listen_right.ToString());
			json.Add("valid_exam_sec",lesson.valid_exam_sec.ToString());
			json.Add("total_exam_sec",lesson.total_exam_sec.ToString());
			Global.Log("SaveExamLesson:" + url);
			WWW www = AppData.POST(url,json);
			if(!string.IsNullOrEmpty(www.error))
			{
				Global.Log(www.error);
				Application.LoadLevel("main");
				yield break;
			}
			yield return www;
			Global.Log("SaveExamLesson return - " + www.text);
			if(www.text.Trim()=="" || www.text == null)
			{
				Application.LoadLevel("main");
				yield break;
			}
			
			// A nonzero error in the reply is only logged; the main scene loads either way.
			var jsonData = SimpleJSON.JSON.Parse(www.text.Trim());
			int error = jsonData["error"].AsInt;
			if(error != 0) Global.Log("SaveExamLesson error - " + error);
		}
		else if(AppData.TestKind == 0)
		{
			AppData.BookTestInfo book = new AppData.BookTestInfo();
			book.book_id = AppData.TestBookId;
			book.test_id = AppData.GetBookList(AppData.TestBookId).Count;
			book.test_time = DateTime.Now;
			book.word_num = WordNum;
			book.word_right = WordRight;
			book.explain_num = ExplainNum;
			book.explain_right = ExplainRight;
			book.listen_num = ListenNum;
			book.listen_right = ListenRight;
			book.valid_exam_sec = ValidExamSec;
			book.total_exam_sec = TotalExamSec;
			AppData.BookTestList.Add(book);

			string url = Global.Server + "userexam.php";
			JSONStr json = new JSONStr();
			json.Add("act","savebook");
			json.Add("id",Global.User.UserId.ToString());
			json.Add("pwd",Global.User.PassWord);
			json.Add("book_id",book.book_id.ToString());
			json.Add("test_id",book.test_id.ToString());
			json.Add("test_time",WWW.EscapeURL(book.test_time.ToString("yyyy-MM-dd HH:mm:ss")));
			json.Add("word_num",book.word_num.ToString());
			json.Add("word_right",book.word_right.ToString());
			json.Add("explain_num",book.explain_num.ToString());
			json.Add("explain_right",book.explain_right.ToString());
			json.Add("listen_num",book.listen_num.ToString());
			json.Add("listen_right",book.listen_right.ToString());
			json.Add("valid_exam_sec",book.valid_exam_sec.ToString());
			json.Add("total_exam_sec",book.total_exam_sec.ToString());
			Global.Log("SaveExamBook:" + url);
			WWW www = AppData.POST(url,json);
			if(!string.IsNullOrEmpty(www.error))
			{
				Global.Log(www.error);
				Application.LoadLevel("main");
				yield break;
			}
			yield return www;
			Global.Log("SaveExamBook return - " + www.text);
			if(www.text.Trim()=="" || www.text == null)
			{
				Application.LoadLevel("main");
				yield break;
			}
			
			var jsonData = SimpleJSON.JSON.Parse(www.text.Trim());
			int error = jsonData["error"].AsInt;
			if(error != 0) Global.Log("SaveExamBook error - " + error);
		}
		Application.LoadLevel("main");
	}
	void OnQuitYesClick(){
		Application.LoadLevel("main");
	}
	/// <summary>
	/// Resumes the countdown from the frozen RemainSec on word and result pages; on the intro or
	/// end page, Update takes over again once IsPause is 0.
	/// </summary>
	void OnQuitNoClick(){
		pQuit.SetActive(false);
		IsPause = 0;
		if(PageId >= PageList.Count) 
		{
			Application.LoadLevel("main");
			return ;
		}
		if(PageList[PageId].PageMode == MODE_RESULT || PageList[PageId].PageMode == MODE_WORD)
		{	
			StartCoroutine("SecCount");
		}
	}
	void OnPlayClick(){
		PlaySound(1);
	}
	/// <summary>
	/// The pass button is shown only in debug mode; it flags UseShortKey and counts the word as
	/// wrong.
	/// </summary>
	void OnPassClick(){
		OnClick("pa");
	}
	void OnQuitClick(){
		ShowQuit();
	}
	/// <summary>
	/// The streak picks the clip: first right answer "yes", then "good", then "excellent", then
	/// "perfect" for the fourth and every later one.
	/// </summary>
	void AnswerRight(){
		if(ContinusRight == 0){
			Sound.LoadLocalAudio(WordAudio,"yes");
			Sound.Play(WordAudio);
			ContinusRight ++;
		}
		else if(ContinusRight == 1){
			Sound.LoadLocalAudio(WordAudio,"good");
			Sound.Play(WordAudio);
			ContinusRight ++;
		}
		else if(ContinusRight == 2){
			Sound.LoadLocalAudio(WordAudio,"excellent");
			Sound.Play(WordAudio);
			ContinusRight ++;
		}
		else if(ContinusRight > 2){
			Sound.LoadLocalAudio(WordAudio,"perfect");
			Sound.Play(WordAudio);
			ContinusRight ++;
		}
		ListenRight ++;
	}
	/// <summary>
	/// Resets the streak, so the next right answer plays "yes" again.
	/// </summary>
	void AnswerWrong(){
		ContinusRight = 0;
		Sound.LoadLocalAudio(WordAudio,"oh");
		Sound.Play(WordAudio);
	}
	/// <summary>
	/// Each letter button sends "k" plus its lowercase letter; OnClick reads only the second
	/// character.
	/// </summary>
	void OnAClick(){
		OnClick("ka");
	}
	void OnBClick(){
		OnClick("kb");
	}
	void OnCClick(){
		OnClick("kc");
	}
	void OnDClick(){
		OnClick("kd");
	}
	void OnEClick(){
		OnClick("ke");
	}
	void OnFClick(){
		OnClick("kf");
	}
	void OnGClick(){
		OnClick("kg");
	}
	void OnHClick(){
		OnClick("kh");
	}
	void OnIClick(){
		OnClick("ki");
	}
	void OnJClick(){
		OnClick("kj");
	}
	void OnKClick(){
		OnClick("kk");
	}
	void OnLClick(){
		OnClick("kl");
	}
	void OnMClick(){
		OnClick("km");
	}
	void OnNClick(){
		OnClick("kn");
	}
	void OnOClick(){
		OnClick("ko");
	}
	void OnPClick(){
		OnClick("kp");
	}
	void OnQClick(){
		OnClick("kq");
	}
	void OnRClick(){
		OnClick("kr");
	}
	void OnSClick(){
		OnClick("ks");
	}
	void OnTClick(){
		OnClick("kt");
	}
	void OnUClick(){
		OnClick("ku");
	}
	void OnVClick(){
		OnClick("kv");
	}
	void OnWClick(){
		OnClick("kw");
	}
	void OnXClick(){
		OnClick("kx");
	}
	void OnYClick(){
		OnClick("ky");
	}
	void OnZClick(){
		OnClick("kz");
	}
	void OnBackspaceClick(){
		OnClick("bk");
	}
	/// <summary>
	/// Handles only two-character codes: "bk" for backspace, "pa" for pass, and "k" plus a letter.
	/// </summary>
	void OnClick(string bName){
		if(bName.Length==2){
			PageInfo cur = PageList[PageId];
			if(bName == "bk")
			{
				// Scans from the end for the first character that differs case-insensitively from
				// fillContent, which is the last typed letter, and puts "_" back. Example:
				// fillContent "a____" and text "abc__" give "ab___"; with nothing typed the text
				// is unchanged.
				currentIndexOfSen = tWord.text.Length - 1;
				while(currentIndexOfSen > -1)  //整个单词的条件判断，从后往前判断
				{
					if(tWord.text[currentIndexOfSen].ToString().ToLower() != cur.fillContent[currentIndexOfSen].ToString().ToLower())
					{
						//串起来，去掉输入错误的字母，显示原来的待输入字母“_”
						tWord.text = tWord.text.Substring(0, currentIndexOfSen) + "_" + tWord.text.Substring(currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);
						return;
					}
					currentIndexOfSen --;
				}
				return;
			}

			if(bName == "pa")//如果点击的是跳过
			{
				Global.UserStatus.UseShortKey = 1;
				tWord.text = cur.originContent;
				AnswerWrong();
				PageId ++;
				ShowPage(RESULT_WRONG);
				return;
			}
			int ch = bName[1];
			// Uppercase ASCII becomes lowercase by adding 32, for example 'K' (75) becomes 'k'
			// (107).
			if(65<=ch && ch<=90) ch += 32;
			if(97<=ch && ch<=122)
			{
				// Fills the first blank and counts the blanks that were there before the key; a
				// count of 1 means the last blank was just filled. Example: "a__" becomes "ab_"
				// with count 2, then "abc" with count 1, which triggers grading.
				int count = 0;//下划线的数量
				currentIndexOfSen = 0;
				while(currentIndexOfSen < tWord.text.Length){
					if(tWord.text[currentIndexOfSen] == '_'){
						count ++;
						if(count == 1) tWord.text = tWord.text.Substring(0, currentIndexOfSen) + ((char)ch).ToString() + tWord.text.Substring(currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);//串起来，将待输入处掩饰为指定字母
					}
					currentIndexOfSen ++;
				}
				if(count == 1){
					PlaySound(0);
					// The comparison ignores case; either way tWord is reset to originContent so
					// the result page shows the true spelling.
					if(tWord.text.ToLower() == cur.originContent.ToLower()){//检测锁输入是否正确
						tWord.text = cur.originContent;
						AnswerRight();
						PageId ++;
						ShowPage(RESULT_RIGHT);
						return;
					}
					tWord.text = cur.originContent;
					AnswerWrong();
					PageId ++;
					ShowPage(RESULT_WRONG);
					return;
				}
			}
		}
	}
	/// <summary>
	/// Appends the index of every matching character without clearing the list first.
	/// </summary>
	void GetIndexOfSen(List<int> indices, string sen, char bracket)//取得句子中bracket所在下标。
	{
		for(int i = 0; i < sen.Length; i++)
		{
			if(sen[i] == bracket) indices.Add(i);
		}
	}
	/// <summary>
	/// Returns 0 for balanced, unnested brackets, -1 for a '[' inside an open one, -2 for a ']'
	/// with no open '[', and -3 for a '[' left open; "a [b] [c]" gives 0 and "a [b [c]]" gives -1.
	/// </summary>
	int CheckSenBracket(string sen){//取得句子中左括号和右括号的匹配关系
		int inBracket = 0;
		for(int i=0;i<sen.Length;i++){
			char ch = sen[i];
			if(ch == '[')
			{
				if(inBracket == 0) inBracket = 1;
				else return -1;
			}
			if(ch == ']')
			{
				if(inBracket == 1) inBracket = 0;
				else return -2;
			}
		}
		if(inBracket == 1) return -3;
		return 0;
	}
	/// <summary>
	/// True only for a non-empty string of ASCII letters; called on single characters, so accented
	/// letters count as non-letters and are never masked.
	/// </summary>
	bool IsLetter(string input)//string to string匹配
	{
		string pattern = "^[A-Za-z]+$";
		Regex re = new Regex(pattern);
		return re.IsMatch(input);
	}
}
