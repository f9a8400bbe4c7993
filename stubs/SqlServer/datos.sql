-- Example rows for the front-office SQL Server stand-in (PostgreSQL), so a user starting the
-- programs sees data. Not loaded by the tests. Company 1, restaurant 1, TPV 1, skin 0 as in
-- Lantaviafo/FrontOffice.reg.
insert into tb_pv (idPV, Descripcion, sala, tarifa, TarifaFestivos, ImprimirTicket, VaPorMesa) values
  (1, 'Comedor', 1, 1, 0, 'S', 1),
  (2, 'Barra', 2, 2, 0, 'N', 0);

insert into camareros (idCamarero, Descripcion, Password, idPV, Comandero, Snr, Autorizacion, Idioma, comandero_impresora_bluetooth, idCajon) values
  (1, 'Ana', '1', 1, 'N', null, 1, 1, 'N', 0),
  (2, 'Luis', '2', 2, 'N', null, 0, 1, 'N', 0),
  (3, 'Comandero 1', '', 1, 'S', 1001, 0, 1, 'N', 0);

insert into mesas (idMesa, idSala, Descripcion, idPV, capacidad, capacidad_max, capacidad_min, NoEnviarLineas, TipoMesas) values
  (1, 1, 'Mesa 1', 1, 4, 6, 1, 'N', 0),
  (2, 1, 'Mesa 2', 1, 2, 4, 1, 'N', 0),
  (1, 2, 'Barra 1', 2, 1, 2, 1, 'N', 0);

insert into grupos (idGrupo, Descripcion, idCamarero, idGrupoPadre, OrdenGrupos) values
  (0, 'Varios', 0, 0, 0),
  (1, 'Bebidas', 0, 0, 1),
  (2, 'Comidas', 0, 0, 2),
  (3, 'Postres', 0, 0, 3);

insert into TipoPlatos (Descripcion, Orden, DescripcionMarcado, DescripcionCocina, GrupoCocina) values
  ('Primeros', 1, 'Marchar primeros', 'PRIMEROS', 1),
  ('Segundos', 2, 'Marchar segundos', 'SEGUNDOS', 2),
  ('Postres', 3, 'Marchar postres', 'POSTRES', 3);

insert into articulo_generico (idArticuloGenerico, Descripcion, TipoCombinado, Tipo_Plato, IVA, Tipo_Articulo, Subfamilia) values
  (10, 'Caña', 'N', 0, 10, 'V', 1),
  (11, 'Agua', 'N', 0, 10, 'V', 1),
  (20, 'Ensalada', 'N', 1, 10, 'CV', 2),
  (21, 'Hamburguesa', 'N', 2, 10, 'CV', 2),
  (30, 'Flan', 'N', 3, 10, 'V', 3);

insert into desglose (idGrupo, idArticulo, orden) values
  (0, 11, 1), (1, 10, 1), (1, 11, 2), (2, 20, 1), (2, 21, 2), (3, 30, 1);

insert into GrupoTarifas (Grupo, PorDefecto, Descripcion, Escandallo, IVA, tipo_tarifa, aplicar_ofertas) values
  (1, 1, 'General', 0, 10, 'N', 'N'),
  (2, 2, 'Barra', 0, 10, 'N', 'N');

-- group 2 from 18:00 to 20:00 on Fridays at the bar
insert into grupotarifashoras (grupotarifa, diasemana, HoraInicio, HoraFin, pv) values (2, 5, 1800, 2000, 2);

insert into tarifas (idArticulo, tarifa, Precio, IVA, Porcentaje) values
  (10, 1, 2.00, 'S', 10), (10, 2, 1.80, 'S', 10), (10, 3, 3.50, 'S', 10),
  (11, 1, 1.50, 'S', 10), (11, 2, 1.50, 'S', 10),
  (20, 1, 7.00, 'S', 10), (21, 1, 9.50, 'S', 10), (30, 1, 4.00, 'S', 10);

insert into formatos (idFormato, idArticulo, Descripcion, FormatoDefecto, PuedeCombinarse) values
  (1, 10, 'Caña', 'S', 'N'),
  (2, 10, 'Jarra', 'N', 'N'),
  (1, 11, 'Botella', 'S', 'N');

-- the pint (format 2) in group 1 takes price list 3
insert into form_tar (grupo_tarifas, formato, tarifa) values (1, 2, 3);

insert into MensajesCocina (Texto, idTipoPlatoMarcar) values
  ('Marchar primeros', 1),
  ('Marchar segundos', 2),
  ('Sin prisa', 0);

insert into fo_macrogrupos (idEmpresa, idRestaurante, idMacrogrupo, idCamarero, idSala, Descripcion, Fichero, Orden) values
  (1, 1, 1, 0, 0, 'Bar', '', 1),
  (1, 1, 2, 0, 0, 'Cocina', '', 2);
insert into fo_macrogrupos_grupos (idEmpresa, idRestaurante, idMacrogrupo, idGrupo, Orden) values
  (1, 1, 1, 1, 1), (1, 1, 2, 2, 1), (1, 1, 2, 3, 2);
insert into maefrontoffice_skin_macrogrupos (idEmpresa, idRestaurante, idSkin, idMacrogrupo) values
  (1, 1, 0, 1), (1, 1, 0, 2);

insert into formaspago (idFormaPago, Descripcion) values (1, 'Efectivo'), (2, 'Tarjeta');

-- the card terminal's merchant code and signing key (TPV-PC Latente)
insert into parametros_servidor (clave, valor) values
  ('tpv_pc_comercio', '999008881'),
  ('tpv_pc_clave_comercio', 'qwertyasdf0123456789');

-- an open ticket on table 1 with two drinks and a burger sent to the kitchen ten minutes ago
insert into cabticket (idTPV, idTicket, Fecha, Hora, idMesa, idSala, idPV, idEmpresa, idRestaurante, Estado, Cerrado,
    idCamarero, Sesion, IVA, Tarifa, Paxs, idDivisa, idUnTicket, idCamareroBloq) values
  (1, 1, date_trunc('day', localtimestamp), localtimestamp, 1, 1, 1, 1, 1, 0, 0, 1, 1, 1, 1, 2, 1, 0, 0);
insert into linticket (idTPV, idTicket, idLinea, idArticulo, Descripcion, Cantidad, Precio, PrecioSinDto, IVA,
    ImporteConIva, Borrado, pagado, Tipo_Plato, GrupoCocina, Impreso, ImpresoCocina, HoraImpresionCocina, formato, Tarifa, idPV, HoraCreacion) values
  (1, 1, 1, 10, 'Caña', 2, 2.00, 2.00, 10, 4.00, 0, 0, 0, 0, 0, 0, null, 1, 1, 1, localtimestamp),
  (1, 1, 2, 21, 'Hamburguesa', 1, 9.50, 9.50, 10, 9.50, 0, 0, 2, 2, 0, 1, localtimestamp - interval '10 minutes', 1, 1, 1, localtimestamp);
