/*
 * Flat user view. It merges Usuario ids and Cuenta, Persona fields, Membresia fields with its
 * TipoMembresia, and the membership's logos. It also carries a list of TipoMembresia items, an
 * avatar and an EdicionPostRestAPIURL string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class UsuarioDTO
    {

        #region Propiedades

        public int UsuarioId { get; set; }
        public int PersonaId { get; set; }
        public string Cuenta { get; set; }

        /// <summary>
        /// These Persona fields are copied flat rather than held as a Persona object.
        /// </summary>
        public string Nombres { get; set; }

        public string Apellidos { get; set; }

        public string Telefono { get; set; }

        public string NombreEmpresa { get; set; }

        public string NoContratoMelvetix { get; set; }

        public string GiroEmpresa { get; set; }

        /// <summary>
        /// MembresiaId names the membership; MembresiaPorUsuarioId names the row linking it to this
        /// user.
        /// </summary>
        public int MembresiaId { get; set; }

        public int MembresiaPorUsuarioId { get; set; }
        

        public int TipoUsuarioId { get; set; }
        public string EdicionPostRestAPIURL { get; set; }
        public int TipoMembresiaId { get; set; }
        public virtual TipoMembresia TipoMembresia { get; set; }
        /// <summary>
        /// Codigo, SolicitudCambio, FechaSolicitudCambio and FechaActivo mirror the Membresia
        /// fields of the same names and types.
        /// </summary>
        public string Codigo { get; set; }
        public bool? SolicitudCambio { get; set; }
        /// <summary>
        /// Nullable bool, so it has three states: true, false or unset.
        /// </summary>
        public bool? Activo { get; set; }

        public DateTime? FechaSolicitudCambio { get; set; }
        public DateTime? FechaActivo { get; set; }
        /// <summary>
        /// Neither list is initialised here, so both are null until assigned.
        /// </summary>
        public List<LogotipoPorMembresia> Logotipos { get; set; }
        public List<TipoMembresia> membresias { get; set; }
        public string Avatar { get; set; }

        #endregion       
    }
}
