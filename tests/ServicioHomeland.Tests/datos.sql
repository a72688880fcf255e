-- Datos de prueba: claves clave1 y clave2 (md5 hexadecimal)
INSERT INTO Cliente (IdCliente, RazonSocial, NombreFantasia, Cuit, FechaBaja)
VALUES (1, 'Seguridad del Sur S.A.', 'Sur', 20123456789, NULL), (2, 'Consorcio Norte', 'Norte', NULL, '2025-06-30');

INSERT INTO Objetivo (IdObjetivo, Nombre, IdDireccion, IdCliente, FechaBaja)
VALUES (1, 'Planta Norte', 10, 1, NULL), (2, 'Edificio Centro', NULL, 2, NULL);

INSERT INTO Empleado (IdEmpleado, NroDocumento, Contrasenia, Apellido, Nombre, LegajoRRHH, Cuil, FechaBaja)
VALUES (1, 30111222, 'a4a97ffc170ec7ab32b85b2129c69c50', 'Gómez', 'Ana', 'L-001', '27-30111222-4', NULL),
       (2, 30333444, '10dea63031376352d413a8e530654b8b', 'Pérez', 'Juan', 'L-002', '20-30333444-1', NULL);
