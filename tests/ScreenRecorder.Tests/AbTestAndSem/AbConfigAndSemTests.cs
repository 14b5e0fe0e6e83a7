/*
 * Checks, against real files under the fixture's home folder, how the client loads its A/B-test
 * and price configuration, sends an analytics POST and reads the installer's click data. The tests
 * share static state: PaymentConfig.ServicesPlatform, which the constructor's snapshot and Dispose
 * put back, and EasyPayHelper's group and price fields, which tests set or clear themselves before
 * they assert. Each config file is written to ABTest.locationPath or ABPrice.locationPath before
 * the code under test reads it. Broken downloads come from a local TCP server that sends a cut-off
 * HTTP body.
 */
using ScreenRecorder.Tests.App;
using ScreenRecorderLeClient.Classes.ABTest;
using ScreenRecorderLeClient.Classes.ABTest.Price;
using ScreenRecorderLeClient.Classes.NetPowHelp;
using ScreenRecorderLeClient.ViewModels.Toast;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace ScreenRecorder.Tests.AbTestAndSem;

/// <summary>
/// Joins the xUnit collection that shares the AppDataFolder fixture, so these tests run one at a
/// time with the others in that collection and all see the same home folder and static
/// configuration.
/// </summary>
[Collection(nameof(AppDataFolder))]
public class AbConfigAndSemTests : IDisposable
{
    private readonly AppDataFolder folder;
    /// <summary>
    /// Read when xUnit builds the class for each test, before the test changes the channel, so
    /// Dispose can put the channel back for the tests that follow.
    /// </summary>
    private readonly PayServicesPlatform platform = PaymentConfig.ServicesPlatform;

    public AbConfigAndSemTests(AppDataFolder folder)
    {
        this.folder = folder;
    }

    public void Dispose()
    {
        PaymentConfig.ServicesPlatform = platform;
    }

    [Fact]
    public void ADownloadedConfigHandsItsGroupsToBillingAndTheSavedCopyServesOffline()
    {
        // Makes sure the config path lies under the fixture's home, so the files this test deletes
        // and writes are the fixture's own.
        Assert.StartsWith(folder.Home, ABTest.locationPath);
        PaymentConfig.ServicesPlatform = PayServicesPlatform.TorritixZh;
        var ab = new ABTest();
        // Deletes each test's saved group file, so the groups asserted below come from the config
        // written next and not from a group an earlier test saved.
        foreach (string name in ab.TestNameArray)
        {
            File.Delete(PathUtils.CreatUserRoleFilePath(name + ".txt", ABTest.userRoleFoderName));
        }
        // abRecordTrip and abEvritraVIPPrice are switched on with a single b group, and
        // abEvritraLimit is switched off; the asserts expect b for the switched-on tests and a for
        // the one that is off.
        File.WriteAllText(ABTest.locationPath, "{\"abRecordTrip\":{\"isOpen\":\"1\",\"ab_config\":[{\"b\":\"1\"}]}," +
            "\"abEvritraLimit\":{\"isOpen\":\"0\"},\"abEvritraVIPPrice\":{\"isOpen\":\"1\",\"ab_config\":[{\"b\":\"1\"}]}}");
        string priceGroup = null;
        // Records the group ABTest hands on to the price code through PriceDelegate.
        ab.PriceDelegate += group => priceGroup = group;

        ab.downLoadOver();
        // The order is user role, trip, limit, VIP price.
        Assert.Equal(new[] { "b", "b", "a", "b" }, new[] { EasyPayHelper.UsetRole, EasyPayHelper.AbRecordTrip, EasyPayHelper.ABEvritraLimit, EasyPayHelper.AbEvritraVIPPrice });
        Assert.Equal("b", priceGroup);
        // The groups are kept, and the analytics headers read them back.
        Assert.Equal(new Dictionary<string, string>
        {
            { "ABTestUserRole", "b" }, { "ABTestShowTrip", "b" }, { "ABEvritraLimit", "a" }, { "ABEvritraVIPPrice", "b" }
        }, ABTest.HeaderDic());

        // A failed download reads the copy saved before; the trip test is then shown as a.
        priceGroup = null;
        // The URI is built from the fixture home, so it is absolute and names a file that does not
        // exist; priceGroup was reset above, so the last assert shows that the delegate fires
        // again on this path.
        ab.DownloadFile(new Uri(Path.Combine(folder.Home, "missing.json")).AbsoluteUri, ABTest.locationPath);
        Assert.Equal(new[] { "b", "a", "b" }, new[] { EasyPayHelper.UsetRole, EasyPayHelper.AbRecordTrip, EasyPayHelper.AbEvritraVIPPrice });
        Assert.Equal("b", priceGroup);
    }

