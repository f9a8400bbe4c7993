/*
 * Maps the Impresoras table through Castle ActiveRecord and adds one static, cached flag telling
 * whether any printer row has TipoImpresora 1.
 */
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("Impresoras")]
    public class Impresoras : ActiveRecordBase<Impresoras>
    {        
      int _idImpresora;     
      int? _NumTickets;
      string _Descripcion;
      int? _TipoImpresora;
      string _imprimir_un_ticket_por_plato;
      /// <summary>
      /// This field is shared by all instances, and null means the count has not been queried yet.
      /// </summary>
      static bool? _HayPantallasCocina;

        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int idImpresora { get { return _idImpresora; } set { _idImpresora = value; } }
        [Property]
        public int? NumTickets { get { return _NumTickets; } set { _NumTickets = value; } }
        [Property]
        public string Descripcion { get { return _Descripcion; } set { _Descripcion = value; } }
        [Property]
        public int? TipoImpresora { get { return _TipoImpresora; } set { _TipoImpresora = value; } }
        [Property]
        public string imprimir_un_ticket_por_plato { get { return _imprimir_un_ticket_por_plato; } set { _imprimir_un_ticket_por_plato = value; } }
        public static bool HayPantallasCocina
        {
            get
            {
                // The query runs on the first read only; later reads return the stored answer, so
                // rows changed afterwards are not reflected by this property.
                if (!_HayPantallasCocina.HasValue)
                {
                    // isnull maps a NULL TipoImpresora to 0, so such rows are not counted.
                    string sql = "select count(*) from Impresoras where isnull(TipoImpresora,0)=1";
                    _HayPantallasCocina = AccesoDatos.QueryScalar<int>(sql, 0) != 0;
                }
                return _HayPantallasCocina.Value;
            }
            set
            {
            }
        }
    }
}
