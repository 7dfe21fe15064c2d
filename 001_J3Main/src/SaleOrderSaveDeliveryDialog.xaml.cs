/*
 * Records a delivery against one order detail line and can create a matching sale or purchase slip
 * for it. RefreshOrderInfo loads the order master, joined with the customer alias, and the detail
 * row picked by midx and seq, and shows them. It also derives the remaining quantity, which is
 * prefilled and used as the upper limit. On OK, IsValid checks the date, the quantity and, for
 * sales, the credit limit. Then one transaction runs ExportToSale, which reuses or inserts a slip
 * master and adds a detail with prorated amounts, followed by OrderDelivery, whose result becomes
 * SubDetailSeq.
 */
using MjLib;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SaleOrderSaveDeliveryDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleOrderSaveDeliveryDialog : Window
    {
        #region 멤버변수
        private IConfigManager m_cfgForm;			// 폴더/필드 정렬위치 및 사용자필드 타이틀 저장
        private BizMode m_bizMode;
        private int m_midx;
        private int m_seq;

        private System.Windows.Controls.RadioButton[] m_rdoOutTypes;

        private SaleOrderMstTable m_dbOrderMst;
        private SaleOrderDetTable m_dbOrderDet;

        private DataRow m_dtRowMst;
        private DataRow m_dtRowDet;

        /// <summary>
        /// Ordered quantity minus out_tot_qty, set by RefreshOrderInfo; it is prefilled as the
        /// delivery quantity and is its upper bound.
        /// </summary>
        private double m_beforeRemainderQty;
        #endregion
        #region 프로퍼티
        /// <summary>
        /// Sequence returned by OrderDelivery; a positive value marks success and is kept for the
        /// caller once DialogResult is true.
        /// </summary>
        public int SubDetailSeq { get; private set; }
        #endregion

        #region 생성자
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_bizMode">거래구분</param>
        /// <param name="_midx">마스터번호</param>
        /// <param name="_seq">디테일번호</param>
        public SaleOrderSaveDeliveryDialog(BizMode _bizMode, int _midx, int _seq)
        {
            InitializeComponent();

            m_bizMode = _bizMode;
            m_midx = _midx;
            m_seq = _seq;

            // Both table objects are bound to the mode, so their TableName serves sale or purchase
            // orders alike.
            m_dbOrderMst = new SaleOrderMstTable(GVar.Db, m_bizMode);
            m_dbOrderDet = new SaleOrderDetTable(GVar.Db, m_bizMode);

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode, BizConfigLocation.UserConfig);

            // Index 0 is the delivery type that can create a slip. The checked index is also cast
            // to OrderProceedType for OrderDelivery, so the array order must match that enum.
            m_rdoOutTypes = new System.Windows.Controls.RadioButton[] { rdoOutType1, rdoOutType2 };

            switch (m_bizMode)
            {
                case BizMode.BUY:
                    chkExportToSale.Content = "매입전표 자동 생성";
                    groupboxSale.Header = "매입설정";

                    break;
                case BizMode.SALE:
                    break;
                default:
                    MessageBox.Show("[개발자] 거래구분 인수가 잘못되었습니다.");
                    break;
            }
        }
        #endregion

        #region Method
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // A missing master or detail row makes InitControls fail, and the dialog closes
            // without a result.
            if (!InitControls())
            {
                Close();
                return;
            }

            txtOutQty.Focus();
        }

        /// <summary>
        /// 컨트롤 초기화
        /// </summary>
        /// <returns>성공여부</returns>
        private bool InitControls()
        {
            if (!RefreshOrderInfo())
                return false;

            dtpDate.ToDay();

            txtOutQty.DecimalPlaces = GVar.ConfigDB.OptQtyDecNum;
            // Example: ordered 10 with 4 already out gives a prefilled 6.
            txtOutQty.Text = m_beforeRemainderQty.ToString();

            chkExportToSale.IsChecked = m_cfgForm.GetValue("매출전표자동생성", "True") == "True";

            // Unlike the bulk dialog, no storehouse is preselected here.
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData((int)m_dtRowMst["ocode"], ""), FillComboBoxUtil.TopItemType.NONE, null);

            // Price and total labels are hidden for purchases when the user lacks permission to
            // see buy prices.
            if (m_bizMode == BizMode.BUY && !GVar.Auth.IsShowBuyPrice)
            {
                lblOrder_Price.Visibility = Visibility.Hidden;
                lblOrder_Total.Visibility = Visibility.Hidden;
            }

            return true;
        }

        /// <summary>
        /// 주문 정보를 다시 로딩함
        /// </summary>
        /// <returns>성공여부</returns>
        private bool RefreshOrderInfo()
        {
            StringBuilder query = new StringBuilder();

            // The inner join drops an order whose ccode has no customers row; such an order then
            // reports as a missing master.
            query.Append("select s.*, c.comp_alias");
            query.AppendFormat(" from {0} s", m_dbOrderMst.TableName);
            query.Append(" inner join customers c on s.ccode = c.code");
            query.AppendFormat(" where s.midx={0}", m_midx);

            m_dtRowMst = GVar.Db.GetDataRow(query.ToString());

            if (m_dtRowMst == null)
            {
                System.Windows.MessageBox.Show(string.Format("주문 마스터 자료를 찾을 수 없습니다.\n마스터번호:{0}", m_midx));
                return false;
            }

            query.Clear();
            query.Append("select s.*");
            query.AppendFormat(" from {0} s", m_dbOrderDet.TableName);
            query.AppendFormat(" where s.midx={0} and s.seq={1}", m_midx, m_seq);

            m_dtRowDet = GVar.Db.GetDataRow(query.ToString());
            if (m_dtRowDet == null)
            {
                System.Windows.MessageBox.Show(string.Format("주문 디테일 자료를 찾을 수 없습니다.\n마스터번호:{0}, 디테일번호:{1}", m_midx, m_seq));
                return false;
            }

            lblOrder_CustName.Content = m_dtRowMst["comp_alias"];
            lblOrder_OrderDate.Content = DateTimeUtil.GetDate(m_dtRowMst["orddate"]);
            lblOrder_DeliveryDate.Content = DateTimeUtil.GetDate(m_dtRowMst["deliverydate"]);
            lblOrder_ProdName.Content = m_dtRowDet["pname"];
            lblOrder_ProdNorm.Content = m_dtRowDet["pnorm"];
            lblOrder_OrderQty.Content = ControlsUtil.GetNumComma(m_dtRowDet["qty"]);
            lblOrder_Price.Content = ControlsUtil.GetNumComma(m_dtRowDet["price"]);
            lblOrder_Total.Content = ControlsUtil.GetNumComma(m_dtRowDet["tot_amt"]);
            lblOrder_Remarks.Content = m_dtRowDet["remarks"];

            // Both columns are unboxed as double, so they must arrive as double values or the cast
            // throws.
            m_beforeRemainderQty = (double)m_dtRowDet["qty"] - (double)m_dtRowDet["out_tot_qty"];
            lblOrder_RemainderQty.Content = ControlsUtil.GetNumComma(m_beforeRemainderQty);

            return true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!IsValid())
                return;

            int saleMstIndex = 0;
            int saleDetIndex = 0;

            // A slip is made only for delivery type index 0 with the checkbox on; otherwise both
            // slip indices stay 0. ExportToSale runs before OrderDelivery so that its master and
            // detail indices are passed along with the delivery. Both run in one transaction, so a
            // failure of either leaves no slip behind for a retry to add to; the dialog then stays
            // open and DialogResult is not set.
            if (!GVar.Db.RunInTransaction(() =>
            {
                if (chkExportToSale.IsChecked.Value && ControlsUtil.GetRadioButtonCheckedIndex(m_rdoOutTypes) == 0)
                {
                    if (!ExportToSale(out saleMstIndex, out saleDetIndex))
                        return false;
                }

                // The checked radio index is cast to OrderProceedType. When no slip was made, 0
                // and 0 go in as the slip indices.
                SubDetailSeq = m_dbOrderDet.OrderDelivery(m_dtRowDet, (double)txtOutQty.Value, (OrderProceedType)ControlsUtil.GetRadioButtonCheckedIndex(m_rdoOutTypes), dtpDate.DateTime, string.Empty, saleMstIndex, saleDetIndex);
                return SubDetailSeq > 0;
            }))
                return;

            DialogResult = true;
        }
        private void rdoOutTypes_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton rdoSender = sender as System.Windows.Controls.RadioButton;
            if (rdoSender == null)
                return;
        }

        private void chkExportToSale_Click(object sender, RoutedEventArgs e)
        {
            if (chkExportToSale.IsChecked == false)
            {
                if (MsgBox.ShowYesNo(string.Format("정말 [{0}]을 해제하시겠습니까?\n\n해제시 납품 처리해도 매출(입)전표가 생성되지 않습니다.", chkExportToSale.Content)) == System.Windows.MessageBoxResult.No)
                    chkExportToSale.IsChecked = true;
            }
        }

        private void chkExportToSale_Checked(object sender, RoutedEventArgs e)
        {
            if (groupboxSale == null) 
                return;

            groupboxSale.Visibility = Visibility.Visible;
        }

        private void chkExportToSale_Unchecked(object sender, RoutedEventArgs e)
        {
            if (groupboxSale == null)
                return;

            groupboxSale.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// 입력값 유효성 검사
        /// </summary>
        /// <returns>유효성 여부</returns>
        private bool IsValid()
        {
            // Same closing-date rule as the bulk dialog: the closing date itself is refused.
            if (dtpDate.DateTime.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
            {
                MsgBox.ShowInformation(string.Format("처리일자가 마감된 일자입니다.\n마감일자:{0}", DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate)));
                return false;
            }

            // Example with a remainder of 6: 0 or less is refused, 7 is refused, and 6 passes.
            double txtProceedQty = (double)txtOutQty.Value;
            if (txtProceedQty <= 0)
            {
                MsgBox.ShowInformation("처리 수량을 입력하세요.(0 이하는 처리할 수 없습니다.)");
                txtOutQty.Focus();
                return false;
            }

            if (m_beforeRemainderQty < txtProceedQty)
            {
                MsgBox.ShowInformation(string.Format("미납수량({0})보다 처리수량({1})이 더 많습니다.", m_beforeRemainderQty, txtProceedQty));
                txtOutQty.Focus();
                return false;
            }

            if (m_bizMode == BizMode.SALE)
            {
                if (chkExportToSale.IsChecked.Value && ControlsUtil.GetRadioButtonCheckedIndex(m_rdoOutTypes) == 0)
                {
                    double txtTotalAmount;
                    // The credit check uses the full tot_amt when the whole order is delivered,
                    // otherwise a rounded share. For example, tot_amt 10000 over qty 10,
                    // delivering 3, gives 3000.
                    if ((double)m_dtRowDet["qty"] == txtProceedQty)
                        txtTotalAmount = (double)m_dtRowDet["tot_amt"];
                    else
                        txtTotalAmount = Math.Round((double)m_dtRowDet["tot_amt"] / (double)m_dtRowDet["qty"] * txtProceedQty);

                    // Exceeding the limit stops OK and leaves the dialog open.
                    if (CustomersTable.IsOverCreditLimit(GVar.Db, (int)m_dtRowMst["ccode"], txtTotalAmount, false))
                        return false;
                }
            }

            return true;
        }

        private bool ExportToSale(out int saleMstIndex, out int saleDetIndex)
        {
            // Both indices start at -1, so a failure before they are set leaves -1 in them and the
            // transaction returns false.
            saleMstIndex = -1;
            saleDetIndex = -1;

            #region 매출/입 마스터 입력
            // An existing slip master for this order, date and customer is reused, so several
            // deliveries on one day add lines to one slip. Only when none is found is a new master
            // built and inserted.
            DataRow saleMasterRow = GetSaleMidx();
            if (saleMasterRow == null)
            {
                SaleMstTable saleMaster = new SaleMstTable(GVar.Db, m_bizMode);
                DataTable saleMstTable = GVar.Db.GetEmptyDataTable(saleMaster.TableName);

                saleMasterRow = saleMaster.GetNewRow(saleMstTable);

                saleMasterRow["dealdate"] = dtpDate.DateTime;
                saleMasterRow["ccode"] = m_dtRowMst["ccode"];
                saleMasterRow["ocode"] = m_dtRowMst["ocode"];
                saleMasterRow["input_type"] = DataInputPath.ORDER_DETAIL_TO_SALE;
                saleMasterRow["data_creator"] = GVar.LoginUser.UserCode;
                saleMasterRow["data_updater"] = GVar.LoginUser.UserCode;

                // The table's validation message is shown; an empty message falls back to a
                // generic error.
                if (!(saleMaster.IsValidInput(SaveMode.ADDNEW, saleMasterRow)))
                {
                    if (saleMaster.LastInvalidErrMessage != string.Empty)
                        MessageBox.Show(saleMaster.LastInvalidErrMessage);
                    else
                        MessageBox.Show("알 수 없는 오류 발생!");

                    return false;
                }

                if (!saleMaster.InsertRow(saleMasterRow, true))
                    return false;
            }

            // midx is read back from the reused row or from the row after its insert; -1 ends the
            // export as failed.
            saleMstIndex = (int)saleMasterRow["midx"];
            if (saleMstIndex == -1)
                return false;
            #endregion

            #region 매출/입 자료 입력

            TableBase saleDetDb = null;
            DataTable saleDetTable = null;

            saleDetDb = new SaleDetTable(GVar.Db, m_bizMode);
            saleDetTable = GVar.Db.GetEmptyDataTable(saleDetDb.TableName);

            double txtProceedQty = (double)txtOutQty.Value;
            int storeHouseCode = (int)cmbStoreHouses.SelectedValue;

            DataRow saleDetRow = saleDetDb.GetNewRow(saleDetTable);
            // These columns are copied unchanged from the order detail; quantity and amount
            // columns are set below.
            string[] strSameFields = new string[]{"pcode", "pname", "pnorm", "price",
													"tax_type", "remarks"};

            for (int i = 0; i < strSameFields.Length; i++)
            {
                saleDetRow[strSameFields[i]] = m_dtRowDet[strSameFields[i]];
            }

            saleDetRow["midx"] = saleMstIndex;
            // seq is 0 before the insert and is read back into saleDetIndex afterwards, taking
            // whatever value InsertRow leaves in the row.
            saleDetRow["seq"] = 0;

            double txtSubAmount = (double)m_dtRowDet["sup_amt"];
            double txtVatAmount = (double)m_dtRowDet["vat"];
            double txtDcAmount = (double)m_dtRowDet["dc"];
            double txtTotalAmount = (double)m_dtRowDet["tot_amt"];
            double txtBoxQty = (double)m_dtRowDet["box_qty"];
            double txtPceQty = (double)m_dtRowDet["pce_qty"];
            double txtOrderQty = (double)m_dtRowDet["qty"];

            // A full delivery copies the order's amounts as they are; only a partial one
            // recomputes them from the price.
            if (txtOrderQty != txtProceedQty)
            {
                double price = (double)m_dtRowDet["price"];
                double txtOutAmount = price * txtProceedQty;

                // With no tax on the order line, the supply amount is simply price times delivered
                // quantity.
                if (txtVatAmount == 0)
                    txtSubAmount = txtOutAmount;
                else
                {
                    // When price times ordered quantity equals the supply amount, the price is
                    // treated as tax-exclusive. Tax is one tenth of the new supply, rounded by
                    // OptTaxRoundType (0 floor, 1 half away from zero, 2 ceiling). For example,
                    // price 1000 delivering 3 gives supply 3000 and tax 300.
                    if (price * txtOrderQty == txtSubAmount)
                    {
                        txtSubAmount = txtOutAmount;
                        int roundType = GVar.ConfigDB.OptTaxRoundType;
                        switch (roundType)
                        {
                            case 0:
                                txtVatAmount = Math.Floor(txtOutAmount * 0.1);
                                break;
                            case 1:
                                txtVatAmount = Math.Round(txtOutAmount * 0.1, MidpointRounding.AwayFromZero);
                                break;
                            case 2:
                                txtVatAmount = Math.Ceiling(txtOutAmount * 0.1);
                                break;
                        }
                    }
                    else
                    {
                        // Otherwise the price is treated as tax-inclusive. The amount is divided
                        // by 1.1, rounded to five decimals, then rounded by the same rule, and tax
                        // is the rest. For example, price 1000 delivering 1 gives 909.09091, floor
                        // 909, tax 91.
                        double temp = Math.Round(txtOutAmount / 1.1, 5);

                        switch (GVar.ConfigDB.OptTaxRoundType)
                        {
                            case 0:
                                txtSubAmount = Math.Floor(temp);
                                break;
                            case 1:
                                txtSubAmount = Math.Round(temp, MidpointRounding.AwayFromZero);
                                break;
                            case 2:
                                txtSubAmount = Math.Ceiling(temp);
                                break;
                        }
                        txtVatAmount = txtOutAmount - txtSubAmount;
                    }
                }

                // Discount is prorated and rounded, and the total recomputed. For example, dc 500
                // over qty 10, delivering 3, gives 150, so the total is 3000 + 300 - 150 = 3150.
                txtDcAmount = Math.Round((double)m_dtRowDet["dc"] / txtOrderQty * txtProceedQty);
                txtTotalAmount = txtSubAmount + txtVatAmount - txtDcAmount;
                // Box and piece counts are prorated to the delivered quantity and then rounded.
                txtBoxQty = Math.Round((double)m_dtRowDet["box_qty"] / txtOrderQty * txtProceedQty);
                txtPceQty = Math.Round((double)m_dtRowDet["pce_qty"] / txtOrderQty * txtProceedQty);
            }

            saleDetRow["qty"] = txtProceedQty;
            saleDetRow["sup_amt"] = txtSubAmount;
            saleDetRow["vat"] = txtVatAmount;
            saleDetRow["dc"] = txtDcAmount;
            saleDetRow["tot_amt"] = txtTotalAmount;
            saleDetRow["box_qty"] = txtBoxQty;
            saleDetRow["pce_qty"] = txtPceQty;
            // The slip line takes the storehouse chosen in the combo and the order master's
            // charge_code.
            saleDetRow["scode"] = storeHouseCode;
            saleDetRow["charge_code"] = m_dtRowMst["charge_code"];
            saleDetRow["input_type"] = DataInputPath.ORDER_DETAIL_TO_SALE;
            saleDetRow["data_creator"] = GVar.LoginUser.UserCode;
            saleDetRow["data_updater"] = GVar.LoginUser.UserCode;

            if (!(saleDetDb.IsValidInput(SaveMode.ADDNEW, saleDetRow)))
            {
                if (saleDetDb.LastInvalidErrMessage != string.Empty)
                    MessageBox.Show(saleDetDb.LastInvalidErrMessage);
                else
                    MessageBox.Show("알 수 없는 오류 발생!");
                return false;
            }

            if (!saleDetDb.InsertRow(saleDetRow, saleMasterRow, true))
                return false;

            saleDetIndex = (int)saleDetRow["seq"];

            #endregion

            return true;
        }

        /// <summary>
        /// 동일거래처, 동일일자, 매출/입 원장에 해당하는 매출/입 인덱스를 반환
        /// 매출자동전표가 없을때는 null 반환
        /// </summary>
        private DataRow GetSaleMidx()
        {
            StringBuilder query = new StringBuilder();

            // The sub-detail table holds this order's deliveries. The largest dest_midx among rows
            // with the same deal date and dealtype 0 names the candidate slip master.
            TableBase so_subDet = new SaleOrderSubDetTable(GVar.Db, m_bizMode);

            query.Append("SELECT MAX(sd.dest_midx)");
            query.AppendFormat(" FROM {0} sd", so_subDet.TableName);
            query.AppendFormat(" WHERE sd.midx = {0}", m_midx);
            // The date is written as a literal delimited with # characters.
            query.AppendFormat(" AND sd.dealdate = #{0}#", dtpDate.DateText);
            query.Append(" AND sd.dealtype = 0");

            object dest_midx = GVar.Db.ExecuteScalarObject(query.ToString());
            // A null, DBNull or zero result means no earlier slip for that day, so null is
            // returned and ExportToSale inserts a new master.
            if (dest_midx != null && dest_midx != DBNull.Value && (int)dest_midx != 0)
            {
                #region 매출/입 마스터 정보
                TableBase saleMst = new SaleMstTable(GVar.Db, m_bizMode);

                query.Clear();
                // The master is reused only if it still has the same date, customer, ocode and the
                // fixed input_type; otherwise the lookup finds no row.
                query.AppendFormat("SELECT * FROM {0}", saleMst.TableName);
                query.AppendFormat(" WHERE midx = {0}", dest_midx);
                query.AppendFormat(" AND dealdate = #{0}#", dtpDate.DateText);
                query.AppendFormat(" AND ccode = {0}", m_dtRowMst["ccode"]);
                query.AppendFormat(" AND ocode = {0}", m_dtRowMst["ocode"]);
                query.AppendFormat(" AND input_type = {0}", 45);

                return GVar.Db.GetDataRow(query.ToString());
                #endregion
            }

            return null;
        }
        #endregion
    }
}
