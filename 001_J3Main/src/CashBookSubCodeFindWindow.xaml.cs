/*
 * Opens a lookup window for expense payment sub-codes: one fixed cash row, plus the non-hidden
 * credit cards and bankbooks whose ocode equals Params.Ocode, all narrowed by the search box. The
 * constructor builds the table object, the form and grid configs and the find-setup window, then
 * hands them to FindWindowHelper, which runs the queries and keeps the selection. Loaded sets up
 * the controls and fills in the search text, and ContentRendered runs the first query.
 * FormShownCommon then decides whether the window closes, selects at once or stays open. Keyboard
 * and mouse shortcuts all go through the Query, Select and Close buttons, and callers read the
 * chosen data through the IFindWindow methods.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;
using MjLib;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// CashBookSubCodeFindWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CashBookSubCodeFindWindow : Window, IFindWindow
    {
        /// <summary>
        /// Holds the search text, which is kept by the base class, and adds Ocode, which filters
        /// the card and bankbook rows.
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            public int Ocode { get; set; }

            public Params(string _findText = "")
                : base(_findText)
            {
                // With the default of 0, both queries filter on ocode = 0 unless the caller sets a
                // value.
                this.Ocode = 0;
            }
        }

        private Params m_parms;
        private FindWindowHelper m_helper;
        private MjWpfForms.FindSetupWindow m_FindSetupWindow = null;
        private CashBookSubCodeTable m_dbObject = null;
        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;

        public CashBookSubCodeFindWindow(Object _parms)
        {
            InitializeComponent();

            // Any argument that is null or not a Params is replaced by defaults with an empty
            // search text, so the window still opens.
            if (_parms == null || !(_parms is Params))
            {
                m_parms = new Params("");
            }
            else
            {
                m_parms = (Params)_parms;
            }

            string windowName = this.GetType().Name;
            m_dbObject = new CashBookSubCodeTable(GVar.Db);

            // The form config is loaded first because the grid config and the find-setup config
            // are both keyed from its ID.
            m_cfgForm = GMod.GetUserConfig(windowName, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new MjWpfForms.FindSetupWindow(
                GVar.Db.DataBaseKind,
                GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));

            // AddLocalColumns is passed as a delegate that takes the result DataTable.
            m_helper = new FindWindowHelper(
                this,
                this.dataGrid1,
                "경비 결제구분",
                m_dbObject,
                m_FindSetupWindow,
                m_cfgForm,
                "a",
                AddLocalColumns
                );
        }

        #region Window이벤트
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.InitControls())
            {
                this.Close();
            }
        }

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The grid is filled by the first query (flag true) before FormShownCommon gives its
            // result. The three cases below either close the window or select at once; any other
            // result leaves it open.
            this.RefreshSheet(true);

            FindWindowHelper.FindResult ret = m_helper.FormShownCommon(this.m_parms);

            switch (ret)
            {
                case FindWindowHelper.FindResult.CLOSE:
                    this.Close();
                    break;
                case FindWindowHelper.FindResult.SELECTED:
                    this.DataSelect();
                    break;
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    this.Close();
                    break;
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The find-setup window is closed together with this one, and the grid layout is saved
            // after the common closing step.
            this.m_FindSetupWindow.Close();

            GMod.WindowClosingCommon(this, m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 and Esc act only with no modifier keys. PerformClick sends them through the
            // button handlers, so keyboard and mouse take the same path.
            if (e.Key == Key.F5 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnClose);
                e.Handled = true;
            }
        }
        #endregion

        #region 공통버튼
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            this.DataSelect();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Spread Event
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only a left double-click selects a row.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            ControlsUtil.PerformClick(this.btnSelect);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the grid is marked handled and starts the select action instead.
                e.Handled = true;
                ControlsUtil.PerformClick(this.btnSelect);
            }
        }
        #endregion

        #region 각종 텍스트박스 엔터키 누를시 처리
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
        }
        #endregion

        #region 양식 컨트롤 초기화
        /// <summary>
        /// 양식 컨트롤 초기화
        /// </summary>
        private bool InitControls()
        {
            // Returning false makes Window_Loaded close the window.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                return false;
            }

            this.InitSpread();

            // Loaded comes before ContentRendered, so the first query already uses this prefilled
            // text.
            this.txtFind.Text = m_parms.FindText;

            return true;
        }
        #endregion

        /// <summary>
        /// 조회 버튼 클릭시 실행
        /// </summary>
        /// <param name="_isFirstQuery"></param>
        private void RefreshSheet(bool _isFirstQuery = false)
        {
            // The cash row is always returned, and only cards and bankbooks are filtered. Codes
            // combine type and nidx, so card nidx 5 becomes "1-5". For the text "abc", the card
            // part adds name LIKE '%abc%', with the text passed through AddSlashes first.
            string findText = this.txtFind.Text.Trim();

            StringBuilder sb = new StringBuilder();

            // 현금부터 처리
            sb.Append("SELECT '0-0' AS code, 0 AS type_code, 0 AS subcode, '현금' AS subname FROM DUAL");

            // 카드 처리
            if (sb.Length > 0)
            {
                // The buffer already holds the cash row, so UNION ALL is added every time.
                sb.Append(" UNION ALL ");
            }
            sb.Append("SELECT CONCAT('1-', nidx) AS code, 1 AS type_code, nidx AS subcode, name AS subname FROM credit_card");
            sb.AppendFormat(" WHERE ocode = {0}", m_parms.Ocode);
            sb.Append(" AND hidden = 0");

            if (findText != string.Empty)
            {
                sb.AppendFormat(" AND name LIKE '%{0}%'", GVar.Db.AddSlashes(findText));
            }


            // 통장 처리
            if (sb.Length > 0)
            {
                sb.Append(" UNION ALL ");
            }
            // A bankbook's name joins the bank alias and the book name with a space, so "X" and
            // "Savings" gives "X Savings". The INNER JOIN leaves out bankbooks that have no
            // matching bank row.
            sb.Append("SELECT CONCAT('2-', a.nidx) AS code, 2 AS type_code, a.nidx AS subcode, CONCAT(b.bankalias, ' ', a.name) AS subname FROM bankbook AS a");
            sb.Append(" INNER JOIN bank AS b ON a.bankcode = b.code");
            sb.AppendFormat(" WHERE a.ocode = {0}", m_parms.Ocode);
            sb.Append(" AND a.hidden = 0");

            if (findText != string.Empty)
            {
                sb.AppendFormat(" AND (b.bankalias LIKE '%{0}%' OR a.name LIKE '%{0}%')", GVar.Db.AddSlashes(findText));
            }


            // Sorting by column position means type_code, then subname, then subcode. Cash comes
            // first, then cards, then bankbooks, each sorted by name.
            sb.Append(" ORDER BY 2, 4, 3");

            this.m_helper.RefreshSheetCommon(sb.ToString(), false);
        }

        /// <summary>
        /// C#에서 추가한 Local 컬럼 처리
        /// </summary>
        /// <param name="_dtTable"></param>
        private void AddLocalColumns(DataTable _dtTable)
        {
            // An expression column derives type_name from type_code: 0 is cash, 1 is card, and any
            // other value is bankbook.
            _dtTable.Columns.Add("type_name", typeof(string)
                , "IIF(type_code = 0, '현금', " +
                           "IIF(type_code = 1, '카드', '통장'))");
        }

        #region 자료호출
        private bool DataSelect()
        {
            // The helper performs the selection and reports whether it succeeded.
            return this.m_helper.DataSelectCommon();
        }
        #endregion

        #region IFindWindow override
        /// <summary>
        /// Returns the row that the helper stored when a selection was made.
        /// </summary>
        public DataRow GetResultRow()
        {
            return this.m_helper.GetResultRowCommon();
        }

        public DataTable GetResultTable()
        {
            return this.m_helper.SelectedDataTable;
        }
        #endregion
    }
}
