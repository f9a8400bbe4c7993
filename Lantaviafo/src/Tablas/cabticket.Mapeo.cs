/*
 * Maps a ticket header row to the database through Castle ActiveRecord and adds two operations on
 * it: unlocking the ticket and repricing its lines after a tariff change. The row is identified by
 * a composite key of terminal number and ticket number, held in the nested cabticketPk class.
 * DesBloquearTicket first clears the waiter lock, saves and exports the ticket, then, when central
 * communication is available, runs a direct SQL update that clears this terminal's lock on the
 * ticket's table. cambiaGrupoTarifasYRecalculaPrecios saves the new tariff on the header and then
 * asks each unpaid line to recompute its price.
 */
using System;
using System.Linq;

using Castle.ActiveRecord;


namespace Lantavia.fo.Tablas
{
    public partial class cabticket : ActiveRecordBase<cabticket>
    {
        /// <summary>
        /// Unlocks the ticket and releases its table. The table-release SQL further down runs
        /// whether or not the ticket itself was locked; only the save and export depend on
        /// idCamareroBloq. exporta_aunque_este_cerrado defaults to false and is passed unchanged to
        /// ExportarTicket.
        /// </summary>
        public void DesBloquearTicket(int deviceSerialNumber, bool exporta_aunque_este_cerrado = false)
        {
            LANTAVIASingleton.Instance.Log("Desbloqueando ticket");
            // idCamareroBloq is an int?, and a lifted comparison makes null != 0 true, so a null
            // lock also enters this branch and is stored as 0.
            if (idCamareroBloq != 0)
            {
                idCamareroBloq = 0;
                // The cleared lock is saved before ExportarTicket is called with this ticket's own
                // idTPV and idTicket and liberar_mesa set to true.
                Save();
                //Exportamos ticket (si es necesario)
                ExportarTicket(
                    this.ID.idTPV,
                    this.ID.idTicket,
                    deviceSerialNumber,
                    liberar_mesa: true,
                    exporta_aunque_este_cerrado: exporta_aunque_este_cerrado
                );
            }
            //cambiamos la mesa en actualmesas (por si alguien la habia bloqueado)
            if (LANTAVIASingleton.Instance.ComCentral(0))
            { //solo si tenemos comunicacion
                // Built by concatenating numeric values from the singleton and this ticket. For
                // example, Empresa 1, Restaurante 2, sala 3, mesa 7 and TPV 4 produce a where
                // clause with empresa=1, restaurante=2, sala=3, mesa=7 and idTPVLock=4. The extra
                // spaces inside the literals do not change the SQL. The idTPVLock condition clears
                // the lock only when this terminal holds it; a table locked by another TPV is left
                // untouched.
                string comando_sql_LiberarMesa = "update maemes set idTPVLock=0, idCamareroLock=null, OrdermanSNRLock=null where empresa=" +
                    LANTAVIASingleton.Instance.Empresa + " and       restaurante=" + LANTAVIASingleton.Instance.Restaurante +
                    " and       sala=" + idSala + " and mesa=" + idMesa +
                    " and       idTPVLock=" + LANTAVIASingleton.Instance.TPV;
                // Goes through AccesoDatos on the back-office connection string, not through
                // ActiveRecord, so it is a separate write from the Save above.
                AccesoDatos.ExecuteNonQuery(comando_sql_LiberarMesa, AccesoDatos.ConnectionStringBackOffice);
            }
        }
        //#11443
        public void cambiaGrupoTarifasYRecalculaPrecios(int grupo_tarifas)
        {
            // GrupoTarifas and Tarifa both receive the same value. The header is saved before any
            // line is repriced.
            this.GrupoTarifas = grupo_tarifas;
            this.Tarifa = grupo_tarifas;
            this.Save();
            // Iterates LineasTicket and only calls CalcularPrecio on lines. This method never
            // saves the lines itself.
            foreach (linticket linea_ticket in LineasTicket)
            {
                // pagado is read through AccesoDatos.ToFloat with 0 as the fallback argument. A
                // line whose result is 0 is repriced. Any other value, such as 2.5, keeps its
                // current price.
                if (AccesoDatos.ToFloat(linea_ticket.pagado, 0) == 0)
                {
                    linea_ticket.CalcularPrecio();
                }
            }
        }

        /// <summary>
        /// Returns the key as "idTPV:idTicket", for example "3:125" for terminal 3 and ticket 125.
        /// When no key is assigned yet, it returns the default object text.
        /// </summary>
        public override string ToString()
        {
            if (ID == null) return base.ToString();
            return ID.ToString();
        }

