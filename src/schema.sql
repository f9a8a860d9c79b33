-- Tables of the communication queue, its logs and the in-app store (PostgreSQL).
CREATE TABLE IF NOT EXISTS queue (
    queue_id bigserial PRIMARY KEY,
    communication_mode uuid NOT NULL,
    domain_id bigint NOT NULL,
    thread_id text,
    apidetails_code uuid NOT NULL,
    "to" text, cc text, bcc text, "from" text, subject text, body text,
    email_strategy text, encryption_key text, extras text, response text,
    support_email_id text, support_manager text, responsible_developer text,
    unicode text, entity_id text, dlt_template_id text,
    is_international_sms_allowed boolean NOT NULL DEFAULT false,
    message_type text, pn_deeplink text, attachment text,
    is_calendar_invite_as_email_attachment boolean NOT NULL DEFAULT false,
    tags text, domain_name text, event_identifier text, template_identifier text, inline_images text,
    ref_user_id bigint NOT NULL DEFAULT 0,
    is_taken boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS campaign_queue (LIKE queue INCLUDING ALL);

CREATE TABLE IF NOT EXISTS log (
    log_id bigserial PRIMARY KEY,
    log_code uuid NOT NULL,
    queue_id bigint,
    apidetails_code uuid,
    domain_id bigint,
    "to" text, cc text, bcc text, "from" text, subject text, body text, response text, extras text,
    logged_on timestamptz NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS campaign_log (
    LIKE log INCLUDING ALL,
    is_failed boolean NOT NULL DEFAULT false,
    fail_reason text
);

CREATE TABLE IF NOT EXISTS unsubscribes (
    email text NOT NULL,
    sender text,
    domain_id bigint NOT NULL
);
CREATE TABLE IF NOT EXISTS users (
    domain_id bigint NOT NULL,
    user_id bigint NOT NULL,
    name text, email text, phone_number text,
    PRIMARY KEY (domain_id, user_id)
);
CREATE TABLE IF NOT EXISTS in_app_notifications (
    notification_id bigserial PRIMARY KEY,
    domain_id bigint, user_id bigint,
    "to" text, "from" text, subject text, body text, deep_link text, attachment text,
    created_on timestamptz NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS announcements (LIKE in_app_notifications INCLUDING ALL);
