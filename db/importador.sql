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

SET FOREIGN_KEY_CHECKS = 1;
