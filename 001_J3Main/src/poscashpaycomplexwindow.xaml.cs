/*
 * Runs a split-payment dialog for one POS sale, identified by ResultMasterIdx, so the cashier can
 * settle it through several cash and card payments. On load it sums the sale's lines and its
 * existing receive rows into one summary row that fills the total, remaining, cash, card and
 * discount boxes, then lists the sale's receive rows in the grid. Each cash or card button opens
 * PosCashPayWindow in complex mode and, when that returns true, reloads both the summary and the
 * grid. Cancelling a grid row reverses it through the VAN window where needed, deletes it with
 * customer balance and point corrections, and patches the boxes locally. Saving, or closing the
 * window while payments exist, prints the receipt and ends with DialogResult true.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.BaseClasses;
using MjWpfForms;

namespace J3Main
{
    #region 복합결제 윈도우
    public partial class PosCashPayComPlexWindow : Window
    {
        #region [ 변수 선언 ]

        /// <summary>
        /// Used for the write-log and for deleting receive rows by nidx, both in DataDelete and in
        /// btnSave_Click for the credit row.
        /// </summary>
        private RecvPayTable m_dbObject;        // 디비오브젝트
        /// <summary>
        /// Receive rows of this sale shown in the grid; rebuilt by RefreshReceive, and rows are
        /// removed from it directly when a payment is cancelled.
        /// </summary>
        private DataTable m_dtTable;            // 입금자료
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// One-row summary built by LoadDataTable; RefreshData reads only its first row into the
        /// text boxes.
        /// </summary>
        private DataTable m_dtTableSale;
        /// <summary>
        /// Holds the single receive row being cancelled, with added vat and allot columns, so
        /// VanCommunication can hand it to the VAN window.
        /// </summary>
        private DataTable m_dtTable_M_Receipt;
        /// <summary>
        /// nidx of the zero-total receive row found by GetCreditKey; an empty string means none was
        /// found and nothing is hidden or deleted for it.
        /// </summary>
        private string m_sCreditKey;

        #endregion

        #region [ 속성 ]

        /// <summary>
        /// midx of the sale being paid; the caller must set it before the window loads, because
        /// every query here filters on it. It stays -1 if unset.
        /// </summary>
        public int ResultMasterIdx { get; set; }
        /// <summary>
        /// Passed to the child payment and VAN windows, and selects 1 rather than 0 as the second
        /// PrintRcpt argument.
        /// </summary>
        public bool m_bMisuSave { get; set; }           //외상정산여부
        /// <summary>
        /// Forwarded unchanged to PosCashPayWindow; the VAN cancel window is always given -1
        /// instead.
        /// </summary>
        public int m_iCcode { get; set; }               //외상정산거래처코드
        /// <summary>
        /// When true, Window_Loaded looks up the credit row, which is then hidden from the grid and
        /// deleted on save.
        /// </summary>
        public bool m_bCredit { get; set; }             //외상결제유무

        #endregion

        #region [ 생성자 ]

        /// <summary>
        /// Sets defaults only; the caller fills the public properties after construction and before
        /// showing the window, and Window_Loaded reads them.
        /// </summary>
        public PosCashPayComPlexWindow()
        {
            InitializeComponent();
            // The user config is read first because the grid config is looked up by the form
            // config's ID.
            m_dbObject = new RecvPayTable(GVar.Db);  //  생성자에서 디비오브젝트 생성
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            this.ResultMasterIdx = -1;
            this.m_iCcode = -1;
            this.m_bMisuSave = false;
            this.m_bCredit = false;
            this.m_sCreditKey = string.Empty;
        }

        #endregion

        #region [ 이벤트 ]

        #region Loaded
        /// <summary>
        /// Loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Load order matters: the grid style must exist before data is bound, and GetCreditKey
            // must run before RefreshReceive because RefreshReceive filters out m_sCreditKey. A
            // failure at any step closes the window.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm)) { this.Close(); return; }

            this.InitSpread();

            if (!LoadDataTable(ResultMasterIdx)) { this.Close(); return; }

            if (!RefreshData()) { this.Close(); return; }

            //외상 거래의 신용결제 내역 확인
            if (m_bCredit) { GetCreditKey(); }

            RefreshReceive(ResultMasterIdx);            // Refresh
        }
        #endregion

        #region ContentRendered
        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }
        #endregion

        #region InitSpread 그리드 초기화.
        /// <summary>
        ///  그리드 초기화.
        /// </summary>
        private void InitSpread()
        {
            // Large row height and font suit the POS screen; the read-only style stops cells from
            // being edited in the grid.
            MjDataGridStyleBuilder gridStyler = new MjDataGridStyleBuilder();
            gridStyler.DefaultRowHeight = 30;
            gridStyler.DefaultFontSzie = 18;
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ReadOnlyView, gridStyler);

            // The amount column and every money text box use the configured number of amount
            // decimals, so grid and boxes round the same way.
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptAmtDecNum, true, false, true);

            //텍스트박스 소수점 설정
            txtTotamt.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum; ;
            txtReceipt.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum; ;

            txtApprove_Card.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum; ;
            txtDcCard.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum; ;

            txtApprove_Cash.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum; ;
            txtDcCash.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum; ;
        }

        #endregion

        #region [현금 입금 버튼 클릭 이벤트]

        /// <summary>
        /// 현금 입금 버튼 클릭 이벤트
        /// </summary>
        private void btnApprove_Cash_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // txtReceipt holds the remaining amount, so a new payment is only allowed while
            // something is left to pay. The text must parse as a number, or Double.Parse throws.
            if (Double.Parse(txtReceipt.Text.ToString()) <= 0)
            {
                MessageBox.Show("결제할 금액이 0이거나 음수값입니다.!", "확인");
                return;
            }

            // The child window records the payment itself against ResultMasterIdx; this window
            // only learns of it by reloading.
            PosCashPayWindow cashWin = new PosCashPayWindow(PosCashPayWindow.CashPayType.CASH);
            {
                cashWin.m_bMisuSave = this.m_bMisuSave;           //외상정산여부
                cashWin.m_bComPlex = true;                      //복합결제
                cashWin.Owner = this;
                cashWin.m_iCcode = this.m_iCcode;               //외상정산거래처코드
                cashWin.ResultMasterIdx = ResultMasterIdx;

                // Only a true result reloads; a cancelled or closed child leaves the boxes and
                // grid unchanged.
                bool? bresult = cashWin.ShowDialog();

                if (bresult == true)
                {
                    // If the sale summary no longer loads, neither the boxes nor the grid are
                    // refreshed.
                    if (LoadDataTable(ResultMasterIdx))
                    {
                        RefreshData();

                        RefreshReceive(ResultMasterIdx);                // Refresh
                    }
                }
            }
        }

        #endregion

        #region [카드입금 버튼 클릭 이벤트]

        /// <summary>
        /// 카드입금 버튼 클릭 이벤트
        /// </summary>
        private void btnApprove_Card_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same flow as the cash button, except that the child window is opened in CARD mode.
            if (Double.Parse(txtReceipt.Text) <= 0)
            {
                MessageBox.Show("결제할 금액이 0이거나 음수값입니다.!", "확인");
                return;
            }

            PosCashPayWindow cashWin = new PosCashPayWindow(PosCashPayWindow.CashPayType.CARD);
            {
                cashWin.m_bMisuSave = this.m_bMisuSave;           //외상정산여부
                cashWin.m_bComPlex = true;                      //복합결제
                cashWin.Owner = this;
                cashWin.m_iCcode = this.m_iCcode;               //외상정산거래처코드
                cashWin.ResultMasterIdx = ResultMasterIdx;

                bool? bresult = cashWin.ShowDialog();

                if (bresult == true)
                {
                    if (LoadDataTable(ResultMasterIdx))
                    {
                        RefreshData();

                        RefreshReceive(ResultMasterIdx);                // Refresh
                    }
                }
            }
        }
        #endregion

        #region Closing
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs for every close, including after btnClose and btnSave set DialogResult. When
            // DialogResult is not true and the grid still holds payments, CheckReceiptCloseWindow
            // shows a notice and returns false, so the sale is printed and completed instead of
            // being abandoned.
            if (DialogResult != true && !CheckReceiptCloseWindow())
            {
                if (m_bMisuSave == true)
                {
                    PosReceiptPrint.PrintRcpt(ResultMasterIdx, 1, null);
                }
                else
                {
                    PosReceiptPrint.PrintRcpt(ResultMasterIdx, 0, null);
                }

                // Setting DialogResult to true here makes the caller see the sale as completed,
                // even though the window was not closed with Save.
                DialogResult = true;

            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }
        #endregion

        #region PreviewKeyDown
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Only a bare F2 triggers save; F2 with Ctrl, Shift or Alt passes through
                    // unhandled.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region btnClose_Click

        /// <summary>
        /// 닫기 버튼 클릭.
        /// </summary>
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The close button refuses while any payment rows exist; those must be cancelled first
            // or completed with Save.
            if (!CheckReceiptClose()) { return; }
            // Setting false closes the dialog, and Window_Closing then finds no rows, so nothing
            // is printed.
            DialogResult = false;
        }

        #endregion

        #region [결제 승인 취소 버튼 클릭]

        /// <summary>
        /// 승인취소 버튼클릭 이벤트
        /// </summary>
        private void btnApprove_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int Result_iRowIndex = -1;
            int Result_Idx = -1;

            // A negative handle means no data row has focus.
            Result_iRowIndex = dataview.FocusedRowHandle;

            if (Result_iRowIndex < 0)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT, "확인");
                return;
            }

            DataRowView DR = dataGrid1.GetRow(Result_iRowIndex) as DataRowView;

            // nidx is the receive key that ApproveCancel uses to reload the row from the database.
            Result_Idx = (int)DR.Row["nidx"];

            // On success the grid already reflects the removal, because DataDelete removed the row
            // from the bound table.
            if (ApproveCancel(Result_Idx))
            {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_DEL_SUCC, this);
                dataGrid1.SelectedItems.Clear();
                dataGrid1.View.Focus();
            }
        }

        /// <summary>
        /// 승인 취소 모듈
        /// </summary>
        private bool ApproveCancel(int _iNidx)
        {
            bool Bol_Result = false;
            string Str_Sql = string.Empty;
            double dVat = 0;
            string sAllot = "00";
            double dOri_amount = 0d;
            double dOri_dc = 0d;
            double dMod_Amount = 0d;

            m_dtTable_M_Receipt = null;

            // The constant vat and allot columns exist only to be overwritten below, so the row
            // carries them into the VAN window.
            Str_Sql = " select a.* , 0 as vat, '00' as allot from receive as a where a.nidx = " + _iNidx;
            m_dtTable_M_Receipt = GVar.Db.GetDataTable(Str_Sql, true, false);

            if (m_dtTable_M_Receipt == null)
                return false;

            // Anything other than exactly one matching row aborts without changes.
            if (m_dtTable_M_Receipt.Rows.Count != 1)
                return false;

            DataRow DR = m_dtTable_M_Receipt.Rows[0];

            Bol_Result = true;

            // Amount and discount are kept before deletion so the boxes can be adjusted
            // afterwards.
            dOri_amount = (double)DR["amount"];
            dOri_dc = (double)DR["dc"];

            int iDealtype = Int32.Parse(DR["dealtype"].ToString());

            // 승인번호가 공란이면 밴오류로 추정.
            if (DR["remarks"].ToString() == "")
            {
                Bol_Result = true;
            }
            else
            {
                // VAT is negated because this row describes a reversal; when no vanindata row
                // matches, vat is 0 and allot is "00".
                this.GetApprovalData(DR["remarks"].ToString(), out dVat, out sAllot);
                DR["vat"] = dVat * -1;
                DR["allot"] = sAllot;
                DR.AcceptChanges();

                // dealtype 0 with a nonzero approvaltype goes through a cash-receipt cancel, and
                // dealtype 1 with approvaltype 4 through a card cancel. Any other combination
                // skips the VAN call and Bol_Result stays true, so the row is still deleted.
                if (Int32.Parse(DR["dealtype"].ToString()) == 0)
                {
                    //현금영수증발행 확인
                    if (Int32.Parse(DR["approvaltype"].ToString()) != 0)
                    {
                        Bol_Result = VanCommunication(PosCashPayWindow.CashPayType.CASH, PosVanCommonWindow.VanRequestType.CASH_CANCEL);
                    }
                }
                else if (Int32.Parse(DR["dealtype"].ToString()) == 1 && Int32.Parse(DR["approvaltype"].ToString()) == 4)
                    Bol_Result = VanCommunication(PosCashPayWindow.CashPayType.CARD, PosVanCommonWindow.VanRequestType.CARD_CANCEL);
            }

            // A VAN window that did not return true stops the cancel before anything is deleted.
            if (!Bol_Result)
                return false;

            if (!DataDelete(DR))
            {
                return false;
            }

            // Boxes are patched locally rather than reloaded. Example: total 50000 and one cash
            // row of 30000 with discount 1000 gives remaining 19000; cancelling it sets cash 0,
            // cash discount 0 and remaining 19000 + 30000 + 1000 = 50000.
            if (iDealtype == 0)
            {
                dMod_Amount = Double.Parse(txtApprove_Cash.Text.ToString()) - dOri_amount;
                txtApprove_Cash.Text = dMod_Amount.ToString();
                dMod_Amount = Double.Parse(txtDcCash.Text.ToString()) - dOri_dc;
                txtDcCash.Text = dMod_Amount.ToString();
            }
            else if (iDealtype == 1)
            {
                dMod_Amount = Double.Parse(txtApprove_Card.Text.ToString()) - dOri_amount;
                txtApprove_Card.Text = dMod_Amount.ToString();
                dMod_Amount = Double.Parse(txtDcCard.Text.ToString()) - dOri_dc;
                txtDcCard.Text = dMod_Amount.ToString();
            }

            //합계 계산
            dMod_Amount = Double.Parse(txtReceipt.Text.ToString()) + dOri_amount + dOri_dc;
            txtReceipt.Text = dMod_Amount.ToString();

            return true;
        }

        /// <summary>
        /// 삭제
        /// </summary>
        private bool DataDelete(DataRow _nRow)
        {
            // Holds usepoint - savepoint. Example: 500 points used and 200 saved gives 300, which
            // is added back to the customer's cur_pt.
            double iUsepoint = 0;

            // The log is written before any deletion, so it is recorded even if a later step
            // fails.
            m_dbObject.WriteLog(null, BizMode.SALE, 2, (int)_nRow["nidx"]); // 2: 삭제

            //기초거래처 최신화.
            if (!Before_Customers_Update((int)_nRow["ccode"], (double)_nRow["total"]))
            {
                return false;
            }

            if (!m_dbObject.DeleteRow_Biz(_nRow["nidx"].ToString()))
                return false;

            iUsepoint = double.Parse(_nRow["usepoint"].ToString()) - double.Parse(_nRow["savepoint"].ToString());

            //기초거래처 포인트정보 최신화.
            if (iUsepoint != 0)
            {
                if (!Before_Customers_CurnPoint((int)_nRow["ccode"], iUsepoint))
                {
                    return false;
                }
            }

            // DataRowDelete is given m_dtTable and the nidx, the column that RefreshReceive made
            // the table's primary key.
            GVar.Db.DataRowDelete(m_dtTable, (int)_nRow["nidx"]);

            return true;
        }

        /// <summary>
        /// 기초거래처 최신화.
        /// </summary>
        private bool Before_Customers_Update(int _ccode, double _total)
        {
            // Adds the row's total to the customer's current receivable. Example: a total of 12000
            // raises cur_recvbl by 12000.
            string Str_Sql = string.Empty;

            Str_Sql = String.Format("UPDATE customers SET  cur_recvbl = cur_recvbl + {0} where code = {1}", _total, _ccode);

            // Str_Sql is never empty after Format, so the result depends only on the update count;
            // a customer code that matches no row returns false.
            if (Str_Sql != string.Empty && GVar.Db.ExecuteNonQuery(Str_Sql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 기초거래처 최신화.
        /// </summary>
        private bool Before_Customers_CurnPoint(int _ccode, double _dAddpt)
        {
            string Str_Sql = string.Empty;

            // _dAddpt may be negative when more points were saved than used, which lowers cur_pt.
            Str_Sql = String.Format("UPDATE customers SET   cur_pt  = cur_pt  + {0} where code = {1}", _dAddpt, _ccode);

            if (Str_Sql != string.Empty && GVar.Db.ExecuteNonQuery(Str_Sql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입금취소 밴통신.
        /// </summary>
        private bool VanCommunication(PosCashPayWindow.CashPayType _PayType, PosVanCommonWindow.VanRequestType _VanType)
        {
            // The VAN window reads the single row in m_dtTable_M_Receipt, including the negated
            // vat and the allot just set by ApproveCancel.
            PosVanCommonWindow VanWin = new PosVanCommonWindow(_PayType);

            VanWin.Owner = this;
            VanWin.m_dtTable = m_dtTable_M_Receipt;
            VanWin.m_bMisuSave = this.m_bMisuSave;
            VanWin.ResultMasterIdx = ResultMasterIdx;
            VanWin.m_iCcode = -1;                               // 전표정산 안함.

            VanWin.m_VanType = _VanType;

            bool? bresult = VanWin.ShowDialog();

            // Only an explicit true counts as success; false or null blocks the deletion.
            if (bresult != true)
                return false;

            return true;
        }

        /// <summary>
        /// 승인번호로 부가세액, 할부개월수 구함.
        /// </summary>
        private void GetApprovalData(string _sAgreeno, out double _dVat, out string _sAllot)
        {
            string sSql = string.Empty;
            DataTable dt = null;

            // Defaults are set first so the out values are defined even when no approval record
            // exists.
            _dVat = 0;
            _sAllot = "00";

            // Single quotes in the approval number are doubled so it stays inside the SQL string
            // literal; null is treated as empty.
            sSql = "select vat, allot from vanindata where agreeno = '" + (_sAgreeno ?? string.Empty).Replace("'", "''") + "'";
            dt = GVar.Db.GetDataTable(sSql, true, false);

            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first matching row is used; the vat cast expects a double column.
                _dVat = (double)dt.Rows[0]["vat"];
                _sAllot = dt.Rows[0]["allot"].ToString();
            }
        }

        #endregion

        #region [ 위 버튼 이벤트 ]
        /// <summary>
        /// 항목 위 버튼 이벤트
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // 0 moves focus up; any other value moves it down.
            MoveUpandDown(0);
        }

        #endregion

        #region [ 밑 버튼 이벤트 ]
        /// <summary>
        /// 항목 밑 버튼 이벤트
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            MoveUpandDown(1);
        }
        #endregion

        #region [ 항목 이동 버튼 이벤트 ]
        /// <summary>
        /// Only the focused row changes; the order of the data is not modified.
        /// </summary>
        private void MoveUpandDown(int _iUpandDown)
        {
            // 선택된 라인 정보를 가져옴 //
            DataRowView rentRow = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (rentRow == null)
            {
                MessageBox.Show("이동할 자료를 선택하여 주십시오", "확인");
                return;
            }

            int focusedIndex = dataGrid1.View.FocusedRowHandle;

            if (_iUpandDown == 0)
            {
                if (focusedIndex == 0)
                {
                    MessageBox.Show("더이상 위로 이동 할 수 없습니다.", "확인");
                    return;
                }

                dataGrid1.View.FocusedRowHandle = focusedIndex - 1;
            }
            else
            {
                // The bottom bound uses the row count of m_dtTable, the table the grid is bound
                // to.
                if (focusedIndex == m_dtTable.Rows.Count - 1)
                {
                    MessageBox.Show("더이상 아래로 이동 할 수 없습니다.", "확인");
                    return;
                }

                dataGrid1.View.FocusedRowHandle = focusedIndex + 1;
            }
        }
        #endregion
        #endregion

        #region [ 메소드 ]

        #region [디비읽기]

        /// <summary>
        /// 디비 읽기.
        /// </summary>
        private bool LoadDataTable(int _midx)
        {
            string sSql = " SELECT";
            sSql += " a.midx, a.ccode, ";
            sSql += " SUM(a.amount1) AS cash_amount, ";
            sSql += " SUM(a.amount2) AS card_amount, ";
            sSql += " SUM(a.dc1) AS cash_dc, ";
            sSql += " SUM(a.dc2) AS card_dc, ";
            // amount is cash plus card payments, without discounts; the remaining-amount formulas
            // below do subtract the discounts.
            sSql += " SUM(a.amount1) + SUM(a.amount2) AS amount,";

            //입금에 미수금 포함
            if (GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_입금액미수금포함", false.ToString()) == true.ToString())
            {
                sSql += " a.cur_recvbl as receipt_amount, a.cur_recvbl + (SUM(a.amount1) + SUM(a.amount2) + sum(a.dc1) + sum(a.dc2)) as tot_amt,";
            }
            else
            {
                sSql += " a.tot_amt - (SUM(a.amount1) + SUM(a.amount2) + sum(a.dc1) + sum(a.dc2)) as receipt_amount, a.tot_amt as tot_amt,";
            }

            sSql += " a.dealdate";
            sSql += " FROM (";
            sSql += " SELECT a.*, ";
            // A missing receive row maps dealtype to 10 so it adds 0 to every sum. dealtype 0
            // feeds the cash columns and 1 the card columns; other dealtypes add to neither.
            // Conditions are written with IIF, ISNULL and SWITCH.
            sSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 0 , b.amount, 0) AS amount1, ";
            sSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 1 , b.amount, 0) AS amount2, ";
            sSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 0 , IIF(ISNULL(b.dc), 0, b.dc), 0)  AS dc1,";
            sSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 1 , IIF(ISNULL(b.dc), 0, b.dc), 0)  AS dc2";
            sSql += " FROM (";
            // Innermost query: one row per sale header with its summed line totals and the
            // customer's receivable, limited to this midx and input type 10.
            sSql += " SELECT  m.midx, m.ccode, m.dealdate, SUM(d.tot_amt) AS tot_amt, c.cur_recvbl";
            sSql += " FROM ((sale_m AS m";
            sSql += " INNER JOIN sale_d as d ON m.midx = d.midx)";
            sSql += " INNER JOIN customers AS c ON m.ccode = c.code)";
            sSql += " WHERE m.input_type = " + 10;
            sSql += " AND m.dealdate ";
            sSql += " AND m.midx = " + _midx;
            sSql += " GROUP BY m.midx, m.ccode, m.dealdate, c.cur_recvbl) AS a";
            sSql += " LEFT JOIN receive AS b ON a.midx = b.dealidx) AS a";
            // The grouping must match the option read above, since cur_recvbl is selected only
            // when the option is on.
            if (GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_입금액미수금포함", false.ToString()) == true.ToString())
            {
                sSql += " GROUP BY a.tot_amt, a.midx, a.ccode, a.dealdate, a.cur_recvbl";
            }
            else
            {
                sSql += " GROUP BY a.tot_amt, a.midx, a.ccode, a.dealdate";
            }

            m_dtTableSale = GVar.Db.GetDataTable(sSql, true, false);

            if (m_dtTableSale == null)
                return false;

            // No matching sale means nothing to pay; the message is shown and the caller closes
            // the window.
            if (m_dtTableSale.Rows.Count == 0)
            {
                MessageBox.Show("결제할 매출자료가 없습니다!", "확인");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 디비 새로고침
        /// </summary>
        private bool RefreshData()
        {
            // Assumes LoadDataTable has just succeeded, so row 0 exists; it always returns true.
            DataRow dr = m_dtTableSale.Rows[0];

            txtTotamt.Text = dr["tot_amt"].ToString();
            txtReceipt.Text = dr["receipt_amount"].ToString();

            txtApprove_Card.Text = dr["card_amount"].ToString();
            txtApprove_Cash.Text = dr["cash_amount"].ToString();

            txtDcCard.Text = dr["card_dc"].ToString();
            txtDcCash.Text = dr["cash_dc"].ToString();

            return true;
        }

        /// <summary>
        /// 그리드 명령 새로고침.
        /// </summary>
        private void RefreshReceive(int _midx)
        {
            dataGrid1.SelectedItems.Clear();

            string sSql = "";
            sSql = " SELECT ";
            // Maps dealtype to a display name, with types 2 and 3 sharing one label.
            sSql += " SWITCH(dealtype = 0, '현금', dealtype = 1, '카드' , dealtype = 2, '기타', dealtype = 3, '기타') as dealname, ";
            sSql += " submemo, amount, remarks, nidx, dealtype FROM receive ";
            sSql += " WHERE ";
            sSql += " dealidx = " + _midx;

            // Hides the zero-total credit row found by GetCreditKey, so it neither shows in the
            // grid nor counts as a payment in the close checks.
            if (m_bCredit && m_sCreditKey != "")
            {
                sSql += " and nidx <> " + m_sCreditKey;
            }

            sSql += " order by nidx asc";
            // The previous table is disposed before a new one replaces it as the grid source.
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(sSql, true, false);

            GVar.Db.CreateTablePrimaryKey(m_dtTable, "nidx");

            //그리드에 출력
            dataGrid1.ItemsSource = m_dtTable;
        }

        #endregion

        #region [ 저장(F2) ]
        /// <summary>
        /// 저장(F2)
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // At least one shown payment row is required before completing.
            if (m_dtTable == null)
            {
                System.Windows.MessageBox.Show("결제등록된 건이 한건도 없습니다.", "확인");
                return;
            }

            if (m_dtTable.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("결제등록된 건이 한건도 없습니다.", "확인");
                return;
            }

            // A positive remaining amount asks for confirmation; declining cancels the save.
            if (!CheckReceipt())
            {
                return;
            }

            if (m_bMisuSave == true)
            {
                PosReceiptPrint.PrintRcpt(ResultMasterIdx, 1, null);
            }
            else
            {
                PosReceiptPrint.PrintRcpt(ResultMasterIdx, 0, null);
            }


            //외상 결제건 처리
            if (m_bCredit && m_sCreditKey != "")
            {
                // The credit row is deleted only on save, after printing; the result of the delete
                // is not checked.
                m_dbObject.DeleteRow_Biz(m_sCreditKey);
            }

            // Closing with true makes Window_Closing skip its own print.
            DialogResult = true;
        }
        #endregion

        #region [잔고 체크 함수]
        /// <summary>
        /// 잔고 체크 함수
        /// </summary>
        private bool CheckReceipt()
        {
            // Zero or a negative remaining amount, such as overpayment, completes without asking.
            if (Double.Parse(txtReceipt.Text.ToString()) > 0)
            {
                if (MsgBox.ShowYesNo("아직 결제할 금액이 남아 있습니다.\n\n정말 결제완료 하시겠습니까?", "결제완료") == MessageBoxResult.No)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region [ 닫을때 체크 함수 ]
        /// <summary>
        /// 닫을때 체크 함수
        /// </summary>
        private bool CheckReceiptClose()
        {
            if (m_dtTable == null)
            {
                return true;
            }

            if (m_dtTable.Rows.Count > 0)
            {
                // Blocks the close button while any payment rows exist.
                System.Windows.MessageBox.Show("결제한 내역이 있습니다.\n\n결제완료버튼을 클릭하시거나 또는\n\n결제된 내역을 승인취소 후 취소하여 주십시오.", "확인");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 닫을때 체크 함수
        /// </summary>
        private bool CheckReceiptCloseWindow()
        {
            if (m_dtTable == null)
            {
                return true;
            }

            // Unlike CheckReceiptClose, this one only informs; Window_Closing then completes the
            // sale and prints.
            if (m_dtTable.Rows.Count > 0)
            {
                System.Windows.MessageBox.Show("결제한 내역이 결제완료로 처리됩니다.", "확인");
                return false;
            }

            return true;
        }
        #endregion

        #region 외상 승인번호 대체를 위한 승인번호 가져오기
        private void GetCreditKey()
        {
            string sSql = string.Empty;
            DataTable dt = null;

            // Looks for an uncancelled receive row with a total of 0 for this sale; the first
            // match's nidx becomes m_sCreditKey.
            sSql = "select nidx from receive ";
            sSql += " where ";
            sSql += " dealidx = " + ResultMasterIdx;
            sSql += " and cancel_flag = 0 ";
            sSql += " and total = 0 ";

            dt = GVar.Db.GetDataTable(sSql, true, false);

            if (dt != null && dt.Rows.Count > 0)
            {
                m_sCreditKey = dt.Rows[0]["nidx"].ToString();
            }
        }
        #endregion

        #endregion        
    }
    #endregion
}
