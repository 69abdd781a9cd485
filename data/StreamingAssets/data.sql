-- The game's database, built into StreamingAssets/data.dat (GameParameters.dbName) at build time.
-- Schema as the game's SQL reads it, and the fewest rows a fresh install and the game's features need.
PRAGMA user_version = 1;

CREATE TABLE Strings (key TEXT PRIMARY KEY NOT NULL, en TEXT NOT NULL, zh_Hans TEXT NOT NULL);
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
  UpgradeValue INTEGER, UpgradeType TEXT, UpgradeImage TEXT, UpgradePrefab TEXT, UpgradeCharacterLevel INTEGER DEFAULT 0,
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

INSERT INTO Languages (Code, Language, Label, Active) VALUES ('en', 'English', 'English', 1),
  ('zh-Hans', 'ChineseSimplified', '简体中文', 1);
INSERT INTO FontGroups (FontGroupID, FontGroup) VALUES (1, 'screen');
INSERT INTO Fonts (FontGroupID, Font, FontStyle, SizeMultiplier, SpacingOffset, LanguageCode, FontActive)
  VALUES (1, 'Subaccuz-Light', NULL, 1, 0, 'en', 1), (1, 'Subaccuz-Light', NULL, 1, 0, 'zh-Hans', 1);

INSERT INTO Levels (LevelID, LevelFile, LevelCompleted, LevelOrder, LevelActive) VALUES
  (1, 'Level1', 0, 1, 1), (2, 'Level2', 0, 2, 1);
INSERT INTO Characters (CharacterID, Character, CharacterName, CharacterDescription, CharacterPrice, PaymentTypeID,
  CharacterActive, CharacterVisible, CharacterOrder) VALUES (1, 'player00', 'Runner', 'The first runner.', 0, 1, 1, 1, 1);

INSERT INTO Strings (key, en, zh_Hans) VALUES
  ('ADFORSTAMINA', 'Watch an ad for stamina?', '观看广告获取体力？'),
  ('ASKLATER', 'Ask me later', '以后再问'),
  ('BEAMDAMAGED', 'Beam damaged!', '光束受损！'),
  ('BUILD', 'Build', '版本'),
  ('BUYITEM', 'Buy {0}', '购买{0}'),
  ('CANCEL', 'Cancel', '取消'),
  ('CHARLEVEL', 'Level', '等级'),
  ('CODEISINVALID', 'The code {0} is not valid.', '代码 {0} 无效。'),
  ('CONFIRMATION', '{0} {1} for {2} {3}?', '花 {2} {3}{0}{1}？'),
  ('CONFIRMFIRSTRESTORE', 'Restore your saved game?', '恢复你保存的游戏？'),
  ('CONFIRMRESTORE', 'Replace this game with your saved one?', '用保存的游戏替换当前游戏？'),
  ('DATA', 'Data', '数据'),
  ('DOWNLOADUPDATE', 'An update is available. Download it now?', '有可用更新。现在下载吗？'),
  ('ERRORSUPPORT', 'Something went wrong. Please try again later.', '出了点问题。请稍后再试。'),
  ('FBLOGOUTSUCCESSFUL', 'Logged out.', '已退出登录。'),
  ('GOOGLEPLAY', 'Google Play', 'Google Play'),
  ('HAVEREVIVES', 'You have {0} revives. Buy {1} for {2}?', '你有 {0} 次复活。花 {2} 购买 {1}？'),
  ('IMPORTANTMESSAGE', 'Important', '重要'),
  ('LANGUAGESWITCH', 'Switch the language to {0}?', '切换语言为{0}？'),
  ('LATER', 'Later', '稍后'),
  ('LEVELCOMPLETE', 'Level {0} complete!', '第 {0} 关完成！'),
  ('LEVELOBJECTIVES', 'Level {0} objectives', '第 {0} 关目标'),
  ('LOADING', 'Loading', '加载中'),
  ('LOGGEDINTOPLAYSERVICES', 'Signed in.', '已登录。'),
  ('LOGGEDOUTOFPLAYSERVICES', 'Signed out.', '已退出。'),
  ('LOGIN', 'Log in', '登录'),
  ('LOGOUT', 'Log out', '退出'),
  ('MUSTBELOGGEDIN', 'You must be logged in to {0}.', '你必须先登录{0}。'),
  ('NEEDMORE', 'You need {0} more {1} to {2} {3}.', '你还需要 {0} {1}才能{2}{3}。'),
  ('NOMOREREVIVES', 'No more revives', '没有更多复活'),
  ('NOREVIVESNOW', 'No revives now', '现在无法复活'),
  ('NOSTAMINA', 'Out of stamina.', '体力耗尽。'),
  ('NOTHANKS', 'No thanks', '不用了'),
  ('OFFEREXPIRED', 'This offer has expired.', '此优惠已过期。'),
  ('OK', 'OK', '确定'),
  ('PROMOCODEUSED', 'That code has been used.', '该代码已被使用。'),
  ('PROMOSUCCESS', 'Code accepted: {0} {1}!', '代码已接受：{0}（{1}）！'),
  ('RATENOW', 'Rate now', '现在评分'),
  ('RATETEXT', 'Enjoying the game? Please rate it.', '喜欢这个游戏吗？请给它评分。'),
  ('REMOVEADTEXT', 'Ads removed.', '广告已移除。'),
  ('REVIVE', 'Revive', '复活'),
  ('REVIVES', 'Revives', '复活'),
  ('SIGNINATTEMPTS', 'Could not sign in.', '无法登录。'),
  ('SUGGESTREVIVES', 'Get more revives?', '获取更多复活？'),
  ('SUGGESTUPGRADES', 'Upgrade your power-ups?', '升级你的道具？'),
  ('UPGRADE', 'Upgrade', '升级'),
  ('YOUGOTREVIVES', 'You got {0} revives!', '你获得了 {0} 次复活！'),
  ('YOUGOTSTARS', 'You got {0} stars!', '你获得了 {0} 颗星星！'),
  ('YES', 'Yes', '是'),
  ('NO', 'No', '否'),
  ('BUY', 'Buy', '购买'),
  ('UNLOCK', 'Unlock', '解锁'),
  ('GET', 'Get', '获取'),
  ('STARS', 'stars', '星星');

