using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Universal.Installer.UI;
using Universal.Installer.UI.Analysis;
using Universal.Installer.UI.SendBDSEM;
using Xunit;

namespace ScreenRecorder.Tests.Installer;

public class InstallerTrackingTests
{
    // SendEventToWM posts to a fixed warehouse address, so its two halves are taken apart here:
    // the JSON it writes from the payload, and the multipart post, aimed at this machine.
    private static string ToJson(object value) => (string)typeof(PostClient)
        .GetMethod("ToJson", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { value });

    [Theory]
    [InlineData("")]
    [InlineData("磁盘空间不足")]
    public void InstallStepPayloadCarriesProductMachineAndOnlyAGivenFailReason(string failReason)
    {
        // The parameters as TrackManager.RecordInstallerStep builds them.
        var perimeter = new Dictionary<string, object> { { "state", "安装成功" } };
        if (!string.IsNullOrEmpty(failReason))
            perimeter.Add("failReason", failReason);

        var payload = AnalysisData.GetAnalysisData("安装过程", perimeter);
        using var json = JsonDocument.Parse(ToJson(payload));
        var root = json.RootElement;

        Assert.Equal("安装过程", root.GetProperty("event").GetString());
        Assert.Equal(InstallConfig.GoogleAnalysisName, root.GetProperty("appName").GetString());
        Assert.Equal(InstallConfig.AppVersion, root.GetProperty("appVersion").GetString());
        Assert.Equal(Environment.MachineName, root.GetProperty("machineName").GetString());
        Assert.True(root.GetProperty("time").GetInt64() > 0);
        var parameters = root.GetProperty("parameters");
        Assert.Equal("安装成功", parameters.GetProperty("state").GetString());
        if (failReason == "")
            Assert.False(parameters.TryGetProperty("failReason", out _));
        else
            Assert.Equal(failReason, parameters.GetProperty("failReason").GetString());
    }

    [Fact]
    public async Task PostSendsTheJsonGzippedAsTheBodyFilePart()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();

        const string json = "{\"event\": \"安装过程\",\"parameters\": {\"state\": \"安装成功\"}}";
        var post = PostClient.HttpPostMultipartFormData($"http://127.0.0.1:{port}/log/gzip/receive", json, "body");

        var context = await listener.GetContextAsync();
        var contentType = context.Request.ContentType;
        var body = new MemoryStream();
        await context.Request.InputStream.CopyToAsync(body);
        var reply = Encoding.UTF8.GetBytes("ok");
        context.Response.OutputStream.Write(reply, 0, reply.Length);
        context.Response.Close();
        Assert.Equal("ok", await post);

        Assert.Equal("POST", context.Request.HttpMethod);
        Assert.StartsWith("multipart/form-data", contentType);
        byte[] bytes = body.ToArray();
        string latin = Encoding.Latin1.GetString(bytes);
        int headerEnd = latin.IndexOf("\r\n\r\n");
        string headers = latin.Substring(0, headerEnd);
        Assert.Contains("name=body", headers);
        Assert.Contains("filename=body", headers);
        int start = headerEnd + 4;
        int end = latin.IndexOf("\r\n--", start);
        using var gzip = new GZipStream(new MemoryStream(bytes, start, end - start), CompressionMode.Decompress);
        Assert.Equal(json, new StreamReader(gzip, Encoding.UTF8).ReadToEnd());
    }
}
