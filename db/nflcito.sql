-- NFLcito database for MariaDB: tables, seed data and the stored procedures that
-- src/Class/SQLRequests.cs calls (through the SQL Server stand-in in stubs/).
-- Loading it again keeps the stored data.
CREATE DATABASE IF NOT EXISTS nflcito CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'nflcito'@'localhost' IDENTIFIED BY 'nflcito';
CREATE USER IF NOT EXISTS 'nflcito'@'127.0.0.1' IDENTIFIED BY 'nflcito';
GRANT ALL PRIVILEGES ON nflcito.* TO 'nflcito'@'localhost', 'nflcito'@'127.0.0.1';
USE nflcito;

CREATE TABLE IF NOT EXISTS teams (
    id_team_pk INT AUTO_INCREMENT PRIMARY KEY,
    team_name VARCHAR(5) NOT NULL UNIQUE,
    team_logo VARCHAR(100) NOT NULL
);

INSERT IGNORE INTO teams (id_team_pk, team_name, team_logo) VALUES
(1, 'ARI', 'ARI.png'), (2, 'ATL', 'ATL.png'), (3, 'BAL', 'BAL.png'), (4, 'BUF', 'BUF.png'),
(5, 'CAR', 'CAR.png'), (6, 'CHI', 'CHI.png'), (7, 'CIN', 'CIN.png'), (8, 'CLE', 'CLE.png'),
(9, 'DAL', 'DAL.png'), (10, 'DEN', 'DEN.png'), (11, 'DET', 'DET.png'), (12, 'GB', 'GB.png'),
(13, 'HOU', 'HOU.png'), (14, 'IND', 'IND.png'), (15, 'JAX', 'JAX.png'), (16, 'KC', 'KC.png'),
(17, 'LAC', 'LAC.png'), (18, 'LAR', 'LAR.png'), (19, 'LV', 'LV.png'), (20, 'MIA', 'MIA.png'),
(21, 'MIN', 'MIN.png'), (22, 'NE', 'NE.png'), (23, 'NO', 'NO.png'), (24, 'NYG', 'NYG.png'),
(25, 'NYJ', 'NYJ.png'), (26, 'PHI', 'PHI.png'), (27, 'PIT', 'PIT.png'), (28, 'SEA', 'SEA.png'),
(29, 'SF', 'SF.png'), (30, 'TB', 'TB.png'), (31, 'TEN', 'TEN.png'), (32, 'WSH', 'WSH.png');

CREATE TABLE IF NOT EXISTS game_match (
    id_game_match_pk INT AUTO_INCREMENT PRIMARY KEY,
    short_name VARCHAR(50) NOT NULL,
    game_date DATETIME NOT NULL,
    venue VARCHAR(250),
    game_name VARCHAR(250),
    id_away_team INT NOT NULL,
    score_away INT NOT NULL DEFAULT 0,
    id_home_team INT NOT NULL,
    score_home INT NOT NULL DEFAULT 0,
    week INT NOT NULL,
    year INT NOT NULL,
    UNIQUE KEY game_by_name_and_date (short_name, game_date),
    FOREIGN KEY (id_away_team) REFERENCES teams (id_team_pk),
    FOREIGN KEY (id_home_team) REFERENCES teams (id_team_pk)
);

CREATE TABLE IF NOT EXISTS users (
    username VARCHAR(100) PRIMARY KEY,
    password CHAR(64) NOT NULL,
    image VARCHAR(250)
);

CREATE TABLE IF NOT EXISTS game_types (
    id_gametype_pk INT PRIMARY KEY,
    gametype_name VARCHAR(50) NOT NULL
);

INSERT IGNORE INTO game_types (id_gametype_pk, gametype_name) VALUES (1, 'Weekly picks');

CREATE TABLE IF NOT EXISTS selections (
    id_game_fk INT NOT NULL,
    id_team_fk INT NOT NULL,
    user VARCHAR(100) NOT NULL,
    id_gametype_fk INT NOT NULL,
    PRIMARY KEY (user, id_game_fk),
    FOREIGN KEY (id_game_fk) REFERENCES game_match (id_game_match_pk),
    FOREIGN KEY (id_team_fk) REFERENCES teams (id_team_pk),
    FOREIGN KEY (user) REFERENCES users (username),
    FOREIGN KEY (id_gametype_fk) REFERENCES game_types (id_gametype_pk)
);

DELIMITER //

-- The season of a date: its year, or the year before in January and February.
CREATE OR REPLACE FUNCTION season_of(d DATE) RETURNS INT DETERMINISTIC
    RETURN IF(MONTH(d) <= 2, YEAR(d) - 1, YEAR(d)) //

-- A season's kickoff: the Thursday after the first Monday of September.
CREATE OR REPLACE FUNCTION kickoff_of(season INT) RETURNS DATE DETERMINISTIC
BEGIN
    DECLARE september DATE DEFAULT MAKEDATE(season, 1) + INTERVAL 8 MONTH;
    RETURN september + INTERVAL ((7 - WEEKDAY(september)) % 7 + 3) DAY;
