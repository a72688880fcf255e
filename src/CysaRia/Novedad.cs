/*
 * Lists the incidence types that a stored procedure returns for a given user and returns them as a
 * JSON array inside a RespuestaWS. The method opens a ConexionDatos, maps each row to an id and a
 * trimmed description, and disconnects in a finally block. Exceptions become an error response.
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
    public class Novedad 
    {
        [DataMember]
        public int IdNovedad { get; internal set; }
        [DataMember]
        public string Descripcion { get; internal set; }

        static internal RespuestaWS Listar_Novedad(string userIdInet)
        {
            RespuestaWS respuesta;
            List<Novedad> LstNovedad = new List<Novedad>();
            ConexionDatos Conexion = new ConexionDatos();
            Conexion.ConectarBD();
            try
            {
                ColeccionParametros Cp = new ColeccionParametros();
                // The user id goes to the procedure's UserId parameter. EjecutaSp drops a null or
                // empty value, and the procedure then runs without it.
                Cp.Add("UserId", userIdInet);
                foreach (System.Data.DataRow dr in Conexion.EjecutaSp("sp_Hl_Novedad_Listar", Cp).Tables[0].Rows)
                {
                    Novedad Nov = new Novedad
                    {
                        IdNovedad = (int)dr["IdNovedad"],
                        Descripcion = Utilidades.IsNull(dr["Descripcion"].ToString(), "").Trim()
                    };


                    LstNovedad.Add(Nov);
                }

                if (LstNovedad.Count < 0)
                    respuesta = Errores.Error_NoExistenNovedades();
                else
                    respuesta = new RespuestaWS
                    {
                        EsError = false,
                        Mensaje = "",
                        ExtraRespuesta = new DatosExtra { ObjExtra = JsonConvert.SerializeObject(LstNovedad) }
                    };

            }
            catch (Exception ex)
            {
                respuesta = Errores.Error_Excepcion(ex, "No se pudieron buscar novedades.");
            }
            finally
            {
                Conexion.DesconectarDB();
            }
            return respuesta;
        }
    }
}
