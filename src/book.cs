/*
 * Lets the user pick a lexicon and a book within it, then loads that book's study record from the
 * server and returns to the main scene. Start copies the current lexicon and book ids from
 * Global.User into tmpLexiconId and tmpBookId, and every button handler edits these copies.
 * Global.User itself changes only inside LoadAndQuit, after the server answers. Each lexicon
 * button runs UnSelectLexicon, SelectLexicon and FillListBoxBook in that order, which redraws the
 * button sprites and rebuilds the book list as toggles. Checking a toggle updates tmpBookId
 * through OnBookClick, which maps the toggle's name back to an index in tmpBookList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class book : MonoBehaviour
{
    /// <summary>
    /// Lexicon ids passed to SelectLexicon and compared with LexiconId on book entries; each id
    /// maps to one of the buttons below.
    /// </summary>
    private const int LEXICON_JUNIOR = 1;
    private const int LEXICON_SENIOR = 2;
    private const int LEXICON_FREE = 3;
    private const int LEXICON_CET4 = 4;
    private const int LEXICON_PRIMARY = 5;
    private const int LEXICON_CET6 = 6;
    private const int LEXICON_POST = 7;
    private const int LEXICON_IELTS = 8;
    private const int LEXICON_TOEFL = 9;

    public GameObject ListBox;
    public Button bOk;
    public Button bCancel;
    public Button bFree;
    public Button bPrimary;
    public Button bJunior;
    public Button bSenior;
    public Button bCet4;
    public Button bCet6;
    public Button bToefl;
    public Button bPost;
    public Button bIelts;

    public GameObject listView;
    /// <summary>
    /// Working selection edited by the buttons and toggles. It is copied into Global.User only
    /// after LoadAndQuit gets a good server reply, so Cancel leaves the user's saved choice
    /// untouched.
    /// </summary>
    private int tmpLexiconId;
    private int tmpBookId;
    /// <summary>
    /// Books shown in the list, in row order; a toggle named itemN refers to entry N.
    /// </summary>
    private List<AppData.BookInfo> tmpBookList = new List<AppData.BookInfo>();
    public ToggleGroup tgBook;
    private ModalWaitting modalWaitting;
    private ModalPanel modalPanel;

    void Start()
    {
        Global.Log("start");

        // 当前本在界面上的ListBox上无法创建ListItem， 无法动态绑定函数。
        // 所以改为一个全局的Panel prefab work around
        modalPanel = ModalPanel.Instance();

        modalWaitting = ModalWaitting.Instance();

        bIelts.enabled = false;    // 暂时隐藏ielts, 因为ielts的题型朗读听力不兼容认知题型

        tmpBookId = Global.User.CurrentBookId;
        tmpLexiconId = Global.User.CurrentLexiconId;
        bOk.onClick.AddListener(OnOkClick);
        bCancel.onClick.AddListener(OnCancelClick);
        bFree.onClick.AddListener(OnFreeClick);
        bPrimary.onClick.AddListener(OnPrimaryClick);
        bJunior.onClick.AddListener(OnJuniorClick);
        bSenior.onClick.AddListener(OnSeniorClick);
        bCet4.onClick.AddListener(OnCet4Click);
        bCet6.onClick.AddListener(OnCet6Click);
        bToefl.onClick.AddListener(OnToeflClick);
        bPost.onClick.AddListener(OnPostClick);
        bIelts.onClick.AddListener(OnIeltsClick);
        // All buttons are reset before one is marked selected; in the reverse order the reset
        // would overwrite the selected sprite. SelectLexicon also sets tmpLexiconId, which
        // FillListBoxBook filters on.
        UnSelectLexicon();
        SelectLexicon(tmpLexiconId);
        FillListBoxBook();
    }

    void FillListBoxBook()
    {
        // Rebuilds the list from scratch: old toggles are found by tag and destroyed, then rows
        // are created for the lexicon in tmpLexiconId.
        tmpBookList.Clear();

        // clear items
        GameObject[] oldItems = GameObject.FindGameObjectsWithTag("item");
        Global.Log(oldItems.Length);
        foreach (var item in oldItems)
        {
            Destroy(item);
        }

        // current book is first item in scrollview                  
        if (Global.User.CurrentBookId != 0)     // 表示 当前是空表，没有任何book可选
        {
            // The current book goes first, but only when it belongs to the lexicon being viewed.
            // Unlike the books added in the loop below, it is not checked for UserPermission.
            var item = AppData.GetBookById(Global.User.CurrentBookId);
            if( item.LexiconId == tmpLexiconId)        // 通常当前book的词库和当前词库一样，但用户点击final test后用特别情况
                tmpBookList.Add(item);
        }
        // book in current lexicon
        for (int i = 0; i < AppData.BookList.Count; i++)
        {
            // Adds the other books of this lexicon that the user has permission for, skipping the
            // current book so it is not listed twice; the order follows AppData.BookList.
            if (AppData.BookList[i].BookId != Global.User.CurrentBookId && AppData.BookList[i].LexiconId == tmpLexiconId&& AppData.BookList[i].UserPermission)
                tmpBookList.Add(AppData.BookList[i]);
        }

        // scrollview 调整大小
        listView.GetComponent<RectTransform>().sizeDelta = new Vector2(550, tmpBookList.Count * 60);
        // scrollview 添加 item
        for( int i = 0; i < tmpBookList.Count; i++)
        {
            // Rows are 60 units apart to match the content height set above. For example, 5 books
            // give a 300-unit list with rows at y 0 down to -240. OnBookClick parses the itemN
            // name back into an index.
            AddItem(i, "item" +i.ToString(), tmpBookList[i].BookName);
        }

        // AddItem switches row 0 on without firing its listener, so that row's book is copied into
        // tmpBookId here. When the list is empty, tmpBookId keeps its previous value.
        if (tmpBookList.Count > 0)
        {
            var book = tmpBookList[0];  // 取出最上面一条
            tmpBookId = book.BookId;    // 在还没有选取书本情况下，如果最上面一条是current book,此值也会自动被复制一次
        }
        Global.Log("lexicon: " + tmpLexiconId + "  bookId:" + tmpBookId);
    }

    
    void AddItem(int index, string name, string text)
    {
        // 这个地方使用Resources.Load就能加载了
        var toggle = Instantiate(Resources.Load<Toggle>("ListItem"));
        toggle.name = name;
        toggle.GetComponentInChildren<Text>().text = text;
        // The position is set while the toggle has no parent. SetParent with worldPositionStays
        // false then keeps these values as local ones, so row 2 sits at local y -120 inside
        // listView.
        toggle.GetComponent<RectTransform>().position = new Vector3(0, index * -60);  // 面板上的item仍要更改位置
        toggle.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        toggle.GetComponent<RectTransform>().SetParent(listView.transform.GetComponent<RectTransform>(), false);    // 符合modal_item结构

        // Only the top row starts checked, which matches the tmpBookId chosen in FillListBoxBook.
        if (index == 0)         // 第一个是当前book,那么点亮单选框。
            toggle.isOn = true;
        else
            toggle.isOn = false; 
        // The listener is attached after isOn is set, so the initial check does not call
        // OnBookClick. The isOn test ignores the event raised when the group switches a toggle off
        // and acts only for the newly checked one.
        toggle.onValueChanged.AddListener((bool a) =>
        {
            if (toggle.isOn)
                OnBookClick(toggle.name);
        }

        );
        toggle.group = tgBook;       // 绑定组，使Toggle能够互斥
    }

    void OnBookClick(string name)
    {
        Global.Log("OnBookClick: " +name);
        // Strips the four-character item prefix, so a toggle named item3 selects tmpBookList[3]. A
        // name in any other form makes int.Parse throw.
        int index = int.Parse(name.Substring(4));
        var book = tmpBookList[index];
        tmpBookId = book.BookId;
        Global.Log("lexicon: " + tmpLexiconId + "  bookId:" + tmpBookId);

    }

    void OnFreeClick()
    {
        UnSelectLexicon();                      // 先取消选中所有， 然后重新选中
        SelectLexicon(LEXICON_FREE);
        FillListBoxBook();
    }

    void OnPrimaryClick()
    {
        UnSelectLexicon();                      // 先取消选中所有， 然后重新选中
        SelectLexicon(LEXICON_PRIMARY);
        FillListBoxBook();
    }

    void OnJuniorClick()
    {
        UnSelectLexicon();                      // 先取消选中所有， 然后重新选中
        SelectLexicon(LEXICON_JUNIOR);
        FillListBoxBook();
    }

    void OnSeniorClick()
    {
        UnSelectLexicon();                      // 先取消选中所有， 然后重新选中
        SelectLexicon(LEXICON_SENIOR);
        FillListBoxBook();
    }

    void OnCet4Click()
    {
        UnSelectLexicon();
        SelectLexicon(LEXICON_CET4);
        FillListBoxBook();
    }

    void OnCet6Click()
    {
        UnSelectLexicon();                      // 先取消选中所有， 然后重新选中
        SelectLexicon(LEXICON_CET6);
        FillListBoxBook();
    }

    void OnToeflClick()
    {
        UnSelectLexicon();
        SelectLexicon(LEXICON_TOEFL);
        FillListBoxBook();
    }

    void OnPostClick()
    {
        UnSelectLexicon();                      // 先取消选中所有， 然后重新选中
        SelectLexicon(LEXICON_POST);
        FillListBoxBook();
    }

    void OnIeltsClick()
    {
        UnSelectLexicon();                      // 先取消选中所有， 然后重新选中
        SelectLexicon(LEXICON_IELTS);
        FillListBoxBook();
    }

    // 根据权限以及当前选择，重绘界面
    void UnSelectLexicon()
    {
        bFree.image.overrideSprite = Resources.Load<Sprite>("book/bookfree");
        if (Global.User.EnablePrimary == 0)
        {
            bPrimary.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bPrimary.enabled = false;
        }
        else
        {
            bPrimary.image.overrideSprite = Resources.Load<Sprite>("book/bookprimary");
            bPrimary.enabled = true;
        }
        if (Global.User.EnableJunior == 0)
        {
            bJunior.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bJunior.enabled = false;
        }
        else
        {
            bJunior.image.overrideSprite = Resources.Load<Sprite>("book/bookjunior");
            bJunior.enabled = true;
        }
        if (Global.User.EnableSenior == 0)
        {
            bSenior.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bSenior.enabled = false;
        }
        else
        {
            bSenior.image.overrideSprite = Resources.Load<Sprite>("book/booksenior");
            bSenior.enabled = true;
        }
        if (Global.User.EnableCet4 == 0)
        {
            bCet4.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bCet4.enabled = false;
        }
        else
        {
            bCet4.image.overrideSprite = Resources.Load<Sprite>("book/bookcet4");
            bCet4.enabled = true;
        }
        if (Global.User.EnableCet6 == 0)
        {
            bCet6.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bCet6.enabled = false;
        }
        else
        {
            bCet6.image.overrideSprite = Resources.Load<Sprite>("book/bookcet6");
            bCet6.enabled = true;
        }
        if (Global.User.EnableToefl == 0)
        {
            bToefl.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bToefl.enabled = false;
        }
        else
        {
            bToefl.image.overrideSprite = Resources.Load<Sprite>("book/booktoefl");
            bToefl.enabled = true;
        }
        if (Global.User.EnablePost == 0)
        {
            bPost.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bPost.enabled = false;
        }
        else
        {
            bPost.image.overrideSprite = Resources.Load<Sprite>("book/bookpost");
            bPost.enabled = true;
        }
        if (Global.User.EnableIelts == 0)
        {
            bIelts.image.overrideSprite = Resources.Load<Sprite>("book/bookdisable");
            bIelts.enabled = false;
        }
        else
        {
            bIelts.image.overrideSprite = Resources.Load<Sprite>("book/bookielts");
            bIelts.enabled = false;    // 暂时隐藏ielts, 见Start
        }
    }
    // 先取消选中所有， 然后重新选中
    void SelectLexicon(int LexiconId)     // 选中当前词库，并改变到选中图
    {
        // Stored even when no button matches the id. Such an id still drives FillListBoxBook, but
        // every sprite stays in its unselected state.
        tmpLexiconId = LexiconId;
        if (LexiconId == LEXICON_FREE)
        {
            bFree.image.overrideSprite = Resources.Load<Sprite>("book/bookfree_select");
        }
        if (LexiconId == LEXICON_PRIMARY)
        {
            bPrimary.image.overrideSprite = Resources.Load<Sprite>("book/bookprimary_select");
        }
        if (LexiconId == LEXICON_JUNIOR)
        {
            bJunior.image.overrideSprite = Resources.Load<Sprite>("book/bookjunior_select");
        }
        if (LexiconId == LEXICON_SENIOR)
        {
            bSenior.image.overrideSprite = Resources.Load<Sprite>("book/booksenior_select");
        }
        if (LexiconId == LEXICON_CET4)
        {
            bCet4.image.overrideSprite = Resources.Load<Sprite>("book/bookcet4_select");
        }
        if (LexiconId == LEXICON_CET6)
        {
            bCet6.image.overrideSprite = Resources.Load<Sprite>("book/bookcet6_select");
        }
        if (LexiconId == LEXICON_TOEFL)
        {
            bToefl.image.overrideSprite = Resources.Load<Sprite>("book/booktoefl_select");
        }
        if (LexiconId == LEXICON_POST)
        {
            bPost.image.overrideSprite = Resources.Load<Sprite>("book/bookpost_select");
        }
        if (LexiconId == LEXICON_IELTS)
        {
            bIelts.image.overrideSprite = Resources.Load<Sprite>("book/bookielts_select");
        }
    }

    void OnOkClick()
    {
        // The waiting panel stays up until the scene changes, or until ModalFailCloseFunction
        // closes it after an error.
        modalWaitting.Show("正在加载数据...");
        StartCoroutine(LoadAndQuit());
    }

    IEnumerator LoadAndQuit()
    {
        // Posts the login fields, the chosen book and the client version to the study endpoint as
        // a load request.
        string url = Global.Server + "userstudy.php";
        SimpleJSON.JSONStr json = new SimpleJSON.JSONStr();
        json.Add("act", "load");
        json.Add("id", Global.User.UserId.ToString());
        json.Add("pwd", Global.User.PassWord);      
        json.Add("book", tmpBookId.ToString());
        json.Add("major_ver", Global.MajorVer.ToString());
        json.Add("minor_ver", Global.MinorVer.ToString());
        json.Add("revision_ver", Global.RevisionVer.ToString());
        json.Add("client_type", Global.ClinetType.ToString());
        Global.Log("LoadAndQuit:" + url);
        WWW req = AppData.POST(url, json);
        yield return req;
        // On a network error nothing in Global.User has changed yet, so after closing the dialog
        // the user can retry with the same selection.
        if (!string.IsNullOrEmpty(req.error))
        {
            modalPanel.ChoiceOne("网络连接失败，请检查网络再重新尝试", "确定", ModalFailCloseFunction);
            yield break;
        }
        Global.Log("LoadAndQuit Return:" + req.text);

        // From here on Global.User holds the new lexicon and book and the lesson box is empty,
        // even if the record load below returns -1.
        Global.User.CurrentLexiconId = tmpLexiconId;
        Global.User.CurrentBookId = tmpBookId;
        AppData.LessonInBox.Clear();              // 清空框内所有lesson
        Global.User.CurrentLesson = null;     // 切换book后引起当前lesson引用为空， 直接设为空

        if (Global.LoadBookRecord(req.text) == -1)      // 该函数会自动更新当前课，下标等等。
        {
            modalPanel.ChoiceOne("加载学习记录失败，请重新尝试", "确定", ModalFailCloseFunction);
            yield break;
        }

        // Sorting and state updates run on the lessons that LoadBookRecord placed in the box,
        // before the main scene reads them.
        AppData.SortLessonInBox();
        AppData.SetLessonAbleStudy();           // 将学习到的lesson设为可学习， 将处于学习中的lesson至为可学习状态

        Application.LoadLevel("main");
    }

    void OnCancelClick()
    {
        // Leaves without saving, so tmpLexiconId and tmpBookId are dropped.
        Application.LoadLevel("main");
    }
    void ModalFailCloseFunction()
    {
        // Error dialog callback: closes both overlays and stays on this screen so the user can
        // press OK again.
        Global.Log("click FailClose!");

        modalWaitting.ClosePanel();
        modalPanel.ClosePanel();
    }



}
