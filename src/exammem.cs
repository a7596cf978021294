/*
 * Runs a scripted memory test as an ordered list of pages: InitPage fills PageList once at Start,
 * and ShowPage draws whichever page PageId points at after HideAll clears the screen. Pages
 * advance in three ways: Update moves press-to-continue and score pages on any key or click, the
 * start button and the choice and spelling input move answer pages, and the SecCount coroutine
 * moves any timed page when its countdown reaches zero. Every answer or timeout increments PageId
 * before calling ShowPage with a result code, so the result page that follows is the one that
 * reports right, wrong or timeout and updates the arithmetic or word tallies. On the end page
 * those word tallies choose a memory engine number, which SaveUserMemTestData stores on the global
 * user.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class exammem : MonoBehaviour {

    /// <summary>
    /// Display targets that ShowPage switches on per page mode; HideAll turns all of them off
    /// before each page, so a page shows only what its own branch re-enables.
    /// </summary>
    public Text tSec;
    public Image iPic;
    public Text tIntro;
    public Text tTip;
    public Text tQuestion;
    public Text tAnswer;

    public GameObject pQuit; //退出面板
    public Button bQuit; //退出按钮
    public Button bQuitYes; //退出是按钮
    public Button bQuitNo; //退出否按钮

    public Button bStart; //开始按钮
    /// <summary>
    /// Each choice is a Text whose GameObject must also carry a Button, because Start wires clicks
    /// through GetComponent&lt;Button&gt;(); the choice numbers 1 to 4 are what RightKeyList and
    /// WrongKeyList hold.
    /// </summary>
    public Text tChoice1; //选项1
    public Text tChoice2; //选项2
    public Text tChoice3; //选项3
    public Text tChoice4; //选项4

    public GameObject pBoard; //字母键盘

    /// <summary>
    /// On-screen keyboard for spelling pages; each letter handler passes its lowercase letter to
    /// OnClick, and bBackspace passes "bs".
    /// </summary>
    public Button bA;
    public Button bB;
    public Button bC;
    public Button bD;
    public Button bE;
    public Button bF;
    public Button bG;
    public Button bH;
    public Button bI;
    public Button bJ;
    public Button bK;
    public Button bL;
    public Button bM;
    public Button bN;
    public Button bO;
    public Button bP;
    public Button bQ;
    public Button bR;
    public Button bS;
    public Button bT;
    public Button bU;
    public Button bV;
    public Button bW;
    public Button bX;
    public Button bY;
    public Button bZ;
    public Button bBackspace;
    
    /// <summary>
    /// Values stored in PageInfo.PageMode that ShowPage and Update branch on. MODE_START's value 10
    /// is also reused as a ChoiceNum marker for the right/wrong layout of arithmetic questions.
    /// </summary>
    const int MODE_WAIT = 1; //显示答案
    const int MODE_PRESS = 2; //按键继续
    const int MODE_JUDGE = 3; //左右键判断
    const int MODE_SPELL = 4; //拼写单词界面
    const int MODE_END = 5; //测试结束
    const int MODE_RESULT = 6; //显示测试结果
    const int MODE_PIC = 7; //显示图片
    const int MODE_WORD = 8;//显示单词
    const int MODE_SCORE = 9;//显示测试成绩
    const int MODE_START = 10;//显示开始按钮
    /// <summary>
    /// Each word group inserts DISTURB_NUM arithmetic questions, and each one is followed by a
    /// result page that stays up for DISTURB_SEC seconds.
    /// </summary>
    public const int DISTURB_NUM = 5; //干扰物题目个数
    public const int DISTURB_SEC = 3; //干扰物秒数
    /// <summary>
    /// Result codes handed to ShowPage for the page after an answer; the default 0 means no result
    /// and is what every other transition passes.
    /// </summary>
    const int RESULT_RIGHT = 1;
    const int RESULT_WRONG = 2;
    const int RESULT_OUTTIME = 3;

    /// <summary>
    /// Arithmetic tallies, changed only when a MODE_RESULT page with an empty VoiceWord is shown.
    /// </summary>
    private int NumErrorTimes = 0; //干扰物错误个数
    private int NumTotalTimes = 0; //干扰物总个数

    /// <summary>
    /// Word tallies, changed by result pages with a non-empty VoiceWord; their ratio alone picks
    /// the engine band in SaveUserMemTestData.
    /// </summary>
    private int WordErrorTimes = 0; //单词错误个数
    private int WordTotalTimes = 0; //单词总个数

    /// <summary>
    /// 1 while the quit panel is open: Update returns early and the countdown has been stopped;
    /// OnQuitNoClick sets it back to 0.
    /// </summary>
    private int IsPause = 0; //是否暂停
    /// <summary>
    /// Seconds left on the current timed page. ShowPage sets it from PageInfo.Sec and SecCount
    /// counts it down, so after a pause the countdown resumes from what is left, not from Sec.
    /// </summary>
    private int RemainSec = 0; //剩余秒数
    /// <summary>
    /// Pages in display order, built once by InitPage; PageId indexes into it and is only ever
    /// incremented after Start sets it to 0.
    /// </summary>
    private List<PageInfo> PageList = new List<PageInfo>();
    private int PageId = 0; //当前页id
    public AudioSource WordAudio; //单词发音

    /// <summary>
    /// One screen of the test; which fields matter depends on PageMode. Tip is the text, Sec the
    /// countdown length, pic a sprite name under Resources/exam, and the key lists hold choice
    /// numbers 1 to 4.
    /// </summary>
    public class PageInfo
    {
        public int PageMode = 0; //页面模式
        public int Sec = 0; //秒数
        public string pic = ""; //图片
        public string Tip; //提示词汇
        public string Choice1; //选项1
        public string Choice2; //选项2
        public string Choice3; //选项3
        public string Choice4; //选项4
        /// <summary>
        /// Picks the layout on judge pages without a picture: 2 shows choices 1 and 2, and
        /// MODE_START (10) shows the 正确 label on choice 2 and 错误 on choice 4. Judge pages with a
        /// picture show three choices whatever this holds.
        /// </summary>
        public int ChoiceNum = 0; //选项个数
        /// <summary>
        /// Plays as audio on picture, word, spelling and judge pages. It is the expected spelling
        /// on spelling pages. On result pages, empty routes the tally to the arithmetic counters,
        /// and any other value routes it to the word counters and is shown as the correct answer.
        /// </summary>
        public string VoiceWord = ""; //发音
        public int DisturbNum = 0; //干扰物个数
        /// <summary>
        /// Choice numbers that count as right or wrong; a choice that appears in neither list is
        /// ignored by OnChoiceClick.
        /// </summary>
        public List<int> RightKeyList = new List<int>(); //正确按键
        public List<int> WrongKeyList = new List<int>(); //错误按键
    }



    // Use this for initialization
    void Start () {
        // The start button is visible only on the MODE_START page because HideAll hides it on
        // every other page, so OnStartClick can only advance from there.
        bQuit.onClick.AddListener(OnQuitClick);
        bQuitYes.onClick.AddListener(OnQuitYesClick);
        bQuitNo.onClick.AddListener(OnQuitNoClick);
        bStart.onClick.AddListener(OnStartClick);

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

        // Clicks reach the choices through the Button on the same GameObject; if that Button is
        // missing, GetComponent gives null and this line throws.
        tChoice1.GetComponent<Button>().onClick.AddListener(OnChoice1Click);
        tChoice2.GetComponent<Button>().onClick.AddListener(OnChoice2Click);
        tChoice3.GetComponent<Button>().onClick.AddListener(OnChoice3Click);
        tChoice4.GetComponent<Button>().onClick.AddListener(OnChoice4Click);

        
        PageId = 0;
        
        // The list must exist before ShowPage indexes PageList[PageId]; page 0 is the first
        // press-to-continue intro.
        InitPage();
        
        ShowPage ();
    }

    //选项1点击事件
    private void OnChoice1Click(){
        OnChoiceClick(1);
    }

    //选项2点击事件
    private void OnChoice2Click(){
        OnChoiceClick(2);
    }

    //选项3点击事件
    private void OnChoice3Click(){
        OnChoiceClick(3);
    }

    //选项4点击事件
    private void OnChoice4Click(){
        OnChoiceClick(4);
    }


    //选项点击处理
    private void OnChoiceClick(int index){
        // The right list is checked first, so an index listed in both counts as right. PageId is
        // advanced before ShowPage so the result code lands on the result page after the question;
        // e.g. on "3 + 5 = 9" choice 4 (错误) is in RightKeyList and gives RESULT_RIGHT.
        foreach (int rightkeyindex in PageList[PageId].RightKeyList)
        {
            if(rightkeyindex == index){
                PageId ++;
                ShowPage(RESULT_RIGHT);
                return;
            }
        }
        // A choice found in neither list leaves the question and its countdown running.
        foreach (int wrongkeyindex in PageList[PageId].WrongKeyList)
        {
            if(wrongkeyindex == index){
                PageId ++;
                ShowPage(RESULT_WRONG);
                return;
            }
        }
    }
    
    //初始操作页面
    private void InitPage(){
        // Clearing first keeps a second call from appending a duplicate copy of the test.
        PageList.Clear();
        // The script runs as two intro pages, a picture study phase, nine word groups, a final
        // picture quiz, then the score and end pages.
        PageInfo pageinfo = new PageInfo();
        pageinfo.Tip = "第一次使用Memoryer背单词软件的用户，使用前需要进行记忆特征测试。\n由于每个人的大脑发育状况、背景经验、机械记忆、联想加工、语音和视觉编码能力、\n抗干扰能力、记忆策略、分类整理方式、提取的能力不同，\n由此决定了Memoryer用户所使用的记忆引擎彼此也不尽相同。\n\n利用记忆特征测试，Memoryer为每一个学习者定制了个性化多核记忆引擎IMME。\n（点击屏幕进入下一页）";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "系统会自动引导你进入到记忆测试界面，测试需要花费10分钟左右的时间。\n测试过程可随时按左下角按钮退出测试，中途退出则以前的测试结果清空。\n如果没有完成测试，下次进入软件时将再次提示进行测试，\n直至完成测试，此提示才不会出现。\n\n点击开始键开始测试";
        // Update has no branch for MODE_START, so this page ignores keys and clicks and waits for
        // bStart.
        pageinfo.PageMode = MODE_START;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "请保持专注，设法用你自己的技巧，记住每个人物的英文名字\n在本测试完毕之后将要求您从3个选项之中选择拼写正确的\n准备好后，请点击屏幕开始";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);

        // Study pages for the four names quizzed at the end. pic and VoiceWord name the sprite and
        // the audio, and Sec is the viewing time before the page advances on its own.
        pageinfo = new PageInfo();
        pageinfo.Tip = "Zeus\n宙斯";
        pageinfo.PageMode = MODE_PIC;
        pageinfo.pic = "zeus";
        pageinfo.VoiceWord = "zeus";
        pageinfo.Sec = 15;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "Medusa\n美杜莎";
        pageinfo.PageMode = MODE_PIC;
        pageinfo.pic = "medusa";
        pageinfo.VoiceWord = "medusa";
        pageinfo.Sec = 20;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "Prometheus\n普罗米修斯";
        pageinfo.PageMode = MODE_PIC;
        pageinfo.pic = "prometheus";
        pageinfo.VoiceWord = "prometheus";
        pageinfo.Sec = 30;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "Mnemosyne\n记忆女神(谟涅摩叙涅)";
        pageinfo.PageMode = MODE_PIC;
        pageinfo.pic = "mnemosyne";
        pageinfo.VoiceWord = "mnemosyne";
        pageinfo.Sec = 40;
        PageList.Add(pageinfo);

        // Each word group opens with a 1-second WAIT header and a WORD page that plays the word.
        // Optional WAIT hint pages, a PRESS instruction and five timed arithmetic pages follow.
        // The group ends with a spelling or two-choice test and its 2-second result page.
        pageinfo = new PageInfo();
        pageinfo.Tip = "记忆测试\n\n第一组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "circe（魔法师）";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "circe";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        // Hint pages repeat the word with memory cues; they carry VoiceWord, but ShowPage's WAIT
        // branch plays no audio.
        pageinfo.Tip = "circe（魔法师）\n编码：circle（圆）去掉l（一个人）";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "circe";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "circe（魔法师）\n记忆方法：\n编码：circle（圆）去掉l（一个人）\n联想：魔法师能够将圆里面的人变消失。";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "circe";
        pageinfo.Sec = 8;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n计算正确点击\"正确\"，计算错误则点击\"错误\"\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);

        // Each arithmetic question is generated here, so its numbers are fixed for the whole run.
        // The result page after it keeps an empty VoiceWord, so its outcome goes to the arithmetic
        // counters.
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请在10秒内正确拼写下列单词:\n魔法师";
        // VoiceWord on a spelling page sets the number of blanks and is the text OnClick compares
        // the finished answer against.
        pageinfo.PageMode = MODE_SPELL;
        pageinfo.Sec = 10;
        pageinfo.VoiceWord = "circe";
        PageList.Add(pageinfo);
        // The result page repeats the word so the outcome counts as a word question and shows the
        // correct spelling.
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "circe";
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "第二组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.Tip = "oceanus（水神）";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "oceanus";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "oceanus（水神）\n编码：ocean海洋 + us我们";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "oceanus";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "oceanus（水神）\n记忆方法：\n编码：ocean海洋 + us我们\n联想:  我们崇敬水神。";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "oceanus";
        pageinfo.Sec = 8;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n计算正确点击\"正确\"，计算错误则点击\"错误\"\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请在10秒内正确拼写下列单词:\n水神";
        pageinfo.PageMode = MODE_SPELL;
        pageinfo.Sec = 10;
        pageinfo.VoiceWord = "oceanus";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "oceanus";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "第三组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "surplus(过剩的，剩余的)";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "surplus";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "记忆方法：\nsur超过+plus(加，多余的)\n→过剩的，剩余的";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "surplus";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "surplus(过剩的，剩余的)\n记忆方法：\nsur超过+plus(加，多余的)\n→过剩的，剩余的";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "surplus";
        pageinfo.Sec = 8;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请在10秒内正确拼写下列单词:\n过剩的，剩余的";
        pageinfo.PageMode = MODE_SPELL;
        pageinfo.Sec = 10;
        pageinfo.VoiceWord = "surplus";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "surplus";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "第四组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "impregnable(固若金汤的，无法攻破的)";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "impregnable";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "记忆方法：\nim(不）+pregn(拿住）+able(能...的)\n→不能拿住→无法攻破的";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "impregnable";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "impregnable(固若金汤的，无法攻破的)\n记忆方法：\nim(不）+pregn(拿住）+able(能...的)\n→不能拿住→无法攻破的";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "impregnable";
        pageinfo.Sec = 8;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n计算正确点击\"正确\"，计算错误则点击\"错误\"\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请在10秒内正确拼写下列单词:\n固若金汤的，无法攻破的";
        pageinfo.PageMode = MODE_SPELL;
        pageinfo.Sec = 10;
        pageinfo.VoiceWord = "impregnable";
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "impregnable";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "第五组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "metis(美丽)";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "metis";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "metis(美丽)\n谐音法：美到死，美到极至。";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "metis";
        pageinfo.Sec = 10;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n计算正确点击\"正确\"，计算错误则点击\"错误\"\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请在10秒内正确拼写下列单词:\n美丽";
        pageinfo.PageMode = MODE_SPELL;
        pageinfo.Sec = 10;
        pageinfo.VoiceWord = "metis";
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "metis";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "第六组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "thanatos(死神)";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "thanatos";
        pageinfo.Sec = 3;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "thanatos(死神)\n谐音法：塞娜逃脱了死神。";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.VoiceWord = "thanatos";
        pageinfo.Sec = 10;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n正确请按 <- (左键)，错误请按 -> (右键)。\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请在10秒内正确拼写下列单词:\n死神";
        pageinfo.PageMode = MODE_SPELL;
        pageinfo.Sec = 10;
        pageinfo.VoiceWord = "thanatos";
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "thanatos";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "第七组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "centrifugal\nadj.离心的\ncentripetal\nadj.向心的";
        // Groups seven to nine show a confusable word pair for 17 seconds and test with a
        // two-choice judge page instead of spelling; VoiceWord is the word that will be asked.
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "centripetal";
        pageinfo.Sec = 17;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n计算正确点击\"正确\"，计算错误则点击\"错误\"\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "向心的\n请选择拼写正确的一个:";
        pageinfo.PageMode = MODE_JUDGE;
        pageinfo.Sec = 8;
        // ChoiceNum 2 selects the two-choice layout. RightKeyList holds the position of the
        // correct spelling, which differs between groups (1 here, 2 in the discreet group).
        pageinfo.ChoiceNum = 2;
        pageinfo.Choice1 = "1.   centripetal";
        pageinfo.Choice2 = "2.   centrifugal";
        pageinfo.RightKeyList.Add(1);
        pageinfo.WrongKeyList.Add(2);
        pageinfo.VoiceWord = "centripetal";
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "centripetal";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "第八组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "discreet\nadj.谨慎的，小心的\ndiscrete\nadj.离散的，不连贯的";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "discreet";
        pageinfo.Sec = 17;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n计算正确点击\"正确\"，计算错误则点击\"错误\"\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "谨慎的，小心的\n请选择拼写正确的一个:";
        pageinfo.PageMode = MODE_JUDGE;
        pageinfo.Sec = 8;
        pageinfo.ChoiceNum = 2;
        pageinfo.Choice1 = "1.   discrete";
        pageinfo.Choice2 = "2.   discreet";
        pageinfo.RightKeyList.Add(2);
        pageinfo.WrongKeyList.Add(1);
        pageinfo.VoiceWord = "discreet";
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "discreet";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "第九组单词";
        pageinfo.PageMode = MODE_WAIT;
        pageinfo.Sec = 1;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "stalactite\nn.钟乳石\nstalagmite\nn.石笋";
        pageinfo.PageMode = MODE_WORD;
        pageinfo.VoiceWord = "stalagmite";
        pageinfo.Sec = 17;
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "请判断下面计算是否正确。\n计算正确点击\"正确\"，计算错误则点击\"错误\"\n准备好后，请点击屏幕开始。";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        
        for (int i = 0; i < DISTURB_NUM; i++) {
            PageList.Add(RandomQuestion());
            pageinfo = new PageInfo();
            pageinfo.PageMode = MODE_RESULT;
            pageinfo.Sec = DISTURB_SEC;
            PageList.Add(pageinfo);
        }
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "石笋\n请选择拼写正确的一个:";
        pageinfo.PageMode = MODE_JUDGE;
        pageinfo.Sec = 8;
        pageinfo.ChoiceNum = 2;
        pageinfo.Choice1 = "1.   stalagmite";
        pageinfo.Choice2 = "2.   stalactite";
        pageinfo.RightKeyList.Add(1);
        pageinfo.WrongKeyList.Add(2);
        pageinfo.VoiceWord = "stalagmite";
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "stalagmite";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Tip = "你还记得这些人物的英文名字吗？\n请选择正确答案\n点击屏幕开始";
        pageinfo.PageMode = MODE_PRESS;
        PageList.Add(pageinfo);
        // Setting pic makes ShowPage use the picture layout with three choices and no Tip text, so
        // Tip is left unset on these quiz pages.
        pageinfo = new PageInfo();
        pageinfo.Sec = 8;
        pageinfo.ChoiceNum = 3;
        pageinfo.Choice1 = "1.   Zues";
        pageinfo.Choice2 = "2.   Zeus";
        pageinfo.Choice3 = "3.   Zous";
        pageinfo.RightKeyList.Add(2);
        pageinfo.WrongKeyList.Add(1);
        pageinfo.WrongKeyList.Add(3);
        pageinfo.VoiceWord = "zeus";
        pageinfo.pic = "zeus";
        pageinfo.PageMode = MODE_JUDGE;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "zeus";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Sec = 8;
        pageinfo.ChoiceNum = 3;
        pageinfo.Choice1 = "1.   Medosa";
        pageinfo.Choice2 = "2.   Medusa";
        pageinfo.Choice3 = "3.   Medoza";
        pageinfo.RightKeyList.Add(2);
        pageinfo.WrongKeyList.Add(1);
        pageinfo.WrongKeyList.Add(3);
        pageinfo.VoiceWord = "medusa";
        pageinfo.pic = "medusa";
        pageinfo.PageMode = MODE_JUDGE;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "medusa";
        PageList.Add(pageinfo);
        
        pageinfo = new PageInfo();
        pageinfo.Sec = 8;
        pageinfo.ChoiceNum = 3;
        pageinfo.Choice1 = "1.   Promethues";
        pageinfo.Choice2 = "2.   Promethuse";
        pageinfo.Choice3 = "3.   Prometheus";
        pageinfo.RightKeyList.Add(3);
        pageinfo.WrongKeyList.Add(1);
        pageinfo.WrongKeyList.Add(2);
        pageinfo.VoiceWord = "prometheus";
        pageinfo.pic = "prometheus";
        pageinfo.PageMode = MODE_JUDGE;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "prometheus";
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.Sec = 8;
        pageinfo.ChoiceNum = 3;
        pageinfo.Choice1 = "1.   Mnemosyne";
        pageinfo.Choice2 = "2.   Memonysne";
        pageinfo.Choice3 = "3.   Memonsyne";
        pageinfo.RightKeyList.Add(1);
        pageinfo.WrongKeyList.Add(2);
        pageinfo.WrongKeyList.Add(3);
        pageinfo.VoiceWord = "mnemosyne";
        pageinfo.pic = "mnemosyne";
        pageinfo.PageMode = MODE_JUDGE;
        PageList.Add(pageinfo);
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_RESULT;
        pageinfo.Sec = 2;
        pageinfo.VoiceWord = "mnemosyne";
        PageList.Add(pageinfo);

        // The score page waits for any key or click. The end page then saves the engine choice and
        // waits for another key to leave the scene.
        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_SCORE;
        PageList.Add(pageinfo);

        pageinfo = new PageInfo();
        pageinfo.PageMode = MODE_END;
        PageList.Add(pageinfo);
    }

    //隐藏所有
    private void HideAll(){
        //倒计时
        tSec.gameObject.SetActive (false);

        //图片
        iPic.gameObject.SetActive(false);

        //说明文字
        tIntro.gameObject.SetActive (false);
        // Result pages turn tIntro red for wrong or timeout; resetting the color here keeps the
        // next page from inheriting the red text.
        tIntro.color = Color.green;

        //图片
        iPic.gameObject.SetActive (false);
        
        //提示
        tTip.gameObject.SetActive(false);

        //问题
        tQuestion.gameObject.SetActive (false);

        //回答
        tAnswer.gameObject.SetActive (false);

        //退出面板
        pQuit.SetActive (false);

        //拼写键盘
        pBoard.SetActive (false);

        //开始按钮
        bStart.gameObject.SetActive (false);

        //选项1
        tChoice1.gameObject.SetActive (false);

        //选项2
        tChoice2.gameObject.SetActive (false);

        //选项3
        tChoice3.gameObject.SetActive (false);

        //选项4
        tChoice4.gameObject.SetActive (false);
    }

    //生成随机计算题
    private PageInfo RandomQuestion(){
        PageInfo info = new PageInfo();
        // Random.Range with ints excludes the upper bound, so x and y are 1 to 9, type and judge
        // are 1 or 2, and the first decoy answer is -5 to 14.
        int x = Random.Range(1,10);
        int y = Random.Range(1,10);
        int type = Random.Range(1,3);
        int rand_answer = Random.Range(-5,15);
        int judge = Random.Range(1,3);
        if(type == 1){
            int right_answer = x + y;
            // Redraws the decoy from 1 to 14 until it differs from the true sum, so a judge 1 page
            // shows a wrong equation; e.g. x=3, y=5 with decoy 8 is redrawn.
            while (x + y == rand_answer) {
                rand_answer = Random.Range(1,15);
            }
            // judge 1 shows the decoy, so the right choice is 4 (错误); judge 2 shows the true
            // result, so the right choice is 2 (正确). These are the slots ShowPage labels for
            // ChoiceNum MODE_START.
            if(judge == 1){
                info.Tip = x.ToString() + " + " + y.ToString() + " = " + rand_answer.ToString();
                info.RightKeyList.Add(4);
                info.WrongKeyList.Add(2);
            }
            else{
                info.Tip = x.ToString() + " + " + y.ToString() + " = " + right_answer.ToString();
                info.RightKeyList.Add(2);
                info.WrongKeyList.Add(4);
            }
        }
        else if(type == 2){
            // A difference can be negative, e.g. 2 - 7 = -5; the decoy redraw only has to differ
            // from it, and redrawn decoys are always 1 to 14.
            int right_answer = x - y;
            while (x - y == rand_answer) {
                rand_answer = Random.Range(1,15);
            }
            if(judge == 1){
                info.Tip = x.ToString() + " - " + y.ToString() + " = " + rand_answer.ToString();
                info.RightKeyList.Add(4);
                info.WrongKeyList.Add(2);
            }
            else{
                info.Tip = x.ToString() + " - " + y.ToString() + " = " + right_answer.ToString();
                info.RightKeyList.Add(2);
                info.WrongKeyList.Add(4);
            }
        }
        // Two seconds to answer. ChoiceNum takes MODE_START's value as the right/wrong layout
        // marker, and VoiceWord stays empty, so no audio plays and the result counts as
        // arithmetic.
        info.Sec = 2;
        info.ChoiceNum = MODE_START;
        info.PageMode = MODE_JUDGE;
        return info;
    }
	
    //秒读秒
    IEnumerator SecCount()
    {
        Global.Log("SecCount" + RemainSec);
        // Shows the number before decrementing, so Sec 3 displays 3, 2 and 1 for a second each and
        // advances after about three seconds. A RemainSec of 0 skips the loop and advances at
        // once.
        while(RemainSec != 0){
            tSec.text = RemainSec.ToString();
            RemainSec--;
            yield return new WaitForSeconds(1);
        }
        // Running out on any timed page advances with RESULT_OUTTIME. ShowPage uses that code only
        // when the next page is a result page, so after study, hint or result pages it has no
        // effect.
        PageId ++;
        ShowPage (RESULT_OUTTIME);
        yield break;
    }

    //退出是点击
    private void OnQuitYesClick(){
        // Leaves the scene without calling SaveUserMemTestData, so this class stores no engine for
        // an abandoned test.
        Application.LoadLevel ("main");
    }

    //退出否点击
    private void OnQuitNoClick(){
        pQuit.SetActive (false);
        IsPause = 0;
        // Guards the PageList index below; with no page left to resume, the scene is left instead.
        if(PageId >= PageList.Count){
            Application.LoadLevel ("main");
            return;
        }

        // Only timed modes restart the countdown, continuing from the RemainSec left when ShowQuit
        // stopped it. Press, start, score and end pages wait for input and have no timer to
        // restore.
        if(PageList[PageId].PageMode == MODE_WAIT || PageList[PageId].PageMode == MODE_RESULT || PageList[PageId].PageMode == MODE_PIC||
            PageList[PageId].PageMode == MODE_WORD || PageList[PageId].PageMode == MODE_JUDGE || PageList[PageId].PageMode == MODE_SPELL){
            StartCoroutine("SecCount");
        }
    }

    //退出点击
    private void OnQuitClick(){
        ShowQuit ();
    }

    //update
    void Update () {
        // While the quit panel is open, no key or click advances press, score or end pages.
        if(IsPause == 1){
            return;
        }
        
        //如果是文字描述等页面
        if(PageList[PageId].PageMode == MODE_WAIT || PageList[PageId].PageMode == MODE_RESULT || PageList[PageId].PageMode == MODE_PIC
            || PageList[PageId].PageMode == MODE_WORD){

        }
        else if(PageList[PageId].PageMode == MODE_PRESS || PageList[PageId].PageMode == MODE_SCORE){
            // Input.anyKeyDown is also true for mouse buttons, which is how the "click the screen"
            // pages advance.
            if(Input.anyKeyDown){
                PageId ++;
                ShowPage ();
            }
        }

        //如果是判断模式
        else if(PageList[PageId].PageMode == MODE_JUDGE){

        }

        //如果是拼写模式界面
        else if(PageList[PageId].PageMode == MODE_SPELL){

        }

        //如果是结束
        else if(PageList[PageId].PageMode == MODE_END){
            // The engine was already saved when ShowPage showed this page, so the next key or
            // click only leaves the scene.
            if(Input.anyKeyDown){
                Application.LoadLevel ("main");
            }
        }
    }

    //开始按钮点击处理
    private void OnStartClick(){
        PageId ++;
        ShowPage ();
    }

    //显示退出面板
    private void ShowQuit(){
        Global.Log ("ShowQuit");
        // Stopping by name works because every StartCoroutine call uses the string form. RemainSec
        // keeps its value so OnQuitNoClick can resume the count.
        StopCoroutine ("SecCount");
        IsPause = 1;
        pQuit.SetActive (true);
    }

    //显示页面
    private void ShowPage(int result = 0){
        Global.Log ("ShowPage" + result);

        // Guards the PageList index; past the last page nothing is drawn.
        if(PageId >= PageList.Count){
            Global.Log ("ShowPage: " + PageId +  "/" + PageList.Count);
            return;
        }

        // An answer can arrive while the previous page's timer is still running; stopping it first
        // keeps only one SecCount alive, so a stale countdown cannot advance the new page.
        StopCoroutine ("SecCount");
        HideAll ();

        //如果是文字描述
        if(PageList[PageId].PageMode == MODE_WAIT){
            tIntro.gameObject.SetActive(true);
            tSec.gameObject.SetActive(true);
            tIntro.text = PageList[PageId].Tip;
            // Every timed branch sets RemainSec before starting SecCount, which reads it each
            // second.
            RemainSec = PageList[PageId].Sec;
            StartCoroutine("SecCount");
            return;
        }

        //如果是按键继续
        if(PageList[PageId].PageMode == MODE_PRESS){
            tIntro.gameObject.SetActive(true);
            tIntro.text = PageList[PageId].Tip;
            return;
        }

        //如果是开始按钮
        if(PageList[PageId].PageMode == MODE_START){
            tIntro.gameObject.SetActive(true);
            tIntro.text = PageList[PageId].Tip;
            bStart.gameObject.SetActive(true);
            return;
        }

        //如果是判断模式
        if(PageList[PageId].PageMode == MODE_JUDGE){
            // Judge pages without a picture show Tip and pick their choices from ChoiceNum. Pages
            // with a picture show the sprite and three choices instead and do not display Tip.
            if(PageList[PageId].pic == ""){
                tIntro.gameObject.SetActive(true);
                tIntro.text = PageList[PageId].Tip;
                // Here MODE_START serves as the marker RandomQuestion sets, not as a page mode.
                // Choice 2 reads 正确 and choice 4 reads 错误, matching the key numbers RandomQuestion
                // stored.
                if(PageList[PageId].ChoiceNum == MODE_START){
                    tChoice2.gameObject.SetActive(true);
                    tChoice4.gameObject.SetActive(true);
                    tChoice2.text = "正确";
                    tChoice4.text = "错误";
                }
                else if (PageList[PageId].ChoiceNum == 2) {
                    tChoice1.gameObject.SetActive(true);
                    tChoice2.gameObject.SetActive(true);
                    tChoice1.text = PageList[PageId].Choice1;
                    tChoice2.text = PageList[PageId].Choice2;
                }
            }
            else{
                iPic.gameObject.SetActive(true);
                iPic.overrideSprite = Resources.Load<Sprite>("exam/" + PageList[PageId].pic);
                tChoice1.gameObject.SetActive(true);
                tChoice2.gameObject.SetActive(true);
                tChoice3.gameObject.SetActive(true);
                tChoice1.text = PageList[PageId].Choice1;
                tChoice2.text = PageList[PageId].Choice2;
                tChoice3.text = PageList[PageId].Choice3;
                
            }

            //发音
            if(PageList[PageId].VoiceWord != ""){
                Sound.LoadLocalAudio(WordAudio, PageList[PageId].VoiceWord);
                Sound.Play (WordAudio);
            }

            tSec.gameObject.SetActive(true);
            RemainSec = PageList[PageId].Sec;
            StartCoroutine("SecCount");
            return;
        }

        //如果是拼写模式
        if(PageList[PageId].PageMode == MODE_SPELL){
            // The word is played aloud. The blanks in tAnswer come from the same VoiceWord, e.g.
            // "circe" gives five underscores, and OnClick fills them from the keyboard shown
            // below.
            Sound.LoadLocalAudio(WordAudio, PageList[PageId].VoiceWord);
            Sound.Play (WordAudio);
            tQuestion.gameObject.SetActive(true);
            tAnswer.gameObject.SetActive(true);
            tAnswer.text = InitSpell(PageList[PageId].VoiceWord);
            tSec.gameObject.SetActive(true);
            tQuestion.text = PageList[PageId].Tip;
            RemainSec = PageList[PageId].Sec;
            pBoard.SetActive(true);
            StartCoroutine("SecCount");
            return;
        }

        //如果是结束页面
        if(PageList[PageId].PageMode == MODE_END){
            // Saving must come first, because the message below indexes Global.ENGINE_LIST with
            // the engine number SaveUserMemTestData has just set.
            SaveUserMemTestData();

            //文字描述
            tIntro.gameObject.SetActive(true);
            tIntro.text = "正在根据测试结果为您配备个性化多核记忆引擎IMME...\nIMME配备完毕，您将要使用的是 " + Global.ENGINE_LIST[Global.User.MemoryEngine] + " 号记忆引擎\n由于本软件所使用的记忆引擎与学习者的个性化记忆特征相关联，\n所以，一个软件授权只能供一位学习者使用。\n进行完一次记忆测试之后的6个月内，您无需（也无法）进行新的记忆测试。\n点击屏幕退出";
            return;
        }

        //如果是结果页面
        if(PageList[PageId].PageMode == MODE_RESULT){
            // The result code comes from the question before this page: OnChoiceClick and OnClick
            // pass right or wrong, and SecCount passes timeout. A wrong answer raises both the
            // total and the error count of the matching kind.
            if(result == RESULT_WRONG){
                tIntro.color = Color.red;
                if(PageList[PageId].VoiceWord == ""){
                    tIntro.text = "错误";
                    NumTotalTimes ++;
                    NumErrorTimes ++;
                }
                else{
                    tIntro.text = "错误\n正确答案是:\n" +  PageList[PageId].VoiceWord;
                    WordTotalTimes ++;
                    WordErrorTimes ++;
                }
            }

            else if(result == RESULT_RIGHT){
                // A right answer raises only the total, so it adds to the correct rate.
                tIntro.color = Color.green;
                if(PageList[PageId].VoiceWord == ""){
                    tIntro.text = "正确";
                    NumTotalTimes ++;
                }
                else{
                    tIntro.text = "正确\n正确答案是:\n" +  PageList[PageId].VoiceWord;
                    WordTotalTimes ++;}
            }

            else if(result == RESULT_OUTTIME){
                // A timeout counts as an error exactly like a wrong answer.
                tIntro.color = Color.red;
                if(PageList[PageId].VoiceWord == ""){
                    tIntro.text = "超时";
                    NumTotalTimes ++;
                    NumErrorTimes ++;
                }
                else{
                    tIntro.text = "超时\n正确答案是:\n" + PageList[PageId].VoiceWord;
                    WordTotalTimes ++;
                    WordErrorTimes ++;
                }
            }
            tIntro.gameObject.SetActive(true);
            // The result page then runs out on its own and passes RESULT_OUTTIME to the next page,
            // which is never a result page in the built sequence and so ignores it.
            RemainSec = PageList[PageId].Sec;
            StartCoroutine("SecCount");
            return;
        }

        //显示图像
        if(PageList[PageId].PageMode == MODE_PIC){
            // Study picture with its name in tTip; the pronunciation plays at once, and the page
            // advances when Sec runs out.
            iPic.overrideSprite = Resources.Load<Sprite>("exam/" + PageList[PageId].pic);
            iPic.gameObject.SetActive(true);
            tTip.gameObject.SetActive(true);
            tSec.gameObject.SetActive(true);
            tTip.text = PageList[PageId].Tip;
            RemainSec = PageList[PageId].Sec;
            //发音
            Sound.LoadLocalAudio(WordAudio, PageList[PageId].VoiceWord);
            Sound.Play (WordAudio);
            StartCoroutine("SecCount");
            return;
        }
                
        //如果是显示单词
        if(PageList[PageId].PageMode == MODE_WORD){
            // Shows the word or word pair with its meaning and plays VoiceWord; for the pair pages
            // that is the word asked later.
            tIntro.gameObject.SetActive(true);
            tSec.gameObject.SetActive(true);
            tIntro.text = PageList[PageId].Tip;
            RemainSec = PageList[PageId].Sec;
            //发音
            Sound.LoadLocalAudio(WordAudio, PageList[PageId].VoiceWord);
            Sound.Play (WordAudio);
            StartCoroutine("SecCount");
            return;
        }         

        //如果是显示成绩
        if(PageList[PageId].PageMode == MODE_SCORE){
            // Each rate is correct over total and stays 0 when nothing of that kind was counted;
            // e.g. 45 arithmetic answers with 4 errors give 41/45 ≈ 0.911, which the P1 format
            // shows as a percentage with one decimal, about 91.1%.
            float num_correct_rate = 0;
            float word_correct_rate = 0;
            if(NumTotalTimes != 0){
                num_correct_rate = (float)(NumTotalTimes - NumErrorTimes) / NumTotalTimes;
            }
            if(WordTotalTimes != 0){
                word_correct_rate = (float)(WordTotalTimes - WordErrorTimes) / WordTotalTimes;
            }
            tIntro.gameObject.SetActive(true);
            tIntro.text = "测试结束，您的成绩为：\n干扰物正确率为 " + num_correct_rate.ToString("P1") + "\n单词正确率为 " + word_correct_rate.ToString("P1") + "\n点击屏幕继续";
        }
    }
    
    //保存用户记忆特征测试数据
    private void SaveUserMemTestData(){
        //获取当前记忆力测试日期
        Global.User.MemoryTestTime = AppData.MemoryerNow;

        // Only the word rate, correctrate, decides the band below.
        double correctrate = 0;
        double num_correct_rate = 0;
        if(WordTotalTimes != 0){
            correctrate = (double)(WordTotalTimes - WordErrorTimes) / WordTotalTimes;
        }
        if(NumTotalTimes != 0){
            num_correct_rate = (double)(NumTotalTimes - NumErrorTimes) / NumTotalTimes;
        }

        // Each band draws a random engine number, and Random.Range excludes its upper bound: a
        // rate of at least 0.8 gives 1 to 5, at least 0.4 gives 6 to 10, at least 0.2 gives 11 to
        // 15, and below that 16 to 20. E.g. 13 word answers with 3 errors give 10/13 ≈ 0.77, in
        // the 6 to 10 band.
        if(correctrate >= 0.8)
        {
            Global.User.MemoryEngine = Random.Range(1, 6);
        }
        else if (correctrate >= 0.4)
        {
            Global.User.MemoryEngine = Random.Range(6, 11);
        }
        else if (correctrate >= 0.2)
        {
            Global.User.MemoryEngine = Random.Range(11, 16);
        }
        else
        {
            Global.User.MemoryEngine = Random.Range(16, 21);
        }
    }

    //初始化拼写题目
    private string InitSpell(string word){
        // One underscore per character of the word, e.g. "oceanus" gives seven; OnClick treats
        // each '_' as an empty slot.
        string answer = "";
        for (int i = 0;i < word.Length;i ++) {
            answer += "_";
        }
        return answer;
    }
    

    /// <summary>
    /// Each keyboard handler passes its lowercase letter; backspace passes "bs", which OnClick
    /// checks before treating input as a letter.
    /// </summary>
    private void OnAClick(){
        OnClick ("a");
    }

    private void OnBClick(){
        OnClick ("b");
    }

    private void OnCClick(){
        OnClick ("c");
    }

    private void OnDClick(){
        OnClick ("d");
    }

    private void OnEClick(){
        OnClick ("e");
    }

    private void OnFClick(){
        OnClick ("f");
    }

    private void OnGClick(){
        OnClick ("g");
    }

    private void OnHClick(){
        OnClick ("h");
    }

    private void OnIClick(){
        OnClick ("i");
    }

    private void OnJClick(){
        OnClick ("j");
    }

    private void OnKClick(){
        OnClick ("k");
    }

    private void OnLClick(){
        OnClick ("l");
    }

    private void OnMClick(){
        OnClick ("m");
    }

    private void OnNClick(){
        OnClick ("n");
    }

    private void OnOClick(){
        OnClick ("o");
    }

    private void OnPClick(){
        OnClick ("p");
    }

    private void OnQClick(){
        OnClick ("q");
    }

    private void OnRClick(){
        OnClick ("r");
    }

    private void OnSClick(){
        OnClick ("s");
    }

    private void OnTClick(){
        OnClick ("t");
    }

    private void OnUClick(){
        OnClick ("u");
    }

    private void OnVClick(){
        OnClick ("v");
    }

    private void OnWClick(){
        OnClick ("w");
    }

    private void OnXClick(){
        OnClick ("x");
    }

    private void OnYClick(){
        OnClick ("y");
    }

    private void OnZClick(){
        OnClick ("z");
    }

    private void OnBackspaceClick(){
        OnClick ("bs");
    }

    private void OnClick(string bName){
        // Backspace clears the rightmost filled slot, e.g. "cir__" becomes "ci___"; if every slot
        // is already '_', nothing changes.
        if(bName == "bs"){
            for (int i = tAnswer.text.Length - 1; i > -1; i --) {
                if(tAnswer.text[i].ToString() != "_"){
                    tAnswer.text = tAnswer.text.Substring(0,i) + "_" + tAnswer.text.Substring(i+1,tAnswer.text.Length - i - 1);
                    break;
                }
            }
        } else {
            // Uppercase A to Z (65 to 90) is shifted by 32 to lowercase; anything outside a to z
            // after that is ignored.
            int keycode = bName[0];
            if(64 < keycode && keycode < 91){
                keycode += 32;
            }
            if(96 < keycode && keycode < 123){
                // empty_count counts every '_' in the text. The blank that takes the letter is
                // counted before it is replaced, and only the first blank gets the letter.
                int empty_count = 0;
                for (int i = 0; i < tAnswer.text.Length; i ++) {
                    if(tAnswer.text[i] == '_'){
                        empty_count ++;
                        if(empty_count == 1){
                            tAnswer.text = tAnswer.text.Substring(0,i) + ((char)keycode).ToString() + tAnswer.text.Substring(i+1, tAnswer.text.Length - i - 1);
                        }
                    }
                }
                // A count of exactly 1 means the letter filled the last blank, so the word is
                // complete and judged: "circ_" plus e gives "circe" and RESULT_RIGHT, plus x gives
                // RESULT_WRONG. With no blank left, a letter key does nothing.
                if(empty_count == 1){
                    // The answer is compared with the spelling page's VoiceWord. PageId is
                    // advanced first, so the result code lands on the result page that follows.
                    if(tAnswer.text.ToLower() == PageList[PageId].VoiceWord){
                        PageId ++;
                        ShowPage(RESULT_RIGHT);
                    } else {
                        PageId ++;
                        ShowPage(RESULT_WRONG);
                    }
                }
            }
        }
    }
}
