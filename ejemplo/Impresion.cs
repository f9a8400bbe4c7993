using System;
using System.Collections;
using System.Linq;
using Lantavia.fo;
using Lantavia.fo.Tablas;

namespace Ejemplo
{
    /// <summary>
    /// Impresión, mensajes de cocina, camareros y subfamilias, sobre filas propias: el TPV 9 (ticket 1
    /// con dos líneas, ticket 2 vacío), camareros 901-903, tipos de plato 901-903 (grupos de cocina
    /// 91-93), mensajes 901-904 y la subfamilia 95 (artículos 951-954). Se borran al empezar y al
    /// acabar, así que se puede ejecutar las veces que se quiera.
    /// </summary>
    static class Impresion
    {
        /// <summary>
        /// This is the same serial as in Tickets. Borrar deletes waiters 901 to 903, including
        /// those Tickets created, so here only 903 carries it.
        /// </summary>
        const int Comandero = 9001;

        static readonly string[] Borrar =
        {
            "delete from cabticket where idTPV=9", "delete from linticket where idTPV=9",
            "delete from camareros where idCamarero between 901 and 903",
            "delete from TipoPlatos where idTipoPlato between 901 and 903",
            "delete from MensajesCocina where idMensaje between 901 and 904",
            "delete from maegrupcocina where codigo between 91 and 93", "delete from desgrupcocina where codigo between 91 and 93",
            "delete from maesub where codigo=95", "delete from articulo_generico where Subfamilia=95",
            "delete from desglose where idGrupo=95", "delete from Modificador where idArticulo between 951 and 954",
        };

        public static void Ejecutar()
        {
            // Running the cleanup first removes rows left by a run that stopped before the closing
            // cleanup.
            foreach (string s in Borrar) AccesoDatos.ExecuteNonQuery(s);
            Datos();
            Imprimir();
            Cocina();
            Camareros();
            Subfamilias();
            foreach (string s in Borrar) AccesoDatos.ExecuteNonQuery(s);
        }

        static void Datos()
        {
            // Ticket 2 never gets lines; it is used for the error at the end of Imprimir.
            AccesoDatos.ExecuteNonQuery("insert into cabticket (idTPV, idTicket, idMesa, idSala, idPV, idCamarero, idCliente, Cerrado) values (9, 1, 1, 1, 1, 901, 0, 0), (9, 2, 2, 1, 1, 901, 0, 0)");
            // La ensalada salió a cocina hace 25 minutos; el entrecot aún no.
            AccesoDatos.ExecuteNonQuery("insert into linticket (idTPV, idTicket, idLinea, idArticulo, Descripcion, Cantidad, Borrado, Tipo_Plato, ImpresoCocina, HoraImpresionCocina) values " +
                "(9, 1, 1, 951, 'Ensalada', 1, 0, 901, 1, @p0), (9, 1, 2, 952, 'Entrecot', 1, 0, 902, 0, null)", "", DateTime.Now.AddMinutes(-25));
            // Waiter 903 is the only one with a serial and a Bluetooth printer. The three waiters
            // cover 'N', null and 'S' in Comandero.
            AccesoDatos.ExecuteNonQuery("insert into camareros (idCamarero, Descripcion, Comandero, Snr, comandero_impresora_bluetooth) values " +
                "(901, 'Marta', 'N', null, 'N'), (902, 'Jorge', null, null, 'N'), (903, 'Comandero terraza', 'S', @p0, 'S')", "", Comandero);
            AccesoDatos.ExecuteNonQuery("insert into TipoPlatos (idTipoPlato, Descripcion, GrupoCocina) values (901, 'Primeros', 91), (902, 'Segundos', 92), (903, 'Postres', 93)");
            // Message 904 points at dish type 0, which has no row here, unlike 901 to 903.
            AccesoDatos.ExecuteNonQuery("insert into MensajesCocina (idMensaje, Texto, idTipoPlatoMarcar) values (901, 'Marchar primeros', 901), (902, 'Marchar segundos', 902), (903, 'Marchar postres', 903), (904, 'Alergia al marisco', 0)");
            // Group 93 alone has situacion 'B'.
            AccesoDatos.ExecuteNonQuery("insert into maegrupcocina (codigo, orden, situacion) values (91, 1, 'A'), (92, 2, 'A'), (93, 3, 'B')");
            // The names are written only under the configured language.
            AccesoDatos.ExecuteNonQuery("insert into desgrupcocina (codigo, idioma, nombre) values (91, @p0, 'Fríos'), (92, @p0, 'Plancha'), (93, @p0, 'Pastelería')", "", LANTAVIASingleton.Instance.Parametros.Idioma);
            // 951 y 952 a la venta (en el desglose), 953 es un componente y 954 no está en ningún grupo;
            // 952 tiene un modificador y 951 sólo uno de texto libre.
            AccesoDatos.ExecuteNonQuery("insert into articulo_generico (idArticuloGenerico, Descripcion, Tipo_Articulo, Subfamilia) values (951, 'Ensalada', 'V', 95), (952, 'Entrecot', 'V', 95), (953, 'Lechuga', 'C', 95), (954, 'Carpaccio', 'V', 95)");
            AccesoDatos.ExecuteNonQuery("insert into desglose (idGrupo, idArticulo, orden) values (95, 951, 1), (95, 952, 2), (95, 953, 3)");
            AccesoDatos.ExecuteNonQuery("insert into Modificador (idModificador, idArticulo, idGrupo, Descripcion, TextoLibre) values (1, 952, 0, 'Poco hecho', 'N'), (2, 951, 0, 'Nota', 'S')");
            new maesub { ID = new maesub.maesubPk { empresa = LANTAVIASingleton.Instance.Empresa, codigo = 95 }, obligatorio_modificador = "N" }.Save();
        }

