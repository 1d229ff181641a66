/*
 * Base class for the ClassLib tests. Its constructor creates the server folder and connects as
 * admin, Sql seeds rows, and Dispose deletes the folder. The assembly attribute runs tests one at
 * a time because they all share that folder.
 */
using System;
using System.IO;
using NorbeTra.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>每个测试连接到监控服务器替身，其文件夹（App.config 的 DataCenterRoot）为新建，测试后删除</summary>
public abstract class ServerTest : IDisposable
{
    protected static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataCenter");

    protected ServerTest()
    {
        Directory.CreateDirectory(Root);
        Assert.Equal("admin", ClassLib.ConnectService("admin"));
    }

    protected static void Sql(params string[] sqls)
    {
        foreach (string sql in sqls) Assert.True(ClassLib.ExecuteSQL(sql, "admin") > 0, sql);
    }

    public void Dispose()
    {
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
    }
}
