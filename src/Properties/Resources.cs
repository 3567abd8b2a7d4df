using System.Drawing;
using System.IO;

namespace ImportadorBD.Presentacion.Properties
{
    /// <summary>
    /// Imágenes del programa, incrustadas desde Resources\*.png.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap sincronizar
        {
            get { return Cargar("sincronizar"); }
        }

        private static Bitmap Cargar(string nombre)
        {
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("ImportadorBD.Resources." + nombre + ".png"))
            {
                return new Bitmap(new Bitmap(s));
            }
        }
    }
}
