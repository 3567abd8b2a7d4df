using ImportadorBD.Logica;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace ImportadorBD.Presentacion.UserControls
{

    public partial class ConfiguracionConexionUserControl : UserControl
    {
        /* Constructor, inicializaciones */

        private MainForm MainF = null;
        private int IdConexion;
        private Thread hiloDescubrimiento;

        public delegate void refreshTableMethod(int id_conexion);
        public refreshTableMethod refreshTable;

        private Hashtable esquemasMarcados;

        public delegate void addNodeMethod(TreeNodeCollection nodoPadre, TreeNode nodoHijo);
        public addNodeMethod addNode;

        public delegate void delNodesMethod(TreeView tv);
        public delNodesMethod delNodes;

        public delegate void lockAllButtonsMethod(bool habilitar);
        public lockAllButtonsMethod lockAllButtons;

        public List<Button> buttons;
        // Ayuda emergente (ToolTip) de los botones de descubrimiento.
        private ToolTip tooltips;

        // ---------- Panel de metadatos (descubrimiento parcial) ----------
        // Panel informativo junto al árbol: filtro por nombre, casilla «Ocultar vacías»,
        // grid de las tablas de un nivel y detalle de metadatos de la tabla elegida,
        // calculados EN SEGUNDO PLANO con prioridad al seleccionado.
        // El ODBC del origen para este cálculo vive en un hilo worker aparte.
        private Panel MetaPanel;
        private TextBox FiltroTextBox;
        private CheckBox OcultarVaciasCheck;
        private Label MetaTitulo;
        private TextBox MetaTexto;
        private Label FkLabel;
        private ListBox FkListBox;
        private DataGridView GridNivel;

        // id de tabla → info mínima del origen (para poder calcular y abrir de nuevo)
        private Dictionary<int, string[]> _tablaInfo = new Dictionary<int, string[]>(); // esquema, esquema_sql, nombre
        private List<EsqModelo> _modelo = new List<EsqModelo>();                        // lista completa del árbol
        private readonly HashSet<int> _nivelIds = new HashSet<int>();                   // IDs del nivel mostrado
        private readonly object _metaLock = new object();
        private Dictionary<int, MetaDisplay> _meta = new Dictionary<int, MetaDisplay>();      // texto listo para mostrar

        private TreeNode _nivelNodo = null;                   // nodo del que se muestra el grid de nivel
        private int _metaMostrada = -1;                       // tabla cuyo detalle se muestra

        private Thread _metaWorker;
        private volatile bool _metaWorkerRun;
        private LinkedList<int> _metaCola = new LinkedList<int>();       // ids pendientes (prioridad por delante)
        private HashSet<int> _metaEnCola = new HashSet<int>();
        private ImportadorBD.Logica.Importaciones _impMeta;              // conexión ODBC del origen del worker

        private System.Windows.Forms.Timer _filtroTimer;                 // reconstruye el árbol al filtrar
        private volatile bool _suppressAfterCheck = false;               // evita el bucle AfterCheck→marcar descendientes→AfterCheck→…
        // Control del hilo de «Descubrir TODO»: cancelar (_descubrirTodoCancel) y estado
        // (_descubrirTodoDone). Volátiles: los leen/escriben el hilo UI y el hilo de trabajo.
        private volatile bool _descubrirTodoCancel = false;
        private volatile bool _descubrirTodoDone = false;
        // ---------- Fin: Panel de metadatos ----------

        public ConfiguracionConexionUserControl(MainForm MainF, int id_conexion)
        {
            Init(MainF, id_conexion);
        }

        private void Init(MainForm MainF, int id_conexion)
        {
            InitializeComponent();

            this.MainF = MainF;
            // Every sibling in MainPanel_ is hidden while this screen is shown. AtrasButton_Click
            // makes them all visible again.
            foreach (Control ctrl in MainF.MainPanel_.Controls)
            {
                ctrl.Visible = false;
            }
            this.MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;
            IdConexion = id_conexion;

            SplitContainer.Panel2Collapsed = false;

            DataGridView.Dock = DockStyle.Fill;
            EsquemasTablasTreeView.Dock = DockStyle.Fill;
            EsquemasTablasTreeView.Visible = false;

            refreshTable = new refreshTableMethod(this.refreshTable_);
            // The grid is filled before the other delegates are created because it only needs
            // refreshTable_.
            refreshTable.Invoke(id_conexion);

            addNode = new addNodeMethod(this.addNode_);
            delNodes = new delNodesMethod(this.delNodes_);

            lockAllButtons = new lockAllButtonsMethod(this.lockAllButtons_);
            // CancelarDescubrimientoParcialButton is not in this list, so it stays enabled while a
            // discovery thread runs.
            buttons = new List<Button> { AtrasButton, EliminarButton, DescubrirTodoButton, DescubrirTablasButton, DescubrirEsquemasButton, DescubrirCamposButton };

            ConfigurarTooltips();

            ConstruirUIMetadatos();
            // Utilidades.Vaciar frees this screen when the menu opens another one. The metadata
            // worker stops then, as it does on Atrás.
            Disposed += delegate { DetenerMetadatos(); };
        }

        /// <summary>
        /// Ayuda emergente de los botones: "Descubrir todo" puebla el catálogo entero del
        /// origen sin preguntar; "Iniciar/Siguiente/Finalizar" es el camino guiado por pasos
        /// del descubrimiento parcial.
        /// </summary>
        private void ConfigurarTooltips()
        {
            this.tooltips = new ToolTip();
            this.tooltips.ShowAlways = true;
            this.tooltips.InitialDelay = 400;
            this.tooltips.ReshowDelay = 100;
            this.tooltips.AutoPopDelay = 30000;
            this.tooltips.SetToolTip(this.DescubrirTodoButton,
                "Descubrimiento TOTAL: trae del origen TODAS las bases de datos accesibles, con TODAS sus tablas\r\n"
                + "y campos, sin preguntar el alcance. Ahora es IDEMPOTENTE: hace upsert (añade/actualiza) y NO borra,\r\n"
                + "así que preserva volcados, programas e histórico. Úsalo para poblar o refrescar todo el catálogo.");
            this.tooltips.SetToolTip(this.DescubrirEsquemasButton,
                "Descubrimiento PARCIAL (selectivo, por pasos): 1) eliges ESQUEMAS, 2) sus TABLAS, 3) sus CAMPOS,\r\n"
                + "descubriendo solo lo que marcas. Es ADITIVO: nunca borra lo previo (no pregunta por borrar).\r\n"
                + "Ideal para incorporar partes nuevas del origen sin recorrer todo.");
            this.tooltips.SetToolTip(this.DescubrirTablasButton,
                "Descubrimiento parcial, paso 2: descubre las TABLAS de los esquemas marcados en el árbol.");
            this.tooltips.SetToolTip(this.DescubrirCamposButton,
                "Descubrimiento parcial, paso 3: descubre los CAMPOS de las tablas marcadas y los añade al catálogo.\r\n"
                + "Aviso: añade los campos; si esa tabla ya estaba descubierta puede duplicar campos (el descubrimiento no es idempotente).");
            this.tooltips.SetToolTip(this.CancelarDescubrimientoParcialButton,
                "Cancela el descubrimiento parcial y vuelve a la vista del catálogo. No aplica los pasos pendientes.");
            this.tooltips.SetToolTip(this.EliminarButton,
                "Elimina del catálogo TODOS los esquemas, tablas y campos descubiertos de esta conexión.\r\n"
                + "No borra datos del origen ni del espejo, pero los volcados que usen esos campos quedarán sin referencia.");
            this.tooltips.SetToolTip(this.AtrasButton,
                "Vuelve a la pantalla anterior. No realiza cambios.");
        }

        /// <summary>
        /// Recarga el grid con todos los campos descubiertos de la conexión (en el hilo de UI;
        /// desde otro hilo se reenvía con Invoke).
        /// </summary>
        private void refreshTable_(int id_conexion)
        {
            // A discovery thread may still run after the screen was left and freed. Then there is
            // nothing to update. Its calls go through MainF, which stays, so the check runs again
            // on the UI thread, where the screen is freed.
            if (IsDisposed) return;
            // Invoke is synchronous, so a worker thread calling this waits until the grid has been
            // rebound.
            if (DataGridView.InvokeRequired)
            {
                refreshTableMethod rm = new refreshTableMethod(this.refreshTable_);
                MainF.Invoke(rm, new object[] { id_conexion });
            }
            else
            {
                DataGridView.DataSource = MainF.conexionServidor.getAllCamposView(id_conexion);
            }
        }

        /// <summary>
        /// Carga del catálogo el árbol jerárquico Esquemas → Tablas (marcadas las que tienen
        /// volcados) y arranca el cálculo de metadatos en segundo plano.
        /// </summary>
        private void refreshEsquemasTablas()
        {
            List<EsqModelo> modelo = new List<EsqModelo>();
            Dictionary<int, string[]> info = new Dictionary<int, string[]>();
            foreach (DataRow esq in MainF.conexionServidor.getEsquemasConTablas(IdConexion).Rows)
            {
                EsqModelo e = new EsqModelo();
                e.Id = esq["id_esquema"].ToString();
                e.Nombre = esq["nombre"].ToString();
                // int.Parse throws on a non-numeric schema id, which aborts the whole load.
                int id_esquema = int.Parse(e.Id);
                foreach (DataRow tab in MainF.conexionServidor.getTablasConVolcado(id_esquema).Rows)
                {
                    TablaModelo t = new TablaModelo();
                    t.Id = tab["id_tabla"].ToString();
                    t.Nombre = tab["nombre"].ToString();
                    // Both columns are optional. A missing column or a null value gives "" or
                    // false, and any non-zero es_vista marks a view.
                    t.EsquemaSql = tab.Table.Columns.Contains("esquema_sql") && tab["esquema_sql"] != DBNull.Value ? tab["esquema_sql"].ToString() : "";
                    t.EsVista = tab.Table.Columns.Contains("es_vista") && tab["es_vista"] != DBNull.Value && Convert.ToInt32(tab["es_vista"]) != 0;
                    long nv = tab["n_volcados"] == DBNull.Value ? 0 : Convert.ToInt64(tab["n_volcados"]);
                    // Tables with at least one dump (volcado) start checked. A null count counts
                    // as zero.
                    t.Checked = nv > 0;   // marcadas automáticamente las que tienen trabajo (volcados)
                    e.Tablas.Add(t);
                    int idt;
                    if (int.TryParse(t.Id, out idt))
                    {
                        // Only tables with a numeric id get origin info, so only those can be
                        // computed by the worker.
                        info[idt] = new string[] { e.Nombre, t.EsquemaSql, t.Nombre };
                    }
                }
                modelo.Add(e);
            }
            // Assigned before the tree is built because ConstruirNodos and the filter read
            // _modelo.
            _modelo = modelo;          // lista maestra
            // Swapped as a whole under the lock because the worker and EncolarTodas read it from
            // other threads.
            lock (_metaLock) { _tablaInfo = info; }

            List<TreeNode> raiz = ConstruirNodos("", false);
            PoblarArbol(raiz);
            IniciarMetadatos();
        }

        /// <summary>Nodo de una tabla (las vistas se distinguen por prefijo y color).</summary>
        private TreeNode CrearNodoTabla(TablaModelo tm)
        {
            TreeNode tn = new TreeNode();
            tn.Name = tm.Id;
            tn.Text = tm.EsVista ? "[Vista] " + tm.Nombre : tm.Nombre;
            tn.ImageIndex = 1;
            tn.SelectedImageIndex = 1;
            tn.Checked = tm.Checked;
            tn.Tag = tm;
            if (tm.EsVista)
            {
                tn.ForeColor = Color.FromArgb(0, 110, 120);
            }
            return tn;
        }

        /// <summary>
        /// Construye los nodos del árbol desde el modelo aplicando el filtro por nombre (sin
        /// distinguir mayúsculas) y «Ocultar vacías»: Esquemas → (esquema SQL, si lo hay) → Tablas.
        /// </summary>
        private List<TreeNode> ConstruirNodos(string filtro, bool ocultarVacias)
        {
            string f = (filtro ?? "").Trim().ToLowerInvariant();
            List<TreeNode> raiz = new List<TreeNode>();
            foreach (EsqModelo e in _modelo)
            {
                TreeNode en = new TreeNode();
                en.Name = e.Id;
                en.Text = e.Nombre;
                en.ImageIndex = 0;
                en.SelectedImageIndex = 0;
                en.Checked = false;

                // 1) Tablas que pasan el filtro/filtro de vacías, agrupadas por su ESQUEMA SQL
                bool hayEsquema = false;
                foreach (TablaModelo tm in e.Tablas)
                {
                    if (!string.IsNullOrEmpty(tm.EsquemaSql)) { hayEsquema = true; break; }
                }
                // Folders are case-insensitive, so "dbo" and "DBO" share one folder labelled with
                // the first spelling found.
                Dictionary<string, TreeNode> porEsquema = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
                foreach (TablaModelo tm in e.Tablas)
                {
                    // Case-insensitive substring match on the table name only. The "[Vista] "
                    // prefix of views is not part of the match.
                    if (f != "" && tm.Nombre.ToLowerInvariant().IndexOf(f) < 0) { continue; }
                    if (ocultarVacias)
                    {
                        int idt;
                        MetaDisplay md = null;
                        if (int.TryParse(tm.Id, out idt))
                        {
                            lock (_metaLock) { _meta.TryGetValue(idt, out md); }
                        }
                        // Only tables whose count is known and equal to zero are hidden. Tables
                        // not yet computed, or whose computation failed (Computado false), stay
                        // visible, so ticking the box hides nothing until the worker reports
                        // results.
                        if (md != null && md.Computado && md.Filas == 0) { continue; }   // solo vacías CONFIRMADAS
                    }
                    TreeNode tn = CrearNodoTabla(tm);
                    if (hayEsquema)
                    {
                        string esquemaSql = string.IsNullOrEmpty(tm.EsquemaSql) ? "(sin esquema)" : tm.EsquemaSql;
                        TreeNode carpeta;
                        if (!porEsquema.TryGetValue(esquemaSql, out carpeta))
                        {
                            carpeta = new TreeNode();
                            // The "SCHEMA:" prefix keeps folder names apart from numeric table ids
                            // in the expanded set and in RecogerChecks.
                            carpeta.Name = "SCHEMA:" + esquemaSql;
                            carpeta.Text = esquemaSql;                 // nombre del esquema SQL
                            carpeta.ImageIndex = 2;
                            carpeta.SelectedImageIndex = 2;
                            carpeta.Checked = false;
                            porEsquema[esquemaSql] = carpeta;
                            en.Nodes.Add(carpeta);               // cuelga del nodo del esquema
                        }
                        carpeta.Nodes.Add(tn);
                    }
                    else { en.Nodes.Add(tn); }              // sin esquema SQL: cuelga directo del esquema
                }

                // A schema with no matching tables is only shown when there is no filter and
                // «Ocultar vacías» is off.
                if (en.Nodes.Count > 0 || (f == "" && !ocultarVacias)) { raiz.Add(en); }
            }

            return raiz;
        }

        /// <summary>
        /// Repuebla el árbol (borra y vuelve a crear los nodos filtrados) conservando las
        /// ramas que estaban expandidas.
        /// </summary>
        private void PoblarArbol(List<TreeNode> raiz)
        {
            if (IsDisposed) return;   // pantalla ya dejada (ver refreshTable_)
            if (EsquemasTablasTreeView.InvokeRequired)
            {
                MainF.Invoke(new Action<List<TreeNode>>(PoblarArbol), raiz);
                return;
            }
            // Expansion is remembered by node Name, so it survives a rebuild only for nodes whose
            // Name is the same in the new tree.
            HashSet<string> expandidos = new HashSet<string>();
            RecogerExpandidos(EsquemasTablasTreeView.Nodes, expandidos);
            // Set while the nodes are replaced. Without it, AfterCheck would cascade a schema
            // node's unchecked state over its tables and wipe the per-table checks restored from
            // the model.
            _suppressAfterCheck = true;
            EsquemasTablasTreeView.BeginUpdate();
            try
            {
                EsquemasTablasTreeView.Nodes.Clear();
                EsquemasTablasTreeView.Nodes.AddRange(raiz.ToArray());
                if (expandidos.Count > 0) { Reexpandir(EsquemasTablasTreeView.Nodes, expandidos); }
            }
            finally
            {
                EsquemasTablasTreeView.EndUpdate();
                _suppressAfterCheck = false;
            }
        }

        /// <summary>Anota los ids de los nodos expandidos. Recurre por debajo.</summary>
        private void RecogerExpandidos(TreeNodeCollection nodos, HashSet<string> acc)
        {
            foreach (TreeNode n in nodos)
            {
                if (n.IsExpanded && !string.IsNullOrEmpty(n.Name)) { acc.Add(n.Name); }
                if (n.Nodes.Count > 0) { RecogerExpandidos(n.Nodes, acc); }
            }
        }

        /// <summary>Vuelve a expandir los nodos cuyo id estaba en el conjunto previo.</summary>
        private void Reexpandir(TreeNodeCollection nodos, HashSet<string> expandidos)
        {
            foreach (TreeNode n in nodos)
            {
                if (!string.IsNullOrEmpty(n.Name) && expandidos.Contains(n.Name)) { n.Expand(); }
                if (n.Nodes.Count > 0) { Reexpandir(n.Nodes, expandidos); }
            }
        }

        /// <summary>
        /// Carga en el árbol los esquemas descubiertos de la conexión.
        /// </summary>
        private void refreshEsquemas()
        {
            delNodes.Invoke(EsquemasTablasTreeView);
            foreach (DataRow esq in MainF.conexionServidor.getTableBy("esquemas", "id_conexion", IdConexion).Rows)
            {
                TreeNode n = new TreeNode();
                n.Name = esq["id_esquema"].ToString();
                n.Text = esq["nombre"].ToString();
                n.ImageIndex = 0;

                addNode.Invoke(EsquemasTablasTreeView.Nodes, n);
            }
        }

        //
        // Callback que añade un nodo a un árbol de nodos (seguro entre hilos).
        //
        private void addNode_(TreeNodeCollection nodoPadre, TreeNode nodoHijo)
        {
            if (IsDisposed) return;   // pantalla ya dejada (ver refreshTable_)
            if (EsquemasTablasTreeView.InvokeRequired)
            {
                addNodeMethod a = new addNodeMethod(this.addNode_);
                MainF.Invoke(a, new object[] { nodoPadre, nodoHijo });
            }
            else
            {
                nodoPadre.Add(nodoHijo);
            }
        }

        //
        // Callback que borra los nodos de un árbol (seguro entre hilos).
        //
        private void delNodes_(System.Windows.Forms.TreeView tv)
        {
            if (IsDisposed) return;   // pantalla ya dejada (ver refreshTable_)
            if (tv.InvokeRequired)
            {
                delNodesMethod d = new delNodesMethod(this.delNodes_);
                MainF.Invoke(d, new object[] { tv });
            }
            else
            {
                tv.Nodes.Clear();
            }
        }

        //
        // Evento EliminarButton: elimina esquemas/tablas/campos descubiertos.
        //
        private void EliminarButton_Click(object sender, EventArgs e)
        {
            if (MainF.conexionServidor.hasEsquemas(this.IdConexion))
            {
                if (EliminarEsquemas())
                {
                    refreshTable.Invoke(this.IdConexion);
                }
            }
            else
            {
                MainF.showMsg.Invoke("No existen esquemas descubiertos para esta conexión", (int)MainForm.tiposMsg.Neutro, true);
            }
        }

        //
        // Borra de la BD todos los esquemas descubiertos para la conexión-servidor.
        //
        private bool EliminarEsquemas()
        {
            if (MainF.conexionServidor.deleteAllEsquemas(IdConexion))
            {
                MainF.showMsg.Invoke("Esquemas eliminados correctamente", (int)MainForm.tiposMsg.Informacion, true);
                return true;
            }
            else
            {
                MainF.showMsg.Invoke("Error al eliminar los esquemas", (int)MainForm.tiposMsg.Error, true);
                return false;
            }
        }

        // Conecta el ODBC solo si no está ya conectado. Devuelve si hay ODBC válido.
        private bool ConectarODBC()
        {
            // Reuses an open connection. The return value is the connection state after the
            // attempt, so a failed connect returns false after the error message.
            if (!MainF.importaciones.isConnectedODBC)
            {
                MainF.showMsg.Invoke("Conectando al controlador ODBC...", (int)MainForm.tiposMsg.Neutro, true);

                if (!MainF.importaciones.ConectarODBC())
                {
                    MainF.showMsg.Invoke("Error al conectar ODBC", (int)MainForm.tiposMsg.Error, true);
                }
            }
            return MainF.importaciones.isConnectedODBC;
        }

        // --- Descubrir TODO: ventana dedicada (idempotente), independiente del asistente parcial.
        // Lanza el descubrimiento en un hilo de trabajo mostrando su progreso y un Cancelar
        // efectivo. Al acabar (o cancelar) restaura los botones y refresca el grid.
        private void DescubrirTodo()
        {
            // Ya hay uno en marcha -> no lanzar otro
            if (this.hiloDescubrimiento != null && this.hiloDescubrimiento.IsAlive)
            {
                return;
            }
            this._descubrirTodoCancel = false;
            this._descubrirTodoDone = false;

            Form prog = new Form();
            prog.Text = "Descubrir TODO — conexión " + this.IdConexion.ToString();
            prog.Width = 740; prog.Height = 470;
            prog.StartPosition = FormStartPosition.CenterParent;
            prog.MinimizeBox = false; prog.MaximizeBox = false;

            ProgressBar bar = new ProgressBar();
            bar.Dock = DockStyle.Top; bar.Height = 22;
            bar.Style = ProgressBarStyle.Marquee; bar.MarqueeAnimationSpeed = 30;

            // Registro en vivo del progreso del descubrimiento
            TextBox logtb = new TextBox();
            logtb.Dock = DockStyle.Fill; logtb.Multiline = true; logtb.ReadOnly = true;
            logtb.ScrollBars = ScrollBars.Both; logtb.WordWrap = false; logtb.Font = new System.Drawing.Font("Consolas", 9F);

            Panel pnl = new Panel();
            pnl.Dock = DockStyle.Bottom; pnl.Height = 40;
            Button cancelar = new Button();
            cancelar.Text = "Cancelar"; cancelar.Width = 110; cancelar.Height = 26;
            cancelar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancelar.Location = new System.Drawing.Point(pnl.Width - cancelar.Width - 14, 7);
            cancelar.Click += delegate
            {
                // The same button means Cancel while running and Close once finished.
                if (this._descubrirTodoDone)
                {
                    try { prog.Close(); } catch { }
                }
                else
                {
                    // This only raises the flag that the Func passed to Descubrir returns. The
                    // thread stops when Descubrir next checks it.
                    this._descubrirTodoCancel = true;
                    cancelar.Enabled = false;
                    cancelar.Text = "Cancelando…";
                }
            };
            pnl.Controls.Add(cancelar);

            prog.Controls.Add(logtb);
            prog.Controls.Add(pnl);
            prog.Controls.Add(bar);

            prog.FormClosing += delegate
            {
                // Cerrar antes de acabar = cancelar; tras acabar se puede cerrar sin pedir nada.
                if (!this._descubrirTodoDone) this._descubrirTodoCancel = true;
            };

            // Callback de progreso (hilo de trabajo) → añade una línea al registro.
            Action<String> logCb = delegate (String linea)
            {
                // The form can be disposed between this check and BeginInvoke, or before the
                // posted call runs. The inner check and the empty catch cover both cases.
                if (prog.IsDisposed) return;
                try
                {
                    prog.BeginInvoke(new Action(delegate
                    {
                        if (!prog.IsDisposed) logtb.AppendText(linea + "\r\n");
                    }));
                }
                catch { }
            };

            this.hiloDescubrimiento = new Thread(new ThreadStart(delegate
            {
                bool ok = false;
                String err = null;
                try
                {
                    if (ConectarODBC())
                    {
                        // The finally re-enables the buttons even when the connection failed or
                        // Descubrir threw.
                        lockAllButtons.Invoke(false);
                        ok = MainF.importaciones.Descubrir(logCb, new Func<bool>(delegate { return this._descubrirTodoCancel; }));
                    }
                    else
                    {
                        err = "No se pudo conectar al ODBC del origen.";
                    }
                }
                catch (Exception ex)
                {
                    // Prefer the inner exception's message, which usually comes from the ODBC
                    // layer rather than from a wrapper.
                    err = (ex.InnerException != null ? ex.InnerException : ex).Message;
                    logCb("ERROR: " + err);
                }
                finally
                {
                    lockAllButtons.Invoke(true);
                }

                // Set after the buttons are re-enabled, so from here on the Cancel button and
                // FormClosing treat the run as finished.
                this._descubrirTodoDone = true;
                // Barra a 100% (al cancelar o al completar) y botón a «Cerrar».
                try
                {
                    if (!prog.IsDisposed)
                        prog.BeginInvoke(new Action(delegate
                        {
                            if (prog.IsDisposed) return;
                            bar.Style = ProgressBarStyle.Blocks;
                            bar.Maximum = 1; bar.Value = 1;
                            cancelar.Text = "Cerrar";
                            cancelar.Enabled = true;
                        }));
                }
                catch { }

                // A cancelled run returns false with no error, so no message is shown.
                if (ok)
                {
                    MainF.showMsg.Invoke("Descubrimiento realizado correctamente", (int)MainForm.tiposMsg.Informacion, true);
                    refreshTable.Invoke(this.IdConexion);
                }
                else if (err != null)
                {
                    MainF.showMsg.Invoke("Error al descubrir: " + err, (int)MainForm.tiposMsg.Error, true);
                }
            }));
            // Background thread: it does not keep the process alive when the main form closes.
            this.hiloDescubrimiento.IsBackground = true;
            this.hiloDescubrimiento.Start();
            // Non-modal and owned by MainF, so this method returns while discovery is still
            // running.
            prog.Show(MainF);
        }

        //
        // Evento DescubrirEsquemasButton
        // Lanza el descubrimiento en un nuevo hilo.
        //
        private void DescubrirEsquemas()
        {
            if (this.hiloDescubrimiento == null || !this.hiloDescubrimiento.IsAlive)
            {
                this.hiloDescubrimiento = new Thread(new ThreadStart(DescubrirEsquemasTarea));
                this.hiloDescubrimiento.Start();
            }
        }

        private void DescubrirEsquemasTarea()
        {
            if (!ConectarODBC()) return;
            lockAllButtons.Invoke(false);

            MainF.showMsg.Invoke("Iniciando descubrimiento...", (int)MainForm.tiposMsg.Neutro, false);

            if (MainF.importaciones.DescubrirEsquemas())
            {
                MainF.showMsg.Invoke("Descubrimiento realizado correctamente", (int)MainForm.tiposMsg.Informacion, true);
                refreshEsquemas();
            }
            else
            {
                MainF.showMsg.Invoke("Error al realizar el descubrimiento", (int)MainForm.tiposMsg.Error, true);
            }

            lockAllButtons.Invoke(true);
        }

        //
        // Evento DescubrirTablasButton
        // Lanza el descubrimiento de tablas de esquemas en un nuevo hilo.
        //
        private void DescubrirTablas()
        {
            if (this.hiloDescubrimiento == null || !this.hiloDescubrimiento.IsAlive)
            {
                this.hiloDescubrimiento = new Thread(new ThreadStart(DescubrirTablasTarea));
                this.hiloDescubrimiento.Start();
            }
        }

        private void DescubrirTablasTarea()
        {
            if (!ConectarODBC()) return;
            lockAllButtons.Invoke(false);

            // Lista de checked esquemas
            esquemasMarcados = new Hashtable();
            foreach (TreeNode n in EsquemasTablasTreeView.Nodes)
            {
                if (n.Checked)
                {
                    // Maps schema name to schema id for DescubrirTablas. Only top-level schema
                    // nodes are read.
                    esquemasMarcados.Add(n.Text, n.Name);
                }
            }

            // Descubrimiento
            if (esquemasMarcados.Count > 0)
            {
                MainF.importaciones.DescubrirTablas(esquemasMarcados);
                refreshEsquemasTablas();
            }

            lockAllButtons.Invoke(true);
        }

        //
        // Evento DescubrirCamposButton
        // Lanza el descubrimiento de campos de tablas en un nuevo hilo.
        //
        private void DescubrirCampos()
        {
            if (this.hiloDescubrimiento == null || !this.hiloDescubrimiento.IsAlive)
            {
                this.hiloDescubrimiento = new Thread(new ThreadStart(DescubrirCamposTarea));
                this.hiloDescubrimiento.Start();
            }
        }

        private void DescubrirCamposTarea()
        {
            if (!ConectarODBC()) return;
            lockAllButtons.Invoke(false);

            // Lista de checked tablas
            List<ImportadorBD.Logica.Importaciones.Tabla> lt = new List<ImportadorBD.Logica.Importaciones.Tabla>();
            foreach (TreeNode nDb in EsquemasTablasTreeView.Nodes)
            {
                RecogerTablasMarcadas(nDb, nDb, lt);
            }

            // Descubrimiento
            if (lt.Count > 0)
            {
                MainF.importaciones.DescubrirCampos(lt);
                refreshTable.Invoke(this.IdConexion);
            }

            lockAllButtons.Invoke(true);
        }

        /// <summary>
        /// Recorre el árbol del descubrimiento parcial (esquema → esquemas sql → tablas) RECOLECTANDO las marcadas para el paso 3.
        /// nodo = nodo cuyos hijos se recorren (el del esquema o una carpeta de esquema SQL).
        /// nodoDb = nodo del esquema, cuyo Name es el id del esquema en la BD local.
        /// </summary>
        private void RecogerTablasMarcadas(TreeNode nodo, TreeNode nodoDb,
            List<ImportadorBD.Logica.Importaciones.Tabla> acc)
        {
            foreach (TreeNode n in nodo.Nodes)
            {
                int idt;
                if (n.Tag is TablaModelo && int.TryParse(n.Name, out idt))
                {
                    if (n.Checked)
                    {
                        TablaModelo tm = (TablaModelo)n.Tag;
                        ImportadorBD.Logica.Importaciones.Tabla t = new ImportadorBD.Logica.Importaciones.Tabla();
                        // The schema and table ids come from the node names set when the tree was
                        // built.
                        t.id_esquema = ulong.Parse(nodoDb.Name);
                        t.nombre_esquema = nodoDb.Text;
                        t.id_tabla = (ulong)idt;
                        t.nombre_tabla = tm.Nombre;
                        t.esquema_sql = tm.EsquemaSql ?? "";
                        t.es_vista = tm.EsVista;
                        acc.Add(t);                       // ← recolectada para el paso 3
                    }
                }
                else if (n.Nodes.Count > 0)
                {
                    RecogerTablasMarcadas(n, nodoDb, acc);
                }
            }
        }

        //
        // Evento = volver atrás: para el cálculo de metadatos, restaura el panel principal
        // y libera el control.
        //
        private void AtrasButton_Click(object sender, EventArgs e)
        {
            // The worker is stopped before Dispose so it does not post repaints to disposed
            // controls.
            DetenerMetadatos();
            foreach (Control ctrl in MainF.MainPanel_.Controls)
            {
                ctrl.Visible = true;
            }
            Dispose();
        }

        //
        // Método que habilita o bloquea los botones de la lista buttons
        //
        private void lockAllButtons_(bool habilitar)
        {
            if (IsDisposed) return;   // pantalla ya dejada (ver refreshTable_)
            bool requiereInvoke = false;
            foreach (Button bt in this.buttons)
            {
                // All buttons belong to the UI thread. When called from a worker, the first button
                // already needs Invoke, so none is changed off-thread and the whole method runs
                // again on the UI thread.
                if (bt.InvokeRequired)
                {
                    requiereInvoke = true;
                    break;
                }
                bt.Enabled = habilitar;

            }
            if (requiereInvoke)
            {
                lockAllButtonsMethod l = new lockAllButtonsMethod(this.lockAllButtons_);
                MainF.Invoke(l, new object[] { habilitar });
            }
        }

        /* Eventos del diseñador */

        //
        // Evento = click en DescubrirEsquemasButton
        // Lanza el descubrimiento de esquemas y pasa al paso de tablas.
        //
        private void DescubrirEsquemasButton_Click(object sender, EventArgs e)
        {
            // The tree is cleared before the thread starts. refreshEsquemas then adds the
            // discovered schemas.
            delNodes.Invoke(EsquemasTablasTreeView);	                  // 1º de descubrimiento ⇒ limpia el árbol
            DescubrirEsquemas();
            // Showing "Siguiente" fires its VisibleChanged, which switches to the tree view while
            // discovery is still running.
            DescubrirTablasButton.Visible = true;
        }

        //
        // Evento = click en DescubrirTablasButton.
        // Lanzar descubrimiento de tablas de esquemas
        //
        private void DescubrirTablasButton_Click(object sender, EventArgs e)
        {
            DescubrirTablas();
            DescubrirCamposButton.Visible = true;
        }

        //
        // Evento = click en DescubrirCamposButton
        // Lanzar descubrimiento de campos (fin del descubrimiento parcial)
        //
        private void DescubrirCamposButton_Click(object sender, EventArgs e)
        {
            DescubrirCampos();
            // Showing "Iniciar" again fires its VisibleChanged, which returns to the field grid
            // and hides the wizard buttons.
            DescubrirEsquemasButton.Visible = true;
        }

        #region Descubrimiento Completo

        //
        // Evento = click en DescubrirTodoButton
        // Lanza el descubrimiento completo.
        //
        private void DescubrirTodoButton_Click(object sender, EventArgs e)
        {
            delNodes.Invoke(EsquemasTablasTreeView);                      // 1º de descubrimiento ⇒ límpia el árbol
            DescubrirTodo();
        }

        #endregion

        #region TreeView

        //
        // Evento de marcado de checkbox
        //
        private void EsquemasTablasTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // MarcarDescendientes sets Checked on child nodes, which raises AfterCheck again. The
            // flag stops those nested events, because the recursion below already walks every
            // level.
            if (_suppressAfterCheck) return;
            _suppressAfterCheck = true;
            try { MarcarDescendientes(e.Node, e.Node.Checked); }
            finally { _suppressAfterCheck = false; }
        }

        /// <summary>
        /// Propaga el estado de marcado a todo el subárbol bajo el nodo: marcar un esquema
        /// marca sus esquemas SQL y sus tablas, y desmarcarlo las desmarca en cascada.
        /// </summary>
        private void MarcarDescendientes(TreeNode nodo, bool marcado)
        {
            foreach (TreeNode n in nodo.Nodes)
            {
                n.Checked = marcado;
                if (n.Nodes.Count > 0) MarcarDescendientes(n, marcado);
            }
        }

        //
        // Evento = click en un nodo
        //
        private void EsquemasTablasTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Clearing the selection here and in BeforeSelect prevents the highlight.
            // NodeMouseClick still fires, so the metadata panel works without a selected node.
            EsquemasTablasTreeView.SelectedNode = null; // Evitar el color de seleccionado
        }

        //
        // Evento: click en un nodo previo a la selección del mismo
        //
        private void EsquemasTablasTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            EsquemasTablasTreeView.SelectedNode = null; // Evitar el color de seleccionado
        }

        #endregion

        //
        // Evento = click en CancelarDescubrimientoParcialButton
        // Abortar descubrimiento parcial
        //
        private void CancelarDescubrimientoParcialButton_Click(object sender, EventArgs e)
        {
            DetenerMetadatos();
            delNodes.Invoke(EsquemasTablasTreeView);
            refreshTable.Invoke(this.IdConexion);
            EsquemasTablasTreeView.Visible = false;
            DataGridView.Visible = true;
            DescubrirEsquemasButton.Visible = true;
        }

        //
        // Visibilidades
        //
        private void DescubrirEsquemasButton_VisibleChanged(object sender, EventArgs e)
        {
            // The three step buttons sit at the same location, so each VisibleChanged handler
            // hides the other two. They only act when the button becomes visible, so hiding a
            // button triggers nothing.
            if (DescubrirEsquemasButton.Visible == true)
            {
                DataGridView.Visible = true;
                EsquemasTablasTreeView.Visible = false;
                CancelarDescubrimientoParcialButton.Visible = false;
                DescubrirTablasButton.Visible = false;
                DescubrirCamposButton.Visible = false;
            }
        }
        private void DescubrirTablasButton_VisibleChanged(object sender, EventArgs e)
        {
            if (DescubrirTablasButton.Visible == true)
            {
                DataGridView.Visible = false;
                EsquemasTablasTreeView.Visible = true;
                CancelarDescubrimientoParcialButton.Visible = true;
                DescubrirEsquemasButton.Visible = false;
                DescubrirCamposButton.Visible = false;
            }
        }
        private void DescubrirCamposButton_VisibleChanged(object sender, EventArgs e)
        {
            if (DescubrirCamposButton.Visible == true)
            {
                DataGridView.Visible = false;
                EsquemasTablasTreeView.Visible = true;
                CancelarDescubrimientoParcialButton.Visible = true;
                DescubrirEsquemasButton.Visible = false;
                DescubrirTablasButton.Visible = false;
            }
        }

        #region Panel de metadatos (descubrimiento parcial)

        //
        // Construye el panel de metadatos junto al árbol y cablea el cálculo en segundo plano.
        //
        private void ConstruirUIMetadatos()
        {
            // El árbol se estrecha para ceder el resto del ancho al panel de metadatos.
            EsquemasTablasTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            EsquemasTablasTreeView.Width = 340;

            MetaPanel = new Panel();
            int fx = EsquemasTablasTreeView.Right + 8;
            MetaPanel.Location = new Point(fx, EsquemasTablasTreeView.Top);
            // The panel gets the width to the right of the tree, but never less than 220 px. For
            // example, a Panel1 600 px wide with the tree ending at x = 343 gives 600 − 351 − 3 =
            // 246 px.
            MetaPanel.Size = new Size(Math.Max(220, SplitContainer.Panel1.ClientSize.Width - fx - 3), EsquemasTablasTreeView.Height);
            MetaPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            MetaPanel.Visible = false;

            // Filtro por nombre: se aplica cuando se deja de teclear
            FiltroTextBox = new TextBox();
            FiltroTextBox.Location = new Point(0, 2);
            FiltroTextBox.Size = new Size(175, 21);
            FiltroTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _filtroTimer = new System.Windows.Forms.Timer();
            _filtroTimer.Interval = 350;
            // Debounce: each keystroke restarts the 350 ms timer, so the tree is rebuilt once
            // typing pauses.
            _filtroTimer.Tick += delegate { _filtroTimer.Stop(); AplicarFiltroArbol(); };
            FiltroTextBox.TextChanged += delegate { _filtroTimer.Stop(); _filtroTimer.Start(); };

            OcultarVaciasCheck = new CheckBox();
            OcultarVaciasCheck.Text = "Ocultar vacías";
            OcultarVaciasCheck.AutoSize = true;
            OcultarVaciasCheck.Location = new Point(181, 4);
            OcultarVaciasCheck.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            OcultarVaciasCheck.CheckedChanged += delegate
            {
                // Queue every table first so the worker can count rows. The filter alone can hide
                // only tables already confirmed empty.
                if (OcultarVaciasCheck.Checked) EncolarTodas();   // para ocultar hay que contar las filas de todas
                AplicarFiltroArbol();
            };

            // Cabecera: tabla o nivel mostrado
            MetaTitulo = new Label();
            MetaTitulo.Location = new Point(0, 28);
            MetaTitulo.Size = new Size(MetaPanel.Width, 18);
            MetaTitulo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            MetaTitulo.Font = new Font(this.Font, FontStyle.Bold);
            MetaTitulo.Text = "Selecciona una tabla para ver sus metadatos";

            // Detalle de una tabla: resumen + relaciones FK
            MetaTexto = new TextBox();
            MetaTexto.Location = new Point(0, 48);
            MetaTexto.Size = new Size(MetaPanel.Width, 190);
            MetaTexto.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            MetaTexto.Multiline = true;
            MetaTexto.ReadOnly = true;
            MetaTexto.ScrollBars = ScrollBars.Vertical;
            MetaTexto.BackColor = SystemColors.Window;

            FkLabel = new Label();
            FkLabel.Location = new Point(0, 242);
            FkLabel.Size = new Size(MetaPanel.Width, 16);
            FkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            FkLabel.Text = "Relaciones FK (doble clic para ir a la tabla):";

            FkListBox = new ListBox();
            FkListBox.Location = new Point(0, 260);
            // Fills the height left below y = 260, leaving a 2 px margin at the bottom of the
            // panel.
            FkListBox.Size = new Size(MetaPanel.Width, MetaPanel.Height - 262);
            FkListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            FkListBox.DoubleClick += new EventHandler(FkListBox_DoubleClick);

            // Grid de las tablas y vistas de un nivel: ordenación por cabeceras y doble clic
            // para abrir su detalle
            GridNivel = new DataGridView();
            GridNivel.Location = new Point(0, 48);
            // It occupies the same area as the detail controls from y = 48. ModoDetalleTabla shows
            // either the grid or the detail, never both.
            GridNivel.Size = new Size(MetaPanel.Width, MetaPanel.Height - 50);
            GridNivel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            GridNivel.ReadOnly = true;
            GridNivel.AllowUserToAddRows = false;
            GridNivel.AllowUserToDeleteRows = false;
            GridNivel.RowHeadersVisible = false;
            GridNivel.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            GridNivel.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            GridNivel.Visible = false;
            GridNivel.CellDoubleClick += GridNivel_CellDoubleClick;

            MetaPanel.Controls.Add(FiltroTextBox);
            MetaPanel.Controls.Add(OcultarVaciasCheck);
            MetaPanel.Controls.Add(MetaTitulo);
            MetaPanel.Controls.Add(MetaTexto);
            MetaPanel.Controls.Add(FkLabel);
            MetaPanel.Controls.Add(FkListBox);
            MetaPanel.Controls.Add(GridNivel);

            SplitContainer.Panel1.Controls.Add(MetaPanel);
            // Brought to the front so it draws above the grid and tree that share Panel1.
            MetaPanel.BringToFront();

            tooltips.SetToolTip(FiltroTextBox,
                "Filtra las tablas del árbol por nombre. 'Ocultar vacías' oculta las que tienen 0 filas (según metadatos).");

            EsquemasTablasTreeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(EsquemasTablasTreeView_NodeMouseClick);
            // The panel follows the tree's visibility, so it appears only in the partial-discovery
            // view.
            EsquemasTablasTreeView.VisibleChanged += delegate { MetaPanel.Visible = EsquemasTablasTreeView.Visible; };
        }

        /// <summary>
        /// Arranca el cálculo en segundo plano y siembra la precarga: lo que el caché ya
        /// tiene (PrecargarCacheMetadatos) se muestra sin cálculo; el resto espera en
        /// cola y lo calcula el worker en segundo plano.
        /// </summary>
        private void IniciarMetadatos()
        {
            PrecargarCacheMetadatos();
            if (IsDisposed) return;   // un paso del descubrimiento acabó con la pantalla ya dejada
            // A new worker is started when no previous one is alive or the previous one was told
            // to stop (it may still be inside a query, and leaves its loop once replaced). The run
            // flag is reset before starting so the new loop runs.
            if (_metaWorker == null || !_metaWorker.IsAlive || !_metaWorkerRun)
            {
                _metaWorkerRun = true;
                _metaWorker = new Thread(new ThreadStart(WorkerMetadatos));
                _metaWorker.IsBackground = true;   // no impide cerrar la aplicación
                _metaWorker.Start();
            }
        }

        /// <summary>
        /// Rellena, desde el caché de la BD local, los metadatos ya calculados de las
        /// tablas de la conexión.
        /// </summary>
        private void PrecargarCacheMetadatos()
        {
            try
            {
                // Cleared before reloading so results from an earlier tree load cannot count as
                // computed for the current one.
                lock (_metaLock) { _meta.Clear(); }
                foreach (DataRow r in MainF.conexionServidor.getMetadatosCacheByConexion(IdConexion).Rows)
                {
                    int id = Convert.ToInt32(r["id_tabla"]);
                    MetaDisplay md = ConstruirDisplayDesdeCache(r);
                    if (md != null)
                    {
                        lock (_metaLock) { _meta[id] = md; }
                    }
                }
            }
            catch { /* sin caché todavía: el worker calcula */ }
        }

        /// <summary>Panel basado en el RESUMEN GUARDADO en el caché (sin contar filas ahora).</summary>
        private MetaDisplay ConstruirDisplayDesdeCache(DataRow r)
        {
            string Valor(string columna)
            {
                return r[columna] == DBNull.Value ? "" : r[columna].ToString();
            }

            // Returning null keeps the table out of _meta, so the worker will compute it instead
            // of showing an empty summary.
            if (r["n_filas"] == DBNull.Value) { return null; }   // sin recuento: nada que mostrar
            MetaDisplay md = new MetaDisplay();
            md.Computado = true;
            md.Filas = Convert.ToInt64(r["n_filas"]);
            // An empty or non-numeric n_campos leaves the count at 0.
            int nc; int.TryParse(Valor("n_campos"), out nc);
            md.NCampos = nc;
            StringBuilder sb = new StringBuilder();
            // "#,##0" uses the current culture's group separator, for example 1234567 gives
            // "1.234.567" in Spanish settings.
            sb.AppendLine("Filas: " + md.Filas.ToString("#,##0"));
            sb.AppendLine("Campos: " + Valor("n_campos") + "  (" + Valor("campos_tipo") + ")");
            sb.AppendLine("PK: " + Valor("pks"));
            if (Valor("uniques") != "") sb.AppendLine("Índices únicos: " + Valor("uniques"));
            if (Valor("campos_identity") != "") sb.AppendLine("Autoincremental (identity): " + Valor("campos_identity"));
            if (Valor("campos_fecha") != "") sb.AppendLine("Campos fecha: " + Valor("campos_fecha"));
            if (Valor("campos_now") != "") sb.AppendLine("Default NOW()/timestamp: " + Valor("campos_now"));
            // The cached trigger flag is accepted as "1" or as "true" in any case. Anything else
            // shows "No".
            sb.AppendLine("Trigger(s): " + ((Valor("tiene_trigger") == "1" || Valor("tiene_trigger").ToLower() == "true") ? "Sí" : "No"));

            md.Resumen = sb.ToString();
            ParsearFks(Valor("fks_salientes"), true, md.Fks);
            ParsearFks(Valor("fks_entrantes"), false, md.Fks);
            return md;
        }

        /// <summary>Parsea las relaciones FK guardadas ("col->tabla.col;..."): texto y tabla destino.</summary>
        private static void ParsearFks(string texto, bool saliente, List<string[]> destino)
        {
            if (string.IsNullOrEmpty(texto)) { return; }
            foreach (string p in texto.Split(new char[] { ';' }))
            {
                string pt = p.Trim();
                if (pt == "") { continue; }
                int ai = pt.IndexOf("->");
                if (ai < 0) { continue; }
                string colExt = pt.Substring(0, ai);
                string destExt = pt.Substring(ai + 2);
                int di = destExt.LastIndexOf('.');
                // Drops the trailing ".column" to get the target table. For example,
                // "dbo.clientes.id" gives "dbo.clientes". With no dot, or a dot at position 0, the
                // whole text is used.
                string tablaRef = di > 0 ? destExt.Substring(0, di) : destExt;
                // Outgoing and incoming entries share the stored "col->tabla.col" form, so only
                // the order of the parts changes in the label.
                string txt = saliente ? "→ maestra: " + colExt + " → " + destExt : "← hija: " + destExt + " → " + colExt;
                destino.Add(new string[] { txt, tablaRef });   // [0]=texto, [1]=tabla a la que navega
            }
        }

        /// <summary>
        /// Hilo de cálculo: conecta su propio ODBC y calcula la cola de metadatos de una en
        /// una (primero lo encolado con prioridad).
        /// </summary>
        private void WorkerMetadatos()
        {
            try
            {
                // The worker has its own Importaciones and ODBC connection, separate from
                // MainF.importaciones used by the discovery threads. If it cannot connect, the
                // thread ends and the queue is left unprocessed.
                _impMeta = new ImportadorBD.Logica.Importaciones(MainF.conexionServidor, IdConexion);
                if (!_impMeta.ConectarODBC())
                {
                    return;
                }
            }
            catch { return; }

            // The run flag is only checked between tables, so a CachearMetadatos call in progress
            // finishes before the thread leaves the loop. When the queue is empty the thread polls
            // every 150 ms.
            while (_metaWorkerRun && _metaWorker == Thread.CurrentThread)
            {
                int id = -1;
                lock (_metaLock)
                {
                    if (_metaCola.Count > 0)
                    {
                        id = _metaCola.First.Value;
                        _metaCola.RemoveFirst();
                        _metaEnCola.Remove(id);
                    }
                }
                if (id < 0) { Thread.Sleep(150); continue; }   // idle

                bool yaCalc;
                // The queue can hold ids that are already computed, for example after the cache
                // preload ran. Skip them instead of querying the origin again.
                lock (_metaLock) { yaCalc = _meta.ContainsKey(id) && _meta[id].Computado; }
                if (yaCalc) { continue; }

                string[] info;
                lock (_metaLock) { _tablaInfo.TryGetValue(id, out info); }
                if (info == null) { continue; }

                try
                {
                    string nombreEsq = info[0];
                    // These are fallbacks for a two-element info array ({schema, name}): the SQL
                    // schema defaults to "dbo" and the name is taken from [1].
                    // refreshEsquemasTablas always builds three elements.
                    string esqSql = info.Length >= 3 ? info[1] : "dbo";
                    string nombreTabla = info.Length >= 3 ? info[2] : info[1];

                    ImportadorBD.Logica.MetadatosTabla m = _impMeta.CachearMetadatos(id, nombreEsq, esqSql, nombreTabla);

                    MetaDisplay d = ConstruirDisplayDesdeObjeto(m);
                    lock (_metaLock) { _meta[id] = d; }

                    // Si es la tabla mostrada o pertenece al nivel visible, se repinta.
                    if (_metaMostrada == id) RefrescarPanelMetaAsync(id);
                    RefrescarNivelAsync(id);
                    // Al aparecer el recuento, la casilla «ocultar vacías» ya puede descartar esta tabla del árbol.
                    if (OcultarVaciasCheck != null && OcultarVaciasCheck.Checked && d.Filas == 0)
                        AplicarFiltroArbolAsync();
                }
                catch { /* error puntual: se sigue con la cola */ }
            }
        }

        /// <summary>Texto de cabecera + filas FK para el panel, a partir del resultado calculado.</summary>
        private MetaDisplay ConstruirDisplayDesdeObjeto(ImportadorBD.Logica.MetadatosTabla m)
        {
            MetaDisplay md = new MetaDisplay();
            md.Computado = m.Calculado;
            md.Filas = m.NFilas;
            md.NCampos = m.NCampos;
            StringBuilder sb = new StringBuilder();
            // A failed computation is stored with Computado false. EncolarPrioridad and
            // EncolarTodas therefore queue it again on the next click, level view or «Ocultar
            // vacías».
            if (!m.Calculado)
            {
                md.Resumen = "No se pudieron calcular metadatos" +
                    (string.IsNullOrEmpty(m.Error) ? "." : ": " + m.Error);
                return md;
            }
            sb.AppendLine("Filas: " + m.NFilas.ToString("#,##0"));
            sb.AppendLine("Campos: " + m.NCampos.ToString() + "  (" + m.CamposPorTipoTexto() + ")");
            sb.AppendLine("PK: " + string.Join(", ", m.Pks));
            if (m.Uniques.Count > 0) sb.AppendLine("Índices únicos: " + string.Join(", ", m.Uniques));
            if (m.CamposIdentity.Count > 0) sb.AppendLine("Autoincremental (identity): " + string.Join(", ", m.CamposIdentity));
            if (m.CamposFecha.Count > 0) sb.AppendLine("Campos fecha: " + string.Join(", ", m.CamposFecha));
            if (m.CamposNow.Count > 0) sb.AppendLine("Default NOW()/timestamp: " + string.Join(", ", m.CamposNow));
            sb.AppendLine("Trigger(s): " + (m.TieneTrigger ? "Sí" : "No"));

            md.Resumen = sb.ToString();
            // Cada item guarda el texto visible y la tabla a la que navega
            foreach (ImportadorBD.Logica.FkRef f in m.FksSalientes)
                md.Fks.Add(new string[] { "→ maestra: " + f.Columna + " → " + f.TablaRef + "." + f.ColumnaRef, f.TablaRef });
            foreach (ImportadorBD.Logica.FkRef f in m.FksEntrantes)
                md.Fks.Add(new string[] { "← hija: " + f.TablaRef + "." + f.ColumnaRef + " → " + f.Columna, f.TablaRef });
            return md;
        }

        private void EncolarPrioridad(int id)
        {
            lock (_metaLock)
            {
                if (_meta.ContainsKey(id) && _meta[id].Computado) { return; }
                // The same id is never queued twice. An id already waiting is removed and moved to
                // the head, so the most recently requested table is computed next.
                // LinkedList.Remove(T) is a linear scan of the queue.
                if (_metaEnCola.Contains(id)) { _metaCola.Remove(id); }
                _metaCola.AddFirst(id);
                _metaEnCola.Add(id);
            }
        }

        /// <summary>Encola TODAS las tablas aún no calculadas (caso «ocultar vacías», que debe contarlas).</summary>
        private void EncolarTodas()
        {
            lock (_metaLock)
            {
                foreach (int id in _tablaInfo.Keys)
                {
                    if (_meta.ContainsKey(id) && _meta[id].Computado) { continue; }
                    if (_metaEnCola.Contains(id)) continue;   // ya está en cola
                    _metaCola.AddLast(id);
                    _metaEnCola.Add(id);
                }
            }
        }

        /// <summary>
        /// Clic en un nodo: tabla → detalle de metadatos; esquema o carpeta → grid del nivel.
        /// </summary>
        private void EsquemasTablasTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node == null) { return; }
            int id;
            if ((e.Node.Tag is TablaModelo) && int.TryParse(e.Node.Name, out id))
            {
                MostrarMetadatos(id, e.Node.Text);
                return;
            }
            MostrarNivel(e.Node);
        }

        /// <summary>Muestra el detalle de una tabla (o lo encola con prioridad si falta calcularlo).</summary>
        private void MostrarMetadatos(int id, string nombreTabla)
        {
            // Set before the lookup so that a worker result arriving later matches _metaMostrada
            // and repaints this table.
            _metaMostrada = id;
            // Clearing the level node stops worker results from redrawing the level grid over the
            // table detail.
            _nivelNodo = null;
            ModoDetalleTabla(true);
            MetaTitulo.Text = nombreTabla;

            MetaDisplay md;
            bool calc;
            lock (_metaLock) { calc = _meta.TryGetValue(id, out md) && md.Computado; }
            FkListBox.Items.Clear();
            if (calc)
            {
                MetaTexto.Text = md.Resumen;
                foreach (string[] fk in md.Fks)   // [0]=texto [1]=tabla a la que navega
                    FkListBox.Items.Add(new FkItem(fk[0], fk[1]));   // item con etiqueta via ToString
            }
            else
            {
                MetaTexto.Text = "Calculando metadatos…";
                EncolarPrioridad(id);
            }
        }

        /// <summary>true = panel de detalle de tabla; false = panel del grid del nivel.</summary>
        private void ModoDetalleTabla(bool detalle)
        {
            if (MetaTexto != null) MetaTexto.Visible = detalle;
            if (FkLabel != null) FkLabel.Visible = detalle;
            if (FkListBox != null) FkListBox.Visible = detalle;
            if (GridNivel != null) GridNivel.Visible = !detalle;
        }

        #region Grid de nivel (tablas/vistas del nivel)

        /// <summary>
        /// Muestra en el grid las tablas y vistas que cuelgan del nodo clicado (esquema o
        /// carpeta de esquema SQL) con su esquema, tipo, filas y columnas; las que aún no
        /// tienen metadatos se encolan con prioridad.
        /// </summary>
        private void MostrarNivel(TreeNode nodo)
        {
            // -1 never matches a table id, so worker results stop repainting the detail while the
            // level grid is shown.
            _metaMostrada = -1;
            _nivelNodo = nodo;
            ModoDetalleTabla(false);       // grid del nivel con ordenación por cabeceras
            MetaTitulo.Text = "Nivel: " + nodo.Text + "  (clic en cabecera para ordenar; doble clic para abrir la tabla)";

            List<TablaModelo> tablas = new List<TablaModelo>();
            RecogerTablasModelo(nodo, tablas);

            DataTable dt = new DataTable();
            dt.Columns.Add("Esquema", typeof(string));
            dt.Columns.Add("Nombre", typeof(string));
            dt.Columns.Add("Tipo", typeof(string));
            dt.Columns.Add("Filas", typeof(long));
            dt.Columns.Add("Columnas", typeof(int));
            dt.Columns.Add("_id", typeof(int));

            // Rebuilt on every call, including the refreshes the worker posts. RefrescarNivelAsync
            // uses it to decide whether a finished id belongs to the visible level.
            // Under _metaLock, because the worker reads it in RefrescarNivelAsync.
            lock (_metaLock) { _nivelIds.Clear(); }
            foreach (TablaModelo td in tablas)
            {
                int id;
                if (!int.TryParse(td.Id, out id)) continue;
                lock (_metaLock) { _nivelIds.Add(id); }

                MetaDisplay md;
                bool calc;
                lock (_metaLock) { calc = _meta.TryGetValue(id, out md) && md.Computado; }
                // Each call pushes to the head, so the last rows of the level end up first in the
                // queue, ahead of anything queued by EncolarTodas.
                if (!calc) EncolarPrioridad(id);   // los metadatos de las visibles se calculan por delante

                DataRow fila = dt.NewRow();
                fila["Esquema"] = string.IsNullOrEmpty(td.EsquemaSql) ? "" : td.EsquemaSql;
                fila["Nombre"] = td.Nombre;
                fila["Tipo"] = td.EsVista ? "Vista" : "Tabla";
                if (calc)
                {
                    fila["Filas"] = md.Filas;
                    fila["Columnas"] = md.NCampos;
                }
                else
                {
                    fila["Filas"] = DBNull.Value;
                    fila["Columnas"] = DBNull.Value;
                }
                fila["_id"] = id;
                dt.Rows.Add(fila);
            }

            GridNivel.DataSource = dt;

            // The id column is only needed by the double-click handler, so it stays in the data
            // but is hidden.
            if (GridNivel.Columns.Contains("_id")) GridNivel.Columns["_id"].Visible = false;
        }

        /// <summary>Recoge las tablas y vistas que cuelgan del nodo, bajando por las carpetas de esquema SQL.</summary>
        private void RecogerTablasModelo(TreeNode nodo, List<TablaModelo> acc)
        {
            foreach (TreeNode h in nodo.Nodes)
            {
                if (h.Tag is TablaModelo)
                {
                    acc.Add((TablaModelo)h.Tag);
                }
                else if (h.Nodes.Count > 0)             // carpeta de esquema SQL debajo del nodo esquema
                {
                    RecogerTablasModelo(h, acc);
                }
            }
        }

        /// <summary>Doble clic en el grid del nivel: abre el detalle de la tabla o vista elegida.</summary>
        private void GridNivel_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            try
            {
                // Read by column name, so the user's sort order on the grid does not matter.
                object oId = GridNivel.Rows[e.RowIndex].Cells["_id"].Value;
                object oNom = GridNivel.Rows[e.RowIndex].Cells["Nombre"].Value;
                int id;
                if (oId != null && int.TryParse(oId.ToString(), out id))
                    MostrarMetadatos(id, oNom != null ? oNom.ToString() : "");
            }
            catch { }
        }

        /// <summary>Relectura del nivel cuando acaba el cálculo de una de sus filas.</summary>
        private void RefrescarNivelAsync(int id)
        {
            if (_nivelNodo == null) return;
            bool enNivel;
            lock (_metaLock) { enNivel = _nivelIds.Contains(id); }
            if (!enNivel) return;
            if (MetaPanel != null && MetaPanel.IsHandleCreated)
            {
                MetaPanel.BeginInvoke(new Action(delegate
                {
                    // Rebuilds the whole grid from _meta, so every row finished so far appears,
                    // not just the id that triggered the refresh.
                    if (_nivelNodo != null) MostrarNivel(_nivelNodo);
                }));
            }
        }

        #endregion

        #region Refresco del detalle

        /// <summary>Repinta el detalle de la tabla mostrada cuando el worker acaba su cálculo.</summary>
        private void RefrescarPanelMetaAsync(int id)
        {
            if (MetaPanel.IsHandleCreated)
            {
                MetaPanel.BeginInvoke(new Action(delegate
                {
                    // Checked again on the UI thread because the user may have opened another
                    // table after the worker posted this call. The title holds the name
                    // MostrarMetadatos set.
                    if (_metaMostrada == id) MostrarMetadatos(id, MetaTitulo.Text);
                }));
            }
        }

        /// <summary>FK con su etiqueta visible y la tabla a la que navega (doble click en la lista).</summary>
        private class FkItem
        {
            public string Texto;
            public string Tabla;
            public FkItem(string texto, string tabla) { Texto = texto; Tabla = tabla; }
            public override string ToString() { return Texto; }
        }

        /// <summary>Salta al detalle de la tabla que señala la relación FK (doble click en la relación).
        /// Si la tabla no está en el árbol, se avisa.</summary>
        private void FkListBox_DoubleClick(object sender, EventArgs e)
        {
            FkItem sel = FkListBox.SelectedItem as FkItem;
            if (sel == null) return;

            // Buscar el nodo: esquemas (Nodes) → tablas de cada uno (Nodes)
            foreach (TreeNode nodoDb in EsquemasTablasTreeView.Nodes)
            {
                List<TablaModelo> tablas = new List<TablaModelo>();
                RecogerTablasModelo(nodoDb, tablas);
                foreach (TablaModelo tm in tablas)
                {
                    // The match is case-insensitive, on the table or view name alone or with its
                    // SQL schema ("dbo.clientes"), and also covers tables under SQL-schema folders.
                    if (!string.Equals(tm.Nombre, sel.Tabla, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(tm.EsquemaSql + "." + tm.Nombre, sel.Tabla, StringComparison.OrdinalIgnoreCase)) continue;
                    TreeNode n = nodoDb.Nodes.Find(tm.Id, true)[0];
                    nodoDb.Expand();
                    EsquemasTablasTreeView.SelectedNode = n;
                    n.EnsureVisible();
                    int nid;
                    if (int.TryParse(n.Name, out nid)) MostrarMetadatos(nid, n.Text);
                    return;
                }
            }
            MainF.showMsg.Invoke("La tabla '" + sel.Tabla + "' no está en el árbol (quizá no descubierta en esta conexión).", (int)MainForm.tiposMsg.Neutro, true);
        }

        #endregion

        #region Filtro

        /// <summary>Programa, desde otro hilo, la reconstrucción del árbol filtrado.</summary>
        private void AplicarFiltroArbolAsync()
        {
            // BeginInvoke needs a window handle. Before the tree has one, the request is dropped.
            if (!EsquemasTablasTreeView.IsHandleCreated) return;
            try
            {
                EsquemasTablasTreeView.BeginInvoke(new Action(delegate
                {
                    if (_filtroTimer != null) { _filtroTimer.Stop(); _filtroTimer.Start(); }
                    else AplicarFiltroArbol();
                }));
            }
            catch { }
        }

        /// <summary>Aplica el filtro por nombre y «ocultar vacías» reconstruyendo el árbol.</summary>
        private void AplicarFiltroArbol()
        {
            RepoblarArbol();
        }

        /// <summary>
        /// Construye los nodos filtrados y pinta el árbol (filtro por nombre y «ocultar
        /// vacías» — solo confirmadas —), conservando los checks del usuario.
        /// </summary>
        private void RepoblarArbol()
        {
            // Nothing to rebuild before refreshEsquemasTablas has loaded the model. This leaves
            // the tree from refreshEsquemas untouched.
            if (_modelo == null || _modelo.Count == 0) { return; }
            SincronizarChecksAlModelo();   // el usuario pudo cambiar checks desde el filtro
            string f = FiltroTextBox != null ? FiltroTextBox.Text : "";
            bool vacias = OcultarVaciasCheck != null && OcultarVaciasCheck.Checked;
            PoblarArbol(ConstruirNodos(f, vacias));
        }

        /// <summary>Recoge los checks del árbol al modelo para no perderlos al refiltrar.</summary>
        private void SincronizarChecksAlModelo()
        {
            if (_modelo == null || _modelo.Count == 0) { return; }
            Dictionary<string, bool> checks = new Dictionary<string, bool>();
            foreach (TreeNode en in EsquemasTablasTreeView.Nodes)
                RecogerChecks(en.Nodes, checks);   // ids únicos: tablas (las carpetas llevan prefijo SCHEMA:)
            foreach (EsqModelo e in _modelo)
                foreach (TablaModelo m in e.Tablas)
                {
                    bool marcado;
                    // Tables hidden by the current filter have no node, so their model check is
                    // left as it was.
                    if (checks.TryGetValue(m.Id, out marcado)) m.Checked = marcado;   // las que no cuelgan del filtro actual se quedan como estaban
                }
        }

        /// <summary>Anota el check de cada nodo, bajando por las carpetas de esquema SQL.</summary>
        private void RecogerChecks(TreeNodeCollection nodos, Dictionary<string, bool> checks)
        {
            foreach (TreeNode n in nodos)
            {
                checks[n.Name] = n.Checked;
                if (n.Nodes.Count > 0) RecogerChecks(n.Nodes, checks);
            }
        }

        #endregion

        #region Parada

        /// <summary>
        /// Para el worker del panel de metadatos y desconecta su ODBC (al cancelar el
        /// descubrimiento parcial o al salir de la pantalla).
        /// </summary>
        private void DetenerMetadatos()
        {
            // The worker leaves its loop after the current table. Its ODBC connection is closed
            // from this thread, and errors on disconnect are ignored.
            _metaWorkerRun = false;    // el worker corta entre consulta y consulta
            try { if (_filtroTimer != null) _filtroTimer.Stop(); } catch { }
            try { if (_impMeta != null) _impMeta.DesconectarTodo(); }
            catch { /* problemas al desconectar el origen: se ignoran */ }
        }
        #endregion

        #endregion

        #region Modelo

        /// <summary>Metadatos listos para mostrar de una tabla.</summary>
        private class MetaDisplay
        {
            /// <summary>
            /// Computado is true only when the row count and summary are known. Filas and NCampos
            /// are meaningless otherwise.
            /// </summary>
            public bool Computado;
            public long Filas;
            public int NCampos;
            public string Resumen;
            public List<string[]> Fks = new List<string[]>();
        }

        /// <summary>Tabla del modelo del árbol.</summary>
        private class TablaModelo
        {
            public string Id;
            public string Nombre;
            public bool Checked;
            public string EsquemaSql = "";
            public bool EsVista = false;
        }

        /// <summary>Esquema del modelo del árbol con sus tablas.</summary>
        private class EsqModelo
        {
            public string Id;
            public string Nombre;
            public List<TablaModelo> Tablas = new List<TablaModelo>();
        }

        #endregion
    }
}
