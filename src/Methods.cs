/*
 * Static helpers for the web layer: assembly versions, an append-only error log, host address
 * lookup, the DataCenter connection, reversible text encryption, SQL fragments, permission checks,
 * gzip, shell commands, directory listing and JPEG compression. The SQL builders return text meant
 * to be concatenated: ConditionEquipNo stands alone, while SQLEquipConnect also closes a bracket
 * that its caller opened. MD5Encrypt and MD5Decrypt share one key and IV from CipherDES, so each
 * reverses only the other's output. CompressImage logs failures through ErrorLog and calls itself
 * at most once more.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using AlarmCenter.DataCenter;

namespace NorbeTra.Net.Data
{
    public class Methods
    {
        /// <summary>
        /// 获取程序集版本，无法读取时返回false
        /// </summary>
        public static string GetDLLVersion(string path)
        {
            try
            {
                // GetAssemblyName reads the version from the file's metadata without loading the
                // assembly. Any failure, such as a missing file or a file that is not an assembly,
                // is caught and reported as the text "false" rather than thrown.
                return AssemblyName.GetAssemblyName(path).Version.ToString();
            }
            catch (Exception)
            {
                return "false";
            }
        }

        /// <summary>
        /// 错误日志，追加到网站根目录下的fileName，为空时为ErrorLog.txt
        /// </summary>
        public static void ErrorLog(string message, string fileName)
        {
            // Only the empty string selects the default name. Each call adds one line (message,
            // separator, local time) and creates the file if it is absent.
            if (fileName == "") { fileName = "ErrorLog.txt"; }
            string save = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            File.AppendAllText(save, message + "-------" + DateTime.Now + Environment.NewLine);
        }

        /// <summary>
        /// 本机IPv4地址：优先取监听该端口的地址，没有则取第一个
        /// </summary>
        public static string getHostIp(int port)
        {
            foreach (IPEndPoint ep in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
            {
                if (ep.Port == port && ep.AddressFamily == AddressFamily.InterNetwork && !ep.Address.Equals(IPAddress.Any)) { return ep.Address.ToString(); }
            }
            // As a fallback, the method takes the first IPv4 address that the host name resolves
            // to. First throws InvalidOperationException when there is none.
            return Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        }

        /// <summary>
        /// 连接AlarmCenter服务代理，端口为空时取配置port，再空为808
        /// </summary>
        /// <returns>已连接的用户名</returns>
        public static string RunProxy(string ip, string port, string userName, string pwd)
        {
            // The port comes from the argument first, then the appSettings key port, then 808. A
            // non-numeric value makes int.Parse throw FormatException.
            if (string.IsNullOrWhiteSpace(port)) { port = ConfigurationManager.AppSettings["port"]; }
            if (string.IsNullOrWhiteSpace(port)) { port = "808"; }
            DataCenter.Connect(ip, int.Parse(port), userName);
            // Connect must succeed before LoginUser is read. Any exception it throws propagates to
            // the caller.
            return DataCenter.LoginUser.UserName;
        }

        //加密密钥，DES的Key和IV取其MD5
        private const string cipherKey = "NorbeTra.Net";

        /// <summary>
        /// Builds a DES instance whose 8-byte key is the first half of the 16-byte MD5 hash of
        /// cipherKey and whose 8-byte IV is the second half, so every call yields the same key and
        /// IV.
        /// </summary>
        private static DES CipherDES()
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(cipherKey));
            DES des = DES.Create();
            des.Key = hash.Take(8).ToArray();
            des.IV = hash.Skip(8).ToArray();
            return des;
        }

        /// <summary>
        /// 加密（相同文本得到相同密文，可在SQL中比较）
        /// </summary>
        public static string MD5Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (DES des = CipherDES())
            {
                // DES in its default CBC mode with a fixed IV is deterministic, so equal texts
                // give equal ciphertext. PKCS7 padding rounds the data up to 8-byte blocks,
                // written as uppercase hex without dashes: a 3-byte text becomes one block, or 16
                // hex characters.
                return BitConverter.ToString(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).Replace("-", "");
            }
        }

        /// <summary>
        /// 解密MD5Encrypt的密文
        /// </summary>
        public static string MD5Decrypt(string cipher)
        {
            // The hex is parsed back into bytes two characters at a time. Integer division drops
            // an odd trailing character, and a non-hex pair throws FormatException.
            byte[] data = Enumerable.Range(0, cipher.Length / 2).Select(i => Convert.ToByte(cipher.Substring(i * 2, 2), 16)).ToArray();
            using (DES des = CipherDES())
            {
                // Data with an invalid length, or not made with this key, usually fails padding
                // removal and throws CryptographicException.
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        //设备编号集合a,b逐个转为整数
        private static string EquipNoList(string equip_no_list)
        {
            // int.Parse on each entry lets only integers reach the SQL text and drops surrounding
            // spaces: " 3, 5" becomes "3,5". An empty entry, as in "3,,5", throws FormatException.
            return string.Join(",", equip_no_list.Split(',').Select(no => int.Parse(no)));
        }

        /// <summary>
        /// 设备编号条件：空为1=1，否则equip_no in (a,b)
        /// </summary>
        public static string ConditionEquipNo(string equip_no_list)
        {
            // "1=1" lets the caller append the result after where or and even when there is no
            // filter.
            if (equip_no_list == "") { return "1=1"; }
            return "equip_no in (" + EquipNoList(equip_no_list) + ")";
        }

        /// <summary>
        /// 时间条件，times为“开始,结束”
        /// </summary>
        public static string SQLTimeConnect(string times)
        {
            // times must hold at least two comma-separated dates, which are parsed with the
            // current culture. Fewer parts throw IndexOutOfRangeException and extra parts are
            // ignored. Both ends are inclusive and are rewritten as yyyy-MM-dd HH:mm:ss.
            string[] time = times.Split(',');
            return "time>='" + Convert.ToDateTime(time[0]).ToString("yyyy-MM-dd HH:mm:ss") + "' and time<='" + Convert.ToDateTime(time[1]).ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// 设备条件，并闭合调用方打开的括号
        /// </summary>
        public static string SQLEquipConnect(string equip_no_list, string tableName)
        {
            // The closing bracket is returned even with no filter, so the caller's open bracket is
            // always balanced. For table t and list "3,5" the result is " and t.equip_no in
            // (3,5))".
            if (equip_no_list == "") { return ")"; }
            return " and " + tableName + ".equip_no in (" + EquipNoList(equip_no_list) + "))";
        }

        /// <summary>
        /// 一行数据“v1,v2,…”的插入字段与值（按表的字段顺序，除去TableID）
        /// </summary>
        /// <returns>{字段集合, 值集合}</returns>
        public static string[] AlarmDispose(string tableName, string row)
        {
            // where 1=0 returns no rows but does return the table's columns in order. Any ] in the
            // name is doubled so that it stays inside the brackets.
            DataTable dt = DataCenter.db_proxy.GetDataTableFromSQL("select * from [" + tableName.Replace("]", "]]") + "] where 1=0");
            string[] values = row.Split(',');
            var columns = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => !c.Equals("TableID", StringComparison.OrdinalIgnoreCase));
            // Columns and values are paired by position, taking as many columns as there are
            // values. Each value is quoted with its single quotes doubled: row "a,b'c" gives
            // 'a','b''c' and the first two columns other than TableID.
            return new[] { string.Join(",", columns.Take(values.Length)), string.Join(",", values.Select(v => "'" + v.Replace("'", "''") + "'")) };
        }

        /// <summary>
        /// 权限判断：GetEquip返回权限集合，否则guids全在集合中返回true
        /// </summary>
        public static string GetRole(List<string> names, List<int> numbers, string[] guids, string returnType)
        {
            // names is used when it is not null. Otherwise numbers are turned into text, so both
            // kinds of list compare as strings.
            List<string> list = names ?? numbers.Select(no => no.ToString()).ToList();
            if (returnType == "GetEquip") { return string.Join(",", list); }
            // The comparison is exact and case-sensitive. An empty guids array yields "true",
            // because All holds on no elements.
            return guids.All(guid => list.Contains(guid)) ? "true" : "false";
        }

        /// <summary>
        /// GZip解压
        /// </summary>
        public static byte[] GZip_Decompress(byte[] data)
        {
            // Disposing the GZipStream also disposes the MemoryStream it wraps.
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// 在cmd.exe中执行命令行并等待结束
        /// </summary>
        public static void ExecuteCMD(string commandLine)
        {
            var info = new ProcessStartInfo("cmd.exe") { UseShellExecute = false, RedirectStandardInput = true, CreateNoWindow = true };
            using (Process p = Process.Start(info))
            {
                p.StandardInput.WriteLine(commandLine);
                // Closing standard input gives cmd.exe end of input, so it exits after running the
                // line. Without this, WaitForExit would wait forever.
                p.StandardInput.Close();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// 目录下匹配的文件夹（DirectoryInfo）或文件（FileInfo），pattern为空匹配全部
        /// </summary>
        public static FileSystemInfo[] GetFileAll(string path, string pattern, string kind)
        {
            // Only the top level of path is searched. A missing directory throws
            // DirectoryNotFoundException.
            var dir = new DirectoryInfo(path);
            if (pattern == "") { pattern = "*"; }
            // Any kind other than exactly "DirectoryInfo" returns files.
            if (kind == "DirectoryInfo") { return dir.GetDirectories(pattern); }
            return dir.GetFiles(pattern);
        }

        /// <summary>
        /// 压缩图片为JPEG：宽高除以ratio；首次压缩后超过sizeKB时降低质量再压缩一次
        /// </summary>
        public static bool CompressImage(string fromDir, string toDir, string fileName, int quality, int sizeKB, bool first, int ratio)
        {
            try
            {
                // The output folder is created if needed, and an existing file with the same name
                // is overwritten.
                Directory.CreateDirectory(toDir);
                string toFile = Path.Combine(toDir, fileName);
                // The source stream stays open while the image is drawn, because Image.FromStream
                // needs it for the image's lifetime. Width and height are divided by ratio with
                // integer division and kept at 1 pixel or more: a 1000x3 image at ratio 4 becomes
                // 250x1. A ratio of 0 throws, and the catch turns that into false.
                using (Stream input = File.OpenRead(Path.Combine(fromDir, fileName)))
                using (Image source = Image.FromStream(input))
                using (var bmp = new Bitmap(Math.Max(1, source.Width / ratio), Math.Max(1, source.Height / ratio)))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(source, 0, 0, bmp.Width, bmp.Height);
                    }
                    var ps = new EncoderParameters(1);
                    // quality is the JPEG encoder quality (0 to 100), passed as a long as the
                    // encoder parameter requires.
                    ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    using (Stream output = File.Create(toFile)) { bmp.Save(output, jpeg, ps); }
                }
                // Only the first pass checks the size. For example, quality 80 giving 300 KB
                // against a sizeKB of 200 retries at quality 40 with first set to false. There is
                // no third pass, so true is returned even if the second file is still larger.
                if (first && new FileInfo(toFile).Length > sizeKB * 1024)
                {
                    return CompressImage(fromDir, toDir, fileName, quality / 2, sizeKB, false, ratio);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is appended to ErrorLog.txt and reported as false.
                ErrorLog(ex.ToString(), "");
                return false;
            }
        }
    }
}
