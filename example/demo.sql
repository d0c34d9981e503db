-- Rows to try the start with: the school demo, its class 22 and the user demo0900, a book (bookcode 5)
-- whose chapter "Chapter 01" holds a question of each Qtype, and a study plan. Load after db/schema.sql.
DELETE FROM imtmssql._members_; DELETE FROM imtmssql.School_mem; DELETE FROM imtmssql.SPlan;
DELETE FROM engcamp.user; DELETE FROM qdb.bookcode; DELETE FROM qdb.bookdata; DELETE FROM userstore.result;
DELETE FROM imtstore.odabjson; DELETE FROM imtmssql.odabjson;
INSERT INTO imtmssql._members_ (mem_id, mem_name, mem_nickname, SClass, SchooTopID) VALUES
 ('demo0900', '홍길동', 'gildong', '22', 'demo'), ('demo1234', '김민수', 'minsu', '22', 'demo'),
 ('demo1670', '이영희', 'younghee', '22', 'demo'), ('demo5555', '박지성', 'jisung', '23', 'demo');
INSERT INTO imtmssql.School_mem (SchooTopID, academy_idx) VALUES ('demo', 7);
INSERT INTO imtmssql.SPlan (SchoolID, TextBook, BookTimelen) VALUES ('demo0900', 'Demo Words', '5');
INSERT INTO engcamp.user (id, name, nick, power, academy_idx, point, daypoint, monthpoint) VALUES
 ('demo0900', '홍길동', 'gildong', 'student', 7, 1200, 30, 300), ('demo1234', '김민수', 'minsu', 'student', 7, 800, 50, 200);
INSERT INTO qdb.bookcode (idx, BookName, category, SchooTopID, Tcnt) VALUES
 (5, 'Demo Words', 'IMT단어장', 'welvirel', 6), (6, 'Demo School Book', '교과서', 'demo', 0);
INSERT INTO qdb.bookdata (bookcode, NameIndex, Qtype, Que, Ans, img, snd, vdo, QExplain) VALUES
 (5, 'Chapter 01', 0, 'apple', '사과', '', '', '', 'a fruit'),
 (5, 'Chapter 01', 1, 'I have a red apple.', '나는 빨간 사과가 있다', '', '', '', 'have: 가지다'),
 (5, 'Chapter 01', 2, 'Which is a fruit?\n①dog\n②apple\n③car', '2', '', '', '', 'apple is a fruit'),
 (5, 'Chapter 01', 4, '나는 매일 사과를 먹는다', 'I eat apples every day.', '', '', '', 'every day: 매일'),
 (5, 'Chapter 01', 5, 'Type the word for 고양이', 'cat', '', '', '', 'cat: 고양이');
INSERT INTO userstore.result (userid, mark, studytime, ctime, SchooTopID, ClassName, OCnt, XCnt, TCnt, getpoint, BookName, pg, bookcode, NameIndex)
 VALUES ('demo0900', 4, 120, now(), 'demo', '22', 4, 1, 5, 40, 'Demo Words', 0, 5, 'Chapter 01');
