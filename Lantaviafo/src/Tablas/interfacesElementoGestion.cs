/*
 * Declares generic contracts for getting and setting a table object and for fetching all elements.
 */
namespace Lantavia.fo.Tablas
{
    public interface IElementoGestionTabla<TIPO_TABLA, ELEMENTO_GESTION>
    {
        TIPO_TABLA ObjetoTabla { get; set; }
    }

    public interface IElementoGestion<ELEMENTO_GESTION>
    {
        ELEMENTO_GESTION[] FindAll();
    }
}
