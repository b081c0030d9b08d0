#!/usr/bin/env bash
# The start: builds everything, starts the Jira stand-in on 127.0.0.1 and opens the Outlook
# stand-in with the add-in loaded and a mail.   Usage: ./start.sh [mail.eml] [port]
set -e
cd "$(dirname "$0")"
dotnet build O2J.sln -nologo -v q
port=${2:-8090}
mono stubs/JiraServer/bin/Debug/net48/JiraServer.exe "$port" &
trap "kill $! 2>/dev/null" EXIT
export PATH="$PWD/stubs/Notepad/bin/Debug/net48:$PATH" MONO_IOMAP=all
mono src/bin/Debug/net48/OutlookHost.exe "${1:-stubs/mails/plain-demo-1.eml}"
