/*
 * Shows receipts (SALE) or payments (BUY) from the receive or payment table in a grid, filtered by
 * date, time of creation, customer, office, category, employee, deal type and card, bankbook or
 * bill note. The constructor picks the table, title and auth keys from the BizMode; Window_Loaded
 * fills the filter controls from the saved user config, and Window_ContentRendered checks view
 * rights. btnQuery_Click joins GetSqlSelect with a WHERE clause built from the filters, then loads
 * the result into m_dtTable and regroups the grid by the checked radio. Most filter changes save
 * their value to m_cfgForm and re-raise the query click. btnEdit_Click opens the save window and
 * then re-reads only the edited row through RefreshSheetRow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;

namespace J3Main
{
    /// <summary>
    /// RecvPayReportUC.xaml에 대한 상호 작용 논리
    /// 입금/출금현황
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class RecvPayReportUC : MdiChildCommon
    {
        #region ▶ 필드

        /// <summary>
        /// Supplies KeyField, the column GetRowKey reads to find the focused row's key for editing.
        /// </summary>
        RecvPayTable m_dbObject;
        /// <summary>
        /// Rows shown in dataGrid1; replaced on each query, and RefreshSheetRow adds rows to it or
        /// overwrites rows in place.
        /// </summary>
        DataTable m_dtTable;
        /// <summary>
        /// Per-user form settings, keyed by type name plus BizMode, that store combo selections,
        /// radio states and the expander state between sessions.
        /// </summary>
        IConfigManager m_cfgForm = null;
        IConfigManager m_cfgGrid = null;
        BizMode m_BizMode;
        bool     m_bProjectUseYn;
        /// <summary>
        /// Row count of the whole MainTable, read when the form is rendered; RefreshSheetRow adds
        /// one for each new row it imports.
        /// </summary>
        int m_countAll = -1;
        /// <summary>
        /// Table the query reads from: "payment" for BUY or "receive" for SALE, inserted into the
        /// FROM clause by GetSqlSelect.
        /// </summary>
        string MainTable = string.Empty;
        /// <summary>
        /// Auth key for the view check in Window_ContentRendered, such as "RecvPayReportUC_SALE".
        /// </summary>
        string m_Title_Name = string.Empty;
        /// <summary>
        /// Auth key for the edit check in btnEdit_Click; the constructor adds "_BUY" or "_SALE" to
        /// it.
        /// </summary>
        string m_UTitle_Name = "RecvPayManageUC";
        /// <summary>
        /// Set by RefreshSheetFromCustomerBalance when the form is not yet visible, so the query
        /// runs once it is rendered.
        /// </summary>
        bool m_bRefresh;
        /// <summary>
        /// Office code held for that deferred query and applied to cmbOffice in
        /// Window_ContentRendered.
        /// </summary>
        string m_ocode;

#endregion

        #region ▶ 생성자 등

        /// <summary>
        /// Settings are looked up by GetType().Name plus the mode, so BUY and SALE instances keep
        /// separate filter and grid layouts.
        /// </summary>
        public RecvPayReportUC( BizMode _bizMode = BizMode.BOTH )
        {
            InitializeComponent();
            m_dbObject = new RecvPayTable( GVar.Db );
            m_cfgForm = GMod.GetUserConfig( GetType().Name + _bizMode, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig( m_cfgForm.GetID() );
            m_BizMode = _bizMode;
            // With BizMode.BOTH, the default argument, no case runs, so MainTable, the title and
            // both auth keys stay at their initial values.
            switch(m_BizMode)
            {
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.BUY);
                    this.Title = "출금현황";
                    this.Name = BizMode.BUY.ToString();
                    m_Title_Name = GetType().Name +"_BUY";
                    m_UTitle_Name += "_BUY";
                    MainTable = "payment";
                    break;
                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.SALE);
                    this.Title = "입금현황";
                    this.Name = BizMode.SALE.ToString();
                    m_Title_Name = GetType().Name +"_SALE";
                    m_UTitle_Name += "_SALE";
                    MainTable = "receive";
                    break;
            }
            m_bRefresh = false;
        }

        #endregion

        #region ▶ 폼 이벤트

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadedCommon returning false closes the form before any control is filled.
            if ( !LoadedCommon( m_cfgForm ) )
            {
                this.Close();
                return;
            }
            m_bProjectUseYn = GVar.ConfigDB.AddonProjectManage;
            // The customer finder allows several customers at once; its combined code is read in
            // btnQuery_Click as ResultMutiCode.
            CustomersFindWindow.Params parms = new CustomersFindWindow.Params("");
            parms.IsAllowMultiSelect    = true;
            parms.Ocode                 = GVar.LoginUser.OfficeCode;
            parms.BizMode               = m_BizMode;
            this.fbCustomers.Parms      = parms;

            // Moves the start date to the first of its month: on the 15th, AddDays(1 - 15) goes
            // back 14 days to the 1st.
            dtpDate.SelectedDate1       = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // Moves the end date to the last of its month: from March 15, AddMonths(1) gives April
            // 15, and subtracting that date's 15 days gives March 31.
            dtpDate.SelectedDate2       = dtpDate.SelectedDate2.AddMonths(1).AddDays(-dtpDate.SelectedDate2.AddMonths(1).Day);
            // Only the time after the last space is used when querying, so the date part of both
            // values has no effect on the filter.
            txt_stime.EditValue         = "2015-01-01 00:00:00";
            txt_etime.EditValue         = "2015-01-01 23:59:59";

            
            FillComboBoxUtil.Fill(this.cmbGroup1, CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1", m_cfgForm.GetValue("cmbGroup1", "-1"));
            FillComboBoxUtil.Fill(this.cmbGroup2, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2", m_cfgForm.GetValue("cmbGroup2", "-1"));
            FillComboBoxUtil.Fill(this.cmbGroup3, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3", m_cfgForm.GetValue("cmbGroup3", "-1"));
            // The saved cmbDealType value has to be restored before Set_fbList below, which parses
            // the SelectedValue of this combo.
            FillComboBoxUtil.Fill(this.cmbDealType, RecvPayTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbDealType", "-1"));
            
            
            Set_fbList();


            // 사무소 콤보
            FillComboBoxUtil.Fill( cmbOffice, OfficesTable.GetFillComboBoxData( false ), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode );
            // 담당자유형 콤보
            List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();
            // The index of each item picks the charge column the query filters on: 0 uses
            // c.charge_code, 1 uses c.charge_code2, and any other uses m.charge_code.
            items.Add( new KeyValuePair<int, string>( 0, "주담당:" ) );
            items.Add( new KeyValuePair<int, string>( 1, "부담당:" ) );
            items.Add( new KeyValuePair<int, string>( 2, "실적:" ) );
            CmbUserType.ItemsSource = items;
            // The stored index comes back as text and defaults to "0", the first item.
            CmbUserType.SelectedIndex = int.Parse( m_cfgForm.GetValue( "CmbUserType", "0" ).ToString() );

            searchLimitBox.Setting(m_cfgForm);

            // Radio states are saved as bool.ToString() text, so "True" is compared here; a radio
            // whose key is missing keeps its XAML state.
            if (m_cfgForm.GetValue( rdoName.Name, false.ToString() ) == true.ToString())
            {
                rdoName.IsChecked = true;
            }

            if (m_cfgForm.GetValue( rdoDate.Name, false.ToString() ) == true.ToString())
            {
                rdoDate.IsChecked = true;
            }
            if (m_cfgForm.GetValue( rdoCode1.Name, false.ToString() ) == true.ToString())
            {
                rdoCode1.IsChecked = true; 
            }
            // Restores the expander state saved by expander1_Collapsed and expander1_Expanded.
            expander1.IsExpanded = bool.Parse(m_cfgForm.GetValue(expander1.Name, false.ToString()));     

            InitSpread();
        }

        private void InitSpread()
        {
            // const_name is made visible and listed in the column chooser before SetMjStyle runs,
            // so that style and layout step sees the column.
            if (m_bProjectUseYn)
            {
                dataGrid1.Columns.GetColumnByFieldName("const_name").Visible = true;  // 프로젝트 사용시 그리드를 보여줌
                dataGrid1.Columns.GetColumnByFieldName("const_name").ShowInColumnChooser = true;
            }
            dataGrid1.SetMjStyle(m_cfgGrid, (Control)this);
            // This runs after SetMjStyle, so the hidden state wins over anything the saved layout
            // set for const_name.
            if (m_bProjectUseYn == false)
            {
                dataGrid1.Columns.GetColumnByFieldName("const_name").Visible = false; // 프로젝트 미사용시 그리드는 숨김
            }

            // The three money columns use the configured number of price decimals, and below they
            // get both group sums and total sums.
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("total", GVar.ConfigDB.OptPriceDecNum, true, false, true);



            dataGrid1.AddGroupSummary("amount", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.AddGroupSummary("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.AddGroupSummary("total", GVar.ConfigDB.OptPriceDecNum);

            dataGrid1.AddTotalSummary( "amount", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum );
            dataGrid1.AddTotalSummary( "dc", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum );
            dataGrid1.AddTotalSummary( "total", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum );

        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Rights are checked on render, not on load; without VIEW_OR_USE the form closes
            // before any data is read.
            if (GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.VIEW_OR_USE, false, true, true) == false)
            {
                this.Close();
                return;
            }
            dtpDate.Focus();
            // An empty condition counts every row in MainTable.
            m_countAll = GVar.Db.GetRowCount( MainTable, "", false);

            // Runs the query that RefreshSheetFromCustomerBalance put off, with the office it
            // saved, then clears the flag so it runs only once.
            if (m_bRefresh == true)
            {
                cmbOffice.SelectedValue = m_ocode;
                ControlsUtil.PerformClick(btnQuery);
                m_bRefresh = false;
            }
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            ClosingCommon( m_cfgForm );
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch ( e.Key )
            {
                case Key.F3:
                    // Each key acts only when no modifier is held, and is marked handled so it
                    // triggers only the button's action.
                    if ( e.KeyboardDevice.Modifiers == ModifierKeys.None ) { ControlsUtil.PerformClick(btnEdit); e.Handled = true; return; };
                    break;
                case Key.F5:
                    if ( e.KeyboardDevice.Modifiers == ModifierKeys.None ) { ControlsUtil.PerformClick( btnQuery ); e.Handled = true; return; };
                    break;
                case Key.F7:
                    if ( e.KeyboardDevice.Modifiers == ModifierKeys.None ) { ControlsUtil.PerformClick( btnPrint ); e.Handled = true; return; };
                    break;
                case Key.F8:
                    if ( e.KeyboardDevice.Modifiers == ModifierKeys.None ) { ControlsUtil.PerformClick( btnExcel ); e.Handled = true; return; };
                    break;
                case Key.Escape:
                    if ( e.KeyboardDevice.Modifiers == ModifierKeys.None ) { ControlsUtil.PerformClick( btnClose ); e.Handled = true; return; };
                    break;
            }
        }

        private void btnPrint_Click( object sender, RoutedEventArgs e )
        {
            MjWpfControls.MjDataGridPrintContent print = new MjWpfControls.MjDataGridPrintContent();
            print.Header.Title = this.Title;
            print.Header.LeftText = GVar.LoginUser.OfficeName;
            print.IsLandscape = true;
            dataGrid1.PrintDialog( print );
        }

        private void btnExcel_Click( object sender, RoutedEventArgs e )
        {
            // Grouping is removed so the grid is exported flat, then put back below from the radio
            // that is checked.
            dataGrid1.ClearGrouping();
            GMod.ExportToExcel( dataGrid1);

            if (m_dtTable != null && m_dtTable.Rows.Count> 0)
            {
                if (rdoName.IsChecked == true)
                {
                    dataGrid1.Columns["comp_name"].GroupIndex = 0;
                    dataGrid1.ExpandAllGroups();
                }
                if (rdoDate.IsChecked == true)
                {
                    dataGrid1.Columns["dealdate"].GroupIndex = 0;
                    dataGrid1.ExpandAllGroups();
                }
                if (rdoCode1.IsChecked == true)
                {
                    dataGrid1.Columns["code1"].GroupIndex = 0;
                    dataGrid1.ExpandAllGroups();
                }
            }
        }

        private void btnClose_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        private void btnQuery_Click( object sender, RoutedEventArgs e )
        {
            // GetSqlSelect returns the SELECT and joins with no WHERE; every filter below adds a
            // clause that starts with " and ".
            string query = this.GetSqlSelect();
            string where = string.Empty;

            where += string.Format( " and m.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2 );

            // The time window compares only the HH:mm:ss part of data_created and is strict on
            // both ends, so a day from 00:00:00 to 23:59:59 leaves out rows made exactly at those
            // two seconds.
            if (txt_stime.EditValue != null && txt_etime.EditValue != null)
            {
                string stime = txt_stime.Text.ToString();
                string etime = txt_etime.Text.ToString();
                
                // For "2015-01-01 00:00:00" the last space is at index 10, so Substring(10, 9)
                // gives " 00:00:00", which is trimmed to "00:00:00".
                int index = stime.LastIndexOf(" ");
                int index2 = etime.LastIndexOf(" ");

                stime = stime.Substring(index, 9).Trim().Replace("'", "''");
                etime = etime.Substring(index2, 9).Trim().Replace("'", "''");
                where += string.Format(" and Format(m.data_created, 'HH:mm:ss') > '{0}' and Format(m.data_created, 'HH:mm:ss') < '{1}'", stime, etime);
            }

            // A multi-customer result wins over a single code; it is placed right after "m.ccode
            // ", so it must bring its own comparison operator.
            if (this.fbCustomers.ResultMutiCode == "" || this.fbCustomers.ResultMutiCode == null)
            {
                if (this.fbCustomers.Code != "" && this.fbCustomers.Code != null)
                {
                    where += string.Format(" and m.ccode = {0}", this.fbCustomers.Code);
                }
            }
            else
            {
                where += string.Format(" and m.ccode {0}", this.fbCustomers.ResultMutiCode);
            }

            // For these combos, index 0 is the top item the fill added, such as ALL, so only a
            // later item adds a filter.
            if ( cmbOffice.SelectedIndex > 0 )
            {
                where += string.Format( " AND m.ocode = {0}", cmbOffice.SelectedValue );
            }
            if ( cmbGroup1.SelectedIndex > 0 )
            {
                where += string.Format( " AND c.cust_cate_code = {0}", cmbGroup1.SelectedValue );
            }
            if ( cmbGroup2.SelectedIndex > 0 )
            {
                where += string.Format( " AND c.cust_cate2_code = {0}", cmbGroup2.SelectedValue );
            }
            if ( cmbGroup3.SelectedIndex > 0 )
            {
                where += string.Format( " AND c.cust_cate3_code = {0}", cmbGroup3.SelectedValue );
            }


            // Each branch filters only when an employee was chosen; the items set at load decide
            // which charge column is compared.
            if ( CmbUserType.SelectedIndex == 0 )
            {
                if (this.fbEmployees.Code != "" && this.fbEmployees.Code != null)
                {
                    where += string.Format(" and c.charge_code = {0}", this.fbEmployees.Code);
                }
            }
            else if ( CmbUserType.SelectedIndex == 1 )
            {
                if (this.fbEmployees.Code != "" && this.fbEmployees.Code != null)
                {
                    where += string.Format(" and c.charge_code2 = {0}", this.fbEmployees.Code);
                }
            }
            else
            {
                if (this.fbEmployees.Code != "" && this.fbEmployees.Code != null)
                {
                    where += string.Format(" and m.charge_code = {0}", this.fbEmployees.Code);
                }
            }

            if (cmbDealType.SelectedIndex > 0)
            {
                where += string.Format(" and m.dealtype = {0}", this.cmbDealType.SelectedValue);
            }
            // The extra card, bankbook or bill note filter follows the dealtype value parsed as an
            // int, so SelectedValue has to be numeric here; only the finder that Set_fbList shows
            // for that type is read.
            if (int.Parse(cmbDealType.SelectedValue.ToString()) == 1)
            {

                if (this.fbCRCard.Code != "" && this.fbCRCard.Code != null)
                {
                    where += string.Format(" and m.card_code = {0}", this.fbCRCard.Code);
                }
            }
            else if (int.Parse(cmbDealType.SelectedValue.ToString()) == 2)
            {
                if (this.fbBankbook.Code != "" && this.fbBankbook.Code != null)
                {
                    where += string.Format(" and m.bankbook_code = {0}", this.fbBankbook.Code);
                }
            }
            else if (int.Parse(cmbDealType.SelectedValue.ToString()) == 3)
            {
                if (this.fbBNote.Code != "" && this.fbBNote.Code != null)
                {
                    where += string.Format(" and m.billnote_code = '{0}'", this.fbBNote.Code.Replace("'", "''"));
                }
            }


            if (where != string.Empty)
            {
                // Substring(4) drops the leading " and" of the first clause: " and m.dealdate
                // between ..." becomes " WHERE m.dealdate between ...".
                query += " WHERE" + where.Substring( 4 );
            }
            // Rows are ordered by nidx, so new rows that RefreshSheetRow appends stay in key
            // order.
            query += " ORDER BY m.nidx";
            // 조건검색 개수 제한 기능 사용시

            if (this.searchLimitBox.IsChecked == true)
                query = GVar.Db.MakeSqlLimit(query, this.searchLimitBox.GetIntValue());

            // The previous table is disposed before it is replaced, because this method is re-run
            // by most filter changes.
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable( query );

            // Gives m_dtTable a primary key on nidx, the same column RefreshSheetRow uses to pick
            // out a single row.
            GVar.Db.CreateTablePrimaryKey( m_dtTable, "nidx" );

            dataGrid1.ItemsSource = m_dtTable;

            // The old grouping is cleared first, so switching radios moves the group instead of
            // adding one; with no rows the grid stays ungrouped.
            dataGrid1.ClearGrouping();

            if (m_dtTable.Rows.Count > 0)
            {
                if (rdoName.IsChecked == true)
                {
                    dataGrid1.Columns["comp_name"].GroupIndex = 0;
                    dataGrid1.ExpandAllGroups();
                }
                if (rdoDate.IsChecked == true)
                {
                    dataGrid1.Columns["dealdate"].GroupIndex = 0;
                    dataGrid1.ExpandAllGroups();
                }
                if (rdoCode1.IsChecked == true)
                {
                    dataGrid1.Columns["code1"].GroupIndex = 0;
                    dataGrid1.ExpandAllGroups();
                }
            }

            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show( Properties.Resources.MSG_ROWS_ZERO, this );
            }
        }
        
         /// <summary>
         /// Builds an Access-style SELECT (SWITCH, &amp; concatenation, backtick-quoted names) with
         /// no WHERE; both btnQuery_Click and RefreshSheetRow add their own condition, so both
         /// share one column list.
         /// </summary>
         string GetSqlSelect()
         {
             string query = string.Empty;
             query = " SELECT ";
             query += " m.nidx, m.dealdate, m.ocode, m.ccode,c.comp_name, c.comp_alias, m.amount, c.code1, ";
             query += " m.dc, m.dealtype, d.name AS dealtypename, m.fee, m.total, m.subcode, m.submemo, ";
             query += " m.expiredate, m.charge_code, e3.name AS charge_name, m.remarks, m.dealidx, ";
             query += " m.input_type, m.billnote_code, bi.code AS billnote_name, m.card_code, cc.name AS card_name, ";
             query += " m.bankbook_code, bb.name AS bank_name, m.`savepoint`, m.usepoint, ";
             // The computed result column describes the deal by its dealtype: the memo for 0 and
             // 4, the card name and number for 1, the bank alias and account name for 2, and the
             // bill type, customer alias and due date for 3; any other value gives null.
             query += " SWITCH(m.dealtype = 0, m.submemo, ";
             query += " m.dealtype = 1, '카드명 : ' & cc.name & '(' & cc.cardnumber &')', ";
             query += " m.dealtype = 2, '은행사 : ' & bb_b.bankalias & ', 계좌명 : ' & bb.name, ";
             query += " m.dealtype = 3, bi_type.name & ', '& c.comp_alias & ', 만기일자 : ' & bi.dealdate, ";
             query += " m.dealtype = 4, m.submemo) as result, ";
             query += " m.data_creator, e2.name AS data_creator_name, m.data_updater, ";
             query += " e1.name AS data_updater_name, m.data_updated, m.data_created, g.const_name ";

             query += " from " + MainTable + " m ";
             // The INNER JOINs on customers, code_dictionary and constrt drop any record that has
             // no match in those tables; the other lookups are LEFT JOINs and give nulls instead.
             query += " INNER JOIN customers c ON m.ccode = c.code ";
             query += " INNER JOIN code_dictionary d ON (m.dealtype = d.code AND d.cate_code = 6) ";
             query += " LEFT JOIN employees e1 ON m.data_updater = e1.code ";
             query += " LEFT JOIN employees e2 ON m.data_creator = e2.code ";
             query += " LEFT JOIN employees e3 ON m.charge_code = e3.code ";
             query += " LEFT JOIN billnote bi ON m.billnote_code = bi.code ";
             query += " LEFT JOIN code_dictionary AS bi_type ON (bi.billtype = bi_type.code AND bi_type.cate_code = 13) ";
             query += " LEFT JOIN bank AS bi_bank ON bi.bankcode = bi_bank.code ";
             query += " LEFT JOIN code_dictionary AS bi_stat ON (bi.billstat = bi_stat.code AND bi_stat.cate_code = 14) ";
             query += " LEFT JOIN credit_card cc ON m.card_code = cc.nidx ";
             query += " LEFT JOIN bankbook bb ON m.bankbook_code = bb.nidx ";
             query += " LEFT JOIN bank bb_b on bb.bankcode = bb_b.code ";
             query += " INNER JOIN constrt g ON m.gcode = g.code ";

             return query;
        }

        private void btnEdit_Click( object sender, RoutedEventArgs e )
        {
            // Editing is checked against the management key m_UTitle_Name, which is separate from
            // the view check done on render.
            if ( GVar.Auth.CheckAuth( m_UTitle_Name, DbObject.AuthorityType.EDIT, false, true, true ) == false )
            {
                return;
            }

            // A negative handle, such as no focused row or a group row, gives null and no window
            // opens.
            string nidx = this.GetRowKey( dataGrid1.View.FocusedRowHandle );
            if ( nidx == null )
            {
                return;
            }

            RecvPaySaveWindow win = new RecvPaySaveWindow( SaveMode.EDIT, m_BizMode ) { Owner = this.Owner, Nidx = nidx };
            bool? ret = win.ShowDialog();

            // A cancelled or closed dialog leaves the grid as it is.
            if (ret == null || ret == false) return;

            RefreshSheetRow( nidx, SaveMode.EDIT );
        }

        private void RefreshSheetRow( string _nidx, SaveMode _savemode )
        {
            // Uses the same SELECT as the full query, so the row's columns match m_dtTable for
            // ImportRow and DataRowOverwrite.
            string query = string.Format( "{0} WHERE m.nidx = {1}", GetSqlSelect(), _nidx );
            DataRow row = GVar.Db.GetDataRow( query );   // 추가된 로우만 읽는 쿼리로 새로 읽음

            // Without a matching row, for example when the record no longer satisfies the INNER
            // JOINs, the grid is left unchanged.
            if ( row == null ) return;

            switch ( _savemode )
            {
                case SaveMode.ADDNEW:
                    // The new row goes to the end of the table and is selected by its list index,
                    // which equals the table's last row.
                    m_dtTable.ImportRow( row );
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex( m_dtTable.Rows.Count - 1 );
                    m_countAll++;
                    break;

                case SaveMode.EDIT:
                    GVar.Db.DataRowOverwrite( row, m_dtTable );  // 그리드 데이터테이블에 변경 내용을 복사
                    break;
            }
        }

        #endregion

        #region ▶ 개체 이벤트

         private void searchManageBox_Query( object sender, EventArgs e )
         {
             // Re-runs the query with the filters as they are.
             btnQuery.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
         }

         private void cmbHideData_SelectionChanged( object sender, SelectionChangedEventArgs e )
         {
             // An empty RemovedItems means the first selection made while filling, so no query
             // runs then.
             if ( e.RemovedItems.Count == 0 ) return;
             btnQuery.RaiseEvent( new RoutedEventArgs( MjWpfControls.MjVbButton.ClickEvent ) );
         }
         private void cmbOfficeCategory_SelectionChanged( object sender, SelectionChangedEventArgs e )
         {
             if ( e.RemovedItems.Count == 0 ) return;
             btnQuery.RaiseEvent( new RoutedEventArgs( MjWpfControls.MjVbButton.ClickEvent ) );
         }

         /// <summary>
         /// Converts a grid row handle to the record key; negative handles mean no data row.
         /// </summary>
         private string GetRowKey( int _rowHandle )
         {
             if ( _rowHandle < 0 ) return null;
             DataRowView row = dataGrid1.GetRow( _rowHandle ) as DataRowView;
             return row.Row[ m_dbObject.KeyField ].ToString();
         }

         private void dataview_RowDoubleClick( object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e )
         {
             // Only a left double-click opens the edit window.
             if ( e.ChangedButton != MouseButton.Left ) return;
             ControlsUtil.PerformClick(btnEdit);
         }

         private void dataGrid1_PreviewKeyDown( object sender, KeyEventArgs e )
         {
             // Enter on the grid opens the focused row for editing, and marking it handled keeps
             // other handlers from acting on that key.
             if ( e.Key == Key.Return )
             {
                 e.Handled = true;
                 ControlsUtil.PerformClick(btnEdit);
             }
         }

         private void fbCustomers_AfterFind( object sender, bool succ )
         {
             btnQuery.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
         }

         /// <summary>
         /// Adds _total to the customer's balance: cur_arrear for BUY, cur_recvbl for SALE. For
         /// _total 5000 and _ccode 12 in BUY mode the query is "UPDATE customers SET cur_arrear =
         /// cur_arrear + 5000 where code = 12". Returns false only when the update touches no rows;
         /// in any other mode no query runs and it returns true.
         /// </summary>
         private bool Before_Customers_Update( int _ccode, double _total )
        {
            string query = string.Empty;
            if ( m_BizMode == BizMode.BUY )
            {
                query = "UPDATE customers SET  cur_arrear = cur_arrear + " + _total + " where code = " + _ccode;
            }


            else if ( m_BizMode == BizMode.SALE )
            {
                query = "UPDATE customers SET  cur_recvbl = cur_recvbl + " + _total + " where code = " + _ccode;
            }

            if ( query != string.Empty )
            {
                if ( GVar.Db.ExecuteNonQuery( query ) <= 0 )
                { 
                     return false;
                }
            }
            return true;
        }

        private void cmbDealType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the first selection made while filling and any change while the combo is
            // empty.
            if (e.RemovedItems.Count == 0 || cmbDealType.Items.Count == 0) return;

            if (cmbDealType.SelectedValue != null)
            {
                m_cfgForm.SetValue( "cmbDealType", cmbDealType.SelectedValue.ToString());
            }
            else
            {
                // With no selection, the stored value is written back as it is, or as "-1" when
                // none was stored.
                m_cfgForm.SetValue( "cmbDealType", m_cfgForm.GetValue( "cmbDealType", "-1") );
            }
            // The finder shown has to match the new deal type before the query reads it.
            Set_fbList();
            btnQuery.RaiseEvent( new RoutedEventArgs( MjWpfControls.MjVbButton.ClickEvent ) );
            
        }

        /// <summary>
        /// Shows at most one finder: the card finder for deal type 1, the bankbook finder for 2 and
        /// the bill note finder for 3; 0 and any other value hide all three. It assumes cmbDealType
        /// has a numeric SelectedValue.
        /// </summary>
        void Set_fbList()
        {
            if (int.Parse(cmbDealType.SelectedValue.ToString()) == 0)
            {
                fbCRCard.Visibility = Visibility.Collapsed;
                fbBankbook.Visibility = Visibility.Collapsed;
                fbBNote.Visibility = Visibility.Collapsed;

            }
            else if (int.Parse(cmbDealType.SelectedValue.ToString()) == 1)
            {
                fbCRCard.Visibility = Visibility.Visible;
                fbBankbook.Visibility = Visibility.Collapsed;
                fbBNote.Visibility = Visibility.Collapsed;
            }
            else if (int.Parse(cmbDealType.SelectedValue.ToString()) == 2)
            {
                fbCRCard.Visibility = Visibility.Collapsed;
                fbBankbook.Visibility = Visibility.Visible;
                fbBNote.Visibility = Visibility.Collapsed;
            }
            else if (int.Parse(cmbDealType.SelectedValue.ToString()) == 3)
            {
                fbCRCard.Visibility = Visibility.Collapsed;
                fbBankbook.Visibility = Visibility.Collapsed;
                fbBNote.Visibility = Visibility.Visible;
            }
            else
            {
                fbCRCard.Visibility = Visibility.Collapsed;
                fbBankbook.Visibility = Visibility.Collapsed;
                fbBNote.Visibility = Visibility.Collapsed;
            }
        }
        
        private void rdoName_Click(object sender, RoutedEventArgs e)
        {
            // Each radio saves its own checked state under its control name, which Window_Loaded
            // reads back, then re-runs the query to regroup.
            m_cfgForm.SetValue( rdoName.Name, rdoName.IsChecked.ToString() );
            btnQuery.RaiseEvent( new RoutedEventArgs( MjWpfControls.MjVbButton.ClickEvent ) );
        }

        private void rdoDate_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue( rdoDate.Name, rdoDate.IsChecked.ToString() );
            btnQuery.RaiseEvent( new RoutedEventArgs( MjWpfControls.MjVbButton.ClickEvent ) );
        }
        private void rdoCode1_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue( rdoCode1.Name, rdoCode1.IsChecked.ToString() );
            btnQuery.RaiseEvent( new RoutedEventArgs( MjWpfControls.MjVbButton.ClickEvent ) );
        }

        private void cmbGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the deal type combo, only a real change is saved and queried; a null
            // selection keeps the value already stored.
            if (e.RemovedItems.Count == 0 || cmbGroup1.Items.Count == 0) return;

            if (cmbGroup1.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbGroup1", cmbGroup1.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbGroup1", m_cfgForm.GetValue("cmbGroup1", "-1"));
            }
            btnQuery.RaiseEvent(new RoutedEventArgs(MjWpfControls.MjVbButton.ClickEvent));
        }

        private void cmbGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbGroup2.Items.Count == 0) return;

            if (cmbGroup2.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbGroup2", cmbGroup2.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbGroup2", m_cfgForm.GetValue("cmbGroup2", "-1"));
            }
            btnQuery.RaiseEvent(new RoutedEventArgs(MjWpfControls.MjVbButton.ClickEvent));
        }

        private void cmbGroup3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbGroup3.Items.Count == 0) return;

            if (cmbGroup3.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbGroup3", cmbGroup3.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbGroup3", m_cfgForm.GetValue("cmbGroup3", "-1"));
            }
            btnQuery.RaiseEvent(new RoutedEventArgs(MjWpfControls.MjVbButton.ClickEvent));
        }

        private void fbCRCard_AfterFind(object sender, bool succ)
        {
            btnQuery.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
        }
        private void fbBankbook_AfterFind(object sender, bool succ)
        {
            btnQuery.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
        }

        private void fbBNote_AfterFind(object sender, bool succ)
        {
            btnQuery.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the office re-runs the query but is not saved; at load the office combo
            // always starts at the login user's office.
            if (e.RemovedItems.Count == 0 || cmbOffice.Items.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(MjWpfControls.MjVbButton.ClickEvent));
        }

        private void CmbUserType_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( e.RemovedItems.Count == 0 ) return;
            // The index is saved even when no query follows, so the next load restores it.
            m_cfgForm.SetValue( CmbUserType.Name, CmbUserType.SelectedIndex.ToString() );
            // Without a chosen employee the user type adds no filter, so there is nothing to
            // re-query.
            if ( this.fbEmployees.Code != string.Empty )
            {
                btnQuery.RaiseEvent( new RoutedEventArgs( MjWpfControls.MjVbButton.ClickEvent ) );
            }
        }

        private void fbEmployees_AfterFind(object sender, bool succ)
        {
            btnQuery.RaiseEvent( new RoutedEventArgs( Button.ClickEvent ) );
        }
        
         /// <summary>
         /// Sets the customer and date range from the caller; a visible form queries right away,
         /// otherwise the office and a flag are kept and Window_ContentRendered runs the query.
         /// </summary>
         public void RefreshSheetFromCustomerBalance(string _code, string _cname, bool _Visible, string _ocode, DateTime _dtpDate1, DateTime _dtpDate2 )
         {
             fbCustomers.SetTextCode(_code, _cname);
             dtpDate.SelectedDate1 = _dtpDate1;
             dtpDate.SelectedDate2 = _dtpDate2;

             if (_Visible == true)
             {
                 cmbOffice.SelectedValue = _ocode;
                 ControlsUtil.PerformClick(btnQuery);
             }
             else
             {
                 m_ocode = _ocode;
                 m_bRefresh = true;
             }
         }

         private void expander1_Collapsed(object sender, RoutedEventArgs e)
         {
             // Both expander handlers save the current IsExpanded text, which Window_Loaded parses
             // with bool.Parse.
             m_cfgForm.SetValue(expander1.Name, expander1.IsExpanded.ToString());
         }

         private void expander1_Expanded(object sender, RoutedEventArgs e)
         {
             m_cfgForm.SetValue( expander1.Name, expander1.IsExpanded.ToString( ) );
         }
         #endregion

    }
}
