-- The ad service's tables, procedures and the data its jobs need. Procedures follow the SQL Server
-- stand-in's convention (stubs/SqlServer/Program.cs): inputs by name, output parameters and
-- return_value as columns, the other columns as result rows.
create table categories (
	categoryid int primary key,
	name text not null
);

create table banners (
	bannerid int primary key,
	categoryid int not null references categories,
	text text not null,
	navigateurl text not null
);

create table activeusers (
	userid serial primary key,
	username text not null unique,
	languageid int,
	email text
);

create table usercategories (
	username text not null,
	categoryid int not null references categories,
	primary key (username, categoryid)
);

create table clicks (
	username text not null,
	bannerid int not null references banners,
	clicked timestamp not null default now()
);

create table prints (
	username text not null,
	bannerid int not null references banners,
	count int not null,
	primary key (username, bannerid)
);

insert into categories values (1, 'Books'), (2, 'Music'), (3, 'Travel');
insert into banners values
	(1, 1, 'Read more this winter', 'http://www.books.example/'),
	(2, 1, 'New releases every week', 'http://www.books.example/new'),
	(3, 2, 'Concert tickets', 'http://www.music.example/'),
	(4, 3, 'Fly south for less', 'http://www.travel.example/');

-- A newly activated user gets every category.
create function insertactiveuser(username text, languageid int, email text) returns table(userid int) as $$
	insert into usercategories select insertactiveuser.username, c.categoryid from categories c
		where not exists (select 1 from activeusers a where a.username = insertactiveuser.username);
	insert into activeusers (username, languageid, email) values (username, languageid, email)
		on conflict (username) do update set languageid = excluded.languageid, email = excluded.email;
	select a.userid from activeusers a where a.username = insertactiveuser.username;
$$ language sql;

create function getuserbanners(username text)
	returns table("BannerId" int, "CategoryId" int, "Text" text, "NavigateUrl" text) as $$
	select b.bannerid, b.categoryid, b.text, b.navigateurl from banners b
		join usercategories u on u.categoryid = b.categoryid and u.username = getuserbanners.username
		order by b.bannerid;
$$ language sql;

create function getusercategories(username text) returns table("CategoryId" int, "Name" text, "Selected" int) as $$
	select c.categoryid, c.name, case when u.username is null then 0 else 1 end from categories c
		left join usercategories u on u.categoryid = c.categoryid and u.username = getusercategories.username
		order by c.categoryid;
$$ language sql;

create function reportclick(username text, bannerid int) returns table(return_value int) as $$
	insert into clicks (username, bannerid) values (username, bannerid);
	select 0;
$$ language sql;

create function reportprint(username text, bannerid int, count int) returns table(return_value int) as $$
	insert into prints values (username, bannerid, count)
		on conflict (username, bannerid) do update set count = prints.count + excluded.count;
	select 0;
$$ language sql;

create function insertusercategory(username text, categoryid int) returns table(return_value int) as $$
	insert into usercategories values (username, categoryid) on conflict do nothing;
	select 0;
$$ language sql;

create function deleteusercategory(username text, categoryid int) returns table(return_value int) as $$
	delete from usercategories u where u.username = deleteusercategory.username and u.categoryid = deleteusercategory.categoryid;
	select 0;
$$ language sql;
