/*
 * Entity Framework Core context for the services database, exposing one set per table plus read
 * sets for the per-language views. Callers query and save through these sets, while
 * OnModelCreating only adds keys for the view types; all other mapping follows EF Core
 * conventions. The provider and connection come entirely from the options passed in, since no
 * OnConfiguring override exists.
 */
using Microsoft.EntityFrameworkCore;
using Servicios.Entidad;
using Servicios.Entidad.Partial;

namespace Servicios.Datos
{
    /// <summary>
    /// Clase de acceso a datos. Controla las conexiones a la base de datos y todas serán
    /// manejadas.
    /// </summary>
    public class AccesoDatos : DbContext
    {
        /// <summary>
        /// The options object carries the database provider and connection string, so one class can
        /// target any database configured by whoever builds the options; the context holds no
        /// connection settings of its own.
        /// </summary>
        public AccesoDatos(DbContextOptions<AccesoDatos> options)
            : base(options) { }

        /// <summary>
        /// Under EF Core's default naming each set maps to a table named after its property, so
        /// renaming a property changes the table it reads unless a mapping elsewhere pins the name.
        /// </summary>
        public DbSet<Idioma> Idioma { get; set; }
        public DbSet<ModuloPorIdioma> ModuloPorIdioma { get; set; }
        public DbSet<PantallaPorIdioma> PantallaPorIdioma { get; set; }
        public DbSet<SubmoduloPorIdioma> SubmoduloPorIdioma { get; set; }
        public DbSet<Servicios.Entidad.Modulo> Modulo { get; set; }

        public DbSet<TipoUsuario> TipoUsuario { get; set; }
        public DbSet<TipoUsuarioPorIdioma> TipoUsuarioPorIdioma { get; set; }
        public DbSet<Pantalla> Pantalla { get; set; }
        public DbSet<Usuario> Usuario { get; set; }
        public DbSet<Sesion> Sesion { get; set; }
        public DbSet<Persona> Persona { get; set; }
        public DbSet<Perfil> Perfil { get; set; }
        public DbSet<PerfilPorIdioma> PerfilPorIdioma { get; set; }
        public DbSet<PerfilPorUsuario> PerfilPorUsuario { get; set; }
        public DbSet<Permiso> Permiso { get; set; }
        public DbSet<PermisoPorIdioma> PermisoPorIdioma { get; set; }
        public DbSet<PermisoPorPantalla> PermisoPorPantalla { get; set; }
        public DbSet<PermisoPorPerfil> PermisoPorPerfil { get; set; }
        public DbSet<Plataforma> Plataforma { get; set; }
        public DbSet<TipoDato> TipoDato { get; set; }
        public DbSet<PlantillaCorreo> PlantillaCorreo { get; set; }
        public DbSet<Parametro> Parametro { get; set; }
        public DbSet<Token> Token { get; set; }
        public DbSet<PlantillaCorreoPorIdioma> PlantillaCorreoPorIdioma { get; set; }
        public DbSet<TokenPorIdioma> TokenPorIdioma { get; set; }
        public DbSet<TokenPorPlantillaCorreo> TokenPorPlantillaCorreo { get; set; }
        public DbSet<TipoIcono> TipoIcono { get; set; }
        public DbSet<Submodulo> Submodulo { get; set; }
        public DbSet<ImagenStored> ImagenStored { get; set; }

        /// <summary>
        /// These sets cover the image catalogue side (categories, events, memberships, downloads,
        /// ratings), while the sets above cover users, security, localisation and email templates.
        /// </summary>
        public DbSet<Categoria> Categoria { get; set; }
        public DbSet<DescargaPersonalizadaPorUsuario> DescargaPersonalizadaPorUsuario { get; set; }
        public DbSet<DescargaPorUsuario> DescargaPorUsuario { get; set; }
        public DbSet<Evento> Evento { get; set; }
        public DbSet<EventoPorImagen> EventoPorImagen { get; set; }
        public DbSet<FavoritoPorUsuario> FavoritoPorUsuario { get; set; }
        public DbSet<GiroEmpresa> GiroEmpresa { get; set; }
        public DbSet<Imagen> Imagen { get; set; }
        public DbSet<LogotipoPorMembresia> LogotipoPorMembresia { get; set; }
        public DbSet<Membresia> Membresia { get; set; }
        public DbSet<MembresiaPorUsuario> MembresiaPorUsuario { get; set; }
        public DbSet<RatingPorUsuario> RatingPorUsuario { get; set; }
        public DbSet<RedSocial> RedSocial { get; set; }
        public DbSet<RedSocialPorImagen> RedSocialPorImagen { get; set; }
        public DbSet<Subcategoria> Subcategoria { get; set; }
        public DbSet<SubcategoriaPorImagen> SubcategoriaPorImagen { get; set; }
        public DbSet<SugerenciaPorImagen> SugerenciaPorImagen { get; set; }
        public DbSet<TipoContenido> TipoContenido { get; set; }
        public DbSet<TipoImagen> TipoImagen { get; set; }
        public DbSet<TipoMembresia> TipoMembresia { get; set; }

        //VIEWS
        public DbSet<PlantillaCorreoView> PlantillaCorreoView { get; set; }
        /// <summary>
        /// The view sets map to database views rather than tables, so inserts or updates through
        /// them depend on the view being updatable in the database.
        /// </summary>
        public DbSet<TokenView> TokenView { get; set; }
        public DbSet<TipoUsuarioView> TipoUsuarioView { get; set; }
        public DbSet<PerfilView> PerfilView { get; set; }
        public DbSet<PermisoView> PermisoView { get; set; }

        /// <summary>
        /// Only the view types are configured here. EF Core needs a key to track a row, so each
        /// view gets a composite key; if the key were wrong, rows sharing its values in one tracked
        /// query would resolve to a single instance.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A permission-per-screen row repeats once per language, so PermisoPorPantallaId alone
            // is not unique. For example, permission 5 in two languages gives (5, 1) and (5, 2).
            modelBuilder.Entity<PermisoView>().HasKey(table => new
            {
                table.PermisoPorPantallaId,
                table.IdiomaId
            });

            modelBuilder.Entity<PerfilView>().HasKey(table => new
            {
                table.PerfilId,
                table.IdiomaId
            });

            // The same pattern applies to profiles, user types and email templates: the entity id
            // plus IdiomaId makes each translated row unique.
            modelBuilder.Entity<TipoUsuarioView>().HasKey(table => new
            {
                table.TipoUsuarioId,
                table.IdiomaId
            });            
            modelBuilder.Entity<PlantillaCorreoView>().HasKey(table => new
            {
                table.PlantillaCorreoId,
                table.IdiomaId
            });            
            // A token can belong to several email templates, each in several languages. All three
            // ids are therefore needed to tell the rows apart.
            modelBuilder.Entity<TokenView>().HasKey(table => new
            {
                table.TokenId,
                table.PlantillaCorreoId,
                table.IdiomaId
            });
        }
    }
}
