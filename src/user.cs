/*
 * Learner profile screen with three tabs. Start fills the profile texts from Global.User, wires
 * the tab and back buttons, and starts LoadUserData. That coroutine posts the user's id and
 * password to the server and copies the JSON statistics into the school, class and user fields. It
 * then calls ShowUserData, which writes the comparison texts, sizes the bar images on one shared
 * scale and builds the pie through CreatePieChart. The tab handlers only swap sprites and panel
 * visibility, tracked by tabIndex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class user : MonoBehaviour
{
    public Image iAvatar;
    public Text tTitle;
    public Text tName;
    public Text tNick;
    public Text tGrain;
    public Text tSex;
    public Text tBirthday;
    public Text tSchool;
    public Text tContact;
    public Text tIntro;
    public Text tTeacher;
    public Button bBack;
    public Button bUser;
    public Button bChart1;
    public Button bChart2;
    public Text tChart1;
    public Text tChart2;
    public GameObject pUser;
    public GameObject pChart1;
    public GameObject pChart2;
    public GameObject pChart1Pie1;
    public Image iBar1School1;
    public Image iBar1School2;
    public Image iBar1Class1;
    public Image iBar1Class2;
    public Image iBar1User1;
    public Image iBar1User2;
    /// <summary>
    /// Fetched in Start and used by LoadUserData to cover the screen while the request runs.
    /// </summary>
    private ModalWaitting modalWaitting;
    /// <summary>
    /// Selected tab: 0 is the profile, 1 the word chart, 2 the time chart. It starts at 0, matching
    /// the panels Start makes visible.
    /// </summary>
    private int tabIndex;
    /// <summary>
    /// A school id of 0 after loading makes ShowUserData show only the user's own figures.
    /// </summary>
    private int school_id = 0;
    private int class_id = 0;
    /// <summary>
    /// Three parallel blocks of statistics (school average, class average, this user), each filled
    /// by LoadUserData from the JSON key of the same name; the *_sec values are seconds and are
    /// shown as whole minutes.
    /// </summary>
    private int school_valid_sec = 0;
    private int school_valid_white = 0;
    private int school_valid_yellow = 0;
    private int school_valid_green = 0;
    private int school_valid_blue = 0;
    private int school_study_sec = 0;
    private float school_assist_memory_value = 0.0f;
    private float school_memory_index = 0.0f;
    private int school_study_word = 0;
    private int school_complete_word = 0;
    private float school_effi = 0.0f;
    private float school_focus = 0f;
    private int class_valid_sec = 0;
    private int class_valid_white = 0;
    private int class_valid_yellow = 0;
    private int class_valid_green = 0;
    private int class_valid_blue = 0;
    private int class_study_sec = 0;
    private float class_assist_memory_value = 0.0f;
    private float class_memory_index = 0.0f;
    private int class_study_word = 0;
    private int class_complete_word = 0;
    private float class_effi = 0.0f;
    private float class_focus = 0f;
    private int valid_sec = 0;
    private int valid_white = 0;
    private int valid_yellow = 0;
    private int valid_green = 0;
    private int valid_blue = 0;
    private int study_sec = 0;
    private float assist_memory_value = 0.0f;
    private float memory_index = 0.0f;
    private int study_word = 0;
    private int complete_word = 0;
    private float effi = 0.0f;
    private float focus = 0f;
    // Use this for initialization
    void Start()
    {
        // Must be set before LoadUserData starts below, because that coroutine calls Show on it.
        modalWaitting = ModalWaitting.Instance();
        bBack.onClick.AddListener(OnBackClick);
        bUser.onClick.AddListener(OnUserClick);
        bChart1.onClick.AddListener(OnChart1Click);
        bChart2.onClick.AddListener(OnChart2Click);
        tTitle.text = Global.User.Level + " " + Global.User.Title;
        tName.text = Global.User.UserName;
        tNick.text = Global.User.NickName;
        tGrain.text = Global.User.Grains.ToString();
        // Sex 1 and 2 select the two labels; any other value leaves the field blank.
        if (Global.User.Sex == 1) {
            tSex.text = "男";
        } else if (Global.User.Sex == 2) {
            tSex.text = "女";
        } else {
            tSex.text = "";
        }
        // Only the date part is shown, in year/month/day order.
        tBirthday.text = Global.User.Birthday.Date.ToString("yyyy/MM/dd");
        tSchool.text = Global.User.Company;
        tContact.text = "";
        tIntro.text = Global.User.Intro;
        tTeacher.text = "";
        // The initial state equals what OnUserClick sets: profile tab highlighted, both chart
        // panels hidden.
        bUser.image.overrideSprite = Resources.Load<Sprite>("user/tabNormal");
        bChart1.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
        bChart2.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
        pUser.SetActive(true);
        pChart1.SetActive(false);
        pChart2.SetActive(false);
        // Started by name, so the string must match the coroutine's method name.
        StartCoroutine("LoadUserData");
    }
    private void OnUserClick()
    {
        // Clicking the tab that is already active does nothing; OnChart1Click and OnChart2Click
        // follow the same pattern for tabs 1 and 2.
        if (tabIndex != 0) {
            bUser.image.overrideSprite = Resources.Load<Sprite>("user/tabNormal");
            bChart1.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
            bChart2.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
            tabIndex = 0;
            pUser.SetActive(true);
            pChart1.SetActive(false);
            pChart2.SetActive(false);
        }
    }
    private void OnChart1Click()
    {
        if (tabIndex != 1) {
            bUser.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
            bChart1.image.overrideSprite = Resources.Load<Sprite>("user/tabNormal");
            bChart2.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
            tabIndex = 1;
            pUser.SetActive(false);
            pChart1.SetActive(true);
            pChart2.SetActive(false);
        }
    }
    private void OnChart2Click()
    {
        if (tabIndex != 2) {
            bUser.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
            bChart1.image.overrideSprite = Resources.Load<Sprite>("user/tabDisable");
            bChart2.image.overrideSprite = Resources.Load<Sprite>("user/tabNormal");
            tabIndex = 2;
            pUser.SetActive(false);
            pChart1.SetActive(false);
            pChart2.SetActive(true);
        }
    }
    /// <summary>
    /// Renders both chart tabs from the loaded fields. With no school (school_id 0) it shows the
    /// user's figures only and collapses the school and class bars to zero width. Otherwise it
    /// lists user, class and school side by side. All bars drawn in one call share one scale, so
    /// their lengths are comparable.
    /// </summary>
    private void ShowUserData()
    {
        // 数据：
        if (school_id == 0) {
            // The total-words line prints complete and study counts as two separate numbers joined
            // by " + ", not as a computed sum.
            tChart1.text = "用户掌握的单词数：" + complete_word +
                "\n用户所学的全部单词数：" + complete_word + " + " + study_word +
                "\n\n学习效率(平均每小时掌握单词数)" +
                "\n用户的学习效率指数：" + effi;
            // 饼状图：
            CreatePieChart(pChart1Pie1, study_word, complete_word);
            // tab2
            int user_valid_min = valid_sec / 60;
            // Integer division truncates, so 119 seconds shows as 1 minute.
            int user_study_min = study_sec / 60;
            tChart2.text = "用户总有效时间(分钟)：" + user_valid_min +
                "\n\n用户总学习时间(分钟)：" + user_study_min +
                "\n\n用户专注度(满值100)：" + focus +
                "\n\n";
            // 柱状图：
            int[] tmpSecArray = { valid_sec, study_sec };
            // The longer of the two times sets the scale.
            int maxSec = tmpSecArray[0];
            for (int i = 1; i < tmpSecArray.Length; ++i) {
                if (tmpSecArray[i] > maxSec) {
                    maxSec = tmpSecArray[i];
                }
            }
            // 20% headroom, so the longest bar fills about 5/6 of the 447-unit width. For example,
            // valid 3000 and study 5000 give maxSec 6000 and bar widths of 223.5 and 372.5.
            maxSec = (int)(maxSec * 1.2);
            float user_valid = 0;
            // With both times at zero, maxSec stays 0; the guard avoids dividing by zero and
            // leaves the bar at zero width.
            if (maxSec != 0) {
                user_valid = ((float)valid_sec / maxSec) * 447f;
            }
            float user_study = 0;
            if (maxSec != 0) {
                user_study = ((float)study_sec / maxSec) * 447f;
            }

            // Without a school, the comparison bars are hidden by zero width; the height stays 30.
            iBar1School1.GetComponent<RectTransform>().sizeDelta = new Vector2(
                0,
                30f
            );
            iBar1School2.GetComponent<RectTransform>().sizeDelta = new Vector2(
                0,
                30f
            );
            iBar1Class1.GetComponent<RectTransform>().sizeDelta = new Vector2(
                0,
                30f
            );
            iBar1Class2.GetComponent<RectTransform>().sizeDelta = new Vector2(
                0,
                30f
            );
            iBar1User1.GetComponent<RectTransform>().sizeDelta = new Vector2(
                user_valid,
                30f
            );
            iBar1User2.GetComponent<RectTransform>().sizeDelta = new Vector2(
                user_study,
                30f
            );

        } else {
            // Class and school figures are server averages, printed next to the user's.
            tChart1.text = "用户掌握的单词数：" + complete_word +
                "\n用户所学的全部单词数：" + complete_word + " + " + study_word +
                "\n\n本班平均掌握的单词数：" + class_complete_word +
                "\n本班平均所学的全部单词数：" + class_complete_word + " + " + class_study_word +
                "\n\n本校平均掌握的单词数：" + school_complete_word +
                "\n本校平均所学的全部单词数：" + school_complete_word + " + " + school_study_word +
                "\n\n学习效率(平均每小时掌握单词数)" +
                "\n用户的学习效率指数：" + effi +
                "\n本班的平均学习效率指数：" + class_effi +
                "\n本校平均的学习效率指数：" + school_effi;
            // 饼状图：
            CreatePieChart(pChart1Pie1, study_word, complete_word);
            // tab2
            int user_valid_min = valid_sec / 60;
            int class_valid_min = class_valid_sec / 60;
            int school_valid_min = school_valid_sec / 60;
            int user_study_min = study_sec / 60;
            int class_study_min = class_study_sec / 60;
            int school_study_min = school_study_sec / 60;
            tChart2.text = "用户总有效时间(分钟)：" + user_valid_min +
                "\n本班平均总有效时间(分钟)：" + class_valid_min +
                "\n本校平均总有效时间(分钟)：" + school_valid_min +
                "\n\n用户总学习时间(分钟)：" + user_study_min +
                "\n本班平均学习时间(分钟)：" + class_study_min +
                "\n本校平均学习时间(分钟)：" + school_study_min +
                "\n\n用户专注度(满值100)：" + focus +
                "\n本班平均专注度(满值100)：" + class_focus +
                "\n本校平均专注度(满值100)：" + school_focus +
                "\n\n";
            // 柱状图：
            int[] tmpSecArray = { school_valid_sec, school_study_sec, class_valid_sec, class_study_sec, valid_sec, study_sec };
            // Maximum over all six times, so school, class and user bars share one scale. If the
            // school's study time is largest, the user's bars come out shorter than they would in
            // the no-school view.
            int maxSec = tmpSecArray[0];
            for (int i = 1; i < tmpSecArray.Length; ++i) {
                if (tmpSecArray[i] > maxSec) {
                    maxSec = tmpSecArray[i];
                }
            }
            // Same 1.2 headroom; the int cast truncates, so a maximum of 4 seconds gives 4, not
            // 4.8.
            maxSec = (int)(maxSec * 1.2);
            float school_valid = 0;
            if (maxSec != 0) {
                school_valid = ((float)school_valid_sec / maxSec) * 447f;
            }
            float school_study = 0;
            if (maxSec != 0) {
                school_study = ((float)school_study_sec / maxSec) * 447f;
            }
            float class_valid = 0;
            if (maxSec != 0) {
                class_valid = ((float)class_valid_sec / maxSec) * 447f;
            }
            float class_study = 0;
            if (maxSec != 0) {
                class_study = ((float)class_study_sec / maxSec) * 447f;
            }
            float user_valid = 0;
            if (maxSec != 0) {
                user_valid = ((float)valid_sec / maxSec) * 447f;
            }
            float user_study = 0;
            if (maxSec != 0) {
                user_study = ((float)study_sec / maxSec) * 447f;
            }

            iBar1School1.GetComponent<RectTransform>().sizeDelta = new Vector2(
                school_valid,
                30f
            );
            iBar1School2.GetComponent<RectTransform>().sizeDelta = new Vector2(
                school_study,
                30f
            );
            iBar1Class1.GetComponent<RectTransform>().sizeDelta = new Vector2(
                class_valid,
                30f
            );
            iBar1Class2.GetComponent<RectTransform>().sizeDelta = new Vector2(
                class_study,
                30f
            );
            iBar1User1.GetComponent<RectTransform>().sizeDelta = new Vector2(
                user_valid,
                30f
            );
            iBar1User2.GetComponent<RectTransform>().sizeDelta = new Vector2(
                user_study,
                30f
            );
        }
    }
    /// <summary>
    /// Draws a two-slice pie as two mesh sectors parented under panel. Slice angles are
    /// proportional to value1 and value2. Each slice is a triangle fan with one triangle per whole
    /// degree, starting at 30 degrees and running clockwise.
    /// </summary>
    private void CreatePieChart(GameObject panel, float value1, float value2, float radius = 140f)
    {
        Global.Log("CreatePieChart - value1 : " + value1 + " value2 : " + value2);
        // There is nothing to draw when both values are zero; this also keeps total from being 0
        // in the divisions below.
        if (value1 + value2 == 0) {
            return;
        }
        // Start angle in radians. It is not reset between the two sectors, so the second sector
        // continues clockwise after the first.
        float angleStart = 30f * Mathf.PI / 180;
        float total = value1 + value2;
        List<float> degrees = new List<float>();
        // For example, study_word 30 and complete_word 10 give a total of 40 and slices of 270 and
        // 90 degrees.
        degrees.Add((value1 / total) * 360f);
        degrees.Add((value2 / total) * 360f);
        List<Color> colors = new List<Color>();
        colors.Add(new Color(1f, 0.4509f, 0.2509f));
        colors.Add(new Color(0.2509f, 0.7254f, 1f));
        for (int k = 0; k < 2; k++) {

            GameObject go = new GameObject("Sector");
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchoredPosition3D = new Vector3(0, 0, -1);
            MeshFilter mf = go.AddComponent<MeshFilter>();

            // Whole degrees of the slice, truncated (89.7 becomes 89); this is also the triangle
            // count.
            int cnt = (int)degrees[k];

            Mesh mesh = new Mesh();
            // The centre plus cnt + 1 rim points, so 270 degrees gives 272 vertices. A slice under
            // one degree gets cnt 0, two vertices and no triangles, so it does not show.
            Vector3[] vertices = new Vector3[cnt + 3 - 1];
            vertices[0] = new Vector2(0, 0);
            float radians = 3.1415926f / 180 * degrees[k];
            float radian = 0;
            // Angle step per triangle, so the rim points still span the exact slice angle even
            // though cnt was truncated; the guard avoids dividing by zero.
            if (cnt != 0) { radian = radians / cnt; }
            for (var i = 1; i < vertices.Length; i++)
            {
                // Rim point at radius from the centre; subtracting the step moves clockwise.
                vertices[i] = new Vector3(Mathf.Cos(angleStart) * radius, Mathf.Sin(angleStart) * radius, 0f);
                angleStart -= radian;
            }
            // The next slice starts at this slice's last rim point.
            angleStart += radian;

            // Fan layout: triangle n is (centre, rim n, rim n+1). For 270 triangles the last one
            // uses vertices 0, 270 and 271, the final rim point.
            int[] triangles = new int[cnt * 3];
            int j = 0, m = 1;
            while (j < triangles.Length)
            {
                triangles[j] = 0;
                triangles[j + 1] = m;
                triangles[j + 2] = m + 1;
                j = j + 3;
                m = m + 1;
            }
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            Vector2[] uvs = new Vector2[vertices.Length];
            for (int kk = 0; kk < uvs.Length; kk++)
            {
                // UVs are the vertex x and y in local units, not scaled to 0–1.
                uvs[kk] = new Vector2(vertices[kk].x, vertices[kk].y);
            }
            mesh.uv = uvs;
            mf.mesh = mesh;

            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.material.shader = Shader.Find("UI/Default");
            meshRenderer.material.color = colors[k];

            // worldPositionStays false keeps the local position set above, so the sector sits
            // centred on the panel at z -1.
            rt.SetParent(panel.GetComponent<RectTransform>(), false);

        }
    }
    /// <summary>
    /// Fetches the statistics, fills the fields and renders them; every early exit closes the
    /// waiting panel first.
    /// </summary>
    IEnumerator LoadUserData()
    {
        modalWaitting.Show("");
        JSONStr json = new JSONStr();
        // Request body: act "load" plus the user's id and password from Global.User.
        json.Add("act", "load");
        json.Add("id", Global.User.UserId.ToString());
        json.Add("pwd", Global.User.PassWord);
        string url = Global.Server + "userdata.php";
        Global.Log("LoadUserData:" + url);
        WWW www = AppData.POST(url, json);
        if (! string.IsNullOrEmpty(www.error)) {
            modalWaitting.ClosePanel();
            yield break;
        }
        // Waits for the POST to finish before the reply text is read.
        yield return www;
        Global.Log("LoadUserData return : " + www.text.Trim());
        if (www.text.Trim() == "" || www.text == null) {
            modalWaitting.ClosePanel();
            yield break;
        }
        JSONNode root = null;
        try { root = JSON.Parse(www.text.Trim()); } catch (System.Exception) { }
        // A reply that is not JSON or any non-zero error code abandons the load, leaving every
        // statistic at its previous value and ShowUserData uncalled.
        int error = root == null ? -1 : root["error"].AsInt;
        if (error != 0) {
            modalWaitting.ClosePanel();
            yield break;
        }
        // Assignments run in order. If one throws, the fields before it keep their new values and
        // the rest keep their old ones; the exception is only logged.
        try {
            school_id = root["school_id"].AsInt;
            class_id = root["class_id"].AsInt;
            school_valid_sec = root["school_valid_sec"].AsInt;
            school_valid_white = root["school_valid_white"].AsInt;
            school_valid_yellow = root["school_valid_yellow"].AsInt;
            school_valid_green = root["school_valid_green"].AsInt;
            school_valid_blue = root["school_valid_blue"].AsInt;
            school_study_sec = root["school_study_sec"].AsInt;
            school_assist_memory_value = root["school_assist_memory_value"].AsFloat;
            school_memory_index = root["school_memory_index"].AsFloat;
            school_study_word = root["school_study_word"].AsInt;
            school_complete_word = root["school_complete_word"].AsInt;
            school_effi = root["school_effi"].AsFloat;
            school_focus = root["school_focus"].AsFloat;
            class_valid_sec = root["class_valid_sec"].AsInt;
            class_valid_white = root["class_valid_white"].AsInt;
            class_valid_yellow = root["class_valid_yellow"].AsInt;
            class_valid_green = root["class_valid_green"].AsInt;
            class_valid_blue = root["class_valid_blue"].AsInt;
            class_study_sec = root["class_study_sec"].AsInt;
            class_assist_memory_value = root["class_assist_memory_value"].AsFloat;
            class_memory_index = root["class_memory_index"].AsFloat;
            class_study_word = root["class_study_word"].AsInt;
            class_complete_word = root["class_complete_word"].AsInt;
            class_effi = root["class_effi"].AsFloat;
            class_focus = root["class_focus"].AsFloat;
            valid_sec = root["valid_sec"].AsInt;
            valid_white = root["valid_white"].AsInt;
            valid_yellow = root["valid_yellow"].AsInt;
            valid_green = root["valid_green"].AsInt;
            valid_blue = root["valid_blue"].AsInt;
            study_sec = root["study_sec"].AsInt;
            assist_memory_value = root["assist_memory_value"].AsFloat;
            memory_index = root["memory_index"].AsFloat;
            study_word = root["study_word"].AsInt;
            complete_word = root["complete_word"].AsInt;
            effi = root["effi"].AsFloat;
            focus = root["focus"].AsFloat;

        } catch(System.Exception e) {
            Global.Error("LoadUserData exception:" + e);
        }
        // Runs even after an exception above, so the charts show whatever was loaded.
        ShowUserData();
        modalWaitting.ClosePanel();
        yield break;
    }
    void OnBackClick()
    {
        // Leaves this screen for the scene named main.
        Application.LoadLevel("main");
    }
}
