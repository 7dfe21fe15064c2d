/*
 * Shows the earlier sale or purchase detail lines of one customer and warehouse so that a return
 * entry can choose the original line it refers to. The constructor picks the master and detail
 * tables from the BizMode and reads the customer code, master index and deal date from the
 * return's master row. On load, InitControls fills the date range, the fixed customer, the product
 * search text and the grid columns. ContentRendered runs the first query through the product
 * lookup or RefreshSheet. RefreshSheet sums the quantities already returned per original line, and
 * DataSelect checks the chosen row before setting the Result properties and closing with
 * DialogResult true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Data;

using MjLib;
using MjWpfForms;
using MjWpfControls;

using J3Main.DbObject;
using J3Main.Modules;
using DevExpress.Xpf.Grid;

namespace J3Main
{
    /// <summary>
    /// SaleFind2Window.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleFind2Window : Window
    {
        //============================================================
        //	Member Variable Area
        //============================================================
        readonly string MST_TABLE_NAME, DET_TABLE_NAME;

        /// <summary>
        /// Table bound to the grid; RefreshSheet replaces it on every query.
        /// </summary>
        System.Data.DataTable m_dtTableMain;

        /// <summary>
        /// Chooses the buy or sale tables, the window Name and the config key.
        /// </summary>
        BizMode m_bizMode;

        //수정창 할당
        int m_paCustCode;
        string m_paCustName;
        /// <summary>
        /// -1 when the master row's midx is DBNull; otherwise RefreshSheet leaves this master out
        /// of the results.
        /// </summary>
        int m_paMastIndex;
        DataRow m_paMstRow;
        string m_paFindText;

        //폼환경변수
        IConfigManager m_cfgForm, m_cfgGrid;


        //============================================================
        //	Public Property Area
        //============================================================

        public int ResultMasterIdx { get; private set; }
        /// <summary>
        /// Set only when DataSelect succeeds, together with ResultMasterIdx and ResultDataRow.
        /// </summary>
        public int ResultDetailSeq { get; private set; }

        /// <summary>
        /// The chosen grid row, whose input_qty may have been lowered by DataSelect to the quantity
        /// not yet returned.
        /// </summary>
        public DataRow ResultDataRow { get; private set; }
        //============================================================
        //	Constructor Area
        //============================================================
        /// <summary>
        /// constructor for </br>
        /// </summary>
        /// <param name="_bizMode"></param>
        /// <param name="_mastRow">반품 거래의 마스터 행</param>
        /// <param name="_customerName"></param>
        /// <param name="_findText"></param>
        public SaleFind2Window( BizMode _bizMode,
                                DataRow _mastRow, string _customerName,
                                string _findText)
        {
            InitializeComponent();

            //결과값
            this.ResultMasterIdx = -1;
            // ResultMasterIdx stays -1 if the dialog closes without a selection.
            this.ResultDataRow = null;

            //넘어온 변수
            m_bizMode = _bizMode;
            // Only BUY uses the buy tables; every other mode falls to the sale tables and is named
            // SALE.
            if (m_bizMode == BizMode.BUY)
            {
                this.Name = BizMode.BUY.ToString();
                MST_TABLE_NAME = "buy_m";
                DET_TABLE_NAME = "buy_d";
            }
            else
            {
                this.Name = BizMode.SALE.ToString();
                MST_TABLE_NAME = "sale_m";
                DET_TABLE_NAME = "sale_d";
            }

            m_paMstRow = _mastRow;
            m_paCustName = _customerName;
            m_paFindText = _findText;

            // ccode must hold an int; unlike midx it is not checked for DBNull.
            m_paCustCode = (int)_mastRow["ccode"];
            m_paMastIndex = _mastRow["midx"] == DBNull.Value ? -1 : (int)_mastRow["midx"];

            //폼설정
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode, BizConfigLocation.UserConfig);
            // The key joins the type name and the mode, so buy and sale keep separate form and
            // grid settings, and the grid settings hang off the form config ID.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        //============================================================
        //	Event Area
        //============================================================
        /// <summary>
        /// Window Load Event Handler</br>
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load fails, the window closes before InitControls reaches the
            // database.
            if (false == GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return ;
            }

            if (!InitControls())
                this.Close();
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // When the caller passed search text, the product lookup runs first and its AfterFind
            // handler queries on success; with no text the grid is filled directly.
            if (fbProduct.Text != "")
            {
                fbProduct.DoFind(false);
            }
            else
            {
                RefreshSheet();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the form settings and the grid layout on every close, including Escape.
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        #region " Key Hotkey "
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // F5 and Escape act only without modifier keys; with a modifier the key is
                    // left unhandled.
                    if (Keyboard.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    if (Keyboard.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }
        }
        #endregion
        private void dataView1_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left double click selects, through the same path as the Select button.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;
            ControlsUtil.PerformClick(btnSelect);
        }

        #region btn Event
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
            this.Close();
        }
        #endregion

        #region User Event
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Each radio button click queries again at once.
            ControlsUtil.PerformClick(btnQuery);
        }
        /// <summary>
        /// 거래처검색
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // A failed customer lookup leaves the current grid unchanged.
            if (succ == false) return;
            ControlsUtil.PerformClick(btnQuery);
        }
        /// <summary>
        /// 상품검색
        /// </summary>
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            if (succ == false) return;
            ControlsUtil.PerformClick(btnQuery);
        }
        #endregion

        #region TextBox Event
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (e.Key == Key.Enter)
            {
                // Enter runs the query, then focus returns to the same box so the filter can be
                // refined; other keys go to MyMoveFocus.
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
                tb.Focus();
            }
            else
            {
                ControlsUtil.MyMoveFocus(sender, e, false);
            }
        }
        #endregion

        #region PreviewKeyDown Event
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return in the grid is taken over to select the focused row rather than being
                // handled by the grid.
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
            }
        }
        #endregion
        private void txtDealListNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A deal number makes RefreshSheet ignore the date range and both remark filters, so
            // those controls are disabled while any number is typed. The early return skips the
            // update when the state already matches.
            bool isEnabled = txtDealListNum.Text == "";

            if (termDate.IsEnabled == isEnabled) return;

            termDate.IsEnabled = isEnabled;
            txtMstRemarks.IsEnabled = isEnabled;
            txtDetRemarks.IsEnabled = isEnabled;
        }

        //============================================================
        //	Private Function Area
        //============================================================
        /// <summary>
        /// 폼 컨트롤의 초기 설정 </br>
        /// (DB에 접근해야 하므로, 생성자에서 하지 않고, Loaded 이벤트에서 한다.)
        /// </summary>
        bool InitControls()
        {
            //날짜범위설정
            this.termDate.SelectedDate2 = (DateTime)m_paMstRow[ "dealdate" ];
            // Default range: the 30 days up to the return's deal date, e.g. deal date D gives D-30
            // through D.
            this.termDate.SelectedDate1 = this.termDate.SelectedDate2.AddDays(-30.0);

            //거래처검색
            CustomersFindWindow.Params custParams = new CustomersFindWindow.Params("");
            custParams.BizMode = this.m_bizMode;

            fbCustomer.Parms = custParams;
            fbCustomer.SetTextCode(this.m_paCustCode, this.m_paCustName);
            // The customer is fixed to the return's customer and cannot be changed here.
            fbCustomer.IsEnabled = false;

            //상품검색
            fbProduct.Text = this.m_paFindText;

            InitSpread();

            //매출원가숨김
            if (this.m_bizMode == BizMode.BUY && !GVar.Auth.IsShowBuyPrice)
            {
                // For purchases, sumtot is hidden from users not allowed to see buy prices.
                dataGrid1.SetColumnHidden("sumtot", true);
            }

            return true;
        }
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READ_ONLY_NO_CHECKBOX);

            //콤보
            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // Columns are shown or hidden from configuration flags.
            dataGrid1.SetColumnHidden("const_name", GVar.ConfigDB.AddonProjectManage == false);          //공사명
            dataGrid1.SetColumnHidden("packqty", !GVar.IsBoxUse);       //입수량
            dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);       //박스수량
            dataGrid1.SetColumnHidden("pce_qty", !GVar.IsBoxUse);       //낱개수량
            // Box and piece counts use 0 decimals; the other amounts use the configured decimal
            // places.
            dataGrid1.SetColumnTypeNumber("box_qty", 0, false, false, true);
            dataGrid1.SetColumnTypeNumber("pce_qty", 0, false, false, true);
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
        }

        /// <summary>
        /// 그리드 자료 보기
        /// </summary>
        private void RefreshSheet()
        {
            // A partial deal number is refused. The length counts any hyphens, which are removed
            // only when the condition is built.
            if (txtDealListNum.Text != string.Empty && txtDealListNum.Text.Length < 12)
            {
                MsgBox.ShowInformation("거래번호 전체를 다 입력해야 조회가능합니다.");
                txtDealListNum.Focus();
                return;
            }


            StringBuilder sb = new StringBuilder();

            sb.Append("select m.dealdate, m.dealnum");
            sb.Append(", d.scode, d.charge_code");
            // input_qty starts as a copy of qty and is the value DataSelect may lower.
            sb.Append(", d.pcode, d.pname, d.pnorm, d.box_qty, d.pce_qty, d.qty, d.qty AS input_qty");
            // Negated sum of the detail lines whose origin points at this line. E.g. linked lines
            // of -2 and -3 give ret_qty 5. With no such lines, the sum is null.
            sb.Append(", SUM(d2.qty) * -1 AS ret_qty");
            sb.Append(", d.price, d.sup_amt, d.vat, d.dc, d.tot_amt");
            sb.Append(", d.tax_type, d.remarks, d.midx, d.seq");
            sb.Append(", d.data_created, d.data_creator, d.data_updated, d.data_updater");
            sb.Append(", p.code1 AS pcode1, p.code2 AS pcode2, p.pce_bcode1, p.packqty, p.unit");
            sb.Append(", pd.buyprice");
            sb.Append(", e.name AS charge_name");
            sb.Append(", s.name as sname");
            sb.Append(", g.const_name");   //factory
            sb.AppendFormat(" from {0} m", this.MST_TABLE_NAME);
            sb.AppendFormat(" inner join {0} d on m.midx = d.midx", this.DET_TABLE_NAME);
            sb.Append(" inner join product_m p on d.pcode=p.code");
            sb.Append(" inner join product_d pd on p.code=pd.pcode and pd.ocode=m.ocode");
            sb.Append(" inner join employees e on d.charge_code=e.code");
            sb.Append(" inner join storehouses s on d.scode=s.code");
            sb.Append(" inner join constrt g on d.gcode=g.code");              //factory
            // Left join keeps lines that have no linked lines, so they still appear with a null
            // ret_qty.
            sb.AppendFormat(" left join {0} d2 on d.midx = d2.origin_midx and d.seq = d2.origin_seq", this.DET_TABLE_NAME);

            // A deal number alone replaces the date and remark conditions.
            if (txtDealListNum.Text != string.Empty)
            {
                sb.AppendFormat(" WHERE m.dealnum = '{0}'", GVar.Db.AddSlashes(txtDealListNum.Text.Replace("-", "")));
            }
            else
            {
                //기간
                sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#", termDate.Text1, termDate.Text2);
            
                //거래건 비고
                if (txtMstRemarks.Text != "")
                {
                    sb.AppendFormat(" AND m.remarks LIKE '%{0}%'", GVar.Db.AddSlashes(txtMstRemarks.Text));
                }

                //상품건 비고
                if (txtDetRemarks.Text != "")
                {
                    sb.AppendFormat(" AND d.remarks LIKE '%{0}%'", GVar.Db.AddSlashes(txtDetRemarks.Text));
                }
            }
            
            //거래처
            sb.AppendFormat(" AND m.ccode = {0}", this.fbCustomer.Code);

            //상품
            if (fbProduct.Code != "")
                sb.AppendFormat(" AND d.pcode = {0}", this.fbProduct.Code);

            //창고
            sb.AppendFormat(" AND m.ocode = {0}", (int)m_paMstRow["ocode"]);

            //수정 거래(반품 거래)
            if (m_paMastIndex != -1)
                sb.AppendFormat(" AND m.midx <> {0}", m_paMastIndex);

            // Lines with zero or negative quantity and slip types other than 0 are not candidates.
            sb.Append(" AND d.qty > 0");
            sb.Append(" AND d.slip_type = 0");

            //GROUP BY & ORDER BY
            sb.Append(" GROUP BY m.dealdate, m.dealnum");
            // Every non-aggregated select column is repeated here so SUM(d2.qty) is computed per
            // original detail line. A column added to the select must also be added to this list.
            sb.Append(", d.scode, d.charge_code");
            sb.Append(", d.pcode, d.pname, d.pnorm, d.box_qty, d.pce_qty, d.qty");
            sb.Append(", d.price, d.sup_amt, d.vat, d.dc, d.tot_amt");
            sb.Append(", d.tax_type, d.remarks, d.midx, d.seq");
            sb.Append(", d.data_created, d.data_creator, d.data_updated, d.data_updater");
            sb.Append(", p.code1, p.code2, p.pce_bcode1, p.packqty, p.unit");
            sb.Append(", pd.buyprice");
            sb.Append(", e.name");
            sb.Append(", s.name");
            sb.Append(", g.const_name");  //factory

            sb.Append(" ORDER BY m.dealdate, d.midx, d.seq");

            string sql = sb.ToString();

            // The old table is emptied before a new one is bound.
            if (m_dtTableMain != null)
                m_dtTableMain.Clear();

            m_dtTableMain = GVar.Db.GetDataTable(sql, true, false);

            dataGrid1.ItemsSource = m_dtTableMain;

            if(m_dtTableMain.Rows.Count == 0)
            {
                // On an empty result only a floating message is shown, and focus stays where it
                // was.
                FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                return;
            }
            dataGrid1.View.Focus();
        }

        private void DataSelect()
        {
            int selectRow = dataView1.FocusedRowHandle;

            // A negative handle means no data row is focused.
            if (selectRow < 0)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            DataRowView drv = dataGrid1.GetRow( selectRow ) as DataRowView;

            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            //일자체크
            DateTime dt = (DateTime)drv[ "dealdate" ];
            // Lines dated after the return's date are refused; the same day is allowed.
            if(dt.CompareTo( (DateTime)m_paMstRow[ "dealdate" ] ) > 0)
            {
                MjLib.MsgBox.ShowInformation(string.Format("반품일자 이후의 거래자료를 선택했습니다.\n반품은 이전 거래자료만 처리가능합니다.\n\n반품일자:{0}\n거래일자:{1}", DateTimeUtil.GetDate(m_paMstRow["dealdate"]), DateTimeUtil.GetDate(dt)));
                return ;
            }

            //수량체크(+반품수량을 뺀다)
            double retqty = drv[ "ret_qty" ] == DBNull.Value ? 0.0 : (double)drv["ret_qty"];
            if(retqty > 0)
            {
                double qty = (double)drv["qty"] - retqty;
                if(qty <= 0)
                {
                    MsgBox.ShowInformation("모든 수량이 반품된 거래자료를 선택했습니다.");
                    return ;
                }

                // Written into the grid's own row, so ResultDataRow carries the remaining quantity
                // while qty keeps the original.
                drv[ "input_qty" ] = qty;
            }

            this.ResultMasterIdx = (int)drv[ "midx" ];
            this.ResultDetailSeq = (int)drv[ "seq" ];
            this.ResultDataRow = drv.Row;
            // Setting DialogResult ends the modal dialog with a successful result.
            this.DialogResult = true;
        }
    }
}
