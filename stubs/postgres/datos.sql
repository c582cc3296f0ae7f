-- Stand-in for the program's SQL Server database: the catalog rows the code names by id or key,
-- and one administrator account (admin@backend.local, password "admin") with a membership.

INSERT INTO "Idioma" ("IdiomaId", "Clave", "Nombre", "Defecto", "Icono", "Activo") VALUES
    (1, 'es', 'Español', true, NULL, true), (2, 'en', 'English', false, NULL, true);

INSERT INTO "TipoUsuario" ("TipoUsuarioId", "ExpresionPassword", "Activo", "SesionPermanente", "SesionesSimultaneas", "TiempoSesion", "TiempoInactividad") VALUES
    (1, '.{6,}', true, false, true, 60, 30), (2, '.{6,}', true, false, true, 60, 30);
INSERT INTO "TipoUsuarioPorIdioma" ("TipoUsuarioId", "IdiomaId", "Nombre", "ComentarioExpresion") VALUES
    (1, 1, 'Administrador', 'Al menos 6 caracteres'), (1, 2, 'Administrator', 'At least 6 characters'),
    (2, 1, 'Usuario', 'Al menos 6 caracteres'), (2, 2, 'User', 'At least 6 characters');

INSERT INTO "Perfil" ("PerfilId", "Activo") VALUES (9, true), (10, true);
INSERT INTO "PerfilPorIdioma" ("PerfilId", "IdiomaId", "Nombre") VALUES
    (9, 1, 'Usuario'), (9, 2, 'User'), (10, 1, 'Administrador de membresía'), (10, 2, 'Membership administrator');

INSERT INTO "Plataforma" ("PlataformaId", "Nombre", "Activo") VALUES (1, 'Todo', true);
INSERT INTO "TipoDato" ("TipoDatoId", "Nombre", "Activo") VALUES (2, 'Numero', true), (7, 'URL', true);
INSERT INTO "Parametro" ("PlataformaId", "TipoDatoId", "Clave", "Nombre", "Descripcion", "Valor") VALUES
    (1, 2, 'PasswordUsuarioAutomatico', 'Password automático', '1: se genera y se envía por correo la contraseña de un usuario nuevo', '1'),
    (1, 7, 'URLSistema', 'URL del sistema', 'Dirección del sistema en los correos', 'http://127.0.0.1:8023/');

INSERT INTO "PlantillaCorreo" ("PlantillaCorreoId", "Clave", "DestinatariosFijos", "Destinatarios") VALUES (1, 'UsuarioRegistrado', false, NULL);
INSERT INTO "PlantillaCorreoPorIdioma" ("PlantillaCorreoId", "IdiomaId", "Nombre", "Asunto", "HTML", "Descripcion") VALUES
    (1, 1, 'Usuario registrado', 'Bienvenido', '<p>Hola {Nombre}, tu cuenta es {Correo} y tu contraseña {Password}. Entra en {URL}</p>', 'Alta de usuario'),
    (1, 2, 'Registered user', 'Welcome', '<p>Hello {Nombre}, your account is {Correo} and your password {Password}. Sign in at {URL}</p>', 'New user');

INSERT INTO "TipoImagen" ("TipoImagenId", "Nombre", "Estatus", "Alto", "Ancho") VALUES
    (1, 'Foto de perfil', true, 400, 400), (2, 'Portada', true, 315, 851), (3, 'Cuadrada', true, 1080, 1080), (4, 'Horizontal', true, 628, 1200);

INSERT INTO "TipoMembresia" ("TipoMembresiaId", "Nombre", "Descripcion", "Estatus", "Precio", "Descargas", "Usuarios") VALUES
    (1, 'Básica', 'Membresía básica', true, 0, 10, 5);
INSERT INTO "Membresia" ("MembresiaId", "TipoMembresiaId", "Codigo", "FechaActivo") VALUES (1, 1, 'M-0001', now());
INSERT INTO "Persona" ("PersonaId", "Nombres", "Apellidos", "NombreEmpresa", "GiroEmpresa", "FechaRegistro") VALUES
    (1, 'Administrador', 'Sistema', 'Empresa', 'Servicios', now());
INSERT INTO "Usuario" ("UsuarioId", "TipoUsuarioId", "PersonaId", "Cuenta", "Password", "ReiniciarPassword", "Activo", "IdiomaId") VALUES
    (1, 1, 1, 'admin@backend.local', '21232F297A57A5A743894A0E4A801FC3', false, true, 1);
INSERT INTO "MembresiaPorUsuario" ("MembresiaId", "UsuarioId", "TipoUsuarioId") VALUES (1, 1, 1);

-- Rows above were given their ids: move each identity past them.
DO $$
DECLARE c record;
BEGIN
    FOR c IN SELECT table_name, column_name FROM information_schema.columns WHERE table_schema = 'public' AND is_identity = 'YES' LOOP
        EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), COALESCE((SELECT max(%I) FROM %I), 0) + 1, false)',
            '"' || c.table_name || '"', c.column_name, c.column_name, c.table_name);
    END LOOP;
END $$;
