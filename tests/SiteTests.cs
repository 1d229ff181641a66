/*
 * Checks the web service over HTTP. SiteTests share one Site for the whole class through
 * IClassFixture, so rows and files written by one test stay there for the others.
 * VersionAutoUpdateTests builds a Site of its own, whose bin folder it rewrites.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;
using NorbeTra.Net;
using Xunit;

public class SiteTests : IClassFixture<Site>
{
    readonly Site site;
    public SiteTests(Site site) { this.site = site; }

    [Fact]
    public void StartsAndAnswersFromTheServer()
    {
        Assert.Equal("admin", site.Post("ConnectService", "user_name", "admin"));
        // The form field names are the service parameter names. Site.Post unwraps the XML reply,
        // so the row count arrives as the bare text "1".
        Assert.Equal("1", site.Post("ExecuteSQL", "sql", "insert into Equip(equip_no,equip_nm) values(7,'Pump')", "userName", "admin"));
        Assert.Equal("Pump", site.Post("GetEquipName", "equip_no", "7"));
    }

    [Fact]
    public void AddWeihuRecord4ZC2_StoresTheUploadedPhotos()
    {
        var form = new MultipartFormDataContent();
        form.Add(new StringContent("Z9"), "zcid");
        form.Add(new StringContent("amy"), "zcname");
        form.Add(new StringContent("belt"), "record");
        // Two file parts are sent, and the Photos column is expected to count them as 2.
        form.Add(new ByteArrayContent(new byte[] { 1, 2 }), "a", "a.jpg");
        form.Add(new ByteArrayContent(new byte[] { 3 }), "b", "b.jpg");
        Assert.Equal("true", site.Post("AddWeihuRecord4ZC2", form));
        Assert.Contains("\"ZiChanID\":\"Z9\",\"Name\":\"amy\",\"Record\":\"belt\",\"Photos\":\"2\"", site.Post("QueryTableData", "tableName", "WeihuRecord"));
    }

    [Fact]
    public void WXVoiceDecoder_DecodesAnUploadedFile_AndRefusesPathsOutOfTheSite()
    {
        Directory.CreateDirectory(Path.Combine(site.Root, "FileUpload"));
        File.WriteAllText(Path.Combine(site.Root, "FileUpload", "v.amr"), "打开水泵");
        // A file under FileUpload is expected to decode to its text and then be deleted. A path
        // leading out of the site and a file at the site root are both refused with the failure
        // reply, and the root file is left in place.
        Assert.Equal("打开水泵", site.Post("WXVoiceDecoder", "userName", "admin", "filePath", "FileUpload/v.amr"));
        Assert.Empty(Directory.GetFiles(Path.Combine(site.Root, "FileUpload")));
        Assert.Equal("识别失败！", site.Post("WXVoiceDecoder", "userName", "admin", "filePath", "../web.config"));
        File.WriteAllText(Path.Combine(site.Root, "v.amr"), "打开水泵");
        Assert.Equal("识别失败！", site.Post("WXVoiceDecoder", "userName", "admin", "filePath", "v.amr"));
        Assert.True(File.Exists(Path.Combine(site.Root, "v.amr")));
    }

    [Fact]
    public void CrossDomainRequest_ForwardsThePost()
    {
        // Called in-process, posting form data to the running site. The raw XML answer comes back,
        // unlike Site.Post, hence the check for the closing tag.
        string answer = ClassLib.CrossDomainRequest(site.Url + "ConnectService", "user_name=admin", "127.0.0.1");
        Assert.Contains(">admin</string>", answer);
    }
}

public class VersionAutoUpdateTests
{
    [Fact]
    public void TakesTheServersOtherVersionIntoBin()
    {
        // The path ends in '/' so file names can be appended by concatenation.
        string from = Path.Combine(Path.GetTempPath(), "ac-" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(from);
        var options = new CompilerParameters { OutputAssembly = from + "AlarmCenter.DataCenter.dll" };
        Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(options, "[assembly: System.Reflection.AssemblyVersion(\"2.0.0.0\")]").Errors);
        // The other two files are plain text; only the Core file's content is checked after the
        // update.
        File.WriteAllText(from + "AlarmCenter.Core.dll", "core");
        File.WriteAllText(from + "AlarmCenterWcfServiceLibrary.dll", "wcf");
        using (var site = new Site())
        {
            Assert.Equal("适配成功", site.Post("VersionAutoUpdate", "fromPath", from));
            string bin = Path.Combine(site.Root, "bin");
            Assert.Equal("2.0.0.0", AssemblyName.GetAssemblyName(Path.Combine(bin, "AlarmCenter.DataCenter.dll")).Version.ToString());
            Assert.Equal("core", File.ReadAllText(Path.Combine(bin, "AlarmCenter.Core.dll")));
        }
        // Runs after the using block, so the site is already stopped and deleted.
        Directory.Delete(from, true);
    }
}
