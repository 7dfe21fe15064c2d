using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// 저장 창(*SaveWindow)의 공통 처리 : 테이블 검증과 저장, 저장하지 않은 변경이 있을 때 닫기 확인, F2 저장
    /// </summary>
    static class SaveWindowHelper
    {
        /// <summary>
        /// 테이블의 입력 검증. 실패하면 안내하고 해당 항목의 컨트롤(txt/cmb/chk + 필드명)로 포커스를 옮긴다.
        /// </summary>
        public static bool IsValid(Window _wnd, TableBase _table, SaveMode _saveMode, DataRow _row)
        {
            if (_table.IsValidInput(_saveMode, _row))
                return true;

            if (_table.LastInvalidErrMessage != string.Empty)
                MessageBox.Show(_table.LastInvalidErrMessage);

            Control ctl = ControlsUtil.GetControlByFieldName(_table.LastInvalidErrField, _wnd);
            if (ctl != null && ctl.Focusable)
                ctl.Focus();

            return false;
        }

        /// <summary>
        /// 검증한 뒤 등록자/수정자를 기록하고 테이블의 InsertRow(신규) 또는 UpdateRow(수정)로 저장한다. 실패하면 안내한다.
        /// _beforeWrite : 검증한 뒤, 쓰기 전에 행을 저장할 형태로 바꾼다 (사원의 주민번호 암호화).
        /// </summary>
        public static bool Save(Window _wnd, TableBase _table, SaveMode _saveMode, DataRow _row, Action _beforeWrite = null)
        {
            if (!IsValid(_wnd, _table, _saveMode, _row))
                return false;

            if (_beforeWrite != null)
                _beforeWrite();

            _row["data_updater"] = GVar.LoginUser.UserCode;
            if (_saveMode == SaveMode.ADDNEW)
                _row["data_creator"] = GVar.LoginUser.UserCode;

            if (!((_saveMode == SaveMode.ADDNEW) ? _table.InsertRow(_row, true) : _table.UpdateRow(_row, true)))
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return false;
            }

            _row.AcceptChanges();
            return true;
        }

        /// <summary>
        /// 저장하지 않고 닫을 때 : 화면 값을 행에 옮겨(_assignData) 수정된 것이 있으면 묻고, 닫지 않기로 하면 e.Cancel 을 켠다.
        /// </summary>
        public static void ConfirmClosing(Window _wnd, DataTable _dtTable, Action _assignData, CancelEventArgs e)
        {
            if (_wnd.DialogResult == true || _dtTable == null || _dtTable.Rows.Count == 0)
                return;

            _assignData();
            if (_dtTable.Rows[0].RowState == DataRowState.Modified
                && MsgBox.ShowYesNo(_wnd, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No)
                e.Cancel = true;
        }

        /// <summary>
        /// F2(다른 키 없이)는 저장 버튼을 누른다.
        /// </summary>
        public static void SaveKey(KeyEventArgs e, Button _btnSave)
        {
            if (e.Key != Key.F2 || e.KeyboardDevice.Modifiers != ModifierKeys.None)
                return;

            ControlsUtil.PerformClick(_btnSave);
            e.Handled = true;
        }

        /// <summary>
        /// 전표 마스터의 바뀐 항목(수정자 제외)을 테이블의 한 항목 수정(_updateField)으로 하나씩 고친다.
        /// 한 항목 수정이 행의 변경을 확정하므로 바뀐 항목을 먼저 모은다.
        /// </summary>
        public static bool UpdateChangedFields(TableBase _table, DataRow _row, Func<string, bool> _updateField)
        {
            string[] fields = _row.Table.Columns.Cast<DataColumn>().Select(col => col.ColumnName)
                .Where(field => field != "data_updater" && _table.IsModifiedRowItem(_row, field)).ToArray();
            return fields.All(_updateField);
        }

        /// <summary>
        /// 화면의 테이블 검증(IsValid) : 전표 저장(SaveSlip, SaveLines, ExportSlip)에 넘긴다.
        /// </summary>
        public static Func<TableBase, SaveMode, DataRow, bool> Validator(Window _wnd)
        {
            return (table, saveMode, row) => IsValid(_wnd, table, saveMode, row);
        }

        /// <summary>
        /// 전표 입력 화면의 저장 : 품목이 없으면 아무것도 저장하지 않는다. 새 전표(_midx &lt; 0)는 마스터와 품목을 한 트랜잭션으로 입력하고
        /// 그 번호를 _midx 에 돌려준다 (품목 하나라도 실패하면 마스터도 남기지 않고, 행들은 저장 전의 값과 상태로 돌아간다).
        /// 저장된 전표는 바뀐 마스터를 _updateMaster 로 고친 뒤, 품목을 저장한다. (_isValid : 테이블 검증)
        /// </summary>
        public static bool SaveSlip(Func<TableBase, SaveMode, DataRow, bool> _isValid, TableBase _dbMst, DataRow _mstRow, ref int _midx, Func<bool> _updateMaster, TableBase _dbDet, DataTable _lines)
        {
            if (_lines.Rows.Count == 0)
                return false;

            TableBase.ChangedAssign(_mstRow, "data_updater", GVar.LoginUser.UserCode);
            if (_midx < 0)
            {
                _mstRow["data_creator"] = GVar.LoginUser.UserCode;
                object[] mstValues = _mstRow.ItemArray;
                DataRow[] lines = _lines.Select();
                object[][] lineValues = lines.Select(line => line.ItemArray).ToArray();
                if (!GVar.Db.RunInTransaction(() => _isValid(_dbMst, SaveMode.ADDNEW, _mstRow) && _dbMst.InsertRow(_mstRow, true)
                    && SaveLines(_isValid, _dbDet, _lines, _mstRow, (int)_mstRow["midx"])))
                {
                    // 입력하면서 확정된 행들을 되돌린다 : 새 전표의 품목은 모두 추가된 행이다.
                    _mstRow.ItemArray = mstValues;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (lines[i].RowState == DataRowState.Unchanged)
                            lines[i].SetAdded();
                        lines[i].ItemArray = lineValues[i];
                    }
                    return false;
                }
                _midx = (int)_mstRow["midx"];
                return true;
            }

            if (_mstRow.RowState == DataRowState.Modified && (!_isValid(_dbMst, SaveMode.EDIT, _mstRow) || !_updateMaster()))
            {
                return false;
            }

            if (!SaveLines(_isValid, _dbDet, _lines, _mstRow, _midx))
                return false;
            _mstRow.AcceptChanges();
            return true;
        }

        /// <summary>
        /// 전표를 다른 전표로 옮겨 적는다 (견적 → 주문, 매출전표) : 새 마스터(_mstRow)와, _lines 의 품목마다 _fields 를 옮기고 _setLine 으로 채운 품목을
        /// 한 트랜잭션으로 입력한다. 어느 하나라도 실패하면 아무것도 남기지 않는다. (_isValid : 테이블 검증)
        /// </summary>
        /// <returns>만든 마스터 번호, 실패시 -1</returns>
        public static int ExportSlip(Func<TableBase, SaveMode, DataRow, bool> _isValid, TableBase _dbMst, DataRow _mstRow, TableBase _dbDet, DataTable _lines, string[] _fields, Action<DataRow> _setLine)
        {
            _mstRow["input_type"] = DataInputPath.BASIC_COPY;
            _mstRow["data_creator"] = _mstRow["data_updater"] = GVar.LoginUser.UserCode;
            DataTable detTable = GVar.Db.GetEmptyDataTable(_dbDet.TableName);
            bool isSaved = GVar.Db.RunInTransaction(() =>
            {
                if (!_isValid(_dbMst, SaveMode.ADDNEW, _mstRow) || !_dbMst.InsertRow(_mstRow, true))
                    return false;

                foreach (DataRow line in _lines.Rows)
                {
                    DataRow row = _dbDet.GetNewRow(detTable);
                    foreach (string field in _fields)
                        row[field] = line[field];
                    row["midx"] = _mstRow["midx"];
                    row["input_type"] = DataInputPath.BASIC_COPY;
                    row["data_creator"] = row["data_updater"] = GVar.LoginUser.UserCode;
                    _setLine(row);
                    if (!_isValid(_dbDet, SaveMode.ADDNEW, row) || !_dbDet.InsertRow(row, _mstRow, true))
                        return false;
                }
                return true;
            });

            return isSaved ? (int)_mstRow["midx"] : -1;
        }

        /// <summary>
        /// 전표 입력 화면의 상세 저장 : 추가된 행은 마스터 번호(_midx)를 붙여 입력하고, 바뀐 행은 수정한다. (_mstRow : 테이블에 넘기는 마스터 행)
        /// </summary>
        public static bool SaveLines(Func<TableBase, SaveMode, DataRow, bool> _isValid, TableBase _table, DataTable _lines, DataRow _mstRow, int _midx)
        {
            foreach (DataRow row in _lines.Select("", "", DataViewRowState.Added | DataViewRowState.ModifiedCurrent))
            {
                SaveMode saveMode = (row.RowState == DataRowState.Added) ? SaveMode.ADDNEW : SaveMode.EDIT;
                row["data_updater"] = GVar.LoginUser.UserCode;
                if (saveMode == SaveMode.ADDNEW)
                {
                    row["midx"] = _midx;
                    row["data_creator"] = GVar.LoginUser.UserCode;
                }

                if (!_isValid(_table, saveMode, row)
                    || !((saveMode == SaveMode.ADDNEW) ? _table.InsertRow(row, _mstRow, true) : _table.UpdateRow(row, _mstRow, true)))
                    return false;
            }

            return true;
        }
    }
}
