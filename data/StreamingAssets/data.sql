-- The game's database, built into StreamingAssets/data.dat (GameParameters.dbName) at build time.
-- Schema as the game's SQL reads it, and the fewest rows a fresh install and the jobs need.
PRAGMA user_version = 1;

CREATE TABLE Strings (key TEXT PRIMARY KEY NOT NULL, en TEXT NOT NULL);
CREATE TABLE Languages (Code TEXT PRIMARY KEY, Language TEXT, Label TEXT, Active INTEGER DEFAULT 1);
CREATE TABLE FontGroups (FontGroupID INTEGER PRIMARY KEY, FontGroup TEXT);
CREATE TABLE Fonts (FontID INTEGER PRIMARY KEY, FontGroupID INTEGER, Font TEXT, FontStyle TEXT,
  SizeMultiplier REAL DEFAULT 1, SpacingOffset INTEGER DEFAULT 0, LanguageCode TEXT, FontActive INTEGER DEFAULT 1);
CREATE TABLE Levels (LevelID INTEGER PRIMARY KEY, LevelFile TEXT, LevelCompleted INTEGER DEFAULT 0,
  LevelOrder INTEGER, LevelActive INTEGER DEFAULT 0);
CREATE TABLE LevelObjectives (ObjectiveID INTEGER PRIMARY KEY, LevelID INTEGER, Objective TEXT,
  ObjectiveComplete INTEGER DEFAULT 0, LevelCompleted INTEGER DEFAULT 0);
CREATE TABLE LevelObjectiveConditions (ConditionID INTEGER PRIMARY KEY, ObjectiveID INTEGER, CompareFactor TEXT,
  CompareOperand TEXT, CompareValue INTEGER, Icon TEXT);
CREATE VIEW ObjectiveCompareFactors AS
  SELECT o.ObjectiveID, o.LevelID, o.Objective, o.ObjectiveComplete, o.LevelCompleted,
         c.CompareFactor, c.CompareOperand, c.CompareValue, c.Icon
  FROM LevelObjectives o JOIN LevelObjectiveConditions c ON c.ObjectiveID = o.ObjectiveID;
CREATE TABLE Stars (StarID INTEGER PRIMARY KEY, ConID TEXT, LevelID INTEGER, RA REAL, DEC REAL, MAG REAL,
  PlotStar INTEGER DEFAULT 1, StarColor INTEGER DEFAULT 0);
CREATE VIEW LevelsAndStars AS
  SELECT s.StarID, s.ConID, s.LevelID, s.RA, s.DEC, s.MAG, s.PlotStar, s.StarColor,
         IFNULL(l.LevelCompleted, 0) AS LevelCompleted,
         (SELECT COUNT(*) FROM LevelObjectives o WHERE o.LevelID = s.LevelID) AS LevelObjectives,
         l.LevelFile
  FROM Stars s LEFT JOIN Levels l ON l.LevelID = s.LevelID;
CREATE TABLE Characters (CharacterID INTEGER PRIMARY KEY, Character TEXT, CharacterName TEXT,
  CharacterDescription TEXT, CharacterPrice REAL DEFAULT 0, PaymentTypeID INTEGER DEFAULT 1,
  CharacterActive INTEGER DEFAULT 0, CharacterVisible INTEGER DEFAULT 1, CharacterOrder INTEGER);
CREATE TABLE Upgrades (UpgradeID INTEGER PRIMARY KEY, UpgradeName TEXT, UpgradeDesc TEXT, UpgradePrice INTEGER,
  UpgradeValue REAL, UpgradeType TEXT, UpgradeImage TEXT, UpgradePrefab TEXT, UpgradeCharacterLevel INTEGER DEFAULT 0,
  UpgradeActive INTEGER DEFAULT 1, Upgraded INTEGER DEFAULT 0, PaymentTypeID INTEGER DEFAULT 1);
CREATE TABLE Products (ItemID INTEGER PRIMARY KEY, ProductID TEXT, AltProductID1 TEXT, ItemName TEXT,
  ItemDescription TEXT, ItemSpecialText TEXT, ItemImage TEXT, ItemPrice REAL, ItemSalePrice REAL,
  ItemOnSale INTEGER DEFAULT 0, ItemValue INTEGER, PaymentTypeID INTEGER, ItemPrefab TEXT,
  ItemLimitedCount INTEGER DEFAULT 0, ItemOrder INTEGER, ItemActive INTEGER DEFAULT 1);
CREATE TABLE Bundles (BundleID INTEGER PRIMARY KEY, ProductItemID INTEGER, IncludedItem TEXT, IncludedCount INTEGER,
  ItemImage TEXT, ItemIncluded INTEGER DEFAULT 1, CharacterLevel INTEGER DEFAULT 0);
