-- GESMUN: taxpayers, web users, accounts, sworn declarations, fees, cash desk and payments.
-- Each stored procedure that the site calls is a function of the same name (see stubs/SqlServer).

create table contribuyente (
    contri_n_consis   integer primary key,
    contri_t_nomcom   text not null,
    contri_t_coactivo text not null default 'NO',
    tipo_doc          text not null,
    direcc_t_dircon   text not null
);

create table usuario_web (
    usuario text primary key,
    clave   text not null,
    contri_n_consis integer not null references contribuyente
);

create function proc_web_consulta_usuario_clave(usuario text, clave text)
returns table (codigo integer, nombre text, contri_t_coactivo text, tipo_doc text)
language sql stable as $$
    select c.contri_n_consis, c.contri_t_nomcom, c.contri_t_coactivo, c.tipo_doc
    from usuario_web u join contribuyente c using (contri_n_consis)
    where u.usuario = $1 and u.clave = $2
$$;

insert into contribuyente values
    (1001, 'Quispe Mamani, Rosa Elena', 'NO', 'DNI', 'Av. Los Próceres 123'),
    (1002, 'Comercial Andina S.A.C.', 'NO', 'RUC', 'Jr. Junín 456'),
    (1003, 'Huamán Torres, Jorge Luis', 'SI', 'DNI', 'Calle Lima 789');

-- Passwords are kept in upper case: HomeController upper-cases the password before the call.
insert into usuario_web values
    ('rquispe', 'CLAVE123', 1001),
    ('andina', 'ANDINA2026', 1002),
    ('jhuaman', 'COACTIVO1', 1003);

-- ---------- accounts (cuenta corriente) ----------
-- CUEEST (state) and CUESIT (situation): 1 pending, 2 paid.

create table tributo (
    trimun_n_codigo integer primary key,
    trimun_t_nomtri text not null,
    trimun_t_abrtri text not null,
    trimun_t_nomgru text not null,
    trimun_t_abrgru text not null
);

create table predio (
    predio_n_codigo integer primary key,
    contri_n_consis integer not null references contribuyente,
    direcc_t_dirpre text not null
);

create table cuenta (
    cuenta_n_codigo serial primary key,
    contri_n_consis integer not null references contribuyente,
    trimun_n_codigo integer not null references tributo,
    predio_n_codigo integer references predio,
    anofis_n_codigo integer not null,
    cuenta_t_period text not null,
    cuenta_d_insolu numeric(12,2) not null,
    cuenta_d_emisio numeric(12,2) not null default 0,
    cuenta_d_reajus numeric(12,2) not null default 0,
    cuenta_d_intere numeric(12,2) not null default 0,
    cuenta_t_fecpag text,
    num_operac integer,
    cueest_n_codigo integer not null default 1,
    cuesit_n_codigo integer not null default 1
);

