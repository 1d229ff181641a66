// 替身（stand-in）：监控服务器客户端 AlarmCenter.DataCenter 的替身。这里没有服务器，也不连网络：
// 服务器的状态是设置 DataCenterRoot 所指的文件夹（SQLite 数据库 DataCenter.db、设备树、图片），
// 只有 ClassLib 与 Methods.RunProxy 调用的成员。
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using AlarmCenter.Core;
using AlarmCenterWcfServiceLibrary;
using Mono.Data.Sqlite;

namespace AlarmCenter.DataCenter
{
    public static class DataCenter
    {
        public static DbProxy db_proxy;
        public static Proxy proxy;
        public static UserItem LoginUser;

        /// <summary>设置 DataCenterRoot 所指的文件夹（相对于程序根目录）</summary>
        static string ConfiguredRoot()
        {
            string dir = ConfigurationManager.AppSettings["DataCenterRoot"];
            if (string.IsNullOrWhiteSpace(dir)) return null;
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir));
        }

        /// <summary>连接正常：已连接的服务器的数据库仍在</summary>
        public static bool ProxyIsOk
        {
            get { return db_proxy != null && File.Exists(db_proxy.File); }
        }

        /// <summary>以 userName 连接服务器；文件夹未设置或不存在时如同服务器未启动</summary>
        public static void Connect(string ip, int port, string userName)
        {
            string dir = ConfiguredRoot();
            if (dir == null || !Directory.Exists(dir))
                throw new InvalidOperationException("AlarmCenter " + ip + ":" + port + " 未启动：" + dir);
            var db = new DbProxy(Path.Combine(dir, "DataCenter.db"));
            if (!File.Exists(db.File))
            {
                using (var s = new StreamReader(typeof(DataCenter).Assembly.GetManifestResourceStream("DataCenter.sql")))
                    if (db.ExecuteSQL(s.ReadToEnd()) < 0) throw new InvalidOperationException("无法建立 " + db.File);
            }
            db_proxy = db;
            proxy = new Proxy(dir);
            LoginUser = new UserItem { UserName = userName };
        }

        /// <summary>HistoryYc 中 begin 到 end 之间的曲线点，按时间排序</summary>
        public static List<CurvePoint> LoadHistoryCurveData(DateTime begin, DateTime end, int kind, int equip_no, int yc_no)
        {
            DataTable dt = db_proxy.Query("select time,value from HistoryYc where equip_no=@0 and yc_no=@1 and time>=@2 and time<=@3 order by time",
                equip_no, yc_no, begin.ToString("yyyy-MM-dd HH:mm:ss"), end.ToString("yyyy-MM-dd HH:mm:ss"));
            return dt.Rows.Cast<DataRow>().Select(r => new CurvePoint
            {
                datetime = Convert.ToDateTime(r["time"]).ToOADate(),
                value = r["value"] is DBNull ? double.NaN : Convert.ToDouble(r["value"])
            }).ToList();
        }
    }

    /// <summary>服务器数据库的代理：DataCenter.db</summary>
    public class DbProxy
    {
        internal readonly string File;
        internal DbProxy(string file) { File = file; }

        /// <summary>带参数的查询，参数名为 @0、@1……</summary>
        internal DataTable Query(string sql, params object[] args)
        {
            using (var conn = new SqliteConnection("Data Source=" + File))
            using (var cmd = new SqliteCommand(sql, conn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@" + i, args[i]);
                var dt = new DataTable("Table");
                new SqliteDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>带参数执行，返回影响行数</summary>
        internal int Execute(string sql, params object[] args)
        {
            using (var conn = new SqliteConnection("Data Source=" + File))
            using (var cmd = new SqliteCommand(sql, conn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@" + i, args[i]);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>查询；SQL 出错时返回 null</summary>
        public DataTable GetDataTableFromSQL(string sql)
        {
            try { return Query(sql); }
            catch (Exception) { return null; }
        }

        /// <summary>执行；SQL 出错时返回 -1</summary>
        public int ExecuteSQL(string sql)
        {
            try { return Execute(sql); }
            catch (Exception) { return -1; }
        }

        public byte[] ReadAllBytesFromFile(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }
    }

    /// <summary>服务器的代理：命令、短信、确认写成 SetEvt、SysEvt 记录，代替设备与短信猫</summary>
    public class Proxy
    {
        readonly string root;
        internal Proxy(string root) { this.root = root; }
        DbProxy Db { get { return DataCenter.db_proxy; } }

        public string GetUserName2SF() { return DataCenter.LoginUser.UserName; }

        /// <summary>已连接的用户；连接断开时为 null</summary>
        public string GetName2SF() { return DataCenter.ProxyIsOk ? DataCenter.LoginUser.UserName : null; }

        public string GetApplicationRootPath() { return root; }

        /// <summary>一条命令记为一条 SetEvt 记录</summary>
        void Command(int equip_no, string command, string user)
        {
            Db.Execute("insert into SetEvt(equip_no,event,operator,time) values(@0,@1,@2,@3)",
                equip_no, command, user, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        void SysEvent(string text)
        {
            Db.Execute("insert into SysEvt(event,time) values(@0,@1)", text, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>SetParm 中的一条设置：名称 主命令 次命令 值</summary>
        string SetItem(int equip_no, int set_no, string value)
        {
            DataTable dt = Db.Query("select set_nm,main_instruction,minor_instruction,value from SetParm where equip_no=@0 and set_no=@1", equip_no, set_no);
            DataRow r = dt.Rows[0];
            return r["set_nm"] + " " + r["main_instruction"] + " " + r["minor_instruction"] + " " + (value ?? r["value"].ToString());
        }

        public void SetParm(int equip_no, string main_instruction, string minor_instruction, string value, string user)
        {
            Command(equip_no, main_instruction + " " + minor_instruction + " " + value, user);
        }

        public void SetParm1(int equip_no, int set_no, string user)
        {
            Command(equip_no, SetItem(equip_no, set_no, null), user);
        }

        public void SetParm1_1(int equip_no, int set_no, string value, string user, bool wait)
        {
            Command(equip_no, SetItem(equip_no, set_no, value), user);
        }

        public void SetParm2(int equip_no, string main_instruction, string minor_instruction, string value, string type, string user)
        {
            Command(equip_no, type + " " + main_instruction + " " + minor_instruction + " " + value, user);
        }

        public void SetParm_1(int equip_no, string main_instruction, string minor_instruction, string value, string user, bool wait)
        {
            Command(equip_no, main_instruction + " " + minor_instruction + " " + value, user);
        }

        public void SendSMS(string tel, string text)
        {
            SysEvent("短信 " + tel + "：" + text);
        }

        /// <summary>确认实时事件：标记 YcYxEvt 中的那条事件，并记一条 SysEvt</summary>
        public void ConfirmedRealTimeEventItem(WcfRealTimeEventItem item)
        {
            Db.Execute("update YcYxEvt set confirmed=1,proc_advice=@0,user_confirmed=@1,dt_confirmed=@2 where equip_no=@3 and event=@4 and time=@5",
                item.Proc_advice_Msg, item.User_Confirmed, item.Dt_Confirmed.ToString("yyyy-MM-dd HH:mm:ss"), item.Equipno, item.EventMsg,
                item.Time.ToString("yyyy-MM-dd HH:mm:ss"));
            SysEvent("确认 " + item.EventMsg + "：" + item.Proc_advice_Msg + "（" + item.User_Confirmed + "）");
        }

        /// <summary>设备每次都从 Equip、ycp、yxp 读出，没有缓存可重载</summary>
        public void ResetEquips() { }

        /// <summary>没有语音引擎：字节按 UTF-8 读出的文字就是所说的命令</summary>
        public WcfVoiceItem SetVCtrol(byte[] voice, string user)
        {
            return SetVCtrol1(Encoding.UTF8.GetString(voice), user);
        }

        public WcfVoiceItem SetVCtrol1(string text, string user)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            return new WcfVoiceItem { Vstring = text.Trim() };
        }

        /// <summary>二维码名片的内容（UTF-8），每台设备一行“equip_no,equip_nm”；不画图</summary>
        public byte[] CreateQrCode4Owner(string user)
        {
            DataTable dt = Db.Query("select equip_no,equip_nm from Equip order by equip_no");
            return Encoding.UTF8.GetBytes(string.Join("\n", dt.Rows.Cast<DataRow>().Select(r => r[0] + "," + r[1])));
        }

        /// <summary>扫描内容中服务器所有的设备编号</summary>
        public bool QRScan4Equip1(string user, string data, out string ids)
        {
            var nos = new List<string>();
            foreach (string line in data.Split('\n'))
            {
                int no;
                if (int.TryParse(line.Split(',')[0].Trim(), out no) && Db.Query("select 1 from Equip where equip_no=@0", no).Rows.Count > 0)
                    nos.Add(no.ToString());
            }
            ids = string.Join(",", nos);
            return nos.Count > 0;
        }

        public bool AddWeihuRecord4ZC(string zcid, string name, string record, List<byte[]> photos)
        {
            return Db.Execute("insert into WeihuRecord(ZiChanID,Name,Record,Photos,time) values(@0,@1,@2,@3,@4)",
                zcid, name, record, photos.Count, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) > 0;
        }

        public bool RemoveWeihuRecord4ZC(long id)
        {
            return Db.Execute("delete from WeihuRecord where ID=@0", id) > 0;
        }

        string ImageFile(string zcid) { return Path.Combine(root, "Images", zcid); }

        public void SendImageToSvr(string zcid, byte[] bytes)
        {
            Directory.CreateDirectory(Path.Combine(root, "Images"));
            File.WriteAllBytes(ImageFile(zcid), bytes);
        }

        public byte[] GetImageFromSvr(string zcid)
        {
            return File.Exists(ImageFile(zcid)) ? File.ReadAllBytes(ImageFile(zcid)) : null;
        }
    }
}