    // A server on this machine that answers each request with the start of a longer file, then
    // breaks off.
    private static string BreakingServer(int requests)
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // returned URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Runs in the background and is not awaited; it serves the given number of connections and
        // then stops listening.
        _ = Task.Run(async () =>
        {
            for (int i = 0; i < requests; i++)
            {
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                // Reads request lines up to the blank line that ends the headers.
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                // Promises 1000 bytes but sends only a few, so the client gets a cut-off body when
                // the using disposes the connection at the end of the loop pass.
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\n{\"TorritixZh\":"));
            }
            listener.Stop();
        });
        return $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/config.json";
    }

    [Fact]
    public void ABrokenDownloadKeepsTheSavedCopiesAndReadsThemBack()
    {
        PaymentConfig.ServicesPlatform = PayServicesPlatform.TorritixZh;
        string abConfig = "{\"abEvritraVIPPrice\":{\"isOpen\":\"0\"}}";
        string priceConfig = "{\"TorritixZh\":{\"isOpen\":\"1\",\"price\":\"30\"}}";
        File.WriteAllText(ABTest.locationPath, abConfig);
        File.WriteAllText(ABPrice.locationPath, priceConfig);
        // Cleared first, so the asserts show the values were loaded again from the saved copies.
        EasyPayHelper.AbEvritraVIPPrice = null;
        EasyPayHelper.AbPriceDic = null;
        // Two connections: one for the ABTest download and one for the ABPrice download.
        string url = BreakingServer(2);

        // The broken download must leave the saved file exactly as written and still load its
        // groups; the switched-off VIP price test reads a.
        new ABTest().DownloadFile(url, ABTest.locationPath);
        Assert.Equal(abConfig, File.ReadAllText(ABTest.locationPath));
        Assert.Equal("a", EasyPayHelper.AbEvritraVIPPrice);
        // The saved price config has its TorritixZh entry switched on, so its price of 30 reaches
        // AbPriceDic even though the download failed.
        new ABPrice().DownloadFile(url, ABPrice.locationPath);
        Assert.Equal(priceConfig, File.ReadAllText(ABPrice.locationPath));
        Assert.Equal("30", EasyPayHelper.AbPriceDic?["price"]);
    }

    [Fact]
    public void APostThatGetsNoAnswerReportsTheNetworkError()
    {
        // Starts and stops a listener to get a port that nothing is likely to be listening on, so
        // the POST is refused instead of answered.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Assert.Throws<WebException>(() => ToastTool.SendHttpRequest($"http://127.0.0.1:{port}/", "a=1", "application/x-www-form-urlencoded"));
    }

    [Fact]
    public void ThePriceEntryOfTheChannelOrItsBGroupIsHandedOnWhileSwitchedOn()
    {
        // TorritixZh serves group a and TorritixZh_b serves group b; SEM is switched off, ElnorioL
        // has isOpen as the number 1, and SERVICES_V1 has no entry.
        File.WriteAllText(ABPrice.locationPath, "{\"TorritixZh\":{\"isOpen\":\"1\",\"price\":\"30\"},\"TorritixZh_b\":{\"isOpen\":\"1\",\"price\":\"20\"}," +
            "\"SEM\":{\"isOpen\":\"0\",\"price\":\"10\"},\"ElnorioL\":{\"isOpen\":1,\"price\":\"10\"}}");
        var price = new ABPrice();
        // Sets the channel and price group, runs downLoadOver again on the same ABPrice, and
        // returns the price that was handed on, or null when AbPriceDic is null or its price is
        // not a string.
        string Price(PayServicesPlatform channel, string group)
        {
            PaymentConfig.ServicesPlatform = channel;
            EasyPayHelper.AbEvritraVIPPrice = group;
            price.downLoadOver();
            return EasyPayHelper.AbPriceDic?["price"] as string;
        }

        Assert.Equal("30", Price(PayServicesPlatform.TorritixZh, "a"));
        Assert.Equal("20", Price(PayServicesPlatform.TorritixZh, "b"));
        // Switched off, switched on with a number rather than "1", or no entry at all.
        Assert.Null(Price(PayServicesPlatform.SEM, "a"));
        Assert.Null(Price(PayServicesPlatform.ElnorioL, "a"));
        // Group b finds neither a SERVICES_V1_b entry nor a SERVICES_V1 entry, so nothing is
        // handed on.
        Assert.Null(Price(PayServicesPlatform.SERVICES_V1, "b"));
    }

    [Fact]
    public void TheClickDataTheInstallerSavedIsReadBack()
    {
        // %APPDATA% is XDG_CONFIG_HOME here.
        string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The installer folder the code reads from, placed under the folder the variable points to
        // below.
        string installer = Directory.CreateDirectory(Path.Combine(folder.Home, ".config", "RecorderInstaller")).FullName;
        string vid = Path.Combine(installer, "source.vid");
        try
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.GetDirectoryName(installer));
            PaymentConfig.ServicesPlatform = PayServicesPlatform.SERVICES_V1;
            // The name of the downloaded installer, which comes back as downExeName.
            File.WriteAllText(Path.Combine(installer, "DownExeName.txt"), "ScreenRecorder_bd42.exe");

            // An already active user: the data is returned and nothing is sent.
            // Without click data only the name of the downloaded installer is known.
            ABTestModel model = NetPowAnalysisHelp.SendSEMAnalyData(BDConvertType.Active, true);
            Assert.Equal(new[] { null, "ScreenRecorder_bd42.exe" }, new[] { model.orginUrl, model.downExeName });

            // Click data that includes a landing page, so the model now carries the page and the
            // click id along with the installer name.
            File.WriteAllText(vid, "{\"orginUrl\":\"https://page.example/?bd_vid=42\",\"qhclickid\":\"q42\"}");
            model = NetPowAnalysisHelp.SendSEMAnalyData(BDConvertType.Active, true);
            Assert.Equal(new[] { "https://page.example/?bd_vid=42", "q42", "ScreenRecorder_bd42.exe" }, new[] { model.orginUrl, model.qhclickid, model.downExeName });

            // Click data without a landing page counts as none.
            File.WriteAllText(vid, "{\"qhclickid\":\"q42\"}");
            Assert.Null(NetPowAnalysisHelp.SendSEMAnalyData(BDConvertType.Active, true));
        }
        finally
        {
            // Puts the variable back even when an assert fails, because it is process-wide and
            // other code in the run reads it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
        }
    }
}
