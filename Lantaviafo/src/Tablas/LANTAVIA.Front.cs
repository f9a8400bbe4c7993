/*
 * Builds text commands for stored procedures and SQL selects and runs them through AccesoDatos,
 * and maps the tarifas, TipoPlatos and linModif tables as Castle ActiveRecord entities.
 * StoredProcedures turns its arguments into one "name @p=value, @q=value" string per call, and
 * sends amounts through ToStringNumber("N2"). Text values go in single quotes with embedded quotes
 * doubled, and most nullable arguments are appended only when they hold a value. tarifas and
 * linModif use nested composite key classes whose Equals and GetHashCode cover every key field.
 * TipoPlatos keeps a static list of plate types filled by the first unfiltered load, and linModif
 * loads its Modificador lazily on first access.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Linq.Expressions;
using System.Data.OleDb;
using Lantavia.fo.Tablas;


namespace Lantavia.fo.Tablas
{
    /// <summary>
    /// Stateless helpers that each build one command string and run it immediately. The first
    /// parameter follows the procedure name after a space and each later one is prefixed with ", ",
    /// so new parameters must be appended after the first one to keep the separators valid.
    /// </summary>
    public static class StoredProcedures
    {
        public static System.Collections.Generic.List<object> sp_ListSubTicket(int idTicket, int idTPV, int idLinea)
        {
            string instruccion = "sp_ListSubTicket";
            instruccion += " @idTicket=" + idTicket;
            instruccion += ", @idTPV=" + idTPV;
            instruccion += ", @idLinea=" + idLinea;
            return AccesoDatos.QueryDynamicList(instruccion, string.Empty).ToList();
        }
        /// <summary>
        /// Records the payment header of a subticket. Cambio and Entrega default to 0 and are sent
        /// in every case, while MetodoPago is left out of the command entirely when it is null.
        /// </summary>
        public static void sp_addCabCobros(int idTicket,int idTPV,int idSubTicket,
        decimal Cambio = 0,decimal Entrega = 0,
        int? MetodoPago = null)
        {
            string instruccion = "sp_addCabCobros";
            instruccion += " @idTicket=" + idTicket;
            instruccion += ", @idTPV=" + idTPV;
            instruccion += ", @idSubTicket=" + idSubTicket;
            // Amounts go through the ToStringNumber extension with the N2 format instead of the
            // default decimal ToString, and the same is done for every decimal in this class.
            instruccion += ", @Cambio=" + Cambio.ToStringNumber("N2");
            instruccion += ", @Entrega=" + Entrega.ToStringNumber("N2");
            if (MetodoPago != null)
                instruccion += ", @MetodoPago=" + MetodoPago;            
            AccesoDatos.ExecuteNonQuery(instruccion, string.Empty);
        }

        /// <summary>
        /// Asks sp_BuscaTarifa which rate applies at this moment for a point of sale, format and
        /// ticket. It returns the tarifa member of the result when ok is true and 0 otherwise, so
        /// the answer depends on the machine clock at the time of the call.
        /// </summary>
        public static int sp_BuscaTarifa(int idTicket, int idPV,int idFormato)
        {
            DateTime Hoy = DateTime.Now;
            int DiaSemana = (int)Hoy.DayOfWeek; // en c# cero es domingo
            // After this remap the week runs from 1 for Monday to 7 for Sunday. A Sunday call
            // sends @DiaSemana=7, and a Wednesday call sends 3.
            if (DiaSemana == 0) DiaSemana = 7;
            string instruccion = "sp_BuscaTarifa";
            instruccion += " @DiaSemana=" + DiaSemana;
            // Twenty-four-hour time with no separator, so 09:05 is sent as 0905 and 14:30 as 1430.
            instruccion += ", @Hora=" + Hoy.ToString("HHmm");
            instruccion += ", @PV=" + idPV;
            instruccion += ", @Formato=" + idFormato ;
            instruccion += ", @idTicket=" + idTicket;
            // The terminal id is read from the shared singleton's parameters rather than from an
            // argument, so this call always uses the current terminal.
            instruccion += ", @idTPV=" + LANTAVIASingleton.Instance.Parametros.TPV;

            // The result is dynamic, so ok and tarifa are resolved at run time, and a result
            // without those members fails only when they are read.
            dynamic resultado = AccesoDatos.QueryDynamic(instruccion);

            if (resultado.ok)
            {
                // The dynamic tarifa value is converted to int on return.
                return resultado.tarifa; 
            }
            else
            {

                // A result whose ok is false yields 0 here instead of an exception.
                return 0;
            }
            
        }

        /// <summary>
        /// Añade cobro a subticket
        /// </summary>
        /// <param name="idTicket"></param>
        /// <param name="idTPV"></param>
        /// <param name="idSubTicket"></param>
        /// <param name="idSubCobro"></param>
        /// <param name="idFormaPago"></param>
        /// <param name="Cobro"></param>
        /// <param name="idDivisa"></param>
        /// <param name="idTPVCobro"></param>
        /// <param name="idSubSesion"></param>
        /// <param name="idCajon"></param>
        /// <param name="idCamarero"></param>
        /// <param name="idTransaccion"></param>
        public static void sp_addCobros(int idTicket, int idTPV, int idSubTicket,
           int idSubCobro,int idFormaPago, decimal Cobro, int idDivisa,
           int idTPVCobro, int idSubSesion, int idCajon, int idCamarero,int idTransaccion=0)
        {
            // Every argument is sent, including idTransaccion, which goes out as 0 when the caller
            // omits it.
            string instruccion = "sp_addCobros";
            instruccion += " @idTicket=" + idTicket;
            instruccion += ", @idTPV=" + idTPV;
            instruccion += ", @idSubTicket=" + idSubTicket;
            instruccion += ", @idSubCobro=" + idSubCobro;            
            instruccion += ", @idFormaPago=" + idFormaPago;
            instruccion += ", @Cobro=" + Cobro.ToStringNumber("N2");
            instruccion += ", @idDivisa=" + idDivisa;
            instruccion += ", @idTPVCobro=" + idTPVCobro;
            instruccion += ", @idSubSesion=" + idSubSesion;
            instruccion += ", @idCajon=" + idCajon;
            instruccion += ", @idCamarero=" + idCamarero;
            instruccion += ", @idTransaccion=" + idTransaccion;
            AccesoDatos.ExecuteNonQuery(instruccion, string.Empty);
        }

        /// <summary>
        /// Añade linea de desglose a subticket
        /// </summary>
        /// <param name="idLinea"></param>
        /// <param name="idTicket"></param>
        /// <param name="idTPV"></param>
        /// <param name="idArticuloGenerico"></param>
        /// <param name="ArtRefMenu"></param>
        /// <param name="idTipoPlato"></param>
        /// <param name="Cantidad"></param>
        /// <param name="idGrupo"></param>
        /// <param name="GrupoCocina"></param>
        /// <param name="orden"></param>
        public static void sp_AddSubLinTicket_Desglose(int idLinea,
            int idTicket, int idTPV, int idArticuloGenerico,  int ArtRefMenu,
             int idTipoPlato, decimal Cantidad,int idGrupo,
            int? GrupoCocina = null,int? orden=null
            )
        {
            // Adds a breakdown line under a ticket line. The two optional arguments are handled
            // differently further down.
            string instruccion = "sp_AddSubLinTicket_Desglose";

            instruccion += " @idLinea=" + idLinea  ;
            instruccion += ", @idTicket=" + idTicket;
            instruccion += ", @idTPV=" + idTPV;
            instruccion += ", @idArticuloGenerico=" + idArticuloGenerico;
            instruccion += ", @ArtRefMenu=" + ArtRefMenu;
            instruccion += ", @idTipoPlato=" + idTipoPlato;
            instruccion += ", @Cantidad=" + Cantidad.ToStringNumber("N2");
            instruccion += ", @idGrupo=" + idGrupo;
            // A null GrupoCocina is written as the SQL literal null, so the parameter is always
            // present, unlike orden, which is left out when null.
            if (GrupoCocina == null)
                instruccion += ", @GrupoCocina=null";
            else
                instruccion += ", @GrupoCocina=" + GrupoCocina;
            if (orden != null)
                instruccion += ", @Orden=" + orden;

            AccesoDatos.ExecuteNonQuery(instruccion, string.Empty);
        }

        /// <summary>
        /// Añade linea a subticket
        /// </summary>
        /// <param name="idLinea"></param>
        /// <param name="idTicket"></param>
        /// <param name="idTpv"></param>
        /// <param name="idArticuloGenerico"></param>
        /// <param name="AumentoPrecio"></param>
        /// <param name="TipoArticulo"></param>
        /// <param name="ArtReMenu"></param>
        /// <param name="idTipoPlato"></param>
        /// <param name="Bocadillo"></param>
        /// <param name="Cantidad"></param>
        public static void sp_AddSubLinTicket(int idLinea,
            int idTicket, int idTPV, int idArticuloGenerico, decimal AumentoPrecio,
            int TipoArticulo, int ArtRefMenu, int? idTipoPlato = null,
            int Bocadillo = 0, decimal Cantidad = 1, string CodBarras = null,
            int? Formato = null, bool EsModificador = false,
            decimal AumentoPrecioOriginal = 0,
            int MinArtRefMenu = 0,
            int? GrupoCocina = null)
        {
            // The first ten parameters are always written. idTipoPlato, GrupoCocina, Formato and
            // CodBarras are appended only when not null.
            string instruccion = "sp_AddSubLinTicket";

            instruccion += " @idLinea=" + idLinea;
            instruccion += ", @idTicket=" + idTicket;
            instruccion += ", @idTPV=" + idTPV;
            instruccion += ", @idArticuloGenerico=" + idArticuloGenerico;
            instruccion += ", @AumentoPrecio=" + AumentoPrecio.ToStringNumber("N2");
            instruccion += ", @TipoArticulo=" + TipoArticulo;
            instruccion += ", @ArtRefMenu=" + ArtRefMenu;
            instruccion += ", @Bocadillo=" + Bocadillo;
            instruccion += ", @Cantidad=" + Cantidad.ToStringNumber("N2");
            // The flag is rendered as 1 or 0, because concatenating a bool would produce True or
            // False.
            instruccion += ", @EsModificador=" + (EsModificador ? 1 : 0);
            instruccion += ", @AumentoPrecioOriginal=" + AumentoPrecioOriginal.ToStringNumber("N2");
            if (idTipoPlato != null)
                instruccion += ", @idTipoPlato=" + idTipoPlato;
            if (GrupoCocina != null)
                instruccion += ", @GrupoCocina=" + GrupoCocina;
            if (Formato != null)
                instruccion += ", @Formato=" + Formato;
            if (CodBarras != null)
                instruccion += ", @CodBarras='" + CodBarras.Replace("'", "''") + "'";
            AccesoDatos.ExecuteNonQuery(instruccion, string.Empty);
        }

        /// <summary>
        /// Añade linea a linModif
        /// </summary>
        /// <param name="idTicket"></param>
        /// <param name="idTpv"></param>
        /// <param name="idLinea"></param>
        /// <param name="idSubLinea"></param>
        /// <param name="idArticulo"></param>
        /// <param name="ArtRefMenu"></param>
        /// <param name="idModif"></param>
        /// <param name="idOrden"></param>
        /// <param name="Descripcion"></param>
        public static int sp_InsertLinModif(int idTicket, int idTPV, int idLinea, int idSubLinea, int idArticulo,
            int ArtRefMenu, int idModif, int idOrden, string Descripcion, int idGrupo = 0, int idTipoPlato = 0, int idGrupoModificadores = 0)
        {
            // All twelve parameters are always sent, including the optional ids that default to 0.
            // The resulting scalar is read as an int.
            string instruccion =
            "sp_InsertLinModif " 
            +" @idTicket="+idTicket.ToString()
            +" ,@idTPV=  " + idTPV.ToString()
            +" ,@idLinea="+ idLinea.ToString()
            +" ,@idSubLinea="+idSubLinea.ToString()
            +" ,@idArticulo="+idArticulo.ToString()
            +" ,@ArtRefMenu="+ArtRefMenu.ToString()
            +" ,@idModif="+idModif.ToString()
            +" ,@idOrden="+idOrden.ToString()
            +" ,@idGrupo="+idGrupo.ToString()
            +" ,@idGrupoModificadores="+ idGrupoModificadores.ToString()
            +" ,@idTipoPlato="+idTipoPlato.ToString()
            +" ,@Descripcion='" +(Descripcion ?? string.Empty).Replace("'", "''")+"'";
            
            return AccesoDatos.QueryScalar<int>(instruccion, 0, string.Empty);
        }

    }



}
namespace Lantavia.fo.Tablas
{
    /// <summary>
    /// Price row keyed by the pair (idArticulo, tarifa). The key columns are also exposed as plain
    /// properties, which are marked so that they are never inserted or updated.
    /// </summary>
    [Castle.ActiveRecord.ActiveRecordAttribute(@"tarifas")]
    public class tarifas
      : Castle.ActiveRecord.ActiveRecordBase<tarifas>
    {

        /// <summary>
        /// Composite key class, serializable and with value equality, so that two instances holding
        /// the same pair identify the same row.
        /// </summary>
        [Serializable]
        public class tarifasPk
        {
            [Castle.ActiveRecord.KeyProperty()]
            public int idArticulo { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int tarifa { get; set; }

            public tarifasPk() {}

            public override string ToString()
            {
                // For example idArticulo 12 with tarifa 3 gives "12:3".
                return String.Join(":", new String[] { this.idArticulo.ToString(), this.tarifa.ToString() });
            }

            public override bool Equals(Object obj)
            {
                if (obj == this)
                    return true;
                // Types must match exactly, so an instance of a subclass never compares equal.
                if (obj == null || obj.GetType() != this.GetType())
                    return false;
                tarifasPk other = (tarifasPk) obj;
                return this.idArticulo == other.idArticulo && this.tarifa == other.tarifa;
            }

            public override int GetHashCode()
            {
                // XOR of both parts, so (1,2) and (2,1) share a hash, and Equals still tells them
                // apart.
                return this.idArticulo.GetHashCode() ^ this.tarifa.GetHashCode();
            }
        }
        private int _idArticulo;

        private int _tarifa;

        private decimal _Precio;

        private string _IVA;

        private decimal? _Porcentaje;

        private int? _Escandallo;

        private int? _Oferta;
        /// <summary>
        /// The key columns reach the database only through this ID, so it must hold both values
        /// before a save.
        /// </summary>
        [Castle.ActiveRecord.CompositeKey()]
        public tarifas.tarifasPk ID
        {
            get;
            set;
        }
        /// <summary>
        /// With Insert and Update set to false, changing this property has no effect on the stored
        /// row and only ID.idArticulo does.
        /// </summary>
        [Castle.ActiveRecord.PropertyAttribute(Insert = false, Update = false)]
        public int idArticulo
        {
            get { return _idArticulo; }
            set { _idArticulo = value; }
        }
        /// <summary>
        /// Same rule as idArticulo: only ID.tarifa is written.
        /// </summary>
        [Castle.ActiveRecord.PropertyAttribute(Insert = false, Update = false)]
        public int tarifa
        {
            get { return _tarifa; }
            set { _tarifa = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public decimal Precio
        {
            get { return _Precio; }
            set { _Precio = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public string IVA
        {
            get { return _IVA; }
            set { _IVA = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public decimal? Porcentaje
        {
            get { return _Porcentaje; }
            set { _Porcentaje = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public int? Escandallo
        {
            get { return _Escandallo; }
            set { _Escandallo = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public int? Oferta
        {
            get { return _Oferta; }
            set { _Oferta = value; }
        }
    
    }
}







namespace Lantavia.fo.Tablas
{

    /// <summary>
    /// Plate type entity with a cache of all types that every instance and caller shares through
    /// the static field.
    /// </summary>
    [Castle.ActiveRecord.ActiveRecordAttribute("TipoPlatos")]
    public class TipoPlatos : Castle.ActiveRecord.ActiveRecordBase<TipoPlatos>
    {

        /// <summary>
        /// Stays null until the first unfiltered GetTiposPlatos call, then holds that list for
        /// later unfiltered lookups.
        /// </summary>
        private static List<TipoPlatos> tipos_plato = null;

        private int _idTipoPlato;

        private string _Descripcion;

        private int? _ColorBoton;

        private string _ImpEnDefinicion;

        private int? _Orden;

        private string _DescripcionMarcado;
        private string _DescripcionCocina;

        private int? _GrupoCocina;
        /// <summary>
        /// Limites de los menus del tpv
        /// </summary>
        /// <param name="idArticulo"></param>

        public List<LimiteMenus> GetLimitesMenu(int idArticulo = 0)
        {
            string instruccion = "select * from LimiteMenus where idTipoPlato=" + idTipoPlato;
            if (idArticulo != 0)
            {
                instruccion += " and idArticulo=" + idArticulo;
            }
            return AccesoDatos.Query<LimiteMenus>(instruccion, string.Empty);
        }
        public LimiteMenus GetLimiteMenu(int idArticulo)
        {
            // Returns null when no limit row matches.
            return GetLimitesMenu(idArticulo).FirstOrDefault();
        }

        /// <summary>
        /// Fills the cache if needed and then scans it in order. An id that is not in the list
        /// throws, and that includes 0, because the unfiltered load excludes id 0.
        /// </summary>
        public static TipoPlatos getTipoPlato(int idTipoPlato)
        {
            if (tipos_plato == null)
            {
                GetTiposPlatos();
            }

            foreach (TipoPlatos tp in tipos_plato)
            {
                if (tp.idTipoPlato == idTipoPlato)
                {
                    return tp;
                }
            }
            throw new Exception("No se encuentra el tipo de plato con id " + idTipoPlato);
        }
        /// <summary>
        /// With idArticulo 0 this returns the cached list when one exists, without querying and
        /// ignoring orden, so the cached order is whatever the first unfiltered call asked for. A
        /// non-zero idArticulo always queries and returns only the plate types that appear in that
        /// article's escandallos.
        /// </summary>
        public static IList<TipoPlatos> GetTiposPlatos(int idArticulo = 0, 
            string orden = "Orden, idTipoPlato")
        {
            if (idArticulo == 0)
            {
                if (tipos_plato != null)
                {
                    return tipos_plato;
                }
            }

            string instruccion = "select * from TipoPlatos ";
            if (idArticulo != 0)
            {
                // The subquery joins escandallos to articulo_generico and TipoPlatos and groups by
                // id, so each plate type appears once however many escandallo rows use it.
                string ssql_tp = "select TipoPlatos.idTipoPlato "
                    + " From escandallos "
                    + " inner join articulo_generico on escandallos.idarticulogenerico=articulo_generico.idarticulogenerico "
                    + " inner join TipoPlatos on TipoPlatos.idTipoPlato=escandallos.Tipo_Plato "
                    + "Where idArticulo = " + idArticulo
                    + " group by TipoPlatos.idTipoPlato";

                instruccion += " where idTipoPlato in (" + ssql_tp + ")";
            }
            else
            {
                // The unfiltered list never contains plate type 0.
                instruccion += " where idTipoPlato != 0 ";
            }
            // orden is inserted as written, so it must be a valid column list such as the default
            // "Orden, idTipoPlato".
            instruccion += " order by " + orden;

            List<TipoPlatos> result = AccesoDatos.Query<TipoPlatos>(instruccion, string.Empty);

            // Only unfiltered results are cached, so filtered calls always return a fresh list.
            if (idArticulo == 0)
            {
                tipos_plato = result;
            }

            return result;

        }

        /// <summary>
        /// The database generates the id natively on insert.
        /// </summary>
        [Castle.ActiveRecord.PrimaryKey(Castle.ActiveRecord.PrimaryKeyType.Native)]
        public int idTipoPlato
        {
            get { return _idTipoPlato; }
            set { _idTipoPlato = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public string Descripcion
        {
            get { return _Descripcion; }
            set { _Descripcion = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public int? ColorBoton
        {
            get { return _ColorBoton; }
            set { _ColorBoton = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public string ImpEnDefinicion
        {
            get { return _ImpEnDefinicion; }
            set { _ImpEnDefinicion = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public int? Orden
        {
            get { return _Orden; }
            set { _Orden = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public string DescripcionMarcado
        {
            get { return _DescripcionMarcado; }
            set { _DescripcionMarcado = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public string DescripcionCocina
        {
            get { return _DescripcionCocina; }
            set { _DescripcionCocina = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public int? GrupoCocina
        {
            get { return _GrupoCocina; }
            set { _GrupoCocina = value; }
        }
    }
}

namespace Lantavia.fo.Tablas {
    
    /// <summary>
    /// Modifier applied to a ticket line, keyed by ten id columns.
    /// </summary>
    [Castle.ActiveRecord.ActiveRecordAttribute("linModif")]
    public class linModif : Castle.ActiveRecord.ActiveRecordBase<linModif>
    {
        /// <summary>
        /// Per-instance cache for the Modificador property, null until first read.
        /// </summary>
        private Modificador _modificador;
        /// <summary>
        /// Ticket, terminal and line are always filtered on, and each other filter is added only
        /// when it is not null. Passing idSubLinea=2 and idOrden=1 appends " and idSubLinea=2 and
        /// idOrden=1".
        /// </summary>
        public static List<linModif> GetLinModif(int idTicket, int idTPV, int idLinea, int? idSubLinea = null
           , int? idArticulo = null, int? idModificador = null, int? idOrden = null,int? ArtRefMenu=null
            , int? idTipoPlato=null,int? idGrupo=null)
        {
            string instruccion = "select * from linModif ";
            instruccion += " where idTicket=" + idTicket;
            instruccion += " and idTPV=" + idTPV;
            instruccion += " and idLinea=" + idLinea;
            if (idSubLinea != null)
                instruccion += " and idSubLinea=" + idSubLinea;
            if (idArticulo != null)
                instruccion += " and idArticulo=" + idArticulo;
            if (idModificador != null)
                instruccion += " and idModificador=" + idModificador;
            if (idOrden != null)
                instruccion += " and idOrden=" + idOrden;
            if (ArtRefMenu != null)
                instruccion += " and ArtRefMenu=" + ArtRefMenu;
            if (idTipoPlato != null)
                instruccion += " and idTipoPlato=" + idTipoPlato;
            if (idGrupo != null)
                instruccion += " and idGrupo=" + idGrupo;
            return AccesoDatos.Query<linModif>(instruccion,string.Empty);
        }

        /// <summary>
        /// Loaded on first read. The first query looks for a Modificador matching both this key's
        /// idModificador and idArticulo, and the fallback accepts any row with that idModificador.
        /// If both find nothing, null is returned and the next read queries again. ID must be set
        /// before the first read.
        /// </summary>
        public Modificador Modificador{
            get {
                if (_modificador == null)
                {
                    string instruccion = "select * from Modificador "
                        + " where idModificador=" + ID.idModificador;
                    _modificador = 
                        AccesoDatos.Query<Modificador>(instruccion + " and idArticulo = " + ID.idArticulo).FirstOrDefault();
                    if (_modificador == null)
                        _modificador = AccesoDatos.Query<Modificador>(instruccion).FirstOrDefault();
                }
                return _modificador;
            }
        }
        
        /// <summary>
        /// Composite key over all ten columns, with value equality, so rows differing in any one
        /// column are different entities.
        /// </summary>
        [Serializable]
        public class linModifPk {
            [Castle.ActiveRecord.KeyProperty()]
            public int idTicket { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idTpv { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idLinea { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idSubLinea { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idArticulo { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idModificador { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idOrden { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int ArtRefMenu { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idTipoPlato { get; set; }

            [Castle.ActiveRecord.KeyProperty()]
            public int idGrupo { get; set; }
            public linModifPk() {}

            public override string ToString()
            {
                // The text starts with "linModif" followed by the ten key values separated by
                // colons.
                return String.Join(":", new String[] {"linModif",
                    this.idTicket.ToString(), this.idTpv.ToString(), this.idLinea.ToString(), this.idSubLinea.ToString()
                    , this.idArticulo.ToString(), this.idModificador.ToString(), this.idOrden.ToString()
                , this.ArtRefMenu.ToString(), this.idTipoPlato.ToString(), this.idGrupo.ToString() });
            }

            public override bool Equals(Object obj)
            {
                if (obj == this)
                    return true;
                if (obj == null || obj.GetType() != this.GetType())
                    return false;
                linModifPk other = (linModifPk) obj;
                return this.idTicket == other.idTicket
                    && this.idTpv == other.idTpv && this.idLinea == other.idLinea && this.idSubLinea == other.idSubLinea
                    && this.idArticulo == other.idArticulo && this.idModificador == other.idModificador 
                    && this.idOrden == other.idOrden && this.ArtRefMenu == other.ArtRefMenu
                    && this.idTipoPlato == other.idTipoPlato && this.idGrupo == other.idGrupo;
            }

            public override int GetHashCode()
            {
                // XOR of all ten parts, so different keys can share a hash, and Equals still
                // separates them.
                return this.idTicket.GetHashCode()
                    ^ this.idTpv.GetHashCode() ^ this.idLinea.GetHashCode() ^ this.idSubLinea.GetHashCode()
                    ^ this.idArticulo.GetHashCode() ^ this.idModificador.GetHashCode() 
                    ^ this.idOrden.GetHashCode() ^ this.ArtRefMenu.GetHashCode()
                    ^ this.idTipoPlato.GetHashCode() ^ this.idGrupo.GetHashCode();
            }
        }        
        private string _Descripcion;

        private int? _idGrupoModificador;

        /// <summary>
        /// Holds all the key columns, and it must be filled before the Modificador property is
        /// read.
        /// </summary>
        [Castle.ActiveRecord.CompositeKey()]
        public linModif.linModifPk ID
        {
            get;
            set;
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public string Descripcion
        {
            get { return _Descripcion; }
            set { _Descripcion = value; }
        }
        [Castle.ActiveRecord.PropertyAttribute()]
        public int? idGrupoModificador
        {
            get { return _idGrupoModificador; }
            set { _idGrupoModificador = value; }
        }
    
    }
}
