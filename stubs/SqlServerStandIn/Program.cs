// SQL Server 替身 (stand-in): 只用于本机测试。在 127.0.0.1 上说 SQL Server 的 TDS 协议 (Mono SqlClient 发送的部分),
// 每个客户端连接对应一个 PostgreSQL 会话,语句改写后 (TSql.cs) 在 PostgreSQL 上执行,结果按 TDS 返回。
// 用法: SqlServerStandIn [端口, 默认 14330] [PostgreSQL 连接串]
using System.Net;
using System.Net.Sockets;

int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
string pg = args.Length > 1 ? args[1] : "Host=127.0.0.1;Username=cloud;Password=cloud;Database=cloud";
pg += ";Search Path=dbo,public;Pooling=false";

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() =>
    {
        try
        {
            using (client)
            {
                new TdsSession(client.GetStream(), pg).Run();
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    });
}
