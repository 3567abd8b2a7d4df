/*
 * Windows Forms panel that previews, loads and audits the monthly analytic postings into Sage. It
 * handles two variants: high-rotation PPE/consumables ("EAR") and tool loss/irreparable damage
 * ("PERDIDAS", tagged "STD" on the start button). Preview tabs run the server's query generators
 * on a background task, then fill a grid, per-project subtotals and a pink marking of rows that
 * produce no SQL. The load runs on backgroundWorker1 in four steps through CargaAnaliticaMotor,
 * and its progress percentages tick the step list and drive an ETA. History tabs verify, repair
 * UID links and reconcile period by period, and reconciliation rows open a comparison dialog that
 * can post an entry into Sage or align the log to Sage. MainF (its server connection and a lazily
 * created Importaciones) and the button list _botonesAccion are shared by all of these paths.
 */
using ImportadorBD.Logica;
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion.UserControls
{
    /// <summary>
    /// Built in code on top of a small designer layout: InitializeComponent creates the step list,
    /// progress bar, start button, worker and result label, and ConstruirUI detaches and re-parents
    /// them into a docked layout with tabs, subtotal columns and a log. Background results come
    /// back through BeginInvoke, so grids, labels and buttons are only written on the UI thread.
    /// </summary>
    public class CargaSageUserControl : UserControl
    {

        #region Propiedades
        //Importanto la ventana principal
        MainForm MainF = null;
        // Variante de la carga: true = EPIs y Consumibles Alta Rotación (EPI*/CON*);
        // false = pérdida y avería irreparable de herramientas (STD PERD / STD AV).
        bool usarEAR = true;

        // Controles de la ventana (diseñador)
        private System.Windows.Forms.ProgressBar progressBarCargaSage;
        /// <summary>
        /// Four-item checklist of load steps. It is disabled so the user cannot tick it, while
        /// backgroundWorker1_ProgressChanged_1 still ticks items 0 to 3 programmatically according
        /// to the reported percentage band.
        /// </summary>
        private System.Windows.Forms.CheckedListBox pasos;
        /// <summary>
        /// Start button whose Tag ("EAR" or "STD") is set together with its text by OnTabChanged;
        /// iniciar_carga_Click reads only the Tag to decide which variant LanzarCarga runs.
        /// </summary>
        private System.Windows.Forms.Button iniciar_carga;
        /// <summary>
        /// Runs the Sage load. Its IsBusy flag is checked by preview, verification, repair and
        /// reconciliation before they start, so none of them is launched while a load is in
        /// progress.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Shows the percentage or the phase-3 ETA during a load, and the missing/edited totals
        /// after a reconciliation.
        /// </summary>
        private System.Windows.Forms.Label resultLabel;
        /// <summary>
        /// Designer component container, released in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // Controles construidos por código
        private ComboBox comboAlcanceEAR, comboAlcancePerd;
        /// <summary>
        /// History grids shared by two result shapes: verification gives per-period counters,
        /// reconciliation gives one row per entry with an Estado column. The double-click handler
        /// and the formatter tell them apart by column names.
        /// </summary>
        private DataGridView gridHistEAR, gridHistPerd;
        /// <summary>
        /// Read-only running log, written both by AppendLog and directly by the worker's progress
        /// handler; the "Copiar log" button copies its full text.
        /// </summary>
        private TextBox logDetalle;
        /// <summary>
        /// Tab order is relied on elsewhere: index 0 is the EAR preview, 1 the loss/damage preview,
        /// 2 and 3 the two histories. OnTabChanged and the Refrescar button decide the variant from
        /// these indexes.
        /// </summary>
        private TabControl tabs;
        /// <summary>
        /// Placed by absolute position over the tab strip rather than docked; PosicionarRefrescar
        /// moves it on every resize.
        /// </summary>
        private Button btnRefrescar;
        /// <summary>
        /// Tooltip provider for the history buttons, Refrescar, Cancelar and Copiar log; it lives
        /// as long as this control.
        /// </summary>
        private ToolTip ttHist;
        /// <summary>
        /// Separate ToolTip created in ConfigurarTooltips, used only for the start button.
        /// </summary>
        private ToolTip tooltips;

        // Avance de la fase 3 (inserción) para calcular la ETA.
        private volatile int _progIdx;
        /// <summary>
        /// Volatile because the worker thread writes both counters inside the Cargar callback while
        /// the UI thread reads them in the progress handler; a zero in either one means no ETA is
        /// shown.
        /// </summary>
        private volatile int _progTotal;
        /// <summary>
        /// Started just before phase 3 and stopped in that phase's finally block; its elapsed time
        /// divided by _progIdx gives the average seconds per entry used for the ETA.
        /// </summary>
        private System.Diagnostics.Stopwatch _progSw;
        #endregion

        #region Constructor & Methods
        /// <summary>
        /// All setup is delegated to Init, which also inserts this control into the host's main
        /// panel, so constructing the control is enough to display it.
        /// </summary>
        public CargaSageUserControl(MainForm MainF)
        {
            Init(MainF);
        }

        /// <summary>
        /// Order matters here: the designer controls must exist before ConstruirUI re-parents them,
        /// and the start button must exist before ConfigurarTooltips attaches its tooltip to it.
        /// </summary>
        private void Init(MainForm MainF)
        {
            InitializeComponent();
            this.MainF = MainF;
            // The host's main panel goes through Utilidades.Vaciar before this control is added to
            // it and docked to fill it.
            Utilidades.Vaciar(this.MainF.MainPanel_);
            this.MainF.MainPanel_.Controls.Add(this);
            this.Dock = DockStyle.Fill;
            resultLabel.Text = "";
            // ReportProgress throws InvalidOperationException when this flag is false, so it has
            // to be on before RunWorkerAsync; every progress message of the load depends on it.
            backgroundWorker1.WorkerReportsProgress = true;
            // ConstruirUI ends by calling OnTabChanged, which starts a background preview of the
            // EAR tab as soon as the control is built.
            ConstruirUI();
            ConfigurarTooltips();
        }

        // Botones (Iniciar de una pestaña / Refrescar de la previsualización) que se
        // bloquean mientras se genera una vista previa o se reconcilia, para evitar
        // dobles clics y lanzar varios cálculos a la vez.
        private readonly System.Collections.Generic.List<Control> _botonesAccion
            = new System.Collections.Generic.List<Control>();
        /// <summary>
        /// Enabled only between LanzarCarga and RunWorkerCompleted. It is not registered in
        /// _botonesAccion, so SetBotones(false) leaves it clickable while a load runs.
        /// </summary>
        private Button btnCancelar;
        // Grids de la previsualización (por pestaña) y su última previsualización,
        // para poder depurar los asuntos que no generarían su SQL.
        private DataGridView gridEAR, gridStd;
        /// <summary>
        /// Most recent preview tables, one per tab. DepurarAsuntos reads _lastPrevStd for the
        /// loss/damage diagnostic instead of regenerating it, so that diagnostic reflects the last
        /// preview shown.
        /// </summary>
        private DataTable _lastPrevEAR, _lastPrevStd;
        // Grids de subtotales por proyecto de la previsualización (columna lateral
        // de cada pestaña EAR/PERD; se rellenan tras generar la previsualización).
        private DataGridView gridSubEAR, gridSubStd;
        /// <summary>
        /// Total labels under each subtotal column. PreviewEnGrid rewrites them after every preview
        /// and turns them red when some rows lack an asunto.
        /// </summary>
        private Label lblTotEAR, lblTotStd;
        /// <summary>
        /// Depurar buttons of the two subtotal columns. They start disabled, are enabled after the
        /// first preview of their tab, and their text carries the count of rows without SQL.
        /// </summary>
        private Button btnDepEAR, btnDepStd;

        // Falta para asuntos analíticos de EPIs/Consumibles: proyecto en Sage y nivel2 en intranet.
        // Carga el conjunto de CodigoProyecto que existen en Sage (ambas empresas). null si falla la conexión.
        private System.Collections.Generic.HashSet<string> CargarProyectosSage()
        {
            try
            {
                // Without an ODBC link there is nothing to check against, so null is returned;
                // callers treat null as "skip the Sage existence test" rather than reporting every
                // project as missing.
                if (!AsegurarImportacionesODBC()) return null;
                System.Collections.Generic.HashSet<string> set =
                    new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                // Projects of both company codes are merged into one case-insensitive set, so a
                // code present in either counts as existing; blank or whitespace-only first-column
                // values are ignored.
                foreach (int emp in new int[] { 1001, 1003 })
                {
                    DataTable dt = MainF.importaciones.getProyectosSage(emp);
                    foreach (DataRow row in dt.Rows)
                    {
                        string p = Convert.ToString(row[0]).Trim();
                        if (p.Length > 0) set.Add(p);
                    }
                }
                return set;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into null, the same signal as a failed
                // connection.
                ImportadorBD.Logica.ImportadorLogger.Error("[APP] CargarProyectosSage", ex);
                return null;
            }
        }

        // Diagnóstico por DIRECCIÓN: el proyecto analítico se resuelve por el asunto analítico
        // de la UBICACIÓN ORIGEN (consumo/salida de granel) y de la UBICACIÓN DESTINO
        // (contrapartida/re-imputación a mantenimiento). Por cada movimiento se comprueba cada
        // lado por separado y se indica qué requisito falta: (1) que ORIGEN tenga asunto analítico,
        // (2) que DESTINO tenga asunto analítico, (3) que ese analítico DESTINO exista en
        // intranet.asuntos (→ CodigoProyecto), (4) que exista el proyecto en Sage. Solo cuando se
        // cumplen TODOS, el movimiento genera su asiento en Sage imputado a ese proyecto.
        private DataTable ConstruirDiagAsuntos(DataTable src, System.Collections.Generic.HashSet<string> proyectosSage)
        {
            // The result always has these nine columns, even for a null source, so a grid bound to
            // it shows its headers with zero rows.
            DataTable d = new DataTable();
            d.Columns.Add("Albarán", typeof(string));
            d.Columns.Add("Ubic. origen", typeof(string));
            d.Columns.Add("Analítico origen", typeof(string));
            d.Columns.Add("Ubic. destino", typeof(string));
            d.Columns.Add("Analítico destino", typeof(string));
            d.Columns.Add("Proyecto (CodigoProyecto)", typeof(string));
            d.Columns.Add("Importe", typeof(string));
            d.Columns.Add("Genera SQL", typeof(string));
            d.Columns.Add("Motivo (requisito no cumplido)", typeof(string));
            if (src == null) return d;

            // With an sq_final column, an empty sentence marks a row that produces no SQL; without
            // that column, an empty CodigoProyecto is used as the indicator instead.
            bool tieneSq = src.Columns.Contains("sq_final");     // asiento generado en Sage
            foreach (DataRow r in src.Rows)
            {
                // Cada lado se resuelve por SEPARADO: nivel 5 (ubicación -> analítico) y
                // nivel 2 (intranet.asuntos -> CodigoProyecto en Sage).
                string ao = src.Columns.Contains("asunto_orig_analitico") ? Convert.ToString(r["asunto_orig_analitico"]).Trim() : "";           // analítico de la UBICACIÓN ORIGEN
                // A missing column reads as an empty string, so the same routine handles the EAR
                // preview and the loss/damage preview with their different column sets.
                string ad = src.Columns.Contains("asunto_dest_analitico") ? Convert.ToString(r["asunto_dest_analitico"]).Trim() : "";           // analítico de la UBICACIÓN DESTINO
                string uo = src.Columns.Contains("asunto_orig") ? Convert.ToString(r["asunto_orig"]).Trim() : "";                               // CodigoProyecto desde el ORIGEN
                string ud = src.Columns.Contains("asunto_dest") ? Convert.ToString(r["asunto_dest"]).Trim() : "";                               // CodigoProyecto desde el DESTINO (canónico)
                string proy = src.Columns.Contains("CodigoProyecto") ? Convert.ToString(r["CodigoProyecto"]).Trim() : "";                       // proyecto donde se imputa (destino)
                string alb = src.Columns.Contains("cod_albaran") ? Convert.ToString(r["cod_albaran"]) : "";                                     // albarán de origen
                // The amount comes from the EAR column when present, otherwise from the loss
                // column; it is kept as text because it is only displayed.
                string imp = src.Columns.Contains("importe_salida_granel") ? Convert.ToString(r["importe_salida_granel"]) :
                             (src.Columns.Contains("importe_analitico_perdido_asiento") ? Convert.ToString(r["importe_analitico_perdido_asiento"]) : "");

                // El asiento SOLO se genera si se cumplen TODOS estos requisitos (cada uno es la
                // causa del "NO"): ambos lados resueltos al analítico (nivel 5) Y el analítico
                // resuelto a proyecto en intranet (nivel 2). Esa jerarquía ya se aplica al calcular
                // sq_final/CodigoProyecto, así que un movimiento con origen o destino sin analítico
                // se detecta aquí como motivo de exclusión y NO genera su SQL asiento.
                bool faltaNoGenera = tieneSq
                    ? string.IsNullOrWhiteSpace(Convert.ToString(r["sq_final"]))
                    : string.IsNullOrWhiteSpace(proy);                                  // si no hay SQL, el indicador es el proyecto
                System.Collections.Generic.List<string> motivos = new System.Collections.Generic.List<string>();
                // Reasons 1 to 3 are only looked for in rows that produce no SQL. If none of them
                // applies, a generic "incomplete comment/amount" reason is recorded, so every
                // excluded row still carries an explanation.
                if (faltaNoGenera)
                {
                    if (string.IsNullOrWhiteSpace(ao))
                        motivos.Add("Ubicación ORIGEN '" + (uo == "" ? "(vacía)" : uo) + "' SIN asunto analítico equivalente — establecerlo");
                    if (string.IsNullOrWhiteSpace(ad))
                        motivos.Add("Ubicación DESTINO '" + (ud == "" ? "(vacía)" : ud) + "' SIN asunto analítico equivalente — establecerlo");
                    // An empty project with a filled destination analytic means that analytic did
                    // not resolve in intranet.asuntos. When the destination analytic is itself
                    // empty, only the destination reason above is given.
                    if (!string.IsNullOrWhiteSpace(ad) && string.IsNullOrWhiteSpace(proy))
                        motivos.Add("Asunto analítico DESTINO '" + ad + "' NO existe en el catálogo (intranet.asuntos)");
                    if (motivos.Count == 0)
                        motivos.Add("Comentario/importe incompleto (revisar)");
                }

                // Existencia del proyecto en Sage: el asiento se imputa a CodigoProyecto,
                // que debe existir en dbo.Proyectos de Sage.
                if (proyectosSage != null)
                {
                    // The Sage check runs for every row, including rows that do produce SQL, which
                    // is how a row can appear with "Genera SQL" = "Sí". The whole block is skipped
                    // when the project set is null.
                    if (!string.IsNullOrWhiteSpace(proy) && !proyectosSage.Contains(proy))
                        motivos.Add("Proyecto DESTINO '" + proy + "' NO existe en Sage (Proyectos)");
                    // The origin analytic code itself is looked up in the Sage project set, not a
                    // project derived from it.
                    if (!string.IsNullOrWhiteSpace(ao) && !proyectosSage.Contains(ao))
                        motivos.Add("Proyecto ORIGEN '" + ao + "' NO existe en Sage (Proyectos)");
                }

                if (motivos.Count == 0) continue;    // cumple todo: no necesita depuración
                // Example: a row with sq_final filled whose CodigoProyecto is not in Sage yields
                // one Sage reason and "Sí". A row with empty sq_final and an empty origin analytic
                // yields "NO", with the origin reason plus any Sage reasons joined by "; ".
                d.Rows.Add(alb, uo, ao, ud, ad, proy, imp, faltaNoGenera ? "NO" : "Sí", string.Join("; ", motivos));
            }
            return d;
        }

        // Dialogo de depuración: la previsualización no incluye el SQL de asientos con
        // ubicación sin asunto analítico, así que no se verían. Este diálogo genera el
        // análisis COMPLETO del mes elegido (mes anterior por defecto) sin escribir nada,
        // y lista los asientos con un requisito sin cumplir (asunto analítico de ORIGEN,
        // de DESTINO, analítico existente en intranet o proyecto existente en Sage) con
        // Albarán/Ubic.origen/Analítico origen/Ubic.destino/Analítico destino/Proyecto.
        private void DepurarAsuntos(bool ear)
        {
            // Loaded once when the dialog opens and reused by every re-analysis inside it, so
            // projects created in Sage while the dialog is open only count after reopening it.
            System.Collections.Generic.HashSet<string> proyectosSage = CargarProyectosSage();      // proyectos en Sage (a qué centro se imputa)

            // Mes por defecto = el MES ANTERIOR completo (el que se cierra/carga ahora), nunca el
            // actual. Misma regla que el motor y que CargaAnaliticaMotor.MesAnterior.
            int defEj = DateTime.Now.Month == 1 ? DateTime.Now.Year - 1 : DateTime.Now.Year;
            int defMes = DateTime.Now.Month == 1 ? 12 : DateTime.Now.Month - 1;

            Form dlg = new Form();
            dlg.Text = "Depurar asuntos — " + (ear ? "EPIs/Consumibles" : "Pérdida/Avería");
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.Width = 1060; dlg.Height = 600;

            Label lbl = new Label();
            lbl.Dock = DockStyle.Top; lbl.Height = 96; lbl.Padding = new Padding(8, 6, 8, 6);
            lbl.Text =
                "REQUISITOS para que un movimiento genere e impute su asiento en Sage:\r\n" +
                "  1) Ubicación ORIGEN con asunto analítico equivalente.   2) Ubicación DESTINO con asunto analítico equivalente.   3) Ese analítico DESTINO existe en intranet.asuntos (→ CodigoProyecto).\r\n" +
                "  4) Los proyectos ORIGEN y DESTINO existen en Sage (dbo.Proyectos 1001/1003)." +
                (proyectosSage == null ? "  ⚠ (no se pudo consultar Sage: comprobación 4 omitida)" : "") + "\r\n" +
                "Causa habitual: UBICACIÓN sin analítico (→ centro de coste). Corrígelo en 'Gestionar asuntos analíticos' o intranet y vuelve a analizar.";

            // Selector de mes (por defecto, el mes anterior) y botón de analizar.
            Panel mesBar = new Panel();
            mesBar.Dock = DockStyle.Top; mesBar.Height = 32; mesBar.Padding = new Padding(8, 3, 8, 3);
            // The month picker is shown only for EAR; for loss/damage the analysis always reads
            // the last preview table of that tab.
            mesBar.Visible = ear;    // la depuración es de asientos EPI/consumibles (granel)
            Label lMes = new Label(); lMes.Text = "Mes a analizar:"; lMes.AutoSize = true; lMes.Dock = DockStyle.Left; lMes.Padding = new Padding(2, 6, 2, 0);
            NumericUpDown numEj = new NumericUpDown(); numEj.Dock = DockStyle.Left; numEj.Width = 70; numEj.Minimum = 2018; numEj.Maximum = 2099; numEj.Value = defEj;
            ComboBox cboMes = new ComboBox(); cboMes.Dock = DockStyle.Left; cboMes.Width = 60; cboMes.DropDownStyle = ComboBoxStyle.DropDownList;
            for (int mi = 1; mi <= 12; mi++) cboMes.Items.Add(mi);
            // SelectedItem finds the entry because the items are boxed ints 1 to 12 and defMes is
            // an int in that range, compared by value.
            cboMes.SelectedItem = defMes;
            Button bAnalizar = new Button(); bAnalizar.Text = "Analizar mes"; bAnalizar.AutoSize = true; bAnalizar.Dock = DockStyle.Left; bAnalizar.Margin = new Padding(4);
            // Left-docked controls added later sit further left, so the bar reads: label, year,
            // month, then the button.
            mesBar.Controls.Add(bAnalizar); mesBar.Controls.Add(cboMes); mesBar.Controls.Add(numEj); mesBar.Controls.Add(lMes);

            DataGridView g = NuevoGrid();

            Panel bar = new Panel(); bar.Dock = DockStyle.Bottom; bar.Height = 40; bar.Padding = new Padding(8, 6, 8, 6);
            Button bCopia = new Button(); bCopia.Text = "Copiar"; bCopia.AutoSize = true; bCopia.Dock = DockStyle.Left;
            // A one-element array gives the copy handler a reference that pintar can update after
            // each analysis. Before the first analysis it holds null, DataTableATexto returns
            // empty text, and CopiarTexto ignores it.
            DataTable[] diagRef = new DataTable[1];
            bCopia.Click += delegate { CopiarTexto(DataTableATexto(diagRef[0])); };
            Button bCerrar = new Button(); bCerrar.Text = "Cerrar"; bCerrar.AutoSize = true; bCerrar.Dock = DockStyle.Right;
            bCerrar.DialogResult = DialogResult.Cancel;
            bar.Controls.Add(bCerrar); bar.Controls.Add(bCopia);

            // The Fill grid is added first so the bottom bar, month bar and label added after it
            // claim their edges, and the grid takes the remaining space.
            dlg.Controls.Add(g);
            dlg.Controls.Add(bar);
            dlg.Controls.Add(mesBar);    // selector de mes + analizar, arriba
            dlg.Controls.Add(lbl);
            dlg.CancelButton = bCerrar;

            // Pinta un diagnóstico en la rejilla del diálogo.
            Action<DataTable> pintar = delegate(DataTable diag)
            {
                diagRef[0] = diag;
                g.DataSource = diag;
                if (g.Columns.Contains("Motivo (requisito no cumplido)"))
                    g.Columns["Motivo (requisito no cumplido)"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dlg.Text = "Depurar asuntos — " + (ear ? "EPIs/Consumibles" : "Pérdida/Avería") + " (" + diag.Rows.Count + " con problemas)";
            };

            // Analiza el mes elegido: GENERA el SQL (sin escribir en Sage) y lista los que
            // tienen un requisito sin cumplir. Para Avería usa la última previsualización
            // de su pestaña (no tiene variante por mes propia).
            Action analizar = delegate()
            {
                // Loss/damage runs synchronously on the UI thread from the cached preview; with no
                // preview yet the source is null and an empty diagnostic is shown.
                if (!ear) { pintar(ConstruirDiagAsuntos(_lastPrevStd, proyectosSage)); return; }   // pérdida/avería sigue distinto
                int ej = (int)numEj.Value;
                int mes = Convert.ToInt32(cboMes.SelectedItem);
                // Disabled until the continuation runs, so a second click cannot queue another
                // generation for the same dialog.
                bAnalizar.Enabled = false;
                MainF.showMsg(string.Format("Generando {0}/{1} para depurar…", ej, mes), (int)MainForm.tiposMsg.Neutro, false);
                // Generation for the chosen year and month runs off the UI thread. The
                // continuation runs on a pool thread and marshals back through the dialog's own
                // BeginInvoke.
                Task.Factory.StartNew(() => MainF.conexionServidor.generarConsultasAnalitica_EAR(0, ej, mes))
                    .ContinueWith(t =>
                    {
                        // If the user closed the dialog during generation, the result is dropped.
                        if (dlg.IsDisposed) return;
                        dlg.BeginInvoke((Action)delegate()
                        {
                            bAnalizar.Enabled = true;
                            if (t.IsFaulted)
                                MainF.showMsg("Error generando: " + (t.Exception != null && t.Exception.InnerException != null ? t.Exception.InnerException.Message : "?"), (int)MainForm.tiposMsg.Error, true);
                            else
                            {
                                pintar(ConstruirDiagAsuntos(t.Result, proyectosSage));
                                MainF.showMsg(string.Format("Depuración {0}/{1} lista.", ej, mes), (int)MainForm.tiposMsg.Informacion, true);
                            }
                        });
                    });
            };
            bAnalizar.Click += delegate { analizar(); };

            // Shown fires once the window exists, so the first analysis can marshal into the
            // dialog. The using block disposes the dialog after ShowDialog returns.
            dlg.Shown += delegate { analizar(); };   // analiza el mes por defecto al abrir

            using (dlg) { dlg.ShowDialog(this); }
        }

        // Copia una tabla (cabecera + filas) como texto tabulado (pegable a Excel/Calc).
        private static string DataTableATexto(DataTable dt)
        {
            // Null gives empty text. Otherwise the result is one header line of column names and
            // one line per row, with cells separated by tabs. Example: columns A and B with one
            // row (1, "x") give "A\tB" and "1\tx", each followed by a newline.
            if (dt == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int c = 0; c < dt.Columns.Count; c++) { if (c > 0) sb.Append('\t'); sb.Append(dt.Columns[c].ColumnName); }
            sb.AppendLine();
            foreach (DataRow r in dt.Rows)
            {
                for (int c = 0; c < dt.Columns.Count; c++) { if (c > 0) sb.Append('\t'); sb.Append(Convert.ToString(r[c])); }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        // Empresa (asientosanaliticos) según prefijo del código: SM..., SE... -> 1003, resto -> 1001.
        private static int EmpresaAnalitico(string codigo)
        {
            // Only the first two characters matter after trimming and upper-casing. Example: "
            // sm12 " becomes "SM12" and maps to 1003; null, "" or "AB1" map to 1001.
            string u = (codigo ?? "").Trim().ToUpperInvariant();
            return (u.StartsWith("SM") || u.StartsWith("SE")) ? 1003 : 1001;
        }

        // Diálogo de gestión de los ASUNTOS ANALÍTICOS que la carga de EPIs/Consumibles usa
        // y que no existen en Sage. Lista los analíticos requeridos por el granel y si existen
        // en Sage para su empresa; permite mapear uno a un analítico existente (equivalencia
        // en intranet) o crearlo como proyecto en Sage. A la derecha, el uso agrupado del granel.
        private void AbrirGestionAsuntos()
        {
            // All state of this dialog lives in local controls and closures, and nothing is stored
            // on the user control. Each opening starts fresh: a candidate load, then a
            // requirements analysis and a usage load just before it is shown.
            Form dlg = new Form();
            dlg.Text = "Asuntos analíticos — cuadrar los requeridos por EPIs/Consumibles con Sage";
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.Width = 1240; dlg.Height = 680;

            // ===== Panel izquierdo: ANALÍTICOS REQUERIDOS vs Sage =====
            Panel left = new Panel(); left.Dock = DockStyle.Left; left.Width = 720; left.Padding = new Padding(6);
            Label lReq = new Label();
            lReq.Dock = DockStyle.Top; lReq.Height = 34; lReq.Padding = new Padding(2);
            lReq.Font = new System.Drawing.Font("Segoe UI", 8.5f, System.Drawing.FontStyle.Bold);
            lReq.Text = "Analíticos REQUERIDOS por EPIs/Consumibles (granel) y si existen en Sage para su empresa (SM/SE→1003 SOLVIREL-PT, resto→1001).\r\nSelecciona un FALTA y resuélvelo abajo: mapear a un proyecto que sí exista, o crearlo en Sage.";
            Panel reqBar = new Panel(); reqBar.Dock = DockStyle.Top; reqBar.Height = 30;
            Label lAlReq = new Label(); lAlReq.Text = "Alcance:"; lAlReq.AutoSize = true; lAlReq.Dock = DockStyle.Left; lAlReq.Padding = new Padding(2, 6, 2, 0);
            ComboBox cboAlReq = NuevoComboAlcance();
            cboAlReq.SelectedIndex = 4;   // a origen (todo)
            // Por defecto solo los que faltan en Sage.
            CheckBox chkFaltan = new CheckBox(); chkFaltan.Text = "Solo los que FALTAN en Sage"; chkFaltan.AutoSize = true; chkFaltan.Dock = DockStyle.Left; chkFaltan.Padding = new Padding(8, 4, 0, 0); chkFaltan.Checked = true;
            Button bAnalizar = new Button(); bAnalizar.Text = "Analizar"; bAnalizar.AutoSize = true; bAnalizar.Dock = DockStyle.Left;
            reqBar.Controls.Add(bAnalizar); reqBar.Controls.Add(chkFaltan); reqBar.Controls.Add(cboAlReq); reqBar.Controls.Add(lAlReq);

            Panel cands = new Panel(); cands.Dock = DockStyle.Bottom; cands.Height = 34; cands.Padding = new Padding(0, 4, 0, 0);
            Label lCand = new Label(); lCand.Text = "Mapear a:"; lCand.AutoSize = true; lCand.Dock = DockStyle.Left; lCand.Padding = new Padding(2, 6, 2, 0);
            ComboBox cbo = new ComboBox(); cbo.Dock = DockStyle.Left; cbo.Width = 220; cbo.DropDownStyle = ComboBoxStyle.DropDownList;
            Label lFil = new Label(); lFil.Text = "filtro:"; lFil.AutoSize = true; lFil.Dock = DockStyle.Left; lFil.Padding = new Padding(6, 6, 2, 0);
            TextBox txtFil = new TextBox(); txtFil.Dock = DockStyle.Left; txtFil.Width = 110;
            // Changing this box, pressing Buscar, or pressing Enter in the filter reloads the
            // candidate list immediately.
            CheckBox chkObras = new CheckBox(); chkObras.Text = "Incluir obras"; chkObras.AutoSize = true; chkObras.Dock = DockStyle.Left; chkObras.Padding = new Padding(6, 4, 0, 0);
            Button bBuscar = new Button(); bBuscar.Text = "Buscar"; bBuscar.AutoSize = true; bBuscar.Dock = DockStyle.Left; bBuscar.Margin = new Padding(2);
            Button bMap = new Button(); bMap.Text = "Mapear seleccionado"; bMap.AutoSize = true; bMap.Dock = DockStyle.Left; bMap.Margin = new Padding(2);
            Button bCrear = new Button(); bCrear.Text = "Crear en Sage"; bCrear.AutoSize = true; bCrear.Dock = DockStyle.Left; bCrear.Margin = new Padding(2);
            cands.Controls.Add(bCrear); cands.Controls.Add(bMap); cands.Controls.Add(bBuscar); cands.Controls.Add(chkObras); cands.Controls.Add(txtFil); cands.Controls.Add(lFil); cands.Controls.Add(cbo); cands.Controls.Add(lCand);

            DataGridView gReq = NuevoGrid();
            // Only the ExisteSage column is styled, and only its "NO" cells, which become bold
            // dark red; the header row (index -1) is skipped.
            gReq.CellFormatting += delegate(object s, DataGridViewCellFormattingEventArgs e)
            {
                if (e.RowIndex < 0) return;
                if (gReq.Columns[e.ColumnIndex].Name != "ExisteSage") return;
                if (Convert.ToString(e.Value) == "NO")
                { e.CellStyle.ForeColor = System.Drawing.Color.FromArgb(200, 0, 0); e.CellStyle.Font = new System.Drawing.Font(gReq.Font, System.Drawing.FontStyle.Bold); }
            };
            left.Controls.Add(gReq);
            left.Controls.Add(cands); left.Controls.Add(reqBar); left.Controls.Add(lReq);

            // ===== Panel derecho: USO ACTUAL del granel (reimputación) =====
            Panel right = new Panel(); right.Dock = DockStyle.Fill; right.Padding = new Padding(6);
            Label lUso = new Label();
            lUso.Dock = DockStyle.Top; lUso.Height = 34; lUso.Padding = new Padding(2);
            lUso.Font = new System.Drawing.Font("Segoe UI", 8.5f, System.Drawing.FontStyle.Bold);
            lUso.Text = "Uso agrupado del granel: analítico ORIGEN → re-imputado a DESTINO (por equivalencia) + importe.";
            Panel usoBar = new Panel(); usoBar.Dock = DockStyle.Top; usoBar.Height = 30;
            Label lAlUso = new Label(); lAlUso.Text = "Alcance:"; lAlUso.AutoSize = true; lAlUso.Dock = DockStyle.Left; lAlUso.Padding = new Padding(2, 6, 2, 0);
            ComboBox cboAlUso = NuevoComboAlcance();
            Button bUso = new Button(); bUso.Text = "Actualizar uso"; bUso.AutoSize = true; bUso.Dock = DockStyle.Left;
            usoBar.Controls.Add(bUso); usoBar.Controls.Add(cboAlUso); usoBar.Controls.Add(lAlUso);

            DataGridView gUso = NuevoGrid();
            right.Controls.Add(gUso);
            right.Controls.Add(usoBar); right.Controls.Add(lUso);

            // ===== Cierre =====
            Panel bot = new Panel(); bot.Dock = DockStyle.Bottom; bot.Height = 38; bot.Padding = new Padding(8, 6, 8, 6);
            Button bCerrar = new Button(); bCerrar.Text = "Cerrar"; bCerrar.AutoSize = true; bCerrar.Dock = DockStyle.Right;
            bCerrar.DialogResult = DialogResult.Cancel;
            bot.Controls.Add(bCerrar);

            dlg.Controls.Add(right);
            dlg.Controls.Add(left);
            dlg.Controls.Add(bot);
            dlg.CancelButton = bCerrar;

            // ----- carga de candidatos (servidor) -----
            Action cargarCand = delegate()
            {
                try
                {
                    // Runs synchronously on the UI thread, passing the negation of "Incluir obras"
                    // and the filter text. DisplayMember and ValueMember are set before
                    // DataSource, so the combo shows asunto and returns id_asunto as
                    // SelectedValue.
                    DataTable dt = MainF.conexionServidor.getAsuntosAnaliticosCandidatos(!chkObras.Checked, txtFil.Text);
                    cbo.DisplayMember = "asunto";
                    cbo.ValueMember = "id_asunto";
                    cbo.DataSource = dt;
                }
                catch (Exception ex) { MainF.showMsg("No se pudieron cargar los analíticos: " + ex.Message, (int)MainForm.tiposMsg.Error, true); }
            };
            bBuscar.Click += delegate { cargarCand(); };
            chkObras.CheckedChanged += delegate { cargarCand(); };
            txtFil.KeyDown += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { cargarCand(); e.SuppressKeyPress = true; } };
            // Candidates are loaded before the dialog is shown, so the mapping combo is already
            // filled when it opens.
            cargarCand();

            // Maps the scope combo's index to months back: 0→1, 1→3, 2→6, 3→12, 4→0, where 0 means
            // the whole history. In this dialog an empty selection falls back to index 4
            // (everything).
            int[] meses = new int[] { 1, 3, 6, 12, 0 };
            Action cargarUso = delegate()
            {
                int mesesAtras = meses[cboAlUso.SelectedIndex < 0 ? 4 : cboAlUso.SelectedIndex];
                try { gUso.DataSource = MainF.conexionServidor.getUsoAnaliticoGranel(mesesAtras); }
                catch (Exception ex) { MainF.showMsg("Error uso: " + ex.Message, (int)MainForm.tiposMsg.Error, true); }
            };

            // ----- analíticos requeridos vs Sage -----
            // chkFaltan: SOLO los que NO existen en Sage (la información que falta), no los presentes.
            Action analizar = delegate()
            {
                bAnalizar.Enabled = false;
                int mesesAtras = meses[cboAlReq.SelectedIndex < 0 ? 4 : cboAlReq.SelectedIndex];
                // The checkbox is read on the UI thread before the task starts, because the task
                // body must not touch controls; a change during the run takes effect through its
                // own re-analysis.
                bool soloFaltan = chkFaltan.Checked;
                MainF.showMsg("Analizando analíticos requeridos vs Sage…", (int)MainForm.tiposMsg.Neutro, false);
                Task.Factory.StartNew<DataTable>(delegate()
                {
                    DataTable req = MainF.conexionServidor.getAnaliticosRequeridosGranel(mesesAtras);
                    System.Collections.Generic.HashSet<string> ex1001 = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                    System.Collections.Generic.HashSet<string> ex1003 = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                    // If ODBC fails, both sets stay empty, so every required code is reported as
                    // missing instead of the analysis failing.
                    if (AsegurarImportacionesODBC())
                    {
                        foreach (DataRow row in MainF.importaciones.getProyectosSage(1001).Rows)
                        { string p = Convert.ToString(row[0]).Trim(); if (p.Length > 0) ex1001.Add(p); }
                        foreach (DataRow row in MainF.importaciones.getProyectosSage(1003).Rows)
                        { string p = Convert.ToString(row[0]).Trim(); if (p.Length > 0) ex1003.Add(p); }
                    }
                    DataTable d = new DataTable();
                    d.Columns.Add("Analitico", typeof(string));
                    d.Columns.Add("Empresa", typeof(int));
                    d.Columns.Add("ExisteSage", typeof(string));
                    d.Columns.Add("Veces", typeof(int));
                    d.Columns.Add("Importe", typeof(decimal));
                    foreach (DataRow row in req.Rows)
                    {
                        string c = Convert.ToString(row["Analitico"]).Trim();
                        if (c.Length == 0) continue;
                        int emp = EmpresaAnalitico(c);
                        // Existence is checked only in the company the prefix points to; a code
                        // that exists only in the other company still shows "NO".
                        bool existe = (emp == 1003 ? ex1003 : ex1001).Contains(c);
                        if (soloFaltan && existe) continue;   // ya resueltos: fuera
                        // An unparseable amount or count falls back to 0 instead of dropping the
                        // row from the list.
                        decimal imp = 0; try { imp = Convert.ToDecimal(row["Importe"]); } catch { }
                        int vec = 0; try { vec = Convert.ToInt32(row["Veces"]); } catch { }
                        d.Rows.Add(c, emp, existe ? "Sí" : "NO", vec, imp);
                    }
                    return d;
                }).ContinueWith(delegate(System.Threading.Tasks.Task<DataTable> t)
                {
                    // The result is marshalled through this user control's BeginInvoke, and
                    // IsDisposed here refers to the user control, not to the dialog.
                    if (IsDisposed) return;
                    BeginInvoke((Action)delegate()
                    {
                        bAnalizar.Enabled = true;
                        if (t.IsFaulted)
                            MainF.showMsg("Error analizando: " + (t.Exception != null && t.Exception.InnerException != null ? t.Exception.InnerException.Message : "?"), (int)MainForm.tiposMsg.Error, true);
                        else
                        {
                            gReq.DataSource = t.Result;
                            MainF.showMsg("Analíticos: " + t.Result.Rows.Count + (chkFaltan.Checked ? " que faltan en Sage." : " requeridos."), (int)MainForm.tiposMsg.Informacion, true);
                        }
                    });
                });
            };
            bAnalizar.Click += delegate { analizar(); };
            // Toggling the filter starts a new analysis each time, and bAnalizar stays disabled
            // until that run returns.
            chkFaltan.CheckedChanged += delegate { analizar(); };
            bUso.Click += delegate { cargarUso(); };

            // Returns null when no row is current or the grid has no Analitico column yet, which
            // is the case before the first result is bound.
            Func<string> codeSel = delegate
            {
                return (gReq.CurrentRow == null || !gReq.Columns.Contains("Analitico")) ? null : Convert.ToString(gReq.CurrentRow.Cells["Analitico"].Value);
            };

            bMap.Click += delegate
            {
                string code = codeSel();
                if (string.IsNullOrWhiteSpace(code)) { MainF.showMsg("Selecciona un analítico de la lista.", (int)MainForm.tiposMsg.Aviso, true); return; }
                if (cbo.SelectedValue == null)       { MainF.showMsg("Elige a qué analítico existente mapearlo.", (int)MainForm.tiposMsg.Aviso, true); return; }
                // Mapping by equivalence needs the code to be an intranet asunto; an id of 0 means
                // it is not, and the user is pointed to creating it in Sage instead.
                int idOrig = MainF.conexionServidor.getIdAsunto(code);
                if (idOrig == 0)
                { MainF.showMsg("'" + code + "' no es un asunto de intranet, no se puede mapear por equivalencia. Créalo en Sage.", (int)MainForm.tiposMsg.Aviso, true); return; }
                int idDest = Convert.ToInt32(cbo.SelectedValue);
                string dest = cbo.Text;
                if (MessageBox.Show("Mapear el analítico '" + code + "' → '" + dest + "' (equivalente en intranet.asuntos, también EAR).\r\nSus gastos se agruparán en ese centro de coste. ¿Continuar?", "Mapear a existente", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                // On success the analysis reruns, so with the "missing only" filter on, the mapped
                // code leaves the list once it no longer shows as missing.
                try
                { MainF.conexionServidor.setAsuntoAnaliticoEquiv(idOrig, idDest, true); MainF.showMsg("Mapeado '" + code + "' → '" + dest + "'.", (int)MainForm.tiposMsg.Informacion, true); analizar(); }
                catch (Exception ex) { MainF.showMsg("Error mapeando: " + ex.Message, (int)MainForm.tiposMsg.Error, true); }
            };

            // Crear en Sage: elige empresa por prefijo (SM/SE→1003; resto→1001).
            bCrear.Click += delegate
            {
                string code = codeSel();
                if (string.IsNullOrWhiteSpace(code)) { MainF.showMsg("Selecciona un analítico de la lista.", (int)MainForm.tiposMsg.Aviso, true); return; }
                int emp = EmpresaAnalitico(code);
                if (!AsegurarImportacionesODBC()) { MainF.showMsg("No se pudo conectar a Sage (ODBC).", (int)MainForm.tiposMsg.Error, true); return; }
                if (MessageBox.Show("Crear el proyecto '" + code + "' en SAGE, empresa " + emp + " (dbo.Proyectos).\r\nSe simulará primero (rollback). ¿Continuar?", "Crear proyecto en Sage", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
                try
                {
                    // Two-phase creation: with false the insert runs as a simulation and reports
                    // the row count, and only after a second confirmation is the call repeated
                    // with true.
                    int f = MainF.importaciones.crearProyectoSage(emp, code, "Alta automatica", false);   // simulación
                    if (MessageBox.Show("Simulación OK (insertaría " + f + " fila). ¿CREARLO de verdad en Sage empresa " + emp + "?", "Confirmar creación REAL", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
                    MainF.importaciones.crearProyectoSage(emp, code, "Alta automatica", true);           // REAL
                    MainF.showMsg("Proyecto '" + code + "' creado en Sage empresa " + emp + ".", (int)MainForm.tiposMsg.Informacion, true);
                    analizar();
                }
                catch (Exception ex) { MainF.showMsg("Error creando proyecto: " + (ex.InnerException ?? ex).Message, (int)MainForm.tiposMsg.Error, true); }
            };

            // Both panels are filled before showing: the requirement analysis starts in the
            // background, while the usage query runs synchronously here.
            analizar();
            cargarUso();
            using (dlg) { dlg.ShowDialog(this); }
        }

        private void VerificarEnGrid(string tipo)
        {
            // Each history action first refuses to start while a load runs; the buttons are also
            // disabled through SetBotones during a load.
            if (backgroundWorker1.IsBusy) { MainF.showMsg("Hay una carga en curso; espere a que termine.", (int)MainForm.tiposMsg.Aviso, true); return; }
            bool ear = string.Equals(tipo, "EAR", StringComparison.OrdinalIgnoreCase);
            ComboBox combo = ear ? comboAlcanceEAR : comboAlcancePerd;
            DataGridView grid = ear ? gridHistEAR : gridHistPerd;
            int[] meses = new int[] { 1, 3, 6, 12, 0 };
            int mesesAtras = meses[(combo.SelectedIndex < 0 ? 0 : combo.SelectedIndex)];

            SetBotones(false);   // no lanzar otro proceso mientras verifica
            MainF.showMsg("Verificando contra Sage…", (int)MainForm.tiposMsg.Neutro, false);
            // The server summary runs on a pool thread; the continuation re-enables the buttons
            // and binds the grid on the UI thread.
            Task.Factory.StartNew(() =>
                MainF.conexionServidor.verificarAnaliticaResumen(mesesAtras, tipo))
                .ContinueWith(t =>
                {
                    if (IsDisposed) return;
                    try
                    {
                        // BeginInvoke throws when the control's handle is gone; the surrounding
                        // catch drops the result in that case.
                        BeginInvoke((Action)(() =>
                        {
                            SetBotones(true);
                            if (t.IsFaulted)
                                MainF.showMsg("Error verificando: " + (t.Exception != null && t.Exception.InnerException != null ? t.Exception.InnerException.Message : "?"), (int)MainForm.tiposMsg.Error, true);
                            else
                            {
                                grid.DataSource = t.Result;
                                // Column tooltips are reapplied after every rebinding, because
                                // binding a new table regenerates the grid's columns.
                                PonerTooltipsHistorico(grid);
                                MainF.showMsg("Verificación completada: " + t.Result.Rows.Count + " periodo(s).", (int)MainForm.tiposMsg.Informacion, true);
                            }
                        }));
                    }
                    catch { }
                });
        }

        #region Reconciliación Sage (faltan / editados)

        // Reconciliar Sage: por cada apunte del log previsto (granular) cruza contra el
        // espejo de Sage y muestra los que FALTAN (no están en Sage) o están EDITADOS
        // (importe distinto). Se hace por PERIODO (igual que la generación) para no
        // materializar todo el histórico de Sage en memoria a la vez.
        private void ReconciliarEnGrid(string tipo)
        {
            if (backgroundWorker1.IsBusy) { MainF.showMsg("Hay una carga en curso; espere a que termine.", (int)MainForm.tiposMsg.Aviso, true); return; }
            bool ear = string.Equals(tipo, "EAR", StringComparison.OrdinalIgnoreCase);
            ComboBox combo = ear ? comboAlcanceEAR : comboAlcancePerd;
            DataGridView grid = ear ? gridHistEAR : gridHistPerd;
            int[] meses = new int[] { 1, 3, 6, 12, 0 };
            int mesesAtras = meses[(combo.SelectedIndex < 0 ? 0 : combo.SelectedIndex)];
            // The number of periods is fetched on the UI thread before the task starts. Each
            // period index from 0 to nSlots-1 is then reconciled separately, in order.
            int nSlots = MainF.conexionServidor.reconNumSlots(tipo);

            SetBotones(false);
            if (progressBarCargaSage != null) progressBarCargaSage.Value = 0;
            AppendLog("=== Reconciliación " + tipo + " (" + (mesesAtras > 0 ? "últimos " + mesesAtras + " meses" : "a origen") + ") — " + nSlots + " apunte(s) ===");
            MainF.showMsg("Reconciliando contra Sage (faltan/editados)…", (int)MainForm.tiposMsg.Neutro, false);

            Task.Factory.StartNew(() =>
            {
                // all starts as null and is cloned from the first period's schema, so rows of
                // every period land in one table. With zero periods it stays null and the bound
                // grid is cleared.
                DataTable all = null;
                int totF = 0, totE = 0;
                for (int i = 0; i < nSlots; i++)
                {
                    // etiqueta YA resuelta del periodo (captura-segura: el closure lleva el valor)
                    string label = MainF.conexionServidor.reconSlotLabel(tipo, i);
                    // A for-loop variable is one variable shared by every iteration. A closure
                    // reading i would see its value when the UI thread finally runs the callback,
                    // not the value from the pass that queued it. vuelta and label are fresh locals
                    // on each pass and keep the right values, so any new value used in these
                    // callbacks should also be copied into a per-pass local.
                    int vuelta = i + 1;   // número de esta vuelta, capturado por valor
                    // Posted before the period query, so the log shows which period is being
                    // processed while its query runs.
                    BeginInvoke((Action)(() =>
                    {
                        AppendLog("  · " + label + "… (" + vuelta + "/" + nSlots + ")");
                        if (resultLabel != null) resultLabel.Text = "Reconciliando " + vuelta + "/" + nSlots;
                    }));
                    DataTable one = MainF.conexionServidor.reconciliarAnalitica(mesesAtras, tipo, i);
                    int f = 0, e = 0;
                    foreach (DataRow r in one.Rows)
                    {
                        string est = Convert.ToString(r["Estado"]);
                        // Only the states "Falta" and "Editado" are counted; rows with any other
                        // state stay in the table but do not add to the totals.
                        if (est == "Falta") f++; else if (est == "Editado") e++;
                    }
                    totF += f; totE += e;
                    if (all == null) all = one.Clone();
                    foreach (DataRow r in one.Rows) all.ImportRow(r);
                    // Example: with 4 periods, the second pass gives round(2*100/4) = 50. Math.Max
                    // keeps the divisor at least 1.
                    int pct = (int)Math.Round((i + 1) * 100.0 / Math.Max(1, nSlots));
                    BeginInvoke((Action)(() =>
                    {
                        if (progressBarCargaSage != null) progressBarCargaSage.Value = Math.Min(100, pct);
                        AppendLog("    " + label + ": " + f + " faltan, " + e + " editados");
                    }));
                }
                // Results travel as an object array of table, missing total and edited total,
                // unpacked by position in the continuation.
                return new object[] { all, totF, totE };
            }).ContinueWith(t =>
            {
                if (IsDisposed) return;
                try
                {
                    BeginInvoke((Action)(() =>
                    {
                        SetBotones(true);
                        if (progressBarCargaSage != null) progressBarCargaSage.Value = 100;
                        if (t.IsFaulted)
                        { AppendLog("ERROR: " + (t.Exception != null && t.Exception.InnerException != null ? t.Exception.InnerException.Message : "?")); MainF.showMsg("Error reconciliando.", (int)MainForm.tiposMsg.Error, true); }
                        else
                        {
                            object[] res = t.Result;
                            DataTable all = (DataTable)res[0];
                            int tf = (int)res[1], te = (int)res[2];
                            grid.DataSource = all;
                            // Comentario exists only in reconciliation results, so its fill mode
                            // is set only when that column is present.
                            if (grid.Columns.Contains("Comentario"))
                                grid.Columns["Comentario"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                            AppendLog("=== FIN: " + tf + " faltan, " + te + " editados (" + (all == null ? 0 : all.Rows.Count) + " apuntes). Pulsa una fila para comparar previsto vs Sage. ===");
                            if (resultLabel != null) resultLabel.Text = tf + " faltan / " + te + " editados";
                            // The message is a warning when anything is missing or edited, and
                            // information otherwise.
                            MainF.showMsg("Reconciliación: " + tf + " faltan, " + te + " editados.", (tf + te) > 0 ? (int)MainForm.tiposMsg.Aviso : (int)MainForm.tiposMsg.Informacion, true);
                        }
                    }));
                }
                catch { }
            });
        }

        // Log de avance del cierre (reconciliación) — visible siempre, no depende de las
        // pestañas de grids. Auto-scroll al final.
        private void AppendLog(string msg)
        {
            // Does nothing before logDetalle exists or for empty text; each line is prefixed with
            // the local time as HH:mm:ss, and append errors are swallowed.
            if (logDetalle == null || string.IsNullOrEmpty(msg)) return;
            try { logDetalle.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + msg + Environment.NewLine); }
            catch { }
        }

        // Doble clic en una fila de la reconciliación: abre el cotejo previsto vs Sage.
        private void ReconGridDobleClic(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView g = sender as DataGridView;
            // Only reconciliation results carry an Estado column, so double-clicks on the
            // verification summary or on the header row do nothing.
            if (g == null || e.RowIndex < 0 || !g.Columns.Contains("Estado")) return;
            try
            {
                DataGridViewRow fila = g.Rows[e.RowIndex];
                string apunte = Convert.ToString(fila.Cells["Apunte"].Value);
                int ejercicio = Convert.ToInt32(fila.Cells["Ejercicio"].Value);
                int periodo = Convert.ToInt32(fila.Cells["Periodo"].Value);
                // An empty or non-numeric Asiento leaves 0.
                long asiento = 0; long.TryParse(Convert.ToString(fila.Cells["Asiento"].Value), out asiento);
                string proyecto = Convert.ToString(fila.Cells["Proyecto"].Value);
                string comentario = Convert.ToString(fila.Cells["Comentario"].Value);
                string previsto = Convert.ToString(fila.Cells["Previsto"].Value);
                string enSage = Convert.ToString(fila.Cells["EnSage"].Value);
                string estado = Convert.ToString(fila.Cells["Estado"].Value);
                // Granel se identifica por comentario (sin asiento); la contrapartida tampoco por proyecto.
                bool granel = apunte != null && apunte.StartsWith("Granel");
                bool usaAsiento = !granel;
                bool usaProyecto = apunte != "Granel contrap.";
                // The Sage side is fetched synchronously before the dialog opens. Any failure,
                // including a column missing from the clicked row, ends in the error message.
                DataTable ladoSage = MainF.conexionServidor.getCotejoApunteSage(CargaAnaliticaMotor.Empresa, ejercicio, periodo, proyecto, comentario, asiento, usaAsiento, usaProyecto);
                // The comparison form is disposed after ShowDialog returns; its resolving actions
                // run while it is open.
                using (Form cotejo = ConstruirCotejoForm(apunte, estado, ejercicio, periodo, asiento, proyecto, comentario, previsto, enSage, ladoSage, usaAsiento, usaProyecto))
                {
                    cotejo.ShowDialog(this);
                }
            }
            catch (Exception ex) { MainF.showMsg("No se pudo abrir el cotejo: " + ex.Message, (int)MainForm.tiposMsg.Error, true); }
        }

        // Ventana de cotejo: PREVISTO (log) a la izquierda, coincidencias en Sage a la derecha
        // y las acciones para resolver (recalcular, prevalece Doraemon, prevalece Sage).
        private Form ConstruirCotejoForm(string apunte, string estado, int ejercicio, int periodo, long asiento, string proyecto, string comentario, string previsto, string enSage, DataTable ladoSage, bool usaAsiento, bool usaProyecto)
        {
            // Same granel test as the caller: for granel entries the entry number is left out of
            // the header and of the text.
            bool granel = apunte != null && apunte.StartsWith("Granel");
            Form dlg = new Form();
            dlg.Text = "Cotejo apunte — " + apunte + " [" + estado + "]";
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.Width = 940; dlg.Height = 540;
            dlg.MinimizeBox = false; dlg.MaximizeBox = true;

            Label cab = new Label();
            cab.Dock = DockStyle.Top; cab.Height = 46; cab.Padding = new Padding(8, 6, 8, 6);
            cab.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold);
            // The second line describes the state: anything other than "Falta" is described as an
            // amount difference.
            cab.Text = apunte + "  ·  Ejercicio " + ejercicio + " / Periodo " + periodo + (granel ? "" : "  ·  Asiento " + asiento) + "  ·  Proyecto " + proyecto +
                       "\r\nEstado: " + estado + (estado == "Falta" ? "  (no está en Sage → a imputar)" : "  (importe distinto al previsto)");

            // ----- Izquierda: lo previsto en el log -----
            Panel izq = new Panel(); izq.Dock = DockStyle.Left; izq.Width = 380; izq.Padding = new Padding(8);
            Label lPrev = new Label(); lPrev.Dock = DockStyle.Top; lPrev.Height = 22; lPrev.Text = "PREVISTO (Doraemon)";
            lPrev.Font = new System.Drawing.Font("Segoe UI", 8.5f, System.Drawing.FontStyle.Bold); lPrev.ForeColor = System.Drawing.Color.FromArgb(0, 90, 160);
            TextBox txtPrev = new TextBox();
            txtPrev.Dock = DockStyle.Fill; txtPrev.Multiline = true; txtPrev.ReadOnly = true; txtPrev.ScrollBars = ScrollBars.Vertical;
            txtPrev.Font = new System.Drawing.Font("Consolas", 9f);
            txtPrev.Text = "Apunte:      " + apunte + "\r\nEjercicio:   " + ejercicio + "\r\nPeriodo:     " + periodo + "\r\n" +
                           (granel ? "" : "Asiento:     " + asiento + "\r\n") +
                           "Proyecto:    " + proyecto + "\r\nComentario:  " + comentario + "\r\nImporte:     " + previsto;
            izq.Controls.Add(txtPrev);
            izq.Controls.Add(lPrev);

            // ----- Derecha: coincidencias en Sage -----
            Panel der = new Panel(); der.Dock = DockStyle.Fill; der.Padding = new Padding(8);
            // With zero matches the label says the entry does not exist and turns red; otherwise
            // it turns green.
            int nSage = ladoSage == null ? 0 : ladoSage.Rows.Count;
            Label lSage = new Label(); lSage.Dock = DockStyle.Top; lSage.Height = 22;
            lSage.Text = "EN SAGE (" + nSage + " coincidencia(s) por identidad)" + (nSage == 0 ? "  —  NO EXISTE" : "");
            lSage.Font = new System.Drawing.Font("Segoe UI", 8.5f, System.Drawing.FontStyle.Bold);
            lSage.ForeColor = nSage == 0 ? System.Drawing.Color.FromArgb(200, 0, 0) : System.Drawing.Color.FromArgb(0, 120, 0);
            DataGridView gSage = NuevoGrid();
            gSage.DataSource = ladoSage;
            der.Controls.Add(gSage);
            der.Controls.Add(lSage);

            // ----- Acciones -----
            Panel bar = new Panel(); bar.Dock = DockStyle.Bottom; bar.Height = 44; bar.Padding = new Padding(8, 6, 8, 6);
            Button bCerrar = new Button(); bCerrar.Text = "Cerrar"; bCerrar.AutoSize = true; bCerrar.Dock = DockStyle.Right;
            bCerrar.DialogResult = DialogResult.Cancel;
            Button bRecalc = new Button(); bRecalc.Text = "Recalcular Doraemon"; bRecalc.AutoSize = true; bRecalc.Dock = DockStyle.Left; bRecalc.Margin = new Padding(4);
            // Recalculating only shows information and leaves the dialog open.
            bRecalc.Click += delegate { RecalcularDoraemon(apunte, ejercicio, periodo, proyecto, comentario, previsto); };
            Button bDoraemon = new Button(); bDoraemon.Text = "Prevalece Doraemon (imputar en Sage)"; bDoraemon.AutoSize = true; bDoraemon.Dock = DockStyle.Left; bDoraemon.Margin = new Padding(4);
            bDoraemon.Click += delegate
            {
                // Both resolving actions close the dialog with OK only when they return true; a
                // declined confirmation or an error keeps it open.
                if (PrevaleceDoraemon(apunte, ejercicio, periodo, asiento, proyecto, comentario, usaAsiento, usaProyecto))
                { dlg.DialogResult = DialogResult.OK; dlg.Close(); }
            };
            Button bSage = new Button(); bSage.Text = "Prevalece Sage (fijar en log)"; bSage.AutoSize = true; bSage.Dock = DockStyle.Left; bSage.Margin = new Padding(4);
            bSage.Click += delegate
            {
                if (PrevaleceSage(apunte, ejercicio, periodo, asiento, comentario, gSage))
                { dlg.DialogResult = DialogResult.OK; dlg.Close(); }
            };
            bar.Controls.Add(bCerrar);
            bar.Controls.Add(bSage);
            bar.Controls.Add(bDoraemon);
            bar.Controls.Add(bRecalc);

            ToolTip tt = new ToolTip();
            tt.ShowAlways = true; tt.InitialDelay = 350; tt.AutoPopDelay = 30000;
            tt.SetToolTip(bRecalc, "Re-ejecuta la consulta de ORIGEN (solo del periodo en curso) y compara el importe recalculado con el previsto, para ver si el dato de Doraemon sigue siendo el correcto.");
            tt.SetToolTip(bDoraemon, "Hace prevalecer DORAEMON: IMPUTA este apunte en SAGE con el importe previsto. Simula primero (rollback), confirma, y NO inserta si ya existe (anti-duplicado). Escribe en SAGE real; avisa si el periodo está cerrado.");
            tt.SetToolTip(bSage, "Hace prevalecer SAGE: NO toca Sage. Enlaza el apunte del log al UID de la fila de Sage seleccionada (a la derecha) y ajusta su importe al de Sage.");
            tt.SetToolTip(bCerrar, "Cierra el cotejo sin hacer cambios.");
            dlg.Tag = tt;   // mantiene vivo el tooltip mientras dura el diálogo

            // The Fill panel is added first, then the left, bottom and top ones, so docking leaves
            // the centre to the Sage grid.
            dlg.Controls.Add(der);
            dlg.Controls.Add(izq);
            dlg.Controls.Add(bar);
            dlg.Controls.Add(cab);
            dlg.CancelButton = bCerrar;
            return dlg;
        }

        // Un periodo está cerrado si es anterior al mes en curso y a su previo.
        private static bool PeriodoCerrado(int ejercicio, int periodo)
        {
            // Months are numbered continuously as year*12+month, so the comparison works across
            // year boundaries. A period is closed when it is at least two months before the
            // current one. Example: in May, March of the same year is closed and April is not;
            // December of the previous year counts as closed from February on.
            int mesActual = DateTime.Now.Year * 12 + DateTime.Now.Month;
            int mesApunte = ejercicio * 12 + periodo;
            return mesApunte <= mesActual - 2;
        }

        // Crea (si hace falta) las importaciones de la conexión de la carga y conecta por ODBC a Sage.
        private bool AsegurarImportacionesODBC()
        {
            try
            {
                // The Importaciones object is created only when none exists yet, with the
                // connection id from config key carga_analitica_id_conexion (default 1), and is
                // then shared through MainF.
                if (MainF.importaciones == null)
                {
                    int idConexion = MainF.conexionServidor.getConfigAppInt("carga_analitica_id_conexion", 1);
                    MainF.importaciones = new ImportadorBD.Logica.Importaciones(MainF.conexionServidor, idConexion);
                }
                // Connects only when not already connected; the result of ConectarODBC is returned
                // as is.
                if (!MainF.importaciones.isConnectedODBC)
                    return MainF.importaciones.ConectarODBC();
                return true;
            }
            catch (Exception ex)
            {
                ImportadorBD.Logica.ImportadorLogger.Error("[APP] AsegurarImportacionesODBC", ex);
                return false;
            }
        }

        // Prevalece Doraemon: imputa en Sage el apunte con su sentencia guardada en el log
        // (simulación primero, confirmación y control anti-duplicado) y guarda el UID en el log.
        private bool PrevaleceDoraemon(string apunte, int ejercicio, int periodo, long asiento, string proyecto, string comentario, bool usaAsiento, bool usaProyecto)
        {
            // The log entry is looked up by period, entry number, label and comment. Only the
            // first match is used, giving the log id, the stored SQL and the name of the log
            // column that holds the Sage UID.
            DataTable info = MainF.conexionServidor.getApunteLogInfo(ejercicio, periodo, asiento, apunte, comentario);
            if (info.Rows.Count == 0) { MainF.showMsg("No se encontró el apunte en el log.", (int)MainForm.tiposMsg.Error, true); return false; }
            long idLog = Convert.ToInt64(info.Rows[0]["id"]);
            string sq = Convert.ToString(info.Rows[0]["Sq"]);
            string colUid = Convert.ToString(info.Rows[0]["IdSageCol"]);
            if (string.IsNullOrWhiteSpace(sq)) { MainF.showMsg("El apunte no tiene sentencia SQL guardada; no se puede imputar.", (int)MainForm.tiposMsg.Aviso, true); return false; }

            // Closed periods need an extra confirmation whose default button is No.
            if (PeriodoCerrado(ejercicio, periodo))
            {
                if (MessageBox.Show("⚠ El apunte es del periodo " + ejercicio + "/" + periodo + ", YA CERRADO (anterior al mes en curso y su previo).\r\n\r\nImputarlo en SAGE ALTERARÍA EL PASADO: ya existen informes de cierre de ese mes con el gasto imputado, que NO se recalculan.\r\n\r\n¿Seguro que quieres imputarlo IGUALMENTE en un periodo cerrado?",
                                    "Periodo CERRADO — alterar el pasado", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return false;
            }
            if (MessageBox.Show("Se IMPUTARÁ este apunte en SAGE REAL (importe previsto).\r\nApunte: " + apunte + "  ·  " + ejercicio + "/" + periodo + (usaAsiento ? "  ·  asiento " + asiento : "") + "\r\n\r\nSe hará primero una SIMULACIÓN (rollback). ¿Continuar?",
                                "Prevalece Doraemon — imputar en SAGE", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return false;
            // The connection is checked only after both confirmations, so declining never opens
            // ODBC.
            if (!AsegurarImportacionesODBC()) { MainF.showMsg("No se pudo conectar a SAGE (ODBC).", (int)MainForm.tiposMsg.Error, true); return false; }

            string uidSimulado;
            // With false the stored sentence runs as a simulation and returns the UID it would
            // produce; an empty UID aborts before any real insert.
            try { uidSimulado = MainF.importaciones.reimputarApunteSage(sq, false); }
            catch (Exception ex) { MainF.showMsg("Error en la simulación: " + (ex.InnerException ?? ex).Message, (int)MainForm.tiposMsg.Error, true); return false; }
            if (string.IsNullOrEmpty(uidSimulado)) { MainF.showMsg("La simulación no capturó UID (revisar la sentencia del apunte).", (int)MainForm.tiposMsg.Error, true); return false; }
            if (MessageBox.Show("Simulación OK. UID que generaría: " + Uid8(uidSimulado) + "\r\n\r\n¿INSERTAR de verdad en SAGE?", "Confirmar imputación REAL", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return false;

            // anti-duplicado: si ya está en Sage no se inserta
            int existentes;
            // The duplicate check runs between the simulation and the real insert, using the same
            // identity keys as the comparison dialog. If counting fails it is taken as zero and
            // the insert goes ahead.
            try { existentes = MainF.importaciones.contarApunteSage(CargaAnaliticaMotor.Empresa, ejercicio, periodo, proyecto, comentario, asiento, usaAsiento, usaProyecto); }
            catch { existentes = 0; }
            if (existentes > 0) { MainF.showMsg("Ese apunte YA existe en Sage (" + existentes + "); NO se inserta (evitar duplicar). Vuelve a Reconciliar.", (int)MainForm.tiposMsg.Aviso, true); return false; }

            string uid;
            try { uid = MainF.importaciones.reimputarApunteSage(sq, true); }
            catch (Exception ex) { MainF.showMsg("Error imputando en SAGE: " + (ex.InnerException ?? ex).Message, (int)MainForm.tiposMsg.Error, true); return false; }
            // The real insert has already run by this point, so a failure to store the UID in the
            // log is only logged and the method still returns true.
            try { MainF.conexionServidor.actualizarUidApunte(idLog, colUid, uid); }
            catch (Exception ex) { ImportadorBD.Logica.ImportadorLogger.Error("[APP] actualizarUidApunte tras imputar", ex); }

            AppendLog("IMPUTADO en SAGE: " + apunte + " " + ejercicio + "/" + periodo + (usaAsiento ? " as=" + asiento : "") + " proy=" + proyecto + " -> UID " + Uid8(uid));
            ImportadorBD.Logica.ImportadorLogger.Info("[APP] Reconciliación: apunte imputado en SAGE id_log=" + idLog + " " + apunte + " " + ejercicio + "/" + periodo + " uid=" + uid);
            MainF.showMsg("Apunte imputado en SAGE (UID " + Uid8(uid) + "). Vuelve a Reconciliar para refrescar.", (int)MainForm.tiposMsg.Informacion, true);
            return true;
        }

        // Prevalece Sage: no toca Sage; enlaza el apunte del log al UID de la fila de Sage
        // elegida y ajusta su importe al de Sage.
        private bool PrevaleceSage(string apunte, int ejercicio, int periodo, long asiento, string comentario, DataGridView gSage)
        {
            // Without any Sage row there is nothing to link to, and the user is pointed to the
            // other action.
            if (gSage == null || gSage.Rows.Count == 0)
            { MainF.showMsg("No hay fila de Sage (este apunte FALTA). Usa 'Prevalece Doraemon' para imputarlo.", (int)MainForm.tiposMsg.Aviso, true); return false; }
            // Uses the selected Sage row, or the first row when none is current.
            DataGridViewRow fila = gSage.CurrentRow ?? gSage.Rows[0];
            string uid = Convert.ToString(fila.Cells["AnalitPosicion"].Value);
            // An unparseable amount becomes 0 and is still written to the log.
            decimal importe = 0; try { importe = Convert.ToDecimal(fila.Cells["ImporteAsiento"].Value); } catch { }

            DataTable info = MainF.conexionServidor.getApunteLogInfo(ejercicio, periodo, asiento, apunte, comentario);
            if (info.Rows.Count == 0) { MainF.showMsg("No se encontró el apunte en el log.", (int)MainForm.tiposMsg.Error, true); return false; }
            long idLog = Convert.ToInt64(info.Rows[0]["id"]);
            string colUid = Convert.ToString(info.Rows[0]["IdSageCol"]);
            // The log entry names which of its columns hold the UID and the amount; both names go
            // to the server update together with the new values.
            string colImporte = Convert.ToString(info.Rows[0]["ImporteCol"]);

            if (MessageBox.Show("Se hará prevalecer SAGE (NO se toca Sage):\r\n· Enlace UID del log -> " + Uid8(uid) + "\r\n· Importe del log -> " + importe + "\r\n\r\n¿Continuar?",
                                "Prevalece Sage", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return false;
            try { MainF.conexionServidor.resolverPrevaleceSage(idLog, colUid, colImporte, uid, importe); }
            catch (Exception ex) { MainF.showMsg("Error aplicando 'Prevalece Sage': " + ex.Message, (int)MainForm.tiposMsg.Error, true); return false; }

            AppendLog("PREVALECE SAGE: " + apunte + " " + ejercicio + "/" + periodo + " -> UID " + Uid8(uid) + ", importe " + importe);
            MainF.showMsg("Aplicado: el log queda enlazado a Sage. Vuelve a Reconciliar para refrescar.", (int)MainForm.tiposMsg.Informacion, true);
            return true;
        }

        // Recalcula desde el origen (solo el periodo que la carga genera ahora) y compara el
        // importe recalculado del apunte con el previsto en el log.
        private void RecalcularDoraemon(string apunte, int ejercicio, int periodo, string proyecto, string comentario, string previsto)
        {
            // Granel entries are recalculated with the EAR generator, everything else with the
            // loss/damage generator. Both are called with 0 and no period, which yields only the
            // period the load would generate now.
            bool ear = apunte != null && apunte.StartsWith("Granel");
            MainF.showMsg("Recalculando desde origen…", (int)MainForm.tiposMsg.Neutro, false);
            Task.Factory.StartNew(() =>
                ear ? MainF.conexionServidor.generarConsultasAnalitica_EAR(0)
                    : MainF.conexionServidor.generarConsultasAnalitica(0))
                .ContinueWith(t =>
                {
                    if (IsDisposed) return;
                    BeginInvoke((Action)(() =>
                    {
                        if (t.IsFaulted)
                        {
                            MainF.showMsg("Error recalculando: " + (t.Exception != null && t.Exception.InnerException != null ? t.Exception.InnerException.Message : "?"), (int)MainForm.tiposMsg.Error, true);
                            return;
                        }
                        DataTable origen = t.Result;
                        if (origen == null || origen.Rows.Count == 0)
                        {
                            MessageBox.Show("El origen no devolvió datos ahora mismo.", "Recalcular Doraemon", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                        // Only the first row's Ejercicio and NumeroPeriodo are read and compared
                        // with the entry's period.
                        int ejOrigen = Convert.ToInt32(origen.Rows[0]["Ejercicio"]);
                        int perOrigen = Convert.ToInt32(origen.Rows[0]["NumeroPeriodo"]);
                        // When the periods differ, the entry is historical and cannot be
                        // recalculated: the user is told, and nothing is compared.
                        if (ejOrigen != ejercicio || perOrigen != periodo)
                        {
                            MessageBox.Show("El recálculo desde origen solo está disponible para el periodo que la carga genera ahora (" + ejOrigen + "/" + perOrigen + ").\r\n\r\nEste apunte es de " + ejercicio + "/" + periodo + " (histórico); su origen (albaranes/consumos) ya no se recalcula.",
                                            "Recalcular Doraemon", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                        string recalculado = "(no encontrado en el origen actual)";
                        // A row matches when any column whose name starts with "comentario" equals
                        // the comment exactly (ordinal, case-sensitive). The first matching row
                        // ends the search.
                        foreach (DataRow r in origen.Rows)
                        {
                            bool coincide = false;
                            foreach (DataColumn c in origen.Columns)
                            {
                                if (c.ColumnName.StartsWith("comentario") && string.Equals(Convert.ToString(r[c]), comentario)) { coincide = true; break; }
                            }
                            if (!coincide) continue;
                            // For loss/damage only the loss amount column is read, not the
                            // irreparable one. If the column is absent, the "not found" text
                            // stays.
                            string colImp = ear ? "importe_salida_granel" : "importe_analitico_perdido_asiento";
                            if (origen.Columns.Contains(colImp)) recalculado = Convert.ToString(r[colImp]);
                            break;
                        }
                        MessageBox.Show("Comparación del apunte (" + ejercicio + "/" + periodo + "):\r\n\r\nImporte previsto (log):        " + previsto + "\r\nImporte recalculado (origen):  " + recalculado + "\r\n\r\nSi difieren, el origen cambió desde la carga; decide con eso qué lado prevalece.",
                                        "Recalcular Doraemon", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }));
                });
        }

        // Resalta celdas del histórico: Estado Falta (rojo)/Editado (naranja), y Faltan/Sin UID > 0 en rojo/naranja
        // para ver de un vistazo qué casar.
        private void FormatoHistorico(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Shared by both history grids for both result shapes; each branch returns, so a
            // column gets at most one style.
            DataGridView g = sender as DataGridView;
            if (g == null || e.RowIndex < 0 || e.ColumnIndex < 0) return;
            string col = g.Columns[e.ColumnIndex].Name;
            // Cerrado CERRADO / Fecha-distinta Sí
            if (col == "Cerrado" || col == "FechaDistinta")
            {
                if (Convert.ToString(e.Value) == "Sí")
                { e.CellStyle.ForeColor = System.Drawing.Color.FromArgb(200, 0, 0); e.CellStyle.Font = new System.Drawing.Font(g.Font, System.Drawing.FontStyle.Bold); }
                return;
            }
            // Estado Falta / Editado
            if (col == "Estado")
            {
                string v = Convert.ToString(e.Value);
                if (v == "Falta")
                { e.CellStyle.ForeColor = System.Drawing.Color.FromArgb(200, 0, 0); e.CellStyle.Font = new System.Drawing.Font(g.Font, System.Drawing.FontStyle.Bold); }
                else if (v == "Editado")
                { e.CellStyle.ForeColor = System.Drawing.Color.FromArgb(200, 110, 0); e.CellStyle.Font = new System.Drawing.Font(g.Font, System.Drawing.FontStyle.Bold); }
                return;
            }
            // Faltan (rojo) / Sin UID (naranja); 0 -> blanco (las filas de totales quedan en blanco)
            if (col == "Faltan" || col == "Sin UID")
            {
                // Non-numeric text also parses as 0 and is blanked. FormattingApplied tells the
                // grid to display the empty string as given.
                long n = 0; long.TryParse(Convert.ToString(e.Value), out n);
                if (n == 0) { e.Value = ""; e.FormattingApplied = true; return; }
                e.CellStyle.ForeColor = col == "Faltan" ? System.Drawing.Color.FromArgb(200, 0, 0) : System.Drawing.Color.FromArgb(200, 110, 0);
                e.CellStyle.Font = new System.Drawing.Font(g.Font, System.Drawing.FontStyle.Bold);
            }
        }

        // Tooltip por cabecera del histórico (que significa cada columna).
        private static readonly System.Collections.Generic.Dictionary<string, string> _tooltipsHist = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Ejercicio", "Año del asiento analítico." },
            { "Periodo", "Mes contable (1-12) del asiento." },
            { "Asientos", "Nº de asientos (filas del log) cargados en ese periodo." },
            { "Apuntes", "Nº de apuntes que DEBERÍAN estar en Sage (líneas con SQL/importe generado)." },
            { "En Sage", "Apuntes que EXISTEN en Sage, comprobado por su identidad (asiento+proyecto+comentario; comentario en granel). Es la comprobación fiable." },
            { "Faltan", "Apuntes que NO están en Sage (Apuntes − En Sage). Son los que hay que IMPUTAR. En blanco = 0 (correcto)." },
            { "Con UID", "Apuntes cuyo UID (AnalitPosicion) guardado en Doraemon es válido y existe en Sage: el enlace está bien." },
            { "Sin UID", "Apuntes que ESTÁN en Sage pero sin UID enlazado en Doraemon (Apuntes − Con UID). Conviene CASARLOS. En blanco = 0 (correcto)." }
        };

        /// <summary>
        /// Columns without an entry keep their current tooltip; names must match the column headers
        /// exactly as the server returns them.
        /// </summary>
        private void PonerTooltipsHistorico(DataGridView grid)
        {
            foreach (DataGridViewColumn c in grid.Columns)
            {
                string tip;
                if (_tooltipsHist.TryGetValue(c.Name, out tip)) c.ToolTipText = tip;
            }
        }

        // Combo de alcance (Último mes / 3 / 6 / 12 / A origen), reutilizable por cada grid.
        private ComboBox NuevoComboAlcance()
        {
            // The five items map by index to the arrays {1, 3, 6, 12, 0} used by the callers, so
            // their order has to stay in step with those arrays.
            ComboBox c = new ComboBox();
            c.DropDownStyle = ComboBoxStyle.DropDownList; c.Width = 170; c.Dock = DockStyle.Left; c.Margin = new Padding(4);
            c.Items.AddRange(new object[] { "Último mes", "Últimos 3 meses", "Últimos 6 meses", "Últimos 12 meses", "A origen (todo)" });
            c.SelectedIndex = 0;
            return c;
        }

        // Construye una pestaña de histórico: [Alcance][Verificar][Reparar UIDs][Reconciliar] + grid abajo. Lambdas en la llamada (parámetros
        // capturados correctamente), igual que el resto del archivo.
        private TabPage ConstruirTabHistorico(string titulo, DataGridView grid, ComboBox combo, Button btnVerificar, Button btnReparar = null, Button btnReconciliar = null)
        {
            // The grid is added before the bar, so the bar docks first at the top and the grid
            // fills the space below. Among the left-docked controls, later ones sit further left,
            // so left to right they read: label, combo, Verificar, Reparar, Reconciliar.
            TabPage tp = new TabPage(titulo);
            Label lbl = new Label(); lbl.Text = "Alcance:"; lbl.AutoSize = true; lbl.Dock = DockStyle.Left; lbl.Padding = new Padding(4, 10, 2, 0);
            Panel bar = new Panel(); bar.Dock = DockStyle.Top; bar.Height = 40; bar.Padding = new Padding(6);
            // Se acoplan de derecha a izquierda, así el GRID se queda DEBAJO de toda la barra.
            if (btnReconciliar != null) bar.Controls.Add(btnReconciliar);   // a la izquierda del Verificar
            if (btnReparar != null) bar.Controls.Add(btnReparar);   // a la izquierda del Verificar
            bar.Controls.Add(btnVerificar);
            bar.Controls.Add(combo); bar.Controls.Add(lbl);
            tp.Controls.Add(grid);
            tp.Controls.Add(bar);
            return tp;
        }

        // Reparar el casamiento por identidad: rellena los UID (AnalitPosicion) de Sage que
        // quedaron vacíos en el log (casando cada apunte por asiento+proyecto+comentario y los
        // importes con tolerancia), limitado al alcance elegido. NO escribe en Sage (solo el log).
        private void RepararCasamiento(string tipo)
        {
            // Same scope rule as verification, including the one-month fallback for an empty
            // selection.
            if (backgroundWorker1.IsBusy) { MainF.showMsg("Hay una carga en curso; espere a que termine.", (int)MainForm.tiposMsg.Aviso, true); return; }
            bool ear = string.Equals(tipo, "EAR", StringComparison.OrdinalIgnoreCase);
            ComboBox combo = ear ? comboAlcanceEAR : comboAlcancePerd;
            int[] meses = new int[] { 1, 3, 6, 12, 0 };
            int mesesAtras = meses[(combo.SelectedIndex < 0 ? 0 : combo.SelectedIndex)];
            string alc = mesesAtras > 0 ? "los últimos " + mesesAtras + " meses" : "TODO el histórico";
            if (MessageBox.Show("¿Reparar el casamiento (rellenar UIDs de Sage vacíos) de " + alc + "?\r\n\r\nSolo rellena por coincidencia INEQUÍVOCA contra el espejo de Sage; NO escribe en Sage (solo el log).",
                                "Reparar casamiento", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            SetBotones(false);
            MainF.showMsg("Reparando casamiento…", (int)MainForm.tiposMsg.Neutro, false);
            // casarUidsAnalitica returns a summary text that is shown as is. On success
            // VerificarEnGrid runs, so the history shows the updated counters; that call disables
            // the buttons again until its own result arrives.
            Task.Factory.StartNew(() => MainF.conexionServidor.casarUidsAnalitica(mesesAtras, tipo))
                .ContinueWith(t =>
                {
                    if (IsDisposed) return;
                    try
                    {
                        BeginInvoke((Action)(() =>
                        {
                            SetBotones(true);
                            if (t.IsFaulted)
                                MainF.showMsg("Error reparando casamiento: " + (t.Exception != null && t.Exception.InnerException != null ? t.Exception.InnerException.Message : "?"), (int)MainForm.tiposMsg.Error, true);
                            else
                            {
                                MainF.showMsg(t.Result, (int)MainForm.tiposMsg.Informacion, true);
                                // Refreshes the same history grid with the verification summary,
                                // replacing whatever reconciliation result it showed.
                                VerificarEnGrid(tipo);   // refresca el histórico con los contadores ya casados
                            }
                        }));
                    }
                    catch { }
                });
        }

        // Construye un DataGridView de solo lectura que ocupa su contenedor
        private DataGridView NuevoGrid()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                ScrollBars = ScrollBars.Both
            };
        }

        // Construye la vista previa de una pestaña (preliminar, no comprueba Sage) y
        // rellena su grid. ear=true → pestaña EAR; si no, Pérdida/Avería.
        // Bloquea/desbloquea los botones de acción mientras hay un proceso en curso (carga,
        // previsualización o reconciliación), para evitar dobles clics y procesos solapados.
        private void SetBotones(bool enabled)
        {
            // Only the buttons registered at the end of ConstruirUI are toggled; an error on a
            // disposed control is ignored.
            foreach (Control c in _botonesAccion)
            {
                try { c.Enabled = enabled; } catch { }
            }
        }

        private void PreviewEnGrid(bool ear)
        {
            if (backgroundWorker1.IsBusy)
            { MainF.showMsg("Hay una carga en curso; espere a que termine.", (int)MainForm.tiposMsg.Aviso, true); return; }
            // Buttons are re-enabled in the continuation, whether the generation succeeded or
            // failed.
            SetBotones(false);   // se reactiva en el ContinueWith
            MainF.showMsg("Generando previsualización…", (int)MainForm.tiposMsg.Neutro, false);
            DataGridView grid = ear ? gridEAR : gridStd;
            // Argument 0 with no period produces the pending preview. The returned table feeds the
            // grid, the cached preview, the subtotals and the no-SQL marking.
            Task.Factory.StartNew(() =>
                ear ? MainF.conexionServidor.generarConsultasAnalitica_EAR(0)
                    : MainF.conexionServidor.generarConsultasAnalitica(0))
                .ContinueWith(t =>
                {
                    if (IsDisposed) return;
                    try
                    {
                        BeginInvoke((Action)(() =>
                        {
                            SetBotones(true);
                            if (t.IsFaulted)
                                MainF.showMsg("Error generando previsualización: " + (t.Exception != null && t.Exception.InnerException != null ? t.Exception.InnerException.Message : "?"), (int)MainForm.tiposMsg.Error, true);
                            else
                            {
                                grid.DataSource = t.Result;
                                // Cached for DepurarAsuntos, whose loss/damage diagnostic reads
                                // _lastPrevStd.
                                if (ear) _lastPrevEAR = t.Result; else _lastPrevStd = t.Result;
                                // ---- Subtotales por proyecto de la previsualización (columna lateral)
                                decimal totPrev;
                                DataTable subs = SubtotalesPorProyecto(t.Result, ear, out totPrev);
                                DataGridView subGrid = ear ? gridSubEAR : gridSubStd;
                                Label lblTot = ear ? lblTotEAR : lblTotStd;
                                if (subGrid != null) subGrid.DataSource = subs;
                                // Marking has to follow binding, because it walks the grid rows
                                // created by the new data source.
                                int nsa = MarcarSinAsunto(grid, t.Result);
                                // botón Depurar de la pestaña: se activa SIEMPRE tras la previsualización.
                                Button btnDepC = ear ? btnDepEAR : btnDepStd;
                                if (btnDepC != null)
                                {
                                    btnDepC.Enabled = true;
                                    // Example: with 3 marked rows the button reads "Depurar
                                    // asuntos… (3 sin SQL)"; with none it keeps the plain text.
                                    btnDepC.Text = nsa > 0 ? "Depurar asuntos… (" + nsa + " sin SQL)" : "Depurar asuntos…";
                                }
                                if (lblTot != null)
                                {
                                    // Example: 3 rows totalling 125.456 over 2 projects, one of
                                    // them without asunto, give "Total: 125.46 · 3 asientos, 2
                                    // proyectos · ⚠ 1 SIN ASUNTO" in red.
                                    lblTot.Text = "Total: " + Math.Round(totPrev, 2) + "   ·   " + t.Result.Rows.Count + " asientos, " + subs.Rows.Count + " proyectos" + (nsa > 0 ? "   ·   ⚠ " + nsa + " SIN ASUNTO" : "");
                                    lblTot.ForeColor = nsa > 0 ? System.Drawing.Color.FromArgb(200, 0, 0) : System.Drawing.SystemColors.ControlText;
                                    if (ear)
                                    {
                                        try
                                        {
                                            // The product-type totals come from a separate server
                                            // query, not from the preview rows. Types starting
                                            // with "EPI" or "Consumible" (case-insensitive) are
                                            // split out and the rest summed as others; any failure
                                            // just leaves the second line off.
                                            DataTable tipos = MainF.conexionServidor.getTotalesTipoProductoGranel();
                                            decimal tEpi = 0, tCon = 0, tOtr = 0;
                                            foreach (DataRow tr in tipos.Rows)
                                            {
                                                string tp = Convert.ToString(tr["Tipo"]);
                                                decimal imp = 0; try { imp = Convert.ToDecimal(tr["Importe"]); } catch { }
                                                if (tp.StartsWith("EPI", StringComparison.OrdinalIgnoreCase)) tEpi += imp;
                                                else if (tp.StartsWith("Consumible", StringComparison.OrdinalIgnoreCase)) tCon += imp;
                                                else tOtr += imp;
                                            }
                                            lblTot.Text += "\r\nEPIs: " + Math.Round(tEpi, 2) + "   ·   Consumibles: " + Math.Round(tCon, 2) + "   ·   Otros: " + Math.Round(tOtr, 2);
                                        }
                                        catch { }
                                    }
                                }
                                if (nsa > 0)
                                    MainF.showMsg("Previsualización: " + t.Result.Rows.Count + " asiento(s); ⚠ " + nsa + " SIN asunto resuelto (no se generará su SQL — depúralos en intranet antes de cargar).", (int)MainForm.tiposMsg.Aviso, true);
                                else
                                    MainF.showMsg("Previsualización: " + t.Result.Rows.Count + " asiento(s) pendiente(s). Todos con asunto resuelto.", (int)MainForm.tiposMsg.Informacion, true);
                            }
                        }));
                    }
                    catch { }
                });
        }

        // Marca en rosa toda fila cuyo asiento analítico no generaría SQL (sentencia vacía).
        // Devuelve cuántas filas quedaron sin SQL.
        private int MarcarSinAsunto(DataGridView grid, DataTable data)
        {
            if (grid == null || data == null) return 0;
            // ¿sin-SQL?
            //  · si la previsualización trae sq_final -> sq_final vacío.
            //  · si no                                -> CodigoProyecto vacío.
            bool tieneSq = data.Columns.Contains("sq_final");
            bool tieneProy = data.Columns.Contains("CodigoProyecto");
            // Without either indicator column nothing can be judged, so no row is marked and 0 is
            // returned.
            if (!tieneSq && !tieneProy) return 0;
            string colComent = data.Columns.Contains("comentario_salida_granel") ? "comentario_salida_granel"
                             : (data.Columns.Contains("comentario_perdido_asiento") ? "comentario_perdido_asiento" : null);
            int n = 0;
            System.Collections.Generic.List<string> detallesLog = new System.Collections.Generic.List<string>();   // motivo de cada una, para el log
            foreach (DataGridViewRow gr in grid.Rows)
            {
                // Only rows bound to a DataRowView are inspected.
                if (gr.IsNewRow || !(gr.DataBoundItem is DataRowView)) continue;
                DataRow d = ((DataRowView)gr.DataBoundItem).Row;
                bool faltaNoGenera = tieneSq
                    ? string.IsNullOrWhiteSpace(Convert.ToString(d["sq_final"]))
                    : string.IsNullOrWhiteSpace(Convert.ToString(d["CodigoProyecto"]));
                if (faltaNoGenera)
                {
                    // The count n includes every marked row, even past the 200-line limit on log
                    // details.
                    gr.DefaultCellStyle.BackColor = System.Drawing.Color.MistyRose;
                    n++;
                    string proy = tieneProy ? Convert.ToString(d["CodigoProyecto"]) : "";
                    string com = (colComent != null) ? Convert.ToString(d[colComent]) : "";
                    if (detallesLog.Count < 200)   // máx. 200 líneas: un mes malo puede tener cientos y ahogaría el log
                        detallesLog.Add((string.IsNullOrWhiteSpace(com) ? "(comentario vacío)" : com)
                                        + (string.IsNullOrWhiteSpace(proy) ? "  [proyecto vacío]" : "  [proy " + proy + "]"));
                }
            }
            if (n > 0)
            {
                AppendLog("⚠ " + n + " apunte(s) que NO generan SQL (asunto sin resolver) — no se insertarán. Depurar el asunto en intranet:");
                foreach (string d in detallesLog) AppendLog("    · " + d);
                // Example: 250 rows without SQL log 200 detail lines and then "… (50 más)".
                if (n > detallesLog.Count) AppendLog("    · … (" + (n - detallesLog.Count) + " más)");
            }
            return n;
        }


        #endregion

        private void ConstruirUI()
        {
            // ---------- Pestañas ----------
            tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;

            gridEAR = NuevoGrid();
            TabPage tabEAR = new TabPage("EPIs y Consumibles Alta Rotación");
            tabEAR.Controls.Add(gridEAR);
            // Each preview tab adds its Fill grid first and the right-docked subtotal panel
            // second, so the panel docks on the right edge and the grid fills the rest.
            tabEAR.Controls.Add(ConstruirPanelSubtotales(true));   // columna lateral: subtotales por proyecto (EAR)

            gridStd = NuevoGrid();
            TabPage tabStd = new TabPage("Pérdida/Avería Herramientas");
            tabStd.Controls.Add(gridStd);
            tabStd.Controls.Add(ConstruirPanelSubtotales(false));  // columna lateral: subtotales por proyecto (PERD)

            gridHistEAR = NuevoGrid();
            // resalta Falta / Faltan>0 / Sin UID>0 / Editado y deja en blanco los 0
            gridHistEAR.CellFormatting += FormatoHistorico;
            // Double-click opens the comparison only for reconciliation rows, because
            // ReconGridDobleClic requires the Estado column.
            gridHistEAR.CellDoubleClick += ReconGridDobleClic;
            comboAlcanceEAR = NuevoComboAlcance();
            // VERIFICAR: contador POR PERIODO (Doraemon vs Sage por identidad). La pestaña
            // sirve para verificar Y completar el cierre mensual.
            Button btnVerEAR = new Button();
            btnVerEAR.Text = "Verificar contra Sage"; btnVerEAR.AutoSize = true; btnVerEAR.Dock = DockStyle.Left; btnVerEAR.Margin = new Padding(4);
            // The EAR history passes the type string "EAR", the same string DoWork uses for that
            // variant.
            btnVerEAR.Click += delegate { VerificarEnGrid("EAR"); };
            // CASAR (por identidad): rellena los UID de Sage vacíos en el log. No escribe en Sage.
            Button btnCasarEAR = new Button();
            btnCasarEAR.Text = "Reparar casamiento (UIDs)"; btnCasarEAR.AutoSize = true; btnCasarEAR.Dock = DockStyle.Left; btnCasarEAR.Margin = new Padding(4);
            btnCasarEAR.Click += delegate { RepararCasamiento("EAR"); };
            // RECONCILIAR: muestra los apuntes que FALTAN en Sage o están EDITADOS.
            Button btnReconEAR = new Button();
            btnReconEAR.Text = "Reconciliar (faltan/editados)"; btnReconEAR.AutoSize = true; btnReconEAR.Dock = DockStyle.Left; btnReconEAR.Margin = new Padding(4);
            btnReconEAR.Click += delegate { ReconciliarEnGrid("EAR"); };
            TabPage tabHistEAR = ConstruirTabHistorico("Histórico EPIs y Consumibles", gridHistEAR, comboAlcanceEAR, btnVerEAR, btnCasarEAR, btnReconEAR);

            gridHistPerd = NuevoGrid();
            gridHistPerd.CellFormatting += FormatoHistorico; gridHistPerd.CellDoubleClick += ReconGridDobleClic;
            comboAlcancePerd = NuevoComboAlcance();
            Button btnVerPerd = new Button();
            btnVerPerd.Text = "Verificar contra Sage"; btnVerPerd.AutoSize = true; btnVerPerd.Dock = DockStyle.Left; btnVerPerd.Margin = new Padding(4);
            // The loss/damage history uses the type string "PERDIDAS", the same string DoWork uses
            // for that variant.
            btnVerPerd.Click += delegate { VerificarEnGrid("PERDIDAS"); };
            Button btnCasarPerd = new Button();
            btnCasarPerd.Text = "Reparar casamiento (UIDs)"; btnCasarPerd.AutoSize = true; btnCasarPerd.Dock = DockStyle.Left; btnCasarPerd.Margin = new Padding(4);
            btnCasarPerd.Click += delegate { RepararCasamiento("PERDIDAS"); };
            Button btnReconPerd = new Button();
            btnReconPerd.Text = "Reconciliar (faltan/editados)"; btnReconPerd.AutoSize = true; btnReconPerd.Dock = DockStyle.Left; btnReconPerd.Margin = new Padding(4);
            btnReconPerd.Click += delegate { ReconciliarEnGrid("PERDIDAS"); };
            TabPage tabHistPerd = ConstruirTabHistorico("Histórico Pérdida/Avería", gridHistPerd, comboAlcancePerd, btnVerPerd, btnCasarPerd, btnReconPerd);

            tabs.TabPages.Add(tabEAR);
            tabs.TabPages.Add(tabStd);
            tabs.TabPages.Add(tabHistEAR);
            tabs.TabPages.Add(tabHistPerd);

            // botón global "Refrescar": recalcula la PREVISUALIZACIÓN de la pestaña visible
            // (EAR o Pérdida/Avería) y vuelve a ponderar, así se ven al momento los
            // comentarios/proyectos recién corregidos. No bloquea la ventana.
            btnRefrescar = new Button();
            btnRefrescar.Text = "Refrescar pendiente";
            btnRefrescar.AutoSize = true;
            btnRefrescar.Click += delegate
            {
                // Index 0 gives the EAR preview and any other index the loss/damage one; on
                // history tabs the button is hidden by OnTabChanged.
                if (!backgroundWorker1.IsBusy)
                    PreviewEnGrid(tabs.SelectedIndex == 0);
            };
            // Added straight to this control rather than to a panel, so it can sit over the tab
            // strip by absolute position.
            Controls.Add(btnRefrescar);

            // ---------- Área inferior ----------
            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 92;
            bottom.Padding = new Padding(4);

            // Checklist de fases a la izquierda; progreso y botones al centro.
            if (pasos.Parent != null) pasos.Parent.Controls.Remove(pasos);
            // The designer added pasos directly to this control; it is detached and moved into the
            // bottom panel, docked on the left.
            pasos.Dock = DockStyle.Left;
            pasos.Width = 380;

            Panel center = new Panel();
            center.Dock = DockStyle.Fill;
            center.Padding = new Padding(6, 0, 0, 0);

            // barra de progreso arriba
            // Rellena todo el ancho del centro (la barra y el resultado ya caben dentro,
            // sin solaparse, y se usa el espacio para la barra en vez de en blanco a la derecha).
            Panel topStrip = new Panel();
            topStrip.Dock = DockStyle.Top;
            topStrip.Height = 28;
            topStrip.Padding = new Padding(0, 0, 2, 0);
            // Same detach-and-reparent pattern for the designer's progress bar, and below for the
            // start button and the result label.
            if (progressBarCargaSage.Parent != null) progressBarCargaSage.Parent.Controls.Remove(progressBarCargaSage);
            progressBarCargaSage.Dock = DockStyle.Fill;
            topStrip.Controls.Add(progressBarCargaSage);

            // ---------- Barra inferior: MISMA línea ----------
            // [Iniciar][Cancelar] a la izquierda; [Copiar log] y el resultado a la derecha.
            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 36;
            buttons.Padding = new Padding(0, 4, 0, 0);
            if (iniciar_carga.Parent != null) iniciar_carga.Parent.Controls.Remove(iniciar_carga);
            iniciar_carga.Text = "Cargar EPIs y Consumibles Alta Rotación";   // variante por defecto (pestaña EAR)
            // Tag "EAR" matches the default first tab; OnTabChanged keeps text and tag in step
            // after that.
            iniciar_carga.Tag = "EAR";                 // pestaña visible por defecto
            iniciar_carga.AutoSize = true;
            iniciar_carga.Dock = DockStyle.Left;
            iniciar_carga.Margin = new Padding(2);

            btnCancelar = new Button();
            btnCancelar.Text = "Cancelar";
            btnCancelar.AutoSize = true;
            btnCancelar.Dock = DockStyle.Left;
            btnCancelar.Enabled = false;
            btnCancelar.Margin = new Padding(2);
            // Cancelling only goes through CancelarCarga, which asks for confirmation first.
            btnCancelar.Click += delegate { CancelarCarga(); };

            // Copiar el log al portapapeles (no todo el texto cabe a la vista; sirve para
            // poder auditar una carga entera).
            Button btnCopiarLog = new Button();
            btnCopiarLog.Text = "Copiar log"; btnCopiarLog.AutoSize = true; btnCopiarLog.Dock = DockStyle.Right;
            // Copies the whole log text, including lines scrolled out of view.
            btnCopiarLog.Click += delegate { CopiarTexto(logDetalle.Text); };

            // resultado a la derecha (dentro de la barra inferior, reducido y pegado al borde
            // para no tapar el botón "Copiar log" ni los contadores del log)
            if (resultLabel.Parent != null) resultLabel.Parent.Controls.Remove(resultLabel);
            resultLabel.Dock = DockStyle.Right; resultLabel.AutoSize = false; resultLabel.Width = 210;
            resultLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // resultado + copiar derecha; cancelar + iniciar izquierda;
            // el progreso queda ENCIMA, en una franja propia.
            buttons.Controls.Add(resultLabel);
            buttons.Controls.Add(btnCopiarLog);
            buttons.Controls.Add(btnCancelar);
            buttons.Controls.Add(iniciar_carga);

            // The top strip (progress) and the bottom row (buttons) both dock inside center; any
            // height left between them stays empty.
            center.Controls.Add(topStrip);     // topStrip un poco por encima…
            center.Controls.Add(buttons);      // …de buttons (Dock=Bottom)

            // ======== Barra inferior: pasos (izda) + (progreso arriba / botones abajo) (centro) ========
            bottom.Controls.Add(center);
            // pasos is added after center, so it docks on the left first and center fills the
            // remainder.
            bottom.Controls.Add(pasos);

            // ---------- Log del proceso: justo BAJO los botones ----------
            // Se ancla debajo de la barra inferior y ocupa el hueco hasta abajo: pasos,
            // progreso y log se ven enteros en una ventana pequeña y no se solapan.
            Panel logPanel = new Panel();
            logPanel.Dock = DockStyle.Bottom;
            logPanel.Height = 260;
            logDetalle = new TextBox();
            logDetalle.Dock = DockStyle.Fill;
            logDetalle.Multiline = true;
            logDetalle.ReadOnly = true;
            logDetalle.ScrollBars = ScrollBars.Vertical;
            logDetalle.WordWrap = false;
            logDetalle.Font = new System.Drawing.Font("Consolas", 8.5f);
            logDetalle.BackColor = System.Drawing.Color.FromArgb(250, 250, 250);
            logPanel.Controls.Add(logDetalle);

            // Tabs fill, then the bottom panel and the log panel are added. The last added docks
            // first, so the log sits at the very bottom, the bottom panel above it, and the tabs
            // take the rest.
            Controls.Add(tabs);
            Controls.Add(bottom);
            Controls.Add(logPanel);
            // El refrescar se ancla arriba-derecha y debe verse por encima de las pestañas.
            btnRefrescar.BringToFront();
            // Position is recomputed on every resize; the call below places the button once the
            // layout exists.
            SizeChanged += delegate { PosicionarRefrescar(); };
            tabs.SelectedIndexChanged += delegate { OnTabChanged(); };
            // This first call also starts the EAR preview in the background.
            OnTabChanged();        // estado inicial según la pestaña visible
            PosicionarRefrescar();

            // ---------- Tooltips (descripción de cada control al pasar el ratón) ----------
            ttHist = new ToolTip();
            ttHist.ShowAlways = true; ttHist.InitialDelay = 350; ttHist.ReshowDelay = 100; ttHist.AutoPopDelay = 30000;
            // explicación de cada opción del rejón de verificación (EAR y Pérdida/Avería)
            string verTip = "Cuenta por periodo cuántos apuntes deberían estar, cuántos están en Sage (por identidad), cuántos con UID enlazado y cuántos faltan/sin UID. Solo lectura.";
            string casarTip = "Rellena en el LOG los UID (AnalitPosicion) de Sage que quedaron vacíos, casando por identidad SOLO cuando la coincidencia es única (deja las ambiguas). NO escribe en Sage.";
            string reconTip = "Compara apunte a apunte lo PREVISTO contra Sage y lista los que FALTAN (no están) o están EDITADOS (importe distinto). Doble-clic en una fila para cotejar y resolver.";
            ttHist.SetToolTip(btnVerEAR, verTip);
            ttHist.SetToolTip(btnVerPerd, verTip);
            ttHist.SetToolTip(btnCasarEAR, casarTip);
            ttHist.SetToolTip(btnCasarPerd, casarTip);
            ttHist.SetToolTip(btnReconEAR, reconTip);
            ttHist.SetToolTip(btnReconPerd, reconTip);
            ttHist.SetToolTip(btnRefrescar, "Vuelve a calcular y previsualizar lo pendiente de cargar de esta pestaña (con sus subtotales por proyecto).");
            ttHist.SetToolTip(btnCancelar, "Detiene la carga en curso tras el asiento actual.");
            ttHist.SetToolTip(btnCopiarLog, "Copia todo el log de avance al portapapeles.");
            // Buttons inside dialogs and the subtotal panels' Depurar and Gestionar buttons are
            // not registered here, so SetBotones leaves them usable during a load.
            _botonesAccion.Clear();
            _botonesAccion.AddRange(new Control[]
            {
                iniciar_carga, btnRefrescar,
                btnVerEAR, btnCasarEAR, btnReconEAR,
                btnVerPerd, btnCasarPerd, btnReconPerd
            });
        }

        // Columna lateral de subtotales por PROYECTO de la previsualización (pestaña EAR o
        // PERD): una tabla CodigoProyecto|Apuntes|Importe + el total abajo. Se rellena tras
        // generar la previsualización; ambos destinos (origen + contrapartida) llevan el
        // proyecto, así que el total corresponde al asiento completo.
        private Panel ConstruirPanelSubtotales(bool ear)
        {
            // The created grid, total label and Depurar button are stored in the EAR or
            // loss/damage fields, so PreviewEnGrid can fill them later.
            Panel panel = new Panel();
            panel.Dock = DockStyle.Right; panel.Width = 340; panel.Padding = new Padding(4);

            Label lblTitulo = new Label();
            lblTitulo.Dock = DockStyle.Top; lblTitulo.Height = 22;
            lblTitulo.Text = "Subtotales por Proyecto (imputación)";
            lblTitulo.Font = new System.Drawing.Font("Segoe UI", 8.5f, System.Drawing.FontStyle.Bold);

            Label lblTot = new Label();
            lblTot.Dock = DockStyle.Bottom; lblTot.Height = 46;
            lblTot.Text = "Total: —";
            lblTot.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold);
            lblTot.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            Button btnDep = new Button();
            btnDep.Dock = DockStyle.Bottom; btnDep.Height = 28; btnDep.Text = "Depurar asuntos…"; btnDep.Enabled = false; btnDep.Margin = new Padding(2);
            // Depurar passes this panel's variant; Gestionar opens the same analytic management
            // dialog from either tab.
            btnDep.Click += delegate { DepurarAsuntos(ear); };

            Button btnGestion = new Button();
            btnGestion.Dock = DockStyle.Bottom; btnGestion.Height = 26; btnGestion.Text = "Gestionar asuntos analíticos…"; btnGestion.Margin = new Padding(2);
            btnGestion.Click += delegate { AbrirGestionAsuntos(); };

            DataGridView grid = NuevoGrid();
            if (ear) { gridSubEAR = grid; lblTotEAR = lblTot; btnDepEAR = btnDep; }
            else     { gridSubStd = grid; lblTotStd = lblTot; btnDepStd = btnDep; }

            // Fill grid first, then the bottom buttons and label, then the title. Among
            // bottom-docked controls the later one sits lower: total label at the bottom,
            // Gestionar above it, Depurar above that.
            panel.Controls.Add(grid);
            panel.Controls.Add(btnDep);
            panel.Controls.Add(btnGestion);
            panel.Controls.Add(lblTot);
            panel.Controls.Add(lblTitulo);
            return panel;
        }

        // --- subtotales por proyecto a partir de la previsualización (carga solo los pendientes de la misma forma) ---
        private static decimal ImporteFila(DataRow row, bool ear)
        {
            // EAR rows take one amount column; loss/damage rows add both the loss and the
            // irreparable columns. Missing columns are skipped.
            decimal s = 0;
            string[] cols = ear ? new[] { "importe_salida_granel" }
                                : new[] { "importe_analitico_perdido_asiento", "importe_analitico_irreparable_asiento" };
            foreach (string c in cols)
            {
                if (!row.Table.Columns.Contains(c)) continue;
                decimal v;
                string txt = Convert.ToString(row[c]);
                // Commas become dots and the text is parsed with the invariant culture, so "12,50"
                // adds 12.50. Text that still does not parse adds nothing.
                if (decimal.TryParse((txt ?? "").Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out v)) s += v;
            }
            return s;
        }
        private DataTable SubtotalesPorProyecto(DataTable src, bool ear, out decimal total)
        {
            // total is the unrounded sum over all rows, including rows whose project is empty.
            total = 0;
            DataTable d = new DataTable();
            d.Columns.Add("CodigoProyecto", typeof(string));
            d.Columns.Add("Apuntes", typeof(int));
            d.Columns.Add("Importe", typeof(decimal));
            if (src == null || !src.Columns.Contains("CodigoProyecto")) return d;
            // Per project, slot 0 accumulates the amount and slot 1 the row count. A null project
            // reads as an empty string and is grouped under that key like any other.
            Dictionary<string, decimal[]> acum = new Dictionary<string, decimal[]>();
            foreach (DataRow r in src.Rows)
            {
                string pr = Convert.ToString(r["CodigoProyecto"]);
                decimal imp = ImporteFila(r, ear);
                if (!acum.ContainsKey(pr)) acum[pr] = new decimal[] { 0, 0 };
                acum[pr][0] += imp; acum[pr][1] += 1; total += imp;
            }
            foreach (KeyValuePair<string, decimal[]> kv in acum) d.Rows.Add(kv.Key, (int)kv.Value[1], Math.Round(kv.Value[0], 2));
            // Sorting through DefaultView and ToTable returns a new table ordered by amount,
            // largest first. Example: P1 10, P1 5, P2 20 give P2 (1 entry, 20) then P1 (2 entries,
            // 15), with total 35.
            d.DefaultView.Sort = "Importe DESC";
            return d.DefaultView.ToTable();
        }

        private void PosicionarRefrescar()
        {
            if (btnRefrescar == null) return;
            // Right-aligned with a 10-pixel margin and 2 pixels from the top; Math.Max keeps x at
            // 0 when the control is narrower than the button.
            btnRefrescar.Location = new System.Drawing.Point(Math.Max(0, ClientSize.Width - btnRefrescar.Width - 10), 2);
        }

        private void OnTabChanged()
        {
            // Pasos + barra + botones SIEMPRE visibles (comunes a todas las pestañas);
            // botón Refrescar y Iniciar sí dependen de pestaña (histórico: solo su botón).
            if (tabs == null || iniciar_carga == null) return;
            // History tabs hide the start and refresh buttons. The two preview tabs set text and
            // tag and regenerate their preview when no load is running, so every switch to a
            // preview tab recalculates it.
            int idx = tabs.SelectedIndex;
            if (idx == 0)           // EPIs y Consumibles EAR
            {
                iniciar_carga.Text = "Cargar EPIs y Consumibles Alta Rotación"; iniciar_carga.Tag = "EAR";
                iniciar_carga.Visible = true; iniciar_carga.Enabled = !backgroundWorker1.IsBusy;
                if (btnRefrescar != null) btnRefrescar.Visible = true;
                if (!backgroundWorker1.IsBusy) PreviewEnGrid(true);
            }
            else if (idx == 1)      // PerdAver
            {
                iniciar_carga.Text = "Cargar Pérdidas/Averías Herramientas"; iniciar_carga.Tag = "STD";
                iniciar_carga.Visible = true; iniciar_carga.Enabled = !backgroundWorker1.IsBusy;
                if (btnRefrescar != null) btnRefrescar.Visible = true;
                if (!backgroundWorker1.IsBusy) PreviewEnGrid(false);
            }
            else
            {
                // Histórico: sin botón de carga ni refrescar de pendiente.
                iniciar_carga.Visible = false;
                if (btnRefrescar != null) btnRefrescar.Visible = false;
            }
            // los pasos y el log (DockStyle.Left/Bottom) son independientes de pestaña: siempre visibles
        }

        // Copia un texto al portapapeles (no todo el log cabe a la vista).
        private void CopiarTexto(string t)
        {
            // Empty text is skipped without a message; clipboard errors are swallowed.
            try { if (!string.IsNullOrEmpty(t)) { Clipboard.SetText(t); MainF.showMsg("Copiado al portapapeles.", (int)MainForm.tiposMsg.Informacion, true); } }
            catch { }
        }

        // Cancela la carga en curso (se detiene tras el asiento actual; el motor hace rollback).
        private void CancelarCarga()
        {
            // Only requests cancellation: the worker notices it in the next Cargar progress
            // callback and throws OperationCanceledException, which DoWork turns into e.Cancel.
            if (!backgroundWorker1.IsBusy) return;
            if (MessageBox.Show("¿Cancelar la carga en curso? Se detendrá tras el asiento actual.", "Cancelar", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            try { backgroundWorker1.CancelAsync(); } catch { }
            // Disabled after the request so it cannot be confirmed twice; RunWorkerCompleted
            // disables it again in any case.
            if (btnCancelar != null) btnCancelar.Enabled = false;
            MainF.showMsg("Cancelando… se detendrá tras el asiento en curso.", (int)MainForm.tiposMsg.Aviso, false);
        }

        // Lanza la carga en segundo plano. ear=true → EPIs/Consumibles; si no, Pérdida/Avería.
        private void LanzarCarga(bool ear)
        {
            // usarEAR is set before RunWorkerAsync, because DoWork reads it on the worker thread
            // to choose the variant.
            if (backgroundWorker1.IsBusy) return;
            usarEAR = ear;
            _progTotal = 0;
            _progIdx = 0;
            resultLabel.Text = "";
            // Steps and progress are reset so the checklist and bar reflect only this run.
            for (int k = 0; k < pasos.Items.Count; k++) pasos.SetItemChecked(k, false);
            progressBarCargaSage.Value = 0;
            // CancelAsync throws InvalidOperationException unless cancellation support is on, so
            // it is enabled before every run.
            backgroundWorker1.WorkerSupportsCancellation = true;
            SetBotones(false);
            if (btnCancelar != null) btnCancelar.Enabled = true;
            backgroundWorker1.RunWorkerAsync();
        }

        private void ConfigurarTooltips()
        {
            tooltips = new ToolTip();
            tooltips.ShowAlways = true; tooltips.InitialDelay = 400; tooltips.ReshowDelay = 100; tooltips.AutoPopDelay = 30000;
            tooltips.SetToolTip(iniciar_carga, "Carga la analítica de EPIs y consumibles RETIRADOS por el personal en los almacenes, imputándolos a cada asunto contra su asunto analítico.\r\nEl botón cambia según la pestaña: EPIs/consumibles de alta rotación (EAR) o PÉRDIDA y AVERÍA IRREPARABLE de herramientas (cuentas GE7/PERD y GE7/AV).\r\n(Proceso por pasos en segundo plano; se puede cancelar.)");
        }

        private void iniciar_carga_Click(object sender, EventArgs e)
        {
            // Any tag other than "STD", including null, starts the EAR variant.
            LanzarCarga(iniciar_carga.Tag as string != "STD");
        }

        // Avance de la carga: marca la fase, mueve la barra, muestra la ETA de la fase 3
        // y vuelca al log el texto que acompaña al progreso.
        private void backgroundWorker1_ProgressChanged_1(object sender, ProgressChangedEventArgs e)
        {
            // Percentage bands map to steps: 10–29 step 1, 30–49 step 2, 50–89 step 3, and
            // anything else (below 10, or 90 and above) step 4. Example: the cancellation message
            // at 50 ticks step 3, and per-entry reports during phase 3 run from 50 to 89.
            if (e.ProgressPercentage >= 10 && e.ProgressPercentage < 30) pasos.SetItemChecked(0, true);
            else if (e.ProgressPercentage >= 30 && e.ProgressPercentage < 50) pasos.SetItemChecked(1, true);
            else if (e.ProgressPercentage >= 50 && e.ProgressPercentage < 90) pasos.SetItemChecked(2, true);
            else pasos.SetItemChecked(3, true);

            int pct = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            progressBarCargaSage.Value = pct;
            // ETA is the number of entries left times the average seconds per entry so far.
            // Example: 30 s elapsed at entry 10 of 40 gives 3 s each and 30 entries left, so 90 s,
            // shown as 01:30.
            if (_progTotal > 0 && _progIdx > 0 && _progSw != null)
            {
                double segPorAsiento = _progSw.Elapsed.TotalSeconds / _progIdx;
                int restantes = (int)Math.Round((_progTotal - _progIdx) * segPorAsiento);
                if (restantes < 0) restantes = 0;
                resultLabel.Text = "Fase 3: " + _progIdx + "/" + _progTotal + "  ·  ETA " + TimeSpan.FromSeconds(restantes).ToString("mm\\:ss");
            }
            else
            {
                // Outside phase 3 the counters are zero (DoWork resets them in its finally block),
                // and only the percentage is shown.
                resultLabel.Text = pct + "%";
            }
            // Reports without text, such as the per-entry ones, only move the bar and update the
            // label.
            string linea = e.UserState as string;
            if (!string.IsNullOrEmpty(linea) && logDetalle != null)
                logDetalle.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + linea + Environment.NewLine);
        }

        // Primeros 8 caracteres de un UID (o "-" si no hay).
        private static string Uid8(object o)
        {
            // Example: null or empty gives "-", "abc" stays "abc", and a 36-character UID shows
            // its first 8 characters.
            string s = o == null ? "" : o.ToString();
            return string.IsNullOrEmpty(s) ? "-" : (s.Length > 8 ? s.Substring(0, 8) : s);
        }

        // Carga en 4 pasos con el motor: plan del mes anterior, pre-check de asuntos,
        // inserción en Sage (transacción única, cancelable) y verificación.
        private void backgroundWorker1_DoWork_1(object sender, DoWorkEventArgs e)
        {
            // A fresh Importaciones is built on every run and replaces the shared one, using the
            // connection id from configuration (default 1).
            int idConexion = MainF.conexionServidor.getConfigAppInt("carga_analitica_id_conexion", 1);
            MainF.importaciones = new ImportadorBD.Logica.Importaciones(MainF.conexionServidor, idConexion);
            // A failed connection is thrown, so RunWorkerCompleted receives it in e.Error.
            if (!conectarDestino())
                throw new InvalidOperationException("No se pudo conectar a SAGE (conexión " + idConexion + ").");

            BackgroundWorker worker = sender as BackgroundWorker;
            string tipo = usarEAR ? "EAR" : "PERDIDAS";
            int ejercicio, periodo;
            // The load always targets the month before the current one, as computed by
            // CargaAnaliticaMotor.MesAnterior.
            CargaAnaliticaMotor.MesAnterior(out ejercicio, out periodo);
            CargaAnaliticaMotor motor = new CargaAnaliticaMotor(MainF.conexionServidor, MainF.importaciones);

            worker.ReportProgress(10, "Paso 1: generando plan " + ejercicio + "/" + periodo + " (" + (usarEAR ? "EAR" : "Pérdida/Avería") + ") con las reglas vigentes…");
            // Plan messages are forwarded at 15%, so they tick step 1 and land in the log.
            CargaAnaliticaMotor.Resultado plan = motor.GenerarPlan(tipo, ejercicio, periodo, (string m) => worker.ReportProgress(15, "   " + m));
            worker.ReportProgress(25, "Paso 1: " + plan.Mensaje);
            // A failed step stores its Resultado in e.Result and returns normally;
            // RunWorkerCompleted then shows its message or its list of missing projects.
            if (!plan.Ok) { e.Result = plan; return; }

            worker.ReportProgress(30, "Paso 2: comprobando los asuntos del plan contra SAGE…");
            CargaAnaliticaMotor.Resultado check = motor.PreCheckAsuntos(tipo, ejercicio, periodo);
            worker.ReportProgress(45, "Paso 2: " + check.Mensaje);
            if (!check.Ok) { e.Result = check; return; }

            worker.ReportProgress(50, "Paso 3: insertando en SAGE (transacción única, contador reservado dentro de la transacción)…");
            _progSw = System.Diagnostics.Stopwatch.StartNew();
            CargaAnaliticaMotor.Resultado carga;
            try
            {
                carga = motor.Cargar(tipo, ejercicio, periodo, false,
                    (int i, int total) =>
                    {
                        // Cancellation is checked once per entry inside the load callback, and
                        // throwing here aborts Cargar partway through. Example of progress: entry
                        // 50 of 100 reports 50 + (int)19.5 = 69.
                        if (worker.CancellationPending) throw new OperationCanceledException("Cancelado por el usuario.");
                        _progTotal = total;
                        _progIdx = i;
                        worker.ReportProgress(50 + (int)(39.0 * i / Math.Max(1, total)));
                    },
                    (string m) => worker.ReportProgress(89, "   " + m));
            }
            catch (OperationCanceledException)
            {
                worker.ReportProgress(50, "CANCELADO: rollback total, SAGE queda intacto (no se insertó nada).");
                // Setting e.Cancel makes RunWorkerCompleted see Cancelled = true instead of a
                // result.
                e.Cancel = true;
                return;
            }
            finally
            {
                // Resetting the counters in finally stops the ETA display after success,
                // cancellation or error alike.
                _progTotal = 0;
                _progIdx = 0;
                if (_progSw != null) _progSw.Stop();
            }
            worker.ReportProgress(90, "Paso 3: " + carga.Mensaje);

            worker.ReportProgress(95, "Paso 4: verificando contra SAGE…");
            // Verification runs only after a completed load; its text goes to the log, while
            // e.Result stays the load's Resultado.
            string verificacion = motor.Verificar(tipo, ejercicio, periodo);
            worker.ReportProgress(100, "Paso 4: " + verificacion);
            e.Result = carga;
        }

        private bool conectarDestino()
        {
            // Called from DoWork on the worker thread; returns true at once when already
            // connected.
            if (MainF.importaciones.isConnectedODBC) return true;
            MainF.showMsg("Conectando al servidor destino...", (int)MainForm.tiposMsg.Neutro, false);
            if (!MainF.importaciones.ConectarODBC())
            {
                MainF.showMsg("Error al conectar al servidor destino", (int)MainForm.tiposMsg.Error, true);
                return false;
            }
            return true;
        }

        private void backgroundWorker1_RunWorkerCompleted_1(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns or throws; buttons are re-enabled and
            // Cancelar disabled in every outcome.
            SetBotones(true);
            if (btnCancelar != null) btnCancelar.Enabled = false;
            // Order matters: RunWorkerCompletedEventArgs.Result throws when Error is set or the
            // run was cancelled, so both are checked before e.Result is read.
            if (e.Error != null)
            {
                ImportadorBD.Logica.ImportadorLogger.Error("[APP] Error en la carga analítica de Sage", e.Error);
                MainF.showMsg("Error en la carga analítica de Sage: " + (e.Error.InnerException ?? e.Error).Message, (int)MainForm.tiposMsg.Error, true);
            }
            else if (e.Cancelled)
            {
                MainF.showMsg("Carga analítica CANCELADA: rollback total, SAGE queda intacto.", (int)MainForm.tiposMsg.Aviso, true);
            }
            else if (e.Result is CargaAnaliticaMotor.Resultado)
            {
                CargaAnaliticaMotor.Resultado res = (CargaAnaliticaMotor.Resultado)e.Result;
                // A failed result with Faltantes rows comes from the pre-check and opens the
                // resolution dialog; other failures only show their message.
                if (!res.Ok && res.Faltantes != null && res.Faltantes.Rows.Count > 0)
                {
                    MainF.showMsg("Carga BLOQUEADA: " + res.Faltantes.Rows.Count + " asunto(s) del plan no existen en SAGE. Resuélvelos y vuelve a cargar.", (int)MainForm.tiposMsg.Aviso, true);
                    MostrarPreCheckAsuntos(res.Faltantes);
                }
                else if (!res.Ok)
                    MainF.showMsg(res.Mensaje, (int)MainForm.tiposMsg.Aviso, true);
                else
                    MainF.showMsg("Carga analítica: " + res.Mensaje, (int)MainForm.tiposMsg.Informacion, true);
            }
            else
            {
                // Reached when the result is not a Resultado, for example null.
                MainF.showMsg("Carga analítica realizada.", (int)MainForm.tiposMsg.Informacion, true);
            }
        }

        // Lista los asuntos del plan que no existen en Sage y permite resolverlos.
        private void MostrarPreCheckAsuntos(DataTable faltantes)
        {
            Form dlg = new Form();
            dlg.Text = "Pre-check: asuntos del plan que no existen en SAGE";
            dlg.Width = 900; dlg.Height = 520;
            dlg.StartPosition = FormStartPosition.CenterParent;

            Label lbl = new Label();
            lbl.Dock = DockStyle.Top; lbl.Height = 46; lbl.Padding = new Padding(8, 6, 8, 0);
            lbl.Text = "Estos asuntos los usará la carga (cargo o abono) pero NO existen como proyecto en SAGE (empresa 1001).\r\nOpciones: establecer su asunto analítico equivalente (y volver a Cargar: el plan se regenera y recalcula), o crear el proyecto en SAGE.";

            // Full-row, single selection, so CurrentRow identifies exactly one project; the
            // creation button reads that row's proyecto column.
            DataGridView g = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true,
                AllowUserToAddRows = false, RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                DataSource = faltantes
            };

            // FlowLayoutPanel places the buttons left to right in the order they are added.
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Bottom; bar.Height = 44; bar.Padding = new Padding(6, 6, 6, 0);

            Button bGestion = new Button(); bGestion.Text = "Gestionar asuntos analíticos…"; bGestion.AutoSize = true;
            bGestion.Click += delegate { AbrirGestionAsuntos(); };

            Button bCrear = new Button(); bCrear.Text = "Crear en SAGE el seleccionado"; bCrear.AutoSize = true;
            bCrear.Click += delegate
            {
                if (g.CurrentRow == null) return;
                string proyecto = Convert.ToString(g.CurrentRow.Cells["proyecto"].Value);
                if (string.IsNullOrEmpty(proyecto)) return;
                if (MessageBox.Show("Crear el proyecto '" + proyecto + "' en SAGE (empresa 1001)?\r\n(Se crea con los flags analíticos estándar.)", "Crear proyecto", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                try
                {
                    // Creates the project straight away with true, without the simulation step the
                    // management dialog uses. It uses CargaAnaliticaMotor.Empresa and passes the
                    // code as both code and description.
                    MainF.importaciones.crearProyectoSage(CargaAnaliticaMotor.Empresa, proyecto, proyecto, true);
                    MainF.showMsg("Proyecto '" + proyecto + "' creado en SAGE. Vuelve a pulsar Cargar.", (int)MainForm.tiposMsg.Informacion, true);
                }
                catch (Exception ex) { MainF.showMsg("No se pudo crear '" + proyecto + "': " + ex.Message, (int)MainForm.tiposMsg.Error, true); }
            };

            Button bCerrar = new Button(); bCerrar.Text = "Cerrar"; bCerrar.AutoSize = true;
            bCerrar.Click += delegate { dlg.Close(); };

            bar.Controls.Add(bGestion);
            bar.Controls.Add(bCrear);
            bar.Controls.Add(bCerrar);
            dlg.Controls.Add(g);
            dlg.Controls.Add(lbl);
            dlg.Controls.Add(bar);
            using (dlg) { dlg.ShowDialog(this); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Only the designer container is released here; the tooltips and dialogs built in
                // code are not tracked by it.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Positions and sizes set here are replaced when ConstruirUI re-docks
        /// these controls, and the worker's three event handlers are connected only here.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBarCargaSage = new System.Windows.Forms.ProgressBar();
            this.pasos = new System.Windows.Forms.CheckedListBox();
            this.iniciar_carga = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.resultLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBarCargaSage
            // 
            this.progressBarCargaSage.Location = new System.Drawing.Point(127, 227);
            this.progressBarCargaSage.Name = "progressBarCargaSage";
            this.progressBarCargaSage.Size = new System.Drawing.Size(325, 23);
            this.progressBarCargaSage.TabIndex = 0;
            // 
            // pasos
            // 
            this.pasos.Enabled = false;
            this.pasos.FormattingEnabled = true;
            this.pasos.Items.AddRange(new object[] {
            "1 - Generar plan del mes (reglas vigentes)",
            "2 - Comprobar asuntos contra SAGE",
            "3 - Insertar en SAGE (transacción única)",
            "4 - Actualizar log y verificar"});
            this.pasos.Location = new System.Drawing.Point(127, 157);
            this.pasos.Name = "pasos";
            this.pasos.Size = new System.Drawing.Size(325, 64);
            this.pasos.TabIndex = 2;
            // 
            // iniciar_carga
            // 
            this.iniciar_carga.Location = new System.Drawing.Point(244, 265);
            this.iniciar_carga.Name = "iniciar_carga";
            this.iniciar_carga.Size = new System.Drawing.Size(75, 23);
            this.iniciar_carga.TabIndex = 3;
            this.iniciar_carga.Text = "Iniciar";
            this.iniciar_carga.UseVisualStyleBackColor = true;
            this.iniciar_carga.Click += new System.EventHandler(this.iniciar_carga_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork_1);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged_1);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted_1);
            // 
            // resultLabel
            // 
            this.resultLabel.AutoSize = true;
            this.resultLabel.Location = new System.Drawing.Point(269, 232);
            this.resultLabel.Name = "resultLabel";
            this.resultLabel.Size = new System.Drawing.Size(0, 13);
            this.resultLabel.TabIndex = 4;
            // 
            // CargaSageUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.resultLabel);
            this.Controls.Add(this.iniciar_carga);
            this.Controls.Add(this.pasos);
            this.Controls.Add(this.progressBarCargaSage);
            this.Name = "CargaSageUserControl";
            this.Size = new System.Drawing.Size(600, 450);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
