// Test support: the backend replacement started in-process, and the app driven through the host's scene builder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class AppTest : IDisposable
{
	readonly WebApplication server;

	protected AppTest()
	{
		server = BackendServer.Start(0);
		HttpClient.DefaultProxy = new WebProxy(BackendServer.Url(server));
		Engine.Reset();
		// the app's static state (Global, AppData, ...) as at a fresh start of the program; reflection's Invoke
		// runs a type initializer only once (.NET 5 on), a direct call runs it again
		foreach (Type t in typeof(Global).Assembly.GetTypes().Where(t => t.TypeInitializer != null && !t.IsGenericTypeDefinition))
		{
			var reset = new System.Reflection.Emit.DynamicMethod("reset", null, System.Type.EmptyTypes, t.Module, true);
			var il = reset.GetILGenerator();
			il.Emit(System.Reflection.Emit.OpCodes.Call, t.TypeInitializer);
			il.Emit(System.Reflection.Emit.OpCodes.Ret);
			reset.Invoke(null, null);
		}
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "word-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Engine.DataPath);
		Engine.OnLog = s => Log += s + "\n";
		Scenes.Install();
	}

	public void Dispose()
	{
		BackendServer.Stop(server);
		Directory.Delete(Engine.DataPath, true);
	}

	protected string Log = "";

	protected static void Load(string scene, double seconds = 0.1)
	{
		Engine.LoadScene(scene);
		Engine.Wait(seconds);
	}

	protected static GameObject Find(string name) =>
		Engine.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

	protected static T Get<T>(string name) where T : Component => Find(name)?.GetComponent<T>();

	protected static string Text(string name) => Get<Text>(name)?.text;

	protected static void Click(string name, double seconds = 0.1)
	{
		Button b = Get<Button>(name);
		Assert.True(b != null && b.interactable, name + " is not a usable button");
		b.onClick.Invoke();
		Engine.Wait(seconds);
	}

	protected static void Type(string name, string text) => Get<InputField>(name).text = text;

	// The modal panel's question while it shows, else null.
	protected static string Modal()
	{
		ModalPanel p = UnityEngine.Object.FindObjectOfType<ModalPanel>();
		return p != null && p.modalPanelObject.activeInHierarchy ? p.question.text : null;
	}

	// From the first start to the main screen as a seeded user.
	protected static void LogIn(string user = "student1", string password = "pass123")
	{
		Load("login", 2);
		Type("iUserName", user);
		Type("iPassword", password);
		Click("bLogin", 3);
	}
}
