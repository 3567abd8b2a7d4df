using System;
using System.Collections.Generic;
using System.Data;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Log central de errores (tabla log_errores), que escribe ImportadorLogger en cada equipo.
    /// </summary>
    public partial class ConexionServidor
    {
        /// <summary>Equipos (host_name) con entradas en el log.</summary>
        public DataTable getHostsLog()
        {
            return Consultar("SELECT DISTINCT host_name FROM log_errores ORDER BY host_name");
        }

        /// <summary>
        /// Entradas del log, las más recientes primero. nivel y host "TODOS" no filtran; buscar
        /// filtra por texto del mensaje o del detalle. Agrupando, una fila por nivel y mensaje
        /// con las veces que se repite.
        /// </summary>
        public DataTable getLogErrores(string nivel, string buscar, bool agrupar, int max, string host)
        {
            List<string> condiciones = new List<string>();
            List<object> valores = new List<object>();
            if (!string.IsNullOrEmpty(nivel) && nivel != "TODOS")
            {
                condiciones.Add("nivel = @p" + valores.Count);
                valores.Add(nivel);
            }
            if (!string.IsNullOrEmpty(host) && host != "TODOS")
            {
                condiciones.Add("host_name = @p" + valores.Count);
                valores.Add(host);
            }
            if (!string.IsNullOrEmpty(buscar))
            {
                condiciones.Add("(mensaje LIKE @p" + valores.Count + " OR detalle LIKE @p" + valores.Count + ")");
                valores.Add("%" + buscar + "%");
            }
            string where = condiciones.Count > 0 ? " WHERE " + string.Join(" AND ", condiciones) : "";
            valores.Add(max);
            string limite = " LIMIT @p" + (valores.Count - 1);
            if (agrupar)
            {
                return Consultar("SELECT nivel AS Nivel, mensaje AS Mensaje, COUNT(*) AS Veces, MAX(fh) AS Ultima, MIN(fh) AS Primera, " +
                    "GROUP_CONCAT(DISTINCT host_name ORDER BY host_name SEPARATOR ', ') AS Servidores FROM log_errores" + where +
                    " GROUP BY nivel, mensaje ORDER BY Ultima DESC" + limite, valores.ToArray());
            }
            return Consultar("SELECT fh AS Fecha, nivel AS Nivel, host_name AS Servidor, mensaje AS Mensaje, detalle AS Detalle, id_log AS Id " +
                "FROM log_errores" + where + " ORDER BY fh DESC, id_log DESC" + limite, valores.ToArray());
        }

        /// <summary>
        /// Borra las entradas anteriores al alcance (1H, 2H, 4H, 24H, 48H, 1MES; TODOS = todas)
        /// del equipo host (null = de todos). Devuelve las borradas, o -1 si falla.
        /// </summary>
        public int borrarLogErrores(string alcance, string host)
        {
            try
            {
                List<string> condiciones = new List<string>();
                List<object> valores = new List<object>();
                if (alcance != "TODOS")
                {
                    DateTime limite;
                    switch (alcance)
                    {
                        case "1H": limite = DateTime.Now.AddHours(-1); break;
                        case "2H": limite = DateTime.Now.AddHours(-2); break;
                        case "4H": limite = DateTime.Now.AddHours(-4); break;
                        case "24H": limite = DateTime.Now.AddHours(-24); break;
                        case "48H": limite = DateTime.Now.AddHours(-48); break;
                        case "1MES": limite = DateTime.Now.AddMonths(-1); break;
                        default: throw new ArgumentException("Alcance de borrado desconocido: " + alcance);
                    }
                    condiciones.Add("fh < @p" + valores.Count);
                    valores.Add(limite);
                }
                if (!string.IsNullOrEmpty(host))
                {
                    condiciones.Add("host_name = @p" + valores.Count);
                    valores.Add(host);
                }
                return Ejecutar("DELETE FROM log_errores" + (condiciones.Count > 0 ? " WHERE " + string.Join(" AND ", condiciones) : ""), valores.ToArray());
            }
            catch (Exception ex)
            {
                ImportadorLogger.Error("No se pudieron borrar los logs (" + alcance + ", " + (host ?? "TODOS") + ")", ex);
                return -1;
            }
        }
    }
}
