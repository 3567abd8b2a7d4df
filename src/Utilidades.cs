namespace ImportadorBD.Presentacion
{
    /// <summary>
    /// Constantes compartidas por las pantallas.
    /// </summary>
    public static class Utilidades
    {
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
