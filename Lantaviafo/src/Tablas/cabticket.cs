/*
 * Maps the cabticket table, which holds a ticket header keyed by idTicket and idTPV. It also runs
 * the charge workflow. Cobrar writes payment rows and marks lines as paid. When no unpaid lines
 * remain, it closes the ticket. It then renumbers the fiscal number, queues the ticket for
 * sending, exports it and may print it. Most steps after the charge pack their parameters into a
 * dictionary and hand it to LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6. Some of those
 * calls also pass the caller's own method name, read from a stack trace. CambiarMesa moves the
 * ticket to another table: it updates the maemes table, saves the new sala and mesa and records
 * the move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Castle.ActiveRecord; 
using Microsoft.CSharp.RuntimeBinder;

namespace Lantavia.fo.Tablas
{
	/// <summary>
	/// Table Mapping for cabticket.
	/// </summary>
	[ActiveRecord("cabticket")]
	public partial class cabticket : ActiveRecordBase<cabticket>   
	{
		/// <summary>
		/// Cached ticket lines. Cobrar sets this to null at its end, because by then it has changed
		/// the lines' pagado values in the database.
		/// </summary>
		private System.Collections.Generic.IList<linticket> _lineasTicket;
//Declaracion de los miembros

cabticketPk _ID;
/// <summary>
/// Backing fields for the mapped columns. Most are nullable, so readers use GetValueOrDefault,
/// which turns a null into 0.
/// </summary>
System.Nullable<System.Int32> _intTipoTicket;
System.Nullable<System.Int32> _idCliente;
System.Nullable<System.DateTime> _Fecha;
/// <summary>
/// _idMesa and _idSala are not nullable. CambiarMesa overwrites both and then saves.
/// </summary>
System.Int32 _idMesa;
System.Nullable<System.Int32> _Estado;
System.Nullable<System.Int32> _idEmpresa;
System.Nullable<System.Int32> _idRestaurante;
System.Int32 _idSala;
System.Nullable<System.Int32> _idPV;
System.Nullable<System.Int32> _idDivisa;
/// <summary>
/// Cobrar stores 1 in this column when it closes the ticket. CambiarMesa treats tickets with
/// cerrado 0 or 2 as occupying a table.
/// </summary>
System.Nullable<System.Int32> _Cerrado;
System.Nullable<System.Int32> _idFormaPago;
System.Nullable<System.Int32> _idTipoPago;
System.Nullable<System.Int32> _idCamarero;
System.Nullable<System.Int32> _Sesion;
System.Nullable<System.Int32> _IVA;
System.Nullable<System.Int32> _Tarifa;
System.Nullable<System.DateTime> _Hora;
System.Nullable<System.Int32> _idCamareroCobro;
System.Nullable<System.Decimal> _BasIva1;
System.Nullable<System.Decimal> _BasIva2;
System.Nullable<System.Decimal> _BasIva3;
System.Nullable<System.Int32> _Paxs;
System.Nullable<System.Decimal> _Dto;
System.Nullable<System.Int32> _Prueba;
System.Nullable<System.Int32> _idHabitacion;
/// <summary>
/// Cobrar reads this when the point of sale's ImprimirTicket setting is "A". It prints only while
/// this is null or 0.
/// </summary>
System.Nullable<System.Int32> _TickImpreso;
System.Nullable<System.Int32> _idUnTicket;
System.Nullable<System.Int32> _idUnTPV;
System.Nullable<System.Int32> _idUnCerrado;
System.Nullable<System.Int32> _StockRestado;
System.Nullable<System.Int32> _NumIVA;
System.Nullable<System.Int32> _RepIVA;
System.Nullable<System.Int32> _Repet;
System.String _tarjeta;
System.Nullable<System.Int32> _actPuntos;
System.Nullable<System.Int32> _Entrada;
System.Nullable<System.Int32> _ImpDto;
System.Nullable<System.Int32> _idSesionReal;
System.String _idFechaReal;
System.Nullable<System.Int32> _idSubSesionReal;
System.Nullable<System.Int32> _idCamareroBloq;
System.String _DescTicket;
System.Nullable<System.Int32> _Anulado;
System.Nullable<System.Int32> _idTicketElim;
System.Nullable<System.Int32> _idTPVElim;
System.Nullable<System.Int32> _idTPVCobro;
System.Nullable<System.Int32> _idCajon;
System.Nullable<System.Int32> _oficina;
System.Nullable<System.Int32> _ImpresoCierre;
System.Nullable<System.Int32> _ImpresoTotal;
System.Nullable<System.Int32> _idioma;
System.Nullable<System.Int32> _idMesaOriginal;
System.String _HoraSeleccion;
System.Nullable<System.Int32> _NumFactura;
System.Nullable<System.Decimal> _PromTarjChip;
System.Nullable<System.Int32> _idVendedor;
System.Nullable<System.Int32> _dtoPersonal;
System.Nullable<System.Int32> _idCamareroAnul;
System.Nullable<System.Int32> _GtoPersonal;
System.Nullable<System.Int32> _idTipoVIP;
System.Nullable<System.Int32> _idFactResumen;
System.Nullable<System.Int32> _TieneEntregas;
System.Nullable<System.Int32> _idCamareroImprimir;
System.Nullable<System.Int32> _idPresupuesto;
System.Nullable<System.Int32> _idPersonal;
System.Nullable<System.Int32> _NoCobrarIva;
System.String _TextoTicket;
System.String _TipoDocumento;
System.String _ExportadoAENA;
System.Nullable<System.DateTime> _fecha_reserva;
System.String _Hash;
System.Nullable<System.Int32> _VersionFirma;
System.Nullable<System.Decimal> _dto_general_linea_sin_oferta;
/// <summary>
/// Cobrar fills this with the number that RenumeraTicketFiscal returns.
/// </summary>
System.Nullable<System.Int32> _numTicketFiscal;
 System.Nullable<System.Int32> _SerieFactura;

//Metodos

public int GrupoTarifas { get { return Tarifa.GetValueOrDefault(); } set{Tarifa = value;} }
/// <summary>
/// Reads true only when IVA is exactly 1, so null or any other value reads false. Setting it writes
/// 1 or 0, which means a null IVA becomes 0 after any assignment.
/// </summary>
public bool IVAIncluido { get { return (IVA.GetValueOrDefault() == 1); } set { IVA = (value ? (int?)1 : (int?)0); } } 
/// <summary>
/// A null idPV reads as 0.
/// </summary>
public int PuntoVenta { get { return idPV.GetValueOrDefault(); } set { idPV = value; } }

        /// <summary>
        /// Takes a payment for the ticket and returns a fresh copy loaded from the database. The
        /// caller should use that copy, because this instance does not pick up the closing fields
        /// written by SQL. The dictionary maps each line to the quantity charged now. When it is
        /// null, the whole outstanding amount is charged.
        /// </summary>
        public cabticket Cobrar(camareros camarero, List<formaspago> formas_pago, int ordermanSnr, Dictionary<linticket, decimal> lineasCobrarAgrupadasCantidad = null, decimal cambio = 0.0M, decimal entrega = 0.0M, enumMetodosPago metodoPago = enumMetodosPago.Junto, int idTransaccion = 0, bool blnForzarImpresionTicketCliente = false, Func<bool> getImprimirPorBluetoothFunc = null, Func<string,bool> imprimeTicketPorBluetoothFunc = null)
        {
            // Throws before any database write, because the waiter id is used in every step that
            // follows.
            if (camarero == null)
            {
                throw new ArgumentNullException("camarero");
            }
            IList<linticket> lineasTicket;
            // Builds the default charge: outstanding quantity = Cantidad minus pagado. For
            // example, Cantidad 3 and pagado 1 give 2. A fully paid line still gets an entry of 0.
            // The LinCobros insert then skips it, and its update adds 0.
            if (lineasCobrarAgrupadasCantidad == null)
            { 
                lineasTicket = GetLineasTicket(true);
                lineasCobrarAgrupadasCantidad = new Dictionary<linticket, decimal>();
                foreach (linticket linea_ticket in lineasTicket) { lineasCobrarAgrupadasCantidad.Add(linea_ticket, linea_ticket.Cantidad.GetValueOrDefault() - linea_ticket.pagado.GetValueOrDefault()); }
            }

	        bool ticketCerrado = false;

	        string sql = "";
    	
	        // Numbers the payment rows 1, 2, 3 and so on, one per payment form within this
	        // sub-ticket.
	        int idSubCobro = 0;
	        // Stays 0 if formas_pago is empty. It is passed to ImprimirTicketCobro.
	        int idFormaPagoCobrada = 0;

            //alamacenamos el valor de subtail ticket, se puede dar el caso de cobrar en dos dispositivos a la vez y que tenga el mismo id de subticket.
            int idSubTicket = AccesoDatos.QueryScalar<int>("select max(idSubTicket) as SubTicket from cabCobros where idTicket=" + ID.idTicket + "and idTPV=" + ID.idTPV,0) + 1;

            //Agregamos la cabecera de cobros para el TPV de cobro indicado
            StoredProcedures.sp_addCabCobros(ID.idTicket, ID.idTPV, idSubTicket, cambio, entrega, (int)metodoPago);

            //Agregamos las líneas de cobros, una por forma de pago
            foreach (formaspago forma_pago in formas_pago)
            {
                idSubCobro = idSubCobro + 1;
                // Each payment form becomes one Cobros row. That row gets the currency, the
                // collecting TPV and the sub-session from the global parameters, plus the waiter
                // and transaction id.
                StoredProcedures.sp_addCobros(ID.idTicket, ID.idTPV, idSubTicket,idSubCobro, forma_pago.idFormaPago, forma_pago.importe, LANTAVIASingleton.Instance.Parametros.Divisa, AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.TPVCobro), LANTAVIASingleton.Instance.Parametros.SubSesion, 0, camarero.idCamarero, idTransaccion);
                // Only the first payment form's id is kept for printing.
                if (idFormaPagoCobrada == 0)
	            {
                    idFormaPagoCobrada = forma_pago.idFormaPago;
	            }
            }

            //Actualiza los subtickets de las líneas
            lineasCobrarAgrupadasCantidad.ToList().ForEach(x =>
            {
                // The key is the line; the value is the quantity charged in this payment.
                linticket linea_ticket = x.Key;
                decimal cantidadCobrada = x.Value;
                
                // Inserts a LinCobros row only if the line exists, is not deleted and still has an
                // unpaid quantity. This insert must run before the pagado update below. If the
                // order were reversed, a line settled by this charge would already have Cantidad
                // equal to Pagado, and no LinCobros row would be written.
                sql = string.Format(@"insert into LinCobros ( idLinea, idTicket, idTPV, idSubTicket, Cantidad ) 
					select idLinea, idTicket, idTPV, {0}, {4}
					from linticket 
					where not isnull(Cantidad,0)=isnull(Pagado,0) 
					and idTicket={1} and idTPV={2} and idLinea={3}
					and linticket.borrado=0", idSubTicket, ID.idTicket, ID.idTPV, linea_ticket.ID.idLinea, cantidadCobrada.GetSqlValorFormateado());

                // Runs once per line, on the caller's connection handling. No transaction is
                // opened here.
                AccesoDatos.ExecuteNonQuery(sql);

                //Marcamos las lineas del ticket como pagadas
                sql = string.Format(@"update linticket set pagado=isnull(pagado,0)+{3}
					where idTicket={0}  and idTPV={1}  and idLinea={2} ", ID.idTicket, ID.idTPV, linea_ticket.ID.idLinea, cantidadCobrada.GetSqlValorFormateado());
                // Adds the charged quantity to pagado without a borrado filter or a cap. For
                // example, pagado 1 plus a charge of 2 gives 3.
                AccesoDatos.ExecuteNonQuery(sql);
            });


            //Comprobamos si todas las líneas del ticket han sido pagadas
            string tipoDocumento = EstablecerTipoDocumento(ordermanSnr);
            // Counts non-deleted lines whose quantity still differs from what has been paid. Zero
            // means the ticket is fully paid. tipoDocumento is fetched just before this count and
            // is used whether or not the ticket closes.
            int num_lineas_sin_cobrar = AccesoDatos.QueryScalar<int>(string.Format(@"select count(*) as n from linticket
					 where  idTicket={0} 
					 and idTPV={1}
					 and linticket.borrado=0  
					 and isnull(linticket.cantidad,0)<>isnull(linticket.pagado,0) ", ID.idTicket, ID.idTPV),0,"");

		//Si todas las líneas del ticket esán pagadas, actualizamos el estado del ticket
		if (num_lineas_sin_cobrar == 0)
		{
	            // Closes the ticket in the database. It stamps the current session, the session
	            // date and the waiter who charged it. The in-memory fields stay unchanged until
	            // the Find at the end.
	            AccesoDatos.ExecuteNonQuery(string.Format(@"update cabticket 
						set cerrado=1,
						Sesion={0},
						fecha={1},
						idCamareroCobro={2} 
						where idTPV={3} 
						and idTicket={4}", LANTAVIASingleton.Instance.SesionActual,AccesoDatos.ToStringDateSQLFormat(LANTAVIASingleton.Instance.FechaSesionActual),camarero.idCamarero,ID.idTPV,ID.idTicket));
	        // Later gates ActualizarFacturacionPorTiempo, so time-based billing runs only for
	        // closed tickets.
	        ticketCerrado = true;
	        // Logs a mesa_cerrada movement for the ticket's table. After this, the remote table
	        // update runs only when idMesa is below 9996, and sales commissions are generated.
	        InsertaMovimientoTicket(ordermanSnr, cabticket.tipos_movimientos_ticket.mesa_cerrada, ID.idTPV, ID.idTicket, idMesa,0, camarero.idCamarero);


            //Si es una mesa virtual actualizamos el estado de la misma en la tablet
            if (this.idMesa < 9996) ActualizaMesaRemoto(0, 0, idSala, idMesa, ordermanSnr, camarero);

            //Generar comisiones de cobro
            GeneraCobroComisiones(ID.idTPV, ID.idTicket, idCajon.GetValueOrDefault(), camarero.idCamarero);

            // An invoice is created only when the ticket has closed and the document type is "F".
            if (tipoDocumento == "F")
		    {
			    CrearFactura(ID.idTPV, ID.idTicket);
	        }
		}

            //Re/numeramos el número del ticket fiscal
            string strNumTicketFiscal = "";
            // Renumbering runs on every charge, partial charges included. The number returned is
            // copied onto this instance.
            int numTicketFiscal2 = 0;
		    RenumeraTicketFiscal(ID.idTPV, ID.idTicket, ref numTicketFiscal2, ref strNumTicketFiscal, tipoDocumento, true, ordermanSnr);
            this.numTicketFiscal = numTicketFiscal2;

            //Se añade el ticket indicado como pendiente de enviar
            TicketPteEnviar(ID.idTicket, ID.idTPV);

            //reasignar numeracion de ticket
            ReasignaNumeracion(ID.idTicket, ID.idTPV, ordermanSnr);

            //se actualiza el tema de la facturación de la hora.
            if (ticketCerrado) ActualizarFacturacionPorTiempo(ID.idTicket, ID.idTPV, ordermanSnr);

            //Exportar el ticket
            ExportarTicket(ID.idTPV, ID.idTicket, ordermanSnr, false,true, true, true);

            //Imprimir ticket de cobro
            bool imprimir_bluetooth = false;

            // Stays null when nothing is printed, which also skips the Bluetooth callback below.
            Hashtable tablaImpresionBluetooth = null;

            // When this callback is given and returns true, the print calls return text instead of
            // printing.
            if (getImprimirPorBluetoothFunc != null)
            {
                imprimir_bluetooth = getImprimirPorBluetoothFunc();
            }

            // A forced print skips the point-of-sale setting.
            if (blnForzarImpresionTicketCliente)
            {
                tablaImpresionBluetooth = (Hashtable)ImprimirTicketCobro(ordermanSnr, idFormaPagoCobrada, idSubTicket, false, imprimir_bluetooth);
            }
            else
            {
                bool blnImprimir = false;
                // Reads ImprimirTicket for this point of sale; a null idPV queries idPV=0. "S" or
                // "P" always print. "A" prints only if the ticket has not been printed yet. Any
                // other value, or null, prints nothing.
                string imprimir_ticket_pv = AccesoDatos.QueryScalar<string>("select ImprimirTicket from tb_pv where idPV=" + this._idPV.GetValueOrDefault());
                if (imprimir_ticket_pv == "S" || imprimir_ticket_pv == "P" )
                {
                    blnImprimir = true;
                }
                else if (imprimir_ticket_pv == "A" && (this.TickImpreso == null || this.TickImpreso == 0))
                {
                    blnImprimir = true;
                }

                if (blnImprimir)
                {
                    tablaImpresionBluetooth = (Hashtable)ImprimirTicketCobro(ordermanSnr, idFormaPagoCobrada, idSubTicket, false, imprimir_bluetooth);
                }
            }

            // Needs all three: Bluetooth chosen, a sender callback, and a print result. The
            // result's "Texto" entry is what gets sent.
            if (imprimir_bluetooth && imprimeTicketPorBluetoothFunc != null && tablaImpresionBluetooth != null)
            {
                string textoImpresion = (string)tablaImpresionBluetooth["Texto"];
                imprimeTicketPorBluetoothFunc(textoImpresion);   
            }

            // Drops the cached lines so that later reads reflect the new pagado values.
            _lineasTicket = null;


            // Reloads by (idTPV, idTicket) to return the state written by the SQL above.
            return cabticket.Find(ID.idTPV, ID.idTicket);
        }

        #region "Entorno VB6"
        /// <summary>
        /// Sends a kitchen message with the ticket key, the point of sale and the device number.
        /// idPV goes in as nullable.
        /// </summary>
        public void ImprimirMensajeACocina(int idMensaje, string mensaje, int camarero, int ordermanSnr)
        {
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idMensaje"] = idMensaje;
            tabla["Mensaje"] = mensaje;
            tabla["idTicket"] = ID.idTicket;
            tabla["idTPV"] = ID.idTPV;
            tabla["idPV"] = idPV;
            tabla["idCamarero"] = camarero;
            tabla["OrdermanSnr"] = ordermanSnr;
    	
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6<Dictionary<string,object>>(tabla);
        }

        /// <summary>
        /// Para la impresión del ticket
        /// </summary>
        /// <param name="ordermanSnr"></param>
        /// <param name="imprimir_bluetooth"></param>
        /// <param name="idCamarero"></param>
        public IDictionary ImprimirTicketTotal(int ordermanSnr, bool imprimir_bluetooth, int idCamarero)
        {
            // When PermitirTicketsA0 is 0, a ticket with no non-deleted lines is refused with an
            // exception. Any other value allows printing it.
            if (LANTAVIASingleton.Instance.Parametros.getValorInt("PermitirTicketsA0", "SOFTWARE\\LANTAVIA\\FrontOffice") == 0)
            {
                string sql = "select count(*) as num_lineas from linticket where idTPV=" + this.ID.idTPV.ToString() + " and idTicket=" + this.ID.idTicket.ToString() + " and borrado=0";
                int num_lineas_ticket = AccesoDatos.QueryScalar<int>(sql);
                if (num_lineas_ticket == 0)
                {
                    throw new Exception("Este ticket no tiene líneas, no puedes imprimirlo.");
                }
            }
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = ID.idTPV;
            tabla["idTicket"] = ID.idTicket;
            tabla["idCamarero"] = idCamarero;
            tabla["OrdermanSnr"] = ordermanSnr;
            // The flag is added only when true, so it is absent otherwise rather than false.
            if (imprimir_bluetooth) tabla["DevolverTextoEnLugarImprimir"] = true;
            return LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6<Dictionary<string, object>>(tabla);
        }
        /// <summary>
        /// Prints the receipt for one sub-ticket. A null idCliente is sent as 0. Cobrar relies on
        /// the returned dictionary holding "Texto" when Bluetooth is chosen.
        /// </summary>
        public IDictionary ImprimirTicketCobro(int ordermanSnr, int idFormaPago, int idSubTicket=1, bool blnImprimirSiempre = false, bool imprimir_bluetooth = false)
        {            
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = ID.idTPV;
            tabla["idTicket"] = ID.idTicket;
            tabla["OrdermanSnr"] = ordermanSnr;
            tabla["idCliente"] = this.idCliente.GetValueOrDefault();
            tabla["idFormaPago"] = idFormaPago;
            tabla["idSubTicket"] = idSubTicket;
            tabla["imprimirSiempre"] = blnImprimirSiempre;

            if (imprimir_bluetooth) tabla["DevolverTextoEnLugarImprimir"] = true;

            return LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6<Dictionary<string, object>>(tabla);
        }
        #endregion

        #region "Post-Cobro"

        /// <summary>
        /// Actualiza en cabecera el importe de horas
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="tpv"></param>
        /// <param name="deviceSerialNumber"></param>
        private void ActualizarFacturacionPorTiempo(int ticket, int tpv, int deviceSerialNumber)
        {
            // The parameters come in ticket-then-tpv order. Cobrar passes (idTicket, idTPV) to
            // match, which differs from CrearFactura's (tpv, ticket).
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = tpv;
            tabla["idTicket"] = ticket;
            tabla["OrdermanSnr"] = deviceSerialNumber;

            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6<Dictionary<string, object>>(tabla);
        }
        /// <summary>
        /// Uses the same ticket-then-tpv parameter order as ActualizarFacturacionPorTiempo.
        /// </summary>
        public void ReasignaNumeracion(int ticket, int tpv, int deviceSerialNumber)
        {
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = tpv;
            tabla["idTicket"] = ticket;
            tabla["OrdermanSnr"] = deviceSerialNumber;
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6<Dictionary<string, object>>(tabla);
        }
        public void TicketPteEnviar(int ticket, int tpv)
        {
            // Checks for an existing PteEnviar row first, so repeated charges on one ticket queue
            // it only once.
            int num_pte_enviar = AccesoDatos.QueryScalar<int>(string.Format(@"select count(*) as n from PteEnviar where idTicket={0} and idTPV={1}",ticket,tpv));
            if (num_pte_enviar == 0)
            {
                AccesoDatos.ExecuteNonQuery(string.Format("INSERT INTO PteEnviar (idTicket, idTPV) values ({0}, {1})", ticket, tpv));
            }
        }

        /// <summary>
        /// Renumera el ticket fiscal
        /// </summary>
        /// <param name="tpv"></param>
        /// <param name="ticket"></param>
        /// <param name="numTicketFiscal"></param>
        /// <param name="strNumTicketFiscal"></param>
        /// <param name="tipoDocumento"></param>
        /// <param name="ticketNoExportadoAun"></param>
        /// <param name="deviceSerialNumber"></param>
        public bool RenumeraTicketFiscal(int tpv, int ticket, ref int numTicketFiscal, ref string strNumTicketFiscal, string tipoDocumento = "", bool ticketNoExportadoAun = false, int deviceSerialNumber = 0)
        {
            // Sends the current number and text in. Each ref value is replaced only if the
            // response contains its key; otherwise the caller's value is left as it was. The
            // return value is the response's "ok" entry.
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = tpv;
            tabla["idTicket"] = ticket;
            tabla["tipoDocumento"] = tipoDocumento;
            tabla["numTicketFiscal"] = numTicketFiscal;
            tabla["strNumTicketFiscal"] = strNumTicketFiscal;
            tabla["ticketNoExportadoAun"] = ticketNoExportadoAun;
            tabla["OrdermanSnr"] = deviceSerialNumber;
            IDictionary respuesta = LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6<Dictionary<string, object>>(tabla);
            if (respuesta.Contains("numTicketFiscal")) numTicketFiscal = AccesoDatos.ToInt(respuesta["numTicketFiscal"]);
            if (respuesta.Contains("strNumTicketFiscal")) strNumTicketFiscal = respuesta["strNumTicketFiscal"].ToString();
            return AccesoDatos.ToBoolean(respuesta["ok"]);
        }
        
        public void CrearFactura(int tpv, int ticket, bool anulacion = false)
        {

            // Obtención del nombre del método actual
            string nombreMetodoActual = new StackTrace().GetFrame(0).GetMethod().Name;
            // Passes its own name, taken from stack frame 0, with the parameters. anulacion is
            // sent as the text "True" or "False".
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = tpv;
            tabla["idTicket"] = ticket;
            tabla["anulacion"] = anulacion.ToString();
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(nombreMetodoActual,tabla);
	    }

        private void GeneraCobroComisiones(int tpv, int ticket, int cajon, int camarero)
	    {
            // Obtención del nombre del método actual
            string nombreMetodoActual = new StackTrace().GetFrame(0).GetMethod().Name;
            // Same pattern as CrearFactura. Cobrar supplies idCajon, with a null cajón sent as 0.
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = tpv;
            tabla["idTicket"] = ticket;
            tabla["idCajon"] = cajon;
            tabla["idCamarero"] = camarero;
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(nombreMetodoActual, tabla);
    	}

        /// <summary>
        /// Actualiza el estado de la mesa relacionada.
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="tpv"></param>
        /// <param name="sala"></param>
        /// <param name="mesa"></param>
        /// <param name="deviceSerialNumber"></param>
        /// <param name="camarero"></param>
        private void ActualizaMesaRemoto(int ticket, int tpv, int sala, int mesa, int deviceSerialNumber, camareros camarero)
        {
           // Obtención del nombre del método actual
            string nombreMetodoActual = new StackTrace().GetFrame(0).GetMethod().Name;
            // Cobrar calls this with ticket and tpv both 0 and only sala and mesa set. camarero
            // must not be null, and Cobrar has already checked that.
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = tpv;
            tabla["idTicket"] = ticket;
            tabla["idSala"] = sala;
            tabla["idMesa"] = mesa;
            tabla["OrdermanSnr"] = deviceSerialNumber;
            tabla["idCamarero"] = camarero.idCamarero;
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(nombreMetodoActual, tabla);
        }

        public string EstablecerTipoDocumento(int deviceSerialNumber)
        {
            // Obtención del nombre del método actual
            string nombreMetodoActual = new StackTrace().GetFrame(0).GetMethod().Name;
            Dictionary<string, object> tabla = new Dictionary<string, object>();
            tabla["idTPV"] = ID.idTPV;
            tabla["idTicket"] = ID.idTicket;
            tabla["OrdermanSnr"] = deviceSerialNumber;
            // Returns the TipoDocumento entry as text, or "" when the response has none. Cobrar
            // compares this result with "F".
            IDictionary respuesta = LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(nombreMetodoActual, tabla);
            if (respuesta.Contains("TipoDocumento")) return respuesta["TipoDocumento"].ToString();
            return "";
        }

        #endregion


        #region "Otros VB6"
        /// <summary>
        /// Moves the ticket to another table. It returns false with a message when the target table
        /// is occupied, and true otherwise.
        /// </summary>
        public bool CambiarMesa(int idMesaNueva, out string mensaje, int deviceSerialNumber = 0 )
        {
            mensaje = "";
            // Moving to the current table does nothing and counts as success.
            if (idMesaNueva == this.idMesa) return true; 

            // Counts open tickets (cerrado 0 or 2) on the target table. The move is blocked only
            // when the query reports ok and that count is above 0.
            dynamic dr_mesa_ocupada = AccesoDatos.QueryDynamic(@"select count(*) as n From cabticket Where idMesa = " + idMesaNueva.ToString() + @" and       (cerrado = 0 or cerrado=2) ");
            if (dr_mesa_ocupada.ok && dr_mesa_ocupada.n > 0)
            {
                mensaje = "La mesa " + idMesaNueva.ToString() + " está ocupada";
                return false;
            }

            //Buscamos la sala a la que pertenece la mesa nueva
            int idSalaMesaNueva = AccesoDatos.QueryScalar<int>("select idSala from mesas where idMesa=" + idMesaNueva.ToString());

            //Eliminamos la marca de ticket e idTPV de la mesa anterior
	        if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber))
            {
                // Runs only when ComCentral is true for the device. It first clears the old
                // table's ticket mark in the back-office database, then marks the new table. It
                // must use _idSala and _idMesa before they are overwritten below.
                string sqlMaemes = @" update maemes set idTPV={0}, idTicket={1} 
			WHERE empresa={2} AND restaurante={3} AND sala={4} AND mesa={5}";
	            // The first pass writes 0 and 0 into the old table's idTPV and idTicket.
	            AccesoDatos.ExecuteNonQuery(string.Format(sqlMaemes,0,0,LANTAVIASingleton.Instance.Empresa,LANTAVIASingleton.Instance.Restaurante,this._idSala,this._idMesa),AccesoDatos.ConnectionStringBackOffice);

	            //asignamos la marca del ticket e idTPV a la mesa nueva
	            AccesoDatos.ExecuteNonQuery(string.Format(sqlMaemes, this.ID.idTPV, ID.idTicket, LANTAVIASingleton.Instance.Empresa, LANTAVIASingleton.Instance.Restaurante, idSalaMesaNueva, idMesaNueva), AccesoDatos.ConnectionStringBackOffice);
	        }
        	

	        //Guardamos el número de la mesa anterior
            int idMesaAnterior = idMesa;
    	
	        //Seteamos el número de la mesa nueva al ticket, modificamos también la sala a la que pertenece la mesa
            this.idSala = idSalaMesaNueva;
            this.idMesa = idMesaNueva;
            // Persists the new sala and mesa. After that, a mesa_cambiada movement is logged with
            // the old and new tables, and the ticket is exported.
            Save();
            
            //insertamos el movimiento del ticket
            InsertaMovimientoTicket(99999, cabticket.tipos_movimientos_ticket.mesa_cambiada, ID.idTPV, ID.idTicket, idMesaAnterior, idMesaNueva, 0);

            //Lo exportamos
            ExportarTicket(ID.idTPV, ID.idTicket, deviceSerialNumber,true);

            return true;
        }
        #endregion
    }
}
