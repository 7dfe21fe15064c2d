/*
 * Edits two linked product records side by side, a boru record and a box record, each found
 * through the boru_code or box_code column of the product whose code is given in Code. On Loaded
 * the window restores checkbox settings from the per-form user config and loads each record into
 * its own DataTable, seeding a blank row when the query finds none. It then picks ADDNEW or EDIT
 * for each record from whether its code is empty and copies the row into that section's controls.
 * Saving, by button or F2, handles each section whose save checkbox is ticked: it requests auto
 * numbers, copies the controls back into the row and validates it. The dialog closes with
 * DialogResult true only when at least one section passed with real changes, leaving the edited
 * rows in the public DataTables.
 */
#pragma warning disable 1591

namespace J3Main
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MjLib;
    using MjWpfControls;

    using J3Main.Modules;
    using J3Main.DbObject;
    using System.Data;

    /// <summary>
    /// ProductBoxSaveWindow.xaml의 상호 작용 논리
    /// </summary>
    public partial class ProductBoxSaveWindow : Window
    {
        /// <summary>
        /// Limits for the code, code1 and first piece-barcode text boxes of both sections, applied
        /// in Window_Loaded; code2, name and norm get literal limits of 30, 100 and 100 there.
        /// </summary>
        private const int CODE_MAX_LENGTH = 6;
        private const int CODE1_MAX_LENGTH = 6;
        private const int BARCODE_MAX_LENGTH = 20;
        /// <summary>
        /// Product code used by both lookups; it must be set before the window loads. A value that
        /// does not parse as a long makes Window_Loaded close the window, and a code whose subquery
        /// matches nothing leads to a blank new row for that section.
        /// </summary>
        public string Code { get; set; }

        #region 멤버 변수 선언
        /// <summary>
        /// Separate helpers per section, since each keeps its own last validation error code,
        /// message and field and hands out new codes on its own.
        /// </summary>
        private ProductTable m_dbObject_ProductBoru;
        private ProductTable m_dbObject_ProductBox;
        /// <summary>
        /// Only row 0 of each table is read or edited. The tables are public, and a table already
        /// assigned is not queried again, so the opener can pass rows in and read the edited rows
        /// back after the dialog returns true.
        /// </summary>
        public DataTable m_dtTable_ProductBoru = null;
        public DataTable m_dtTable_ProductBox = null;
        #endregion

        /// <summary>
        /// Per-form user settings keyed by this window's type name; they hold the checkbox states
        /// restored on load and written back by the click handlers.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// ADDNEW when the loaded row has an empty code, EDIT otherwise; the mode decides whether
        /// the code column is written back, whether a code is required, and whether the save and
        /// auto-code checkboxes stay visible.
        /// </summary>
        SaveMode m_saveMode_Boru;
        SaveMode m_saveMode_Box;
        /// <summary>
        /// Unit prices supplied from outside: they seed the prices of a freshly created row and are
        /// multiplied by the quantity when the auto-price checkboxes are ticked, so they must be
        /// set before Loaded to reach a new row.
        /// </summary>
        public double m_dBuyPrice;
        public double m_dSalePrice;
        /// <summary>
        /// Set to true by IsValid_Boru or IsValid_Box when a section passes validation with real
        /// changes; btnSave_Click uses it to choose between closing with success and reporting that
        /// nothing changed.
        /// </summary>
        private bool SaveChangeYn;

        /// <summary>
        /// 생성자
        /// </summary>
        public ProductBoxSaveWindow()
        {
            InitializeComponent();

            // Both helpers share the global database connection; Code defaults to "-1", which
            // still parses as a long in the load queries.
            m_dbObject_ProductBoru = new ProductTable(GVar.Db);
            m_dbObject_ProductBox = new ProductTable(GVar.Db);
            // Settings are looked up under this window's type name, so renaming the class starts
            // its users from empty settings.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            Code = "-1";
            SaveChangeYn = false;
        }
        
        #region 이벤트 핸들러

        /// <summary>
        /// Window Loaded 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 개체</param>
        /// <param name="e">이벤트 인자</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the window closes before any control or table is
            // touched.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }
            // Both unit combo boxes get the same unit list, so RefreshData_Boru and
            // RefreshData_Box can reselect the stored unit by value.
            FillComboBoxUtil.Fill(cmbBoruUnit, ProductTable.GetFillComboBoxDataUnit(), FillComboBoxUtil.TopItemType.NONE, null);
            txtBoruCode.MaxLength = CODE_MAX_LENGTH;
            txtBoruCode1.MaxLength = CODE1_MAX_LENGTH;
            txtBoruPce_bcode1.MaxLength = BARCODE_MAX_LENGTH;
            txtBoruCode2.MaxLength = 30;
            txtBoruName.MaxLength = 100;
            txtBoruNorm.MaxLength = 100;

            // Stored settings are compared with the text "False": a missing key falls back to
            // "False" and any other stored text counts as checked.
            if (m_cfgForm.GetValue("chkBoruCode1Auto", false.ToString()) == false.ToString())
            {
                chkBoruCode1Auto.IsChecked = false;
            }
            else
            {
                chkBoruCode1Auto.IsChecked = true;
            }
            // The code1 box is editable only while auto-numbering of code1 is off.
            txtBoruCode1.IsEnabled = (chkBoruCode1Auto.IsChecked.GetValueOrDefault() == false);

            if (m_cfgForm.GetValue("chkBoruBCodeSkip", false.ToString()) == false.ToString())
            {
                chkBoruBCodeSkip.IsChecked = false;
            }
            else
            {
                chkBoruBCodeSkip.IsChecked = true;
            }

            // With auto barcode on, the skip option is locked; its checked state still comes from
            // its own stored value, which chkBoruBcodeAuto_Click stores alongside the auto
            // setting.
            if (m_cfgForm.GetValue("chkBoruBcodeAuto", false.ToString()) == false.ToString())
            {
                chkBoruBcodeAuto.IsChecked = false;
                chkBoruBCodeSkip.IsEnabled = true;
            }
            else
            {
                chkBoruBcodeAuto.IsChecked = true;
                chkBoruBCodeSkip.IsEnabled = false;
            }
            // The first piece barcode can be typed only when auto barcode is off.
            txtBoruPce_bcode1.IsEnabled = (chkBoruBcodeAuto.IsChecked.GetValueOrDefault() == false);

            if (m_cfgForm.GetValue("chkBoruBCodeChkDGT", false.ToString()) == false.ToString())
            {
                chkBoruBCodeChkDGT.IsChecked = false;
            }
            else
            {
                chkBoruBCodeChkDGT.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkBoruBCodeSkip", false.ToString()) == false.ToString())
            {
                chkBoruBCodeSkip.IsChecked = false;
            }
            else
            {
                chkBoruBCodeSkip.IsChecked = true;
            }

            // Users without permission to see buy prices cannot toggle hiding; SetShowBuyPrice
            // later forces the masked view for them.
            if (!GVar.Auth.IsShowBuyPrice)
            {
                chkHidePrice.Visibility = Visibility.Collapsed;
            }

            // Price boxes take their decimal places from the database configuration before any
            // value is shown.
            InitTypeNumber();

            FillComboBoxUtil.Fill(cmbBoxUnit, ProductTable.GetFillComboBoxDataUnit(), FillComboBoxUtil.TopItemType.NONE, null);
            txtBoxCode.MaxLength = CODE_MAX_LENGTH;
            txtBoxCode1.MaxLength = CODE1_MAX_LENGTH;
            txtBoxPce_bcode1.MaxLength = BARCODE_MAX_LENGTH;
            txtBoxCode2.MaxLength = 30;
            txtBoxName.MaxLength = 100;
            txtBoxNorm.MaxLength = 100;

            if (m_cfgForm.GetValue("chkBoxCode1Auto", false.ToString()) == false.ToString())
            {
                chkBoxCode1Auto.IsChecked = false;
            }
            else
            {
                chkBoxCode1Auto.IsChecked = true;
            }
            txtBoxCode1.IsEnabled = (chkBoxCode1Auto.IsChecked.GetValueOrDefault() == false);

            if (m_cfgForm.GetValue("chkBoxBCodeSkip", false.ToString()) == false.ToString())
            {
                chkBoxBCodeSkip.IsChecked = false;
            }
            else
            {
                chkBoxBCodeSkip.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkBoxBcodeAuto", false.ToString()) == false.ToString())
            {
                chkBoxBcodeAuto.IsChecked = false;
                chkBoxBCodeSkip.IsEnabled = true;
            }
            else
            {
                chkBoxBcodeAuto.IsChecked = true;
                chkBoxBCodeSkip.IsEnabled = false;
            }
            txtBoxPce_bcode1.IsEnabled = (chkBoxBcodeAuto.IsChecked.GetValueOrDefault() == false);

            if (m_cfgForm.GetValue("chkBoxBCodeChkDGT", false.ToString()) == false.ToString())
            {
                chkBoxBCodeChkDGT.IsChecked = false;
            }
            else
            {
                chkBoxBCodeChkDGT.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkBoxBCodeSkip", false.ToString()) == false.ToString())
            {
                chkBoxBCodeSkip.IsChecked = false;
            }
            else
            {
                chkBoxBCodeSkip.IsChecked = true;
            }

            // A non-numeric Code or a failed query for the boru record closes the window before
            // anything else runs.
            if (!LoadDataTable_Boru(Code))//볼
            {
                Close();
                return;
            }

            // 신규자료이면 마스터파일 테이블에 레코드 하나 추가
            if (m_dtTable_ProductBoru.Rows.Count < 1)
            {
                // The lines after this assume the new row sits at index 0. The seeded values
                // (office, quantity 1, unit prices) are accepted so they count as the starting
                // state rather than as user edits when validation looks for changes.
                m_dbObject_ProductBoru.GetNewRow(m_dtTable_ProductBoru);
                m_dtTable_ProductBoru.Rows[0]["ocode"] = GVar.LoginUser.OfficeCode;
                m_dtTable_ProductBoru.Rows[0]["boru_qty"] = 1;
                m_dtTable_ProductBoru.Rows[0]["buyPrice"] = m_dBuyPrice;
                m_dtTable_ProductBoru.Rows[0]["salePrice"] = m_dSalePrice;                
                m_dtTable_ProductBoru.Rows[0].AcceptChanges();//230927
            }

            // Both the mode choice and the control filling read this single row.
            DataRow row_boru = m_dtTable_ProductBoru.Rows[0];
            
            // An empty code marks a product not yet stored: the section starts unticked and
            // disabled, so nothing is saved for it unless the user opts in. An existing product is
            // always included in the save, so its opt-in and auto-code checkboxes are hidden and
            // the opt-in is fixed on.
            if (row_boru["code"].ToString() == "") // 신규상품
            {
                m_saveMode_Boru = SaveMode.ADDNEW;

                chkSaveBoruYn.IsChecked = false;
            }
            else
            {
                m_saveMode_Boru = SaveMode.EDIT;

                chkBoruCodeAuto.Visibility = Visibility.Collapsed;
                chkSaveBoruYn.Visibility = Visibility.Collapsed;
                chkSaveBoruYn.IsChecked = true;
            }
            if ((chkSaveBoruYn.IsChecked == true))
            {
                // Enabling the whole grid would also enable the code1 and barcode boxes, so their
                // auto-number rules are applied again right after.
                ControlsUtil.EnabledAllControls(grd1, true);
                txtBoruCode1.IsEnabled = (chkBoruCode1Auto.IsChecked == false);
                txtBoruPce_bcode1.IsEnabled = (chkBoruBcodeAuto.IsChecked == false);
            }
            else
            {
                ControlsUtil.EnabledAllControls(grd1, false);
            }

            // Controls are filled only after the enabled state is set.
            if (!RefreshData_Boru())
            {
                Close();
                return;
            }
            // The box section repeats the same steps: load, seed, mode choice and fill, using its
            // own table, helper and grd2.
            if (!LoadDataTable_Box(Code))
            {
                Close();
                return;
            }
            
            // 신규자료이면 마스터파일 테이블에 레코드 하나 추가
            if (m_dtTable_ProductBox.Rows.Count < 1)
            {
                m_dbObject_ProductBox.GetNewRow(m_dtTable_ProductBox);
                m_dtTable_ProductBox.Rows[0]["ocode"] = GVar.LoginUser.OfficeCode;
                m_dtTable_ProductBox.Rows[0]["box_qty"] = 1;
                m_dtTable_ProductBox.Rows[0]["buyPrice"] = m_dBuyPrice;
                m_dtTable_ProductBox.Rows[0]["salePrice"] = m_dSalePrice;                
                m_dtTable_ProductBox.Rows[0].AcceptChanges();//230927
            }

            DataRow row_box = m_dtTable_ProductBox.Rows[0];
            if (row_box["code"].ToString() == "") // 신규상품
            {
                m_saveMode_Box = SaveMode.ADDNEW;

                chkSaveBoxYn.IsChecked = false;
            }
            else
            {
                m_saveMode_Box = SaveMode.EDIT;

                chkBoxCodeAuto.Visibility = Visibility.Collapsed;
                chkSaveBoxYn.Visibility = Visibility.Collapsed;
                chkSaveBoxYn.IsChecked = true;
            }
            if ((chkSaveBoxYn.IsChecked == true))
            {
                ControlsUtil.EnabledAllControls(grd2, true);
                txtBoxCode1.IsEnabled = (chkBoxCode1Auto.IsChecked == false);
                txtBoxPce_bcode1.IsEnabled = (chkBoxBcodeAuto.IsChecked == false);
            }
            else
            {
                ControlsUtil.EnabledAllControls(grd2, false);
            }

            if (!RefreshData_Box())
            {
                Close();
                return;
            }
            // The cursor starts on the boru name field.
            txtBoruName.Focus();
        }        
        private void InitTypeNumber()
        {
            // Only the four visible price boxes get decimal places; the masked buy-price boxes
            // hold plain text.
            this.txtBoruSalePrice.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
            this.txtBoruBuyPrice.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
            this.txtBoxSalePrice.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
            this.txtBoxBuyPrice.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
        }

        /// <summary>
        /// Window Closing 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 개체</param>
        /// <param name="e">이벤트 인자</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Hands the window and its config to the shared closing routine that pairs with
            // WindowLoadedCommon.
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        /// <summary>
        /// Window PreviewKeyDown 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 개체</param>
        /// <param name="e">이벤트 인자</param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from the window before the focused control sees the key, so
            // F2 saves from any field; F2 with a modifier such as Ctrl is left alone.
            switch (e.Key)
            {
                case Key.F2:
                    #region F2(저장)
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        // Going through the button keeps a single save path in btnSave_Click.
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Window ContentRendered 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 개체</param>
        /// <param name="e">이벤트 인자</param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 인증
            if (!GVar.Auth.CheckAuth("ProductManageUC", AuthorityType.INPUT, false, true, true))
            {
                // Without INPUT rights on the product management screen the window closes right
                // after it first renders.
                Close();
                return;
            }
            // Buy-price visibility is applied only after the permission check has passed.
            SetShowBuyPrice();
        }

        /// <summary>
        /// Button Click 이벤트 핸들러
        /// 닫기
        /// </summary>
        /// <param name="sender">이벤트 발생 개체</param>
        /// <param name="e">이벤트 인자</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region 화면표시
        /// <summary>
        /// DataTable을 로딩한다
        /// </summary>
         private bool LoadDataTable_Boru(String _code)
        {
            // The query runs only while the table is null, so a table already set through the
            // public field or by an earlier call is kept as it is.
            if (m_dtTable_ProductBoru == null)
            {
                long lCode;
                // Parsing first means only a numeric value is appended to the where clause; for
                // example "105" becomes 105.
                if (!long.TryParse(_code, out lCode))
                {
                    return false;
                }

                // Selects master columns from product_m (a) and office-specific price columns from
                // product_d (b). Left joins add names of the updater, creator, salesperson and
                // buying customer, so a missing person or customer leaves a null instead of
                // dropping the row. The three constant 0 columns give the row slots for the
                // auto-code, auto-barcode and check-digit flags set before saving.
                string strSql = "select";
                strSql += " a.code, a.code1, a.code2, a.prod_cate_code, a.prod_cate_code2,";
                strSql += " a.prod_cate_code3, a.name, a.norm, a.pce_bcode1, a.pce_bcode2,";
                strSql += " a.pce_bcode3, a.box_bcode1, a.box_bcode2, a.box_bcode3, a.tax_yn,";
                strSql += " a.packqty, a.unit, a.stock_mng_yn, a.set_yn, a.hidden, a.remarks,";
                strSql += " a.cust_buy_code, a.pic1, a.pic2, a.pic3, a.pic4, a.pic5, a.pic6,";
                strSql += " a.color_code, a.color_name, a.maker_code, a.maker_name, a.prod_wt,";
                strSql += " a.eord_hidden, a.eord_stop_yn, a.eord_stop_reason, a.user_define1,";
                strSql += " a.user_define2, a.user_define3, a.user_define4, a.user_define5, a.user_define6, a.user_define7,";
                strSql += " a.user_define8, a.boru_code, a.boru_qty, a.box_code, a.box_qty, a.boru_x_box_yn, a.pos_main_yn,";
                strSql += " b.pcode, b.ocode, b.buyprice, b.saleprice, b.baseprice, ";
                strSql += " b.sale_charge_code, ";
                strSql += " b.pointrate, b.cust_buy_code_d, b.data_updated, b.data_updater, ";
                strSql += " c.name AS data_updater_name, d.name AS data_creator_name, f.comp_name as cust_buy_name, e.name as sale_charge_name, ";
                strSql += " 0 as autocode, 0 as autobacode, 0 as bacodedgt,";
                strSql += " a.data_creator, a.data_created";

                strSql += " from (((((product_m as a";
                strSql += " inner join product_d as b on a.code = b.pcode)";
                strSql += " left join employees as c on a.data_updater=c.code)";
                strSql += " left join employees as d on a.data_creator=d.code)";
                strSql += " left join employees as e on b.sale_charge_code = e.code)";
                strSql += " left join customers as f on b.cust_buy_code_d = f.code)";
                // Example: for Code 105 the row read is the product whose code equals product
                // 105's boru_code, limited to the logged-in office. Because product_d is
                // inner-joined, a product with no product_d row for this office also yields an
                // empty table and hence a blank new row.
                strSql += " where a.code = (select boru_code from product_m as boru where code = " + lCode + ")";
                strSql += " and b.ocode = " + GVar.LoginUser.OfficeCode + "";



                // A null result is treated as a failed query, and Window_Loaded closes the window.
                m_dtTable_ProductBoru = GVar.Db.GetDataTable(strSql, true, false);
                if (m_dtTable_ProductBoru == null)
                {
                    return false;
                }
            }
            return true;
        }
         /// <summary>
         /// Same as LoadDataTable_Boru apart from the subquery column, and the result goes to the
         /// box table.
         /// </summary>
         private bool LoadDataTable_Box(String _code)
        {
            if (m_dtTable_ProductBox == null)
            {
                long lCode;
                if (!long.TryParse(_code, out lCode))
                {
                    return false;
                }

                string strSql = "select";
                strSql += " a.code, a.code1, a.code2, a.prod_cate_code, a.prod_cate_code2,";
                strSql += " a.prod_cate_code3, a.name, a.norm, a.pce_bcode1, a.pce_bcode2,";
                strSql += " a.pce_bcode3, a.box_bcode1, a.box_bcode2, a.box_bcode3, a.tax_yn,";
                strSql += " a.packqty, a.unit, a.stock_mng_yn, a.set_yn, a.hidden, a.remarks,";
                strSql += " a.cust_buy_code, a.pic1, a.pic2, a.pic3, a.pic4, a.pic5, a.pic6,";
                strSql += " a.color_code, a.color_name, a.maker_code, a.maker_name, a.prod_wt,";
                strSql += " a.eord_hidden, a.eord_stop_yn, a.eord_stop_reason, a.user_define1,";
                strSql += " a.user_define2, a.user_define3, a.user_define4, a.user_define5, a.user_define6, a.user_define7,";
                strSql += " a.user_define8, a.boru_code, a.boru_qty, a.box_code, a.box_qty, a.boru_x_box_yn, a.pos_main_yn,";
                strSql += " b.pcode, b.ocode, b.buyprice, b.saleprice, b.baseprice, ";
                strSql += " b.sale_charge_code, ";
                strSql += " b.pointrate, b.cust_buy_code_d, b.data_updated, b.data_updater, ";
                strSql += " c.name AS data_updater_name, d.name AS data_creator_name, f.comp_name as cust_buy_name, e.name as sale_charge_name, ";
                strSql += " 0 as autocode, 0 as autobacode, 0 as bacodedgt,";
                strSql += " a.data_creator, a.data_created";

                strSql += " from (((((product_m as a";
                strSql += " inner join product_d as b on a.code = b.pcode)";
                strSql += " left join employees as c on a.data_updater=c.code)";
                strSql += " left join employees as d on a.data_creator=d.code)";
                strSql += " left join employees as e on b.sale_charge_code = e.code)";
                strSql += " left join customers as f on b.cust_buy_code_d = f.code)";
                // Code is looked up through box_code here.
                strSql += " where a.code = (select box_code from product_m as box where code = " + lCode + ")";
                strSql += " and b.ocode = " + GVar.LoginUser.OfficeCode + "";



                // A null result is treated as a failed query, and Window_Loaded closes the window.
                m_dtTable_ProductBox = GVar.Db.GetDataTable(strSql, true, false);
                if (m_dtTable_ProductBox == null)
                {
                    return false;
                }
            }
            return true;
        }        /// <summary>
        /// DataTable의 정보를 화면에 뿌림
        /// </summary>
        /// <returns></returns>
        private bool RefreshData_Boru()
        {
            // Copies row 0 into the boru controls, passing each value through ToString so DBNull
            // shows as an empty box. The buy price goes to both the visible box and its masked
            // twin so either view shows the same value. Returns true in every path.
            DataRow row = m_dtTable_ProductBoru.Rows[0];

            this.txtBoruCode.Text = row["code"].ToString();
            this.txtBoruCode1.Text = row["code1"].ToString();
            this.txtBoruCode2.Text = row["code2"].ToString();
            this.txtBoruName.Text = row["name"].ToString();
            this.txtBoruNorm.Text = row["norm"].ToString();
            // A unit that is not in the combo list leaves no item selected.
            this.cmbBoruUnit.SelectedValue = row["unit"].ToString();
            this.txtBoruPce_bcode1.Text = row["pce_bcode1"].ToString();
            this.txtBoruPce_bcode2.Text = row["pce_bcode2"].ToString();
            this.txtBoruPce_bcode3.Text = row["pce_bcode3"].ToString();
            this.txtBoruBox_bcode1.Text = row["box_bcode1"].ToString();
            this.txtBoruBox_bcode2.Text = row["box_bcode2"].ToString();
            this.txtBoruBox_bcode3.Text = row["box_bcode3"].ToString();
            this.txtBoruqty.Text = row["boru_qty"].ToString();
            this.txtBoruBuyPrice.Text = row["buyPrice"].ToString();
            this.txtBoruBuyPrice_Hide.Password = row["buyPrice"].ToString();
            this.txtBoruSalePrice.Text = row["salePrice"].ToString();
            return true;
        }
        /// <summary>
        /// Mirrors RefreshData_Boru for the box controls, showing box_qty where the boru side shows
        /// boru_qty.
        /// </summary>
        private bool RefreshData_Box()
        {
            DataRow row = m_dtTable_ProductBox.Rows[0];

            this.txtBoxCode.Text = row["code"].ToString();
            this.txtBoxCode1.Text = row["code1"].ToString();
            this.txtBoxCode2.Text = row["code2"].ToString();
            this.txtBoxName.Text = row["name"].ToString();
            this.txtBoxNorm.Text = row["norm"].ToString();
            this.cmbBoxUnit.SelectedValue = row["unit"].ToString();
            this.txtBoxPce_bcode1.Text = row["pce_bcode1"].ToString();
            this.txtBoxPce_bcode2.Text = row["pce_bcode2"].ToString();
            this.txtBoxPce_bcode3.Text = row["pce_bcode3"].ToString();
            this.txtBoxBox_bcode1.Text = row["box_bcode1"].ToString();
            this.txtBoxBox_bcode2.Text = row["box_bcode2"].ToString();
            this.txtBoxBox_bcode3.Text = row["box_bcode3"].ToString();
            this.txtBoxqty.Text = row["box_qty"].ToString();
            this.txtBoxBuyPrice.Text = row["buyPrice"].ToString();
            this.txtBoxBuyPrice_Hide.Password = row["buyPrice"].ToString();
            this.txtBoxSalePrice.Text = row["salePrice"].ToString();
            return true;
        }
        /// <summary>
        /// Writes the boru controls back into row 0 through TableBase.ChangedAssign. CheckSaveBoru
        /// calls it right after accepting the row, so the values assigned here are what
        /// IsValid_Boru sees as this pass's edits. Returns true in every path.
        /// </summary>
        private bool AssignData_Boru()
        {
            DataRow row = m_dtTable_ProductBoru.Rows[0];

            if (m_saveMode_Boru == SaveMode.ADDNEW) // 신규일 때는 복사원본 및 멀티상품 코드를 업데이트 한다.
            {
                // For a new record an empty code box stores DBNull, for example when auto code is
                // ticked; any other text must parse as an int, so non-numeric text throws here.
                if (txtBoruCode.Text == string.Empty)
                {
                    TableBase.ChangedAssign(row, "code", DBNull.Value);
                }
                else
                {
                    TableBase.ChangedAssign(row, "code", int.Parse(this.txtBoruCode.Text));
                }
            }
            // The office is always taken from the login; the unit is taken from the combo's
            // displayed text.
            TableBase.ChangedAssign(row, "ocode", GVar.LoginUser.OfficeCode);
            TableBase.ChangedAssign(row, "code1", this.txtBoruCode1.Text);
            TableBase.ChangedAssign(row, "code2", this.txtBoruCode2.Text);
            TableBase.ChangedAssign(row, "name", this.txtBoruName.Text);
            TableBase.ChangedAssign(row, "norm", this.txtBoruNorm.Text);
            TableBase.ChangedAssign(row, "unit", this.cmbBoruUnit.Text);
            TableBase.ChangedAssign(row, "pce_bcode1", this.txtBoruPce_bcode1.Text);
            TableBase.ChangedAssign(row, "pce_bcode2", this.txtBoruPce_bcode2.Text);
            TableBase.ChangedAssign(row, "pce_bcode3", this.txtBoruPce_bcode3.Text);
            TableBase.ChangedAssign(row, "box_bcode1", this.txtBoruBox_bcode1.Text);
            TableBase.ChangedAssign(row, "box_bcode2", this.txtBoruBox_bcode2.Text);
            TableBase.ChangedAssign(row, "box_bcode3", this.txtBoruBox_bcode3.Text);
            // Quantity and prices come from the numeric controls' Value rather than their
            // formatted Text.
            TableBase.ChangedAssign(row, "boru_qty", this.txtBoruqty.Value);

            TableBase.ChangedAssign(row, "buyPrice", this.txtBoruBuyPrice.Value);
            TableBase.ChangedAssign(row, "salePrice", this.txtBoruSalePrice.Value);
            TableBase.ChangedAssign(row, "set_yn", 2);// 2는 무게별
            TableBase.ChangedAssign(row, "boru_x_box_yn", false);//0은 볼,1은 박스

            return true;
        }
        /// <summary>
        /// Mirrors AssignData_Boru for the box controls; the differences are box_qty in place of
        /// boru_qty and boru_x_box_yn set to true, which tells the two records apart.
        /// </summary>
        private bool AssignData_Box()
        {

            DataRow row = m_dtTable_ProductBox.Rows[0];

            if (m_saveMode_Box == SaveMode.ADDNEW) // 신규일 때는 복사원본 및 멀티상품 코드를 업데이트 한다.
            {
                if (txtBoxCode.Text == string.Empty)
                {
                    TableBase.ChangedAssign(row, "code", DBNull.Value);
                }
                else
                {
                    TableBase.ChangedAssign(row, "code", int.Parse(this.txtBoxCode.Text));
                }
            }
            TableBase.ChangedAssign(row, "ocode", GVar.LoginUser.OfficeCode);
            TableBase.ChangedAssign(row, "code1", this.txtBoxCode1.Text);
            TableBase.ChangedAssign(row, "code2", this.txtBoxCode2.Text);
            TableBase.ChangedAssign(row, "name", this.txtBoxName.Text);
            TableBase.ChangedAssign(row, "norm", this.txtBoxNorm.Text);
            TableBase.ChangedAssign(row, "unit", this.cmbBoxUnit.Text);
            TableBase.ChangedAssign(row, "pce_bcode1", this.txtBoxPce_bcode1.Text);
            TableBase.ChangedAssign(row, "pce_bcode2", this.txtBoxPce_bcode2.Text);
            TableBase.ChangedAssign(row, "pce_bcode3", this.txtBoxPce_bcode3.Text);
            TableBase.ChangedAssign(row, "box_bcode1", this.txtBoxBox_bcode1.Text);
            TableBase.ChangedAssign(row, "box_bcode2", this.txtBoxBox_bcode2.Text);
            TableBase.ChangedAssign(row, "box_bcode3", this.txtBoxBox_bcode3.Text);
            TableBase.ChangedAssign(row, "box_qty", this.txtBoxqty.Value);

            TableBase.ChangedAssign(row, "buyPrice", this.txtBoxBuyPrice.Value);
            TableBase.ChangedAssign(row, "salePrice", this.txtBoxSalePrice.Value);
            TableBase.ChangedAssign(row, "set_yn", 2);// 2는 무게별
            TableBase.ChangedAssign(row, "boru_x_box_yn", true);//0은 볼,1은 박스

            return true;
        }

        #endregion

        #region 저장

        /// <summary>
        /// Button Click 이벤트 핸들러
        /// 저장
        /// </summary>
        /// <param name="sender">이벤트 발생 개체</param>
        /// <param name="e">이벤트 인자</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Ticked sections are checked in order, boru first, and a failure in either returns
            // with the dialog still open.
            if ((chkSaveBoruYn.IsChecked == true))
            {
                if (!CheckSaveBoru())
                {
                    return;
                }
            }
            if ((chkSaveBoxYn.IsChecked == true))
            {
                if (!CheckSaveBox())
                {
                    return;
                }
            }
            // Closing with true needs at least one section to have passed with changes.
            // NOT_MODIFIED results leave the flag alone, so pressing F2 on an untouched existing
            // product shows the no-changes message and keeps the window open.
            if (SaveChangeYn)
            {
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show("변경사항이 없습니다!");
            }
        }

        /// <summary>
        /// 저장 전 체크한다
        /// </summary>
        /// <returns></returns>
        private bool CheckSaveBoru()
        {
            // Auto numbering runs first so that a generated code1 is already in its text box when
            // AssignData_Boru copies the controls.
            GetNextCode1_Boru();
            GetNextBcode_Boru();

            // Accepting here commits the flag columns just set and any earlier state, so
            // validation sees only the assignments made by AssignData_Boru.
            m_dtTable_ProductBoru.AcceptChanges();

            // DataTable에 사용자입력을 할당
            if (!AssignData_Boru())
            {
                return false;
            }

            // 입력값 체크
            if (!IsValid_Boru())
            {
                return false;
            }
            // After a successful check the row is marked unchanged again, while its values,
            // including the flags, remain.
            m_dtTable_ProductBoru.AcceptChanges();
            return true;            
        }
        /// <summary>
        /// Same order as CheckSaveBoru, applied to the box table, helper and controls.
        /// </summary>
        private bool CheckSaveBox()
        {
            GetNextCode1_Box();
            GetNextBcode_Box();

            m_dtTable_ProductBox.AcceptChanges();

            // DataTable에 사용자입력을 할당
            if (!AssignData_Box())
            {
                return false;
            }

            // 입력값 체크
            if (!IsValid_Box())
            {
                return false;
            }
            m_dtTable_ProductBox.AcceptChanges();
            return true;
        }

        /// <summary>
        /// DataTable의 자료를 폼에 출력하기 전에 consistency check
        /// 이상이 없으면 true, 있으면 false
        /// </summary>
        /// <returns></returns>
        private bool IsValid_Boru()
        {
            // Returns false after telling the user what is wrong. It returns true in two cases:
            // the row passes with changes, which also sets SaveChangeYn, or the helper reports the
            // row unchanged, which does not set it.
            bool boolResult = false;

            if (m_saveMode_Boru == SaveMode.ADDNEW)
            {
                // A code is demanded only for a new record whose code box is editable; with auto
                // code ticked the box is read-only and the empty code goes into the row as DBNull.
                if (
                    (!txtBoruCode.IsReadOnly) && (ControlsUtil.IsEmptyControl(this.txtBoruCode, "볼상품코드", true))
                    )
                {
                    return false;
                }
            }
            else if (m_saveMode_Boru == SaveMode.EDIT)
            {
            }

            // DataRow.HasErrors체크
            boolResult = m_dbObject_ProductBoru.IsValidInput(m_saveMode_Boru, m_dtTable_ProductBoru.Rows[0]);

            //23.08.19 수정버튼 누른후 저장시 변경사항이없다는 메세지 뜨도록 수정
            if (!boolResult)
            {
                // NOT_MODIFIED is not treated as an error: the section counts as passed, so an
                // untouched section does not block the other from saving.
                if (m_dbObject_ProductBoru.LastInvalidErrCode == TableBase.InvalidErrorType.NOT_MODIFIED)
                {
                    if (m_dtTable_ProductBoru != null)
                    {                        
                        return true;
                    }
                }
                if (m_dbObject_ProductBoru.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject_ProductBoru.LastInvalidErrMessage);
                }

                // The failing field name is mapped back to its control so the cursor lands where
                // the input needs correcting; a control that cannot take focus is skipped.
                Control ctrlErr = ControlsUtil.GetControlByFieldName(m_dbObject_ProductBoru.LastInvalidErrField, this);
                if (ctrlErr != null)
                {
                    if (ctrlErr.Focusable)
                    {
                        ctrlErr.Focus();
                    }
                }
                return false;
            }
            SaveChangeYn = true;
            return true;
        }
        /// <summary>
        /// Same checks as IsValid_Boru using the box code box, the box table and its helper.
        /// </summary>
        private bool IsValid_Box()
        {
            bool boolResult = false;

            if (m_saveMode_Box == SaveMode.ADDNEW)
            {
                if (
                    (!txtBoxCode.IsReadOnly) && (ControlsUtil.IsEmptyControl(this.txtBoxCode, "박스상품코드", true))
                    )
                {
                    return false;
                }
            }
            else if (m_saveMode_Box == SaveMode.EDIT)
            {
            }

            // DataRow.HasErrors체크
            boolResult = m_dbObject_ProductBox.IsValidInput(m_saveMode_Box, m_dtTable_ProductBox.Rows[0]);

            //23.08.19 수정버튼 누른후 저장시 변경사항이없다는 메세지 뜨도록 수정
            if (!boolResult)
            {
                if (m_dbObject_ProductBox.LastInvalidErrCode == TableBase.InvalidErrorType.NOT_MODIFIED)
                {
                    if (m_dtTable_ProductBox != null)
                    {
                        return true;
                    }
                }
                if (m_dbObject_ProductBox.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject_ProductBox.LastInvalidErrMessage);
                }

                Control ctrlErr = ControlsUtil.GetControlByFieldName(m_dbObject_ProductBox.LastInvalidErrField, this);
                if (ctrlErr != null)
                {
                    if (ctrlErr.Focusable)
                    {
                        ctrlErr.Focus();
                    }
                }
                return false;
            }
            SaveChangeYn = true;
            return true;
        }
        #endregion
        
        /// <summary>
        /// Only new records react. Ticking makes the code box read-only and clears it, so
        /// AssignData_Boru stores DBNull and IsValid_Boru skips the required-code check. Unticking
        /// makes the box editable again but leaves it empty.
        /// </summary>
        private void chkBoruCodeAuto_Click(object sender, RoutedEventArgs e)
        {
            if (m_saveMode_Boru != SaveMode.ADDNEW)
            {
                return;
            }

            this.txtBoruCode.IsReadOnly = this.chkBoruCodeAuto.IsChecked.GetValueOrDefault();

            if (this.txtBoruCode.IsReadOnly)
            {
                this.txtBoruCode.Text = String.Empty;
            }
        }

        /// <summary>
        /// Opens the barcode popup filled with the boru section's three piece and three box
        /// barcodes and copies all six back only when the popup returns true, so cancelling leaves
        /// the boxes untouched. The popup's owner is this window's owner, not this window.
        /// </summary>
        private void btnBcode_Click(object sender, RoutedEventArgs e)
        {
            ProductPopUpBarcodeWindow wndBCode = new ProductPopUpBarcodeWindow();

            wndBCode.txtSBox_bcode1.Text = this.txtBoruBox_bcode1.Text;
            wndBCode.txtSBox_bcode2.Text = this.txtBoruBox_bcode2.Text;
            wndBCode.txtSBox_bcode3.Text = this.txtBoruBox_bcode3.Text;

            wndBCode.txtSPce_bcode1.Text = this.txtBoruPce_bcode1.Text;
            wndBCode.txtSPce_bcode2.Text = this.txtBoruPce_bcode2.Text;
            wndBCode.txtSPce_bcode3.Text = this.txtBoruPce_bcode3.Text;

            wndBCode.Owner = this.Owner;

            if (wndBCode.ShowDialog() == true) // 원래 값 넘김
            {
                this.txtBoruBox_bcode1.Text = wndBCode.ResultBox_bcode1;
                this.txtBoruBox_bcode2.Text = wndBCode.ResultBox_bcode2;
                this.txtBoruBox_bcode3.Text = wndBCode.ResultBox_bcode3;

                this.txtBoruPce_bcode1.Text = wndBCode.ResultPce_bcode1;
                this.txtBoruPce_bcode2.Text = wndBCode.ResultPce_bcode2;
                this.txtBoruPce_bcode3.Text = wndBCode.ResultPce_bcode3;
            }            
        }
        /// <summary>
        /// Turning auto barcode on forces skip on and locks it and disables the first piece
        /// barcode. For a new record it also clears that barcode so GetNextBcode_Boru flags it for
        /// numbering, while an existing record keeps its barcode. Turning auto off unlocks and
        /// unticks skip. The skip state is stored too, so the next load restores both settings
        /// consistently.
        /// </summary>
        private void chkBoruBcodeAuto_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkBoruBcodeAuto", chkBoruBcodeAuto.IsChecked.ToString());
            
            if (chkBoruBcodeAuto.IsChecked == true)
            {
                chkBoruBCodeSkip.IsChecked = true;
                chkBoruBCodeSkip.IsEnabled = false;

                this.txtBoruPce_bcode1.IsEnabled = (this.chkBoruBcodeAuto.IsChecked.GetValueOrDefault() == false);
                if (txtBoruPce_bcode1.IsEnabled == false)
                {
                    if (m_saveMode_Boru == SaveMode.ADDNEW)
                    {
                        this.txtBoruPce_bcode1.Text = string.Empty;
                    }
                }
            }
            else
            {
                chkBoruBCodeSkip.IsChecked = false;
                chkBoruBCodeSkip.IsEnabled = true;
                this.txtBoruPce_bcode1.IsEnabled = (this.chkBoruBcodeAuto.IsChecked.GetValueOrDefault() == false);
            }
            this.m_cfgForm.SetValue("chkBoruBCodeSkip", chkBoruBCodeSkip.IsChecked.ToString());
        }
        /// <summary>
        /// Skip only takes the first piece barcode box out of the Tab order and stores the setting;
        /// the box stays editable.
        /// </summary>
        private void chkBoruBCodeSkip_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkBoruBCodeSkip", chkBoruBCodeSkip.IsChecked.ToString());
            if (chkBoruBCodeSkip.IsChecked == true)
            {
                this.txtBoruPce_bcode1.IsTabStop = false;
            }
            else
            {
                this.txtBoruPce_bcode1.IsTabStop = true;
            }
        }

        /// <summary>
        /// The stored value is restored on load, and the checkbox itself is read at save time by
        /// GetNextBcode_Boru.
        /// </summary>
        private void chkBoruBCodeChkDGT_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkBoruBCodeChkDGT", chkBoruBCodeChkDGT.IsChecked.ToString());
        }

        /// <summary>
        /// Sets autobacode only when auto barcode is on and the first piece barcode box is empty,
        /// so a barcode already present is not renumbered. bacodedgt is set whenever the
        /// check-digit option is ticked.
        /// </summary>
        private void GetNextBcode_Boru()
        {
            DataRow row = m_dtTable_ProductBoru.Rows[0];

            if (chkBoruBcodeAuto.IsChecked == true)
            {
                //20201229 - 자동채번 이후 다시채번 버튼 누르고 저장하면 다시 채번 되는 부분 추가
                if (this.txtBoruPce_bcode1.Text == string.Empty || this.txtBoruPce_bcode1.Text == "")
                {
                    row["autobacode"] = 1;
                }
            }
            if (chkBoruBCodeChkDGT.IsChecked == true)
            {
                row["bacodedgt"] = 1;
            }
        }

        /// <summary>
        /// Fetches a new code1 only when auto code1 is on and the box is empty, shows it in the box
        /// and sets the autocode flag. Because the box is then filled, a second save attempt reuses
        /// that code instead of fetching another.
        /// </summary>
        private void GetNextCode1_Boru()
        {
            DataRow row = m_dtTable_ProductBoru.Rows[0];

            if (chkBoruCode1Auto.IsChecked == true)
            {
                //20201229 - 자동채번 이후 다시채번 버튼 누르고 저장하면 다시 채번 되는 부분 추가
                if (this.txtBoruCode1.Text == string.Empty || this.txtBoruCode1.Text == "")
                {
                    this.txtBoruCode1.Text = m_dbObject_ProductBoru.GetNewCode();
                    row["autocode"] = 1;
                }
            }
        }

        #region 수불가격 히든
        /// <summary>
        /// The visible buy price and its masked twin mirror each other whichever one the user
        /// edits. The null checks cover events raised while the controls are still being created.
        /// </summary>
        private void txtBoruBuyPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtBoruBuyPrice_Hide != null && this.txtBoruBuyPrice != null)
            {
                this.txtBoruBuyPrice_Hide.Password = this.txtBoruBuyPrice.Text;
            }
        }
        /// <summary>
        /// Reverse direction of the mirror, so typing into the masked box also updates the visible
        /// buy price that AssignData_Boru reads.
        /// </summary>
        private void txtBoruBuyPrice_Hide_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.txtBoruBuyPrice_Hide != null && this.txtBoruBuyPrice != null)
            {
                this.txtBoruBuyPrice.Text = this.txtBoruBuyPrice_Hide.Password;
            }
        }
        #endregion

        /// <summary>
        /// For each price whose auto checkbox is ticked, sets it to quantity times the unit price
        /// passed to the window. Example: quantity 3 and m_dSalePrice 1500 give the sale price text
        /// "4,500"; the "#,##0" format rounds to whole units. An empty quantity counts as 0, so the
        /// auto prices become 0.
        /// </summary>
        private void txtBoruqty_TextChanged(object sender, TextChangedEventArgs e)
        {
            double dqty = 0;

            if (this.txtBoruqty.Text != "")
                dqty = Double.Parse(this.txtBoruqty.Text);

            if (this.txtBoruBuyPrice != null && this.txtBoruBuyPrice_Hide != null && this.txtBoruSalePrice != null)
            {
                if (chkBoruSaleAuto.IsChecked == true)
                {
                    this.txtBoruSalePrice.Text = (dqty * m_dSalePrice).ToString("#,##0");
                }
                if (chkBoruBuyAuto.IsChecked == true)
                { 
                    this.txtBoruBuyPrice.Text = (dqty * m_dBuyPrice).ToString("#,##0");
                    this.txtBoruBuyPrice_Hide.Password = (dqty * m_dBuyPrice).ToString("#,##0");
                }
            }
        }

        /// <summary>
        /// Stores the setting. Ticking disables code1 and, for a new record, clears it so
        /// GetNextCode1_Boru fetches a fresh code at save; unticking enables the box again with its
        /// text unchanged.
        /// </summary>
        private void chkBoruCode1Auto_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkBoruCode1Auto", chkBoruCode1Auto.IsChecked.ToString());
            if (chkBoruCode1Auto.IsChecked == true)
            {
                this.txtBoruCode1.IsEnabled = (this.chkBoruCode1Auto.IsChecked.GetValueOrDefault() == false);
                if (txtBoruCode1.IsEnabled == false)
                {
                    if (m_saveMode_Boru == SaveMode.ADDNEW)
                    {
                        this.txtBoruCode1.Text = string.Empty;
                    }
                }
            }
            else
            {
                this.txtBoruCode1.IsEnabled = (this.chkBoruCode1Auto.IsChecked.GetValueOrDefault() == false);
            }
        }

        private void btnBoruMultiPirce_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("준비중입니다!");
        }

        /// <summary>
        /// Same behaviour as chkBoruBCodeSkip_Click: stores the skip setting and toggles the Tab
        /// stop of the first piece barcode.
        /// </summary>
        private void chkBoruBCodeSkip_Click_1(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkBoruBCodeSkip", chkBoruBCodeSkip.IsChecked.ToString());
            if (chkBoruBCodeSkip.IsChecked == true)
            {
                this.txtBoruPce_bcode1.IsTabStop = false;
            }
            else
            {
                this.txtBoruPce_bcode1.IsTabStop = true;
            }
        }

        /// <summary>
        /// Only new records respond, since for existing ones this checkbox is hidden and fixed on.
        /// After the grid is enabled, the code1 and barcode auto rules are applied again, as in
        /// Window_Loaded.
        /// </summary>
        private void chkSaveBoruYn_Click(object sender, RoutedEventArgs e)
        {
            if (m_saveMode_Boru == SaveMode.ADDNEW)
            {
                if ((chkSaveBoruYn.IsChecked == true))
                {
                    ControlsUtil.EnabledAllControls(grd1, true);
                    this.txtBoruCode1.IsEnabled = (this.chkBoruCode1Auto.IsChecked.GetValueOrDefault() == false);
                    this.txtBoruPce_bcode1.IsEnabled = (this.chkBoruBcodeAuto.IsChecked.GetValueOrDefault() == false);
                }
                else
                {
                    ControlsUtil.EnabledAllControls(grd1, false);
                }
            }
        }

        /// <summary>
        /// Box-side skip: stores the setting and takes the first piece barcode box out of, or back
        /// into, the Tab order.
        /// </summary>
        private void chkBoxBCodeSkip_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkBoxBCodeSkip", chkBoxBCodeSkip.IsChecked.ToString());
            if (chkBoxBCodeSkip.IsChecked == true)
            {
                this.txtBoxPce_bcode1.IsTabStop = false;
            }
            else
            {
                this.txtBoxPce_bcode1.IsTabStop = true;
            }
        }

        /// <summary>
        /// Same flag rules as GetNextBcode_Boru, written to the box row.
        /// </summary>
        private void GetNextBcode_Box()
        {
            DataRow row = m_dtTable_ProductBox.Rows[0];

            if (chkBoxBcodeAuto.IsChecked == true)
            {
                //20201229 - 자동채번 이후 다시채번 버튼 누르고 저장하면 다시 채번 되는 부분 추가
                if (this.txtBoxPce_bcode1.Text == string.Empty || this.txtBoxPce_bcode1.Text == "")
                {
                    row["autobacode"] = 1;
                }
            }
            if (chkBoxBCodeChkDGT.IsChecked == true)
            {
                row["bacodedgt"] = 1;
            }
        }

        /// <summary>
        /// Same rule as GetNextCode1_Boru: a fresh code1 from the box helper only when auto is on
        /// and the box is empty, plus the autocode flag.
        /// </summary>
        private void GetNextCode1_Box()
        {
            DataRow row = m_dtTable_ProductBox.Rows[0];

            if (chkBoxCode1Auto.IsChecked == true)
            {
                //20201229 - 자동채번 이후 다시채번 버튼 누르고 저장하면 다시 채번 되는 부분 추가
                if (this.txtBoxCode1.Text == string.Empty || this.txtBoxCode1.Text == "")
                {
                    this.txtBoxCode1.Text = m_dbObject_ProductBox.GetNewCode();
                    row["autocode"] = 1;
                }
            }
        }

        /// <summary>
        /// Box-side auto code, effective only for new records: read-only and cleared while ticked,
        /// so AssignData_Box stores DBNull and IsValid_Box skips the required-code check.
        /// </summary>
        private void chkBoxCodeAuto_Click(object sender, RoutedEventArgs e)
        {
            if (m_saveMode_Box != SaveMode.ADDNEW)
            {
                return;
            }

            this.txtBoxCode.IsReadOnly = this.chkBoxCodeAuto.IsChecked.GetValueOrDefault();

            if (this.txtBoxCode.IsReadOnly)
            {
                this.txtBoxCode.Text = String.Empty;
            }
        }

        /// <summary>
        /// Box-side code1 auto toggle with the same disable-and-clear behaviour for new records as
        /// the boru side.
        /// </summary>
        private void chkBoxCode1Auto_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkBoxCode1Auto", chkBoxCode1Auto.IsChecked.ToString());
            if (chkBoxCode1Auto.IsChecked == true)
            {
                this.txtBoxCode1.IsEnabled = (this.chkBoxCode1Auto.IsChecked.GetValueOrDefault() == false);
                if (txtBoxCode1.IsEnabled == false)
                {
                    if (m_saveMode_Box == SaveMode.ADDNEW)
                    {
                        this.txtBoxCode1.Text = string.Empty;
                    }
                }
            }
            else
            {
                this.txtBoxCode1.IsEnabled = (this.chkBoxCode1Auto.IsChecked.GetValueOrDefault() == false);
            }
        }

        /// <summary>
        /// Box-side auto barcode: forces and locks skip, disables the first piece barcode and
        /// clears it for new records, and stores both settings.
        /// </summary>
        private void chkBoxBcodeAuto_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkBoxBcodeAuto", chkBoxBcodeAuto.IsChecked.ToString());

            if (chkBoxBcodeAuto.IsChecked == true)
            {
                chkBoxBCodeSkip.IsChecked = true;
                chkBoxBCodeSkip.IsEnabled = false;

                this.txtBoxPce_bcode1.IsEnabled = (this.chkBoxBcodeAuto.IsChecked.GetValueOrDefault() == false);
                if (txtBoxPce_bcode1.IsEnabled == false)
                {
                    if (m_saveMode_Box == SaveMode.ADDNEW)
                    {
                        this.txtBoxPce_bcode1.Text = string.Empty;
                    }
                }
            }
            else
            {
                chkBoxBCodeSkip.IsChecked = false;
                chkBoxBCodeSkip.IsEnabled = true;
                this.txtBoxPce_bcode1.IsEnabled = (this.chkBoxBcodeAuto.IsChecked.GetValueOrDefault() == false);
            }
            this.m_cfgForm.SetValue("chkBoxBCodeSkip", chkBoxBCodeSkip.IsChecked.ToString());
        }

        /// <summary>
        /// Stores the box check-digit setting, which GetNextBcode_Box reads at save time.
        /// </summary>
        private void chkBoxBCodeChkDGT_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkBoxBCodeChkDGT", chkBoxBCodeChkDGT.IsChecked.ToString());
        }

        /// <summary>
        /// Same price recalculation as txtBoruqty_TextChanged, using the box quantity and the box
        /// auto-price checkboxes; for example quantity 2 and m_dBuyPrice 999.6 give "1,999".
        /// </summary>
        private void txtBoxqty_TextChanged(object sender, TextChangedEventArgs e)
        {
            double dqty = 0;

            if (this.txtBoxqty.Text != "")
                dqty = Double.Parse(this.txtBoxqty.Text);

            if (this.txtBoxBuyPrice != null && this.txtBoxBuyPrice_Hide != null && this.txtBoxSalePrice != null)
            {
                if (chkBoxSaleAuto.IsChecked == true)
                {
                    this.txtBoxSalePrice.Text = (dqty * m_dSalePrice).ToString("#,##0");
                }
                if (chkBoxBuyAuto.IsChecked == true)
                {
                    this.txtBoxBuyPrice.Text = (dqty * m_dBuyPrice).ToString("#,##0");
                    this.txtBoxBuyPrice_Hide.Password = (dqty * m_dBuyPrice).ToString("#,##0");
                }
            }
        }

        #region 수불가격 히든
        /// <summary>
        /// Keeps the masked box buy price equal to the visible one.
        /// </summary>
        private void txtBoxBuyPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtBoxBuyPrice_Hide != null && this.txtBoxBuyPrice != null)
            {
                this.txtBoxBuyPrice_Hide.Password = this.txtBoxBuyPrice.Text;
            }
        }
        /// <summary>
        /// Copies the masked box buy price back to the visible box that AssignData_Box reads.
        /// </summary>
        private void txtBoxBuyPrice_Hide_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.txtBoxBuyPrice_Hide != null && this.txtBoxBuyPrice != null)
            {
                this.txtBoxBuyPrice.Text = this.txtBoxBuyPrice_Hide.Password;
            }
        }
        #endregion

        /// <summary>
        /// Same popup flow as btnBcode_Click for the box section's six barcodes; values come back
        /// only when the popup returns true.
        /// </summary>
        private void btnBoxBcode_Click(object sender, RoutedEventArgs e)
        {
            ProductPopUpBarcodeWindow wndBCode = new ProductPopUpBarcodeWindow();

            wndBCode.txtSBox_bcode1.Text = this.txtBoxBox_bcode1.Text;
            wndBCode.txtSBox_bcode2.Text = this.txtBoxBox_bcode2.Text;
            wndBCode.txtSBox_bcode3.Text = this.txtBoxBox_bcode3.Text;

            wndBCode.txtSPce_bcode1.Text = this.txtBoxPce_bcode1.Text;
            wndBCode.txtSPce_bcode2.Text = this.txtBoxPce_bcode2.Text;
            wndBCode.txtSPce_bcode3.Text = this.txtBoxPce_bcode3.Text;

            wndBCode.Owner = this.Owner;

            if (wndBCode.ShowDialog() == true) // 원래 값 넘김
            {
                this.txtBoxBox_bcode1.Text = wndBCode.ResultBox_bcode1;
                this.txtBoxBox_bcode2.Text = wndBCode.ResultBox_bcode2;
                this.txtBoxBox_bcode3.Text = wndBCode.ResultBox_bcode3;

                this.txtBoxPce_bcode1.Text = wndBCode.ResultPce_bcode1;
                this.txtBoxPce_bcode2.Text = wndBCode.ResultPce_bcode2;
                this.txtBoxPce_bcode3.Text = wndBCode.ResultPce_bcode3;
            }            
        }

        private void btnBoxMultiPirce_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("준비중입니다!");
        }

        /// <summary>
        /// Box-side opt-in, effective only for new records: enables or disables grd2 and then
        /// applies the code1 and barcode auto rules again.
        /// </summary>
        private void chkSaveBoxYn_Click(object sender, RoutedEventArgs e)
        {
            if (m_saveMode_Box == SaveMode.ADDNEW)
            {
                if ((chkSaveBoxYn.IsChecked == true))
                {
                    ControlsUtil.EnabledAllControls(grd2, true);
                    this.txtBoxCode1.IsEnabled = (this.chkBoxCode1Auto.IsChecked.GetValueOrDefault() == false);
                    this.txtBoxPce_bcode1.IsEnabled = (this.chkBoxBcodeAuto.IsChecked.GetValueOrDefault() == false);
                }
                else
                {
                    ControlsUtil.EnabledAllControls(grd2, false);
                }
            }
        }

        private void chkHidePrice_Click(object sender, RoutedEventArgs e)
        {
            // The new state is stored first because SetShowBuyPrice reads the setting back from
            // config, not from the checkbox.
            m_cfgForm.SetValue("chkHidePrice", chkHidePrice.IsChecked.ToString());
            SetShowBuyPrice();
        }

        #region 원가히든
        /// <summary>
        /// Chooses for each section between the masked and the plain buy-price panel. Without
        /// buy-price permission the masked panels always show and the checkbox is ticked whatever
        /// was stored. Otherwise the stored chkHidePrice value decides, using the same "False" text
        /// rule as Window_Loaded.
        /// </summary>
        private void SetShowBuyPrice()
        {
            //권한에 따라 원가 히든 처리
            if (!GVar.Auth.IsShowBuyPrice)
            {
                chkHidePrice.IsChecked = true;
                dock_Borubuy_hide.Visibility = Visibility.Visible;
                dock_Borubuy.Visibility = Visibility.Collapsed;
                dock_Boxbuy_hide.Visibility = Visibility.Visible;
                dock_Boxbuy.Visibility = Visibility.Collapsed;

            }
            else
            {
                if (m_cfgForm.GetValue("chkHidePrice", false.ToString()) == false.ToString())
                {
                    chkHidePrice.IsChecked = false;
                    dock_Borubuy_hide.Visibility = Visibility.Collapsed;
                    dock_Borubuy.Visibility = Visibility.Visible;
                    dock_Boxbuy_hide.Visibility = Visibility.Collapsed;
                    dock_Boxbuy.Visibility = Visibility.Visible;

                }
                else
                {
                    chkHidePrice.IsChecked = true;
                    dock_Borubuy_hide.Visibility = Visibility.Visible;
                    dock_Borubuy.Visibility = Visibility.Collapsed;
                    dock_Boxbuy_hide.Visibility = Visibility.Visible;
                    dock_Boxbuy.Visibility = Visibility.Collapsed;

                }
            }
        }
        #endregion 원가히든
    }
}
#pragma warning restore 1591
