/*
 * Represents one line of a sales ticket, stored in the linticket table, together with the queries
 * and procedure calls that act on its sub-lines, breakdown rows and modifiers. All of these use
 * the line's composite key (TPV, ticket, line). GetNuevaLineaTicket builds a new line. It first
 * sets the key and the header, then loads the article lazily and calls CalcularPrecio, which reads
 * the header, the article and the existing sub-lines. Modifier handling writes through stored
 * procedures and then lets the VB6 layer add any associated article. The delete permission check
 * first applies two front-office parameters and then defers to the VB6 layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;
using System.Collections;

namespace Lantavia.fo.Tablas
{
    /// <summary>
    /// Active Record entity for the linticket table. Its identity is the nested linticketPk; the
    /// header and the article are cached in private fields once loaded.
    /// </summary>
    [ActiveRecord("linticket")]
    public class linticket : ActiveRecordBase<linticket>
    {
        /// <summary>
        /// Key values go to the procedure in the order ticket, TPV, line, unlike the SQL filters
        /// below.
        /// </summary>
        public List<object> GetSubLineas()
        {
            return StoredProcedures.sp_ListSubTicket(ID.idTicket, ID.idTPV, ID.idLinea);
        }

        /// <summary>
        /// Each non-null filter is ANDed onto the key filter, so with no arguments every breakdown
        /// row of this line is returned.
        /// </summary>
        public List<linsubticket_Desglose> GetLinSubTicket_Desglose(
            int? idArticuloGenerico = null,
            int? idGrupo = null,
            int? artRefMenu = null,
            int? tipoPlato = null)
        {
            var sql = "select * from linsubticket_Desglose " +
                        $" where idLinea={ID.idLinea} and idTicket={ID.idTicket} and idTPV={ID.idTPV}";
            if (idArticuloGenerico != null)
                sql += " and idArticuloGenerico=" + idArticuloGenerico;
            if (idGrupo != null)
                sql += " and idGrupo=" + idGrupo;
            if (artRefMenu != null)
                sql += " and ArtRefMenu=" + artRefMenu;
            if (tipoPlato != null)
                sql += " and Tipo_Plato=" + tipoPlato;

            return AccesoDatos.Query<linsubticket_Desglose>(sql);
        }

        /// <summary>
        /// Same pattern as the breakdown query: the line key is always applied, and each optional
        /// filter is added only when it is non-null.
        /// </summary>
        public List<linsubticket> GetLinSubTicket(int? idArticuloGenerico = null, int? ArtRefMenu = null)
        {
            var sql = "select * from linsubticket " +
                        $" where idLinea={ID.idLinea} and idTicket={ID.idTicket} and idTPV={ID.idTPV}";
            if (idArticuloGenerico != null)
                sql += " and idArticuloGenerico=" + idArticuloGenerico;
            if (ArtRefMenu != null)
                sql += " and ArtRefMenu=" + ArtRefMenu;
            return AccesoDatos.Query<linsubticket>(sql);
        }

        /// <summary>
        /// Returns every modifier row stored for this line, with no further filter.
        /// </summary>
        public List<linModif> GetLinModif()
        {
            var sql = "select * from linmodif " +
                        $" where idTicket={ID.idTicket} and idTPV={ID.idTPV} and idLinea={ID.idLinea}";
            return AccesoDatos.Query<linModif>(sql);
        }

        /// <summary>
        /// Null fields count as zero. Example: Cantidad 3, pagado 1, Precio 2.50 gives (3 - 1) *
        /// 2.50 = 5.00.
        /// </summary>
        public decimal GetImportePendienteCobro()
        {
            return (Cantidad.GetValueOrDefault() - pagado.GetValueOrDefault()) * Precio.GetValueOrDefault();
        }

        /// <summary>
        /// Removes at most one linModif row, the first one matching this modifier. When
        /// borrarLinSubTicket is true, it also deletes every sub-line whose generic article equals
        /// this line's idArticulo (null is taken as 0). Returns this so calls can be chained.
        /// </summary>
        public linticket BorraModificador(Modificador modificador, bool borrarLinSubTicket = true)
        {
            linModif lm = linModif.GetLinModif(ID.idTicket, ID.idTPV, ID.idLinea, idModificador: modificador.ID.idModificador).FirstOrDefault();
            if (lm != null)
                lm.Delete();

            if (borrarLinSubTicket)
            {
                var sublineas = GetLinSubTicket(idArticuloGenerico: AccesoDatos.ToInt(idArticulo, 0));
                foreach (linsubticket sublinea in sublineas)
                {
                    sublinea?.Delete();
                }
            }
            return this;
        }

        /// <summary>
        /// Fills in defaults before inserting. A null article becomes the line's own idArticulo, an
        /// empty description becomes the modifier's description, and a modifier group of 0 becomes
        /// the modifier key's idGrupo. After the insert, the VB6 layer is asked to add any
        /// associated article with line update on.
        /// </summary>
        public linticket InsertaModificador(Modificador modificador,
                            int idSubLinea = 0,
                            int idGrupo = 0,
                            int idOrden = 0,
                            int? _idArticulo = null,
                            int artRefMenu = 0,
                            int _idTipoPlato = 0,
                            string _descripcion = "",
                            int _idGrupoModificadores = 0
                            )
        {
            if (_idArticulo is null)
                _idArticulo = this.idArticulo.GetValueOrDefault();

            if (String.IsNullOrEmpty(_descripcion))
                _descripcion = modificador.Descripcion;


            StoredProcedures.sp_InsertLinModif(ID.idTicket, ID.idTPV, ID.idLinea, idSubLinea, _idArticulo.GetValueOrDefault(), artRefMenu, modificador.ID.idModificador, idOrden, _descripcion,
                                                        idGrupo, _idTipoPlato, _idGrupoModificadores == 0 ? modificador.ID.idGrupo : _idGrupoModificadores);

            //Si el modificador tiene un artículo asociado, lo añado a la línea sólo si es un modificador.
            //esto es para evitar artículos modificadores asociados a ingredientes.
            AnadirArtAsociadoModificador(modificador, artRefMenu, true);
            return this;
        }

        /// <summary>
        /// Sends the line key, ArtRefMenu, the modifier id and the update flag to the VB6 layer.
        /// The returned dictionary is not read, so nothing here reports whether an article was
        /// added.
        /// </summary>
        public void AnadirArtAsociadoModificador(Modificador modificador, int artRefMenu = 0, bool actualizarLinea = true)
        {
            //Si el modificador tiene un artículo asociado, lo añado a la línea sólo si es un modificador.
            //esto es para evitar artículos modificadores asociados a ingredientes.
            var parametros = new Dictionary<string, object>()
            {
                {"idTPV",ID.idTPV },
                {"idTicket",ID.idTicket },
                {"idLinea",ID.idLinea },
                {"ArtRefMenu",artRefMenu },
                {"idModificador",modificador.ID.idModificador },
                {"actualizarLinea", actualizarLinea }
            };
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(parametros, "");

        }


        /// <summary>
        /// Checks run in a fixed order and return at the first refusal. The ticket-printed check
        /// applies only when PermModifTicketImpreso is "0". The line-printed check applies unless
        /// OrdermanModifTicketsImpresos is "1". Only then is the VB6 layer asked, and its answer
        /// decides.
        /// </summary>
        public bool PermitirBorrarLinea(ref string mensaje_usuario, int idCamarero)
        {
            // The parameter is compared as a string, so only the exact value "0" enables this
            // check.
            if (LANTAVIASingleton.Instance.Parametros.GetValor("PermModifTicketImpreso", @"SOFTWARE\LANTAVIA\FrontOffice") == "0")
            {
                // A null TickImpreso counts as not printed.
                if (CabTicket.TickImpreso != null && CabTicket.TickImpreso != 0)
                {
                    mensaje_usuario = "No puedes borrar ni modificar la línea desde el comandero, porque ya se ha impreso el ticket del cliente.";
                    return false;
                }
            }
            if (LANTAVIASingleton.Instance.Parametros.GetValor("OrdermanModifTicketsImpresos", @"SOFTWARE\LANTAVIA\FrontOffice") != "1")
            {
                //No se permite modificar o borrar la línea si ya ha sido impresa.
                if ((AccesoDatos.ToInt(this.Impreso, 0) != 0) || (AccesoDatos.ToDecimal(this.ImpresoCocina, 0) != 0))
                {
                    mensaje_usuario = "No puede borrar ni modificar la línea desde el comandero. Ya ha sido impresa.";
                    return false;
                }
            }

            var parametros = new Dictionary<string, object>
            {
                { "idTPV",ID.idTPV },
                { "idTicket",ID.idTicket },
                { "idLinea" ,ID.idLinea },
                { "idCamarero" ,idCamarero }
            };
            // The response is read by key. If it has no "mensaje_usuario", the caller's message is
            // left unchanged.
            IDictionary respuesta = LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(parametros, "");

            if (respuesta.Contains("mensaje_usuario"))
            {
                mensaje_usuario = respuesta["mensaje_usuario"].ToString();
            }

            // A missing "ok" key, or a value that does not convert, gives false, so the line is
            // only deletable on an explicit positive answer.
            if (respuesta.Contains("ok"))
            {
                return AccesoDatos.ToBoolean(respuesta["ok"], false);
            }

            return false;
        }

        /// <summary>
        /// Adds a sub-line for the combined article, with its price increase and the remaining
        /// numeric arguments at 0.
        /// </summary>
        public void InsertaCombinacion(int idArticuloCombinado, decimal aumentoPrecio)
        {
            StoredProcedures.sp_AddSubLinTicket(ID.idLinea, ID.idTicket, ID.idTPV, idArticuloCombinado, aumentoPrecio, 0, 0);
        }

        /// <summary>
        /// Inserts the sub-line and then, unless crearDesgloseGrupoCero is false, makes sure the
        /// article has at least one breakdown row.
        /// </summary>
        public void AddSubLinTicket(int idArticuloGenerico, decimal cantidad, int idTipoPlato,
                    decimal aumentoPrecio, bool crearDesgloseGrupoCero = true,
                    decimal aumentoPrecioOriginal = 0, int? grupoCocina = null
                    )
        {
            //Nuevo sistema de ingredientes
            var cantParaIngrediente = cantidad;
            // When NuevoSistemaMenus is 1 and this line's Cantidad is negative, the sign of the
            // quantity passed in is flipped. For example, cantidad -2 on a line of -1 is stored as
            // 2. A null Cantidad does not satisfy "< 0", so it leaves the quantity as given.
            if (AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.GetValor("NuevoSistemaMenus",
                @"SOFTWARE\LANTAVIA\FrontOffice"), 0) == 1 &&
                Cantidad < 0)
                cantParaIngrediente = cantidad * -1;   //Hay que preservar la cantidad negativa.

            // aumentoPrecio is passed twice, in the price-increase argument and again further
            // along the argument list; aumentoPrecioOriginal is not used here.
            StoredProcedures.sp_AddSubLinTicket(ID.idLinea, ID.idTicket, ID.idTPV, idArticuloGenerico, aumentoPrecio,
                                        0, 0, idTipoPlato, 0, cantParaIngrediente,
                                        null, null, false, aumentoPrecio,
                                        0, grupoCocina);

            if (!crearDesgloseGrupoCero) return;

            //Si no hay Desglose, se inserta un grupo 0 con las unidades que haya.
            var sql = $@"select sum(Cantidad) from linsubticket_desglose 
                 where idTPV={ID.idTPV} and idTicket={ID.idTicket} and idLinea={ID.idLinea} and idArticuloGenerico={idArticuloGenerico}";
            // The group 0 row is created only when the summed breakdown quantity for this article
            // comes back as 0. An article that already has breakdown rows gets no group 0 entry.
            if (AccesoDatos.QueryScalar<decimal>(sql, 0) == 0)
            {
                AddSubLinTicket_desglose(idArticuloGenerico, idTipoPlato, 0, cantParaIngrediente);
            }
        }

        /// <summary>
        /// Keeps one breakdown row per article, plate type and group. Any existing match, looked up
        /// with ArtRefMenu 0, is deleted before the procedure inserts the new quantity.
        /// </summary>
        public void AddSubLinTicket_desglose(int _idArticuloGenerico, int _tipoPlato, int _idGrupo,
                   decimal cant, int? _GrupoCocina = null, int? _orden = null)
        {
            //Si ya existe la borro.
            var ld = linsubticket_Desglose.GetLinSubTicket_Desglose(ID.idLinea, ID.idTicket, ID.idTPV, _idArticuloGenerico, 0, _tipoPlato, _idGrupo);
            if (ld != null)
                ld.Delete();

            //Insertar directamente, que el sp es muy complicado y además no está guardado en el script.
            StoredProcedures.sp_AddSubLinTicket_Desglose(ID.idLinea, ID.idTicket, ID.idTPV, _idArticuloGenerico, 0, _tipoPlato, cant, _idGrupo,
                    _GrupoCocina, _orden);

            return;
        }

        /// <summary>
        /// Takes cantidad away from the article's sub-lines in the order they are returned,
        /// emptying each in turn until the amount is used up. Example: cantidad 3 with sub-lines of
        /// 2 and 2. The first goes to 0 with 1 left to remove; the second goes to 1, the remaining
        /// amount reaches -1 and the loop stops.
        /// </summary>
        public void BorraPlatoMenu(escandallos escandallo, decimal cantidad)
        {
            var lins = GetLinSubTicket(escandallo.ID.idArticuloGenerico);

            var cantRestante = cantidad;
            foreach (linsubticket l in lins)
            {
                var cantOld = cantRestante;
                cantRestante = cantRestante - l.Cantidad.GetValueOrDefault();
                // Math.Min keeps a sub-line from going below zero; only the part of the remaining
                // amount that fits is removed.
                l.Cantidad = (l.Cantidad - Math.Min(cantOld, l.Cantidad.GetValueOrDefault()));
                // The new quantity is applied through CambiaCantidad rather than only set on the
                // property.
                l.CambiaCantidad(l.Cantidad.GetValueOrDefault());
                if (cantRestante <= 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The price is worked out in steps. Resolve the format and the tariff, take the tariff
        /// price and tax, or else take the tax from the header's tariff group. Then apply any
        /// forced price and add the sub-line increases. Finally set the amount with tax, the
        /// combined base and the unit price, and zero the invitation and discount fields.
        /// </summary>
        public void CalcularPrecio(decimal? precio_forzado = null)
        {
            const int precision_porcentaje = 100;
            var ivaCombinado = Articulo.TipoCombinado == "B";
            dynamic dtPrecio;
            // A missing format is replaced by the article's default one: FormatoDefecto
            // descending, then lowest idFormato.
            if (formato.GetValueOrDefault() == 0)
                formato = AccesoDatos.QueryScalar<int>("select idFormato from formatos where idArticulo=" + Articulo.idArticuloGenerico.ToString() + " order by FormatoDefecto desc, idFormato");
            Tarifa = CabTicket.BuscaTarifaFormatosPorTicket(formato.GetValueOrDefault(0));

            //Si hay un Precio definido para el artículo con la misma tarifa, lo usará.
            dtPrecio = AccesoDatos.QueryDynamic("select precio, porcentaje from tarifas where idArticulo=" + 
                                        Articulo.idArticuloGenerico.ToString() + " and tarifa=" + Tarifa.ToString());

            // With no tariff row, Precio keeps whatever it already held. IVA is replaced only when
            // the tariff group gives a non-zero value, so the article's tax set earlier stays
            // otherwise.
            if (!dtPrecio.ok)
            {
                decimal valPor = AccesoDatos.QueryScalar<decimal>(@"select isnull(IVA,0) as IVA from GrupoTarifas where Grupo=" + CabTicket.GrupoTarifas.ToString());
                if (valPor != 0) IVA = valPor;
            }
            else
            {
                Precio = dtPrecio.precio;
                IVA = dtPrecio.porcentaje;
            }
            // A forced price replaces the tariff price but still has the sub-line increases added
            // below.
            if (!(precio_forzado is null)) Precio = precio_forzado;

            // Example: Precio 10 and one sub-line with increase 1.5 and quantity 2 gives 13.
            foreach (linsubticket lsbt in GetLinSubTicket())
            {
                Precio = (Precio + (lsbt.AumentoPrecio * lsbt.Cantidad));
            }
            PrecioInvitar = decimal.Zero;
            Descuento = decimal.Zero;
            // With tax included the amount is price times quantity. Otherwise tax is added: Precio
            // 13, Cantidad 2, IVA 10 gives 26 + 26 * 10 / 100 = 28.6.
            if (CabTicket.IVAIncluido)
            {
                ImporteConIva = Precio * Cantidad ;
            }
            else
            {
                ImporteConIva = (Precio * Cantidad) + ((Precio * Cantidad * IVA) / precision_porcentaje);
            }


            PrBasCombi = ImporteConIva;
            this.PrecioUnitario = Precio;

        }
        /// <summary>
        /// Not mapped to a column; only GetNuevaLineaTicket sets it to true.
        /// </summary>
        public bool EsLineaNueva { get; set; } = false;
    


        cabticket _cabTicket;
        /// <summary>
        /// Loaded from the header table by TPV and ticket on first read, then cached. The setter
        /// lets a caller supply the header directly, as GetNuevaLineaTicket does before the line is
        /// saved.
        /// </summary>
        public cabticket CabTicket
        {
            get
            {
                if (_cabTicket is null)
                    _cabTicket = cabticket.Find(ID.idTPV, ID.idTicket);
                return _cabTicket;
            }
            set
            {
                _cabTicket = value;
            }
        }

        articulo_generico _articulo;
        /// <summary>
        /// Loaded on first read and cached; the cached article is not reloaded if idArticulo
        /// changes afterwards. Throws when idArticulo is null or 0, or when the lookup finds
        /// nothing.
        /// </summary>
        public articulo_generico Articulo
        {
            get
            {
                if (_articulo is null)
                {
                    if (this.idArticulo.GetValueOrDefault() == 0)
                        throw new Exception("Error al crear línea: No se ha especificado idArticulo");
                    _articulo = articulo_generico.TryFind(this.idArticulo.GetValueOrDefault());
                    if (_articulo is null)
                        throw new Exception("Error al crear línea: No se ha encontrado el artículo " + idArticulo.GetValueOrDefault(0).ToString() + ". Revise que el artículo existe y no está de baja.");
                }

                return _articulo;
            }
        }
        /// <summary>
        /// Fills in a new line from its header. The key and header must be set before Articulo and
        /// CalcularPrecio are used, because both read through them. The line is returned but not
        /// saved here.
        /// </summary>
        public static linticket GetNuevaLineaTicket(cabticket cab, linticket lin)
        {
            if (lin == null) throw new Exception("Objeto linticket no instanciado");
            if (lin.idArticulo.GetValueOrDefault(0) == 0)
                throw new Exception("no se ha especificado un artículo");
            // Only a quantity of exactly zero is rejected; a null Cantidad compares unequal and
            // passes.
            if (lin.Cantidad == 0)
                throw new Exception("no se ha especificado la cantidad");

            lin.ID = new linticketPk();
            lin.EsLineaNueva = true;
            lin.CabTicket = cab;
            lin.ID.idTPV = lin.CabTicket.ID.idTPV;
            lin.ID.idTicket = lin.CabTicket.ID.idTicket;
            lin.ID.idLinea = 0;
            if (lin.CabTicket.LineasTicket.Count > 0) 
                lin.ID.idLinea = lin.CabTicket.LineasTicket.Max(x=>x.ID.idLinea);
            lin.ID.idLinea++;
            lin.Tipo_Plato = lin.Articulo.Tipo_Plato;
            lin.Descripcion = "";
            lin.IVA = lin.Articulo.IVA;
            // CalcularPrecio runs after IVA is taken from the article, so that value remains when
            // neither the tariff nor the tariff group gives a tax.
            lin.CalcularPrecio();
            lin.Oferta = 0;
            lin.Borrado = 0;
            lin.PrecioInvitar = 0;
            lin.Peso = 0;
            lin.FormaPago = 0;
            lin.idPV = cab.idPV;

            if (lin.Articulo.idArticuloPadre.GetValueOrDefault(0) != 0)
                lin.idArticuloPadre = lin.Articulo.idArticuloPadre;   //Si no el Pos no puede ver el pvp sin iva.
            lin.HoraCreacion = DateTime.Now;
            // A creating waiter already set by the caller is kept; only null or 0 falls back to
            // the header's waiter.
            if (lin.idCamareroCreacion.GetValueOrDefault(0) == 0)
                lin.idCamareroCreacion = lin.CabTicket.idCamarero;

            lin.idTPVCreacion = lin.CabTicket.ID.idTPV;

            // The original TPV and ticket start as the current ones.
            lin.idTPVOriginal = lin.CabTicket.ID.idTPV;
            lin.idTicketOriginal = lin.CabTicket.ID.idTicket;
            lin.NumSerieComandero = 0;

            return lin;
        }

        /// <summary>
        /// Returns null when no row matches the three key values.
        /// </summary>
        public static linticket GetLinTicket(int idTPV, int idTicket, int idLinea)
        {
            var sql = "select * from linticket where idTPV=" + idTPV.ToString() +
                        " and idTicket=" + idTicket.ToString() + " and idLinea=" + idLinea.ToString();
            return AccesoDatos.Query<linticket>(sql).FirstOrDefault();
        }


        /// <summary>
        /// Returns the header's lines whose idLineaAsociada points at this line. A line with no key
        /// or with line number 0 gets an empty list, so a line number of 0 never matches lines that
        /// have no association.
        /// </summary>
        public List<linticket> GetLinTicketAsociadas()
        {
            List<linticket> ld = new List<linticket>();
            if (ID is null) return ld;
            if (ID.idLinea == 0) return ld;
            ld = CabTicket.LineasTicket.Where(x => (x.idLineaAsociada.GetValueOrDefault() == ID.idLinea)).ToList();
            return ld;
        }


        #region mapeo de campos
        /// <summary>
        /// Composite key of TPV, ticket and line number; see linticketPk.
        /// </summary>
        [CompositeKey]
        public linticketPk ID { get; set; }

        [Property]
        public int? idArticulo { get; set; }

        /// <summary>
        /// Nullable; GetImportePendienteCobro and CalcularPrecio read it through GetValueOrDefault
        /// or lifted arithmetic.
        /// </summary>
        [Property]
        public decimal? Cantidad { get; set; }

        [Property]
        public decimal? Precio { get; set; }

        [Property]
        public decimal? PrecioSinDto { get; set; }

        [Property]
        public decimal? Descuento { get; set; }

        [Property]
        public int? Borrado { get; set; }

        /// <summary>
        /// Quantity already paid; subtracted from Cantidad in GetImportePendienteCobro.
        /// </summary>
        [Property]
        public decimal? pagado { get; set; }

        [Property]
        public decimal? IVA { get; set; }

        [Property]
        public decimal? ImporteConIva { get; set; }

        [Property]
        public decimal? ImporteConIvaSinDto { get; set; }

        [Property]
        public decimal? PrBasCombi { get; set; }

        [Property]
        public decimal? PrBasCombiSinDto { get; set; }

        [Property]
        public decimal? PrecioInvitar { get; set; }

        [Property]
        public decimal? PrecioInvitarSinDto { get; set; }

        [Property]
        public int? Oferta { get; set; }

        [Property]
        public int? Tipo_Plato { get; set; }

        [Property]
        public int? GrupoCocina { get; set; }

        /// <summary>
        /// Non-zero blocks changes in PermitirBorrarLinea unless OrdermanModifTicketsImpresos is
        /// "1".
        /// </summary>
        [Property]
        public int? Impreso { get; set; }

        [Property]
        public string Descripcion { get; set; }

        [Property]
        public decimal? Peso { get; set; }

        [Property]
        public int? formato { get; set; }

        [Property]
        public int? Tarifa { get; set; }

        /// <summary>
        /// Kitchen print flag, read as a decimal; non-zero blocks changes under the same parameter
        /// as Impreso.
        /// </summary>
        [Property]
        public decimal? ImpresoCocina { get; set; }

        [Property]
        public int? FormaPago { get; set; }

        [Property]
        public int? NumTickEntrada { get; set; }

        [Property]
        public int? PermitirBorrar { get; set; }

        [Property]
        public decimal? ImporteOriginal { get; set; }

        [Property]
        public decimal? PrecioOriginal { get; set; }

        [Property]
        public int? RestarStock { get; set; }

        [Property]
        public decimal? ImporteEntrada { get; set; }

        [Property]
        public int? DosXUno { get; set; }

        [Property]
        public int? idRappel { get; set; }

        [Property]
        public int? BorradoCocina { get; set; }

        [Property]
        public int? Marca { get; set; }

        [Property]
        public int? BorradoMenu { get; set; }

        [Property]
        public int? CamBorradoCocina { get; set; }

        [Property]
        public int? idVendedor { get; set; }

        [Property]
        public string CodBarras { get; set; }

        [Property]
        public int? DevolucionPlato { get; set; }

        [Property]
        public int? BorradoAuto { get; set; }

        [Property]
        public int? ComisionLiquidada { get; set; }

        /// <summary>
        /// Line number of another line in the same ticket; GetLinTicketAsociadas matches on it.
        /// </summary>
        [Property]
        public int? idLineaAsociada { get; set; }

        [Property]
        public DateTime? HoraImpresionCocina { get; set; }

        [Property]
        public DateTime? FechaLinea { get; set; }

        [Property]
        public int? idHabitacion { get; set; }

        [Property]
        public int? NoImprimir { get; set; }

        [Property]
        public int? idSurtidor { get; set; }

        [Property]
        public int? ServidoCocina { get; set; }

        [Property]
        public int? idArticuloPadre { get; set; }

        [Property]
        public DateTime? HoraCreacion { get; set; }

        [Property]
        public int? idCamareroCreacion { get; set; }

        [Property]
        public int? idTPVCreacion { get; set; }

        [Property]
        public int? NumSerieComandero { get; set; }

        [Property]
        public int? BarraLibre { get; set; }

        [Property]
        public int? idTPVOriginal { get; set; }

        [Property]
        public int? idTicketOriginal { get; set; }

        [Property]
        public int? idCamareroBorrado { get; set; }

        [Property]
        public DateTime? HoraBorrado { get; set; }

        [Property]
        public int? idLineaAgrupacion { get; set; }

        [Property]
        public decimal? ImporteComision { get; set; }

        [Property]
        public int? idTipoBono { get; set; }

        [Property]
        public string TipoOperacionBono { get; set; }

        [Property]
        public int? linea_automatica { get; set; }

        /// <summary>
        /// Set by CalcularPrecio to the price after sub-line increases.
        /// </summary>
        [Property]
        public decimal? PrecioUnitario { get; set; }

        [Property]
        public string CodigoAccesoWifi { get; set; }

        [Property]
        public decimal? dto_general_linea_sin_oferta { get; set; }

        [Property]
        public int? idPV { get; set; }

        #endregion

        /// <summary>
        /// Key class for the composite key; it is serializable and overrides equality so that keys
        /// with the same three values compare equal.
        /// </summary>
        [Serializable]
        public class linticketPk
        {
            [KeyProperty]
            public int idTPV { get; set; }

            [KeyProperty]
            public int idTicket { get; set; }

            [KeyProperty]
            public int idLinea { get; set; }

            public override string ToString()
            {
                return string.Join(":", new string[] { idTPV.ToString(), idTicket.ToString(), idLinea.ToString() });
            }
            /// <summary>
            /// Equal only for the same runtime type with all three values matching.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == this) return true;
                else if (obj == null || obj.GetType() != this.GetType()) return false;
                linticketPk other = (linticketPk)obj;
                return idTPV == other.idTPV && idTicket == other.idTicket && idLinea == other.idLinea;
            }

            /// <summary>
            /// Only idTPV and idTicket are hashed, so every line of a ticket shares a hash. Equal
            /// keys still hash alike, because they agree on those two values.
            /// </summary>
            public override int GetHashCode()
            {
                return idTPV.GetHashCode() ^ idTicket.GetHashCode();
            }
        }
    }
}
