// The host's own jobs: scenes built by the host's scene builder and run by the engine's frame loop.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostTests : AppTest
{
	[Fact]
	public void IntroPagesForwardAndBackThenReturnsToMain()
	{
		Load("intro");
		Image image = Get<Image>("image");
		// The intro starts on its first page, so there is no Prev button; two Next clicks reach
		// page three, where Next disappears, and one Prev returns to page two.
		Assert.Null(Find("bPrev"));
		Click("bNext");
		Click("bNext");
		Assert.Equal("Intro003", image.overrideSprite.name);
		Assert.Null(Find("bNext"));
		Click("bPrev");
		Assert.Equal("Intro002", image.overrideSprite.name);
		Assert.NotNull(Find("bNext"));
		Click("bBack");
		Assert.Equal("main", Engine.Scene);
	}

	[Fact]
	public void TopSceneCountsDownThenShowsTheWebView()
	{
		Load("TopScene");
		// At 3.05 s the countdown reads 7 s. After 8 more seconds it reads 0 and the web view
		// exists, and 2 seconds later it still reads 0 rather than going negative.
		Engine.Wait(3.05);
		Assert.Equal("Show web view in 7s", Text("countDownText"));
		Assert.Null(Find("webview"));
		Engine.Wait(8);
		Assert.Equal("Show web view in 0s", Text("countDownText"));
		Assert.NotNull(Find("webview"));
		Engine.Wait(2);
		Assert.Equal("Show web view in 0s", Text("countDownText"));
	}

	[Fact]
	public void BringToFrontPutsTheShownPanelLast()
	{
		Load("intro");
		GameObject panel = UnityEngine.Object.FindObjectOfType<ModalPanel>().modalPanelObject;
		// ChoiceOne must move the panel's object to the end of the engine's root list.
		Assert.NotEqual(panel, Engine.Roots.Last());
		ModalPanel.Instance().ChoiceOne("?", "ok", () => { });
		Assert.Equal(panel, Engine.Roots.Last());
	}

	[Fact]
	public void LogButtonLogs()
	{
		Load("login");
		Click("LogButton");
		Assert.Contains("Log Click!", Log);
	}
}
