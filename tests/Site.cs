/*
 * Hosts the web service behind a front web server for the HTTP tests. The constructor copies the
 * built binaries, service page and config into a new temp folder and points the config at a server
 * folder beside it. It then writes the server config with two free ports, starts the FastCGI host
 * and the web server, and polls ConnectService until it answers admin. Post sends requests and
 * unwraps XML replies, and Dispose stops the processes and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

/// <summary>照 README 启动的网站（fastcgi-mono-server4 在 nginx 之后），在网站的一份副本上，端口为空闲的回环端口</summary>
public sealed class Site : IDisposable
{
    /// <summary>
    /// Four directory levels above the test binaries.
    /// </summary>
    public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    readonly string dir = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
    public readonly string Root, Url;
    readonly List<Process> servers = new List<Process>();
    readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };

    public Site()
    {
        Root = Path.Combine(dir, "src");
        Directory.CreateDirectory(Path.Combine(Root, "bin"));
        Directory.CreateDirectory(Path.Combine(dir, "DataCenter"));
        foreach (string file in Directory.GetFiles(Path.Combine(Repo, "src", "bin")))
            File.Copy(file, Path.Combine(Root, "bin", Path.GetFileName(file)));
        File.Copy(Path.Combine(Repo, "src", "WebService.asmx"), Path.Combine(Root, "WebService.asmx"));
        // Redirects the config's relative server-folder path from the repository's stubs folder to
        // the DataCenter folder created beside src in this copy.
        File.WriteAllText(Path.Combine(Root, "web.config"), File.ReadAllText(Path.Combine(Repo, "src", "web.config")).Replace("../stubs/DataCenter", "../DataCenter"));
        foreach (string exe in new[] { "silk_v3_decoder.exe", "ffmpeg.exe" })
            File.Copy(Path.Combine(Repo, "stubs", exe), Path.Combine(Root, exe));
        int port = FreePort(), fastcgi = FreePort();
        Url = "http://127.0.0.1:" + port + "/WebService.asmx/";
        // The template's fixed HTTP and FastCGI ports are swapped for the two free ports picked
        // above.
        File.WriteAllText(Path.Combine(dir, "nginx.conf"), File.ReadAllText(Path.Combine(Repo, "nginx.conf"))
            .Replace("127.0.0.1:8080", "127.0.0.1:" + port).Replace("127.0.0.1:9000", "127.0.0.1:" + fastcgi));
        Start(dir, "fastcgi-mono-server4", "/applications=/:src/ /socket=tcp:127.0.0.1:" + fastcgi);
        Start(dir, "nginx", "-p " + dir + " -c nginx.conf");
        // Polls up to 120 times, half a second apart, so about a minute. Post gives null while the
        // connection is refused, which keeps the loop going. If the site never answers, the
        // constructor still returns and the tests fail on their own asserts.
        for (int i = 0; i < 120 && Post("ConnectService", "user_name", "admin") != "admin"; i++) Thread.Sleep(500);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    void Start(string cwd, string program, string args)
    {
        var info = new ProcessStartInfo(program, args) { WorkingDirectory = cwd, UseShellExecute = false };
        // Puts the repository's stubs folder first on the ':'-separated PATH, so programs there
        // are found before system ones. MONO_IOMAP=all makes Mono accept paths regardless of case
        // and slash direction.
        info.EnvironmentVariables["PATH"] = Path.Combine(Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        servers.Add(Process.Start(info));
    }

    /// <summary>POST 表单字段（或 multipart 内容）到 WebService.asmx/method；返回答复的文本，连接失败为 null</summary>
    public string Post(string method, HttpContent content)
    {
        try
        {
            string body = client.PostAsync(Url + method, content).Result.Content.ReadAsStringAsync().Result;
            // Web service answers come wrapped in an XML string element, and Root.Value yields the
            // text inside; other bodies are returned as they are. A failed connection surfaces
            // from .Result as an AggregateException.
            return body.StartsWith("<?xml") ? XDocument.Parse(body).Root.Value : body;
        }
        catch (AggregateException) { return null; }
    }

    public string Post(string method, params string[] fields)
    {
        // Fields alternate name and value; an odd trailing name is dropped by the integer
        // division.
        return Post(method, new FormUrlEncodedContent(Enumerable.Range(0, fields.Length / 2)
            .Select(i => new KeyValuePair<string, string>(fields[2 * i], fields[2 * i + 1]))));
    }

    public void Dispose()
    {
        // Sends TERM to each process and waits up to ten seconds for it to exit before the folder
        // it runs in is deleted.
        foreach (Process p in servers) { Process.Start("kill", "-TERM " + p.Id).WaitForExit(); p.WaitForExit(10000); }
        Directory.Delete(dir, true);
    }
}
