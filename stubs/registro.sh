#!/usr/bin/env bash
# Loads a Windows .reg file into the folder that Mono's registry reads (MONO_REGISTRY_PATH):
# one values.xml per key, under LocalMachine/ or CurrentUser/ with the key path in lower case.
# Usage: bash stubs/registro.sh FICHERO.reg CARPETA
set -eu
reg=$1; dest=$2
awk -v dest="$dest" '
  { sub(/\r$/, "") }
  /^\[/ {
    key = tolower(substr($0, 2, length($0) - 2)); gsub(/\\/, "/", key)
    sub(/^hkey_local_machine/, "LocalMachine", key); sub(/^hkey_current_user/, "CurrentUser", key)
    dir = dest "/" key
    system("mkdir -p \"" dir "\""); file = dir "/values.xml"
    printf "<values>\n" > file; files[file] = 1; next
  }
  /^"/ {
    split($0, p, "\"=\""); name = substr(p[1], 2); val = substr(p[2], 1, length(p[2]) - 1)
    gsub(/&/, "\\&amp;", val); gsub(/</, "\\&lt;", val)
    printf "<value name=\"%s\"\ntype=\"string\">%s</value>\n", name, val >> file
  }
  END { for (f in files) printf "</values>\n" >> f }
' "$reg"
