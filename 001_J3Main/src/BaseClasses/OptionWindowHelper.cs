/*
 * Reads option-window controls from an IConfigManager and writes them back, one Load/Save pair per
 * kind of control. Check boxes store "True"/"False", value combos store SelectedValue, index
 * combos store SelectedIndex, and radio groups store the checked button's Tag. Loads put the
 * loaded value into the control's Tag as well, except for radio groups. Column tab stops are a
 * one-row table of bools that InitColumnTabStop must create before the tab-stop load and save are
 * called.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using J3Main.Modules;
using MjLib;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// 설정(Option) 창의 컨트롤 값을 설정파일에 읽고 쓰는 공통 처리.
    /// 읽은 값은 컨트롤의 Tag 에 보관하여, 창에서 Tag 와 현재 값을 비교해 변경 여부를 판단한다.
    /// </summary>
    class OptionWindowHelper
    {
        private IConfigManager m_cfgForm;

        public OptionWindowHelper(IConfigManager _cfgForm)
        {
            m_cfgForm = _cfgForm;
        }

        public void LoadSettingCheckBox(CheckBox _chk, string _key, bool _defaultValue = false)
        {
            bool value;
            // Anything other than a parsable bool falls back to _defaultValue, and the same value
            // goes into Tag.
            if (!bool.TryParse(m_cfgForm.GetValue(_key, _defaultValue.ToString()), out value)) value = _defaultValue;
            _chk.IsChecked = value;
            _chk.Tag = value;
        }

        public void SaveSettingCheckBox(CheckBox _chk, string _key)
        {
            m_cfgForm.SetValue(_key, (_chk.IsChecked == true).ToString());
        }

        // 값(SelectedValue)으로 저장하는 콤보
        public void LoadSettingComboBox(ComboBox _cmb, string _key, string _defaultValue)
        {
            string value = m_cfgForm.GetValue(_key, _defaultValue);
            _cmb.SelectedValue = value;
            _cmb.Tag = value;
        }

        public void SaveSettingComboBox(ComboBox _cmb, string _key)
        {
            m_cfgForm.SetValue(_key, Convert.ToString(_cmb.SelectedValue));
        }

        // 순서(SelectedIndex)로 저장하는 콤보
        public void LoadSettingComboBoxIndex(ComboBox _cmb, string _key, string _defaultValue)
        {
            int index;
            // An unparsable value, or an index at or beyond the item count, falls back to
            // _defaultValue. A stored "5" with three items selects the default index.
            if (!int.TryParse(m_cfgForm.GetValue(_key, _defaultValue), out index) || index >= _cmb.Items.Count) int.TryParse(_defaultValue, out index);
            _cmb.SelectedIndex = index;
            _cmb.Tag = index;
        }

        public void SaveSettingComboBoxIndex(ComboBox _cmb, string _key)
        {
            m_cfgForm.SetValue(_key, _cmb.SelectedIndex.ToString());
        }

        // 라디오버튼 묶음 : 선택된 버튼의 Tag 문자열을 저장
        public void LoadSettingRadioButton(RadioButton[] _radios, string _key, string _defaultValue)
        {
            string value = m_cfgForm.GetValue(_key, _defaultValue);
            // If no button's Tag matches the stored value, the button tagged with the default is
            // checked. If neither matches, the selection is left as it was.
            RadioButton radio = _radios.FirstOrDefault(r => Convert.ToString(r.Tag) == value)
                ?? _radios.FirstOrDefault(r => Convert.ToString(r.Tag) == _defaultValue);
            if (radio != null) radio.IsChecked = true;
        }

        public void SaveSettingRadioButton(RadioButton[] _radios, string _key)
        {
            m_cfgForm.SetValue(_key, ControlsUtil.GetCheckedRadioButtonTag(_radios));
        }

        public void SaveSettingTextBox(TextBox _txt, string _key)
        {
            m_cfgForm.SetValue(_key, _txt.Text);
        }

        /// <summary>
        /// 그리드의 컬럼마다 bool 컬럼 하나씩을 갖는 한 줄짜리 테이블을 만들어 그리드에 연결 (체크된 컬럼에서 커서가 멈춤)
        /// </summary>
        public void InitColumnTabStop(GridControl _grid, DataTable _dtTabStop)
        {
            foreach (GridColumn col in _grid.Columns)
            {
                // Grid columns without a FieldName are skipped, and columns already in the table
                // are not added again.
                if (!string.IsNullOrEmpty(col.FieldName) && !_dtTabStop.Columns.Contains(col.FieldName))
                    _dtTabStop.Columns.Add(col.FieldName, typeof(bool));
            }
            DataRow row = _dtTabStop.NewRow();
            // Every cell starts false so none holds DBNull, and AcceptChanges leaves the new row
            // with no pending changes.
            foreach (DataColumn dc in _dtTabStop.Columns) row[dc] = false;
            _dtTabStop.Rows.Add(row);
            _dtTabStop.AcceptChanges();
            _grid.ItemsSource = _dtTabStop;
        }

        /// <summary>저장값은 커서가 멈출 컬럼명을 ';' 로 이은 문자열 (예: "pname;qty;price")</summary>
        public void LoadSettingColumnTabStop(GridControl _grid, DataTable _dtTabStop, string _key, string _defaultValue)
        {
            string[] fields = m_cfgForm.GetValue(_key, _defaultValue).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            DataRow row = _dtTabStop.Rows[0];
            // Columns not named in the setting become false. Names in the setting that have no
            // column are ignored.
            foreach (DataColumn dc in _dtTabStop.Columns) row[dc] = fields.Contains(dc.ColumnName);
            _dtTabStop.AcceptChanges();
        }

        public void SaveSettingColumnTabStop(DataTable _dtTabStop, string _key)
        {
            DataRow row = _dtTabStop.Rows[0];
            m_cfgForm.SetValue(_key, string.Join(";", _dtTabStop.Columns.Cast<DataColumn>()
                .Where(dc => row[dc] is bool && (bool)row[dc]).Select(dc => dc.ColumnName)));
            _dtTabStop.AcceptChanges();
        }
    }
}
