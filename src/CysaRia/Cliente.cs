/*
 * Maps rows of the client listing procedure into Cliente objects and returns them as a JSON string
 * inside a RespuestaWS. Listar_Clientes opens a ConexionDatos, runs the procedure, builds one
 * Cliente per row and closes the connection in a finally block. Any exception becomes an error
 * response instead of propagating. Setting Cuit also rebuilds the formatted StrCuit.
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
    public class Cliente
    {
        private Int64 cuit;

        [DataMember]
        public int IdCliente { get; internal set; }
        [DataMember]
        public string RazonSocial { get; internal set; }
        [DataMember]
        public string NombreFantasia { get; internal set; }
        [DataMember]
        public string StrCuit { get; internal set; }
        [DataMember]
        public Int64 Cuit
        {
            get { return cuit; }
            internal set
            {
                cuit = value;
                string cCuit = cuit.ToString();

                // Left-pads with zeros to 11 digits so the split below has enough characters; for
                // example 123456789 becomes 00123456789.
                if (cCuit.Length < 11)
                {
                    cCuit = new string('0', 11 - cCuit.Length) + cCuit;
                }
                // Splits into the first two digits, the middle and the last digit, so 20123456789
                // gives 20-12345678-9. A value longer than 11 digits puts the extra digits in the
                // middle part.
                StrCuit = cCuit.Substring(0, 2) + "-" +
                                cCuit.Substring(2, cCuit.Length - 1 - 2) + "-" +
                                 cCuit.Substring(cCuit.Length - 1, 1);
            }
        }
        [DataMember]
        public string FechaBaja { get; internal set; }


        /// <summary>
        /// Display text is the trade name, so a client with no trade name shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            return NombreFantasia;
        }

        static internal RespuestaWS Listar_Clientes()
        {
            RespuestaWS respuesta;
            List<Cliente> LstClientes = new List<Cliente>();
            ConexionDatos Conexion = new ConexionDatos();
            Conexion.ConectarBD();
            try
            {
                // After a successful fill, EjecutaSp closes and releases the connection itself, so
                // the finally block below only has work to do when the call throws.
                foreach (System.Data.DataRow dr in Conexion.EjecutaSp("sp_Hl_Cliente_Listar").Tables[0].Rows)
                {
                    // A non-integer IdCliente or a non-numeric Cuit throws here, and the whole
                    // listing turns into the exception response.
                    Cliente Cli = new Cliente()
                    {
                        IdCliente = (int)dr["IdCliente"],
                        RazonSocial = Utilidades.IsNull(dr["RazonSocial"].ToString(), "").Trim(),
                        NombreFantasia = Utilidades.IsNull(dr["NombreFantasia"].ToString(), "").Trim(),
                        Cuit = Convert.ToInt64(Utilidades.IsNull(dr["Cuit"], "0")),
                        FechaBaja = Utilidades.IsNull(dr["FechaBaja"].ToString(), "").Trim(),
                    };


                    LstClientes.Add(Cli);
                }

                if (LstClientes.Count < 0)
                    respuesta = Errores.Error_NoExisteCliente();
                else
                    respuesta = new RespuestaWS
                    {
                        EsError = false,
                        Mensaje = "",
                        ExtraRespuesta = new DatosExtra { ObjExtra = JsonConvert.SerializeObject(LstClientes) }
                    };

            }
            catch (Exception ex)
            {
                respuesta = Errores.Error_Excepcion(ex, "No se pudo buscar el cliente.");
            }
            finally
            {
                Conexion.DesconectarDB();
            }
            return respuesta;
        }
    }
}
