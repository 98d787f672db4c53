-- The storage service's tables, procedures and error table. Procedures follow the SQL Server
-- stand-in's convention (stubs/SqlServer/Program.cs): inputs by name, output parameters and
-- return_value as columns, the other columns as result rows.
-- A path is kept without leading or trailing "\" ("Docs\Letters"); the root folder is "". Paths
-- may reach the procedures with a leading "\", with "/" (Mono's Path on the service) or as "\".
-- Return codes: 0 success; 1 no storage; 2 storage already there; 3 no such folder; 4 no such file;
-- 5 name taken; 6 over the storage limit; 7 no such chunk.
create table storages (
	username text primary key,
	languageid int,
	storagelimit bigint not null,
	email text
);

create table folders (
	id serial primary key,
	username text not null references storages on delete cascade,
	path text not null,
	unique (username, path)
);

create table files (
	id serial primary key,
	folderid int not null references folders on delete cascade,
	name text not null,
	size bigint not null,
	tcpip text,
	chunkcount int not null,
	unique (folderid, name)
);

create table chunks (
	fileid int not null references files on delete cascade,
	sequence int not null,
	data bytea not null,
	primary key (fileid, sequence)
);

create table errors (
	code int primary key,
	type int not null,
	description text not null
);

insert into errors values
	(1, 1, 'The user has no storage.'),
	(2, 1, 'The user already has a storage.'),
	(3, 1, 'The folder does not exist.'),
	(4, 1, 'The file does not exist.'),
	(5, 1, 'A folder or file with that name already exists.'),
	(6, 1, 'The storage limit would be exceeded.'),
	(7, 1, 'The chunk does not exist.'),
	(9100, 1, 'A path cannot contain two slashes in a row.'),
	(9110, 1, 'A file or folder name cannot contain slashes.'),
	(9120, 1, 'The name contains invalid characters.'),
	(9140, 2, 'An unexpected error occurred.'),
	(9160, 1, 'The path is too long.'),
	(9180, 1, 'The name cannot be empty.'),
	(9200, 1, 'A folder cannot be copied or moved into itself or its subfolders.');

