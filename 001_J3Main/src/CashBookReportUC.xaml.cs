/*
 * Shows a cash-book report grid grouped by account name, filtered by period, office, cash type,
 * sub-code, account, detail text, in/out type and transfer flag. On load it fills the office combo
 * and grid columns. Once the form is rendered and view rights pass, it raises the query button's
 * click, and RefreshSheet builds and runs the SQL, adds a computed subname column and binds the
 * result. m_dtSubCodes is reloaded on every query and shared by GetSubName and FillComboSubcode,
 * so the sub-code combo relies on a query having loaded it first. Filter changes re-run the query
 * through the same button event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Docking.Base;
using MjLib;
using J3Main.DbObject;
using J3Main.Modules;
using MjWpfForms;
using MjWpfControls;
using DevExpress.Xpf.Grid;


namespace J3Main
{
    /// <summary>
    /// 현금출납부상세 폼
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class CashBookReportUC : MdiChildCommon
    {
        /// <summary>
        /// The form config is keyed by this class's name, and its ID in turn keys the grid config,
        /// so the two must be created in that order.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Lookup of card and bankbook names keyed by "type-subcode" strings, rebuilt by
        /// LoadAllSubCodes on each query.
        /// </summary>
        private DataTable m_dtSubCodes;


        public CashBookReportUC()
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // If the common load step or control setup reports failure, the form closes at once.
            if (!LoadedCommon(m_cfgForm))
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
            // The default period is the current month.
            termDate1.ThisMonth();

            // The office combo gets an "all" top item and preselects the login user's office.
            // Non-admins cannot change it, so they cannot pick another office.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false)
                , FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);

            if (!GVar.LoginUser.IsAdmin) cmbOffice.IsEnabled = false;

            InitSpread();
            InitFormConfig();

            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this); 

            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // Maps the stored sbyte pay-type codes 0, 1 and 2 to the cash, card and bankbook
            // labels shown in the column.
            List<KeyValuePair<sbyte, string>> list = new List<KeyValuePair<sbyte, string>>();
            list.Add(new KeyValuePair<sbyte, string>(0, "현금"));
            list.Add(new KeyValuePair<sbyte, string>(1, "카드"));
            list.Add(new KeyValuePair<sbyte, string>(2, "통장"));
            cmbColPayType.ItemsSource = list;

            dataGrid1.SetColumnTypeNumber("income", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("outlay", GVar.ConfigDB.OptAmtDecNum);
            
            // Group summaries plus GroupBy on acntname give per-account income and outlay
            // subtotals. The query's ORDER BY b.name keeps each account's rows together, and the
            // total summaries add grand totals.
            dataGrid1.AddGroupSummary("income", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddGroupSummary("outlay", GVar.ConfigDB.OptAmtDecNum);
            
            dataGrid1.GroupBy("acntname");

            dataGrid1.AddTotalSummary("income", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("outlay", GVar.ConfigDB.OptAmtDecNum);
        }

        private void InitFormConfig()
        {
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Rights are checked silently after rendering. Without view rights the form just
            // closes; otherwise the first query runs through the normal click handler.
            if(!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, _isShowMsg: false))
            {
                Close(); return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Saves the form settings and the grid layout so they are restored on next open.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5, F7, F8 and Esc map to query, print, Excel and close only when pressed without
            // modifiers, so combinations such as Ctrl+F5 pass through unhandled.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;

                case Key.F8:

                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;

                case Key.Escape:

                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }// end switch
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            RefreshSheet();
            this.Cursor = Cursors.Arrow;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent prtCont = new MjDataGridPrintContent();
            prtCont.Header.Title = this.Title;
            prtCont.Header.LeftText = GVar.LoginUser.OfficeName;
            // The print header shows the login user's office name and the chosen period, not the
            // office picked in the combo.
            prtCont.Header.CenterText = string.Format("( 기간: {0} ~ {1} )", termDate1.Text1, termDate1.Text2);
            prtCont.IsLandscape = false;
            dataGrid1.PrintDialog(prtCont);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RefreshSheet()
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("SELECT a.*");
            strQuery.Append(", b.name AS acntname, 0 AS rowtype");
            strQuery.Append(" FROM cashbook a");
            strQuery.Append(" INNER JOIN cashbook_accounts b ON a.acntcode = b.code");

            // Filters below are appended only for combo indexes above 0, since index 0 is the
            // "all" item.
            strQuery.AppendFormat(" WHERE a.sdate BETWEEN #{0}# AND #{1}#", termDate1.Text1, termDate1.Text2);
            // The cash-type index is shifted by one: index 1 filters ctype 0, and index 3 filters
            // ctype 2.
            if (cmbCashType.SelectedIndex > 0)
                strQuery.AppendFormat(" AND a.ctype = {0}", cmbCashType.SelectedIndex - 1);
            if (cmbSubcode.SelectedIndex > 0)
                strQuery.AppendFormat(" AND a.subcode = {0}", cmbSubcode.SelectedValue);
            if (cmbOffice.SelectedIndex > 0)
                strQuery.AppendFormat(" AND a.ocode = {0}", cmbOffice.SelectedValue);
            if (fbCashbookAcnt.Code != string.Empty)
                strQuery.AppendFormat(" AND a.acntcode = {0}", fbCashbookAcnt.Code);
            // Single quotes are doubled so the text stays inside the LIKE literal; for example,
            // O'Neil becomes O''Neil.
            if (txtDetail.Text != string.Empty)
                strQuery.AppendFormat(" AND a.detail LIKE '%{0}%'", txtDetail.Text.Replace("'", "''"));

            // Index 1 keeps rows with an income value, index 2 rows with an outlay value, and any
            // other index adds no filter. The transfer switch below follows the same 1/2 pattern.
            switch (cmbInOutType.SelectedIndex)
            {
                case 1:
                    strQuery.Append(" AND a.income IS NOT NULL");
                    break;
                case 2:
                    strQuery.Append(" AND a.outlay IS NOT NULL");
                    break;
            }

            switch (cmbTransfer.SelectedIndex)
            {
                case 1:
                    strQuery.Append(" AND a.transfer = true");
                    break;
                case 2:
                    strQuery.Append(" AND a.transfer = 0");
                    break;
            }

            strQuery.Append(" ORDER BY b.name, a.sdate, a.code");

            string sql = strQuery.ToString();
            DataTable dt = GVar.Db.GetDataTable(sql);
            // A failed read leaves the grid as it was. An empty result is still bound, which
            // clears the grid and shows the no-rows message.
            if (dt == null) return;

            // Sub-code names must be reloaded before AddLocalColumns, because GetSubName reads
            // m_dtSubCodes for every row.
            LoadAllSubCodes();

            AddLocalColumns(dt);

            dataGrid1.ItemsSource = dt;

            if (dt.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);

            dataGrid1.ExpandAllGroups();

        }

        // subname 컬럼 추가
        private void AddLocalColumns(DataTable _dtTable)
        {
            // Adds a display column filled per row from ctype and subcode. The unboxing cast
            // requires subcode to come back as a non-null 32-bit integer.
            _dtTable.Columns.Add("subname", typeof(string));

            foreach (DataRow dr in _dtTable.Rows)
            {
                dr["subname"] = GetSubName(Convert.ToSByte(dr["ctype"]), (int)dr["subcode"]);

            }

            // AcceptChanges leaves the freshly filled rows in the Unchanged state.
            _dtTable.AcceptChanges();
        }
        
        /// <summary>
        /// 서브코드 - 법인카드, 통장의 이름 전체 로딩
        ///     법인카드는 닉네임을 사용하지 않고 이름을 사용한다.
        ///     
        ///     코드: 
        ///         1: 법인카드
        ///         2: 통장
        /// </summary>
        private bool LoadAllSubCodes()
        {
            StringBuilder strQuery = new StringBuilder();
            // Builds codes "1-nidx" for cards and "2-nidx" for bankbooks, matching GetSubName's
            // key format. Bankbooks are named as bank alias plus account name.
            strQuery.Append("SELECT CONCAT('1-', nidx) AS code, 1 AS type_code, nidx AS subcode, name AS subname, ocode FROM credit_card");
            strQuery.Append(" UNION ALL ");
            strQuery.Append("SELECT CONCAT('2-', a.nidx) AS code, 2 AS type_code, a.nidx AS subcode, CONCAT(b.bankalias, ' ', a.name) AS subname, ocode FROM bankbook AS a");
            strQuery.Append(" INNER JOIN bank AS b ON a.bankcode = b.code");

            strQuery.Append(" ORDER BY 1, 3");

            // Releases the previous lookup table before replacing it.
            if (m_dtSubCodes != null) m_dtSubCodes.Dispose();

            m_dtSubCodes = GVar.Db.GetDataTable(strQuery.ToString());

            if (m_dtSubCodes == null) return false;

            // The primary key on code is what lets GetSubName use Rows.Find.
            GVar.Db.CreateTablePrimaryKey(m_dtSubCodes, "code");

            return true;
        }

        /// <summary>
        /// 현금은 0-0만 존재한다.
        /// 법인카드는 닉네임이 아닌 이름전체를 사용한다.
        /// 그 이외에는 닉네임을 사용한다.
        /// </summary>
        private string GetSubName(sbyte typeCode, int subcode)
        {
            string subname;

            // Type 0 is cash and gets a fixed label. Other types look up "type-subcode"; for
            // example, type 2 with subcode 15 looks up "2-15", and if no row matches, the code
            // string itself is shown.
            if (typeCode == 0)
                subname = "현금";
            else
            {
                string code = string.Format("{0}-{1}", typeCode, subcode);
                DataRow drFind = m_dtSubCodes.Rows.Find(code);
                if (drFind == null)
                    subname = code;
                else
                    subname = drFind["subname"].ToString();
            }

            return subname;
        }
        
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means an initial selection rather than a user change, so
            // nothing re-runs.
            if (e.RemovedItems.Count == 0) return;

            sbyte cashType = (sbyte)(cmbCashType.SelectedIndex - 1);

            // Only cash types above 1 (combo index 3 or later) get their sub-code list refilled
            // for the new office before the query re-runs.
            if (cashType > 1)
            {
                int ocode = (int)cmbOffice.SelectedValue;
                // A non-positive value (the "all" item) falls back to the login user's office.
                if (ocode <= 0) ocode = GVar.LoginUser.OfficeCode;
                FillComboSubcode(cmbSubcode, cashType, true, ocode);
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cmbCashType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // Changing the cash type only refills the sub-code list and does not re-run the query.
            sbyte cashType = (sbyte)(cmbCashType.SelectedIndex - 1);


            int ocode = (int)cmbOffice.SelectedValue;
            if (ocode <= 0) ocode = GVar.LoginUser.OfficeCode;

            FillComboSubcode(cmbSubcode, cashType, true, ocode);
        }

        /// <summary>
        /// 카드, 통장을 카드 통장별로 콤보 박스에 로딩
        /// </summary>
        private void FillComboSubcode(ComboBox _cmb, sbyte _cashType, bool _includeHidden, int _ocode)
        {
            _cmb.ItemsSource = null;
            _cmb.Items.Clear();

            // For cash (0) or the "all" item (-1), the sub-code combo is left empty.
            if (_cashType <= 0) return;

            // Builds a DataTable.Select filter; for example, type 2 in office 3 gives "type_code =
            // 2 AND ocode = 3".
            string filter = "type_code = " + _cashType;
            if (_ocode > 0) filter += " AND ocode = " + _ocode;

            DataRow[] drs = m_dtSubCodes.Select(filter);
            if (drs == null) return;

            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            // A leading "all" item with key 0 is selected, so RefreshSheet applies no sub-code
            // filter until the user picks one.
            list.Add(new KeyValuePair<int, string>(0, "전체"));
            foreach (DataRow dr in drs)
            {
                list.Add(new KeyValuePair<int, string>((int)dr["subcode"], dr["subname"].ToString()));
            }
            _cmb.ItemsSource = list;
            _cmb.SelectedIndex = 0;
        }

        private void fbCashbookAcnt_AfterFind(object sender, bool succ)
        {
            // The query re-runs only when the account lookup succeeded.
            if (succ)
            {
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cmbInOutType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips initial selection and re-runs the query on a real change.
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cmbTransfer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same pattern as the in/out combo: only a real user change re-runs the query.
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }


    }//end of class
}
