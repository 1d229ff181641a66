/*
 * Converts a DataTable to and from a JSON array of flat objects, one object per row.
 * JavaScriptSerializer's length limit is raised to int.MaxValue so that large tables are not
 * rejected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;

namespace NorbeTra.Net.Data
{
    public class DatatableAndJson
    {
        /// <summary>
        /// DataTable转json数组，每行一个对象，值为文本（空值为""）
        /// </summary>
        public static string ToJson(DataTable dt)
        {
            var rows = new List<Dictionary<string, string>>();
            foreach (DataRow dr in dt.Rows)
            {
                var row = new Dictionary<string, string>();
                // DBNull.ToString() gives an empty string, so null cells become "" and every value
                // goes out as text.
                foreach (DataColumn dc in dt.Columns) { row[dc.ColumnName] = dr[dc].ToString(); }
                rows.Add(row);
            }
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(rows);
        }

        /// <summary>
        /// json数组转DataTable，字段为第一个对象的键（按顺序）
        /// </summary>
        public static DataTable ToDataTable(string json)
        {
            var rows = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<List<Dictionary<string, object>>>(json);
            DataTable dt = new DataTable();
            if (rows.Count == 0) { return dt; }
            foreach (string key in rows[0].Keys) { dt.Columns.Add(key); }
            foreach (var row in rows)
            {
                DataRow dr = dt.NewRow();
                // Only the columns taken from the first object are filled. A key that appears only
                // in later objects is skipped, a missing key leaves the cell DBNull, and a JSON
                // null is stored as DBNull.
                foreach (var item in row) { if (dt.Columns.Contains(item.Key)) { dr[item.Key] = item.Value ?? DBNull.Value; } }
                dt.Rows.Add(dr);
            }
            return dt;
        }
    }
}