CREATE TABLE Transactions (TransactionID INTEGER PRIMARY KEY, Receipt TEXT, TransactionTypeID INTEGER,
  ItemTypeID INTEGER, PaymentTypeID INTEGER, ItemID INTEGER, AmountPaid REAL, RestoreRefReceipt TEXT);
CREATE TABLE Tips (TipID INTEGER PRIMARY KEY, Tip TEXT, TipMinLevelID INTEGER DEFAULT 0,
  TipMinCharLevel INTEGER DEFAULT 0, TipActive INTEGER DEFAULT 1);
CREATE TABLE Promos (PromoCode TEXT, PromoData TEXT, PromoActive INTEGER DEFAULT 1, PromoUsed INTEGER DEFAULT 0);

INSERT INTO Languages (Code, Language, Label, Active) VALUES ('en', 'English', 'English', 1);
INSERT INTO FontGroups (FontGroupID, FontGroup) VALUES (1, 'screen');
INSERT INTO Fonts (FontGroupID, Font, FontStyle, SizeMultiplier, SpacingOffset, LanguageCode, FontActive)
  VALUES (1, 'Subaccuz-Light', NULL, 1, 0, 'en', 1);

INSERT INTO Levels (LevelID, LevelFile, LevelCompleted, LevelOrder, LevelActive) VALUES
  (1, 'Level1', 0, 1, 1), (2, 'Level2', 0, 2, 1);
INSERT INTO Characters (CharacterID, Character, CharacterName, CharacterDescription, CharacterPrice, PaymentTypeID,
  CharacterActive, CharacterVisible, CharacterOrder) VALUES (1, 'player00', 'Runner', 'The first runner.', 0, 1, 1, 1, 1);

INSERT INTO Strings (key, en) VALUES
  ('ADFORSTAMINA', 'Watch an ad for stamina?'), ('ASKLATER', 'Ask me later'), ('BEAMDAMAGED', 'Beam damaged!'),
  ('BUILD', 'Build'), ('BUYITEM', 'Buy {0} for {1}?'), ('CANCEL', 'Cancel'), ('CHARLEVEL', 'Level {0}'),
  ('CODEISINVALID', 'That code is not valid.'), ('CONFIRMATION', 'Confirm'),
  ('CONFIRMFIRSTRESTORE', 'Restore your saved game?'), ('CONFIRMRESTORE', 'Replace this game with your saved one?'),
  ('DATA', 'Data'), ('DOWNLOADUPDATE', 'An update is available. Download it now?'),
  ('ERRORSUPPORT', 'Something went wrong. Please try again later.'), ('FBLOGOUTSUCCESSFUL', 'Logged out.'),
  ('GOOGLEPLAY', 'Google Play'), ('HAVEREVIVES', 'You have {0} revives'), ('IMPORTANTMESSAGE', 'Important'),
  ('LANGUAGESWITCH', 'Switch the language?'), ('LATER', 'Later'), ('LEVELCOMPLETE', 'Level complete!'),
  ('LEVELOBJECTIVES', 'Objectives'), ('LOADING', 'Loading'), ('LOGGEDINTOPLAYSERVICES', 'Signed in.'),
  ('LOGGEDOUTOFPLAYSERVICES', 'Signed out.'), ('LOGIN', 'Log in'), ('LOGOUT', 'Log out'),
  ('MUSTBELOGGEDIN', 'You must be logged in.'), ('NEEDMORE', 'You need more {0}.'),
  ('NOMOREREVIVES', 'No more revives'), ('NOREVIVESNOW', 'No revives now'), ('NOSTAMINA', 'Out of stamina.'),
  ('NOTHANKS', 'No thanks'), ('OFFEREXPIRED', 'This offer has expired.'), ('OK', 'OK'),
  ('PROMOCODEUSED', 'That code has been used.'), ('PROMOSUCCESS', 'Code accepted!'), ('RATENOW', 'Rate now'),
  ('RATETEXT', 'Enjoying the game? Please rate it.'), ('REMOVEADTEXT', 'Ads removed.'), ('REVIVE', 'Revive'),
  ('REVIVES', 'Revives'), ('SIGNINATTEMPTS', 'Could not sign in.'), ('SUGGESTREVIVES', 'Get more revives?'),
  ('SUGGESTUPGRADES', 'Upgrade your power-ups?'), ('UPGRADE', 'Upgrade'), ('YOUGOTREVIVES', 'You got {0} revives!'),
  ('YOUGOTSTARS', 'You got {0} stars!'), ('YES', 'Yes'), ('NO', 'No'), ('BUY', 'Buy'), ('UNLOCK', 'Unlock'),
  ('GET', 'Get'), ('STARS', 'stars'), ('REVIVES_PAYMENT', 'revives');
