/*
 * Shows the user's study report in a web view opened over the screen, with a waiting panel kept up
 * until the page either loads or fails. Start creates the view, reserves a top inset for the
 * navigation bar and starts the load. The load-complete handler from CreateWebView then shows the
 * view, or on failure offers a dialog that returns to the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class data : MonoBehaviour
{
    private UniWebView _webView = null;		// 采用代码创建webview方式。 一直报panel错， 隐藏起也不行
    private int _webViewReady = 0;						// 标示webview是否加载完成

    public Button bBack;
    ModalWaitting modalWaitting;

    // Use this for initialization
    void Start()
    {
        _webViewReady = 0;
        bBack.onClick.AddListener(OnBack);

        // 采用webview用于显示统计页面
        modalWaitting = ModalWaitting.Instance();

        _webView = CreateWebView();      // 如果采用这种创建方式， 则webview将不受scene保护
        modalWaitting.Show("正在生成学习报告...");   // 在ready前锁定

        // The inset scales with screen width against a 720-wide base; for example, a 1080-wide
        // screen gives f 1.5 and a 150-pixel top inset.
        float f = Screen.width / 720.0f;        // 由于canvas会调整大小， 这里需要乘以一个调整系数
        int up = (int)Math.Round(100 * f, 0);   
        _webView.insets = new UniWebViewEdgeInsets(0, 0, up, 0);     // 直接设置边距就是导航栏大小
        _webView.Load("http://info.example/report.php?id=" + Global.User.UserId.ToString() + "&mode=" + Global.Platform + "&pwd=" + Global.User.PassWord);
        Debug.Log("GetData http://info.example/report.php?id=" + Global.User.UserId.ToString() + "&mode=" + Global.Platform);
    }
    void OnBack()
    {
        Application.LoadLevel("main");
    }


    UniWebView CreateWebView()
    {
        // Reuses an existing object named WebView if one is found, and adds a new UniWebView
        // component to it on each call.
        GameObject webViewGameObject = GameObject.Find("WebView");
        if (webViewGameObject == null)
        {
            webViewGameObject = new GameObject("WebView");
        }

        UniWebView view = webViewGameObject.AddComponent<UniWebView>();

        view.OnLoadComplete += (UniWebView webView, bool success, string errorMessage) =>
        {
            if (success)
            {
                _webViewReady = 1;

                _webView.Show(false, UniWebViewTransitionEdge.None, 0.4f,
                    () =>
                    {
                        // Transition finished.
                        modalWaitting.ClosePanel();
                    });
            }
            else
            {
                Global.Log(errorMessage);
                modalWaitting.ClosePanel();
                ModalPanel.Instance().ChoiceOne("学习报告加载失败，请检查网络再重新尝试", "确定", OnBack);
            }
        };

        return view;
    }
}
