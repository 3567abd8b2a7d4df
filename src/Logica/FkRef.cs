namespace ImportadorBD.Logica
{
    /// <summary>
    /// Relación FK de una tabla: en las salientes, Columna de la tabla → TablaRef.ColumnaRef
    /// (la maestra); en las entrantes, TablaRef.ColumnaRef (la hija) → Columna de la tabla.
    /// </summary>
    public class FkRef
    {
        public string Columna;
        public string TablaRef;
        public string ColumnaRef;
    }
}
