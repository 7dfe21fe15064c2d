using System.Data;
using System.Windows.Controls;

namespace J3Main.Modules
{
    /// <summary>
    /// Fills a ComboBox from a DataTable, with an optional top item at index 0 whose value is -1.
    /// </summary>
    static class FillComboBoxUtil
    {
        public class FillComboBoxData // 아직은 Fill 의 매개변수로 사용만하지만 Collection 속성으로의 선언도 가능하게
        {
            public string ValueField { get; set; }   // ComboBox.SelectedValuePath 설정용
            public string DisplayField { get; set; } // ComboBox.DisplayMemberPath 설정용

            // 아래 3가지의 선택 범위 : Full >= 1,2,3 >= 2,3 || Full >= 2, 3
            public string FullSql { get; set; }     // 1) 이 값이 설정되었으면 이 쿼리를 DataTable 로 등록
            // -----------------------------------------
            // 아래는 FullSql 이 설정되지 않았으면,
            // 이 3가지의 값으로 검색하여 DataTable 로 등록
            public string TableName { get; set; }   // 2) 필수
            public string SqlSelect { get; set; }   // 3) 사용자 정의의 Select 문에 해당, 미설정 시 DisplayField 만을 Select 함
            public string SqlWhere { get; set; }    // 옵션
            public string SqlOrderBy { get; set; }  // 옵션
        }

        public enum TopItemType
        {
            NONE, ALL, UNKNOWN
            , MANUAL // 이 항목 추가 시 string 매개변수를 받는 함수를 별도로 구현해야 함(이미 Overloading 해 놓음)
        }


        public static void Fill(this ComboBox _cmb,
            FillComboBoxData _data, TopItemType _topType = TopItemType.NONE,
            object _selectedValue = null)
        {
            // Empty top text is passed because only MANUAL reads it.
            DoFillComboBox(_cmb, _data, _topType, string.Empty);

            // TopItemType.UNKNOWN (미정) 추가 시에는 -1 로 지정됨
            SetSelectedValue(_cmb, _selectedValue);
        }

        // 상단 항목의 텍스트를 _topTex 로 직접 지정하는 버전
        public static void Fill(this ComboBox _cmb,
                FillComboBoxData _data, string _topTex,
                object _selectedValue = null)
        { // Overloading 함수는 어쩔수 없이 모든 Overloading 항목에 대해 중복 구현해야됨
            DoFillComboBox(_cmb, _data, TopItemType.MANUAL, _topTex);

            // TopItemType.UNKNOWN (미정) 추가 시에는 -1 로 지정됨
            SetSelectedValue(_cmb, _selectedValue);
        }


        // Fill() -> DoFillComboBox() -> SetSelectedValue() 순서로 작동됨

        static void SetSelectedValue(ComboBox _cmb, object _selectedValue)
        {
            if (_selectedValue != null)
            {
                // A value not among the items leaves SelectedIndex at -1. It then falls back to
                // index 0, which is the top item when one was added.
                _cmb.SelectedValue = _selectedValue;

                if (_cmb.SelectedIndex == -1)
                {
                    // 값 잘못설정으로 SelectedValue 로 SelectedIndex 못 잡으면 0 번째로 트릭
                    _cmb.SelectedIndex = 0;
                }
            }
            else
            {
                _cmb.SelectedIndex = 0;
            }
        }

        // ============================================================

        /// <summary>텍스트 혹은 숫자는 단순 목록
        /// <para>Sql 은 FullSql 이 있다면 FullSql 로 쿼리, 아니면 TableName 등을 이용해서 쿼리</para>
        /// </summary>
        static void DoFillComboBox(ComboBox _cmb,
            FillComboBoxData _data
            , TopItemType _topType, string _topText)
        {
            string sql;
            // Only null or empty is checked here, so a FullSql of spaces still counts as set. Its
            // result must hold both the ValueField and DisplayField columns.
            if (_data.FullSql != null
                && _data.FullSql != string.Empty)
            {
                sql = _data.FullSql;
            }
            else
            {
                string tSelect;
                if (string.IsNullOrWhiteSpace(_data.SqlSelect))
                {
                    tSelect = _data.DisplayField;
                }
                else
                {
                    tSelect = _data.SqlSelect;
                }

                // ValueField is always selected first. A custom SqlSelect must still yield the
                // DisplayField column, because DisplayMemberPath and the top row look it up by
                // name.
                sql = string.Format("SELECT {0}, {1} FROM {2}"
                    , _data.ValueField, tSelect, _data.TableName);

                if (!string.IsNullOrEmpty(_data.SqlWhere))
                {
                    sql += " WHERE " + _data.SqlWhere;
                }
                if (!string.IsNullOrEmpty(_data.SqlOrderBy))
                {
                    sql += " ORDER BY " + _data.SqlOrderBy;
                }
            }

            // 2016-02-22 기존 false, false 에서 true, false 로 바꿈 
            DataTable tDtbl = GVar.Db.GetDataTable(sql, true, false);


            // DisplayMemberPath 로 지정한 Field 에 표시될 명칭
            if (_topType != TopItemType.NONE)
            {
                string topStr;
                switch (_topType)
                {
                    case TopItemType.ALL: topStr = "[전체]"; break;
                    case TopItemType.UNKNOWN: topStr = "[미정]"; break;
                    case TopItemType.MANUAL: topStr = _topText; break;
                    default: topStr = string.Empty; break;
                }

                // Writing the top row throws if the table has no column named ValueField or
                // DisplayField.
                DataRow row = tDtbl.NewRow();
                // SelectedValuePath 로 지정된 Field 와 "동일한 자료 형식" 이어야 에러 X
                row[_data.ValueField] = -1;
                // DisplayMemberPath 로 지정한 Field 에 표시될 명칭
                row[_data.DisplayField] = topStr;
                // SelectedIndex 0 에 배치되도록 InsertAt 으로 추가
                tDtbl.Rows.InsertAt(row, 0);
            }

            // 이부분은 꼭 Binding 을 XAML 로 하지 않아도 됨
            _cmb.DisplayMemberPath = _data.DisplayField; // ComboBoxItem 의 Text
            _cmb.SelectedValuePath = _data.ValueField;   // ComboBoxItem 의 Value
            // Items are bound before SetSelectedValue runs, so the value lookup searches the
            // loaded rows.
            _cmb.ItemsSource = tDtbl.DefaultView;
        }
    }
}
