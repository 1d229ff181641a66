/*
 * Provides static methods that web endpoints call to reach the AlarmCenter data service: they read
 * and change the database through DataCenter.db_proxy, send commands through DataCenter.proxy, and
 * read cached equipment and real-time event collections from Proxy_DataCenter. ConnectService is
 * the shared entry point and rebuilds the proxy only when DataCenter.ProxyIsOk is false, so many
 * methods call it first and ignore what it returns. Almost every method wraps its work in
 * try/catch, writes the exception through ErrorLog and returns a plain string, usually "false",
 * "true" or JSON. Values put into SQL text are first passed through int.Parse or long.Parse, have
 * ] doubled inside brackets, have ' doubled, or must match the SqlValue pattern. A few methods
 * also work with the current HttpContext, local files or external command lines.
 */
using ExpressionEvaluation;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using AlarmCenter.Core;
using AlarmCenter.DataCenter;
using AlarmCenter.WCFPlug;
using AlarmCenter.Core.Collections;
using AlarmCenterWcfServiceLibrary;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using NorbeTra.Net.Data;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Web.SessionState;

using System.Data;

using System.Web.UI.HtmlControls;
using System.Web.Services.Protocols;
using System.Runtime.InteropServices;
using System.Net.Mail;

namespace NorbeTra.Net
{
    /// <summary>
    /// All members are static and keep no state of their own. ErrorLog and the other helpers that
    /// are called without a qualifier are inherited from Data.Methods. SqlValue matches one SQL
    /// literal: an optionally negative run of digits and dots, or single-quoted text in which any
    /// embedded quote is doubled. For example 12.5, -3, 1.2.3 and 'O''Brien' match, but 'abc (no
    /// closing quote) and 1+1 do not.
    /// </summary>
    public class ClassLib:Data.Methods
    {
        //SQL中的一个值：数字或'文本'（文本中的'写作''）
        private const string SqlValue = @"(-?[0-9.]+|'([^']|'')*')";