        static void Imprimir()
        {
            cabticket ticket = cabticket.Find(9, 1, false);
            Console.WriteLine("== Impresión por el FrontOffice");
            // Con imprimir_bluetooth el FrontOffice devuelve el texto en lugar de imprimirlo.
            Console.Write(ticket.ImprimirTicketTotal(Comandero, true, 901)["Texto"]);
            Console.Write(ticket.ImprimirTicketCobro(Comandero, 1, 1, true, true)["Texto"]);
            // Without the Bluetooth flag the ticket goes to the printer, so only "ok" is read.
            IDictionary r = ticket.ImprimirTicketCobro(Comandero, 1);
            Console.WriteLine("ImprimirTicketCobro impreso: ok=" + r["ok"]);
            ticket.ImprimirCocina("marchar", 901, Comandero);
            ticket.ImprimirMensajeACocina(904, "Alergia al marisco", 901, Comandero);
            Console.WriteLine("ImprimirCocina e ImprimirMensajeACocina enviados");
            // The exception is caught so the other sections and the final cleanup still run.
            try { cabticket.Find(9, 2, false).ImprimirTicketTotal(Comandero, false, 901); }
            catch (Exception e) { Console.WriteLine("Ticket 2 (vacío): " + e.Message); }
        }

        static void Cocina()
        {
            Console.WriteLine("== Mensajes de cocina");
            Console.WriteLine("Sin ticket: " + string.Join(" | ", MensajesCocina.GetMensajesCocina().Select(m => m.idMensaje + " " + m.Texto)));
            // Ticket 9-1 has one type 901 line already sent to the kitchen and one type 902 line
            // not sent, to compare with the list above.
            Console.WriteLine("Ticket 9-1: " + string.Join(" | ", MensajesCocina.GetMensajesCocina(cabticket.Find(9, 1, false)).Select(m => m.idMensaje + " " + m.Texto)));
            Console.WriteLine("Grupos de cocina: " + string.Join(" | ", GruposCocina.GetGruposCocina(true).Select(g => g.codigo + " " + g.Descripcion)));
            Console.WriteLine("Grupo 92: " + GruposCocina.getGrupoCocina(92).Descripcion);
            // Kitchen group 0 has no row, so the call is wrapped in a catch.
            try { GruposCocina.getGrupoCocina(0); }
            catch (Exception e) { Console.WriteLine("Grupo 0: " + e.Message); }
        }

        static void Camareros()
        {
            Console.WriteLine("== Camareros");
            Console.WriteLine("GetCamarero(901): " + camareros.GetCamarero(901).Descripcion);
            // An unknown waiter comes back as null, not as an exception.
            Console.WriteLine("GetCamarero(999): " + (camareros.GetCamarero(999) == null ? "no existe" : "existe"));
            Console.WriteLine("GetCamareros: " + string.Join(", ", camareros.GetCamareros().Select(c => c.idCamarero + " " + c.Descripcion)));
            Console.WriteLine("GetCamareroOrderman(" + Comandero + "): " + camareros.GetCamareroOrderman(Comandero).Descripcion);
            Console.WriteLine("Comanderos con impresora Bluetooth: " + camareros.hayComanderosConImpresoraBluetooth());
        }

        static void Subfamilias()
        {
            Console.WriteLine("== Subfamilia 95");
            maesub sub = maesub.TryFind(new maesub.maesubPk { empresa = LANTAVIASingleton.Instance.Empresa, codigo = 95 });
            Console.WriteLine("Modificadores: " + string.Join(", ", sub.Modificadores.Select(m => m.ID.idArticulo + " " + m.Descripcion)));
            Console.WriteLine("A la venta sin modificadores: " + string.Join(", ", sub.ArticulosALaVentaSinModificadores.Select(a => a.idArticuloGenerico + " " + a.Descripcion)));
        }
    }
}
