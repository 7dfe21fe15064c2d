using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Data;
using J3Main.BaseClasses;
using MjWpfControls;
using MjWpfForms;
using MjLib;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Globalization;

namespace J3Main.DbObject
{
    /// <summary>
    /// Base for one database table keyed by up to three fields. It reads rows, validates them
    /// before saving, checks references before deleting, and numbers and tracks blank rows inserted
    /// into detail grids.
    /// </summary>
    abstract class TableBase
    {
        #region ▶ 변수

        public enum InvalidErrorType
        {
            NONE = 0,           // 에러없음
            IS_EMPTY = 1,       // 필수 입력
            NOT_MODIFIED = 2,   // 수정안됨
            NOT_UNIQ = 3,       // 중복 입력
            OVER_RANGE = 4,     // 범위 초과
            FORMAT_ERROR = 5,   // 포맷 형식 오류
            OVER_MAXLENGTH = 6, // 최대 길이 초과
            /// <summary>
            /// SYSTEM_DATA and BUSINESS_RULE_ERR are never set in this class.
            /// </summary>
            SYSTEM_DATA = 7,    // 시스템 데이터 위반
            BUSINESS_RULE_ERR = 8,
        }

        /// <summary>
        /// These properties hold the result of the last failed check and are reset only by
        /// ClearLastInvalidErr.
        /// </summary>
        public InvalidErrorType LastInvalidErrCode { get; protected set; }
        public string LastInvalidErrMessage { get; protected set; }
        /// <summary>
        /// 자동 검증 스킵필드 목록
        /// </summary>
        public string[] SkipValidations { protected get; set; }
        /// <summary>
        /// 포커스를 이동시켜야할 항목
        /// </summary>
        public string LastInvalidErrField { get; protected set; }

        // 기본
        protected MjLib.DB.Database m_db { get; private set; }
        public string TableName;
        public readonly string KeyField;
        public readonly bool IsNumericKey;
        public readonly string KeyField2;
        public readonly bool IsNumericKey2;
        public readonly string KeyField3;
        public readonly bool IsNumericKey3;

        #endregion

