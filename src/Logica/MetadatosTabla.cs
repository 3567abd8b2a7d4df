using System.Collections.Generic;
using System.Linq;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Metadatos de una tabla del origen (Importaciones.CachearMetadatos). Calculado es false si
    /// no se pudieron obtener; entonces Error dice por qué.
    /// </summary>
    public class MetadatosTabla
    {
        public bool Calculado;
        public string Error;
        public long NFilas;
        public int NCampos;
        /// <summary>Número de campos por tipo de dato, en el orden en que aparecen.</summary>
        public Dictionary<string, int> CamposPorTipo = new Dictionary<string, int>();
        public List<string> Pks = new List<string>();
        /// <summary>Índices únicos (sin la PK) como "nombre(col1, col2)".</summary>
        public List<string> Uniques = new List<string>();
        public List<string> CamposIdentity = new List<string>();
        public List<string> CamposFecha = new List<string>();
        public List<string> CamposNow = new List<string>();
        public bool TieneTrigger;
        public List<FkRef> FksSalientes = new List<FkRef>();
        public List<FkRef> FksEntrantes = new List<FkRef>();

        /// <summary>"tipo: n, tipo: n…"</summary>
        public string CamposPorTipoTexto()
        {
            return string.Join(", ", CamposPorTipo.Select(p => p.Key + ": " + p.Value));
        }
    }
}
