/*
 * Checks an edited user. Cuenta must parse as a mail address and must not belong to a different
 * UsuarioId, so keeping one's own account passes. Persona.Nombres is required, and a null Persona
 * counts as missing.
 */
using System;
using System.Linq;
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Servicios.Entidad;

namespace Servicios.Dominio
{
    public class ValidarUsuario
    {
        public void ValidarEntidad(UsuarioModeloEdicion usuario, DbSet<Usuario> usuarios)
        {
            if (!MailAddress.TryCreate(usuario.Cuenta, out _))
                throw new Exception("CuentaInvalida");
            if (usuarios.Any(p => p.Cuenta == usuario.Cuenta && p.UsuarioId != usuario.UsuarioId))
                throw new Exception("CuentaRepetida");
            if (string.IsNullOrEmpty(usuario.Persona?.Nombres))
                throw new Exception("NombreRequerido");
        }
    }
}
