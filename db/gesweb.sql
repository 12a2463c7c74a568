-- GESWEB: the procedures catalogue (TUPA): procedures, their offices and requirements.
-- Each stored procedure that the site calls is a function of the same name (see stubs/SqlServer).

create table tupa (
    codigo_tupa      integer primary key,
    descripcion_tupa text not null,
    oficina          text not null,
    plazo            integer,
    monto_tupa       numeric(12,2),
    flag_tupa        integer not null
);

create table requisito (
    codigo_requisito      integer primary key,
    codigo_tupa           integer not null references tupa,
    descripcion_requisito text not null,
    monto_requisito       numeric(12,2),
    flag_requisito        integer not null
);

-- Procedures whose description holds TUPA and whose office is AREA; an empty value filters nothing.
create function proc_web_consulta_tupa(tupa text, area text)
returns setof tupa language sql stable as $$
    select * from tupa t
    where t.flag_tupa = 1
      and ($1 = '' or t.descripcion_tupa ilike '%' || $1 || '%')
      and ($2 = '' or t.oficina = $2)
    order by t.codigo_tupa
$$;

create function proc_web_consulta_tupa_detalle(codigo text)
returns table (codigo_tupa integer, descripcion_tupa text, oficina text, plazo integer, monto_tupa numeric, flag_tupa integer,
    codigo_requisito integer, descripcion_requisito text, monto_requisito numeric, flag_requisito integer)
language sql stable as $$
    select t.codigo_tupa, t.descripcion_tupa, t.oficina, t.plazo, t.monto_tupa, t.flag_tupa,
           r.codigo_requisito, r.descripcion_requisito, r.monto_requisito, r.flag_requisito
    from tupa t join requisito r on r.codigo_tupa = t.codigo_tupa
    where t.codigo_tupa::text = $1
    order by r.codigo_requisito
$$;

create function proc_web_consulta_area()
returns table (oficina text) language sql stable as $$
    select distinct t.oficina from tupa t where t.flag_tupa = 1 order by 1
$$;

insert into tupa values
    (1, 'Constancia de no adeudo tributario', 'GERENCIA DE RENTAS', 3, 15.50, 1),
    (2, 'Prescripción de deuda tributaria', 'GERENCIA DE RENTAS', 30, null, 1),
    (3, 'Licencia de edificación - Modalidad A', 'GERENCIA DE DESARROLLO URBANO', 15, 210.00, 1),
    (4, 'Certificado de numeración', 'GERENCIA DE DESARROLLO URBANO', 5, 32.00, 1),
    (5, 'Licencia de funcionamiento', 'SUBGERENCIA DE COMERCIALIZACIÓN', 15, 120.00, 1),
    (6, 'Autorización de anuncio publicitario (derogado)', 'SUBGERENCIA DE COMERCIALIZACIÓN', 10, 60.00, 0);

insert into requisito values
    (1, 1, 'Solicitud dirigida al Gerente de Rentas', null, 1),
    (2, 1, 'Copia del documento de identidad', null, 1),
    (3, 1, 'Pago del derecho de trámite', 15.50, 1),
    (4, 2, 'Solicitud indicando tributos y periodos', null, 1),
    (5, 2, 'Copia del documento de identidad', null, 1),
    (6, 3, 'Formulario Único de Edificación (FUE)', null, 1),
    (7, 3, 'Copia literal de dominio', null, 1),
    (8, 3, 'Pago del derecho de trámite', 210.00, 1),
    (9, 4, 'Solicitud simple', null, 1),
    (10, 4, 'Pago del derecho de trámite', 32.00, 1),
    (11, 5, 'Declaración jurada de licencia de funcionamiento', null, 1),
    (12, 5, 'Pago del derecho de trámite', 120.00, 1);
