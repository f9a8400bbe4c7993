-- Stand-in for the front-office SQL Server database (PostgreSQL here): the tables and columns the
-- code uses, the T-SQL functions its statements call (isnull, getdate, text +) and its stored
-- procedures as functions. Names are unquoted, so PostgreSQL folds them to lower case.

-- T-SQL functions and operators
create function isnull(a anycompatible, b anycompatible) returns anycompatible
  language sql immutable as 'select coalesce(a, b)';
-- isnull(datetime, '00:00:00'): SQL Server reads the time alone as that time on 1900-01-01
create function isnull(a timestamp, b time) returns timestamp
  language sql immutable as $$select coalesce(a, date '1900-01-01' + b)$$;
create function getdate() returns timestamp language sql stable as 'select localtimestamp';
create function scope_identity() returns numeric language sql volatile as 'select lastval()::numeric';
create operator + (leftarg = text, rightarg = text, function = textcat);
-- left(convert(varchar, ...), 2) * 60: SQL Server converts the text to a number
create function texto_por_entero(a text, b integer) returns integer
  language sql immutable as 'select a::integer * b';
create operator * (leftarg = text, rightarg = integer, function = texto_por_entero);

-- Tickets
create table cabticket (
  idTPV int not null, idTicket int not null,
  intTipoTicket int, idCliente int, Fecha timestamp, idMesa int, Estado int, idEmpresa int,
  idRestaurante int, idSala int, idPV int, idDivisa int, Cerrado int, idFormaPago int,
  idTipoPago int, idCamarero int, Sesion int, IVA int, Tarifa int, Hora timestamp,
  idCamareroCobro int, BasIva1 numeric(18,4), BasIva2 numeric(18,4), BasIva3 numeric(18,4),
  Paxs int, Dto numeric(18,4), Prueba int, idHabitacion int, TickImpreso int, idUnTicket int,
  idUnTPV int, idUnCerrado int, StockRestado int, NumIVA int, RepIVA int, Repet int,
  tarjeta varchar(50), actPuntos int, Entrada int, ImpDto int, idSesionReal int,
  idFechaReal varchar(8), idSubSesionReal int, idCamareroBloq int, DescTicket varchar(255),
  Anulado int, idTicketElim int, idTPVElim int, idTPVCobro int, idCajon int, oficina int,
  ImpresoCierre int, ImpresoTotal int, idioma int, idMesaOriginal int, HoraSeleccion varchar(20),
  NumFactura int, PromTarjChip numeric(18,4), idVendedor int, dtoPersonal int, idCamareroAnul int,
  GtoPersonal int, idTipoVIP int, idFactResumen int, TieneEntregas int, idCamareroImprimir int,
  idPresupuesto int, idPersonal int, NoCobrarIva int, TextoTicket text, TipoDocumento varchar(10),
  ExportadoAENA varchar(1), fecha_reserva timestamp, Hash varchar(255), VersionFirma int,
  dto_general_linea_sin_oferta numeric(18,4), numTicketFiscal int, SerieFactura int,
  primary key (idTPV, idTicket));

create table linticket (
  idTPV int not null, idTicket int not null, idLinea int not null,
  idArticulo int, Cantidad numeric(18,4), Precio numeric(18,4), PrecioSinDto numeric(18,4),
  Descuento numeric(18,4), Borrado int, pagado numeric(18,4), IVA numeric(18,4),
  ImporteConIva numeric(18,4), ImporteConIvaSinDto numeric(18,4), PrBasCombi numeric(18,4),
  PrBasCombiSinDto numeric(18,4), PrecioInvitar numeric(18,4), PrecioInvitarSinDto numeric(18,4),
  Oferta int, Tipo_Plato int, GrupoCocina int, Impreso int, Descripcion varchar(255),
  Peso numeric(18,4), formato int, Tarifa int, ImpresoCocina numeric(18,4), FormaPago int,
  NumTickEntrada int, PermitirBorrar int, ImporteOriginal numeric(18,4), PrecioOriginal numeric(18,4),
  RestarStock int, ImporteEntrada numeric(18,4), DosXUno int, idRappel int, BorradoCocina int,
  Marca int, BorradoMenu int, CamBorradoCocina int, idVendedor int, CodBarras varchar(50),
  DevolucionPlato int, BorradoAuto int, ComisionLiquidada int, idLineaAsociada int,
  HoraImpresionCocina timestamp, FechaLinea timestamp, idHabitacion int, NoImprimir int,
  idSurtidor int, ServidoCocina int, idArticuloPadre int, HoraCreacion timestamp,
  idCamareroCreacion int, idTPVCreacion int, NumSerieComandero int, BarraLibre int,
  idTPVOriginal int, idTicketOriginal int, idCamareroBorrado int, HoraBorrado timestamp,
  idLineaAgrupacion int, ImporteComision numeric(18,4), idTipoBono int,
  TipoOperacionBono varchar(10), linea_automatica int, PrecioUnitario numeric(18,4),
  CodigoAccesoWifi varchar(50), dto_general_linea_sin_oferta numeric(18,4), idPV int,
  primary key (idTPV, idTicket, idLinea));

