/*
 * This window writes one discount value into SPECIAL_DC for every pairing of matching customers
 * and products, in the current business mode and office. On load it runs the common window setup
 * and loads the SPECIAL_DC column layout into a one-row scratch table. It also fills the
 * customer-category and product-category combo boxes and reads two office product-filter settings.
 * On save it validates and confirms the input, queries the matching customers and products, then
 * loops over each pair. Save_type sets m_nidx, AssignData fills the scratch row, and DbInsert or
 * DbUpdate writes it. m_BizType and m_OfficeCode are public and shape the customer finder and
 * every query.
 */
using MjLib;
using MjWpfForms;
using MjWpfControls;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using J3Main.DbObject;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class SpecialDcBatchWindow : Window
    {
        /// <summary>
        /// Has the same signature as DependencyObject.SetValue, so progressBar1.SetValue can be
        /// invoked through the Dispatcher during the save loop.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);

        /// <summary>
        /// BUY or SALE; picks the background and title suffix, the customer finder mode, the
        /// customer biztype filter and the biztype stored in each written row.
        /// </summary>
        public BizMode m_BizType
        {
            get;
            set;
        }
        /// <summary>
        /// Office code used as the customer ocode filter, the product_d ocode filter and the
        /// optional office category join.
        /// </summary>
        public int m_OfficeCode
        {
            get;
            set;
        }
        /// <summary>
        /// Table helper whose batch insert and update methods write the scratch row.
        /// </summary>
        SpecialDcTable m_dbObject = null;
        IConfigManager m_cfgForm = null;
        /// <summary>
        /// Holds the SPECIAL_DC layout from LoadDataTable; after GetNewRow the code always works on
        /// Rows[0], which is reused as a scratch row for every pair.
        /// </summary>
        DataTable m_dtTable;

        /// <summary>
        /// Set for each pair in SaveData before AssignData; ADDNEW makes nidx DBNull, EDIT makes it
        /// m_nidx.
        /// </summary>
        public SaveMode m_SaveMode;

        /// <summary>
        /// Set by Save_type to the nidx of the existing row for the current pair, or -1 when there
        /// is none.
        /// </summary>
        int m_nidx;

        /// <summary>
        /// Read from configuration at load; when true, SaveData adds hidden = 0 to the product
        /// query.
        /// </summary>
        bool m_bOfficeProdView;
        /// <summary>
        /// When true, SaveData may join office_x_product_category to limit products to the office's
        /// categories.
        /// </summary>
        bool m_bOfficePCategoryView;

        public SpecialDcBatchWindow()
        {
            InitializeComponent();

            // The configuration is keyed by this window's type name and passed to the common load
            // and close helpers.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_dbObject = new SpecialDcTable(GVar.Db);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close(); return;
            }

            // A null schema table leaves no row to fill, so the window closes instead.
            if (!LoadDataTable())
            {
                this.Close(); return;
            }

            // 배경색이 있으면 다시 세팅해줌.
            switch (m_BizType)
            {
                case BizMode.BUY:
                    Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    this.Title += " - 『매입』";
                    break;
                case BizMode.SALE:
                    Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                    this.Title += " - 『매출』";
                    break;
            }

            // 폼 초기화.
            CustomersFindWindow.Params param = new CustomersFindWindow.Params("");
            param.Ocode = m_OfficeCode;
            param.BizMode = m_BizType;
            this.fbCustomers.Parms = param;

            // From here on AssignData, DbInsert and DbUpdate index m_dtTable.Rows[0], so they rely
            // on the row obtained here.
            m_dbObject.GetNewRow(m_dtTable);

            // In btnSave_Click and SaveData, a selected value of 0 in any of these three combos
            // means no filter on that category.
            Modules.FillComboBoxUtil.Fill(this.cmbCustCateCode, J3Main.DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category"), Modules.FillComboBoxUtil.TopItemType.NONE, null);
            Modules.FillComboBoxUtil.Fill(this.cmbCustCate2Code, J3Main.DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category2"), Modules.FillComboBoxUtil.TopItemType.NONE, null);
            Modules.FillComboBoxUtil.Fill(this.cmbCustCate3Code, J3Main.DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category3"), Modules.FillComboBoxUtil.TopItemType.NONE, null);

            // The manual top item is skipped by SaveData, which filters only when SelectedIndex >
            // 0; btnSave_Click treats a value of -1 as no category chosen.
            Modules.FillComboBoxUtil.Fill(this.cmbProduct, J3Main.DbObject.ProductCategoryTable.GetFillComboBoxData(true, -1), "[선택]", Modules.FillComboBoxUtil.TopItemType.MANUAL);

            // bool.Parse throws unless the stored text is True or False, in any case; a missing
            // setting defaults to False.
            m_bOfficeProdView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", "False", false));
            m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False", false));
        }

        

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2 with no modifier keys clicks Save; marking it handled keeps the key from reaching
            // the focused control.
            if(e.Key == Key.F2)
            {
                if( e.KeyboardDevice.Modifiers == 0)
                { 
                    Modules.ControlsUtil.PerformClick(this.btnSave);
                    e.Handled = true;
                }
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stores the window configuration through the helper used at load.
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        bool LoadDataTable()
        {
            // The filter nidx = -1 is used to fetch the column layout of SPECIAL_DC for the
            // scratch row.
            string strQuery = "SELECT nidx, pcode, biztype, ccode, dc, data_created, data_creator, data_updated, data_updater FROM SPECIAL_DC where nidx = -1";
            m_dtTable = GVar.Db.GetDataTable(strQuery, true, false);
            if(m_dtTable == null)
            {
                return false;
            }
            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Needs a customer code or at least one nonzero customer category; any one of them is
            // enough.
            if (fbCustomers.Code == "" && int.Parse(this.cmbCustCateCode.SelectedValue.ToString()) == 0 && int.Parse(this.cmbCustCate2Code.SelectedValue.ToString()) == 0 && int.Parse(this.cmbCustCate3Code.SelectedValue.ToString()) == 0)
            {
                MessageBox.Show("거래처가 입력되지 않았습니다.\n거래처 또는 거래처그룹을 입력하세요.", "확인");
                return;
            }
            // Needs a product code or a product category whose value is not -1.
            if (fbProduct.Code == "" && int.Parse(this.cmbProduct.SelectedValue.ToString()) == -1)
            {
                MessageBox.Show("상품이 입력되지 않았습니다.\n상품 또는 상품분류을 입력하세요.", "확인");
                return;
            }

            if(txtDc.Value == 0)
            {
                // A zero discount needs an extra confirmation, with No as the default button.
                MessageBoxResult result = MessageBox.Show("할인을 정말 0으로 수정하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if(result == MessageBoxResult.No)
                {
                    return;
                }
            }

            MessageBoxResult saveResult = MessageBox.Show("정말 저장하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if(saveResult == MessageBoxResult.Yes )
            {
                // SaveData runs on the UI thread, so the wait cursor stays until every pair is
                // written.
                this.Cursor = Cursors.Wait;
                SaveData();
                this.Cursor = Cursors.Arrow;
            }
        }

        void SaveData()
        {
            string strQuery = " SELECT CODE ";
            strQuery += " FROM CUSTOMERS ";
            strQuery += " WHERE  ";
            // Customers with biztype 2 are included in either mode, next to those whose biztype
            // equals the current mode.
            strQuery += " (biztype = 2 OR biztype = " + ((int)(m_BizType)).ToString() + ") ";

            if (fbCustomers.Code != "")
            {
                strQuery += " and code = " + int.Parse(fbCustomers.Code);
            }

            strQuery += " and ocode = " + m_OfficeCode;
            // The set filters are ANDed; with no code and only category 1 set to 3, every customer
            // of the office with cust_cate_code 3 in this mode is returned.
            if (int.Parse(this.cmbCustCateCode.SelectedValue.ToString()) != 0)
            {
                strQuery += " and cust_cate_code = " + int.Parse(this.cmbCustCateCode.SelectedValue.ToString());
            }
            if (int.Parse(this.cmbCustCate2Code.SelectedValue.ToString()) != 0)
            {
                strQuery += " and cust_cate2_code = " + int.Parse(this.cmbCustCate2Code.SelectedValue.ToString());
            }
            if (int.Parse(this.cmbCustCate3Code.SelectedValue.ToString()) != 0)
            {
                strQuery += " and cust_cate3_code = " + int.Parse(this.cmbCustCate3Code.SelectedValue.ToString());
            }

            DataTable dt_Customer = GVar.Db.GetDataTable(strQuery, true, false);
            if (dt_Customer.Rows.Count == 0)
            {
                MessageBox.Show("조건에 해당되는 거래처가 하나도 없습니다.", "확인");
                return;
            }


            // Only products that have a product_d row for this office and a matching category are
            // returned, and code 1 is excluded.
            string strProductQuery = " SELECT a.code FROM product_m as a";
            strProductQuery += " INNER JOIN product_d as b on a.code = b.pcode ";
            strProductQuery += " INNER JOIN product_category as c on a.prod_cate_code = c.code ";
            if (m_bOfficePCategoryView)
            {
                // The office category join is added only when the setting is on and this call
                // returns true for the office.
                if (J3Main.DbObject.ProductCategoryTable.GetOfficeXProudctCateogry(m_OfficeCode))
                {
                    strProductQuery += " INNER JOIN office_x_product_category i on (i.prod_cate_code = a.prod_cate_code and i.ocode = " + m_OfficeCode + ")";
                }
            }
            strProductQuery += " where ";
            strProductQuery += " b.ocode = " + m_OfficeCode;
            strProductQuery += " AND a.code <> 1";
            if (m_bOfficeProdView)
            {
                strProductQuery += "  AND b.hidden = 0";
            }
            if (fbProduct.Code != "")
            {
                strProductQuery += " and a.code = " + GMod.ConvertToInt(fbProduct.Code);
            }
            if (this.cmbProduct.SelectedIndex > 0)
            {
                // LIKE with a trailing % matches every category whose code2 starts with the
                // selected value; single quotes are doubled to keep the literal intact.
                strProductQuery = strProductQuery + " AND c.code2 LIKE '" + this.cmbProduct.SelectedValue.ToString().Replace("'", "''") + "%'";
            }

            DataTable dt_Product = GVar.Db.GetDataTable(strProductQuery, true, false);
            if (dt_Product.Rows.Count == 0)
            {
                MessageBox.Show("조건에 해당되는 상품이 하나도 없습니다.", "확인");
                return;
            }

            int customerRowsCount = dt_Customer.Rows.Count;
            int productRowsCount = dt_Product.Rows.Count;            

            // isSuccessAll reflects only the last pair written, so isAnyFailed records whether any
            // write failed.
            bool isSuccessAll = false;
            bool isAnyFailed = false;
            int nSaveCount = 0;

            progressBar1.Minimum = 0;
            progressBar1.Value = 0;

            double index = 0;

            UpdateProgressBarDelegate updProgress = new UpdateProgressBarDelegate(progressBar1.SetValue);

            // One step per pair: 3 customers and 4 products give a maximum of 12, which index
            // reaches on the last pair.
            progressBar1.Maximum = customerRowsCount * productRowsCount;

            for (int k = 0; k < dt_Customer.Rows.Count; k++)
            {                
                DataRow drCustomer = dt_Customer.Rows[k];

                for (int j = 0; j < dt_Product.Rows.Count; j++)
                {
                    DataRow drProduct = dt_Product.Rows[j];
                    
                    index++;

                    // Invoking on the window's own dispatcher at Background priority lets queued
                    // higher-priority work such as rendering run first, so the bar repaints during
                    // the loop.
                    this.Dispatcher.Invoke(updProgress,
                        System.Windows.Threading.DispatcherPriority.Background,
                        new object[] { System.Windows.Controls.ProgressBar.ValueProperty, index });

                    // An existing row for this product, customer and mode is updated with its
                    // nidx; otherwise a new row is inserted.
                    if (!Save_type(int.Parse(drProduct["code"].ToString()), int.Parse(drCustomer["code"].ToString())))
                    {
                        m_SaveMode = SaveMode.ADDNEW;
                        if (!AssignData(int.Parse(drProduct["code"].ToString()), int.Parse(drCustomer["code"].ToString())))
                        {
                            return;
                        }
                        if (!DbInsert())
                        {
                            isSuccessAll = false;
                            isAnyFailed = true;
                            // break leaves only the product loop; the next customer is still
                            // processed, and isAnyFailed stays true.
                            break;
                        }
                        else
                        {
                            isSuccessAll = true;
                        }

                    }
                    else
                    {
                        m_SaveMode = SaveMode.EDIT;
                        if (!AssignData(int.Parse(drProduct["code"].ToString()), int.Parse(drCustomer["code"].ToString())))
                        {
                            return;
                        }
                        if (!DbUpdate())
                        {
                            isSuccessAll = false;
                            isAnyFailed = true;
                            break;
                        }
                        else
                        {
                            isSuccessAll = true;
                        }
                    }

                    nSaveCount++;
                }
            }

            // A failure anywhere shows the failure message; the saved count appears only when
            // every write succeeded.
            if (!isSuccessAll || isAnyFailed)
            {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_FAIL, this);
            }
            else
            {
                FloatMsg.Show(nSaveCount.ToString() + "건 저장되었습니다.", this);
            }

            // The bar is reset once the loop ends or breaks; an early return from the loop skips
            // this reset.
            progressBar1.Value = 0;
        }

        bool DbInsert()
        {
            // Both creator and updater are stamped for a new row.
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            if (!m_dbObject.InsertRow_Batch(m_dtTable.Rows[0], true))
            {
                return false;
            }

            return true;
        }

        bool DbUpdate()
        {            
            // Only the updater is restamped; data_creator keeps the value AssignData put there.
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

                        
            if(!m_dbObject.UpdateRow_Batch(m_dtTable.Rows[0], true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes every column of the scratch row through ChangedAssign; nidx comes from m_nidx, so
        /// Save_type must run for the same pair just before this.
        /// </summary>
        private bool AssignData(int _pcode, int _ccode)
        {
            DataRow dr = m_dtTable.Rows[0];

            if (m_SaveMode == SaveMode.ADDNEW)
            {
                
                DbObject.TableBase.ChangedAssign(dr, "nidx", System.DBNull.Value);
            }
            else
            {
                DbObject.TableBase.ChangedAssign(dr, "nidx", m_nidx);
            }


            DbObject.TableBase.ChangedAssign(dr, "pcode", _pcode);
            DbObject.TableBase.ChangedAssign(dr, "ccode", _ccode);
            DbObject.TableBase.ChangedAssign(dr, "biztype", (int)m_BizType);
            DbObject.TableBase.ChangedAssign(dr, "dc", txtDc.Value);

            DbObject.TableBase.ChangedAssign(dr, "data_creator", GVar.LoginUser.UserCode);
            DbObject.TableBase.ChangedAssign(dr, "data_updater", GVar.LoginUser.UserCode);

            return true;            
        }
        /// <summary>
        /// Returns true and sets m_nidx to the first matching row's nidx when SPECIAL_DC already
        /// has this product, mode and customer; otherwise returns false and sets m_nidx to -1.
        /// </summary>
        private bool Save_type(int _pcode, int _ccode)
        {
            bool save_type = true;
            string strQuery = " SELECT nidx ";
            strQuery += " FROM SPECIAL_DC ";
            strQuery += " WHERE  ";
            strQuery += " pcode = " + _pcode;
            strQuery += " and biztype = " + (int)m_BizType;
            strQuery += " and ccode = " + _ccode;

            DataTable tableForSpecialDc = GVar.Db.GetDataTable(strQuery, true, false);
            if (tableForSpecialDc.Rows.Count > 0)
            {
                DataRow drSpecial = tableForSpecialDc.Rows[0];
                m_nidx = int.Parse(drSpecial["nidx"].ToString());
                save_type = true;
            }
            else
            {
                save_type = false;
                m_nidx = -1;
            }

            return save_type;
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // On OK the popup's result is written to cmbProduct.SelectedValue, so the chosen
            // category is used as the product filter.
            ProductCategoryPopUpWindow wnd = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            wnd.Owner = this.Owner;
            if (wnd.ShowDialog() == true)
            {
                cmbProduct.SelectedValue = wnd.Code2_Sub_Result;

            }
        }
    }
}
