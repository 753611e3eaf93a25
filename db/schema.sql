-- Back end database: tables and stored procedures (MariaDB).
-- Loaded by scripts/start.sh into the database named in src/Web.config; safe to load again (data stays).
-- Procedures take p_ parameters; ResultCode 1 is success, each failure its own negative code.

CREATE TABLE IF NOT EXISTS app_version (
    version_idx INT AUTO_INCREMENT PRIMARY KEY,
    os_type VARCHAR(10) NOT NULL,
    app_version VARCHAR(20) NOT NULL,
    force_update CHAR(1) NOT NULL DEFAULT 'N',
    store_url VARCHAR(300),
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

-- u_status: 1 정상, -1 약관미동의, -3 정보변경요청, -5 mail인증대기, -9 탈퇴(보류). phone이 없으면 임시 사용자.
CREATE TABLE IF NOT EXISTS user_info (
    u_idx INT AUTO_INCREMENT PRIMARY KEY,
    phone VARCHAR(20),
    pwd CHAR(64),
    birth_year VARCHAR(4),
    birth_month VARCHAR(2),
    birth_day VARCHAR(2),
    email VARCHAR(100),
    sex VARCHAR(1),
    addr VARCHAR(200),
    device_id VARCHAR(200),
    app_id VARCHAR(300),
    os_type VARCHAR(10),
    u_status INT NOT NULL DEFAULT 1,
    coin INT NOT NULL DEFAULT 0,
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    INDEX (phone)
);

-- 인증번호: auth_status 0 발송, 1 확인
CREATE TABLE IF NOT EXISTS auth (
    auth_idx INT AUTO_INCREMENT PRIMARY KEY,
    auth_type INT NOT NULL,
    auth_phone VARCHAR(20) NOT NULL,
    auth_num VARCHAR(6) NOT NULL,
    auth_status INT NOT NULL DEFAULT 0,
    fail_count INT NOT NULL DEFAULT 0,
    block_endDate DATETIME,
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    INDEX (auth_phone)
);

-- 문자 발송 대기열: 통신사 에이전트가 읽어 발송
CREATE TABLE IF NOT EXISTS sms_queue (
    sms_idx INT AUTO_INCREMENT PRIMARY KEY,
    phone VARCHAR(20) NOT NULL,
    message VARCHAR(200) NOT NULL,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS category (
    category_code VARCHAR(20) PRIMARY KEY,
    category_name VARCHAR(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS shop_info (
    shop_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_name VARCHAR(100) NOT NULL,
    shop_category VARCHAR(20),
    shop_type VARCHAR(20),
    shop_password VARCHAR(64) NOT NULL,
    addr VARCHAR(200),
    tel VARCHAR(20),
    latitude DOUBLE,
    longitude DOUBLE,
    min_per_coin INT NOT NULL DEFAULT 10,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS shop_image (
    image_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    image_url VARCHAR(300) NOT NULL
);

CREATE TABLE IF NOT EXISTS beacon (
    beacon_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    beacon_uuid VARCHAR(50) NOT NULL,
    major VARCHAR(10) NOT NULL,
    minor VARCHAR(10) NOT NULL,
    UNIQUE (beacon_uuid, major, minor)
);

-- 체크인: check_min은 체크아웃 때 정해짐
CREATE TABLE IF NOT EXISTS check_info (
    check_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    check_certkey CHAR(32) NOT NULL,
    check_ip VARCHAR(50),
    checkin_date DATETIME NOT NULL DEFAULT NOW(),
    checkout_date DATETIME,
    check_min INT,
    INDEX (u_idx, shop_idx),
    INDEX (check_certkey)
);

CREATE TABLE IF NOT EXISTS coin_exchange (
    exchange_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    exchange_min INT NOT NULL,
    exchange_coin INT NOT NULL,
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    INDEX (u_idx, shop_idx)
);

CREATE TABLE IF NOT EXISTS coin_use (
    use_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    use_coin INT NOT NULL,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS coupon_master (
    coupon_master_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    coupon_name VARCHAR(100) NOT NULL,
    coupon_category VARCHAR(20),
    price_coin INT NOT NULL,
    total_count INT NOT NULL,
    issue_count INT NOT NULL DEFAULT 0,
    start_date DATETIME NOT NULL,
    end_date DATETIME NOT NULL,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS coupon (
    coupon_idx INT AUTO_INCREMENT PRIMARY KEY,
    coupon_master_idx INT NOT NULL,
    u_idx INT NOT NULL,
    use_yn CHAR(1) NOT NULL DEFAULT 'N',
    use_date DATETIME,
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    INDEX (u_idx)
);

CREATE TABLE IF NOT EXISTS donation (
    d_idx INT AUTO_INCREMENT PRIMARY KEY,
    title VARCHAR(200) NOT NULL,
    contents TEXT,
    image_url VARCHAR(300),
    goal_coin INT NOT NULL DEFAULT 0,
    total_coin INT NOT NULL DEFAULT 0,
    start_date DATETIME,
    end_date DATETIME,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS donation_history (
    history_idx INT AUTO_INCREMENT PRIMARY KEY,
    d_idx INT NOT NULL,
    u_idx INT NOT NULL,
    coin INT NOT NULL,
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    INDEX (d_idx)
);

-- 기부 후기 (기부금 사용 내역)
CREATE TABLE IF NOT EXISTS donation_use_history (
    use_idx INT AUTO_INCREMENT PRIMARY KEY,
    d_idx INT NOT NULL,
    title VARCHAR(200) NOT NULL,
    contents TEXT,
    image_url VARCHAR(300),
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

-- board_type 2: 공지사항
CREATE TABLE IF NOT EXISTS board (
    board_idx INT AUTO_INCREMENT PRIMARY KEY,
    board_type INT NOT NULL,
    title VARCHAR(200) NOT NULL,
    contents TEXT,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS faq (
    faq_idx INT AUTO_INCREMENT PRIMARY KEY,
    faq_category VARCHAR(20),
    question VARCHAR(300) NOT NULL,
    answer TEXT,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS bookmark (
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    PRIMARY KEY (u_idx, shop_idx)
);

CREATE TABLE IF NOT EXISTS shop_review (
    review_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    u_idx INT NOT NULL,
    review_contents TEXT,
    grade INT NOT NULL,
    review_image VARCHAR(300),
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    INDEX (shop_idx)
);

CREATE TABLE IF NOT EXISTS review_report (
    report_idx INT AUTO_INCREMENT PRIMARY KEY,
    review_idx INT NOT NULL,
    u_idx INT NOT NULL,
    reason_category VARCHAR(20),
    reason_contents VARCHAR(500),
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    UNIQUE (review_idx, u_idx)
);

CREATE TABLE IF NOT EXISTS web_log (
    log_idx INT AUTO_INCREMENT PRIMARY KEY,
    result_code INT,
    result_data TEXT,
    message TEXT,
    log_type VARCHAR(20),
    log_category VARCHAR(50),
    request_name VARCHAR(200),
    form_data TEXT,
    query_data TEXT,
    client_ip VARCHAR(50),
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

-- 사용자별 매장 적립 시간: total_min 전체, user_min 아직 코인으로 바꾸지 않은 시간, exchangeable_min 그중 코인당 시간 단위로 바꿀 수 있는 시간
CREATE OR REPLACE VIEW v_user_shop_min AS
SELECT t.*, t.user_min DIV t.min_per_coin * t.min_per_coin AS exchangeable_min FROM (
    SELECT c.u_idx, s.shop_idx, s.shop_name, s.min_per_coin,
           CAST(IFNULL(SUM(c.check_min), 0) AS SIGNED) AS total_min,
           CAST(IFNULL(SUM(c.check_min), 0) - IFNULL((SELECT SUM(e.exchange_min) FROM coin_exchange e WHERE e.u_idx = c.u_idx AND e.shop_idx = s.shop_idx), 0) AS SIGNED) AS user_min
    FROM check_info c JOIN shop_info s ON s.shop_idx = c.shop_idx
    GROUP BY c.u_idx, s.shop_idx, s.shop_name, s.min_per_coin
) t;

DELIMITER $$

-- 거리(km): 위도/경도가 없거나 "0"이면 NULL
DROP FUNCTION IF EXISTS fn_distance $$
CREATE FUNCTION fn_distance(p_latitude VARCHAR(30), p_longitude VARCHAR(30), p_shop_latitude DOUBLE, p_shop_longitude DOUBLE) RETURNS DOUBLE DETERMINISTIC
BEGIN
    IF IFNULL(p_latitude, '') IN ('', '0') OR IFNULL(p_longitude, '') IN ('', '0') OR p_shop_latitude IS NULL THEN
        RETURN NULL;
    END IF;
    RETURN ROUND(12742 * ASIN(SQRT(POW(SIN(RADIANS(p_shop_latitude - p_latitude) / 2), 2)
        + COS(RADIANS(p_latitude)) * COS(RADIANS(p_shop_latitude)) * POW(SIN(RADIANS(p_shop_longitude - p_longitude) / 2), 2))), 3);
END $$

-- 페이지 시작 위치 (한 페이지 10건, 1보다 작은 페이지는 1)
DROP FUNCTION IF EXISTS fn_page_offset $$
CREATE FUNCTION fn_page_offset(p_page INT) RETURNS INT DETERMINISTIC
BEGIN
    RETURN (GREATEST(IFNULL(p_page, 1), 1) - 1) * 10;
END $$

-- 인증 실패로 막힌 전화번호의 차단 종료 시각 (없으면 NULL)
DROP FUNCTION IF EXISTS fn_auth_block $$
CREATE FUNCTION fn_auth_block(p_auth_phone VARCHAR(20)) RETURNS VARCHAR(19) NOT DETERMINISTIC
BEGIN
    RETURN (SELECT DATE_FORMAT(MAX(block_endDate), '%Y-%m-%d %H:%i:%s') FROM auth WHERE auth_phone = p_auth_phone AND block_endDate > NOW());
END $$

-- 비콘(uuid, major, minor)이 달린 매장 (없으면 NULL)
DROP FUNCTION IF EXISTS fn_beacon_shop $$
CREATE FUNCTION fn_beacon_shop(p_beacon_uuid VARCHAR(50), p_major VARCHAR(10), p_minor VARCHAR(10)) RETURNS INT NOT DETERMINISTIC
BEGIN
    RETURN (SELECT shop_idx FROM beacon WHERE beacon_uuid = p_beacon_uuid AND major = p_major AND minor = p_minor);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Log_insert $$
CREATE PROCEDURE Usp_Web_Log_insert(IN p_result_code INT, IN p_result_data TEXT, IN p_message TEXT, IN p_log_type VARCHAR(20), IN p_log_category VARCHAR(50),
    IN p_request_name VARCHAR(200), IN p_form_data TEXT, IN p_query_data TEXT, IN p_client_ip VARCHAR(50))
BEGIN
    INSERT INTO web_log (result_code, result_data, message, log_type, log_category, request_name, form_data, query_data, client_ip)
    VALUES (p_result_code, p_result_data, p_message, p_log_type, p_log_category, p_request_name, p_form_data, p_query_data, p_client_ip);
END $$

-- ===== App =====

DROP PROCEDURE IF EXISTS Usp_Web_Get_AppVersionCheck $$
CREATE PROCEDURE Usp_Web_Get_AppVersionCheck(IN p_os_type VARCHAR(10))
BEGIN
    SELECT os_type, app_version, force_update, store_url, reg_date FROM app_version WHERE os_type = p_os_type ORDER BY version_idx DESC;
END $$

-- ===== Users =====

DROP PROCEDURE IF EXISTS Usp_Web_Get_Userinfo_By_idx $$
CREATE PROCEDURE Usp_Web_Get_Userinfo_By_idx(IN p_u_idx INT)
BEGIN
    SELECT u_idx, phone, birth_year, birth_month, birth_day, email, sex, addr, device_id, app_id, os_type, u_status, coin, reg_date
    FROM user_info WHERE u_idx = p_u_idx;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Userinfo_By_phone $$
CREATE PROCEDURE Usp_Web_Get_Userinfo_By_phone(IN p_phone VARCHAR(20))
BEGIN
    SELECT u_status FROM user_info WHERE phone = p_phone ORDER BY u_idx DESC;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Insert $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Insert(IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(300), IN p_os_type VARCHAR(10), OUT p_ResultCode INT)
BEGIN
    INSERT INTO user_info (device_id, app_id, os_type) VALUES (p_device_id, p_app_id, p_os_type);
    CALL Usp_Web_Get_Userinfo_By_idx(LAST_INSERT_ID());
    SET p_ResultCode = 1;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Appid_update $$
CREATE PROCEDURE Usp_Web_Set_Appid_update(IN p_u_idx INT, IN p_app_id VARCHAR(300), OUT p_ResultCode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM user_info WHERE u_idx = p_u_idx) THEN
        SET p_ResultCode = -1;  -- 없는 사용자
    ELSE
        UPDATE user_info SET app_id = p_app_id WHERE u_idx = p_u_idx;
        SET p_ResultCode = 1;
    END IF;
END $$

-- 인증번호 발송: 하루 5회까지, 인증 실패로 막힌 번호는 차단 종료 시각까지 불가
DROP PROCEDURE IF EXISTS Usp_Web_Set_Auth_Insert $$
CREATE PROCEDURE Usp_Web_Set_Auth_Insert(IN p_auth_type INT, IN p_auth_phone VARCHAR(20),
    OUT p_auth_idx INT, OUT p_auth_count INT, OUT p_block_endDate VARCHAR(19), OUT p_ResultCode INT)
BEGIN
    DECLARE v_auth_num VARCHAR(6) DEFAULT LPAD(FLOOR(RAND() * 1000000), 6, '0');
    SET p_auth_idx = 0;
    SET p_block_endDate = fn_auth_block(p_auth_phone);
    SELECT COUNT(*) INTO p_auth_count FROM auth WHERE auth_phone = p_auth_phone AND reg_date >= CURDATE();
    IF p_block_endDate IS NOT NULL THEN
        SET p_ResultCode = -2;  -- 인증 실패 초과로 차단 중
    ELSEIF p_auth_count >= 5 THEN
        SET p_block_endDate = DATE_FORMAT(CURDATE() + INTERVAL 1 DAY, '%Y-%m-%d %H:%i:%s');
        SET p_ResultCode = -1;  -- 하루 발송 횟수 초과
    ELSE
        INSERT INTO auth (auth_type, auth_phone, auth_num) VALUES (p_auth_type, p_auth_phone, v_auth_num);
        SET p_auth_idx = LAST_INSERT_ID();
        INSERT INTO sms_queue (phone, message) VALUES (p_auth_phone, CONCAT('[샘플서비스] 인증번호 [', v_auth_num, ']'));
        SET p_auth_count = p_auth_count + 1;
        SET p_ResultCode = 1;
    END IF;
END $$

-- 인증번호 확인: 맞으면 확인(1), 틀리면 실패 횟수(auth_count)를 세고 5회째에 30분 차단
DROP PROCEDURE IF EXISTS Usp_Web_Set_Auth_CheckProcess $$
CREATE PROCEDURE Usp_Web_Set_Auth_CheckProcess(IN p_auth_idx INT, IN p_auth_type INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(20),
    OUT p_auth_count INT, OUT p_block_endDate VARCHAR(19), OUT p_ResultCode INT)
BEGIN
    DECLARE v_auth_num VARCHAR(6);
    SELECT auth_num, fail_count INTO v_auth_num, p_auth_count FROM auth
    WHERE auth_idx = p_auth_idx AND auth_type = p_auth_type AND auth_phone = p_auth_phone;
    SET p_block_endDate = fn_auth_block(p_auth_phone);
    IF v_auth_num IS NULL THEN
        SET p_auth_count = 0;
        SET p_ResultCode = -1;  -- 인증 요청 없음
    ELSEIF p_block_endDate IS NOT NULL THEN
        SET p_ResultCode = -2;  -- 차단 중
    ELSEIF v_auth_num = p_auth_num THEN
        UPDATE auth SET auth_status = 1 WHERE auth_idx = p_auth_idx;
        SET p_ResultCode = 1;
    ELSE
        SET p_auth_count = p_auth_count + 1;
        UPDATE auth SET fail_count = p_auth_count, block_endDate = IF(p_auth_count >= 5, NOW() + INTERVAL 30 MINUTE, NULL) WHERE auth_idx = p_auth_idx;
        SET p_block_endDate = fn_auth_block(p_auth_phone);
        SET p_ResultCode = IF(p_block_endDate IS NULL, -3, -2);  -- -3 인증번호 틀림
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Auth_Check $$
CREATE PROCEDURE Usp_Web_Get_Auth_Check(IN p_auth_idx INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(20), OUT p_ResultCode INT)
BEGIN
    SET p_ResultCode = IF(EXISTS (SELECT 1 FROM auth WHERE auth_idx = p_auth_idx AND auth_phone = p_auth_phone AND auth_num = p_auth_num AND auth_status = 1), 1, -1);
END $$

-- 회원 정보 저장 (가입, 임시 사용자 가입 공통)
DROP PROCEDURE IF EXISTS Usp_User_Set_Detail $$
CREATE PROCEDURE Usp_User_Set_Detail(IN p_u_idx INT, IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_birth_year VARCHAR(4), IN p_birth_month VARCHAR(2),
    IN p_birth_day VARCHAR(2), IN p_email VARCHAR(100), IN p_sex VARCHAR(1), IN p_addr VARCHAR(200), IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(300), IN p_os_type VARCHAR(10))
BEGIN
    UPDATE user_info SET pwd = SHA2(p_pwd, 256), phone = p_phone, birth_year = p_birth_year, birth_month = p_birth_month, birth_day = p_birth_day,
        email = IFNULL(p_email, ''), sex = p_sex, addr = p_addr, device_id = p_device_id, app_id = p_app_id, os_type = p_os_type, u_status = 1
    WHERE u_idx = p_u_idx;
END $$

-- 가입: 사용 중인 번호는 실패, 탈퇴(-9)한 계정은 같은 번호로 다시 가입
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Insert $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Insert(IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_birth_year VARCHAR(4), IN p_birth_month VARCHAR(2),
    IN p_birth_day VARCHAR(2), IN p_email VARCHAR(100), IN p_sex VARCHAR(1), IN p_addr VARCHAR(200), IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(300),
    IN p_os_type VARCHAR(10), OUT p_u_idx INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_u_status INT;
    SET p_u_idx = NULL;
    SELECT u_idx, u_status INTO p_u_idx, v_u_status FROM user_info WHERE phone = p_phone ORDER BY u_idx DESC LIMIT 1;
    IF v_u_status <> -9 THEN
        SET p_u_idx = 0;
        SET p_ResultCode = -1;  -- 이미 가입된 번호
    ELSE
        IF p_u_idx IS NULL THEN
            INSERT INTO user_info (phone) VALUES (p_phone);
            SET p_u_idx = LAST_INSERT_ID();
        END IF;
        CALL Usp_User_Set_Detail(p_u_idx, p_pwd, p_phone, p_birth_year, p_birth_month, p_birth_day, p_email, p_sex, p_addr, p_device_id, p_app_id, p_os_type);
        SET p_ResultCode = 1;
    END IF;
END $$

-- 로그인: 정상(1) 계정의 번호와 비밀번호가 맞으면 단말 정보와 새 번호 저장 (새 번호는 다른 계정이 쓰지 않는 것만)
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Login $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Login(IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_new_phone VARCHAR(20), IN p_device_id VARCHAR(200),
    IN p_app_id VARCHAR(300), IN p_os_type VARCHAR(10), OUT p_u_idx INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_pwd CHAR(64);
    SET p_u_idx = NULL;
    SELECT u_idx, pwd INTO p_u_idx, v_pwd FROM user_info WHERE phone = p_phone AND u_status = 1 ORDER BY u_idx DESC LIMIT 1;
    IF p_u_idx IS NULL THEN
        SET p_ResultCode = -1;  -- 사용할 수 있는 계정 없음
    ELSEIF v_pwd <> SHA2(p_pwd, 256) THEN
        SET p_u_idx = 0;
        SET p_ResultCode = -2;  -- 비밀번호 틀림
    ELSEIF EXISTS (SELECT 1 FROM user_info WHERE phone = p_new_phone AND u_idx <> p_u_idx AND u_status <> -9) THEN
        SET p_u_idx = 0;
        SET p_ResultCode = -4;  -- 새 번호를 다른 계정이 사용 중
    ELSE
        UPDATE user_info SET device_id = p_device_id, app_id = p_app_id, os_type = p_os_type, phone = IF(IFNULL(p_new_phone, '') = '', phone, p_new_phone)
        WHERE u_idx = p_u_idx;
        SET p_ResultCode = 1;
    END IF;
END $$

-- 임시 사용자를 회원으로 전환
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Join $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Join(IN p_u_idx INT, IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_birth_year VARCHAR(4), IN p_birth_month VARCHAR(2),
    IN p_birth_day VARCHAR(2), IN p_email VARCHAR(100), IN p_sex VARCHAR(1), IN p_addr VARCHAR(200), IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(300),
    IN p_os_type VARCHAR(10), OUT p_ResultCode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM user_info WHERE u_idx = p_u_idx AND phone IS NULL) THEN
        SET p_ResultCode = -1;  -- 임시 사용자가 아님
    ELSEIF EXISTS (SELECT 1 FROM user_info WHERE phone = p_phone AND u_status <> -9) THEN
        SET p_ResultCode = -2;  -- 이미 가입된 번호
    ELSE
        CALL Usp_User_Set_Detail(p_u_idx, p_pwd, p_phone, p_birth_year, p_birth_month, p_birth_day, p_email, p_sex, p_addr, p_device_id, p_app_id, p_os_type);
        SET p_ResultCode = 1;
    END IF;
END $$

-- 임시 사용자가 기존 계정으로 로그인: 그 계정이 단말을 넘겨받음
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Transfer $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Transfer(IN p_temp_u_idx INT, IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_new_phone VARCHAR(20),
    IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(300), IN p_os_type VARCHAR(10), OUT p_u_idx INT, OUT p_ResultCode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM user_info WHERE u_idx = p_temp_u_idx AND phone IS NULL) THEN
        SET p_u_idx = 0;
        SET p_ResultCode = -3;  -- 임시 사용자가 아님
    ELSE
        CALL Usp_Web_Set_Userinfo_Login(p_pwd, p_phone, p_new_phone, p_device_id, p_app_id, p_os_type, p_u_idx, p_ResultCode);
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Hold $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Hold(IN p_phone VARCHAR(20), OUT p_ResultCode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM user_info WHERE phone = p_phone AND u_status <> -9) THEN
        SET p_ResultCode = -1;  -- 탈퇴할 계정 없음
    ELSE
        UPDATE user_info SET u_status = -9 WHERE phone = p_phone;
        SET p_ResultCode = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_TempPassword_update $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_TempPassword_update(IN p_auth_idx INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(20),
    OUT p_pwd VARCHAR(10), OUT p_ResultCode INT)
BEGIN
    SET p_pwd = LEFT(MD5(RAND()), 8);
    UPDATE user_info SET pwd = SHA2(p_pwd, 256) WHERE phone = p_auth_phone AND u_status <> -9;
    IF ROW_COUNT() = 0 THEN
        SET p_pwd = '';
        SET p_ResultCode = -1;  -- 계정 없음
    ELSE
        SET p_ResultCode = 1;
    END IF;
END $$

-- ===== Check-in and coins =====

DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Insert $$
CREATE PROCEDURE Usp_Web_Set_Check_Insert(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_Major VARCHAR(10), IN p_Minor VARCHAR(10), IN p_check_ip VARCHAR(50),
    OUT p_TotalCheckMin INT, OUT p_nowDate VARCHAR(19), OUT p_check_certkey CHAR(32), OUT p_shop_name VARCHAR(100), OUT p_ResultCode INT)
BEGIN
    DECLARE v_shop_idx INT DEFAULT fn_beacon_shop(p_beacon_uuid, p_Major, p_Minor);
    SET p_nowDate = DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:%s');
    SELECT shop_name INTO p_shop_name FROM shop_info WHERE shop_idx = v_shop_idx;
    IF v_shop_idx IS NULL THEN
        SET p_ResultCode = -1;  -- 등록되지 않은 비콘
    ELSEIF NOT EXISTS (SELECT 1 FROM user_info WHERE u_idx = p_u_idx) THEN
        SET p_ResultCode = -2;  -- 없는 사용자
    ELSE
        SET p_check_certkey = REPLACE(UUID(), '-', '');
        INSERT INTO check_info (u_idx, shop_idx, check_certkey, check_ip) VALUES (p_u_idx, v_shop_idx, p_check_certkey, p_check_ip);
        SELECT IFNULL(MAX(total_min), 0) INTO p_TotalCheckMin FROM v_user_shop_min WHERE u_idx = p_u_idx AND shop_idx = v_shop_idx;
        SET p_ResultCode = 1;
    END IF;
END $$

-- 체크아웃 공통: 머문 시간(분)을 정하고 매장별 합계와 코인 교환 가능 시간을 돌려줌
DROP PROCEDURE IF EXISTS Usp_Check_Close $$
CREATE PROCEDURE Usp_Check_Close(IN p_check_idx INT, OUT p_shop_idx INT, OUT p_setMin INT, OUT p_TotalCheckMin INT, OUT p_UserMin INT,
    OUT p_nowDate VARCHAR(19), OUT p_Exchangeable_Min INT, OUT p_open_exchange_popup CHAR(1), OUT p_ResultCode INT)
BEGIN
    DECLARE v_u_idx INT;
    SET p_nowDate = DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:%s');
    IF p_check_idx IS NULL THEN
        SET p_ResultCode = -2;  -- 열린 체크인 없음
    ELSE
        UPDATE check_info SET checkout_date = NOW(), check_min = TIMESTAMPDIFF(MINUTE, checkin_date, NOW()) WHERE check_idx = p_check_idx;
        SELECT u_idx, shop_idx, check_min INTO v_u_idx, p_shop_idx, p_setMin FROM check_info WHERE check_idx = p_check_idx;
        SELECT total_min, user_min, exchangeable_min INTO p_TotalCheckMin, p_UserMin, p_Exchangeable_Min FROM v_user_shop_min WHERE u_idx = v_u_idx AND shop_idx = p_shop_idx;
        SET p_open_exchange_popup = IF(p_Exchangeable_Min > 0, 'Y', 'N');
        SET p_ResultCode = 1;
    END IF;
END $$

-- 비콘으로 체크아웃
DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Update $$
CREATE PROCEDURE Usp_Web_Set_Check_Update(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_Major VARCHAR(10), IN p_Minor VARCHAR(10), IN p_check_ip VARCHAR(50),
    IN p_check_certkey CHAR(32), OUT p_shop_idx INT, OUT p_setMin INT, OUT p_TotalCheckMin INT, OUT p_UserMin INT, OUT p_nowDate VARCHAR(19),
    OUT p_Exchangeable_Min INT, OUT p_open_exchange_popup CHAR(1), OUT p_ResultCode INT)
BEGIN
    DECLARE v_shop_idx INT DEFAULT fn_beacon_shop(p_beacon_uuid, p_Major, p_Minor);
    IF v_shop_idx IS NULL THEN
        SET p_ResultCode = -1;  -- 등록되지 않은 비콘
    ELSE
        CALL Usp_Check_Close((SELECT check_idx FROM check_info WHERE check_certkey = p_check_certkey AND u_idx = p_u_idx AND shop_idx = v_shop_idx AND checkout_date IS NULL),
            p_shop_idx, p_setMin, p_TotalCheckMin, p_UserMin, p_nowDate, p_Exchangeable_Min, p_open_exchange_popup, p_ResultCode);
    END IF;
END $$

-- 수동 체크아웃: 사용자와 인증키만으로
DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Out $$
CREATE PROCEDURE Usp_Web_Set_Check_Out(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_Major VARCHAR(10), IN p_Minor VARCHAR(10), IN p_check_ip VARCHAR(50),
    IN p_check_certkey CHAR(32), OUT p_shop_idx INT, OUT p_setMin INT, OUT p_TotalCheckMin INT, OUT p_UserMin INT, OUT p_nowDate VARCHAR(19),
    OUT p_Exchangeable_Min INT, OUT p_open_exchange_popup CHAR(1), OUT p_ResultCode INT)
BEGIN
    CALL Usp_Check_Close((SELECT check_idx FROM check_info WHERE check_certkey = p_check_certkey AND u_idx = p_u_idx AND checkout_date IS NULL),
        p_shop_idx, p_setMin, p_TotalCheckMin, p_UserMin, p_nowDate, p_Exchangeable_Min, p_open_exchange_popup, p_ResultCode);
END $$

-- 코인으로 바꿀 수 있는 매장 (1코인 이상)
DROP PROCEDURE IF EXISTS usp_Web_Get_ExchangeableCoin_List $$
CREATE PROCEDURE usp_Web_Get_ExchangeableCoin_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS shop_idx, shop_name, min_per_coin, user_min, exchangeable_min DIV min_per_coin AS exchangeable_coin, exchangeable_min
    FROM v_user_shop_min WHERE u_idx = p_u_idx AND user_min >= min_per_coin ORDER BY shop_idx LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

-- 적립 시간은 있지만 아직 1코인이 안 되는 매장
DROP PROCEDURE IF EXISTS usp_Web_Get_NonExchangeableCoin_List $$
CREATE PROCEDURE usp_Web_Get_NonExchangeableCoin_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS shop_idx, shop_name, min_per_coin, user_min, min_per_coin - user_min AS need_min
    FROM v_user_shop_min WHERE u_idx = p_u_idx AND user_min > 0 AND user_min < min_per_coin ORDER BY shop_idx LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

DROP PROCEDURE IF EXISTS usp_Web_Get_ExchangeableCoin_History $$
CREATE PROCEDURE usp_Web_Get_ExchangeableCoin_History(IN p_u_idx INT, IN p_shop_idx INT)
BEGIN
    SELECT exchange_idx, shop_idx, exchange_min, exchange_coin, reg_date FROM coin_exchange
    WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx ORDER BY exchange_idx DESC;
END $$

-- 적립 시간을 코인으로: 매장의 코인당 시간 단위로만
DROP PROCEDURE IF EXISTS Usp_Web_Set_Coin_Exchange $$
CREATE PROCEDURE Usp_Web_Set_Coin_Exchange(IN p_u_idx INT, IN p_shop_idx INT, IN p_setMin INT, OUT p_exchangeCoin INT, OUT p_totalCoin INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_min_per_coin INT;
    DECLARE v_exchangeable_min INT DEFAULT 0;
    SET p_exchangeCoin = 0;
    SELECT min_per_coin INTO v_min_per_coin FROM shop_info WHERE shop_idx = p_shop_idx;
    SELECT exchangeable_min INTO v_exchangeable_min FROM v_user_shop_min WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx;
    IF v_min_per_coin IS NULL THEN
        SET p_ResultCode = -1;  -- 없는 매장
    ELSEIF p_setMin > v_exchangeable_min THEN
        SET p_ResultCode = -2;  -- 교환 가능 시간 초과
    ELSEIF p_setMin < v_min_per_coin THEN
        SET p_ResultCode = -3;  -- 1코인 미만
    ELSE
        SET p_exchangeCoin = FLOOR(p_setMin / v_min_per_coin);
        INSERT INTO coin_exchange (u_idx, shop_idx, exchange_min, exchange_coin) VALUES (p_u_idx, p_shop_idx, p_exchangeCoin * v_min_per_coin, p_exchangeCoin);
        UPDATE user_info SET coin = coin + p_exchangeCoin WHERE u_idx = p_u_idx;
        SET p_ResultCode = 1;
    END IF;
    SELECT IFNULL(MAX(coin), 0) INTO p_totalCoin FROM user_info WHERE u_idx = p_u_idx;
END $$

-- 코인 차감 공통 (잔액이 모자라면 p_paid = 0)
DROP PROCEDURE IF EXISTS Usp_Coin_Pay $$
CREATE PROCEDURE Usp_Coin_Pay(IN p_u_idx INT, IN p_coin INT, OUT p_paid INT)
BEGIN
    UPDATE user_info SET coin = coin - p_coin WHERE u_idx = p_u_idx AND coin >= p_coin AND p_coin > 0;
    SET p_paid = ROW_COUNT();
END $$

-- 매장에서 코인 사용 공통: p_confirmed 는 매장 비밀번호나 비콘 확인 결과
DROP PROCEDURE IF EXISTS Usp_Coin_Use $$
CREATE PROCEDURE Usp_Coin_Use(IN p_u_idx INT, IN p_shop_idx INT, IN p_setCoin INT, IN p_confirmed INT, OUT p_totalCoin INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_paid INT DEFAULT 0;
    IF p_confirmed = 0 THEN
        SET p_ResultCode = -1;  -- 매장 비밀번호/비콘 불일치
    ELSEIF p_setCoin < 1 THEN
        SET p_ResultCode = -3;  -- 사용 코인 오류
    ELSE
        CALL Usp_Coin_Pay(p_u_idx, p_setCoin, v_paid);
        IF v_paid = 0 THEN
            SET p_ResultCode = -2;  -- 코인 부족
        ELSE
            INSERT INTO coin_use (u_idx, shop_idx, use_coin) VALUES (p_u_idx, p_shop_idx, p_setCoin);
            SET p_ResultCode = 1;
        END IF;
    END IF;
    SELECT IFNULL(MAX(coin), 0) INTO p_totalCoin FROM user_info WHERE u_idx = p_u_idx;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Coin_Use_password $$
CREATE PROCEDURE Usp_Web_Set_Coin_Use_password(IN p_u_idx INT, IN p_shop_idx INT, IN p_shop_password VARCHAR(64), IN p_setCoin INT, OUT p_totalCoin INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_confirmed INT DEFAULT EXISTS (SELECT 1 FROM shop_info WHERE shop_idx = p_shop_idx AND BINARY shop_password = p_shop_password);
    CALL Usp_Coin_Use(p_u_idx, p_shop_idx, p_setCoin, v_confirmed, p_totalCoin, p_ResultCode);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Coin_Use_Beacon $$
CREATE PROCEDURE Usp_Web_Set_Coin_Use_Beacon(IN p_u_idx INT, IN p_shop_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_beacon_major VARCHAR(10), IN p_beacon_minor VARCHAR(10),
    IN p_setCoin INT, OUT p_totalCoin INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_confirmed INT DEFAULT IFNULL(fn_beacon_shop(p_beacon_uuid, p_beacon_major, p_beacon_minor) = p_shop_idx, 0);
    CALL Usp_Coin_Use(p_u_idx, p_shop_idx, p_setCoin, v_confirmed, p_totalCoin, p_ResultCode);
END $$

-- ===== Coupons =====

-- sort: 2 거리순, 3 가격순, 그 외 최신순. available Y: 지금 코인으로 살 수 있는 것만. searchText: 쿠폰명 또는 가맹점명
DROP PROCEDURE IF EXISTS Usp_Web_Get_Coupon_List $$
CREATE PROCEDURE Usp_Web_Get_Coupon_List(IN p_u_idx INT, IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_coupon_category VARCHAR(20),
    IN p_sort VARCHAR(10), IN p_available VARCHAR(1), IN p_searchText VARCHAR(100), IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    DECLARE v_coin INT DEFAULT (SELECT coin FROM user_info WHERE u_idx = p_u_idx);
    SELECT SQL_CALC_FOUND_ROWS * FROM (
        SELECT m.coupon_master_idx, m.coupon_name, m.coupon_category, m.price_coin, m.total_count - m.issue_count AS remain_count, m.start_date, m.end_date,
            s.shop_idx, s.shop_name, s.addr, fn_distance(p_latitude, p_longitude, s.latitude, s.longitude) AS distance
        FROM coupon_master m JOIN shop_info s ON s.shop_idx = m.shop_idx
        WHERE NOW() BETWEEN m.start_date AND m.end_date
          AND (IFNULL(p_coupon_category, '') = '' OR m.coupon_category = p_coupon_category)
          AND (IFNULL(p_available, 'N') <> 'Y' OR (m.price_coin <= IFNULL(v_coin, 0) AND m.total_count > m.issue_count))
          AND (m.coupon_name LIKE CONCAT('%', IFNULL(p_searchText, ''), '%') OR s.shop_name LIKE CONCAT('%', IFNULL(p_searchText, ''), '%'))
    ) t
    ORDER BY (CASE WHEN p_sort = '2' THEN distance END) IS NULL, CASE WHEN p_sort = '2' THEN distance END,
        CASE WHEN p_sort = '3' THEN price_coin END, coupon_master_idx DESC
    LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Coupon_Detail $$
CREATE PROCEDURE Usp_Web_Get_Coupon_Detail(IN p_coupon_master_idx INT)
BEGIN
    SELECT m.coupon_master_idx, m.coupon_name, m.coupon_category, m.price_coin, m.total_count - m.issue_count AS remain_count, m.start_date, m.end_date,
        s.shop_idx, s.shop_name, s.addr, s.tel, s.latitude, s.longitude
    FROM coupon_master m JOIN shop_info s ON s.shop_idx = m.shop_idx WHERE m.coupon_master_idx = p_coupon_master_idx;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_MyCoupon_Detail $$
CREATE PROCEDURE Usp_Web_Get_MyCoupon_Detail(IN p_coupon_idx INT)
BEGIN
    SELECT c.coupon_idx, c.u_idx, c.use_yn, c.use_date, c.reg_date, IF(m.end_date < NOW(), 'Y', 'N') AS expire_yn,
        m.coupon_master_idx, m.coupon_name, m.coupon_category, m.price_coin, m.end_date, s.shop_idx, s.shop_name, s.addr, s.tel
    FROM coupon c JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx JOIN shop_info s ON s.shop_idx = m.shop_idx
    WHERE c.coupon_idx = p_coupon_idx;
END $$

-- 쿠폰 구매: 판매 기간, 남은 수량, 코인 잔액 확인
DROP PROCEDURE IF EXISTS Usp_Web_Set_Coupon_Exchange $$
CREATE PROCEDURE Usp_Web_Set_Coupon_Exchange(IN p_u_idx INT, IN p_coupon_master_idx INT, OUT p_coupon_idx INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_price INT;
    DECLARE v_running INT;
    DECLARE v_remain INT;
    DECLARE v_paid INT DEFAULT 0;
    SET p_coupon_idx = 0;
    START TRANSACTION;
    SELECT price_coin, NOW() BETWEEN start_date AND end_date, total_count - issue_count INTO v_price, v_running, v_remain
    FROM coupon_master WHERE coupon_master_idx = p_coupon_master_idx FOR UPDATE;
    IF v_price IS NULL THEN
        SET p_ResultCode = -1;  -- 없는 쿠폰
    ELSEIF v_running = 0 THEN
        SET p_ResultCode = -2;  -- 판매 기간 아님
    ELSEIF v_remain < 1 THEN
        SET p_ResultCode = -3;  -- 매진
    ELSE
        CALL Usp_Coin_Pay(p_u_idx, v_price, v_paid);
        IF v_paid = 0 THEN
            SET p_ResultCode = -4;  -- 코인 부족
        ELSE
            UPDATE coupon_master SET issue_count = issue_count + 1 WHERE coupon_master_idx = p_coupon_master_idx;
            INSERT INTO coupon (coupon_master_idx, u_idx) VALUES (p_coupon_master_idx, p_u_idx);
            SET p_coupon_idx = LAST_INSERT_ID();
            SET p_ResultCode = 1;
        END IF;
    END IF;
    COMMIT;
END $$

-- 쿠폰 사용 공통: 본인 쿠폰, 미사용, 그 매장, 기간 내, p_confirmed 는 매장 비밀번호나 비콘 확인 결과
DROP PROCEDURE IF EXISTS Usp_Coupon_Use $$
CREATE PROCEDURE Usp_Coupon_Use(IN p_u_idx INT, IN p_coupon_idx INT, IN p_shop_idx INT, IN p_confirmed INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_u_idx INT;
    DECLARE v_use_yn CHAR(1);
    DECLARE v_shop_idx INT;
    DECLARE v_expired INT;
    SELECT c.u_idx, c.use_yn, m.shop_idx, m.end_date < NOW() INTO v_u_idx, v_use_yn, v_shop_idx, v_expired
    FROM coupon c JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx WHERE c.coupon_idx = p_coupon_idx;
    IF v_u_idx IS NULL OR v_u_idx <> p_u_idx THEN
        SET p_ResultCode = -1;  -- 본인 쿠폰 아님
    ELSEIF v_use_yn = 'Y' THEN
        SET p_ResultCode = -2;  -- 이미 사용
    ELSEIF v_shop_idx <> p_shop_idx THEN
        SET p_ResultCode = -3;  -- 다른 매장
    ELSEIF p_confirmed = 0 THEN
        SET p_ResultCode = -4;  -- 매장 비밀번호/비콘 불일치
    ELSEIF v_expired = 1 THEN
        SET p_ResultCode = -5;  -- 기간 지남
    ELSE
        UPDATE coupon SET use_yn = 'Y', use_date = NOW() WHERE coupon_idx = p_coupon_idx;
        SET p_ResultCode = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Coupon_Use_Password $$
CREATE PROCEDURE Usp_Web_Set_Coupon_Use_Password(IN p_u_idx INT, IN p_coupon_idx INT, IN p_shop_idx INT, IN p_pwd VARCHAR(64), OUT p_ResultCode INT)
BEGIN
    DECLARE v_confirmed INT DEFAULT EXISTS (SELECT 1 FROM shop_info WHERE shop_idx = p_shop_idx AND BINARY shop_password = p_pwd);
    CALL Usp_Coupon_Use(p_u_idx, p_coupon_idx, p_shop_idx, v_confirmed, p_ResultCode);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Coupon_Use_Beacon $$
CREATE PROCEDURE Usp_Web_Set_Coupon_Use_Beacon(IN p_u_idx INT, IN p_coupon_idx INT, IN p_shop_idx INT, IN p_beacon_uuid VARCHAR(50),
    IN p_beacon_major VARCHAR(10), IN p_beacon_minor VARCHAR(10), OUT p_ResultCode INT)
BEGIN
    DECLARE v_confirmed INT DEFAULT IFNULL(fn_beacon_shop(p_beacon_uuid, p_beacon_major, p_beacon_minor) = p_shop_idx, 0);
    CALL Usp_Coupon_Use(p_u_idx, p_coupon_idx, p_shop_idx, v_confirmed, p_ResultCode);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_MyCoupon_List $$
CREATE PROCEDURE Usp_Web_Get_MyCoupon_List(IN p_u_idx INT, IN p_category VARCHAR(20), IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS c.coupon_idx, c.use_yn, c.use_date, c.reg_date, IF(m.end_date < NOW(), 'Y', 'N') AS expire_yn,
        m.coupon_master_idx, m.coupon_name, m.coupon_category, m.end_date, s.shop_idx, s.shop_name
    FROM coupon c JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx JOIN shop_info s ON s.shop_idx = m.shop_idx
    WHERE c.u_idx = p_u_idx AND (IFNULL(p_category, '') = '' OR m.coupon_category = p_category)
    ORDER BY c.coupon_idx DESC LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

-- 사용했거나 기간이 지난 쿠폰 삭제
DROP PROCEDURE IF EXISTS Usp_Web_Set_MyCoupon_Delete $$
CREATE PROCEDURE Usp_Web_Set_MyCoupon_Delete(IN p_u_idx INT, OUT p_ResultCode INT)
BEGIN
    DELETE c FROM coupon c JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx
    WHERE c.u_idx = p_u_idx AND (c.use_yn = 'Y' OR m.end_date < NOW());
    SET p_ResultCode = 1;
END $$

-- ===== Donations =====

DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_list $$
CREATE PROCEDURE Usp_Web_Get_Donation_list(IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS d_idx, title, image_url, goal_coin, total_coin, start_date, end_date FROM donation ORDER BY d_idx DESC LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_detail $$
CREATE PROCEDURE Usp_Web_Get_Donation_detail(IN p_d_idx INT)
BEGIN
    SELECT d_idx, title, contents, image_url, goal_coin, total_coin, start_date, end_date, reg_date FROM donation WHERE d_idx = p_d_idx;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_History $$
CREATE PROCEDURE Usp_Web_Get_Donation_History(IN p_d_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS history_idx, u_idx, coin, reg_date FROM donation_history WHERE d_idx = p_d_idx ORDER BY history_idx DESC LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_Use_History $$
CREATE PROCEDURE Usp_Web_Get_Donation_Use_History(IN p_d_idx INT)
BEGIN
    SELECT use_idx, d_idx, title, contents, image_url, reg_date FROM donation_use_history WHERE d_idx = p_d_idx ORDER BY use_idx DESC;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Donation_Use $$
CREATE PROCEDURE Usp_Web_Set_Donation_Use(IN p_u_idx INT, IN p_d_idx INT, IN p_coin INT, OUT p_ResultCode INT)
BEGIN
    DECLARE v_paid INT DEFAULT 0;
    IF NOT EXISTS (SELECT 1 FROM donation WHERE d_idx = p_d_idx) THEN
        SET p_ResultCode = -1;  -- 없는 캠페인
    ELSEIF p_coin < 1 THEN
        SET p_ResultCode = -2;  -- 기부 코인 오류
    ELSE
        START TRANSACTION;
        CALL Usp_Coin_Pay(p_u_idx, p_coin, v_paid);
        IF v_paid = 0 THEN
            SET p_ResultCode = -3;  -- 코인 부족
        ELSE
            UPDATE donation SET total_coin = total_coin + p_coin WHERE d_idx = p_d_idx;
            INSERT INTO donation_history (d_idx, u_idx, coin) VALUES (p_d_idx, p_u_idx, p_coin);
            SET p_ResultCode = 1;
        END IF;
        COMMIT;
    END IF;
END $$

-- ===== Board =====

DROP PROCEDURE IF EXISTS usp_Web_Get_Board_List $$
CREATE PROCEDURE usp_Web_Get_Board_List(IN p_board_type INT, IN p_page INT, IN p_searchText VARCHAR(100), OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS board_idx, title, contents, reg_date FROM board
    WHERE board_type = p_board_type AND (title LIKE CONCAT('%', IFNULL(p_searchText, ''), '%') OR contents LIKE CONCAT('%', IFNULL(p_searchText, ''), '%'))
    ORDER BY board_idx DESC LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

DROP PROCEDURE IF EXISTS usp_Web_Get_FAQ_List $$
CREATE PROCEDURE usp_Web_Get_FAQ_List(IN p_faq_category VARCHAR(20), IN p_page INT, IN p_searchText VARCHAR(100), OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS faq_idx, faq_category, question, answer, reg_date FROM faq
    WHERE (IFNULL(p_faq_category, '') = '' OR faq_category = p_faq_category)
      AND (question LIKE CONCAT('%', IFNULL(p_searchText, ''), '%') OR answer LIKE CONCAT('%', IFNULL(p_searchText, ''), '%'))
    ORDER BY faq_idx DESC LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

-- ===== Shops =====

-- 매장 목록 공통: sort 2 거리순, 3 이름순, 그 외 최신순. p_bookmark_only 1 이면 즐겨찾기한 매장만
DROP PROCEDURE IF EXISTS Usp_Shop_List $$
CREATE PROCEDURE Usp_Shop_List(IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_u_idx INT, IN p_page INT, IN p_shop_category VARCHAR(20),
    IN p_searchText VARCHAR(100), IN p_sort VARCHAR(10), IN p_shop_type VARCHAR(20), IN p_bookmark_only INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT SQL_CALC_FOUND_ROWS * FROM (
        SELECT s.shop_idx, s.shop_name, s.shop_category, s.shop_type, s.addr, s.tel, s.latitude, s.longitude, s.min_per_coin,
            fn_distance(p_latitude, p_longitude, s.latitude, s.longitude) AS distance, IF(b.u_idx IS NULL, 'N', 'Y') AS bookmark_yn
        FROM shop_info s LEFT JOIN bookmark b ON b.shop_idx = s.shop_idx AND b.u_idx = p_u_idx
        WHERE (IFNULL(p_shop_category, '') = '' OR s.shop_category = p_shop_category)
          AND (IFNULL(p_shop_type, '') = '' OR s.shop_type = p_shop_type)
          AND (s.shop_name LIKE CONCAT('%', IFNULL(p_searchText, ''), '%') OR s.addr LIKE CONCAT('%', IFNULL(p_searchText, ''), '%'))
          AND (p_bookmark_only = 0 OR b.u_idx IS NOT NULL)
    ) t
    ORDER BY (CASE WHEN p_sort = '2' THEN distance END) IS NULL, CASE WHEN p_sort = '2' THEN distance END,
        CASE WHEN p_sort = '3' THEN shop_name END, shop_idx DESC
    LIMIT v_offset, 10;
    SET p_totalpage = CEIL(FOUND_ROWS() / 10);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Shopinfo_list $$
CREATE PROCEDURE Usp_Web_Get_Shopinfo_list(IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_u_idx INT, IN p_page INT, IN p_shop_category VARCHAR(20),
    IN p_searchText VARCHAR(100), IN p_sort VARCHAR(10), IN p_shop_type VARCHAR(20), OUT p_totalpage INT)
BEGIN
    CALL Usp_Shop_List(p_latitude, p_longitude, p_u_idx, p_page, p_shop_category, p_searchText, p_sort, p_shop_type, 0, p_totalpage);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_ShopBookmark_List $$
CREATE PROCEDURE Usp_Web_Get_ShopBookmark_List(IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_u_idx INT, IN p_page INT,
    IN p_searchText VARCHAR(100), IN p_sort VARCHAR(10), OUT p_totalpage INT)
BEGIN
    CALL Usp_Shop_List(p_latitude, p_longitude, p_u_idx, p_page, '', p_searchText, p_sort, '', 1, p_totalpage);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Shopinfo_View $$
CREATE PROCEDURE Usp_Web_Get_Shopinfo_View(IN p_u_idx INT, IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_shop_idx INT)
BEGIN
    SELECT s.shop_idx, s.shop_name, s.shop_category, s.shop_type, s.addr, s.tel, s.latitude, s.longitude, s.min_per_coin,
        fn_distance(p_latitude, p_longitude, s.latitude, s.longitude) AS distance,
        IF(EXISTS (SELECT 1 FROM bookmark WHERE u_idx = p_u_idx AND shop_idx = s.shop_idx), 'Y', 'N') AS bookmark_yn
    FROM shop_info s WHERE s.shop_idx = p_shop_idx;
END $$

-- 매장 상세: 매장, 이미지, 카테고리, 판매 중인 쿠폰, 사용자의 적립 시간
DROP PROCEDURE IF EXISTS Usp_Web_Get_Shopinfo_Detail $$
CREATE PROCEDURE Usp_Web_Get_Shopinfo_Detail(IN p_u_idx INT, IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_shop_idx INT)
BEGIN
    CALL Usp_Web_Get_Shopinfo_View(p_u_idx, p_latitude, p_longitude, p_shop_idx);
    SELECT image_idx, image_url FROM shop_image WHERE shop_idx = p_shop_idx ORDER BY image_idx;
    SELECT c.category_code, c.category_name FROM category c JOIN shop_info s ON s.shop_category = c.category_code WHERE s.shop_idx = p_shop_idx;
    SELECT coupon_master_idx, coupon_name, coupon_category, price_coin, total_count - issue_count AS remain_count, start_date, end_date
    FROM coupon_master WHERE shop_idx = p_shop_idx AND NOW() BETWEEN start_date AND end_date ORDER BY coupon_master_idx DESC;
    SELECT total_min AS TotalCheckMin, user_min AS UserMin FROM v_user_shop_min WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx;
END $$

-- 리뷰 작성 가능: 체크인한 적이 있고 아직 리뷰가 없을 때
DROP PROCEDURE IF EXISTS Usp_Web_Get_ShopReview_Check $$
CREATE PROCEDURE Usp_Web_Get_ShopReview_Check(IN p_u_idx INT, IN p_shop_idx INT, OUT p_ResultCode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM check_info WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx) THEN
        SET p_ResultCode = -1;  -- 체크인 이력 없음
    ELSEIF EXISTS (SELECT 1 FROM shop_review WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx) THEN
        SET p_ResultCode = -2;  -- 이미 리뷰 작성
    ELSE
        SET p_ResultCode = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopBookmark_Insert $$
CREATE PROCEDURE Usp_Web_Set_ShopBookmark_Insert(IN p_u_idx INT, IN p_shop_idx INT, OUT p_ResultCode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM shop_info WHERE shop_idx = p_shop_idx) THEN
        SET p_ResultCode = -2;  -- 없는 매장
    ELSEIF EXISTS (SELECT 1 FROM bookmark WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx) THEN
        SET p_ResultCode = -1;  -- 이미 즐겨찾기
    ELSE
        INSERT INTO bookmark (u_idx, shop_idx) VALUES (p_u_idx, p_shop_idx);
        SET p_ResultCode = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopBookmark_Delete $$
CREATE PROCEDURE Usp_Web_Set_ShopBookmark_Delete(IN p_u_idx INT, IN p_shop_idx INT, OUT p_ResultCode INT)
BEGIN
    DELETE FROM bookmark WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx;
    SET p_ResultCode = IF(ROW_COUNT() = 0, -1, 1);  -- -1 즐겨찾기 없음
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_ShopReview_List $$
CREATE PROCEDURE Usp_Web_Get_ShopReview_List(IN p_shop_idx INT, IN p_page INT, OUT p_totalpage INT, OUT p_Avg INT, OUT p_tcnt INT)
BEGIN
    DECLARE v_offset INT DEFAULT fn_page_offset(p_page);
    SELECT review_idx, shop_idx, u_idx, review_contents, grade, review_image, reg_date FROM shop_review
    WHERE shop_idx = p_shop_idx ORDER BY review_idx DESC LIMIT v_offset, 10;
    SELECT COUNT(*), IFNULL(ROUND(AVG(grade)), 0) INTO p_tcnt, p_Avg FROM shop_review WHERE shop_idx = p_shop_idx;
    SET p_totalpage = CEIL(p_tcnt / 10);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopReview_Insert $$
CREATE PROCEDURE Usp_Web_Set_ShopReview_Insert(IN p_shop_idx INT, IN p_u_idx INT, IN p_review_contents TEXT, IN p_grade INT, IN p_review_image VARCHAR(300), OUT p_ResultCode INT)
BEGIN
    INSERT INTO shop_review (shop_idx, u_idx, review_contents, grade, review_image) VALUES (p_shop_idx, p_u_idx, p_review_contents, p_grade, p_review_image);
    SET p_ResultCode = 1;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopReviewReport_Insert $$
CREATE PROCEDURE Usp_Web_Set_ShopReviewReport_Insert(IN p_review_idx INT, IN p_u_idx INT, IN p_reason_category VARCHAR(20), IN p_reason_contents VARCHAR(500),
    OUT p_ReportCnt INT, OUT p_ResultCode INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM shop_review WHERE review_idx = p_review_idx) THEN
        SET p_ResultCode = -1;  -- 없는 리뷰
    ELSEIF EXISTS (SELECT 1 FROM review_report WHERE review_idx = p_review_idx AND u_idx = p_u_idx) THEN
        SET p_ResultCode = -2;  -- 이미 신고
    ELSE
        INSERT INTO review_report (review_idx, u_idx, reason_category, reason_contents) VALUES (p_review_idx, p_u_idx, p_reason_category, p_reason_contents);
        SET p_ResultCode = 1;
    END IF;
    SELECT COUNT(*) INTO p_ReportCnt FROM review_report WHERE review_idx = p_review_idx;
END $$

-- 본인 리뷰만 삭제
DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopReview_Delete $$
CREATE PROCEDURE Usp_Web_Set_ShopReview_Delete(IN p_shop_idx INT, IN p_u_idx INT, IN p_review_idx INT, OUT p_ResultCode INT)
BEGIN
    DELETE FROM shop_review WHERE review_idx = p_review_idx AND shop_idx = p_shop_idx AND u_idx = p_u_idx;
    IF ROW_COUNT() = 0 THEN
        SET p_ResultCode = -1;  -- 본인 리뷰 아님
    ELSE
        DELETE FROM review_report WHERE review_idx = p_review_idx;
        SET p_ResultCode = 1;
    END IF;
END $$

DELIMITER ;