-- Intro and menu: a third level, objectives with their conditions, the map's stars (two constellations, a
-- decorative star), tips; the locked character is the store's player01 below.
ALTER TABLE LevelObjectives ADD COLUMN Objective_zh_Hans TEXT;
ALTER TABLE Tips ADD COLUMN Tip_zh_Hans TEXT;
INSERT INTO Levels (LevelID, LevelFile, LevelCompleted, LevelOrder, LevelActive) VALUES (3, 'Level3', 0, 3, 1);
INSERT INTO LevelObjectives (ObjectiveID, LevelID, Objective, Objective_zh_Hans, ObjectiveComplete, LevelCompleted) VALUES
  (1, 1, 'Collect 100 stars', '收集100颗星星', 0, 0), (2, 1, 'Run 500 m', '跑500米', 0, 0),
  (3, 2, 'Collect 200 stars', '收集200颗星星', 0, 0);
INSERT INTO LevelObjectiveConditions (ObjectiveID, CompareFactor, CompareOperand, CompareValue, Icon) VALUES
  (1, 'stars', 'GE', 100, 'star'), (2, 'distance', 'GE', 500, NULL), (3, 'stars', 'GE', 200, 'star');
INSERT INTO Stars (StarID, ConID, LevelID, RA, DEC, MAG, PlotStar, StarColor) VALUES
  (1, 'ARIES', 1, 1.0, 1.0, 2.0, 1, -1), (2, 'ARIES', NULL, 1.5, 1.2, 3.0, 1, -1), (3, 'ARIES', 2, 2.0, 1.5, 2.5, 1, -1),
  (4, 'TAURUS', 3, 4.0, 2.0, 2.0, 1, -1);
INSERT INTO Tips (TipID, Tip, Tip_zh_Hans, TipMinLevelID, TipMinCharLevel, TipActive) VALUES
  (1, 'Swipe up to jump.', '向上滑动跳跃。', 0, 0, 1), (2, 'Upgrade your power-ups in the shop.', '在商店升级你的道具。', 2, 0, 1);
