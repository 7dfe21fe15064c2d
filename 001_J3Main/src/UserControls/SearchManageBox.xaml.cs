using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;

namespace J3Main.UserControls
{
    /// <summary>
    /// 검색항목을 골라 검색어로 조회하는 상자. GetSQL()은 선택한 항목의 조건식을 돌려주고,
    /// 검색어에서 Enter 또는 검색 버튼을 누르면 Query 이벤트가 발생한다.
    /// 선택한 항목은 폼 구성정보에 컨트롤 이름(Name)으로 저장된다.
    /// </summary>
    public partial class SearchManageBox : UserControl
    {
        /// <summary>
        /// 검색항목 : Field는 쉼표로 여러 컬럼을 줄 수 있다(어느 하나라도 맞으면 검색).
        /// IsCode이면 코드 컬럼(숫자 code, 또는 0을 채운 글자 code1)으로 보고 값이 같은 것을, 아니면 검색어를 포함하는 값을 찾는다.
        /// </summary>
        public class SearchItem
        {
            public string Field { get; private set; }
            public string Caption { get; private set; }
            public bool IsCode { get; private set; }

            public SearchItem(string _field, string _caption, bool _isCode = false)
            {
                Field = _field;
                Caption = _caption;
                IsCode = _isCode;
            }
        }

        public event EventHandler Query;

        private IConfigManager m_cfgForm;

        public SearchManageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 검색항목 설정
        /// </summary>
        /// <param name="_items">SearchItem 목록</param>
        /// <param name="_defaultIndex">저장된 선택이 없을때 선택할 항목 순번(0부터)</param>
        public void Setting(ArrayList _items, int _defaultIndex, IConfigManager _cfgForm)
        {
            m_cfgForm = null;
            cmbItems.ItemsSource = _items;

            int index;
            if (!int.TryParse(_cfgForm.GetValue(Name + "_SelectedIndex", _defaultIndex.ToString()), out index) || index < 0 || index >= _items.Count)
                index = Math.Min(Math.Max(_defaultIndex, 0), _items.Count - 1);
            cmbItems.SelectedIndex = index;

            m_cfgForm = _cfgForm;
        }

        public bool IsEmpty()
        {
            return txtFind.Text.Trim() == string.Empty || cmbItems.SelectedItem == null;
        }

        /// <summary>
        /// 선택한 항목의 검색 조건식 (예: "a.name LIKE '%abc%'", 컬럼이 여럿이면 OR로 연결)
        /// </summary>
        public string GetSQL()
        {
            SearchItem item = (SearchItem)cmbItems.SelectedItem;
            string word = txtFind.Text.Trim();
            long code;

            return string.Join(" OR ", item.Field.Split(',').Select(f => f.Trim()).Select(f => !item.IsCode
                ? string.Format("{0} LIKE '%{1}%'", f, GVar.Db.AddSlashes(word))
                : long.TryParse(word, out code) ? string.Format("VAL({0} & '') = {1}", f, code) : "1 = 0"));
        }

        private void cmbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_cfgForm != null)
                m_cfgForm.SetValue(Name + "_SelectedIndex", cmbItems.SelectedIndex.ToString());
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                OnQuery();
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            OnQuery();
        }

        private void OnQuery()
        {
            if (Query != null)
                Query(this, EventArgs.Empty);
        }
    }
}
