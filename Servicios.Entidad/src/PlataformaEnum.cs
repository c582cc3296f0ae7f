namespace Servicios.Entidad
{
    /// <summary>
    /// Plataformas en las que se despliegan los módulos
    /// </summary>
    public enum PlataformaEnum : byte
    {
        Todo = 1,
        Web = 2,
        Movil = 3
    }
}
