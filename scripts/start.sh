#!/bin/bash
# Starts ElreDor on http://127.0.0.1:8080/: installs what is missing, builds, starts PostgreSQL, the SQL Server
# stand-in (stubs/sqlserver), the mail stand-in (stubs/smtp), then the web server: Mono's ASP.NET under
# fastcgi-mono-server4 behind nginx (Debian's xsp4 4.2 does not start on Mono 6.8: it needs Mono.Security TLS types
# that Mono 6.8 removed).
# scripts/start.sh              runs the web server in the foreground (Ctrl+C stops it; scripts/stop.sh stops the rest)
# scripts/start.sh --background starts everything in the background and returns once the site answers
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/run"
mkdir -p "$RUN/mail" "$RUN/logs" "$ROOT/src/App_Data/Documents/Official Documents" "$ROOT/src/App_Data/Marketing"
# The folders of "Official Documents" (Documents.aspx) are kept by hand (the admin page files uploads under its type
# folders); one folder with a document ships as seed data, its row in db/80-documents.sql.
cp -rn "$ROOT/db/documents/Official Documents/." "$ROOT/src/App_Data/Documents/Official Documents/"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

need=()
for p in mono-complete mono-fastcgi-server4 nginx-light postgresql postgresql-contrib python3-aiosmtpd ca-certificates-mono openssl libgdiplus; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# Front-end libraries from npm, copied under src/lib (git-ignored).
if [ ! -f "$ROOT/src/lib/.done" ] || [ "$ROOT/package.json" -nt "$ROOT/src/lib/.done" ]; then
  (cd "$ROOT" && npm install --no-audit --no-fund --loglevel=error >/dev/null && node scripts/copy-lib.js)
fi

dotnet build "$ROOT/src/ElreDor.csproj" -nologo -v q -clp:ErrorsOnly
if [ -f "$ROOT/stubs/sqlserver/SqlServerStandIn.csproj" ]; then
  dotnet build "$ROOT/stubs/sqlserver/SqlServerStandIn.csproj" -c Release -nologo -v q -clp:ErrorsOnly
fi

wait_port() { for i in $(seq 1 ${3:-120}); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 1; done; echo "$2 did not start (port $1)"; return 1; }

# PostgreSQL behind the SQL Server stand-in.
pg_ctlcluster 15 main start 2>/dev/null || true
wait_port 5432 PostgreSQL 60
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\"" >/dev/null

# The SQL Server stand-in (loads db/ into PostgreSQL when the database is empty).
if [ -f "$ROOT/stubs/sqlserver/SqlServerStandIn.csproj" ] && ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  ELREDOR_DB_DIR="$ROOT/db" nohup dotnet "$ROOT/stubs/sqlserver/bin/Release/net10.0/SqlServerStandIn.dll" >"$RUN/logs/sqlserver.log" 2>&1 &
  echo $! >"$RUN/sqlserver.pid"
  wait_port 1433 "SQL Server stand-in" 300
fi

# The mail stand-in, with a certificate for localhost signed by a local CA that Mono trusts (Mono checks the
# host name only against DNS names, so Web.config names the host "localhost"). Each checkout has a CA of its own
# name, since Mono's store keeps one certificate per subject.
CA_ID="$(echo "$ROOT" | md5sum | cut -c1-8)"
if [ ! -f "$RUN/smtp.crt" ] || ! openssl x509 -in "$RUN/smtp-ca.crt" -noout -subject 2>/dev/null | grep -q "$CA_ID"; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=ElreDor local mail CA $CA_ID" -keyout "$RUN/smtp-ca.key" -out "$RUN/smtp-ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$RUN/smtp.key" -out "$RUN/smtp.csr" 2>/dev/null
  printf "subjectAltName=DNS:localhost,IP:127.0.0.1\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n" >"$RUN/smtp.ext"
  openssl x509 -req -in "$RUN/smtp.csr" -CA "$RUN/smtp-ca.crt" -CAkey "$RUN/smtp-ca.key" -CAcreateserial -days 3650 \
    -extfile "$RUN/smtp.ext" -out "$RUN/smtp.crt" 2>/dev/null
fi
CA_FILE="/usr/local/share/ca-certificates/elredor-mail-ca-$CA_ID.crt"
if ! cmp -s "$RUN/smtp-ca.crt" "$CA_FILE"; then
  cp "$RUN/smtp-ca.crt" "$CA_FILE"
  update-ca-certificates >/dev/null 2>&1
  cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  nohup /usr/bin/python3 "$ROOT/stubs/smtp/smtp_server.py" "$RUN/smtp.crt" "$RUN/smtp.key" "$RUN/mail" >"$RUN/logs/smtp.log" 2>&1 &
  echo $! >"$RUN/smtp.pid"
  wait_port 2525 "mail stand-in" 30
fi

echo "ElreDor: http://127.0.0.1:8080/Login.aspx"
echo "Seeded login: admin@elredor.example (the sign-in link is e-mailed; mail lands in $RUN/mail)"
cd "$ROOT/src"
sed "s|@RUN@|$RUN|g; s|@SRC@|$ROOT/src|g" "$ROOT/scripts/nginx.conf" >"$RUN/nginx.conf"
[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null && sleep 1
nginx -c "$RUN/nginx.conf" -e "$RUN/logs/nginx.log"
web=(env LANG=en_US.UTF-8 fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000)
if [ "$1" = "--background" ]; then
  if ! (exec 3<>/dev/tcp/127.0.0.1/9000) 2>/dev/null; then
    nohup "${web[@]}" >"$RUN/logs/web.log" 2>&1 &
    echo $! >"$RUN/web.pid"
    wait_port 9000 fastcgi-mono-server4 120
  fi
  curl -s -o /dev/null --max-time 300 http://127.0.0.1:8080/Login.aspx || true
else
  exec "${web[@]}"
fi
