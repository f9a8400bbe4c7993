/*
 * Reads front-office data through ActiveRecord entities and raw SQL queries and copies it into the
 * plain nested classes declared at the bottom, for mobile clients: waiters, tables, formats with
 * their tariffs, macrogroups, the group and article tree, a paged article catalogue and tickets.
 * Each public get method builds a new list on every call from fresh queries and keeps no state
 * apart from the shared instance, so the methods can be called in any order. Both ticket methods
 * go through getDatosTicket, which copies the header and, only when asked, the tree of lines,
 * sublines and breakdowns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantavia.fo;
using Lantavia.fo.Tablas;
using Tablas = Lantavia.fo.Tablas;
using Castle.ActiveRecord;

namespace FrontOfficeService.Services.Mobile
{
    public class MobileSingleton
    {
        /// <summary>
        /// Holds the shared instance; it stays null until Instance is first read or is set.
        /// </summary>
        private static MobileSingleton _instance;

        public MobileSingleton() { }

        /// <summary>
        /// Creates the instance lazily on first read; the setter can replace it, and setting null
        /// makes the next read create a new one.
        /// </summary>
        public static MobileSingleton Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MobileSingleton();
                }
                return _instance;
            }

            set { _instance = value; }
        }

        /// <summary>
        /// Copies every waiter row into a Camarero, building an image URL from the HTTP image base
        /// path.
        /// </summary>
        public List<Camarero> getCamareros()
        {
            List<Camarero> resultado = new List<Camarero>();

            foreach (camareros camarero in camareros.FindAll())
            {
                Camarero aux = new Camarero();
                aux.idCamarero = camarero.idCamarero;
                aux.Descripcion = camarero.Descripcion;
                // A non-empty FotoGrande takes priority and is served from "/empleados/";
                // otherwise a non-empty Imagen is served from "/camareros/"; with both empty,
                // Imagen stays null.
                if (camarero.FotoGrande != "")
                    aux.Imagen = LANTAVIASingleton.Instance.getRutaImgsHTTP() + "/empleados/" + camarero.FotoGrande;
                else if (camarero.Imagen != "")
                    aux.Imagen = LANTAVIASingleton.Instance.getRutaImgsHTTP() + "/camareros/" + camarero.Imagen;
                aux.Autorizacion = camarero.Autorizacion.Value;

                resultado.Add(aux);
            }

            return resultado;
        }

        /// <summary>
        /// Copies every table, flattening the composite key so that only idMesa is kept from
        /// mesa.ID.
        /// </summary>
        public List<Mesa> getMesas()
        {
            List<Mesa> resultado = new List<Mesa>();

            foreach (mesas mesa in mesas.FindAll())
            {
                Mesa aux = new Mesa();
                aux.idMesa = mesa.ID.idMesa;
                aux.Descripcion = mesa.Descripcion;
                aux.idSala = mesa.idSala;
                aux.idPV = mesa.idPV.Value;
                resultado.Add(aux);
            }

            return resultado;
        }



        
        /// <summary>
        /// Runs one query for the formats and then one more query for each format to load its
        /// tariff pairs, so N formats mean N + 1 queries.
        /// </summary>
        public List<Formato> getFormatos()
        {
            List<Formato> resultado = new List<Formato>();

            // Distinct de Sql no funciona para los campos Text / VarChar(max)
            string strquery = "select idFormato, Descripcion from Formatos group by idFormato, Descripcion";
            foreach (dynamic formato in AccesoDatos.QueryDynamicList(strquery))
            {
                Formato aux = new Formato();
                aux.idFormato = formato.idFormato;
                aux.Descripcion = formato.Descripcion;
                aux.tarifas = new List<FormatoTarifa>();
                
                // The format id is concatenated straight into the SQL text; each resulting row
                // pairs a tariff group with a tariff.
                foreach (dynamic tarifa in AccesoDatos.QueryDynamicList("select grupo_tarifas, tarifa from form_tar where formato=" + aux.idFormato))
                {
                    FormatoTarifa formatoTarifa = new FormatoTarifa();
                    formatoTarifa.idGrupoTarifas = tarifa.grupo_tarifas;
                    formatoTarifa.idTarifa = tarifa.tarifa;

                    aux.tarifas.Add(formatoTarifa);
                }
                
                resultado.Add(aux);
            }

            return resultado;
        }

        /// <summary>
        /// Returns macrogroups as requested from getMacrogrupos with the argument "Orden", each
        /// carrying only the ids of its groups rather than the group objects.
        /// </summary>
        public List<Macrogrupo> getMacrogrupos()
        {
            List<Macrogrupo> resultado = new List<Macrogrupo>();

            foreach (fo_macrogrupos macroGrupo in fo_macrogrupos.getMacrogrupos("Orden"))
            {
                Macrogrupo aux = new Macrogrupo();
                aux.idMacrogrupo = macroGrupo.ID.idMacrogrupo;
                aux.Orden = macroGrupo.Orden;
                aux.Descripcion = macroGrupo.Descripcion;
                aux.grupos = new List<long>();

                foreach (grupos grup in macroGrupo.getGrupos())
                {
                    aux.grupos.Add(grup.idGrupo);
                }

                resultado.Add(aux);
            }

            return resultado;
        }

        /// <summary>
        /// Builds a tree that is one level deep: each group from FindAll becomes a top-level "G"
        /// entry, and its direct elements become children. A subgroup child carries no Children
        /// list of its own and is only expanded where it also appears at the top level.
        /// </summary>
        public List<ItemOrGroup> getGrupos()
        {
            List<ItemOrGroup> resultado = new List<ItemOrGroup>();

            foreach (grupos grup in grupos.FindAll())
            {
                ItemOrGroup grupo = new ItemOrGroup();

                // The entry is added before its fields are filled; the list holds the same object,
                // so the fields set afterwards still show in the result.
                resultado.Add(grupo);

                grupo.ID = grup.idGrupo;
                grupo.Name = grup.Descripcion;

                grupo.Children = new List<ItemOrGroup>();
                grupo.Type = "G"; // Grupo

                // An element that is neither an article nor a group matches neither branch and is
                // left out.
                foreach (object item in grupos.getElementosGrupo(grup.idGrupo))
                {
                    // Puede ser grupo o artículo
                    if (item is Tablas.articulo_generico)
                    {
                        Tablas.articulo_generico art = (Tablas.articulo_generico)item;

                        // Article children keep Children as null, so clients must treat a null
                        // list as a leaf.
                        ItemOrGroup hijo = new ItemOrGroup();
                        hijo.ID = art.idArticuloGenerico;
                        hijo.Name = art.Descripcion;
                        hijo.Type = "A"; // Artículo

                        grupo.Children.Add(hijo);
                    }
                    else if (item is Tablas.grupos)
                    {
                        Tablas.grupos subgrupo = (Tablas.grupos)item;

                        ItemOrGroup hijo = new ItemOrGroup();
                        hijo.ID = subgrupo.idGrupo;
                        hijo.Name = subgrupo.Descripcion;
                        hijo.Type = "G"; // Grupo

                        grupo.Children.Add(hijo);
                    }
                }
            }

            return resultado;
        }

        /// <summary>
        /// Pages through the articles whose Tipo_Articulo is "CV" or "V". count is the zero-based
        /// position among those matches only, and an article is fully copied only when offset &lt;=
        /// count &lt; offset + limit. For offset 10 and limit 5, matches 10 to 14 are returned.
        /// count goes on rising through every match, so the result's count is the total number of
        /// matches, not the page size. With limit 0 the page is empty but the total is still
        /// reported.
        /// </summary>
        public ListaArticulos getArticulos(int limit, int offset)
        {
            ListaArticulos resultado = new ListaArticulos();

            resultado.products = new List<Articulo>();
            resultado.offset = offset;

            // Advances only for matching articles, so articles of other types never use up a page
            // slot.
            int count = 0;

            foreach (articulo_generico articulo in articulo_generico.FindAll())
            {
                if (articulo.Tipo_Articulo == "CV" || articulo.Tipo_Articulo == "V")
                {
                    if ((count >= offset) && (count < offset + limit)) // Necesitamos ese artículo
                    {
                        Articulo aux = new Articulo();
                        aux.idArticuloGenerico = articulo.idArticuloGenerico;
                        aux.Descripcion = articulo.Descripcion;
                        aux.Imagen = articulo.Imagen;
                        aux.TipoCombinado = articulo.TipoCombinado;
                        aux.ObligatorioModificador = articulo.ObligatorioModificador;
                        aux.SolPrecio = articulo.SolPrecio;
                        aux.Minimo = articulo.Minimo;

                        aux.formatos = new List<FormatoArticulo>();

                        // Each article on the page costs two extra queries, one for its formats
                        // and one for its prices.
                        foreach (formatos art_form in formatos.getFormatosArticulo(articulo.idArticuloGenerico))
                        {
                            FormatoArticulo formatoArticulo = new FormatoArticulo();
                            formatoArticulo.idFormato = art_form.ID.idFormato;
                            formatoArticulo.PuedeCombinarse = art_form.PuedeCombinarse;

                            aux.formatos.Add(formatoArticulo);
                        }

                        aux.prices = new List<Precio>();
                        foreach (tarifas tarifa in tarifas.FindAllByProperty("idArticulo", articulo.idArticuloGenerico))
                        {
                            Precio precio = new Precio();
                            precio.idTarifa = tarifa.tarifa;
                            precio.precio = tarifa.Precio;

                            aux.prices.Add(precio);
                        }

                        resultado.products.Add(aux);
                    }
                    // Incremented outside the page test so that skipped and later matches are
                    // still counted towards the total.
                    count++;
                }
            }

            resultado.count = count;
            return resultado;
        }
        
        /// <summary>
        /// Returns only the headers of open tickets, because getDatosTicket is called with
        /// devolver_lineas false and lineas stays null.
        /// </summary>
        public List<Ticket> getTicketsAbiertos()
        {
            bool esMesero = false;

            List<Ticket> resultado = new List<Ticket>();
            foreach (cabticket ticket in cabticket.GetTicketAbiertos(0, esMesero, 0))
            {
                resultado.Add(getDatosTicket(ticket, false));
            }

            return resultado;
        }

        /// <summary>
        /// Loads one ticket by terminal and ticket number and returns it together with its full
        /// line tree.
        /// </summary>
        public Ticket getTicket(int idTPV, int idTicket)
        {
            cabticket ticket = cabticket.Find(idTPV, idTicket, true, 0);

            return getDatosTicket(ticket, true);
        }

        /// <summary>
        /// Copies the header fields one for one. When devolver_lineas is true it walks three levels
        /// deep: the lines from GetLineasTicket(true), the sublines of each line, and the breakdown
        /// entries of each subline.
        /// </summary>
        private Ticket getDatosTicket(cabticket ticket, bool devolver_lineas)
        {
            Ticket res = new Ticket();

            res.cabecera = new Cabticket();
            res.cabecera.idTPV = ticket.ID.idTPV;
            res.cabecera.idTicket = ticket.ID.idTicket;
            res.cabecera.idCliente = ticket.idCliente;
            res.cabecera.idMesa = ticket.idMesa;
            res.cabecera.idSala = ticket.idSala;
            res.cabecera.idPV = ticket.idPV;
            res.cabecera.Cerrado = ticket.Cerrado;
            res.cabecera.Tarifa = ticket.Tarifa;
            res.cabecera.idCamarero = ticket.idCamarero;
            res.cabecera.Dto = ticket.Dto;

            if (devolver_lineas)
            {
                res.lineas = new List<Linticket>();

                // Metemos las líneas
                foreach (linticket linea in ticket.GetLineasTicket(true))
                {
                    Linticket aux = new Linticket();
                    aux.idLinea = linea.ID.idLinea;
                    aux.idArticulo = linea.idArticulo;
                    aux.Cantidad = linea.Cantidad;
                    aux.Descripcion = linea.Descripcion;
                    aux.Borrado = linea.Borrado;
                    aux.pagado = linea.pagado;
                    aux.Precio = linea.Precio;
                    aux.formato = linea.formato;
                    aux.Tarifa = linea.Tarifa;

                    aux.sublineas = new List<Linsubticket>();

                    // Added before its sublines are filled; this is safe because the list keeps a
                    // reference to the same object.
                    res.lineas.Add(aux); // La añadimos

                    foreach (linsubticket sublinea in linea.GetLinSubTicket())
                    {
                        Linsubticket aux2 = new Linsubticket();
                        aux2.idArticuloGenerico = sublinea.ID.idArticuloGenerico;
                        aux2.ArtRefMenu = sublinea.ID.ArtRefMenu;
                        aux2.AumentoPrecio = sublinea.AumentoPrecio;
                        aux2.Cantidad = sublinea.Cantidad;

                        aux2.desglose = new List<LinsubticketDesglose>();

                        aux.sublineas.Add(aux2); // La añadimos

                        // Buscamos los desgloses
                        foreach (linsubticket_Desglose desglose in sublinea.GetLinSubTicket_Desglose())
                        {
                            LinsubticketDesglose aux3 = new LinsubticketDesglose();
                            aux3.Tipo_Plato = desglose.ID.Tipo_Plato;
                            aux3.Cantidad = desglose.Cantidad;

                            aux2.desglose.Add(aux3); // La añadimos
                        }
                    }
                }
            }

            return res;
        }

        

        /// <summary>
        /// grupos holds only the ids of the groups, which are resolved through getGrupos.
        /// </summary>
        public class Macrogrupo
        {
            public int idMacrogrupo { get; set; }
            public string Descripcion { get; set; }
            public int? Orden { get; set; }
            public List<long> grupos { get; set; }
        }

        /// <summary>
        /// Type is "G" for a group and "A" for an article; Children is null for article entries and
        /// for subgroup children.
        /// </summary>
        public class ItemOrGroup
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            public List<ItemOrGroup> Children { get; set; }
        }

        public class Camarero
        {
            public int idCamarero { get; set; }
            public string Descripcion { get; set; }
            public string Imagen { get; set; }
            public int Autorizacion { get; set; }
        }

        public class Mesa
        {
            public int idMesa { get; set; }
            public int idSala { get; set; }
            public string Descripcion { get; set; }
            public int idPV { get; set; }
        }

        /// <summary>
        /// Pairs a tariff group with a tariff, as read from form_tar for a single format.
        /// </summary>
        public class FormatoTarifa
        {
            public int idGrupoTarifas { get; set; }
            public int idTarifa { get; set; }
        }

        /// <summary>
        /// getFormatos fills only idFormato, Descripcion and tarifas.
        /// </summary>
        public class Formato
        {
            public int idFormato { get; set; }
            public string Descripcion { get; set; }
            public string PuedeCombinarse { get; set; }
            public List<FormatoTarifa> tarifas { get; set; }
        }

        public class Precio
        {
            public int idTarifa { get; set; }
            public decimal precio { get; set; }
        }

        public class FormatoArticulo
        {
            public int idFormato { get; set; }
            public string PuedeCombinarse { get; set; }
        }

        public class Articulo
        {
            public int idArticuloGenerico { get; set; }
            public string Descripcion { get; set; }
            public string Imagen { get; set; }
            public string TipoCombinado { get; set; }
            public string ObligatorioModificador { get; set; }
            public int? SolPrecio { get; set; }
            public int? Minimo { get; set; }
            public List<FormatoArticulo> formatos { get; set; }
            public List<Precio> prices { get; set; }
        }

        /// <summary>
        /// offset echoes the request, and count is the total number of matching articles, not the
        /// number of entries in products.
        /// </summary>
        public class ListaArticulos
        {
            public int offset { get; set; }
            public int count { get; set; }
            public List<Articulo> products { get; set; }
        }

        /// <summary>
        /// lineas is null unless the ticket was built with its lines, which only getTicket
        /// requests.
        /// </summary>
        public class Ticket
        {
            public Cabticket cabecera;
            public List<Linticket> lineas;
        }

        public class Cabticket
        {
            public int idTPV { get; set; }
            public int idTicket { get; set; }
            public int? idCliente { get; set; }
            public int idMesa { get; set; }
            public int idSala { get; set; }
            public int? idPV { get; set; }
            public int? Cerrado { get; set; }
            public int? Tarifa { get; set; }
            public int? idCamarero { get; set; }
            public decimal? Dto { get; set; }
        }

        /// <summary>
        /// sublineas is always set to a list, which may be empty, whenever the line itself is
        /// returned.
        /// </summary>
        public class Linticket
        {
            public List<Linsubticket> sublineas;

            public int idLinea { get; set; }
            public int? idArticulo { get; set; }
            public decimal? Cantidad { get; set; }
            public decimal? Precio { get; set; }
            public int? Borrado { get; set; }
            public int? formato { get; set; }
            public decimal? pagado { get; set; }
            public string Descripcion { get; set; }
            public int? Tarifa { get; set; }
        }

        /// <summary>
        /// desglose holds the breakdown of this subline, one entry for each Tipo_Plato key.
        /// </summary>
        public class Linsubticket
        {
            public List<LinsubticketDesglose> desglose;

            public int idArticuloGenerico { get; set; }
            public int ArtRefMenu { get; set; }
            public decimal? Cantidad { get; set; }
            public decimal? AumentoPrecio { get; set; }
        }

        public class LinsubticketDesglose
        {
            public int Tipo_Plato { get; set; }
            public decimal? Cantidad { get; set; }
        }
    }
}
