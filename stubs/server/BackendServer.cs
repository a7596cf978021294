// Stands in for the app's web backend (web server, data server, voice server, report page host and SMS
// gateway): it answers each request by its path, whatever host the request names, so the app reaches it as an HTTP proxy.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using WordServer;

public static class BackendServer
{
	static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	//port 0 = any free port; Url(app) gives the bound address; storage is fresh from the seed each start
	public static WebApplication Start(int port, string seedDir = null)
	{
		Store store = new Store(seedDir ?? Path.Combine(AppContext.BaseDirectory, "seed"));
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
		WebApplication app = builder.Build();
		app.Run(c => Handle(store, c));
		app.StartAsync().GetAwaiter().GetResult();
		return app;
	}

	public static string Url(WebApplication app)
	{
		return app.Urls.First();
	}

	public static void Stop(WebApplication app)
	{
		app.StopAsync().GetAwaiter().GetResult();
		((IDisposable)app).Dispose();
	}

	//dotnet run --project stubs/server [-- --port N]; or env WORD_SERVER_PORT
	public static void Main(string[] args)
	{
		int i = Array.IndexOf(args, "--port");
		string port = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable("WORD_SERVER_PORT");
		WebApplication app = Start(string.IsNullOrEmpty(port) ? 8080 : int.Parse(port));
		Console.WriteLine("Backend stand-in listening on " + Url(app));
		app.WaitForShutdown();
	}

	static async Task Handle(Store store, HttpContext c)
	{
		string path = c.Request.Path.Value ?? "";
		string name = path.Substring(path.LastIndexOf('/') + 1);
		string body = await new StreamReader(c.Request.Body).ReadToEndAsync();
		Row form = new Row();
		foreach (string pair in (c.Request.QueryString.Value.TrimStart('?') + "&" + body).Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0)
				form[pair.Substring(0, eq)] = WebUtility.UrlDecode(pair.Substring(eq + 1));
		}

		byte[] data = null;
		string type = "text/plain; charset=utf-8";
		lock (store)
		{
			for (int i = path.IndexOf('/'); i >= 0 && data == null; i = path.IndexOf('/', i + 1))
				store.Files.TryGetValue(path.Substring(i + 1), out data);
			if (data != null)
				type = name.EndsWith(".mp3") ? "audio/mpeg" : name.EndsWith(".png") ? "image/png" : type;
			else if (name == "report.php")
			{
				data = Encoding.UTF8.GetBytes(store.Report(form));
				type = "text/html; charset=utf-8";
			}
			else if (store.Act(name, form) is object reply)
			{
				data = JsonSerializer.SerializeToUtf8Bytes(reply, JsonOptions);
				type = "application/json; charset=utf-8";
			}
		}
		if (data == null)
		{
			c.Response.StatusCode = 404;
			return;
		}
		c.Response.ContentType = type;
		await c.Response.Body.WriteAsync(data);
	}
}
