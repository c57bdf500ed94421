-- Tables and view that the library's SQL reads. Safe to load twice.
create table if not exists vorlage (
    nr integer primary key,
    dateityp text not null,
    applikation text not null
);

create table if not exists dokument (
    dokumentid text primary key,
    vorlagenr integer not null references vorlage(nr),
    inhalt text not null
);

-- A document's macros; Edit_Document runs them in reihenfolge order.
create table if not exists ondoc_macros (
    makro text not null,
    dokumentid text not null,
    reihenfolge integer not null
);

-- A template's macros; run_macros runs them in reihenfolge order.
create table if not exists vorlage_makros (
    makro text not null,
    office_vorlagenr integer not null,
    reihenfolge integer not null
);

create or replace view view_idv_makros as
    select makro, office_vorlagenr, reihenfolge from vorlage_makros;
