/*
 * Applies one special price in bulk to every pairing of matching customers and products for the
 * current office and business mode. Window_Loaded builds an empty special_price DataTable, fills
 * the customer-category and product-category combo boxes and reads two office filter flags.
 * btnSave_Click checks the input and asks for confirmation before SaveData runs. SaveData queries
 * the matching customers and products, and for each pair Save_type looks up an existing row,
 * AssignData writes the values into the single buffered row, and DbInsert or DbUpdate writes it
 * out. The loop stops at the first failed write, and a progress bar advances once per pair.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using J3Main.DbObject;
using J3Main.UserControls;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.Properties;

namespace J3Main
{
	/// <summary>
	/// SpecialpriceBatchWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	[DesignTimeVisible(false)]
    public partial class SpecialpriceBatchWindow : Window
    {
        SpecialpriceTable m_dbObject;
        public BizMode m_BizType { get; set; }
        public int m_OfficeCode { get; set; }
        IConfigManager m_cfgForm = null;		// 폼별 환경설정
        /// <summary>
        /// Buffer table whose row at index 0 is overwritten by AssignData for every
        /// customer/product pair and passed by DbInsert/DbUpdate to m_dbObject.
        /// </summary>
        DataTable m_dtTable = null;
        /// <summary>
        /// Set by SaveData for each pair before AssignData runs; ADDNEW clears nidx, while EDIT
        /// writes m_nidx.
        /// </summary>
        public SaveMode m_SaveMode;
        /// <summary>
        /// Key of the special_price row found by the last Save_type call, or -1 when none was
        /// found; AssignData reads it only in EDIT mode, so Save_type must run first for the same
        /// pair.
        /// </summary>
        private int m_nidx;

        /// <summary>
        /// Read from configuration in Window_Loaded; when true, SaveData skips products whose
        /// office detail row has hidden set.
        /// </summary>
        bool m_bOfficeProdView = false;
        /// <summary>
        /// When true, and the office has category assignments, SaveData limits products to the
        /// categories linked to this office.
        /// </summary>
        bool m_bOfficePCategoryView = false;

        public SpecialpriceBatchWindow()
		{
			this.InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_dbObject = new SpecialpriceTable(GVar.Db);
        }
        #region =====[ Window Events ]=====================================================
		private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both the common load step and the table load close the window on failure, before any
            // control is set up.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close(); return;
            }
            // 데이터 테이블 생성 및 로드
            if (LoadDataTable() == false) { this.Close(); return; }
            // 화면 초기화
            switch (m_BizType)
            {
                // Only BUY and SALE change the panel background and the title; any other mode
                // leaves them as they are.
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.BUY);
                    this.Title += " - 『매입』";
                    break;
                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.SALE);
                    this.Title += " - 『매출』";
                    break;
            }

            // Scopes the customer finder to the same office and business mode that the batch save
            // uses.
            CustomersFindWindow.Params param = new CustomersFindWindow.Params("");
            param.Ocode = m_OfficeCode;
            param.BizMode = m_BizType;
            fbCustomers.Parms = param;

            // 새로운 데이터 세팅
            m_dbObject.GetNewRow(m_dtTable);
            // comboBox 초기화
            FillComboBoxUtil.Fill(cmbCustCateCode, CustomerCategoryTable.GetFillComboBoxData("customer_category"));
            FillComboBoxUtil.Fill(cmbCustCate2Code, CustomerCategoryTable.GetFillComboBoxData("customer_category2"));
            FillComboBoxUtil.Fill(cmbCustCate3Code, CustomerCategoryTable.GetFillComboBoxData("customer_category3"));

            // The manual "[선택]" top item stands for no category: btnSave_Click treats its value
            // -1, and SaveData treats index 0, as nothing chosen.
            FillComboBoxUtil.Fill(cmbProduct, ProductCategoryTable.GetFillComboBoxData(), "[선택]", FillComboBoxUtil.TopItemType.MANUAL);

            // bool.Parse accepts only "True" or "False" in any letter case, so a stored setting
            // with other text throws here; "False" is passed as the default.
            m_bOfficeProdView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", "False", false));
            m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False", false));
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // F2 with no Ctrl, Alt or Shift acts like a click on Save, and the key is
                    // marked handled so no other control receives it.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }
        #endregion
        #region =====[ Methods ]===========================================================
        /// <summary>
        /// Runs a query that matches no row, so the result carries only the special_price columns;
        /// a null result returns false, and Window_Loaded then closes the window.
        /// </summary>
        bool LoadDataTable()
        {
            // 컬럼 정보를 얻기위한 쿼리
            string sql =
                "SELECT nidx, pcode, biztype, ccode, price, data_created, data_creator, data_updated, data_updater " +
                "FROM special_price " +
                "where nidx = -1";

            m_dtTable = GVar.Db.GetDataTable(sql, true);
            if (m_dtTable == null) return false;

            return true;
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Requires a customer code or at least one of the three customer categories with a
            // non-zero value; int.Parse needs each combo to hold a numeric selected value.
            if (fbCustomers.Code == "" && int.Parse(cmbCustCateCode.SelectedValue.ToString()) == 0
                && int.Parse(cmbCustCate2Code.SelectedValue.ToString()) == 0 && int.Parse(cmbCustCate3Code.SelectedValue.ToString()) == 0)
            {
                System.Windows.MessageBox.Show("거래처가 입력되지 않았습니다.\n거래처 또는 거래처그룹을 입력하세요.", "확인");
                return;
            }
            // -1 is the value of the manual top item, so either a product code or a product
            // category must be given.
            if (fbProduct.Code == "" && int.Parse(cmbProduct.SelectedValue.ToString()) == -1)
            {
                System.Windows.MessageBox.Show("상품이 입력되지 않았습니다.\n상품 또는 상품분류을 입력하세요.", "확인");
                return;
            }

            // A zero price needs an extra confirmation, and that dialog's default button is No.
            if (txtPrice.Value == 0 && System.Windows.MessageBox.Show("단가를 정말 0으로 수정하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            if (System.Windows.MessageBox.Show("정말 저장하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            // SaveData runs on the UI thread, so the wait cursor stays until every pair is written
            // or the loop stops.
            Cursor = Cursors.Wait;
            SaveData();
            this.Cursor = Cursors.Arrow;
        }

        private void SaveData()
        {
            DataTable dt, product_dt;
            string sql = " SELECT CODE ";
                   sql+= " FROM CUSTOMERS ";
                   sql+= " WHERE  ";
                   
                   // Includes customers whose biztype is 2 or equals the current mode. The office
                   // filter is always added, and each of the other filters is added only when it
                   // is set.
                   sql += " (biztype = "+2+" OR biztype = "+(int)m_BizType+") ";

            if (fbCustomers.Code != "")
                sql += " and code = " + int.Parse(fbCustomers.Code);
             sql+= " and ocode = " + m_OfficeCode;
            if (int.Parse(cmbCustCateCode.SelectedValue.ToString()) != 0)
                sql += " and cust_cate_code = " + cmbCustCateCode.SelectedValue;
            if (int.Parse(cmbCustCate2Code.SelectedValue.ToString()) != 0)
                sql += " and cust_cate2_code = " + cmbCustCate2Code.SelectedValue;
            if (int.Parse(cmbCustCate3Code.SelectedValue.ToString()) != 0)
                sql += " and cust_cate3_code = " + cmbCustCate3Code.SelectedValue;
            dt = GVar.Db.GetDataTable(sql);

            // Nothing is written when no customer matches.
            if (dt.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("조건에 해당되는 거래처가 하나도 없습니다.", "확인");
                return;
            }                

            #region 상품
            sql = " SELECT a.code FROM product_m as a";
            sql += " INNER JOIN product_d as b on a.code = b.pcode ";
            sql += " INNER JOIN product_category as c on a.prod_cate_code = c.code ";
            // The office-category join is added only when the flag is on and ProductCategoryTable
            // reports category assignments for this office.
            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(m_OfficeCode))
                sql += " INNER JOIN office_x_product_category i on (i.prod_cate_code = a.prod_cate_code and i.ocode = " + m_OfficeCode + ")";
            sql += " where ";
            sql += " b.ocode = " + m_OfficeCode;
            sql += " AND a.code <> 1";
            if (m_bOfficeProdView)
                sql += "  AND b.hidden = 0";
            if (fbProduct.Code != "")
                sql += " and a.code = " + GMod.ConvertToInt(fbProduct.Code);
            // Index 0 is the "[선택]" item. A chosen category matches every product whose category
            // code2 starts with that value, with quotes doubled for the SQL literal.
            if (cmbProduct.SelectedIndex > 0)
                sql += " AND c.code2 LIKE '"+Convert.ToString(cmbProduct.SelectedValue).Replace("'", "''")+"%'";

            product_dt = GVar.Db.GetDataTable(sql);

            if (product_dt.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("조건에 해당되는 상품이 하나도 없습니다.", "확인");
                return;
            }
            #endregion

            int customerCountdh = 0;
            int productCount = 0;
            Boolean excute = false;
            int loopCount = 0;

            progressBar1.Minimum = 0;
            progressBar1.Value = 0;
            double progPosition = 0;
            UpdateProgressBarDelegate progUpdate = new UpdateProgressBarDelegate(progressBar1.SetValue);

            customerCountdh = dt.Rows.Count;
            productCount = product_dt.Rows.Count;
            // One step per customer/product pair: for example, 3 customers and 4 products give a
            // maximum of 12.
            progressBar1.Maximum = customerCountdh * productCount;

            for (int ai = 0; ai < dt.Rows.Count; ai++)
            {
                DataRow rowC = dt.Rows[ai];

                for (int i = 0; i < product_dt.Rows.Count; i++)
                {
                    DataRow rowP = product_dt.Rows[i];

                    progPosition += 1;
                    // Invoke at Background priority waits until the dispatcher has done its
                    // higher-priority work, such as rendering, so the bar can repaint while this
                    // loop holds the UI thread.
                    this.Dispatcher.Invoke(progUpdate, DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, progPosition });

                    // Save_type chooses between insert and update and sets m_nidx for the EDIT
                    // path.
                    if (!Save_type(int.Parse(rowP["code"].ToString()), int.Parse(rowC["code"].ToString())))
                    {
                        m_SaveMode = SaveMode.ADDNEW;

                        if (!AssignData(int.Parse(rowP["code"].ToString()), int.Parse(rowC["code"].ToString()))) { return; }


                        // A failed insert or update ends the inner loop. excute stays false, which
                        // also ends the outer loop and shows the failure message.
                        if (!DbInsert())
                        {
                            excute = false;
                            break;
                        }
                        else
                            excute = true;
                    }
                    else
                    {
                        m_SaveMode = SaveMode.EDIT;

                        if (!AssignData(int.Parse(rowP["code"].ToString()), int.Parse(rowC["code"].ToString()))) { return; }


                        if (!DbUpdate())
                        {
                            excute = false;
                            break;
                        }
                        else
                            excute = true;
                    }

                    // Counts only pairs that were written successfully; the count is shown only
                    // when every write succeeded.
                    loopCount += 1;
                }
                if (!excute)
                    break;
            }

            if (!excute)
            {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_FAIL, this);
            }
            else
            {
                FloatMsg.Show(loopCount.ToString() + "건 저장되었습니다.", this);
            }
            // Resets the bar after either outcome.
            progressBar1.Value = 0;
        }

        /// <summary>
        /// Stamps the login user as creator and updater on the buffered row before the batch
        /// insert.
        /// </summary>
        bool DbInsert()
        {
            
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            if (!m_dbObject.InsertRow_Batch(m_dtTable.Rows[0], true)) { return false; }

            return true;
        }
        /// <summary>
        /// An update changes only the updater stamp here; nidx and the other values come from
        /// AssignData.
        /// </summary>
        bool DbUpdate()
        {
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            return m_dbObject.UpdateRow_Batch(m_dtTable.Rows[0], true);
        }
        /// <summary>
        /// Fills the buffered row for one pair: nidx becomes DBNull for ADDNEW or m_nidx for EDIT,
        /// followed by the product, customer, mode and the price from txtPrice.
        /// </summary>
        private bool AssignData(int _pcode, int _ccode)
        {
            DataRow row = m_dtTable.Rows[0];

            if (m_SaveMode == SaveMode.ADDNEW)
            {
                TableBase.ChangedAssign(row, "nidx", System.DBNull.Value);
            }
            else
                TableBase.ChangedAssign(row, "nidx", m_nidx);

            TableBase.ChangedAssign(row, "pcode", _pcode);
            TableBase.ChangedAssign(row, "ccode", _ccode);
            TableBase.ChangedAssign(row, "biztype", (int)m_BizType);
            TableBase.ChangedAssign(row, "price", txtPrice.Value);

            TableBase.ChangedAssign(row, "data_creator", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(row, "data_updater", GVar.LoginUser.UserCode);

            return true;
        }
        /// <summary>
        /// Looks up special_price for this product, mode and customer. On a match it stores the
        /// first row's nidx in m_nidx and returns true; otherwise it sets m_nidx to -1 and returns
        /// false.
        /// </summary>
        private bool Save_type(int _pcode, int _ccode)
        {
            bool re = true;
            DataTable dt;

            string sql = " SELECT nidx ";
            sql += " FROM special_price ";
            sql += " WHERE  ";
            sql += " pcode = " + _pcode;
            sql += " and biztype = " + (int)m_BizType;
            sql += " and ccode = " + _ccode;

            dt = GVar.Db.GetDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                m_nidx = int.Parse(row["nidx"].ToString());

                re = true;
            }
            else
            {
                re = false;
                m_nidx = -1;
            }
            return re;
        }
        #endregion
        #region =====[ 델리게이트 ]========================================================
        /// <summary>
        /// Has the same signature as SetValue(DependencyProperty, object), so the progress bar's
        /// SetValue can be called through the Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        #endregion

        /// <summary>
        /// Opens the category search popup, owned by this window's owner. On OK, Code2_Sub_Result
        /// becomes the product combo's selected value, which SaveData then uses as a code2 prefix.
        /// </summary>
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow wnd = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            wnd.Owner = this.Owner;

            if (wnd.ShowDialog() == true)
            {
                cmbProduct.SelectedValue = wnd.Code2_Sub_Result;
            }
        }
    }
}