create table linsubticket (
  idTicket int not null, idTPV int not null, idLinea int not null, idArticuloGenerico int not null,
  ArtRefMenu int not null,
  AumentoPrecio numeric(18,4), PrecioSinDto numeric(18,4), TipoArticulo int, Tipo_Plato int,
  Impreso int, Bocadillo int, ImpresoCocina int, Cantidad numeric(18,4), BorradoCocina int,
  CodBarras varchar(50), Formato int, EsModificador int, AumentoPrecioOriginal numeric(18,4),
  marca int, GrupoCocina int,
  primary key (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu));

create table linsubticket_Desglose (
  idTicket int not null, idTPV int not null, idLinea int not null, idArticuloGenerico int not null,
  ArtRefMenu int not null, Tipo_Plato int not null, idGrupo int not null, Orden int not null,
  Cantidad numeric(18,4), ImpresoCocina int, BorradoCocina int, ServidoCocina int, marca int,
  GrupoCocina int,
  primary key (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu, Tipo_Plato, idGrupo, Orden));

create table linModif (
  idTicket int not null, idTpv int not null, idLinea int not null, idSubLinea int not null,
  idArticulo int not null, idModificador int not null, idOrden int not null, ArtRefMenu int not null,
  idTipoPlato int not null, idGrupo int not null,
  Descripcion varchar(255), idGrupoModificador int,
  primary key (idTicket, idTpv, idLinea, idSubLinea, idArticulo, idModificador, idOrden, ArtRefMenu, idTipoPlato, idGrupo));

-- Payments
create table cabCobros (
  idTPV int not null, idTicket int not null, idSubTicket int not null,
  Cambio numeric(18,4), Entrega numeric(18,4), MetodoPago int,
  primary key (idTPV, idTicket, idSubTicket));

-- one line per payment method of a sub-ticket (written by sp_addCobros)
create table cobros (
  idTPV int not null, idTicket int not null, idSubTicket int not null, idSubCobro int not null,
  idFormaPago int, Cobro numeric(18,4), idDivisa int, idTPVCobro int, idSubSesion int,
  idCajon int, idCamarero int, idTransaccion int,
  primary key (idTPV, idTicket, idSubTicket, idSubCobro));

create table LinCobros (
  idTPV int not null, idTicket int not null, idSubTicket int not null, idLinea int not null,
  Cantidad numeric(18,4),
  primary key (idTPV, idTicket, idSubTicket, idLinea));

create table PteEnviar (idTPV int not null, idTicket int not null, primary key (idTPV, idTicket));

-- What happened to each ticket: opened, closed or moved to another table (idMesaDestino), from
-- which handheld (comandero, its serial number) and by which waiter (cabticket.InsertaMovimientoTicket)
create table movimientos_ticket (
  idMovimiento int generated by default as identity primary key, comandero int,
  tipo_movimiento varchar(20), idTPV int, idTicket int, idMesa int, idMesaDestino int,
  idCamarero int, fecha timestamp);

create table formaspago (idFormaPago int primary key, Descripcion varchar(100), importe numeric(18,4));

create table transacciones_tpv_pc (
  idTPV int not null, idTicket int not null, idTransaccion int not null,
  terminal int, fechaTransaccion date, horaTransaccion timestamp, finalizado varchar(1),
  veces_comprobado_banco int, importe numeric(18,4),
  primary key (idTPV, idTicket, idTransaccion));

