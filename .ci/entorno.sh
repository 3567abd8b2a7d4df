#!/usr/bin/env bash
# Instala y arranca lo que el programa y sus pruebas necesitan en esta máquina:
# MariaDB (BBDD central y espejo) y PostgreSQL en 127.0.0.1, el esquema db/importador.sql,
# el usuario de login y los scripts de stubs/. Se puede lanzar varias veces.
set -e
cd "$(dirname "$0")/.."
RAIZ=$PWD
DATOS=${IMPORTADOR_DATOS:-/var/tmp/importador}
SOCK=$DATOS/mysqld.sock
DB_USER=${IMPORTADOR_DB_USER:-importador}
DB_PASS=${IMPORTADOR_DB_PASS:-importador}
DB_NAME=${IMPORTADOR_DB_NAME:-importador}

PAQUETES="mono-devel xvfb xauth libgdiplus mariadb-server mariadb-client postgresql unixodbc odbc-postgresql odbc-mariadb imagemagick"
if ! dpkg -s $PAQUETES >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PAQUETES >/dev/null
fi

mkdir -p "$DATOS"
# MariaDB
if ! mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1; then
  if [ ! -d "$DATOS/mariadb/mysql" ]; then
    mkdir -p "$DATOS/mariadb"; chown mysql:mysql "$DATOS/mariadb"
    mariadb-install-db --no-defaults --user=mysql --datadir="$DATOS/mariadb" --skip-test-db \
      --auth-root-authentication-method=socket >/dev/null
  fi
  chown mysql:mysql "$DATOS"
  setsid mariadbd --no-defaults --user=mysql --datadir="$DATOS/mariadb" --socket="$SOCK" \
    --bind-address=127.0.0.1 --port=3306 --character-set-server=utf8mb4 \
    --log-error="$DATOS/mariadb.err" </dev/null >/dev/null 2>&1 &
  for i in $(seq 60); do mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb --socket="$SOCK" -e "CREATE USER IF NOT EXISTS '$DB_USER'@'%' IDENTIFIED BY '$DB_PASS';
  GRANT ALL ON *.* TO '$DB_USER'@'%' WITH GRANT OPTION;
  CREATE DATABASE IF NOT EXISTS \`$DB_NAME\` CHARACTER SET utf8mb4;"
mariadb --socket="$SOCK" "$DB_NAME" < db/importador.sql

# PostgreSQL (orígenes ODBC/nativos y contabilidad de sustitución)
PGBIN=/usr/lib/postgresql/15/bin
if ! su postgres -c "$PGBIN/pg_ctl -D $DATOS/pg status" >/dev/null 2>&1; then
  if [ ! -f "$DATOS/pg/PG_VERSION" ]; then
    mkdir -p "$DATOS/pg"; chown postgres:postgres "$DATOS/pg"
    su postgres -c "$PGBIN/initdb -D $DATOS/pg -U postgres --auth-local=trust --auth-host=scram-sha-256 -E UTF8" >/dev/null
  fi
  su postgres -c "$PGBIN/pg_ctl -D $DATOS/pg -l $DATOS/pg/pg.log -o '-c listen_addresses=127.0.0.1 -c port=5432 -k /tmp' start -w" >/dev/null
fi
psql -h /tmp -U postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname='$DB_USER'" | grep -q 1 ||
  psql -h /tmp -U postgres -qc "CREATE ROLE $DB_USER LOGIN SUPERUSER PASSWORD '$DB_PASS'"

# Datos de sustitución de los sistemas que no corren aquí (ver README).
for f in stubs/*.sh; do [ -f "$f" ] && bash "$f"; done
exit 0
