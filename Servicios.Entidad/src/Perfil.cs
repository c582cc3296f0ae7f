/*
 * Profile entity with an Int16 key and an Activo flag. Its per-language names live in
 * PerfilPorIdioma and are held in the [NotMapped] Idioma list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Servicios.Entidad;

namespace Servicios.Entidad
{
    public class Perfil
    {
        #region Propiedades

        [NotMapped]
        public List<PerfilPorIdioma> Idioma { get; set; }
        [Key]
        public Int16 PerfilId { get; set; }
        public bool Activo { get; set; }

        #endregion
    }
}
