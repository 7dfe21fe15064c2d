/*
 * A modal search dialog lists account book entries for the chosen date range and the logged-in
 * user's office, one grid row per detail line, and returns the selected entry's master index. The
 * constructor loads the form and grid configs. Loaded runs the shared window setup and then
 * prepares the date control and grid. ContentRendered runs the first query. F5, the query button
 * and any radio button click re-run the query. Double-click, Enter and the select button all go
 * through DataSelect, which sets ResultMasterIdx and closes the dialog with DialogResult true.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using J3Main.DbObject;
using MjLib;
using MjWpfForms;
using MjWpfControls;

using DevExpress;
using DevExpress.Xpf;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;

namespace J3Main
{
    public partial class AcntBookFindWindow : Window
    {
        /// <summary>
        /// Stays -1 unless DataSelect succeeds, so callers should read it only after ShowDialog
        /// returns true.
        /// </summary>
        public int ResultMasterIdx { get; private set; }
                
        public AcntBookFindWindow()
        {
            InitializeComponent();

            ResultMasterIdx = -1;

            // 양식 설정
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is keyed by the form config's ID, so m_cfgForm must be loaded first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #region 양식 이벤트 핸들러

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared setup fails, the window closes before any control is initialised.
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

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first query runs here, after Loaded has initialised the date range and the grid
            // columns that the query and grid depend on.
            RefreshSheet();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);

            // The grid layout is saved on every close, whether by Esc, the close button or a
            // selection.
            this.dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:

                    // Only a bare F5 counts; marking it handled keeps the key from reaching
                    // focused controls as well.
                    if( e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnQuery.PerformClick();

                        e.Handled = true;
                    }
                    break;                
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnClose.PerformClick();

                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region 컨트롤 이벤트 핸들러

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only left-button double-clicks select a row.
            if (e.ChangedButton != MouseButton.Left)
                return;

            btnSelect.PerformClick();
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marked handled before selecting so the grid does not also act on Enter.
                e.Handled = true;
                btnSelect.PerformClick();
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            btnQuery.PerformClick();
        }
        
        #endregion

        #region Private 함수

        private bool InitControls()
        {
            termDate.ToDay();

            InitSpread();

            return true;
        }

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SelectRow);

            this.cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            // Creator and updater combos each get their own item list from a separate call.
            this.cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // Both amount columns use the configured number of decimal places.
            this.dataGrid1.SetColumnTypeNumber("dr_amt", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.SetColumnTypeNumber("cr_amt", GVar.ConfigDB.OptAmtDecNum);

        }

        private void RefreshSheet()
        {
            // 조회 쿼리
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT m.midx, m.dealdate, m.remarks");
            sb.Append(", d.seq, d.slip_type, d.account_code, d.ac_ccode, d.brief_no, d.brief_cont, d.dr_amt, d.cr_amt, d.cash_amt, d.charge_code, d.billnote_code, d.is_cash_side, d.data_created, d.data_creator, d.data_updated, d.data_updater");
            sb.Append(", c20.name AS slip_type_name");
            sb.Append(", b.name AS account_name");
            sb.Append(", c.co_name");
            sb.Append(", e.name AS charge_name");
            sb.Append(", d2.name AS dept_name");
            sb.AppendFormat(" FROM {0} AS m", MST_TABLE_NAME);
            sb.AppendFormat(" INNER JOIN {0} d ON m.midx = d.midx", DET_TABLE_NAME);
            // Inner joins drop any detail row with no matching slip type (category 20), account,
            // employee or department; only the customer join is outer, so co_name may be null.
            sb.Append(" INNER JOIN code_dictionary c20 ON (d.slip_type=c20.code AND c20.cate_code=20)");
            sb.Append(" INNER JOIN accounts b ON d.account_code=b.code");
            sb.Append(" INNER JOIN employees e ON d.charge_code=e.code");
            sb.Append(" INNER JOIN depart d2 ON d.dept_code=d2.code");
            sb.Append(" LEFT JOIN account_cust c ON d.ac_ccode=c.code");
            // The range bounds are inserted as #-delimited date literals, taken straight from the
            // date control's text.
            sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#", termDate.Text1, termDate.Text2);
            // Detail rows flagged as cash side are left out of the list.
            sb.Append(" AND d.is_cash_side = 0");
            sb.AppendFormat(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);
            // Newest dates and masters come first, and a master's detail lines stay together in
            // seq order.
            sb.Append(" ORDER BY m.dealdate DESC, m.midx DESC, d.seq");


            // 데이터 읽기
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(sb.ToString());

            this.dataGrid1.ItemsSource = m_dtTable;

            // On an empty result only a floating message is shown; otherwise focus moves to the
            // grid so Enter can select at once.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_FIND_FAIL);
            }
            else
            {
                this.dataGrid1.View.Focus();
            }
        }

        private void DataSelect()
        {
            // A negative handle means no data row has focus and is rejected.
            int iRow = dataview.FocusedRowHandle;
            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return;
            }


            DataRowView row = dataGrid1.GetRow(iRow) as DataRowView;
            if (row == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return;
            }


            // Every detail row of one entry carries the same midx, so selecting any of its lines
            // returns the same value.
            ResultMasterIdx = (int)row.Row["midx"];

            // Setting DialogResult closes the modal dialog.
            DialogResult = true;
        }

        #endregion

        private const String MST_TABLE_NAME = "accountbook_m";
        private const String DET_TABLE_NAME = "accountbook_d";

        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
    }
}
