-- BBDD central de ImportadorBD (MySQL / MariaDB).
-- Cada bloque es de un área del programa; las tablas se crean si no existen y las filas de
-- catálogo se insertan sin duplicar, así que el script se puede volver a lanzar.
SET NAMES utf8mb4;
SET FOREIGN_KEY_CHECKS = 0;

-- Ajustes del programa (clave / valor).
CREATE TABLE IF NOT EXISTS config_app (
  clave VARCHAR(100) NOT NULL PRIMARY KEY,
  valor VARCHAR(500) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ===== Servidores y conexiones =====
CREATE TABLE IF NOT EXISTS servidores (
  id_servidor INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL,
  ip VARCHAR(100) NOT NULL,
  puerto INT NOT NULL DEFAULT 3306,
  usuario VARCHAR(100) NULL,
  password VARCHAR(200) NULL,
  host_name VARCHAR(100) NULL,
  ip_pre VARCHAR(100) NULL,
  puerto_pre INT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS drivers (
  id_driver INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  driver VARCHAR(200) NOT NULL UNIQUE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS parametros (
  id_parametro INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  parametro VARCHAR(100) NOT NULL UNIQUE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS conexiones (
  id_conexion INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL,
  id_servidor_destino INT NULL,
  id_driver INT NOT NULL,
  modelo_bak TINYINT(1) NOT NULL DEFAULT 0,
  -- Al eliminar un servidor, sus conexiones quedan sin servidor destino.
  FOREIGN KEY (id_servidor_destino) REFERENCES servidores (id_servidor) ON DELETE SET NULL ON UPDATE CASCADE,
  FOREIGN KEY (id_driver) REFERENCES drivers (id_driver)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS conexiones_parametros_valores (
  id_conexion INT NOT NULL,
  id_parametro INT NOT NULL,
  valor VARCHAR(500) NULL,
  PRIMARY KEY (id_conexion, id_parametro),
  -- Los valores siguen a su conexión (cambio de id y borrado).
  FOREIGN KEY (id_conexion) REFERENCES conexiones (id_conexion) ON DELETE CASCADE ON UPDATE CASCADE,
  FOREIGN KEY (id_parametro) REFERENCES parametros (id_parametro)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT IGNORE INTO drivers (id_driver, driver) VALUES
  (1, 'PostgreSQL Unicode'), (2, 'MariaDB Unicode'), (3, 'ODBC Driver 17 for SQL Server'), (4, 'SQL Server');
INSERT IGNORE INTO parametros (id_parametro, parametro) VALUES
  (1, 'SERVER'), (2, 'PORT'), (3, 'DATABASE'), (4, 'UID'), (5, 'PWD');

-- ===== Catálogo descubierto de cada conexión (descubrimiento) =====
CREATE TABLE IF NOT EXISTS esquemas (
  id_esquema INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_conexion INT NOT NULL,
  nombre VARCHAR(200) NOT NULL,
  UNIQUE KEY uq_esquema (id_conexion, nombre),
  FOREIGN KEY (id_conexion) REFERENCES conexiones (id_conexion)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS tablas (
  id_tabla INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_esquema INT NOT NULL,
  nombre VARCHAR(200) NOT NULL,
  -- Esquema SQL dentro de la base de datos (SQL Server: dbo…); vacío si el esquema ya lo es.
  esquema_sql VARCHAR(200) NOT NULL DEFAULT '',
  es_vista TINYINT(1) NOT NULL DEFAULT 0,
  UNIQUE KEY uq_tabla (id_esquema, esquema_sql, nombre),
  FOREIGN KEY (id_esquema) REFERENCES esquemas (id_esquema)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS campos (
  id_campo INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_tabla INT NOT NULL,
  nombre VARCHAR(200) NOT NULL,
  tipo VARCHAR(100) NULL,
  longitud BIGINT NULL,
  precision_numerica INT NULL,
  escala INT NULL,
  nullable TINYINT(1) NOT NULL DEFAULT 1,
  posicion INT NULL,
  UNIQUE KEY uq_campo (id_tabla, nombre),
  FOREIGN KEY (id_tabla) REFERENCES tablas (id_tabla)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Caché de metadatos de cada tabla del origen (panel de metadatos del descubrimiento).
-- Las FK se guardan como "columna->tabla.columna;…".
CREATE TABLE IF NOT EXISTS metadatos_tablas (
  id_tabla INT NOT NULL PRIMARY KEY,
  n_filas BIGINT NULL,
  n_campos INT NULL,
  campos_tipo VARCHAR(1000) NULL,
  pks VARCHAR(1000) NULL,
  uniques TEXT NULL,
  campos_identity VARCHAR(1000) NULL,
  campos_fecha TEXT NULL,
  campos_now VARCHAR(1000) NULL,
  tiene_trigger TINYINT(1) NOT NULL DEFAULT 0,
  fks_salientes TEXT NULL,
  fks_entrantes TEXT NULL,
  fh_calculo DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FOREIGN KEY (id_tabla) REFERENCES tablas (id_tabla)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ===== Volcados: tabla origen -> tabla del espejo =====
-- borrado_previo: recarga completa en cada ejecución. Si no, incremental: con campo_incremental
-- las filas cuyo valor supera el máximo del espejo; con tabla_bak (modelo _Bak) los cambios de la
-- tabla gemela X_Bak; si no, sustitución por clave (es_clave de volcados_campos).
CREATE TABLE IF NOT EXISTS volcados (
  id_volcado INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_conexion INT NOT NULL,
  id_tabla INT NOT NULL,
  esquema_destino VARCHAR(64) NOT NULL,
  tabla_destino VARCHAR(64) NOT NULL,
  condicion TEXT NULL,
  texto TEXT NULL,
  borrado_previo TINYINT(1) NOT NULL DEFAULT 0,
  campo_incremental VARCHAR(200) NULL,
  tabla_bak VARCHAR(200) NULL,
  habilitado TINYINT(1) NOT NULL DEFAULT 1,
  FOREIGN KEY (id_conexion) REFERENCES conexiones (id_conexion)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Sin clave ajena a tablas ni a campos: al eliminar el catálogo descubierto de una conexión, sus
-- volcados quedan sin referencia (no se borran).
CREATE TABLE IF NOT EXISTS volcados_campos (
  id_volcado INT NOT NULL,
  id_campo INT NOT NULL,
  nombre_destino VARCHAR(200) NOT NULL,
  es_clave TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (id_volcado, id_campo),
  FOREIGN KEY (id_volcado) REFERENCES volcados (id_volcado)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Variables $nombre$ de las condiciones; is_sql: el valor es una consulta cuyo resultado se usa.
CREATE TABLE IF NOT EXISTS variables (
  id_variable INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL UNIQUE,
  valor TEXT NULL,
  is_sql TINYINT NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ===== Programas y ejecuciones =====
CREATE TABLE IF NOT EXISTS periodicidad (
  id_periodicidad INT NOT NULL PRIMARY KEY,
  nombre VARCHAR(50) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT IGNORE INTO periodicidad (id_periodicidad, nombre) VALUES
  (1, 'Intradiaria'), (2, 'Diaria'), (3, 'Semanal'), (4, 'Mensual');

-- Las marcas son TINYINT (no TINYINT(1)): la pantalla las lee como texto "1" / "0".
CREATE TABLE IF NOT EXISTS programas (
  id_programa INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(200) NOT NULL,
  habilitado TINYINT NOT NULL DEFAULT 1,
  fh_inicio DATETIME NOT NULL,
  fh_fin DATETIME NULL,
  id_conexion INT NOT NULL,
  id_servidor_ejecucion INT NULL,
  id_periodicidad INT NOT NULL,
  intradiario_intervalo_minutos INT NULL,
  intradiario_hora_desde TIME NULL,
  intradiario_hora_hasta TIME NULL,
  procedimiento VARCHAR(500) NULL,
  ejecutar_proc_siempre TINYINT NOT NULL DEFAULT 0,
  is_verificacion TINYINT NOT NULL DEFAULT 0,
  continuar_si_error TINYINT NOT NULL DEFAULT 1,
  forzar_borrado_previo TINYINT NOT NULL DEFAULT 0,
  FOREIGN KEY (id_conexion) REFERENCES conexiones (id_conexion),
  FOREIGN KEY (id_servidor_ejecucion) REFERENCES servidores (id_servidor),
  FOREIGN KEY (id_periodicidad) REFERENCES periodicidad (id_periodicidad)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS programas_volcados (
  id_programa INT NOT NULL,
  id_volcado INT NOT NULL,
  orden INT NOT NULL DEFAULT 0,
  PRIMARY KEY (id_programa, id_volcado),
  FOREIGN KEY (id_programa) REFERENCES programas (id_programa),
  FOREIGN KEY (id_volcado) REFERENCES volcados (id_volcado)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Estados de ejecución: 2 en proceso, 3 OK, 4 error, 5 cancelado / sin ejecutar, 6 error de verificación.
CREATE TABLE IF NOT EXISTS estados (
  id_estado INT NOT NULL PRIMARY KEY,
  nombre VARCHAR(50) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT IGNORE INTO estados (id_estado, nombre) VALUES
  (1, 'Pendiente'), (2, 'En proceso'), (3, 'OK'), (4, 'Error'), (5, 'Cancelado'), (6, 'Error verificación');

CREATE TABLE IF NOT EXISTS import_programa_ejecucion (
  id_programa_ejecucion BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_programa INT NOT NULL,
  id_servidor INT NULL,
  host_name VARCHAR(100) NULL,
  manual TINYINT(1) NOT NULL DEFAULT 0,
  fh_inicio DATETIME NOT NULL,
  fh_fin DATETIME NULL,
  id_estado INT NOT NULL DEFAULT 2,
  proc_ok TINYINT(1) NULL,
  mensaje TEXT NULL,
  KEY ix_ipe_programa (id_programa, fh_inicio),
  FOREIGN KEY (id_programa) REFERENCES programas (id_programa)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS importaciones (
  id_importacion BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_programa_ejecucion BIGINT NULL,
  id_volcado INT NOT NULL,
  host_name VARCHAR(100) NULL,
  fh_inicio DATETIME NOT NULL,
  fh_fin DATETIME NULL,
  id_estado INT NOT NULL DEFAULT 2,
  filas BIGINT NULL,
  motivo TEXT NULL,
  KEY ix_imp_ejecucion (id_programa_ejecucion),
  FOREIGN KEY (id_volcado) REFERENCES volcados (id_volcado)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ===== Logs de errores =====
-- Log central: cada entrada de ImportadorLogger (nivel INFO/WARN/ERROR) de cada equipo.
CREATE TABLE IF NOT EXISTS log_errores (
  id_log BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  fh DATETIME NOT NULL,
  nivel VARCHAR(10) NOT NULL,
  mensaje TEXT NOT NULL,
  detalle TEXT NULL,
  host_name VARCHAR(100) NOT NULL,
  KEY ix_log_fh (fh),
  KEY ix_log_host (host_name, fh)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ===== Volcados =====
-- is_sql como entero (EditarCondicionForm lo lee con int.Parse): también en BBDD ya creadas.
ALTER TABLE variables MODIFY is_sql TINYINT NOT NULL DEFAULT 0;

-- ===== Carga analítica =====
-- Conexión ODBC (conexiones) a la contabilidad (Sage) en la que la carga analítica escribe.
INSERT IGNORE INTO config_app (clave, valor) VALUES ('carga_analitica_id_conexion', '1');

-- Equivalencias de asuntos analíticos (ids de intranet.asuntos): lo imputado al analítico
-- id_asunto se imputa a id_asunto_equiv. ear: también en la carga de EPIs/Consumibles.
CREATE TABLE IF NOT EXISTS analitica_equivalencias (
  id_asunto INT NOT NULL PRIMARY KEY,
  id_asunto_equiv INT NOT NULL,
  ear TINYINT(1) NOT NULL DEFAULT 1,
  usuario VARCHAR(100) NULL,
  fh DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Log de la carga analítica: un asiento cargado en Sage por fila (tipo EAR o PERDIDAS), con sus
-- dos apuntes: cargo al proyecto destino y abono (contrapartida) al proyecto origen. De cada
-- apunte: proyecto, comentario, importe, la sentencia ejecutada (? = UID) y su UID en Sage
-- (AnalitPosicion).
CREATE TABLE IF NOT EXISTS carga_analitica_log (
  id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  tipo VARCHAR(10) NOT NULL,
  ejercicio INT NOT NULL,
  periodo INT NOT NULL,
  asiento INT NOT NULL,
  cod_albaran VARCHAR(20) NOT NULL,
  proyecto_cargo VARCHAR(20) NOT NULL,
  comentario_cargo VARCHAR(100) NOT NULL,
  importe_cargo DECIMAL(14, 2) NOT NULL,
  sq_cargo TEXT NULL,
  uid_cargo VARCHAR(36) NULL,
  proyecto_abono VARCHAR(20) NOT NULL,
  comentario_abono VARCHAR(100) NOT NULL,
  importe_abono DECIMAL(14, 2) NOT NULL,
  sq_abono TEXT NULL,
  uid_abono VARCHAR(36) NULL,
  usuario VARCHAR(100) NULL,
  fh_carga DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY ix_cal_periodo (tipo, ejercicio, periodo),
  KEY ix_cal_albaran (cod_albaran, tipo)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

SET FOREIGN_KEY_CHECKS = 1;