create function storagepath(p text) returns text as $$
	select trim(both '\' from replace(coalesce(p, ''), '/', '\'));
$$ language sql immutable;

create function parentpath(p text) returns text as $$
	select regexp_replace(p, '\\?[^\\]*$', '');
$$ language sql immutable;

create function leafname(p text) returns text as $$
	select regexp_replace(p, '^.*\\', '');
$$ language sql immutable;

create function joinpath(parent text, name text) returns text as $$
	select case when parent = '' then name else parent || '\' || name end;
$$ language sql immutable;

create function insubtree(p text, top text) returns boolean as $$
	select top = '' or p = top or left(p, length(top) + 1) = top || '\';
$$ language sql immutable;

create function findfolder(username text, path text) returns int as $$
	select f.id from folders f where f.username = findfolder.username and f.path = storagepath(findfolder.path);
$$ language sql stable;

create function findfile(username text, path text) returns int as $$
	select fi.id from files fi join folders f on f.id = fi.folderid
		where f.username = findfile.username and f.path = parentpath(storagepath(findfile.path))
			and fi.name = leafname(storagepath(findfile.path));
$$ language sql stable;

-- True when a folder or file called name stands in the folder at path.
create function nametaken(username text, path text, name text) returns boolean as $$
	select exists (select 1 from folders f where f.username = nametaken.username and f.path = joinpath(nametaken.path, nametaken.name))
		or exists (select 1 from files fi join folders f on f.id = fi.folderid
			where f.username = nametaken.username and f.path = nametaken.path and fi.name = nametaken.name);
$$ language sql stable;

-- Whether size more bytes fit in the user's storage.
create function fits(username text, size bigint) returns boolean as $$
	select coalesce(sum(fi.size), 0) + fits.size <= (select s.storagelimit from storages s where s.username = fits.username)
		from files fi join folders f on f.id = fi.folderid where f.username = fits.username;
$$ language sql stable;

create function insertstorage(username text, languageid int, "limit" bigint, email text) returns table(return_value int) as $$
#variable_conflict use_variable
begin
	if exists (select 1 from storages s where s.username = username) then
		return query select 2;
		return;
	end if;
	insert into storages values (username, languageid, "limit", email);
	insert into folders (username, path) values (username, '');
	return query select 0;
end $$ language plpgsql;

create function deletestorage(username text) returns table(return_value int) as $$
#variable_conflict use_variable
begin
	delete from storages s where s.username = username;
	return query select case when found then 0 else 1 end;
end $$ language plpgsql;

create function insertfolder(username text, path text, foldername text) returns table(return_value int) as $$
#variable_conflict use_variable
declare
	parent text := storagepath(path);
begin
	if not exists (select 1 from storages s where s.username = username) then
		return query select 1;
	elsif findfolder(username, parent) is null then
		return query select 3;
	elsif nametaken(username, parent, foldername) then
		return query select 5;
	else
		insert into folders (username, path) values (username, joinpath(parent, foldername));
		return query select 0;
	end if;
end $$ language plpgsql;

create function deletefolder(username text, path text) returns table(return_value int) as $$
#variable_conflict use_variable
declare
	top text := storagepath(path);
begin
	if top = '' or findfolder(username, top) is null then
		return query select 3;
		return;
	end if;
	delete from folders f where f.username = username and insubtree(f.path, top);
	return query select 0;
end $$ language plpgsql;

create function renamefolder(username text, path text, foldername text) returns table(return_value int) as $$
#variable_conflict use_variable
declare
	top text := storagepath(path);
	renamed text := joinpath(parentpath(storagepath(path)), foldername);
begin
	if top = '' or findfolder(username, top) is null then
		return query select 3;
	elsif nametaken(username, parentpath(top), foldername) then
		return query select 5;
	else
		update folders f set path = renamed || substr(f.path, length(top) + 1)
			where f.username = username and insubtree(f.path, top);
		return query select 0;
	end if;
end $$ language plpgsql;

-- Copies a file under a new name into a folder, replacing a file of that name there.
create function copyfileinto(username text, fileid int, folderid int, name text) returns int as $$
#variable_conflict use_variable
declare
	copied int;
	source files%rowtype;
begin
	select * into source from files fi where fi.id = fileid;
	if exists (select 1 from files fi where fi.id = fileid and fi.folderid = folderid and fi.name = name) then
		return 0;
	end if;
	if exists (select 1 from folders f where f.id = folderid and exists (select 1 from folders c
			where c.username = username and c.path = joinpath(f.path, name))) then
		return 5;
	end if;
	if not fits(username, source.size - coalesce((select fi.size from files fi
			where fi.folderid = folderid and fi.name = name), 0)) then
		return 6;
	end if;
	delete from files fi where fi.folderid = folderid and fi.name = name;
	insert into files (folderid, name, size, tcpip, chunkcount)
		values (folderid, name, source.size, source.tcpip, source.chunkcount) returning id into copied;
	insert into chunks select copied, c.sequence, c.data from chunks c where c.fileid = source.id;
	return 0;
end $$ language plpgsql;

create function copyfolder(username text, source text, destination text) returns table(return_value int) as $$
#variable_conflict use_variable
declare
	top text := storagepath(source);
	target text := joinpath(storagepath(destination), leafname(storagepath(source)));
	folder folders%rowtype;
	copied int;
begin
	if top = '' or findfolder(username, top) is null or findfolder(username, destination) is null then
		return query select 3;
		return;
	end if;
	if target = top then
		return query select 5;
		return;
	end if;
	if not fits(username, (select coalesce(sum(fi.size), 0) from files fi join folders f on f.id = fi.folderid
			where f.username = username and insubtree(f.path, top))::bigint) then
		return query select 6;
		return;
	end if;
	delete from folders f where f.username = username and insubtree(f.path, target);
	for folder in select * from folders f where f.username = username and insubtree(f.path, top) order by f.path loop
		insert into folders (username, path) values (username, target || substr(folder.path, length(top) + 1))
			returning id into copied;
		perform copyfileinto(username, fi.id, copied, fi.name) from files fi where fi.folderid = folder.id;
	end loop;
	return query select 0;
end $$ language plpgsql;

create function movefolder(username text, source text, destination text) returns table(return_value int) as $$
#variable_conflict use_variable
declare
	top text := storagepath(source);
	target text := joinpath(storagepath(destination), leafname(storagepath(source)));
begin
	if top = '' or findfolder(username, top) is null or findfolder(username, destination) is null then
		return query select 3;
		return;
	end if;
	if target <> top then
		delete from folders f where f.username = username and insubtree(f.path, target);
		update folders f set path = target || substr(f.path, length(top) + 1)
			where f.username = username and insubtree(f.path, top);
	end if;
	return query select 0;
end $$ language plpgsql;

create function insertfile(username text, path text, filename text, size bigint, tcpip text, chunkcount int)
	returns table(return_value int, fileid int) as $$
#variable_conflict use_variable
declare
	folder int := findfolder(username, path);
	added int;
begin
	if not exists (select 1 from storages s where s.username = username) then
		return query select 1, null::int;
	elsif folder is null then
		return query select 3, null::int;
	elsif exists (select 1 from folders f where f.username = username and f.path = joinpath(storagepath(path), filename)) then
		return query select 5, null::int;
	elsif not fits(username, size - coalesce((select fi.size from files fi where fi.folderid = folder and fi.name = filename), 0)) then
		return query select 6, null::int;
	else
		delete from files fi where fi.folderid = folder and fi.name = filename;
		insert into files (folderid, name, size, tcpip, chunkcount) values (folder, filename, size, tcpip, chunkcount)
			returning id into added;
		return query select 0, added;
	end if;
end $$ language plpgsql;

create function insertchunk(username text, fileid int, sequence int, data bytea) returns table(return_value int, count int) as $$
#variable_conflict use_variable
declare
	file files%rowtype;
begin
	select fi.* into file from files fi join folders f on f.id = fi.folderid where fi.id = fileid and f.username = username;
	if not found then
		return query select 4, null::int;
	elsif sequence < 1 or sequence > file.chunkcount then
		return query select 7, null::int;
	else
		insert into chunks values (fileid, sequence, coalesce(data, ''::bytea))
			on conflict on constraint chunks_pkey do update set data = excluded.data;
		return query select 0, file.chunkcount - (select count(*) from chunks c where c.fileid = fileid)::int;
	end if;
end $$ language plpgsql;

create function getfile(username text, path text) returns table(return_value int, "Id" int, "Size" bigint, "ChunkCount" int) as $$
	select 0, fi.id, fi.size, fi.chunkcount from files fi where fi.id = findfile(username, path)
	union all select 4, null, null, null where findfile(username, path) is null;
$$ language sql stable;

create function getchunk(username text, fileid int, lowsequence int, highsequence int) returns table(return_value int, data bytea) as $$
#variable_conflict use_variable
begin
	if not exists (select 1 from files fi join folders f on f.id = fi.folderid where fi.id = fileid and f.username = username) then
		return query select 4, null::bytea;
	else
		return query select 0, coalesce(string_agg(c.data, ''::bytea order by c.sequence), ''::bytea) from chunks c
			where c.fileid = fileid and c.sequence between lowsequence and highsequence;
	end if;
end $$ language plpgsql;

create function renamefile(username text, path text, filename text) returns table(return_value int) as $$
#variable_conflict use_variable
declare
	file int := findfile(username, path);
begin
	if file is null then
		return query select 4;
	elsif nametaken(username, parentpath(storagepath(path)), filename) then
		return query select 5;
	else
		update files fi set name = filename where fi.id = file;
		return query select 0;
	end if;
end $$ language plpgsql;

create function deletefile(username text, path text) returns table(return_value int) as $$
#variable_conflict use_variable
begin
	delete from files fi where fi.id = findfile(username, path);
	return query select case when found then 0 else 4 end;
end $$ language plpgsql;

create function copyfile(username text, source text, destination text, filename text) returns table(return_value int) as $$
#variable_conflict use_variable
begin
	if findfile(username, source) is null then
		return query select 4;
	elsif findfolder(username, destination) is null then
		return query select 3;
	else
		return query select copyfileinto(username, findfile(username, source), findfolder(username, destination), filename);
	end if;
end $$ language plpgsql;

create function copyfiletofolder(username text, source text, destination text) returns table(return_value int) as $$
	select * from copyfile(username, source, destination, leafname(storagepath(source)));
$$ language sql;

create function movefile(username text, source text, destination text) returns table(return_value int) as $$
#variable_conflict use_variable
declare
	file int := findfile(username, source);
	folder int := findfolder(username, destination);
	name text := leafname(storagepath(source));
begin
	if file is null then
		return query select 4;
	elsif folder is null then
		return query select 3;
	elsif exists (select 1 from folders f where f.username = username and f.path = joinpath(storagepath(destination), name)) then
		return query select 5;
	else
		delete from files fi where fi.folderid = folder and fi.name = name and fi.id <> file;
		update files fi set folderid = folder where fi.id = file;
		return query select 0;
	end if;
end $$ language plpgsql;

-- One <Storage> element holding a Folder element per folder (the root's Name is "" and it has no
-- ParentId) and a File element per file, as ColdStorageDataSet reads them.
create function getstoragehierarchy(username text) returns table(return_value int, hierarchy text) as $$
	select case when exists (select 1 from storages s where s.username = getstoragehierarchy.username) then 0 else 1 end,
		xmlelement(name "Storage",
			(select xmlagg(xmlelement(name "Folder", xmlattributes(f.id as "Id", p.id as "ParentId", leafname(f.path) as "Name"))
				order by f.path)
				from folders f left join folders p on p.username = f.username and f.path <> '' and p.path = parentpath(f.path)
				where f.username = getstoragehierarchy.username),
			(select xmlagg(xmlelement(name "File", xmlattributes(fi.id as "Id", fi.folderid as "FolderId", fi.name as "Name", fi.size as "Size"))
				order by fi.name)
				from files fi join folders f on f.id = fi.folderid where f.username = getstoragehierarchy.username))::text;
$$ language sql stable;

create function geterror(username text, errorcode int) returns table(error text) as $$
	select xmlelement(name "Error", xmlattributes(e.type as "Type", e.description as "Description"))::text
		from errors e where e.code = errorcode;
$$ language sql stable;
