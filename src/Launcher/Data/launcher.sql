CREATE TABLE Company (ID INTEGER PRIMARY KEY, Name TEXT, Password TEXT, LauncherName TEXT, CompanyLogo BLOB, SplashImage BLOB);
CREATE TABLE Program (Code TEXT PRIMARY KEY, Abilitation INTEGER, Dll TEXT, Name TEXT, ButtonLogo BLOB);
CREATE TABLE Language (ID INTEGER PRIMARY KEY, Code TEXT);
