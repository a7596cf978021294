/*
 * Runs one vocabulary study session as a per-word state machine. StatePoint takes the next word
 * from WordSort and starts AddWordAnima, which picks a step by the lesson's box: a timed
 * show-and-recognise step (white), spelling (yellow), guessing (green) or sentence filling (blue).
 * Most handlers and all typed keys go through OnClick, which first moves the idle-second counter
 * into the daily and per-box totals. FixedUpdate drives a one-second clock for the countdown, the
 * pause after 60 idle seconds and the assistant events. Chosen mnemonics are posted at the next
 * StatePoint. When the words run out, StateEnd and SaveLesson store progress and reload the book
 * record.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SimpleJSON;

public class study : MonoBehaviour {

        /// <summary>
        /// Wired in Start. Yes leads to the explanation and No to the pass panel. Right and Wrong
        /// report the result to WordSort. Pass moves to the next word. Spell gives up during a
        /// typing exercise, and Focus toggles the word in the lesson's focus list.
        /// </summary>
        public Button bYes, bNo, bBack, bInfo, bReview;
        public Button bInfoBack;
        public Button bRight, bWrong, bFocus;
        public Button bPass;
        public Button bSpeak, bSen1, bSen2;

        public Button bEndBack, bContinue;

        public Button bSpell;

        /// <summary>
        /// bMem raises or lowers the mnemonic panel. The A, C, H and M buttons pick the first
        /// MEM_BY_SIMILE, ASSOCIATION, HOMONYM and WORD mnemonic. N opens the shared list and U
        /// opens the user's own editor. The NClose/NUse and UClose/UPost/UUse buttons drive those
        /// two windows.
        /// </summary>
        public Button bMem, bMemH, bMemM, bMemA, bMemN, bMemC, bMemU, bNClose, bNUse, bUClose, bUPost, bUUse;

        public Toggle toMemU;

        public Text tExplain;
        public Text tSec;
        public Text tSen;
        public Text tSen1Title;

        public Text tEndBack;

        public Text tContinue;

        public Text tMem, tMemTitle, tMemTip;
        public Text tIpa;
        public Text tEndTip;

        public Text tPass;

        public Text tSpell;

        public InputField iMemU;
        
        public GameObject pSen, pPoint, pAnima, pShow, pMain, pExplain, pPass, pSpell, pWord, pEnd, pInfo, pReview, pBoard, pMem, pMemShow, pMemShowN, pMemShowU;

        /// <summary>
        /// Start gives this object's Animator a controller chosen from the user's assistant
        /// setting. ShowAssistant plays event animations on it and writes their text into tTalk.
        /// </summary>
        public GameObject sA;
        public Text tTalk;

        /// <summary>
        /// Letter keys of the on-screen keyboard. Start maps each one to OnClick with "k" plus its
        /// letter, the same two-character code that Update builds from typed input.
        /// </summary>
        public Button bA, bB, bC, bD, bE, bF, bG, bH, bI, bJ, bK, bL, bM, bN, bO, bP, bQ, bR, bS, bT, bU, bV, bW, bX, bY, bZ;
        public Button bBackspace, bKeySound;

        public GameObject vMem;
        public ToggleGroup tgMem;
        public Text tWord;

    /// <summary>
    /// Values of StudyState. CheckRemain, OnClick, OnKeyClick, SetWord and Update branch on them,
    /// so each State* method sets StudyState before calling a helper that reads it.
    /// </summary>
    private const int STATE_POINT		= 1;
    private const int STATE_ANIMA		= 2;
    private const int STATE_SHOW		= 3;
    private const int STATE_EXPLAIN   	= 4;
    private const int STATE_PASS        = 5;
    private const int STATE_SPELL		= 6;
    private const int STATE_GUESS		= 7;
    private const int STATE_FILL		= 8;
    private const int STATE_END			= 9;

    /// <summary>
    /// Mnemonic categories, matched against Mnemonic.MemType. SetMemByType also takes 0, meaning no
    /// category chosen, and then tries several categories in a fixed order.
    /// </summary>
    private const int MEM_BY_HOMONYM_TYPE       = 1;
    private const int MEM_BY_ASSOCIATION_TYPE   = 2;
    private const int MEM_BY_WORD_TYPE          = 3;
    private const int MEM_BY_SIMILE_TYPE        = 4;
    private const int MEM_BY_NET_TYPE           = 5;
    private const int MEM_BY_USER_TYPE          = 6;

    /// <summary>
    /// Current STATE_* value; each State* method sets it first.
    /// </summary>
    private int StudyState;

    /// <summary>
    /// Seconds left on the countdown. CheckRemain lowers it once per second and acts only on the
    /// step from 1 to 0, so a value left after a state ends keeps counting down while tSec is
    /// hidden.
    /// </summary>
    private int RemainSec;

		/// <summary>
		/// Set to 1 by StatePoint when GenDivide parsed this word's divide string, so that AddWord
		/// and AddWordAnima lay out DivideList segments instead of single characters. Reset to 0
		/// for every word.
		/// </summary>
		private int UseDivide;

		/// <summary>
		/// Seconds since the last OnClick. OnClick adds it to the daily totals and zeroes it, and
		/// CheckTime pauses the clock when it reaches 60.
		/// </summary>
		private int ValidCountSec;
        /// <summary>
        /// Milliseconds counted by FixedUpdate toward the next one-second tick.
        /// </summary>
        private int tmpMilliSec;

	private const int KEY_ANY		=		600;

	/// <summary>
	/// Wrong full answers in the current typing exercise. The third one ends the exercise through
	/// SpellWrong.
	/// </summary>
	private int	fillErrorTimes;

	/// <summary>
	/// Shared loop cursor. SetWord, OnKeyClick and the backspace branch of OnClick all use this
	/// field as their index, so its value between calls carries no meaning.
	/// </summary>
	private int currentIndexOfSen;

	private bool keySound = true;
    public AudioSource KeyDownAudio;

    public AudioSource WordSource;
    public AudioSource Sen1Source;
		public AudioSource Sen2Source;
		public AudioSource CharacterSource;

	/// <summary>
	/// Answer and puzzle template of the current typing exercise, both set by SetWord. They always
	/// have the same length, because blanks replace letters one for one.
	/// </summary>
	private string originContent = "";
	private string fillContent = "";

	/// <summary>
	/// Sentence-fill layout chosen by SetWord. Mode 1 blanks the word itself, mode 2 blanks the
	/// bracketed parts of a sentence, and mode 3 blanks the word where it occurs in a sentence that
	/// has no brackets.
	/// </summary>
	private	int	fillInMode = 1;
	/*
	 * 1 散单词
	 * 2 theater的句式
	 * 3 正常句式
	 */
	private List<int> senStartIndex = new List<int>();
	/// <summary>
	/// Together with senStartIndex, holds the positions of '[' and ']' in mode 2, or of the word's
	/// first and last letter in mode 3. SetWord clears both lists before filling them.
	/// </summary>
	private List<int> senEndIndex = new List<int>();

    /// <summary>
    /// Mnemonic category the user picked for the current word, or 0. A nonzero value makes the next
    /// StatePoint post SelectMemId through AddMem.
    /// </summary>
    private int UserClickMemType;
    /// <summary>
    /// Mnemonic id that AddMem posts. AddMem clears it once its request has finished.
    /// </summary>
    private int SelectMemId;
    /// <summary>
    /// Index in MemNList of the highlighted shared mnemonic; OnNUseClick acts on it.
    /// </summary>
    private int SelectMemIndexInList;

		private List<AppData.Mnemonic> NewMemList = new List<AppData.Mnemonic>();
    /// <summary>
    /// Rows shown in the shared-mnemonic window, in display order, so a row's index is its list
    /// index.
    /// </summary>
    private List<AppData.Mnemonic> MemNList = new List<AppData.Mnemonic>();

    /// <summary>
    /// Index of the sentence SetWord chose for a fill exercise, or -1 for the word-only layout. The
    /// soundword click plays sentence audio 1 or 2 for index 0 or 1, and the word audio for -1.
    /// </summary>
    private int selectEngId;
		/// <summary>
		/// Sentence text and translation chosen for a fill exercise. In mode 2 selectEng keeps its
		/// brackets, because the brackets mark the blanks.
		/// </summary>
		private string selectEng = "";
		private string selectChn = "";
		/// <summary>
		/// Which example sentence, 0 or 1, is on screen. OnSpeakClick plays audio showSenId + 1.
		/// </summary>
		private int showSenId;

		/// <summary>
		/// Width given to a space in the letter layouts. AddCharacter also uses it as the height
		/// offset of the phonetic label.
		/// </summary>
		private	const	float		BLANK_WIDTH = 30.0f;

		private	ModalWaitting modalWaitting;
	private ModalPanel modalPanel;

		public Animator aMem;

	/// <summary>
	/// 1 while the mnemonic panel is animated up. OnMemClick toggles it, and ShowpMem puts it back
	/// to 0.
	/// </summary>
	private int isMemUp;

		public Animator aBoard;
		private int isBoardUp;

	/// <summary>
	/// Width of each character or segment that AddWord laid out, in order. AddWordAnima and
	/// SetIpaExplain reuse it, so AddWord must run first for the same word.
	/// </summary>
	private List<float> WList = new List<float>();

	/// <summary>
	/// One segment of a divided word from GenDivide. It holds the segment's letters, whether the
	/// segment is drawn raised, and the letter indexes marked with a single or double line. It can
	/// also carry a phonetic label over letters IpaStart to IpaEnd; both stay -1 when there is no
	/// label.
	/// </summary>
	public class DivideInfo {
    public string Divide;
    public int IsUp;
    public List<int> SingleLine = new List<int>();
    public List<int> DoubleLine = new List<int>();
    public int IpaStart = -1;
    public int IpaEnd = -1;
    public string Ipa = "";
}
		/*
		 * IsUp 0 没有上标
		 * 		1 有上标
		 */
		private	List<DivideInfo> DivideList = new List<DivideInfo>();

		/// <summary>
		/// Mnemonic type whose button ClickMemButton last disabled. It is 0 until the first
		/// selection, and NoClickMemButton ignores 0.
		/// </summary>
		private int		CurrentMemButtonId;

		/// <summary>
		/// 1 while the shared or own mnemonic window is open. Update then ignores the keyboard, so
		/// typing into the editor does not feed the spelling exercise.
		/// </summary>
		private int ShowMemWin;

	// Use this for initialization
	void Start () {
        Global.Log("Study Start func begin - Time : " + Time.time);

        // Both modal singletons are fetched once here. They are reused for the idle-pause prompt
        // and the saving overlay.
        modalPanel = ModalPanel.Instance();
        modalWaitting = ModalWaitting.Instance();

            bYes.onClick.AddListener(OnYesClick);
            bNo.onClick.AddListener(OnNoClick);
            bRight.onClick.AddListener(OnRightClick);
            bWrong.onClick.AddListener(OnWrongClick);
            bPass.onClick.AddListener(OnPassClick);
            bSpell.onClick.AddListener(OnSpellClick);
            bBack.onClick.AddListener(OnBackClick);
            bInfo.onClick.AddListener(OnInfoClick);
            bReview.onClick.AddListener(OnReviewClick);
            bInfoBack.onClick.AddListener(OnInfoBackClick);
            bEndBack.onClick.AddListener(OnEndBackClick);
            bContinue.onClick.AddListener(OnContinueClick);
            bSpeak.onClick.AddListener(OnSpeakClick);
            // The sentence text is clickable too, so tapping it plays the sentence like bSpeak.
            tSen.GetComponent<Button>().onClick.AddListener(OnSpeakClick);
            bSen1.onClick.AddListener(OnSen1Click);
            bSen2.onClick.AddListener(OnSen2Click);
            bFocus.onClick.AddListener(OnFocusClick);
            bMem.onClick.AddListener(OnMemClick);
            bMemA.onClick.AddListener(OnMemAClick);
            bMemC.onClick.AddListener(OnMemCClick);
            bMemH.onClick.AddListener(OnMemHClick);
            bMemM.onClick.AddListener(OnMemMClick);
            bMemN.onClick.AddListener(OnMemNClick);
            bMemU.onClick.AddListener(OnMemUClick);
            bNClose.onClick.AddListener(OnNCloseClick);
            bNUse.onClick.AddListener(OnNUseClick);
            bUClose.onClick.AddListener(OnUCloseClick);
            bUPost.onClick.AddListener(OnUPostClick);
            bUUse.onClick.AddListener(OnUUseClick);

        /*Assistant*/
        if (Global.User.EnableAssistant == 1) {
            // Only these four assistant names load a controller; any other name keeps the
            // Animator's current one. The Welcome event is queued in every case, for ShowAssistant
            // to play later.
            if (Global.User.Assistant == "AssistantBobo") {
                sA.GetComponent<Animator> ().runtimeAnimatorController = Resources.Load("assistant/BoboAnima/bobo")
                    as RuntimeAnimatorController;
            } else if (Global.User.Assistant == "AssistantWanzi") {
                sA.GetComponent<Animator> ().runtimeAnimatorController = Resources.Load("assistant/WanziAnima/wanzi")
                    as RuntimeAnimatorController;
            } else if (Global.User.Assistant == "AssistantLily") {
                sA.GetComponent<Animator> ().runtimeAnimatorController = Resources.Load("assistant/LilyAnima/lily")
                    as RuntimeAnimatorController;
            } else if (Global.User.Assistant == "AssistantFuzi") {
                sA.GetComponent<Animator> ().runtimeAnimatorController = Resources.Load("assistant/FuziAnima/fuzi")
                    as RuntimeAnimatorController;
            }
            SpriteAct.AddEvent("Welcome", 1);
        }

        /* Spell Key*/

		bA.onClick.AddListener(() => { OnClick("ka"); });
		// Each letter button passes "k" plus its lowercase letter. OnClick decodes this exactly
		// like a typed key arriving through Update.
		bB.onClick.AddListener(() => { OnClick("kb"); });
		bC.onClick.AddListener(() => { OnClick("kc"); });
		bD.onClick.AddListener(() => { OnClick("kd"); });
		bE.onClick.AddListener(() => { OnClick("ke"); });
		bF.onClick.AddListener(() => { OnClick("kf"); });
		bG.onClick.AddListener(() => { OnClick("kg"); });
		bH.onClick.AddListener(() => { OnClick("kh"); });
		bI.onClick.AddListener(() => { OnClick("ki"); });
		bJ.onClick.AddListener(() => { OnClick("kj"); });
		bK.onClick.AddListener(() => { OnClick("kk"); });
		bL.onClick.AddListener(() => { OnClick("kl"); });
		bM.onClick.AddListener(() => { OnClick("km"); });
		bN.onClick.AddListener(() => { OnClick("kn"); });
		bO.onClick.AddListener(() => { OnClick("ko"); });
		bP.onClick.AddListener(() => { OnClick("kp"); });
		bQ.onClick.AddListener(() => { OnClick("kq"); });
		bR.onClick.AddListener(() => { OnClick("kr"); });
		bS.onClick.AddListener(() => { OnClick("ks"); });
		bT.onClick.AddListener(() => { OnClick("kt"); });
		bU.onClick.AddListener(() => { OnClick("ku"); });
		bV.onClick.AddListener(() => { OnClick("kv"); });
		bW.onClick.AddListener(() => { OnClick("kw"); });
		bX.onClick.AddListener(() => { OnClick("kx"); });
		bY.onClick.AddListener(() => { OnClick("ky"); });
		bZ.onClick.AddListener(() => { OnClick("kz"); });
		// Backspace clears the rightmost letter the user has typed, as done in OnClick.
		bBackspace.onClick.AddListener(() => { OnClick("backspace"); });
        bKeySound.onClick.AddListener(OnKeySoundClick);
		// Tapping the word replays its audio. In a fill exercise this can be the chosen sentence's
		// audio instead.
		pWord.GetComponent<Button>().onClick.AddListener(() => { OnClick("soundword"); });
		tWord.GetComponent<Button>().onClick.AddListener(() => { OnClick("soundword"); });
        

        Global.Log("CurrentBoxId " + Global.User.CurrentBoxId + " -> CurrentLesson.BoxId " + Global.User.CurrentLesson.BoxId);
        // The session box comes from the lesson. Later code compares CurrentBoxId, not the
        // lesson's BoxId, when it picks the exercise.
        Global.User.CurrentBoxId = Global.User.CurrentLesson.BoxId;

        // Starts the FixedUpdate clock. CheckTime sets the flag to 0 on the idle pause, and
        // GoOnStudy sets it back to 1.
        Global.UserStatus.BackTimerStatus = 1;

        /* 加载音频 */
        Global.Log("=================before Sound.LoadNetAudio() ");
        // The audio download runs as a coroutine of this behaviour, so the StopAllCoroutines calls
        // in the save paths stop it as well.
        Sound.IsDownComplete = false;
        StartCoroutine(Sound.DownNetAudio(false));

        /* 开始程序阶段 */
        StatePoint ();
	}

	/// <summary>
	/// Central entry point for button and key codes. It first credits ValidCountSec, the seconds
	/// since the previous call, to today's valid time, the matching box total and the lesson timer,
	/// then zeroes it. Because of this, any code resets the idle timeout, even one that no branch
	/// handles, such as "mem" or "eng0". The letter codes then update click counters and assistant
	/// counters, and two-character codes become a lowercase key for OnKeyClick.
	/// </summary>
	void OnClick(string bName)
    {
        Global.User.TodayValidSec += ValidCountSec;
        // Only the four study boxes have per-box totals. Any other box id adds to the daily and
        // lesson totals only.
        if (Global.User.CurrentLesson.BoxId == Global.LSTATUS_WHITE) {
            Global.User.TodayWhiteValidSec += ValidCountSec;
        } else if (Global.User.CurrentLesson.BoxId == Global.LSTATUS_YELLOW) {
            Global.User.TodayYellowValidSec += ValidCountSec;
        } else if (Global.User.CurrentLesson.BoxId == Global.LSTATUS_GREEN) {
            Global.User.TodayGreenValidSec += ValidCountSec;
        } else if (Global.User.CurrentLesson.BoxId == Global.LSTATUS_BLUE) {
            Global.User.TodayBlueValidSec += ValidCountSec;
        }
        Global.User.CurrentLesson.LessonTimer += ValidCountSec;
        ValidCountSec = 0;
				// Result codes: w wrong, r right, y and n recognised or not, p pass, c give up
				// spelling. PlaySound(-1) stops all audio without starting any.
				if(bName == "w") {
            PlaySound(-1);

            Global.User.TodayClickTimes++; //今天点击次数
            Global.User.TodayWrongClick++; //今天点错次数
            // Wrong and No both count toward the loop error share that CheckTime uses for
            // tiredness, and toward the lifetime error count behind the 500-error event.
            Global.UserStatus.AssistantErrorTimesInLoop++;
            Global.UserStatus.AssistantYesNoTimesInLoop++;
            Global.UserStatus.AssistantTotalErrorTimes++;
        }
				else if(bName == "r") {
            PlaySound(-1);

            Global.User.TodayClickTimes++; //今天点击次数
            Global.User.TodayRightClick++; //今天点对次数
            Global.User.TodayShowWord++; //今天观察单词个数
            Global.UserStatus.AssistantYesNoTimesInLoop++;
        }
				else if(bName == "y") {
            PlaySound(-1);

            Global.User.TodayClickTimes++; //今天点击次数
            Global.User.TodayYesClick++; //今天认点击次数
                Global.UserStatus.AssistantYesNoTimesInLoop++;
        }
				else if(bName == "n") {
            PlaySound(-1);

            Global.User.TodayClickTimes++; //今天点击次数
            Global.User.TodayNoClick++; //今天不认点击次数
            Global.UserStatus.AssistantErrorTimesInLoop++;
            Global.UserStatus.AssistantYesNoTimesInLoop++;
            Global.UserStatus.AssistantTotalErrorTimes++;
        }
				else if(bName == "p") {
            PlaySound(-1);

            Global.User.TodayClickTimes++; //今天点击次数
            Global.User.TodayPassClick++; //今天不会点击次数
            Global.User.TodayShowWord++; //今天观察单词个数
            Global.User.TodayWrongWord++;  //今天错单词个数
        }
				else if(bName == "c") {
            // StateGuess starts without audio, so giving up in a guess exercise plays the word.
            // Everywhere else this code only silences the sources.
            if (StudyState == STATE_GUESS) {
                PlaySound(0);
            } else {
            PlaySound(-1);
            }
						tPass.text = "请仔细记忆这个单词";
						Global.User.TodayClickTimes++;
            Global.User.TodayCantSpellClick++;
            Global.UserStatus.AssistantErrorTimesInLoop++;
            Global.UserStatus.AssistantYesNoTimesInLoop++;
            Global.UserStatus.AssistantTotalErrorTimes++;
        }
				else if((bName == "s") || (bName == "e")) {
        }
				else if(bName == "anykey") {
            // anykey only arrives from Update during the letter animation. StateShow then stops
            // the animation coroutine.
            pAnima.SetActive(false);
            StateShow ();
				} else if (bName == "soundword") {
            // In fill mode the audio follows the sentence SetWord picked: selectEngId 0 plays
            // Sen1Source, 1 plays Sen2Source, and -1 plays the word.
            if (StudyState == STATE_FILL) {
                if(selectEngId == -1) {
						    PlaySound(0);
                } else if (selectEngId == 0) {
                    PlaySound(selectEngId+1);
                } else if (selectEngId == 1) {
                    PlaySound(selectEngId+1);
                }
            } else {
						    PlaySound(0);
            }
				} else if (bName == "backspace") {
						// Backspace scans from the end for the last position where the display
						// differs from fillContent, the template with blanks. Only letters the
						// user typed can differ, so with template "a___e" the display "apq_e"
						// becomes "ap__e". Both strings keep the same length because OnKeyClick
						// replaces one character at a time.
						if (StudyState == STATE_SPELL || StudyState == STATE_GUESS || StudyState == STATE_FILL) {
							Global.Log ("tWord.text:" + tWord.text);
              if (keySound) {
                  KeyDownAudio.Play();
              }
							for (currentIndexOfSen = tWord.text.Length - 1; currentIndexOfSen > -1; currentIndexOfSen--) {
								if (tWord.text [currentIndexOfSen].ToString ().ToLower () != fillContent [currentIndexOfSen].ToString ().ToLower())
								{
									tWord.text =
										tWord.text.Substring (0, currentIndexOfSen) + "_" +
										tWord.text.Substring (currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);
									break;
								}
							}
						}
				}
				else {
					// Handles "k" plus one character, from the on-screen keys or from Update;
					// longer input strings are ignored. Uppercase A–Z (65–90) are raised by 32 to
					// lowercase, so 'K' (75) becomes 'k' (107). Other characters pass through, and
					// OnKeyClick drops anything outside a–z.
					if (bName.Length == 2) {
						int keyCode = bName [1];
						Global.Log ("OnClick Studystate " + StudyState + " press board key is not null" + keyCode);
						if (65 <= keyCode && keyCode <= 90) {
							keyCode += 32;
						}
						OnKeyClick (keyCode);
					}
				}
	}

    /// <summary>
    /// The "eng" code only flushes the idle counter. PlaySound then picks Sen1Source or Sen2Source
    /// from showSenId.
    /// </summary>
    void OnSpeakClick() {
            OnClick("eng" + showSenId);
            PlaySound(showSenId + 1);
    }
    /// <summary>
    /// Reports a success to WordSort. If WordSort then counts the word as remembered, the word
    /// joins the lesson's completed list and is passed to Global.AddConverWord before the next word
    /// is drawn.
    /// </summary>
    void OnRightClick() {
            OnClick("r");
            WordSort.SetResult(AppData.CurrentWord.WordId, true);
            if (WordSort.IsWordRemember(AppData.CurrentWord.WordId)) {
                Global.User.CurrentLesson.CompleteWordList.Add(AppData.CurrentWord.WordId);
                Global.AddConverWord(AppData.CurrentWord.WordId);
            }
            StatePoint ();
    }
    /// <summary>
    /// A wrong judgement records a failure and shows the word again on the pass panel.
    /// </summary>
    void OnWrongClick() {
            OnClick("w");
            tPass.text = "请仔细记忆这个单词";
            WordSort.SetResult(AppData.CurrentWord.WordId, false);

            StatePass();
    }
    /// <summary>
    /// Pass only moves on; it records no WordSort result.
    /// </summary>
    void OnPassClick() {
            OnClick("p");

            StatePoint();
    }

    /// <summary>
    /// Giving up during a typing exercise counts as a failure and reveals the word.
    /// </summary>
    void OnSpellClick() {
            OnClick("c");
            WordSort.SetResult(AppData.CurrentWord.WordId, false);

            StatePass();
    }

    /// <summary>
    /// Toggles the current word between focus and non-focus in the lesson and swaps the button
    /// sprite to match. A nonzero return from WordDelFocus is logged as an error, and a return of 1
    /// from WordFocus is logged as already added.
    /// </summary>
    void OnFocusClick() {
            OnClick("focus");
            AppData.LessonInfo lesson = Global.User.CurrentLesson;
            if (lesson.IsWordFocus(AppData.CurrentWord.WordId)) {
                /*改变当前按钮图片 from 重点词->非重点词 */
                bFocus.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("study/focus");
                /*删除重点词 */
                if (lesson.WordDelFocus (AppData.CurrentWord.WordId) != 0) {
                    Global.Error ("WordDelFocus wordId" + AppData.CurrentWord.WordId + "Error!");
                }
            } else {
                /*改变当前按钮图片 from 非重点词 -> 重点词 */
                bFocus.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("study/focused");
                /*加入重点词 */
                if (lesson.WordFocus(AppData.CurrentWord.WordId) == 1) {
                    Global.Log ("WordFocus wordId" + AppData.CurrentWord.WordId + " already Added!");
                }
            }
    }

    /// <summary>
    /// Called by OnKeyClick when the filled text matches. It works like OnRightClick, but a word
    /// remembered in the blue box also raises TodayCompleteWord. It ends on the pass panel so the
    /// answer stays visible.
    /// </summary>
    void SpellRight() {
            OnClick("s");

            WordSort.SetResult(AppData.CurrentWord.WordId, true);
            if (WordSort.IsWordRemember(AppData.CurrentWord.WordId)) {
                Global.User.CurrentLesson.CompleteWordList.Add(AppData.CurrentWord.WordId);
                Global.AddConverWord(AppData.CurrentWord.WordId);
                    if (Global.User.CurrentBoxId == Global.LSTATUS_BLUE) {
                            Global.User.TodayCompleteWord++;
                    }
            }

            StatePass();
    }

    /// <summary>
    /// Called after the third wrong full answer.
    /// </summary>
    void SpellWrong() {
            OnClick("e");
            WordSort.SetResult(AppData.CurrentWord.WordId, false);

            StatePass();
    }

    /// <summary>
    /// Clears the screen before a new word or the end panel. ShowpMem(false) also drops a raised
    /// mnemonic panel. pInfo, pSen and the two mnemonic pop-up windows keep their current state.
    /// </summary>
    void HideAll() {
            Global.Log ("Func HideAll");
            pPoint.SetActive(false);
            pAnima.SetActive(false);
            tSec.gameObject.SetActive(false);
            pShow.SetActive(false);
            tExplain.gameObject.SetActive(false);
            pExplain.SetActive(false);
            pPass.SetActive(false);
            pSpell.SetActive(false);

            bBack.gameObject.SetActive(false);
            ShowpMem(false);
            bInfo.gameObject.SetActive(false);

            pWord.SetActive(false);
            pMain.SetActive(false);

            pEnd.SetActive(false);

            pReview.SetActive(false);

            pBoard.SetActive(false);
            tWord.gameObject.SetActive(false);
    }

	/// <summary>
	/// Reached when GetNextWord returns 0. The first pass over a new lesson (white box, StudyLoop
	/// 0) is saved as complete and goes on in the yellow box through SaveLesson's non-back branch.
	/// Every other case shows the statistics with only the back button, and that button saves the
	/// lesson as complete.
	/// </summary>
	void StateEnd() {
        Global.Log("Func StateEnd");
        StudyState = STATE_END;

        HideAll();

        if (Global.User.CurrentBoxId == Global.LSTATUS_WHITE && Global.User.CurrentLesson.StudyLoop == 0) {

            modalWaitting.Show("正在保存数据，请稍候...");
            // Stops the animation and any pending requests before SaveLesson starts.
            StopAllCoroutines();
            StartCoroutine(SaveLesson(1));

            return;
        }

        pEnd.SetActive(true);

        // Minutes are seconds divided by 60, rounded to one decimal in the text; 750 s shows as
        // 12.5.
        float todayStudyMin = Global.User.TodayStudySec / 60.0f;
        float todayValidMin = Global.User.TodayValidSec / 60.0f;
        float todayExamMin = Global.User.TodayExamSec / 60.0f;

        float totalStudyMin = (Global.User.TotalStudySec + Global.User.TodayStudySec) / 60.0f;
        float totalValidMin = (Global.User.TotalValidSec + Global.User.TodayValidSec)/ 60.0f;
        float totalExamMin = (Global.User.TotalExamSec + Global.User.TodayExamSec)/ 60.0f;

        int todayComplete = Global.User.TodayCompleteWord;
        int totalComplete = Global.User.TotalCompleteWord + Global.User.TodayCompleteWord;

        // Share of use time spent on valid study or tests. Valid 420 s plus exam 60 s over 600 s
        // of use gives 80. It stays 0 when no use time is recorded, which avoids dividing by zero.
        float todayZhuanzhu = 0; 
        if (Global.User.TodayStudySec != 0) {
            todayZhuanzhu = (100.0f * (Global.User.TodayValidSec + Global.User.TodayExamSec) / Global.User.TodayStudySec);
        }
        float totalZhuanzhu = 0;
        if ((Global.User.TotalStudySec + Global.User.TodayStudySec) != 0) {
            totalZhuanzhu = (100.0f * (Global.User.TotalValidSec + Global.User.TotalExamSec + Global.User.TodayValidSec + Global.User.TodayExamSec) / (Global.User.TotalStudySec + Global.User.TodayStudySec));
        }

        tEndTip.text =
            "您今日使用时间为"+ System.Math.Round(todayStudyMin,1) +"分\n"
            + "您今日有效学习时间为"+ System.Math.Round(todayValidMin,1) +"分\n"
            + "您今日测试时间为"+ System.Math.Round(todayExamMin,1) +"分\n"
            + "您今日掌握单词为"+ todayComplete +"个\n"
            + "您今日专注度为"+ System.Math.Round(todayZhuanzhu,1) + "%\n"
            + "-----\n"
            + "您总计使用时间为"+ System.Math.Round(totalStudyMin,1) +"分\n"
            + "您总计有效学习时间为"+ System.Math.Round(totalValidMin,1) +"分\n"
            + "您总计测试时间为"+ System.Math.Round(totalExamMin,1) +"分\n"
            + "您总计掌握单词为"+ totalComplete +"个\n"
            + "您总计专注度为"+ System.Math.Round(totalZhuanzhu,1) + "%\n";

        bEndBack.gameObject.SetActive(true);
        tEndBack.gameObject.SetActive(true);
        bContinue.gameObject.SetActive(false);
        tContinue.gameObject.SetActive(false);
	}

    /// <summary>
    /// Posts the mnemonic choice to wordmem.php with act "add". StartCoroutine runs a coroutine up
    /// to its first yield at once, so the form, and with it the id, is built when StatePoint starts
    /// it. SelectMemId is zeroed only after the reply or the error arrives.
    /// </summary>
    IEnumerator AddMem() {
            JSONStr jstr = new JSONStr();
            jstr.Add("act", "add");
            jstr.Add("id", Global.User.UserId.ToString());
            jstr.Add("pwd", Global.User.PassWord);
            jstr.Add("mem_id", SelectMemId.ToString());

            string url = Global.Server + "wordmem.php";
            Global.Log("Wordmem:" + url);

            WWW www = AppData.POST(url, jstr);

            yield return www;
            if (!string.IsNullOrEmpty(www.error)) {
                Global.Log(www.error);
            } else {
                Global.Log("Wordmem adduse ret: " + www.text.Trim());
                JSONNode jsonRoot = JSON.Parse(www.text.Trim());
                int error = jsonRoot["error"].AsInt;
            }
            SelectMemId = 0;
    }

		/// <summary>
		/// Save sequence behind the waiting overlay. It sends the day statistics, then the lesson
		/// record, then loads the book record fresh from userstudy.php to rebuild the lesson boxes.
		/// isComplete 1 first advances the box through SetLessonComplete and sends the old box id.
		/// With isBack 1 it ends in the main scene; otherwise the lesson restarts in the yellow box
		/// and the end panel offers Continue.
		/// </summary>
		IEnumerator SaveLesson(int isComplete, int isBack = 0) {
        Global.Log("SaveLesson: " + isComplete);

        /* 保存学习统计 */
        WWW www = Global.SaveUserDayStatistic(1);

        if (!string.IsNullOrEmpty(www.error))
            Global.Log(www.error);

        yield return www;
        Global.Log("SaveUserDayStatistic return - " + www.text);
        JSONNode jsonRoot;
        int error = 0;
        // An empty reply counts as error -1. Any nonzero error is only logged, and saving goes on.
        jsonRoot = www.text.Trim() == "" ? null : JSON.Parse(www.text.Trim());
        error = jsonRoot == null ? -1 : jsonRoot["error"].AsInt;
        if (error != 0) {
            Global.Log ("SaveUserDayStatistic error - " + www.text.Trim());
        }


        if (isComplete == 1) {
                // The box is read before SetLessonComplete changes it, so the record can carry the
                // old box.
                int oldBoxId = Global.User.CurrentLesson.BoxId;
                SetLessonComplete(Global.User.CurrentLesson);
                www = Global.SaveLessonRecord(1, oldBoxId);
        }
        else {
                www = Global.SaveLessonRecord(0, 0);
        }

        if (!string.IsNullOrEmpty(www.error))
            Global.Log(www.error);

        yield return www;
        Global.Log("SaveLessonRecord return - " + www.text);
        jsonRoot = www.text.Trim() == "" ? null : JSON.Parse(www.text.Trim());

        /* 校正进度 */
        AppData.LessonInBox.Clear();

        // After clearing LessonInBox, this load is followed by LoadBookRecord, SortLessonInBox and
        // SetLessonAbleStudy, which rebuild the lesson lists from the server's reply.
        string url = Global.Server + "userstudy.php";
        JSONStr jstr = new JSONStr();
        jstr.Add("act", "load");
        jstr.Add("id", Global.User.UserId.ToString());
        jstr.Add("pwd", Global.User.PassWord);
        jstr.Add("book", Global.User.CurrentBookId.ToString());
        jstr.Add("major_ver", Global.MajorVer.ToString());
        jstr.Add("minor_ver", Global.MinorVer.ToString());
        jstr.Add("revision_ver", Global.RevisionVer.ToString());
        jstr.Add("client_type", Global.ClinetType.ToString());
        Global.Log("LoadBookRecord:" + url);

        www = AppData.POST(url, jstr);

        yield return www;
        Global.Log("LoadBookRecord return" + www.text.Trim());

        Global.LoadBookRecord(www.text);

        AppData.SortLessonInBox ();
        AppData.SetLessonAbleStudy ();
        /* 回首页 */
        if (isBack == 1) {

            /* 回到首页 */
            if (isComplete == 1) {
                    // After a completed lesson, the main scene loads with no current lesson and
                    // box 0.
                    Global.User.CurrentLesson = null;
                    Global.User.CurrentBoxId = 0;
            }

            foreach(AppData.LessonInfo li in AppData.LessonList) {
                if (li.BookId == Global.User.CurrentBookId) {
                    Global.Log ("book_id:"+li.BookId + " lesson_id:"  + li.LessonId+ " box_id:" + li.BookId + " study_loop:" + li.StudyLoop);
                }

            }
            Application.LoadLevel ("main");
        yield break;
    }/* 学习课程 */
            else {
                // Continuing in the same scene: the session switches to the yellow box, and
                // WordSort is rebuilt from the lesson words not marked complete, so the next
                // StatePoint starts spelling exercises. The lesson's own BoxId is set to yellow
                // here, whatever SetLessonComplete chose.
                Global.User.CurrentBoxId = Global.LSTATUS_YELLOW;

                AppData.StudyWordList.Clear ();
                if (Global.User.CurrentLesson == null) {
                    Global.Error ("CurrentLesson is null!");
                    yield break;
                }
                foreach (AppData.LessonInfo.TinyWordInfo twi in Global.User.CurrentLesson.WordList) {
                    if (!Global.User.CurrentLesson.IsWordComplete (twi.WordId)) {
                        AppData.StudyWordList.Add (twi.WordId);
                    }
                }
                Global.User.CurrentLesson.BoxId = Global.LSTATUS_YELLOW;
                WordSort.InitWord(Global.User.CurrentLesson, Global.User.TrueMemoryEngine);

                Global.Log("CurrentBoxId " + Global.User.CurrentBoxId 
                        + " -> Global.User.CurrentLesson.BoxId:" + Global.User.CurrentLesson.BoxId);
                /* 显示结束界面 */
                pEnd.SetActive(true);

                float todayStudyMin = Global.User.TodayStudySec / 60.0f;
                float todayValidMin = Global.User.TodayValidSec / 60.0f;
                float todayExamMin = Global.User.TodayExamSec / 60.0f;

                float totalStudyMin = (Global.User.TotalStudySec + Global.User.TodayStudySec) / 60.0f;
                float totalValidMin = (Global.User.TotalValidSec + Global.User.TodayValidSec)/ 60.0f;
                float totalExamMin = (Global.User.TotalExamSec + Global.User.TodayExamSec)/ 60.0f;

                int todayComplete = Global.User.TodayCompleteWord;
                int totalComplete = Global.User.TotalCompleteWord + Global.User.TodayCompleteWord;

                float todayZhuanzhu = 0;
                if (Global.User.TodayStudySec != 0) {
                    todayZhuanzhu = (100.0f * (Global.User.TodayValidSec + Global.User.TodayExamSec) / Global.User.TodayStudySec);
                }
                float totalZhuanzhu = 0;
                if ((Global.User.TotalStudySec + Global.User.TodayStudySec) != 0) {
                    totalZhuanzhu = (100.0f * (Global.User.TotalValidSec + Global.User.TotalExamSec + Global.User.TodayValidSec + Global.User.TodayExamSec) / (Global.User.TotalStudySec + Global.User.TodayStudySec));
                }

                tEndTip.text =
                    "您今日使用时间为"+ System.Math.Round(todayStudyMin,1) +"分\n"
                + "您今日有效学习时间为"+ System.Math.Round(todayValidMin,1) +"分\n"
                + "您今日测试时间为"+ System.Math.Round(todayExamMin,1) +"分\n"
                + "您今日掌握单词为"+ todayComplete +"个\n"
                + "您今日专注度为"+ System.Math.Round(todayZhuanzhu,1) + "%\n"
                + "-----\n"
                + "您总计使用时间为"+ System.Math.Round(totalStudyMin,1) +"分\n"
                + "您总计有效学习时间为"+ System.Math.Round(totalValidMin,1) +"分\n"
                + "您总计测试时间为"+ System.Math.Round(totalExamMin,1) +"分\n"
                + "您总计掌握单词为"+ totalComplete +"个\n"
                + "您总计专注度为"+ System.Math.Round(totalZhuanzhu,1) + "%\n";
                // Unlike StateEnd's own panel, this one offers Continue instead of the back
                // button.
                bEndBack.gameObject.SetActive(false);
                tEndBack.gameObject.SetActive(false);
                bContinue.gameObject.SetActive(true);
                tContinue.gameObject.SetActive(true);

                // Closes the overlay opened in StateEnd.
                modalWaitting.ClosePanel();
                yield break;
            }
    }


    /// <summary>
    /// Moves a finished lesson to its next box, by StudyLoop (0 or not) and book type. FOLLOW books
    /// on loop 0 step white, yellow, green, blue, complete. QUICK books jump from white or yellow
    /// to green. Elsewhere, a lesson with no difficult words and no focus words skips a box: from
    /// green straight to complete, or for FOLLOW on later loops from white to green. Complete wraps
    /// to yellow, other book types keep their box, and the completed-word list is always cleared.
    /// </summary>
    private void SetLessonComplete(AppData.LessonInfo lessonInfo) {
            /*
             * 是否完成检测:
             * - 检测当前lesson是否complete
             * - 检测当前lesson是否有下一个box
             */
            if (lessonInfo.StudyLoop == 0) { /* 开发版完成 */
                if (lessonInfo.BookType == Global.BOOKTYPE_FOLLOW) { /* 白皮书 */
                    switch (lessonInfo.BoxId) {
                        // Cases 0 and 1 sit beside LSTATUS_WHITE. The compiler allows this only if
                        // LSTATUS_WHITE is neither 0 nor 1, and lessons with those box ids are
                        // treated as white.
                        case 0:
                        case 1:
                        case Global.LSTATUS_WHITE: // white or earlier -> yellow
                            lessonInfo.BoxId = Global.LSTATUS_YELLOW;
                            break;
                        case Global.LSTATUS_YELLOW: // yellow -> green
                            lessonInfo.BoxId = Global.LSTATUS_GREEN;
                            break;
                        case Global.LSTATUS_GREEN: // green -> blue
                            lessonInfo.BoxId = Global.LSTATUS_BLUE;
                            break;
                        case Global.LSTATUS_BLUE: // blue -> complete
                            lessonInfo.BoxId = Global.LSTATUS_COMPLETE;
                            break;
                        case Global.LSTATUS_COMPLETE: // complete -> yellow
                            lessonInfo.BoxId = Global.LSTATUS_YELLOW;
                            break;
                    }
                } else if (lessonInfo.BookType == Global.BOOKTYPE_QUICK) { /* 常规书 */
                    switch (lessonInfo.BoxId) {
                        case 0:
                        case 1:
                        case Global.LSTATUS_WHITE: // white or earlier -> green
                        case Global.LSTATUS_YELLOW: // yellow -> green
                            lessonInfo.BoxId = Global.LSTATUS_GREEN;
                            break;
                        case Global.LSTATUS_GREEN: // green -> blue or complete
                            // Example: a QUICK lesson in green with 0 difficult words and 0 focus
                            // words becomes complete. A single focus word sends it to blue
                            // instead.
                            if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0) {
                                lessonInfo.BoxId = Global.LSTATUS_COMPLETE;
                            } else {
                                lessonInfo.BoxId = Global.LSTATUS_BLUE;
                            }
                            break;
                        case Global.LSTATUS_BLUE: // blue -> complete
                            lessonInfo.BoxId = Global.LSTATUS_COMPLETE;
                            break;
                        case Global.LSTATUS_COMPLETE: // complete -> yellow
                            lessonInfo.BoxId = Global.LSTATUS_YELLOW;
                            break;
                    }
                }
            } else {  /* 尝试版 */
                if (lessonInfo.BookType == Global.BOOKTYPE_FOLLOW) { /* 白皮书 */
                    switch (lessonInfo.BoxId) {
                        case 0:
                        case 1:
                        case Global.LSTATUS_WHITE: // white or earlier -> yellow or green
                            if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0) {
                                lessonInfo.BoxId = Global.LSTATUS_GREEN;
                            } else {
                                lessonInfo.BoxId = Global.LSTATUS_YELLOW;
                            }
                            break;
                        case Global.LSTATUS_YELLOW: // yellow -> green
                            lessonInfo.BoxId = Global.LSTATUS_GREEN;
                            break;
                        case Global.LSTATUS_GREEN: // green -> blue or complete
                            if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0) {
                                lessonInfo.BoxId = Global.LSTATUS_COMPLETE;
                            } else {
                                lessonInfo.BoxId = Global.LSTATUS_BLUE;
                            }
                            break;
                        case Global.LSTATUS_BLUE: // blue -> complete
                            lessonInfo.BoxId = Global.LSTATUS_COMPLETE;
                            break;
                        case Global.LSTATUS_COMPLETE: // complete -> yellow
                            lessonInfo.BoxId = Global.LSTATUS_YELLOW;
                            break;
                    }
                } else if (lessonInfo.BookType == Global.BOOKTYPE_QUICK) { /* 常规书 */
                    switch (lessonInfo.BoxId) {
                        case 0:
                        case 1:
                        case Global.LSTATUS_WHITE: // white or earlier -> green
                        case Global.LSTATUS_YELLOW: // yellow -> green
                            lessonInfo.BoxId = Global.LSTATUS_GREEN;
                            break;
                        case Global.LSTATUS_GREEN: // green -> blue or complete
                            if (lessonInfo.DifficultVocabulary.Count == 0 && lessonInfo.FocusList.Count == 0) {
                                lessonInfo.BoxId = Global.LSTATUS_COMPLETE;
                            } else {
                                lessonInfo.BoxId = Global.LSTATUS_BLUE;
                            }
                            break;
                        case Global.LSTATUS_BLUE: // blue -> complete
                            lessonInfo.BoxId = Global.LSTATUS_COMPLETE;
                            break;
                        case Global.LSTATUS_COMPLETE: // complete -> yellow
                            lessonInfo.BoxId = Global.LSTATUS_YELLOW;
                            break;
                    }
                }
            }
            // Runs after every branch, including a book type that matched none.
            lessonInfo.CompleteWordList.Clear();
    }

    /// <summary>
    /// Returns 1 after loading AppData.CurrentWord. It returns 0 when WordSort has no more words or
    /// the id is not found in the word data, and StatePoint treats both as the end of the session.
    /// </summary>
    private int GetNextWord() {
            // Get next word
            int wordId = WordSort.GetNextWord();
            if (wordId == 0) {
                Global.Log("WordSort.GetNextWord - 0 ,process end!!!");
                return 0;
            }
            AppData.CurrentWord = AppData.GetWordById(wordId);
            if (AppData.CurrentWord == null) {
                Global.Error("CurrentWordId Error!!!!  GetWordById()  can't find wordid " + wordId + " in lessonid " + Global.User.CurrentLesson.LessonId + " bookid " + Global.User.CurrentBookId);
                return 0;
            }
            Global.Log("GetNextWord - " +  AppData.CurrentWord.Word);
            return 1;
    }

    /// <summary>
    /// Timed recognition step: plays the word and shows pShow with the TIME_TO_SHOW countdown.
    /// Stopping AddWordAnima matters when a key skipped the animation, because the coroutine would
    /// otherwise keep adding letters and call StateShow again. If the countdown runs out here,
    /// CheckRemain goes to the pass panel without reporting to WordSort.
    /// </summary>
    private void StateShow() {
			Global.Log ("Func StateShow");
        StudyState = STATE_SHOW;

        PlaySound(0);
        tWord.gameObject.SetActive(false);
        StopCoroutine("AddWordAnima");

        pWord.SetActive(true);
        pShow.SetActive(true);
        RemainSec = Global.TIME_TO_SHOW;
        tSec.text = RemainSec.ToString();
        tSec.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called every 20 seconds from CheckTime. It plays the next queued assistant event, if there
    /// is one, and fills in its text. %nickname% becomes the nickname, or the user name when the
    /// nickname is empty, and %title% becomes the user's title.
    /// </summary>
    private void ShowAssistant() {

			if (Global.User.EnableAssistant == 0) {
				return;
			}
			
        SpriteAct.SpriteEvent se = SpriteAct.GetAct();
        if(se != null) {
            sA.SetActive(true);
            sA.GetComponent<Animator>().Play(se.ActionName);
            string nickname = "";
            if (Global.User.NickName == "") {
                nickname = Global.User.UserName;
            } else {
                nickname = Global.User.NickName;
            }
            tTalk.text = se.Words.Replace("%nickname%", nickname).Replace("%title%", Global.User.Title);
        }

    }

    /// <summary>
    /// Runs once per second of unpaused time. In order it checks the idle pause, the five-minute
    /// tiredness check, the 20-second assistant prompt, the study-time milestones and the error
    /// milestone. The idle pause returns early, so the later checks do not run on that tick.
    /// </summary>
    private void CheckTime() {

            Global.UserStatus.BackTimerSec ++;
            Global.UserStatus.BackTimerValidSec ++;

            ValidCountSec ++;

            /* 检查计时器关闭计时 */
            if (ValidCountSec >= 60) {
                Global.UserStatus.BackTimerStatus = 0;

                Global.UserStatus.AssistantTotalTimesInLoop = 0;
                Global.UserStatus.AssistantErrorTimesInLoop= 0;
                Global.UserStatus.AssistantYesNoTimesInLoop= 0;

                if (Global.UserStatus.AssistantBreakTimes == 0) {
                    SpriteAct.AddEvent("Break1", 1);
                    Global.UserStatus.AssistantBreakTimes = 1;
                }else if (Global.UserStatus.AssistantBreakTimes == 1) {
                    SpriteAct.AddEvent("Break2", 1);
                    Global.UserStatus.AssistantBreakTimes = 2;
                }else if (Global.UserStatus.AssistantBreakTimes == 2) {
                    SpriteAct.AddEvent("Break3", 1);
                    Global.UserStatus.AssistantBreakTimes = 3;
                }else if (Global.UserStatus.AssistantBreakTimes == 3) {
                    SpriteAct.AddEvent("Break4", 1);
                    Global.UserStatus.AssistantBreakTimes = 0;
                }

                modalPanel.ChoiceOne("您长时间没有操作，计时暂停","确定",GoOnStudy);

                return;
            }

            /* 检查疲倦状态 */
            if (Global.UserStatus.BackTimerValidSec >= 300) {
                Global.UserStatus.BackTimerValidSec = 0;

                if (Global.UserStatus.AssistantTotalTimesInLoop < 15) {

                    if (Global.UserStatus.AssistantTiredTimes == 0) {
                        SpriteAct.AddEvent("Tired1", 1);
                        Global.UserStatus.AssistantTiredTimes = 1;
                    }else if(Global.UserStatus.AssistantTiredTimes == 1) {
                        SpriteAct.AddEvent("Tired2", 1);
                        Global.UserStatus.AssistantTiredTimes = 2;
                    }else if(Global.UserStatus.AssistantTiredTimes == 2) {
                        SpriteAct.AddEvent("Tired3", 1);
                        Global.UserStatus.AssistantTiredTimes = 3;
                    }else if(Global.UserStatus.AssistantTiredTimes == 3) {
                        SpriteAct.AddEvent("Tired4", 1);
                        Global.UserStatus.AssistantTiredTimes = 0;
                    }
                } else {
                    if(((float)Global.UserStatus.AssistantErrorTimesInLoop/Global.UserStatus.AssistantTotalTimesInLoop) > 0.6f) {
                        if(Global.UserStatus.AssistantTiredShortTimes == 0) {
                            SpriteAct.AddEvent("TiredShort1", 1);
                            Global.UserStatus.AssistantTiredShortTimes = 1;
                        }else if(Global.UserStatus.AssistantTiredShortTimes == 1) {
                            SpriteAct.AddEvent("TiredShort2", 1);
                            Global.UserStatus.AssistantTiredShortTimes = 2;
                        }else if(Global.UserStatus.AssistantTiredShortTimes == 2) {
                            SpriteAct.AddEvent("TiredShort3", 1);
                            Global.UserStatus.AssistantTiredShortTimes = 0;
                        }
                    }
                }

                Global.UserStatus.AssistantTotalTimesInLoop = 0;
                Global.UserStatus.AssistantErrorTimesInLoop= 0;
                Global.UserStatus.AssistantYesNoTimesInLoop= 0;
            }


            /* 20秒一次提示 */
            if (Global.UserStatus.BackTimerSec % 20 == 0) {
                ShowAssistant();
            }

        // Milestones at 30, 60 and 120 minutes of today's valid time fire once each, in that
        // order, as AssistantStudyHardMode advances. A tick that fires one returns before the
        // error milestone check.
        if (Global.UserStatus.AssistantStudyHardMode == 0) {
            if (Global.User.TodayValidSec >= 30 * 60) {
                SpriteAct.AddEvent("StudyHard30", 1);
                Global.UserStatus.AssistantStudyHardMode = 1;
                return;
            }
        } else if (Global.UserStatus.AssistantStudyHardMode == 1) {
            if (Global.User.TodayValidSec >= 60 * 60) {
                SpriteAct.AddEvent("StudyHard60", 1);
                Global.UserStatus.AssistantStudyHardMode = 2;
                return;
            }
        } else if (Global.UserStatus.AssistantStudyHardMode == 2) {
            if (Global.User.TodayValidSec >= 120 * 60) {
                SpriteAct.AddEvent("StudyHard120", 1);
                Global.UserStatus.AssistantStudyHardMode = 3;
                return;
            }
        }

        // Fires once, then AssistantErrorToMany blocks it for as long as it stays 1.
        if (Global.UserStatus.AssistantErrorToMany == 0) {
            if (Global.UserStatus.AssistantTotalErrorTimes >= 500) {
                SpriteAct.AddEvent("StudyHard500", 1);
                Global.UserStatus.AssistantErrorToMany = 1;
            }
        }
    }

	/// <summary>
	/// Adds 20 ms per fixed step, which matches Unity's default 0.02 s fixed timestep, so 50 steps
	/// make one tick of CheckTime and then CheckRemain. Nothing advances while BackTimerStatus is
	/// 0, so the idle pause also freezes the countdown.
	/// </summary>
	void FixedUpdate () {
        if (Global.UserStatus.BackTimerStatus == 0)
            return;

        tmpMilliSec += 20; //MilliSec 是通过FixedUpdate来的，要注意

        if (tmpMilliSec >= 1000) {
            tmpMilliSec = 0;
            CheckTime();
            CheckRemain();
					}
				}

	/// <summary>
	/// Lowers the countdown and acts only when it reaches 0. In a typing exercise this is a timeout
	/// failure reported to WordSort. In the show step it only moves to the pass panel, and in any
	/// other state nothing happens. A zero countdown stays at 0 until a state sets it again.
	/// </summary>
	private void CheckRemain()
	{
            if (RemainSec == 0) {
							return;
            }

            RemainSec --;
            tSec.text = RemainSec.ToString();
            if (RemainSec == 0) {
                if (StudyState == STATE_SPELL || StudyState == STATE_FILL || StudyState == STATE_GUESS) {
                    OnClick("o");
                    WordSort.SetResult(AppData.CurrentWord.WordId, false);

                    StatePass ();
                } else if (StudyState == STATE_SHOW) {
                    tPass.text = "超时!";
                    StatePass();
                }
            }
	}

	/// <summary>
	/// Button callback of the idle-pause prompt. It restarts the clock with a fresh idle counter.
	/// </summary>
	void GoOnStudy() {
            modalPanel.ClosePanel();
            Global.UserStatus.BackTimerStatus = 1;
            ValidCountSec = 0;
	}

	/// <summary>
	/// Fills the word and sentence area. In the white box tWord is left alone, because the word is
	/// drawn as character objects in pWord. Other boxes show the plain word, at font size 47 for
	/// more than 12 characters and 60 otherwise. Brackets that mark fill blanks are removed from
	/// the displayed sentence, and sentence 0 is selected.
	/// </summary>
	void ShowWord()
	{
		if (Global.User.CurrentBoxId != Global.LSTATUS_WHITE) {
			tWord.text = AppData.CurrentWord.Word;
			tWord.gameObject.SetActive(true);
			if (AppData.CurrentWord.Word.Length > 12) {
				tWord.fontSize = 47;
			} else {
				tWord.fontSize = 60;
			}
		}
		if(AppData.CurrentWord.SenList.Count == 0) {
			pSen.SetActive(false);
        }
        else if(AppData.CurrentWord.SenList.Count == 1) {
            pSen.SetActive(true);
            tSen1Title.text = "例句";
            bSen1.image.overrideSprite = Resources.Load<Sprite> ("study/buttonSen");
            bSen2.gameObject.SetActive(false);
            tSen.text = AppData.CurrentWord.SenList[0].Eng.Replace("[", "").Replace("]", "") + "\n" + AppData.CurrentWord.SenList[0].Chn;
            showSenId = 0;
        }
        else if(AppData.CurrentWord.SenList.Count > 1) {
            pSen.SetActive(true);
            tSen1Title.text = "例句1";
            bSen1.image.overrideSprite = Resources.Load<Sprite> ("study/buttonSen");
            bSen2.gameObject.SetActive(true);
            bSen2.image.overrideSprite = Resources.Load<Sprite> ("study/buttonSenDis");
            tSen.text = AppData.CurrentWord.SenList[0].Eng.Replace("[", "").Replace("]", "") + "\n" + AppData.CurrentWord.SenList[0].Chn;
            showSenId = 0;
        }
    }

    /// <summary>
    /// With a single sentence there is nothing to switch to. Otherwise this selects sentence 0 and
    /// swaps the tab sprites.
    /// </summary>
    void OnSen1Click() {
        if(AppData.CurrentWord.SenList.Count == 1)
            return;
        else {
            bSen1.image.overrideSprite = Resources.Load<Sprite> ("study/buttonSen");
            bSen2.image.overrideSprite = Resources.Load<Sprite> ("study/buttonSenDis");
            tSen.text = AppData.CurrentWord.SenList[0].Eng.Replace("[", "").Replace("]", "") + "\n" + AppData.CurrentWord.SenList[0].Chn;
            showSenId = 0;
        }
    }
    /// <summary>
    /// ShowWord makes bSen2 visible only when the word has two or more sentences, and index 1
    /// relies on that.
    /// </summary>
    void OnSen2Click() {
        bSen2.image.overrideSprite = Resources.Load<Sprite> ("study/buttonSen");
        bSen1.image.overrideSprite = Resources.Load<Sprite> ("study/buttonSenDis");
        tSen.text = AppData.CurrentWord.SenList[1].Eng.Replace("[", "").Replace("]", "") + "\n" + AppData.CurrentWord.SenList[1].Chn;
        showSenId = 1;
    }

    /// <summary>
    /// Shows the phonetic text in brackets, preferring Ipauk and falling back to Ipaus, or nothing
    /// when both are empty. It then puts the word's explanation into tExplain and shows it.
    /// </summary>
    void SetIpaExplain() {
        float w = 0;
        if (Global.User.CurrentBoxId == Global.LSTATUS_WHITE) {
            foreach (float charWidth in WList) {
                w += charWidth;
            }
        } else {
            w = tWord.preferredWidth;
        }

        tIpa.text = "";
        if (AppData.CurrentWord.Ipauk != "") {
            tIpa.text = "[" + AppData.CurrentWord.Ipauk + "]";
        } else if (AppData.CurrentWord.Ipaus != "") {
            tIpa.text = "[" + AppData.CurrentWord.Ipaus + "]";
        }
                tExplain.text = "";

        tExplain.text += AppData.CurrentWord.Explain;

        tExplain.gameObject.SetActive(true);
        Global.Log ("SetIpaExplain w:" + w);
    }

    /// <summary>
    /// After Yes: shows the word, phonetics, explanation, back, info and mnemonic controls, with
    /// the pExplain and pMain panels, and hides the countdown.
    /// </summary>
    private void StateExplain() {
			Global.Log ("Func StateExplain");
        StudyState = STATE_EXPLAIN;

        StopCoroutine("AddWordAnima");

        ShowWord();
        SetIpaExplain();

        tSec.gameObject.SetActive(false);
        pShow.SetActive(false);
        bBack.gameObject.SetActive(true);
        ShowpMem(true);
        bInfo.gameObject.SetActive(true);
        pExplain.SetActive(true);
        pMain.SetActive(true);

        pBoard.SetActive(false);
    }

    /// <summary>
    /// Shared end of a word after a failure, a correct spelling or a timeout. It shows the word
    /// with its phonetics and explanation on pPass and hides the keyboard. Callers set the message
    /// in tPass before calling it.
    /// </summary>
    private void StatePass() {
        Global.Log ("Func StatePass");
        StudyState = STATE_PASS;
        tSec.gameObject.SetActive(false);

        StopCoroutine("AddWordAnima");

        ShowWord();

        pSpell.SetActive(false);
        pShow.SetActive(false);
        pExplain.SetActive(false);
        pPass.SetActive(true);
        tSpell.gameObject.SetActive(false);
        bBack.gameObject.SetActive(true);
        ShowpMem(true);
        bInfo.gameObject.SetActive(true);

        SetIpaExplain();
        pMain.SetActive(true);

        pBoard.SetActive(false);
    }

    /// <summary>
    /// Yellow-box exercise. StudyState is set before SetWord, which branches on it. It plays the
    /// word, then shows the partly blanked word, the explanation and the keyboard. Words longer
    /// than 7 characters get 50 seconds instead of TIME_TO_SPELL.
    /// </summary>
    private void StateSpell() {
        Global.Log ("Func StateSpell");
        StudyState = STATE_SPELL;

        StopCoroutine("AddWordAnima");

        SetWord();
        PlaySound(0);

        pSpell.SetActive(true);
        RemainSec = Global.TIME_TO_SPELL;
        if (AppData.CurrentWord.Word.Length > 7) {
            RemainSec = 50;
        }
        tSec.text = RemainSec.ToString();
        tSec.gameObject.SetActive(true);
        tExplain.gameObject.SetActive(true);
        tWord.gameObject.SetActive(true);
        pBoard.SetActive(true);
    }

    /// <summary>
    /// Green-box exercise: every letter is blank, only the explanation and phonetics are shown, and
    /// no audio plays at the start.
    /// </summary>
    private void StateGuess() {
			Global.Log ("Func StateGuess");
        StudyState = STATE_GUESS;

        StopCoroutine("AddWordAnima");

        SetWord();
        pSpell.SetActive(true);
        RemainSec = Global.TIME_TO_GUESS;
        if (AppData.CurrentWord.Word.Length > 7) {
            RemainSec = 50;
        }
        tSec.text = RemainSec.ToString();
        tSec.gameObject.SetActive(true);

					tExplain.gameObject.SetActive(true);
					tWord.gameObject.SetActive(true);
        pBoard.SetActive(true);
    }

    /// <summary>
    /// Blue-box exercise. OnClick("soundword") must come after SetWord, because it plays the chosen
    /// sentence's audio using the selectEngId that SetWord sets.
    /// </summary>
    private void StateFill() {
			Global.Log ("Func StateFill");
        StudyState = STATE_FILL;

        StopCoroutine("AddWordAnima");

        SetWord();
        OnClick("soundword");

        pSpell.SetActive(true);
        RemainSec = Global.TIME_TO_FILL;
        if(AppData.CurrentWord.Word.Length > 7) {
            RemainSec = 50;
        }
        tSec.text = RemainSec.ToString();
        tSec.gameObject.SetActive(true);

        tExplain.gameObject.SetActive(true);
        tWord.gameObject.SetActive(true);

        pBoard.SetActive(true);
    }

    /// <summary>
    /// Builds the puzzle for the current StudyState. tWord gets the puzzle with '_' for each hidden
    /// letter, fillContent keeps that template for backspace and retries, and originContent keeps
    /// the answer that OnKeyClick compares against, ignoring case. Only the letters A–Z are ever
    /// blanked, so spaces, hyphens and apostrophes stay visible and need not be typed.
    /// </summary>
    private void SetWord() {
        if (StudyState == STATE_SPELL) {
            tWord.text = "";
            tSpell.text = "请正确拼写单词";
            tSpell.gameObject.SetActive(true);
            if (AppData.CurrentWord.Word.Length > 12) {
                tWord.fontSize = 47;
            } else {
                tWord.fontSize = 60;
            }
            // A one-character word is a single blank.
            if (AppData.CurrentWord.Word.Length == 1) {
                tWord.text = "_";
            } else if (Global.User.CurrentBoxId == Global.LSTATUS_YELLOW) {
                // The yellow box hides a run of letters: 2 for words under 4 characters, 3 for 4
                // to 7, and 4 from 8 up. Random.Range with int bounds excludes the maximum, so for
                // "apple" (5) the start is 0, 1 or 2, and a start of 1 gives "a___e". Characters
                // before the start stay visible, and a non-letter inside the run is shown without
                // using up a blank.
                int hideLetterCount = 0;
                int maxStartPos = 0;
                if (AppData.CurrentWord.Word.Length < 4) {
                    hideLetterCount = 2;
                    maxStartPos = AppData.CurrentWord.Word.Length - 1;
                } else if (AppData.CurrentWord.Word.Length >= 4 && AppData.CurrentWord.Word.Length < 8) {
                    hideLetterCount = 3;
                    maxStartPos = AppData.CurrentWord.Word.Length - 2;
                } else {
                    hideLetterCount = 4;
                    maxStartPos = AppData.CurrentWord.Word.Length - 3;
                }
                int randomPos = UnityEngine.Random.Range(0, maxStartPos);
                int hiddenCount = 0;

                for (int i = 0; i < AppData.CurrentWord.Word.Length; i++) {
                    if (IsLetter(AppData.CurrentWord.Word[i].ToString())) {
                        if ((i >= randomPos) && (hiddenCount < hideLetterCount)) {
                            tWord.text += "_";
                            hiddenCount++;
                        } else {
                            tWord.text += AppData.CurrentWord.Word[i].ToString();
                        }
                    } else {
                        tWord.text += AppData.CurrentWord.Word[i].ToString();
                    }
                }
            } else {
                // Otherwise only the first character is kept, when it is a letter, so "tea"
                // becomes "t__".
                for (int i = 0; i < AppData.CurrentWord.Word.Length; i++) {
                    if (IsLetter(AppData.CurrentWord.Word[i].ToString())) {
                        if (i == 0) {
                            tWord.text += AppData.CurrentWord.Word[i].ToString();
                        } else {
                            tWord.text += "_";
                        }
                    } else {
                        tWord.text += AppData.CurrentWord.Word[i].ToString();
                    }
                }
            }
            SetIpaExplain();

        // Answer and template for this puzzle; the cursor and the error count start again from
        // zero.
        originContent = AppData.CurrentWord.Word;
        fillContent = tWord.text;
        currentIndexOfSen = 0;
        fillErrorTimes = 0;

        } else if (StudyState == STATE_GUESS) {
            tWord.text = "";
            tSpell.text = "请正确拼写单词";
            tSpell.gameObject.SetActive(true);
            if (AppData.CurrentWord.Word.Length > 12) {
                tWord.fontSize = 47;
            } else {
                tWord.fontSize = 60;
            }
            // Explanations longer than 28 characters use font size 17; the rest use 32.
            if (AppData.CurrentWord.Explain.Length > 28) {
                tExplain.fontSize = 17;
            } else {
                tExplain.fontSize = 32;
            }
            if (AppData.CurrentWord.Word.Length == 1) {
                tWord.text = "_";
            } else {
            for (int i = 0; i < AppData.CurrentWord.Word.Length; i++) {
                if (IsLetter(AppData.CurrentWord.Word[i].ToString())) {
                    tWord.text += "_";
                } else {
                    tWord.text += AppData.CurrentWord.Word[i].ToString();
                }
            }
            }
            SetIpaExplain();

        originContent = AppData.CurrentWord.Word;
        fillContent = tWord.text;
        currentIndexOfSen = 0;
        fillErrorTimes = 0;
    } else if (StudyState == STATE_FILL) {
        fillInMode = 1;
        
        // Choosing the fill layout: the first sentence containing '[' gives mode 2. Failing that,
        // the first sentence that contains the word, ignoring case and brackets, gives mode 3.
        // With neither, mode 1 blanks the word itself.
        tExplain.text = "";

        tWord.text = "";
            tSpell.text = "请正确补全句子里的空白.";
            tSpell.gameObject.SetActive(true);
        fillErrorTimes = 0;

        senStartIndex.Clear();
        senEndIndex.Clear();
        try {
            for (int selectSenId = 0; selectSenId < AppData.CurrentWord.SenList.Count; selectSenId++) {
            GetIndexOfSen (senStartIndex, AppData.CurrentWord.SenList [selectSenId].Eng, '[');
            GetIndexOfSen (senEndIndex, AppData.CurrentWord.SenList [selectSenId].Eng, ']');
				if (senStartIndex.Count > 0) {
					selectChn = AppData.CurrentWord.SenList [selectSenId].Chn;
					selectEng = AppData.CurrentWord.SenList [selectSenId].Eng;
                selectEngId = selectSenId;

                        fillInMode = 2;
						break;
						} else {
            // Mode 3 positions are found in the lowercased, bracket-free sentence, and selectEng
            // is stored bracket-free too, so the indexes line up. "We run daily" with the word
            // "run" gives start 3 and end 5, the word's last letter.
            int senStart = AppData.CurrentWord.SenList [selectSenId].Eng.ToLower ()
                .Replace ("[", "").Replace ("]", "")
                .IndexOf (AppData.CurrentWord.Word.ToLower ());

                if (senStart != -1) {
                senStartIndex.Add(senStart);
                senEndIndex.Add (senStart + AppData.CurrentWord.Word.Length - 1);
                    selectChn = AppData.CurrentWord.SenList[selectSenId].Chn.Replace("[", "").Replace("]", "");
                    selectEng = AppData.CurrentWord.SenList[selectSenId].Eng.Replace("[", "").Replace("]", "");
                selectEngId = selectSenId;
                        fillInMode = 3;
                        break;
                    }
                }
            }

                // Nested, stray or unclosed brackets in the chosen sentence fall back to mode 1.
                if (CheckSenBracket (selectEng) < 0) {
                    fillInMode = 1;
                }

                if (fillInMode == 2) {
                    for (currentIndexOfSen = 0; currentIndexOfSen < senStartIndex [0]; currentIndexOfSen++) {
                        tWord.text += selectEng [currentIndexOfSen].ToString ();
                    }
                    currentIndexOfSen++;
                    for (; currentIndexOfSen < senEndIndex [0]; currentIndexOfSen++) {
                        if (IsLetter (selectEng [currentIndexOfSen].ToString ())) {
                    tWord.text += "_";
                        } else {
                            tWord.text += selectEng [currentIndexOfSen].ToString ();
                        }
                    }
                    currentIndexOfSen++;
                    // Any further bracket pair repeats the same copy-then-blank step.
                    for (int secondLeftPos = 1; secondLeftPos < senStartIndex.Count; secondLeftPos++) {
                        for (; currentIndexOfSen < senStartIndex [secondLeftPos]; currentIndexOfSen++) {
                            tWord.text += selectEng [currentIndexOfSen].ToString ();
                        }
                        currentIndexOfSen++;
                        for (; currentIndexOfSen < senEndIndex [secondLeftPos]; currentIndexOfSen++) {
                            if (IsLetter (selectEng [currentIndexOfSen].ToString ())) {
                                tWord.text += "_";
                            } else {
                                tWord.text += selectEng [currentIndexOfSen].ToString ();
                            }
                        }
                        currentIndexOfSen++;
                    }
                    for (; currentIndexOfSen < selectEng.Length; currentIndexOfSen++) {
                        tWord.text += selectEng [currentIndexOfSen].ToString ();
                    }
                    originContent = selectEng.Replace ("[", "").Replace ("]", "");
                    tExplain.text = selectChn;
                    tWord.fontSize = 47;
                    fillContent = tWord.text;
                    currentIndexOfSen = 0;
                } else if (fillInMode == 3) {
                    for (int i = 0; i < selectEng.Length; i++) {
                        if (IsLetter (selectEng [i].ToString ())) {
                            if (i >= senStartIndex [0] && i <= senEndIndex [0]) {
                                tWord.text += "_";
                            } else {
                                tWord.text += selectEng [i].ToString ();
                            }
                        } else {
                            tWord.text += selectEng [i].ToString ();
                        }
                    }
                    originContent = selectEng;
                    tExplain.text = selectChn;
                    tWord.fontSize = 47;
                    fillContent = tWord.text;
                    currentIndexOfSen = 0;
                }
            } catch(Exception e) {
                // Any exception while building the sentence puzzle also falls back to mode 1.
                Global.Error("SetWord" + e);
                fillInMode = 1;
            }
            // Mode 1 uses the same first-letter layout as the non-yellow spelling branch and shows
            // the word's explanation instead of a sentence. It also sets selectEngId to -1, so the
            // sound button plays the word.
            if (fillInMode == 1) {
                tWord.text = "";
                if (AppData.CurrentWord.Word.Length > 12) {
                    tWord.fontSize = 47;
                } else {
                    tWord.fontSize = 60;
                }

                if (AppData.CurrentWord.Word.Length == 1) {
                    tWord.text = "_";
                } else {
                    for (int i = 0; i < AppData.CurrentWord.Word.Length; i++) {
                        if (IsLetter (AppData.CurrentWord.Word [i].ToString ())) {
                            if (i == 0) {
                                tWord.text += AppData.CurrentWord.Word [i].ToString ();
                            } else {
                                tWord.text += "_";
                            }
                        } else {
                            tWord.text += AppData.CurrentWord.Word [i].ToString ();
                        }
                    }
                }

                SetIpaExplain ();

                originContent = AppData.CurrentWord.Word;
                fillContent = tWord.text;
                currentIndexOfSen = 0;
                fillErrorTimes = 0;
                selectEngId = -1;
            }
        }
    }

	/// <summary>
	/// Handles a lowercase letter (97–122) during a typing exercise. The letter replaces the first
	/// '_' in tWord, and the loop keeps counting blanks, so blankCount is the number of blanks
	/// before this key. At 1 the puzzle is now full and is compared with originContent, ignoring
	/// case. A wrong full answer restores the template with a message, and the third one reveals
	/// the word and calls SpellWrong.
	/// </summary>
	private void OnKeyClick (int keyCode)
	{
		if (StudyState == STATE_SPELL || StudyState == STATE_GUESS || StudyState == STATE_FILL) {
			if (97 <= keyCode && keyCode <= 122) {
                if (keySound) {
                    KeyDownAudio.Play();
                }

				int blankCount = 0;

                for (currentIndexOfSen = 0; currentIndexOfSen < tWord.text.Length; currentIndexOfSen++) {
					if (tWord.text [currentIndexOfSen] == '_') {
						blankCount++;
						if (blankCount == 1) {
							tWord.text =
								tWord.text.Substring (0, currentIndexOfSen) + ((char)keyCode).ToString () +
								tWord.text.Substring (currentIndexOfSen + 1, tWord.text.Length - currentIndexOfSen - 1);
						}
					}
				}


				if (blankCount == 1) {
					// Correct answer. The guess exercise started without audio, so it plays the
					// word now.
					if (tWord.text.ToLower () == originContent.ToLower ()) {
						if (StudyState == STATE_GUESS) {
                            PlaySound(0);
                        }
						tPass.text = "拼写正确";
                        SpellRight();
					} else {
                            fillErrorTimes++;
                            if(fillErrorTimes == 1) {
                                tWord.text = fillContent;
                                tSpell.text = "错误一次,请正确拼写";
                            } else if (fillErrorTimes == 2) {
                                tWord.text = fillContent;
                                tSpell.text = "错误两次,请正确拼写";
                            } else if (fillErrorTimes == 3) {

                                // The third failure shows the bare word in tWord, even in fill
                                // mode, where the message points to the sentence instead.
                                tWord.text = AppData.CurrentWord.Word;
                                if (StudyState == STATE_GUESS) {
                                    PlaySound(0);
                                }

                                if (StudyState == STATE_FILL ) {
                                    tPass.text = "<color='red'>错三次，请看下面的正确例句</color>";
                                } else {
                                    tPass.text = "<color='red'>错三次，请看上面的正确答案</color>";
                                }
                                SpellWrong();
                            }
					}
				}
			}
		}
	}

    /// <summary>
    /// Turns keyboard input into OnClick codes. While a mnemonic window is open, nothing is read.
    /// During the letter animation, any held key or mouse button skips to the show step. Otherwise
    /// the text typed this frame is sent as "k" plus that text, and OnClick acts on it only when it
    /// is a single character.
    /// </summary>
    void Update () {

            if(ShowMemWin == 1) {
                return;
            }

            if (StudyState == STATE_ANIMA) {
                if (Input.anyKey) {
                OnClick("anykey");
                    return;
                }
            } else {
                if (Input.inputString != "") {
                    OnClick("k" + Input.inputString);
                    return;
                }
            }
    }


    /// <summary>
    /// Recognised: no WordSort result is recorded yet, and StateExplain shows the meaning.
    /// </summary>
    void OnYesClick() {
						OnClick("y");

            StateExplain();
    }
    /// <summary>
    /// Not recognised counts as a failure at once.
    /// </summary>
    void OnNoClick() {
						OnClick("n");

            WordSort.SetResult(AppData.CurrentWord.WordId, false);
						tPass.text = "请仔细记忆这个单词";
            StatePass ();
    }

    /// <summary>
    /// Animates the mnemonic panel up or down and swaps its label; isMemUp records the direction.
    /// </summary>
    void OnMemClick() {
            OnClick("mem");
            if (isMemUp == 1) {
                aMem.Play("study_pmem_down");
                isMemUp = 0;
                tMem.text = "选择助记法";
					} else {
                aMem.Play("study_pmem_up");
                isMemUp = 1;
                tMem.text = "隐藏助记法";
					}
    }

    /// <summary>
    /// Toggles the key click sound. Index 1 skips the button's own Image, which
    /// GetComponentsInChildren returns first.
    /// </summary>
    void OnKeySoundClick() {
            if (keySound) {
                keySound = false;
                bKeySound.GetComponentsInChildren<Image>() [1].overrideSprite = Resources.Load<Sprite>("study/key_sound_off");
            } else {
                keySound = true;
                bKeySound.GetComponentsInChildren<Image>() [1].overrideSprite = Resources.Load<Sprite>("study/key_sound_on");
            }
    }

    /// <summary>
    /// Leaves without completing the lesson: progress is saved with isComplete 0, then the main
    /// scene loads.
    /// </summary>
    void OnBackClick() {
            modalWaitting.Show("正在保存数据，请稍候...");
            StopAllCoroutines();
            StartCoroutine(SaveLesson(0, 1));
            return;
    }

    void ShowpMem(bool show) {

        if (Global.User.EnableMem == 0) {
            return;
        }

        pMemShow.SetActive(show);
        if (show) {
            pMem.gameObject.SetActive(true);
            if (isMemUp == 1) {
                pMem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -38);
                isMemUp = 0;
                tMem.text = "选择助记法";
            }
        } else {
            pMem.gameObject.SetActive(false);
            if (isMemUp == 1) {
                pMem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -38);
                isMemUp = 0;
                tMem.text = "选择助记法";
            }
        }
    }

    void OnInfoClick() {
            OnClick("info");
            pInfo.SetActive(true);
    }
    /// <summary>
    /// Returns to the main scene without saving.
    /// </summary>
    void OnReviewClick() {
        pReview.SetActive(false);
        Application.LoadLevel("main");
    }

    void OnInfoBackClick() {
            OnClick("infoback");
            pInfo.SetActive(false);
    }

    /// <summary>
    /// Back from the end panel saves the lesson as complete before returning to the main scene.
    /// </summary>
    void OnEndBackClick() {

        modalWaitting.Show("正在保存数据，请稍候...");
        StopAllCoroutines();
        StartCoroutine(SaveLesson(1, 1));
        return;
    }

    /// <summary>
    /// Continue after SaveLesson's yellow-box restart; StatePoint draws the first word from the
    /// rebuilt WordSort.
    /// </summary>
    void OnContinueClick() {
            StatePoint();
    }

    /// <summary>
    /// Starts each word. It posts any mnemonic chosen for the previous word, then draws the next
    /// word or ends the session. It resets the screen, focus icon and mnemonic text and lays out
    /// the white-box letters. AddWordAnima is started by name so the State* methods can stop it
    /// with StopCoroutine("AddWordAnima").
    /// </summary>
    private void StatePoint() {
        Global.Log ("Func StatePoint");
        StudyState = STATE_POINT;

        // UserClickMemType still refers to the previous word here; it is only cleared below.
        if (UserClickMemType != 0) {
            StartCoroutine("AddMem");
        }
        UserClickMemType = 0;

        if (GetNextWord() == 0) {
            /* 学习完成 */
            StateEnd();
            return;
        }

        HideAll();

        AppData.LessonInfo lesson = Global.User.CurrentLesson;
        if (lesson.IsWordFocus(AppData.CurrentWord.WordId)) {
            bFocus.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("study/focused");
        } else {
            bFocus.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("study/focus");
        }
        SetMem();

                tExplain.text = "";

        string word = AppData.CurrentWord.Word;

		UseDivide = 0;

        // Only the white box draws the word from character objects. With dividing on, the segment
        // layout is used when the divide entry's word has no space, its divide differs from the
        // lowercased word, and GenDivide parses it. Every other case lays out plain characters.
        if (Global.User.CurrentBoxId == Global.LSTATUS_WHITE) {
            if (Global.User.EnableDivide == 0) {
                AddWord(word);
            } else {
                    AppData.WordIdInfo wi = AppData.FindDivideInWordIdList(word);
                    if (wi != null) {
                        if (wi.Word.IndexOf(" ") != -1) {
                            AddWord(word);
                        } else if (wi.Divide == word.ToLower()) {
                            AddWord(word);
                        } else {
                            if (GenDivide(wi.Divide) == 0) {
                                UseDivide = 1;
                                AddWord(word);
                            } else {
                                AddWord(word);
                            }
                        }
                    } else {
                        AddWord(word);
                    }
            }
        }
			

        StartCoroutine("AddWordAnima");
    }

    /// <summary>
    /// Restores the word's chosen mnemonic. UseMemId 0 lets SetMemByType(0) pick one, -1 shows the
    /// user's own, and any other id selects the mnemonic with that id and shows it by its type.
    /// </summary>
    private void SetMem() {
        if (Global.User.EnableMem == 0) {
            return;
        }
        Global.Log ("SetMem  useMemId - " + AppData.CurrentWord.UseMemId);
        if (AppData.CurrentWord.UseMemId == 0) {
            SetMemByType(0);
        } else if (AppData.CurrentWord.UseMemId == -1) {
            SetMemByType(MEM_BY_USER_TYPE);

            ClickMemButton(MEM_BY_USER_TYPE);
				} else {
            foreach (AppData.Mnemonic m in AppData.CurrentWord.MemList) {
                if (AppData.CurrentWord.UseMemId == m.Id) {
                    SetMemByType(m.MemType);

                    ClickMemButton(m.MemType);
                }
            }
        }

    }

    /// <summary>
    /// Shows a mnemonic of the given type in tMemTitle and tMemTip. Types 1 to 4 take the first
    /// entry of that type and store its id in UseMemId. NET shows the entry whose id is already in
    /// UseMemId, and USER shows the first entry by the current user. Type 0 tries WORD, SIMILE,
    /// ASSOCIATION and HOMONYM in that order and also selects the button. If nothing is found, the
    /// default text is shown.
    /// </summary>
    private void SetMemByType(int memType) {
        Global.Log ("Mem nums :" + AppData.CurrentWord.MemList.Count);
                if (memType == MEM_BY_WORD_TYPE) { //3 词素法
                    AppData.Mnemonic tmpm = GetMemByType(MEM_BY_WORD_TYPE);
                    if (tmpm != null) {
                        AppData.CurrentWord.UseMemId = tmpm.Id;
                        tMemTitle.text = "词素法:";
                        tMemTip.text = tmpm.Context;
                        return;
                    }
                } else if (memType == MEM_BY_HOMONYM_TYPE) { //1 谐音法
                    AppData.Mnemonic tmpm = GetMemByType(MEM_BY_HOMONYM_TYPE);
                    if (tmpm != null) {
                        AppData.CurrentWord.UseMemId = tmpm.Id;
                        tMemTitle.text = "谐音法:";
                        tMemTip.text = tmpm.Context;
                        return;
                    }
                } else if (memType == MEM_BY_ASSOCIATION_TYPE) { //2 联想法
                    AppData.Mnemonic tmpm = GetMemByType(MEM_BY_ASSOCIATION_TYPE);
                    if (tmpm != null) {
                        AppData.CurrentWord.UseMemId = tmpm.Id;
                        tMemTitle.text = "联想法:";
                        tMemTip.text = tmpm.Context;
                        return;
                    }
                } else if (memType == MEM_BY_SIMILE_TYPE) { //4 类比法
                    AppData.Mnemonic tmpm = GetMemByType(MEM_BY_SIMILE_TYPE);
                    if (tmpm != null) {
                        AppData.CurrentWord.UseMemId = tmpm.Id;
                        tMemTitle.text = "类比法:";
                        tMemTip.text = tmpm.Context;
                        return;
                    }
                } else if (memType == MEM_BY_NET_TYPE) { //5 网友记忆法
                if (AppData.CurrentWord.UseMemId != 0) {
                foreach (AppData.Mnemonic m in AppData.CurrentWord.MemList) {
                        if (AppData.CurrentWord.UseMemId == m.Id) {
                            tMemTitle.text = "网友记忆法:";
                            tMemTip.text = m.Context;
                            return;
                        }
                }
                }
                } else if (memType == MEM_BY_USER_TYPE) { //6 用户记忆法
                    foreach (AppData.Mnemonic m in AppData.CurrentWord.MemList) {
                        if (m.UserId == Global.User.UserId) {
                            tMemTitle.text = "我的记忆法:";
                            tMemTip.text = m.Context;
                            return;
                        }
                    }
                } else if (memType == 0) {
                    AppData.Mnemonic m = GetMemByType(MEM_BY_WORD_TYPE);
                    if (m != null) {
                        AppData.CurrentWord.UseMemId = m.Id;
                        tMemTitle.text = "词素法:";
                        tMemTip.text = m.Context;
                        ClickMemButton(MEM_BY_WORD_TYPE);
                        return;
                    } else {
                        m = GetMemByType(MEM_BY_SIMILE_TYPE);
                        if (m != null) {
                            AppData.CurrentWord.UseMemId = m.Id;
                            tMemTitle.text = "类比法:";
                            tMemTip.text = m.Context;
                            ClickMemButton(MEM_BY_SIMILE_TYPE);
                            return;
                        } else {
                            m = GetMemByType(MEM_BY_ASSOCIATION_TYPE);
                            if (m != null) {
                                AppData.CurrentWord.UseMemId = m.Id;
                                tMemTitle.text = "联想法:";
                                tMemTip.text = m.Context;
                                ClickMemButton(MEM_BY_ASSOCIATION_TYPE);
                                return;
                            } else {
                                m = GetMemByType(MEM_BY_HOMONYM_TYPE);
                                if (m != null) {
                                    AppData.CurrentWord.UseMemId = m.Id;
                                    tMemTitle.text = "谐音法:";
                                    tMemTip.text = m.Context;
                                    ClickMemButton(MEM_BY_HOMONYM_TYPE);
                                    return;
                                }
                            }
                        }
                    }
                }

        tMemTitle.text = "暂无:";
        tMemTip.text = "暂无";
    }

    /// <summary>
    /// Marks a mnemonic type as selected by disabling its button, after NoClickMemButton re-enables
    /// the previous one. NET and USER selections disable nothing, but a later selection of another
    /// type re-enables bMemN or bMemU.
    /// </summary>
    private void ClickMemButton(int memType) {

            NoClickMemButton (CurrentMemButtonId);
            CurrentMemButtonId = memType;
            switch (memType) {
                case MEM_BY_SIMILE_TYPE:
                    bMemA.interactable = false;
                    break;

                case MEM_BY_ASSOCIATION_TYPE:
                    bMemC.interactable = false;
                    break;

                case MEM_BY_HOMONYM_TYPE:
                    bMemH.interactable = false;
                    break;

                case MEM_BY_WORD_TYPE:
                    bMemM.interactable = false;
                    break;

                case MEM_BY_NET_TYPE:
                    break;

                case MEM_BY_USER_TYPE:
                    break;
            }
    }

    /// <summary>
    /// Picks the first MEM_BY_SIMILE_TYPE mnemonic, raises its local use count and queues its id
    /// for AddMem at the next StatePoint. The C, H and M handlers below do the same for their own
    /// types.
    /// </summary>
    void OnMemAClick() {
        OnClick("mema");
        Global.Log("OnMemAClick");
        if(Global.FirstMem == 0) {
            Global.FirstMem = 1;
        }
                AppData.Mnemonic memSelect = GetMemByType(MEM_BY_SIMILE_TYPE);
                if (memSelect != null) {
            AppData.CurrentWord.UseMemId = memSelect.Id;
                    memSelect.Used ++;
            SelectMemId = memSelect.Id;
        }
            ClickMemButton(MEM_BY_SIMILE_TYPE);
            SetMemByType(MEM_BY_SIMILE_TYPE);

        UserClickMemType = MEM_BY_SIMILE_TYPE;

    }
    void OnMemCClick() {
        OnClick("memc");
        Global.Log("OnMemCClick");
        if(Global.FirstMem == 0) {
            Global.FirstMem = 1;
        }
                AppData.Mnemonic memSelect = GetMemByType(MEM_BY_ASSOCIATION_TYPE);
                if (memSelect != null) {
            AppData.CurrentWord.UseMemId = memSelect.Id;
                    memSelect.Used ++;
            SelectMemId = memSelect.Id;
        }
            ClickMemButton(MEM_BY_ASSOCIATION_TYPE);
            SetMemByType(MEM_BY_ASSOCIATION_TYPE);

        UserClickMemType = MEM_BY_ASSOCIATION_TYPE;
    }
    void OnMemHClick() {
        OnClick("memh");
        Global.Log("OnMemHClick");
        if(Global.FirstMem == 0) {
            Global.FirstMem = 1;
        }
                AppData.Mnemonic memSelect = GetMemByType(MEM_BY_HOMONYM_TYPE);
                if (memSelect != null) {
            AppData.CurrentWord.UseMemId = memSelect.Id;
                    memSelect.Used ++;
            SelectMemId = memSelect.Id;
        }
            ClickMemButton(MEM_BY_HOMONYM_TYPE);
            SetMemByType(MEM_BY_HOMONYM_TYPE);

        UserClickMemType = MEM_BY_HOMONYM_TYPE;
    }
    void OnMemMClick() {
        OnClick("memm");
        Global.Log("OnMemMClick");
        if(Global.FirstMem == 0) {
            Global.FirstMem = 1;
        }
                AppData.Mnemonic memSelect = GetMemByType(MEM_BY_WORD_TYPE);
                if (memSelect != null) {
            AppData.CurrentWord.UseMemId = memSelect.Id;
                    memSelect.Used ++;
            SelectMemId = memSelect.Id;
        }
            ClickMemButton(MEM_BY_WORD_TYPE);
            SetMemByType(MEM_BY_WORD_TYPE);

        UserClickMemType = MEM_BY_WORD_TYPE;
    }


    /// <summary>
    /// Opens the shared-mnemonic window. Old rows tagged MemItem are destroyed, then one row is
    /// added for each NET-type mnemonic that is shared or the user's own. The content height is 140
    /// per row, matching the row spacing. The first row is selected at once, which already writes
    /// its id to UseMemId, and an empty list disables Use.
    /// </summary>
    void OnMemNClick() {
        OnClick ("memn");
        ShowMemWin = 1;
        pMemShowN.SetActive(true);
        Global.Log ("OnMemNClick - " + AppData.CurrentWord.WordId + " - " + AppData.CurrentWord.Word);

        MemNList.Clear ();

        GameObject[] memItems = GameObject.FindGameObjectsWithTag ("MemItem");
        Global.Log ("OnMemNClick destroy : " + memItems.Length);
        foreach (GameObject obj in memItems) {
            Destroy (obj);
        }

        int itemIndex = 0;
        for (int j = 0; j < AppData.CurrentWord.MemList.Count; j ++) {
            if(AppData.CurrentWord.MemList[j].IsShared || AppData.CurrentWord.MemList[j].UserId == Global.User.UserId) {
                if (AppData.CurrentWord.MemList [j].MemType == MEM_BY_NET_TYPE) {
                    MemNList.Add (AppData.CurrentWord.MemList [j]);
                    AddItemToMemN (itemIndex, AppData.CurrentWord.MemList [j]);
                    itemIndex++;
                }
            }
        }
        vMem.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 140*MemNList.Count);
        Global.Log ("MemNList.Count" + MemNList.Count);
        if (MemNList.Count == 0) {
            bNUse.interactable = false;
            return;
        } else {
            bNUse.interactable = true;
        }
        OnMemItemClick(0);
        SelectMemIndexInList = 0;
    }


    /// <summary>
    /// Creates one row from the MemItem resource; its first three Text children get contributor,
    /// use count and text, in that order. Rows sit 140 units apart, only the first starts switched
    /// on, and the toggle group switches the others off. The listener captures this call's index
    /// parameter, so each row reports its own position.
    /// </summary>
    void AddItemToMemN(int index, AppData.Mnemonic mem) {
        GameObject obj = (GameObject)Instantiate(Resources.Load("MemItem"));

        Text[] textInfo = obj.GetComponentsInChildren<Text>();

        textInfo[0].text = "贡献者:" + mem.UserName;
        textInfo[1].text = "采纳数:" + mem.Used.ToString();
            textInfo[2].text = mem.Context;

        obj.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, index * -140);

        obj.GetComponent<RectTransform> ().SetParent (
            vMem.transform.GetComponent<RectTransform> (), false);

        Toggle toItem = obj.GetComponent<Toggle> ();
        if (index == 0) {
            toItem.isOn = true;
        } else {
            toItem.isOn = false;
        }

        toItem.onValueChanged.AddListener ((a) => {
            if (toItem.isOn) {
                OnMemItemClick (index);
            }
        });

        toItem.group = tgMem;

    }

    /// <summary>
    /// Selecting a row sets UseMemId and the index that Use will act on, before Use is pressed.
    /// </summary>
    void OnMemItemClick(int index) {
        OnClick("memn");
        AppData.CurrentWord.UseMemId = MemNList[index].Id;
        SelectMemIndexInList = index;
    }

    /// <summary>
    /// Confirms the highlighted row. It raises the row's local use count and shows it through
    /// SetMemByType(NET), which reads the UseMemId that OnMemItemClick set. It then closes the
    /// window and queues the id for AddMem.
    /// </summary>
    void OnNUseClick() {
            OnClick("memn");
            MemNList[SelectMemIndexInList].Used++;
            ClickMemButton(MEM_BY_NET_TYPE);
        if(Global.FirstNetMem == 0) {
            Global.FirstNetMem = 1;
        }
                SetMemByType(MEM_BY_NET_TYPE);
            ShowMemWin = 0;

            pMemShowN.SetActive(false);

            UserClickMemType = MEM_BY_NET_TYPE;
            SelectMemId = MemNList[SelectMemIndexInList].Id;
    }

    void OnNCloseClick() {
            OnClick("memn");
            ShowMemWin = 0;
            pMemShowN.SetActive(false);
    }


    /// <summary>
    /// Opens the user's editor, prefilled with their own mnemonic and its shared flag. If several
    /// entries belong to the user, the last one wins. With none, the text is empty and sharing
    /// defaults to on.
    /// </summary>
    void OnMemUClick() {
            OnClick("memu");
            int isFound = 0;
            foreach (AppData.Mnemonic m in AppData.CurrentWord.MemList) {
                if (m.UserId == Global.User.UserId) {
                    if (m.IsShared) {
                        toMemU.isOn = true;
                    } else {
                        toMemU.isOn = false;
                    }
                    iMemU.text = m.Context;
                    isFound = 1;
                }
            }
            if (isFound == 0) {
                iMemU.text = "";
                toMemU.isOn = true;
            }
            ShowMemWin = 1;
            Global.Log ("pMemShowU SetActive");
            pMemShowU.SetActive(true);
    }

    /// <summary>
    /// Empty or whitespace-only text is not posted.
    /// </summary>
    void OnUPostClick() {
            if(iMemU.text.Trim() == "") {
                return;
            }
            StartCoroutine("PostMem");
    }

    /// <summary>
    /// Uses the user's own mnemonic: shows the first MemList entry by this user and closes the
    /// window. It also queues the id returned by FindMemPostByCurrentUser, when there is one.
    /// </summary>
    void OnUUseClick() {
            OnClick("memu");
            if(iMemU.text.Trim() == "") {
                return;
            }
            ClickMemButton(MEM_BY_USER_TYPE);
        if(Global.FirstUserMem == 0) {
            Global.FirstUserMem = 1;
        }
            SetMemByType(MEM_BY_USER_TYPE);
            ShowMemWin = 0;
            pMemShowU.SetActive(false);

            UserClickMemType = MEM_BY_NET_TYPE;
            AppData.Mnemonic m = AppData.FindMemPostByCurrentUser ();
            if (m != null)
            SelectMemId = m.Id;
    }

    /// <summary>
    /// Creates or updates the user's mnemonic. A new one is added locally as a NET-type entry with
    /// use count 1 and posted. An existing one with the same text and sharing only gets its use
    /// count raised and is not sent. A changed one is updated and posted. Word and text are
    /// URL-escaped, and on error 0 the server's log_id becomes the local Id.
    /// </summary>
    IEnumerator PostMem() {
        AppData.Mnemonic tmpMem = AppData.FindMemPostByCurrentUser ();
        int isNeedPost = 0;
        if (tmpMem == null) {
            tmpMem = new AppData.Mnemonic ();
            tmpMem.Word = AppData.CurrentWord.Word;
            tmpMem.Context = iMemU.text;
            tmpMem.IsShared = toMemU.isOn;
            tmpMem.UserId = Global.User.UserId;
            tmpMem.Used = 1;
            tmpMem.OldUsed = 1;
            tmpMem.MemType = MEM_BY_NET_TYPE;
            tmpMem.UserName = Global.User.UserName;
            tmpMem.NickName = Global.User.NickName;
            AppData.CurrentWord.MemList.Add (tmpMem);
            isNeedPost = 1;
        } else {
            if ((iMemU.text == tmpMem.Context) && (toMemU.isOn == tmpMem.IsShared)) {
                tmpMem.Used ++;
            } else {
                tmpMem.Context = iMemU.text;
                tmpMem.IsShared = toMemU.isOn;
                tmpMem.Used ++;
                isNeedPost = 1;
            }
        }

        if (isNeedPost == 1) {
            int tmpShared = 0;
            if (tmpMem.IsShared) {
                tmpShared = 1;
            }
            string url = Global.Server + "wordmem.php";
            JSONStr jstr = new JSONStr();
            jstr.Add("act", "post");
            jstr.Add("id", Global.User.UserId.ToString());
            jstr.Add("pwd", Global.User.PassWord);
            jstr.Add("word", WWW.EscapeURL(tmpMem.Word));
            jstr.Add("context", WWW.EscapeURL(tmpMem.Context));
            jstr.Add("is_shared", tmpShared.ToString());
            Global.Log ("PostMem :" + url);

            WWW www = AppData.POST (url, jstr);

            if (!string.IsNullOrEmpty (www.error)) {
                ShowMemWin = 0;
                pMemShowU.SetActive(false);
                yield break;
            }

            yield return www;
            Global.Log ("PostMem return: " + www.text.Trim());
            // An empty reply ends the coroutine without setting an id.
            if ((www.text.Trim() == "") || (www.text == null)) {
                yield break;
            }
            JSONNode jsonRoot = JSON.Parse (www.text.Trim ());
            int error = jsonRoot ["error"].AsInt;
            if (error == 0) {
                tmpMem.Id = jsonRoot ["log_id"].AsInt;
            } else {
                yield break;
            }
        }
    }


    void OnUCloseClick() {
            OnClick("memu");
            ShowMemWin = 0;
            pMemShowU.SetActive(false);
    }

    /// <summary>
    /// Re-enables the button of the given type. 0, the value before any selection, matches no case.
    /// </summary>
    void NoClickMemButton(int memType) {
                switch (memType) {
                    case MEM_BY_SIMILE_TYPE:
                        bMemA.interactable = true;
                        break;

                    case MEM_BY_ASSOCIATION_TYPE:
                        bMemC.interactable = true;
                        break;

                    case MEM_BY_HOMONYM_TYPE:
                        bMemH.interactable = true;
                        break;

                    case MEM_BY_WORD_TYPE:
                        bMemM.interactable = true;
                        break;

                    case MEM_BY_NET_TYPE:
                        bMemN.interactable = true;

                        break;

                    case MEM_BY_USER_TYPE:
                        bMemU.interactable = true;
                        break;
                }
    }

    /// <summary>
    /// Returns the first mnemonic of the type in the word's list, or null. List order decides which
    /// one is used when several share a type.
    /// </summary>
    AppData.Mnemonic GetMemByType(int memType) {
            foreach(AppData.Mnemonic m in AppData.CurrentWord.MemList) {
                if (m.MemType == memType) {
                    return m;
                }
            }
            return null;
    }


    /// <summary>
    /// Parses a divide string into DivideList and returns 0, or -1 if parsing throws; '+' counts as
    /// '-'. Text inside [ ] becomes a raised segment and text outside a normal one, so
    /// "con[tri]bute" gives "con", "tri" (raised) and "bute". Each segment may also carry one
    /// phonetic mark and comma line marks, handled below.
    /// </summary>
    private int GenDivide(string divide) {
        int rDivide;
        try {
            Global.Warn ("GenDivide : " + divide);
            divide = divide.Replace("+", "-");

            DivideList.Clear();

            string tmpDivide = "";
            int tmpIsUp = 0;
            char tmpChar;

            for (int i = 0; i < divide.Length; i ++) {
                tmpChar = divide[i];
                // A '[' closes any pending text as a segment. A ']' always closes one, even an
                // empty one, and returns to normal height.
                if(tmpChar.ToString() == "[") {
                    if (tmpDivide == "") {
                        tmpIsUp = 1;
                    } else {
                        DivideInfo tmpDi = new DivideInfo();
                        tmpDi.Divide = tmpDivide;
                        tmpDi.IsUp = tmpIsUp;
                        DivideList.Add(tmpDi);
                        tmpDivide = "";
                        tmpIsUp = 1;
                    }
                } else if(divide[i].ToString() == "]") {
                    DivideInfo tmpDi = new DivideInfo();
                    tmpDi.Divide = tmpDivide;
                    tmpDi.IsUp = tmpIsUp;
                    DivideList.Add(tmpDi);
                    tmpDivide = "";
                    tmpIsUp = 0;
                } else {
                    tmpDivide += divide[i].ToString();
                }
            }

            // Text after the last bracket becomes the final segment.
            if (tmpDivide != "") {
                DivideInfo tmpDi = new DivideInfo();
                tmpDi.Divide = tmpDivide;
                tmpDi.IsUp = tmpIsUp;
                DivideList.Add(tmpDi);
            }


            foreach (DivideInfo di in DivideList) {
                int slashNum = Regex.Matches(di.Divide, "/").Count;
                string tmpD = di.Divide;
                // A segment needs either 0 or exactly 3 slashes; anything else throws, and the
                // whole parse returns -1. With 3, the parts are prefix, letters, phonetic text and
                // rest. "ab/cd/kd/e" gives Ipa "kd", IpaStart 2 and IpaEnd 3, counted after commas
                // are removed, and the letters become "abcde".
                if (slashNum != 0) {
                    if (slashNum == 3) {
                        string[] ipa = di.Divide.Replace(",", "").Split('/');
                        di.Ipa = ipa[2];
                        di.IpaStart = ipa[0].Length;

                        di.IpaEnd = ipa[0].Length + ipa[1].Length -1;
                    } else {
                        throw new Exception("Slash num error!");
                    }
                }

                if (slashNum == 3) {
                    string[] ary = di.Divide.Split('/');
                    tmpD = ary[0] + ary[1] + ary[3];
                }

                // A comma marks the letter before it, and leftNum is the index of the last letter
                // seen. ",," adds that index to DoubleLine and a single "," to SingleLine. For
                // "ab,c,,d", SingleLine gets 1, DoubleLine gets 2, and the stored letters are
                // "abcd".
                int leftNum  = -1;
                for (int i = 0; i < tmpD.Length; i++) {
                    if (tmpD[i] == ',') {
                        if(i + 1 <tmpD.Length) {
                            if (tmpD[i+1] == ',') {
                                Global.Log ("Add doubleline " + leftNum);
                                di.DoubleLine.Add (leftNum);
                                i ++;
                            } else {
                                Global.Log ("Add SingleLine " + leftNum);
                                di.SingleLine.Add (leftNum);
                            }
                        } else {
                            // A comma at the very end also counts as a single line.
                            Global.Log ("Add doubleline " + leftNum);
                            di.SingleLine.Add (leftNum);
                        }
                    } else {
                        leftNum ++;
                    }
                }
                di.Divide = tmpD.Replace (",", "");
            }


            // The segment count only feeds the log line; success still returns 0.
            rDivide = DivideList.Count;
            string tmpStr = rDivide.ToString() + ": ";
            foreach (DivideInfo di in DivideList) {
                tmpStr += di.Divide;
                tmpStr += " - ";
                tmpStr += di.IsUp;
                tmpStr += ";";
            }
            Global.Warn (tmpStr);
            rDivide = 0;
        } catch (Exception e) {
            Global.Error("GenDivide Error" + e);

            rDivide = -1;
        }
        return rDivide;
    }


    /// <summary>
    /// Lays out the white-box word in pWord. It makes one object per character, or per DivideList
    /// segment when UseDivide is 1, stores their widths in WList and centres them on 0. pWord is
    /// active while old "Char" objects are found, because FindGameObjectsWithTag only returns
    /// active objects. It is then hidden again until StateShow.
    /// </summary>
    private void AddWord(string word) {
        try {
            WList.Clear ();
            List<GameObject> goChars = new List<GameObject>();

            pWord.SetActive(true);
            GameObject[] charItems = GameObject.FindGameObjectsWithTag ("Char");
            Global.Log ("Char items before destroy:" + charItems.Length);
            foreach (GameObject obj in charItems) {
                Destroy (obj);
            }
            pWord.SetActive(false);

            float w = 0;
            if (UseDivide == 0) {
                for (int i = 0; i < word.Length; i ++) {
                    DivideInfo tmpDI = new DivideInfo();
                    tmpDI.Divide = word[i].ToString();
                    tmpDI.IsUp = 0;
                    goChars.Add(AddCharacter(i, "Word" + i,tmpDI));
                    // A space takes BLANK_WIDTH instead of a measured width.
                    float tmpW = BLANK_WIDTH;
                    if (word[i].ToString() != " ") {
                    tmpW = goChars[i].GetComponent<RectTransform>().sizeDelta.x;
                    }
                    w += tmpW;
                    WList.Add(tmpW);
                }
            } else if (UseDivide == 1) {
                for (int i = 0; i < DivideList.Count; i ++) {
                    goChars.Add(AddCharacter(i, "Word" + i, DivideList[i]));
                    float tmpW = 0;
                    tmpW += goChars[i].GetComponent<RectTransform>().sizeDelta.x;
                    w += tmpW;
                    WList.Add(tmpW);
                }
            }
            Global.Log ("word.Length:" + word.Length);
            Global.Log ("w:" + w);
            // Centring: starting at -w/2, each piece's centre is placed half its width past the
            // running edge. Widths 40, 20 and 40 give w 100 and centres -30, 0 and 30. A space
            // only moves the edge, and its object is not placed. Raised segments sit 60 units
            // higher.
            float pos = -(w / 2);
            for (int i = 0; i < goChars.Count; i ++) {
                if (word[i].ToString() == " ") {
                    pos += BLANK_WIDTH;
                } else {
                    pos += WList[i]/ 2;
                    if (UseDivide == 0) {
                        goChars[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(pos, 0, 0);
                    } else {
                        if (DivideList[i].IsUp == 0) {
                            goChars[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(pos, 0, 0);
                        } else {
                            goChars[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(pos, 60, 0);
                        }
                    }
                    goChars[i].GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                goChars[i].GetComponent<RectTransform>().sizeDelta = new Vector2(WList[i], 100);
                goChars[i].GetComponent<RectTransform>().SetParent(pWord.transform.
                                                                    GetComponent<RectTransform>(), false);

                    pos += WList[i] / 2;
                }
            }
        } catch (Exception ex) {
            Global.Error(ex);
        }
    }

    /// <summary>
    /// Builds one piece from the Char prefab, with one Text per letter. Each letter gets the
    /// phonetic-range or plain style, as single-line, double-line or unmarked; single wins if both
    /// lists hold the index. Letters are placed one after another at their preferred width plus 2.
    /// A phonetic label starts at the x of IpaStart, and the container width, the sum of the
    /// letters, is read back by AddWord.
    /// </summary>
    GameObject AddCharacter(int index, string name, DivideInfo di) {
            GameObject go = (GameObject)Instantiate(Resources.Load("Char"));
						go.name = name;

            float w = 0;
            float ipaWStart = 0;

            for (int i = 0; i < di.Divide.Length; i ++) {
                int isSingleLine = 0;
                int isDoubleLine = 0;
                foreach(int j in di.SingleLine) {
                    if (j == i) {
                        isSingleLine = 1;
                    }
                }
                foreach(int j in di.DoubleLine) {
                    if (j == i) {
                        isDoubleLine = 1;
                    }
                }
                Text tmpText = null;
                if ((i >= di.IpaStart) && (i <= di.IpaEnd)) {
                if(isSingleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyIpaCharSingleLine"));
                } else if(isDoubleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyIpaCharDoubleLine"));
                } else {
                tmpText = Instantiate(Resources.Load<Text>("StudyIpaChar"));
                }
                } else {
                if(isSingleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyCharSingleLine"));
                } else if(isDoubleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyCharDoubleLine"));
                } else {
                tmpText = Instantiate(Resources.Load<Text>("StudyChar"));
                }
                }
                tmpText.text = di.Divide[i].ToString();
                float cw = tmpText.preferredWidth + 2;
                tmpText.GetComponent<RectTransform>().sizeDelta = new Vector2(cw, 100);
                tmpText.GetComponent<RectTransform>().anchoredPosition = new Vector2(w, 0);
                tmpText.GetComponent<RectTransform>().SetParent(go.transform.GetComponent<RectTransform>(), false);
                if(i == di.IpaStart) {
                    ipaWStart = w;
                }
                w += cw;
            }

        if (di.Ipa != "") {
            Text text = Instantiate(Resources.Load<Text>("StudyIpa"));
            text.text = "/" + di.Ipa + "/";
            float cw = text.preferredWidth + 2;
            text.GetComponent<RectTransform>().sizeDelta = new Vector2(cw, 100);
            text.GetComponent<RectTransform>().anchoredPosition = new Vector2(ipaWStart, BLANK_WIDTH);
            text.GetComponent<RectTransform>().SetParent(go.transform.GetComponent<RectTransform>(), false);
        }

        go.GetComponent<RectTransform>().sizeDelta = new Vector2(w, 0);

            return go;
    }

    /// <summary>
    /// Stops the word source and both sentence sources, then plays 0 the word, 1 the first
    /// sentence, 2 the second. Any other value, such as -1, only silences them.
    /// </summary>
    void PlaySound(int sid) {
            Sound.Stop(WordSource);
            Sound.Stop(Sen1Source);
            Sound.Stop(Sen2Source);
		if (sid == 0) {
			Sound.Play(WordSource);
		} else if (sid == 1) {
			Sound.Play(Sen1Source);
		} else if (sid == 2) {
			Sound.Play(Sen2Source);
		} 
	}

    /// <summary>
    /// Per-word coroutine started by StatePoint. It shows pPoint for 1.1 seconds, assigns the audio
    /// clips, then picks the step by box. A white box without animation or without a divided layout
    /// goes straight to StateShow, and yellow, green and blue go to their exercises. Only the other
    /// cases, such as a white box with a divided layout, play the animation, which adds a piece
    /// every 0.6 seconds and then calls StateShow.
    /// </summary>
    IEnumerator AddWordAnima() {
			string word = AppData.CurrentWord.Word;

			this.pPoint.SetActive(true); //显示.

			yield return new WaitForSeconds(1.1f); //等待1.1秒

			this.pPoint.SetActive(false);

			GameObject[] charItems;

			/* 初始化音频 */
        WordSource.clip = AppData.CurrentWord.WordAudio;
        // A sentence clip is only replaced when the word has that many sentences.
        if(AppData.CurrentWord.SenList.Count > 0) {
            Sen1Source.clip = AppData.CurrentWord.SenList[0].SenAudio;
        }
        if(AppData.CurrentWord.SenList.Count > 1) {
            Sen2Source.clip = AppData.CurrentWord.SenList[1].SenAudio;
        }

        if (Global.User.CurrentBoxId == Global.LSTATUS_WHITE) {
            if (Global.User.EnableAnima == 0) {
                StateShow ();
                yield break;
            }
			
			if (UseDivide == 0) {
                StateShow ();
                yield break;
		}
        } else {
            if (Global.User.CurrentBoxId == Global.LSTATUS_YELLOW) {
                StateSpell();
                yield break;
            } else if (Global.User.CurrentBoxId == Global.LSTATUS_GREEN) {
                StateGuess();
                yield break;
            } else if (Global.User.CurrentBoxId == Global.LSTATUS_BLUE) {
                StateFill();
                yield break;
            }
        }
		// Without layout widths there is nothing to animate, and the coroutine ends without
		// changing state.
		if (WList.Count == 0) {
			yield break;
		}
		pAnima.SetActive (true);

        StudyState = STATE_ANIMA;

        // Removes leftover animation pieces from an earlier word before adding new ones.
        charItems = GameObject.FindGameObjectsWithTag("CAnima");
        Global.Log ("CAnima items before destroy:" + charItems.Length);
        foreach (GameObject obj in charItems) {
            Destroy (obj);
        }

        float w = 0;
        foreach (float charWidth in WList) {
            w += charWidth;
        }

        float pos = -(w / 2);
        if (UseDivide == 0) {
            for (int i = 0; i < word.Length; i ++) {
                if (word[i].ToString() == " ") {
                    pos += BLANK_WIDTH;
                } else {
                	pos += WList[i] / 2;
                    DivideInfo tmpDI = new DivideInfo();
                    tmpDI.Divide = word[i].ToString();
                    tmpDI.IsUp = 0;
                    AddCharacterAnima(i, "Anima" + i, tmpDI, pos, WList[i]);
                    // Each letter also plays its own sound. A failure to load or play it is
                    // logged, and the animation goes on.
                    try {
                        Sound.LoadChar(CharacterSource, word[i].ToString().ToLower());
                        Sound.Play(CharacterSource);
                    } catch(Exception e) {
                        Global.Error("AddWordAnima Audio " + e);
                    }
                    pos += WList[i] / 2;

                    yield return new WaitForSeconds(0.6f);
                }
            }
        } else if (UseDivide == 1) {
            for (int i = 0; i < DivideList.Count; i ++) {
                pos += WList[i] / 2;
                AddCharacterAnima(i, "Anima" + i, DivideList[i], pos, WList[i]);

                pos += WList[i] / 2;

                yield return new WaitForSeconds(0.6f);
            }
        }

        this.pAnima.SetActive(false);
        StateShow ();
    }

    /// <summary>
    /// Animation counterpart of AddCharacter. It uses the CAnima prefab at height 0 or CAnimaUp at
    /// 60, depending on IsUp, and adds the same styled letters without a phonetic label. The piece
    /// is sized to its WList width plus 5 inside pAnima.
    /// </summary>
    GameObject AddCharacterAnima(int index, string name, DivideInfo di, float pos, float width) {
            GameObject go = null;
        if (di.IsUp == 0) {
            go = (GameObject)Instantiate(Resources.Load("CAnima"));
            go.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos, 0, 0);
        } else if (di.IsUp == 1) {
            go = (GameObject)Instantiate(Resources.Load("CAnimaUp"));
            go.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos, 60, 0);
        }
        go.name = name;

            float w = 0;
            for (int i = 0; i < di.Divide.Length; i ++) {

                int isSingleLine = 0;
                int isDoubleLine = 0;
                foreach(int j in di.SingleLine) {
                    if (j == i) {
                        isSingleLine = 1;
                    }
                }
                foreach(int j in di.DoubleLine) {
                    if (j == i) {
                        isDoubleLine = 1;
                    }
                }
                Text tmpText = null;
                if((i >= di.IpaStart) && (i <= di.IpaEnd)){
                if(isSingleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyIpaCharSingleLine"));
                } else if(isDoubleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyIpaCharDoubleLine"));
                } else {
                tmpText = Instantiate(Resources.Load<Text>("StudyIpaChar"));
                }
                } else {
                if(isSingleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyCharSingleLine"));
                } else if(isDoubleLine == 1) {
                tmpText = Instantiate(Resources.Load<Text>("StudyCharDoubleLine"));
                } else {
                tmpText = Instantiate(Resources.Load<Text>("StudyChar"));
                }
                }
                tmpText.text = di.Divide[i].ToString();
                float cw = tmpText.preferredWidth + 2;
                tmpText.GetComponent<RectTransform>().sizeDelta = new Vector2(cw, 100);
                tmpText.GetComponent<RectTransform>().anchoredPosition = new Vector2(w, 0);
                tmpText.GetComponent<RectTransform>().SetParent(go.transform.GetComponent<RectTransform>(), false);
                w += cw;
            }
            go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            go.GetComponent<RectTransform>().sizeDelta = new Vector2(width + 5, 100);
            go.GetComponent<RectTransform>().SetParent(this.pAnima.transform.GetComponent<RectTransform>(), false);
            return go;
    }

    /// <summary>
    /// Returns 0 when brackets pair up without nesting, -1 for a second '[' before a ']', -2 for a
    /// ']' with no open '[', and -3 for an unclosed '['. "a [b] c" gives 0, and "a [b [c]]" gives
    /// -1.
    /// </summary>
    private int CheckSenBracket(string sen) {
						int leftBracketCount = 0;
						for (int j = 0; j < sen.Length; j ++) {
								char tc = sen [j];
								if (tc == '[') {
										if (leftBracketCount == 0) {
												leftBracketCount = 1;
										} else {
                        return -1;
										}
								}

								if (tc == ']') {
										if (leftBracketCount == 1) {
												leftBracketCount = 0;
										} else {
                        return -2;
										}

								}
						}
						if (leftBracketCount == 1) {
                return -3;
						}
            return 0;
		}
	/// <summary>
	/// True only when the whole string is ASCII letters, so accented letters, digits and
	/// punctuation are never blanked in puzzles. A new Regex is built on each call.
	/// </summary>
	bool IsLetter(string input)
	{
		Regex regex = new Regex("^[A-Za-z]+$");
		return regex.IsMatch(input); 
	}

	/// <summary>
	/// Appends every index of the given bracket without clearing the list; SetWord clears the lists
	/// before its loop.
	/// </summary>
	private void GetIndexOfSen(List<int> indices, string sen, char bracket) {
		for (int i = 0; i < sen.Length; i ++) {
			if (sen [i] == bracket) {
				indices.Add (i);
			}
		}
	}
}
