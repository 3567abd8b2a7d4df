/*
 * Tests for the start screen: its three lists, and the panel that installs, starts, stops,
 * restarts and upgrades the BBDD_Sync service. Each test gets its own temporary folder. The
 * constructor points SC_ESTADO there, saves and overrides four application settings, and starts a
 * timer that records and answers any modal dialog. Dispose restores the settings, SC_ESTADO and
 * the database rows. Service packages are zip files built by stubs/servicio.sh and passed as file
 * URIs. The sc script under stubs is also called directly to change the service state behind the
 * form's back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImportadorBD.Logica;
using ImportadorBD.Presentacion;
using Xunit;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    /// <summary>
    /// Pantalla de inicio: listados y panel del servicio BBDD_Sync. Cada prueba usa un sc de
    /// sustitución con estado propio (SC_ESTADO) y una carpeta de servicio temporal.
    /// </summary>
    public class InicioTests : IDisposable
    {
        /// <summary>
        /// The settings this class overrides; the constructor saves their values and Dispose writes
        /// them back and saves.
        /// </summary>
        static readonly string[] NombresAjustes = { "servicio_carpeta", "servicio_paquete_url", "servicio_instalacion_ofrecida", "servicio_version_desplegada" };
        /// <summary>
        /// Walks up from the test binaries folder until stubs/servicio.sh is found; the scripts are
        /// located from that folder.
        /// </summary>
        static readonly string Raiz = Subir(AppDomain.CurrentDomain.BaseDirectory);
        static readonly string Paquetes = Path.Combine(Path.GetTempPath(), "inicio_prueba_paquetes");
        /// <summary>
        /// FileVersion of the MainForm assembly: the version the panel is expected to deploy and
        /// report.
        /// </summary>
        static readonly string Version = FileVersionInfo.GetVersionInfo(typeof(MainForm).Assembly.Location).FileVersion;
        /// <summary>
        /// Both packages are built while the class is first initialised, one at the program's
        /// version and an older one for the upgrade tests.
        /// </summary>
        static readonly string PaqueteActual = Paquete(Version), PaqueteAntiguo = Paquete("0.9.0.0");

        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own service folder
        /// and sc state under this path.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "inicio_prueba_" + Guid.NewGuid().ToString("N"));
        readonly Dictionary<string, object> originales = new Dictionary<string, object>();
        /// <summary>
        /// Value before the test, restored in Dispose.
        /// </summary>
        readonly string scEstado = Environment.GetEnvironmentVariable("SC_ESTADO");
        /// <summary>
        /// A Windows Forms timer only ticks while messages are pumped, here inside Eventos and
        /// Esperar, so dialogs are answered during those waits.
        /// </summary>
        readonly Timer vigilante = new Timer { Interval = 100 };
        readonly List<string> avisos = new List<string>();
        /// <summary>
        /// The result given to every captured dialog; tests change it before opening the form.
        /// </summary>
        DialogResult respuesta = DialogResult.OK;

        public InicioTests()
        {
            // Redirects SC_ESTADO into this test's folder, so the state files under dir/sc start
            // absent for each test.
            Environment.SetEnvironmentVariable("SC_ESTADO", Path.Combine(dir, "sc"));
            foreach (string n in NombresAjustes) originales[n] = Ajuste(n);
            // Defaults for every test: service folder inside dir, the current package, the install
            // offer already made and no deployed version.
            Ajuste("servicio_carpeta", Path.Combine(dir, "Servicio"));
            Ajuste("servicio_paquete_url", PaqueteActual);
            Ajuste("servicio_instalacion_ofrecida", true);
            Ajuste("servicio_version_desplegada", "");
            // Cada MessageBox que se abra se anota (su texto) y se responde con 'respuesta'.
            vigilante.Tick += (s, e) =>
            {
                foreach (Form d in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                {
                    // When the form has a private msgbox_text field, its value is recorded as the
                    // message; otherwise the window title is recorded.
                    var texto = d.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    avisos.Add(texto != null ? (string)texto.GetValue(d) : d.Text);
                    // Setting DialogResult on a modal form closes it with that result.
                    d.DialogResult = respuesta;
                }
            };
            vigilante.Start();
        }

        public void Dispose()
        {
            vigilante.Dispose();
            // Saved values are written back and then persisted through Save, found by reflection
            // like the settings object.
            foreach (var o in originales) Ajuste(o.Key, o.Value);
            Ajustes.GetType().GetMethod("Save").Invoke(Ajustes, null);
            // Restores the earlier SC_ESTADO; when it was unset the value is null, which removes
            // the variable.
            Environment.SetEnvironmentVariable("SC_ESTADO", scEstado);
            LimpiarDatos();
            // Errors while deleting the folder are ignored so cleanup cannot fail the test.
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Recursion stops at the first folder holding the script; TrimEnd('/') removes a trailing
        /// separator so GetDirectoryName really moves up one level.
        /// </summary>
        static string Subir(string d) => File.Exists(Path.Combine(d, "stubs", "servicio.sh")) ? d : Subir(Path.GetDirectoryName(d.TrimEnd('/')));

        /// <summary>
        /// Settings.Default of the MainForm assembly, fetched by reflection on every use; Ajuste
        /// reads or writes one property of it by name.
        /// </summary>
        static object Ajustes => typeof(MainForm).Assembly.GetType("ImportadorBD.Presentacion.Properties.Settings").GetProperty("Default").GetValue(null);
        static object Ajuste(string n) => Ajustes.GetType().GetProperty(n).GetValue(Ajustes);
        static void Ajuste(string n, object v) => Ajustes.GetType().GetProperty(n).SetValue(Ajustes, v);

        // Paquete de sustitución del servicio con un ejecutable de esa versión; devuelve su URL.
        static string Paquete(string version)
        {
            // servicio.sh receives the version and the zip path and writes
            // Paquetes/<version>/Servicio.zip; the path is returned as a file URI.
            string zip = Path.Combine(Paquetes, version, "Servicio.zip");
            Comando("bash", Path.Combine(Raiz, "stubs", "servicio.sh") + " " + version + " " + zip);
            return new Uri(zip).AbsoluteUri;
        }

        static string Comando(string exe, string args)
        {
            var psi = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true };
            // Output is read to the end before WaitForExit, and any non-zero exit code fails the
            // calling test.
            using (var p = Process.Start(psi)) { string s = p.StandardOutput.ReadToEnd(); p.WaitForExit(); Assert.Equal(0, p.ExitCode); return s; }
        }

        /// <summary>
        /// The executable installed in this test's folder; VersionExe reads its FileVersion to show
        /// which package is deployed.
        /// </summary>
        string Exe => Path.Combine(dir, "Servicio", "BBDD_Sync.exe");
        string VersionExe => FileVersionInfo.GetVersionInfo(Exe).FileVersion;
        static string Texto(MainForm f, string nombre) => Control<Control>(f, nombre).Text;
        /// <summary>
        /// The restart button is found by its caption inside ServicioPanel, not by name.
        /// </summary>
        static Button Reiniciar(MainForm f) => f.MainPanel_.Controls.Find("ServicioPanel", true)[0].Controls.OfType<Button>().First(b => b.Text == "Reiniciar");
        /// <summary>
        /// Click followed by 100 ms of pumping, so the panel updates and the dialog timer gets a
        /// chance to answer.
        /// </summary>
        static void Pulsar(MainForm f, string boton) { Control<Button>(f, boton).PerformClick(); Eventos(); }

        /// <summary>
        /// Installs the service without the form; existeServicio is called on an empty name before
        /// instalarServicio, and a null result is required.
        /// </summary>
        static void Instalar(string url)
        {
            var ow = new OperacionesWindows();
            ow.existeServicio("");
            Assert.Null(ow.instalarServicio(url, true));
        }

        static void CrearDatos()
        {
            LimpiarDatos();
            Sql(@"INSERT INTO servidores (nombre, ip) VALUES ('inicio_prueba destino', '127.0.0.1');
                INSERT INTO conexiones (nombre, id_servidor_destino, id_driver) VALUES ('inicio_prueba conexión', LAST_INSERT_ID(), 1);
                SET @c = LAST_INSERT_ID();
                INSERT INTO esquemas (id_conexion, nombre) VALUES (@c, 'inicio_prueba');
                INSERT INTO tablas (id_esquema, nombre) VALUES (LAST_INSERT_ID(), 'clientes');
                INSERT INTO volcados (id_conexion, id_tabla, esquema_destino, tabla_destino) VALUES (@c, LAST_INSERT_ID(), 'inicio_prueba', 'inicio_prueba_clientes');
                INSERT INTO importaciones (id_volcado, fh_inicio, fh_fin, id_estado, filas) VALUES (LAST_INSERT_ID(), NOW(), NOW(), 3, 5);
                INSERT INTO programas (nombre, habilitado, fh_inicio, fh_fin, id_conexion, id_periodicidad) VALUES
                  ('inicio_prueba activo', 1, NOW(), NULL, @c, 2), ('inicio_prueba deshabilitado', 0, NOW(), NULL, @c, 2),
                  ('inicio_prueba terminado', 1, '2020-01-01', '2020-12-31', @c, 2);");
        }

        // Importación en curso (ejecución de programa e importación en estado 2) de los datos de prueba.
        static void ImportacionEnCurso()
        {
            // LAST_INSERT_ID after the first insert is the new execution id, which links the
            // import to it.
            Sql(@"INSERT INTO import_programa_ejecucion (id_programa, fh_inicio, id_estado) SELECT id_programa, NOW(), 2 FROM programas WHERE nombre = 'inicio_prueba activo';
                INSERT INTO importaciones (id_programa_ejecucion, id_volcado, fh_inicio, id_estado) SELECT LAST_INSERT_ID(), id_volcado, NOW(), 2 FROM volcados WHERE esquema_destino = 'inicio_prueba';");
        }

        static void LimpiarDatos()
        {
            // Deletes children before parents, from imports and executions down to the server,
            // each matched by the inicio_prueba names.
            Sql(@"DELETE i FROM importaciones i JOIN volcados v ON v.id_volcado = i.id_volcado WHERE v.esquema_destino = 'inicio_prueba';
                DELETE e FROM import_programa_ejecucion e JOIN programas p ON p.id_programa = e.id_programa WHERE p.nombre LIKE 'inicio_prueba%';
                DELETE FROM programas WHERE nombre LIKE 'inicio_prueba%';
                DELETE FROM volcados WHERE esquema_destino = 'inicio_prueba';
                DELETE t FROM tablas t JOIN esquemas e ON e.id_esquema = t.id_esquema WHERE e.nombre = 'inicio_prueba';
                DELETE FROM esquemas WHERE nombre = 'inicio_prueba';
                DELETE FROM conexiones WHERE nombre LIKE 'inicio_prueba%';
                DELETE FROM servidores WHERE nombre = 'inicio_prueba destino';");
        }

        /// <summary>
        /// Every cell of every row as a string, so checks only ask whether a value appears, not in
        /// which column.
        /// </summary>
        static List<string> Celdas(MainForm f, string grid) =>
            Control<DataGridView>(f, grid).Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)).ToList();

        /// <summary>
        /// CrearDatos plus a connection with no destination. The first load must show the expected
        /// rows. After direct database edits, the three refresh buttons must show the new values.
        /// </summary>
        [Fact]
        public void Inicio_lista_programas_activos_conexiones_e_importaciones_y_cada_boton_los_recarga()
        {
            CrearDatos();
            Sql("INSERT INTO conexiones (nombre, id_servidor_destino, id_driver) VALUES ('inicio_prueba sin destino', NULL, 1)");
            using (var f = Conectado())
            {
                var sinDestino = Control<DataGridView>(f, "ConexionesCuentaDataGridView").Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Conexión"].Value == "inicio_prueba sin destino");
                // A connection with no destination shows DBNull in Destino, not an empty string.
                Assert.Equal(DBNull.Value, sinDestino.Cells["Destino"].Value);
                var programas = Celdas(f, "ProgramasActivosDataGridView");
                Assert.Contains("inicio_prueba activo", programas);
                Assert.DoesNotContain("inicio_prueba deshabilitado", programas);
                Assert.DoesNotContain("inicio_prueba terminado", programas);
                var conexion = Control<DataGridView>(f, "ConexionesCuentaDataGridView").Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Conexión"].Value == "inicio_prueba conexión");
                Assert.Equal("inicio_prueba destino", conexion.Cells["Destino"].Value);
                // The volcado count is converted to long before comparing, whatever numeric type
                // the grid holds.
                Assert.Equal(1L, Convert.ToInt64(conexion.Cells["Volcados"].Value));
                Assert.Contains("inicio_prueba.inicio_prueba_clientes", Celdas(f, "UltimasImportacionesDataGridView"));
                // The latest imports list shows at most 10 rows.
                Assert.True(Control<DataGridView>(f, "UltimasImportacionesDataGridView").Rows.Count <= 10);

                Sql(@"UPDATE programas SET habilitado = 1 WHERE nombre = 'inicio_prueba deshabilitado';
                    UPDATE conexiones SET nombre = 'inicio_prueba conexión 2' WHERE nombre = 'inicio_prueba conexión';
                    UPDATE volcados SET tabla_destino = 'inicio_prueba_clientes2' WHERE esquema_destino = 'inicio_prueba';");
                Pulsar(f, "ProgramasActivosRefreshButton");
                Pulsar(f, "ConexionesRefreshButton");
                Pulsar(f, "UltimasImportacionesRefreshButton");
                Assert.Contains("inicio_prueba deshabilitado", Celdas(f, "ProgramasActivosDataGridView"));
                Assert.Contains("inicio_prueba conexión 2", Celdas(f, "ConexionesCuentaDataGridView"));
                Assert.Contains("inicio_prueba.inicio_prueba_clientes2", Celdas(f, "UltimasImportacionesDataGridView"));
            }
        }

        /// <summary>
        /// First login with the offer not yet made: one prompt, answered No, and the setting marks
        /// the offer as made. Second login: no new prompt, and Instalar downloads, installs and
        /// starts the service.
        /// </summary>
        [Fact]
        public void Sin_servicio_se_ofrece_una_sola_vez_e_Instalar_lo_descarga_instala_y_arranca()
        {
            Ajuste("servicio_instalacion_ofrecida", false);
            respuesta = DialogResult.No;
            using (var f = Conectado())
            {
                // Single proves that exactly one dialog was captured during the first login.
                Assert.StartsWith("El servicio Windows BBDD_Sync no está instalado", Assert.Single(avisos));
                Assert.Equal(true, Ajuste("servicio_instalacion_ofrecida"));
                Assert.Equal("No instalado", Texto(f, "ServicioInstaladoLabel"));
            }
            using (var f = Conectado())
            {
                Assert.Single(avisos);
                Assert.Equal("Instalar", Texto(f, "ServicioInstalarButton"));
                Pulsar(f, "ServicioInstalarButton");
                Assert.Equal("Instalado", Texto(f, "ServicioInstaladoLabel"));
                Assert.Equal("Running", Texto(f, "ServicioEstadoLabel"));
                Assert.Equal("Detener", Texto(f, "ServicioIniciarButton"));
                Assert.Equal("Servicio BBDD_Sync instalado e iniciado correctamente.", Mensaje(f));
                // The deployed executable, the saved setting and the versions label must all carry
                // the program version.
                Assert.Equal(Version, VersionExe);
                Assert.Equal(Version, Ajuste("servicio_version_desplegada"));
                Assert.True(Esperar(() => Texto(f, "VersionesLabel").EndsWith("Servicio: v" + Version)));
            }
        }

        [Fact]
        public void Iniciar_Detener_Reiniciar_y_Actualizar_gobiernan_el_servicio_y_un_fallo_de_sc_muestra_su_texto()
        {
            Instalar(PaqueteActual);
            Ajuste("servicio_version_desplegada", Version);
            using (var f = Conectado())
            {
                Assert.Equal("Running", Texto(f, "ServicioEstadoLabel"));
                // ServicioIniciarButton toggles: it stops a running service and starts a stopped
                // one, switching its caption between Detener and Iniciar.
                Pulsar(f, "ServicioIniciarButton");
                Assert.Equal("Stopped", Texto(f, "ServicioEstadoLabel"));
                Assert.Equal("Iniciar", Texto(f, "ServicioIniciarButton"));
                Pulsar(f, "ServicioIniciarButton");
                Assert.Equal("Running", Texto(f, "ServicioEstadoLabel"));

                Reiniciar(f).PerformClick();
                Eventos();
                Assert.Equal("Running", Texto(f, "ServicioEstadoLabel"));
                Assert.Equal("Servicio reiniciándose…", Mensaje(f));

                // Parado desde fuera: Actualizar lo refleja, con las versiones del formulario.
                Comando(Path.Combine(Raiz, "stubs", "sc"), "stop BBDD_Sync");
                // Refresh must show the state changed by sc outside the form, while the versions
                // label keeps the service version.
                Pulsar(f, "ServicioRefreshButton");
                Assert.Equal("Stopped", Texto(f, "ServicioEstadoLabel"));
                Assert.EndsWith("Servicio: v" + Version, Texto(f, "VersionesLabel"));

                // With the executable deleted, starting fails: the sc error text appears in
                // exactly one dialog and the state stays Stopped.
                File.Delete(Exe);
                Pulsar(f, "ServicioIniciarButton");
                Assert.StartsWith("[SC] StartService FAILED 2:", Assert.Single(avisos));
                Assert.Equal("Stopped", Texto(f, "ServicioEstadoLabel"));
                Assert.Empty(avisos.Skip(1));
            }
        }

        /// <summary>
        /// The host text box picks the machine. Another name keeps its own state under
        /// dir/sc/&lt;name in lower case&gt;. This machine's name, localhost and an empty text all
        /// address the local service.
        /// </summary>
        [Fact]
        public void Host_de_otro_equipo_gobierna_su_servicio_y_el_nombre_de_este_equipo_el_local()
        {
            Instalar(PaqueteActual);
            Comando(Path.Combine(Raiz, "stubs", "sc"), "stop BBDD_Sync");
            Ajuste("servicio_version_desplegada", Version);
            // First line of the state file kept for one machine folder under dir/sc.
            Func<string, string> estado = equipo => File.ReadAllLines(Path.Combine(dir, "sc", equipo, "bbdd_sync"))[0];
            using (var f = Conectado())
            {
                var host = Control<TextBox>(f, "ServicioMachinenameTextBox");
                // Typed in mixed case; the state is read back from the lower-case folder
                // otro_equipo.
                host.Text = "Otro_Equipo";
                Pulsar(f, "ServicioRefreshButton");
                Assert.Equal("No instalado", Texto(f, "ServicioInstaladoLabel"));
                Pulsar(f, "ServicioInstalarButton");
                Assert.Equal("Running", Texto(f, "ServicioEstadoLabel"));
                Assert.Equal("ESTADO=4", estado("otro_equipo"));

                // Each way of naming this machine must show the local service, stopped earlier
                // through sc.
                foreach (string local in new[] { Environment.MachineName, "localhost", "" })
                {
                    host.Text = local;
                    Pulsar(f, "ServicioRefreshButton");
                    Assert.Equal("Stopped", Texto(f, "ServicioEstadoLabel"));
                }
                host.Text = "otro_equipo";
                Pulsar(f, "ServicioRefreshButton");
                // Stopping the other machine's service changes only its file; the local file
                // already held the same stopped value.
                Pulsar(f, "ServicioIniciarButton");                // Detener
                Assert.Equal("Stopped", Texto(f, "ServicioEstadoLabel"));
                Assert.Equal("ESTADO=1", estado("otro_equipo"));
                Assert.Equal("ESTADO=1", estado("local"));
            }
        }

        [Fact]
        public void Instalar_con_paquete_inaccesible_muestra_el_error_y_no_instala()
        {
            // The package URL points to a zip that does not exist in this test's folder.
            Ajuste("servicio_paquete_url", new Uri(Path.Combine(dir, "no_existe.zip")).AbsoluteUri);
            using (var f = Conectado())
            {
                Pulsar(f, "ServicioInstalarButton");
                Assert.StartsWith("Error al instalar el servicio BBDD_Sync:", Assert.Single(avisos));
                Assert.Equal("No instalado", Texto(f, "ServicioInstaladoLabel"));
                // A failed install leaves the deployed-version setting empty.
                Assert.Equal("", Ajuste("servicio_version_desplegada"));
            }
        }

        /// <summary>
        /// An older service is installed with a matching setting. With an import in progress, the
        /// login only warns through the toast and keeps the old executable. Once the rows are
        /// cleared, a new login upgrades it, and the test polls for the new FileVersion.
        /// </summary>
        [Fact]
        public void Servicio_mas_antiguo_que_el_programa_se_reinstala_al_arrancar_salvo_con_una_importacion_en_curso()
        {
            Instalar(PaqueteAntiguo);
            Ajuste("servicio_version_desplegada", "0.9.0.0");
            CrearDatos();
            ImportacionEnCurso();
            using (var f = Conectado())
            {
                Assert.True(Esperar(() => Texto(f, "ToastLabel").StartsWith("Servicio desactualizado (v0.9.0.0). Se actualizará a v" + Version)));
                Assert.Equal("0.9.0.0", VersionExe);
            }
            LimpiarDatos();
            using (var f = Conectado())
            {
                // The upgrade ends after the form has loaded, so the executable's version is
                // polled.
                Assert.True(Esperar(() => VersionExe == Version));
                Assert.Equal("Actualizando el servicio a la versión " + Version + "…", Texto(f, "ToastLabel"));
                Assert.Equal(Version, Ajuste("servicio_version_desplegada"));
                Assert.Equal("Running", Texto(f, "ServicioEstadoLabel"));
            }
        }

        /// <summary>
        /// The setting names a version different from the installed executable. Stopped, the
        /// service stays stopped; running, it stays running. In both cases the setting is corrected
        /// to the program version.
        /// </summary>
        [Fact]
        public void Exe_desplegado_distinto_reinicia_una_vez_el_servicio_en_marcha_y_solo_se_anota_si_esta_parado()
        {
            Instalar(PaqueteActual);
            Comando(Path.Combine(Raiz, "stubs", "sc"), "stop BBDD_Sync");
            Ajuste("servicio_version_desplegada", "0.9.9.9");
            using (var f = Conectado())
            {
                Assert.Equal(Version, Ajuste("servicio_version_desplegada"));
                Assert.Equal("Stopped", Texto(f, "ServicioEstadoLabel"));
            }
            // Started from outside so the second login finds the service running.
            Comando(Path.Combine(Raiz, "stubs", "sc"), "start BBDD_Sync");
            Ajuste("servicio_version_desplegada", "0.9.9.9");
            using (var f = Conectado())
            {
                Assert.Equal(Version, Ajuste("servicio_version_desplegada"));
                Assert.Equal("Running", Texto(f, "ServicioEstadoLabel"));
            }
        }
    }
}
