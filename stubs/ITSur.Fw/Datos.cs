// Reemplazo mínimo de ITSur.Fw.Datos, el framework del fabricante: solo lo que usa ConexionDatos.
using System;
using System.Collections.Generic;
using System.Configuration;

namespace ITSur.Fw.Datos
{
    /// <summary>
    /// Parámetros de entrada de un procedimiento: nombre (sin "@P_") y valor.
    /// </summary>
    public class ColeccionParametros : Dictionary<string, object>
    {
    }

    /// <summary>
    /// Parámetros de salida de un procedimiento, en el orden en que se agregan al comando.
    /// </summary>
    public class ColeccionParametrosSalida : List<ItemParametroSalida>
    {
    }

    /// <summary>
    /// Un parámetro de salida: nombre, tipo SQL, longitud y el valor devuelto.
    /// </summary>
    public class ItemParametroSalida
    {
        public string NombreParametro { get; set; }
        public int TipoDatoSql { get; set; }
        public int Longitud { get; set; }
        public object ValorParametro { get; set; }
    }

    public static class Misc
    {
        /// <summary>
        /// Devuelve la cadena de conexión de ese nombre del archivo de configuración
        /// </summary>
        public static string connectionStrings(string nombre)
        {
            return ConfigurationManager.ConnectionStrings[nombre].ConnectionString;
        }

        /// <summary>
        /// Indica si el texto es un GUID
        /// </summary>
        public static bool esGUID(string texto)
        {
            Guid guid;
            return Guid.TryParse(texto, out guid);
        }
    }
}

namespace ITSur.Fw.Common
{
    /// <summary>
    /// Registro de eventos del framework; Sesion solo declara un campo de este tipo.
    /// </summary>
    public class LogEventos
    {
    }
}