create view v_cuenta as
select c.cuenta_n_codigo, c.contri_n_consis, p.contri_t_nomcom, p.direcc_t_dircon as direcc_t_desdir,
       case when t.trimun_n_codigo = 1 then 1 when t.trimun_n_codigo <= 7 then 2 else 3 end as cueori_n_codigo,
       t.trimun_t_nomtri as cueori_t_desori, t.trimun_t_nomgru as cueori_t_desgen,
       t.trimun_t_nomtri || ' ' || c.anofis_n_codigo || '-' || c.cuenta_t_period as detalle,
       t.trimun_t_abrtri as cueori_t_desesp, t.trimun_t_nomgru as cueori_t_titulo, 'T'::text as cueori_t_tipori,
       c.predio_n_codigo as prehis_n_codigo, c.predio_n_codigo, ''::text as prepar_t_despar, c.predio_n_codigo as predio_n_recibo,
       coalesce(pr.direcc_t_dirpre, '') as dirpre, c.anofis_n_codigo, c.cuenta_t_period,
       t.trimun_n_codigo, t.trimun_t_nomtri, t.trimun_t_abrtri, t.trimun_t_abrgru, t.trimun_t_nomgru,
       '01/01/' || c.anofis_n_codigo as cuenta_t_fecemi,
       '28/' || lpad((c.cuenta_t_period::int * 3 - 1)::text, 2, '0') || '/' || c.anofis_n_codigo as cuenta_t_fecven,
       coalesce(c.cuenta_t_fecpag, '') as cuenta_t_fecpag, to_char(current_date, 'DD/MM/YYYY') as cuenta_t_fecact,
       c.anofis_n_codigo || '-' || c.cuenta_t_period as periodo,
       c.cuenta_d_insolu as cuenta_d_insnet, c.cuenta_d_emisio as cuenta_d_eminet,
       c.cuenta_d_insolu, c.cuenta_d_emisio, c.cuenta_d_reajus, 0.00::numeric(12,2) as cuenta_d_acumul,
       c.cuenta_d_intere, 0.00::numeric(12,2) as cuenta_d_otros, 0.00::numeric(12,2) as cuenta_d_descue,
       c.cuenta_d_insolu + c.cuenta_d_emisio + c.cuenta_d_reajus + c.cuenta_d_intere as cuenta_d_total,
       case when c.cuesit_n_codigo = 2 then c.cuenta_d_insolu else 0.00 end as cuedet_d_insolu,
       case when c.cuesit_n_codigo = 2 then c.cuenta_d_emisio else 0.00 end as cuedet_d_emisio,
       case when c.cuesit_n_codigo = 2 then c.cuenta_d_reajus else 0.00 end as cuedet_d_reajus,
       0.00::numeric(12,2) as cuedet_d_intacu,
       case when c.cuesit_n_codigo = 2 then c.cuenta_d_intere else 0.00 end as cuedet_d_intere,
       0.00::numeric(12,2) as cuedet_d_otros, 0.00::numeric(12,2) as cuedet_d_descue,
       coalesce(c.cuenta_t_fecpag, '') as cuedet_t_fecpag, coalesce(c.num_operac, 0) as num_operac,
       c.cueest_n_codigo, case when c.cuesit_n_codigo = 2 then 3 else 0 end as cumoes_n_codigo,
       case when c.cueest_n_codigo = 2 then 'CANCELADO' else 'PENDIENTE' end as cueest_t_descue,
       case when c.cuesit_n_codigo = 2 then 'PAGO EN CAJA' else '' end as cumoes_t_desmot,
       c.cuesit_n_codigo, case when c.cuesit_n_codigo = 2 then 'PAGADO' else 'PENDIENTE' end as cuesit_t_dessit,
       0.00::numeric(12,2) as amnist_d_insolu, 0.00::numeric(12,2) as amnist_d_emisio, 0.00::numeric(12,2) as amnist_d_intere,
       0.00::numeric(12,2) as amnist_d_reajus, 0.00::numeric(12,2) as amnist_d_acumul, 0.00::numeric(12,2) as amnist_d_otros,
       null::numeric(12,2) as amnist_d_total,
       p.contri_t_coactivo
from cuenta c
join contribuyente p on p.contri_n_consis = c.contri_n_consis
join tributo t on t.trimun_n_codigo = c.trimun_n_codigo
left join predio pr on pr.predio_n_codigo = c.predio_n_codigo;

-- The statement: the taxpayer's accounts in the year range whose tribute is in the comma list
-- TRIMUN_N_CODIGO and whose situation is CUEEST_N_CODIGO (-1: any).
create function proc_tg_cuenta_listar_x_contribuyente(contri_n_consis integer, cuenta_t_feccon text, cueest_n_codigo integer,
    anofis_n_inicia integer, anofis_n_final integer, trimun_n_codigo text)
returns setof v_cuenta language sql stable as $$
    select * from v_cuenta v
    where v.contri_n_consis = $1
      and v.anofis_n_codigo between $4 and $5
      and v.trimun_n_codigo = any (string_to_array($6, ',')::int[])
      and ($3 = -1 or v.cuesit_n_codigo = $3)
    order by v.anofis_n_codigo, v.cuenta_t_period, v.trimun_n_codigo
$$;

-- The early-payment (pronto pago) discount rate on the year's arbitrios.
create table beneficio_pronto_pago (
    anofis_n_codigo integer primary key,
    porcentaje numeric(5,2) not null
);

create view v_cuenta_caja as
select 'M'::text as m, cuenta_n_codigo, contri_n_consis, contri_t_nomcom, direcc_t_desdir, cueori_t_desori, cueori_t_desgen,
       detalle, cueori_t_desesp, cueori_t_tipori, coalesce(predio_n_codigo, 0) as predio_n_codigo, dirpre, anofis_n_codigo,
       cuenta_t_period, trimun_n_codigo, trimun_t_nomtri, trimun_t_abrtri, trimun_t_abrgru, trimun_t_nomgru,
       cuenta_t_fecemi, cuenta_t_fecven, periodo, cuenta_d_insolu, cuenta_d_emisio, cuenta_d_intere, cuenta_d_reajus,
       cuenta_d_acumul, cuenta_d_otros, cuenta_d_total as cuenta_total,
       0.00::numeric(12,2) as cuenta_d_desins, 0.00::numeric(12,2) as cuenta_d_desemi, 0.00::numeric(12,2) as cuenta_d_desint,
       0.00::numeric(12,2) as cuenta_d_desrea, 0.00::numeric(12,2) as cuenta_d_desacu, 0.00::numeric(12,2) as cuenta_d_desotr,
       0.00::numeric(12,2) as total_descuento, cuenta_d_total as total_pagar, 0 as desmas_n_codigo, contri_t_coactivo,
       cueest_n_codigo, cueest_t_descue, cuesit_t_dessit, cuesit_n_codigo