        /// <summary>
        /// The key is made of the two KeyProperty members of cabticketPk rather than a single id
        /// column.
        /// </summary>
        [CompositeKey]
        public cabticketPk ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        /// <summary>
        /// A plain field without [Property], so it is not mapped to a column and starts as true on
        /// every new instance.
        /// </summary>
        public bool cerrarTicketSiNoTieneLineas = true; //#16672

        /// <summary>
        /// NHibernate composite keys must be serializable and must override Equals and GetHashCode,
        /// because the session compares instances by key value.
        /// </summary>
        [Serializable]
        public class cabticketPk
        {
            [KeyProperty] public int idTPV { get; set; }
            [KeyProperty] public int idTicket { get; set; }
            public override string ToString()
            {
                // Joins the two numbers with a colon. A key with terminal 3 and ticket 125 gives
                // "3:125".
                return String.Join(":", new String[] {
                    idTPV.ToString(),
                    idTicket.ToString()
                });
            }

            public override bool Equals(object obj)
            {
                // A reference-equality shortcut: the same instance is always equal to itself.
                if (obj == this) return true;

                // Requires the exact same runtime type, so an instance of a derived class never
                // equals a cabticketPk, even with matching numbers.
                if ((obj == null) || (obj.GetType() != GetType())) return false;

                cabticketPk p = (cabticketPk)obj;

                // Two keys are equal only when both the terminal and the ticket numbers match.
                return (idTPV == p.idTPV)
                    && (idTicket == p.idTicket);
            }
            public override int GetHashCode()
            {
                // The hash is the XOR of the two int hashes, which for int are the values
                // themselves. Equal keys therefore hash equally. Swapped pairs collide: (3,5) and
                // (5,3) both give 6, and any key with idTPV equal to idTicket gives 0.
                return idTPV.GetHashCode() ^ idTicket.GetHashCode();
            }
        }

        /// <summary>
        /// Each [Property] without a column name maps to a column named like the property. The
        /// nullable types let those columns hold NULL.
        /// </summary>
        [Property]
        public int? intTipoTicket
        {
            get { return _intTipoTicket; }
            set { _intTipoTicket = value; }
        }

        [Property]
        public int? idCliente
        {
            get { return _idCliente; }
            set { _idCliente = value; }
        }

        /// <summary>
        /// Fecha and Hora are separate nullable DateTime columns.
        /// </summary>
        [Property]
        public DateTime? Fecha
        {
            get { return _Fecha; }
            set { _Fecha = value; }
        }

        /// <summary>
        /// idMesa and idSala are non-nullable, so they always have a value to put into the
        /// table-release SQL in DesBloquearTicket.
        /// </summary>
        [Property]
        public int idMesa
        {
            get { return _idMesa; }
            set { _idMesa = value; }
        }

        [Property]
        public int? Estado
        {
            get { return _Estado; }
            set { _Estado = value; }
        }

        [Property]
        public int? idEmpresa
        {
            get { return _idEmpresa; }
            set { _idEmpresa = value; }
        }

        [Property]
        public int? idRestaurante
        {
            get { return _idRestaurante; }
            set { _idRestaurante = value; }
        }

        [Property]
        public int idSala
        {
            get { return _idSala; }
            set { _idSala = value; }
        }

        [Property]
        public int? idPV
        {
            get { return _idPV; }
            set { _idPV = value; }
        }

        [Property]
        public int? idDivisa
        {
            get { return _idDivisa; }
            set { _idDivisa = value; }
        }

        /// <summary>
        /// Cerrado is stored as a nullable int, not a bool.
        /// </summary>
        [Property]
        public int? Cerrado
        {
            get { return _Cerrado; }
            set { _Cerrado = value; }
        }


        [Property]
        public int? idFormaPago
        {
            get { return _idFormaPago; }
            set { _idFormaPago = value; }
        }

        [Property]
        public int? idTipoPago
        {
            get { return _idTipoPago; }
            set { _idTipoPago = value; }
        }

        [Property]
        public int? idCamarero
        {
            get { return _idCamarero; }
            set { _idCamarero = value; }
        }

        [Property]
        public int? Sesion
        {
            get { return _Sesion; }
            set { _Sesion = value; }
        }

        [Property]
        public int? IVA
        {
            get { return _IVA; }
            set { _IVA = value; }
        }

        [Property]
        public int? Tarifa
        {
            get { return _Tarifa; }
            set { _Tarifa = value; }
        }

        [Property]
        public DateTime? Hora
        {
            get { return _Hora; }
            set { _Hora = value; }
        }

