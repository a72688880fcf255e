/*
 * Keeps login sessions in the database, one stored procedure call per method. Each method opens
 * its own ConexionDatos, passes the user, the session type and the userId, reads the first row of
 * the first result table and disconnects in finally. Only agregar lets failures reach the caller.
 * The others swallow every exception, so on failure fields keep their defaults and
 * ultimaSesionUsuario returns 0. Token.cs calls agregar at login and calls cargar then actualizar
 * each time it reads a token back.
 */
using System;
using System.Web;

using ITSur.Fw.Datos;

namespace CysaRia
{
    public class Sesion
    {
        /// <summary>
        /// Sent as TipoSesion in every procedure call, so every session this class creates or reads
        /// has this one type.
        /// </summary>
        private const int cCons_Sesion_Empleado = 1;

        public int idSesion;
        public DateTime FechaHoraInicio;
        public DateTime FechaHoraUltimaActividad;
        public Boolean Activa;
        public string serialDispositivoSesion;
        private ITSur.Fw.Common.LogEventos logEventos;
        public Sesion()
        {

        }

        /// <summary>
        /// Inserts a new session row and copies the returned id and start time into this instance.
        /// Token reads idSesion and FechaHoraInicio right after this call to build the token.
        /// </summary>
        public void agregar(int userIdInet, string serialDispositivo, string userId)
        {
            ConexionDatos my_Connection = new ConexionDatos();
            my_Connection.ConectarBD();
            try
            {
                ColeccionParametros parametros = new ColeccionParametros();
                parametros.Add("Usuario", userIdInet);
                parametros.Add("TipoSesion", cCons_Sesion_Empleado);
                parametros.Add("SerialDispositivo", serialDispositivo);
                parametros.Add("UserId", userId);


                System.Data.DataTable dtTabla = my_Connection.EjecutaSp("App_sp_Hl_Sesion_Agregar", parametros).Tables[0];
                System.Data.DataRow dr = dtTabla.Rows[0];

                // Both values are parsed from the columns' text. A missing row or a null column
                // throws, and the rethrow below passes the error to the caller.
                this.idSesion = int.Parse(dr["Sesion"].ToString());
                this.FechaHoraInicio = DateTime.Parse(dr["FechaHoraInicio"].ToString());
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed either way.
                my_Connection.DesconectarDB();
            }
        }

        /// <summary>
        /// Returns the id of the user's latest active session. It returns 0 when the procedure
        /// yields no row or any step fails, because the catch is empty.
        /// </summary>
        public int ultimaSesionUsuario(int userIdInet, string userId)
        {
            int sesion = 0;
            ConexionDatos my_Connection = new ConexionDatos();
            my_Connection.ConectarBD();
            try
            {
                ColeccionParametros parametros = new ColeccionParametros();
                parametros.Add("Usuario", userIdInet);
                parametros.Add("TipoSesion", cCons_Sesion_Empleado);
                parametros.Add("UserId", userId);

                System.Data.DataTable dtTabla = my_Connection.EjecutaSp("App_sp_Hl_UsuarioUltimaSesionActiva", parametros).Tables[0];

                System.Data.DataRow dr = dtTabla.Rows[0];

                
                sesion = int.Parse(dr["Sesion"].ToString());
            }
            catch (Exception)
            {
            }
            finally
            {
                my_Connection.DesconectarDB();
            }

            return sesion;
        }

        /// <summary>
        /// Fills the fields from the stored state of one session. Failures are ignored, so a
        /// missing row leaves idSesion at 0, Activa false, both dates at DateTime.MinValue and
        /// serialDispositivoSesion null.
        /// </summary>
        public void cargar(int userIdInet, int sesion, string userId)
        {
            ConexionDatos my_Connection = new ConexionDatos();
            my_Connection.ConectarBD();
            try
            {
                ColeccionParametros parametros = new ColeccionParametros();
                parametros.Add("Usuario", userIdInet);
                parametros.Add("TipoSesion", cCons_Sesion_Empleado);
                parametros.Add("Sesion", sesion);
                parametros.Add("UserId", userId);

                System.Data.DataTable dtTabla = my_Connection.EjecutaSp("App_sp_Hl_UsuarioEstadoSesion", parametros).Tables[0];

                System.Data.DataRow dr = dtTabla.Rows[0];

                this.idSesion = int.Parse(dr["Sesion"].ToString());
                // Boolean.Parse accepts only the text "True" or "False" in any letter case. Any
                // other text throws and is swallowed, leaving the fields set after this point at
                // their defaults.
                this.Activa = Boolean.Parse(dr["Activa"].ToString());
                this.FechaHoraInicio = DateTime.Parse(dr["FechaHoraInicio"].ToString());
                this.FechaHoraUltimaActividad = DateTime.Parse(dr["FechaHoraUltimaActividad"].ToString());
                this.serialDispositivoSesion = dr["SerialDispositivo"].ToString();
            }
            catch (Exception)
            {
            }
            finally
            {
                my_Connection.DesconectarDB();
            }
        }

        /// <summary>
        /// Runs the update procedure for an existing session. The returned row is read but not
        /// used, and any error is ignored.
        /// </summary>
        public void actualizar(int sesion, int userIdInet, string userId)
        {
            ConexionDatos my_Connection = new ConexionDatos();
            my_Connection.ConectarBD();
            try
            {
                ColeccionParametros parametros = new ColeccionParametros();
                parametros.Add("Usuario", userIdInet);
                parametros.Add("TipoSesion", cCons_Sesion_Empleado);
                parametros.Add("Sesion", sesion);
                parametros.Add("UserId", userId);

                System.Data.DataTable dtTabla = my_Connection.EjecutaSp("App_sp_Hl_UsuarioActualizarSesionActiva", parametros).Tables[0];

                System.Data.DataRow dr = dtTabla.Rows[0];
            }
            catch (Exception)
            {
            }
            finally
            {
                my_Connection.DesconectarDB();
            }
        }

        /// <summary>
        /// Same pattern as actualizar, using the procedure that closes the session. Errors are
        /// ignored.
        /// </summary>
        public void cerrar(int sesion, int userIdInet, string userId)
        {
            ConexionDatos my_Connection = new ConexionDatos();
            my_Connection.ConectarBD();
            try
            {
                ColeccionParametros parametros = new ColeccionParametros();
                parametros.Add("Usuario", userIdInet);
                parametros.Add("TipoSesion", cCons_Sesion_Empleado);
                parametros.Add("Sesion", sesion);
                parametros.Add("UserId", userId);

                System.Data.DataTable dtTabla = my_Connection.EjecutaSp("App_sp_Hl_UsuarioCerrarSesion", parametros).Tables[0];

                System.Data.DataRow dr = dtTabla.Rows[0];
            }
            catch (Exception)
            {
            }
            finally
            {
                my_Connection.DesconectarDB();
            }
        }
    }
}
