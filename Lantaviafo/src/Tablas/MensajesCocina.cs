/*
 * Maps the MensajesCocina table through Castle ActiveRecord and builds the list of kitchen
 * messages to offer for a ticket. Without a ticket it returns every row sorted by text. With a
 * ticket it runs a grouped query that drops messages tied to a dish type with no quantity on that
 * ticket and prefixes a print or wait marker. Either way a message with id 0 and the translated
 * text "Mensaje manual" is appended last.
 */
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas{
    [ActiveRecord("MensajesCocina")]
    public class MensajesCocina : ActiveRecordBase<MensajesCocina>
    {
		#region Métodos estáticos
		/// <summary>
		/// A message counts as marked when idTipoPlatoMarcar and that dish type's GrupoCocina are
		/// both nonzero. If idTipoPlatoMarcar is NULL, the comparison with 0 is unknown, so the row
		/// takes the else branch and keeps its plain text.
		/// </summary>
		public static IList<MensajesCocina> GetMensajesCocina(cabticket ticket = null)
		{
            var returnList = new List<MensajesCocina>();
            string _sql = "";
            if (ticket == null)
            {
                _sql = "select * from MensajesCocina order by Texto";
            }
            else
            {
                _sql = "select m.idMensaje, m.idTipoPlatoMarcar, ";
                _sql += "case when m.idTipoPlatoMarcar != 0 and tp.GrupoCocina != 0 then ";
                // A prefix is added only when some line of the group has ImpresoCocina set. With
                // no print time it is "(*) ". Otherwise it shows the minutes since the earliest
                // print. Example: earliest print 12:00 and now 12:25 gives style 108 "00:25:00",
                // so 0*60+25 = 25 and the prefix is "(-25m) ".
                _sql+= "	case when sum(isnull(linticket.ImpresoCocina, 0)) != 0 or sum(isnull(linsubticket_desglose.ImpresoCocina, 0)) != 0 then ";
                _sql += "			case when convert(varchar(10), isnull(min(linticket.HoraImpresionCocina), '00:00:00'), 108) = '00:00:00' then '(*) ' ";
                _sql += "				else '(-' + ";
                _sql += "					convert(varchar(5),";
                _sql +=  "						convert(int, left(convert(varchar(10), getdate() - isnull(min(linticket.HoraImpresionCocina), getdate()), 108), 2) * 60) + ";
                _sql += "						convert(int, substring(convert(varchar(10), getdate() - isnull(min(linticket.HoraImpresionCocina), getdate()), 108), 4, 2)) ";
                _sql += "					) + 'm) ' end ";
                _sql +=  "	else ''  ";
                _sql += "	end + m.texto ";
                _sql +=  "else m.texto ";
                _sql +=  "end as Texto ";
                _sql += "from MensajesCocina m ";
                _sql +=  "left join TipoPlatos tp on tp.idTipoPlato=m.idTipoPlatoMarcar ";
                // Joining through tp_grupo brings in every dish type that shares the marked type's
                // kitchen group. Lines of any of those types count toward the prefix and the
                // HAVING filter.
                _sql +=  "left join TipoPlatos tp_grupo on tp.GrupoCocina=tp_grupo.GrupoCocina ";
                // The ticket's idTPV and idTicket go into the join conditions, so only that
                // ticket's lines are counted. ticket.ID must be set.
                _sql+= "left join linticket on linticket.idTPV=" + ticket.ID.idTPV.ToString() + " and linticket.idTicket=" + ticket.ID.idTicket.ToString() + " and ";
                _sql+= "						linticket.Tipo_Plato=tp_grupo.idTipoPlato and ";
                _sql += "						linticket.borrado=0 ";
                _sql +=  "left join linsubticket_desglose on linsubticket_desglose.idTPV=" + ticket.ID.idTPV.ToString() + " and ";
                _sql+= "									linsubticket_desglose.idTicket=" + ticket.ID.idTicket.ToString() + " and ";
                _sql += "									linsubticket_desglose.Tipo_Plato = tp_grupo.idTipoPlato ";
                _sql += "group by m.idMensaje, m.idTipoPlatoMarcar, m.texto, tp.GrupoCocina ";
                // Marked messages whose group has a summed quantity of zero are dropped. Unmarked
                // messages always pass, because the HAVING expression is 1 for them.
                _sql += "having case when m.idTipoPlatoMarcar != 0 and tp.GrupoCocina != 0 then ";
                _sql +=  "     sum(isnull(linticket.Cantidad, 0) + isnull(linsubticket_desglose.cantidad, 0)) ";
                _sql +=  "     else 1	";
                _sql +=  "	 end != 0 ";
                // Messages with no group or group 0 sort with key 999, after the grouped ones.
                // Within the same key they sort by text.
                _sql += "order by case when isnull(tp.GrupoCocina, 0) = 0 then 999 else isnull(tp.GrupoCocina, 0) end, m.Texto";
            }
            returnList = AccesoDatos.Query<MensajesCocina>(_sql);
            // The manual entry is added after the query runs, so it always sits at the end,
            // outside the SQL ordering.
            MensajesCocina mensajeManual = new MensajesCocina();
            mensajeManual._idMensaje = 0;
            mensajeManual._Texto = AccesoDatos.Traduce("Mensaje manual");
            
            returnList.Add(mensajeManual);
            
            return returnList;
		}
		#endregion
		
		#region Miembros de Acceso a Datos

		private int _idMensaje;
		[PrimaryKey(PrimaryKeyType.Native)]
		public int idMensaje
		{
			get
			{
				return _idMensaje;
			}
			set 
			{
				this._idMensaje = value;
			}
		}

		private string _Texto;
		[Property]
		public string Texto
		{
			get
			{
				return _Texto;
			}
			set 
			{
				this._Texto = value;
			}
		}

		private int? _idTipoPlatoMarcar;
		[Property(NotNull = false)]
		public int? idTipoPlatoMarcar
		{
			get
			{
				return _idTipoPlatoMarcar;
			}
			set 
			{
				this._idTipoPlatoMarcar = value;
			}
		}
		#endregion		
		
    }
}
