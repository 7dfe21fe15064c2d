/*
 * Edits one product row and saves it. The row is either a new one built in memory or the one
 * loaded by Code. Box/boru products can be saved with it, and for new products so can the multiple
 * prices gathered in side windows. Window_Loaded loads the row and fills the controls through
 * RefreshData. AssignData copies the controls back into the row, both for the save and for the
 * check on closing. The side windows only collect data, held in m_boxWindow and the two
 * multi-price tables, until btnSave_Click writes everything in a fixed order. On success, Code
 * carries the saved product's code back to the caller.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 상품 등록/수정 (product_m, 단가 product_d). 새 상품의 단가는 모든 사업장에 들어간다.
    /// 단가는 상품관리 목록처럼 로그인 사업장의 것을 읽고 고친다.
    /// 수정한 단가는 [모든 사업장에 적용](설정 chkAllOffice, 단가 변경에도 쓰임)이면 모든 사업장에 저장한다.
    /// </summary>
    public partial class ProductSaveWindow : Window
    {
        private ProductTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;
        /// <summary>
        /// Multi-price rows entered for a new product, buy and sale. They stay null until the
        /// multi-price window has been opened.
        /// </summary>
        private DataTable m_dtTableMultiBuy;
        private DataTable m_dtTableMultiSale;
        /// <summary>
        /// The box/boru window last closed with OK; its tables and checkboxes are read only at save
        /// time.
        /// </summary>
        private ProductBoxSaveWindow m_boxWindow;

        public string Code { get; set; }

        public ProductSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new ProductTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The default used in ADDNEW mode; the edit caller sets Code before showing the
            // window.
            Code = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Closes when the common setup fails, when the table cannot be loaded, or when an EDIT
            // finds no row for Code.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm) || !m_dbObject.LoadDataTable(out m_dtTable, Code)
                || (m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0))
            {
                Close();
                return;
            }

            Title += (m_saveMode == SaveMode.ADDNEW) ? " - 『신규등록』" : " - 『수정』";
            FillComboBoxUtil.Fill(cmbProdCateCode, ProductTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE);
            FillComboBoxUtil.Fill(cmbProdCateCode2, ProductCategoryGroupTable.GetFillComboBoxData(ProductCategoryGroupTable.TableGubunType.PRODUCT_CATEGORY2), FillComboBoxUtil.TopItemType.NONE);
            FillComboBoxUtil.Fill(cmbProdCateCode3, ProductCategoryGroupTable.GetFillComboBoxData(ProductCategoryGroupTable.TableGubunType.PRODUCT_CATEGORY3), FillComboBoxUtil.TopItemType.NONE);
            // Stored as "True"/"False"; any stored value other than "False" counts as checked.
            chkAllOffice.IsChecked = m_cfgForm.GetValue("chkAllOffice", false.ToString()) != false.ToString();
            // The box button appears only when the box-management option is on; otherwise
            // m_boxWindow stays null and SaveBoxProducts does nothing.
            btnBox.Visibility = GVar.ConfigDB.AddonBoxManage2 ? Visibility.Visible : Visibility.Collapsed;

            if (m_saveMode == SaveMode.ADDNEW)
            {
                // A new row starts with a new code1 and the login office. It takes the categories
                // selected in the three combos, or DBNull when none is selected. Tax and stock
                // management start switched on.
                DataRow row = m_dbObject.GetNewRow(m_dtTable);
                row["code1"] = m_dbObject.GetNewCode();
                row["ocode"] = GVar.LoginUser.OfficeCode;
                row["prod_cate_code"] = cmbProdCateCode.SelectedValue ?? DBNull.Value;
                row["prod_cate_code2"] = cmbProdCateCode2.SelectedValue ?? DBNull.Value;
                row["prod_cate_code3"] = cmbProdCateCode3.SelectedValue ?? DBNull.Value;
                row["tax_yn"] = true;
                row["stock_mng_yn"] = true;
                // AcceptChanges makes these defaults the row's unchanged state, so only what the
                // user changes afterwards counts as an edit.
                row.AcceptChanges();
            }

            RefreshData();
            txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The input right is checked under the product management screen's name, not this
            // window's.
            if (!GVar.Auth.CheckAuth("ProductManageUC", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ConfirmClosing is given AssignData to copy the controls into the row. If it sets
            // Cancel, the window stays open and its config is not saved.
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            if (e.Cancel) return;

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SaveWindowHelper.SaveKey(e, btnSave);
        }

        private void chkAllOffice_Click(object sender, RoutedEventArgs e)
        {
            // Saved on every click, so the choice is kept even when the window is later closed
            // without saving.
            m_cfgForm.SetValue("chkAllOffice", (chkAllOffice.IsChecked == true).ToString());
        }

        private void RefreshData()
        {
            // Only the first row is ever used; Window_Loaded makes sure one exists in EDIT mode
            // and creates it in ADDNEW mode.
            DataRow row = m_dtTable.Rows[0];
            txtCode1.Text = row["code1"].ToString();
            txtCode2.Text = row["code2"].ToString();
            txtName.Text = row["name"].ToString();
            txtNorm.Text = row["norm"].ToString();
            txtUnit.Text = row["unit"].ToString();
            cmbProdCateCode.SelectedValue = row["prod_cate_code"];
            cmbProdCateCode2.SelectedValue = row["prod_cate_code2"];
            cmbProdCateCode3.SelectedValue = row["prod_cate_code3"];
            txtPceBcode1.Text = row["pce_bcode1"].ToString();
            txtBuyprice.Text = row["buyprice"].ToString();
            txtSaleprice.Text = row["saleprice"].ToString();
            txtBaseprice.Text = row["baseprice"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            chkTaxYn.IsChecked = Convert.ToBoolean(row["tax_yn"]);
            chkStockMngYn.IsChecked = Convert.ToBoolean(row["stock_mng_yn"]);
            chkHidden.IsChecked = Convert.ToBoolean(row["hidden"]);
        }

        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            TableBase.ChangedAssign(row, "code1", txtCode1.Text);
            TableBase.ChangedAssign(row, "code2", txtCode2.Text);
            TableBase.ChangedAssign(row, "name", txtName.Text);
            TableBase.ChangedAssign(row, "norm", txtNorm.Text);
            TableBase.ChangedAssign(row, "unit", txtUnit.Text);
            TableBase.ChangedAssign(row, "prod_cate_code", cmbProdCateCode.SelectedValue);
            TableBase.ChangedAssign(row, "prod_cate_code2", cmbProdCateCode2.SelectedValue);
            TableBase.ChangedAssign(row, "prod_cate_code3", cmbProdCateCode3.SelectedValue);
            TableBase.ChangedAssign(row, "pce_bcode1", txtPceBcode1.Text);
            TableBase.ChangedAssign(row, "buyprice", txtBuyprice.Value);
            TableBase.ChangedAssign(row, "saleprice", txtSaleprice.Value);
            TableBase.ChangedAssign(row, "baseprice", txtBaseprice.Value);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "tax_yn", chkTaxYn.IsChecked == true);
            TableBase.ChangedAssign(row, "stock_mng_yn", chkStockMngYn.IsChecked == true);
            TableBase.ChangedAssign(row, "hidden", chkHidden.IsChecked == true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the save button first lets an editor that is still being typed in
            // lose focus, so its latest value is in place when AssignData reads the controls.
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            // Box and boru products are saved first because their codes and quantities are written
            // into this row, which the main save then stores. A failure here stops before the
            // product itself is saved.
            if (!SaveBoxProducts(row))
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
            // When the main save fails, nothing further is written.
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;
            // After the product is saved, EDIT with the all-offices box copies the prices to every
            // office, and ADDNEW stores the multi-prices under the new code. Example: three
            // entered buy rows with nidx other than -1 and no sale rows give three inserts. Either
            // failure shows the save-fail message and keeps the dialog open.
            if ((m_saveMode == SaveMode.EDIT && chkAllOffice.IsChecked == true && !m_dbObject.UpdateProductDetTable_TotalOffice(row, true))
                || (m_saveMode == SaveMode.ADDNEW && !SaveMultiPrices((int)row["code"])))
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            // Code now holds the saved product's code, which ProductManageUC reads after the
            // dialog returns true.
            Code = row["code"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            DialogResult = true;
        }

        /// <summary>
        /// 다중단가 : 등록된 상품은 바로 저장하는 창을, 새 상품은 입력한 단가를 기준으로 받아 두었다가 상품과 함께 저장하는 창을 연다.
        /// </summary>
        private void btnMultiPrice_Click(object sender, RoutedEventArgs e)
        {
            if (m_saveMode == SaveMode.EDIT)
            {
                MultiPriceSaveUpdateWindow update = new MultiPriceSaveUpdateWindow(BizMode.BUY) { Owner = this };
                update.fbProduct.SetTextCode(Code, txtName.Text);
                update.ShowDialog();
                return;
            }

            // Handing the earlier tables back in lets a second opening continue from what was
            // entered before.
            MultiPriceSaveWindow window = new MultiPriceSaveWindow { Owner = this, m_dtTable_Buy = m_dtTableMultiBuy, m_dtTable_Sale = m_dtTableMultiSale,
                m_dBuyPrice = (double)txtBuyprice.Value, m_dSalePrice = (double)txtSaleprice.Value, m_dBasePrice = (double)txtBaseprice.Value };
            window.ShowDialog();
            // The tables are taken back whatever the dialog result was.
            m_dtTableMultiBuy = window.m_dtTable_Buy;
            m_dtTableMultiSale = window.m_dtTable_Sale;
        }

        /// <summary>
        /// 새 상품의 다중단가 : 다중단가 창에서 입력한 행 (nidx -1 은 입력하지 않은 빈 단가)
        /// </summary>
        private bool SaveMultiPrices(int _pcode)
        {
            MultpriceTable table = new MultpriceTable(GVar.Db);
            // Buy prices are inserted before sale prices; a null table, left when the window was
            // never opened, adds nothing.
            foreach (DataTable prices in new[] { m_dtTableMultiBuy, m_dtTableMultiSale })
            {
                foreach (DataRow price in prices == null ? new DataRow[0] : prices.Select("nidx <> -1"))
                {
                    // The new product's code is written into each price row just before that row
                    // is inserted.
                    price["pcode"] = _pcode;
                    // Returns false at the first failed insert; the rows after it are not
                    // inserted.
                    if (!table.InsertRow(price)) return false;
                }
            }
            return true;
        }

        private void btnBox_Click(object sender, RoutedEventArgs e)
        {
            // The current buy and sale prices go to the box window as its base; Code is "-1" for a
            // product not yet saved.
            ProductBoxSaveWindow window = new ProductBoxSaveWindow { Owner = this, Code = Code, m_dBuyPrice = (double)txtBuyprice.Value, m_dSalePrice = (double)txtSaleprice.Value };
            // Only a window closed with true is kept; a cancelled window leaves any earlier
            // accepted one in place.
            if (window.ShowDialog() == true)
                m_boxWindow = window;
        }

        /// <summary>
        /// 박스/볼 창에서 저장하기로 한 볼·박스 상품을 저장하고, 이 상품의 boru_code/box_code 와 수량으로 잇는다.
        /// </summary>
        private bool SaveBoxProducts(DataRow _row)
        {
            if (m_boxWindow == null) return true;
            // The part name also builds the column names: "boru" gives boru_code and boru_qty,
            // "box" gives box_code and box_qty.
            foreach (string part in new[] { "boru", "box" })
            {
                bool isBoru = part == "boru";
                // A part whose save box is not ticked is skipped, and this row's link for that
                // part stays as it is.
                if ((isBoru ? m_boxWindow.chkSaveBoruYn : m_boxWindow.chkSaveBoxYn).IsChecked != true) continue;

                DataRow box = (isBoru ? m_boxWindow.m_dtTable_ProductBoru : m_boxWindow.m_dtTable_ProductBox).Rows[0];
                box["data_updater"] = GVar.LoginUser.UserCode;
                // A box row without a code is new, so it also gets the creator and is inserted; a
                // row with a code is updated. Either way the updater is the login user.
                if (box["code"] == DBNull.Value)
                {
                    box["data_creator"] = GVar.LoginUser.UserCode;
                    if (!m_dbObject.InsertRow(box, true)) return false;
                }
                else if (!m_dbObject.UpdateRow(box, true)) return false;
                // Links this product to the saved box product through the box row's code and the
                // quantity taken from the box row.
                TableBase.ChangedAssign(_row, part + "_code", box["code"]);
                TableBase.ChangedAssign(_row, part + "_qty", box[part + "_qty"]);
            }
            return true;
        }
    }
}
