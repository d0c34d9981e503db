-- db/schema.sql: the databases and tables of the school's SQL servers that the game talks to
-- (qdb, imtstore, userstore, engcamp on MySQL; imtmssql on MS SQL), as MariaDB stands in for them.
-- Only the columns that src/*.cs reads or writes. Safe to load more than once.

CREATE DATABASE IF NOT EXISTS qdb CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS imtstore CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS userstore CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS engcamp CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS imtmssql CHARACTER SET utf8mb4;

-- Books: maincontroll.GetBookCodelist, ShowBookCo.
CREATE TABLE IF NOT EXISTS qdb.bookcode (
  idx INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  BookName VARCHAR(200),
  category VARCHAR(100),
  SchooTopID VARCHAR(50),
  Tcnt INT DEFAULT 0
);

-- Questions of a book: fbsavebookdata.SaveBookQxcc, csBookFilehandle, Qcontroller, qword.
CREATE TABLE IF NOT EXISTS qdb.bookdata (
  idx INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  bookcode INT,
  NameIndex VARCHAR(200),
  Qtype INT DEFAULT 0,
  Que TEXT,
  Ans TEXT,
  img VARCHAR(255),
  snd VARCHAR(255),
  vdo VARCHAR(255),
  QExplain TEXT
);

-- Wrong-answer notes: csOdab.ServerSaveOdab writes imtstore, csOdab.ReadOdab_FromServer reads imtmssql.
CREATE TABLE IF NOT EXISTS imtstore.odabjson (
  idx INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid VARCHAR(50),
  bookcode INT,
  schootopid VARCHAR(50),
  BookName VARCHAR(200),
  odabdata LONGTEXT,
  nameindex_save LONGTEXT,
  studycnt INT DEFAULT 0,
  regdate DATETIME,
  editdate DATETIME
);

CREATE TABLE IF NOT EXISTS imtmssql.odabjson LIKE imtstore.odabjson;

-- Study results: maincontroll.Save_Result, GetMonthResult.
CREATE TABLE IF NOT EXISTS userstore.result (
  idx INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid VARCHAR(50),
  mark DOUBLE DEFAULT 0,
  studytime DOUBLE DEFAULT 0,
  ctime DATETIME,
  SchooTopID VARCHAR(50),
  ClassName VARCHAR(100),
  OCnt INT DEFAULT 0,
  XCnt INT DEFAULT 0,
  TCnt INT DEFAULT 0,
  getpoint DOUBLE DEFAULT 0,
  BookName VARCHAR(200),
  pg DOUBLE DEFAULT 0,
  bookcode INT,
  NameIndex VARCHAR(200)
);

-- Points and rankings: maincontroll.Read_Mypoint, Read_Ranking_*, SetTotPoint; csTotpoint.
CREATE TABLE IF NOT EXISTS engcamp.user (
  id VARCHAR(50) NOT NULL PRIMARY KEY,
  name VARCHAR(100),
  nick VARCHAR(100),
  power VARCHAR(20),
  academy_idx INT,
  point DOUBLE DEFAULT 0,
  daypoint DOUBLE DEFAULT 0,
  monthpoint DOUBLE DEFAULT 0,
  lemon DOUBLE DEFAULT 0,
  imtpoint DOUBLE DEFAULT 0
);

-- Students of a school: csBookFilehandle.Save_members; points: Qcontroller.GetSql_memPoint.
CREATE TABLE IF NOT EXISTS imtmssql._members_ (
  idx INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  mem_id VARCHAR(50),
  mem_name VARCHAR(100),
  mem_nickname VARCHAR(100),
  SClass VARCHAR(100),
  SchooTopID VARCHAR(50),
  mem_Point DOUBLE DEFAULT 0,
  mem_OnPoint DOUBLE DEFAULT 0
);

-- School to academy: maincontroll.Read_Schoolmem.
CREATE TABLE IF NOT EXISTS imtmssql.School_mem (
  IDx INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SchooTopID VARCHAR(50),
  academy_idx INT
);

-- Study plan: maincontroll.LoadSplan; BookTimelen holds the bookcode to open.
CREATE TABLE IF NOT EXISTS imtmssql.SPlan (
  ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SchoolID VARCHAR(50),
  TextBook VARCHAR(200),
  BookTimelen VARCHAR(50)
);