from v_cuenta;

-- The cash desk: the taxpayer's unpaid accounts in the year range. APLICA_AMNISTIA '1' waives interest and
-- readjustment; PRONTOPAGO '1' discounts the current year's arbitrios (tributes 2 to 7) at the year's rate.
create function proc_tg_cuenta_listar_cuenta_corriente_caja(opcion text, contri_n_consis integer, desde integer, hasta integer,
    cuenta_t_feccon text, aplica_amnistia text, prontopago text, pagoacuenta text)
returns setof v_cuenta_caja language plpgsql stable as $$
declare
    r v_cuenta_caja;
    tasa numeric := coalesce((select b.porcentaje from beneficio_pronto_pago b
                              where b.anofis_n_codigo = extract(year from current_date)), 0);
begin
    for r in select * from v_cuenta_caja v
             where v.contri_n_consis = $2 and v.anofis_n_codigo between $3 and $4 and v.cuesit_n_codigo = 1
             order by v.anofis_n_codigo, v.cuenta_t_period, v.trimun_n_codigo
    loop
        if aplica_amnistia = '1' then
            r.cuenta_d_desint := r.cuenta_d_intere;
            r.cuenta_d_desrea := r.cuenta_d_reajus;
            r.cuenta_d_desacu := r.cuenta_d_acumul;
        end if;
        if prontopago = '1' and r.trimun_n_codigo between 2 and 7 and r.anofis_n_codigo = extract(year from current_date) then
            r.cuenta_d_desins := round(r.cuenta_d_insolu * tasa / 100, 2);
        end if;
        r.total_descuento := r.cuenta_d_desins + r.cuenta_d_desemi + r.cuenta_d_desint + r.cuenta_d_desrea
                           + r.cuenta_d_desacu + r.cuenta_d_desotr;
        r.total_pagar := r.cuenta_total - r.total_descuento;
        return next r;
    end loop;
end
$$;

-- 1 when the taxpayer owes nothing from earlier years and has unpaid arbitrios in that year, else 0.
create function proc_exec_validar_pago_beneficio(contri_n_consis integer, anofis_n_codigo integer)
returns integer language sql stable as $$
    select case when not exists (select from cuenta c where c.contri_n_consis = $1 and c.cuesit_n_codigo = 1 and c.anofis_n_codigo < $2)
                 and exists (select from cuenta c where c.contri_n_consis = $1 and c.cuesit_n_codigo = 1 and c.anofis_n_codigo = $2
                             and c.trimun_n_codigo between 2 and 7)
           then 1 else 0 end
$$;

insert into tributo values
    (1, 'Impuesto Predial', 'IP', 'IMPUESTO PREDIAL', 'PRED'),
    (2, 'Limpieza Pública', 'LP', 'ARBITRIOS MUNICIPALES', 'ARB'),
    (3, 'Parques y Jardines', 'PJ', 'ARBITRIOS MUNICIPALES', 'ARB'),
    (4, 'Serenazgo', 'SE', 'ARBITRIOS MUNICIPALES', 'ARB'),
    (5, 'Recolección de Residuos', 'RR', 'ARBITRIOS MUNICIPALES', 'ARB'),
    (6, 'Barrido de Calles', 'BC', 'ARBITRIOS MUNICIPALES', 'ARB'),
    (7, 'Relleno Sanitario', 'RS', 'ARBITRIOS MUNICIPALES', 'ARB'),
    (8, 'Multa Tributaria', 'MT', 'MULTAS', 'MUL'),
    (9, 'Costas Procesales', 'CP', 'COSTAS Y GASTOS', 'COS'),
    (10, 'Fraccionamiento', 'FR', 'FRACCIONAMIENTO', 'FRA'),
    (11, 'Otros', 'OT', 'OTROS', 'OTR');

insert into predio values
    (501, 1001, 'Av. Los Próceres 123'),
    (502, 1002, 'Jr. Junín 456'),
    (503, 1003, 'Calle Lima 789');

insert into beneficio_pronto_pago values (extract(year from current_date)::int, 10.00);

-- Sample accounts over the last five years. Years before last are paid for taxpayer 1002, who so qualifies
-- for early payment; taxpayer 1001 owes from earlier years and does not.
with y as (select extract(year from current_date)::int as hoy)
insert into cuenta (contri_n_consis, trimun_n_codigo, predio_n_codigo, anofis_n_codigo, cuenta_t_period,
                    cuenta_d_insolu, cuenta_d_emisio, cuenta_d_reajus, cuenta_d_intere, cuenta_t_fecpag, num_operac,
                    cueest_n_codigo, cuesit_n_codigo)
