/*
 * Creates or edits one product category, held as row 0 of m_dtTable. For an edit, the table loaded
 * for Code must have a row, and the level, parent code and name path boxes are filled from it. For
 * a new category the caller must fill those boxes first; a fresh row then gets the next code2 for
 * that level and parent, plus the category names split from the path. The user changes only name
 * and remarks, which AssignData copies into the row. A successful save returns the row's code
 * through Code and closes with true.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using MjLib;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 상품분류 등록/수정 (product_category). 새 분류는 부른 화면이 채운 단계(txtLv), 상위 분류 코드(txtParent_code),
    /// 상위 분류 경로(txtNamePath_Save, "대분류" 또는 "대분류>중분류")로 만든다. 경로의 이름이 cate1_name, cate2_name 이 된다.
    /// </summary>
    public partial class ProductCategorySaveWindow : Window
    {
        private ProductCategoryTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        public string Code { get; set; }

        public ProductCategorySaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new ProductCategoryTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // Code stays "-1" until a save succeeds, unless the caller sets it before the window
            // loads.
            Code = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm) || !LoadDataTable())
            {
                Close();
                return;
            }

            Title += (m_saveMode == SaveMode.ADDNEW) ? " - 『신규등록』" : " - 『수정』";
            // Row 0 is the edited category, or the new row created in LoadDataTable.
            DataRow row = m_dtTable.Rows[0];
            txtCode2.Text = row["code2"].ToString();
            txtName.Text = row["name"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth("ProductCategoryManageWindow", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // If ConfirmClosing cancels the close, the common closing step is skipped and the
            // window stays open.
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            if (e.Cancel) return;

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SaveWindowHelper.SaveKey(e, btnSave);
        }

        private bool LoadDataTable()
        {
            m_dtTable = m_dbObject.GetDataTable(Code);
            if (m_dtTable == null)
                return false;

            if (m_saveMode == SaveMode.EDIT)
            {
                if (m_dtTable.Rows.Count == 0)
                    return false;

                DataRow edit = m_dtTable.Rows[0];
                txtLv.Text = edit["lv"].ToString();
                txtParent_code.Text = edit["parent_code"].ToString();
                // Example: cate1_name "Food" with an empty cate2_name gives "Food"; with
                // cate2_name "Snacks" it gives "Food>Snacks".
                txtNamePath_Save.Text = (edit["cate2_name"].ToString() == string.Empty)
                    ? edit["cate1_name"].ToString() : edit["cate1_name"] + ">" + edit["cate2_name"];
                return true;
            }

            int lv = int.Parse(txtLv.Text);
            // An empty parent code means no parent and is stored as 0.
            int parentCode = (txtParent_code.Text == string.Empty) ? 0 : int.Parse(txtParent_code.Text);
            string code2 = m_dbObject.GetNewCode2(lv, parentCode);
            // A null code2 makes loading fail, and Window_Loaded then closes the window.
            if (code2 == null)
                return false;

            // Example: "Food > Snacks" splits into "Food " and " Snacks", which are trimmed to
            // cate1_name "Food" and cate2_name "Snacks". RemoveEmptyEntries drops the empty
            // pieces, so an empty path leaves both names empty.
            string[] path = txtNamePath_Save.Text.Split(new[] { '>' }, StringSplitOptions.RemoveEmptyEntries);
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["lv"] = lv;
            row["parent_code"] = parentCode;
            row["code2"] = code2;
            row["cate1_name"] = (path.Length > 0) ? path[0].Trim() : string.Empty;
            row["cate2_name"] = (path.Length > 1) ? path[1].Trim() : string.Empty;
            // AcceptChanges makes the prefilled values the row's baseline, so only the user's name
            // and remarks edits count as changes.
            row.AcceptChanges();
            return true;
        }

        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            TableBase.ChangedAssign(row, "name", txtName.Text);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;

            // After the save, Code is read back from the row and handed to the caller through the
            // property.
            Code = row["code"].ToString();
            DialogResult = true;
        }
    }
}
