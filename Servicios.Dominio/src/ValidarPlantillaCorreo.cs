/*
 * Checks a stored mail template and throws DatoNoEncontrado, DestinatariosInvalidos or
 * AsuntoRequerido. When DestinatariosFijos is set, Destinatarios must be a non-empty
 * comma-separated list in which every trimmed entry is a valid address. Every translation needs an
 * Asunto.
 */
using System;
using System.Linq;
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Servicios.Entidad;

namespace Servicios.Dominio
{
    public class ValidarPlantillaCorreo
    {
        public void ValidarEntidad(PlantillaCorreo plantilla, DbSet<PlantillaCorreo> plantillas)
        {
            if (!plantillas.Any(p => p.PlantillaCorreoId == plantilla.PlantillaCorreoId))
                throw new Exception("DatoNoEncontrado");
            // A trailing comma leaves an empty last entry, which TryCreate rejects, so the whole
            // list fails.
            if (plantilla.DestinatariosFijos && (string.IsNullOrEmpty(plantilla.Destinatarios) || !plantilla.Destinatarios.Split(',').All(p => MailAddress.TryCreate(p.Trim(), out _))))
                throw new Exception("DestinatariosInvalidos");
            if (plantilla.Idioma.Any(p => string.IsNullOrEmpty(p.Asunto)))
                throw new Exception("AsuntoRequerido");
        }
    }
}
