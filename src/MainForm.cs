/*
 * Builds the main window: a fixed-width navigation column of buttons with a version label, and a
 * content panel with a message line underneath. It then constructs a LoginUserControl. Once
 * ConectarServidor succeeds, the central connection is stored in a public field that the screens
 * read. Most navigation buttons run a factory that builds a new user control or dialog with this
 * form passed in. The message line and the Toast can be called from any thread, because they
 * re-queue themselves onto the UI thread. EjecutarProgramas runs the programs one after another on
 * a worker thread and reports each result through showMsg.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ImportadorBD.Logica;
using ImportadorBD.Presentacion.UserControls;

namespace ImportadorBD.Presentacion
{
    /// <summary>
    /// Ventana principal: navegación a la izquierda (MainSplitContainer.Panel1), contenido en
    /// MainPanel_ y la línea de mensajes debajo.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Callers cast these values to int for showMsg and ColorDeTipo; Neutro and any unknown
        /// value get the default light blue.
        /// </summary>
        public enum tiposMsg { Neutro = 1, Informacion = 2, Aviso = 3, Error = 4 }

        public delegate void MostrarMensaje(string mensaje, int tipo, bool ocultar = true);

        public SplitContainer MainSplitContainer;
        public Panel MainPanel_;
        public MostrarMensaje showMsg;
        public Toast toast;
        public ConexionServidor conexionServidor;
        public Importaciones importaciones;
        public OperacionesWindows operacionesWindows = new OperacionesWindows();

        private FlowLayoutPanel NavegacionPanel;
        private Label MensajeLabel;
        private Label VersionesLabel;
        private Timer ocultarMensajeTimer;

        public MainForm()
        {
            InitializeComponent();
            showMsg = MostrarMensajeLinea;
            toast = new Toast(this);
            // Runs before login, so the versions are shown even without a central connection.
            ActualizarTextoVersiones();
            new LoginUserControl(this);
        }

        private void InitializeComponent()
        {
            this.Text = "ImportadorBD";
            this.Name = "MainForm";
            this.ClientSize = new Size(1200, 760);
            this.StartPosition = FormStartPosition.CenterScreen;

            MainSplitContainer = new SplitContainer();
            MainSplitContainer.Name = "MainSplitContainer";
            MainSplitContainer.Dock = DockStyle.Fill;
            MainSplitContainer.FixedPanel = FixedPanel.Panel1;

            NavegacionPanel = new FlowLayoutPanel();
            NavegacionPanel.Name = "NavegacionPanel";
            NavegacionPanel.Dock = DockStyle.Fill;
            NavegacionPanel.FlowDirection = FlowDirection.TopDown;
            NavegacionPanel.WrapContents = false;
            NavegacionPanel.Padding = new Padding(6);

            VersionesLabel = new Label();
            VersionesLabel.Name = "VersionesLabel";
            VersionesLabel.Dock = DockStyle.Bottom;
            VersionesLabel.Height = 40;
            VersionesLabel.ForeColor = Color.DimGray;

            MainSplitContainer.Panel1.Controls.Add(NavegacionPanel);
            MainSplitContainer.Panel1.Controls.Add(VersionesLabel);

            MainPanel_ = new Panel();
            MainPanel_.Name = "MainPanel_";
            MainPanel_.Dock = DockStyle.Fill;

            MensajeLabel = new Label();
            MensajeLabel.Name = "MensajeLabel";
            MensajeLabel.Dock = DockStyle.Bottom;
            MensajeLabel.Height = 24;
            MensajeLabel.TextAlign = ContentAlignment.MiddleLeft;
            MensajeLabel.Padding = new Padding(6, 0, 0, 0);

            MainSplitContainer.Panel2.Controls.Add(MainPanel_);
            MainSplitContainer.Panel2.Controls.Add(MensajeLabel);
            this.Controls.Add(MainSplitContainer);
            MainSplitContainer.SplitterDistance = 190;

            ocultarMensajeTimer = new Timer();
            ocultarMensajeTimer.Interval = 6000;
            ocultarMensajeTimer.Tick += (s, e) => { ocultarMensajeTimer.Stop(); MensajeLabel.Text = ""; MensajeLabel.BackColor = SystemColors.Control; };

            AnadirBotonNavegacion("Inicio", () => new MainUserControl(this));

            AnadirBotonNavegacion("Servidores", () => new ServidoresUserControl(this));

            AnadirBotonNavegacion("Conexiones", () => new ConexionesUserControl(this));

            AnadirBotonNavegacion("Programación", () => new ProgramacionUserControl(this));

            AnadirBotonNavegacion("Ejecuciones", () => new EjecucionesUserControl(this));

            AnadirBotonNavegacion("Logs de errores", () => new LogsErroresUserControl(this));

            AnadirBotonNavegacion("Carga Sage", () => new CargaSageUserControl(this));

            AnadirBotonNavegacion("Optimizar anchos", () => new OptimizarAnchosForm(this).ShowDialog(this));

            AnadirBotonNavegacion("Desconectar", Desconectar);
        }

        private void AnadirBotonNavegacion(string texto, Action abrir)
        {
            Button b = new Button();
            // The name is the text with spaces and "ó" removed, e.g. "Logs de errores" gives
            // "NavLogsdeerroresButton" and "Programación" gives "NavProgramacionButton".
            b.Name = "Nav" + texto.Replace(" ", "").Replace("ó", "o") + "Button";
            b.Text = texto;
            b.Width = 170;
            b.Height = 32;
            // The factory runs on every click, so each click builds a new control or dialog.
            b.Click += (s, e) => abrir();
            NavegacionPanel.Controls.Add(b);
        }

        private void MostrarMensajeLinea(string mensaje, int tipo, bool ocultar = true)
        {
            if (this.IsDisposed) return;
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once, so a worker thread never waits
                // for the UI.
                this.BeginInvoke(new Action(() => MostrarMensajeLinea(mensaje, tipo, ocultar)));
                return;
            }
            MensajeLabel.Text = mensaje;
            MensajeLabel.BackColor = ColorDeTipo(tipo);
            // Stopping first restarts the 6 s countdown for each new message; with ocultar false
            // the text stays until a later message replaces it.
            ocultarMensajeTimer.Stop();
            if (ocultar) ocultarMensajeTimer.Start();
        }

        internal static Color ColorDeTipo(int tipo)
        {
            switch (tipo)
            {
                case (int)tiposMsg.Informacion: return Color.FromArgb(198, 239, 206);
                case (int)tiposMsg.Aviso: return Color.FromArgb(255, 235, 156);
                case (int)tiposMsg.Error: return Color.FromArgb(255, 199, 206);
                default: return Color.FromArgb(221, 235, 247);
            }
        }

        /// <summary>
        /// Conecta con la BBDD central. Si falla muestra el error y devuelve false; si va bien
        /// muestra la navegación y la pantalla de inicio.
        /// </summary>
        public bool ConectarServidor(string usuario, string password, string servidor, int puerto, string bbdd)
        {
            // The field is only replaced after Conectar succeeds, so a failed attempt keeps the
            // previous conexionServidor and leaves the error visible.
            ConexionServidor nueva = new ConexionServidor(usuario, password, servidor, puerto, bbdd);
            try
            {
                nueva.Conectar();
            }
            catch (Exception ex)
            {
                showMsg("Error al conectar con el servidor: " + ex.Message, (int)tiposMsg.Error, false);
                return false;
            }
            conexionServidor = nueva;
            // From here on, the logger also inserts every entry into the central log_errores
            // table.
            ImportadorLogger.Conexion = nueva;
            MainSplitContainer.Panel1Collapsed = false;
            MostrarInicio();
            showMsg("Conectado a " + servidor + ":" + puerto + " (" + bbdd + ")", (int)tiposMsg.Informacion);
            return true;
        }

        private void MostrarInicio()
        {
            new MainUserControl(this);
        }

        private void Desconectar()
        {
            PreguntaForm pregunta = new PreguntaForm(this, "¿Desconectar del servidor?");
            if (pregunta.ShowDialog(this) != DialogResult.Yes) return;
            conexionServidor = null;
            ImportadorLogger.Conexion = null;
            // The flag is set before the new login control is constructed, so it already holds
            // while that control is built.
            LoginUserControl.SuprimirAutoConectar = true;
            new LoginUserControl(this);
        }

        /// <summary>
        /// Muestra la versión del programa y la del servicio instalado en este equipo.
        /// </summary>
        public void ActualizarTextoVersiones()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(ActualizarTextoVersiones));
                return;
            }
            string servicio = "no instalado";
            string exe = OperacionesWindows.GetRutaEjecutableServicio();
            // A fresh OperacionesWindows with host "" queries the local machine and leaves the
            // host remembered by operacionesWindows unchanged; a version is shown only if the
            // executable exists and sc query succeeds.
            if (File.Exists(exe) && new OperacionesWindows().existeServicio("")) servicio = "v" + FileVersionInfo.GetVersionInfo(exe).FileVersion;
            VersionesLabel.Text = "Programa v" + Program.GetVersionApp() + "\r\nServicio: " + servicio;
        }

        /// <summary>
        /// Ejecuta en segundo plano, uno tras otro y como ejecución manual, los programas
        /// {id_programa, id_conexion} de la lista; forzar = borrado previo en todos sus volcados.
        /// </summary>
        public void EjecutarProgramas(List<int[]> programas, bool forzar)
        {
            // The connection is captured now, so a later Desconectar does not change the one the
            // worker thread uses.
            ConexionServidor cs = conexionServidor;
            showMsg("Ejecutando " + programas.Count + " programa(s)...", (int)tiposMsg.Neutro, false);
            System.Threading.Thread hilo = new System.Threading.Thread(() =>
            {
                foreach (int[] p in programas)
                {
                    string error;
                    // p[0] is the program id and p[1] the connection id; a null return means
                    // success, and a caught exception becomes the error text so the remaining
                    // programs still run.
                    try { error = new Importaciones(cs, p[1]).EjecutarPrograma(p[0], forzar, true); }
                    catch (Exception ex) { error = ex.Message; }
                    if (error == null) showMsg("Programa " + p[0] + " ejecutado correctamente", (int)tiposMsg.Informacion, true);
                    else showMsg("Programa " + p[0] + " con errores: " + error, (int)tiposMsg.Error, false);
                }
            });
            // A background thread does not keep the process alive after the window closes.
            hilo.IsBackground = true;
            hilo.Start();
        }
    }

    /// <summary>
    /// Aviso breve en la esquina superior derecha de la ventana, que se oculta solo.
    /// </summary>
    public class Toast
    {
        private readonly Form owner;
        private readonly Label etiqueta;
        private readonly Timer temporizador;

        public Toast(Form owner)
        {
            this.owner = owner;
            etiqueta = new Label();
            etiqueta.Name = "ToastLabel";
            etiqueta.AutoSize = false;
            etiqueta.Size = new Size(360, 60);
            etiqueta.Padding = new Padding(8);
            etiqueta.BorderStyle = BorderStyle.FixedSingle;
            etiqueta.Visible = false;
            owner.Controls.Add(etiqueta);
            temporizador = new Timer();
            temporizador.Tick += (s, e) => { temporizador.Stop(); etiqueta.Visible = false; };
        }

        public void Mostrar(string texto, int tipo, int ms)
        {
            if (owner.IsDisposed) return;
            if (owner.InvokeRequired)
            {
                owner.BeginInvoke(new Action(() => Mostrar(texto, tipo, ms)));
                return;
            }
            etiqueta.Text = texto;
            etiqueta.BackColor = MainForm.ColorDeTipo(tipo);
            // The position is recomputed on every call from the current client width: 12 px from
            // the top and right edges.
            etiqueta.Location = new Point(owner.ClientSize.Width - etiqueta.Width - 12, 12);
            etiqueta.Visible = true;
            etiqueta.BringToFront();
            temporizador.Stop();
            // Timer.Interval must be at least 1, so a zero or negative ms becomes 1 ms instead of
            // throwing.
            temporizador.Interval = Math.Max(1, ms);
            temporizador.Start();
        }
    }
}