-- Parameters kept on the server, not in the registry (LANTAVIASingleton.GetParametroServidor):
-- tpv_pc_comercio and tpv_pc_clave_comercio, the card terminal's merchant code and signing key
create table parametros_servidor (clave varchar(100) primary key, valor varchar(255));

-- Staff, rooms and points of sale
create table camareros (
  idCamarero int primary key, Descripcion varchar(100), Imagen varchar(255), Password varchar(50),
  idPV int, Comandero varchar(1), Snr int, Autorizacion int, NumeroTarjeta varchar(50),
  Cambio float8, Idioma int, comandero_impresora_bluetooth varchar(1), VenderSinLlegada varchar(1),
  idCajon int, FotoGrande varchar(255));

create table mesas (
  idMesa int not null, idSala int not null, Descripcion varchar(100), idPV int, capacidad int,
  capacidad_max int, capacidad_min int, TarjProximidad varchar(50), NoEnviarLineas varchar(1),
  TipoMesas int, observaciones_pie_ticket text,
  primary key (idMesa, idSala));

create table tb_pv (
  idPV int primary key, Descripcion varchar(100), sala int, tarifa int, TarifaFestivos int,
  ImprimirTicket varchar(1), VaPorMesa int);

create table Impresoras (
  idImpresora int primary key, NumTickets int, Descripcion varchar(100), TipoImpresora int,
  imprimir_un_ticket_por_plato varchar(1));

-- Prices (tb_pv.tarifa, cabticket.Tarifa and form_tar.grupo_tarifas hold a GrupoTarifas.Grupo)
create table GrupoTarifas (
  Grupo int primary key, PorDefecto int, Descripcion varchar(100), Escandallo int,
  IVA numeric(18,4), tipo_tarifa varchar(10), aplicar_ofertas varchar(1));

create table grupotarifashoras (
  grupotarifa int not null, diasemana int not null, HoraInicio int not null, HoraFin int,
  pv int not null,
  primary key (grupotarifa, diasemana, HoraInicio, pv));

create table tarifas (
  idArticulo int not null, tarifa int not null, Precio numeric(18,4), IVA varchar(1),
  Porcentaje numeric(18,4), Escandallo int, Oferta int,
  primary key (idArticulo, tarifa));

create table Calendario (Fecha timestamp primary key, Festivo varchar(1));

create table desc_horas (
  idTPV int not null, diasemana int not null, HoraInicio int not null, HoraFin int,
  Porcentaje numeric(18,4),
  primary key (idTPV, diasemana, HoraInicio));

create table form_tar (
  grupo_tarifas int not null, formato int not null, tarifa int,
  primary key (grupo_tarifas, formato));

create table formatos (
  idFormato int not null, idArticulo int not null, Descripcion varchar(100),
  FormatoDefecto varchar(1), PuedeCombinarse varchar(1),
  primary key (idFormato, idArticulo));

-- Articles
create table articulo_generico (
  idArticuloGenerico int primary key, Descripcion varchar(100), TipoCombinado varchar(1),
  Tipo_Plato int, IVA numeric(18,4), idArticuloPadre int, Tipo_Articulo varchar(2),
  Imagen varchar(255), ObligatorioModificador varchar(1), SolPrecio int, Minimo int,
  Subfamilia int);

create table Art_Automaticos (
  idPV int not null, idArticulo int not null, Cantidad numeric(18,4),
  primary key (idPV, idArticulo));

create table escandallos (
  idArticulo int not null, idArticuloGenerico int not null, AumentoPrecio numeric(18,4),
  Tipo_Plato int, AumPrec2 numeric(18,4), Posicion int, SumarBocadillo int, Cantidad numeric(18,4),
  idFamilia int, Mostrar int, grupo_comandero int,
  primary key (idArticulo, idArticuloGenerico));

create table Modificador (
  idModificador int not null, idArticulo int not null, idGrupo int not null,
  Descripcion varchar(100), TextoLibre varchar(1),
  primary key (idModificador, idArticulo, idGrupo));

create table maesub (
  empresa int not null, codigo int not null, obligatorio_modificador varchar(1),
  primary key (empresa, codigo));

