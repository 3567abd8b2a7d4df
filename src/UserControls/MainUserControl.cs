using ImportadorBD.Logica;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls
{
    public partial class MainUserControl : UserControl
    {
        // Controles añadidos en runtime
        private System.Windows.Forms.Button ServicioReiniciarButton;
        private ToolTip tooltips;

        private Timer _timerAutoUpdate;
        private bool _autoUpdateLanzado = false;
        private Timer _timerRefrescoEstado;

        private MainForm MainF = null;

        /// <summary>
        /// Constructing the control replaces whatever MainF's content panel was showing, because
        /// Init inserts the control there itself.
        /// </summary>
        public MainUserControl(MainForm MainF)
        {
            Init(MainF);
        }

        private void Init(MainForm MainF)
        {
            InitializeComponent();
            this.MainF = MainF;

            // Insertar en el panel de contenido del MainForm.
            Utilidades.Vaciar(this.MainF.MainPanel_);
            this.MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;

            // The restart button must exist before the first updateEstadoServicio, or its Enabled
            // state is left unset until the next refresh.
            AnadirBotonReiniciarServicio();
            updateEstadoServicio();
            updateProgramasActivos();
            updateConexionesCuenta();
            updateUltimasImportaciones();
            // This runs before ReiniciarServicioTrasActualizacion: an install made here records
            // the deployed version, so the restart check that follows finds nothing to do.
            OfrecerInstalacionServicioInicial();
            ReiniciarServicioTrasActualizacion();
            ConfigurarTooltips();

            // Comprobación de auto-actualización del servicio al arranque: diferida para
            // que el resto de la pantalla ya esté rellenada.
            this.BeginInvoke(new Action(() =>
            {
                // Errors are swallowed so a failed check never interrupts screen start-up.
                try { ComprobarAutoActualizacionServicio(); } catch { }
            }));
        }

        // Explicaciones al pasar el cursor (tras 400 ms) en los botones de gestión del
        // servicio y en los de refresco de listados.
        private void ConfigurarTooltips()
        {
            tooltips = new ToolTip();
            tooltips.ShowAlways = true;
            // Tooltips appear after 400 ms and stay 30 s so the long install text can be read.
            tooltips.InitialDelay = 400;
            tooltips.ReshowDelay = 100;
            tooltips.AutoPopDelay = 30000;

            tooltips.SetToolTip(ServicioInstalarButton,
                "Instala (o reinstala) el servicio Windows BBDD_Sync: descarga el paquete, lo copia a la ruta fija\r\n" +
                "C:\\BBDD_Sync\\Servicio, registra el servicio y lo arranca. Requiere permisos de administrador (UAC).\r\n" +
                "Al reinstalar, detiene y elimina el servicio anterior antes de crearlo de nuevo.");
            tooltips.SetToolTip(ServicioIniciarButton,
                "Inicia o detiene el servicio Windows BBDD_Sync (según su estado actual). Requiere permisos de administrador.");
            tooltips.SetToolTip(ServicioRefreshButton,
                "Actualiza el estado mostrado del servicio (instalado / en ejecución).");
            tooltips.SetToolTip(ProgramasActivosRefreshButton,
                "Refresca la lista de programas activos.");
            tooltips.SetToolTip(ConexionesRefreshButton,
                "Refresca la lista de conexiones de la cuenta.");
            tooltips.SetToolTip(UltimasImportacionesRefreshButton,
                "Refresca las últimas importaciones registradas.");
        }

        // URL del paquete del servicio = directorio del UpdateLocation del despliegue
        // ClickOnce más 'Servicio.zip' si está disponible; si no, la URL por defecto.
        private string GetServicioPackageUrl()
        {
            // Any failure, or a launch not made through ClickOnce, falls back to the URL of the
            // servicio_paquete_url setting.
            try
            {
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    Uri upd = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.UpdateLocation;
                    if (upd != null)
                    {
                        // Resolving "." drops the manifest file name, e.g.
                        // ".../app/App.application" becomes ".../app/", and the package is then
                        // ".../app/Servicio.zip".
                        Uri baseDir = new Uri(upd, "."); // resuelve hacia el directorio del .application
                        return new Uri(baseDir, "Servicio.zip").ToString();
                    }
                }
            }
            catch { }
            return Properties.Settings.Default.servicio_paquete_url;
        }

        // Si el host objetivo es local y el servicio no está instalado, ofrece instalarlo
        // e iniciarlo. Solo se pregunta una vez.
        private void OfrecerInstalacionServicioInicial()
        {
            if (!EsHostLocal()) return;
            if (MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text)) return;
            if (Properties.Settings.Default.servicio_instalacion_ofrecida) return;

            DialogResult r = MessageBox.Show(
                "El servicio Windows BBDD_Sync no está instalado en este equipo.\r\n\r\n" +
                "¿Desea descargarlo, instalarlo e iniciarlo ahora? (requiere permisos de administrador)",
                "BBDD_Sync - Servicio", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            // The flag is saved before acting on the answer, so "No" or a failed install also
            // counts as offered and the question is never repeated.
            Properties.Settings.Default.servicio_instalacion_ofrecida = true;
            Properties.Settings.Default.Save();

            if (r == DialogResult.Yes)
            {
                InstalarServicioConFeedback();
            }
        }

        // Si la versión del .exe del servicio difiere de la última desplegada, reinicia
        // el servicio (el reinicio fuerza la carga del nuevo exe). Sin prompt; idempotente.
        private void ReiniciarServicioTrasActualizacion()
        {
            if (!EsHostLocal()) return;
            string exe = OperacionesWindows.GetRutaEjecutableServicio();
            if (!File.Exists(exe)) return;

            string versionExe = FileVersionInfo.GetVersionInfo(exe).FileVersion ?? string.Empty;
            if (string.IsNullOrEmpty(versionExe)) return;
            // Compared as plain strings, so any difference, including an older exe, triggers the
            // restart path.
            if (versionExe == Properties.Settings.Default.servicio_version_desplegada) return;

            MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text);
            // El servicio no está instalado: no tiene nada que reiniciar, solo se hace
            // el marcado de versión.
            if (!MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text))
            {
                // Nothing to restart. Recording the version stops this path from running again on
                // every launch.
                Properties.Settings.Default.servicio_version_desplegada = versionExe;
                Properties.Settings.Default.Save();
                return;
            }
            // Solo reinicio si está en ejecución (si está parado se arrancará fresco más adelante y cargará el nuevo exe).
            var status = MainF.operacionesWindows.estadoServicio();
            if (status != System.ServiceProcess.ServiceControllerStatus.Running)
            {
                // A stopped service loads the new exe when it is next started, so marking without
                // a restart is enough.
                Properties.Settings.Default.servicio_version_desplegada = versionExe;
                Properties.Settings.Default.Save();
                return;
            }
            string error = MainF.operacionesWindows.reiniciarServicio();
            // The version is recorded only on success, so a failed restart is retried on the next
            // app start.
            if (string.IsNullOrEmpty(error))
            {
                Properties.Settings.Default.servicio_version_desplegada = versionExe;
                Properties.Settings.Default.Save();
                updateEstadoServicio();
                RefrescarEstadoServicioDiferido();
            }
            // Si falla (p.ej. sin privilegios) no marcamos: se reintentará la próxima vez que arranque la app.
        }

        // Comprueba si el ejecutable del servicio es más antiguo que la app.
        // Si hay una importación en curso, no toca nada y reintenta en 2 min; si no, lanza
        // la reinstalación/actualización automática.
        private void ComprobarAutoActualizacionServicio()
        {
            try
            {
                if (!EsHostLocal()) return;
                if (!MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text)) return;

                string exe = OperacionesWindows.GetRutaEjecutableServicio();
                if (!File.Exists(exe)) return;

                string versionServicio = FileVersionInfo.GetVersionInfo(exe).FileVersion ?? string.Empty;
                string versionApp = Program.GetVersionApp();
                // If either version fails to parse, nothing is updated. Version compares part by
                // part, e.g. 1.2.10 > 1.2.9, and a version with fewer parts is lower: 1.2 < 1.2.0.
                if (!Version.TryParse(versionApp, out Version vApp) || !Version.TryParse(versionServicio, out Version vServ)) return;
                if (vServ >= vApp) return; // al día (o más nuevo)

                // While an import runs, the service is left untouched and a retry is scheduled.
                // _autoUpdateLanzado stays false, so that retry can still install.
                if (MainF.conexionServidor.hayImportacionEnProceso())
                {
                    if (MainF.toast != null)
                        MainF.toast.Mostrar($"Servicio desactualizado (v{versionServicio}). Se actualizará a v{versionApp} en cuanto termine la importación en curso.", (int)MainForm.tiposMsg.Aviso, 4500);
                    ProgramarReintentoAutoUpdate();
                    return;
                }

                // At most one automatic reinstall per control instance. The flag is set before
                // installing, so a failed install is not repeated in this session.
                if (_autoUpdateLanzado) return;
                _autoUpdateLanzado = true;
                if (MainF.toast != null)
                    MainF.toast.Mostrar($"Actualizando el servicio a la versión {versionApp}…", (int)MainForm.tiposMsg.Neutro, 4500);

                // Reinstala el servicio.
                InstalarServicioConFeedback();
            }
            catch (Exception ex)
            {
                ImportadorLogger.Warning("Auto-actualización del servicio: " + ex.Message);
            }
        }

        // Reintenta cada 2 min hasta que termine la importación en curso (no reentrante).
        private void ProgramarReintentoAutoUpdate()
        {
            // Only one retry timer at a time, so repeated calls while an import runs don't stack
            // timers.
            if (_timerAutoUpdate != null) return;
            // 120000 ms = 2 minutes between checks.
            _timerAutoUpdate = new System.Windows.Forms.Timer { Interval = 120000 };
            _timerAutoUpdate.Tick += (s, e) =>
            {
                // The timer can outlive the control. Once the control is disposed it stops and
                // does nothing.
                if (this.IsDisposed) { try { _timerAutoUpdate.Stop(); } catch { } return; }
                try
                {
                    if (!MainF.conexionServidor.hayImportacionEnProceso())
                    {
                        // The field is cleared before the re-check, so that if another import has
                        // started, ComprobarAutoActualizacionServicio can schedule a fresh timer
                        // past the null guard.
                        _timerAutoUpdate.Stop();
                        _timerAutoUpdate.Dispose();
                        _timerAutoUpdate = null;
                        ComprobarAutoActualizacionServicio();
                    }
                }
                catch { }
            };
            _timerAutoUpdate.Start();
        }

        private bool EsHostLocal()
        {
            string host = ServicioMachinenameTextBox.Text;
            // An empty host counts as local.
            if (string.IsNullOrWhiteSpace(host)) return true;
            // Only these three names count as local, case-insensitively. Any other text, including
            // an IP address, is treated as remote.
            return host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || host.Equals(".", StringComparison.OrdinalIgnoreCase)
                || host.Equals("localhost", StringComparison.OrdinalIgnoreCase);
        }

        // Descarga + despliega + instala + arranca el servicio (usada tanto por el botón
        // Instalar como por la oferta inicial).
        private void InstalarServicioConFeedback()
        {
            MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text);  // apunta el host en el helper
            string error = MainF.operacionesWindows.instalarServicio(GetServicioPackageUrl(), true);
            // The labels are refreshed before the error check so they reflect whatever the install
            // left behind, even on failure.
            updateEstadoServicio();

            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "BBDD_Sync - Servicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Marca la versión del exe desplegado para que ReiniciarServicioTrasActualizacion
            // no dispare un reinicio inmediato tras la instalación recién hecha.
            string exeInstalado = OperacionesWindows.GetRutaEjecutableServicio();
            if (File.Exists(exeInstalado))
            {
                Properties.Settings.Default.servicio_version_desplegada = FileVersionInfo.GetVersionInfo(exeInstalado).FileVersion ?? string.Empty;
                Properties.Settings.Default.Save();
            }

            bool instalado = MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text);
            bool arrancado = false;
            if (instalado)
            {
                var s = MainF.operacionesWindows.estadoServicio();
                // StartPending counts as started, because a freshly installed service may not yet
                // report Running.
                arrancado = (s == System.ServiceProcess.ServiceControllerStatus.Running
                          || s == System.ServiceProcess.ServiceControllerStatus.StartPending);
            }

            updateEstadoServicio();
            MainF.showMsg(arrancado
                ? "Servicio BBDD_Sync instalado e iniciado correctamente."
                : "Servicio BBDD_Sync instalado. No se confirmó el arranque automático; use 'Iniciar' para arrancarlo.",
                arrancado ? (int)MainForm.tiposMsg.Informacion : (int)MainForm.tiposMsg.Aviso, true);

            // El recién arrancado puede tardar unos segundos en verse RUNNING.
            // Reintenta actualizar hasta que esté arriba (o 12s) para que la pantalla
            // no se quede mostrando un estado antiguo.
            RefrescarEstadoServicioDiferido();
        }

        // Reintenta updateEstadoServicio + ActualizarTextoVersiones hasta que el servicio
        // esté RUNNING o se agoten los reintentos. Cancela cualquier sondeo en curso antes
        // de empezar uno nuevo.
        private void RefrescarEstadoServicioDiferido()
        {
            try
            {
                // Cancela el sondeo anterior (cada nueva llamada arranca desde intento 0).
                if (_timerRefrescoEstado != null)
                {
                    try { _timerRefrescoEstado.Stop(); _timerRefrescoEstado.Dispose(); } catch { }
                    _timerRefrescoEstado = null;
                }

                // Counter shared with the Tick handler. It starts from zero on every call.
                int[] intentos = new int[] { 0 };
                _timerRefrescoEstado = new System.Windows.Forms.Timer { Interval = 1500 };
                _timerRefrescoEstado.Tick += (s, e) =>
                {
                    if (this.IsDisposed) { try { _timerRefrescoEstado.Stop(); } catch { } return; }
                    intentos[0]++;
                    try { updateEstadoServicio(); } catch { }
                    try { MainF.ActualizarTextoVersiones(); } catch { }

                    // It defaults to Stopped when the service is missing or the query throws, so
                    // polling continues until the attempt limit.
                    var status = System.ServiceProcess.ServiceControllerStatus.Stopped;
                    try
                    {
                        if (MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text))
                            status = MainF.operacionesWindows.estadoServicio();
                    }
                    catch { }

                    // At most 8 ticks × 1500 ms = 12 s of polling. It stops early once the service
                    // is Running.
                    if (status == System.ServiceProcess.ServiceControllerStatus.Running || intentos[0] >= 8)
                    {
                        try { _timerRefrescoEstado.Stop(); _timerRefrescoEstado.Dispose(); } catch { }
                        _timerRefrescoEstado = null;
                    }
                };
                _timerRefrescoEstado.Start();
            }
            catch { }
        }

        private void updateEstadoServicio()
        {
            if (MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text))
            {
                ServicioInstaladoLabel.Text = "Instalado";
                ServicioInstaladoLabel.ForeColor = System.Drawing.Color.DarkGreen;
                ServicioInstalarButton.Text = "Reinstalar";

                // estadoServicio takes no host. It relies on the existeServicio call just above
                // having set the host in the helper.
                System.ServiceProcess.ServiceControllerStatus state = MainF.operacionesWindows.estadoServicio();
                ServicioEstadoLabel.Text = state.ToString();
                ServicioIniciarButton.Enabled = true;
                switch (state)
                {
                    case System.ServiceProcess.ServiceControllerStatus.Running:
                        ServicioEstadoLabel.ForeColor = System.Drawing.Color.DarkGreen;
                        this.ServicioIniciarButton.Text = "Detener";
                        break;
                    case System.ServiceProcess.ServiceControllerStatus.Stopped:
                        ServicioEstadoLabel.ForeColor = System.Drawing.Color.DarkRed;
                        this.ServicioIniciarButton.Text = "Iniciar";
                        break;
                    // Transitional states disable the button. ServicioIniciarButton_Click picks
                    // its action from the button text, and "-" would otherwise fall through to
                    // stop.
                    default:
                        this.ServicioIniciarButton.Text = "-";
                        ServicioIniciarButton.Enabled = false;
                        break;
                }
                // The field is null when AnadirBotonReiniciarServicio returned early or failed.
                if (ServicioReiniciarButton != null) ServicioReiniciarButton.Enabled = true;
            }
            else
            {
                ServicioInstaladoLabel.Text = "No instalado";
                ServicioInstaladoLabel.ForeColor = System.Drawing.Color.DarkRed;
                ServicioInstalarButton.Text = "Instalar";
                if (ServicioReiniciarButton != null) ServicioReiniciarButton.Enabled = false;
                ServicioEstadoLabel.Text = "-";
                ServicioEstadoLabel.ForeColor = System.Drawing.Color.Black;
                ServicioIniciarButton.Enabled = false;
            }
        }

        private void ServicioInstalarButton_Click(object sender, EventArgs e)
        {
            InstalarServicioConFeedback();
        }

        // Añade el botón "Reiniciar" bajo "Iniciar" (mismo tamaño/ancla) en tiempo de
        // ejecución.
        private void AnadirBotonReiniciarServicio()
        {
            try
            {
                // Without a parent for Iniciar, no restart button is created and the field stays
                // null.
                if (ServicioIniciarButton == null || ServicioIniciarButton.Parent == null) return;
                ServicioReiniciarButton = new System.Windows.Forms.Button();
                ServicioReiniciarButton.Text = "Reiniciar";
                ServicioReiniciarButton.Size = ServicioIniciarButton.Size;
                // Placed 6 px below Iniciar, with the same size and anchor, so it moves with
                // Iniciar on resize.
                ServicioReiniciarButton.Location = new System.Drawing.Point(ServicioIniciarButton.Left, ServicioIniciarButton.Bottom + 6);
                ServicioReiniciarButton.Anchor = ServicioIniciarButton.Anchor;
                ServicioReiniciarButton.UseVisualStyleBackColor = true;
                ServicioReiniciarButton.Click += ServicioReiniciarButton_Click;
                ServicioIniciarButton.Parent.Controls.Add(ServicioReiniciarButton);
                // Drawn above any sibling it overlaps.
                ServicioReiniciarButton.BringToFront();
            }
            catch { }
        }

        private void ServicioReiniciarButton_Click(object sender, EventArgs e)
        {
            if (!MainF.operacionesWindows.existeServicio(ServicioMachinenameTextBox.Text))
            {
                MainF.showMsg("El servicio no está instalado.", (int)MainForm.tiposMsg.Neutro, true);
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            string error;
            try
            {
                error = MainF.operacionesWindows.reiniciarServicio();
            }
            finally
            {
                // The cursor is restored even if reiniciarServicio throws.
                Cursor.Current = Cursors.Default;
            }
            updateEstadoServicio();
            // El proceso recién arrancado puede tardar en estar RUNNING:
            // reintentamos durante unos segundos para que la pantalla lo refleje sin tener que pulsar Actualizar.
            RefrescarEstadoServicioDiferido();
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "BBDD_Sync - Servicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MainF.showMsg("Servicio reiniciándose…", (int)MainForm.tiposMsg.Neutro, true);
            }
        }

        private void ServicioIniciarButton_Click(object sender, EventArgs e)
        {
            string error;
            // Any text other than "Iniciar" ("Detener") stops the service. The button is disabled
            // for every other state.
            if (ServicioIniciarButton.Text == "Iniciar")
            {
                error = MainF.operacionesWindows.iniciarServicio();
            }
            else
            {
                error = MainF.operacionesWindows.detenerServicio();
            }

            updateEstadoServicio();

            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "BBDD_Sync - Servicio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void updateProgramasActivos()
        {
            ProgramasActivosDataGridView.DataSource = MainF.conexionServidor.getAllProgramasActivosView();
        }

        private void updateConexionesCuenta()
        {
            ConexionesCuentaDataGridView.DataSource = MainF.conexionServidor.getAllConexionesCuentaView();
        }

        // Carga las 10 últimas importaciones de la base de datos.
        private void updateUltimasImportaciones()
        {
            UltimasImportacionesDataGridView.DataSource = MainF.conexionServidor.getAllImportacionesView(10, null, false, null, 0L);
        }

        private void ProgramasActivosRefreshButton_Click(object sender, EventArgs e)
        {
            updateProgramasActivos();
        }

        private void ServicioRefreshButton_Click(object sender, EventArgs e)
        {
            updateEstadoServicio();
            // El botón de actualizar también pide refrescar las versiones mostradas en el
            // formulario principal.
            try { MainF.ActualizarTextoVersiones(); } catch { }
        }

        private void ConexionesRefreshButton_Click(object sender, EventArgs e)
        {
            updateConexionesCuenta();
        }

        private void UltimasImportacionesRefreshButton_Click(object sender, EventArgs e)
        {
            updateUltimasImportaciones();
        }
    }
}
