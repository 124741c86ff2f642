-- kalasize and gheymat are held to what SQL Server's int takes: whole numbers of 32 bits.
create table type (typeid int primary key, name nvarchar(50) not null);
create table kala (kalaid integer primary key autoincrement, name nvarchar(50) not null, kalasize int not null check (kalasize between -2147483648 and 2147483647), gheymat int not null check (gheymat between -2147483648 and 2147483647), type int not null references type(typeid));
insert into type (typeid, name) values (1, 'پوشاک'), (2, 'کفش'), (3, 'لوازم خانگی');
