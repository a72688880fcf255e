/*
 * Builds the error responses used by the data classes, each a RespuestaWS with EsError set. The
 * two Error_Excepcion overloads place the exception text differently. The other methods return
 * fixed messages without DetalleError.
 */
using System;

namespace CysaRia
{
    public class Errores
    {
        public static RespuestaWS Error_Excepcion(Exception ex, string strMensajePrincipal)
        {
            // A null or empty main message delegates to the single-argument overload, where the
            // exception message becomes Mensaje instead.
            if (string.IsNullOrEmpty(strMensajePrincipal))
                return Error_Excepcion(ex);

            // For an exception with message "timeout" and inner message "x", Descripcion becomes
            // "Error: timeout\nx". With no inner exception the text ends at the newline.
            return new RespuestaWS
                                {
                                    EsError = true,
                                    Mensaje = strMensajePrincipal,
                                    DetalleError = new CodigoDescripcion
                                    {
                                        Descripcion = "Error: " + ex.Message + "\n"
                                         + (ex.InnerException == null ? "" : Utilidades.IsNull(ex.InnerException.Message, ""))
                                    }

                                };
        }

        /// <summary>
        /// Mensaje becomes "Error: " plus the exception message. DetalleError holds only the inner
        /// exception's message, or an empty string when there is none.
        /// </summary>
        public static RespuestaWS Error_Excepcion(Exception ex)
        {
            return new RespuestaWS 
            { 
                EsError = true,
                Mensaje = "Error: " + ex.Message, 
                DetalleError = new CodigoDescripcion 
                {
                    Descripcion = ex.InnerException == null ? "" : Utilidades.IsNull(ex.InnerException.Message, "")
                }
                
            };
        }        

        /// <summary>
        /// A plain message error with no DetalleError, for callers that have no exception to
        /// report.
        /// </summary>
        public static RespuestaWS Error_Mensaje(string msg)
        {
            return new RespuestaWS { EsError = true, Mensaje = msg };
        }
        

        public static RespuestaWS Error_NoExisteCliente()
        {
            return new RespuestaWS { EsError = true, Mensaje = "No se encontró cliente buscado" };
        }

        internal static RespuestaWS Error_NoExistenNovedades()
        {
            return new RespuestaWS { EsError = true, Mensaje = "No se encontraron novedades" };
        }

        internal static RespuestaWS Error_RegistroNovedades()
        {
            return new RespuestaWS { EsError = true, Mensaje = "Ocurrió un error al registrar la novedad" };
        }

        internal static RespuestaWS Error_NoExisteEmpleado()
        {
            return new RespuestaWS { EsError = true, Mensaje = "No se encontró el empleado buscado" };
        }

        internal static RespuestaWS Error_NoExisteObjetivosParaElCliente()
        {
            return new RespuestaWS { EsError = true, Mensaje = "No se encontraron objetivos para el cliente buscado" };
        }
        internal static RespuestaWS Error_NoExistenObjetivos()
        {
            return new RespuestaWS { EsError = true, Mensaje = "No se encontraron objetivos" };
        }

    }
}