-- Store and economy: a locked character, power-up upgrades (a tier and its maxed end), a product of each kind
-- (PaymentTypeID 1 stars, 2 app store, 3 revives), a bundle's contents, and the strings the store builds.
INSERT INTO Characters (CharacterID, Character, CharacterName, CharacterDescription, CharacterPrice, PaymentTypeID,
  CharacterActive, CharacterVisible, CharacterOrder) VALUES (2, 'player01', 'Dasher', 'A faster runner.', 3000, 1, 0, 1, 2);
INSERT INTO Upgrades (UpgradeID, UpgradeName, UpgradeDesc, UpgradePrice, UpgradeValue, UpgradeType, UpgradeImage,
  UpgradePrefab, UpgradeCharacterLevel, UpgradeActive, Upgraded, PaymentTypeID) VALUES
  (1, 'Shield', 'Shield lasts 8 seconds', 500, 8, 'seconds', 'ShieldIcon', 'UpgradeItem', 0, 1, 0, 1),
  (2, 'Shield', 'Shield at its best', -1, 8, 'seconds', 'ShieldIcon', 'UpgradeItem', 0, 1, 0, 1);
INSERT INTO Products (ItemID, ProductID, AltProductID1, ItemName, ItemDescription, ItemSpecialText, ItemImage,
  ItemPrice, ItemSalePrice, ItemOnSale, ItemValue, PaymentTypeID, ItemPrefab, ItemLimitedCount, ItemOrder, ItemActive) VALUES
  (1, 'stars_1000', NULL, 'Stack of stars', 'Stars', NULL, 'StarsIcon', 0.99, 0.99, 0, 1000, 2, 'StarItem', 0, 1, 1),
  (2, 'revive_5', NULL, 'Five revives', 'Revives', NULL, 'ReviveIcon', 500, 500, 0, 5, 1, 'ReviveItem', 0, 2, 1),
  (3, 'bundle_starter', NULL, 'Starter bundle', 'Stars and shields', 'Once only', 'BundleIcon', 1.99, 1.99, 0, 1, 2, 'BundleItem', 1, 3, 1),
  (4, 'removeads', NULL, 'No ads', 'No more ads', NULL, 'NoAdsIcon', 2000, 2000, 0, 1, 1, 'OtherItem', 0, 4, 1),
  (5, 'stamina_refill', NULL, 'Stamina refill', 'Full stamina', NULL, 'StaminaIcon', 200, 200, 0, 1, 1, 'OtherItem', 0, 5, 1),
  (6, 'player01', NULL, 'Dasher', 'A faster runner', NULL, 'DasherIcon', 3000, 3000, 0, 1, 1, 'OtherItem', 0, 6, 1),
  (7, 'shield_3', NULL, 'Three shields', 'Shield', NULL, 'ShieldIcon', 300, 300, 0, 3, 1, 'PowerupItem', 0, 7, 1);
INSERT INTO Bundles (ProductItemID, IncludedItem, IncludedCount, ItemImage, ItemIncluded, CharacterLevel) VALUES
  (3, 'stars', 500, 'StarsIcon', 1, 0), (3, 'Shield', 2, 'ShieldIcon', 1, 0);
INSERT INTO Strings (key, en, zh_Hans) VALUES
  ('STORE', 'Store', '商店'),
  ('UPGRADES', 'Upgrades', '升级'),
  ('ITEMS', 'Items', '道具');

-- The run: a bought and a not yet bought magnet duration (seconds) that power-ups read.
INSERT INTO Upgrades (UpgradeName, UpgradeDesc, UpgradePrice, UpgradeValue, UpgradeType, UpgradeImage, UpgradePrefab, Upgraded) VALUES
  ('Magnet', 'Magnet lasts 8 s', 500, 8, 'seconds', 'MagnetIcon', 'UpgradeItem', 1),
  ('Magnet', 'Magnet lasts 12 s', 1000, 12, 'seconds', 'MagnetIcon', 'UpgradeItem', 0);
