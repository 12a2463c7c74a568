-- GESADM: case files (expedientes) and their routing steps (hoja de ruta).
-- Each stored procedure that the site calls is a function of the same name (see stubs/SqlServer).

create table tipo_documento (
    id_tipo     integer primary key,
    descripcion text not null
);

create table oficina (
    id_oficina integer primary key,
    nombre     text not null
);

create table documento (
    id_documento     integer primary key,
    id_tipo          integer not null references tipo_documento,
    anio             integer not null,
    expediente       text not null,
    id_nro_documento text not null,
    remitente        text not null,
    fec_recepcion    timestamp not null,
    asunto           text not null
);

create table movimiento (
    id_documento   integer not null references documento,
    id_correlativo integer not null,
    id_desde       integer not null references oficina,
    id_hacia       integer not null references oficina,
    id_estado      text not null,
    fec_derivacion timestamp not null,
    fec_recibido   timestamp,
    primary key (id_documento, id_correlativo)
);

-- The steps of the case file with that number, year and document type, in order.
create function usp_sel_hoja_ruta_api(expediente text, anio integer, tipo text, tipodoc text, tabla integer)
returns table (id_documento integer, id_correlativo integer, tipo_documento text, id_nro_documento text, remitente text,
    fec_recepcion timestamp, asunto text, expediente text, id_desde integer, desde text, id_hacia text, hacia text,
    tipo text, id_estado text, estado text, fec_derivacion timestamp, fec_recibido timestamp, avances integer)
language sql stable as $$
    select d.id_documento, m.id_correlativo, t.descripcion, d.id_nro_documento, d.remitente, d.fec_recepcion, d.asunto,
           d.expediente, m.id_desde, o1.nombre, m.id_hacia::text, o2.nombre, $3, m.id_estado,
           case m.id_estado when 'D' then 'DERIVADO' when 'R' then 'RECIBIDO' else 'ARCHIVADO' end,
           m.fec_derivacion, m.fec_recibido, count(*) over (partition by d.id_documento)::int
    from documento d
    join tipo_documento t on t.id_tipo = d.id_tipo
    join movimiento m on m.id_documento = d.id_documento
    join oficina o1 on o1.id_oficina = m.id_desde
    join oficina o2 on o2.id_oficina = m.id_hacia
    where ltrim(d.expediente, '0') = ltrim($1, '0') and d.anio = $2 and d.id_tipo::text = $4
    order by m.id_correlativo
$$;

insert into tipo_documento values (1, 'EXPEDIENTE'), (2, 'SOLICITUD'), (3, 'CARTA');
insert into oficina values
    (1, 'MESA DE PARTES'), (2, 'GERENCIA DE RENTAS'), (3, 'SUBGERENCIA DE FISCALIZACIÓN'), (4, 'GERENCIA DE DESARROLLO URBANO');

insert into documento values
    (1, 1, extract(year from current_date)::int, '000125', 'EXP-000125', 'Quispe Mamani, Rosa Elena',
     date_trunc('year', now()) + interval '40 days 09:30', 'Solicitud de prescripción de deuda tributaria'),
    (2, 1, extract(year from current_date)::int, '000126', 'EXP-000126', 'Comercial Andina S.A.C.',
     date_trunc('year', now()) + interval '45 days 11:00', 'Licencia de edificación'),
    (3, 2, extract(year from current_date)::int - 1, '000087', 'SOL-000087', 'Huamán Torres, Jorge Luis',
     date_trunc('year', now()) - interval '200 days', 'Fraccionamiento de deuda');

insert into movimiento values
    (1, 1, 1, 2, 'R', date_trunc('year', now()) + interval '40 days 10:00', date_trunc('year', now()) + interval '41 days 08:45'),
    (1, 2, 2, 3, 'R', date_trunc('year', now()) + interval '43 days 15:20', date_trunc('year', now()) + interval '44 days 09:10'),
    (1, 3, 3, 2, 'D', date_trunc('year', now()) + interval '60 days 16:00', null),
    (2, 1, 1, 4, 'D', date_trunc('year', now()) + interval '45 days 12:00', null),
    (3, 1, 1, 2, 'R', date_trunc('year', now()) - interval '199 days', date_trunc('year', now()) - interval '198 days');
