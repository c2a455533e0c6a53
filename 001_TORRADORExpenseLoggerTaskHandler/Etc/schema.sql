-- ExpenseLogger database for PostgreSQL: the tables the task handler reads and writes, the 12
-- expense categories and the user 'test' that TestDataInserter adds its rows for.
CREATE TABLE users (
    id            serial       PRIMARY KEY,
    name          varchar(50)  NOT NULL UNIQUE,
    email         varchar(100) NOT NULL,
    reminder_days smallint     NOT NULL DEFAULT 0 -- EReminderDays: days ahead that reminders are sent
);

CREATE TABLE categories (
    id          smallint    PRIMARY KEY,
    description varchar(50) NOT NULL
);

CREATE TABLE expenses (
    id           serial           PRIMARY KEY,
    user_id      int              NOT NULL REFERENCES users,
    expense_date timestamp        NOT NULL,
    description  varchar(200)     NOT NULL,
    category_id  smallint         NOT NULL REFERENCES categories,
    amount       double precision NOT NULL
);

CREATE TABLE reminders (
    id            serial       PRIMARY KEY,
    user_id       int          NOT NULL REFERENCES users,
    reminder_date timestamp    NOT NULL,
    description   varchar(200) NOT NULL,
    send_email    boolean      NOT NULL
);

CREATE TABLE recurring_expenses (
    id           serial           PRIMARY KEY,
    user_id      int              NOT NULL REFERENCES users,
    category_id  smallint         NOT NULL REFERENCES categories,
    description  varchar(200)     NOT NULL,
    enabled      boolean          NOT NULL,
    expense_date timestamp        NOT NULL,
    recur_type   smallint         NOT NULL, -- ERecurType: 0 Daily, 1 Monthly, 2 Annually, 3 Once
    amount       double precision NOT NULL
);

INSERT INTO categories (id, description) VALUES
    (1, 'Groceries'), (2, 'Rent'), (3, 'Utilities'), (4, 'Transport'), (5, 'Fuel'), (6, 'Eating out'),
    (7, 'Entertainment'), (8, 'Clothing'), (9, 'Health'), (10, 'Insurance'), (11, 'Gifts'), (12, 'Other');

INSERT INTO users (name, email) VALUES ('test', 'test@localhost');
