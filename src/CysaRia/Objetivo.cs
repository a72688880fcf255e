/*
 * Lists all objectives from a stored procedure and returns them as a JSON array inside a
 * RespuestaWS. The method opens a ConexionDatos, maps each row to an Objetivo and disconnects in a
 * finally block. Exceptions, including a failed int cast, become an error response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ITSur.Fw.Datos;
using Newtonsoft.Json;

namespace CysaRia
{
    [DataContract]
    public class Objetivo 
    {
        [DataMember]
        public int IdObjetivo { get; internal set; }
        [DataMember]
        public string Descripcion { get; internal set; }
        [DataMember]
        public int IdCliente { get; internal set; }
        /// <summary>
        /// Holds text, but the listing fills it from the IdDireccion column, so it carries that
        /// column's value as a string.
        /// </summary>
        [DataMember]
        public string DireccionFormat { get; internal set; }
        [DataMember]
        public string FechaBaja { get; internal set; }

        static internal RespuestaWS Listar_Objetivos() 
        {
            RespuestaWS respuesta;
            List<Objetivo> LstObjetivo = new List<Objetivo>();
            ConexionDatos Conexion = new ConexionDatos();
            Conexion.ConectarBD();
            try
            {
                foreach (System.Data.DataRow dr in Conexion.EjecutaSp("sp_Hl_Objetivo_Listar").Tables[0].Rows)
                {
                    // Descripcion comes from the Nombre column. IdObjetivo and IdCliente are cast
                    // directly to int, so a null in either one makes the whole call fail.
                    Objetivo Objetivo = new Objetivo
                    {
                        IdObjetivo = (int)dr["IdObjetivo"],
                        Descripcion = Utilidades.IsNull(dr["Nombre"].ToString(), "").Trim(),
                        DireccionFormat = Utilidades.IsNull(dr["IdDireccion"].ToString(), "").Trim(),
                        IdCliente = (int)dr["IdCliente"],
                        FechaBaja = Utilidades.IsNull(dr["FechaBaja"].ToString(), "").Trim(),
                    };


                    LstObjetivo.Add(Objetivo);
                }

                if (LstObjetivo.Count < 0)
                    respuesta = Errores.Error_NoExistenObjetivos();
                else
                    respuesta = new RespuestaWS
                    {
                        EsError = false,
                        Mensaje = "",
                        ExtraRespuesta = new DatosExtra { ObjExtra = JsonConvert.SerializeObject(LstObjetivo) }
                    };

            }
            catch (Exception ex)
            {
                respuesta = Errores.Error_Excepcion(ex, "No se pudo buscar el Objetivo.");
            }
            finally
            {
                Conexion.DesconectarDB();
            }
            return respuesta;
        }

    }
}
