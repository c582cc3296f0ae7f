/*
 * Each row links one Evento to one Imagen by their required int keys, with a navigation property
 * for each end.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class EventoPorImagen
    {

        #region Propiedades

        [Key]
        [Required]
        public int EventoPorImagenId { get; set; }

        [Required]
        public int EventoId { get; set; }

        public virtual Evento Evento { get; set; }

        [Required]
        public int ImagenId { get; set; }

        public virtual Imagen Imagen { get; set; }

        #endregion
    }
}
