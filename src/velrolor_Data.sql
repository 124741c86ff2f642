create table type (typeid int primary key, name nvarchar(50) not null);
create table kala (kalaid integer primary key autoincrement, name nvarchar(50) not null, kalasize int not null, gheymat int not null, type int not null references type(typeid));
insert into type (typeid, name) values (1, 'پوشاک'), (2, 'کفش'), (3, 'لوازم خانگی');
