using System.Linq;
using System.Windows.Forms;

namespace ImportadorBD.Presentacion
{
    /// <summary>
    /// Constantes y ayudas compartidas por las pantallas.
    /// </summary>
    public static class Utilidades
    {
        // Los combos enlazados se cambian dos veces: en uno que muestra otro elemento, el primer -1
        // de Mono solo vuelve al primer elemento.

        /// <summary>Deja los combos enlazados sin ningún elemento elegido.</summary>
        public static void SinElegir(params ComboBox[] combos)
        {
            for (int vez = 0; vez < 2; vez++)
                foreach (ComboBox combo in combos) combo.SelectedIndex = -1;
        }

        /// <summary>Elige en el combo enlazado el elemento de ese valor; ninguno si es NULL o no está.</summary>
        public static void Elegir(ComboBox combo, object valor)
        {
            for (int vez = 0; vez < 2; vez++) combo.SelectedValue = valor;
        }

        /// <summary>Quita del panel sus controles y los libera (Controls.Clear solo los quita).</summary>
        public static void Vaciar(Control panel)
        {
            foreach (Control c in panel.Controls.Cast<Control>().ToArray()) c.Dispose();
            panel.Controls.Clear();
        }

        /// <summary>
        /// Tipos de mensaje de MainForm.showMsg: 1 neutro, 2 correcto, 3 aviso, 4 error.
        /// </summary>
        public static class MessageTypes
        {
            public const int neutral = 1;
            public const int okay = 2;
            public const int warning = 3;
            public const int error = 4;
        }
    }
}
