/*
 * Reads and records employee incidences through stored procedures, wrapping the results in
 * RespuestaWS. Listar_Novedades_De_Empleado filters by employee and an optional date range and
 * returns JSON with partly filled Empleado and Novedad objects. The two Registrar_Novedad
 * overloads add an incidence and differ only in whether an end date is sent. Each method opens its
 * own ConexionDatos, disconnects in a finally block and converts exceptions into error responses.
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
    public class NovedadEmpleado 
    {
        [DataMember]
        public int IdRelacion { get; internal set; }
        [DataMember]
        public DateTime FechaNovedad { get; internal set; }
        [DataMember]
        public Novedad Novedad { get; internal set; }
        [DataMember]
        public Empleado Empleado { get; internal set; }
        [DataMember]
        public Objetivo Objetivo { get; internal set; }
        [DataMember]
        public DateTime FechaAlta { get; internal set; }

        static internal RespuestaWS Listar_Novedades_De_Empleado(string userIdInet, DateTime fechaDesde, DateTime fechaHasta)
        {
            RespuestaWS respuesta;
            List<NovedadEmpleado> LstNovedadEmpleado = new List<NovedadEmpleado>();
            ConexionDatos Conexion = new ConexionDatos();
            Conexion.ConectarBD();
            try
            {
                ColeccionParametros Cp = new ColeccionParametros();
                // The argument named userIdInet is sent as the IdEmpleado parameter.
                Cp.Add("IdEmpleado", userIdInet);
                // default(DateTime) means no bound: the parameter is left out, so passing both
                // defaults lists without a date filter. Bounds are sent as day/month/year text.
                if (fechaDesde != default(DateTime))
                    Cp.Add("FechaDesde_103", fechaDesde.ToString("dd/MM/yyyy"));
                if (fechaHasta != default(DateTime))
                    Cp.Add("FechaHasta_103", fechaHasta.ToString("dd/MM/yyyy"));

                foreach (System.Data.DataRow dr in Conexion.EjecutaSp("sp_Hl_NovedadXEmpleado_Listar", Cp).Tables[0].Rows)
                {
                    // Only IdEmpleado and Apellido are set on the Empleado, and Apellido comes
                    // from the column named Empleado. Objetivo is never filled and serializes as
                    // null.
                    NovedadEmpleado Nov = new NovedadEmpleado
                    {
                        IdRelacion = (int)dr["IdRelacion"],
                        Empleado = new Empleado { IdEmpleado = (int)dr["IdEmpleado"], Apellido = Utilidades.IsNull(dr["Empleado"].ToString(), "").Trim() },
                        Novedad = new Novedad { IdNovedad = (int)dr["IdNovedad"], Descripcion = Utilidades.IsNull(dr["Novedad"].ToString(), "").Trim() },
                    };
                    DateTime dtNovedad = new DateTime();
                    // When the text does not parse, TryParse leaves DateTime.MinValue, so a bad or
                    // null date shows up as that value instead of failing the listing. Parsing
                    // follows the current culture.
                    DateTime.TryParse(dr["FechaNovedad"].ToString().Trim(), out dtNovedad);
                    Nov.FechaNovedad = dtNovedad;

                    DateTime dtAlta = new DateTime();
                    // This column name contains a space and must match the procedure's result
                    // exactly.
                    DateTime.TryParse(dr["Fecha Alta"].ToString().Trim(), out dtAlta);
                    Nov.FechaAlta = dtAlta;

                    LstNovedadEmpleado.Add(Nov);
                }

                if (LstNovedadEmpleado.Count < 0)
                    respuesta = Errores.Error_NoExistenNovedades();
                else
                    respuesta = new RespuestaWS
                    {
                        EsError = false,
                        Mensaje = "",
                        ExtraRespuesta = new DatosExtra { ObjExtra = JsonConvert.SerializeObject(LstNovedadEmpleado) }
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

        /// <summary>
        /// The employee id is sent twice, as IdEmpleado and as UserId. Dates go as strings, and
        /// EjecutaSp drops an empty fechahasta, which makes this call behave like the four-argument
        /// overload.
        /// </summary>
        internal static RespuestaWS Registrar_Novedad(int userIdInet, int idNovedad, string fecha, string fechahasta, int IdObjetivo)
        {
            RespuestaWS respuesta;
            ConexionDatos Conexion = new ConexionDatos();
            Conexion.ConectarBD();
            try
            {
                ColeccionParametros Cp = new ColeccionParametros();
                Cp.Add("IdNovedad", idNovedad);
                Cp.Add("IdEmpleado", userIdInet);
                Cp.Add("IdObjetivo", IdObjetivo);
                Cp.Add("FechaNovedad", fecha);
                Cp.Add("FechaNovedadHasta", fechahasta);
                Cp.Add("UserId", userIdInet);
                System.Data.DataTable dt = Conexion.EjecutaSp("sp_Hl_NovedadXEmpleado_Agregar", Cp).Tables[0];

                // The procedure reports its outcome in the first row. A nonzero CodigoError
                // returns its MensajeError as an error, and zero returns success with the new
                // IdRelacion in LngExtra. No rows at all gives the generic registration error.
                if (dt.Rows.Count > 0)
                {
                    if ((int)dt.Rows[0]["CodigoError"] != 0)
                    {
                        respuesta = new RespuestaWS { EsError = true, Mensaje = dt.Rows[0]["MensajeError"].ToString().Trim() };
                    }
                    else
                    {
                        respuesta = new RespuestaWS { EsError = false, Mensaje = dt.Rows[0]["MensajeError"].ToString().Trim()
                                    , ExtraRespuesta = new DatosExtra { LngExtra = (int)dt.Rows[0]["IdRelacion"] } };
                        
                    }
                }
                else
                {
                    respuesta = Errores.Error_RegistroNovedades();
                }

            }
            catch (Exception ex)
            {
                respuesta = Errores.Error_Excepcion(ex, "No se pudo crear la novedades.");
            }
            finally
            {
                Conexion.DesconectarDB();
            }
            return respuesta;
        }


        /// <summary>
        /// Same as the overload above but without FechaNovedadHasta, so no end date is sent to the
        /// procedure.
        /// </summary>
        internal static RespuestaWS Registrar_Novedad(int userIdInet, int idNovedad, string fecha, int IdObjetivo)
        {
            RespuestaWS respuesta;
            ConexionDatos Conexion = new ConexionDatos();
            Conexion.ConectarBD();
            try
            {
                ColeccionParametros Cp = new ColeccionParametros();
                Cp.Add("IdNovedad", idNovedad);
                Cp.Add("IdEmpleado", userIdInet);
                Cp.Add("IdObjetivo", IdObjetivo);
                Cp.Add("FechaNovedad", fecha);
                Cp.Add("UserId", userIdInet);
                System.Data.DataTable dt = Conexion.EjecutaSp("sp_Hl_NovedadXEmpleado_Agregar", Cp).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    if ((int)dt.Rows[0]["CodigoError"] != 0)
                    {
                        respuesta = new RespuestaWS { EsError = true, Mensaje = dt.Rows[0]["MensajeError"].ToString().Trim() };
                    }
                    else
                    {
                        respuesta = new RespuestaWS
                        {
                            EsError = false,
                            Mensaje = dt.Rows[0]["MensajeError"].ToString().Trim()
                                    ,
                            ExtraRespuesta = new DatosExtra { LngExtra = (int)dt.Rows[0]["IdRelacion"] }
                        };

                    }
                }
                else
                {
                    respuesta = Errores.Error_RegistroNovedades();
                }

            }
            catch (Exception ex)
            {
                respuesta = Errores.Error_Excepcion(ex, "No se pudo crear la novedades.");
            }
            finally
            {
                Conexion.DesconectarDB();
            }
            return respuesta;
        }
    
    }
}
