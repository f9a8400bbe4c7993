#!/usr/bin/env bash
# Starts what the programs and the tests need from stubs/, on this machine only (127.0.0.1):
# the settings (Mono's registry folder), PostgreSQL standing in for the front-office SQL Server
# with stubs/SqlServer/schema.sql, and MariaDB for the back office with stubs/BackOffice/schema.sql.
# Each run loads the schemas anew. Source it: it exports MONO_REGISTRY_PATH.
RAIZ=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${BACKEND_RUN:-/tmp/backend-run}
mkdir -p "$RUN" && chmod 777 "$RUN"
export MONO_REGISTRY_PATH=$RUN/registro MONO_IOMAP=all
rm -rf "$MONO_REGISTRY_PATH" && bash "$RAIZ/stubs/registro.sh" "$RAIZ/Lantaviafo/FrontOffice.reg" "$MONO_REGISTRY_PATH"
BBDD=${BACKEND_BBDD:-FrontOffice}   # another name keeps one run's database apart from another's
sed -i "s#>FrontOffice</value>#>$BBDD</value>#" "$MONO_REGISTRY_PATH/LocalMachine/software/lantavia/frontoffice/values.xml"

# PostgreSQL (SQL Server stand-in) on 127.0.0.1:5433
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
if ! "$PGBIN/pg_isready" -q -h 127.0.0.1 -p 5433; then
  rm -rf "$RUN/pg" && mkdir -p "$RUN/pg" && chown postgres "$RUN/pg"
  su postgres -s /bin/sh -c "'$PGBIN/initdb' -D '$RUN/pg' -A trust -U postgres" >/dev/null
  su postgres -s /bin/sh -c "'$PGBIN/pg_ctl' -D '$RUN/pg' -l '$RUN/pg.log' -w -o \"-p 5433 -k '$RUN' -c listen_addresses=127.0.0.1\" start" >/dev/null 3>&-
fi
psql -q -h 127.0.0.1 -p 5433 -U postgres -d postgres -v ON_ERROR_STOP=1 \
  -c "drop database if exists \"$BBDD\" with (force)" -c "create database \"$BBDD\"" \
  -c "do \$\$ begin if not exists (select from pg_roles where rolname = 'sa') then create role sa superuser login; end if; end \$\$" >/dev/null
psql -q -h 127.0.0.1 -p 5433 -U postgres -d "$BBDD" -v ON_ERROR_STOP=1 -f "$RAIZ/stubs/SqlServer/schema.sql" >/dev/null

# MariaDB (the central back office, MySQL) on 127.0.0.1:3306: root without password over TCP, and
# the programs' user (MySQLUser, no password) on a database named after the run (MySQLNombreBBDD)
BO=$(echo "${BACKEND_BBDD:-backoffice}" | tr 'A-Z' 'a-z')
sed -i "s#>backoffice</value>#>$BO</value>#" "$MONO_REGISTRY_PATH/LocalMachine/software/lantavia/frontoffice/values.xml"
if ! mysqladmin --no-defaults -h 127.0.0.1 -P 3306 -u root ping >/dev/null 2>&1; then
  rm -rf "$RUN/mariadb" && mkdir -p "$RUN/mariadb" && chown mysql "$RUN/mariadb"
  mysql_install_db --no-defaults --user=mysql --datadir="$RUN/mariadb" --auth-root-authentication-method=normal --skip-test-db >/dev/null
  # 3>&-: the server must not keep the lock of "flock /tmp/puertos.lock" that the caller may hold
  (mariadbd --no-defaults --user=mysql --datadir="$RUN/mariadb" --bind-address=127.0.0.1 --port=3306 --socket="$RUN/mariadb.sock" \
    --pid-file="$RUN/mariadb.pid" --log-error="$RUN/mariadb.log" </dev/null >/dev/null 2>&1 3>&- &)
  for i in $(seq 100); do mysqladmin --no-defaults -h 127.0.0.1 -P 3306 -u root ping >/dev/null 2>&1 && break; sleep 0.1; done
fi
mysql --no-defaults -h 127.0.0.1 -P 3306 -u root -e "drop database if exists \`$BO\`; create database \`$BO\` character set utf8mb4;
  create user if not exists lantavia@'127.0.0.1'; grant all on \`$BO\`.* to lantavia@'127.0.0.1'"
mysql --no-defaults -h 127.0.0.1 -P 3306 -u root "$BO" < "$RAIZ/stubs/BackOffice/schema.sql"

# HKEY_CURRENT_USER (argument reg_current_user): Mono reads it from $HOME/.mono/registry/CurrentUser,
# not from MONO_REGISTRY_PATH. Run with HOME=$RUN to read the same values there.
mkdir -p "$RUN/.mono/registry"
ln -sfn "$MONO_REGISTRY_PATH/LocalMachine" "$RUN/.mono/registry/CurrentUser"