create table grupos (
  idGrupo int primary key, Descripcion varchar(100), idCamarero int, idGrupoPadre int,
  OrdenGrupos int);

create table desglose (
  idGrupo int not null, idArticulo int not null, orden int, ScanCode int,
  primary key (idGrupo, idArticulo));

create table grupos_prohib (idPV int not null, idGrupo int not null, primary key (idPV, idGrupo));

create table fo_macrogrupos (
  idEmpresa int not null, idRestaurante int not null, idMacrogrupo int not null,
  idCamarero int, idSala int, Descripcion varchar(100), Fichero varchar(255), Orden int,
  primary key (idEmpresa, idRestaurante, idMacrogrupo));

create table fo_macrogrupos_grupos (
  idEmpresa int not null, idRestaurante int not null, idMacrogrupo int not null,
  idGrupo int not null, Orden int,
  primary key (idEmpresa, idRestaurante, idMacrogrupo, idGrupo));

create table maefrontoffice_skin_macrogrupos (
  idEmpresa int not null, idRestaurante int not null, idSkin int not null,
  idMacrogrupo int not null,
  primary key (idEmpresa, idRestaurante, idSkin, idMacrogrupo));

-- Kitchen
create table TipoPlatos (
  idTipoPlato int generated by default as identity primary key, Descripcion varchar(100),
  ColorBoton int, ImpEnDefinicion varchar(1), Orden int, DescripcionMarcado varchar(100),
  DescripcionCocina varchar(100), GrupoCocina int);

create table LimiteMenus (
  idArticulo int not null, idTipoPlato int not null, MinArticulos int, MaxArticulos int,
  Automatico varchar(1),
  primary key (idArticulo, idTipoPlato));

create table MensajesCocina (
  idMensaje int generated by default as identity primary key, Texto varchar(255),
  idTipoPlatoMarcar int);

create table maegrupcocina (codigo int primary key, orden int, situacion varchar(1));

-- This till's copy of its kitchen-screen lines (the back office has its own fo_imppantalla)
create table fo_imppantalla (
  id int generated by default as identity primary key, idTPV int not null, idTicket int not null,
  idArticulo int, idTipoPlato int, Marcado int, Servido int, HoraServido timestamp, idCamareroServido int);

create table desgrupcocina (
  codigo int not null, idioma int not null, nombre varchar(100),
  primary key (codigo, idioma));

-- Stored procedures, called as "sp_name @a=1, @b=2" (the provider turns that into
-- "select * from sp_name(a => 1, b => 2)")

-- The sub-lines of a ticket line
create function sp_ListSubTicket(idTicket int, idTPV int, idLinea int) returns setof linsubticket
  language sql stable as $$
  select * from linsubticket s
  where s.idTicket = sp_ListSubTicket.idTicket and s.idTPV = sp_ListSubTicket.idTPV
    and s.idLinea = sp_ListSubTicket.idLinea
  order by s.ArtRefMenu, s.idArticuloGenerico$$;

-- The payment header of a sub-ticket (MetodoPago: 1 together, 2 equal parts, 3 separate, 4 card)
create function sp_addCabCobros(idTicket int, idTPV int, idSubTicket int, Cambio numeric,
    Entrega numeric, MetodoPago int = 1) returns void language sql as $$
  insert into cabCobros (idTPV, idTicket, idSubTicket, Cambio, Entrega, MetodoPago)
  values (idTPV, idTicket, idSubTicket, Cambio, Entrega, MetodoPago)$$;

-- The price list for a format: the tariff group in force for the day (1 Monday .. 7 Sunday), the
-- time (HHmm) and the point of sale (its own rows before pv 0), else the ticket's group, else the
-- point of sale's; then that group's row in form_tar. No row when there is none.
create function sp_BuscaTarifa(DiaSemana int, Hora int, PV int, Formato int, idTicket int, idTPV int)
  returns table (tarifa int) language sql stable as $$
  select f.tarifa from form_tar f
  where f.formato = sp_BuscaTarifa.Formato
    and f.grupo_tarifas = coalesce(
      (select h.grupotarifa from grupotarifashoras h
       where h.diasemana = sp_BuscaTarifa.DiaSemana and h.HoraInicio <= sp_BuscaTarifa.Hora
         and h.HoraFin >= sp_BuscaTarifa.Hora and h.pv in (sp_BuscaTarifa.PV, 0)
       order by h.pv desc limit 1),
      (select nullif(c.Tarifa, 0) from cabticket c
       where c.idTicket = sp_BuscaTarifa.idTicket and c.idTPV = sp_BuscaTarifa.idTPV),
      (select p.tarifa from tb_pv p where p.idPV = sp_BuscaTarifa.PV))$$;