        [Property]
        public int? idCamareroCobro
        {
            get { return _idCamareroCobro; }
            set { _idCamareroCobro = value; }
        }

        [Property]
        public decimal? BasIva1
        {
            get { return _BasIva1; }
            set { _BasIva1 = value; }
        }

        [Property]
        public decimal? BasIva2
        {
            get { return _BasIva2; }
            set { _BasIva2 = value; }
        }

        [Property]
        public decimal? BasIva3
        {
            get { return _BasIva3; }
            set { _BasIva3 = value; }
        }

        [Property]
        public int? Paxs
        {
            get { return _Paxs; }
            set { _Paxs = value; }
        }

        [Property]
        public decimal? Dto
        {
            get { return _Dto; }
            set { _Dto = value; }
        }

        [Property]
        public int? Prueba
        {
            get { return _Prueba; }
            set { _Prueba = value; }
        }

        [Property]
        public int? idHabitacion
        {
            get { return _idHabitacion; }
            set { _idHabitacion = value; }
        }

        [Property]
        public int? TickImpreso
        {
            get { return _TickImpreso; }
            set { _TickImpreso = value; }
        }

        [Property]
        public int? idUnTicket
        {
            get { return _idUnTicket; }
            set { _idUnTicket = value; }
        }

        [Property]
        public int? idUnTPV
        {
            get { return _idUnTPV; }
            set { _idUnTPV = value; }
        }

        [Property]
        public int? idUnCerrado
        {
            get { return _idUnCerrado; }
            set { _idUnCerrado = value; }
        }

        [Property]
        public int? StockRestado
        {
            get { return _StockRestado; }
            set { _StockRestado = value; }
        }

        [Property]
        public int? NumIVA
        {
            get { return _NumIVA; }
            set { _NumIVA = value; }
        }

        [Property]
        public int? RepIVA
        {
            get { return _RepIVA; }
            set { _RepIVA = value; }
        }


        [Property]
        public int? Repet
        {
            get { return _Repet; }
            set { _Repet = value; }
        }

        [Property]
        public String tarjeta
        {
            get { return _tarjeta; }
            set { _tarjeta = value; }
        }

        [Property]
        public int? actPuntos
        {
            get { return _actPuntos; }
            set { _actPuntos = value; }
        }

        [Property]
        public int? Entrada
        {
            get { return _Entrada; }
            set { _Entrada = value; }
        }

        [Property]
        public int? ImpDto
        {
            get { return _ImpDto; }
            set { _ImpDto = value; }
        }

        [Property]
        public int? idSesionReal
        {
            get { return _idSesionReal; }
            set { _idSesionReal = value; }
        }

        [Property]
        public String idFechaReal
        {
            get { return _idFechaReal; }
            set { _idFechaReal = value; }
        }

        [Property]
        public int? idSubSesionReal
        {
            get { return _idSubSesionReal; }
            set { _idSubSesionReal = value; }
        }

        /// <summary>
        /// DesBloquearTicket treats 0 as unlocked and writes 0 when it clears the lock, not null.
        /// </summary>
        [Property]
        public int? idCamareroBloq
        {
            get { return _idCamareroBloq; }
            set { _idCamareroBloq = value; }
        }

        [Property]
        public String DescTicket
        {
            get { return _DescTicket; }
            set { _DescTicket = value; }
        }

        [Property]
        public int? Anulado
        {
            get { return _Anulado; }
            set { _Anulado = value; }
        }


        /// <summary>
        /// idTicketElim and idTPVElim are two separate nullable columns. They are not part of the
        /// composite key.
        /// </summary>
        [Property]
        public int? idTicketElim
        {
            get { return _idTicketElim; }
            set { _idTicketElim = value; }
        }


        [Property]
        public int? idTPVElim
        {
            get { return _idTPVElim; }
            set { _idTPVElim = value; }
        }

        [Property]
        public int? idTPVCobro
        {
            get { return _idTPVCobro; }
            set { _idTPVCobro = value; }
        }

        [Property]
        public int? idCajon
        {
            get { return _idCajon; }
            set { _idCajon = value; }
        }

        [Property]
        public int? oficina
        {
            get { return _oficina; }
            set { _oficina = value; }
        }

        [Property]
        public int? ImpresoCierre
        {
            get { return _ImpresoCierre; }
            set { _ImpresoCierre = value; }
        }

        [Property]
        public int? ImpresoTotal
        {
            get { return _ImpresoTotal; }
            set { _ImpresoTotal = value; }
        }

