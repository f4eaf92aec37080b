#!/usr/bin/env bash
# 启动测试所需的服务(Redis、MariaDB、PostgreSQL 与 SQL Server 替身),然后编译并运行测试
set -euo pipefail
cd "$(dirname "$0")"

redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --save '' --daemonize yes >/dev/null
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS cloud_test; CREATE USER IF NOT EXISTS 'cloud'@'%' IDENTIFIED BY 'cloud'; GRANT ALL ON cloud_test.* TO 'cloud'@'%';"
bash stubs/start.sh

export MONO_IOMAP=all
dotnet test tests/Cloud.Public.Tests.csproj "$@"
