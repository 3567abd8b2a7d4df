using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Optimizar anchos sobre un espejo propio (espejo_anchos.clientes) con un volcado que lo
    /// tiene de destino; espejo_anchos.otra no es destino de ningún volcado.
    /// </summary>
    public class AnchosTests : IDisposable
    {
        /// <summary>
        /// Deletes run child before parent (volcados, tablas, esquemas, conexiones, servidores), so
        /// no row outlives the row it points to. The constructor runs this too, so rows left by an
        /// interrupted run never collide with new ones.
        /// </summary>
        const string Limpiar =
            "DROP DATABASE IF EXISTS espejo_anchos;" +
            "DELETE v FROM volcados v JOIN conexiones c ON c.id_conexion = v.id_conexion WHERE c.nombre = 'con_anchos';" +
            "DELETE t FROM tablas t JOIN esquemas e ON e.id_esquema = t.id_esquema JOIN conexiones c ON c.id_conexion = e.id_conexion WHERE c.nombre = 'con_anchos';" +
            "DELETE e FROM esquemas e JOIN conexiones c ON c.id_conexion = e.id_conexion WHERE c.nombre = 'con_anchos';" +
            "DELETE FROM conexiones WHERE nombre = 'con_anchos';" +
            "DELETE FROM servidores WHERE nombre = 'srv_anchos';";

        // Mensajes de los MessageBox que se abren, que se contestan con Sí (o se cierran).
        readonly List<string> mensajes = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread only while a message loop runs, which here
        /// means inside a modal dialog or message box.
        /// </summary>
        readonly Timer contestador = new Timer { Interval = 100 };

        public AnchosTests()
        {
            // LAST_INSERT_ID carries each new id into the next insert. The connection id is kept
            // in @c because the esquema and tabla inserts overwrite it before the volcado needs
            // it. The data fixes the expected widths: 'Bartolomé' has 9 characters and 'Bilbao' 6.
            // pais already fills VARCHAR(3), notas holds only NULL and importe is numeric.
            Sql(Limpiar +
                "CREATE DATABASE espejo_anchos CHARACTER SET utf8mb4;" +
                "CREATE TABLE espejo_anchos.clientes (id INT PRIMARY KEY, nombre VARCHAR(200) NOT NULL, ciudad VARCHAR(100) NULL," +
                " pais VARCHAR(3) NOT NULL, notas VARCHAR(50) NULL, importe INT NULL);" +
                "INSERT INTO espejo_anchos.clientes VALUES (1, 'Bartolomé', 'Bilbao', 'ESP', NULL, 10), (2, 'Ana', NULL, 'FRA', NULL, 20);" +
                "CREATE TABLE espejo_anchos.otra (texto VARCHAR(100)); INSERT INTO espejo_anchos.otra VALUES ('x');" +
                "INSERT INTO servidores (nombre, ip) VALUES ('srv_anchos', '127.0.0.1');" +
                "INSERT INTO conexiones (nombre, id_servidor_destino, id_driver) VALUES ('con_anchos', LAST_INSERT_ID(), 1);" +
                "SET @c = LAST_INSERT_ID();" +
                "INSERT INTO esquemas (id_conexion, nombre) VALUES (@c, 'public');" +
                "INSERT INTO tablas (id_esquema, nombre) VALUES (LAST_INSERT_ID(), 'clientes');" +
                "INSERT INTO volcados (id_conexion, id_tabla, esquema_destino, tabla_destino) VALUES (@c, LAST_INSERT_ID(), 'espejo_anchos', 'clientes');");
            contestador.Tick += (s, e) =>
            {
                // ToList snapshots the forms first, since answering a box closes it and changes
                // OpenForms. The type and field are found by name through reflection; if the field
                // is missing, GetField returns null and the tick throws.
                foreach (var m in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
                {
                    mensajes.Add((string)m.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m));
                    // Setting DialogResult on a modal form closes it and returns Yes to the
                    // caller, so every confirmation in these tests is accepted.
                    m.DialogResult = DialogResult.Yes;
                }
            };
            contestador.Start();
        }

        public void Dispose()
        {
            contestador.Stop();
            Sql(Limpiar);
        }

        /// <summary>Abre el formulario con el botón de navegación y ejecuta cuerpo mientras está abierto.</summary>
        static void ConFormulario(MainForm f, Action<OptimizarAnchosForm> cuerpo)
        {
            // An exception thrown inside Tick would surface in the message loop, not in the test.
            // It is kept and rethrown with its original stack once the click returns.
            Exception error = null;
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                var d = Application.OpenForms.OfType<OptimizarAnchosForm>().FirstOrDefault();
                if (d == null) return;
                // Stopped before cuerpo runs, because its waits pump messages and would re-enter
                // this handler.
                t.Stop();
                try { cuerpo(d); } catch (Exception ex) { error = ex; }
                // Closed even after a failure so the click that showed the dialog returns.
                d.Close();
            };
            t.Start();
            Control<Button>(f, "NavOptimizaranchosButton").PerformClick();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// These lookups depend on the layout: one top-docked panel holding the buttons, with the
        /// status as its first Label, and one grid.
        /// </summary>
        static Control Arriba(Form d) => d.Controls.OfType<Panel>().First(p => p.Dock == DockStyle.Top);
        static Button Boton(Form d, string texto) => Arriba(d).Controls.OfType<Button>().First(b => b.Text == texto);
        static string Estado(Form d) => Arriba(d).Controls.OfType<Label>().First().Text;
        static DataGridView Rejilla(Form d) => d.Controls.OfType<DataGridView>().First();

        /// <summary>
        /// The grid can also list other destinations on the same server; only this schema's rows
        /// have known values.
        /// </summary>
        static List<DataGridViewRow> FilasEspejo(Form d) =>
            Rejilla(d).Rows.Cast<DataGridViewRow>().Where(r => (string)r.Cells["esquema"].Value == "espejo_anchos").ToList();

        /// <summary>
        /// One row becomes, for example, "clientes|nombre|200|9|NO|191".
        /// </summary>
        static string Fila(DataGridViewRow r) => string.Join("|", new[] { "tabla", "columna", "declarado", "sugerido", "nullable", "ahorro" }.Select(c => r.Cells[c].Value));

        /// <summary>
        /// The summary text alone is not enough; Analizar must be enabled again before a run counts
        /// as finished.
        /// </summary>
        static bool Analizado(Form d) => Esperar(() => Estado(d).Contains("estrechables") && Boton(d, "Analizar").Enabled);

        [Fact]
        public void Analizar_lista_columnas_anchas_con_sugerido_y_ahorro_y_Marcar_todo_alterna()
        {
            using (var f = Conectado())
                ConFormulario(f, d =>
                {
                    // Expected: nombre declared 200, longest 9, saving 191; ciudad declared 100,
                    // longest 6, saving 94; nullability as declared.
                    Assert.True(Analizado(d), Estado(d));
                    // Ni la que ya ajusta (pais), ni la vacía (notas), ni la numérica, ni la tabla sin volcado.
                    Assert.Equal(new[] { "clientes|nombre|200|9|NO|191", "clientes|ciudad|100|6|YES|94" }, FilasEspejo(d).Select(Fila));
                    var filas = Rejilla(d).Rows.Cast<DataGridViewRow>().ToList();
                    // The total sums every row, not only this schema's, because the status counts
                    // the whole grid.
                    long total = filas.Sum(r => Convert.ToInt64(r.Cells["ahorro"].Value));
                    Assert.Equal(filas.Count + " columnas estrechables (ahorro potencial " + total.ToString("#,##0") + " car.).", Estado(d));

                    // The first click marks every row and the second clears them all.
                    Boton(d, "Marcar todo").PerformClick();
                    Assert.All(filas, r => Assert.True((bool)r.Cells["sel"].Value));
                    Boton(d, "Marcar todo").PerformClick();
                    Assert.All(filas, r => Assert.False((bool)r.Cells["sel"].Value));
                });
        }

        [Fact]
        public void Aplicar_estrecha_las_marcadas_conservando_datos_y_NOT_NULL_y_sin_marcar_avisa()
        {
            using (var f = Conectado())
                ConFormulario(f, d =>
                {
                    Assert.True(Analizado(d), Estado(d));
                    Boton(d, "Aplicar seleccionados").PerformClick();
                    // With nothing marked, only the warning appears. mensajes keeps counting for
                    // the whole test, so later messages start at index 1.
                    Assert.True(Esperar(() => mensajes.Count == 1));
                    Assert.Equal("Marca al menos una columna.", mensajes[0]);

                    foreach (var r in FilasEspejo(d)) r.Cells["sel"].Value = true;
                    Boton(d, "Aplicar seleccionados").PerformClick();
                    // Three messages are expected: the warning, the confirmation answered Yes, and
                    // the result. The grid is then analysed again.
                    Assert.True(Esperar(() => mensajes.Count == 3 && Analizado(d)), Estado(d));
                    Assert.StartsWith("¿Estrechar 2 columnas?", mensajes[1]);
                    Assert.Equal("Estrechadas 2/2 columnas.", mensajes[2]);
                    Assert.Empty(FilasEspejo(d));
                });

            var cols = Sql("SELECT COLUMN_NAME, COLUMN_TYPE, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = 'espejo_anchos' AND TABLE_NAME = 'clientes' AND COLUMN_NAME IN ('nombre', 'ciudad') ORDER BY ORDINAL_POSITION");
            Assert.Equal(new[] { "nombre|varchar(9)|NO", "ciudad|varchar(6)|YES" }, cols.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
            var datos = Sql("SELECT nombre, ciudad FROM espejo_anchos.clientes ORDER BY id");
            // Data survives the narrowing; Ana's NULL ciudad joins as an empty string.
            Assert.Equal(new[] { "Bartolomé|Bilbao", "Ana|" }, datos.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void EstrecharColumna_no_baja_del_dato_mas_largo_y_devuelve_el_motivo_de_un_fallo()
        {
            using (var f = Conectado())
            {
                // A width below the longest value (9) is refused with a reason instead of an
                // exception. An unknown column also yields a text naming it.
                Assert.Equal("su dato más largo tiene 9 caracteres, más que 8.", f.conexionServidor.EstrecharColumna("espejo_anchos", "clientes", "nombre", 8, true));
                Assert.Contains("no_existe", f.conexionServidor.EstrecharColumna("espejo_anchos", "clientes", "no_existe", 8, false));
            }
            // The refused call leaves the declared width untouched.
            Assert.Equal("varchar(200)", Sql("SELECT COLUMN_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = 'espejo_anchos' AND TABLE_NAME = 'clientes' AND COLUMN_NAME = 'nombre'").Rows[0][0]);
        }
    }
}
