-- Galnovex365 SQLite schema: the tables, columns and indexes the stores' SQL reads or writes.
-- schema-donor.sqlite is built from this file; a fresh install copies it (CleanInstallBootstrap)
-- and BackupSchemaUpgrader adds missing tables/columns/indexes from it to older databases.
-- Columns the code also adds at run time (goals shares/currency, money_vaults.currency, wizard and
-- cloud-sync extras, expenses/debts funding ids) keep the code's type and default.
-- Regenerate: rm -f schema-donor.sqlite && python3 -c "import sqlite3;c=sqlite3.connect('schema-donor.sqlite');c.executescript(open('schema.sql').read());c.close()"

CREATE TABLE IF NOT EXISTS users (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT,
  monthly_expense_budget NUMERIC, first_name TEXT, timezone TEXT, password TEXT, locale TEXT, email TEXT,
  username TEXT, country_code TEXT, last_login_at TEXT, wizard_completed_at TEXT,
  wizard_step INTEGER NOT NULL DEFAULT 1, wizard_meta TEXT, role_title TEXT, last_name TEXT, date_format TEXT,
  password_changed_at TEXT, onboarding_completed_at TEXT, company TEXT, phone TEXT, time_format TEXT,
  email_verified_at TEXT, avatar_path TEXT, number_format TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS sessions (id TEXT PRIMARY KEY, user_id INTEGER, last_activity INTEGER,
  ip_address TEXT, user_agent TEXT, payload TEXT);
CREATE TABLE IF NOT EXISTS incomes (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  financial_origin_id INTEGER, income_category_id INTEGER, income_source_id INTEGER,
  payment_method_id INTEGER, source_id INTEGER, name TEXT, amount NUMERIC, received_at TEXT, currency TEXT,
  description TEXT, source TEXT, is_recurring INTEGER, category TEXT, notes TEXT, kind TEXT, frequency TEXT,
  next_receive_at TEXT, status TEXT, is_mandatory INTEGER, created_at TEXT, updated_at TEXT, deleted_at TEXT,
  removed_at TEXT);
CREATE TABLE IF NOT EXISTS income_sources (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  category_id INTEGER, name TEXT, is_active INTEGER, description TEXT, sort_order INTEGER, color TEXT,
  icon TEXT, created_at TEXT, updated_at TEXT, removed_at TEXT);
CREATE TABLE IF NOT EXISTS income_categories (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);
CREATE TABLE IF NOT EXISTS expenses (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  capital_fund_id INTEGER, financial_origin_id INTEGER, goal_id INTEGER, money_vault_id INTEGER,
  parent_id INTEGER, payment_method_id INTEGER, project_id INTEGER, description TEXT, amount NUMERIC,
  category_group TEXT, spent_at TEXT, payment_status TEXT, nature TEXT, subcategory TEXT,
  commits_liquidity INTEGER, category TEXT, paid_at TEXT, frequency TEXT, is_recurring INTEGER, currency TEXT,
  notes TEXT, recurrence_starts_at TEXT, recurrence_ends_at TEXT, recurrence_status TEXT, next_due_at TEXT,
  priority TEXT, attachment_path TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS expense_categories (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  name TEXT, status TEXT, is_standard INTEGER, sort_order INTEGER, slug TEXT, description TEXT, icon TEXT,
  color TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS expense_subcategories (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  expense_category_id INTEGER, name TEXT, status TEXT, is_standard INTEGER, sort_order INTEGER,
  description TEXT, slug TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS debts (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  capital_fund_id INTEGER, creditor TEXT, remaining_balance NUMERIC, interest_rate REAL, status TEXT,
  principal NUMERIC, paid_amount NUMERIC, installment NUMERIC, total_installments INTEGER,
  next_installment_date TEXT, priority TEXT, currency TEXT, start_date TEXT, due_date TEXT, notes TEXT,
  created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS assets (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  asset_type_id INTEGER, capital_fund_id INTEGER, name TEXT, current_value NUMERIC, is_archived INTEGER,
  origin TEXT, type TEXT, last_valued_at TEXT, is_liquid INTEGER, currency TEXT, purchase_value NUMERIC,
  produces_income INTEGER, monthly_income NUMERIC, notes TEXT, details TEXT, purchase_date TEXT,
  created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS asset_types (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, name TEXT,
  legacy_key TEXT, status TEXT, description TEXT, category TEXT, icon TEXT, color TEXT,
  generates_income INTEGER, includes_in_net_worth INTEGER, is_depreciable INTEGER, is_liquid INTEGER,
  sort_order INTEGER, form_fields TEXT, created_at TEXT, updated_at TEXT, deleted_at TEXT);
CREATE TABLE IF NOT EXISTS asset_valuations (id INTEGER PRIMARY KEY AUTOINCREMENT, asset_id INTEGER,
  value NUMERIC, valued_at TEXT, note TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS goals (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  capital_fund_id INTEGER, money_vault_id INTEGER, title TEXT, progress_percentage REAL,
  current_amount NUMERIC, status TEXT, fund_share_percentage REAL NOT NULL DEFAULT 0,
  vault_share_percentage REAL NOT NULL DEFAULT 0, target_amount NUMERIC, description TEXT, type TEXT,
  accumulated_amount NUMERIC, currency TEXT NOT NULL DEFAULT 'COP', color TEXT, target_date TEXT, icon TEXT,
  created_at TEXT, updated_at TEXT, deleted_at TEXT);
CREATE TABLE IF NOT EXISTS habits (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, category_id INTEGER,
  goal_id INTEGER, name TEXT, is_archived INTEGER, target_value NUMERIC, type TEXT, description TEXT,
  unit TEXT, frequency TEXT, icon TEXT, progress_contribution NUMERIC, sort_order INTEGER, color TEXT,
  planning TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS habit_categories (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, name TEXT,
  color TEXT, description TEXT, icon TEXT, sort_order INTEGER, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS habit_logs (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  habit_id INTEGER, completed INTEGER, logged_date TEXT, value NUMERIC, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS journal_entries (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  category_id INTEGER, title TEXT, entry_date TEXT, content TEXT, mood TEXT, did_today TEXT, learned TEXT,
  mistake TEXT, financial_decision TEXT, improve_tomorrow TEXT, tags_json TEXT, created_at TEXT,
  updated_at TEXT, deleted_at TEXT);
CREATE TABLE IF NOT EXISTS journal_tags (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, name TEXT,
  color TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS journal_entry_tag (journal_entry_id INTEGER, journal_tag_id INTEGER);
CREATE TABLE IF NOT EXISTS journal_links (id INTEGER PRIMARY KEY AUTOINCREMENT, journal_entry_id INTEGER,
  linkable_id INTEGER, linkable_type TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS journal_attachments (id INTEGER PRIMARY KEY AUTOINCREMENT,
  journal_entry_id INTEGER, disk TEXT, path TEXT, original_name TEXT, mime TEXT, size INTEGER,
  created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS journal_categories (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  name TEXT, color TEXT, icon TEXT, sort_order INTEGER);
CREATE TABLE IF NOT EXISTS decisions (id INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, status TEXT);
CREATE TABLE IF NOT EXISTS projects (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, name TEXT,
  utility_amount NUMERIC, expenses_amount NUMERIC, status TEXT, responsible TEXT, client TEXT, currency TEXT,
  quote_amount NUMERIC, start_date TEXT, priority TEXT, end_date TEXT, progress_percent INTEGER, notes TEXT,
  created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS project_payments (id INTEGER PRIMARY KEY AUTOINCREMENT, income_id INTEGER,
  project_id INTEGER, type TEXT, concept TEXT, amount NUMERIC, currency TEXT, paid_at TEXT,
  payment_method TEXT, reference TEXT, notes TEXT, sync_income INTEGER, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS project_timeline_events (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  project_id INTEGER, title TEXT, description TEXT, type TEXT, occurred_at TEXT, is_milestone INTEGER,
  is_completed INTEGER, sort_order INTEGER, meta TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS project_cost_breakdowns (id INTEGER PRIMARY KEY AUTOINCREMENT, project_id INTEGER,
  contracted_value NUMERIC, production_cost NUMERIC, providers_cost NUMERIC, materials_cost NUMERIC,
  transport_cost NUMERIC, dispatch_cost NUMERIC, labor_cost NUMERIC, other_costs NUMERIC,
  admin_expenses NUMERIC, taxes NUMERIC);
CREATE TABLE IF NOT EXISTS project_quotes (id INTEGER PRIMARY KEY AUTOINCREMENT, project_id INTEGER,
  number TEXT, status TEXT, total NUMERIC, issued_at TEXT, is_current INTEGER);
CREATE TABLE IF NOT EXISTS project_notes (id INTEGER PRIMARY KEY AUTOINCREMENT, project_id INTEGER,
  title TEXT, body TEXT, created_at TEXT);
CREATE TABLE IF NOT EXISTS project_documents (id INTEGER PRIMARY KEY AUTOINCREMENT, project_id INTEGER,
  name TEXT, category TEXT, size_bytes INTEGER, created_at TEXT);
CREATE TABLE IF NOT EXISTS money_vaults (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, name TEXT,
  currency TEXT NOT NULL DEFAULT 'COP', status TEXT, sort_order INTEGER, automatic_percentage REAL,
  target_amount NUMERIC, description TEXT, icon TEXT, color TEXT, priority TEXT, created_at TEXT,
  updated_at TEXT);
CREATE TABLE IF NOT EXISTS money_vault_movements (id INTEGER PRIMARY KEY AUTOINCREMENT, income_id INTEGER,
  money_vault_id INTEGER, amount NUMERIC, type TEXT, description TEXT, occurred_at TEXT, currency TEXT,
  created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS capital_funds (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  financial_purpose_id INTEGER, primary_goal_id INTEGER, name TEXT, sort_order INTEGER, status TEXT,
  default_percentage REAL, balance NUMERIC, description TEXT, color TEXT, current_balance NUMERIC, icon TEXT,
  priority TEXT, assigned_amount NUMERIC, purpose TEXT, allows_automatic_assignments INTEGER,
  available_amount NUMERIC, notes TEXT, financial_purpose TEXT, rentability_percentage REAL,
  is_archived INTEGER, created_at TEXT, updated_at TEXT, deleted_at TEXT);
CREATE TABLE IF NOT EXISTS capital_utilities (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  sourceable_id INTEGER, distributed_amount NUMERIC, net_utility NUMERIC, sourceable_type TEXT,
  origin_label TEXT, pending_amount NUMERIC, source_kind TEXT, status TEXT, gross_amount NUMERIC,
  occurred_at TEXT, costs_amount NUMERIC, notes TEXT, currency TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS capital_distributions (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  capital_utility_id INTEGER, total_utility NUMERIC, distributed_at TEXT, notes TEXT, created_at TEXT,
  updated_at TEXT);
CREATE TABLE IF NOT EXISTS capital_distribution_items (id INTEGER PRIMARY KEY AUTOINCREMENT,
  capital_destination_id INTEGER, capital_distribution_id INTEGER, capital_fund_id INTEGER, goal_id INTEGER,
  amount NUMERIC, fund_name TEXT, goal_name TEXT, percentage REAL, notes TEXT, created_at TEXT,
  updated_at TEXT);
CREATE TABLE IF NOT EXISTS capital_movements (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  capital_distribution_id INTEGER, capital_distribution_item_id INTEGER, capital_utility_id INTEGER,
  target_id INTEGER, occurred_at TEXT, amount NUMERIC, target_type TEXT, description TEXT, movement_type TEXT,
  balance_after NUMERIC, metadata TEXT, balance_before NUMERIC, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS capital_destinations (id INTEGER PRIMARY KEY AUTOINCREMENT,
  capital_fund_id INTEGER);
CREATE TABLE IF NOT EXISTS financial_snapshots (id INTEGER PRIMARY KEY AUTOINCREMENT, snapshot_date TEXT,
  net_worth NUMERIC, cash_flow NUMERIC, total_debts NUMERIC, available_capital NUMERIC, currency TEXT);
CREATE TABLE IF NOT EXISTS financial_origins (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  name TEXT, notes TEXT, type TEXT, currency TEXT, created_at TEXT, updated_at TEXT, archived_at TEXT);
CREATE TABLE IF NOT EXISTS financial_purposes (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  name TEXT, status TEXT, description TEXT, icon TEXT, color TEXT, sort_order INTEGER, created_at TEXT,
  updated_at TEXT, deleted_at TEXT);
CREATE TABLE IF NOT EXISTS payment_methods (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, name TEXT,
  status TEXT, sort_order INTEGER, description TEXT, slug TEXT, is_default INTEGER, type TEXT, icon TEXT,
  color TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS suppliers (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, name TEXT,
  type TEXT, status TEXT, phone TEXT, email TEXT, notes TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS backup_archives (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER, path TEXT,
  status TEXT, restored_at TEXT, filename TEXT, validated_at TEXT, type TEXT, size_bytes INTEGER,
  app_version TEXT, format_version TEXT, checksum_sha256 TEXT, created_by_name TEXT, notes TEXT,
  created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS backup_settings (id INTEGER PRIMARY KEY AUTOINCREMENT, last_scheduled_at TEXT,
  directory TEXT, last_success_at TEXT, schedule_enabled INTEGER, project_filename TEXT, frequency TEXT,
  schedule_time TEXT, backup_before_update INTEGER, backup_on_close INTEGER, version_history_enabled INTEGER,
  retention_count INTEGER, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS cloud_sync_settings (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  device_id TEXT, dirty_at TEXT, recovery_key_fingerprint TEXT, mode TEXT, status TEXT, last_sync_at TEXT,
  recovery_key_created_at TEXT, frequency TEXT, last_error TEXT, retention_count INTEGER,
  encryption_secret TEXT, recovery_key_confirmed_at TEXT, sync_on_start INTEGER NOT NULL DEFAULT 0,
  wifi_only INTEGER NOT NULL DEFAULT 0, notify_errors INTEGER NOT NULL DEFAULT 1, created_at TEXT,
  updated_at TEXT);
CREATE TABLE IF NOT EXISTS cloud_storage_connections (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  display_name TEXT, is_enabled INTEGER, status TEXT, credentials TEXT, last_sync_at TEXT, provider TEXT,
  last_error TEXT, account_identifier TEXT, remote_folder TEXT, quota_used_bytes INTEGER,
  quota_total_bytes INTEGER, settings TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS cloud_sync_versions (id INTEGER PRIMARY KEY AUTOINCREMENT,
  backup_archive_id INTEGER, cloud_storage_connection_id INTEGER, remote_id TEXT, synced_at TEXT,
  version_uuid TEXT, source_checksum_sha256 TEXT, size_bytes INTEGER, filename TEXT, status TEXT,
  app_version TEXT, encrypted_checksum_sha256 TEXT, restored_at TEXT, created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS cloud_sync_events (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER,
  device_id TEXT, occurred_at TEXT, synced_at TEXT, event_type TEXT, metadata TEXT, fingerprint TEXT,
  created_at TEXT, updated_at TEXT);
CREATE TABLE IF NOT EXISTS advisor_opportunity_feedback (id INTEGER PRIMARY KEY AUTOINCREMENT,
  user_id INTEGER, code TEXT, fingerprint TEXT, status TEXT, created_at TEXT, updated_at TEXT);
-- Created by the code too (CurrencySettingsUpsert, SqliteExpenseSupplierLinkStore) but read earlier.
CREATE TABLE IF NOT EXISTS currency_settings (id INTEGER PRIMARY KEY AUTOINCREMENT, user_id INTEGER NOT NULL UNIQUE,
  base_currency TEXT NOT NULL DEFAULT 'COP', mode TEXT NOT NULL DEFAULT 'automatic',
  provider TEXT NOT NULL DEFAULT 'open_er_api', auto_update_enabled INTEGER NOT NULL DEFAULT 1,
  fallback_max_age_days INTEGER NOT NULL DEFAULT 7, last_fetch_at TEXT NULL, last_success_at TEXT NULL,
  last_error TEXT NULL, created_at TEXT NULL, updated_at TEXT NULL);
CREATE TABLE IF NOT EXISTS expense_supplier (expense_id INTEGER NOT NULL, supplier_id INTEGER NOT NULL,
  created_at TEXT, updated_at TEXT, PRIMARY KEY (expense_id, supplier_id));

-- Unique keys behind the ON CONFLICT upserts (same names as the code's CREATE INDEX IF NOT EXISTS).
CREATE UNIQUE INDEX IF NOT EXISTS cloud_sync_settings_user_id_unique ON cloud_sync_settings(user_id);
CREATE UNIQUE INDEX IF NOT EXISTS cloud_storage_connections_user_id_provider_unique ON cloud_storage_connections(user_id, provider);
CREATE UNIQUE INDEX IF NOT EXISTS cloud_sync_versions_cloud_storage_connection_id_remote_id_unique ON cloud_sync_versions(cloud_storage_connection_id, remote_id);
CREATE UNIQUE INDEX IF NOT EXISTS backup_archives_path_unique ON backup_archives(path);
CREATE UNIQUE INDEX IF NOT EXISTS currency_settings_user_id_unique ON currency_settings(user_id);
CREATE UNIQUE INDEX IF NOT EXISTS habit_logs_habit_id_logged_date_unique ON habit_logs(habit_id, logged_date);
CREATE UNIQUE INDEX IF NOT EXISTS journal_entries_user_id_entry_date_unique ON journal_entries(user_id, entry_date);
CREATE UNIQUE INDEX IF NOT EXISTS journal_tags_user_id_name_unique ON journal_tags(user_id, name);
CREATE UNIQUE INDEX IF NOT EXISTS advisor_opportunity_feedback_user_id_code_fingerprint_unique ON advisor_opportunity_feedback(user_id, code, fingerprint);
