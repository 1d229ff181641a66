// 替身（stand-in）：监控服务器客户端 AlarmCenter.WCFPlug 与 AlarmCenterWcfServiceLibrary 的替身。
// 没有设备应答：设备、遥测、遥信和实时事件每次从替身数据库读出（Equip、ycp、yxp、YcYxEvt）。
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlarmCenter.DataCenter;

namespace AlarmCenter.WCFPlug
{
    public static class Proxy_DataCenter
    {
        static DbProxy Db { get { return DataCenter.DataCenter.db_proxy; } }

        static DateTime Time(object o) { return o is DBNull ? DateTime.MinValue : Convert.ToDateTime(o); }

        /// <summary>所有实时事件：YcYxEvt 每行一个</summary>
        public static List<myRealTimeEventItem> RealTimeEventList
        {
            get
            {
                return Db.Query("select * from YcYxEvt order by time").Rows.Cast<DataRow>().Select(r => new myRealTimeEventItem
                {
                    Equipno = Convert.ToInt32(r["equip_no"]), Ycyxno = Convert.ToInt32(r["ycyx_no"]), Type = r["ycyx_type"].ToString(),
                    EventMsg = r["event"].ToString(), Time = Time(r["time"]), Level = Convert.ToInt32(r["level"]),
                    Proc_advice_Msg = r["proc_advice"].ToString(), bConfirmed = Convert.ToInt32(r["confirmed"]) != 0,
                    User_Confirmed = r["user_confirmed"].ToString(), Dt_Confirmed = Time(r["dt_confirmed"]), Wavefile = r["wave_file"].ToString(),
                    Related_pic = r["related_pic"].ToString(), related_video = r["related_video"].ToString(), PlanNo = r["PlanNo"].ToString()
                }).ToList();
            }
        }

        /// <summary>所有设备。状态恒为 1（通讯正常）；遥测值为 HistoryYc 中该点最新的值，没有则为 0；遥信值为 yxp.initval</summary>
        public static Dictionary<int, myEquipItem> EqpItemDict
        {
            get
            {
                var dict = new Dictionary<int, myEquipItem>();
                foreach (DataRow r in Db.Query("select equip_no,equip_nm from Equip order by equip_no").Rows)
                {
                    int no = Convert.ToInt32(r[0]);
                    var item = new myEquipItem { EquipItem = new myProxy_EquipItem { m_iEquipNo = no, m_EquipNm = r[1].ToString(), m_State = 1 } };
                    foreach (DataRow y in Db.Query("select yc_no,yc_nm,(select value from HistoryYc h where h.equip_no=ycp.equip_no and h.yc_no=ycp.yc_no order by time desc limit 1) from ycp where equip_no=@0", no).Rows)
                        item.YCItemDict[Convert.ToInt32(y[0])] = new myProxy_YCItem { m_iYCNo = Convert.ToInt32(y[0]), m_YCNm = y[1].ToString(), m_YCValue = y[2] is DBNull ? 0 : Convert.ToDouble(y[2]) };
                    foreach (DataRow x in Db.Query("select yx_no,yx_nm,initval from yxp where equip_no=@0", no).Rows)
                        item.YXItemDict[Convert.ToInt32(x[0])] = new myProxy_YXItem { m_iYXNo = Convert.ToInt32(x[0]), m_YXNm = x[1].ToString(), m_YXValue = x[2] is DBNull ? 0 : Convert.ToInt32(x[2]) };
                    dict[no] = item;
                }
                return dict;
            }
        }
    }

    public class myRealTimeEventItem
    {
        public int Equipno, Ycyxno, Level;
        public string Type, EventMsg, Proc_advice_Msg, User_Confirmed, Wavefile, Related_pic, related_video, PlanNo;
        public DateTime Time, Dt_Confirmed;
        public bool bConfirmed;
    }

    public class myEquipItem
    {
        public myProxy_EquipItem EquipItem;
        public Dictionary<int, myProxy_YCItem> YCItemDict = new Dictionary<int, myProxy_YCItem>();
        public Dictionary<int, myProxy_YXItem> YXItemDict = new Dictionary<int, myProxy_YXItem>();
    }

    public class myProxy_EquipItem
    {
        public int m_iEquipNo;
        public string m_EquipNm;
        public int m_State;
    }

    public class myProxy_YCItem
    {
        public int m_iYCNo;
        public string m_YCNm;
        public double m_YCValue;
    }

    public class myProxy_YXItem
    {
        public int m_iYXNo;
        public string m_YXNm;
        public int m_YXValue;
    }
}

namespace AlarmCenterWcfServiceLibrary
{
    public class WcfRealTimeEventItem
    {
        public int Equipno, Ycyxno, Level;
        public string Type, EventMsg, Proc_advice_Msg, User_Confirmed, Wavefile, Related_pic, m_related_video, m_PlanNo;
        public DateTime Time, Dt_Confirmed;
        public bool bConfirmed;
    }

    public class WcfVoiceItem
    {
        public string Vstring;
    }
}
