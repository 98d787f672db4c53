-- Accounts of the account service (006), read also by the authentication module (005) under the
-- ad and storage services' DSN. Procedures follow the SQL Server stand-in's convention
-- (stubs/SqlServer/Program.cs): inputs by name, return_value is the return status.
-- Return codes: 0 success, 1 unknown user or wrong password, 2 user name taken, 3 no such session.
create table accounts (
	username text primary key,
	password text not null,
	email text,
	preferredlanguageid text,
	languageid text,
	sessionkey uuid
);

create function login(username text, password text) returns table(return_value int, key uuid) as $$
	update accounts a set sessionkey = gen_random_uuid()
		where a.username = login.username and a.password = login.password;
	select case when count(*) = 0 then 1 else 0 end, max(a.sessionkey::text)::uuid from accounts a
		where a.username = login.username and a.password = login.password;
$$ language sql;

create function logout(username text, key text) returns table(return_value int) as $$
	with ended as (
		update accounts a set sessionkey = null
			where a.username = logout.username and a.sessionkey::text = lower(logout.key)
			returning 1)
	select case when count(*) = 0 then 3 else 0 end from ended;
$$ language sql;

create function createaccount(username text, password text, email text, preferredlanguageid text, languageid text)
	returns table(return_value int) as $$
	with created as (
		insert into accounts (username, password, email, preferredlanguageid, languageid)
			values (username, password, email, preferredlanguageid, languageid)
			on conflict do nothing returning 1)
	select case when count(*) = 0 then 2 else 0 end from created;
$$ language sql;

create function getattributes(username text) returns table(name text, value text) as $$
	select 'Key', a.sessionkey::text from accounts a where a.username = getattributes.username and a.sessionkey is not null
	union all select 'Email', coalesce(a.email, '') from accounts a where a.username = getattributes.username
	union all select 'PreferredLanguageId', coalesce(a.preferredlanguageid, '1033') from accounts a where a.username = getattributes.username;
$$ language sql;