select d.contri, d.trib, d.predio, d.anio, lpad(per::text, 2, '0'), d.monto,
       case when d.trib = 1 and per = 1 then 8.50 else 0 end,
       case when d.anio < y.hoy then round(d.monto * 0.02, 2) else 0 end,
       case when d.anio < y.hoy then round(d.monto * 0.05 * (y.hoy - d.anio), 2) else 0 end,
       case when d.pagado then '15/03/' || d.anio end, case when d.pagado then 700000 + d.anio * 10 + per end,
       case when d.pagado then 2 else 1 end, case when d.pagado then 2 else 1 end
from y, generate_series(1, 4) per,
     lateral (values
        (1001, 1, 501, y.hoy - 4, 120.00, true), (1001, 1, 501, y.hoy - 3, 125.00, true),
        (1001, 1, 501, y.hoy - 2, 130.00, false), (1001, 1, 501, y.hoy - 1, 135.00, false), (1001, 1, 501, y.hoy, 140.00, false),
        (1001, 2, 501, y.hoy - 2, 30.00, true), (1001, 3, 501, y.hoy - 2, 20.00, true), (1001, 4, 501, y.hoy - 2, 25.00, true),
        (1001, 2, 501, y.hoy - 1, 31.00, false), (1001, 3, 501, y.hoy - 1, 21.00, false), (1001, 4, 501, y.hoy - 1, 26.00, false),
        (1001, 2, 501, y.hoy, 32.00, false), (1001, 3, 501, y.hoy, 22.00, false), (1001, 4, 501, y.hoy, 27.00, false),
        (1002, 1, 502, y.hoy - 1, 310.00, true), (1002, 2, 502, y.hoy - 1, 60.00, true),
        (1002, 1, 502, y.hoy, 320.00, false), (1002, 2, 502, y.hoy, 62.00, false), (1002, 3, 502, y.hoy, 41.00, false),
        (1002, 4, 502, y.hoy, 45.00, false),
        (1003, 1, 503, y.hoy - 1, 90.00, false), (1003, 2, 503, y.hoy - 1, 18.00, false)
     ) as d(contri, trib, predio, anio, monto, pagado);

insert into cuenta (contri_n_consis, trimun_n_codigo, anofis_n_codigo, cuenta_t_period, cuenta_d_insolu, cuenta_d_intere)
values (1001, 8, extract(year from current_date)::int - 1, '01', 220.00, 11.00);

-- ---------- sworn declarations: summary sheets (hoja resumen) and their properties (predio único) ----------

create table hoja_resumen (
    hore_p_incodhoj integer primary key,
    anio_p_chcodano text not null,
    pers_p_incodper integer not null references contribuyente,
    hore_chfecrec   text not null,
    hore_chnumdec   text not null,
    mode_chdesmot   text not null,
    hore_debasnet   numeric(14,2) not null,
    hore_deimpanu   numeric(14,2) not null,
    hore_deimptri   numeric(14,2) not null
);

create table predio_unico (
    prun_p_incodpre integer primary key,
    hore_p_incodhoj integer not null references hoja_resumen,
    pred_p_incodpre integer not null,
    direcciondelpredio text not null,
    usos_chdesuso   text not null,
    prun_chfecadq   text not null,
    prun_deareter   numeric(12,2) not null,
    prun_dearecom   numeric(12,2) not null,
    prun_devalara   numeric(12,2) not null,
    prun_detotter   numeric(14,2) not null,
    prun_detotcon   numeric(14,2) not null,
    prun_innumpis   integer not null
);

create function st_obtener_dj(icod_per integer)
returns table (hore_p_incodhoj integer, anio_p_chcodano text, pers_p_incodper integer, pers_chnomcom text,
               hore_chfecrec text, mode_chdesmot text, hore_debasnet numeric, hore_deimpanu numeric, hore_deimptri numeric)
language sql stable as $$
    select h.hore_p_incodhoj, h.anio_p_chcodano, h.pers_p_incodper, c.contri_t_nomcom, h.hore_chfecrec, h.mode_chdesmot,
           h.hore_debasnet, h.hore_deimpanu, h.hore_deimptri
    from hoja_resumen h join contribuyente c on c.contri_n_consis = h.pers_p_incodper
    where h.pers_p_incodper = $1
    order by h.anio_p_chcodano desc
$$;

