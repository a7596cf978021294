/*
 * The home screen. Its buttons load the other scenes, it makes sure a lesson is chosen, and it
 * shows the current book and lesson names. The study and test buttons set shared state before
 * changing scene.
 */
using UnityEngine;
using UnityEngine.UI;

//首页: 当前课本和课程, 进入各界面
public class main : MonoBehaviour {
	public Text tLesson;

	public Button bBook;
	public Button bDict;
	public Button bUser;
	public Button bData;
	public Button bIntro;
	public Button bStudy;
	public Button bBookTest;
	public Button bLessonTest;

	void Start () {
		bBook.onClick.AddListener(() => Application.LoadLevel("book"));
		bDict.onClick.AddListener(() => Application.LoadLevel("dict"));
		bUser.onClick.AddListener(() => Application.LoadLevel("user"));
		bData.onClick.AddListener(() => Application.LoadLevel("data"));
		bIntro.onClick.AddListener(() => Application.LoadLevel("intro"));
		bStudy.onClick.AddListener(OnStudyClick);
		bBookTest.onClick.AddListener(() => OnTestClick(0));
		bLessonTest.onClick.AddListener(() => OnTestClick(1));

		// Picks a lesson before CurrentLesson is read, so a first visit can already show one.
		AppData.SetLessonAbleStudy();
		AppData.BookInfo book = AppData.GetBookById(Global.User.CurrentBookId);
		AppData.LessonInfo lesson = Global.User.CurrentLesson;
		// A missing book or lesson leaves its line empty.
		tLesson.text = (book == null ? "" : book.BookName) + "\n" + (lesson == null ? "" : lesson.LessonName);
	}

	void OnStudyClick() {
		if (Global.User.CurrentLesson == null)
			return;
		// The words are set up before the study scene loads.
		WordSort.InitWord(Global.User.CurrentLesson, Global.User.TrueMemoryEngine);
		Application.LoadLevel("study");
	}

	//kind 0 课本测试 1 课程测试
	void OnTestClick(int kind) {
		// A book test is allowed without a current lesson, but a lesson test is not.
		if (kind == 1 && Global.User.CurrentLesson == null)
			return;
		AppData.TestKind = kind;
		AppData.TestLexiconId = Global.User.CurrentLexiconId;
		AppData.TestBookId = Global.User.CurrentBookId;
		// A book test stores lesson id 0.
		AppData.TestLessonId = kind == 1 ? Global.User.CurrentLesson.LessonId : 0;
		Application.LoadLevel("examword");
	}
}
