using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using BelsaRen;
using BelsaRen.Common;
using BelsaRen.Utils;
using log4net;
using Xunit;

public class LocalizationTests
{
    [Theory]
    [InlineData("zh-CN", true)]
    [InlineData("zh-TW", true)]
    [InlineData("en-US", false)]
    public void LanguageFollowsUiCultureAndFormatsTakeTheirArguments(string culture, bool chinese)
    {
        CultureInfo.CurrentUICulture = new CultureInfo(culture);

        Assert.Equal(chinese, Localization.IsChinese);
        Assert.Equal(chinese, Localization.InstallingText != "Installing…");
        Assert.Contains("reason", string.Format(Localization.DownloadFailed, "reason"));
        var progress = string.Format(Localization.ProgressDownloadingText, 42.35, "1.5 MB");
        Assert.Contains("42.35", progress);
        Assert.Contains("1.5 MB", progress);
        Assert.Contains("-3", string.Format(Localization.InstallFailed, -3));
        Assert.Contains("2/7", string.Format(Localization.ExtractZipFileText, "2/7"));
        var zipName = string.Format(Localization.PackLogsFileName, "20261213_101010");
        Assert.Contains("20261213_101010", zipName);
        Assert.EndsWith(".zip", zipName);
        Assert.Contains(@"D:\Apps", string.Format(Localization.CreateDirectoryFailed, @"D:\Apps"));
        Assert.Equal(Localization.UnableVerifySignature, string.Format(Localization.UnableVerifySignature));
        Assert.Equal(Localization.SignatureNotValid, string.Format(Localization.SignatureNotValid));
    }
}

public class FinderUtilsTests
{
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public async Task FailEventIsPostedWithEveryField()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Config.InstallEventUrl = $"http://127.0.0.1:{port}/event";
        Config.Channel = "Windows-321";
        FinderUtils.InitUserUniqueId();

        var sending = FinderUtils.SendInstallFailEventAsync(12.5, 3, "exit code 2");
        var context = await listener.GetContextAsync();
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        context.Response.Close();
        await sending;

        Assert.Equal("POST", context.Request.HttpMethod);
        var form = HttpUtility.ParseQueryString(body);
        Assert.Equal("install_fail", form["event"]);
        Assert.Equal(FinderUtils.UserUniqueId, form["user_unique_id"]);
        Assert.Equal("Windows-321", form["channel"]);
        Assert.Equal("false", form["demo"]);
        Assert.Equal("12.5", form["download_time"]);
        Assert.Equal("3", form["install_time"]);
        Assert.Equal("exit code 2", form["message"]);
    }

    [Fact]
    public async Task RefusedPostDoesNotThrow()
    {
        Config.InstallEventUrl = $"http://127.0.0.1:{FreePort()}/event";
        await FinderUtils.SendInstallCancelEventAsync(1, 2);
    }

    [Fact]
    public void UserIdIsKeptAcrossRuns()
    {
        FinderUtils.InitUserUniqueId();
        var first = FinderUtils.UserUniqueId;
        FinderUtils.InitUserUniqueId();

        Assert.True(Guid.TryParse(first, out _));
        Assert.Equal(first, FinderUtils.UserUniqueId);
    }
}

public class LoggerTests
{
    [Fact]
    public void WritesWhatIsLoggedToTheFile()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
        Logger.ConfigureFileAppender(file, "https://PUBLIC_KEY_PLACEHOLDER@sentry.example/0");

        LogManager.GetLogger(typeof(Config)).Info("Online installer started");

        using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        var text = reader.ReadToEnd();
        Assert.Contains("INFO", text);
        Assert.Contains("BelsaRen.Common.Config - Online installer started", text);
    }
}