create view v_pred_unic_puxhr as
select h.hore_p_incodhoj, h.anio_p_chcodano, c.contri_n_consis as codigopersona, c.contri_t_nomcom as nombrepersona,
       c.direcc_t_dircon as direccionpersona, h.hore_chfecrec, h.hore_chnumdec, 1 as mode_p_incodmot, h.mode_chdesmot,
       h.hore_debasnet as hore_debasbru, 0.00 as hore_devalinc, 0.00 as hore_devaldec, h.hore_debasnet, h.hore_deimpanu,
       h.hore_deimptri, '0.2%'::text as hore_chtasapl, p.prun_p_incodpre, p.pred_p_incodpre, 'URBANO'::text as pred_chtippre,
       p.direcciondelpredio, 1 as copr_p_incodcon, 'PROPIETARIO ÚNICO'::text as copr_chdescon, 100.00 as prun_deporcon,
       1 as espr_p_incodest, 'TERMINADO'::text as espr_chdesest, ''::text as prun_chubipar,
       1 as usos_p_incoduso, p.usos_chdesuso, 1 as uses_p_incoduso, p.usos_chdesuso as uses_chdesuso,
       1 as tipr_p_incodtip, 'CASA HABITACIÓN'::text as tipr_chdestip, 1 as tiaf_p_incodafe, 'AFECTO'::text as tiaf_chdesafe,
       p.prun_chfecadq, 0.00 as prun_dehtcpro, 0.00 as prun_dehtcotr, 0.00 as prun_dehttota,
       p.prun_deareter, p.prun_dearecom, p.prun_deareter as prun_dearetco, p.prun_devalara, p.prun_detotter, p.prun_detotcon,
       0.00 as prun_detotins, p.prun_detotter + p.prun_detotcon as prun_detotnet, 0.00 as prun_detotinc, 0.00 as prun_detotdct,
       p.prun_detotter + p.prun_detotcon as prun_detotava, 0.00 as prun_deexopar, 0.00 as prun_deexotot,
       p.prun_detotter + p.prun_detotcon as prun_debasimp, ''::text as prun_chlegexo, ''::text as prun_chexpexo,
       ''::text as prun_chresexo, ''::text as prun_chiniexo, ''::text as prun_chfinexo, p.prun_innumpis,
       'ACTIVO'::text as prun_chestpru, ''::text as prun_chfectra, h.anio_p_chcodano as prun_chanioprd, ''::text as prun_chfecarb,
       '28/02/' || h.anio_p_chcodano as fecven01, '31/05/' || h.anio_p_chcodano as fecven02,
       '31/08/' || h.anio_p_chcodano as fecven03, '30/11/' || h.anio_p_chcodano as fecven04,
       8.50 as gngasadmin, 0.00 as prun_dearecomdec, 0.00 as prun_deareterdec, 100.00 as prun_dearecompor,
       100.00 as prun_deareterpor, ''::text as prun_chfecbaj, ''::text as prun_chdocdec, p.prun_dearecom as prun_deareocu,
       1 as mode_p_incodmot_pu, h.mode_chdesmot as motivopu, 1 as titr_incodtitr, c.tipo_doc as tido_chdestid,
       ''::text as redo_chnumred,
       to_char(round(h.hore_deimptri / 4, 2), 'FM999990.00') as cuota1, to_char(round(h.hore_deimptri / 4, 2), 'FM999990.00') as cuota2,
       to_char(round(h.hore_deimptri / 4, 2), 'FM999990.00') as cuota3,
       to_char(h.hore_deimptri - 3 * round(h.hore_deimptri / 4, 2), 'FM999990.00') as cuota4,
       case when c.tipo_doc = 'RUC' then 'JURÍDICA' else 'NATURAL' end as tipopersona, ''::text as nomconyuge,
       ''::text as docconyuge, ''::text as telfijo, ''::text as telmovil, ''::text as email, ''::text as nomreprlegal,
       ''::text as docreprlegal, ''::text as estcivil, 'CERCADO'::text as distrito
from predio_unico p
join hoja_resumen h on h.hore_p_incodhoj = p.hore_p_incodhoj
join contribuyente c on c.contri_n_consis = h.pers_p_incodper;

create function s_s_m_pred_unic_puxhr(ihore_p_incodhoj integer)
returns setof v_pred_unic_puxhr language sql stable as $$
    select * from v_pred_unic_puxhr v where v.hore_p_incodhoj = $1 order by v.prun_p_incodpre
$$;

insert into hoja_resumen values
    (3001, (extract(year from current_date)::int - 1)::text, 1001, '10/02/' || (extract(year from current_date)::int - 1),
     'DJ-0451', 'DECLARACIÓN ANUAL', 96000.00, 480.00, 500.00),
    (3002, extract(year from current_date)::text, 1001, '12/02/' || extract(year from current_date),
     'DJ-0872', 'ACTUALIZACIÓN DE VALORES', 112000.00, 560.00, 560.00),
    (3003, extract(year from current_date)::text, 1002, '05/02/' || extract(year from current_date),
     'DJ-0901', 'DECLARACIÓN ANUAL', 640000.00, 1280.00, 1280.00),
    (3004, extract(year from current_date)::text, 1003, '20/03/' || extract(year from current_date),
     'DJ-0955', 'DECLARACIÓN ANUAL', 72000.00, 360.00, 360.00);

