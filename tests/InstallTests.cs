using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using BelsaRen.Utils;
using Xunit;

public class InstallTests
{
    [Theory]
    [InlineData(1023, "1023 B")]
    [InlineData(1024, "1 KB")]
    [InlineData(1536, "1.5 KB")]
    [InlineData(1.5 * 1024 * 1024, "1.5 MB")]
    [InlineData(3.0 * 1024 * 1024 * 1024, "3 GB")]
    [InlineData(2048.0 * 1024 * 1024 * 1024, "2048 GB")]
    public void SizeIsShortenedIn1024Steps(double bytes, string expected)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(expected, bytes.ToShortFormatSize());
    }

    [Fact]
    public void ZipPacksTheFolderAndReplacesAnArchiveOnlyWhenAsked()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var zipFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        File.WriteAllText(Path.Combine(folder, "installer.log"), "first");
        SevenZipUtils.Zip(folder, zipFile, false);

        File.WriteAllText(Path.Combine(folder, "installer.log"), "second");
        Assert.Throws<IOException>(() => SevenZipUtils.Zip(folder, zipFile, false));
        Assert.Equal("first", ReadEntry(zipFile));

        SevenZipUtils.Zip(folder, zipFile, true);
        Assert.Equal("second", ReadEntry(zipFile));
    }

    private static string ReadEntry(string zipFile)
    {
        using var zip = ZipFile.OpenRead(zipFile);
        using var reader = new StreamReader(zip.GetEntry("installer.log").Open());
        return reader.ReadToEnd();
    }
}
