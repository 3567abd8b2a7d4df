using System.ComponentModel;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Una clave (PRIMARY / UNIQUE / INDEX) de un volcado comparada entre el origen y la tabla
    /// destino del espejo. Las columnas visibles son las que muestra la rejilla de
    /// AnalizarColumnasForm; el resto sirve para crear o quitar la clave en el destino.
    /// </summary>
    public class ComparacionClave
    {
        public string Tipo { get; set; }
        /// <summary>Columnas de la clave con su nombre en el destino, en orden ("a, b").</summary>
        public string Columnas { get; set; }
        public string Origen { get; set; }
        public string Destino { get; set; }
        /// <summary>"Coincide", "Falta en destino", "Sobra en destino" u otro texto (sin acción).</summary>
        public string Estado { get; set; }

        /// <summary>"crear", "quitar" o vacío.</summary>
        [Browsable(false)]
        public string Accion { get; set; }
        [Browsable(false)]
        public string EsquemaDestino { get; set; }
        [Browsable(false)]
        public string TablaDestino { get; set; }
        /// <summary>Nombre del índice en el destino (para quitarlo).</summary>
        [Browsable(false)]
        public string IndexDestino { get; set; }
    }
}
