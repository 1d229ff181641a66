/*
 * Exercises ClassLib's methods one short test at a time. Each test inherits a new server folder
 * and an admin connection from ServerTest. It seeds the database through Sql, calls one method and
 * checks the returned string, which is usually JSON or "true"/"false", or checks the rows and
 * files the call leaves behind. Equipment and Events build the shared fixtures, and Events adds
 * one event on each of the three devices from Equipment. Tests run one at a time, so each one
 * starts from its own folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using NorbeTra.Net;
using Xunit;

/// <summary>每个任务一个短测试：经 ClassLib 连接到替身，数据由测试放入替身的数据库</summary>
public class JobTests : ServerTest
{
    /// <summary>
    /// Event time shared by the seeded rows and the assertions. It is formatted by
    /// DateTime.ToString with the current culture, so expected strings follow whatever the culture
    /// prints. The format must contain the hour and minute as "9:00", because the history test
    /// turns it into the 9:30 event's time by replacing that text, giving for example 9:30:00 in
    /// place of 9:00:00.
    /// </summary>
    static readonly string T9 = new DateTime(2026, 12, 13, 9, 0, 0).ToString();

    /// <summary>
    /// Seeds three devices. Only device 1 has a telemetry point, a status point (initval 1) and a
    /// setting command. Device 2 is the only one whose equip_detail is GWVIDEOCLASS.
    /// </summary>
    void Equipment()
    {
        Sql("insert into Equip(equip_no,equip_nm,equip_detail) values(1,'Pump',''),(2,'Fan','GWVIDEOCLASS'),(3,'Chiller','')",
            "insert into ycp(equip_no,yc_no,yc_nm) values(1,1,'Temp')", "insert into yxp(equip_no,yx_no,yx_nm,initval) values(1,1,'Run',1)",
            "insert into SetParm(equip_no,set_no,set_nm,set_type,main_instruction,minor_instruction,value) values(1,1,'Start','A','SW','1','on')");
    }

    /// <summary>
    /// Adds one event per device on top of Equipment: device 1 at level 3 and 9:00, device 2 at
    /// level 1 and 9:30, device 3 at level 5 and 10:00. The level, equipment and time filters below
    /// each split these three apart.
    /// </summary>
    void Events()
    {
        Equipment();
        Sql("insert into YcYxEvt(equip_no,ycyx_no,event,time,level) values(1,1,'Temp high','2026-12-13 09:00:00',3),(2,1,'Fan stop','2026-12-13 09:30:00',1),(3,1,'Chiller stop','2026-12-13 10:00:00',5)");
    }

    [Fact]
    public void ProgramVersion() { Assert.Equal(typeof(ClassLib).Assembly.GetName().Version.ToString(), ClassLib.ProgramVersion()); }

    [Fact]
    public void GetName2SFService_TellsTheConnectedUser() { Assert.Equal("admin", ClassLib.GetName2SFService("other")); }

    [Fact]
    public void ConnectService_WithTheServersFolderMissing_AnswersFalseAndLogs()
    {
        // Removing the folder the base constructor made is what makes the connection fail. Dispose
        // checks Directory.Exists before deleting, so it copes with the folder already being gone.
        Directory.Delete(Root, true);
        Assert.Equal("false", ClassLib.ConnectService("admin"));
        // Only the last line of ErrorLog.txt beside the test binaries is checked, so lines from
        // earlier runs don't matter.
        Assert.Contains("AlarmCenter服务未启动", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt")).Last());
    }

    [Fact]
    public void ExecuteSQL_And_GetDataTableFromSQL()
    {
        // ExecuteSQL answers with the affected row count, here 1; the Sql helper relies on that
        // count being above zero.
        Assert.Equal(1, ClassLib.ExecuteSQL("insert into Equip(equip_no,equip_nm) values(4,'Lamp')", "admin"));
        // Rows[0] is the new row only because this test seeds no other Equip rows.
        Assert.Equal("Lamp", ClassLib.GetDataTableFromSQL("select equip_nm from Equip", "admin").Rows[0][0]);
    }

    [Fact]
    public void LoginService_GivesTheRoles_OnlyForTheRightPassword()
    {
        // GWUser holds the MD5 of the user name, of the password and of the comma-separated roles.
        // The roles are expected back in plain text for the right password and "false" for a wrong
        // one.
        Sql("insert into GWUser values('" + ClassLib.MD5Encrypt("amy") + "','" + ClassLib.MD5Encrypt("pw") + "','" + ClassLib.MD5Encrypt("admin,operator") + "')");
        Assert.Equal("admin,operator", ClassLib.LoginService("amy", "pw"));
        Assert.Equal("false", ClassLib.LoginService("amy", "bad"));
    }

    [Fact]
    public void GetAlarmConfig()
    {
        Sql("insert into GWSnapshotConfig values('alarm',1,3)");
        // The numeric levels 1 and 3 are expected as JSON strings, not numbers.
        Assert.Equal("[{\"Name\":\"alarm\",\"LevelMin\":\"1\",\"LevelMax\":\"3\"}]", ClassLib.GetAlarmConfig("admin"));
    }

    [Fact]
    public void GetRealTimeEvent_ListsTheAskedLevelsAndEquipment()
    {
        Events();
        // The first argument lists levels and the second lists equipment. Temp high (device 1,
        // level 3) passes both filters. Fan stop fails because device 2 is not in "1,3", and
        // Chiller stop fails because level 5 is not in "3,1".
        string json = ClassLib.GetRealTimeEvent("3,1", "1,3");
        Assert.Contains("\"事件\":\"Temp high\"", json);
        Assert.DoesNotContain("Fan stop", json);
        Assert.DoesNotContain("Chiller stop", json);
    }

    [Fact]
    public void GetRealTimeEventCount_CountsFiveLevelGroups_AndNeedsAllFive()
    {
        Events();
        // Groups are separated by ';' and levels within a group by ','. "3,4" matches the level 3
        // event and gives 1, "1" gives 1, "2" and "6" give 0, and "5" gives 1, so the answer is
        // "1,1,0,0,1". With only two groups the answer is "false".
        Assert.Equal("1,1,0,0,1", ClassLib.GetRealTimeEventCount("3,4;1;2;6;5", ""));
        Assert.Equal("false", ClassLib.GetRealTimeEventCount("3;1", ""));
    }

    [Fact]
    public void EventConfirm_ConfirmsTheEvent_AndTextsEachPhone()
    {
        Events();
        // The arguments are the advice text, a flag, comma-separated phone numbers, the event text
        // and time, and the confirming user. An event text that matches no row gives "false".
        Assert.Equal("true", ClassLib.EventConfirm("fixed", "true", "111,222", "Temp high", T9, "amy"));
        Assert.Equal("false", ClassLib.EventConfirm("fixed", "true", "333", "No such event", T9, "amy"));
        Assert.Contains("\"确认\":\"True\",\"处理意见\":\"fixed\"", ClassLib.GetRealTimeEvent("3", "1"));
        // Each listed phone is expected to leave a SysEvt entry naming its number. The failed
        // confirmation must leave none, hence the absence of 333.
        string sys = ClassLib.EventQueryHistory("SysEvt", "2000-01-01,2100-01-01", "");
        Assert.Contains("111", sys);
        Assert.Contains("222", sys);
        Assert.DoesNotContain("333", sys);
    }

    [Fact]
    public void GWEquipTree_GivesTheTreeFilesInnerXml()
    {
        Directory.CreateDirectory(Path.Combine(Root, "data", "AlarmCenter"));
        File.WriteAllText(Path.Combine(Root, "data", "AlarmCenter", "GWEquipTree.xml"), "<root><item no=\"1\" /></root>");
        // Only the inner XML of the root element of data/AlarmCenter/GWEquipTree.xml under the
        // server folder is expected, without the root tag itself.
        Assert.Equal("<item no=\"1\" />", ClassLib.GWEquipTree());
    }

    [Fact]
    public void EquipmentLists()
    {
        Equipment();
        Sql("insert into WebUser(Name,Browse_Equip_List) values('bob','1,3')");
        Assert.Contains("{\"name\":\"Fan\",\"value\":\"2\"}", ClassLib.EquipItemList());
        // The WebUser row allows browsing devices 1 and 3, so the Chiller (3) is listed and the
        // Fan (2) is not. EquipItemList ignores that row and gives name/value pairs for every
        // device.
        string list = ClassLib.EquipList("bob");
        Assert.Contains("Chiller", list);
        Assert.DoesNotContain("Fan", list);
        Assert.Equal("Fan", ClassLib.GetEquipName("2"));
        // Each device is given as number, name and state joined by ',' and separated by ';', with
        // state 1 for all three.
        Assert.Equal("1,Pump,1;2,Fan,1;3,Chiller,1", ClassLib.GetEquipAllState());
    }

    [Fact]
    public void ConfigurationTables()
    {
        Equipment();
        string equip = ClassLib.GetSystemConfig("Equip", "1,3");
        Assert.Contains("Chiller", equip);
        Assert.DoesNotContain("Fan", equip);
        Assert.Contains("\"set_nm\":\"Start\"", ClassLib.GetSetParmItem("1", "1"));
        // Device 1 has exactly one row in each of ycp, yxp and SetParm, so all three counts are 1
        // whatever their order.
        Assert.Equal("[{\"count\":\"1\"},{\"count\":\"1\"},{\"count\":\"1\"}]", ClassLib.EquipItemCount("1", "admin"));
    }

    [Fact]
    public void GetRealTimeData_GivesYcAndYxItems()
    {
        Equipment();
        Sql("insert into HistoryYc values(1,1,'2026-12-13 09:00:00',21.5)");
        // The telemetry value 21.5 comes from the HistoryYc row and the status value 1 from
        // yxp.initval. Unlike the table-query JSON, these values are unquoted numbers.
        Assert.Contains("\"m_YCNm\":\"Temp\",\"m_YCValue\":21.5", ClassLib.GetRealTimeData("1", "ycp"));
        Assert.Contains("\"m_YXNm\":\"Run\",\"m_YXValue\":1", ClassLib.GetRealTimeData("1", "yxp"));
    }

    [Fact]
    public void SetupsCommands_LeaveSetEvtRows()
    {
        Equipment();
        // Each variant must answer "true" and leave a SetEvt row whose text is built from its
        // arguments. SetupsCommand1 and SetupsCommand2 take the name and instructions from the
        // seeded SetParm row: SetupsCommand1 uses the row's own value "on", while SetupsCommand2
        // gives "Start SW 1 off". SetupsCommand3 puts its last argument first.
        Assert.Equal("true", ClassLib.SetupsCommand("1", "M0", "m", "5", "amy"));
        Assert.Equal("true", ClassLib.SetupsCommand1("1", "1"));
        Assert.Equal("true", ClassLib.SetupsCommand2("1", "1", "off"));
        Assert.Equal("true", ClassLib.SetupsCommand3("1", "M3", "m", "5", "J"));
        Assert.Equal("true", ClassLib.SetupsCommand4("1", "M4", "m", "6"));
        // The window is one hour either side of now, so the rows are expected to carry the time
        // they were written.
        string history = ClassLib.EventQueryHistory("SetEvt", DateTime.Now.AddHours(-1) + "," + DateTime.Now.AddHours(1), "1");
        foreach (string evt in new[] { "M0 m 5", "Start SW 1 on", "Start SW 1 off", "J M3 m 5", "M4 m 6" }) Assert.Contains(evt, history);
    }

    [Fact]
    public void EventQueryHistory_BetweenTwoTimes_ForTheListedEquipment()
    {
        Events();
        // The window from ten past nine to noon drops the 9:00 event, and the equipment list "1,2"
        // drops device 3, which leaves only Fan stop.
        Assert.Equal("[{\"equip_nm\":\"Fan\",\"event\":\"Fan stop\",\"time\":\"" + T9.Replace("9:00", "9:30") + "\"}]",
            ClassLib.EventQueryHistory("YcYxEvt", "2026-12-13 09:10,2026-12-13 12:00", "1,2"));
        // A table name that is not accepted gives "false" rather than an empty list.
        Assert.Equal("false", ClassLib.EventQueryHistory("Nope", "2026-12-13 09:10,2026-12-13 12:00", ""));
    }

    [Fact]
    public void SystemSetupsChange_CountsRowsThatChangeNothing()
    {
        Equipment();
        Assert.Contains("\"yc_nm\"", ClassLib.SystemSetupsName("ycp"));
        // Each entry names a key (equip_no, yc_no), a column and a value that already carries its
        // SQL quotes. The first entry renames point 1 to T2. The second targets point 9, which
        // does not exist. The third would change the key yc_no itself, but point 1 keeps number 1
        // afterwards. The two entries that changed nothing give "false:2".
        string json = "[{\"equip_no\":\"1\",\"yc_no\":\"1\",\"name\":\"yc_nm\",\"value\":\"'T2'\"},{\"equip_no\":\"1\",\"yc_no\":\"9\",\"name\":\"yc_nm\",\"value\":\"'T9'\"},"
            + "{\"equip_no\":\"1\",\"yc_no\":\"1\",\"name\":\"yc_no\",\"value\":\"2\"}]";
        Assert.Equal("false:2", ClassLib.SystemSetupsChange(json, "ycp"));
        Assert.Contains("\"yc_no\":\"1\",\"yc_nm\":\"T2\"", ClassLib.GetSystemConfig("ycp", "1"));
    }

    [Fact]
    public void QueryTables()
    {
        Equipment();
        Assert.Contains("\"equip_nm\":\"Pump\"", ClassLib.QueryTableData("Equip"));
        Assert.Equal("false", ClassLib.QueryTableData("Nope"));
        // The names are split on ',' and each table's QueryTableData answer comes back in order,
        // with "false" for the unknown one.
        Assert.Equal(new[] { ClassLib.QueryTableData("yxp"), "false" }, ClassLib.QueryMultiTable("yxp,Nope"));
    }

    [Fact]
    public void InsertTableData_And_CommGWProcCyclesThreeActions()
    {
        // Rows are separated by ';' and columns by ','.
        Assert.Equal("true", ClassLib.InsertTableData("W1,2026-12-13;W2,2026-12-14", "GWProcWeekTable"));
        Assert.Contains("\"WeekTableID\":\"W2\",\"Time\":\"2026-12-14\"", ClassLib.QueryTableData("GWProcWeekTable"));
        // Action "0" inserts the ';'-separated "name,cycle,start" rows, which get TableID 1 and 2.
        // Action "1" deletes by TableID. Action "2" takes "id|assignment" and applies the
        // assignment to that row. Deleting id 1 a second time finds no row and gives "false".
        Assert.Equal("true", ClassLib.CommGWProcCycle("GWProcCycleTable", "0", "oil,30,2026-12-01;belt,7,2026-12-02"));
        Assert.Equal("true", ClassLib.CommGWProcCycle("GWProcCycleTable", "1", "1"));
        Assert.Equal("true", ClassLib.CommGWProcCycle("GWProcCycleTable", "2", "2|Cycle='14'"));
        Assert.Equal("[{\"TableID\":\"2\",\"ProcName\":\"belt\",\"Cycle\":\"14\",\"BeginTime\":\"2026-12-02\"}]", ClassLib.QueryTableData("GWProcCycleTable"));
        Assert.Equal("false", ClassLib.CommGWProcCycle("GWProcCycleTable", "1", "1"));
    }

    [Fact]
    public void SceneEditor_ReplacesTheSceneCommands()
    {
        Equipment();
        // The dot-separated parts are device 1, set number 5, name Scene, type J and value "a b".
        // The space in the value is stored as '+', and the other columns are empty.
        Assert.Equal("true", ClassLib.SceneEditor("1.5.Scene.J.a b"));
        Assert.Contains("\"set_nm\":\"Scene\",\"set_type\":\"J\",\"main_instruction\":\"\",\"minor_instruction\":\"\",\"record\":\"\",\"action\":\"\",\"value\":\"a+b\"", ClassLib.GetSetParmItem("1", "5"));
    }

    [Fact]
    public void VideoConfig()
    {
        Equipment();
        Sql("insert into GW_VideoInfo values(2,1,'cam','rtsp://cam')");
        // With "equip" the answer lists devices (the Fan is expected), while a device number lists
        // that device's cameras.
        Assert.Contains("\"equip_nm\":\"Fan\"", ClassLib.VideoConfig("equip"));
        Assert.Equal("[{\"EquipNum\":\"2\",\"ID\":\"1\",\"Name\":\"cam\",\"Url\":\"rtsp://cam\"}]", ClassLib.VideoConfig("2"));
    }

    /// <summary>
    /// Gzips the UTF-8 text and writes each compressed byte as two lowercase hex digits, joined by
    /// commas. ToArray runs after the using block because disposing the GZipStream writes the last
    /// compressed data and the footer; MemoryStream.ToArray still works after the stream is closed.
    /// </summary>
    static string GzipHex(string text)
    {
        var output = new MemoryStream();
        using (var gzip = new GZipStream(output, CompressionMode.Compress)) { byte[] b = Encoding.UTF8.GetBytes(text); gzip.Write(b, 0, b.Length); }
        return string.Join(",", output.ToArray().Select(b => b.ToString("x2")));
    }

    [Fact]
    public void VoiceControl_GzipBytesOrText()
    {
        // In "byte" mode the decompressed text is the answer. Text of only a space gives the
        // not-recognized reply, and "text" mode returns its input unchanged.
        Assert.Equal("打开水泵", ClassLib.VoiceControl(GzipHex("打开水泵"), "admin", "byte"));
        Assert.Equal("未识别！", ClassLib.VoiceControl(GzipHex(" "), "admin", "byte"));
        Assert.Equal("关闭风机", ClassLib.VoiceControl("关闭风机", "admin", "text"));
    }

    [Fact]
    public void UserPermissions_And_UserPermission()
    {
        // One WebUser is not an administrator and may control devices 1 and 2 and setting 1.1. The
        // other is an administrator with empty lists.
        Sql("insert into WebUser(Name,IsAdministrator,Control_Equip_List,Control_SetItem_List) values('bob',0,'1,2','1.1'),('boss',1,'','')");
        Assert.Equal(new[] { 1, 2 }, ClassLib.UserPermissions("bob").Role_List[0].Control_Equip_List);
        // Every number in "2,1" must be allowed, in any order, while 3 is refused. Passing
        // "GetEquip" returns the stored list itself, and the administrator is allowed device 3
        // despite the empty list.
        Assert.Equal("true", ClassLib.UserPermission("bob", "Control_Equip", "2,1", ""));
        Assert.Equal("false", ClassLib.UserPermission("bob", "Control_Equip", "3", ""));
        Assert.Equal("1.1", ClassLib.UserPermission("bob", "Control_SetItem", "", "GetEquip"));
        Assert.Equal("true", ClassLib.UserPermission("boss", "Control_Equip", "3", ""));
    }

    [Fact]
    public void RichScan_CardScannedBackGivesItsEquipment()
    {
        Equipment();
        // CreateRichScan answers in Base64. The decoded card text, passed back, gives the numbers
        // of all three seeded devices.
        string card = Encoding.UTF8.GetString(Convert.FromBase64String(ClassLib.CreateRichScan("admin")));
        Assert.Equal("1,2,3", ClassLib.ExecuteRichScan("admin", card));
    }

    [Fact]
    public void UserPermissionsUpdage_AddsTheWebPageColumn()
    {
        // Rows are split on '|' and each is a ready-quoted SQL value list. The answer is the
        // number inserted, 2, and the table is then expected to show a WebPage column holding "1".
        Assert.Equal(2, ClassLib.UserPermissionsUpdage("admin", "1,'a','A',0,'1'|2,'b','B',1,'1'", "GWAddinModule"));
        Assert.Contains("\"ClassName\":\"B\",\"MultiScreens\":\"1\",\"WebPage\":\"1\"", ClassLib.QueryTableData("GWAddinModule"));
    }

    [Fact]
    public void ExpressionEval()
    {
        // The trailing '$' ends the expression. 666*7/8 is 582.75, and 333+555-582.75 is 305.25;
        // an unparsable expression gives "false".
        Assert.Equal(305.25, Convert.ToDouble(ClassLib.ExpressionEval("333+555-666*7.0/8.0$", "admin")));
        Assert.Equal("false", ClassLib.ExpressionEval("333+*$", "admin"));
    }

    [Fact]
    public void WeihuRecords_AddAndRemove()
    {
        // The photos are comma-separated Base64 values, and the Photos column is expected to hold
        // their count, 2. The first record gets ID 1, which the removal uses, leaving the table as
        // the empty JSON array "[]".
        Assert.Equal("true", ClassLib.AddWeihuRecord4ZC("Z1", "amy", "oil", Convert.ToBase64String(new byte[] { 1 }) + "," + Convert.ToBase64String(new byte[] { 2 })));
        Assert.Contains("\"ID\":\"1\",\"ZiChanID\":\"Z1\",\"Name\":\"amy\",\"Record\":\"oil\",\"Photos\":\"2\"", ClassLib.QueryTableData("WeihuRecord"));
        Assert.Equal("true", ClassLib.RemoveWeihuRecord4ZC("1"));
        Assert.Equal("[]", ClassLib.QueryTableData("WeihuRecord"));
    }

    [Fact]
    public void Image_SentThenFetched()
    {
        string image = Convert.ToBase64String(new byte[] { 0xff, 0xd8, 7 });
        Assert.Equal("true", ClassLib.SendImageToSvr("Z1", image));
        // The Base64 image stored under the asset id must come back unchanged.
        Assert.Equal(image, ClassLib.GetImageFromSvr("Z1"));
    }

    [Fact]
    public void HistoryCurves()
    {
        Sql("insert into HistoryYc values(1,1,'2026-12-13 08:00:00',20),(1,1,'2026-12-13 09:00:00',21.5),(1,1,'2026-12-13 11:00:00',22.5),(1,1,'2026-12-13 13:00:00',23)");
        // The readings are at 8:00, 9:00, 11:00 and 13:00, so the window from 8:30 to noon keeps
        // 9:00 and 11:00. GetHistoryYCP gives the first of these, 21.5.
        ycpModel first = ClassLib.GetHistoryYCP("2026-12-13 08:30", "2026-12-13 12:00", 1, 1);
        Assert.Equal(21.5, first.Value);
        string points = ClassLib.GetHistoryYCP2("2026-12-13 08:30", "2026-12-13 12:00", 1, 1);
        // Each point's datetime is the OLE Automation date number printed in round-trip "R"
        // format, followed by its value.
        Assert.Equal("[{\"datetime\":" + new DateTime(2026, 12, 13, 9, 0, 0).ToOADate().ToString("R") + ",\"value\":21.5},{\"datetime\":"
            + new DateTime(2026, 12, 13, 11, 0, 0).ToOADate().ToString("R") + ",\"value\":22.5}]", points);
    }

    [Fact]
    public void FolderListing_And_TodaysPicturesCompressed()
    {
        string dir = Path.Combine(Root, "pics");
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        using (var bmp = new Bitmap(400, 300)) { bmp.Save(Path.Combine(dir, "a.jpg"), ImageFormat.Jpeg); bmp.Save(Path.Combine(dir, "b.jpg"), ImageFormat.Jpeg); }
        // The listing is expected to name both the subfolder and the files.
        string listing = ClassLib.GetFileStructure(dir, "");
        Assert.Contains("sub", listing);
        Assert.Contains("b.jpg", listing);
        // The date is today in "yyyy,M,d" form, which matches the just-written files. Both
        // 400-pixel JPEGs are counted, and each gets a 200-pixel-wide copy in a min subfolder.
        Assert.Equal("2", ClassLib.CompressPictureAll(dir, "*.jpg", DateTime.Now.ToString("yyyy,M,d")));
        using (Image small = Image.FromStream(File.OpenRead(Path.Combine(dir, "min", "a.jpg")))) Assert.Equal(200, small.Width);
    }
}
