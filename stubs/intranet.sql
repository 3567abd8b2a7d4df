-- Sustituto del espejo de la intranet (esquema intranet de la BBDD central, que en producción
-- llenan los volcados) con lo que lee la carga analítica: asuntos y albaranes de almacén.
-- Lo carga stubs/contabilidad.sh; las fechas son relativas a hoy: el mes anterior (el que carga
-- la carga analítica) tiene albaranes con ubicaciones sin asunto analítico y uno cuyo proyecto
-- falta en la contabilidad.
CREATE DATABASE IF NOT EXISTS intranet CHARACTER SET utf8mb4;
DROP TABLE IF EXISTS intranet.albaranes_lineas, intranet.albaranes, intranet.asuntos;

-- analitico = 1: asunto analítico (centro de coste); asunto_analitico: código del analítico
-- equivalente de un asunto (ubicación).
CREATE TABLE intranet.asuntos (
  id_asunto INT NOT NULL PRIMARY KEY,
  asunto VARCHAR(20) NOT NULL UNIQUE,
  descripcion VARCHAR(100) NULL,
  analitico TINYINT(1) NOT NULL DEFAULT 0,
  asunto_analitico VARCHAR(20) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- tipo: GRANEL (salida de granel), STD PERD (pérdida de herramienta), STD AV (avería irreparable).
CREATE TABLE intranet.albaranes (
  cod_albaran VARCHAR(20) NOT NULL PRIMARY KEY,
  fecha DATE NOT NULL,
  tipo VARCHAR(20) NOT NULL,
  id_asunto_origen INT NULL,
  id_asunto_destino INT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE intranet.albaranes_lineas (
  id_linea INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  cod_albaran VARCHAR(20) NOT NULL,
  cod_producto VARCHAR(30) NOT NULL,
  cantidad DECIMAL(12, 2) NOT NULL,
  importe DECIMAL(14, 2) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT INTO intranet.asuntos (id_asunto, asunto, descripcion, analitico, asunto_analitico) VALUES
  (1, 'GE100', 'Almacén central', 1, NULL),
  (2, 'GE300', 'Producción obra civil', 1, NULL),
  (3, 'GE400', 'Seguridad y salud', 1, NULL),
  (4, 'SM010', 'Mantenimiento maquinaria', 1, NULL),
  (5, 'GE200', 'Taller general', 1, NULL),
  (10, 'AL01', 'Almacén central Murcia', 0, 'GE100'),
  (11, 'AL02', 'Almacén norte', 0, 'GE100'),
  (20, 'OB101', 'Obra autovía A-7', 0, 'GE300'),
  (21, 'OB102', 'Obra puerto', 0, 'GE400'),
  (22, 'OB103', 'Obra hospital', 0, NULL),
  (23, 'OB104', 'Obra colegio', 0, 'GE777'),
  (24, 'TA01', 'Taller maquinaria', 0, 'SM010');

SET @m1 = DATE(DATE_FORMAT(CURRENT_DATE - INTERVAL 1 MONTH, '%Y-%m-01'));
INSERT INTO intranet.albaranes (cod_albaran, fecha, tipo, id_asunto_origen, id_asunto_destino) VALUES
  ('E001', @m1 + INTERVAL 2 DAY, 'GRANEL', 10, 20),
  ('E002', @m1 + INTERVAL 5 DAY, 'GRANEL', 10, 21),
  ('E003', @m1 + INTERVAL 8 DAY, 'GRANEL', 11, 22),
  ('E004', @m1 + INTERVAL 9 DAY, 'GRANEL', 11, 23),
  ('E005', @m1 + INTERVAL 12 DAY, 'GRANEL', 10, 24),
  ('E006', CURRENT_DATE, 'GRANEL', 10, 20),
  ('E007', @m1 - INTERVAL 1 MONTH + INTERVAL 3 DAY, 'GRANEL', 10, 20),
  ('P001', @m1 + INTERVAL 4 DAY, 'STD PERD', 10, 20),
  ('P002', @m1 + INTERVAL 6 DAY, 'STD AV', 11, 22),
  ('P003', @m1 + INTERVAL 10 DAY, 'STD AV', 10, 24);
INSERT INTO intranet.albaranes_lineas (cod_albaran, cod_producto, cantidad, importe) VALUES
  ('E001', 'EPI-CASCO', 10, 85.00), ('E001', 'CON-GUANTES', 20, 25.00), ('E001', 'MAT-TORNILLOS', 1, 15.00),
  ('E002', 'EPI-BOTAS', 2, 40.00),
  ('E003', 'CON-MASCARILLAS', 30, 30.00),
  ('E004', 'EPI-GAFAS', 4, 12.00),
  ('E005', 'CON-DISCOS', 15, 55.50),
  ('E006', 'EPI-CASCO', 1, 9.00),
  ('E007', 'CON-GUANTES', 16, 20.00),
  ('P001', 'HER-TALADRO', 1, 120.00),
  ('P002', 'HER-RADIAL', 1, 75.00),
  ('P003', 'HER-COMPRESOR', 1, 60.00);