        #region ▶ 메소드

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db">Database object</param>
        /// <param name="_tableName">table name</param>
        /// <param name="_keyFieldName">key field name</param>
        /// <param name="_isNumericKeyField">key field의 type</param>
        public TableBase(MjLib.DB.Database _db, string _tableName, string _keyFieldName, bool _isNumericKeyField)
        {
            // Single-key tables leave KeyField2 empty, which GetNewRow checks before giving an
            // inserted row a sequence. KeyField3 stays null.
            m_db = _db;
            TableName = _tableName;
            KeyField = _keyFieldName;
            IsNumericKey = _isNumericKeyField;
            KeyField2 = string.Empty;
            IsNumericKey2 = false;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db">Database object</param>
        /// <param name="_tableName">table name</param>
        /// <param name="_keyFieldName">key field name</param>
        /// <param name="_isNumericKeyField">key field의 type</param>
        public TableBase(MjLib.DB.Database _db, string _tableName, string _keyFieldName, bool _isNumericKeyField, string _keyFieldName2, bool _isNumericKeyField2)
        {
            // KeyField3 stays null here, so GetNewSubDtlSeq and the three-key lookups need the
            // three-key constructor.
            m_db = _db;
            TableName = _tableName;
            KeyField = _keyFieldName;
            IsNumericKey = _isNumericKeyField;
            KeyField2 = _keyFieldName2;
            IsNumericKey2 = _isNumericKeyField2;
        }

        public TableBase(MjLib.DB.Database _db, string _tableName, string _keyFieldName, bool _isNumericKeyField, string _keyFieldName2, bool _isNumericKeyField2, string _keyFieldName3, bool _isNumericKeyField3)
        {
            m_db = _db;
            TableName = _tableName;
            KeyField = _keyFieldName;
            IsNumericKey = _isNumericKeyField;
            KeyField2 = _keyFieldName2;
            IsNumericKey2 = _isNumericKeyField2;
            KeyField3 = _keyFieldName3;
            IsNumericKey3 = _isNumericKeyField3;
        }

        /// <summary>
        /// DataRow의 수정여부를 판단
        /// </summary>
        /// <param name="_dtRow">판단할 Row</param>
        /// <param name="_field">판단할 field명</param>
        /// <returns>true:수정됨, false:수정안됨</returns>
        public bool IsModifiedRowItem(DataRow _dtRow, string _field)
        {
            // Any Added row counts as changed, whatever the field. Unchanged, Deleted and Detached
            // rows count as unchanged.
            if (_dtRow.RowState == DataRowState.Added)
                return true;

            if (_dtRow.RowState != DataRowState.Modified)
                return false;

            // Equals compares the boxed values, so DBNull against DBNull counts as unchanged.
            if (_dtRow[_field].Equals(_dtRow[_field, DataRowVersion.Original]))
                return false;

            return true;
        }

        /// <summary>
        /// 다른 타입에 대한 null 여부를 판단
        /// </summary>
        /// <param name="_dtRow">수정할 row</param>
        /// <param name="_field">field명</param>
        /// <param name="_value">값</param>
        /// <returns>true:내용 수정, false: 새로운 값과 종전값이 같음</returns>
        public static bool ChangedAssign(DataRow _dtRow, string _field, object _value)
        {
            // Null means "leave the field alone" and returns false. To clear a field, pass
            // DBNull.Value.
            if (_value == null)
                return false;

            if (_dtRow[_field] is double && _value != System.DBNull.Value)
            {
                if (Convert.ToDouble(_dtRow[_field]) == Convert.ToDouble(_value))
                    return false;
            }
            else
            {
                if (_dtRow[_field] == System.DBNull.Value && _value == System.DBNull.Value)
                    return false;

                // Other columns compare as text, so 12 and "12" are equal. DBNull prints as "", so
                // DBNull.Value against a field holding "" also counts as unchanged.
                if (_dtRow[_field] != System.DBNull.Value)
                    if (_dtRow[_field].ToString() == _value.ToString())
                        return false;
            }

            // The value is written only when it differs, so an untouched row keeps its Unchanged
            // state.
            _dtRow[_field] = _value;

            return true;
        }

        /// <summary>
        /// 주어진 data가 해당 table의 column에 삽입할 수 있는 타입인지 판단
        /// </summary>
        /// <param name="_dtCol">검증 table</param>
        /// <param name="_value">검증하고자 하는 데이터</param>
        /// <returns></returns>
        public static bool IsValidDataType(DataColumn _dtCol, object _value)
        {
            // Null is accepted as valid.
            if (_value == null)
                return true;

            try
            {
                int intVal;
                // TryParse uses the current culture, so whether "1,5" parses depends on the
                // machine's settings.
                if (_dtCol.DataType == typeof(int))
                {
                    return int.TryParse(_value.ToString(), out intVal);
                }

                short shortVal;
                if (_dtCol.DataType == typeof(short))
                {
                    return short.TryParse(_value.ToString(), out shortVal);
                }

                sbyte sbyteVal;
                if (_dtCol.DataType == typeof(sbyte))
                {
                    return sbyte.TryParse(_value.ToString(), out sbyteVal);
                }

                bool boolVal;
                double doubleVal;
                // Bool columns also take the numbers 0 and 1, e.g. "1" or "0.0". "2" is rejected.
                if (_dtCol.DataType == typeof(bool))
                {
                    if (bool.TryParse(_value.ToString(), out boolVal))
                        return true;

                    if (double.TryParse(_value.ToString(), out doubleVal))
                    {
                        if (doubleVal == 0 || doubleVal == 1)
                            return true;
                    }

                    return false;
                }

                if (_dtCol.DataType == typeof(double))
                {
                    return double.TryParse(_value.ToString(), out doubleVal);
                }

                // Decimal values are checked with double parsing, so anything double accepts, such
                // as "1e3", passes.
                if (_dtCol.DataType == typeof(decimal))
                {
                    return double.TryParse(_value.ToString(), out doubleVal);
                }

                DateTime dateVal;
                if (_dtCol.DataType == typeof(DateTime))
                {
                    return DateTime.TryParse(_value.ToString(), out dateVal);
                }
            }
            catch
            {
                return false;
            }

            // Long, byte, string and any other type not tested above are always accepted.
            return true;
        }

        /// <summary>
        /// table에서 공란의 새로운 줄을 가져오고, key를 생성함(-1입력의 경우 table의 맨 뒤에 삽입, -1이외의 경우 insert_position 바로뒤에 삽입
        /// </summary>
        /// <param name="_dtTable">새로운 줄이 있는 table</param>
        /// <returns>새로운 row</returns>
        public virtual DataRow GetNewRow(DataTable _dtTable)
        {
            return GetNewRow(_dtTable, -1);
        }

        /// <summary>
        /// table에서 공란의 새로운 줄을 가져오고, key를 생성함(-1입력의 경우 table의 맨 뒤에 삽입, -1이외의 경우 insert_position 바로뒤에 삽입
        /// </summary>
        /// <param name="_dtTable">새로운 줄이 있는 table</param>
        /// <param name="_insertPos">줄 삽입위치 -1이면 맨뒤에 삽입, TableRow index값 지정</param>
        /// <returns></returns>
        public virtual DataRow GetNewRow(DataTable _dtTable, int _insertPos)
        {
            DataRow newRow = _dtTable.NewRow();

            Type[] numTypes = new Type[] { typeof(long), typeof(int), typeof(short), typeof(sbyte), typeof(bool), typeof(double), typeof(byte) };
            Type strType = typeof(string);

            // Only the listed numeric types get 0 and strings get "". Decimal, DateTime, byte[]
            // and other columns keep the column default.
            foreach (DataColumn dtCol in _dtTable.Columns)
            {
                if (numTypes.Contains(dtCol.DataType))
                    newRow[dtCol.ColumnName] = 0;
                else if (dtCol.DataType == strType)
                    newRow[dtCol.ColumnName] = string.Empty;
            }

            // The key is reset to DBNull after the defaults, so even a numeric key does not stay
            // at 0. GetNewCode treats DBNull as "no code yet".
            newRow[KeyField] = System.DBNull.Value;

            if (_insertPos == -1)
                _dtTable.Rows.Add(newRow);
            else
            {
                // A row inserted mid-table takes the negated sequence of the row at _insertPos,
                // e.g. 5 becomes -5. The minus sign marks it as an inserted blank row for
                // IsMidInsertedRow, the grid helpers and GetNewDtlSeq, which turns it back into 5.
                // The cast needs KeyField2 to be an int column holding a value at that row.
                if (KeyField2 != string.Empty)
                {
                    //순번필드값 지정
                    int _sno = (int)_dtTable.Rows[_insertPos][KeyField2] * -1;
                    newRow[KeyField2] = _sno;
                }

                // InsertAt puts the new row at index _insertPos and moves the row that was there,
                // and every later row, down by one.
                _dtTable.Rows.InsertAt(newRow, _insertPos);
            }

            return newRow;
        }

        /// <summary>
        /// DataRow를 가져옴(Select? from {table name} where {key field} = {key})
        /// </summary>
        /// <param name="_key">key값</param>
        /// <returns></returns>
        public virtual DataRow GetDataRow(string _key)
        {
            return m_db.GetDataRow(TableName, KeyField, _key, IsNumericKey);
        }

        /// <summary>
        /// 안전하지 않음(db.GetDataRow 직접사용 요망)
        /// </summary>
        /// <param name="_mastKey"></param>
        /// <param name="_detKey"></param>
        /// <returns></returns>
        public virtual DataRow GetDataRow(string _mastKey, string _detKey)
        {
            return m_db.GetDataRow(TableName, KeyField, _mastKey, IsNumericKey, KeyField2, _detKey, IsNumericKey2);
        }

        /// <summary>
        /// 안전하지 않음(db.GetDataRow 직접사용 요망)
        /// </summary>
        /// <param name="_mastKey"></param>
        /// <param name="_detKey"></param>
        /// <param name="_subDetKey"></param>
        /// <returns></returns>
        public virtual DataRow GetDataRow(string _mastKey, string _detKey, string _subDetKey)
        {
            return m_db.GetDataRow(TableName, KeyField, _mastKey, IsNumericKey, KeyField2, _detKey, IsNumericKey2, KeyField3, _subDetKey, IsNumericKey3);
        }

        /// <summary>
        /// DataTable을 가져옴(Select* from {table name} where {key field} = {key})
        /// </summary>
        /// <param name="_key">key값</param>
        /// <returns></returns>
        public virtual DataTable GetDataTable(string _key)
        {
            string query;
            // A numeric key goes through NumericSqlValue. A text key is escaped with AddSlashes
            // and quoted.
            if (IsNumericKey)
                query = string.Format("select * from {0} where {1}={2}", TableName, KeyField, NumericSqlValue(_key));
            else
                query = string.Format("select * from {0} where {1}='{2}'", TableName, KeyField, m_db.AddSlashes(_key));

            return m_db.GetDataTable(query, true, false);
        }

        /// <summary>
        /// DataTable을 가져옴(Select* from {table name} where {key field} = {key}, {key field2} = {key2})
        /// </summary>
        /// <param name="_mastKey">key값</param>
        /// <param name="_detKey">key2값</param>
        /// <returns></returns>
        public virtual DataTable GetDataTable(string _mastKey, string _detKey)
        {
            string valMast = (IsNumericKey ? NumericSqlValue(_mastKey) : string.Format("'{0}'", m_db.AddSlashes(_mastKey)));
            string valDet = (IsNumericKey2 ? NumericSqlValue(_detKey) : string.Format("'{0}'", m_db.AddSlashes(_detKey)));

            string query = string.Format("SELECT * FROM {0} WHERE {1} = {2} AND {3} = {4}", TableName, KeyField, valMast, KeyField2, valDet);

            return m_db.GetDataTable(query, true, false);
        }

        /// <summary>
        /// 안전하지 않음(db.GetDataTable 직접사용 바람)
        /// </summary>
        /// <param name="_mastKey"></param>
        /// <param name="_detKey"></param>
        /// <param name="_subDetKey"></param>
        /// <returns></returns>
        public virtual DataTable GetDataTable(string _mastKey, string _detKey, string _subDetKey)
        {
            string valMast = (IsNumericKey ? NumericSqlValue(_mastKey) : string.Format("'{0}'", m_db.AddSlashes(_mastKey)));
            string valDet = (IsNumericKey2 ? NumericSqlValue(_detKey) : string.Format("'{0}'", m_db.AddSlashes(_detKey)));
            string valSubDet = (IsNumericKey3 ? NumericSqlValue(_subDetKey) : string.Format("'{0}'", m_db.AddSlashes(_subDetKey)));

            string query = string.Format("SELECT * FROM {0} WHERE {1} = {2} AND {3} = {4} AND {5} = {6}", TableName, KeyField, valMast, KeyField2, valDet, KeyField3, valSubDet);

            return m_db.GetDataTable(query, true, false);
        }

        /// <summary>
        /// 공백 DataTable을 가져옴(Select* from {table name} where {key field} = '')
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetEmptyDataTable()
        {
            return m_db.GetEmptyDataTable(TableName);
        }

        private static string NumericSqlValue(string _value)
        {
            // Parsing and printing with the invariant culture keeps the decimal point a '.' in the
            // SQL whatever the machine's settings, and reduces the text to a plain number, e.g.
            // "1e3" becomes "1000". Non-numeric or empty text throws FormatException and null
            // throws ArgumentNullException, so no query is built.
            return decimal.Parse(_value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 날짜를 DB 종류에 맞는 SQL 날짜 리터럴로 (MDB : #yyyy-MM-dd#, MySQL : 'yyyy-MM-dd')
        /// </summary>
        public static string SqlDate(MjLib.DB.Database _db, DateTime _date)
        {
            StringBuilder sb = new StringBuilder();
            _db.InsertAppendD(sb, _date);
            return sb.ToString();
        }

        /// <summary>
        /// 기간(@from, @to)과 사업장(@ocode, 0 이하이면 넣지 않음)의 매개변수를 SQL 에 나오는 순서대로
        /// </summary>
        protected static System.Data.Common.DbParameter[] TermParams(MjLib.DB.Database _db, DateTime _from, DateTime _to, int _ocode)
        {
            if (_ocode > 0)
                return new[] { _db.CreateDbParameter("@from", _from), _db.CreateDbParameter("@to", _to), _db.CreateDbParameter("@ocode", _ocode) };
            return new[] { _db.CreateDbParameter("@from", _from), _db.CreateDbParameter("@to", _to) };
        }

        /// <summary>
        /// 행의 필드 값을 매개변수(@필드명)로 넘겨 INSERT 한다. data_created 는 DB 시각(NOW())
        /// 필드명은 `` 로 감싼다 (memo 는 Access 의 예약어).
        /// </summary>
        protected bool ExecuteInsert(DataRow _dtRow, string[] _fields)
        {
            string sql = string.Format("INSERT INTO {0} (`{1}`, data_created) VALUES (@{2}, NOW())",
                TableName, string.Join("`, `", _fields), string.Join(", @", _fields));

            return m_db.ExecuteNonQuery(sql, RowParameters(_dtRow, _fields)) > 0;
        }

        /// <summary>
        /// 행의 필드 값을 매개변수(@필드명)로 넘겨 UPDATE 한다. _keys 필드의 값으로 행을 찾는다.
        /// </summary>
        protected bool ExecuteUpdate(DataRow _dtRow, string[] _fields, params string[] _keys)
        {
            string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", TableName,
                string.Join(", ", _fields.Select(f => "`" + f + "` = @" + f)), string.Join(" AND ", _keys.Select(f => f + " = @" + f)));

            return m_db.ExecuteNonQuery(sql, RowParameters(_dtRow, _fields.Concat(_keys))) > 0;
        }

        // OLE DB 는 이름이 아니라 순서로 매개변수를 잇기 때문에 SQL 에 나오는 순서대로 만든다.
        private System.Data.Common.DbParameter[] RowParameters(DataRow _dtRow, IEnumerable<string> _fields)
        {
            return _fields.Select(f => m_db.CreateDbParameter("@" + f, _dtRow[f])).ToArray();
        }

        private void ClearLastInvalidErr()
        {
            LastInvalidErrCode = InvalidErrorType.NONE;
            LastInvalidErrMessage = string.Empty;
            LastInvalidErrField = string.Empty; // 포커스를 이동시켜야할 항목
        }

        /// <summary>
        /// 입력(테이블마다 컬럼이 달라 자식에서 재정의, 기본은 저장하지 않음)
        /// </summary>
        /// <param name="_isCheckedValidity">true:호출측에서 IsValidInput을 이미 확인함</param>
        public virtual bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return false;
        }

        /// <summary>
        /// 입력(상세 테이블용, _parm : 마스터 DataRow 등)
        /// </summary>
        public virtual bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            return false;
        }

        /// <summary>
        /// 수정(자식에서 재정의, 기본은 저장하지 않음)
        /// </summary>
        public virtual bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return false;
        }

