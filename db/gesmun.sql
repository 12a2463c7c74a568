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