insert into predio_unico values
    (4001, 3001, 501, 'Av. Los Próceres 123', 'CASA HABITACIÓN', '14/06/2010', 160.00, 120.00, 300.00, 48000.00, 48000.00, 2),
    (4002, 3002, 501, 'Av. Los Próceres 123', 'CASA HABITACIÓN', '14/06/2010', 160.00, 140.00, 320.00, 51200.00, 52800.00, 2),
    (4003, 3002, 504, 'Jr. Ayacucho 88 - Cochera', 'COCHERA', '02/09/2018', 15.00, 15.00, 320.00, 4800.00, 3200.00, 1),
    (4004, 3003, 502, 'Jr. Junín 456', 'COMERCIO', '01/03/2005', 400.00, 380.00, 800.00, 320000.00, 320000.00, 3),
    (4005, 3004, 503, 'Calle Lima 789', 'CASA HABITACIÓN', '19/11/1999', 150.00, 100.00, 240.00, 36000.00, 36000.00, 1);

-- ---------- fees (tasas) ----------

create table tasa (
    tasa_n_codigo   integer primary key,
    anofis_n_codigo integer not null,
    proces_n_codigo integer not null,
    clapre_n_codigo integer not null,
    tasa_t_destas   text not null,
    tasa_d_valtas   numeric(12,2) not null,
    tasa_f_activo   integer not null
);

-- The active fees; each filter applies only when given (the description as a case-insensitive part).
create function proc_tg_tasa_listar(anofis_n_codigo integer default null, tasa_n_codigo integer default null,
                                    tasa_t_destas text default null)
returns setof tasa language sql stable as $$
    select * from tasa t
    where t.tasa_f_activo = 1
      and ($1 is null or t.anofis_n_codigo = $1)
      and ($2 is null or t.tasa_n_codigo = $2)
      and ($3 is null or t.tasa_t_destas ilike '%' || $3 || '%')
    order by t.tasa_n_codigo
$$;

insert into tasa values
    (201, extract(year from current_date)::int, 1, 1, 'Constancia de No Adeudo', 15.50, 1),
    (202, extract(year from current_date)::int, 1, 1, 'Certificado de Numeración', 32.00, 1),
    (203, extract(year from current_date)::int, 2, 1, 'Duplicado de Recibo de Pago', 5.00, 1),
    (204, extract(year from current_date)::int, 3, 2, 'Licencia de Funcionamiento', 120.00, 1),
    (205, extract(year from current_date)::int, 1, 1, 'Constancia de Posesión', 48.00, 0);

-- ---------- cash desk: cashiers, openings, payments ----------

create table caja_usuario (
    cajusu_n_codigo integer primary key,
    usuari_n_codigo integer not null,
    usuari_t_codusu text not null,
    caja_t_descaj   text not null
);

create table caja_apertura (
    caapci_n_codigo serial primary key,
    cajusu_n_codigo integer not null references caja_usuario,
    caapci_f_activo text not null,
    caapci_t_fecape date not null
);

create function proc_tg_caja_apertura_cierre_listar_x_cajausuario(cajusu_n_codigo integer, desde date, hasta date)
returns table (caapci_n_codigo integer, cajusu_n_codigo integer, caapci_f_activo text, caapci_t_fecape text)
language sql stable as $$
    select a.caapci_n_codigo, a.cajusu_n_codigo, a.caapci_f_activo, to_char(a.caapci_t_fecape, 'YYYYMMDD')
    from caja_apertura a
    where a.cajusu_n_codigo = $1 and a.caapci_t_fecape between $2 and $3
$$;

create table pago (
    pago_n_codigo   integer primary key,
    pago_n_numope   integer not null,
    pago_n_numcom   integer not null,
    accion          integer not null,
    contri_n_consis integer not null references contribuyente,
    cajusu_n_codigo integer not null references caja_usuario,
    caapci_n_codigo integer not null,
    pagtip_n_codigo integer not null,
    pagtar_n_codigo integer not null,
    pago_t_numdoc   text not null,
    pago_d_montot   numeric(12,2) not null,
    pago_t_estado   text not null,
    pago_t_observ   text not null,
    pago_t_fecpag   text not null,
    pago_t_horpag   text not null
);

create table pago_detalle (
    pago_n_codigo   integer not null references pago,
    cuenta_n_codigo integer references cuenta,
    tasa_n_codigo   integer references tasa,
    cuedet_d_insolu numeric(12,2) not null,
    cuedet_d_emisio numeric(12,2) not null,
    cuedet_d_reajus numeric(12,2) not null,
    cuedet_d_intacu numeric(12,2) not null,
    cuedet_d_intere numeric(12,2) not null,
    cuedet_d_otros  numeric(12,2) not null,
    cuedet_d_descue numeric(12,2) not null,
    cuedet_d_total  numeric(12,2) not null,
    cuedet_d_preuni numeric(12,2) not null,
    cuedet_n_cantsa integer not null,
    cuedet_t_horpag text not null
);

-- Amounts in @CUENTA_DETALLE come as text in the site's culture.
create function num(valor text) returns numeric language sql immutable as $$
    select coalesce(nullif(replace(valor, ',', '.'), '')::numeric, 0)
