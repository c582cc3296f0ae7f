/*
 * Gives a Nombre for one Perfil in one Idioma.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class PerfilPorIdioma
    {
        [Key]
        public int PerfilPorIdiomaId { get; set; }
        public Int16 PerfilId { get; set; }
        /// <summary>
        /// Both navigations here are [NotMapped], so only the Int16 ids link the row in the
        /// mapping.
        /// </summary>
        [NotMapped]
        public virtual Perfil Perfil { get; set; }
        public Int16 IdiomaId { get; set; }
        [NotMapped]
        public virtual Idioma Idioma { get; set; }
        public string Nombre { get; set; }

    }
}