        /// <summary>
        /// 自动适配当前最新版本的AlarmCenterWcfServiceLibrary库
        /// </summary>
        /// <param name="fromPath">适配的库来源文件目录</param>
        /// <returns>自动适配结果提示</returns>
        public static string VersionAutoUpdate(string fromPath)
        {
            // File names are appended to both directories with no separator added, so fromPath
            // must end with a path separator, as each of the probed drive candidates does.
            string toPath = HttpRuntime.BinDirectory;
            string alarmCenterDir = fromPath;

            string wcffilepath = toPath + @"AlarmCenter.DataCenter.dll";

            // Only the empty string starts the drive search. A null fromPath skips the search and
            // is then concatenated as if it were empty.
            if (alarmCenterDir == "")
            {
                // The candidates are tried in the order C, D, E, F, and the first directory that
                // exists is used.
                string[] drivers = new[] { @"C:\AlarmCenter\bin\", @"D:\AlarmCenter\bin\", @"E:\AlarmCenter\bin\", @"F:\AlarmCenter\bin\" };//自动查找可能存在的盘符
                foreach (string drive in drivers)
                {
                    if (Directory.Exists(drive)) { alarmCenterDir = drive; break; }
                }
                if (alarmCenterDir == "")
                {
                    return "无法找到AlarmCenter程序目录";
                }
            }
            string wcffilepath_Alarm = alarmCenterDir + "AlarmCenter.DataCenter.dll";
            // GetDLLVersion reports failure with the string "false", which is why that value is
            // compared here instead of an exception being caught.
            string wcfVer = GetDLLVersion(wcffilepath);
            string wcfVer_alarm = GetDLLVersion(wcffilepath_Alarm);
            if (wcfVer == "false" || wcfVer_alarm == "false") { return "无法获取到程序版本"; }
            try
            {
                // Only the versions of AlarmCenter.DataCenter.dll are compared. When they differ,
                // three DLLs are copied in sequence with overwrite. When they match, nothing is
                // copied and the method still reports success. If a later copy throws, the files
                // copied before it stay replaced and the catch returns the failure text.
                if (wcfVer != wcfVer_alarm)
                {
                    File.Copy(wcffilepath_Alarm, wcffilepath, true);
                    string coreDll = @"\AlarmCenter.Core.dll";
                    File.Copy(alarmCenterDir + coreDll, toPath + coreDll, true);
                    string wcfLibraryDll = @"\AlarmCenterWcfServiceLibrary.dll";
                    File.Copy(alarmCenterDir + wcfLibraryDll, toPath + wcfLibraryDll, true);

                }
                return "适配成功";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "适配失败";
            }
        }

        public static string ProgramVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 连接AlarmCenter服务
        /// </summary>
        /// <param name="user_name">AlarmCenter用户名</param>
        /// <returns>连接状态</returns>
        public static string ConnectService(string user_name)
        {
            // These are declared outside the try so that the catch blocks can put the address and
            // port in their log messages.
            string ip = "";
            string port = "";
            try
            {
                //当代理连接不正常时才会重新连接代理
                if (!DataCenter.ProxyIsOk)
                {
                    // The port setting is read only when Ipaddress is blank. When an Ipaddress is
                    // configured, port stays "" and is passed to RunProxy empty. With neither
                    // setting, port becomes "808" and getHostIp(808) supplies the address.
                    ip = ConfigurationManager.AppSettings["Ipaddress"];
                    if (string.IsNullOrWhiteSpace(ip))
                    {
                        port = ConfigurationManager.AppSettings["port"];
                        if (string.IsNullOrWhiteSpace(port))
                        {
                            port = "808";
                        }
                        // A port setting that isn't numeric makes int.Parse throw a
                        // FormatException, which the general catch turns into "false".
                        int serverport = int.Parse(port);
                        ip = getHostIp(serverport);
                    }
                    // RunProxy receives a fixed password literal. Only user_name comes from the
                    // caller.
                    return RunProxy(ip, port, user_name, "pwd");
                }
                else
                {
                    return DataCenter.proxy.GetUserName2SF();
                }
            }
            catch (CommunicationObjectFaultedException)
            {
                ErrorLog("当前IP：" + ip + "，端口：" + port + "\n 该错误可能由于：与AlarmCenter服务绑定IP和端口未匹配，请在web.config配置中固定IP和端口", "");
                return "false";
            }
            catch (InvalidOperationException)
            {
                ErrorLog("AlarmCenter服务未启动或服务运行出错，若服务出错请查看/AlarmCenter/XLog.txt错误日志", "");
                return "false";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        /// <summary>
        /// 从SQL中获取数据
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>DataTable</returns>
        public static DataTable GetDataTableFromSQL(string sql, string userName)
        {
            // A null or empty statement returns null at once and never connects.
            if (String.IsNullOrEmpty(sql)) return null;
            try
            {
                // The connection result is ignored. If connecting failed, the query is still
                // attempted, and any exception it raises becomes a null return.
                ConnectService(userName);
                return DataCenter.db_proxy.GetDataTableFromSQL(sql);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return null;
            }
        }

        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>影响行数</returns>
        public static int ExecuteSQL(string sql, string userName)
        {
            // A return of 0 means an empty statement, a failure or no affected rows. Callers
            // cannot tell these cases apart.
            if (String.IsNullOrEmpty(sql)) return 0;
            try
            {
                ConnectService(userName);
                return DataCenter.db_proxy.ExecuteSQL(sql);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return 0;
            }
        }


        //代理服务是否连接成功，若连接则执行代码。若断开则重连后执行代码。
        public static string GetName2SFService(string userName)
        {
            // The proxy is tried first without reconnecting. A null name leads to one reconnect
            // and one retry. An exception leads to a reconnect and retry inside the catch. The
            // result can still be null if the retry also yields null, and it is "false" only when
            // the retry throws.
            try
            {
                string username = DataCenter.proxy.GetName2SF();
                if (username == null)
                {
                    ConnectService(userName); 
                    username = DataCenter.proxy.GetName2SF();
                }
                return username;
            }
            catch (Exception)
            {
                try
                {
                    ConnectService(userName);
                    return DataCenter.proxy.GetName2SF();
                }
                catch (Exception ex2)
                {
                    ErrorLog(ex2.ToString(), "");
                    return "false";
                }
            }

        }

        /// <summary>
        /// 登陆服务
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="userPwd">密码</param>
        /// <returns>true，成功，false error</returns>
        public static string LoginService(string userName, string userPwd)
        {
            try
            {
                // The name and the password both go through MD5Encrypt before the comparison, so
                // GWUser must hold both columns in that encoded form. The plain userName is still
                // used for the connection.
                string username = MD5Encrypt(userName);
                string userpwd = MD5Encrypt(userPwd);
                // If the query fails, GetDataTableFromSQL returns null. The Rows access below then
                // throws, and the catch returns "false".
                DataTable dt = GetDataTableFromSQL("select * from GWUser where Name='" + username.Replace("'", "''") + "'and Password='" + userpwd.Replace("'", "''") + "'",userName);
                if (dt.Rows.Count <= 0) { return "false"; }
                else
                {
                    // Only the first matching row is used. Its Roles column is passed through
                    // MD5Decrypt and returned as the login result.
                    return MD5Decrypt(dt.Rows[0]["Roles"].ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        /// <summary>
        /// 获取GWSnapshotConfig服务配置表
        /// </summary>
        /// <returns></returns>
        public static string GetAlarmConfig(string userName)
        {
            try
            {
                // On failure this method returns an empty string, not "false" as most other
                // methods here do.
                ConnectService(userName);
                string sql = "select * from GWSnapshotConfig";
                DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                return DatatableAndJson.ToJson(dt);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "";
            }

        }
        /// <summary>
        /// 获取实时事件
        /// </summary>
        /// <param name="event_Level_list">事件级别集合</param>
        /// <returns>Datatable类型的json字符串</returns>
        public static string GetRealTimeEvent(string event_Level_list, string equip_no_list)
        {
            // There is no try/catch, so errors reach the caller. An empty level list yields [""],
            // and int.Parse throws on the first event that passes the equipment filter. A null
            // equip_no_list is not equal to "" and makes Split throw.
            string[] eventList = event_Level_list.Split(',');
            string[] equiplist = null;
            if (equip_no_list != "") { equiplist = equip_no_list.Split(','); }
            // The events are copied into a list before the loop, so the loop works over a fixed
            // set of items.
            List<myRealTimeEventItem> m_AllRealTimeEventList = Proxy_DataCenter.RealTimeEventList.ToList();     //所有的实时事件列表
            DataTable dt = new DataTable();
            dt.Columns.Add("类型");
            dt.Columns.Add("时间");
            dt.Columns.Add("事件");
            dt.Columns.Add("确认");
            dt.Columns.Add("处理意见");
            dt.Columns.Add("equip_no");
            dt.Columns.Add("ycyx_no");
            foreach (myRealTimeEventItem realTimeitem in m_AllRealTimeEventList)
            {
                // An event is kept only when its Equipno text exactly equals one list entry.
                // Entries are not trimmed, so "1, 2" does not match equipment 2 because the entry
                // is " 2".
                if (equiplist != null) { bool equipflag = true; for (int i = 0; i < equiplist.Length; i++) { if (equiplist[i] == realTimeitem.Equipno.ToString()) { equipflag = false; } } if (equipflag) { continue; } }
                // A row is created for every event that passes the filter, but it is added only
                // when the level matches. Rows for other levels are discarded.
                DataRow newRow = dt.NewRow();
                // Example: with levels "1,3", an event of level 3 matches the second entry. Its
                // row is added once, and break stops any second add.
                for (int m = 0; m < eventList.Length; m++)
                {
                    if (realTimeitem.Level == int.Parse(eventList[m]))
                    {
                        newRow[0] = realTimeitem.Level;
                        newRow[1] = realTimeitem.Time;
                        newRow[2] = realTimeitem.EventMsg;
                        newRow[3] = realTimeitem.bConfirmed;
                        newRow[4] = realTimeitem.Proc_advice_Msg;
                        newRow[5] = realTimeitem.Equipno;
                        newRow[6] = realTimeitem.Ycyxno;
                        dt.Rows.Add(newRow);
                        break;
                    }
                }
            }
            return DatatableAndJson.ToJson(dt);
        }

        //获取实时事件个数
        public static string GetRealTimeEventCount(string event_Level_list, string equip_no_list)
        {
            try
            {
                // Groups are separated by ';' and the levels inside a group by ','. With
                // "1,2;3;4;5;6", red counts levels 1 and 2, orange counts 3, and so on. Fewer than
                // five groups cause an IndexOutOfRangeException, which returns "false". Groups
                // after the fifth are ignored.
                string[] eventList = event_Level_list.Split(';');
                string[] equiplist = null;
                if (equip_no_list != "") { equiplist = equip_no_list.Split(','); }
                string[][] eventListItem = new string[eventList.Length][];
                for (int i = 0; i < eventList.Length; i++)
                {
                    eventListItem[i] = eventList[i].Split(',');
                }
                List<myRealTimeEventItem> m_AllRealTimeEventList = Proxy_DataCenter.RealTimeEventList.ToList();     //所有的实时事件列表
                int num_Red = 0; int num_Orange = 0; int num_Blue = 0; int num_Yellow = 0; int num_White = 0;
                //事件等级分类为1,2,;3,4,中，首先分割；，然后分割，
                foreach (myRealTimeEventItem realTimeitem in m_AllRealTimeEventList)
                {
                    // The equipment filter is the same exact-text match used in GetRealTimeEvent.
                    if (equiplist != null) { bool equipflag = true; for (int i = 0; i < equiplist.Length; i++) { if (equiplist[i] == realTimeitem.Equipno.ToString()) { equipflag = false; } } if (equipflag) { continue; } }
                    // Levels are compared as strings, so "01" never matches level 1. An event
                    // whose level appears in more than one group is counted in each of those
                    // groups. break stops a duplicate entry from counting the event twice.
                    for (int m = 0; m < eventListItem[0].Length; m++)
                    {
                        if (eventListItem[0][m] == realTimeitem.Level.ToString())
                        {
                            num_Red++;
                            break;
                        }
                    }
                    for (int n = 0; n < eventListItem[1].Length; n++)
                    {
                        if (eventListItem[1][n] == realTimeitem.Level.ToString())
                        {
                            num_Orange++;
                            break;
                        }
                    }
                    for (int n = 0; n < eventListItem[2].Length; n++)
                    {
                        if (eventListItem[2][n] == realTimeitem.Level.ToString())
                        {
                            num_Blue++;
                            break;
                        }
                    }
                    for (int n = 0; n < eventListItem[3].Length; n++)
                    {
                        if (eventListItem[3][n] == realTimeitem.Level.ToString())
                        {
                            num_Yellow++;
                            break;
                        }
                    }
                    for (int n = 0; n < eventListItem[4].Length; n++)
                    {
                        if (eventListItem[4][n] == realTimeitem.Level.ToString())
                        {
                            num_White++;
                            break;
                        }
                    }
                }
                // The five counts are joined in the fixed order red, orange, blue, yellow, white,
                // for example "2,0,1,0,5".
                return num_Red + "," + num_Orange + "," + num_Blue + "," + num_Yellow + "," + num_White;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 实时事件事件处理，处理结果提交至服务，可按需发送短信
        /// </summary>
        /// <param name="procMsg">处理意见</param>
        /// <param name="isMsg">是否发送短信</param>
        /// <param name="telStr">发送的手机号码集合</param>
        /// <param name="procName">事件内容</param>
        /// <param name="procTime">事件时间</param>
        /// <param name="userName">确认人</param>
        /// <returns>true成功，false error</returns>
        public static string EventConfirm(string procMsg, string isMsg, string telStr, string procName, string procTime, string userName)
        {
            try
            {
                List<myRealTimeEventItem> m_AllRealTimeEventList = Proxy_DataCenter.RealTimeEventList.ToList();     //所有的实时事件列表
                myRealTimeEventItem newItem = null;
                //遍历列表，找到事件项
                foreach (myRealTimeEventItem item in m_AllRealTimeEventList)
                {
                    // procTime must equal the event time formatted by DateTime.ToString on the
                    // server, so it depends on the server culture. The loop has no break, so the
                    // last matching event wins.
                    if (item.EventMsg == procName && item.Time.ToString() == procTime)
                    {
                        newItem = item;
                    }
                }
                // An event that isn't found returns "false" before anything is sent to the
                // service.
                if (newItem == null) { return "false"; }//没有该事件
                newItem.bConfirmed = true;
                newItem.Proc_advice_Msg = procMsg;
                newItem.Dt_Confirmed = DateTime.Now;
                newItem.User_Confirmed = userName;
                //创建新的WCFFrontItem（代理类），转入处理服务
                var item2 = new WcfRealTimeEventItem();
                item2.bConfirmed = newItem.bConfirmed;
                item2.Dt_Confirmed = newItem.Dt_Confirmed;
                item2.Equipno = newItem.Equipno;
                item2.EventMsg = procName;
                item2.Level = newItem.Level;
                item2.Proc_advice_Msg = newItem.Proc_advice_Msg;
                item2.Time = newItem.Time;
                item2.Type = newItem.Type;
                item2.User_Confirmed = newItem.User_Confirmed;
                item2.Wavefile = newItem.Wavefile;
                item2.Ycyxno = newItem.Ycyxno;
                item2.Related_pic = newItem.Related_pic;
                item2.m_related_video = newItem.related_video;
                item2.m_PlanNo = newItem.PlanNo;
                DataCenter.proxy.ConfirmedRealTimeEventItem(item2);
                //确认事件后，若需要发送短信则逐个号码发送
                string[] tellist = telStr.Split(',');
                // Texts are sent only when isMsg is exactly "true". Every comma-separated entry
                // gets the same message, and an empty telStr yields one send to "".
                if (isMsg == "true")
                {
                    foreach (string tel in tellist)
                    {
                        string result = string.Format("事件：{0} 处理意见：{1} 发送人：{2}", newItem.EventMsg, procMsg, newItem.User_Confirmed);
                        DataCenter.proxy.SendSMS(tel, result);
                    }
                }
                return "true";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        /// <summary>
        /// 获取最开始配置的监控树信息（无绘图功能）
        /// </summary>
        /// <returns></returns>
        public static string GWEquipTree()
        {
            try
            {
                // The XML path is built from the service's root path, and the file is read through
                // db_proxy. The returned InnerXml is the content of the root element without the
                // root tags themselves.
                string path = DataCenter.proxy.GetApplicationRootPath();
                path += @"\data\AlarmCenter\GWEquipTree.xml";
                byte[] docBytes = DataCenter.db_proxy.ReadAllBytesFromFile(path);
                //这里加载读取的xml文件
                Stream byteStream = new MemoryStream(docBytes);
                XmlDocument doc = new XmlDocument();
                doc.Load(byteStream);
                return doc.DocumentElement.InnerXml;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 生成类型列表（从多装置中构建出来）
        /// </summary>
        /// <returns>equipItemList</returns>
        public static string EquipItemList()
        {
            try
            {
                // The array always starts with a fixed site entry whose value is empty. Each
                // equipment entry follows it, with the name escaped by JavaScriptStringEncode, for
                // example [{"name":"...","value":""},{"name":"Pump","value":"12"}].
                string strItems = "[" + "{\"name\":\"" + "AlarmCenter监控站点" + "\",\"value\":\"" + "" + "\"}";
                Dictionary<int, myEquipItem> dictEqpItem = Proxy_DataCenter.EqpItemDict;
                foreach (myEquipItem item in dictEqpItem.Values)
                {
                    //以逗号分割： {"name":"129全化验仪22","value":"129"}
                    strItems += ",{\"name\":\"" + HttpUtility.JavaScriptStringEncode(item.EquipItem.m_EquipNm) + "\",\"value\":\"" + item.EquipItem.m_iEquipNo + "\"}";
                }
                return strItems + "]";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 获取所有装置list
        /// </summary>
        /// <returns>装置列表</returns>
        public static string EquipList(string userName)
        {
            try
            {
                Dictionary<int, myEquipItem> dictEqpItem = Proxy_DataCenter.EqpItemDict;
                List<myProxy_EquipItem> eqp_list = new List<myProxy_EquipItem>();
                // These calls use the GetEquip return type. UserPermission gives "true" for an
                // administrator and otherwise passes on GetRole's result. Here that result is
                // treated as either "false" or a comma-separated list of equipment numbers.
                string eqp_str = UserPermission(userName, "Browse_Equip", "", "GetEquip");         //包含Equip权限表中的equip_no
                string spe_eqp_str = UserPermission(userName, "Browse_SpecialEquip", "", "GetEquip");       //包含SpecialEquip权限表中的组合equip_no

                // Only when the first list is "true" is every equipment item returned. Special
                // equipment is not examined in that case.
                if (eqp_str == "true")
                {
                    foreach (myEquipItem item in dictEqpItem.Values)
                    {
                        eqp_list.Add(item.EquipItem);
                    }
                    //序列化
                    return new JavaScriptSerializer().Serialize(eqp_list);
                }
                else if (eqp_str != "false" && spe_eqp_str != "false")
                {
                    string[] eqpStrList = eqp_str.Split(',');
                    string[] speEqpStrList = spe_eqp_str.Split(',');
                    foreach (myEquipItem item in dictEqpItem.Values)
                    {
                        foreach (string str1 in eqpStrList)
                        {
                            // Plain entries are compared with the equipment number as exact text.
                            // A number repeated in the list adds the item more than once.
                            if (str1 == item.EquipItem.m_iEquipNo.ToString())
                            {
                                eqp_list.Add(item.EquipItem);
                            }
                        }
                        foreach (string str2 in speEqpStrList)
                        {
                            // A special entry such as "12.3" grants equipment 12, because only the
                            // part before the first '.' is compared. The Contains check skips
                            // items that the plain list already added, and break stops at the
                            // first special match.
                            if (str2.Split('.')[0] == item.EquipItem.m_iEquipNo.ToString() && !eqp_list.Contains(item.EquipItem))
                            {
                                eqp_list.Add(item.EquipItem);
                                break;
                            }
                        }
                    }
                    //序列化
                    return new JavaScriptSerializer().Serialize(eqp_list);
                }
                else
                {
                    return "false";
                }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        public static string GetEquipName(string equip_no)
        {
            try
            {
                // If no row matches, Rows[0] throws and the method returns "false".
                string sql = "SELECT [equip_nm] FROM [Equip] where equip_no=" + int.Parse(equip_no);
                DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                return dt.Rows[0].ItemArray[0].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 获取设备参数ComboTreeView树数据
        /// </summary>
        /// <param name="table_name">需要获取的参数表类型:ycp;yxp;equips</param>
        /// <param name="equip_no_list">指定设备的编号集合</param>
        /// <returns>设备参数表json数据</returns>
        public static string GetSystemConfig(string table_name, string equip_no_list)
        {
            try
            {
                string condition = ConditionEquipNo(equip_no_list);//如果只检索指定编号的数据表
                string sql = "";
                // A table_name that is not one of the four recognised names leaves sql empty. The
                // WHERE clause always comes from ConditionEquipNo.
                if (table_name == "Equip") { sql = "select * from Equip where " + condition + " order by equip_no asc"; }//把参数服务器端固定并验证
                else if (table_name == "ycp") { sql = "select * from ycp where " + condition + " order by equip_no,yc_no asc"; }
                else if (table_name == "yxp") { sql = "select * from yxp where " + condition + " order by equip_no,yx_no asc"; }
                else if (table_name == "SetParm") { sql = "select * from SetParm where " + condition + " order by equip_no,set_no asc"; }
                DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                // A result with no rows is reported as "false", the same value used for an error.
                if (dt.Rows.Count == 0) { return "false"; }
                return DatatableAndJson.ToJson(dt);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 获取实时数据（遥测、遥信）
        /// </summary>
        /// <param name="equip_no">装置编号</param>
        /// <param name="table_name">表名称，ycp遥测，yxp遥信；</param>
        /// <returns>json格式字符串</returns>
        public static string GetRealTimeData(string equip_no, string table_name)
        {
            try
            {
                // An equipment number missing from EqpItemDict throws KeyNotFoundException, which
                // returns "false".
                int Equip_No = int.Parse(equip_no);
                if (table_name == "ycp")
                {
                    myEquipItem item = Proxy_DataCenter.EqpItemDict[Equip_No];
                    //每个遥测项目变化值加到被监控遥测列表
                    Dictionary<int, myProxy_YCItem> YcItemDict = item.YCItemDict;    //遥测区段字典
                    return new JavaScriptSerializer().Serialize(YcItemDict.Values);
                }
                else if (table_name == "yxp")
                {
                    myEquipItem item = Proxy_DataCenter.EqpItemDict[Equip_No];
                    //每个遥信项目变化值加到被监控遥信列表
                    Dictionary<int, myProxy_YXItem> YxItemDict = item.YXItemDict;    //遥信区段字典
                    return new JavaScriptSerializer().Serialize(YxItemDict.Values);
                }
                else
                {
                    // Every table_name other than "ycp" or "yxp" reaches this branch, including
                    // non-empty names, and the same message is logged for all of them.
                    ErrorLog("表名不能为空", "");
                    return "false";
                }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 获取所有装置的状态
        /// </summary>
        /// <returns>装置状态</returns>
        public static string GetEquipAllState()
        {
            try
            {
                string equipall = "";
                Dictionary<int, myEquipItem> dictEqpItem = Proxy_DataCenter.EqpItemDict;
                foreach (myEquipItem item in dictEqpItem.Values)
                {
                    // Each entry is written as "number,name,state;", for example
                    // "1,Pump,0;2,Fan,1;". A name that contains ',' or ';' makes the text
                    // ambiguous to split.
                    equipall += (item.EquipItem.m_iEquipNo + "," + item.EquipItem.m_EquipNm + "," + item.EquipItem.m_State + ";");
                }
                // This drops the trailing ';'. With no equipment, the string is empty,
                // Substring(0, -1) throws, and the method returns "false".
                equipall = equipall.Substring(0, equipall.Length - 1);
                return equipall;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        /// <summary>
        /// 返回各设备项的计数，ycp,yxp,SetParm
        /// </summary>
        /// <param name="equip_no">设备编号</param>
        /// <returns>各表数量</returns>
        public static string EquipItemCount(string equip_no, string userName)
        {
            try
            {
                string ret = ConnectService(userName);
                // Only an explicit "false" from ConnectService stops the method here. Any other
                // text, including a user name, continues.
                if (ret == "false") { ErrorLog("服务器连接已断开", ""); return ret; }
                string sql = "";
                string[] tables = new[] { "ycp", "yxp", "SetParm" };
                // For equip_no 5 this builds "select count(*) as [count] from ycp where equip_no=5
                // union all ... yxp ... union all ... SetParm ...". The result is one row per
                // table, and no separator follows the last table.
                for (int i = 0; i < tables.Length; i++)
                {
                    string str = " union all ";
                    if (i == tables.Length - 1) { str = ""; }
                    sql += ("select count(*) as [count] from " + tables[i] + " where equip_no=" + int.Parse(equip_no) + str);
                }
                DataTable dt = GetDataTableFromSQL(sql, userName);
                return DatatableAndJson.ToJson(dt);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 下发一个定值命令
        /// </summary>
        /// <param name="equip_no">设备编号</param>
        /// <param name="main_instruction">主Ycyxno</param>
        /// <param name="minor_instruction">次Ycyxno</param>
        /// <param name="value">定值值</param>
        /// <returns>true Error</returns>
        public static string SetupsCommand(string equip_no, string main_instruction, string minor_instruction, string value,string user_name)
        {
            try
            {
                // The user passed in by the caller goes to the service. SetupsCommand1 to
                // SetupsCommand4 use DataCenter.LoginUser.UserName.
                int eno = int.Parse(equip_no);
                DataCenter.proxy.SetParm(eno, main_instruction, minor_instruction, value,user_name);
                // "true" only means the proxy call did not throw. The service's handling of the
                // command is not checked.
                return "true";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        //定值执行一条命令服务
        public static string SetupsCommand1(string equip_no, string setNo)
        {
            try
            {
                // This variant takes a set number and no value, so the service uses the stored
                // setting item for that equipment.
                int Equip_no = int.Parse(equip_no);
                int SetNo = int.Parse(setNo);
                string UserName = DataCenter.LoginUser.UserName;
                DataCenter.proxy.SetParm1(Equip_no, SetNo, UserName);
                return "true";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        //定值修改执行一条命令服务
        public static string SetupsCommand2(string equip_no, string setNo,string strValue)
        {
            try
            {
                // Unlike SetupsCommand1, this variant passes strValue to SetParm1_1 along with a
                // fixed false flag.
                int Equip_no = int.Parse(equip_no);
                int SetNo = int.Parse(setNo);
                string UserName = DataCenter.LoginUser.UserName;
                DataCenter.proxy.SetParm1_1(Equip_no, SetNo, strValue, UserName,false);
                return "true";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        //场景命令执行
        public static string SetupsCommand3(string equip_no, string main_instruction, string minor_instruction, string value,string type)
        {
            try
            {
                // The type text is passed to SetParm2 unchanged, after the equipment number and
                // the two instructions.
                int Equip_no = int.Parse(equip_no);
                string UserName = DataCenter.LoginUser.UserName;
                DataCenter.proxy.SetParm2(Equip_no, main_instruction, minor_instruction, value,type, UserName);
                return "true";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        public static string SetupsCommand4(string equip_no, string main_instruction, string minor_instruction, string value)
        {
            try
            {
                // Apart from the service method called and the trailing false flag, this has the
                // same shape as SetupsCommand.
                int Equip_no = int.Parse(equip_no);
                string UserName = DataCenter.LoginUser.UserName;
                DataCenter.proxy.SetParm_1(Equip_no, main_instruction, minor_instruction, value, UserName,false);
                return "true";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }


        /// <summary>
        /// 获取历史事件数据表
        /// </summary>
        /// <param name="tableName">表名称，SetEvt,YcYxEvt,SysEvt;SysEvt</param>
        /// <param name="times">时间集合</param>
        /// <param name="equip_no_list">指定设备的编号集合</param>
        /// <returns>datatable格式json数据</returns>
        public static string EventQueryHistory(string tableName, string times, string equip_no_list)
        {
            try
            {
                string sql = "";
                // SQLTimeConnect supplies the time condition, which is placed after " and " or
                // after WHERE as it stands.
                string timeConnect = SQLTimeConnect(times);
                if (tableName == "YcYxEvt")
                {
                    string equiplistConnect = SQLEquipConnect(equip_no_list, tableName);
                    // The query text opens "(" after WHERE and never closes it, so the fragment
                    // from SQLEquipConnect must supply the closing parenthesis.
                    sql = "select equip_nm,event,time from Equip,YcYxEvt where (Equip.equip_no = YcYxEvt.equip_no " + equiplistConnect + " and " + timeConnect + " order by time desc";
                }
                else if (tableName == "SetEvt")
                {
                    string equiplistConnect = SQLEquipConnect(equip_no_list, tableName);
                    sql = "select equip_nm,event,operator,time from Equip,SetEvt where (Equip.equip_no = SetEvt.equip_no " + equiplistConnect + " and " + timeConnect + " order by time desc";
                }
                else if (tableName == "SysEvt")
                {
                     // SysEvt has no equipment column in this query, so equip_no_list is ignored
                     // for it.
                     sql = "select event,time from SysEvt where " + timeConnect + " order by time desc";
                }
                else
                {
                    ErrorLog("表名错误："+tableName, "");
                    return "false";
                }
                DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                // No rows returns "false", which callers also receive on an error.
                if (dt.Rows.Count == 0)
                {
                    return "false";
                }
                else
                {
                    // The rows are sorted again in ascending time order, so the JSON comes out
                    // oldest first despite "order by time desc" in the query.
                    DataView dv = dt.DefaultView;
                    dv.Sort = "time";
                    dt = dv.ToTable();
                    return DatatableAndJson.ToJson(dt);
                }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 系统参数修改执行
        /// </summary>
        /// <param name="tableName">需要修改的表名称：Equip;ycp;yxp;SetParm</param>
        /// <param name="jsonChange">需要修改的json集合</param>
        /// <returns>全部成功返回true，否则返回失败的数量</returns>
        public static string SystemSetupsChange(string jsonChange,string tableName)
        {
            try
            {
                // Each JSON row is one change. The allowed field names come from SystemSetupsName
                // with any square brackets trimmed, because the SetParm names are stored in
                // brackets.
                DataTable dt = DatatableAndJson.ToDataTable(jsonChange);
                var names = new JavaScriptSerializer().Deserialize<string[]>(SystemSetupsName(tableName)).Select(name => name.Trim('[', ']'));
                int count = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i]; string sql = "";
                    // Equip rows hold equip_no, field, value. Other tables hold equip_no, item
                    // number, field, value. A row whose field is not in the list, or whose value
                    // is not a single SqlValue literal, is skipped and counted as a failure.
                    int n = tableName == "Equip" ? 1 : 2;//只修改SystemSetupsName中的字段，值为一个数字或'文本'
                    if (!names.Contains(dr.ItemArray[n].ToString().Trim('[', ']')) || !Regex.IsMatch(dr.ItemArray[n + 1].ToString(), "^" + SqlValue + "$")) { continue; }
                    // The field text is written as received, brackets included if present.
                    // Example: the ycp row {5, 3, "val_max", "100"} becomes "update [ycp] set
                    // val_max=100 where equip_no=5 and yc_no=3".
                    if (tableName == "Equip") { sql = "update [" + tableName.Replace("]", "]]") + "] set " + dr.ItemArray[1].ToString() + "=" + dr.ItemArray[2] + " where equip_no=" + long.Parse(dr.ItemArray[0].ToString()); }
                    else { sql = "update [" + tableName.Replace("]", "]]") + "] set " + dr.ItemArray[2].ToString() + "=" + dr.ItemArray[3] + " where equip_no=" + long.Parse(dr.ItemArray[0].ToString()); }
                    if (tableName == "ycp") { sql += " and yc_no=" + long.Parse(dr.ItemArray[1].ToString()); }
                    else if (tableName == "yxp") { sql += " and yx_no=" + long.Parse(dr.ItemArray[1].ToString()); }
                    else if (tableName == "Equip") { }
                    else { sql += " and set_no=" + long.Parse(dr.ItemArray[1].ToString()); }//没有设计场景命令的修改，只有定值修改
                    // When long.Parse throws partway through, the rows updated earlier stay
                    // updated and the whole call returns "false".
                    int count1 = DataCenter.db_proxy.ExecuteSQL(sql);//执行SQL
                    if (count1 > 0) { count++; }
                }
                // "false:N" gives N, the number of rows not updated. An empty JSON array has 0
                // rows, so it returns "true".
                if (count == dt.Rows.Count) { return "true"; }
                else { return "false:" + (dt.Rows.Count - count); }
            }
            catch (Exception ex)
            {   ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 获取表中可修改的字段名
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>字段名集合</returns>
        public static string SystemSetupsName(string tableName)
        {
             // The names for Equip, ycp and yxp are plain. Every other table name receives the
             // SetParm names, which are in brackets. The result is a JSON array of strings.
             if (tableName == "Equip")
            {
                string[] equipNames = {"equip_nm","related_pic","related_video","ZiChanID","PlanNo","equip_detail","acc_cyc","proc_advice","out_of_contact",
                                       "contacted","event_wav","communication_drv","local_addr","equip_addr","communication_param",
                                       "communication_time_param","AlarmRiseCycle","raw_equip_no","tabname","attrib","SafeTime","alarm_scheme"};
                 return new JavaScriptSerializer().Serialize(equipNames);
            }
             else if (tableName == "ycp")
            {
                string[] ycpNames = {"yc_nm","val_min","restore_min","restore_max","val_max","unit","related_pic","related_video","ZiChanID","PlanNo","curve_rcd",
                             "mapping","curve_limit","yc_min","yc_max","physic_min","physic_max","val_trait","main_instruction","minor_instruction",
                             "alarm_acceptable_time","restore_acceptable_time","alarm_repeat_time","proc_advice","lvl_level","AlarmRiseCycle","outmin_evt","outmax_evt",
                             "wave_file","alarm_shield","SafeTime","alarm_scheme"};
                 return new JavaScriptSerializer().Serialize(ycpNames);
            }
            else if (tableName == "yxp")
            {
                string[] yxpNames = {"yx_nm","evt_01","evt_10","related_pic","related_video","ZiChanID","PlanNo","inversion","proc_advice_r",
                                     "proc_advice_d","level_r","level_d","initval","val_trait","main_instruction",
                                     "minor_instruction","alarm_acceptable_time","restore_acceptable_time","alarm_repeat_time","wave_file","alarm_shield","AlarmRiseCycle","SafeTime","alarm_scheme"};
                 return new JavaScriptSerializer().Serialize(yxpNames);
            }
            else
            {
                string[] setparmNames = { "[set_nm]", "[set_type]", "[main_instruction]", "[minor_instruction]", "[record]", "[action]", "[value]", "[canexecution]" };
                return new JavaScriptSerializer().Serialize(setparmNames);
            }
        }


        /// <summary>
        /// 查询表[tableName]查询，返回datatable转json数据，比如查询GWVersion等表格的数据
        /// </summary>
        /// <param name="tableName">表名字</param>
        /// <returns>Datatable类型的json字符串</returns>
        public static string QueryTableData(string tableName)
        {
            try
            {
                // Any ']' in the table name is doubled inside the brackets, so "a]b" becomes
                // "[a]]b]".
                string sql = "select * from [" + tableName.Replace("]", "]]") + "]";
                DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                if (dt != null) { return DatatableAndJson.ToJson(dt); }
                else { ErrorLog("表名："+tableName+"，查询为空", ""); return "false"; }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// QueryMultiTable多表查询
        /// </summary>
        /// <param name="tableNames">多表名称tableName1,tableName2</param>
        /// <returns>string[] 多个datatable结果字符串</returns>
        public static string[] QueryMultiTable(string tableNames)
        {
            try
            {
                // The results are in the same order as the names. A null result stores "false" in
                // its slot.
                string[] tableList = tableNames.Split(',');
                string[] resultAll = new string[tableList.Length];
                for (int i = 0; i < tableList.Length; i++)
                {
                    string sql = "select * from [" + tableList[i].Replace("]", "]]") + "]";
                    DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                    if (dt != null) { resultAll[i] = DatatableAndJson.ToJson(dt); }
                    else { resultAll[i] = "false"; }
                }
                return resultAll;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                // When any table throws, the method returns a single-element array, so its length
                // no longer matches the number of names requested.
                return new string[] { "false" };
            }
        }

        /// <summary>
        /// 插入表[tableName]通知数据，比如更新GWProcWeekTable表
        /// </summary>
        /// <param name="data">数据内容：GWProcWeekID,2014-08-18 11:10:25;</param>
        /// <param name="tableName">表名</param>
        /// <returns>true，成功；false，error</returns>
        public static string InsertTableData(string data, string tableName)
        {
            try
            {
                // All existing rows are deleted before the data is looked at. An empty data string
                // therefore leaves the table empty and still returns "true".
                string sql = "delete from [" + tableName.Replace("]", "]]") + "]";
                DataCenter.db_proxy.ExecuteSQL(sql);
                if (data == "") { return "true"; }
                string[] arryT = data.Split(';');
                //把所有数据都保存进去表中
                int count = 0;//返回插入成功的个数
                // Only the first record has its spaces replaced with '+', and only for
                // GWProcWeekTable.
                if (tableName == "GWProcWeekTable") { arryT[0] = arryT[0].Replace(" ", "+"); }//时间类型传输替换
                for (int i = 0; i < arryT.Length; i++)
                {
                    // AlarmDispose is called twice for each record: element [0] gives the column
                    // list and [1] gives the values. A trailing ';' adds an empty record.
                    sql = "insert into [" + tableName.Replace("]", "]]") + "](" + AlarmDispose(tableName, arryT[i])[0] + ") values(" + AlarmDispose(tableName, arryT[i])[1] + ")";
                    int count1 = DataCenter.db_proxy.ExecuteSQL(sql);//执行SQL
                    if (count1 > 0) { count++; }
                }
                // One successful insert is enough for "true". A failure partway through leaves the
                // table cleared and only partly refilled.
                if (count > 0)
                    return "true";
                else
                    return "false";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        //检修周期数据传输,actType=0新增+,1删除-,2修改=
        public static string CommGWProcCycle(string tableName, string actType, string data)
        {
            try
            {
                //把所有数据都保存进去表中
                string sql;
                // For actType "0", records are separated by ';', and every insert must affect a
                // row for the result to be "true".
                if (actType == "0")
                {
                    string[] arryT = data.Split(';');
                    int count = 0;
                    for (int i = 0; i < arryT.Length; i++)
                    {
                        sql = "insert into [" + tableName.Replace("]", "]]") + "](" + AlarmDispose(tableName, arryT[i])[0] + ") values(" + AlarmDispose(tableName, arryT[i])[1] + ")";
                        int count1 = DataCenter.db_proxy.ExecuteSQL(sql);//执行SQL
                        if (count1 > 0) { count++; }
                    }
                    if (count == arryT.Length) { return "true"; }
                    else { return "false"; }
                }
                else if (actType == "1")
                {
                    // For actType "1", data must be a single TableID number, which long.Parse
                    // enforces.
                    sql = "delete from [" + tableName.Replace("]", "]]") + "] where TableID=" + long.Parse(data);
                    if (DataCenter.db_proxy.ExecuteSQL(sql) > 0) { return "true"; }
                    else { return "false"; }
                }
                else
                {
                    // Every actType other than "0" and "1" is treated as an update. Data without a
                    // '|' makes arryT[1] throw, and the method returns "false".
                    string[] arryT = data.Split('|');
                    //修改的内容只能是“字段=值”，逗号分隔
                    if (!Regex.IsMatch(arryT[1], @"^\s*\w+\s*=\s*" + SqlValue + @"(\s*,\s*\w+\s*=\s*" + SqlValue + @")*\s*$")) { return "false"; }
                    sql = "update [" + tableName.Replace("]", "]]") + "] set " + arryT[1]+ " where TableId=" + long.Parse(arryT[0]);
                    if (DataCenter.db_proxy.ExecuteSQL(sql) > 0) { return "true"; }
                    else { return "false"; }
                }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        /// <summary>
        /// 场景命令更新
        /// </summary>
        /// <param name="data">数据连接的字符串</param>
        /// <returns>true or false</returns>
        public static string SceneEditor(string data)
        {
            try
            {
                //如果没有任何数据则返回true
                if (data == "") { return "true"; }

                // Every row with set_type 'J' is deleted before the new records are inserted, so
                // the records sent replace the whole set.
                string sql = "delete from SetParm where set_type='J'";
                DataCenter.db_proxy.ExecuteSQL(sql);
                //把所有数据都保存进去表中
                int count = 0;//返回插入成功的个数
                //针对数组存储一个空属性数据的情况，特判
                if (data == "|")
                {
                    // "|" means clear the scene commands. The delete above has already run, and
                    // count is set to 1 so that the result is "true".
                    count = 1;
                }
                else
                {
                    string[] arryT = data.Split(';');

                    for (int i = 0; i < arryT.Length; i++)
                    {
                        // Each record is split on '.' as equip.set.name.type.value, for example
                        // "3.10.Open.J.1 2". A name or type that contains '.' shifts the fields,
                        // and anything after a fifth '.' is dropped. A record with fewer than five
                        // parts throws.
                        string[] arrt = arryT[i].Split('.');
                        // In the example above the value becomes "1+2". Only the value field has
                        // spaces replaced.
                        arrt[4] = arrt[4].Replace(" ", "+");//命令格式不知道为什么带有' '空格而不是+号，因此数据特殊处理
                        sql = "insert into SetParm([equip_no],[set_no],[set_nm],[set_type],[value]) values(" + int.Parse(arrt[0]) + "," + int.Parse(arrt[1]) + ",'" + arrt[2].Replace("'", "''") + "','" + arrt[3].Replace("'", "''") + "','" + arrt[4].Replace("'", "''") + "')";
                        int count1 = DataCenter.db_proxy.ExecuteSQL(sql);//执行SQL
                        if (count1 > 0) { count++; }
                    }
                }
                //更新定值
                DataCenter.proxy.ResetEquips();

                // ResetEquips runs before this check whatever count is, and a single successful
                // insert is enough to return "true".
                if (count > 0)
                    return "true";
                else
                    return "false";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 安全监控视频配置
        /// </summary>
        /// <param name="data">加载装置的请求：equip；加载配置的请求：装置编号</param>
        /// <returns>加载装置信息组；加载配置信息组</returns>
        public static string VideoConfig(string data)
        {
            try
            {
                DataTable dt;
                // "equip" returns every Equip row whose equip_detail is 'GWVIDEOCLASS'. Any other
                // data must be an equipment number, and int.Parse enforces that.
                if (data == "equip")
                {
                    dt = DataCenter.db_proxy.GetDataTableFromSQL("select * from Equip where equip_detail='GWVIDEOCLASS'");
                    return DatatableAndJson.ToJson(dt);//从Equip表中加载所有装置
                }
                dt = DataCenter.db_proxy.GetDataTableFromSQL("select * from GW_VideoInfo where EquipNum=" + int.Parse(data));
                return DatatableAndJson.ToJson(dt);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 语音控制
        /// </summary>
        /// <param name="audioData">话音</param>
        /// <returns>返回结果和命令</returns>
        public static string VoiceControl(string audioData, string userName, string dataType)
        {
            try
            {
                ConnectService(userName);
                if (dataType == "byte")
                {
                    // In "byte" mode the audio arrives as comma-separated hex byte values, for
                    // example "0a,ff" becomes 10 and 255. The bytes are then passed through
                    // GZip_Decompress before recognition.
                    string[] audioDatas = audioData.Split(',');
                    Byte[] b = new Byte[audioDatas.Length];
                    for (int i = 0; i < b.Length; i++)
                    {
                        b[i] = Convert.ToByte(audioDatas[i], 16);
                    }
                    byte[] vd = GZip_Decompress(b);
                    WcfVoiceItem item = DataCenter.proxy.SetVCtrol(vd, userName);
                    if (item == null) { return "未识别！"; }
                    else { return item.Vstring; }
                }
                else
                {
                    // Any dataType other than "byte" sends audioData to SetVCtrol1 unchanged.
                    WcfVoiceItem item = DataCenter.proxy.SetVCtrol1(audioData, userName);
                    if (item == null) { return "未识别！"; }
                    else { return item.Vstring; }
                }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "执行错误，识别失败";
            }
        }

        /// <summary>
        /// 获取用户所有权限信息
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <returns>用户信息</returns>
        public static UserItem UserPermissions(string userName)
        {
            try
            {
                ConnectService(userName);
                // Removing the user and adding it again makes each call reload the entry, so role
                // changes are picked up.
                WebUserDictionary.RemoveUser(userName);
                WebUserDictionary.AddUser(userName);
                UserItem item = WebUserDictionary.GetWebUser(userName);
                // The password field is blanked on the returned item so that it is not handed to
                // the caller.
                item.UserPWD = "";
                return item;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return null;
            }
        }

        /// <summary>
        /// 用户权限判断
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="comm">控制命令</param>
        /// <param name="guid_list">界面GUID集合</param>
        /// <param name="returnType">判断方式：标记控件完全控制，GetAs只获取GUID</param>
        /// <returns>若可以操作返回true，否则false</returns>
        public static string UserPermission(string userName, string comm, string guid_list, string returnType)
        {
            try
            {
                ConnectService(userName);
                WebUserDictionary.RemoveUser(userName);
                WebUserDictionary.AddUser(userName);
                UserItem item = WebUserDictionary.GetWebUser(userName);
                // Administrators return before guid_list is split, so a null guid_list works only
                // for administrators.
                if (item.IsAdministrator) { return "true"; }
                string[] guid_string = guid_list.Split(',');
                if (comm == "Control_Equip")
                {
                    // Only the first role in Role_List is consulted. An empty role list throws,
                    // and the method returns "false".
                    List<int> equip_string = item.Role_List[0].Control_Equip_List;
                    return GetRole(null, equip_string, guid_string,returnType);
                }
                else if (comm == "Control_SetItem")
                {
                    List<string> set_string = item.Role_List[0].Control_SetItem_List;
                    return GetRole(set_string, null, guid_string, returnType);
                }
                else if (comm == "Browse_Equip")
                {
                    List<int> equip_string = item.Role_List[0].Browse_Equip_List;
                    return GetRole(null, equip_string, guid_string, returnType);
                }
                else if (comm == "Browse_SpecialEquip")
                {
                    List<string> set_string = item.Role_List[0].Browse_SpecialEquip_List;
                    return GetRole(set_string, null, guid_string, returnType);
                }
                else if (comm == "AddinModule")
                {
                    List<int> addin_number = item.Role_List[0].AddinModule_List;
                    return GetRole(null, addin_number, guid_string, returnType);
                }
                else if (comm == "Browse_Pages")
                {
                    List<int> b_page_number = item.Role_List[0].Browse_Pages_List;
                    return GetRole(null, b_page_number, guid_string, returnType);
                }
                // A comm that matches none of the six known names returns "false".
                return "false";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 执行扫描获取的装置编号，QR_SERVERBEGIN_GETEQUIPNO
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ExecuteRichScan(string userName, string data)
        {
            try
            {
                ConnectService(userName);
                string retIds;
                // The service fills retIds through the out parameter. It is returned only when the
                // scan call reports success.
                bool ret = DataCenter.proxy.QRScan4Equip1(userName, data, out retIds);
                if (ret)
                {
                    return retIds;
                }
                return "false";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 创建一个二维码名片，数据内容包括设备编号和设备名称
        /// </summary>
        /// <returns>QrCode code</returns>
        public static string CreateRichScan(string userName)
        {
            try
            {
                // This method does not call ConnectService. A null buffer makes ToBase64String
                // throw, and the method returns "false".
                byte[] buffer = DataCenter.proxy.CreateQrCode4Owner(userName);
                return Convert.ToBase64String(buffer);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 更新权限
        /// EquipDefineTable,EquipListProp表
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="updateStr">插入的字符串</param>
        /// <param name="tableName">表名称</param>
        /// <returns>插入成功的行数</returns>
        public static int UserPermissionsUpdage(string userName, string updateStr, string tableName)
        {
            try
            {
                ConnectService(userName);
                // The table name is bracketed with ']' doubled, and the same name is used for the
                // probe, the column change and every insert.
                string table = "[" + tableName.Replace("]", "]]") + "]";
                DataTable ret = GetDataTableFromSQL("select count(*) from " + table + " where WebPage='xxx'", userName);
                // A null result means the probe query failed, which is taken to mean the WebPage
                // column is missing, so it is added as char(1).
                if (ret == null) { ExecuteSQL("alter table " + table + " add WebPage char(1)", userName); }
                string[] sqlstr = updateStr.Split('|');
                int count = 0; string field = "";
                // GWAddinModule rows fill ClassName. Every other table fills Pages.
                if (tableName == "GWAddinModule") { field = "ClassName"; }
                else { field = "Pages"; }
                for (int i = 0; i < sqlstr.Length; i++)
                {
                    // Each '|' record must be a comma list of SqlValue literals, such as
                    // "1,'Main','p1',0,'1'". The number of values is not checked. A count that
                    // doesn't fit the five columns makes ExecuteSQL return 0.
                    if (!Regex.IsMatch(sqlstr[i], @"^\s*" + SqlValue + @"(\s*,\s*" + SqlValue + @")*\s*$")) { continue; }//只插入值，逗号分隔
                    int count1 = ExecuteSQL("insert into " + table + "(ID,Name," + field + ",MultiScreens,WebPage) values(" + sqlstr[i] + ")", userName);
                    // The total adds up the affected-row counts, not the number of records.
                    count += count1;
                }
                return count;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return 0;
            }
        }

        /// <summary>
        /// 表达式运算
        /// </summary>
        /// <param name="expression">333+555-666*7.0/8.0$（回车符结束）</param>
        /// <param name="userName">用户名</param>
        /// <returns></returns>
        public static object ExpressionEval(string expression, string userName)
        {
            try
            {
                ConnectService(userName);
                // The result is returned as an object. Callers may get the evaluated value or the
                // string "false".
                ExpressionEval z = new ExpressionEval(false);
                z.Expression = expression;
                z.Evaluate();
                return z.Result;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 添加ZC总站维护记录
        /// </summary>
        /// <param name="ziChanID">维护记录的ZichanId</param>
        /// <param name="name">添加人</param>
        /// <param name="recordStr">维护记录</param>
        /// <param name="byteStr">照片返回集合</param>
        /// <returns></returns>
        public static string AddWeihuRecord4ZC(string ziChanID, string name, string recordStr, string byteStr)
        {
            try
            {
                // Images arrive as Base64 strings separated by commas. ',' is not in the Base64
                // alphabet, so the split cannot cut an image apart. An empty byteStr yields one
                // empty byte array.
                string[] byteStrAll = byteStr.Split(',');
                List<byte[]> bytesAll = new List<byte[]>();
                for (int i = 0; i < byteStrAll.Length; i++)
                {
                    byte[] bytes = Convert.FromBase64String(byteStrAll[i]);
                    bytesAll.Add(bytes);
                }
                bool ret = DataCenter.proxy.AddWeihuRecord4ZC(ziChanID, name, recordStr, bytesAll);
                if (ret) { return "true"; }
                return "false";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        
        //文件流传输网络维护图片服务
        public static void AddWeihuRecord4ZC2()
        {
            try
            {
                // Every file in the current multipart request is read in full and sent with the
                // record. This method writes the reply to the response instead of returning it.
                HttpFileCollection files = HttpContext.Current.Request.Files;
                List<byte[]> result = new List<byte[]>();
                if (files.Count > 0)
                {
                    for (int i = 0; i < files.Count; i++)
                    {
                        byte[] fileByteArr;
                        // Disposing the reader also closes the file's input stream, which is not
                        // needed again after this.
                        using (BinaryReader br = new BinaryReader(files[i].InputStream, Encoding.UTF8))
                        {
                            fileByteArr = br.ReadBytes(files[i].ContentLength);//复制文件字节流
                        }
                        result.Add(fileByteArr);
                    }
                }
                //使用WCF预先建立的代理，匹配调用AddWeihuRecord4ZC服务
                string ZiChanID = HttpContext.Current.Request["zcid"];//获取Post参数
                string Name = HttpContext.Current.Request["zcname"];
                string Record = HttpContext.Current.Request["record"];
                bool ret = DataCenter.proxy.AddWeihuRecord4ZC(ZiChanID,Name, Record, result);//WCF预先建立的代理
                HttpContext.Current.Response.ContentType = "text/plain";
                if (ret) { HttpContext.Current.Response.Write("true"); }
                else { HttpContext.Current.Response.Write("false"); }
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                HttpContext.Current.Response.ContentType = "text/plain";
                HttpContext.Current.Response.Write("false");
            }
        }

        /// <summary>
        /// ZC总站删除指定维护记录
        /// </summary>
        /// <param name="ziChanID">维护记录的ZichanId</param>
        /// <returns></returns>
        public static string RemoveWeihuRecord4ZC(string ziChanID)
        {

            try
            {
                // ziChanID must parse as a long before the service is called.
                long zid = long.Parse(ziChanID);
                bool ret = DataCenter.proxy.RemoveWeihuRecord4ZC(zid);
                if (ret) { return "true"; }
                return "false";
            }
            catch (Exception ex)
            {
                // Here the exception is appended straight to ErrorLog.txt in the application root,
                // with a separator and the current time, instead of going through ErrorLog.
                string save = HttpRuntime.AppDomainAppPath + "ErrorLog.txt";
                File.AppendAllText(save, ex.ToString() + "-------" + DateTime.Now + Environment.NewLine);
                return "false";
            }
        }

        /// <summary>
        /// 上传图片到服务
        /// </summary>
        /// <param name="ZCID">装置编号</param>
        /// <param name="bs">Base64编码的图片数据</param>
        /// <returns></returns>
        public static string SendImageToSvr(string ZCID, string bs)
        {
            try
            {
                Byte[] buffer = Convert.FromBase64String(bs);
                // "true" only means the call did not throw.
                DataCenter.proxy.SendImageToSvr(ZCID, buffer);
                return "true";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }


        /// <summary>
        /// 从服务获取图片
        /// </summary>
        /// <param name="ZCID">装置编号 MyEquip</param>
        /// <returns></returns>
        public static string GetImageFromSvr(string ZCID)
        {
            try
            {
                Byte[] bytes = DataCenter.proxy.GetImageFromSvr(ZCID);
                // A null result returns "false". An empty array returns an empty string.
                if (bytes != null)
                {
                    return Convert.ToBase64String(bytes);
                }
                return "false";
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }

        /// <summary>
        /// 获取历史数据
        /// </summary>
        /// <param name="beginDT">开始时间</param>
        /// <param name="endDT">结束时间</param>
        /// <param name="equip_no">站点ID</param>
        /// <param name="ycpno">遥测ID</param>
        /// <returns></returns>
        public static ycpModel GetHistoryYCP(string beginDT, string endDT, int equip_no, int ycpno)
        {
            // There is no try/catch, so parse and service errors reach the caller. The interval is
            // loaded with a fixed third argument of 1.
            DateTime bgnT = new ycpModel().Timeconvert(beginDT);
            DateTime endT = new ycpModel().Timeconvert(endDT);
            var model = DataCenter.LoadHistoryCurveData(bgnT, endT, 1, equip_no, ycpno);
            // Samples store time as an OLE Automation date, so the begin time is converted the
            // same way to find the first sample at or after it.
            var mFirst = model.FirstOrDefault(d => d.datetime >= bgnT.ToOADate());
            ycpModel m = new ycpModel();
            // The result carries the requested begin time, not the sample's own time. A NaN value
            // is reported as 0.
            m.Time = bgnT;
            m.Value = Double.IsNaN(mFirst.value) ? 0 : mFirst.value;
            return m;
        }

        /// <summary>
        /// 获取历史数据
        /// </summary>
        /// <param name="beginDT">开始时间</param>
        /// <param name="endDT">结束时间</param>
        /// <param name="equip_no">站点ID</param>
        /// <param name="ycpno">遥测ID</param>
        /// <returns></returns>
        public static string GetHistoryYCP2(string beginDT, string endDT, int equip_no, int ycpno)
        {
            // Convert.ToDateTime parses with the current culture, so the request text must match
            // the server's date format.
            DateTime bgnT = Convert.ToDateTime(beginDT);
            DateTime endT = Convert.ToDateTime(endDT);
            var model = DataCenter.LoadHistoryCurveData(bgnT, endT, 1, equip_no, ycpno);
            // NaN samples are removed, not replaced with 0 as in GetHistoryYCP.
            var models = model.Where(m => !double.IsNaN(m.value));
            return new JavaScriptSerializer().Serialize(models);
        }

        /// <summary>
        /// 跨域请求
        /// </summary>
        /// <param name="url">跨域请求的url</param>
        /// <param name="value">value</param>
        /// <param name="host">请求头Host</param>
        /// <returns></returns>
        public static string CrossDomainRequest(string url, string value, string host)
        {
            try
            {
                string reStr = "";
                // The as cast gives null for a URL that isn't HTTP, and the next line then throws,
                // so the method returns "false".
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The Host header is set from the argument, so it can differ from the host in the
                // URL.
                request.Host = host;
                // value is sent unchanged as UTF-8 form data, so the caller must URL-encode it
                // beforehand.
                byte[] buffer = Encoding.UTF8.GetBytes(value);
                request.ContentLength = buffer.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Close();
                }
                // A response with an error status makes GetResponse throw a WebException, which
                // returns "false". The body is always read as UTF-8.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                Stream responseStream = response.GetResponseStream();
                using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    reStr = streamReader.ReadToEnd();
                }
                return reStr;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        //获取定值编号SetParm的设定表达Caption
        public static string GetSetParmItem(string equip_no,string set_no)
        {
            try
            {
                string sql = "select * from SetParm where equip_no=" + int.Parse(equip_no) + " and set_no=" + int.Parse(set_no) + " order by set_no";
                DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                // A null result or zero rows returns an empty string. "false" means an exception
                // occurred.
                if (dt == null || dt.Rows.Count==0) { return ""; }
                return DatatableAndJson.ToJson(dt);
            }
            catch (Exception ex)
            {
                ErrorLog(ex.ToString(), "");
                return "false";
            }
        }
        //微信语音解码服务,filePath是源文件FileUpload/..amr,需要获取当前应用程序根路径,用HttpRuntime.AppDomainAppPath
        public static string WXVoiceDecoder(string userName,string filePath)
        {
            string baseUrl = HttpRuntime.AppDomainAppPath;
            // The path must start with FileUpload followed by '/' or '\', and after that only word
            // characters, '-', '.', '/' and '\'. For example "FileUpload/a1.amr" passes, while
            // anything that contains ".." is rejected.
            if (filePath == null || filePath.Contains("..") || !Regex.IsMatch(filePath, @"^FileUpload[/\\][\w\-./\\]+$")) { return "识别失败！"; }
            //解码流程
            string pcmName = "FileUpload/" + Guid.NewGuid().ToString();
            // The first step decodes the upload to raw PCM. The second step reads that PCM file,
            // so the two commands must run in this order.
            string commandLine1 = baseUrl + "silk_v3_decoder.exe " + baseUrl + filePath + " " + baseUrl + pcmName + ".pcm" + "&exit"; ExecuteCMD(commandLine1);
            string wavName = "FileUpload/" + Guid.NewGuid().ToString();
            // ffmpeg is told the PCM is signed 16-bit little-endian at 8000 Hz with 2 channels,
            // and it writes a WAV file from it.
            string commandLine = baseUrl + "ffmpeg.exe" + " -y -f s16le -ar 8000 -ac 2 -i " + baseUrl + pcmName + ".pcm " + baseUrl + wavName + ".wav" + "&exit"; ExecuteCMD(commandLine);
            ConnectService(userName);
            // There is no try/catch. If decoding produced no WAV, this line throws to the caller,
            // and none of the three files below is deleted.
            byte[] wav = File.ReadAllBytes(baseUrl + wavName + ".wav");
            WcfVoiceItem item = DataCenter.proxy.SetVCtrol(wav , userName);
            // The uploaded source and both intermediate files are deleted only after the service
            // has returned.
            File.Delete(baseUrl + filePath);
            File.Delete(baseUrl + pcmName + ".pcm");
            File.Delete(baseUrl + wavName + ".wav");
            if (item == null) { return "识别失败！"; }
            else { return item.Vstring; }   
        }

        //获取文件结构
        public static string GetFileStructure(string filePath, string fileName)
        {
            // Directory paths come first and file paths after them, all as full paths in one JSON
            // array.
            var result = new List<string>();
            var dirlist = GetFileAll(filePath, fileName, "DirectoryInfo");
            foreach (DirectoryInfo dir in dirlist)
            {
                result.Add(dir.FullName);
            }
            var filelist = GetFileAll(filePath, fileName, "FileInfo");
            foreach (FileInfo file in filelist)
            {
                result.Add(file.FullName);
            }
            return new JavaScriptSerializer().Serialize(result);
        }

        //压缩文件
        public static string CompressPictureAll(string filePath, string fileName,string time)
        {
            var filelist = GetFileAll(filePath, fileName, "FileInfo");
            // time must hold three integers in year,month,day order. The built date is at midnight
            // and is compared with each file's creation date.
            string[] tempTime = time.Split(',');
            DateTime selectDt = new DateTime(int.Parse(tempTime[0]), int.Parse(tempTime[1]), int.Parse(tempTime[2]));
            List<string> urlPath = new List<string>();
            int Count = 0;
            foreach (FileInfo file in filelist)
            {
                if (file.CreationTime.Date == selectDt)
                {
                    string savePath = filePath + "\\min\\";
                    // Thumbnails are written to the "min" subfolder of filePath. The result is the
                    // number of files for which CompressImage reported success, returned as text.
                    bool flag = CompressImage(filePath, savePath, file.Name, 90, 300, true, 2);
                    if (flag) { Count++; }
                }
            }
            return Count.ToString();
        }
    }
}
