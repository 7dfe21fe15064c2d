/*
 * Writes DevExpress scheduler appointments to the schedules table and deletes rows from it, using
 * the connection held by TableBase. DBInsert and DBUpdate build SQL text from the appointment's
 * Subject, Description and its custom fields start_time, hidden, cycle and schedule_type. DBInsert
 * stores the new row's id in the appointment's nidx custom field, and DBUpdate uses that field to
 * pick the row to change. The overload of DeleteDate that takes a date adds a date condition and
 * then calls the overload that takes only a condition string.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using MjLib.DB;
using J3Main.Properties;
using J3Main.Modules;
using System.Windows.Controls;

using DevExpress.XtraScheduler;

namespace J3Main.DbObject
{
    class SchedulesTable : TableBase
    {
        private const string TABLE_NAME = "schedules";
        /// <summary>
        /// Passed to the base constructor as the key column, and also used as the appointment
        /// custom-field name that carries the row id.
        /// </summary>
        private const string CODE_FIELD = "nidx";

        public SchedulesTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        // 스케줄 DB 설정하기
        public bool DBInsert(DevExpress.XtraScheduler.Appointment _apt, int _OCode, int _charge_code)
        {
            StringBuilder sbValue = new StringBuilder();
            String sSql = string.Empty;

            // The values appended below must follow this column order; text values are quoted and
            // escaped, while hidden, cycle and the two codes go in unquoted.
            sSql = string.Format(@"INSERT INTO {0}(ocode, start_date, start_time, subject, `note`, hidden, cycle, charge_code, type, data_created, data_creator, data_updater) VALUES", TABLE_NAME);
            sSql += " (";
            sSql += String.Format("{0}, ", _OCode);
            sSql += String.Format("'{0}', ", _apt.Start.ToString("yyyy-MM-dd"));
            sSql += String.Format("'{0}', ", EscapeQuote(_apt.CustomFields["start_time"]));
            sSql += String.Format("'{0}', ", EscapeQuote(_apt.Subject));
            sSql += String.Format("'{0}', ", EscapeQuote(_apt.Description));
            sSql += String.Format("{0}, ", _apt.CustomFields["hidden"]);
            sSql += String.Format("{0}, ", _apt.CustomFields["cycle"]);
            sSql += String.Format("{0}, ", _charge_code);
            sSql += String.Format("'{0}', ", EscapeQuote(_apt.CustomFields["schedule_type"]));
            // 감사 필드
            sSql += "NOW(), ";
            // data_creator and data_updater both receive the logged-in user's code.
            sSql += String.Format("{0}, ", GVar.LoginUser.UserCode);
            sSql += String.Format("{0} ", GVar.LoginUser.UserCode);
            // 끝내기
            sSql += ")";

            if (m_db.ExecuteNonQuery(sSql) <= 0) return false;

            // Reached only when the insert affected at least one row, so the appointment gets an
            // id only after a successful write.
            _apt.CustomFields[CODE_FIELD] = m_db.GetLastInsertID();

            return true;
        }

        // 스케줄 DB 설정 고침
        public bool DBUpdate(DevExpress.XtraScheduler.Appointment _apt, int _OCode, int _charge_code)
        {
            StringBuilder sbValue = new StringBuilder();
            String sSql = string.Empty;

            // start_date, data_created and data_creator are not set here, so a row's date and
            // creator stay as DBInsert wrote them.
            sSql = string.Format("UPDATE {0} SET ", TABLE_NAME);
            sSql += String.Format("ocode = {0}, ", _OCode);
            sSql += String.Format("start_time = '{0}', ", EscapeQuote(_apt.CustomFields["start_time"]));
            sSql += String.Format("subject = '{0}', ", EscapeQuote(_apt.Subject));
            sSql += String.Format("`note` = '{0}', ", EscapeQuote(_apt.Description));
            sSql += String.Format("hidden = {0}, ", _apt.CustomFields["hidden"]);
            sSql += String.Format("cycle = {0}, ", _apt.CustomFields["cycle"]);
            sSql += String.Format("charge_code = {0}, ", _charge_code);
            sSql += String.Format("type = '{0}', ", EscapeQuote(_apt.CustomFields["schedule_type"]));
            sSql += String.Format("data_updater = {0} ", GVar.LoginUser.UserCode);
            // 수정 조건
            sSql += String.Format(" WHERE nidx = {0}", _apt.CustomFields[CODE_FIELD]);

            if (m_db.ExecuteNonQuery(sSql) <= 0) return false;

            return true;
        }

        // 문자열 값의 작은따옴표 처리
        private static string EscapeQuote(object _value)
        {
            // Convert.ToString gives an empty string for null, and each single quote is doubled,
            // so O'Neil becomes O''Neil.
            return Convert.ToString(_value).Replace("'", "''");
        }

        // 스케줄 특정 DB만 삭제
        public override bool DeleteRow(string _nidx, bool _isCheckedValidity = false)
        {
            string sSql = string.Empty;

            sSql = " DELETE FROM schedules WHERE nidx = " + _nidx;

            if (m_db.ExecuteNonQuery(sSql) <= 0) return false;

            return true;
        }

        // 스케줄 특정 DB 모두 삭제
        public bool DeleteDate(string _where, bool _isCheckedValidity = false)
        {
            string sSql = string.Empty;

            // WHERE 1 = 1 lets the caller's fragment begin with AND; an empty fragment returns
            // false before any statement runs.
            sSql = string.Format("  DELETE FROM schedules WHERE 1 = 1 ");

            if (_where != string.Empty)
            {
                sSql += _where;
                if (m_db.ExecuteNonQuery(sSql) <= 0) return false;
            }
            else
                return false;

            return true;
        }

        // 스케줄 해당날짜 DB 모두 삭제
        public bool DeleteDate(DateTime _date, string _where, bool _isCheckedValidity = false)
        {
            if (_where != string.Empty)
            {
                // The date is appended to the caller's condition as an extra AND on start_date,
                // then the other overload runs the delete.
                _where += string.Format("  AND start_date = #{0:yyyy-MM-dd}#", _date.ToString("yyyy-MM-dd"));
            }
            else
                return false;

            if (!DeleteDate(_where, _isCheckedValidity))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true without writing anything; schedule rows are written through DBInsert and
        /// DBUpdate.
        /// </summary>
        public override bool InsertRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        public override bool UpdateRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxDataType()
        {
            FillComboBoxUtil.FillComboBoxData _comboBoxData = new FillComboBoxUtil.FillComboBoxData();

            // Distinct non-empty type values, sorted, serve as both the value and the display text
            // of the combo box.
            string sSql = " select distinct type ";
            sSql += " from schedules ";
            sSql += " where type <> '' order by type ";

            _comboBoxData.FullSql = sSql;
            _comboBoxData.ValueField = "type";
            _comboBoxData.DisplayField = "type";

            return _comboBoxData;
        }
    }
}
