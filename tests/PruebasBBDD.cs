/*
 * Tests the front-office data access against a live database. Each test inserts its own rows, with
 * ids in the 700s, through Fila, then checks what ActiveRecord, AccesoDatos and the Mobile
 * singleton read back. The deletes recorded for those rows run when xUnit disposes the test
 * instance, which it does after each test method. Carta and Ticket build fixtures that several
 * tests share, and the constructor touches the singleton before any database call. One test writes
 * to the registry instead and removes its key in a finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Castle.ActiveRecord;
using FrontOfficeService.Services.Mobile;
using Lantavia.fo;
using Lantavia.fo.Tablas;
using Xunit;

namespace Tests
{
    // Filas de prueba: cada una se inserta con el delete que la quita, y Dispose los ejecuta al acabar.
    public class FilasDePrueba : IDisposable
    {
        /// <summary>
        /// Protected so a test can also queue the delete for a row it creates some other way, as
        /// the Save test does.
        /// </summary>
        protected readonly List<string> _borrar = new List<string>();

        /// <summary>
        /// The delete is queued before the insert runs, so it still runs at Dispose even if the
        /// insert throws. For example Fila("tb_pv", "idPV = 731", "(idPV, Descripcion) values (731,
        /// 'Terraza T')") runs "insert into tb_pv (idPV, Descripcion) values (...)" now and "delete
        /// from tb_pv where idPV = 731" later.
        /// </summary>
        protected void Fila(string tabla, string donde, string valores)
        {
            _borrar.Add("delete from " + tabla + " where " + donde);
            AccesoDatos.ExecuteNonQuery("insert into " + tabla + " " + valores);
        }

        /// <summary>
        /// Deletes run in the order their rows were added; an exception from one skips the ones
        /// after it.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (string s in _borrar) AccesoDatos.ExecuteNonQuery(s);
        }
    }

    // Acceso a datos del FrontOffice: el listado de Lantaviafo.exe, los datos de /Mobile, ActiveRecord
    // y las conversiones. Cada prueba inserta sus filas (ids 7xx) y las borra al acabar.
    public class PruebasBBDD : FilasDePrueba
    {

        /// <summary>
        /// xUnit builds a new instance for each test method, so this runs before every test.
        /// </summary>
        public PruebasBBDD()
        {
            // Como Program: construir el singleton deja preparado el acceso a datos
            var singleton = LANTAVIASingleton.Instance;
        }


        // Grupo 701 con el subgrupo 702; artículos 711 y 712 a la venta, 713 no; camareros 721 y 722
        void Carta()
        {
            // 702 has 701 as its parent, which makes it the subgroup that the group and macrogroup
            // tests expect.
            Fila("grupos", "idGrupo in (701, 702)", "(idGrupo, Descripcion, idCamarero, idGrupoPadre, OrdenGrupos) values (701, 'Bebidas T', 0, 0, 1), (702, 'Refrescos T', 0, 701, 1)");
            // 713 is the only article with Tipo_Articulo 'C', and the paging test expects it to be
            // left out. Only 711 has SolPrecio set.
            Fila("articulo_generico", "idArticuloGenerico in (711, 712, 713)", "(idArticuloGenerico, Descripcion, Tipo_Articulo, TipoCombinado, SolPrecio) values (711, 'Cola T', 'V', 'N', 1), (712, 'Agua T', 'V', 'N', null), (713, 'Hielo T', 'C', 'N', null)");
            // The orden values put 712 ahead of 711 in group 701, which is why later tests expect
            // 712 first even though its id is higher.
            Fila("desglose", "idGrupo in (701, 702)", "(idGrupo, idArticulo, orden) values (701, 712, 1), (701, 711, 2), (702, 711, 1)");
            // Ana has only Imagen and Luis only FotoGrande; the Mobile test expects a different
            // folder for each.
            Fila("camareros", "idCamarero in (721, 722)", "(idCamarero, Descripcion, Autorizacion, Imagen, FotoGrande, Password) values (721, 'Ana T', 1, 'ana.png', '', 'clave721'), (722, 'Luis T', 0, '', 'luis.jpg', 'clave722')");
        }

        [Fact]
        public void Listado_de_Lantaviafo()
        {
            Carta();
            Assert.Contains(ActiveRecordBase<desglose>.FindAll(), d => d.ID.idGrupo == 702 && d.ID.idArticulo == 711);
            Assert.Contains(ActiveRecordBase<camareros>.FindAll(), c => c.idCamarero == 722 && c.Descripcion == "Luis T");
            Assert.Contains(ActiveRecordBase<grupos>.FindAll(), g => g.idGrupo == 702 && g.idGrupoPadre == 701);
            // FindByGrupo follows the desglose orden: 712 (orden 1), then 711 (orden 2).
            Assert.Equal(new[] { 712, 711 }, articulo_generico.FindByGrupo(701).Select(a => a.idArticuloGenerico));
            Assert.Equal("Ana T", AccesoDatos.Query<camareros>("select * from camareros where idCamarero = 721").Single().Descripcion);
        }

        [Fact]
        public void Mobile_Camareros_con_su_imagen()
        {
            Carta();
            // The range 721 to 729 keeps only this test's waiters out of whatever else the table
            // holds.
            var camareros = MobileSingleton.Instance.getCamareros().Where(c => c.idCamarero > 720 && c.idCamarero < 730).ToList();
            string ruta = LANTAVIASingleton.Instance.getRutaImgsHTTP();
            // Ana's Imagen maps to the camareros folder, while Luis, with an empty Imagen and a
            // FotoGrande, maps to the empleados folder.
            Assert.Equal(new[] { ruta + "/camareros/ana.png", ruta + "/empleados/luis.jpg" }, camareros.Select(c => c.Imagen));
            Assert.Equal(new[] { 1, 0 }, camareros.Select(c => c.Autorizacion));
            // El JSON de /Mobile/Camareros no lleva las contraseñas
            Assert.DoesNotContain("clave72", Newtonsoft.Json.JsonConvert.SerializeObject(camareros));
        }

        // Guardar un valor en una clave del registro que aún no existe la crea
        [Fact]
        public void SetValor_en_una_clave_nueva_la_crea()
        {
            var parametros = LANTAVIASingleton.Instance.Parametros;
            string clave = @"SOFTWARE\LANTAVIA\FrontOffice\Pruebas";
            // The key is under HKEY_LOCAL_MACHINE; the delete in finally passes false so it does
            // not throw when SetValor never created the key.
            try
            {
                parametros.SetValor("Valor", "7", clave);
                Assert.Equal(7, parametros.getValorInt("Valor", clave));
            }
            finally { Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(clave, false); }
        }

        [Fact]
        public void Mobile_Mesas_de_puntos_de_venta_que_existen()
        {
            Fila("tb_pv", "idPV = 731", "(idPV, Descripcion, sala, TarifaFestivos) values (731, 'Terraza T', 731, 3)");
            // Table 3 points at PV 799, which has no tb_pv row. The tables are inserted as 2, 1, 3
            // but expected back as 1, 2, so getMesas has to drop 3 and sort by idMesa.
            Fila("mesas", "idSala = 731", "(idMesa, idSala, Descripcion, idPV) values (2, 731, 'T2', 731), (1, 731, 'T1', 731), (3, 731, 'Sin PV', 799)");
            // mesas.FindAll guarda la lista para todo el proceso: esta es la única prueba que la lee
            var mesas = MobileSingleton.Instance.getMesas().Where(m => m.idSala == 731);
            Assert.Equal(new[] { "1 T1 731", "2 T2 731" }, mesas.Select(m => m.idMesa + " " + m.Descripcion + " " + m.idPV));
        }

        [Fact]
        public void Mobile_Macrogrupos_con_sus_grupos_de_primer_nivel()
        {
            Carta();
            Fila("fo_macrogrupos", "idMacrogrupo = 751", "(idEmpresa, idRestaurante, idMacrogrupo, idCamarero, idSala, Descripcion, Orden) values (1, 1, 751, 0, 0, 'Bar T', 4)");
            Fila("maefrontoffice_skin_macrogrupos", "idMacrogrupo = 751", "(idEmpresa, idRestaurante, idSkin, idMacrogrupo) values (1, 1, 0, 751)");
            // Both 701 and 702 are linked to the macrogroup, but 485 expects only 701, since 702
            // is a subgroup of 701.
            Fila("fo_macrogrupos_grupos", "idMacrogrupo = 751", "(idEmpresa, idRestaurante, idMacrogrupo, idGrupo, Orden) values (1, 1, 751, 701, 1), (1, 1, 751, 702, 2)");
            var macro = MobileSingleton.Instance.getMacrogrupos().Single(m => m.idMacrogrupo == 751);
            Assert.Equal("Bar T", macro.Descripcion);
            Assert.Equal(4, macro.Orden);
            Assert.Equal(new long[] { 701 }, macro.grupos);
        }

        [Fact]
        public void Mobile_Grupos_con_articulos_y_subgrupos()
        {
            Carta();
            var grupo = MobileSingleton.Instance.getGrupos().Single(g => g.ID == 701);
            // Children lists the articles first, typed A in desglose order, then the subgroup
            // typed G.
            Assert.Equal(new[] { "A712 Agua T", "A711 Cola T", "G702 Refrescos T" }, grupo.Children.Select(h => h.Type + h.ID + " " + h.Name));
        }

        [Fact]
        public void Mobile_Formatos_con_sus_tarifas()
        {
            Carta();
            // Format 761 appears for two articles, yet 502 uses Single, so getFormatos yields one
            // entry per idFormato.
            Fila("formatos", "idFormato in (761, 762)", "(idFormato, idArticulo, Descripcion, PuedeCombinarse) values (761, 711, 'Lata T', 'S'), (761, 712, 'Lata T', 'N'), (762, 711, 'Botella T', 'N')");
            // The tariffs are inserted as 772 then 771; the check sorts them, so their order does
            // not matter.
            Fila("form_tar", "formato = 761", "(grupo_tarifas, formato, tarifa) values (772, 761, 6), (771, 761, 5)");
            var lata = MobileSingleton.Instance.getFormatos().Single(f => f.idFormato == 761);
            Assert.Equal("Lata T", lata.Descripcion);
            Assert.Equal(new[] { "771:5", "772:6" }, lata.tarifas.Select(t => t.idGrupoTarifas + ":" + t.idTarifa).OrderBy(t => t));
        }

        [Fact]
        public void Mobile_Articulos_a_la_venta_por_paginas()
        {
            Carta();
            Fila("formatos", "idFormato in (761, 762)", "(idFormato, idArticulo, Descripcion, PuedeCombinarse) values (761, 711, 'Lata T', 'S'), (762, 711, 'Botella T', 'N')");
            Fila("tarifas", "idArticulo = 711", "(idArticulo, tarifa, Precio) values (711, 1, 2.20), (711, 2, 2.50)");
            // Up to 500 articles from offset 0. count equals the list length only while fewer than
            // 500 articles are for sale.
            var todos = MobileSingleton.Instance.getArticulos(500, 0);
            Assert.Equal(todos.products.Count, todos.count);
            Assert.DoesNotContain(todos.products, a => a.idArticuloGenerico == 713);
            var cola = todos.products.Single(a => a.idArticuloGenerico == 711);
            Assert.Equal(new[] { "761S", "762N" }, cola.formatos.Select(f => f.idFormato + f.PuedeCombinarse));
            // Prices are formatted with the invariant culture so the decimal point does not depend
            // on the machine's settings.
            Assert.Equal(new[] { "1:2.20", "2:2.50" }, cola.prices.Select(p => p.idTarifa + ":" + p.precio.ToString("0.00", CultureInfo.InvariantCulture)));
            Assert.Equal(1, cola.SolPrecio);

            int i = todos.products.FindIndex(a => a.idArticuloGenerico == 712);
            // A page of size 1 starting at 712's index gives just 712, while count still reports
            // the total, not the page size.
            var pagina = MobileSingleton.Instance.getArticulos(1, i);
            Assert.Equal(712, pagina.products.Single().idArticuloGenerico);
            Assert.Equal(todos.count, pagina.count);
        }

        // Ticket 1-781 abierto en la mesa 741-731: una línea viva con una sublínea y su desglose, y una borrada
        void Ticket()
        {
            Fila("tb_pv", "idPV = 731", "(idPV, Descripcion) values (731, 'Terraza T')");
            Fila("mesas", "idSala = 731", "(idMesa, idSala, Descripcion, idPV) values (741, 731, 'T41', 731)");
            Fila("cabticket", "idTicket = 781", "(idTPV, idTicket, idMesa, idSala, idPV, Cerrado, Tarifa, idCamarero, Dto) values (1, 781, 741, 731, 731, 0, 2, 721, 5)");
            Fila("linticket", "idTicket = 781", "(idTPV, idTicket, idLinea, idArticulo, Descripcion, Cantidad, Precio, Borrado, pagado) values (1, 781, 1, 711, 'Cola T', 2, 2.20, 0, 0), (1, 781, 2, 712, 'Agua T', 1, 1.5, 1, 0)");
            Fila("linsubticket", "idTicket = 781", "(idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu, AumentoPrecio, Cantidad) values (781, 1, 1, 712, 0, 0.30, 2)");
            Fila("linsubticket_Desglose", "idTicket = 781", "(idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu, Tipo_Plato, idGrupo, Orden, Cantidad) values (781, 1, 1, 712, 0, 2, 701, 0, 2), (781, 1, 1, 712, 0, 3, 701, 1, 2)");
        }

        [Fact]
        public void Ticket_lineas_sublineas_y_desglose_como_los_lee_Mobile()
        {
            Ticket();
            var ticket = cabticket.Find(1, 781, false);
            Assert.Equal(741, ticket.idMesa);
            var linea = ticket.GetLineasTicket(true).Single();
            Assert.Equal(711, linea.idArticulo);
            var sublinea = linea.GetLinSubTicket().Single();
            Assert.Equal(0.30m, sublinea.AumentoPrecio);
            Assert.Equal(new[] { 2, 3 }, sublinea.GetLinSubTicket_Desglose().Select(d => d.ID.Tipo_Plato).OrderBy(t => t));
        }

        [Fact]
        public void Mobile_TicketsAbiertos_y_Ticket()
        {
            Ticket();
            using (PruebasVB6.FrontOffice.Conectado())
            {
                // The open-ticket list carries no lines (lineas is null); getTicket below fills
                // them.
                Assert.Contains(MobileSingleton.Instance.getTicketsAbiertos(), t => t.cabecera.idTicket == 781 && t.lineas == null);
                var ticket = MobileSingleton.Instance.getTicket(1, 781);
                Assert.Equal(new[] { 2, 3 }, ticket.lineas.Single().sublineas.Single().desglose.Select(d => d.Tipo_Plato).OrderBy(t => t));
            }
        }

        [Fact]
        public void Save_y_Delete_con_clave_simple_compuesta_y_filas_leidas_por_Query()
        {
            Ticket();
            // Camarero 791 is not inserted through Fila, so its delete is queued by hand in case
            // an assertion fails before Delete runs.
            _borrar.Add("delete from camareros where idCamarero = 791");
            var camarero = new camareros { idCamarero = 791, Descripcion = "Nuevo" };
            camarero.Save();
            camarero.Descripcion = "Cambiado";
            // A second Save on the same object has to update the existing row: the read below
            // finds "Cambiado", not a duplicate.
            camarero.Save();
            Assert.Equal("Cambiado", camareros.TryFind(791).Descripcion);
            camarero.Delete();
            Assert.Null(camareros.TryFind(791));

            // linsubticket y su desglose, leídos por Query: CambiaCantidad graba, Delete borra primero el desglose
            var sublinea = linsubticket.GetLinSubTicket(1, 1, 781, 712, 0);
            sublinea.CambiaCantidad(3);
            // After CambiaCantidad(3) the two desglose rows should each hold 3, so their sum, 6,
            // divided by 2 is 3.
            Assert.Equal(3m, AccesoDatos.QueryScalar<decimal>("select sum(Cantidad) from linsubticket_Desglose where idTicket = 781") / 2);
            sublinea.Delete();
            Assert.Equal(0, AccesoDatos.QueryScalar<int>("select count(*) from linsubticket_Desglose where idTicket = 781"));
            Assert.Null(linsubticket.GetLinSubTicket(1, 1, 781, 712, 0));

            // idSala está en la clave y como propiedad
            var mesa = AccesoDatos.Query<mesas>("select * from mesas where idSala = 731").Single();
            mesa.Descripcion = "Cambiada";
            mesa.Save();
            Assert.Equal("Cambiada", AccesoDatos.QueryScalar<string>("select Descripcion from mesas where idMesa = @p0 and idSala = @p1", null, "", 741, 731));
        }

        [Fact]
        public void QueryDynamic_ok_y_columnas_sin_distinguir_mayusculas()
        {
            Fila("tb_pv", "idPV = 731", "(idPV, Descripcion, TarifaFestivos) values (731, 'Terraza T', 3)");
            // PostgreSQL returns unquoted column names in lower case, so pv.TarifaFestivos
            // resolves only because the dynamic lookup ignores case.
            dynamic pv = AccesoDatos.QueryDynamic("select tarifa, TarifaFestivos from tb_pv where idPV = @p0", "", 731);
            Assert.True(pv.ok);
            Assert.Equal(3, (int)pv.TarifaFestivos);
            // tarifa was not inserted, so it reads as null.
            Assert.Null(pv.tarifa);
            // When no row matches, ok is false.
            Assert.False(AccesoDatos.QueryDynamic("select tarifa from tb_pv where idPV = @p0", "", 799).ok);
            // A null value gives back the default passed, -1; at 601 a missing row gives the same
            // -1.
            Assert.Equal(-1, AccesoDatos.QueryScalar<int>("select tarifa from tb_pv where idPV = @p0", -1, "", 731));
            Assert.Equal(-1, AccesoDatos.QueryScalar<int>("select tarifa from tb_pv where idPV = @p0", -1, "", 799));
        }

        [Fact]
        public void Query_convierte_al_tipo_de_la_propiedad()
        {
            // IDARTICULO reaches idArticulo despite its case. 2.50 becomes the string "2.50"
            // because Cantidad is a string. A null column leaves HoraServido at default(DateTime).
            var a = AccesoDatos.Query<ArticulosMarchar>("select 7 as IDARTICULO, 2.50 as Cantidad, getdate() as HoraMarcado, null as HoraServido, null as marchar").Single();
            Assert.Equal(7, a.idArticulo);
            Assert.Equal("2.50", a.Cantidad);
            Assert.Equal(DateTime.Today, a.HoraMarcado.Date);
            Assert.Equal(default(DateTime), a.HoraServido);
        }

        [Fact]
        public void Fechas_y_numeros_para_SQL()
        {
            Fila("Calendario", "Fecha = '2026-12-24'", "(Fecha, Festivo) values ('2026-12-24', 'S')");
            var nochebuena = new DateTime(2026, 12, 24);
            // Both overloads have to produce a literal that matches the stored date, here with "-"
            // as separator and with the defaults.
            Assert.Equal("S", AccesoDatos.QueryScalar<string>("select Festivo from Calendario where Fecha=" + AccesoDatos.ToStringDateSQLFormat(nochebuena, true, "-")));
            Assert.Equal("S", AccesoDatos.QueryScalar<string>("select Festivo from Calendario where Fecha=" + AccesoDatos.ToStringDateSQLFormat(nochebuena)));
            // The extension methods give the date part and the time part, and midnight comes out
            // as 00:00:00.
            Assert.Equal("2026-12-24 00:00:00", nochebuena.ToStringDateSQLFormat() + " " + nochebuena.ToStringHourSQLFormat());

            var cultura = Thread.CurrentThread.CurrentCulture;
            try
            {
                // es-ES uses a comma for decimals and a dot for thousands. The asserts show that
                // ToStringNumber and GetSqlValorFormateado still write a point and no grouping,
                // while ToNumber reads "1,5" as 1.5.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
                Assert.Equal("1234.50", 1234.5m.ToStringNumber("N2"));
                Assert.Equal("1234.5", 1234.5m.GetSqlValorFormateado());
                Assert.Equal(1.5m, (decimal)AccesoDatos.ToNumber("1,5", false));
            }
            finally { Thread.CurrentThread.CurrentCulture = cultura; }

            // TPVPCLatente/API sin importe: 0 en un decimal; quien lo pide, null
            decimal importe = AccesoDatos.ToNumber(null);
            Assert.Equal(0m, importe);
            Assert.Null(AccesoDatos.ToNumber("", true));
            // "S" reads as true, matching the S/N flags stored in tables such as Calendario.
            Assert.True(AccesoDatos.ToBoolean("S"));
        }
    }
}
