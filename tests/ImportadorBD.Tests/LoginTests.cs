/*
 * Exercises the main window's login screen through its real controls. Each test clears or seeds
 * the credentials stored on the machine, opens a fresh MainForm, fills the fields, clicks buttons
 * and pumps events before asserting. Stored credentials outlive a form instance. The
 * remember-and-auto-connect test therefore opens the form twice and depends on the first instance
 * having saved them.
 */
using System.Linq;
using System.Windows.Forms;
using ImportadorBD.Logica;
using ImportadorBD.Presentacion;
using ImportadorBD.Presentacion.UserControls;
using Xunit;
using static ImportadorBD.Tests.Entorno;

namespace ImportadorBD.Tests
{
    public class LoginTests
    {


        /// <summary>
        /// Pumps queued events after showing the form, so load-time work is done before any test
        /// reads the controls; one example is copying stored credentials into the fields.
        /// </summary>
        static MainForm Abrir()
        {
            var f = new MainForm();
            f.Show();
            Eventos(300);
            return f;
        }

        /// <summary>
        /// Overwrites every field, so a later call fully replaces an earlier attempt. The two check
        /// boxes are found by caption, and both default to unchecked.
        /// </summary>
        static void Rellenar(MainForm f, string password, bool recordar = false, bool auto = false)
        {
            Control<TextBox>(f, "UserTextBox").Text = Usuario;
            Control<TextBox>(f, "PasswordTextBox").Text = password;
            Control<TextBox>(f, "ServerTextBox").Text = Servidor;
            Control<NumericUpDown>(f, "PortNumericUpDown").Value = Puerto;
            Control<TextBox>(f, "SchemaTextBox").Text = BBDD;
            PorTexto<CheckBox>(f, "Recordar credenciales").Checked = recordar;
            PorTexto<CheckBox>(f, "Auto-conectar al abrir").Checked = auto;
        }

        /// <summary>
        /// Both conditions must hold: the main panel hosts a LoginUserControl and the split
        /// container's first panel is collapsed.
        /// </summary>
        static bool EnLogin(MainForm f) => f.MainPanel_.Controls.OfType<LoginUserControl>().Any() && f.MainSplitContainer.Panel1Collapsed;

        [Fact]
        public void Arranque_muestra_login_en_PRO_con_servidor_del_config()
        {
            CredencialesLocales.Borrar();
            using (var f = Abrir())
            {
                Assert.True(EnLogin(f));
                Assert.Equal("PRODUCCION (PRO)", Todos(f).OfType<ComboBox>().First().Text);
                Assert.Equal(EntornoConfig.ProServidor, Control<TextBox>(f, "ServerTextBox").Text);
                Assert.Equal(EntornoConfig.ProPuerto, (int)Control<NumericUpDown>(f, "PortNumericUpDown").Value);
            }
        }

        [Fact]
        public void Login_con_password_erronea_da_error_y_la_buena_muestra_navegacion()
        {
            CredencialesLocales.Borrar();
            using (var f = Abrir())
            {
                // The wrong password must keep the login screen and leave conexionServidor null.
                // The same form is then reused with the good password.
                Rellenar(f, "mala");
                Control<Button>(f, "LoginButton").PerformClick();
                Eventos();
                Assert.True(EnLogin(f));
                Assert.StartsWith("Error al conectar", Mensaje(f));
                Assert.Null(f.conexionServidor);

                Rellenar(f, Password);
                Control<Button>(f, "LoginButton").PerformClick();
                Eventos();
                Assert.False(EnLogin(f));
                Assert.NotNull(f.conexionServidor);
                Assert.True(f.Controls.Find("NavDesconectarButton", true)[0].Visible);
            }
        }

        [Fact]
        public void Recordar_y_autoconectar_rellenan_y_conectan_al_volver_a_abrir()
        {
            CredencialesLocales.Borrar();
            using (var f = Abrir())
            {
                Rellenar(f, Password, recordar: true, auto: true);
                Control<Button>(f, "LoginButton").PerformClick();
                Eventos();
            }
            // The first form is disposed by here, so this reads the machine's store directly and
            // checks that the password itself was saved.
            Assert.True(CredencialesLocales.Existe());
            Assert.Equal(Password, CredencialesLocales.Cargar().Password);

            using (var f = Abrir())
            {
                // Auto-connect can finish after Abrir's event pump, so Esperar polls for the
                // connection instead of asserting at once.
                Assert.True(Esperar(() => f.conexionServidor != null), "no se auto-conectó");
                // Desconectar: pregunta y vuelve al login, que esta vez no se auto-conecta.
                ResponderPregunta(true);
                Control<Button>(f, "NavDesconectarButton").PerformClick();
                Eventos(500);
                Assert.True(EnLogin(f));
                Assert.Null(f.conexionServidor);
                Assert.Equal(Usuario, Control<TextBox>(f, "UserTextBox").Text);
                // Waiting again and rechecking catches an auto-connect that fires late and would
                // leave the login screen.
                Eventos(500);
                Assert.True(EnLogin(f));

                // Login con Recordar desmarcado borra las credenciales guardadas.
                Rellenar(f, Password, recordar: false);
                Control<Button>(f, "LoginButton").PerformClick();
                Eventos();
                Assert.False(CredencialesLocales.Existe());
            }
        }

        [Fact]
        public void Borrar_credenciales_guardadas_las_quita_del_equipo()
        {
            CredencialesLocales.Guardar(new CredencialesLocales { Servidor = Servidor, Puerto = Puerto, Usuario = Usuario, Password = "x", Schema = BBDD });
            using (var f = Abrir())
            {
                Assert.Equal("x", Control<TextBox>(f, "PasswordTextBox").Text);
                PorTexto<Button>(f, "Borrar credenciales guardadas").PerformClick();
                // This is checked right after the click without pumping events, so the click must
                // clear both the store and the password box synchronously.
                Assert.False(CredencialesLocales.Existe());
                Assert.Equal("", Control<TextBox>(f, "PasswordTextBox").Text);
            }
        }

        [Fact]
        public void Entorno_PRE_sin_servidor_avisa_y_vuelve_a_PRO()
        {
            CredencialesLocales.Borrar();
            using (var f = Abrir())
            {
                var combo = Todos(f).OfType<ComboBox>().First();
                int avisos = 0;
                // A WinForms timer ticks on the UI thread, even inside a modal dialog's message
                // loop. It can therefore close the warning while the SelectedIndex assignment is
                // still blocked on it. Each modal form other than the main one counts as one
                // warning.
                var t = new Timer { Interval = 100 };
                t.Tick += (s, e) =>
                {
                    foreach (var d in Application.OpenForms.Cast<Form>().Where(x => x != f && x.Modal).ToList()) { avisos++; d.Close(); }
                };
                t.Start();
                combo.SelectedIndex = 1;
                t.Stop();
                Assert.Equal(1, avisos);
                Assert.Equal(0, combo.SelectedIndex);
                Assert.Equal(EntornoConfig.ProServidor, Control<TextBox>(f, "ServerTextBox").Text);
            }
        }
    }
}
