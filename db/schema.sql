-- The stored procedures that CUtility calls, for PostgreSQL (the database here), in schema dbo,
-- which comes first on the database's search path. Loaded by test.sh; safe to load again.
create schema if not exists dbo;
do $$ begin
    execute format('alter database %I set search_path = dbo, public', current_database());
end $$;

-- GetConfigValue: execute pubConfigValueSelDel_sp 'zh-tw','GET_SINGLE_VALUE','CODE'
create table if not exists dbo.pubConfigValue (
    lang  varchar(10) not null,
    code  varchar(50) not null,
    value varchar(255),
    primary key (lang, code)
);

create or replace function dbo.pubConfigValueSelDel_sp(p_lang varchar, p_action varchar, p_code varchar)
returns varchar language sql as $$
    select value from dbo.pubConfigValue
    where p_action = 'GET_SINGLE_VALUE' and lang = p_lang and code = p_code
$$;

-- GetSeqNo: execute GetSeqno_sp NAME adds one to the counter NAME and returns it; '' for an unknown name.
create table if not exists dbo.SeqNo (
    name  varchar(50) primary key,
    seqno int not null default 0
);

create or replace function dbo.GetSeqno_sp(p_name varchar)
returns varchar language plpgsql as $$
declare
    v_seqno varchar;
begin
    update dbo.SeqNo set seqno = seqno + 1 where name = p_name returning seqno::varchar into v_seqno;
    return coalesce(v_seqno, '');
end
$$;
