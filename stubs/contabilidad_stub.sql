-- Sustituto de la BBDD de contabilidad (Sage, SQL Server) que usa la carga analítica
-- (CargaSageUserControl), en PostgreSQL: solo las tablas y columnas que el programa lee y escribe,
-- en el esquema dbo y con nombres sin comillas. Lo carga stubs/contabilidad.sh en la BBDD
-- contabilidad_stub; vuelve a dejarla en su estado inicial cada vez.
SET client_min_messages = warning;
DROP SCHEMA IF EXISTS dbo CASCADE;
CREATE SCHEMA dbo;

-- Proyectos (centros de coste analíticos) por empresa.
CREATE TABLE dbo.proyectos (
  codigoempresa INT NOT NULL,
  codigoproyecto VARCHAR(20) NOT NULL,
  proyecto VARCHAR(100) NULL,
  PRIMARY KEY (codigoempresa, codigoproyecto)
);

-- Apuntes analíticos; analitposicion es el UID de cada apunte.
CREATE TABLE dbo.asientosanaliticos (
  analitposicion VARCHAR(36) NOT NULL PRIMARY KEY,
  codigoempresa INT NOT NULL,
  ejercicio INT NOT NULL,
  numeroperiodo INT NOT NULL,
  asiento INT NOT NULL,
  fechaasiento DATE NOT NULL,
  codigoproyecto VARCHAR(20) NOT NULL,
  comentario VARCHAR(100) NOT NULL,
  importeasiento NUMERIC(14, 2) NOT NULL
);

-- Contador de asientos por empresa y ejercicio.
CREATE TABLE dbo.contadores (
  codigoempresa INT NOT NULL,
  ejercicio INT NOT NULL,
  nombre VARCHAR(30) NOT NULL,
  valor INT NOT NULL,
  PRIMARY KEY (codigoempresa, ejercicio, nombre)
);

-- GE400 (Seguridad y salud) existe en la intranet pero falta aquí: la carga se bloquea en el paso 2.
INSERT INTO dbo.proyectos (codigoempresa, codigoproyecto, proyecto) VALUES
  (1001, 'GE100', 'Almacén central'),
  (1001, 'GE200', 'Taller general'),
  (1001, 'GE300', 'Producción obra civil'),
  (1001, 'SM010', 'Mantenimiento maquinaria'),
  (1003, 'SM010', 'Mantenimiento maquinaria PT');

INSERT INTO dbo.contadores (codigoempresa, ejercicio, nombre, valor)
  VALUES (1001, EXTRACT(YEAR FROM CURRENT_DATE - INTERVAL '1 month')::INT, 'ASIENTOANALITICO', 500);