END //

-- The week of a date: whole weeks since its season's kickoff, plus 1.
CREATE OR REPLACE FUNCTION week_of(d DATE) RETURNS INT DETERMINISTIC
    RETURN FLOOR(DATEDIFF(d, kickoff_of(season_of(d))) / 7) + 1 //

-- A pick's outcome: 1 when the picked team scored more than the other, -1 when less, else 0.
CREATE OR REPLACE FUNCTION pick_outcome(game_id INT, team_id INT) RETURNS INT READS SQL DATA
    RETURN (SELECT SIGN(IF(g.id_home_team = team_id, g.score_home - g.score_away, g.score_away - g.score_home))
            FROM game_match g WHERE g.id_game_match_pk = game_id) //

-- How many picks a user has in a week (all weeks for a NULL week) with an outcome (any for NULL).
CREATE OR REPLACE FUNCTION user_picks(username VARCHAR(100), wk INT, yr INT, outcome INT) RETURNS INT READS SQL DATA
    RETURN (SELECT COUNT(*) FROM selections s JOIN game_match g ON g.id_game_match_pk = s.id_game_fk
            WHERE s.user = username AND (wk IS NULL OR (g.week = wk AND g.year = yr))
              AND (outcome IS NULL OR pick_outcome(s.id_game_fk, s.id_team_fk) = outcome)) //

-- Inserts or updates a game; NULL scores keep the stored ones (0 for a new game).
CREATE OR REPLACE PROCEDURE save_game(shortname VARCHAR(50), game_day DATETIME, place VARCHAR(250), title VARCHAR(250),
    away VARCHAR(15), away_score INT, home VARCHAR(15), home_score INT, OUT Out_Message TEXT)
BEGIN
    DECLARE away_id INT DEFAULT (SELECT t.id_team_pk FROM teams t WHERE t.team_name = away);
    DECLARE home_id INT DEFAULT (SELECT t.id_team_pk FROM teams t WHERE t.team_name = home);
    IF away_id IS NULL OR home_id IS NULL THEN
        SET Out_Message = CONCAT('FAILED: unknown team ', IF(away_id IS NULL, IFNULL(away, 'NULL'), IFNULL(home, 'NULL')));
    ELSEIF EXISTS (SELECT 1 FROM game_match g WHERE g.short_name = shortname AND g.game_date = game_day) THEN
        UPDATE game_match g SET g.venue = place, g.game_name = title, g.id_away_team = away_id, g.id_home_team = home_id,
            g.score_away = IFNULL(away_score, g.score_away), g.score_home = IFNULL(home_score, g.score_home)
        WHERE g.short_name = shortname AND g.game_date = game_day;
        SET Out_Message = 'Game updated';
    ELSE
        INSERT INTO game_match (short_name, game_date, venue, game_name, id_away_team, score_away, id_home_team, score_home, week, year)
        VALUES (shortname, game_day, place, title, away_id, IFNULL(away_score, 0), home_id, IFNULL(home_score, 0),
            week_of(game_day), season_of(game_day));
        SET Out_Message = 'Game saved';
    END IF;
END //

CREATE OR REPLACE PROCEDURE spPost_Schedules_current_Week(shortname VARCHAR(50), date DATETIME, venue VARCHAR(250), name VARCHAR(250),
    awayteamname VARCHAR(15), awayteamscore INT, hometeamname VARCHAR(15), hometeamscore INT, OUT Out_Message TEXT)
    CALL save_game(shortname, date, venue, name, awayteamname, awayteamscore, hometeamname, hometeamscore, Out_Message) //

CREATE OR REPLACE PROCEDURE spPost_Schedules_next_Week(shortname VARCHAR(50), date DATETIME, venue VARCHAR(250), name VARCHAR(250),
    awayteamname VARCHAR(15), hometeamname VARCHAR(15), OUT Out_Message TEXT)
    CALL save_game(shortname, date, venue, name, awayteamname, NULL, hometeamname, NULL, Out_Message) //

-- The games of the week of a date, by date.
CREATE OR REPLACE PROCEDURE games_of_week(d DATE)
    SELECT g.id_game_match_pk, g.id_away_team, g.score_away, a.team_name AS away_name, a.team_logo AS away_logo,
        g.game_name, g.game_date, h.team_logo AS home_logo, h.team_name AS home_name, g.score_home, g.id_home_team
    FROM game_match g
    JOIN teams a ON a.id_team_pk = g.id_away_team
    JOIN teams h ON h.id_team_pk = g.id_home_team
    WHERE g.week = week_of(d) AND g.year = season_of(d)
    ORDER BY g.game_date, g.id_game_match_pk //

CREATE OR REPLACE PROCEDURE spGET_Schedule_Games() CALL games_of_week(CURDATE()) //
CREATE OR REPLACE PROCEDURE spGET_Schedule_Next_Games() CALL games_of_week(CURDATE() + INTERVAL 7 DAY) //

