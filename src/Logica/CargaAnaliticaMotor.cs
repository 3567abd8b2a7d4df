/*
 * Loads one month of analytic entries into Sage in four steps that share a cached plan.
 * GenerarPlan fetches the month's pending rows from ConexionServidor, keeps those with a non-empty
 * sq_final, and stores them with a key made of type, year and period. PreCheckAsuntos and Cargar
 * call AsegurarPlan, which rebuilds the plan when called with a different key. Cargar reserves
 * entry numbers and inserts two postings per row inside one ODBC transaction, then writes the
 * MySQL log only after that commit. Verificar compares the UIDs in the log with those present in
 * Sage for the period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using MySqlConnector;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Carga analítica en Sage de un mes en cuatro pasos: plan de los asientos pendientes,
    /// comprobación de sus proyectos en Sage, inserción en una única transacción y verificación.
    /// Cada asiento lleva dos apuntes: cargo al proyecto destino y abono (contrapartida) al origen.
    /// </summary>
    public class CargaAnaliticaMotor
    {
        /// <summary>
        /// Result of each step: Ok is false when there is nothing to load or projects are missing,
        /// and Mensaje carries the summary text either way. Only PreCheckAsuntos fills Faltantes.
        /// </summary>
        public class Resultado
        {
            public bool Ok;
            public string Mensaje;
            // Proyectos del plan que no existen en Sage (columna proyecto).
            public DataTable Faltantes;
        }

        // Empresa de Sage en la que se cargan los asientos.
        internal const int Empresa = 1001;
        /// <summary>
        /// Prefix added to the comment of the credit posting; its trailing space separates it from
        /// the original comment.
        /// </summary>
        internal const string Contrapartida = "Contrap. ";
        /// <summary>
        /// Counter name in dbo.contadores that ReservarAsientos increments.
        /// </summary>
        private const string Contador = "ASIENTOANALITICO";

        private readonly ConexionServidor cs;
        private readonly Importaciones imp;
        /// <summary>
        /// Rows kept by the last GenerarPlan call. clavePlan stays null until then, so the first
        /// AsegurarPlan always builds a plan.
        /// </summary>
        private DataTable plan;
        private string clavePlan;

        public CargaAnaliticaMotor(ConexionServidor cs, Importaciones imp)
        {
            this.cs = cs;
            this.imp = imp;
        }

        /// <summary>El mes anterior completo al actual (el que se carga).</summary>
        public static void MesAnterior(out int ejercicio, out int periodo)
        {
            // Subtracting a month from today, rather than from the month number, makes a January
            // run yield December of the previous year.
            DateTime m = DateTime.Today.AddMonths(-1);
            ejercicio = m.Year;
            periodo = m.Month;
        }

        internal static decimal Importe(DataRow r)
        {
            decimal s = 0;
            // Sums whichever of the three amount columns the table has and skips DBNull. The EAR
            // query supplies only the first column and the other variant only the last two, so one
            // method serves both. Example: perdido 10.50 with a null irreparable gives 10.50.
            foreach (string c in new[] { "importe_salida_granel", "importe_analitico_perdido_asiento", "importe_analitico_irreparable_asiento" })
                if (r.Table.Columns.Contains(c) && r[c] != DBNull.Value) s += Convert.ToDecimal(r[c]);
            return s;
        }

        internal static string Comentario(DataRow r)
        {
            // Uses the granel comment column when the table has it, otherwise the loss comment
            // column.
            return Convert.ToString(r[r.Table.Columns.Contains("comentario_salida_granel") ? "comentario_salida_granel" : "comentario_perdido_asiento"]);
        }

        private static string Literal(string s)
        {
            // Doubles single quotes and turns null into an empty literal, so a'b becomes 'a''b'.
            return "'" + (s ?? "").Replace("'", "''") + "'";
        }

        /// <summary>Sentencia de un apunte en Sage; su único ? es el UID (AnalitPosicion).</summary>
        internal static string SqlApunte(int ejercicio, int periodo, string asiento, string proyecto, string comentario, decimal importe)
        {
            // The entry date is the last day of the period, so period 2 of a leap year gives day
            // 29.
            DateTime fecha = new DateTime(ejercicio, periodo, DateTime.DaysInMonth(ejercicio, periodo));
            // asiento is concatenated as text so GenerarAnalitica can pass "?" before numbers are
            // reserved. The amount uses the invariant culture, so the decimal separator is always
            // a point.
            return "INSERT INTO dbo.asientosanaliticos (analitposicion, codigoempresa, ejercicio, numeroperiodo, asiento, fechaasiento, codigoproyecto, comentario, importeasiento) VALUES (?, " +
                   Empresa + ", " + ejercicio + ", " + periodo + ", " + asiento + ", '" + fecha.ToString("yyyy-MM-dd") + "', " +
                   Literal(proyecto) + ", " + Literal(comentario) + ", " + importe.ToString(CultureInfo.InvariantCulture) + ")";
        }

        private static bool EsEAR(string tipo)
        {
            return string.Equals(tipo, "EAR", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Paso 1: asientos pendientes del mes que generan su SQL.</summary>
        public Resultado GenerarPlan(string tipo, int ejercicio, int periodo, Action<string> log)
        {
            // The first argument 1 asks only for rows not already recorded in carga_analitica_log
            // for this type.
            DataTable todos = EsEAR(tipo) ? cs.generarConsultasAnalitica_EAR(1, ejercicio, periodo) : cs.generarConsultasAnalitica(1, ejercicio, periodo);
            // Clone copies only the schema; rows enter the plan solely through ImportRow below.
            plan = todos.Clone();
            clavePlan = tipo + " " + ejercicio + "/" + periodo;
            int sinSql = 0;
            decimal total = 0;
            foreach (DataRow r in todos.Rows)
            {
                // sq_final is empty when the debit or credit project is unresolved or the amount
                // is zero; such rows are logged and skipped.
                if (string.IsNullOrWhiteSpace(Convert.ToString(r["sq_final"])))
                {
                    sinSql++;
                    log("Sin asunto resuelto, no se carga: " + Comentario(r));
                    continue;
                }
                plan.ImportRow(r);
                total += Importe(r);
            }
            string sin = sinSql > 0 ? " (" + sinSql + " sin asunto resuelto, no se cargan)" : "";
            // The empty plan is still stored under the key, so a later Cargar for the same key
            // returns its own "nothing pending" message without rebuilding.
            if (plan.Rows.Count == 0)
                return new Resultado { Ok = false, Mensaje = "Nada pendiente de cargar en " + ejercicio + "/" + periodo + sin + "." };
            return new Resultado { Ok = true, Mensaje = plan.Rows.Count + " asiento(s) a cargar, importe " + total.ToString("0.00", CultureInfo.InvariantCulture) + sin + "." };
        }

        private void AsegurarPlan(string tipo, int ejercicio, int periodo)
        {
            // A plan already built for the same key is reused as is. Otherwise it is rebuilt with
            // a no-op logger.
            if (clavePlan != tipo + " " + ejercicio + "/" + periodo) GenerarPlan(tipo, ejercicio, periodo, delegate { });
        }

        /// <summary>Paso 2: los proyectos de cargo y abono del plan existen en Sage (empresa 1001).</summary>
        public Resultado PreCheckAsuntos(string tipo, int ejercicio, int periodo)
        {
            AsegurarPlan(tipo, ejercicio, periodo);
            // Sage project codes are trimmed and compared ignoring case.
            HashSet<string> existen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in imp.getProyectosSage(Empresa).Rows) existen.Add(Convert.ToString(r[0]).Trim());
            DataTable faltan = new DataTable();
            faltan.Columns.Add("proyecto", typeof(string));
            faltan.Columns.Add("uso", typeof(string));
            faltan.Columns.Add("asientos", typeof(int));
            faltan.Columns.Add("importe", typeof(decimal));
            foreach (DataRow r in plan.Rows)
            {
                // Each plan row checks both sides, and each missing side is charged the row's full
                // amount.
                Faltante(faltan, existen, Convert.ToString(r["CodigoProyecto"]), "cargo (destino)", Importe(r));
                Faltante(faltan, existen, Convert.ToString(r["asunto_orig_analitico"]), "abono (origen)", Importe(r));
            }
            if (faltan.Rows.Count > 0)
                return new Resultado { Ok = false, Mensaje = faltan.Rows.Count + " proyecto(s) del plan no existen en SAGE.", Faltantes = faltan };
            return new Resultado { Ok = true, Mensaje = "todos los proyectos del plan existen en SAGE." };
        }

        private static void Faltante(DataTable faltan, HashSet<string> existen, string proyecto, string uso, decimal importe)
        {
            if (existen.Contains(proyecto)) return;
            // Groups by project and use, so a project missing as both debit and credit produces
            // two rows. Quotes in the project code are doubled for the filter expression.
            DataRow[] f = faltan.Select("proyecto = '" + proyecto.Replace("'", "''") + "' AND uso = '" + uso + "'");
            // A new row starts at zero and is then incremented. Example: a project missing in
            // three rows of 10.00 ends with asientos 3 and importe 30.00.
            DataRow r = f.Length > 0 ? f[0] : faltan.Rows.Add(proyecto, uso, 0, 0m);
            r["asientos"] = (int)r["asientos"] + 1;
            r["importe"] = (decimal)r["importe"] + importe;
        }

        /// <summary>
        /// Paso 3: inserta el plan en Sage en una transacción, con los números de asiento reservados
        /// en ella, y lo anota en el log. simular: deshace al final y no anota. Si progreso lanza
        /// una excepción se deshace todo y se relanza.
        /// </summary>
        public Resultado Cargar(string tipo, int ejercicio, int periodo, bool simular, Action<int, int> progreso, Action<string> log)
        {
            AsegurarPlan(tipo, ejercicio, periodo);
            int total = plan.Rows.Count;
            if (total == 0) return new Resultado { Ok = false, Mensaje = "Nada pendiente de cargar en " + ejercicio + "/" + periodo + "." };
            List<object[]> filasLog = new List<object[]>();
            int primero;
            // The counter reservation and all inserts share this transaction, so a rollback also
            // undoes the reserved numbers.
            OdbcTransaction tx = imp.Odbc.BeginTransaction();
            try
            {
                // Rows receive consecutive numbers from primero to primero + total - 1 in plan
                // order.
                primero = ReservarAsientos(tx, ejercicio, total);
                for (int i = 0; i < total; i++)
                {
                    DataRow r = plan.Rows[i];
                    int asiento = primero + i;
                    string comentario = Comentario(r);
                    decimal importe = Importe(r);
                    string sqCargo = SqlApunte(ejercicio, periodo, asiento.ToString(), Convert.ToString(r["CodigoProyecto"]), comentario, importe);
                    string sqAbono = SqlApunte(ejercicio, periodo, asiento.ToString(), Convert.ToString(r["asunto_orig_analitico"]), Contrapartida + comentario, -importe);
                    // The array order matches @p0 to @p15 of the log insert. The
                    // InsertarApunteSage results are stored as the UIDs, and array evaluation
                    // order inserts the debit before the credit.
                    filasLog.Add(new object[] { tipo.ToUpperInvariant(), ejercicio, periodo, asiento, r["cod_albaran"],
                        r["CodigoProyecto"], comentario, importe, sqCargo, imp.InsertarApunteSage(sqCargo, tx),
                        r["asunto_orig_analitico"], Contrapartida + comentario, -importe, sqAbono, imp.InsertarApunteSage(sqAbono, tx), cs.Usuario });
                    // Any exception thrown by progreso reaches the catch below and undoes the
                    // whole load.
                    progreso(i + 1, total);
                }
            }
            catch
            {
                // The rollback happens before rethrowing, so the caller sees the original
                // exception with nothing left in Sage.
                tx.Rollback();
                throw;
            }
            // A simulation rolls back after every insert has run, so errors surface, but no
            // numbers stay reserved and no log is written.
            if (simular) { tx.Rollback(); return new Resultado { Ok = true, Mensaje = "simulación de " + total + " asiento(s) correcta (deshecha)." }; }
            tx.Commit();
            // The log is written only after Sage commits, in its own MySQL transaction, so a
            // failed Sage load leaves no log rows.
            using (MySqlConnection c = cs.Abrir())
            using (MySqlTransaction t = c.BeginTransaction())
            {
                foreach (object[] f in filasLog)
                {
                    MySqlCommand cmd = ConexionServidor.Comando(c,
                        "INSERT INTO carga_analitica_log (tipo, ejercicio, periodo, asiento, cod_albaran, proyecto_cargo, comentario_cargo, importe_cargo, sq_cargo, uid_cargo, " +
                        "proyecto_abono, comentario_abono, importe_abono, sq_abono, uid_abono, usuario) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15)", f);
                    cmd.Transaction = t;
                    cmd.ExecuteNonQuery();
                }
                t.Commit();
            }
            log(total + " asiento(s) anotados en el log.");
            // Example: primero 501 and total 3 report 6 postings and entries 501-503.
            return new Resultado { Ok = true, Mensaje = total + " asiento(s) (" + (2 * total) + " apuntes) insertados en SAGE, asientos " + primero + "-" + (primero + total - 1) + "." };
        }

        // Reserva n números de asiento del contador de la empresa y el ejercicio; devuelve el primero.
        private int ReservarAsientos(OdbcTransaction tx, int ejercicio, int n)
        {
            // Adds n to an existing counter. If no row matched, one is created with value n, so
            // the first reservation starts at 1.
            using (OdbcCommand up = imp.ComandoOrigen("UPDATE dbo.contadores SET valor = valor + ? WHERE codigoempresa = ? AND ejercicio = ? AND nombre = ?", tx, n, Empresa, ejercicio, Contador))
            {
                if (up.ExecuteNonQuery() == 0)
                    using (OdbcCommand ins = imp.ComandoOrigen("INSERT INTO dbo.contadores (codigoempresa, ejercicio, nombre, valor) VALUES (?, ?, ?, ?)", tx, Empresa, ejercicio, Contador, n))
                        ins.ExecuteNonQuery();
            }
            // After the increment, valor is the last reserved number. Example: 500 plus n = 3
            // gives 503, and the method returns 501.
            using (OdbcCommand sel = imp.ComandoOrigen("SELECT valor FROM dbo.contadores WHERE codigoempresa = ? AND ejercicio = ? AND nombre = ?", tx, Empresa, ejercicio, Contador))
                return Convert.ToInt32(sel.ExecuteScalar()) - n + 1;
        }

        /// <summary>Paso 4: los apuntes del log del periodo están en Sage (por su UID).</summary>
        public string Verificar(string tipo, int ejercicio, int periodo)
        {
            HashSet<string> enSage = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Reads Sage directly through ODBC for the company, year and period, not the MySQL
            // mirror.
            foreach (DataRow r in imp.ConsultarOrigen("SELECT analitposicion FROM dbo.asientosanaliticos WHERE codigoempresa = ? AND ejercicio = ? AND numeroperiodo = ?", Empresa, ejercicio, periodo).Rows)
                enSage.Add(Convert.ToString(r[0]));
            DataTable log = cs.Consultar("SELECT uid_cargo, uid_abono FROM carga_analitica_log WHERE tipo = @p0 AND ejercicio = @p1 AND periodo = @p2", tipo.ToUpperInvariant(), ejercicio, periodo);
            int presentes = 0;
            foreach (DataRow r in log.Rows)
                foreach (object uid in r.ItemArray)
                    if (enSage.Contains(Convert.ToString(uid))) presentes++;
            // Two postings are expected per log row. Example: 4 rows with 7 matches report "FALTAN
            // 1".
            int apuntes = 2 * log.Rows.Count;
            return ejercicio + "/" + periodo + ": " + log.Rows.Count + " asiento(s) en el log, " + presentes + " de " + apuntes + " apuntes en SAGE por su UID" +
                   (presentes < apuntes ? " — FALTAN " + (apuntes - presentes) + "." : " — correcto.");
        }
    }
}
