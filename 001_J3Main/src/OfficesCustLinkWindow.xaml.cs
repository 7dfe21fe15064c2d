/*
 * Manages the ocustlink rows that link the office chosen in cmbOffice to a customer for each other
 * office. The grid lists every other office, with the customer currently linked from the chosen
 * office. Setup runs in stages: the constructor loads saved settings, Window_Loaded fills the
 * combo and styles the grid, and Window_ContentRendered checks INPUT permission before the first
 * load. Editing the cname cell opens a customer search. The chosen customer's codes go into the
 * row, and the value change then inserts or updates the link. Delete removes the links for the
 * selected rows, and every change of office reloads the grid.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;

namespace J3Main
{
    /// <summary>
    /// OfficesCustLinkWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OfficesCustLinkWindow: Window, IComponentConnector
    {
        /// <summary>
        /// Form settings are looked up by this window's type name, and grid settings by the form
        /// settings' ID, so both are ready before the window loads.
        /// </summary>
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Office code from cmbOffice, set in InitControls and on every office change; it is passed
        /// to the customer search as its Ocode.
        /// </summary>
        private int m_Ocode = 0;
        /// <summary>
        /// Current grid source; RefreshSheet disposes it and replaces it with a fresh query result.
        /// </summary>
        private DataTable m_dtTable;

        public OfficesCustLinkWindow()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

        }        

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!InitControls())
            {
                Close();
            }

            InitSpread();
        }

        private bool InitControls()
        {
            if(GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                return false;
            }
            
            //거래처 지점
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            // The combo is preselected to the logged-in user's office. The parse throws if no item
            // is selected.
            m_Ocode = Int32.Parse(cmbOffice.SelectedValue.ToString());


            return true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first data load waits until the INPUT permission check passes; without
            // permission the window closes without querying.
            if(!GVar.Auth.CheckAuth("OfficesManageUC", AuthorityType.INPUT, false, true, true))
            {
                Close();
                return;
            }

            RefreshSheet();
        }

        void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this);
        }       

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// Returns every office except the selected one, left joined to its link from the selected
        /// office. Unlinked offices get null ocode_to, ccode, ccode1 and cname. Example: selected
        /// office 1, offices 1, 2 and 3, and a link 1→2 to customer 10 give two rows: office 2 with
        /// customer 10, and office 3 with nulls.
        /// </summary>
        private string GetSqlSelect()
        {
            string sqlSearch = String.Empty;
            sqlSearch = "SELECT a.code AS ocode, a.comp_name, d.ocode_to, d.ccode, d.code1 AS ccode1, d.comp_name AS cname";
            sqlSearch += " FROM offices AS a";
            sqlSearch += " LEFT JOIN (SELECT b.ocode_to, b.ccode, c.comp_name, b.ocode_from, c.code1";
            // The ocode_from filter sits inside the join, not the WHERE clause, so links from
            // other offices never attach while the outer join still keeps every other office.
            sqlSearch += " FROM ocustlink as b INNER JOIN customers AS c ON (b.ccode = c.code and b.ocode_from = " + cmbOffice.SelectedValue.ToString() + ")) AS d";
            sqlSearch += " ON a.code = d.ocode_to";
            sqlSearch += " WHERE a.code <> " + cmbOffice.SelectedValue.ToString();

            return sqlSearch;
        }

        private void RefreshSheet()
        {            
            string sqlSearch = this.GetSqlSelect();

            // The ordering is appended here, so GetSqlSelect returns only the select, from, join
            // and where parts.
            sqlSearch += " ORDER BY a.code";

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(sqlSearch);

            dataGrid1.ItemsSource = m_dtTable;

            // With no rows, only a message is shown and focus is not moved into the grid.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
                return;
            }

            this.dataGrid1.View.Focus();
            // Starts the cursor on the first column IsTabStopColumn accepts, which is cname.
            dataGrid1.CurrentColumn = dataGrid1.GetFirstTabColumn(IsTabStopColumn);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns false when the user answers No. Otherwise it deletes the link from the selected
        /// office to each selected row's office. It stops with false at the first delete that
        /// reports no affected rows, for example a selected office with no link.
        /// </summary>
        private bool DataDelete()
        {
            bool bOK = true;
            string sqlDelete = String.Empty;

            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "연결 해제") == MessageBoxResult.No)
            {
                return false;
            }
                        
            // Progress total equals the number of selected rows; Increase is called once per row
            // before its delete.
            double total = double.Parse(dataGrid1.SelectedItems.Count.ToString());

            var progressDialog = new ProgressDialog();
            progressDialog.Show(this.Owner, "사업장-거래처 지정 해제중...", total);

            foreach (DataRowView selectItem in dataGrid1.SelectedItems)
            {
                sqlDelete = "DELETE FROM ocustlink WHERE ocode_from = " + cmbOffice.SelectedValue + " AND ocode_to = " + selectItem["ocode"];

                progressDialog.Increase();

                if (GVar.Db.ExecuteNonQuery(sqlDelete) <= 0)
                {
                    Cursor = Cursors.Arrow;
                    progressDialog.Close();
                    bOK = false;
                    break;
                }
            }

            progressDialog.Close();

            return bOK;
        }

        /// <summary>
        /// Needs DEL permission and at least one selected row. The grid is reloaded after the
        /// delete whether or not it succeeded.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            //권한 체크
            if (!GVar.Auth.CheckAuth("OfficesManageUC", AuthorityType.DEL, false, true, true))
            {
                return;
            }

            if (dataGrid1.SelectedItems.Count == 0)
            {
                MessageBox.Show("선택된 내역이 없습니다.");
                return;
            }

            Cursor = Cursors.Wait;

            if (DataDelete())
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            }
            
            Cursor = Cursors.Arrow;            
            RefreshSheet();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No removed item means this is the combo's first fill, whose data ContentRendered
            // already loads.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            m_Ocode = Int32.Parse(cmbOffice.SelectedValue.ToString());
            RefreshSheet();
        }


        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // Grid events fired while the window is still initializing are ignored.
            if (this.IsInitialized == false)
            {
                return;
            }

            //엔터키 처리용
            if(!Keyboard.IsKeyDown(Key.Return) && !dataGrid1.IsEnterKeyPressed)
            {
                return;
            }

            if (IsTabStopColumn(e.NewColumn.FieldName) == false)
            {                
                // Enter passes over columns that are not tab stops, so it keeps moving until it
                // reaches cname.
                this.dataview.MoveNextCell();
            }
        }

        /// <summary>
        /// cname is the only column that counts as a tab stop.
        /// </summary>
        private bool IsTabStopColumn(string _fieldName)
        {
            bool result =
                            _fieldName == "cname"
                            ;
            
            return result;
        }

        /// <summary>
        /// Opens the customer search seeded with the typed text, limited to m_Ocode and allowing
        /// new customers. A pick writes ccode1 and ccode into the row and shows comp_name in the
        /// editor, which then fires Grid_CellValueChanged to save. If nothing is picked, the editor
        /// is hidden.
        /// </summary>
        private void GridColumn_CName_Validate(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            DataRowView row = (DataRowView)e.Row;

            CustomersFindWindow.Params param = new CustomersFindWindow.Params(e.Value == null ? String.Empty : e.Value.ToString());
            param.Ocode = m_Ocode;
            param.IsAllowAddNew = true;

            IFindBox findBox = new CustomersTable.DataFind();
            DataRow res = TableBase.ShowFindWindow(findBox, param, Window.GetWindow(this));

            if (res != null)
            {
                row["ccode1"] = res["code1"];
                row["ccode"] = res["code"];
                this.dataGrid1.View.ActiveEditor.EditValue = res["comp_name"];
            }
            else
            {
                dataGrid1.View.HideEditor();
            }
        }

        private void tableView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            if (this.dataGrid1.View.ActiveEditor == null)
            {
                return;
            }

            string[] specifiedColName = {"cname"};
            // Only the cname column gets this Enter handling.
            if (!specifiedColName.Contains(dataGrid1.CurrentColumn.FieldName))
            {
                return;
            }

            string currentColValue = String.Empty;
            string currentEditorValue = String.Empty;

            if (dataGrid1.GetFocusedValue() != null)
            {
                currentColValue = dataGrid1.GetFocusedValue().ToString();
            }

            if (this.dataGrid1.View.ActiveEditor != null
                && dataGrid1.View.ActiveEditor.EditValue != null)
            {
                currentEditorValue = dataGrid1.View.ActiveEditor.EditValue.ToString();
            }

            // When both the stored cell value and the editor text are empty, the editor value is
            // set to 1 and then back to empty. The editor ends up empty but has still gone through
            // two value changes.
            if (currentColValue == String.Empty && currentEditorValue == String.Empty)
            {
                dataGrid1.View.ActiveEditor.EditValue = 1;
                dataGrid1.View.ActiveEditor.EditValue = String.Empty;
            }
        }

        //row 값이 변경된 경우
        private void Grid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.OldValue == e.Value)
                return;

            DataRow dt = ((DataRowView)e.Row).Row;

            int sel = dataGrid1.GetListIndexByRowHandle(e.RowHandle);


            // Only cname changes are saved. A success or failure message follows each save.
            if (e.Column.FieldName == "cname")
            {
                if (RecSave(dt))
                {
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC);
                }
                else
                {
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL);
                }
            }
            return;
        }

        //데이터 추가 또는 업데이트
        private bool RecSave(DataRow dt)
        {
            string sqlStatement = String.Empty;

            if ((dt["ccode"].ToString().Equals("") || dt["ccode"].ToString().Equals("0")))
            {
                return false;
            }

             // ocustlink에 입력된건지 확인
            int nrow = GVar.Db.GetRowCount("ocustlink"
                                            , " ocode_from=" + cmbOffice.SelectedValue
                                            + " AND ocode_to = " + dt["ocode"]);

            if (nrow <= 0)
            {
                sqlStatement = String.Empty;
                sqlStatement = "INSERT INTO ocustlink";
                sqlStatement += "(ocode_from, ocode_to, ccode, data_created, data_creator, data_updated, data_updater) VALUES (";
                sqlStatement += cmbOffice.SelectedValue;
                sqlStatement += "," + dt["ocode"];
                sqlStatement += "," + dt["ccode"];
                sqlStatement += ", NOW()";
                sqlStatement += "," + GVar.LoginUser.UserCode;
                sqlStatement += ", NOW()";
                sqlStatement += "," + GVar.LoginUser.UserCode;
                sqlStatement += ")";
            }
            else
            {
                sqlStatement = String.Empty;
                sqlStatement = "UPDATE ocustlink SET";
                sqlStatement += " ccode = " + dt["ccode"];
                sqlStatement += ", data_updated = NOW()";
                sqlStatement += ", data_updater = " + GVar.LoginUser.UserCode;
                sqlStatement += " WHERE ocode_from = " + cmbOffice.SelectedValue;
                sqlStatement += " AND ocode_to = " + dt["ocode"];
            }

            // Any statement that reports zero affected rows counts as a failure.
            if (GVar.Db.ExecuteNonQuery(sqlStatement) <= 0)
            {                
                return false;
            }

            return true;
        }
    }
}
