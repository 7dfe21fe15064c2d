using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MjLib;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// 저장 창(*SaveWindow)의 공통 처리 : 테이블 검증 실패 안내, 저장하지 않은 변경이 있을 때 닫기 확인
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
        /// 저장하지 않고 닫을 때 행이 수정되었으면 묻고, 닫지 않기로 하면 e.Cancel 을 켠다.
        /// </summary>
        public static void ConfirmClosing(Window _wnd, DataRow _row, CancelEventArgs e)
        {
            if (_wnd.DialogResult == true || _row == null || _row.RowState != DataRowState.Modified)
                return;

            if (MsgBox.ShowYesNo(_wnd, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No)
                e.Cancel = true;
        }
    }
}
