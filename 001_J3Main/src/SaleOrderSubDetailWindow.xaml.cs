/*
 * Shows the delivery and cancel entries recorded against one sale order detail line, identified by
 * a master number and a detail sequence. On load it reads that detail row to show the product,
 * price and ordered quantity. After rendering it fills the grid from the sub-detail table, joined
 * to the code dictionary for deal type names. Adding opens a delivery dialog and pulls only the
 * new row back into the grid, while deleting removes the row in the database and then in the local
 * table. Both recompute the delivered, cancelled and remaining quantities from the grid data, and
 * on close DialogResult reports whether anything changed.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjWpfForms;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SaleOrderSubDetailWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleOrderSubDetailWindow : Window
    {
        private DbObject.SaleOrderSubDetTable m_dbObject;
        private DbObject.SaleOrderMstTable m_dbOrderMst;
        private DbObject.SaleOrderDetTable m_dbOrderDet;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Set by a successful add or delete and copied into DialogResult while closing, so the
        /// caller's ShowDialog returns true only when entries changed.
        /// </summary>
        private bool m_isDataModified;
        private BizMode m_bizMode;
        /// <summary>
        /// m_midx and m_seq together pick the order detail line, and every query in this window
        /// filters on both.
        /// </summary>
        int m_midx;
        int m_seq;

        /// <summary>
        /// Ordered quantity of the detail line: the ceiling checked before and after each add, and
        /// the base for the remaining quantity.
        /// </summary>
        double m_ordQty;



        public SaleOrderSubDetailWindow(BizMode _bizMode, int _midx, int _seq)
        {
            InitializeComponent();
            m_bizMode = _bizMode;
            m_midx = _midx;
            m_seq = _seq;

            m_dbObject = new DbObject.SaleOrderSubDetTable(GVar.Db, _bizMode);
            m_dbOrderMst = new DbObject.SaleOrderMstTable(GVar.Db, m_bizMode);
            m_dbOrderDet = new DbObject.SaleOrderDetTable(GVar.Db, m_bizMode);

            // The config key joins the type name and the business mode, so each mode keeps its own
            // form and grid settings.
            m_cfgForm = GMod.GetUserConfig(GetType().Name + "_" + _bizMode);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading fails when the common setup fails or the detail row is missing, and the
            // window then closes.
            if (!InitControls())
                this.Close();
        }


        private bool InitControls()
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm)) return false;
            InitSpread();

            if (!RefreshOrderInfo()) return false;

            return true;
        }


        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this);

            // 콤보상자 설정
            this.cmbColDataCreator.ItemsSource = DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);
            this.cmbColDataUpdater.ItemsSource = DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // Quantities in the grid use the configured number of decimals for quantities.
            dataGrid1.SetColumnTypeNumber("dealqty", GVar.ConfigDB.OptQtyDecNum);
        }


        private bool RefreshOrderInfo()
        {
            DataRow dr;

            StringBuilder sb = new StringBuilder();
            sb.Append("select s.*");
            sb.AppendFormat(" from {0} s", m_dbOrderDet.TableName);
            sb.AppendFormat(" where s.midx={0} and s.seq={1}", m_midx, m_seq);

            dr = GVar.Db.GetDataRow(sb.ToString());
            if (dr == null)
            {
                MessageBox.Show(string.Format("주문 디테일 자료를 찾을 수 없습니다.\n마스터번호:{0}, 디테일번호:{1}", m_midx, m_seq));
                return false;
            }

            lblOrder_ProdName.Content = dr["pname"];
            lblOrder_ProdNorm.Content = dr["pnorm"];
            lblOrder_Price.Content = ControlsUtil.GetNumComma(dr["price"]);
            lblOrder_Total.Content = ControlsUtil.GetNumComma(dr["tot_amt"]);
            lblOrder_Remarks.Content = dr["remarks"];

            // The qty column must hold a non-null double, or this unboxing cast throws.
            m_ordQty = (double)dr["qty"];
            lblOrder_OrderQty.Content = ControlsUtil.GetNumComma(m_ordQty);
            lblOrder_DeliveryQty.Content = ControlsUtil.GetNumComma(dr["delivery_qty"]);
            lblOrder_CancelQty.Content = ControlsUtil.GetNumComma(dr["cancel_qty"]);
            // The first display uses the stored total, for example qty 100 and out_tot_qty 30 show
            // 70; after an add or delete, RefreshSumQty overwrites these labels with sums from the
            // grid rows.
            lblOrder_RemainderQty.Content = ControlsUtil.GetNumComma(m_ordQty - (double)dr["out_tot_qty"]);

            return true;
        }





        private void RefreshSumQty()
        {
            double ordqty = 0, outqty = 0, cancelqty = 0;
            object _retval;

            // An empty table makes SUM return DBNull, so every total stays 0 and the remainder
            // equals the ordered quantity. Otherwise dealtype 0 counts as delivery and 1 as
            // cancel, and both reduce the remainder: with order 100, a 40 delivery and a 10 cancel
            // give 40, 10 and 50.
            _retval = m_dtTable.Compute("SUM(dealqty)", "");
            if (_retval != DBNull.Value)
            {
                ordqty = (double)_retval;

                _retval = m_dtTable.Compute("SUM(dealqty)", "dealtype = 0");
                if (_retval != DBNull.Value)
                    outqty = (double)_retval;

                _retval = m_dtTable.Compute("SUM(dealqty)", "dealtype = 1");
                if (_retval != DBNull.Value)
                    cancelqty = (double)_retval;
            }

            lblOrder_DeliveryQty.Content = ControlsUtil.GetNumComma(outqty);
            lblOrder_CancelQty.Content = ControlsUtil.GetNumComma(cancelqty);
            lblOrder_RemainderQty.Content = ControlsUtil.GetNumComma(m_ordQty - ordqty);
        }


        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The grid is filled only after rendering, and with no entries yet the add dialog
            // opens at once.
            RefreshSheet();

            if (m_dtTable.Rows.Count == 0)
                ControlsUtil.PerformClick(this.btnAdd);
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();

            DialogResult = m_isDataModified;
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Each shortcut fires only without modifiers: F2 add, F4 delete, F5 reload, F7
                    // print, F8 Excel, Escape close.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;

                    ControlsUtil.PerformClick(this.btnAdd);

                    e.Handled = true;
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;

                    ControlsUtil.PerformClick(this.btnDel);

                    e.Handled = true;
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;

                    RefreshSheet();

                    e.Handled = true;
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;

                    ControlsUtil.PerformClick(this.btnPrint);

                    e.Handled = true;
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;

                    ControlsUtil.PerformClick(this.btnExcel);

                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;

                    ControlsUtil.PerformClick(this.btnClose);

                    e.Handled = true;
                    break;
            }
        }





        void RefreshSheet()
        {
            string sSql;

            // SQL문 작성
            sSql = GetSqlSelect();
            // The integer keys are formatted straight into the SQL text, and rows are ordered by
            // subseq.
            sSql += string.Format(" WHERE a.midx = {0} AND a.seq = {1}", m_midx, m_seq);
            sSql += " ORDER BY a.subseq";

            // 기존 자료 초기화
            if (m_dtTable != null) m_dtTable.Dispose();

            // 새로운 자료 가져옴
            m_dtTable = GVar.Db.GetDataTable(sSql, true, false);
            // The loaded table holds one midx and seq only, so subseq alone is unique within it
            // and serves as the key.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "subseq" });

            this.dataGrid1.ItemsSource = m_dtTable;
        }





        string GetSqlSelect()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("SELECT a.*, b.name AS dealtype_name FROM {0} AS a", m_dbObject.TableName);
            // Being an inner join, rows whose dealtype has no entry in dictionary category 17 are
            // left out of the grid.
            sb.Append(" INNER JOIN code_dictionary AS b ON (a.dealtype = b.code AND b.cate_code = 17)");
            return sb.ToString();
        }


        /// <summary>
        /// Re-reads one sub-detail row by subseq and merges it into the local table instead of
        /// reloading everything. If the row is not found it returns early and the totals are not
        /// recomputed.
        /// </summary>
        void RefreshSheetRow(int _subseq, SaveMode _savemode)
        {
            DataRow dr;
            string sWhere;
            string sSql;

            // SQL문 작성
            sWhere = string.Format("{0} WHERE a.midx = {1} AND a.seq = {2} AND a.subseq = {3}", GetSqlSelect(), m_midx, m_seq, _subseq);
            sSql = sWhere;

            // 변경된 Row 정보 가져옴
            dr = GVar.Db.GetDataRow(sSql);
            if (dr == null) return;

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    m_dtTable.ImportRow(dr);
                    // ImportRow appends at the end of Rows, so the last list index is the new row
                    // and gets selected.
                    this.dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    break;
                case SaveMode.EDIT:
                    GVar.Db.DataRowOverwrite(dr, m_dtTable);
                    break;
            }

            RefreshSumQty();
        }





        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adding is refused once the sum of all entries, cancels included, reaches the ordered
            // quantity; for example, entries summing 100 against an order of 100 block it. An
            // empty table sums to DBNull and allows adding.
            object ordQty = m_dtTable.Compute("SUM(dealqty)", "");
            if (ordQty != DBNull.Value && m_ordQty <= (double)ordQty)
            {
                MjLib.MsgBox.ShowInformation("주문수량만큼 납품처리가 완료되어 더이상 처리내역을 [추가]할 수 없습니다.", "");
                return;
            }

            var dlg = new SaleOrderSaveDeliveryDialog(m_bizMode, m_midx, m_seq) { Owner = this };
            if (dlg.ShowDialog() == true)
            {
                this.m_isDataModified = true;

                // The dialog reports the subseq it saved, so only that row is fetched.
                int _Idx = dlg.SubDetailSeq;
                this.RefreshSheetRow(_Idx, SaveMode.ADDNEW);

                // When the new total reaches the ordered quantity, the window closes itself, since
                // no further entry could be added.
                if (m_ordQty <= (double)m_dtTable.Compute("SUM(dealqty)", ""))
                {
                    this.Close();
                    return;
                }
            }
        }


        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            DataDelete(this.dataGrid1.View.FocusedRowHandle);
        }





        /// <summary>
        /// DataGrid 특정행을 삭제하는 함수
        /// </summary>
        /// <param name="_rowHandle">삭제할 Row Handle</param>
        /// <returns>성공여부</returns>
        bool DataDelete(int _rowHandle)
        {
            // A negative row handle, meaning no focused row, yields a null key.
            if (GetRowKey(_rowHandle) == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            if (MjLib.MsgBox.ShowYesNo(J3Main.Properties.Resources.MSG_DEL_YN, "납품 처리내역 삭제") == MessageBoxResult.No)
                return false;

            string _strKey = GetRowKey(_rowHandle);
            // When the database delete fails, it returns false without a message and without
            // touching the local table or the flag.
            if (!m_dbObject.DeleteRow(m_midx.ToString(), m_seq.ToString(), _strKey, false))
            {
                return false;
            }

            m_isDataModified = true;
            FloatMsg.Show(J3Main.Properties.Resources.MSG_DEL_SUCC, this);

            // GridRow 에서 Row Delete
            GVar.Db.DataRowDelete(m_dtTable, _strKey);
            this.dataGrid1.View.Focus();

            RefreshSumQty();

            return true;
        }


        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var content = new MjWpfControls.MjDataGridPrintContent();
            content.Header.Title = Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;

            this.dataGrid1.PrintDialog(content);
        }


        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        /// <summary>
        /// Reads the subseq-level key field of the row under the given handle as text, or returns
        /// null when the handle is negative.
        /// </summary>
        string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0) return null;

            var rv = this.dataGrid1.GetRow(_rowHandle) as DataRowView;
            return rv.Row[m_dbObject.KeyField3].ToString();
        }


        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
        }
    }

}
