using System;
using System.Collections.Generic;
using System.Linq;

namespace CysaRia
{
    internal static partial class Utilidades
    {
        public static string UserIdWS = "AppHL";

        public static bool IsNumeric(string value)
        {
            // An empty string gives true, because All is true for an empty sequence, and null
            // throws. char.IsNumber also accepts Unicode digits and numeric symbols, not just 0-9.
            return value.All(char.IsNumber);
        }

        //Retorna nulo o el valor según existencia y tipo de valor
        public static T IsNull<T>(this T ValorEntrada, T ValorSiEsNulo)
        {
            // Any non-null start value will do: only the DBNull check below sets it to null.
            object ValorReal = "?";

            //Esto no funciona si no se convierte a object.
            if ((object)ValorEntrada == DBNull.Value) { ValorReal = null; }

            // A DBNull, a null or a value whose text is empty gives ValorSiEsNulo.
            if (ValorReal == null || ValorEntrada == null || ValorEntrada.ToString() == "")
            {
                return ValorSiEsNulo;
            }
            else
            {
                return ValorEntrada;
            }
        }

        /// Devuelve si el valor comparado está en la lista de valores buscados.
        /// De uso más kw y simplificado que comparaciones seguidas con ||.
        public static bool In<T>(this T ValorComparado, List<T> ValoresBuscados)
        {
            foreach (T ValorBuscado in ValoresBuscados)
            {
                // With an empty list the result is false. A null ValorComparado throws here before
                // any comparison.
                if (ValorComparado.Equals(ValorBuscado)) { return true; }
            }
            return false;
        }

        public static RespuestaWS ValidacionTokenYPermiso(string token, string userId)
        {
            RespuestaWS objRespuesta = Token.TokenDesdeString(token, userId);
            return objRespuesta;
        }

        /// <summary>
        /// Registra el error en la salida de errores, que guarda el host, con los datos del celular si se informan.
        /// No relanza la excepción: quien llama devuelve su propia respuesta al usuario.
        /// </summary>
        public static void RegistrarError(Exception ex, DatosCelular datos = null)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, ex,
                datos == null ? "" : "\nDatos del celular: " + Newtonsoft.Json.JsonConvert.SerializeObject(datos));
        }
    }
}
