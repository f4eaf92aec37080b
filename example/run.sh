#!/usr/bin/env bash
# 运行 README 中的示例: 启动 SQL Server 替身 (stubs/start.sh),编译并在 Mono 下运行 example/
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/start.sh
dotnet build -v q -nologo example/Example.csproj >/dev/null
mono example/bin/Debug/net48/Example.exe
