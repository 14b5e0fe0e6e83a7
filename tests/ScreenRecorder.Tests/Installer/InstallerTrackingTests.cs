/*
 * Calls private installer tracking members through reflection on the local machine: one test
 * redirects the WMAPI address to an HttpListener and decodes what TrackManager posts, the other
 * checks the GET helper when nothing answers.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Universal.Installer.UI;
using Universal.Installer.UI.SendBDSEM;
using Xunit;

namespace ScreenRecorder.Tests.Installer;

public class InstallerTrackingTests
{
    // An install step as TrackManager records it: its payload, gzipped into the "body" part that
    // PostClient posts. The warehouse address is pointed at a listener on this machine.
    [Theory]
    [InlineData("")]
    [InlineData("磁盘空间不足")]
    public async Task InstallStepIsPostedAsGzippedPayloadWithOnlyAGivenFailReason(string failReason)
    {
        // Binding port 0 lets the system pick a free port; the probe is stopped so the
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // WMAPI is private and static, so the null target sets it for the type, and later posts in
        // this process go here too.
        typeof(PostClient).GetField("WMAPI", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, $"http://127.0.0.1:{port}/log/gzip/receive");

        // The step is started here and awaited only after the listener has answered, since the
        // request is served by the code below.
        var record = (Task<string>)typeof(TrackManager).GetMethod("RecordInstallerStep", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(TrackManager.Instance, new object[] { "安装失败", failReason });

        var context = await listener.GetContextAsync();
        var body = new MemoryStream();
        await context.Request.InputStream.CopyToAsync(body);
        var reply = Encoding.UTF8.GetBytes("ok");
        context.Response.OutputStream.Write(reply, 0, reply.Length);
        context.Response.Close();
        // The task's result is the response body.
        Assert.Equal("ok", await record);

        Assert.Equal("POST", context.Request.HttpMethod);
        Assert.StartsWith("multipart/form-data", context.Request.ContentType);
        byte[] bytes = body.ToArray();
        // Latin-1 maps each byte to one char, so string indexes are byte offsets into the gzip
        // data.
        string latin = Encoding.Latin1.GetString(bytes);
        int headerEnd = latin.IndexOf("\r\n\r\n");
        Assert.Contains("name=body", latin.Substring(0, headerEnd));
        int start = headerEnd + 4;
        // The part's content runs from after its blank header line to the CRLF before the next
        // boundary.
        using var gzip = new GZipStream(new MemoryStream(bytes, start, latin.IndexOf("\r\n--", start) - start), CompressionMode.Decompress);
        using var json = JsonDocument.Parse(new StreamReader(gzip, Encoding.UTF8).ReadToEnd());

        var root = json.RootElement;
        Assert.Equal("安装过程", root.GetProperty("event").GetString());
        Assert.Equal(InstallConfig.GoogleAnalysisName, root.GetProperty("appName").GetString());
        Assert.Equal(InstallConfig.AppVersion, root.GetProperty("appVersion").GetString());
        Assert.Equal(Environment.MachineName, root.GetProperty("machineName").GetString());
        var parameters = root.GetProperty("parameters");
        Assert.Equal("安装失败", parameters.GetProperty("state").GetString());
        // An empty reason leaves failReason out of parameters rather than sending it empty.
        if (failReason == "")
            Assert.False(parameters.TryGetProperty("failReason", out _));
        else
            Assert.Equal(failReason, parameters.GetProperty("failReason").GetString());
    }

    // Offline, the SEM lookup gets no answer at all: it gives no text, which GetSEMInfo reads as
    // no SEM data, instead of failing the window's Loaded handler.
    [Fact]
    public void ASemLookupThatGetsNoAnswerGivesNoText()
    {
        // The port is found free and released, so the GET reaches nothing listening.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var get = typeof(PostClient).GetMethod("HTTPGetNormal", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.Equal("", get.Invoke(null, new object[] { $"http://127.0.0.1:{port}/pull?fileName=a.exe" }));
    }
}
