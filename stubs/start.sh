#!/usr/bin/env bash
# SQL Server 替身的启动脚本 (只用于本机测试): 启动 PostgreSQL,新建空库 cloud,
# 启动 stubs/SqlServerStandIn (127.0.0.1:14330),再通过替身执行 src/schema.sql。
set -euo pipefail
cd "$(dirname "$0")/.."

pg_isready -q -h 127.0.0.1 || service postgresql start >/dev/null
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SELECT 'CREATE ROLE cloud LOGIN SUPERUSER PASSWORD ''cloud''' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'cloud') \gexec
DROP DATABASE IF EXISTS cloud WITH (FORCE);
CREATE DATABASE cloud OWNER cloud;
SQL
PGPASSWORD=cloud psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U cloud -d cloud -f stubs/SqlServerStandIn/setup.sql

# 只停止上次由本脚本启动的替身 (进程号记在编译输出旁)
pidfile=stubs/SqlServerStandIn/bin/standin.pid
if [ -f "$pidfile" ]; then kill "$(cat "$pidfile")" 2>/dev/null || true; rm -f "$pidfile"; fi
dotnet build -v q -nologo stubs/SqlServerStandIn -o stubs/SqlServerStandIn/bin/out >/dev/null
setsid dotnet stubs/SqlServerStandIn/bin/out/SqlServerStandIn.dll 14330 >/tmp/standin.log 2>&1 < /dev/null &
echo $! > "$pidfile"
for i in $(seq 30); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 1; done

csharp -r:System.Data.dll -e 'var c = new System.Data.SqlClient.SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=cloud_base;User ID=sa;Password=sa"); c.Open(); new System.Data.SqlClient.SqlCommand(System.IO.File.ReadAllText("src/schema.sql"), c).ExecuteNonQuery(); c.Close();' >/dev/null
