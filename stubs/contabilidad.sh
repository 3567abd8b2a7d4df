#!/usr/bin/env bash
# Sustitutos de la carga analítica (CargaSageUserControl), que aquí no pueden correr:
# - la contabilidad (Sage, SQL Server): BBDD PostgreSQL contabilidad_stub creada con
#   contabilidad_stub.sql, y en la BBDD central (IMPORTADOR_DB_NAME) la conexión ODBC
#   'Contabilidad Sage (sustituto)' que apunta a ella, con config_app carga_analitica_id_conexion;
# - el espejo de la intranet (esquema intranet de la BBDD central), con intranet.sql;
# - el volcado que refresca el espejo de Sage en la BBDD central (esquema espejo_sage), que se
#   hace al final. Con el argumento "espejo" solo se refresca ese espejo.
# Cada vez deja la contabilidad y la intranet en su estado inicial.
set -e
cd "$(dirname "$0")"
U=${IMPORTADOR_DB_USER:-importador}; P=${IMPORTADOR_DB_PASS:-importador}
DB=${IMPORTADOR_DB_NAME:-importador}
MY="mariadb -h${IMPORTADOR_DB_HOST:-127.0.0.1} -P${IMPORTADOR_DB_PORT:-3306} -u$U -p$P"
export PGPASSWORD=$P
PG="psql -h 127.0.0.1 -U $U -v ON_ERROR_STOP=1 -q"

if [ "$1" != espejo ]; then
  $PG -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname='contabilidad_stub'" | grep -q 1 ||
    $PG -d postgres -c "CREATE DATABASE contabilidad_stub"
  $PG -d contabilidad_stub -f contabilidad_stub.sql
  $MY < intranet.sql
  $MY "$DB" -e "
    INSERT INTO servidores (nombre, ip, puerto, usuario, password)
      SELECT 'Contabilidad (sustituto)', '127.0.0.1', 3306, '$U', '$P' FROM DUAL
      WHERE NOT EXISTS (SELECT 1 FROM servidores WHERE nombre = 'Contabilidad (sustituto)');
    INSERT INTO conexiones (nombre, id_servidor_destino, id_driver)
      SELECT 'Contabilidad Sage (sustituto)', id_servidor, 1 FROM servidores WHERE nombre = 'Contabilidad (sustituto)'
      AND NOT EXISTS (SELECT 1 FROM conexiones WHERE nombre = 'Contabilidad Sage (sustituto)') LIMIT 1;
    SET @c = (SELECT MIN(id_conexion) FROM conexiones WHERE nombre = 'Contabilidad Sage (sustituto)');
    REPLACE INTO conexiones_parametros_valores (id_conexion, id_parametro, valor) VALUES
      (@c, 1, '127.0.0.1'), (@c, 2, '5432'), (@c, 3, 'contabilidad_stub'), (@c, 4, '$U'), (@c, 5, '$P');
    REPLACE INTO config_app (clave, valor) VALUES ('carga_analitica_id_conexion', @c);"
fi

# Espejo de Sage en la BBDD central (lo que en producción refresca un volcado).
{
  echo "CREATE DATABASE IF NOT EXISTS espejo_sage CHARACTER SET utf8mb4;
    CREATE TABLE IF NOT EXISTS espejo_sage.asientosanaliticos (
      analitposicion VARCHAR(36) NOT NULL PRIMARY KEY, codigoempresa INT NOT NULL, ejercicio INT NOT NULL,
      numeroperiodo INT NOT NULL, asiento INT NOT NULL, fechaasiento DATE NOT NULL, codigoproyecto VARCHAR(20) NOT NULL,
      comentario VARCHAR(100) NOT NULL, importeasiento DECIMAL(14, 2) NOT NULL) DEFAULT CHARSET=utf8mb4;
    START TRANSACTION; DELETE FROM espejo_sage.asientosanaliticos;"
  $PG -d contabilidad_stub -tA -c "SELECT format('INSERT INTO espejo_sage.asientosanaliticos VALUES (%L, %s, %s, %s, %s, %L, %L, %L, %s);',
    analitposicion, codigoempresa, ejercicio, numeroperiodo, asiento, fechaasiento, codigoproyecto, comentario, importeasiento)
    FROM dbo.asientosanaliticos"
  echo "COMMIT;"
} | $MY
