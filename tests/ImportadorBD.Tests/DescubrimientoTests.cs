using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImportadorBD.Logica;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.DescubrimientoDatos;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    public class DescubrimientoTests : IClassFixture<DescubrimientoDatos>
    {
        readonly DescubrimientoDatos d;
        public DescubrimientoTests(DescubrimientoDatos d) { this.d = d; }

        /// <summary>Abre la configuración de la conexión como lo hace el botón Configuración de Conexiones.</summary>
        static ConfiguracionConexionUserControl Abrir(MainForm f, int id)
        {
            f.importaciones = new Importaciones(f.conexionServidor, id);
            var uc = new ConfiguracionConexionUserControl(f, id);
            Eventos();
            return uc;
        }

        static IEnumerable<Control> Todos(Control c) => c.Controls.Cast<Control>().SelectMany(h => new[] { h }.Concat(Todos(h)));
        static void Pulsar(Control raiz, string nombre) => Control<Button>(raiz, nombre).PerformClick();
        static DataGridView Grid(Control uc) => Control<DataGridView>(uc, "DataGridView");
        static TreeView Arbol(Control uc) => Control<TreeView>(uc, "EsquemasTablasTreeView");
        static TreeNode Nodo(TreeNodeCollection nodos, string texto) =>
            nodos.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodo(n.Nodes))).First(n => n.Text == texto);
        static IEnumerable<TreeNode> Nodo(TreeNodeCollection nodos) => nodos.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodo(n.Nodes)));

        /// <summary>Lanza un evento protegido del control, como lo haría el ratón.</summary>
        static void Evento(Control c, string metodo, EventArgs e) =>
            c.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });

        static void ClicNodo(TreeView tv, TreeNode n) =>
            Evento(tv, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(n, MouseButtons.Left, 1, 0, 0));

        [Fact]
        public void Descubrir_todo_muestra_progreso_cancela_cierra_y_no_duplica()
        {
            using (var f = Conectado())
            {
                var uc = Abrir(f, d.Pg);
                Form prog = null;
                Button boton = null;
                Action lanzar = () =>
                {
                    Pulsar(uc, "DescubrirTodoButton");
                    prog = Application.OpenForms.Cast<Form>().First(x => x.Text.StartsWith("Descubrir TODO"));
                    boton = Todos(prog).OfType<Button>().Single();
                };

                lanzar();
                boton.PerformClick();                              // Cancelar
                Assert.True(Esperar(() => boton.Text == "Cerrar"));
                Assert.Contains("cancelado", Todos(prog).OfType<TextBox>().Single().Text);
                Assert.Equal(0, Cuenta("tablas", d.Pg));
                boton.PerformClick();                              // Cerrar
                Eventos();
                Assert.True(prog.IsDisposed);

                lanzar();
                Assert.True(Esperar(() => boton.Text == "Cerrar"));
                string log = Todos(prog).OfType<TextBox>().Single().Text;
                Assert.Contains("Esquema maestros", log);
                Assert.Contains("ventas.pedidos: 5 campos", log);
                Assert.True(Esperar(() => Mensaje(f) == "Descubrimiento realizado correctamente"));
                boton.PerformClick();
                Assert.Equal(2, Cuenta("esquemas", d.Pg));
                Assert.Equal(4, Cuenta("tablas", d.Pg));
                Assert.Equal(12, Cuenta("campos", d.Pg));
                Assert.True(Esperar(() => Grid(uc).Rows.Count == 12));
                Assert.Contains(Grid(uc).Rows.Cast<DataGridViewRow>(), r => r.Cells["campo"].Value.ToString() == "id_cliente" && r.Cells["tabla"].Value.ToString() == "pedidos");

                lanzar();
                Assert.True(Esperar(() => boton.Text == "Cerrar"));
                boton.PerformClick();
                Assert.Equal(4, Cuenta("tablas", d.Pg));
                Assert.Equal(12, Cuenta("campos", d.Pg));
            }
        }
    }
}
