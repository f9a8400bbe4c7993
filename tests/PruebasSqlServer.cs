using System;
using System.Data.Common;
using Lantavia.fo;
using Xunit;

namespace Tests
{
    // La base de datos del FrontOffice a través del proveedor que nombra SQLServerProveedor y con la
    // cadena de conexión de SQL Server, como la abre AccesoDatos. Cada prueba deshace lo que escribe.
    public class PruebasSqlServer : IDisposable
    {
        readonly DbConnection conexion;
        readonly DbTransaction transaccion;

        public PruebasSqlServer()
        {
            var p = new Parametros();
            var proveedor = (DbProviderFactory)Type.GetType(p.GetValor("SQLServerProveedor"), true).GetField("Instance").GetValue(null);
            conexion = proveedor.CreateConnection();
            conexion.ConnectionString = "Data Source=" + p.SQLServerExpressNombreInstancia + ";Initial Catalog=" + p.SQLServerNombreBBDD
                + ";User ID=" + p.SQLServerUser + ";Password=" + p.SQLServerPassword;
            conexion.Open();
            transaccion = conexion.BeginTransaction();
        }

        public void Dispose()
        {
            transaccion.Rollback();
            conexion.Dispose();
        }

        object Escalar(string sql, params object[] parametros)
        {
            using (var comando = conexion.CreateCommand())
            {
                comando.Transaction = transaccion;
                comando.CommandText = sql;
                for (int i = 0; i < parametros.Length; i++)
                {
                    var p = comando.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = parametros[i];
                    comando.Parameters.Add(p);
                }
                return comando.ExecuteScalar();
            }
        }

        [Fact]
        public void Cobro_procedimiento_sin_exec_numero_pegado_y_top()
        {
            // cabticket.Cobrar: la cabecera por sp_addCabCobros y el siguiente subticket
            Escalar("sp_addCabCobros @idTicket=7, @idTPV=1, @idSubTicket=1, @Cambio=0.50, @Entrega=10.00");
            Assert.Equal(1, Escalar("select max(idSubTicket) as SubTicket from cabCobros where idTicket=" + 7 + "and idTPV=" + 1));
            Assert.Equal(1, Escalar("select MetodoPago from cabCobros where idTicket=7"));

            Escalar("insert into GrupoTarifas (Grupo, PorDefecto) values (2, 20), (1, 10)");
            Assert.Equal(10, Escalar("select top 1 GrupoTarifas.PorDefecto from GrupoTarifas order by GrupoTarifas.Grupo"));
        }

        [Fact]
        public void Procedimiento_con_texto_entre_comillas_devuelve_entero()
        {
            // Como sp_InsertLinModif la compone: el texto lleva coma, arroba e igual, y comillas dobladas
            string modif = "sp_InsertLinModif  @idTicket=7 ,@idTPV=  1 ,@idLinea=1 ,@idSubLinea=0 ,@idArticulo=10 ,@ArtRefMenu=0"
                + " ,@idModif=5 ,@idOrden=0 ,@idGrupo=0 ,@idGrupoModificadores=3 ,@idTipoPlato=0 ,@Descripcion='poco, @idOrden=9 d''oro'";
            Assert.Equal(1, Escalar(modif));
            Assert.Equal(2, Escalar(modif));
            Assert.Equal("poco, @idOrden=9 d'oro", Escalar("select Descripcion from linModif where idOrden=@p0", 2));
        }

        [Fact]
        public void Minutos_en_cocina_con_convert_108_getdate_isnull_y_suma_de_texto()
        {
            // Las expresiones de MensajesCocina.GetMensajesCocina
            Escalar("insert into linticket (idTPV, idTicket, idLinea, HoraImpresionCocina) values (1, 7, 1, getdate() - interval '85 minutes 10 seconds'), (1, 8, 1, null)");
            string minutos = "select '(-' + convert(varchar(5),"
                + " convert(int, left(convert(varchar(10), getdate() - isnull(min(linticket.HoraImpresionCocina), getdate()), 108), 2) * 60) + "
                + " convert(int, substring(convert(varchar(10), getdate() - isnull(min(linticket.HoraImpresionCocina), getdate()), 108), 4, 2)) "
                + " ) + 'm) ' from linticket where idTicket=@p0";
            Assert.Equal("(-85m) ", Escalar(minutos, 7));
            Assert.Equal("00:00:00", Escalar("select convert(varchar(10), isnull(min(linticket.HoraImpresionCocina), '00:00:00'), 108) from linticket where idTicket=8"));
        }
    }
}
