-- Stand-in data: the central server's back-office schema (MySQL; loaded into MariaDB by
-- stubs/servicios.sh), only the tables and columns that the project's code reads or writes.
-- The real server holds many more.

-- Cabeceras de los tickets de todos los terminales, tal como los exporta cada FrontOffice
create table fo_cabticket (
  idEmpresa int not null,
  idRestaurante int not null,
  idTPV int not null,
  idTicket int not null,
  idSala int,
  idMesa int,
  Cerrado int not null default 0,
  Estado int not null default 0,
  HoraSeleccion datetime,
  primary key (idEmpresa, idRestaurante, idTPV, idTicket)
);

-- Mesas: el ticket que tienen y quién las tiene bloqueadas
create table maemes (
  empresa int not null,
  restaurante int not null,
  sala int not null,
  mesa int not null,
  idTPV int not null default 0,
  idTicket int not null default 0,
  idTPVlock int not null default 0,
  idUltTPV int not null default 0,
  idCamareroLock int,
  OrdermanSNRLock varchar(50),
  primary key (empresa, restaurante, sala, mesa)
);

-- Camareros; Snr es el número de serie del comandero del camarero
create table maecam (
  empresa int not null,
  restaurante int not null,
  codigo int not null,
  usuario varchar(50),
  Snr varchar(50),
  OrdermanIdCamareroLogueado int,
  primary key (empresa, restaurante, codigo)
);

-- Líneas de los tickets en las pantallas e impresoras de cocina: una fila por línea e impresora
create table fo_imppantalla (
  idEmpresa int not null,
  idRestaurante int not null,
  idTPV int not null,
  idTicket int not null,
  idLinea int not null,
  idSublinea int not null default 0,
  idCombSub int not null default 0,
  idImpresora int not null default 0,
  idArticulo int not null,
  Descripcion varchar(100),
  idTipoPlato int,
  Cantidad decimal(18,4),
  CantidadMarchado decimal(18,4),
  CantidadServido decimal(18,4),
  Marcado int,
  HoraMarcado datetime,
  idEmpleadoMarchado int,
  Servido int,
  HoraServido datetime,
  idCamareroServido int
);

-- Tipos de plato (primeros, segundos...) y su orden; destpt, sus nombres por idioma
create table maetpt (
  empresa int not null,
  codigo int not null,
  orden int,
  primary key (empresa, codigo)
);

create table destpt (
  empresa int not null,
  codigo int not null,
  idioma int not null,
  nombre varchar(50),
  primary key (empresa, codigo, idioma)
);
