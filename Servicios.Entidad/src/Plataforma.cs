/*
 * Platform entity with an Int16 key, a Nombre and an Activo flag. Parametro rows point to it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    public class Plataforma
    {
        #region Propiedades

        [Key]
        public Int16 PlataformaId { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }

        #endregion
    }
}
