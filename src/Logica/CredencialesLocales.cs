using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ImportadorBD.Logica
{
    /// <summary>
    /// Credenciales de login recordadas en este equipo: un fichero en el perfil del usuario con
    /// la contraseña protegida por ProtectedData (ámbito del usuario actual).
    /// </summary>
    public class CredencialesLocales
    {
        public string Servidor { get; set; }
        public int Puerto { get; set; }
        public string Usuario { get; set; }
        public string Password { get; set; }
        public string Schema { get; set; }
        public int EntornoIndex { get; set; }
        public bool AutoConectar { get; set; }

        private static string Ruta
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BBDD_Sync", "credenciales.dat");
            }
        }

        public static bool Existe()
        {
            return File.Exists(Ruta);
        }

        /// <summary>Las credenciales guardadas, o null si no hay o no se pueden leer.</summary>
        public static CredencialesLocales Cargar()
        {
            try
            {
                if (!Existe()) return null;
                Dictionary<string, string> v = new Dictionary<string, string>();
                foreach (string linea in File.ReadAllLines(Ruta, Encoding.UTF8))
                {
                    int i = linea.IndexOf('=');
                    if (i > 0) v[linea.Substring(0, i)] = linea.Substring(i + 1);
                }
                byte[] pwd = ProtectedData.Unprotect(Convert.FromBase64String(v["Password"]), null, DataProtectionScope.CurrentUser);
                return new CredencialesLocales
                {
                    Servidor = v["Servidor"],
                    Puerto = int.Parse(v["Puerto"]),
                    Usuario = v["Usuario"],
                    Password = Encoding.UTF8.GetString(pwd),
                    Schema = v["Schema"],
                    EntornoIndex = int.Parse(v["EntornoIndex"]),
                    AutoConectar = v["AutoConectar"] == "1"
                };
            }
            catch
            {
                return null;
            }
        }

        public static void Guardar(CredencialesLocales c)
        {
            byte[] pwd = ProtectedData.Protect(Encoding.UTF8.GetBytes(c.Password ?? ""), null, DataProtectionScope.CurrentUser);
            Directory.CreateDirectory(Path.GetDirectoryName(Ruta));
            File.WriteAllLines(Ruta, new[]
            {
                "Servidor=" + c.Servidor,
                "Puerto=" + c.Puerto,
                "Usuario=" + c.Usuario,
                "Password=" + Convert.ToBase64String(pwd),
                "Schema=" + c.Schema,
                "EntornoIndex=" + c.EntornoIndex,
                "AutoConectar=" + (c.AutoConectar ? "1" : "0")
            }, Encoding.UTF8);
        }

        public static void Borrar()
        {
            if (Existe()) File.Delete(Ruta);
        }
    }
}