        [Property]
        public int? idioma
        {
            get { return _idioma; }
            set { _idioma = value; }
        }

        [Property]
        public int? idMesaOriginal
        {
            get { return _idMesaOriginal; }
            set { _idMesaOriginal = value; }
        }

        [Property]
        public String HoraSeleccion
        {
            get { return _HoraSeleccion; }
            set { _HoraSeleccion = value; }
        }

        [Property]
        public int? NumFactura
        {
            get { return _NumFactura; }
            set { _NumFactura = value; }
        }

        [Property]
        public decimal? PromTarjChip
        {
            get { return _PromTarjChip; }
            set { _PromTarjChip = value; }
        }

        [Property]
        public int? idVendedor
        {
            get { return _idVendedor; }
            set { _idVendedor = value; }
        }

        [Property]
        public int? dtoPersonal
        {
            get { return _dtoPersonal; }
            set { _dtoPersonal = value; }
        }

        [Property]
        public int? idCamareroAnul
        {
            get { return _idCamareroAnul; }
            set { _idCamareroAnul = value; }
        }

        [Property]
        public int? GtoPersonal
        {
            get { return _GtoPersonal; }
            set { _GtoPersonal = value; }
        }

        [Property]
        public int? idTipoVIP
        {
            get { return _idTipoVIP; }
            set { _idTipoVIP = value; }
        }

        [Property]
        public int? idFactResumen
        {
            get { return _idFactResumen; }
            set { _idFactResumen = value; }
        }

        [Property]
        public int? TieneEntregas
        {
            get { return _TieneEntregas; }
            set { _TieneEntregas = value; }
        }

        [Property]
        public int? idCamareroImprimir
        {
            get { return _idCamareroImprimir; }
            set { _idCamareroImprimir = value; }
        }

        [Property]
        public int? idPresupuesto
        {
            get { return _idPresupuesto; }
            set { _idPresupuesto = value; }
        }

        [Property]
        public int? idPersonal
        {
            get { return _idPersonal; }
            set { _idPersonal = value; }
        }

        [Property]
        public int? NoCobrarIva
        {
            get { return _NoCobrarIva; }
            set { _NoCobrarIva = value; }
        }

        [Property]
        public String TextoTicket
        {
            get { return _TextoTicket; }
            set { _TextoTicket = value; }
        }

        [Property]
        public String TipoDocumento
        {
            get { return _TipoDocumento; }
            set { _TipoDocumento = value; }
        }

        /// <summary>
        /// ExportadoAENA is stored as a string column.
        /// </summary>
        [Property]
        public string ExportadoAENA
        {
            get { return _ExportadoAENA; }
            set { _ExportadoAENA = value; }
        }

        [Property]
        public DateTime? fecha_reserva
        {
            get { return _fecha_reserva; }
            set { _fecha_reserva = value; }
        }

        /// <summary>
        /// Private, so these names can be used only inside cabticket. Each value is identical to
        /// its field name.
        /// </summary>
        private static class tipos_movimientos_ticket
        {
            public static string mesa_abierta = "mesa_abierta";
            public static string mesa_cambiada = "mesa_cambiada";
            public static string mesa_cerrada = "mesa_cerrada";
        }

        /// <summary>
        /// Hash and VersionFirma are mapped like the other columns. Nothing in this class computes
        /// or checks them.
        /// </summary>
        [Property]
        public String Hash
        {
            get { return _Hash; }
            set { _Hash = value; }
        }

        [Property]
        public int? VersionFirma
        {
            get { return _VersionFirma; }
            set { _VersionFirma = value; }
        }

        [Property]
        public decimal? dto_general_linea_sin_oferta
        {
            get { return _dto_general_linea_sin_oferta; }
            set { _dto_general_linea_sin_oferta = value; }
        }

        /// <summary>
        /// numTicketFiscal is independent of idTicket in the composite key. This class never sets
        /// or compares one from the other.
        /// </summary>
        [Property]
        public int? numTicketFiscal
        {
            get { return _numTicketFiscal; }
            set { _numTicketFiscal = value; }
        }

        /// <summary>
        /// exportarAlGrabar and liberarMesaAlExportar are plain public fields with no [Property],
        /// so they are not persisted and start as true on every instance.
        /// </summary>
        public bool exportarAlGrabar = true;
        public bool liberarMesaAlExportar = true;

        /// <summary>
        /// SerieFactura is a nullable int column. NumFactura above is a separate nullable column.
        /// </summary>
        [Property]
        public int? SerieFactura
        {
            get { return _SerieFactura; }
            set { _SerieFactura = value; }
        }
    }
}
