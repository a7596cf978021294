/*
 * Looks up a typed word in AppData.WordList and shows its spelling, pronunciation, explanation and
 * up to two example sentences. The search button and the Return key handled in Update both lead to
 * OnSearchClick. It first tries an exact match on the trimmed input, then a case-insensitive one,
 * and takes the first hit in list order. When nothing matches, the tip text is shown instead of
 * the word panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class dict : MonoBehaviour {
    public Button bBack;
    public InputField iWord;
    public Button bSearch;
    public Text tTip;
    public GameObject pWord;    // 查询出的词型panel
    public Text tWord;
    public Text tIpa;
    public Text tExplain;
    public Text tSen1;
    public Text tSen2;

    void Awake()
    {
        bBack.onClick.AddListener(OnBackClick);
        bSearch.onClick.AddListener(OnSearchClick);

        // Before any search only the tip is visible.
        tTip.gameObject.SetActive(true);  
        pWord.SetActive(false);
    }

    void OnBackClick()
    {
        Application.LoadLevel("main");
    }

    void OnSearchClick()
    {
        // Fields are cleared first so nothing from an earlier word remains, such as a second
        // sentence when the new word has only one.
        tWord.text = "";
        tIpa.text = "";
        tExplain.text = "";
        tSen1.text = "";
        tSen2.text = "";


        foreach (var item in AppData.WordList)          // 先查整词匹配的， 后查转成小写后匹配的
        {
            if (item.Word == iWord.text.Trim())
            {
                tWord.text = item.Word;
                // Each non-empty pronunciation variant is bracketed, UK first: UK a and US b give
                // [a] [b], while only US b gives [b].
                if (item.Ipauk == "" && item.Ipaus == "")
                {
                    tIpa.text = "";
                }
                else if (item.Ipauk == "")
                {
                    tIpa.text = "[" + item.Ipaus + "]";
                }
                else if (item.Ipaus == "")
                {
                    tIpa.text = "[" + item.Ipauk + "]";
                }
                else
                {
                    tIpa.text = "[" + item.Ipauk + "] [" + item.Ipaus + "]";
                }
                tExplain.text = item.Explain;
                // Each sentence shows English above Chinese; words with fewer than two sentences
                // leave the spare fields empty.
                if (item.SenList.Count > 0)
                {
                    tSen1.text = item.SenList[0].Eng + "\n" + item.SenList[0].Chn;        
                }
                if (item.SenList.Count > 1)
                {
                    tSen2.text = item.SenList[1].Eng + "\n" + item.SenList[1].Chn;
                }
                pWord.SetActive(true);
                tTip.gameObject.SetActive(false);
                return;
            }
        }
        // Case-insensitive fallback, reached only when no exact match exists, so Apple and apple
        // stay distinct when both are listed.
        foreach (var item in AppData.WordList)          // 先查整词匹配的， 后查转成小写后匹配的
        {
            if (item.Word.ToLower() == iWord.text.Trim().ToLower() )
            {
                tWord.text = item.Word;
                if (item.Ipauk == "" && item.Ipaus == "")
                {
                    tIpa.text = "";
                }
                else if (item.Ipauk == "")
                {
                    tIpa.text = "[" + item.Ipaus + "]";
                }
                else if (item.Ipaus == "")
                {
                    tIpa.text = "[" + item.Ipauk + "]";
                }
                else
                {
                    tIpa.text = "[" + item.Ipauk + "] [" + item.Ipaus + "]";
                }
                tExplain.text = item.Explain;
                if (item.SenList.Count > 0)
                {
                    tSen1.text = item.SenList[0].Eng + "\n" + item.SenList[0].Chn;
                }
                if (item.SenList.Count > 1)
                {
                    tSen2.text = item.SenList[1].Eng + "\n" + item.SenList[1].Chn;
                }
                pWord.SetActive(true);
                tTip.gameObject.SetActive(false);
                return;
            }
        }
        pWord.SetActive(false);
        tTip.gameObject.SetActive(true);
        tTip.text = "没有找到";
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))       // 收到回车键，触发查询
            OnSearchClick();
        // Tab puts focus back on the input field.
        if (Input.GetKeyDown(KeyCode.Tab))
            iWord.Select();
    }

}
