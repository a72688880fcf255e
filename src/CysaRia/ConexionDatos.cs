/*
 * Wraps a SQL Server connection and runs stored procedures, returning their results as DataSets or
 * a data reader. Every constructor reads the connection string into a static field, so all
 * instances share the last value read. The optional-parameter EjecutaSp opens a connection on
 * demand and closes it after filling. The output-parameter overload and EjecutarSpLectura use
 * whatever connection ConectarBD already opened, so ConectarBD must come first for them. Input
 * parameters are named with an @P_ prefix and dropped when their value is null or renders as an
 * empty string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ITSur.Fw.Datos;

namespace CysaRia
{
    public class ConexionDatos
    {
        #region Variables Privadas

        private static string strStringConexion;
        /// <summary>
        /// Null whenever no connection is held; DesconectarDB resets it and ConectarBD replaces it.
        /// </summary>
        private SqlConnection ConexionDB;
        /// <summary>
        /// When set, EjecutarSpLectura enlists its command in this transaction.
        /// </summary>
        private SqlTransaction TransaccionDB;

        #endregion

        #region Métodos

        /// <summary>
        /// Constructor
        /// </summary>
        public ConexionDatos()
        {            
            strStringConexion = Misc.connectionStrings("cadenaDeConexion");

        }


        /// <summary>
        /// Ejecuta un procedimiento almacenado y devuelve un dataset
        /// </summary>
        /// <param name="spNombre"></param>
        /// <param name="cp"></param>
        public DataSet EjecutaSp(string spNombre, ColeccionParametros cp = null, int timeOut = 30)
        {
            // Lets callers skip ConectarBD. After a successful fill this overload closes the
            // connection and nulls the field, so the next call reconnects.
            if (ConexionDB == null)
            {
                ConectarBD();
            }

            DataSet dsRetorno = new DataSet();
            SqlCommand scSP = new SqlCommand(spNombre.Trim(), ConexionDB);
            scSP.CommandType = CommandType.StoredProcedure;
            scSP.CommandTimeout = timeOut;

            if (cp != null)
            {
                foreach (var Parametro in cp)
                {
                    // An empty string is treated like null, so the procedure gets no value for
                    // that parameter. Numbers such as 0 are still sent because they render as "0".
                    if (Parametro.Value != null && Parametro.Value.ToString() != "")
                    {
                        scSP.Parameters.AddWithValue("@P_" + Parametro.Key, Parametro.Value);
                    }
                }
            }

            using (SqlDataAdapter daAdaptador = new SqlDataAdapter(scSP))
            {
                // If Fill throws, the cleanup below is skipped and the connection stays open until
                // the caller calls DesconectarDB.
                daAdaptador.Fill(dsRetorno);
                try
                {
                    scSP.Connection.Close();
                    scSP.Connection.Dispose();
                    scSP.Dispose();
                    daAdaptador.Dispose();

                    // Releases the already closed connection again and nulls the field. Any
                    // failure during this cleanup is swallowed, so the filled DataSet is still
                    // returned.
                    DesconectarDB();
                }
                catch { }
            }

            return dsRetorno;
        }


        /// <summary>
        /// Ejecuta una consulta con parametros de salida
        /// </summary>
        /// <param name="SqlString"></param>
        /// <param name="p"></param>
        /// <param name="pS"></param>
        /// <returns></returns>
        public DataSet EjecutaSp(string SqlString, ColeccionParametros p, ColeccionParametrosSalida pS)
        {
            DataSet dsRetorno = new DataSet();

            using (SqlCommand Comando = new SqlCommand())
            {
                // There is no on-demand connect here: ConexionDB must already be open from
                // ConectarBD, and this overload leaves it open.
                Comando.Connection = ConexionDB;
                Comando.CommandText = SqlString;
                Comando.CommandType = CommandType.StoredProcedure;
                // The timeout is in seconds, so 24000 allows roughly six and a half hours, against
                // the other overload's 30-second default.
                Comando.CommandTimeout = 24000;

                if (p != null)
                {
                    PreparaSqlComand(Comando, p, pS);
                }

                using (SqlDataAdapter daAdaptador = new SqlDataAdapter(Comando))
                {
                    daAdaptador.Fill(dsRetorno);
                }

                // Outputs are appended after the inputs, and inputs with empty values are skipped,
                // so the outputs are found by counting back from the end. With 3 inputs sent and 2
                // outputs, Count is 5 and Posicion is 3, so parameters 3 and 4 fill pS[0] and
                // pS[1] in order.
                int Posicion = Comando.Parameters.Count - pS.Count;

                // extrae los parametros de salida y los carga a la colección para enviar
                for (int i = Posicion; i < Posicion + pS.Count; i++)
                {
                    pS[i - Posicion].ValorParametro = Comando.Parameters[i].Value;
                }
            }
            return dsRetorno;                   

        }

        /// <summary>
        /// Carga los parametros de entrada y salida en el comando SQL
        /// </summary>
        /// <param name="oCmd"></param>
        /// <param name="p"></param>
        /// <param name="pS"></param>
        int PreparaSqlComand(SqlCommand oCmd, ColeccionParametros p, ColeccionParametrosSalida pS = null)
        {

            foreach (var Parametro in p)
            {
                if (Parametro.Value != null && Parametro.Value.ToString() != "")
                {
                    Object Valor = Parametro.Value;


                    // A value whose text Misc.esGUID accepts is sent as a Guid rather than as a
                    // string.
                    if (ITSur.Fw.Datos.Misc.esGUID(Valor.ToString()))
                    {
                        Valor = new System.Guid(Valor.ToString());
                    }

                    oCmd.Parameters.AddWithValue("@P_" + Parametro.Key, Valor);
                }
            }

            // carga los parametros de salida al procedimiento.            
            if (pS != null)
            {
                foreach (ItemParametroSalida item in pS)
                {
                    // The size comes from Longitud and the type from casting TipoDatoSql to
                    // SqlDbType, so TipoDatoSql must hold a SqlDbType value.
                    SqlParameter Parametro1 = new SqlParameter("@P_" + item.NombreParametro,
                                        (System.Data.SqlDbType)item.TipoDatoSql,
                                        item.Longitud);

                    Parametro1.Direction = ParameterDirection.Output;
                    oCmd.Parameters.Add(Parametro1);
                }
            }

            return 1;
        }

        /// <summary>
        /// Ejecuta una consulta de solo lectura
        /// El lector cierra la conexión cuando se lo cierra.
        /// </summary>
        /// <param name="pesSql"></param>
        /// <returns></returns>
        public SqlDataReader EjecutarSpLectura(string pesSql)
        {

            SqlCommand scSql;
            // Joins the pending transaction when one is set. CommandType is left at its default,
            // so the text runs as a plain SQL statement.
            if (TransaccionDB != null)
            {
                scSql = new SqlCommand(pesSql.Trim(), ConexionDB, TransaccionDB);
            }
            else
            {
                scSql = new SqlCommand(pesSql.Trim(), ConexionDB);
            }
            // CloseConnection ties the connection to the reader, so the caller must close the
            // returned reader to release the connection.
            SqlDataReader rReturn = scSql.ExecuteReader(CommandBehavior.CloseConnection);

            try
            {
                scSql.Dispose();
            }
            catch
            {
            }
            return rReturn;
        }


        /// <summary>
        /// Establecemos la conexión con nuestra BD
        /// </summary>
        public void ConectarBD()
        {
            try
            {
                // Always builds a new connection from the shared string. Open failures reach the
                // caller as exceptions.
                ConexionDB = new SqlConnection(strStringConexion);
                ConexionDB.Open();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Desconectamos la BD
        /// </summary>
        public void DesconectarDB()
        {
            // The null check and the reset make repeated calls do nothing, which the callers'
            // finally blocks rely on after EjecutaSp has already disconnected.
            if (ConexionDB != null)
            {
                ConexionDB.Close();
                ConexionDB.Dispose();
                ConexionDB = null;
            }
        }

        #endregion
    }
}
