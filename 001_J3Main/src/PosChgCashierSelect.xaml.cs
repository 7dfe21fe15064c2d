/*
 * Lets the user pick a recorded work shift and open a preview of its settlement receipt. The
 * constructor loads the form and grid user settings, and Window_Loaded applies them and styles the
 * grid. Once the window is first shown, ContentRendered runs the first query over the date range
 * the date control starts with. RefreshSheet rebuilds the shared m_dtTable behind the grid.
 * Selecting a row (button, double-click or Enter) reads its key through GetRowKey and prints that
 * shift before the dialog returns true.
 */
using J3Main.BaseClasses;
using J3Main.Modules;
using J3Main.DbObject;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjLib.DB;

namespace J3Main
{
    public partial class PosChgCashierSelect : Window
    {
        #region ===== 변수 =====

        /// <summary>
        /// Supplies KeyField, the column name GetRowKey reads from a selected row; it is not used
        /// for querying.
        /// </summary>
        private WorkShitfTable m_dbObject;

        /// <summary>
        /// Holds the current query result bound to the grid; RefreshSheet disposes and replaces it
        /// on every query.
        /// </summary>
        private DataTable m_dtTable;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        #endregion

        #region ===== 초기화 =====

        public PosChgCashierSelect()
        {
            InitializeComponent();

            // 폼 환경 초기화
            m_dbObject = new WorkShitfTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The grid settings are looked up by the form setting's ID, so m_cfgForm must be
            // created first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the window closes before any control is set up.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            if (!InitControls())
            {
                Close();
                return;
            }
        }

        private bool InitControls()
        {
            // 테마
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(termDealdate, "Default");

            // 날짜
            termDealdate.ToDay();

            // 스프레드
            InitSpread();


            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid,
                this,
                MjWpfControls.MjDataGrid.MjDataGridStyle.ListSearch,
                MjWpfControls.MjDataGrid.CustomSummaryType.None);
        }

        #endregion

        #region ===== 폼이벤트 =====

        /// <summary>
        /// The first query runs here rather than in Loaded, after the date control has been set to
        /// today in InitControls.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 포커스
            termDealdate.Focus();

            // 조회
            RefreshSheet();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            // Stores the grid layout so the next opening restores column order and sizes.
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // F5 and Escape act only without Ctrl, Alt or Shift; marking the key handled
                    // stops it reaching the focused control.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;

                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region ===== 컨트롤이벤트 =====

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            switch (e.ChangedButton)
            {
                // Only a left-button double-click selects; other buttons are ignored.
                case MouseButton.Left:
                    ControlsUtil.PerformClick(btnSelect);
                    break;
            }
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter is consumed so the grid does not move to the next row before the
                    // selection is taken.
                    e.Handled = true;
                    ControlsUtil.PerformClick(btnSelect);
                    break;
            }
        }
        #endregion

        #region ===== 버튼이벤트 =====

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // 컬럼 체크
            int rowHandle = dataGrid1.View.FocusedRowHandle;
            // A negative handle means no data row has focus, for example when the query returned
            // nothing.
            if (rowHandle < 0)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            // 선택시 교환 결산서 출력
            string gubuncode = GetRowKey(dataGrid1.View.FocusedRowHandle);

            // The key is parsed as an integer, so the key column must hold a whole number, or
            // int.Parse throws and the dialog stays open.
            PosReceiptPrint.PrintRcpt(int.Parse(gubuncode), ReceiptType.WorkShift, this.Owner, ReportType.Preview, false, -1, 0);

            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region ===== 쿼리 =====

        /// <summary>
        /// 시트를 조회한다.
        /// </summary>
        private void RefreshSheet()
        {
            // 쿼리 셋
            string sql = GetSqlSelect();

            // 조회 조건
            string where = string.Empty;
            where += string.Format(" AND a.shifttime BETWEEN #{0}# AND #{1}#", termDealdate.Text1 + " 00:00:00", termDealdate.Text2 + " 23:59:59");

            // Each condition starts with " AND", and Substring(4) drops that prefix: " AND
            // a.shifttime ..." becomes "WHERE a.shifttime ...". The range runs from the first day
            // at 00:00:00 to the last day at 23:59:59, so both end days are included in full.
            if (where != string.Empty) { sql += " WHERE" + where.Substring(4); }

            // 쿼리 실행
            if (m_dtTable != null) { m_dtTable.Dispose(); }
            m_dtTable = GVar.Db.GetDataTable(sql, true, false);
            // Setting "code" as the primary key means duplicate code values in the result would
            // make this call fail.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new[] { "code" });
            dataGrid1.ItemsSource = m_dtTable;

            // 조회 결과
            if (m_dtTable.Rows.Count == 0)
            {
                // An empty result only shows a floating message; the grid is still bound to the
                // empty table.
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
            }
            else
            {
                dataGrid1.View.Focus();
            }
        }

        /// <summary>
        /// Select 쿼리를 가져온다.
        /// </summary>
        private string GetSqlSelect()
        {
            string sql = @" select a.code, a.shifttime, a.remarks,  a.regucode, b.name as reguname  from workshift as a  inner join employees as b on a.regucode = b.code ";
            return sql;
        }

        /// <summary>
        /// 조회된 행의 키값을 가져온다.
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            // Returns null for a row handle with no row behind it, such as a negative handle.
            if (_rowHandle < 0) { return null; }

            DataRowView view = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return view.Row[m_dbObject.KeyField].ToString();
        }


        #endregion

    }
}
