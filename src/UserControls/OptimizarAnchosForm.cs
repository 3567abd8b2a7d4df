/*
 * Queries the destination server for oversized columns, lists them in a grid with a checkbox per
 * row, and narrows the rows the user marks. Both the analysis and the narrowing run on thread-pool
 * threads. Results reach the UI thread through BeginInvoke, either directly or through PonerEstado
 * and HabilitarAnalizar. Analizar runs when the form is first shown and again after each apply, so
 * the grid is always rebuilt from fresh server data. The grid's columns come from whatever
 * DataTable the analysis returns, after a leading "sel" checkbox column that MarcarTodo and
 * Aplicar read.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;

namespace ImportadorBD.Presentacion.UserControls
{
    /// <summary>
    /// Estrecha el ancho de las columnas sobredimensionadas del destino.
    /// Nunca por debajo del dato real; el motor las vuelve a ensanchar si hiciera falta.
    /// Muestra avisos de las columnas que no se han podido estrechar.
    /// </summary>
    public class OptimizarAnchosForm : Form
    {
        /// <summary>
        /// Owning form; its conexionServidor performs both the analysis and each narrowing.
        /// </summary>
        readonly MainForm MainF;
        readonly DataGridView grid = new DataGridView();
        readonly Button btnAnalizar = new Button();
        readonly Button btnAplicar = new Button();
        readonly Button btnMarcarTodo = new Button();
        readonly Label lblEstado = new Label();
        readonly ProgressBar barra = new ProgressBar();

        public OptimizarAnchosForm(MainForm mainF)
        {
            MainF = mainF;
            Text = "Optimizar anchos de columnas (destino)";
            Width = 900; Height = 600;
            StartPosition = FormStartPosition.CenterParent;

            var panelBotones = new Panel() { Dock = DockStyle.Bottom, Height = 26 };
            barra.Dock = DockStyle.Fill;
            // Maximum starts at 100, but Aplicar rescales it to the number of selected columns.
            barra.Minimum = 0; barra.Maximum = 100; barra.Value = 0;
            panelBotones.Controls.Add(barra);

            var top = new Panel() { Dock = DockStyle.Top, Height = 40 };
            btnAnalizar.Text = "Analizar"; btnAnalizar.Location = new Point(8, 8); btnAnalizar.Width = 90;
            btnMarcarTodo.Text = "Marcar todo"; btnMarcarTodo.Location = new Point(104, 8); btnMarcarTodo.Width = 90;
            btnAplicar.Text = "Aplicar seleccionados"; btnAplicar.Location = new Point(200, 8); btnAplicar.Width = 160;
            // Stays disabled until an analysis returns at least one row.
            btnAplicar.Enabled = false;
            lblEstado.Location = new Point(370, 12); lblEstado.AutoSize = true;
            lblEstado.Text = "Pulsa Analizar.";
            top.Controls.Add(btnAnalizar); top.Controls.Add(btnMarcarTodo);
            top.Controls.Add(btnAplicar); top.Controls.Add(lblEstado);

            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Controls.Add(grid); Controls.Add(top); Controls.Add(panelBotones);

            btnAnalizar.Click += (c, e) => Analizar();
            btnMarcarTodo.Click += (c, e) => MarcarTodo();
            btnAplicar.Click += (c, e) => Aplicar();
            // Starts an analysis as soon as the form is displayed, when the handles used by the
            // BeginInvoke guards already exist.
            Shown += (c, e) => Analizar();
        }

        void Analizar()
        {
            // On success PintarGrid re-enables both buttons; on error HabilitarAnalizar restores
            // only Analizar.
            btnAnalizar.Enabled = false; btnAplicar.Enabled = false;
            lblEstado.Text = "Analizando destino…";
            ThreadPool.QueueUserWorkItem(_ =>
            {
                DataTable dt;
                // On an exception the status shows the message, Analizar is re-enabled and Aplicar
                // stays off.
                try { dt = MainF.conexionServidor.AnalizarAnchosDestino(); }
                catch (Exception ex) { PonerEstado("Error analizando: " + ex.Message); HabilitarAnalizar(); return; }
                // If the grid has no handle, the result is dropped and the buttons stay disabled.
                if (grid.IsHandleCreated) grid.BeginInvoke((Action)(() => PintarGrid(dt)));
            });
        }

        void PintarGrid(DataTable dt)
        {
            // Columns are rebuilt on every analysis so the grid mirrors the returned schema, with
            // "sel" always first.
            grid.Columns.Clear();
            var chk = new DataGridViewCheckBoxColumn() { Name = "sel", HeaderText = "", Width = 30, FillWeight = 6 };
            grid.Columns.Add(chk);
            foreach (DataColumn dc in dt.Columns)
                grid.Columns.Add(new DataGridViewTextBoxColumn() { Name = dc.ColumnName, HeaderText = dc.ColumnName, DataPropertyName = dc.ColumnName, ReadOnly = true });
            grid.Rows.Clear();
            long ahorroTotal = 0;
            foreach (DataRow r in dt.Rows)
            {
                int idx = grid.Rows.Add();
                grid.Rows[idx].Cells["sel"].Value = false;
                foreach (DataColumn dc in dt.Columns) grid.Rows[idx].Cells[dc.ColumnName].Value = r[dc.ColumnName];
                // Each row needs an "ahorro" value convertible to Int64; rows with 200 and 50 give
                // a potential saving of 250 in the status text.
                ahorroTotal += Convert.ToInt64(r["ahorro"]);
            }
            lblEstado.Text = dt.Rows.Count + " columnas estrechables (ahorro potencial " + ahorroTotal.ToString("#,##0") + " car.).";
            btnAnalizar.Enabled = true;
            // An empty result leaves Aplicar disabled.
            btnAplicar.Enabled = dt.Rows.Count > 0;
        }

        void MarcarTodo()
        {
            bool todos = true;
            foreach (DataGridViewRow r in grid.Rows)
                if (!Convert.ToBoolean(r.Cells["sel"].Value ?? false)) { todos = false; break; }
            foreach (DataGridViewRow r in grid.Rows) r.Cells["sel"].Value = !todos;
            grid.EndEdit();
        }

        void Aplicar()
        {
            // Commits a pending checkbox click so the current cell's state is counted.
            grid.EndEdit();
            var filas = new List<DataGridViewRow>();
            foreach (DataGridViewRow r in grid.Rows)
                if (Convert.ToBoolean(r.Cells["sel"].Value ?? false)) filas.Add(r);
            if (filas.Count == 0) { MessageBox.Show("Marca al menos una columna.", Text); return; }
            if (MessageBox.Show("¿Estrechar " + filas.Count + " columnas? (seguro: nunca por debajo del dato real; el motor re-ensancha si hiciera falta)", Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            btnAplicar.Enabled = false; btnAnalizar.Enabled = false; btnMarcarTodo.Enabled = false;
            int total = filas.Count;
            // One progress step per selected column, so 4 selected rows give Maximum 4.
            if (barra.IsHandleCreated) barra.BeginInvoke((Action)(() => { barra.Maximum = total; barra.Value = 0; }));
            PonerEstado("Aplicando 0/" + total + "…");
            ThreadPool.QueueUserWorkItem(_ =>
            {
                int ok = 0, i = 0;
                var avisos = new StringBuilder();
                foreach (DataGridViewRow r in filas)
                {
                    i++;
                    // Values are read by column name, so the analysis table must supply esquema,
                    // tabla, columna, sugerido and nullable. declarado falls back to 0 when it is
                    // not an integer and is only shown in the status text, while sugerido must
                    // convert to int.
                    string esq = Convert.ToString(r.Cells["esquema"].Value);
                    string tab = Convert.ToString(r.Cells["tabla"].Value);
                    string col = Convert.ToString(r.Cells["columna"].Value);
                    int declarado = 0; int.TryParse(Convert.ToString(r.Cells["declarado"].Value), out declarado);
                    int nuevo = Convert.ToInt32(r.Cells["sugerido"].Value);
                    // The column is treated as NOT NULL only when nullable is exactly "NO".
                    bool noNull = (Convert.ToString(r.Cells["nullable"].Value) == "NO");
                    PonerEstado("Aplicando " + i + "/" + total + ": " + esq + "." + tab + "." + col + " (" + declarado + "→" + nuevo + ")");
                    // Columns are narrowed one at a time, in grid order. A null or empty result
                    // means success, and any other text is the failure reason.
                    string motivoFallo = MainF.conexionServidor.EstrecharColumna(esq, tab, col, nuevo, noNull);
                    bool okFila = String.IsNullOrEmpty(motivoFallo);
                    if (okFila) ok++; else avisos.AppendLine(esq + "." + tab + "." + col + ": " + motivoFallo);
                    // iActual freezes the current counter for the deferred UI update, since i
                    // keeps advancing.
                    DataGridViewRow fila = r; int iActual = i; string motivo = motivoFallo;
                    if (IsHandleCreated) BeginInvoke((Action)(() =>
                    {
                        try {
                            // Green marks success and red marks failure; on failure the reason
                            // becomes the tooltip of the sugerido cell.
                            fila.DefaultCellStyle.BackColor = okFila ? Color.FromArgb(226, 245, 226) : Color.FromArgb(255, 226, 226);
                            if (!okFila && grid.Columns.Contains("sugerido")) fila.Cells["sugerido"].ToolTipText = motivo;
                            if (barra.Value < barra.Maximum) barra.Value = iActual;   // progreso por COLUMNA
                        } catch { }
                    }));
                }
                // Adds one warning line per failed column after the ok/total count.
                string resumen = "Estrechadas " + ok + "/" + total + " columnas." + (avisos.Length > 0 ? "\r\nAvisos (no bloquean; el motor re-ensancha si hiciera falta):\r\n" + avisos : "");
                PonerEstado("Hecho: " + ok + "/" + total + " estrechadas" + (avisos.Length > 0 ? " (con avisos)" : "") + ".");
                if (IsHandleCreated) BeginInvoke((Action)(() =>
                {
                    btnMarcarTodo.Enabled = true;
                    MessageBox.Show(resumen, Text);
                    // Re-analyzing refreshes the grid with current widths and re-enables Analizar
                    // and Aplicar.
                    Analizar();
                }));
            });
        }

        /// <summary>
        /// Both helpers can be called from any thread; they marshal to the UI thread and do nothing
        /// while the control has no handle.
        /// </summary>
        void PonerEstado(string texto) { if (lblEstado.IsHandleCreated) lblEstado.BeginInvoke((Action)(() => lblEstado.Text = texto)); }
        void HabilitarAnalizar() { if (btnAnalizar.IsHandleCreated) btnAnalizar.BeginInvoke((Action)(() => btnAnalizar.Enabled = true)); }
    }
}