        /// <summary>
        /// 수정(상세 테이블용, _parm : 마스터 DataRow 등)
        /// </summary>
        public virtual bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            return false;
        }

        /// <summary>
        /// 삭제(key field) : 삭제 유효성(참조 여부) 확인 후 삭제
        /// </summary>
        public virtual bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
                return false;

            if ((IsNumericKey ? m_db.ExecuteDeleteN(TableName, KeyField, _code) : m_db.ExecuteDeleteA(TableName, KeyField, _code)) > 0)
                return true;

            ShowDeleteFail();
            return false;
        }

        /// <summary>
        /// 삭제(key field, key field2)
        /// </summary>
        public virtual bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_mastCode, _detSeq))
                return false;

            if (m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq) > 0)
                return true;

            ShowDeleteFail();
            return false;
        }

        /// <summary>
        /// 삭제(key field, key field2, key field3)
        /// </summary>
        public virtual bool DeleteRow(string _mastCode, string _detSeq, string _subDetSeq, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_mastCode, _detSeq, _subDetSeq))
                return false;

            if (m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq, KeyField3, _subDetSeq) > 0)
                return true;

            ShowDeleteFail();
            return false;
        }

        protected static void ShowDeleteFail()
        {
            MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
        }

        /// <summary>
        /// DataRow가 DB에 저장하기 위한 유효성이 있는지를 판단함
        /// </summary>
        /// <param name="_saveMode">Insert or Edit</param>
        /// <param name="_dtRow">판단할 DataRow</param>
        /// <returns>true:유효함, false: 유효하지 않음</returns>
        public virtual bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // This clears the state left by an earlier call. The IsValidCase and IsValidFormat
            // helpers never clear it, so overrides should call this base first.
            ClearLastInvalidErr();

            // In EDIT mode only a Modified row passes, and an Added row is also reported as
            // NOT_MODIFIED. In other modes any row passes.
            if (_saveMode == SaveMode.EDIT && _dtRow.RowState != DataRowState.Modified)
            {
                LastInvalidErrCode = InvalidErrorType.NOT_MODIFIED;
                LastInvalidErrMessage = "수정된 내용이 없습니다.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 지정된 코드로 Delete 할 수 있는지를 판단함
        /// </summary>
        /// <param name="_code">key값</param>
        /// <returns>true:Delete 가능, false: Delete 불가능</returns>
        public virtual bool IsValidDelete(string _code)
        {
            // The base allows every delete. Overrides add their own checks after this reset.
            ClearLastInvalidErr();

            return true;
        }

        /// <summary>
        /// 지정된 코드로 Delete 할 수 있는지를 판단함
        /// </summary>
        /// <param name="_mastCode">key값</param>
        /// <param name="_detCode">detCode값</param>
        /// <returns>true:Delete 가능, false: Delete 불가능</returns>
        public virtual bool IsValidDelete(string _mastCode, string _detCode)
        {
            ClearLastInvalidErr();

            return true;
        }

        /// <summary>
        /// 지정된 코드로 Delete 할 수 있는지를 판단함
        /// </summary>
        /// <param name="_mastCode">key값</param>
        /// <param name="_detCode">detCode값</param>
        /// <param name="_subDetCode"></param>
        /// <returns>true:Delete 가능, false: Delete 불가능</returns>
        public virtual bool IsValidDelete(string _mastCode, string _detCode, string _subDetCode)
        {
            ClearLastInvalidErr();

            return true;
        }

        /// <summary>
        /// 지정된 항목을 참조하고 있는지를 검토함(참조되고 있지 않다면 true, 참조되고 있다면 false)
        /// </summary>
        /// <param name="_code">검토할 code(foreignField)</param>
        /// <param name="_foreignKeyArray">참조여부를 검토할 목록(string[n,3] : n=0 Table 명, n=1은 Field 명, n=2는 Field에 대한 설명 ex. {"dbbudget_type","budget_type", "예산구분"})</param>
        /// <returns>true:참조되고 있지 않음 false:참조되고 있음</returns>
        protected bool IsOkForeignKeyChecks(string _code, string[,] _foreignKeyArray, bool _bMessageYn = true)
        {
            string where;
            // Rows are tested in order, and the first table that holds the code stops the loop. An
            // empty array returns true. The code is formatted by this table's IsNumericKey, not by
            // the type of the referencing column. With _bMessageYn false no message is shown.
            for (int i = 0; i < _foreignKeyArray.GetLength(0); i++)
            {
                if (IsNumericKey)
                    where = string.Format("{0} = {1}", _foreignKeyArray[i, 1], NumericSqlValue(_code));
                else
                    where = string.Format("{0} = '{1}'", _foreignKeyArray[i, 1], m_db.AddSlashes(_code));

                if (m_db.IsExistRow(_foreignKeyArray[i, 0], where))
                {
                    if (_bMessageYn == true)
                    {
                        System.Windows.MessageBox.Show(string.Format("해당 데이터가 「{0}」에서 사용중이기 때문에 삭제할 수 없습니다.", _foreignKeyArray[i, 2]));
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 지정된 항목을 참조하고 있는지를 검토함(참조되고 있지 않다면 true, 참조되고 있다면 false)
        /// </summary>
        /// <param name="_pkey1"></param>
        /// <param name="_pkey2"></param>
        /// <param name="_pkey3"></param>
        /// <param name="_foreignKeyArray">참조여부를 검토할 목록(string[n,3] : n=0 Table 명, n=1, n=2, n=3은 Field 명, n=4는 Field에 대한 설명)</param>
        /// <returns></returns>
        protected bool IsOkForeignKeyChecks(string _pkey1, string _pkey2, string _pkey3, string[,] _foreignKeyArray)
        {
            string where;
            for (int i = 0; i < _foreignKeyArray.GetLength(0); i++)
            {
                // Each row needs five entries: the table, three field names, and a description at
                // index 4. The message is always shown here.
                if (IsNumericKey)
                    where = string.Format("{0} = {1}", _foreignKeyArray[i, 1], NumericSqlValue(_pkey1));
                else
                    where = string.Format("{0} = '{1}'", _foreignKeyArray[i, 1], m_db.AddSlashes(_pkey1));

                if (IsNumericKey2)
                    where += string.Format(" AND {0} = {1}", _foreignKeyArray[i, 2], NumericSqlValue(_pkey2));
                else
                    where += string.Format(" AND {0} = '{1}'", _foreignKeyArray[i, 2], m_db.AddSlashes(_pkey2));

                if (IsNumericKey3)
                    where += string.Format(" AND {0} = {1}", _foreignKeyArray[i, 3], NumericSqlValue(_pkey3));
                else
                    where += string.Format(" AND {0} = '{1}'", _foreignKeyArray[i, 3], m_db.AddSlashes(_pkey3));

                if (m_db.IsExistRow(_foreignKeyArray[i, 0], where))
                {
                    System.Windows.MessageBox.Show(string.Format("해당 데이터가 「{0}」에서 사용중이기 때문에 삭제할 수 없습니다.", _foreignKeyArray[i, 4]));
                    return false;
                }
            }
            return true;
        }

        #region Valid강제

        /// <summary>
        /// 지정된 항목이 공란이 아닌지를 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidCaseRequired(string _title, string _field, DataRow _dtRow)
        {
            // DBNull and "" both count as empty. A value made of spaces passes.
            if (_dtRow[_field].ToString() == string.Empty)
            {
                LastInvalidErrCode = InvalidErrorType.IS_EMPTY;
                LastInvalidErrMessage = string.Format("[{0}]은(는) 필수 입력사항입니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 값이 Range 안에 들어있는지를 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_min">최소값</param>
        /// <param name="_max">최대값</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidCaseRange(string _title, string _field, DataRow _dtRow, int _min, int _max)
        {
            int val;

            // DBNull is checked as -1, so a range starting at 0 or above rejects an empty field
            // and one starting at -1 or below accepts it.
            if (_dtRow[_field] == System.DBNull.Value)
                val = -1;
            else
                val = Convert.ToInt32(_dtRow[_field]);

            if (val < _min || val > _max)
            {
                LastInvalidErrCode = InvalidErrorType.OVER_RANGE;
                LastInvalidErrMessage = string.Format("[{0}]의 범위는 {1} ~ {2}까지입니다.\n현재 입력값: {3}", _title, _min, _max, val);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 값이 Range 안에 들어있는지를 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_min">최소값</param>
        /// <param name="_max">최대값</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidCaseRange(string _title, string _field, DataRow _dtRow, double _min, double _max)
        {
            double val;

            if (_dtRow[_field] == System.DBNull.Value)
                val = -1;
            else
                val = Convert.ToDouble(_dtRow[_field]);

            if (val < _min || val > _max)
            {
                LastInvalidErrCode = InvalidErrorType.OVER_RANGE;
                // n0 shows no decimals, so with a maximum of 100 a rejected 100.4 appears as 100
                // in the message.
                LastInvalidErrMessage = string.Format("[{0}]의 범위는 {1:n0} ~ {2:n0}까지입니다.\n현재 입력값: {3:n0}", _title, _min, _max, val);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }


        /// <summary>
        /// 중복된 데이터가 있는지를 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isShowYesNoMsg">true:개별 유효성체크 메시지 표시, false:LastInvalidErrCode에 에러내용 설정</param>
        /// <param name="_isCheckModified">true:DataRow의 수정여부에 따라 확인, false:유무조건 수행</param>
        /// <param name="_saveMode">SaveMode</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidCaseUniq(string _title, string _field, DataRow _dtRow, bool _isShowYesNoMsg, bool _isCheckModified, SaveMode _saveMode)
        {
            return IsValidCaseUniq(_title, TableName, KeyField, _field, _dtRow, _isShowYesNoMsg, _isCheckModified, _saveMode);
        }

        /// <summary>
        /// 중복된 데이터가 있는지를 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_table">검토할 TableName</param>
        /// <param name="_keyfield">검토할 중복 key 필드</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isShowYesNoMsg">true:개별 유효성체크 메시지 표시, false:LastInvalidErrCode에 에러내용 설정</param>
        /// <param name="_isCheckModified">true:DataRow의 수정여부에 따라 확인, false:유무조건 수행</param>
        /// <param name="_saveMode">SaveMode</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidCaseUniq(string _title, string _table, string _keyfield, string _field, DataRow _dtRow, bool _isShowYesNoMsg, bool _isCheckModified, SaveMode _saveMode)
        {
            // With _isCheckModified, an unchanged field skips the database check. Added rows
            // always count as changed, so new rows are always checked.
            if (_isCheckModified && !IsModifiedRowItem(_dtRow, _field))
                return true;

            string _where = string.Empty;
            if (_saveMode == SaveMode.EDIT)
                _where = string.Format("{0} <> {1}", _keyfield, IsNumericKey ? _dtRow[KeyField] : string.Format("'{0}'", m_db.AddSlashes(_dtRow[KeyField].ToString())));

            string _regNumb = _dtRow[_field].ToString();

            // In EDIT mode, the _keyfield column is compared against the row's own KeyField value,
            // so the record being edited is not counted as its own duplicate.
            if (m_db.IsUniq(_table, _field, _regNumb, _where, false))
                return true;

            if (_isShowYesNoMsg)
            {
                if (MessageBox.Show(string.Format("『{0}』는 이미 등록된 {1}입니다.\n\n그래도, 등록하시겠습니까?", _regNumb, _title), string.Format("동일 {0} 발견", _title),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Answering Yes accepts the duplicate and leaves the error state untouched.
                    return true;
                }
            }
            else
            {
                LastInvalidErrMessage = string.Format("『{0}』는 이미 등록된 {1}입니다.", _regNumb, _title);
            }

            // After a declined dialog the code and field are set, but LastInvalidErrMessage keeps
            // its earlier text because the dialog already told the user.
            LastInvalidErrCode = InvalidErrorType.NOT_UNIQ;
            LastInvalidErrField = _field;

            return false;
        }

        /// <summary>
        /// 입력된 값이 최대 길이를 초과하지 않았는지를 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_maxlength">최대길이(number형식 200 예제 200이하만 허용함)</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidCaseMaxLength(string _title, string _field, DataRow _dtRow, int _maxlength)
        {
            if (_dtRow[_field] == System.DBNull.Value || _dtRow[_field].ToString() == string.Empty)
                return true;

            // Length counts UTF-16 characters, so "한글" counts as 2.
            int length = _dtRow[_field].ToString().Length;
            if (length > _maxlength)
            {
                LastInvalidErrCode = InvalidErrorType.OVER_MAXLENGTH;
                LastInvalidErrMessage = string.Format("[{0}]는 최대 {1}글자까지 입력가능합니다.\n현재 입력된 내용은 {2}글자입니다.", _title, _maxlength, length);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 항목이 해당 형식에 맞는지를 검증함
        /// </summary>
        /// <param name="_isValid"></param>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isAllowEmpty">true:공백인값 무조건 통과시킴</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidFormat(IsValidHandler _isValid, string _title, string _field, DataRow _dtRow, bool _isAllowEmpty)
        {
            // An empty value returns _isAllowEmpty without setting any error, so a false here
            // leaves LastInvalidErrCode as it was. The format helpers below behave the same way.
            if (_dtRow[_field].ToString() == string.Empty)
                return _isAllowEmpty;

            if (!_isValid(_dtRow[_field].ToString()))
            {
                LastInvalidErrCode = InvalidErrorType.FORMAT_ERROR;
                LastInvalidErrMessage = string.Format("[{0}] 형식이 잘못되었습니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        protected delegate bool IsValidHandler(string val);

        /// <summary>
        /// 입력된 항목이 우편번호인지 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isAllowEmpty">true:공백인값 무조건 통과시킴</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidFormatZipcode(string _title, string _field, DataRow _dtRow, bool _isAllowEmpty)
        {
            if (_dtRow[_field].ToString() == string.Empty)
                return _isAllowEmpty;

            if (!DataVerify.IsValidZipCode(_dtRow[_field].ToString()))
            {
                LastInvalidErrCode = InvalidErrorType.FORMAT_ERROR;
                LastInvalidErrMessage = string.Format("[{0}] 형식이 잘못되었습니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 항목이 이메일 형식인지 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isAllowEmpty">true:공백인값 무조건 통과시킴</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidFormatEmail(string _title, string _field, DataRow _dtRow, bool _isAllowEmpty)
        {
            if (_dtRow[_field].ToString() == string.Empty)
                return _isAllowEmpty;

            if (!DataVerify.IsValidEmail(_dtRow[_field].ToString()))
            {
                LastInvalidErrCode = InvalidErrorType.FORMAT_ERROR;
                LastInvalidErrMessage = string.Format("[{0}] 형식이 잘못되었습니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 항목이 사업자번호 형식인지 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isAllowEmpty">true:공백인값 무조건 통과시킴</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidFormatSaUpNumb(string _title, string _field, DataRow _dtRow, bool _isAllowEmpty)
        {
            if (_dtRow[_field].ToString() == string.Empty)
                return _isAllowEmpty;

            if (!DataVerify.IsValidSaUpNumb(_dtRow[_field].ToString()))
            {
                LastInvalidErrCode = InvalidErrorType.FORMAT_ERROR;
                LastInvalidErrMessage = string.Format("[{0}] 형식이 잘못되었습니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 항목이 주민번호 형식인지 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isAllowEmpty">true:공백인값 무조건 통과시킴</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidFormatJuMinNumb(string _title, string _field, DataRow _dtRow, bool _isAllowEmpty)
        {
            if (_dtRow[_field].ToString() == string.Empty)
                return _isAllowEmpty;

            if (!DataVerify.IsValidJuMinNumb(_dtRow[_field].ToString()))
            {
                LastInvalidErrCode = InvalidErrorType.FORMAT_ERROR;
                LastInvalidErrMessage = string.Format("[{0}] 형식이 잘못되었습니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 항목이 사업자번호 또는 주민번호 형식인지 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <param name="_isAllowEmpty">true:공백인값 무조건 통과시킴</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidFormatSaUpJuMinNumb(string _title, string _field, DataRow _dtRow, bool _isAllowEmpty)
        {
            if (_dtRow[_field].ToString() == string.Empty)
                return _isAllowEmpty;

            if (!DataVerify.IsValidSaUpJuMinNumb(_dtRow[_field].ToString()))
            {
                LastInvalidErrCode = InvalidErrorType.FORMAT_ERROR;
                LastInvalidErrMessage = string.Format("[{0}] 형식이 잘못되었습니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력된 항목이 신용카드가맹점번호 형식인지 검토함
        /// </summary>
        /// <param name="_title">항목명(에러시 표시됨)</param>
        /// <param name="_field">항목</param>
        /// <param name="_dtRow">검토할 DataRow</param>
        /// <returns>true:유효함 false:에러발생</returns>
        protected bool IsValidFormatSubCompSn(string _title, string _field, DataRow _dtRow)
        {
            // Only the length is tested, so any four characters pass, and an empty value always
            // passes.
            if (_dtRow[_field].ToString() != string.Empty  // 입력된 값이 있고
                && _dtRow[_field].ToString().Length != 4)  // 4자리가 아니면
            {
                LastInvalidErrCode = InvalidErrorType.FORMAT_ERROR;
                LastInvalidErrMessage = string.Format("[{0}]은(는) 4자리를 입력해야합니다.", _title);
                LastInvalidErrField = _field;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 마감일자(옵션 최종마감일자) 이전, 같은 날도 포함하면 그 안내문(CashBookBankMoveDialog 의 것), 아니면 null
        /// </summary>
        public static string GetClosedDateMessage(DateTime _date)
        {
            if (_date.CompareTo(GVar.ConfigDB.LastClosingDate) > 0)
                return null;

            return string.Format("처리일자가 마감된 일자입니다.\n마감일자:{0}", Modules.DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate));
        }

        /// <summary>
        /// 항목의 일자가 마감된 일자가 아닌지를 검토함. 수정하는 행은 바꾸기 전의 일자도 검토한다.
        /// </summary>
        protected bool IsValidCaseNotClosed(string _field, DataRow _dtRow)
        {
            foreach (DataRowVersion version in new[] { DataRowVersion.Current, DataRowVersion.Original })
            {
                string message = (_dtRow.HasVersion(version) && _dtRow[_field, version] is DateTime) ? GetClosedDateMessage((DateTime)_dtRow[_field, version]) : null;
                if (message != null)
                {
                    LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                    LastInvalidErrMessage = message;
                    LastInvalidErrField = _field;
                    return false;
                }
            }

            return true;
        }

        #endregion // Valid강제

        /// <summary>
        /// 신규코드 생성(key field)
        /// </summary>
        /// <param name="_dtRow">판단할 DataRow</param>
        /// <param name="_max">최대값</param>
        /// <returns>신규코드</returns>
        protected int GetNewCode(DataRow _dtRow, int _max, string _sqlWhere = "")
        {
            int code;

            if (_dtRow[KeyField] == System.DBNull.Value)
            {
                // The new code is written back into the row so a second call for the same row
                // returns it instead of asking for another.
                code = m_db.GetNextSeq(TableName, KeyField, _sqlWhere, _max);
                _dtRow[KeyField] = code;
            }
            else
                code = (int)_dtRow[KeyField];

            return code;
        }

        /// <summary>
        /// 중간삽입된 행인지 여부를 판단
        /// </summary>
        /// <param name="_dtRow">판단할 row</param>
        /// <returns>true:중간삽입 , false: 신규입력</returns>
        protected bool IsMidInsertedRow(DataRow _dtRow)
        {
            // Only a negative sequence counts, which GetNewRow gives a row placed at an insert
            // position. DBNull and values of 0 or more do not count.
            return _dtRow[KeyField2] != System.DBNull.Value && (int)_dtRow[KeyField2] < 0;
        }

        /// <summary>
        /// 신규 상세 코드를 생성함
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_KeyField1"></param>
        /// <param name="_KeyField2"></param>
        /// <returns></returns>
        protected int GetNewDtlSeq(DataRow _dtRow, string _KeyField1 = "", string _KeyField2 = "")
        {
            if (_KeyField1 == "")
                _KeyField1 = KeyField;
            if (_KeyField2 == "")
                _KeyField2 = KeyField2;


            // A zero or DBNull sequence means a row appended at the end. A negative one means a
            // mid-inserted row that reuses the absolute value, so -5 gives 5. A positive one is
            // kept as it is.
            int _SeqCode = (_dtRow[_KeyField2] == System.DBNull.Value ? 0 : (int)_dtRow[_KeyField2]);

            if (_SeqCode == 0)
            {
                string _mastKey;
                if (IsNumericKey == true)
                    _mastKey = NumericSqlValue(_dtRow[_KeyField1].ToString());
                else
                    _mastKey = string.Format("'{0}'", m_db.AddSlashes(_dtRow[_KeyField1].ToString()));
                string _where = string.Format("{0} = {1}", _KeyField1, _mastKey);

                // The next sequence is looked up only among rows with the same master key.
                _SeqCode = m_db.GetNextSeq(this.TableName, _KeyField2, _where, -1);
            }
            else if (_SeqCode < 0)
                _SeqCode = _SeqCode * -1;

            return _SeqCode;
        }

        /// <summary>
        /// 신규 하위 상세 코드를 생성함
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        protected int GetNewSubDtlSeq(DataRow _dtRow)
        {
            int _SeqCode;

            // Only DBNull or 0 asks for a new number, counted within the same master and detail
            // keys. Any other value, negative included, is returned as it is.
            if (_dtRow[KeyField3] == System.DBNull.Value || (int)_dtRow[KeyField3] == 0)
            {
                string _mastKey;
                if (IsNumericKey == true)
                    _mastKey = NumericSqlValue(_dtRow[KeyField].ToString());
                else
                    _mastKey = string.Format("'{0}'", m_db.AddSlashes(_dtRow[KeyField].ToString()));
                string _detKey;
                if (IsNumericKey2 == true)
                    _detKey = NumericSqlValue(_dtRow[KeyField2].ToString());
                else
                    _detKey = string.Format("'{0}'", m_db.AddSlashes(_dtRow[KeyField2].ToString()));
                string _where = string.Format("{0} = {1} AND {2} = {3}", KeyField, _mastKey, KeyField2, _detKey);

                _SeqCode = m_db.GetNextSeq(this.TableName, KeyField3, _where, -1);
            }
            else
                _SeqCode = (int)_dtRow[KeyField3];

            return _SeqCode;
        }

        #endregion

        #region ▶ 검색 Window

        /// <summary>
        /// 검색 윈도우를 보여줌
        /// </summary>
        /// <param name="_ifb">검색 윈도우 제공자</param>
        /// <param name="_parms">윈도우에 보내짐</param>
        /// <param name="_owner">검색 윈도우에 대한 Owner</param>
        /// <returns></returns>
        public static DataRow ShowFindWindow(IFindBox _ifb, FindWindowParamsBase _parms, Window _owner)
        {
            Window window = _ifb.GetFindWindow(_parms);
            // Owner is set before ShowDialog so the dialog stays on top of that window.
            window.Owner = _owner;

            IFindWindow findWindow = window as IFindWindow;
            if (findWindow == null)
            {
                // A window that is not an IFindWindow also returns null, so callers see the same
                // result as a cancelled search.
                MessageBox.Show("IFindWindow형식의 윈도우가 아닙니다.");
                return null;
            }

            // ShowDialog returns a nullable bool. Closing without a result gives null, which is
            // treated like Cancel.
            if (window.ShowDialog() != true)
                return null;

            return findWindow.GetResultRow();
        }

        /// <summary>
        /// 검색 윈도우를 보여줌(다중선택)
        /// </summary>
        /// <param name="_ifb">검색 윈도우 제공자</param>
        /// <param name="_parms">윈도우에 보내짐</param>
        /// <param name="_owner">검색 윈도우에 대한 Owner</param>
        /// <returns></returns>
        public static DataTable ShowMuitiFindWindow(IFindBox _ifb, FindWindowParamsBase _parms, Window _owner)
        {
            // The provider is matched by its ToString text, which is the full name of the nested
            // DataFind type in ProductTable unless ToString is overridden. Renaming either type
            // stops this branch from running. When m_ReturnYn is set, the table from ModProdFind
            // is returned with no dialog. Otherwise it is handed to the window through
            // IsProdAddDtTable.
            if (_ifb.ToString() == "J3Main.DbObject.ProductTable+DataFind")
            {
                DataTable ProdFindTable = BaseClasses.ModProdFind.GetProdFindTable(_parms);
                if (BaseClasses.ModProdFind.m_ReturnYn == true)
                    return ProdFindTable;

                _parms.IsProdAddDtTable = ProdFindTable;
            }
            Window window = _ifb.GetFindWindow(_parms);

            window.Owner = _owner;

            IFindWindow findWindow = window as IFindWindow;
            if (findWindow == null)
            {
                MessageBox.Show("IFindWindow형식의 윈도우가 아닙니다.");
                return null;
            }

            if (window.ShowDialog() != true)
                return null;

            return findWindow.GetResultTable();
        }

        #endregion

        /// <summary>
        /// 종결내역 코드 판단
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_foreignKeyArray"></param>
        /// <returns></returns>
        protected bool IsOkHiddenChecks(string _code, string[,] _foreignKeyArray)
        {
            string where;

            // This is the same check as IsOkForeignKeyChecks with a message about closing the data
            // instead of deleting it. The message is always shown.
            for (int i = 0; i < _foreignKeyArray.GetLength(0); i++)
            {
                if (IsNumericKey)
                    where = string.Format("{0} = {1}", _foreignKeyArray[i, 1], NumericSqlValue(_code));
                else
                    where = string.Format("{0} = '{1}'", _foreignKeyArray[i, 1], m_db.AddSlashes(_code));

                if (m_db.IsExistRow(_foreignKeyArray[i, 0], where))
                {
                    System.Windows.MessageBox.Show(string.Format("해당 데이터가 「{0}」에서 사용중이기 때문에 \n자료종결을 할 수 없습니다.", _foreignKeyArray[i, 2]));
                    return false;
                }
            }

            return true;
        }

        protected bool IsSkipValidation(string _fieldName)
        {
            // A null list skips nothing. Names must match exactly, case included.
            if (SkipValidations == null)
                return false;

            if (SkipValidations.Contains(_fieldName))
                return true;

            return false;
        }

        #region ▶ 입력Grid제어 보조용 Method

        /// <summary>
        /// 새로운줄을 입력할 수 있는지 여부를 검토하여 입력함
        /// </summary>
        /// <param name="_dtTable">삽입할 table</param>
        /// <param name="_dataGrid">삽입할 Grid</param>
        /// <param name="_addNewRow">_dtTable에 AddNewRow</param>
        /// <param name="_isTabStopColumn">첫번째 tabstop이 지정된 컬럼을 focus할 때 사용할 delegate</param>
        /// <returns></returns>
        public bool InsertEmptyRow(DataTable _dtTable, MjDataGrid _dataGrid, AddNewRowHandler _addNewRow, MjDataGrid.IsTabStopColumnDelegate _isTabStopColumn)
        {
            // The index is computed before the row is added. Focus is set again from that index
            // afterwards because the old handle no longer points at the new row.
            int newFocusListIndex = GetListIndexValidInsertRow(_dtTable, _dataGrid, _dataGrid.View.FocusedRowHandle);
            if (newFocusListIndex < 0) return false;

            _addNewRow(newFocusListIndex);
            _dataGrid.View.FocusedRowHandle = _dataGrid.GetRowHandleByListIndex(newFocusListIndex);
            _dataGrid.CurrentColumn = _dataGrid.GetFirstTabColumn(_isTabStopColumn);
            _dataGrid.UnselectAll();
            _dataGrid.SelectItem(_dataGrid.View.FocusedRowHandle);

            // The editor is opened only when none is active, so typing can start in the new row at
            // once.
            if (_dataGrid.View.ActiveEditor == null)
                _dataGrid.View.ShowEditor();

            return true;
        }

        /// <summary>
        /// 새로운줄을 입력할 수 있는 FocusIndex를 반환함
        /// </summary>
        /// <param name="_dtTable">삽입할 table</param>
        /// <param name="_dataGrid">삽입할 Grid</param>
        /// <returns></returns>
        public int GetListIndexValidInsertRow(DataTable _dtTable, MjDataGrid _dataGrid, int _insPosRowHandle)
        {
            // Insertion is refused when the table has one row or none, when the grid shows a
            // different number of rows than the table holds because a filter is on, when the
            // focused row is itself blank with sequence 0 or less, and when a negative sequence
            // already exists. Allowing one inserted row at a time keeps its negative sequence
            // unique, which the lookups by that value rely on.
            if (_dtTable.Rows.Count <= 1)
            {
                MjLib.MsgBox.ShowInformation("내역 입력후 행삽입이 가능합니다.", "");
                return -1;
            }

            //FilterString필터링이 있을때는 Insert되지 않게 처리한다.
            if (_dtTable.Rows.Count != _dataGrid.VisibleRowCount)
            {
                MjLib.MsgBox.ShowInformation("필터링 된 그리드는 행삽입을 할 수 없습니다.", "");
                return -1;
            }

            DataRowView dataRowView = (DataRowView)_dataGrid.GetRow(_insPosRowHandle);
            if ((int)dataRowView[this.KeyField2] <= 0)
            {
                MjLib.MsgBox.ShowInformation("빈줄에는 행삽입을 할 수 없습니다.", "");
                return -1;
            }

            DataRow[] _Selected = _dtTable.Select(this.KeyField2 + " < 0");
            if (_Selected.Length > 0)
            {
                MjLib.MsgBox.ShowInformation("행삽입은 한번에 한줄씩만 가능합니다.\n\n이미 삽입된 빈행을 삭제해 주셔야 합니다.", "");
                return -1;
            }

            // The list index is returned, not the row handle, because handles are grid positions
            // that change once the new row is inserted.
            return _dataGrid.GetListIndexByRowHandle(_insPosRowHandle);
        }

        /// <summary>
        /// 빈행을 일괄적으로 삭제
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public int DeleteAllEmptyRows(DataTable _dtTable)
        {
            // Select returns a separate array, so rows can be removed from the table while looping
            // over it. Remove detaches the rows instead of marking them Deleted, so they leave no
            // pending change behind.
            DataRow[] _Selected = _dtTable.Select(this.KeyField2 + " < 0");
            foreach (DataRow _dr in _Selected)
                _dtTable.Rows.Remove(_dr);

            return _Selected.Length;
        }

        /// <summary>
        /// 선택한 행에 대한 빈행삭제
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <param name="_dataGrid"></param>
        /// <returns></returns>
        public int DeleteSelectedEmptyRows(DataTable _dtTable, MjDataGrid _dataGrid)
        {
            int _EmptyRowCount = _dtTable.Select(this.KeyField2 + " < 0").Length;
            if (_EmptyRowCount == 0)
                return 0;

            int _DeleteCount = 0;
            int _sno;

            foreach (DataRowView dataRowView in _dataGrid.SelectedItems)
            {
                _sno = (int)dataRowView[this.KeyField2];

                if (_sno < 0)
                {
                    // DataRowDelete finds the row with Rows.Find on one value, so the table's
                    // primary key must be the single column KeyField2. Without a primary key it
                    // shows a message and removes nothing.
                    TableBase.DataRowDelete(_dtTable, _sno);
                    _DeleteCount++;

                    // Once as many rows are removed as blank rows existed, the loop stops, since
                    // no selected blank row can remain.
                    if (_DeleteCount >= _EmptyRowCount)
                        return _DeleteCount;
                }
            }

            return _DeleteCount;
        }

        /// <summary>
        /// 선택한 행에 대한 빈행삭제에 대한 선택을 해제
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <param name="_dataGrid"></param>
        /// <returns></returns>
        public int UnSelectEmptyRows(DataTable _dtTable, MjDataGrid _dataGrid)
        {
            int _EmptyRowCount = _dtTable.Select(this.KeyField2 + " < 0").Length;
            if (_EmptyRowCount == 0)
                return 0;

            int _DeleteCount = 0;
            int _sno;

            foreach (int _RowHandle in _dataGrid.GetSelectedRowHandles())
            {
                _sno = (int)_dataGrid.GetCellValue(_RowHandle, this.KeyField2);

                if (_sno < 0)
                {
                    _dataGrid.UnselectItem(_RowHandle);
                    _DeleteCount ++;

                    // This counts rows unselected, not deleted, and stops once every blank row has
                    // been unselected.
                    if (_DeleteCount >= _EmptyRowCount)
                        return _DeleteCount;
                }
            }

            return _DeleteCount;
        }

        /// <summary>
        /// 행삽입
        /// </summary>
        /// <param name="_insertSeq">삽입할순번</param>
        /// <param name="_insertRow">삽입할행</param>
        /// <returns></returns>
        protected bool InsertMidRow(int _insertSeq, DataRow _insertRow)
        {
            // 삽입 순번 이상인 순번은 모두 ++ 해준다. =ORDER BY로 DESC로 한다.
            string sql;
            // Sequences are raised from the highest down, which is what the ORDER BY below is for,
            // so each +1 lands on a number already vacated. Going upward would briefly give two
            // rows the same pair of keys. With sequences 1–4 and _insertSeq 3, row 4 becomes 5
            // first, then 3 becomes 4, leaving 3 free for the new row.
            StringBuilder sb = new StringBuilder();
            sql = string.Format("UPDATE {0} SET ", TableName);
            m_db.UpdateAppendN(sb, this.KeyField2, this.KeyField2 + "+1");
            m_db.UpdateAppendN(sb, _insertRow, "data_updater");
            sb.AppendFormat(" WHERE {0}={1} AND {2}>={3}", this.KeyField, _insertRow[this.KeyField], this.KeyField2, _insertSeq);
            sb.AppendFormat(" ORDER BY {0} DESC", this.KeyField2);
            sql += sb.ToString();
            // If the update touched no row, the method returns before the in-memory rows are
            // shifted, so the grid and the database keep the same numbering.
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            string filter = string.Format("{0}>={1}", this.KeyField2, _insertSeq);
            string sort = string.Format("{0} DESC", this.KeyField2);
            DataRow[] rows = _insertRow.Table.Select(filter, sort);
            foreach (DataRow row in rows)
            {
                row[this.KeyField2] = (int)row[this.KeyField2] + 1;
                row["data_updated"] = DateTime.Now;
                row["data_updater"] = (int)_insertRow["data_updater"];
                // AcceptChanges marks each shifted row unchanged because the database already
                // holds the new sequence, so these rows do not show up as edits waiting to be
                // saved.
                row.AcceptChanges();
            }

            return true;
        }

        /// <summary>
        /// PrimaryKay를 이용한 내역삭제 방식
        /// </summary>
        /// <param name="table"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool DataRowDelete(DataTable table, object key)
        {
            if (table.PrimaryKey.Length == 0)
            {
                MessageBox.Show("DataTable에 PrimaryKey가 설정되지 않아 해당 기능을 처리할 수 없습니다.(DataRowDelete)");
                return false;
            }

            DataRow _dtRow = table.Rows.Find(key);
            if (_dtRow == null)
                return false;
            else
            {
                table.Rows.Remove(_dtRow);
                return true;
            }
        }

        /// <summary>
        /// 상세그리드에 선택행의 삭제가 유효한지 검사
        /// 자동선택된 것인지 선택해재 해야지...
        /// </summary>
        /// <param name="_dataGrid"></param>
        /// <param name="_dtTableDet"></param>
        /// <param name="isAutoSelected"></param>
        /// <param name="_isAllDelete"></param>
        /// <param name="_insertRowCheckColumn"></param>
        /// <returns></returns>
        public static bool SelectRowsToDelete(MjDataGrid _dataGrid, DataTable _dtTableDet, out bool isAutoSelected, bool _isAllDelete, string _insertRowCheckColumn)
        {
            // isAutoSelected tells the caller whether this method made the selection, so the
            // caller can undo it afterwards.
            isAutoSelected = false;

            if (!_isAllDelete)
            {
                if (_dataGrid.SelectedItems.Count == 0)
                {
                    _dataGrid.SelectItem(_dataGrid.View.FocusedRowHandle);
                    isAutoSelected = true;
                }
            }
            else
            {
                _dataGrid.SelectAll();
                isAutoSelected = true;
            }

            //맨 밑의 행삭제 시에는 Delete되지 않는다.(숨김처리에 사용하기 위함)
            int _LastRowHandle = _dataGrid.GetRowHandleByListIndex(_dtTableDet.Rows.Count - 1);
            // The last list row is never deleted, since it is used for hiding. When it is the only
            // selection, the method reports and returns false. Otherwise it is only unselected
            // before true is returned.
            if (_dataGrid.SelectedItems.Count == 1)
            {
                if (_dataGrid.GetSelectedRowHandles()[0] == _LastRowHandle)
                {
                    MjLib.MsgBox.ShowInformation(Properties.Resources.MSG_DEL_LAST_ROW, "");

                    // Only a selection made by this method is cleared. A selection the user made
                    // is left as it was.
                    if (isAutoSelected)
                        _dataGrid.UnselectAll();

                    return false;
                }
                else if (_insertRowCheckColumn != string.Empty)
                {
                    DataRowView dataRowView = _dataGrid.SelectedItems[0] as DataRowView;
                    int _slipSeq = (int)dataRowView[_insertRowCheckColumn];

                    //삽입한 행이면 바로 삭제하고 중단한다.
                    if (_slipSeq < 0)
                    {
                        // A single selected row with a negative value in _insertRowCheckColumn was
                        // inserted in the grid, so it is removed from the table here. Returning
                        // false keeps the caller from treating it as a row to delete from the
                        // database.
                        GVar.Db.DataRowDelete(_dtTableDet, _slipSeq);
                        return false;
                    }
                }
            }

            _dataGrid.UnselectItem(_LastRowHandle);

            return true;
        }

        /// <summary>
        /// 상세그리드에 선택행의 삭제가 유효한지 검사
        /// 자동선택된 것인지 선택해재 해야지...
        /// </summary>
        /// <param name="_dataGrid"></param>
        /// <param name="_dtTableDet"></param>
        /// <param name="isAutoSelected"></param>
        /// <returns></returns>
        public static bool SelectRowsToDelete(MjDataGrid _dataGrid, DataTable _dtTableDet, out bool isAutoSelected)
        {
            isAutoSelected = false;

            if (_dataGrid.SelectedItems.Count == 0)
            {
                _dataGrid.SelectItem(_dataGrid.View.FocusedRowHandle);
                isAutoSelected = true;
            }

            //맨 밑의 행삭제 시에는 Delete되지 않는다.(숨김처리에 사용하기 위함)
            int _LastRowHandle = _dataGrid.GetRowHandleByListIndex(_dtTableDet.Rows.Count - 1);
            if (_dataGrid.SelectedItems.Count == 1)
            {
                if (_dataGrid.GetSelectedRowHandles()[0] == _LastRowHandle)
                {
                    MjLib.MsgBox.ShowInformation(Properties.Resources.MSG_DEL_LAST_ROW, "");

                    if (isAutoSelected)
                        _dataGrid.UnselectAll();

                    return false;
                }
            }

            _dataGrid.UnselectItem(_LastRowHandle);

            return true;
        }

        #endregion

        #region ▶ Image Control

        /// <summary>
        /// Open FileDialog
        /// </summary>
        /// <param name="_fileExt"></param>
        /// <param name="_title"></param>
        /// <param name="_filter"></param>
        /// <param name="_fileMaxSize"></param>
        /// <returns></returns>
        public static byte[] OpenImageFileDialog(out string _fileExt, string _title = "", string _filter = "Pictures (*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*png", long _fileMaxSize = 65535)
        {
            // This is set first so the out value is assigned on the cancel and read-failure paths
            // too.
            _fileExt = string.Empty;

            Microsoft.Win32.OpenFileDialog _f = new Microsoft.Win32.OpenFileDialog();

            if (_title != string.Empty)
                _f.Title = _title;

            _f.Filter = _filter;
            if (_f.ShowDialog() != true)
                return null;

            string _file_full_path = _f.FileName;

            string _err;
            // _fileMaxSize caps the accepted file size, 65535 bytes by default. On null the
            // reader's error text is shown and null is returned.
            byte[] _fileData = FileDir.ReadFileAllBytes(_file_full_path, out _err, _fileMaxSize);
            if (_fileData == null)
            {
                MessageBox.Show(_err);
                return null;
            }

            // Substring(1) drops the leading dot, e.g. "photo.png" gives "png".
            _fileExt = Path.GetExtension(_file_full_path).Substring(1);

            return _fileData;
        }

        /// <summary>
        /// BLOB Data to Image Control
        /// </summary>
        /// <param name="_blobBytes"></param>
        /// <param name="_imgControl"></param>
        public static void BlobToImage(byte[] _blobBytes, Image _imgControl)
        {
            // Null bytes clear the control instead of leaving the previous picture shown.
            if (_blobBytes == null)
            {
                _imgControl.Source = null;
                return;
            }

            // OnLoad decodes the whole image before the using block disposes the stream. With
            // delayed loading the bitmap would read from a closed stream.
            using (MemoryStream ms = new MemoryStream(_blobBytes))
                _imgControl.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        /// <summary>
        /// BLOB Data to Physical File(if necessary download)
        /// </summary>
        /// <param name="_dataBytes"></param>
        /// <param name="_fileFullPath"></param>
        /// <param name="_dataLastUpdated"></param>
        public static bool GetFileFromBlob(byte[] _dataBytes, string _fileFullPath, DateTime _dataLastUpdated)
        {
            // Null data returns false even when a file already exists at the path.
            if (_dataBytes == null)
                return false;

            // 다운로드 안해도 될 경우
            if (IsLastUpdatedFile(_fileFullPath, _dataLastUpdated))
                return true;

            // The write is skipped when the file on disk is at least as new as _dataLastUpdated.
            // Any write error goes to GMod.ExceptionCommon and the method returns false.
            try
            {
                File.WriteAllBytes(_fileFullPath, _dataBytes);
            }
            catch (Exception _ex)
            {
                GMod.ExceptionCommon(_ex, true, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloaded File Name
        /// System.AppDomain.CurrentDomain.BaseDirectory + DownloadTemp"
        /// </summary>
        /// <param name="_fileExtension"></param>
        /// <param name="_dbName"></param>
        /// <param name="_tableName"></param>
        /// <param name="_fieldName"></param>
        /// <param name="_dataKey"></param>
        public static string GetDownloadFileFullPath(string _fileExtension, string _dbName, string _tableName, string _fieldName, string _dataKey)
        {
            // BaseDirectory normally ends with a separator, so the folder sits beside the
            // executable.
            string localFolder = System.AppDomain.CurrentDomain.BaseDirectory + @"DownloadTemp";
            FileDir.CreateDirectoryIfNotExist(localFolder);

            // 파일명 중복 가능성을 없애기 위함
            string file_name = string.Format(@"{0}-{1}-{2}({3}).{4}", _dbName, _tableName, _fieldName, _dataKey, _fileExtension);

            // Database, table, field and key in the name keep files of different records from
            // overwriting each other, e.g. "db1-item-photo(12).jpg".
            return localFolder + @"\" + file_name;
        }

        /// <summary>
        /// 최근 변경된 경우인지를 판단
        /// </summary>
        /// <param name="_fileFullPath"></param>
        /// <param name="_dataLastUpdated"></param>
        /// <returns></returns>
        public static bool IsLastUpdatedFile(string _fileFullPath, DateTime _dataLastUpdated)
        {
            // 파일이 없을 때
            if (!File.Exists(_fileFullPath))
                return false;

            // The file's last write time is compared with the data time, and equal times count as
            // current. A file written at download gets a later time than the data it came from, so
            // it stays current until the data changes again.
            DateTime _fileLastUpdated = File.GetLastWriteTime(_fileFullPath);

            // Data 최종 반영 시간이 file 보다 작거나 같아야 정상
            if (_dataLastUpdated.CompareTo(_fileLastUpdated) <= 0)
                return true;

            return false;
        }

        #endregion

        /// <summary>
        /// 선택된 상세 행들의 삭제 가능 여부를 검토(_midx, KeyField2)
        /// </summary>
        /// <returns></returns>
        public bool IsValidDeleteSelectedRows(MjDataGrid _dataGrid, int _midx)
        {
            // Each selected row is checked with the two-key IsValidDelete, using _midx as the
            // master key, and the first failure stops the loop. When the override set no message,
            // a generic one is shown.
            foreach (DataRowView dataRowView in _dataGrid.SelectedItems)
            {
                if (!IsValidDelete(_midx.ToString(), dataRowView[this.KeyField2].ToString()))
                {
                    if (LastInvalidErrMessage != string.Empty)
                        MessageBox.Show(LastInvalidErrMessage);
                    else
                        MessageBox.Show("알수 없는 오류 발생!");
                    return false;
                }
            }

            return true;
        }
    }
}