-- One payment line of a sub-ticket
create function sp_addCobros(idTicket int, idTPV int, idSubTicket int, idSubCobro int,
    idFormaPago int, Cobro numeric, idDivisa int, idTPVCobro int, idSubSesion int, idCajon int,
    idCamarero int, idTransaccion int = 0) returns void language sql as $$
  insert into cobros (idTPV, idTicket, idSubTicket, idSubCobro, idFormaPago, Cobro, idDivisa,
    idTPVCobro, idSubSesion, idCajon, idCamarero, idTransaccion)
  values (idTPV, idTicket, idSubTicket, idSubCobro, idFormaPago, Cobro, idDivisa, idTPVCobro,
    idSubSesion, idCajon, idCamarero, idTransaccion)$$;

-- One breakdown row (kitchen group) of a sub-line
create function sp_AddSubLinTicket_Desglose(idLinea int, idTicket int, idTPV int,
    idArticuloGenerico int, ArtRefMenu int, idTipoPlato int, Cantidad numeric, idGrupo int,
    GrupoCocina int, Orden int = 0) returns void language sql as $$
  insert into linsubticket_Desglose (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu,
    Tipo_Plato, idGrupo, Orden, Cantidad, ImpresoCocina, BorradoCocina, ServidoCocina, marca, GrupoCocina)
  values (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu, idTipoPlato, idGrupo, Orden,
    Cantidad, 0, 0, 0, 0, GrupoCocina)$$;

-- One sub-line (combination, menu dish or modifier article); the same article again adds its quantity
create function sp_AddSubLinTicket(idLinea int, idTicket int, idTPV int, idArticuloGenerico int,
    AumentoPrecio numeric, TipoArticulo int, ArtRefMenu int, Bocadillo int, Cantidad numeric,
    EsModificador int, AumentoPrecioOriginal numeric, idTipoPlato int = null,
    GrupoCocina int = null, Formato int = null, CodBarras varchar = null) returns void
  language sql as $$
  insert into linsubticket (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu,
    AumentoPrecio, TipoArticulo, Tipo_Plato, Impreso, Bocadillo, ImpresoCocina, Cantidad,
    BorradoCocina, CodBarras, Formato, EsModificador, AumentoPrecioOriginal, marca, GrupoCocina)
  values (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu, AumentoPrecio, TipoArticulo,
    idTipoPlato, 0, Bocadillo, 0, Cantidad, 0, CodBarras, Formato, EsModificador,
    AumentoPrecioOriginal, 0, GrupoCocina)
  on conflict on constraint linsubticket_pkey
    do update set Cantidad = linsubticket.Cantidad + excluded.Cantidad$$;

-- A modifier of a line; idOrden 0 takes the line's next one. Returns the idOrden used.
create function sp_InsertLinModif(idTicket int, idTPV int, idLinea int, idSubLinea int,
    idArticulo int, ArtRefMenu int, idModif int, idOrden int, idGrupo int,
    idGrupoModificadores int, idTipoPlato int, Descripcion varchar) returns int
  language plpgsql as $$
#variable_conflict use_variable
begin
  if idOrden = 0 then
    select coalesce(max(m.idOrden), 0) + 1 into idOrden from linModif m
    where m.idTicket = idTicket and m.idTpv = idTPV and m.idLinea = idLinea;
  end if;
  insert into linModif (idTicket, idTpv, idLinea, idSubLinea, idArticulo, idModificador, idOrden,
    ArtRefMenu, idTipoPlato, idGrupo, Descripcion, idGrupoModificador)
  values (idTicket, idTPV, idLinea, idSubLinea, idArticulo, idModif, idOrden, ArtRefMenu,
    idTipoPlato, idGrupo, Descripcion, idGrupoModificadores);
  return idOrden;
end$$;
