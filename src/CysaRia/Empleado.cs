/*
 * Loads employee records from stored procedures and returns them as JSON inside a RespuestaWS.
 * ObtenerEmpleado looks up one employee by document number and also hands back the object through
 * an out parameter; Listar_Empleados returns every row of the listing procedure. Both open a
 * ConexionDatos, map each row with trimmed strings, release the connection in a finally block and
 * turn exceptions into error responses. The password column is kept in two places:
 * ContraseniaEncriptada, left out of Json.NET output, and the private _pass, read only through
 * GetContrasenia.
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
    public class Empleado
    {
        [DataMember]
        public string UserIdInet { get; internal set; }
        [DataMember]
        public int IdEmpleado { get; internal set; }

        /// <summary>
        /// JsonIgnore keeps this out of the JSON built with JsonConvert below. The DataMember
        /// attribute still exposes it to data-contract serialization.
        /// </summary>
        [DataMember]
        [JsonIgnore]
        public string ContraseniaEncriptada { get; internal set; }

        /// <summary>
        /// Not a DataMember, so it never appears in serialized output. The initializer in
        /// ObtenerEmpleado can set it directly because that code is inside the class.
        /// </summary>
        private string _pass;
        /// <summary>
        /// Write-only: the value can be set from outside but is read back only through
        /// GetContrasenia.
        /// </summary>
        public string Contrasenia
        {
            set { _pass = value; }
        }

        public string GetContrasenia()
        {
            return _pass;
        }

        [DataMember]
        public string Apellido { get; internal set; }
        [DataMember]
        public string Nombre { get; internal set; }
        [DataMember]
        public Int64 NroDocumento { get; internal set; }
        [DataMember]
        public string Cuil { get; internal set; }
        [DataMember]
        public string LegajoRRHH { get; internal set; }
        [DataMember]
        public string FechaBaja { get; internal set; }

        public static RespuestaWS ObtenerEmpleado(string uIdentificacion, out Empleado empleado)
        {
            // Assigned before anything else, so the out parameter holds an empty Empleado on every
            // error path.
            empleado = new Empleado();
            RespuestaWS RespModel;

            ConexionDatos DB = new ConexionDatos();
            DB.ConectarBD();
            try
            {
                ColeccionParametros Cp = new ColeccionParametros();
                // EjecutaSp drops a null or empty identification, so the procedure then runs
                // without a document number.
                Cp.Add("NroDocumento", uIdentificacion);
                System.Data.DataTable dt = DB.EjecutaSp("sp_Hl_Empleado_Cargar", Cp).Tables[0];

                // Exactly one match is required. Zero rows and several rows both produce an error,
                // each with its own message.
                if (dt.Rows.Count == 1)
                {
                    System.Data.DataRow row = dt.Rows[0];
                    // UserIdInet and NroDocumento both come from the NroDocumento column, once as
                    // trimmed text and once converted to Int64. FechaBaja is not loaded here.
                    empleado = new Empleado
                    {
                        UserIdInet = row["NroDocumento"].ToString().Trim(),
                        ContraseniaEncriptada = Utilidades.IsNull(row["Contrasenia"].ToString(), "").Trim(),
                        IdEmpleado = (int)row["IdEmpleado"],
                        Apellido = Utilidades.IsNull(row["Apellido"].ToString(), "").Trim(),
                        Nombre = Utilidades.IsNull(row["Nombre"].ToString(), "").Trim(),
                        NroDocumento = Convert.ToInt64(row["NroDocumento"]),
                        LegajoRRHH = Utilidades.IsNull(row["LegajoRRHH"].ToString(), "").Trim(),
                        Cuil = Utilidades.IsNull(row["Cuil"].ToString(), "").Trim()
                        ,_pass = Utilidades.IsNull(row["Contrasenia"].ToString(), "").Trim()
                    };

                    // StrExtra carries the user id on its own, and ObjExtra carries the whole
                    // employee serialized without ContraseniaEncriptada.
                    RespModel = new RespuestaWS
                    {
                        EsError = false,
                        ExtraRespuesta = new DatosExtra { StrExtra = empleado.UserIdInet
                            , ObjExtra = JsonConvert.SerializeObject(empleado) }
                    };
                        
                }
                else
                {
                    RespModel = new RespuestaWS
                    {
                        EsError = true,
                        Mensaje = (dt.Rows.Count > 0 ? "Existe más de un usuario para los datos enviados." : "No existe el usuario informado")
                    };
                }
            }
            catch (Exception ex)
            {
                RespModel = Errores.Error_Excepcion(ex, "Error al verificar la existencia del usuario.\n");
            }
            finally
            {
                DB.DesconectarDB();
            }
            return RespModel;
        }


        static internal RespuestaWS Listar_Empleados()
        {
            RespuestaWS respuesta;
            List<Empleado> LstEmpleado = new List<Empleado>();
            ConexionDatos Conexion = new ConexionDatos();
            Conexion.ConectarBD();
            try
            {
                foreach (System.Data.DataRow dr in Conexion.EjecutaSp("sp_Hl_Empleado_Listar").Tables[0].Rows)
                {
                    // Same mapping as in ObtenerEmpleado plus FechaBaja. _pass is not set, so
                    // GetContrasenia returns null for listed employees.
                    Empleado Empl = new Empleado
                    {
                        UserIdInet = dr["NroDocumento"].ToString().Trim(),
                        ContraseniaEncriptada = Utilidades.IsNull(dr["Contrasenia"].ToString(), "").Trim(),
                        IdEmpleado = (int)dr["IdEmpleado"],
                        Apellido = Utilidades.IsNull(dr["Apellido"].ToString(), "").Trim(),
                        Nombre = Utilidades.IsNull(dr["Nombre"].ToString(), "").Trim(),
                        NroDocumento = Convert.ToInt64(dr["NroDocumento"]),
                        LegajoRRHH = Utilidades.IsNull(dr["LegajoRRHH"].ToString(), "").Trim(),
                        Cuil = Utilidades.IsNull(dr["Cuil"].ToString(), "").Trim(),
                        FechaBaja = Utilidades.IsNull(dr["FechaBaja"].ToString(), "").Trim(),
                    };


                    LstEmpleado.Add(Empl);
                }

                if (LstEmpleado.Count < 0)
                    respuesta = Errores.Error_NoExisteEmpleado();
                else
                    respuesta = new RespuestaWS
                    {
                        EsError = false,
                        Mensaje = "",
                        ExtraRespuesta = new DatosExtra { ObjExtra = JsonConvert.SerializeObject(LstEmpleado) }
                    };

            }
            catch (Exception ex)
            {
                respuesta = Errores.Error_Excepcion(ex, "No se pudo buscar el empleado.");
            }
            finally
            {
                Conexion.DesconectarDB();
            }
            return respuesta;
        }
    }
}
