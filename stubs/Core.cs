// 替身（stand-in）：监控服务器客户端 AlarmCenter.Core 的替身，用户、角色与曲线点；
// Web 用户的权限取自替身数据库的 WebUser 表（列表为逗号分隔的文本）。
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlarmCenter.Core
{
    public class UserItem
    {
        public string UserName;
        public string UserPWD;
        public bool IsAdministrator;
        public List<RoleItem> Role_List = new List<RoleItem>();
    }

    public class RoleItem
    {
        public List<int> Control_Equip_List = new List<int>();
        public List<string> Control_SetItem_List = new List<string>();
        public List<int> Browse_Equip_List = new List<int>();
        public List<string> Browse_SpecialEquip_List = new List<string>();
        public List<int> AddinModule_List = new List<int>();
        public List<int> Browse_Pages_List = new List<int>();
    }

    /// <summary>历史曲线的一个点：datetime 为 OLE 日期</summary>
    public struct CurvePoint
    {
        public double datetime;
        public double value;
    }
}

namespace AlarmCenter.Core.Collections
{
    public static class WebUserDictionary
    {
        static readonly Dictionary<string, UserItem> users = new Dictionary<string, UserItem>();

        static List<string> Texts(object list)
        {
            return list.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }

        /// <summary>由 WebUser 表中的一行建立用户；没有这一行则不加</summary>
        public static void AddUser(string name)
        {
            DataTable dt = AlarmCenter.DataCenter.DataCenter.db_proxy.Query("select * from WebUser where Name=@0", name);
            if (dt.Rows.Count == 0) return;
            DataRow r = dt.Rows[0];
            var role = new RoleItem
            {
                Control_Equip_List = Texts(r["Control_Equip_List"]).Select(int.Parse).ToList(),
                Control_SetItem_List = Texts(r["Control_SetItem_List"]),
                Browse_Equip_List = Texts(r["Browse_Equip_List"]).Select(int.Parse).ToList(),
                Browse_SpecialEquip_List = Texts(r["Browse_SpecialEquip_List"]),
                AddinModule_List = Texts(r["AddinModule_List"]).Select(int.Parse).ToList(),
                Browse_Pages_List = Texts(r["Browse_Pages_List"]).Select(int.Parse).ToList()
            };
            lock (users) users[name] = new UserItem { UserName = name, IsAdministrator = Convert.ToInt32(r["IsAdministrator"]) != 0, Role_List = { role } };
        }

        public static UserItem GetWebUser(string name)
        {
            lock (users) return users.ContainsKey(name) ? users[name] : null;
        }

        public static void RemoveUser(string name)
        {
            lock (users) users.Remove(name);
        }
    }
}
