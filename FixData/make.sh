#!/bin/sh
# Makes the shipped SQLite files from the SQL text beside them:
#   HbLeer9.sql -> HbLeer9.new, Userdat9.sql -> Userdat9.new, blz.sql -> blz.ai9
cd "$(dirname "$0")" || exit 1
for pair in HbLeer9.sql:HbLeer9.new Userdat9.sql:Userdat9.new blz.sql:blz.ai9; do
    src=${pair%%:*}
    dst=${pair#*:}
    rm -f "$dst"
    python3 -c 'import sqlite3, sys
con = sqlite3.connect(sys.argv[2])
con.executescript(open(sys.argv[1], encoding="utf-8").read())
con.commit()
con.close()' "$src" "$dst" || exit 1
    echo "$dst"
done
