// Test support: the backend replacement started in-process, and the app driven through the host's scene builder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class AppTest : IDisposable
{
	WebApplication server;

	protected AppTest()
	{
		server = BackendServer.Start(0);
		HttpClient.DefaultProxy = new WebProxy(BackendServer.Url(server));
		FreshStart();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "word-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Engine.DataPath);
		Engine.OnLog = s => Log += s + "\n";
	}

	// The engine and the app's static state (Global, AppData, ...) as at a fresh start of the program.
	protected static void FreshStart()
	{
		Engine.Reset();
		foreach (Type t in typeof(Global).Assembly.GetTypes().Where(t => t.TypeInitializer != null && !t.IsGenericTypeDefinition))
			Rerun(t.TypeInitializer);
		Scenes.Install();
	}

	// The network goes down: every request from here on fails.
	protected void StopBackend()
	{
		BackendServer.Stop(server);
		server = null;
	}

	// The verification code the server "sends" while the action runs.
	protected static string SentCode(Action action)
	{
		TextWriter old = Console.Out;
		StringWriter sms = new StringWriter();
		Console.SetOut(sms);
		try { action(); }
		finally { Console.SetOut(old); }
		return Regex.Match(sms.ToString(), @"code (\d+)").Groups[1].Value;
	}

	public void Dispose()
	{
		if (server != null)
			BackendServer.Stop(server);
		Directory.Delete(Engine.DataPath, true);
	}

	protected string Log = "";

	// Runs a static constructor again (ConstructorInfo.Invoke no longer does once the type is initialized).
	static void Rerun(ConstructorInfo cctor)
	{
		DynamicMethod d = new DynamicMethod("rerun", null, System.Type.EmptyTypes, cctor.DeclaringType, true);
		ILGenerator il = d.GetILGenerator();
		il.Emit(OpCodes.Call, cctor);
		il.Emit(OpCodes.Ret);
		d.Invoke(null, null);
	}

	// What the backend holds for the logged-in user, asked as the app asks it.
	protected static JSONNode Ask(string file, params string[] pars)
	{
		JSONStr form = new JSONStr();
		form.Add("id", Global.User.UserId.ToString());
		form.Add("pwd", Global.User.PassWord);
		for (int i = 0; i < pars.Length; i += 2)
			form.Add(pars[i], pars[i + 1]);
		return JSON.Parse(AppData.POST(Global.Server + file, form).text);
	}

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