$$;

-- The payment, in one transaction: the payment, a detail row per row of @CUENTA_DETALLE (JSON, one object per
-- row keyed by column number: 1 CUENTA_N_CODIGO, 2 TASA_N_CODIGO, 3 CUESIT_N_CODIGO, 4 CUEDET_D_INSOLU,
-- 5 _EMISIO, 6 _REAJUS, 7 _INTACU, 8 _INTERE, 9 _OTROS, 10 _DESCUE, 11 _TOTAL, 12 _PREUNI, 13 CUEDET_N_CANTSA,
-- 14 CUEDET_T_OBSCTA, 15-20 the discounts, 21 DESMAS, 22 CUEEST, 23 CUMOES, 24 CUEDET_T_HORPAG); each account
-- named there is marked paid. Returns the new payment's code.
create function proc_tran_realizar_pago_web(accion integer, contri_n_consis integer, cajusu_n_codigo integer,
    caapci_n_codigo integer, pagtip_n_codigo integer, entban_n_codigo integer, pagtar_n_codigo integer, pago_t_estado text,
    pago_t_numdoc text, pago_d_montot numeric, empage_n_codigo integer, pago_t_hostna text, pago_t_iphost text,
    pago_t_machos text, pago_t_observ text, cuenta_detalle json, fecha_proyeccion text)
returns integer language plpgsql as $$
declare
    codigo integer;
    operacion integer;
begin
    lock table pago in exclusive mode;
    select coalesce(max(p.pago_n_codigo), 0) + 1, coalesce(max(p.pago_n_numope), 800000) + 1
      into codigo, operacion from pago p;
    insert into pago values (codigo, operacion,
        (select coalesce(max(p.pago_n_numcom), 0) + 1 from pago p where p.cajusu_n_codigo = $3),
        $1, $2, $3, $4, $5, $7, $9, $10, $8, $15, to_char(now(), 'YYYYMMDD'), to_char(now(), 'HH24:MI:SS'));
    insert into pago_detalle
    select codigo, nullif((r->>'1')::int, 0), nullif((r->>'2')::int, 0), num(r->>'4'), num(r->>'5'), num(r->>'6'),
           num(r->>'7'), num(r->>'8'), num(r->>'9'), num(r->>'10'), num(r->>'11'), num(r->>'12'), num(r->>'13')::int,
           coalesce(r->>'24', '')
    from json_array_elements(cuenta_detalle) r;
    update cuenta c set cueest_n_codigo = 2, cuesit_n_codigo = 2, num_operac = operacion,
                        cuenta_t_fecpag = to_char(now(), 'DD/MM/YYYY')
    where c.cuenta_n_codigo in (select d.cuenta_n_codigo from pago_detalle d where d.pago_n_codigo = codigo)
      and c.contri_n_consis = $2;
    return codigo;
end
$$;

-- The detail lines of a payment.
create function proc_rpt_pago_caja(pago_n_codigo integer)
returns table (contri_n_consis integer, contri_t_nomcom text, direcc_t_dircon text, predio_n_codigo integer,
    direcc_t_dirpre text, trimun_t_nomtri text, anofis_n_codigo integer, cuenta_t_period text, pago_t_numcom text,
    cuedet_d_insolu numeric, cuedet_d_emisio numeric, cuedet_d_reajus numeric, cuedet_d_intacu numeric,
    cuedet_d_intere numeric, cuedet_d_otros numeric, cuedet_d_descue numeric, cuedet_d_total numeric,
    usuari_n_codigo integer, usuari_t_codusu text, cuedet_t_fecpag text, cuedet_t_horpag text, prehis_n_codigo integer,
    trimun_t_nomgru text, trimun_t_abrgru text, pago_n_numope integer, tasa_t_destas text, ccodser integer,
    cuedet_d_preuni numeric, cuedet_n_cantsa integer, pago_t_observ text, pago_t_fecpag text, pago_t_horpag text,
    pago_t_numdoc text)
