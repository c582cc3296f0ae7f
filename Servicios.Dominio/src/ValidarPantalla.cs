/*
 * Checks a screen before saving and throws key-message exceptions in order: DatoNoEncontrado for a
 * positive PantallaId that is not stored, NombreRequerido when any translation lacks a name, and
 * RutaRequerida for an empty Ruta. Only the first failure is reported.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Servicios.Entidad;

namespace Servicios.Dominio
{
    public class ValidarPantalla
    {
        public void ValidarEntidad(Pantalla pantalla, DbSet<Pantalla> pantallas)
        {
            if (pantalla.PantallaId > 0 && !pantallas.Any(p => p.PantallaId == pantalla.PantallaId))
                throw new Exception("DatoNoEncontrado");
            if (pantalla.Idioma.Any(p => string.IsNullOrEmpty(p.Nombre)))
                throw new Exception("NombreRequerido");
            if (string.IsNullOrEmpty(pantalla.Ruta))
                throw new Exception("RutaRequerida");
        }
    }
}
