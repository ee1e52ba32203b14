#!/bin/bash
# Builds the device stand-in: the pty line library (bin/ptyline.so, for LD_PRELOAD) and VirtualDynamixel.exe.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/ptyline.so ptyline.c -ldl
dotnet build VirtualDynamixel.csproj -nologo -v q