language sql stable as $$
    select p.contri_n_consis, ct.contri_t_nomcom, ct.direcc_t_dircon, coalesce(c.predio_n_codigo, 0),
           coalesce(pr.direcc_t_dirpre, ''), coalesce(t.trimun_t_nomtri, ta.tasa_t_destas),
           coalesce(c.anofis_n_codigo, ta.anofis_n_codigo), coalesce(c.cuenta_t_period, ''), lpad(p.pago_n_numcom::text, 7, '0'),
           d.cuedet_d_insolu, d.cuedet_d_emisio, d.cuedet_d_reajus, d.cuedet_d_intacu, d.cuedet_d_intere, d.cuedet_d_otros,
           d.cuedet_d_descue, d.cuedet_d_total, u.usuari_n_codigo, u.usuari_t_codusu, p.pago_t_fecpag, d.cuedet_t_horpag,
           coalesce(c.predio_n_codigo, 0), coalesce(t.trimun_t_nomgru, 'TASAS'), coalesce(t.trimun_t_abrgru, 'TAS'),
           p.pago_n_numope, coalesce(ta.tasa_t_destas, ''), coalesce(ta.proces_n_codigo, 0), d.cuedet_d_preuni,
           d.cuedet_n_cantsa, p.pago_t_observ, p.pago_t_fecpag, p.pago_t_horpag, p.pago_t_numdoc
    from pago p
    join pago_detalle d on d.pago_n_codigo = p.pago_n_codigo
    join contribuyente ct on ct.contri_n_consis = p.contri_n_consis
    join caja_usuario u on u.cajusu_n_codigo = p.cajusu_n_codigo
    left join cuenta c on c.cuenta_n_codigo = d.cuenta_n_codigo
    left join tributo t on t.trimun_n_codigo = c.trimun_n_codigo
    left join predio pr on pr.predio_n_codigo = c.predio_n_codigo
    left join tasa ta on ta.tasa_n_codigo = d.tasa_n_codigo
    where p.pago_n_codigo = $1
    order by c.anofis_n_codigo, c.cuenta_t_period, c.trimun_n_codigo
$$;

-- The taxpayer's payments, one row each.
create function proc_consultar_recibo_caja_contribuyente_web(contri_n_consis integer)
returns table (pago_n_codigo integer, pago_n_numope integer, pago_n_numcom integer, contri_n_consis text,
    contribuyente text, pago_t_fecpag text, pago_t_horpag text, estado text, pago_d_montot numeric, estupa boolean,
    usuari_t_codusu text, caja_t_descaj text, concepto text, pagtip_t_destip text)
language sql stable as $$
    select p.pago_n_codigo, p.pago_n_numope, p.pago_n_numcom, p.contri_n_consis::text, c.contri_t_nomcom,
           p.pago_t_fecpag, p.pago_t_horpag, case when p.pago_t_estado = 'A' then 'ACTIVO' else 'ANULADO' end,
           p.pago_d_montot, p.accion = 2, u.usuari_t_codusu, u.caja_t_descaj,
           (select string_agg(distinct coalesce(t.trimun_t_nomtri, ta.tasa_t_destas), ', ')
            from pago_detalle d left join cuenta cu on cu.cuenta_n_codigo = d.cuenta_n_codigo
            left join tributo t on t.trimun_n_codigo = cu.trimun_n_codigo
            left join tasa ta on ta.tasa_n_codigo = d.tasa_n_codigo
            where d.pago_n_codigo = p.pago_n_codigo),
           case p.pagtip_n_codigo when 3 then 'TARJETA' else 'EFECTIVO' end
    from pago p
    join contribuyente c on c.contri_n_consis = p.contri_n_consis
    join caja_usuario u on u.cajusu_n_codigo = p.cajusu_n_codigo
    where p.contri_n_consis = $1
    order by p.pago_n_codigo desc
$$;

-- The online cashier (user CAJAONLINE, number = the setting CodigoUsuario) and a counter cashier;
-- the online cash box is opened on the day the database is loaded.
insert into caja_usuario values (99, 990, 'CAJAONLINE', 'CAJA VIRTUAL'), (10, 100, 'CAJERO01', 'CAJA 01 - PALACIO');
insert into caja_apertura (cajusu_n_codigo, caapci_f_activo, caapci_t_fecape) values
    (99, '1', current_date), (10, '0', current_date - 30);

-- Earlier payments of taxpayer 1001: the paid predial of two years ago online, arbitrios at the counter.
insert into pago values
    (1, 800001, 1, 1, 1001, 99, 1, 3, 0, '411111******1111', 0, 'A', 'Pago realizado por la web',
     to_char(current_date - 400, 'YYYYMMDD'), '10:15:00'),
    (2, 800002, 1, 1, 1001, 10, 2, 1, 0, '', 0, 'A', 'Pago en ventanilla', to_char(current_date - 380, 'YYYYMMDD'), '11:40:00');
insert into pago_detalle
select case when c.trimun_n_codigo = 1 then 1 else 2 end, c.cuenta_n_codigo, null, c.cuenta_d_insolu, c.cuenta_d_emisio,
       c.cuenta_d_reajus, 0, c.cuenta_d_intere, 0, 0, c.cuenta_d_insolu + c.cuenta_d_emisio + c.cuenta_d_reajus + c.cuenta_d_intere,
       0, 0, '10:15'
from cuenta c
where c.contri_n_consis = 1001 and c.cuesit_n_codigo = 2
  and c.anofis_n_codigo = extract(year from current_date)::int - case when c.trimun_n_codigo = 1 then 3 else 2 end;
update pago p set pago_d_montot = (select sum(d.cuedet_d_total) from pago_detalle d where d.pago_n_codigo = p.pago_n_codigo);
