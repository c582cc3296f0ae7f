/*
 * Checks a module before it is saved and throws an Exception whose message is a key.
 * DatoNoEncontrado means a positive ModuloId is not stored, while zero means new. NombreRequerido
 * means a translation has no name. NombreRepetido means another module already uses that name in
 * the same language.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Servicios.Entidad;

namespace Servicios.Dominio
{
    public class ValidarModulo
    {
        public void ValidarEntidad(Modulo modulo, DbSet<Modulo> modulos, DbSet<ModuloPorIdioma> nombres)
        {
            if (modulo.ModuloId > 0 && !modulos.Any(p => p.ModuloId == modulo.ModuloId))
                throw new Exception("DatoNoEncontrado");
            foreach (var idioma in modulo.Idioma)
            {
                if (string.IsNullOrEmpty(idioma.Nombre))
                    throw new Exception("NombreRequerido");
                if (nombres.Any(p => p.ModuloId != modulo.ModuloId && p.IdiomaId == idioma.IdiomaId && p.Nombre == idioma.Nombre))
                    throw new Exception("NombreRepetido");
            }
        }
    }
}
