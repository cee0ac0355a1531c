-- Stand-in for the SQL Server database's cmn_users table, run from the project's root.
CREATE TABLE cmn_users (userid INTEGER PRIMARY KEY, username TEXT, password TEXT, istrusted INTEGER, secureid TEXT);
.import --csv stubs/cmn_users.csv cmn_users
