-- Base de datos de Homeland, en el dialecto de SQLite para ServidorSql (stubs/ServidorSql), el reemplazo de SQL Server.
-- Lotes separados por GO; cada CREATE PROCEDURE guarda su cuerpo, que recibe los parámetros @P_ de ConexionDatos.

CREATE TABLE Empleado
(
    IdEmpleado INTEGER PRIMARY KEY,
    NroDocumento INTEGER NOT NULL UNIQUE,
    Contrasenia TEXT,               -- md5 hexadecimal de la clave
    Apellido TEXT,
    Nombre TEXT,
    LegajoRRHH TEXT,
    Cuil TEXT,
    FechaBaja TEXT
);

CREATE TABLE Cliente
(
    IdCliente INTEGER PRIMARY KEY,
    RazonSocial TEXT NOT NULL,
    NombreFantasia TEXT,
    Cuit INTEGER,                   -- 11 dígitos
    FechaBaja TEXT
);

CREATE TABLE Objetivo
(
    IdObjetivo INTEGER PRIMARY KEY,
    Nombre TEXT NOT NULL,
    IdDireccion INTEGER,
    IdCliente INTEGER NOT NULL REFERENCES Cliente (IdCliente),
    FechaBaja TEXT
);

CREATE TABLE Novedad
(
    IdNovedad INTEGER PRIMARY KEY,
    Descripcion TEXT NOT NULL
);

INSERT INTO Novedad (IdNovedad, Descripcion) VALUES (1, 'Ingreso'), (2, 'Egreso'), (3, 'Franco');

CREATE TABLE NovedadXEmpleado
(
    IdRelacion INTEGER PRIMARY KEY,
    IdNovedad INTEGER NOT NULL REFERENCES Novedad (IdNovedad),
    IdEmpleado INTEGER NOT NULL REFERENCES Empleado (IdEmpleado),
    IdObjetivo INTEGER NOT NULL REFERENCES Objetivo (IdObjetivo),
    FechaNovedad TEXT NOT NULL,
    FechaNovedadHasta TEXT,
    FechaAlta TEXT NOT NULL,
    UserId TEXT
);

CREATE TABLE Sesion
(
    IdSesion INTEGER PRIMARY KEY,
    Usuario INTEGER NOT NULL,
    TipoSesion INTEGER NOT NULL,
    SerialDispositivo TEXT,
    FechaHoraInicio TEXT NOT NULL,
    FechaHoraUltimaActividad TEXT NOT NULL,
    Activa BIT NOT NULL
);
GO

CREATE PROCEDURE sp_Hl_Empleado_Cargar AS
SELECT IdEmpleado, NroDocumento, Contrasenia, Apellido, Nombre, LegajoRRHH, Cuil, FechaBaja
FROM Empleado
WHERE NroDocumento = @P_NroDocumento;
GO

CREATE PROCEDURE sp_Hl_Empleado_Listar AS
SELECT IdEmpleado, NroDocumento, Contrasenia, Apellido, Nombre, LegajoRRHH, Cuil, FechaBaja
FROM Empleado
ORDER BY Apellido, Nombre;
GO

CREATE PROCEDURE sp_Hl_Cliente_Listar AS
SELECT IdCliente, RazonSocial, NombreFantasia, Cuit, FechaBaja
FROM Cliente
ORDER BY RazonSocial;
GO

CREATE PROCEDURE sp_Hl_Objetivo_Listar AS
SELECT IdObjetivo, Nombre, IdDireccion, IdCliente, FechaBaja
FROM Objetivo
ORDER BY Nombre;
GO

CREATE PROCEDURE sp_Hl_Novedad_Listar AS
SELECT IdNovedad, Descripcion
FROM Novedad
ORDER BY IdNovedad;
GO

-- Las fechas llegan como dd/MM/yyyy (estilo 103 de SQL Server)
CREATE PROCEDURE sp_Hl_NovedadXEmpleado_Listar AS
SELECT NE.IdRelacion, NE.IdEmpleado, E.Apellido || ', ' || E.Nombre AS Empleado, NE.IdNovedad, N.Descripcion AS Novedad,
       NE.FechaNovedad, NE.FechaAlta AS "Fecha Alta"
