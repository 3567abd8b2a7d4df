/*
 * Runs a query or other work on a thread-pool thread and hands its result to the UI thread of a
 * given control, and sets column sizing modes on a grid. CargarDatos and Ejecutar follow the same
 * path: they check their arguments, queue the work, turn any exception into null or default(T),
 * and drop the result if the control is disposed or has no handle. Otherwise BeginInvoke passes
 * the result to aplicar, which runs only if the control is still not disposed.
 */
namespace ImportadorBD.Presentacion
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using System.Data;

    public static class UIAsync
    {
        public static void CargarDatos(Control owner, Func<DataTable> consulta, Action<DataTable> aplicar)
        {
            // A null argument makes the call a silent no-op, so aplicar is never called.
            if (owner == null || consulta == null || aplicar == null)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                DataTable resultado = null;
                try
                {
                    resultado = consulta();
                }
                catch
                {
                    // A failing query reaches aplicar as null, so aplicar must accept null.
                    resultado = null;
                }

                try
                {
                    // BeginInvoke needs a window handle, so if the control is gone or its handle
                    // does not exist yet, the result is dropped without calling aplicar.
                    if (owner.IsDisposed || !owner.IsHandleCreated)
                    {
                        return;
                    }

                    owner.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Disposal is checked again on the UI thread because the form can
                            // close between queuing and running this delegate.
                            if (!owner.IsDisposed)
                            {
                                // Any exception thrown by aplicar is swallowed here, so its
                                // failures stay silent.
                                aplicar(resultado);
                            }
                        }
                        catch
                        {
                        }
                    }));
                }
                catch
                {
                }
            });
        }

        public static void Ejecutar<T>(Control owner, Func<T> trabajo, Action<T> aplicar)
        {
            if (owner == null || trabajo == null || aplicar == null)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                T res = default(T);
                try
                {
                    res = trabajo();
                }
                catch
                {
                    // As in CargarDatos, a failed work still reaches aplicar, as default(T) (null
                    // for the reference types the callers use), so callers reset their screen.
                    res = default(T);
                }

                try
                {
                    if (owner.IsDisposed || !owner.IsHandleCreated)
                    {
                        return;
                    }

                    owner.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (!owner.IsDisposed)
                            {
                                aplicar(res);
                            }
                        }
                        catch
                        {
                        }
                    }));
                }
                catch
                {
                }
            });
        }

        public static void AutoAjustarEficiente(DataGridView grid)
        {
            if (grid == null)
            {
                return;
            }

            // Rendimiento: evitar AutoSize sobre todas las celdas.
            // Columnas por contenido (encabezado + celdas visibles) y la última con fill.
            foreach (DataGridViewColumn c in grid.Columns)
            {
                // With 4 columns, index 3 fills the remaining width and indices 0 to 2 size to
                // their displayed cells; an empty grid skips the loop.
                if (c.Index == grid.Columns.Count - 1)
                {
                    c.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                else
                {
                    c.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                }
            }
        }
    }
}
