// Stand-in for the UniWebView web view package: fetches the page through WWW and keeps it for the host to show.
using System;
using System.Collections;
using UnityEngine;

public class UniWebViewEdgeInsets
{
	public int top, left, bottom, right;

	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
	{
		top = aTop;
		left = aLeft;
		bottom = aBottom;
		right = aRight;
	}
}

public enum UniWebViewTransitionEdge
{
	None
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public event LoadCompleteDelegate OnLoadComplete;

	public UniWebViewEdgeInsets insets;
	public string url;		//已加载的地址
	public string text;		//已加载的页面

	public void Load(string aUrl)
	{
		url = aUrl;
		StartCoroutine(LoadPage());
	}

	IEnumerator LoadPage()
	{
		WWW www = new WWW(url);
		yield return www;
		text = www.text;
		if (OnLoadComplete != null)
			OnLoadComplete(this, string.IsNullOrEmpty(www.error), www.error);
	}

	public void Show(bool fade, UniWebViewTransitionEdge edge, float duration, Action finishAction)
	{
		if (finishAction != null)
			finishAction();
	}
}