FROM NovedadXEmpleado NE
     JOIN Empleado E ON E.IdEmpleado = NE.IdEmpleado
     JOIN Novedad N ON N.IdNovedad = NE.IdNovedad
WHERE NE.IdEmpleado = @P_IdEmpleado
  AND (@P_FechaDesde_103 IS NULL
       OR date(NE.FechaNovedad) >= substr(@P_FechaDesde_103, 7, 4) || '-' || substr(@P_FechaDesde_103, 4, 2) || '-' || substr(@P_FechaDesde_103, 1, 2))
  AND (@P_FechaHasta_103 IS NULL
       OR date(NE.FechaNovedad) <= substr(@P_FechaHasta_103, 7, 4) || '-' || substr(@P_FechaHasta_103, 4, 2) || '-' || substr(@P_FechaHasta_103, 1, 2))
ORDER BY NE.FechaNovedad, NE.IdRelacion;
GO

CREATE PROCEDURE sp_Hl_NovedadXEmpleado_Agregar AS
INSERT INTO NovedadXEmpleado (IdNovedad, IdEmpleado, IdObjetivo, FechaNovedad, FechaNovedadHasta, FechaAlta, UserId)
SELECT @P_IdNovedad, @P_IdEmpleado, @P_IdObjetivo, datetime(@P_FechaNovedad), datetime(@P_FechaNovedadHasta), datetime('now', 'localtime'), @P_UserId
WHERE EXISTS (SELECT 1 FROM Objetivo WHERE IdObjetivo = @P_IdObjetivo)
  AND EXISTS (SELECT 1 FROM Novedad WHERE IdNovedad = @P_IdNovedad);

SELECT CASE WHEN changes() = 1 THEN 0 ELSE 1 END AS CodigoError,
       CASE WHEN changes() = 1 THEN 'La novedad se registró correctamente.'
            WHEN NOT EXISTS (SELECT 1 FROM Objetivo WHERE IdObjetivo = @P_IdObjetivo) THEN 'No existe el objetivo informado.'
            ELSE 'No existe la novedad informada.' END AS MensajeError,
       CASE WHEN changes() = 1 THEN last_insert_rowid() ELSE 0 END AS IdRelacion;
GO

CREATE PROCEDURE App_sp_Hl_Sesion_Agregar AS
INSERT INTO Sesion (Usuario, TipoSesion, SerialDispositivo, FechaHoraInicio, FechaHoraUltimaActividad, Activa)
VALUES (@P_Usuario, @P_TipoSesion, @P_SerialDispositivo, datetime('now', 'localtime'), datetime('now', 'localtime'), 1);

SELECT IdSesion AS Sesion, FechaHoraInicio
FROM Sesion
WHERE IdSesion = last_insert_rowid();
GO

CREATE PROCEDURE App_sp_Hl_UsuarioUltimaSesionActiva AS
SELECT IdSesion AS Sesion
FROM Sesion
WHERE Usuario = @P_Usuario AND TipoSesion = @P_TipoSesion AND Activa = 1
ORDER BY IdSesion DESC
LIMIT 1;
GO

CREATE PROCEDURE App_sp_Hl_UsuarioEstadoSesion AS
SELECT IdSesion AS Sesion, Activa, FechaHoraInicio, FechaHoraUltimaActividad, SerialDispositivo
FROM Sesion
WHERE IdSesion = @P_Sesion AND Usuario = @P_Usuario AND TipoSesion = @P_TipoSesion;
GO

CREATE PROCEDURE App_sp_Hl_UsuarioActualizarSesionActiva AS
UPDATE Sesion
SET FechaHoraUltimaActividad = datetime('now', 'localtime')
WHERE IdSesion = @P_Sesion AND Usuario = @P_Usuario AND TipoSesion = @P_TipoSesion AND Activa = 1;

SELECT IdSesion AS Sesion, FechaHoraUltimaActividad
FROM Sesion
WHERE IdSesion = @P_Sesion;
GO

CREATE PROCEDURE App_sp_Hl_UsuarioCerrarSesion AS
UPDATE Sesion
SET Activa = 0
WHERE IdSesion = @P_Sesion AND Usuario = @P_Usuario AND TipoSesion = @P_TipoSesion;

SELECT IdSesion AS Sesion, Activa
FROM Sesion
WHERE IdSesion = @P_Sesion;
GO
