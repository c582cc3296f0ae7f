/*
 * Checks a submodule before saving, in this order: DatoNoEncontrado for a positive SubmoduloId
 * that is not stored, ModuloRequerido when ModuloId is 0, and NombreRequerido when any translation
 * lacks a name.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Servicios.Entidad;

namespace Servicios.Dominio
{
    public class ValidarSubmodulo
    {
        public void ValidarEntidad(Submodulo submodulo, DbSet<Submodulo> submodulos)
        {
            if (submodulo.SubmoduloId > 0 && !submodulos.Any(p => p.SubmoduloId == submodulo.SubmoduloId))
                throw new Exception("DatoNoEncontrado");
            if (submodulo.ModuloId == 0)
                throw new Exception("ModuloRequerido");
            if (submodulo.Idioma.Any(p => string.IsNullOrEmpty(p.Nombre)))
                throw new Exception("NombreRequerido");
        }
    }
}
