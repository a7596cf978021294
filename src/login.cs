/*
 * Runs the login scene, from startup data loading through account selection to the handoff into
 * the next scene. On startup it restores saved accounts from PlayerPrefs and asks the web server
 * for its version status, server addresses and expected data-file hashes. It then downloads, or
 * reads from cache, the compressed phonetic, sentence and word files into AppData, and only after
 * that shows the login controls. Logging in runs ConnectCheck, then optionally the activation
 * panel, then ConnectLogin; ConnectLogin fills Global.User, loads book and lesson data, rebuilds
 * the boxed lessons, saves the account and loads the next scene. Registration, password reset and
 * activation each post an "act" field to a server script and turn every returned error code into a
 * modal message, while ShowMsg and ShowButton switch the screen between an animated status line
 * and the login controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zlib;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class login : MonoBehaviour
{
	/// <summary>
	/// Light image whose alpha pulses between 0 and 1; FixedUpdate computes lightAlpha and Update
	/// writes it into the colour each frame.
	/// </summary>
	public Image iLight;
    public Button bLogin;
	public Button bQuit;
    public Button bLeft;
    public Button bRight;

    public Button bTest;

    public Button bForget;
    public Button bForgetOk;
    public Button bForgetBack;
    public Button bForgetReg;

    public Button bReg;
    public Button bRegOk;
    public Button bRegBack;
    public Button bRegVcode;

    public Button bTerm;
    public Button bTermOk;

    /// <summary>
    /// Activation code typed into the activation panel; UserActive reads it trimmed.
    /// </summary>
    public InputField iCode;
    public Text tPhone;
    public Button bActiveOk;
    public Button bActiveNext;
    public Button bActiveSend;

    /// <summary>
    /// Activation panel, opened instead of logging in when the account's active time is still the
    /// default DateTime value.
    /// </summary>
    public GameObject pActive;

    /// <summary>
    /// Shown together with Reporter only when Global.DebugMode is 1; both are hidden for any other
    /// value.
    /// </summary>
    public Text tTip;
    public Text tVer;

    public InputField iUserName;
    public InputField iPassword;

    public InputField iForgetName;
    public InputField iForgetReg;
    public InputField iForgetPwd;
    public InputField iForgetPwd2;

    public InputField iRegName;
    public InputField iRegPhone;
    public InputField iRegVcode;
    public InputField iRegPwd;
    public InputField iRegPwd2;

    public Text tUserName;
    /// <summary>
    /// Status line used while the login controls are hidden; ShowMsg sets its base text and
    /// FixedUpdate appends dots or a download percentage.
    /// </summary>
    public Text tMsg;
    public AudioSource aWelcome;

    private ModalPanel modalPanel;
    private ModalWaitting modalWaitting;
    /// <summary>
    /// 1 while the light brightens and 0 while it dims; FixedUpdate flips it when lightAlpha
    /// reaches either bound.
    /// </summary>
    private int alphaRising = 1;

    /// <summary>
    /// Saved accounts read in Awake and sorted with the most recent login first; a currentUserId
    /// equal to Count selects the extra "type a new name" slot after the last entry.
    /// </summary>
    private List<TinyUserInfo> TinyUserList = new List<TinyUserInfo>();

    public GameObject pForget;
    public GameObject pReg;
	public GameObject pTerm;
	public GameObject Reporter;

	public Toggle toTerm;

    private float lightAlpha;
    /// <summary>
    /// Alpha step per fixed update, so a full rise from 0 to 1 (or fall back) takes about 100 fixed
    /// steps.
    /// </summary>
    private const float LIGHT_SPEED = 0.01f;

    /// <summary>
    /// Position in TinyUserList, ranging from 0 to Count inclusive; the value Count means the name
    /// is typed into iUserName instead of taken from a saved account.
    /// </summary>
    private int currentUserId;

    /// <summary>
    /// Base text of the status line; FixedUpdate rebuilds tMsg from it plus dots or progress, so
    /// setting tMsg directly would be overwritten.
    /// </summary>
    string tmpMsg = "";

    bool loadComplte;

    /// <summary>
    /// Set to 1 only when w_ipa.dat is missing; it then forces every later data file, including
    /// book and lesson in ConnectLogin, to be downloaded regardless of its own hash check.
    /// </summary>
    int NeedDown;
    int NeedDownIpa;
    /// <summary>
    /// Per-file flags set to 1 when the cached file is missing or its MD5 differs from the hash
    /// sent by the version check.
    /// </summary>
    int NeedDownBook;
    int NeedDownLesson;
    int NeedDownWord;
    int NeedDownSen;

    /// <summary>
    /// Milliseconds counted as 20 per FixedUpdate; reset to 0 each time it reaches 600, so a dot is
    /// added every 30 fixed steps.
    /// </summary>
    int tmpMilliSec;
    /// <summary>
    /// Number of dots currently appended to the status line; cycles 1 to 5 and wraps to 0 after 5
    /// has been shown.
    /// </summary>
    int tmpPointNum;

    /// <summary>
    /// True while a data file download is running; FixedUpdate then shows downloadOperation's
    /// progress.
    /// </summary>
    bool Downloading;

    /// <summary>
    /// Download currently in progress, read each fixed step for its progress value.
    /// </summary>
    WWW downloadOperation;

    /// <summary>
    /// Expected hashes from the version response, compared with BuildFileMd5's lowercase hex output
    /// of the cached files.
    /// </summary>
    string Md5Sen;
    string Md5Book;
    string Md5Lesson;
    string Md5Word;
    string Md5Ipa;

    /// <summary>
    /// Runs before Start: sets debug visibility and the version label, then loads saved accounts
    /// from PlayerPrefs keys user0_name, user1_name and so on, stopping at the first missing index,
    /// so saved indices must stay contiguous from 0.
    /// </summary>
    void Awake()
    {

        if (Global.DebugMode == 1)
        {
        	tTip.gameObject.SetActive(true);
    		Reporter.SetActive(true);
        }
        else
        {
        	tTip.gameObject.SetActive(false);
    		Reporter.SetActive(false);
        }
        // Joins the three version parts with dots, for example 2, 1 and 5 give "Version 2.1.5".
        tVer.text = "Version " + Global.MajorVer.ToString() + "." + Global.MinorVer.ToString() + "." + Global.RevisionVer.ToString();

        modalPanel = ModalPanel.Instance();
        modalWaitting = ModalWaitting.Instance();

        int i = 0;
        while (true)
        {
            // A missing name key ends the scan; an account stored after a gap in the numbering is
            // never read.
            if (!PlayerPrefs.HasKey("user" + i.ToString() + "_name"))
                break;

            TinyUserInfo xTinyUserInfo = new TinyUserInfo();
            // Keeps the PlayerPrefs index separately because sorting changes the list position,
            // and SaveUser writes back through this index.
            xTinyUserInfo.UserLoginId = i;
            xTinyUserInfo.UserName = PlayerPrefs.GetString("user" + i.ToString() + "_name");
            xTinyUserInfo.PassWord = PlayerPrefs.GetString("user" + i.ToString() + "_password");
            // Parses the text SaveUser wrote with DateTime.Now.ToString(), so both sides rely on
            // the same current-culture date format.
            xTinyUserInfo.LoginTime = Convert.ToDateTime(PlayerPrefs.GetString("user" + i.ToString() + "_logintime"));
            TinyUserList.Add(xTinyUserInfo);

            i++;

        }

        // sort user list
        SortUserList();

        // Starts on index 0, which after sorting is the most recently used account.
        currentUserId = 0;

        if (TinyUserList.Count != 0)
        {
            // Preselects that account's name so a login without pressing the arrows uses it.
            Global.User.UserName = TinyUserList[currentUserId].UserName;
        }

    }

    /// <summary>
    /// Animates the status line and the pulsing light once per fixed step, treating each step as 20
    /// ms.
    /// </summary>
    void FixedUpdate()
    {
        tmpMilliSec += 20;

        // While downloading, the text is rewritten every step as base message plus percentage; for
        // example a progress of 0.4567 shows "45.67" with a percent sign, using the current
        // culture's number format.
        if (Downloading)
        {
            string downProgress = string.Format("{0:F}%", downloadOperation.progress * 100);
            tMsg.text = tmpMsg + " - " + downProgress;

        }


        // Every 600 counted milliseconds one more dot is shown; this briefly replaces the progress
        // text until the next step rewrites it.
        if (tmpMilliSec >= 600)
        {
            tmpPointNum++;

            string tmpPoint = "";

            for (int i = 0; i < tmpPointNum; i++)
                tmpPoint += ".";

            tMsg.text = tmpMsg + tmpPoint;
            tmpMilliSec = 0;

        }

        // After five dots have been shown the count wraps, so the next tick shows one dot again.
        if (tmpPointNum == 5)
        {
            tmpPointNum = 0;
        }

        // Moves alpha up or down by LIGHT_SPEED and clamps it at the bound where the direction
        // flips, giving a triangle wave between 0 and 1.
        if (alphaRising == 1)
        {
            lightAlpha += LIGHT_SPEED;

            if (lightAlpha >= 1)
            {
                alphaRising = 0;
                lightAlpha = 1;
                return;
            }
        }
        else if (alphaRising == 0)
        {
            lightAlpha -= LIGHT_SPEED;

            if (lightAlpha <= 0)
            {
                alphaRising = 1;
                lightAlpha = 0;
            }
        }

    }

    /// <summary>
    /// Sets the welcome status text, wires every button to its handler, and starts the version
    /// check; ShowMsg keeps the login controls hidden until CheckVersion finishes loading data.
    /// </summary>
    void Start()
    {
		
        tmpMilliSec = 0;
        tmpPointNum = 0;
        tmpMsg = "欢迎";

        bLogin.onClick.AddListener(OnLoginClick);
        bQuit.onClick.AddListener(OnQuitClick);
        bLeft.onClick.AddListener(OnLeftClick);
        bRight.onClick.AddListener(OnRightClick);
        bForget.onClick.AddListener(OnForgetClick);
        bReg.onClick.AddListener(OnRegClick);
        bRegOk.onClick.AddListener(OnRegOkClick);
        bRegVcode.onClick.AddListener(OnRegVcodeClick);
        bRegBack.onClick.AddListener(OnRegBackClick);

        bTest.onClick.AddListener(OnTestClick);

        bForgetBack.onClick.AddListener(OnForgetBackClick);
        bForgetReg.onClick.AddListener(OnForgetRegClick);
        bForgetOk.onClick.AddListener(OnForgetOkClick);
        bTerm.onClick.AddListener(OnTermClick);
        bTermOk.onClick.AddListener(OnTermOkClick);

        bActiveOk.onClick.AddListener(OnActiveOkClick);
        bActiveNext.onClick.AddListener(OnActiveNextClick);
        bActiveSend.onClick.AddListener(OnActiveSendClick);
		
		// Registration can only be confirmed while the terms toggle is on; the handler reads
		// toTerm.isOn rather than the passed value, which is the same state.
		toTerm.onValueChanged.AddListener(delegate(bool value) {
			if(toTerm.isOn)
			{

				bRegOk.interactable=true;
			}
			else
			{
				bRegOk.interactable=false;
			}
		});

        // download check version
        ShowMsg("正在连接网络");
        // CheckVersion runs as a coroutine, so Start returns at once while network and file work
        // continue across frames.
        StartCoroutine(CheckVersion());
    }

    /// <summary>
    /// Bubble sort by LoginTime in descending order, so index 0 is the latest login; for example
    /// logins on day 1, day 3 and day 2 end up ordered day 3, day 2, day 1. Equal times are never
    /// swapped, so their load order is kept.
    /// </summary>
    void SortUserList()
    {
        if (TinyUserList.Count == 0)
        {
            return;
        }

        for (int i = 1; i < TinyUserList.Count; i++)
        {
            for (int j = TinyUserList.Count - 1; j >= i; j--)
            {
                if (TinyUserList[j].LoginTime.CompareTo(TinyUserList[j - 1].LoginTime) > 0)
                {
                    TinyUserInfo xTmpInfo = TinyUserList[j];
                    TinyUserList[j] = TinyUserList[j - 1];
                    TinyUserList[j - 1] = xTmpInfo;
                }
            }
        }

    }

    /// <summary>
    /// Posts the client version to version.php and acts on the reply: error codes -1, -2, -3 and 2
    /// stop with a message, 1 shows the server's info but continues, 0 continues, and anything else
    /// stops. It then stores server addresses and file hashes, sets the assistants' welcome
    /// scripts, applies the update flag, and loads the cached or downloaded ipa, sentence and word
    /// files into AppData before showing the login controls.
    /// </summary>
    IEnumerator CheckVersion()
    {
        string url = Global.WebServer + "version.php";

        JSONStr pars = new JSONStr();

        pars.Add("act", "check");
        pars.Add("platform", Global.Platform);
        pars.Add("major", Global.MajorVer.ToString());
        pars.Add("minor", Global.MinorVer.ToString());
        pars.Add("revision", Global.RevisionVer.ToString());
        pars.Add("soft", Global.SoftName);

	
        Global.Log("CheckVersion:" + url + "?" + pars.ToUrlPar());
        // AppData.POST returns the request object, which is checked for an error before it is
        // awaited and then awaited below.
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1010A)，请检查网络再重新尝试", "确定", ModalQuitFunction);
            yield break;
        }

        yield return localFile;

        Global.Log("version check return - " + localFile.text);

        // An empty reply is treated as a network failure and shown with its own id.
        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1010B)，请检查网络再重新尝试", "确定", ModalQuitFunction);
            yield break;
        }

        string info = "";

        // The reply is JSON whose integer "error" field selects the branch below.
        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());

        int errorId = xJsonString["error"].AsInt;

        // ModalQuitFunction closes the application when the user confirms, while
        // ModalCloseFunction only closes the dialog and shows the login controls.
        if (errorId == -1)
        {
            modalPanel.ChoiceOne("数据库连接失败(id:10101)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId == -2)
        {
            modalPanel.ChoiceOne("参数传递错误(id:10102)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId == -3)
        {
            modalPanel.ChoiceOne("服务器正在维护(id:10103)，请稍候再尝试，或者登录<Color=#031C90FF>www.wordstudy.example</Color>查看详细信息", "确定", ModalQuitFunction);
            yield break;
        }
        else if (errorId == 1)
        {
            // Error 1 shows the server's info text but does not stop; loading continues below
            // while the dialog is open.
            info = xJsonString["info"].Value;
            modalPanel.ChoiceOne(info, "确定", ModalCloseFunction);

        }
        else if (errorId == 2)
        {
            info = xJsonString["info"].Value;
            modalPanel.ChoiceOne(info, "点击退出", ModalQuitFunction);
            yield break;

        }
        else if (errorId == 0)
        {
            // nothing

        }
        else
        {
            modalPanel.ChoiceOne("未知错误(id:1010x)，请重新尝试", "确定", ModalCloseFunction);
            yield break;

        }
			
		// Global.Server is used later by userinfo.php requests and DataServer by the data-file
		// downloads, so these must be set before either runs.
		Global.Server = xJsonString["server"].Value;
		Global.VoiceServer = xJsonString["voice_server"].Value;

        int update = xJsonString["update"].AsInt;
        info = xJsonString["info"].Value;

        string urlWelcome = xJsonString["welcome"].Value;
        string urlWelcomeFuzi = xJsonString["fuzi_welcome"].Value;
        string urlWelcomeBobo = xJsonString["bobo_welcome"].Value;
        string urlWelcomeWanzi = xJsonString["wanzi_welcome"].Value;
        string urlWelcomeLily = xJsonString["lily_welcome"].Value;
        Global.DataServer = xJsonString["data_server"].Value;
        Md5Sen = xJsonString["md5_sen"].Value;
        Md5Book = xJsonString["md5_book"].Value;
        Md5Lesson = xJsonString["md5_lesson"].Value;
        Md5Word = xJsonString["md5_word"].Value;
        Md5Ipa = xJsonString["md5_ipa"].Value;
		
		// The welcome script list is generated first so each assistant's welcome entry can then be
		// pointed at the URL from the reply.
		SpriteAct.GenScriptList();
		SpriteAct.SetScript(Global.ASSISTANT_FUZI,"Welcome",urlWelcomeFuzi);
		SpriteAct.SetScript(Global.ASSISTANT_BOBO,"Welcome",urlWelcomeBobo);
		SpriteAct.SetScript(Global.ASSISTANT_WANZI,"Welcome",urlWelcomeWanzi);
		SpriteAct.SetScript(Global.ASSISTANT_LILY,"Welcome",urlWelcomeLily);
		
        // Update 2 quits and update 1 only advises, but both end this coroutine, so in the update
        // 1 case no data files are loaded in this run.
        if (update == 2)
        {
            modalPanel.ChoiceOne("你的版本已经过期，请退出之后下载新版本", "确定", ModalQuitFunction);
            yield break;
        }
        else if (update == 1)
        {
            modalPanel.ChoiceOne("已有新版本，建议退出之后下载新版本", "确定", ModalCloseFunction);
            yield break;
        }

        // download welcome.png
        Global.Log("url welcome - " + urlWelcome);
        // Downloads the welcome image; an immediate request error only logs and ends loading,
        // leaving the status line shown.
        localFile = new WWW(urlWelcome);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log("load png error!");
            yield break;
        }

        yield return localFile;

        Global.Welcome = localFile.texture;

        // download ipa,book,lesson,word,sen

        NeedDown = 0;
        NeedDownIpa = 0;
        NeedDownBook = 0;
        NeedDownLesson = 0;
        NeedDownWord = 0;
        NeedDownSen = 0;

        // ================================check word and sen ==========================

        // file path
        string filePath;

        // check Ipa data
        Global.Log("##Start Load Ipa & Sen & Word: " + System.DateTime.Now.Ticks.ToString().Insert(11, "."));

        filePath = Application.persistentDataPath + "/w_ipa.dat";

        // Only the ipa file decides NeedDown: its absence is taken as a first install for all data
        // files.
        if (!System.IO.File.Exists(filePath))
        {
            NeedDown = 1;
        }

        Global.Log("md5_ipa : " + Md5Ipa);

        // A cached file whose MD5 differs from the server's hash is downloaded again; a missing
        // file always is.
        if (System.IO.File.Exists(filePath))
        {
            if (Md5Ipa != BuildFileMd5(filePath))
            {
                NeedDownIpa = 1;
            }
        }
        else
        {
            NeedDownIpa = 1;
        }

        string Ipa = "";

        if (NeedDown == 1 || NeedDownIpa == 1)
        {
            if (NeedDown == 1)
            {
                ShowMsg("正在初始化音标数据");
            }
            else
            {
                ShowMsg("检查到新版词库文件，正在更新音标");
            }

            // Setting Downloading makes FixedUpdate show the percentage of downloadOperation while
            // it runs.
            Downloading = true;
            string uri = Global.DataServer + "w_ipa.dat";
            downloadOperation = new WWW(uri);
            yield return downloadOperation;
            Global.Log("DownLoad :" + uri);

            // Saves the downloaded base64 text unchanged, so the MD5 computed next run is over
            // this same text and must match the server's hash of it.
            System.IO.File.WriteAllText(Application.persistentDataPath + "/w_ipa.dat",
                downloadOperation.text);

            // The data is base64 text of zlib-compressed UTF-8; it is decoded, inflated and turned
            // back into a string.
            Ipa = System.Text.Encoding.UTF8.GetString(
                ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));

        }
        else
        {
            Global.Log("##Start Decompress: " + System.DateTime.Now.Ticks.ToString().Insert(11, "."));
            // Reads the cached copy through a file URL, which needs a yield like a network
            // download.
            localFile = new WWW("file:///" + Application.persistentDataPath + "/w_ipa.dat");
            yield return localFile;

            Ipa = System.Text.Encoding.UTF8.GetString(
               ZlibStream.UncompressBuffer(Convert.FromBase64String(localFile.text)));

            Global.Log("##End Decompress: " + System.DateTime.Now.Ticks.ToString().Insert(11, "."));
        }


        // One record per CRLF-separated line, fields split on '#': id, word, UK phonetic, US
        // phonetic and syllable division. The word is trimmed and lowercased, so "12#Apple #..."
        // stores "apple"; a line with too few fields or a non-numeric id throws here, since this
        // loop has no try block.
        string[] sIpas = Ipa.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string sIpa in sIpas)
        {
            AppData.WordIdInfo xWordIdInfo = new AppData.WordIdInfo();

            string[] sArray = sIpa.Split('#');

            xWordIdInfo.WordId = int.Parse(sArray[0]);
            xWordIdInfo.Word = sArray[1].Trim().ToLower();
            xWordIdInfo.IpaUk = sArray[2];
            xWordIdInfo.IpaUs = sArray[3];
            xWordIdInfo.Divide = sArray[4];

            AppData.WordIdList.Add(xWordIdInfo);
        }

        Global.Log(AppData.WordIdList.Count);

        // check Sen data
        filePath = Application.persistentDataPath + "/w_sen.dat";

        // Same missing-or-hash-mismatch check as the ipa file, but for the sentence file.
        if (System.IO.File.Exists(filePath))
        {
            if (Md5Sen != BuildFileMd5(filePath))
            {
                NeedDownSen = 1;
            }
        }
        else
        {
            NeedDownSen = 1;
        }

        string Sen = "";

        if (NeedDown == 1 || NeedDownSen == 1)
        {
            if (NeedDown == 1)
            {
                ShowMsg("正在初始化例句数据");
            }
            else
            {
                ShowMsg("检查到新版词库文件，正在更新例句");
            }

            // Download path mirrors the ipa file: save the base64 text, then decode and inflate
            // it.
            Downloading = true;
            string uri = Global.DataServer + "w_sen.dat";
            downloadOperation = new WWW(uri);
            yield return downloadOperation;

            System.IO.File.WriteAllText(Application.persistentDataPath + "/w_sen.dat",
                downloadOperation.text);

            Sen = System.Text.Encoding.UTF8.GetString(
                ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));

        }
        else
        {
            localFile = new WWW("file:///" + Application.persistentDataPath + "/w_sen.dat");
            yield return localFile;

            Sen = System.Text.Encoding.UTF8.GetString(
               ZlibStream.UncompressBuffer(Convert.FromBase64String(localFile.text)));
        }


        // Sentence lines are id#Chinese#English; the English text gets its first letter
        // uppercased, so "he runs." becomes "He runs.". A bad line, including an empty English
        // field that makes Substring throw, is logged with the current list count and skipped.
        string[] sSens = Sen.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string sSen in sSens)
        {
            try
            {
                AppData.SenInfo xSenInfo = new AppData.SenInfo();

                string[] sArray = sSen.Split('#');

                xSenInfo.SenId = int.Parse(sArray[0]);
                xSenInfo.Chn = sArray[1];
                xSenInfo.Eng = sArray[2].Substring(0, 1).ToUpper() + sArray[2].Substring(1);

                AppData.SenList.Add(xSenInfo);

            }
            catch (Exception ex)
            {
                Global.Error("Senlist add id - " + AppData.SenList.Count
                    + " error :" + ex);
            }
        }


        // check Word data
        filePath = Application.persistentDataPath + "/w_word.dat";

        // Same missing-or-hash-mismatch check for the word file.
        if (System.IO.File.Exists(filePath))
        {
            if (Md5Word != BuildFileMd5(filePath))
            {
                NeedDownWord = 1;
            }
        }
        else
        {
            NeedDownWord = 1;
        }

        string Word = "";

        if (NeedDown == 1 || NeedDownWord == 1)
        {
            if (NeedDown == 1)
            {
                ShowMsg("正在初始化单词数据");
            }
            else
            {
                ShowMsg("检查到新版词库文件，正在更新单词");
            }

            Downloading = true;
            string uri = Global.DataServer + "w_word.dat";
            downloadOperation = new WWW(uri);
            yield return downloadOperation;

            System.IO.File.WriteAllText(Application.persistentDataPath + "/w_word.dat",
                downloadOperation.text);

            Word = System.Text.Encoding.UTF8.GetString(
                ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));

        }
        else
        {
            localFile = new WWW("file:///" + Application.persistentDataPath + "/w_word.dat");
            yield return localFile;

            Word = System.Text.Encoding.UTF8.GetString(
               ZlibStream.UncompressBuffer(Convert.FromBase64String(localFile.text)));
        }


        // Word lines are id#word#explanation#sentence text; "^^" inside the explanation becomes a
        // CRLF line break. Bad lines are logged with their text and skipped.
        string[] sWords = Word.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string sWord in sWords)
        {
            try
            {
                AppData.WordInfo xWordInfo = new AppData.WordInfo();

                string[] sArray = sWord.Split('#');

                xWordInfo.WordId = int.Parse(sArray[0]);
                xWordInfo.Word = sArray[1];
                xWordInfo.Explain = sArray[2].Replace("^^", "\r\n");
                xWordInfo.SenText = sArray[3];

                AppData.WordList.Add(xWordInfo);

            }
            catch (Exception ex)
            {
                Global.Error("Wordlist add id - " + AppData.WordList.Count
                    + " context:" + sWord
                    + " error :" + ex);
            }
        }

        Global.Log("load word :" + AppData.WordList.Count);

        // Clearing Downloading stops the percentage display; the login controls then replace the
        // status line and the welcome sound plays.
        Downloading = false;

        Global.Log("##End Load Ipa & Sen & Word: " + System.DateTime.Now.Ticks.ToString().Insert(11, "."));

        ShowButton();
        aWelcome.Play();

    }

    /// <summary>
    /// Switches the screen into status mode: stores msg as the base text for FixedUpdate's dot
    /// animation, hides every login control and shows tMsg.
    /// </summary>
    void ShowMsg(string msg)
    {
        tmpMsg = msg;

        tUserName.gameObject.SetActive(false);
        bLogin.gameObject.SetActive(false);
        bReg.gameObject.SetActive(false);
        bForget.gameObject.SetActive(false);
        bQuit.gameObject.SetActive(false);
        bLeft.gameObject.SetActive(false);
        bRight.gameObject.SetActive(false);

        iUserName.gameObject.SetActive(false);
        iPassword.gameObject.SetActive(false);

        tMsg.text = tmpMsg;
        tMsg.gameObject.SetActive(true);
    }

    /// <summary>
    /// Switches the screen into login mode according to currentUserId: with no saved accounts only
    /// the name input is shown; on a saved account its name is shown as a label with the arrows; on
    /// the extra slot (index Count) the name input is shown with the arrows. The password is
    /// cleared on every call.
    /// </summary>
    void ShowButton()
    {
        if (TinyUserList.Count == 0)
        {
            bLeft.gameObject.SetActive(false);
            bRight.gameObject.SetActive(false);
            tUserName.gameObject.SetActive(false);

            iUserName.gameObject.SetActive(true);

        }
        else if (currentUserId == 0)
        {
            // Copies the selected saved name into Global.User, which ConnectCheck sends to the
            // server.
            Global.User.UserName = TinyUserList[currentUserId].UserName;


            tUserName.text = TinyUserList[currentUserId].UserName;

            bRight.gameObject.SetActive(true);
            bLeft.gameObject.SetActive(true);
            tUserName.gameObject.SetActive(true);

            iUserName.gameObject.SetActive(false);

        }
        else if (currentUserId == TinyUserList.Count)
        {
            bRight.gameObject.SetActive(true);
            bLeft.gameObject.SetActive(true);
            tUserName.gameObject.SetActive(false);

            iUserName.gameObject.SetActive(true);
        }
        else
        {
            Global.User.UserName = TinyUserList[currentUserId].UserName;

            bRight.gameObject.SetActive(true);
            bLeft.gameObject.SetActive(true);

            tUserName.text = TinyUserList[currentUserId].UserName;
            tUserName.gameObject.SetActive(true);

            iUserName.gameObject.SetActive(false);
        }

        iPassword.text = "";

        bLogin.gameObject.SetActive(true);
        bReg.gameObject.SetActive(true);
        bForget.gameObject.SetActive(true);
        bQuit.gameObject.SetActive(true);

        iPassword.gameObject.SetActive(true);
        tMsg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Escape quits the application; each frame the light keeps its RGB and takes the alpha
    /// computed in FixedUpdate.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Global.Log("Press Esc");
            OnQuitClick();
        }

        iLight.color = new Color(
            iLight.color.r,
            iLight.color.g,
            iLight.color.b,
            lightAlpha);

    }

    /// <summary>
    /// Steps backward through Count + 1 positions with wraparound; with two saved accounts, index 0
    /// goes to 2 (the typed-name slot), then 1, then 0.
    /// </summary>
    void OnLeftClick()
    {
        if (currentUserId == 0)
        {
            currentUserId = TinyUserList.Count;
        }
        else
        {
            currentUserId--;
        }

        ShowButton();
    }

    /// <summary>
    /// Steps forward through the same Count + 1 positions; with two saved accounts it goes 0, 1, 2,
    /// then back to 0.
    /// </summary>
    void OnRightClick()
    {

        if (currentUserId == TinyUserList.Count)
        {
            currentUserId = 0;
        }
        else
        {
            currentUserId++;
        }

        ShowButton();
    }

    /// <summary>
    /// Opens the registration panel with every field cleared and the code button enabled.
    /// </summary>
    void OnRegClick()
    {
        Global.Log("OnRegClick");

        iRegName.text = "";
        iRegPhone.text = "";
        iRegVcode.text = "";

        iRegPwd.text = "";
        iRegPwd2.text = "";

        bRegVcode.interactable = true;

        pReg.SetActive(true);
    }

    /// <summary>
    /// Checks the name (at least six letters or digits, so "abc123" passes and "abc_12" fails) and
    /// the phone (exactly 11 digits) before asking the server for a code.
    /// </summary>
    void OnRegVcodeClick()
    {

        if (iRegName.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入你要注册的用户名", "确定", ModalClose);
            return;
        }

        Regex xRegex = new Regex("^[a-zA-Z0-9]{6,}$");

        if (!xRegex.IsMatch(iRegName.text.Trim()))
        {
            modalPanel.ChoiceOne("用户名只能包含字母和数字，并且不能小于6位。", "确定", ModalClose);
            return;
        }

        xRegex = new Regex("^[0-9]{11}$");

        if (!xRegex.IsMatch(iRegPhone.text.Trim()))
        {
            modalPanel.ChoiceOne("请输入正确的手机号", "确定", ModalClose);
            return;
        }

        StartCoroutine(RegVcode());
    }

    /// <summary>
    /// Two requests in sequence: "check" asks whether the name is registered, then "send" asks for
    /// a code to the phone. Each has its own failure messages, and a successful send disables the
    /// code button and starts its countdown.
    /// </summary>
    IEnumerator RegVcode()
    {
        string url = Global.WebServer + "userreg.php";
        // The name is URL-escaped before it is added to the parameters.
        string username = WWW.EscapeURL(iRegName.text.Trim());
        JSONStr pars = new JSONStr();

        pars.Add("act", "check");
        pars.Add("username", username);

        Global.Log("RegVcode check:" + url + "?" + pars.ToUrlPar());
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1040A)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        yield return localFile;

        Global.Log("RegVcode check return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1040B)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());

        int errorId = xJsonString["error"].AsInt;

        if (errorId != 0)
        {
            modalPanel.ChoiceOne("检查用户名数据出错(error id:" + errorId + ")，请重新尝试", "确定", ModalClose);
            yield break;
        }

        // is_register 1 means the name is already taken, so no code is requested.
        int isReg = xJsonString["is_register"].AsInt;

        if (isReg == 1)
        {
            modalPanel.ChoiceOne("用户名已存在，换个用户名吧！", "确定", ModalClose);
            yield break;
        }

        string phone = iRegPhone.text.Trim();

        url = Global.WebServer + "userreg.php";
        pars = new JSONStr();

        pars.Add("act", "send");
        pars.Add("username", username);
        pars.Add("phone", phone);
        // The "from" value tags the request with the platform plus "_reg"; the forget and
        // activation flows use their own suffixes.
        pars.Add("from", Global.Platform + "_reg");

        Global.Log("RegVcode send:" + url);
        localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1050A)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        yield return localFile;

        Global.Log("RegVcode send return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1050B)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        JSONNode sendJson = JSON.Parse(localFile.text.Trim());

        errorId = sendJson["error"].AsInt;

        // Each known error code from the send request maps to its own message; any other nonzero
        // code is shown with its number.
        if (errorId == -24)
        {
            modalPanel.ChoiceOne("手机号格式错误，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -25)
        {
            modalPanel.ChoiceOne("手机号已使用，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -26)
        {
            modalPanel.ChoiceOne("用户名已被注册，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -27)
        {
            modalPanel.ChoiceOne("验证码60秒内已发送过请等待一段时间再尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -28)
        {
            modalPanel.ChoiceOne("验证码获取次数过多！", "确定", ModalClose);
            yield break;
        }
        else if (errorId != 0)
        {
            modalPanel.ChoiceOne("发送验证码出错(error id:" + errorId + ")，请重新尝试", "确定", ModalClose);
            yield break;

        }

        // Only send_ret 1 counts as sent; any other value is shown with the error text.
        int sendRet = sendJson["send_ret"].AsInt;

        if (sendRet == 1)
        {
            // This label is replaced almost at once by the countdown numbers from bRegVcodeCount.
            bRegVcode.GetComponentInChildren<Text>().text = "发送成功";
            bRegVcode.interactable = false;
        }
        else
        {
            modalPanel.ChoiceOne("验证码发送失败(id:10501 - " + sendRet + ")，请重新尝试", "确定", ModalClose);
            yield break;
        }

        bRegVcode.interactable = false;
        StartCoroutine(bRegVcodeCount());

        modalPanel.ChoiceOne("验证码发送成功", "确定", ModalClose);


    }

    /// <summary>
    /// Shows 60 down to 0, one number per second (61 values, about 61 seconds), then restores the
    /// button text and enables the button again.
    /// </summary>
    IEnumerator bRegVcodeCount()
    {
        Text tCount = bRegVcode.GetComponentInChildren<Text>();

        for (int i = 60; i >= 0; i--)
        {
            tCount.text = i.ToString();
            yield return new WaitForSeconds(1);
        }

        tCount.text = "获取验证码";
        bRegVcode.interactable = true;
    }

    /// <summary>
    /// Validates the registration form in order, stopping at the first failure: name present and at
    /// least six letters or digits, phone present and 11 digits, code present, password present and
    /// at least six letters or digits, and both password fields equal after trimming.
    /// </summary>
    void OnRegOkClick()
    {

        Regex xRegex = new Regex("^[a-zA-Z0-9]{6,}$");

        if (iRegName.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入您的用户名", "确定", ModalClose);
            return;
        }

        if (!xRegex.IsMatch(iRegName.text.Trim()))
        {
            modalPanel.ChoiceOne("用户名只能包含字母和数字，并且不能小于6位。", "确定", ModalClose);
            return;
        }

        if (iRegPhone.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入您的手机号", "确定", ModalClose);
            return;
        }

        xRegex = new Regex("^[0-9]{11}$");

        if (!xRegex.IsMatch(iRegPhone.text.Trim()))
        {
            modalPanel.ChoiceOne("请输入正确的手机号", "确定", ModalClose);
            return;
        }

        if (iRegVcode.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入验证码", "确定", ModalClose);
            return;
        }

        if (iRegPwd.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入密码", "确定", ModalClose);
            return;
        }

        xRegex = new Regex("^[a-zA-Z0-9]{6,}$");

        if (!xRegex.IsMatch(iRegPwd.text.Trim()))
        {
            modalPanel.ChoiceOne("密码只能包含字母和数字，并且不能小于6位。", "确定", ModalClose);
            return;

        }

        if (iRegPwd.text.Trim() != iRegPwd2.text.Trim())
        {
            modalPanel.ChoiceOne("两次密码不一样", "确定", ModalClose);
            return;
        }

        StartCoroutine(UserRegister());

    }

    /// <summary>
    /// Posts act "reg" with the escaped name, trimmed password, phone and code; error 0 closes the
    /// registration panel after the success message, and each other known code shows its own
    /// message.
    /// </summary>
    IEnumerator UserRegister()
    {

        string url = Global.WebServer + "userreg.php";
        string username = WWW.EscapeURL(iRegName.text.Trim());
        string pas = iRegPwd.text.Trim();
        string phone = iRegPhone.text.Trim();
        string vcode = iRegVcode.text.Trim();

        JSONStr pars = new JSONStr();

        pars.Add("act", "reg");
        pars.Add("username", username);
        pars.Add("pwd", pas);
        pars.Add("phone", phone);
        pars.Add("vcode", vcode);
        pars.Add("from", "soft");

        Global.Log("UserRegister reg:" + url);
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1060A)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        yield return localFile;

        Global.Log("UserRegister reg return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1060B)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());

        int errorId = xJsonString["error"].AsInt;

        // Codes -24 and -25 both show the message that the name is already registered.
        if (errorId == -24 || errorId == -25)
        {
            modalPanel.ChoiceOne("用户名已被注册，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -26)
        {
            modalPanel.ChoiceOne("手机号已被使用，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -27)
        {
            modalPanel.ChoiceOne("验证码错误，请重新输入", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -28)
        {
            modalPanel.ChoiceOne("用户名和密码只能为字母、数字和下划线，并且不能小于6位。", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -30)
        {

            modalPanel.ChoiceOne("验证码超时！", "确定", ModalClose);
            yield break;
        }
        else if (errorId == 0)
        {
            modalPanel.ChoiceOne("注册成功！请登录", "确定", ModalClose);
            pReg.SetActive(false);
        }
        else
        {
            modalPanel.ChoiceOne("注册失败(error id:" + errorId + ")，请重新尝试", "确定", ModalClose);
            yield break;
        }

    }

    void OnRegBackClick()
    {
        pReg.SetActive(false);
    }

    /// <summary>
    /// Opens the password reset panel with its fields cleared and the code button enabled.
    /// </summary>
    void OnForgetClick()
    {
        Global.Log("OnForgetClick");

        iForgetName.text = "";
        iForgetReg.text = "";
        iForgetPwd.text = "";
        iForgetPwd2.text = "";

        bForgetReg.interactable = true;

        pForget.SetActive(true);
    }

    /// <summary>
    /// Checks, in order, the new password, the code and the name, then that both passwords match,
    /// then the password format (at least six letters or digits).
    /// </summary>
    void OnForgetOkClick()
    {

        if (iForgetPwd.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入新密码！", "确定", ModalClose);
            return;
        }

        if (iForgetReg.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入验证码！", "确定", ModalClose);
            return;
        }

        if (iForgetName.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入要修改密码的用户名！", "确定", ModalClose);
            return;
        }

        if (iForgetPwd.text.Trim() != iForgetPwd2.text.Trim())
        {
            modalPanel.ChoiceOne("两次密码输入请保持一致！", "确定", ModalClose);
            return;
        }

        Regex xRegex = new Regex("^[a-zA-Z0-9]{6,}$");

        if (!xRegex.IsMatch(iForgetPwd.text.Trim()))
        {
            modalPanel.ChoiceOne("密码只能包含字母和数字，并且不能小于6位！", "确定", ModalClose);
            return;
        }

        StartCoroutine(RestPwd());
    }

    /// <summary>
    /// Posts act "reset" to userinfo.php on Global.Server, the address from the version check,
    /// while registration uses Global.WebServer. Codes -4, -5 and -2 have their own messages, and
    /// only error 0 closes the panel with a success message.
    /// </summary>
    IEnumerator RestPwd()
    {

        string url = Global.Server + "userinfo.php";
        string username = WWW.EscapeURL(iForgetName.text.Trim());
        string pas = iForgetPwd.text.Trim();
        string vcode = iForgetReg.text.Trim();

        JSONStr pars = new JSONStr();

        pars.Add("act", "reset");
        pars.Add("username", username);
        pars.Add("pwd", pas);
        pars.Add("vcode", vcode);

        Global.Log("RestPwd reset:" + url);
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1070A)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        yield return localFile;

        Global.Log("RestPwd reset return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1070B)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());

        int errorId = xJsonString["error"].AsInt;

        if (errorId == -4)
        {
            modalPanel.ChoiceOne("没有这个用户名，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -5)
        {
            modalPanel.ChoiceOne("验证码错误，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -2)
        {
            modalPanel.ChoiceOne("验证码超时！请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId != 0)
        {
            modalPanel.ChoiceOne("重置密码失败！error id :" + errorId, "确定", ModalClose);
            yield break;
        }

        pForget.SetActive(false);
        modalPanel.ChoiceOne("重置密码成功！", "确定", ModalClose);
    }

    /// <summary>
    /// Only closes the dialog; unlike ModalCloseFunction it leaves the current screen as it is,
    /// which suits messages shown over the registration, reset and activation panels.
    /// </summary>
    void ModalClose()
    {
        modalPanel.ClosePanel();
    }

    /// <summary>
    /// A name is enough here because the server sends the code to the phone stored for that name.
    /// </summary>
    void OnForgetRegClick()
    {

        if (iForgetName.text.Trim() == "")
        {
            modalPanel.ChoiceOne("请输入您的用户名", "确定", ModalClose);
            return;
        }

        StartCoroutine(SendVcode());
    }

    /// <summary>
    /// Posts act "forget" for the name; known error codes get their own messages, and a send_ret of
    /// 1 disables the code button for the countdown.
    /// </summary>
    IEnumerator SendVcode()
    {

        string url = Global.WebServer + "userreg.php";
        string username = WWW.EscapeURL(iForgetName.text.Trim());

        JSONStr pars = new JSONStr();

        pars.Add("act", "forget");
        pars.Add("username", username);
        pars.Add("from", Global.Platform + "_forget");

        Global.Log("SendVcode vcode:" + url);
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1080A)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        yield return localFile;

        Global.Log("SendVcode vcode return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1080B)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());

        int errorId = xJsonString["error"].AsInt;

        if (errorId == -26)
        {
            modalPanel.ChoiceOne("没有这个用户名，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -27)
        {
            modalPanel.ChoiceOne("验证码60秒内已发送过请等待一段时间再尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -28)
        {
            modalPanel.ChoiceOne("验证码获取次数过多！", "确定", ModalClose);
            yield break;
        }
        else if (errorId != 0)
        {
            modalPanel.ChoiceOne("发送验证码出错(error id:" + errorId + ")，请重新尝试", "确定", ModalClose);
            yield break;

        }

        int sendRet = xJsonString["send_ret"].AsInt;

        if (sendRet != 1)
        {
            modalPanel.ChoiceOne("验证码发送失败(id:10801 - " + sendRet + ")，请重新尝试", "确定", ModalClose);
            yield break;
        }

        bForgetReg.interactable = false;

        StartCoroutine(bForgetRegCount());
        modalPanel.ChoiceOne("验证码发送成功！", "确定", ModalClose);


    }

    /// <summary>
    /// Same 60-to-0 countdown as registration, for the password reset code button.
    /// </summary>
    IEnumerator bForgetRegCount()
    {
        Text tCount = bForgetReg.GetComponentInChildren<Text>();

        for (int i = 60; i >= 0; i--)
        {
            tCount.text = i.ToString();
            yield return new WaitForSeconds(1);
        }

        tCount.text = "获取验证码";
        bForgetReg.interactable = true;
    }

    void OnForgetBackClick()
    {
        pForget.SetActive(false);
    }

    void OnTermClick()
    {
        pTerm.SetActive(true);

    }

    void OnTermOkClick()
    {
        pTerm.SetActive(false);

    }

    /// <summary>
    /// Loads the scene named "test" through the older Application.LoadLevel call.
    /// </summary>
    void OnTestClick()
    {
        Application.LoadLevel("test");
    }

    /// <summary>
    /// Posts act "active" with the user id, name and phone filled in by ConnectCheck plus the typed
    /// code; on error 0 the panel closes and confirming the dialog continues into ConnectLogin
    /// through ModalActiveOk.
    /// </summary>
    IEnumerator UserActive()
    {

        string url = Global.WebServer + "userreg.php";
        string vcode = iCode.text.Trim();

        JSONStr pars = new JSONStr();
        pars.Add("act", "active");
        pars.Add("id", Global.User.UserId.ToString());
        pars.Add("username", Global.User.UserName);
        pars.Add("phone", Global.User.Phone);
        pars.Add("vcode", vcode);

        Global.Log("UserActive:" + url);
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1090A)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        yield return localFile;

        Global.Log("UserActive return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1090B)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());

        int errorId = xJsonString["error"].AsInt;

        if (errorId != 0)
        {
            modalPanel.ChoiceOne("激活失败(error id:" + errorId + ")，请重新尝试", "确定", ModalClose);
            yield break;
        }
        pActive.SetActive(false);
        modalPanel.ChoiceOne("激活成功!", "确定", ModalActiveOk);
    }

    /// <summary>
    /// Closes the success dialog and then continues the login that activation interrupted.
    /// </summary>
    void ModalActiveOk()
    {
        modalPanel.ClosePanel();
        StartCoroutine(ConnectLogin());
    }

    void OnActiveOkClick()
    {
        StartCoroutine(UserActive());
    }

    /// <summary>
    /// Skips activation and logs in directly with the data ConnectCheck already gathered.
    /// </summary>
    void OnActiveNextClick()
    {
        pActive.SetActive(false);

        StartCoroutine(ConnectLogin());
    }

    void OnActiveSendClick()
    {
        StartCoroutine(ActiveSendVcode());
    }

    /// <summary>
    /// Posts act "getvcode" to send an activation code to the phone from ConnectCheck; on success
    /// the send button is disabled for a 60-second countdown.
    /// </summary>
    IEnumerator ActiveSendVcode()
    {
        JSONStr pars = new JSONStr();

        // send active code to user
        string url = Global.WebServer + "userreg.php";
        pars.Add("act", "getvcode");
        pars.Add("phone", Global.User.Phone);
        pars.Add("from", Global.Platform + "_active");

        Global.Log("RegVcode send:" + url);
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1100A)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        yield return localFile;

        Global.Log("RegVcode send return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1100B)，请检查网络再重新尝试", "确定", ModalClose);
            yield break;
        }

        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());

        int errorId = xJsonString["error"].AsInt;

        // Known error codes map to their own messages; other nonzero codes are shown with their
        // number.
        if (errorId == -24)
        {
            modalPanel.ChoiceOne("手机号格式错误，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -25)
        {
            modalPanel.ChoiceOne("手机号未被使用，请重新尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -27)
        {
            modalPanel.ChoiceOne("验证码60秒内已发送过请等待一段时间再尝试", "确定", ModalClose);
            yield break;
        }
        else if (errorId == -28)
        {
            modalPanel.ChoiceOne("验证码获取次数过多！", "确定", ModalClose);
            yield break;
        }
        else if (errorId != 0)
        {
            modalPanel.ChoiceOne("发送验证码出错(error id:" + errorId + ")，请重新尝试", "确定", ModalClose);
            yield break;

        }

        int sendRet = xJsonString["send_ret"].AsInt;

        if (sendRet != 1)
        {
            modalPanel.ChoiceOne("验证码发送失败(id:11001 - " + sendRet + ")，请重新尝试", "确定", ModalClose);
            yield break;
        }

        modalPanel.ChoiceOne("验证码发送成功", "确定", ModalClose);

        bActiveSend.interactable = false;
        StartCoroutine(bActiveSendCount());
    }

    /// <summary>
    /// Same 60-to-0 countdown for the activation send button, ending with its own resend label.
    /// </summary>
    IEnumerator bActiveSendCount()
    {
        Text tCount = bActiveSend.GetComponentInChildren<Text>();

        for (int i = 60; i >= 0; i--)
        {
            tCount.text = i.ToString();
            yield return new WaitForSeconds(1);
        }

        tCount.text = "重新获取验证码";
        bActiveSend.interactable = true;
    }

    /// <summary>
    /// On the typed-name slot both fields must be non-empty, and the name is copied untrimmed into
    /// Global.User; for a saved account only the password is needed, since ShowButton already set
    /// the name. The checks trim, but ConnectCheck hashes the password text as typed.
    /// </summary>
    void OnLoginClick()
    {

        if (currentUserId == TinyUserList.Count)
        {

            if (iUserName.text.Trim() == "")
            {
                modalPanel.ChoiceOne("请输入用户名", "确定", ModalCloseFunction);
                return;
            }

            if (iPassword.text.Trim() == "")
            {
                modalPanel.ChoiceOne("请输入密码", "确定", ModalCloseFunction);
                return;
            }

            Global.User.UserName = iUserName.text;
            StartCoroutine(ConnectCheck());
        }
        else
        {
            if (iPassword.text.Trim() == "")
            {
                modalPanel.ChoiceOne("请输入密码", "确定", ModalCloseFunction);
                return;
            }

            StartCoroutine(ConnectCheck());
        }
    }

    /// <summary>
    /// Final login step: posts the id and hashed password to userinfo.php and fills Global.User
    /// from the reply. It then loads the book and lesson files the same way CheckVersion loads word
    /// data, rebuilds the lessons in study boxes from lesson_list, saves the account locally and
    /// loads the next scene.
    /// </summary>
    IEnumerator ConnectLogin()
    {
        ShowMsg("正在读取用户设置");

        string url = Global.Server + "userinfo.php";
        JSONStr pars = new JSONStr();

        pars.Add("act", "login");
        pars.Add("id", Global.User.UserId.ToString());
        pars.Add("pwd", Global.User.PassWord);
        pars.Add("major_ver", Global.MajorVer.ToString());
        pars.Add("minor_ver", Global.MinorVer.ToString());
        pars.Add("revision_ver", Global.RevisionVer.ToString());
        pars.Add("client_type", Global.ClinetType.ToString());

        Global.Log("User Login:" + url);
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            // A request error here offers quitting, whereas the other failures in this method only
            // close the dialog.
            modalPanel.ChoiceOne("网络连接失败(id:1030A)，请检查网络再重新尝试", "确定", ModalQuitFunction);
            yield break;
        }

        yield return localFile;

        Global.Log("User Login return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1030B)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }

        JSONNode LoginJson = JSON.Parse(localFile.text.Trim());

        int errorId = LoginJson["error"].AsInt;

        // -1, -2 and -4 get their own messages and any other nonzero code a generic one; all stop
        // the login.
        if (errorId == -1)
        {
            modalPanel.ChoiceOne("数据库连接失败(id:10301)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId == -2)
        {
            modalPanel.ChoiceOne("参数传递错误(id:10302)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId == -4)
        {
            modalPanel.ChoiceOne("密码错误(id:10304)，请重新尝试", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId != 0)
        {
            modalPanel.ChoiceOne("未知错误(id:1030X)，请重新尝试", "确定", ModalCloseFunction);
            yield break;
        }

        Global.User.NickName = LoginJson["nickname"].Value;
        // Birthday, first login and memory test time are parsed with DateTime.Parse, which throws
        // on a value it cannot read.
        Global.User.Birthday = DateTime.Parse(LoginJson["birthday"].Value);
        Global.User.Company = LoginJson["company"].Value;
        Global.User.Intro = LoginJson["intro"].Value;
        Global.User.FirstLogin = DateTime.Parse(LoginJson["first_login"].Value);
        Global.User.MemoryTestTime = DateTime.Parse(LoginJson["memory_test_time"].Value);
        Global.User.AvatarStatus = LoginJson["avatarstatus"].AsInt;
        Global.User.Sex = LoginJson["sex"].AsInt;
        Global.User.UserGroup = LoginJson["user_group"].AsInt;
        Global.User.MemoryEngine = LoginJson["memory_engine"].AsInt;
        // Rounds MemoryEngine divided by 5 upward for non-negative values: 0 gives 0, 1 through 5
        // give 1, and 7 gives floor(11 / 5) = 2.
        Global.User.TrueMemoryEngine = (int)System.Math.Floor((Global.User.MemoryEngine + 4) / 5.0);
        Global.User.LogLevel = LoginJson["user_log_level"].AsInt;
        Global.User.ClassId = LoginJson["class_id"].AsInt;
        Global.User.SchoolId = LoginJson["school_id"].AsInt;
        Global.User.ContinuousLoginDays = LoginJson["continuous_logindays"].AsInt;
        Global.User.LoginPoint = LoginJson["login_point"].AsInt;
        Global.User.Phone = LoginJson["phone"].Value;
        Global.User.Remark = LoginJson["remark"].Value;

        // An empty book_list means nothing was bought; otherwise every id is added to the
        // permission list and enables its lexicon.
        if (LoginJson["book_list"].Count == 0)
        {
            Global.User.BuySomething = false;
        }
        else
        {
            Global.User.BuySomething = true;

            for (int i = 0; i < LoginJson["book_list"].Count; i++)
            {
                Global.User.BookPermissionList.Add(LoginJson["book_list"][i].AsInt);

                // The lexicon is the book id divided by 10000 with integer division, so for
                // example 30012 gives 3; ids whose lexicon matches no case enable nothing.
                int BookLexiconId = LoginJson["book_list"][i].AsInt / 10000;

                switch (BookLexiconId)
                {
                    case Global.LEXICON_JUNIOR:
                        Global.User.EnableJunior = 1;
                        break;

                    case Global.LEXICON_SENIOR:
                        Global.User.EnableSenior = 1;
                        break;

                    case Global.LEXICON_CET4:
                        Global.User.EnableCet4 = 1;
                        break;

                    case Global.LEXICON_PRIMARY:
                        Global.User.EnablePrimary = 1;
                        break;

                    case Global.LEXICON_CET6:
                        Global.User.EnableCet6 = 1;
                        break;

                    case Global.LEXICON_POST:
                        Global.User.EnablePost = 1;
                        break;

                    case Global.LEXICON_IELTS:
                        Global.User.EnableIelts = 1;
                        break;

                    case Global.LEXICON_TOEFL:
                        Global.User.EnableToefl = 1;
                        break;

                    default:
                        break;
                }
            }
        }

		// The voice list is built after the lexicon flags are set and before the sound settings
		// are read.
		Global.CreateVoiceList();
		
        Global.User.EnableSound = LoginJson["is_enable_sound"].AsInt;
        Global.User.EnableAssistant = LoginJson["is_enable_assistant"].AsInt;
        Global.User.EnableAnima = LoginJson["is_enable_anima"].AsInt;
        Global.User.EnableMem = LoginJson["is_enable_mem"].AsInt;
        Global.User.EnableVoiceSlow = LoginJson["is_voice_slow"].AsInt;
        Global.User.CurrentBookId = LoginJson["book_id"].AsInt;

        // A book id of 0 selects the free book. Otherwise the lexicon comes from id / 10000, and
        // ids below 10000, which would give lexicon 0, are logged and replaced by the free book.
        if (Global.User.CurrentBookId == 0)
        {
            Global.User.CurrentBookId = Global.FREE_BOOK_ID;
            Global.User.CurrentLexiconId = Global.LEXICON_FREE;
        }
        else
        {
            // clear error
            Global.User.CurrentLexiconId = Global.User.CurrentBookId / 10000;

            if (Global.User.CurrentBookId<10000)
            {
                Global.Warn("currentBookId"+Global.User.CurrentBookId);
                Global.User.CurrentBookId = Global.FREE_BOOK_ID;
                Global.User.CurrentLexiconId = Global.LEXICON_FREE;


            }
        
        }

        Global.User.Ipa = LoginJson["ipa"].AsInt;
        Global.User.VoiceEngine = Sound.LoadCorrectVoice(LoginJson["voice"].Value);
        Global.User.Assistant = LoginJson["assistant"].Value;

        // An empty or blank assistant name falls back to the Wanzi assistant.
        if (Global.User.Assistant.Trim()=="")
        {
            Global.User.Assistant = Global.ASSISTANT_WANZI;
		}

        // A current book the user has no permission for is replaced by the free book, so the user
        // never starts in a book they cannot study.
        if (!Global.UserPermission(Global.User.CurrentBookId))
        {
            Global.User.CurrentBookId = Global.FREE_BOOK_ID;
            Global.User.CurrentLexiconId = Global.LEXICON_FREE;
        }

        // With no today statistics everything is reset; otherwise today's counters are read, and
        // the totals are read only in this branch as well.
        if (LoginJson["statistic"].Count == 0)
        {
            Global.UserStatisticReset();
        }
        else
        {
            Global.User.TodayConvertWord = LoginJson["statistic"]["convert_word"].AsInt;
            Global.User.TodayControlWord = LoginJson["statistic"]["control_word"].AsInt;
            Global.User.TodayLearnWord = LoginJson["statistic"]["learn_word"].AsInt;
            Global.User.TodayShowWord = LoginJson["statistic"]["show_word"].AsInt;
            Global.User.TodayWrongWord = LoginJson["statistic"]["wrong_word"].AsInt;
            Global.User.TodayCompleteWord = LoginJson["statistic"]["complete_word"].AsInt;

            Global.User.TodayStudySec = LoginJson["statistic"]["study_sec"].AsInt;
            Global.User.TodayValidSec = LoginJson["statistic"]["valid_sec"].AsInt;
            Global.User.TodayExamSec = LoginJson["statistic"]["exam_sec"].AsInt;
            Global.User.TodayWhiteValidSec = LoginJson["statistic"]["white_valid_sec"].AsInt;
            Global.User.TodayYellowValidSec = LoginJson["statistic"]["yellow_valid_sec"].AsInt;
            Global.User.TodayGreenValidSec = LoginJson["statistic"]["green_valid_sec"].AsInt;
            Global.User.TodayBlueValidSec = LoginJson["statistic"]["blue_valid_sec"].AsInt;
            Global.User.TodayClickTimes = LoginJson["statistic"]["click_times"].AsInt;
            Global.User.TodayRightClick = LoginJson["statistic"]["right_click"].AsInt;
            Global.User.TodayWrongClick = LoginJson["statistic"]["wrong_click"].AsInt;

            Global.User.TodayYesClick = LoginJson["statistic"]["yes_click"].AsInt;
            Global.User.TodayNoClick = LoginJson["statistic"]["no_click"].AsInt;
            Global.User.TodayPassClick = LoginJson["statistic"]["pass_click"].AsInt;
            Global.User.TodayCantSpellClick = LoginJson["statistic"]["cantspell_click"].AsInt;

            // total 

            Global.User.TotalConvertWord = LoginJson["statistic_total"]["convert_word"].AsInt;
            Global.User.TotalLearnWord = LoginJson["statistic_total"]["learn_word"].AsInt;
            Global.User.TotalShowWord = LoginJson["statistic_total"]["show_word"].AsInt;
            Global.User.TotalWrongWord = LoginJson["statistic_total"]["wrong_word"].AsInt;
            Global.User.TotalCompleteWord = LoginJson["statistic_total"]["complete_word"].AsInt;
            Global.User.TotalValidSec = LoginJson["statistic_total"]["valid_sec"].AsInt;
            Global.User.TotalExamSec = LoginJson["statistic_total"]["exam_sec"].AsInt;
            Global.User.TotalStudySec = LoginJson["statistic_total"]["study_sec"].AsInt;
        }

        ShowMsg("正在配置个性化多核记忆引擎IMME");
        Global.Log("##Start Load Book & Lesson: " + System.DateTime.Now.Ticks.ToString().Insert(11, "."));

        // Book data uses the same cache check as the word files; NeedDown from the ipa check still
        // forces a download here.
        string filePath = Application.persistentDataPath + "/w_book.dat";

        if (System.IO.File.Exists(filePath))
        {
            if (BuildFileMd5(filePath) != Md5Book)
            {
                NeedDownBook = 1;
            }
        }
        else
        {
            NeedDownBook = 1;
        }

        string book = "";

        if (NeedDown == 1 || NeedDownBook == 1)
        {
            if (NeedDown == 1)
            {
                ShowMsg("正在初始化课本数据");
            }
            else
            {
                ShowMsg("检查到新版词库文件，正在更新课本");
            }

            // Same download path as the other data files: show progress, save the base64 text,
            // then decode, inflate and convert from UTF-8.
            Downloading = true;
            string uri = Global.DataServer + "w_book.dat";
            downloadOperation = new WWW(uri);
            yield return downloadOperation;

            System.IO.File.WriteAllText(Application.persistentDataPath + "/w_book.dat",
                downloadOperation.text);

            book = System.Text.Encoding.UTF8.GetString(
                ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));

        }
        else
        {
            localFile = new WWW("file:///" + filePath);
            yield return localFile;

            book = System.Text.Encoding.UTF8.GetString(
               ZlibStream.UncompressBuffer(Convert.FromBase64String(localFile.text)));
        }


        string[] sBooks = book.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        // Book lines are id#name#intro#lexicon#version#type. Books in the free lexicon are always
        // permitted; others use Global.UserPermission, which reads the permission list filled
        // above, so the book_list must be read first.
        foreach (string sBook in sBooks)
        {
            AppData.BookInfo xBookInfo = new AppData.BookInfo();

            string[] sArray = sBook.Split('#');

            xBookInfo.BookId = int.Parse(sArray[0]);
            xBookInfo.BookName = sArray[1];
            xBookInfo.BookIntro = sArray[2];
            xBookInfo.LexiconId = int.Parse(sArray[3]);
            xBookInfo.BookVerId = int.Parse(sArray[4]);
            xBookInfo.BookType = int.Parse(sArray[5]);

            if (xBookInfo.LexiconId == Global.LEXICON_FREE)
            {
                xBookInfo.UserPermission = true;
            }
            else
            {
                xBookInfo.UserPermission = Global.UserPermission(xBookInfo.BookId);
            }

            AppData.BookList.Add(xBookInfo);
        }

        Global.Log("load book : " + AppData.BookList.Count);
        ShowMsg("正在配置人工智能教师和助记法");

        // ================= lesson =================

        filePath = Application.persistentDataPath + "/w_lesson.dat";

        if (System.IO.File.Exists(filePath))
        {
            if (BuildFileMd5(filePath) != Md5Lesson)
            {
                NeedDownLesson = 1;
            }
        }
        else
        {
            NeedDownLesson = 1;
        }

        string lesson = "";

        if (NeedDown == 1 || NeedDownLesson == 1)
        {
            if (NeedDown == 1)
            {
                ShowMsg("正在初始化助记法");
            }
            else
            {
                ShowMsg("检查到新版词库文件，正在更新助记法");
            }

            Downloading = true;
            string uri = Global.DataServer + "w_lesson.dat";
            downloadOperation = new WWW(uri);
            yield return downloadOperation;

            System.IO.File.WriteAllText(Application.persistentDataPath + "/w_lesson.dat",
                downloadOperation.text);

            lesson = System.Text.Encoding.UTF8.GetString(
                ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));
        }
        else
        {
            localFile = new WWW("file:///" + filePath);
            yield return localFile;

            lesson = System.Text.Encoding.UTF8.GetString(
               ZlibStream.UncompressBuffer(Convert.FromBase64String(localFile.text)));
        }



        string[] sLessons = lesson.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        // Lesson lines are id#bookId#position#number#name#wordIds. BookType is copied from the
        // already loaded book, so books must be loaded before lessons.
        foreach (string sLesson in sLessons)
        {
            AppData.LessonInfo xLessonInfo = new AppData.LessonInfo();

            string[] sArray = sLesson.Split('#');

            xLessonInfo.LessonId = int.Parse(sArray[0]);
            xLessonInfo.BookId = int.Parse(sArray[1]);
            xLessonInfo.BookPosition = sArray[2];
            xLessonInfo.LessonNumber = int.Parse(sArray[3]);
            xLessonInfo.LessonName = sArray[4];
            xLessonInfo.BookType = AppData.GetBookById(xLessonInfo.BookId).BookType;

            // Word ids are parsed from the comma list until the first entry that is not an
            // integer; for example "5,9,12," gives 5, 9 and 12, and parsing stops at the empty
            // entry after the trailing comma.
            string[] tArray = sArray[5].Split(',');

            int xInt = 0;
            int n = 0;

            while (int.TryParse(tArray[n], out xInt))
            {
                n++;

                AppData.LessonInfo.TinyWordInfo xTinyWord =
                    new AppData.LessonInfo.TinyWordInfo();

                xTinyWord.WordId = xInt;

                xLessonInfo.WordList.Add(xTinyWord);
            }

            AppData.LessonList.Add(xLessonInfo);
        }

        Global.Log("load lesson : " + AppData.LessonList.Count);

        Downloading = false;

        Global.Log("##End Load Book & Lesson: " + System.DateTime.Now.Ticks.ToString().Insert(11, "."));

        // The server time becomes the app's current time and this login's time; the boxed lesson
        // list is cleared before it is rebuilt from lesson_list.
        AppData.BelvotoNow = DateTime.Parse(LoginJson["server_time"]);
        AppData.CurrentUserLoginTime = AppData.BelvotoNow;
        AppData.LessonInBox.Clear();

        Global.User.CurrentLesson = null;
        Global.User.RecordLesson = null;

        // Keeps one entry per book and lesson pair. A new entry replaces a kept one when its
        // study_loop is higher, or when the loops are equal and its box_id is the same or higher;
        // otherwise the new entry is dropped. For example, kept loop 2 box 3 is replaced by loop 2
        // box 5, while loop 1 box 9 is dropped.
        if (LoginJson["lesson_list"].Count != 0)
        {
            List<JSONNode> xSameLesson = new List<JSONNode>();

            
            for (int i = 0; i < LoginJson["lesson_list"].Count; i++)
            {
                int HaveSame = 0;

                foreach (JSONNode xNode in xSameLesson)
                {
                    if (xNode["book_id"].AsInt == LoginJson["lesson_list"][i]["book_id"].AsInt
                        && xNode["lesson_id"].AsInt == LoginJson["lesson_list"][i]["lesson_id"].AsInt)
                    {
                        if (xNode["study_loop"].AsInt > LoginJson["lesson_list"][i]["study_loop"].AsInt)
                        {
                            HaveSame = 1;
                            break;
                        }

                        if (xNode["study_loop"].AsInt == LoginJson["lesson_list"][i]["study_loop"].AsInt
                            && xNode["box_id"].AsInt > LoginJson["lesson_list"][i]["box_id"].AsInt)
                        {
                            HaveSame = 1;
                            break;
                        }
                        else
                        {
                            // Removing inside the foreach is followed at once by break, so the
                            // enumeration is not continued after the list changes.
                            xSameLesson.Remove(xNode);
                            break;
                        }
                    }
                }

                if (HaveSame == 0)
                {
                    xSameLesson.Add(LoginJson["lesson_list"][i]);

                    // Lesson id 0 stands for a book's difficult-word summary. When no such lesson
                    // exists yet it is created here, named after the book, so the update loop
                    // below can find it.
                    if (LoginJson["lesson_list"][i]["lesson_id"].AsInt == 0
                        && AppData.GetLessonById(LoginJson["lesson_list"][i]["lesson_id"].AsInt, LoginJson["lesson_list"][i]["book_id"].AsInt) == null)
                    {
                        AppData.LessonInfo xLessonInfo = new AppData.LessonInfo();
                        xLessonInfo.BookId = LoginJson["lesson_list"][i]["book_id"].AsInt;
                        xLessonInfo.LessonId = LoginJson["lesson_list"][i]["lesson_id"].AsInt;
                        xLessonInfo.LessonName = AppData.GetBookById(LoginJson["lesson_list"][i]["book_id"].AsInt).BookName + "难点单词汇总";

                        if (LoginJson["lesson_list"][i]["word_status"].Value != ""
                            && LoginJson["lesson_list"][i]["word_status"].Value != null)
                        {
                            // word_status holds entries like "wordId,right,wrong,memId" separated
                            // by ';'; each also sets that word's UseMemId globally, and a
                            // malformed entry is logged and skipped.
                            string[] sWordStatus = LoginJson["lesson_list"][i]["word_status"].Value.Split(';');

                            foreach (string s in sWordStatus)
                            {
                                if (s != "")
                                {
                                    try
                                    {
                                        string[] sX = s.Split(',');

                                        int WordId = int.Parse(sX[0]);

                                        AppData.LessonInfo.TinyWordInfo xTinyWordInfo
                                            = new AppData.LessonInfo.TinyWordInfo();

                                        xTinyWordInfo.WordId = WordId;
                                        xTinyWordInfo.RightTimes = int.Parse(sX[1]);
                                        xTinyWordInfo.WrongTimes = int.Parse(sX[2]);
                                        xTinyWordInfo.MemId = int.Parse(sX[3]);

                                        AppData.GetWordById(xTinyWordInfo.WordId).UseMemId = xTinyWordInfo.MemId;

                                        xLessonInfo.WordList.Add(xTinyWordInfo);

                                    }
                                    catch (System.Exception)
                                    {
                                        Global.Error("lesson id " + LoginJson["lesson_list"][i]["lesson_id"].AsInt + " book_id "
                                            + LoginJson["lesson_list"][i]["book_id"].AsInt + " box_id " + LoginJson["lesson_list"][i]["box_id"].AsInt
                                            + " word_status:" + LoginJson["lesson_list"][i]["word_status"].Value + "    GetError!!!!");
                                    }


                                }

                            }

                        }

                        AppData.LessonList.Add(xLessonInfo);

                    }
                }
            }

            // Applies each kept entry to its lesson object. GetLessonById must find the lesson,
            // which is why the summary lessons are created in the loop above.
            foreach (JSONNode jNode in xSameLesson)
            {

                AppData.LessonInfo xLesson =
                    AppData.GetLessonById(jNode["lesson_id"].AsInt, jNode["book_id"].AsInt);

                xLesson.BoxId = jNode["box_id"].AsInt;
                xLesson.StudyTime = DateTime.Parse(jNode["study_time"].Value);
                xLesson.StudyLoop = jNode["study_loop"].AsInt;
                xLesson.LessonTimer = jNode["lesson_timer"].AsInt;


                Global.Log("Load Lesson_inbox Book id: " + xLesson.BookId + " - Lesson id :" + xLesson.LessonId + " - studyloop : " + xLesson.StudyLoop + " - BoxId : " + xLesson.BoxId);

                // complete_word is a comma list of finished word ids unless it is "none", empty or
                // "all". Zero or unparsable entries and duplicates are skipped, so "3,3,x,7" adds
                // 3 and 7.
                if (jNode["complete_word"].Value != "none"
                    && jNode["complete_word"].Value != ""
                    && jNode["complete_word"].Value != null
                    && jNode["complete_word"].Value != "all")
                {
                    string[] tArray = jNode["complete_word"].Value.Split(',');

                    foreach (string ts in tArray)
                    {
                        if (ts == "")
                            continue;

                        int xInt = 0;

                        int.TryParse(ts, out xInt);

                        if (xInt != 0)
                        {
                            bool IsHave = false;

                            foreach (int tx in xLesson.CompleteWordList)
                            {
                                if (tx == xInt)
                                {
                                    IsHave = true;
                                    break;
                                }
                            }

                            if (!IsHave)

                                xLesson.CompleteWordList.Add(xInt);
                        }
                    }

                }

                // word_array fills DifficultVocabulary with the same rules: empty, zero and
                // unparsable entries are skipped, and duplicates are not added.
                if (jNode["word_array"].Value != ""
                    && jNode["word_array"].Value != null)
                {
                    string[] tArray = jNode["word_array"].Value.Split(',');

                    foreach (string ts in tArray)
                    {
                        if (ts == "")
                            continue;

                        int xInt = 0;

                        int.TryParse(ts, out xInt);

                        if (xInt != 0)
                        {
                            bool IsHave = false;

                            foreach (int tx in xLesson.DifficultVocabulary)
                            {
                                if (tx == xInt)
                                {
                                    IsHave = true;
                                }
                            }

                            if (!IsHave)

                                xLesson.DifficultVocabulary.Add(xInt);
                        }
                    }

                }

                // word_mem fills FocusList with the same skip-and-dedupe rules.
                if (jNode["word_mem"].Value != ""
                    && jNode["word_mem"].Value != null)
                {
                    string[] tArray = jNode["word_mem"].Value.Split(',');

                    foreach (string ts in tArray)
                    {
                        if (ts == "")
                            continue;

                        int xInt = 0;

                        int.TryParse(ts, out xInt);

                        if (xInt != 0)
                        {
                            bool IsHave = false;

                            foreach (int tx in xLesson.FocusList)
                            {
                                if (tx == xInt)
                                {
                                    IsHave = true;
                                }
                            }

                            if (!IsHave)

                                xLesson.FocusList.Add(xInt);
                        }
                    }

                }

                // Each word_status entry updates the matching word already in the lesson, or
                // appends a new one when none matches; either way it also sets the word's global
                // UseMemId. A malformed entry is logged with the lesson identifiers and skipped.
                if (jNode["word_status"].Value != ""
                    && jNode["word_status"].Value != null)
                {
                    string[] sWordStatus = jNode["word_status"].Value.Split(';');

                    foreach (string s in sWordStatus)
                    {
                        if (s != "")
                        {
                            try
                            {
                                string[] sX = s.Split(',');

                                int WordId = int.Parse(sX[0]);

                                int IsHave = 0;

                                foreach (AppData.LessonInfo.TinyWordInfo tx in xLesson.WordList)
                                {
                                    if (tx.WordId == WordId)
                                    {
                                        tx.RightTimes = int.Parse(sX[1]);
                                        tx.WrongTimes = int.Parse(sX[2]);
                                        tx.MemId = int.Parse(sX[3]);

                                        AppData.GetWordById(tx.WordId).UseMemId = tx.MemId;

                                        IsHave = 1;
                                        break;
                                    }
                                }

                                if (IsHave == 0)
                                {
                                    AppData.LessonInfo.TinyWordInfo xTinyWordInfo
                                        = new AppData.LessonInfo.TinyWordInfo();

                                    xTinyWordInfo.WordId = WordId;
                                    xTinyWordInfo.RightTimes = int.Parse(sX[1]);
                                    xTinyWordInfo.WrongTimes = int.Parse(sX[2]);
                                    xTinyWordInfo.MemId = int.Parse(sX[3]);

                                    AppData.GetWordById(xTinyWordInfo.WordId).UseMemId = xTinyWordInfo.MemId;

                                    xLesson.WordList.Add(xTinyWordInfo);
                                }
                            }
                            catch (System.Exception)
                            {
                                Global.Error("lesson id " + jNode["lesson_id"].AsInt + " book_id "
                                    + jNode["book_id"].AsInt + " box_id " + jNode["box_id"].AsInt);
                                Global.Error("word_status" + jNode["word_status"].Value);
                            }

                        }

                    }

                }

                // A short record of box, time, book and lesson goes into LessonInBox, which is
                // sorted after all entries have been added.
                AppData.TinyLessonInfo xTinyLessonInfo = new AppData.TinyLessonInfo();
                xTinyLessonInfo.box_id = xLesson.BoxId;
                xTinyLessonInfo.study_time = xLesson.StudyTime;
                xTinyLessonInfo.book_id = xLesson.BookId;
                xTinyLessonInfo.lesson_id = xLesson.LessonId;

                // add lesson

                AppData.LessonInBox.Add(xTinyLessonInfo);

                Global.Log("LessonList- book_id:" + xLesson.BookId + " lesson_id:" + xLesson.LessonId + " box_id:" + xLesson.BoxId +
                    "study_loop:" + xLesson.StudyLoop);

                // save the last lesson size converted


                if (jNode["complete_word"].Value != "all"
                    && jNode["complete_word"].Value != "")
                {
                    Global.Log("RecordLesson - book_id:" + xLesson.BookId + " lesson_id:" + xLesson.LessonId + " box_id:" + xLesson.BoxId
                        + "study_loop:" + xLesson.StudyLoop);

                    Global.User.RecordLesson = AppData.GetLessonById(xLesson.LessonId, xLesson.BookId);
                }


            }

        }

        // Sorting and marking studyable lessons run only once, after every boxed lesson has been
        // added.
        AppData.SortLessonInBox();
        AppData.SetLessonAbleStudy();

        // Saves the account only after the full login has succeeded, so failed logins never create
        // a saved entry.
        SaveUser();

        if (Global.User.CurrentLesson == null)
        {
            Global.Log("CurrentLessonId : null");
        }
        else
        {
            Global.Log("CurrentLessonId : " + Global.User.CurrentLesson.LessonId);
        }
        Global.User.HasLogin = true;

        // A first login, as flagged by ConnectCheck, goes to the exammem scene; any other login
        // goes to main.
        if (Global.IsFirstLogin == 1)
        {
			Application.LoadLevel("exammem");
        }
        else
        {

            Application.LoadLevel("main");
        }
    }

    /// <summary>
    /// First login step: posts the URL-escaped name to userinfo.php and reads the id, salt, phone,
    /// first-login flag, online flag and active time. It blocks users who are already online,
    /// derives the hashed password, and then either shows the server's info (error 1), opens the
    /// activation panel, or starts ConnectLogin.
    /// </summary>
    IEnumerator ConnectCheck()
    {
        ShowMsg("正在加载用户记忆特征");

        string url = Global.Server + "userinfo.php";
        JSONStr pars = new JSONStr();

        pars.Add("act", "check");
        pars.Add("name", WWW.EscapeURL(Global.User.UserName));

        Global.Log("ConnectCheck:" + url + "?" + pars.ToUrlPar());
        WWW localFile = AppData.POST(url, pars);

        if (!string.IsNullOrEmpty(localFile.error))
        {
            Global.Log(localFile.error);
            modalPanel.ChoiceOne("网络连接失败(id:1020A)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }

        yield return localFile;

        Global.Log("ConnectCheck return - " + localFile.text);

        if (localFile.text.Trim() == "" || localFile.text == null)
        {
            modalPanel.ChoiceOne("网络连接失败(id:1020B)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }

        string info = "";

        JSONNode xJsonString = JSON.Parse(localFile.text.Trim());
        int errorId = xJsonString["error"].AsInt;

        // -1, -2, -3 and 2 stop with a message (2 offers quitting); 1 and 0 continue, and 1 is
        // handled again after the user data is read.
        if (errorId == -1)
        {
            modalPanel.ChoiceOne("数据库连接失败(id:10201)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId == -2)
        {
            modalPanel.ChoiceOne("参数传递错误(id:10202)，请检查网络再重新尝试", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId == -3)
        {
            modalPanel.ChoiceOne("用户不存在(id:10203)，请检查用户名并重新输入", "确定", ModalCloseFunction);
            yield break;
        }
        else if (errorId == 1)
        {

        }
        else if (errorId == 2)
        {
            info = xJsonString["info"].Value;
            modalPanel.ChoiceOne(info, "点击退出", ModalQuitFunction);
            yield break;

        }
        else if (errorId == 0)
        {
            // nothing

        }
        else
        {
            modalPanel.ChoiceOne("未知错误(id:1020X)，请重新尝试", "确定", ModalCloseFunction);
            yield break;

        }

        Global.User.UserId = xJsonString["id"].AsInt;
        Global.User.DiscuzSalt = xJsonString["salt"].Value;
        Global.User.Phone = xJsonString["phone"].Value;

        // Any value other than 1 counts as not a first login.
        if (xJsonString["firstlogin"].AsInt == 1)
        {
            Global.IsFirstLogin = 1;
        }
        else
        {
            Global.IsFirstLogin = 0;
        }

        // An online flag of 1 stops the login before the password is hashed or any panel opens.
        if (xJsonString["online"].AsInt == 1)
        {
            modalPanel.ChoiceOne("用户在线(id:1020E)，请稍后尝试", "确定", ModalCloseFunction);
            yield break;
        }

        Global.User.ActiveTime = System.Convert.ToDateTime(xJsonString["active_time"].Value);

        // The password hash is Global.Md5 of the typed password, with the salt appended to that
        // result and Global.Md5 applied again; ConnectLogin sends it and SaveUser may store it.
        Global.User.PassWord = Global.Md5(Global.Md5(iPassword.text) + Global.User.DiscuzSalt);

        // For error 1 the server's info is shown first, and confirming it runs
        // ModalContinueFunction, which applies the same activation check before logging in.
        if (errorId == 1)
        {
            info = xJsonString["info"].Value;
            modalPanel.ChoiceOne(info, "确定", ModalContinueFunction);
            yield break;
        }
        else
        {
            // load user data

            if (Global.User.ActiveTime == new DateTime(1, 1, 1, 0, 0, 0))
            {
                tPhone.text = "注册手机号:" + Global.User.Phone;
                pActive.SetActive(true);
                yield break;
            }

            StartCoroutine(ConnectLogin());
        }
    }

    /// <summary>
    /// Records the login locally. If the name matches a saved account's stored name, only that
    /// account's login time is updated. Otherwise, on the typed-name slot (or with no saved
    /// accounts) name, hashed password and time are written at index currentUserId, which then
    /// equals Count, the next free index, so the numbering Awake scans stays contiguous.
    /// </summary>
    void SaveUser()
    {
        for (int i = 0; i < TinyUserList.Count; i++)
        {
            if (Global.User.UserName == PlayerPrefs.GetString("user" + TinyUserList[i].UserLoginId + "_name"))
            {
                // The time is written with DateTime.Now.ToString(), the same text format Awake
                // parses with Convert.ToDateTime.
                PlayerPrefs.SetString("user" + TinyUserList[i].UserLoginId + "_logintime", DateTime.Now.ToString());
                return;
            }
        }

        if (TinyUserList.Count == 0 || currentUserId == TinyUserList.Count)
        {
            PlayerPrefs.SetString("user" + currentUserId + "_name", Global.User.UserName);
            PlayerPrefs.SetString("user" + currentUserId + "_password", Global.User.PassWord);
            PlayerPrefs.SetString("user" + currentUserId + "_logintime", DateTime.Now.ToString());
        }
        else
        {

            // Reached for a selected saved account whose stored name differs from
            // Global.User.UserName; it only refreshes that entry's login time.
            PlayerPrefs.SetString("user" + TinyUserList[currentUserId].UserLoginId + "_logintime", DateTime.Now.ToString());
        }
    }

    void OnQuitClick()
    {
        Global.Log("======================Application Quit===================");
        Application.Quit();
    }

    void ModalQuitFunction()
    {
        OnQuitClick();
    }

    void ModalContinueFunction()
    {
        Global.Log("ModalContinueFunction");

        // Same activation gate as in ConnectCheck: a default active time opens the activation
        // panel instead of logging in.
        if (Global.User.ActiveTime == new DateTime(1, 1, 1, 0, 0, 0))
        {
            tPhone.text = "注册手机号:" + Global.User.Phone;
            pActive.SetActive(true);
            return;
        }

        StartCoroutine(ConnectLogin());
    }

    /// <summary>
    /// Returns the file's MD5 as 32 lowercase hex characters, or null after logging if the file
    /// cannot be read; a null result differs from any non-null expected hash, so the caller
    /// downloads the file again.
    /// </summary>
    public static string BuildFileMd5(string filename)
    {
        string hashFile = null;
        try
        {
            using (FileStream fileStream = System.IO.File.OpenRead(filename))
            {
                hashFile = FormatMD5(System.Security.Cryptography.MD5.Create().ComputeHash(fileStream));
            }
        }
        catch (Exception ex)
        {
            Global.Error(ex);
        }
        return hashFile;
    }

    /// <summary>
    /// BitConverter yields text like "0A-1B-..."; removing the dashes and lowercasing gives
    /// "0a1b...", two characters per byte, to match the hash format the server sends.
    /// </summary>
    public static string FormatMD5(byte[] data)
    {
        return System.BitConverter.ToString(data).Replace("-", "").ToLower();
    }


    /// <summary>
    /// Closes the dialog and returns the screen to the login controls, so a failed step in the
    /// login flow leaves the user ready to try again.
    /// </summary>
    void ModalCloseFunction()
    {
        Global.Log("click close!");
        modalPanel.ClosePanel();
        ShowButton();
    }

    /// <summary>
    /// One saved account as read from PlayerPrefs: UserLoginId is its key index, kept apart from
    /// list position because the list is re-sorted, and PassWord holds the stored hash value.
    /// </summary>
    public class TinyUserInfo
    {
        public int UserLoginId;
        public string UserName;
        public DateTime LoginTime;
        public string PassWord;
    }
}
