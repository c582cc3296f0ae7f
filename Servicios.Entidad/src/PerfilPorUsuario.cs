/*
 * Join row assigning a Perfil to a Usuario, with an int user key and an Int16 profile key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class PerfilPorUsuario
    {
        #region Propiedades
        [Key]
        public int PerfilPorUsuarioId { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public Int16 PerfilId { get; set; }
        public virtual Perfil Perfil { get; set; }

        #endregion

    }
}