-- The teams with no game in the week of a date.
CREATE OR REPLACE PROCEDURE bye_teams_of_week(d DATE)
    SELECT t.id_team_pk, t.team_logo, t.team_name, week_of(d) AS week, season_of(d) AS year
    FROM teams t
    WHERE NOT EXISTS (SELECT 1 FROM game_match g WHERE g.week = week_of(d) AND g.year = season_of(d)
                      AND t.id_team_pk IN (g.id_away_team, g.id_home_team))
    ORDER BY t.team_name //

CREATE OR REPLACE PROCEDURE spGET_ByeWk_Teams() CALL bye_teams_of_week(CURDATE()) //
CREATE OR REPLACE PROCEDURE spGET_Next_ByeWk_Teams() CALL bye_teams_of_week(CURDATE() + INTERVAL 7 DAY) //

CREATE OR REPLACE PROCEDURE spPost_Teams_selected(id_game_fk INT, id_team_fk INT, user VARCHAR(100), id_gametype_fk INT, OUT Out_Message TEXT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM users u WHERE u.username = user) THEN
        SET Out_Message = 'FAILED: unknown user';
    ELSEIF NOT EXISTS (SELECT 1 FROM game_match g WHERE g.id_game_match_pk = id_game_fk) THEN
        SET Out_Message = 'FAILED: unknown game';
    ELSEIF NOT EXISTS (SELECT 1 FROM game_match g WHERE g.id_game_match_pk = id_game_fk
                       AND id_team_fk IN (g.id_away_team, g.id_home_team)) THEN
        SET Out_Message = 'FAILED: the team does not play in this game';
    ELSE
        REPLACE INTO selections (id_game_fk, id_team_fk, user, id_gametype_fk) VALUES (id_game_fk, id_team_fk, user, id_gametype_fk);
        SET Out_Message = 'Pick saved';
    END IF;
END //

CREATE OR REPLACE PROCEDURE spGet_User_Picks()
    SELECT u.username, u.image, user_picks(u.username, NULL, NULL, 1) AS points, t.team_logo AS logo,
        IF(pick_outcome(s.id_game_fk, s.id_team_fk) = 1, 1, 0) AS pick_result,
        user_picks(u.username, g.week, g.year, NULL) AS gameqty
    FROM selections s
    JOIN users u ON u.username = s.user
    JOIN teams t ON t.id_team_pk = s.id_team_fk
    JOIN game_match g ON g.id_game_match_pk = s.id_game_fk
    WHERE g.week = week_of(CURDATE()) AND g.year = season_of(CURDATE())
    ORDER BY u.username, g.game_date //

CREATE OR REPLACE PROCEDURE spGET_rankings()
    SELECT ROW_NUMBER() OVER (ORDER BY user_picks(u.username, NULL, NULL, 1) DESC, u.username) AS place,
        u.username, u.image, user_picks(u.username, NULL, NULL, 1) AS points
    FROM users u
    ORDER BY place //

CREATE OR REPLACE PROCEDURE spLogin(user VARCHAR(100), pass VARCHAR(100), OUT Out_Message TEXT)
    SET Out_Message = IF(EXISTS (SELECT 1 FROM users u WHERE u.username = user AND u.password = SHA2(pass, 256)),
        'Login successful', 'FAILED: wrong user or password') //

CREATE OR REPLACE PROCEDURE spGet_GoodBad_Picks_By_Week(week INT, year INT)
    SELECT u.username, u.image, user_picks(u.username, week, year, 1) AS goods, user_picks(u.username, week, year, -1) AS bads
    FROM users u
    WHERE user_picks(u.username, week, year, NULL) > 0
    ORDER BY u.username //

CREATE OR REPLACE PROCEDURE spGET_years() SELECT DISTINCT g.year FROM game_match g ORDER BY g.year //
CREATE OR REPLACE PROCEDURE spGET_weeks() SELECT DISTINCT g.week FROM game_match g ORDER BY g.week //

-- The first and last day (Thursday to Wednesday) of the current or next week, as yyyyMMdd-yyyyMMdd.
CREATE OR REPLACE PROCEDURE spGET_Dates_Strings(week VARCHAR(100), OUT Out_Message TEXT)
BEGIN
    DECLARE d DATE DEFAULT CASE week WHEN 'current' THEN CURDATE() WHEN 'next' THEN CURDATE() + INTERVAL 7 DAY END;
    DECLARE first_day DATE DEFAULT kickoff_of(season_of(d)) + INTERVAL (week_of(d) - 1) * 7 DAY;
    SET Out_Message = IF(d IS NULL, 'FAILED: week must be current or next',
        CONCAT(DATE_FORMAT(first_day, '%Y%m%d'), '-', DATE_FORMAT(first_day + INTERVAL 6 DAY, '%Y%m%d')));
END //

DELIMITER ;
