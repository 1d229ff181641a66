/*
 * Publishes ClassLib's operations as ASMX SOAP operations, passing arguments in and results out
 * unchanged. Parameter formats, checks and errors all come from ClassLib. ASP.NET serializes each
 * return value to XML, and an exception thrown inside ClassLib reaches the client as a SOAP fault.
 */
using System.Data;
using System.Web.Services;
using AlarmCenter.Core;

namespace NorbeTra.Net
{
    /// <summary>
    /// Web服务入口：每个方法调用 ClassLib 的同名方法
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class WebService : System.Web.Services.WebService
    {
        /// <summary>
        /// Method names must stay unique, because ASMX uses each name as the SOAP operation name
        /// and rejects overloads that lack a distinct MessageName.
        /// </summary>
        [WebMethod]
        public string VersionAutoUpdate(string fromPath) { return ClassLib.VersionAutoUpdate(fromPath); }

        [WebMethod]
        public string ProgramVersion() { return ClassLib.ProgramVersion(); }

        [WebMethod]
        public string ConnectService(string user_name) { return ClassLib.ConnectService(user_name); }

        /// <summary>
        /// A DataTable result is written as XML together with its schema. It needs a TableName, or
        /// serializing the response throws.
        /// </summary>
        [WebMethod]
        public DataTable GetDataTableFromSQL(string sql, string userName) { return ClassLib.GetDataTableFromSQL(sql, userName); }

        [WebMethod]
        public int ExecuteSQL(string sql, string userName) { return ClassLib.ExecuteSQL(sql, userName); }

        [WebMethod]
        public string GetName2SFService(string userName) { return ClassLib.GetName2SFService(userName); }

        [WebMethod]
        public string LoginService(string userName, string userPwd) { return ClassLib.LoginService(userName, userPwd); }

        [WebMethod]
        public string GetAlarmConfig(string userName) { return ClassLib.GetAlarmConfig(userName); }

        [WebMethod]
        public string GetRealTimeEvent(string event_Level_list, string equip_no_list) { return ClassLib.GetRealTimeEvent(event_Level_list, equip_no_list); }

        [WebMethod]
        public string GetRealTimeEventCount(string event_Level_list, string equip_no_list) { return ClassLib.GetRealTimeEventCount(event_Level_list, equip_no_list); }

        [WebMethod]
        public string EventConfirm(string procMsg, string isMsg, string telStr, string procName, string procTime, string userName) { return ClassLib.EventConfirm(procMsg, isMsg, telStr, procName, procTime, userName); }

        [WebMethod]
        public string GWEquipTree() { return ClassLib.GWEquipTree(); }

        [WebMethod]
        public string EquipItemList() { return ClassLib.EquipItemList(); }

        [WebMethod]
        public string EquipList(string userName) { return ClassLib.EquipList(userName); }

        [WebMethod]
        public string GetEquipName(string equip_no) { return ClassLib.GetEquipName(equip_no); }

        [WebMethod]
        public string GetSystemConfig(string table_name, string equip_no_list) { return ClassLib.GetSystemConfig(table_name, equip_no_list); }

        [WebMethod]
        public string GetRealTimeData(string equip_no, string table_name) { return ClassLib.GetRealTimeData(equip_no, table_name); }

        [WebMethod]
        public string GetEquipAllState() { return ClassLib.GetEquipAllState(); }

        [WebMethod]
        public string EquipItemCount(string equip_no, string userName) { return ClassLib.EquipItemCount(equip_no, userName); }

        [WebMethod]
        public string SetupsCommand(string equip_no, string main_instruction, string minor_instruction, string value, string user_name) { return ClassLib.SetupsCommand(equip_no, main_instruction, minor_instruction, value, user_name); }

        [WebMethod]
        public string SetupsCommand1(string equip_no, string setNo) { return ClassLib.SetupsCommand1(equip_no, setNo); }

        [WebMethod]
        public string SetupsCommand2(string equip_no, string setNo, string strValue) { return ClassLib.SetupsCommand2(equip_no, setNo, strValue); }

        [WebMethod]
        public string SetupsCommand3(string equip_no, string main_instruction, string minor_instruction, string value, string type) { return ClassLib.SetupsCommand3(equip_no, main_instruction, minor_instruction, value, type); }

        [WebMethod]
        public string SetupsCommand4(string equip_no, string main_instruction, string minor_instruction, string value) { return ClassLib.SetupsCommand4(equip_no, main_instruction, minor_instruction, value); }

        [WebMethod]
        public string EventQueryHistory(string tableName, string times, string equip_no_list) { return ClassLib.EventQueryHistory(tableName, times, equip_no_list); }

        [WebMethod]
        public string SystemSetupsChange(string jsonChange, string tableName) { return ClassLib.SystemSetupsChange(jsonChange, tableName); }

        [WebMethod]
        public string SystemSetupsName(string tableName) { return ClassLib.SystemSetupsName(tableName); }

        [WebMethod]
        public string QueryTableData(string tableName) { return ClassLib.QueryTableData(tableName); }

        /// <summary>
        /// A string[] result is serialized as an ArrayOfString element.
        /// </summary>
        [WebMethod]
        public string[] QueryMultiTable(string tableNames) { return ClassLib.QueryMultiTable(tableNames); }

        [WebMethod]
        public string InsertTableData(string data, string tableName) { return ClassLib.InsertTableData(data, tableName); }

        [WebMethod]
        public string CommGWProcCycle(string tableName, string actType, string data) { return ClassLib.CommGWProcCycle(tableName, actType, data); }

        [WebMethod]
        public string SceneEditor(string data) { return ClassLib.SceneEditor(data); }

        [WebMethod]
        public string VideoConfig(string data) { return ClassLib.VideoConfig(data); }

        [WebMethod]
        public string VoiceControl(string audioData, string userName, string dataType) { return ClassLib.VoiceControl(audioData, userName, dataType); }

        /// <summary>
        /// UserItem is written with XmlSerializer, so only its public fields and read-write
        /// properties reach the client.
        /// </summary>
        [WebMethod]
        public UserItem UserPermissions(string userName) { return ClassLib.UserPermissions(userName); }

        [WebMethod]
        public string UserPermission(string userName, string comm, string guid_list, string returnType) { return ClassLib.UserPermission(userName, comm, guid_list, returnType); }

        [WebMethod]
        public string ExecuteRichScan(string userName, string data) { return ClassLib.ExecuteRichScan(userName, data); }

        [WebMethod]
        public string CreateRichScan(string userName) { return ClassLib.CreateRichScan(userName); }

        [WebMethod]
        public int UserPermissionsUpdage(string userName, string updateStr, string tableName) { return ClassLib.UserPermissionsUpdage(userName, updateStr, tableName); }

        /// <summary>
        /// The returned object must be of a type XmlSerializer expects, such as a primitive or a
        /// string. Any other runtime type makes serialization throw InvalidOperationException.
        /// </summary>
        [WebMethod]
        public object ExpressionEval(string expression, string userName) { return ClassLib.ExpressionEval(expression, userName); }

        [WebMethod]
        public string AddWeihuRecord4ZC(string ziChanID, string name, string recordStr, string byteStr) { return ClassLib.AddWeihuRecord4ZC(ziChanID, name, recordStr, byteStr); }

        /// <summary>
        /// The operation has no parameters and no return value, so the client gets an empty
        /// response once ClassLib returns.
        /// </summary>
        [WebMethod]
        public void AddWeihuRecord4ZC2() { ClassLib.AddWeihuRecord4ZC2(); }

        [WebMethod]
        public string RemoveWeihuRecord4ZC(string ziChanID) { return ClassLib.RemoveWeihuRecord4ZC(ziChanID); }

        [WebMethod]
        public string SendImageToSvr(string ZCID, string bs) { return ClassLib.SendImageToSvr(ZCID, bs); }

        [WebMethod]
        public string GetImageFromSvr(string ZCID) { return ClassLib.GetImageFromSvr(ZCID); }

        /// <summary>
        /// equip_no and ycpno are typed as int, so ASP.NET rejects non-numeric arguments before
        /// ClassLib is called. ycpModel goes out as its Time and Value properties only.
        /// </summary>
        [WebMethod]
        public ycpModel GetHistoryYCP(string beginDT, string endDT, int equip_no, int ycpno) { return ClassLib.GetHistoryYCP(beginDT, endDT, equip_no, ycpno); }

        [WebMethod]
        public string GetHistoryYCP2(string beginDT, string endDT, int equip_no, int ycpno) { return ClassLib.GetHistoryYCP2(beginDT, endDT, equip_no, ycpno); }

        [WebMethod]
        public string CrossDomainRequest(string url, string value, string host) { return ClassLib.CrossDomainRequest(url, value, host); }

        [WebMethod]
        public string GetSetParmItem(string equip_no, string set_no) { return ClassLib.GetSetParmItem(equip_no, set_no); }

        [WebMethod]
        public string WXVoiceDecoder(string userName, string filePath) { return ClassLib.WXVoiceDecoder(userName, filePath); }

        [WebMethod]
        public string GetFileStructure(string filePath, string fileName) { return ClassLib.GetFileStructure(filePath, fileName); }

        [WebMethod]
        public string CompressPictureAll(string filePath, string fileName, string time) { return ClassLib.CompressPictureAll(filePath, fileName, time); }
    }
}
