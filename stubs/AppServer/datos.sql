-- Stand-in data of the stand-in application server, loaded into its in-memory database at start.
create table USUARIOS (CODIGO text primary key, CLAVE text not null, TIPO text, EMPRESA text);
insert into USUARIOS values ('ADMIN', 'secreto', 'A', '001'), ('CONSULTA', 'lectura', 'C', '002');

create table PROGRAMAS (CODIGO text primary key, RUTA text not null, SALIDAS integer not null default 0);
insert into PROGRAMAS values ('NOMINA', 'C:\Programas\Nomina.exe', 0), ('PERSONAL', 'C:\Programas\Personal.exe', 3);

create table RMT (ID integer primary key, DATOS text);
insert into RMT (DATOS) values ('2026|01|001'), ('2026|02|001');

create table EMPLEADOS (CODIGO integer primary key, NOMBRE text not null, CARGO text);
insert into EMPLEADOS values (1, 'Ana Gomez', 'Analista'), (2, 'Luis Perez', 'Contador'), (3, 'Marta Ruiz', null);
