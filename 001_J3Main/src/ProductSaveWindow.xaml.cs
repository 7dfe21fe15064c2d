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
    /// 수정한 단가는 [모든 사업장에 적용](설정 chkAllOffice, 단가 변경에도 쓰임)이면 모든 사업장에 저장한다.
    /// </summary>
    public partial class ProductSaveWindow : Window
    {
        private ProductTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        public string Code { get; set; }

        public ProductSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new ProductTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, 1);
            Code = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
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
            chkAllOffice.IsChecked = m_cfgForm.GetValue("chkAllOffice", false.ToString()) != false.ToString();

            if (m_saveMode == SaveMode.ADDNEW)
            {
                DataRow row = m_dbObject.GetNewRow(m_dtTable);
                row["code1"] = m_dbObject.GetNewCode();
                row["ocode"] = 1;
                row["prod_cate_code"] = cmbProdCateCode.SelectedValue ?? DBNull.Value;
                row["prod_cate_code2"] = cmbProdCateCode2.SelectedValue ?? DBNull.Value;
                row["prod_cate_code3"] = cmbProdCateCode3.SelectedValue ?? DBNull.Value;
                row["tax_yn"] = true;
                row["stock_mng_yn"] = true;
                row.AcceptChanges();
            }

            RefreshData();
            txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth("ProductManageUC", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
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
            m_cfgForm.SetValue("chkAllOffice", (chkAllOffice.IsChecked == true).ToString());
        }

        private void RefreshData()
        {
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
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;
            if (m_saveMode == SaveMode.EDIT && chkAllOffice.IsChecked == true && !m_dbObject.UpdateProductDetTable_TotalOffice(row, true))
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            Code = row["code"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            DialogResult = true;
        }
    }
}
