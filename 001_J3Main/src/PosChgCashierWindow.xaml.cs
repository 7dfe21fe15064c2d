/*
 * Drives a cashier shift-change window. On load it reads the start time of the shift whose key was
 * passed to the constructor, shows the opening float plus cash receipts as the expected cash, and
 * fills a six-row grid that counts and totals receipts by payment kind. The cashier types how many
 * notes and coins of each denomination are in the drawer; each entry updates its subtotal label,
 * and CalcSumCash recomputes the counted total and its difference from the expected cash. Saving
 * inserts a new workshift row holding the counts and the user and office codes, and then replaces
 * m_iWorkKey with that row's code before an optional print preview. m_iWorkKey is the shared
 * state: the constructor sets it, the load-time queries read it, and DbInsertWork overwrites it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;
using J3Main.BaseClasses;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.DbObject;

using MjLib;

namespace J3Main
{
    /// <summary>
    /// 교대현황 레포트
    /// </summary>
    public partial class PosChgCashierWindow : Window
    {
        #region Private Fields

        /// <summary>
        /// 근무교대를 위한 워크샵 테이블
        /// </summary>
        private WorkShitfTable m_dbWork;

        /// <summary>
        /// 근무교대를 위한 워크샵 테이블
        /// </summary>
        private DataTable m_dtTableWork;

        /// <summary>
        /// 폼에 관련된 콘피겨레이션 관리자
        /// </summary>
        private IConfigManager m_cfgForm;

        /// <summary>
        /// 스프래에 관련된 콘피겨레이션 관리자
        /// </summary>
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// 근무시작일자
        /// </summary>
        private DateTime m_dWorkTime;

        /// <summary>
        /// 근무시작키
        /// </summary>
        private int m_iWorkKey;

        #endregion

        #region Init Windows

        /// <summary>
        /// 캐셔교대 화면 초기화
        /// </summary>
        /// <param name="_iWorkDey">근무교대 키</param>
        public PosChgCashierWindow(int _iWorkDey)
        {
            InitializeComponent();

            // 폼 초기화
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            // The grid configuration is looked up by the ID of the form configuration, so
            // m_cfgForm must be obtained first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // 업무모듈 초기화
            m_dbWork = new WorkShitfTable(GVar.Db);

            // The key is only stored here; LoadData, GetDataTable, GetStartAmount and
            // GetReceiveAmount read it once the window loads.
            m_iWorkKey = _iWorkDey;
        }

        /// <summary>
        /// 폼 사작시 초기화
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load routine reports failure, the window closes before any query
            // runs.
            if (! GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // Grid 초기화
            InitSpread();

            // LoadData must run before CalcSumCash, because CalcSumCash parses lab_StartCash,
            // which LoadData_Det fills; RefreshSheet does not depend on the labels.
            lab_Cashier.Content = (GVar.LoginUser.UserName);

            // 근도교대가 없는경우에는 현시대를 Setting함
            LoadData();

            // 정보를 가져온 다음, Sheet에 보여준다.
            RefreshSheet();

            // 시제를 계산함.
            CalcSumCash();
        }

        private void InitSpread()
        {
            // Styles the grid as read-only and applies the saved grid layout.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.ENABLE_READONLY);

            // Count columns take the quantity decimal places and amount columns the price decimal
            // places from the database configuration; suffixes 1, 2 and 3 match the linked,
            // not-linked and overall columns built in GetDataTable.
            dataGrid1.SetColumnTypeNumber("cnt1", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("amount1", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("cnt2", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("amount2", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("cnt3", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("amount3", GVar.ConfigDB.OptPriceDecNum);

            // Adds a footer total under each of the six numeric columns, using the same decimal
            // places.
            dataGrid1.AddTotalSummary("cnt1", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.AddTotalSummary("amount1", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.AddTotalSummary("cnt2", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.AddTotalSummary("amount2", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.AddTotalSummary("cnt3", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.AddTotalSummary("amount3", GVar.ConfigDB.OptPriceDecNum);
        }

        /// <summary>
        /// Persists the window configuration and then the grid layout, so the next opening starts
        /// from what was left here.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts act only with no modifier held: F2 saves, F5 changes cashier, F9 opens
            // setup and Escape closes, each routed to its button. Marking the event handled stops
            // the key from reaching the focused control.
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave); e.Handled = true;
                    }
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnCashierChange); e.Handled = true;
                    }
                    break;
                case Key.F9:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnCashierSetup); e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose); e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 화면이 표시된 직후 발생하는 이벤트
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        #endregion

        #region DB Manage

        /// <summary>
        /// Data 가져오기
        /// </summary>
        private void LoadData()
        {
            // DataClear resets the four header labels before any query, so they hold blank or zero
            // text until the new values are written.
            String szSql;
            DateTime oDate;
            string szDate = string.Empty;

            // clear
            DataClear();

            // 기존의 근무교대 시간을 가져온다.
            szSql = " select shifttime from workshift ";
            szSql += " where  ";
            szSql += " code = " + m_iWorkKey;

            // ExecuteScalar yields the shift time as text. Convert.ToDateTime throws
            // FormatException when that text is not a date, and it gives DateTime.MinValue for a
            // null string.
            szDate = GVar.Db.ExecuteScalar(szSql);

            oDate = Convert.ToDateTime(szDate);


            m_dWorkTime = oDate;

            // Builds the period text as year-month-day and hour:minute followed by '~ 현재', so the
            // range reads from the shift start until now; a start at 09:05 ends in '09:05 ~ 현재'.
            lab_StartTime.Content = (oDate.ToString("yyyy") + "-" + oDate.ToString("MM") + "-" + oDate.ToString("dd") + " " + oDate.ToString("HH:mm") + " ~ 현재");

            // LoadData_Det filters by m_iWorkKey, not by the parsed start time.
            LoadData_Det();
        }

        private void LoadData_Det()
        {
            // Expected cash is the opening float plus cash receipts. A float of 100000 and cash
            // receipts of 250000 show '100,000', '250,000' and '350,000' in the three labels.
            double dStartAmount = 0;
            double dSaleAmount = 0;
            double dSumAmount = 0;

            dStartAmount = GetStartAmount();
            // SetComma receives the double's default ToString text and only inserts group
            // separators into its integer part.
            lab_StartMoney.Content = SetComma(dStartAmount.ToString());

            dSaleAmount = GetReceiveAmount();
            lab_CashSale.Content = SetComma(dSaleAmount.ToString());

            // lab_StartCash holds the sum that CalcSumCash later parses back as the expected cash,
            // so its text must stay parseable as a number.
            dSumAmount = dStartAmount + dSaleAmount;
            lab_StartCash.Content = SetComma(dSumAmount.ToString());
        }

        /// <summary>
        /// Sheet에 보여준다.
        /// </summary>
        private void RefreshSheet()
        {
            // GetDataTable builds a new table on each call, so assigning ItemsSource replaces any
            // rows shown before.
            DataTable SheetInfo = GetDataTable(m_iWorkKey);

            dataGrid1.ItemsSource = SheetInfo;
        }

        /// <summary>
        /// Sheet에 보여줄 수 있는 형태로 변경한다.
        /// </summary>
        /// <returns></returns>
        private System.Data.DataTable GetDataTable(int _iKey)
        {
            // Returns a six-row table whose row order is fixed and addressed by index below: 0
            // cash, 1 card, 2 cash+card, 3 credit, 4 deposit discount, 5 points. Columns with
            // suffix 1 hold receipt groups that carry a dealidx, plus the unpaid sales in row 3.
            // Suffix 2 holds the group without a dealidx, and suffix 3 holds the overall figure.
            String sSql;
            double dCash = 0;
            double dCard = 0;
            double dDc = 0;
            double dPoint = 0;
            bool bDeal = false;

            DataTable oSheetTable = null;
            DataTable oSaleTable = null;
            DataTable oSaleDealTable = null;

            // 시트 초기화
            sSql = " select '' as rtype, 0 as cnt1, 0 as amount1,  0 as cnt2,0 as amount2, 0 as cnt3, 0 as amount3 from dual where 1 = 2 ";
            // The condition 1 = 2 returns no rows, so the query yields only the seven columns; the
            // loop below adds the rows.
            oSheetTable = GVar.Db.GetDataTable(sSql, true);

            // Each row gets its label from the switch. All six numeric cells start at zero so that
            // the Double.Parse(...ToString()) accumulations below never meet an empty cell,
            // because DBNull's empty text would make Double.Parse throw.
            for (int i = 0; i < 6; i++)
            {
                DataRow oRow;

                oRow = oSheetTable.NewRow();

                switch (i)
                {
                    case 0 :
                        oRow["rtype"] = "현금";
                        break;
                    case 1 :
                        oRow["rtype"] = "카드";
                        break;
                    case 2 :
                        oRow["rtype"] = "현금+카드";
                        break;
                    case 3:
                        oRow["rtype"] = "외상";
                        break;
                    case 4:
                        oRow["rtype"] = "입금할인";
                        break;
                    case 5:
                        oRow["rtype"] = "포인트";
                        break;
                }

                oRow["cnt1"] = 0;
                oRow["amount1"] = 0;
                oRow["cnt2"] = 0;
                oRow["amount2"] = 0;
                oRow["cnt3"] = 0;
                oRow["amount3"] = 0;

                oSheetTable.Rows.Add(oRow);
            }

            // 판매전표
            sSql = "";
            sSql += " select ";
            // A null dealidx is mapped to -1 in both the select and the group by. Every receipt
            // without a sale link therefore collapses into one group and adds at most one to each
            // not-linked count.
            sSql += " IIF(ISNULL(r.dealidx), -1, r.dealidx) as dealidx, ";
            // Dealtype 0 sums into cash and dealtype 1 into card. Points and discounts are summed
            // over every receipt in the group, whatever its dealtype.
            sSql += " SUM(IIF(r.dealtype = 0, r.amount, 0)) AS sum_cash, ";
            sSql += " SUM(IIF(r.dealtype = 1, r.amount, 0)) AS sum_card, ";
            sSql += " SUM(usepoint) AS sum_pt, ";
            sSql += " SUM(dc) AS sum_dc ";
            sSql += " from receive as r ";
            sSql += " where ";
            // Only input types 10 and 11, uncancelled receipts and the given shift key are
            // counted.
            sSql += " r.input_type in ( 10,11) ";
            sSql += " and r.cancel_flag = 0 ";
            sSql += " and r.pos_close_key = " + _iKey;

            // Ver 8.0.41 영수/취소 금액이 같은 건이 나옴.
            sSql += " and (r.amount + r.usepoint + r.dc) <> 0 ";

            sSql += " group by IIF(ISNULL(r.dealidx), -1, r.dealidx) ";

            oSaleTable = GVar.Db.GetDataTable(sSql);

            // An empty result skips the loop and leaves the cash, card, cash+card, discount and
            // point rows at zero.
            if (oSaleTable.Rows.Count > 0)
            {
                // 반복문
                for (int i = 0; i < oSaleTable.Rows.Count; i++)
                {
                    DataRow oRow = oSaleTable.Rows[i];

                    // The -1 from the SQL marks the group without a sale link; any other value
                    // counts as linked.
                    if (Int32.Parse(oRow["dealidx"].ToString()) == -1)
                        bDeal = false ;
                    else
                        bDeal = true;

                    // These unboxing casts need the provider to return the sums as double; another
                    // numeric type would throw InvalidCastException.
                    dCash = (double)oRow["sum_cash"];
                    dCard = (double)oRow["sum_card"];
                    dDc = (double)oRow["sum_dc"];
                    dPoint = (double)oRow["sum_pt"];

                    // The case is chosen per group: cash and card both nonzero, cash only, or card
                    // only. A group with neither adds nothing to rows 0 to 2, but it still reaches
                    // the discount and point steps below.
                    if (dCash != 0 && dCard != 0)
                    {
                        // 현금+카드
                        if (bDeal == true)
                        {
                            // 매출
                            oSheetTable.Rows[2]["cnt3"] = Double.Parse(oSheetTable.Rows[2]["cnt3"].ToString()) + 1;
                            // For example, a linked group with cash 30000 and card 20000 adds 1
                            // and 50000 to both the overall and linked columns of row 2.
                            oSheetTable.Rows[2]["amount3"] = Double.Parse(oSheetTable.Rows[2]["amount3"].ToString()) + dCash + dCard;

                            // 현금/카드
                            oSheetTable.Rows[2]["cnt1"] = Double.Parse(oSheetTable.Rows[2]["cnt1"].ToString()) + 1;
                            oSheetTable.Rows[2]["amount1"] = Double.Parse(oSheetTable.Rows[2]["amount1"].ToString()) + dCash + dCard;

                            oSheetTable.Rows[2].AcceptChanges();
                        }
                        else
                        {
                            // 매출
                            oSheetTable.Rows[0]["cnt3"] = Double.Parse(oSheetTable.Rows[0]["cnt3"].ToString()) + 1 ;
                            // An unlinked group that has both methods is split. Its cash goes to
                            // row 0 and its card to row 1, each counted once in the overall and
                            // not-linked columns, and row 2 is left untouched.
                            oSheetTable.Rows[0]["amount3"] = Double.Parse(oSheetTable.Rows[0]["amount3"].ToString()) + dCash ;

                            // 현금
                            oSheetTable.Rows[0]["cnt2"] = Double.Parse(oSheetTable.Rows[0]["cnt2"].ToString()) + 1 ;
                            oSheetTable.Rows[0]["amount2"] = Double.Parse(oSheetTable.Rows[0]["amount2"].ToString()) + dCash ;

                            oSheetTable.Rows[0].AcceptChanges();

                            // 매출
                            oSheetTable.Rows[1]["cnt3"] = Double.Parse(oSheetTable.Rows[1]["cnt3"].ToString()) + 1 ;
                            oSheetTable.Rows[1]["amount3"] = Double.Parse(oSheetTable.Rows[1]["amount3"].ToString()) + dCard ;

                            // 카드
                            oSheetTable.Rows[1]["cnt2"] = Double.Parse(oSheetTable.Rows[1]["cnt2"].ToString()) + 1 ;
                            oSheetTable.Rows[1]["amount2"] = Double.Parse(oSheetTable.Rows[1]["amount2"].ToString()) + dCard ;

                            oSheetTable.Rows[1].AcceptChanges();
                        }
                    }
                    else if (dCash != 0)
                    {
                        // 현금
                        oSheetTable.Rows[0]["cnt3"] = Double.Parse(oSheetTable.Rows[0]["cnt3"].ToString()) + 1 ;
                        // A cash-only group always adds to row 0's overall column, then to its
                        // linked or not-linked column depending on bDeal.
                        oSheetTable.Rows[0]["amount3"] = Double.Parse(oSheetTable.Rows[0]["amount3"].ToString()) + dCash ;

                        oSheetTable.Rows[0].AcceptChanges();

                        if (bDeal == true)
                        {
                            // 10026 - 현금/카드 현금에 판매전표 건 표시
                            oSheetTable.Rows[0]["cnt1"] = Double.Parse(oSheetTable.Rows[0]["cnt1"].ToString()) + 1;
                            oSheetTable.Rows[0]["amount1"] = Double.Parse(oSheetTable.Rows[0]["amount1"].ToString()) + dCash ;

                            oSheetTable.Rows[0].AcceptChanges();
                        }
                        else
                        {
                            oSheetTable.Rows[0]["cnt2"] = Double.Parse(oSheetTable.Rows[0]["cnt2"].ToString()) + 1 ;
                            oSheetTable.Rows[0]["amount2"] = Double.Parse(oSheetTable.Rows[0]["amount2"].ToString()) + dCash ;

                            oSheetTable.Rows[0].AcceptChanges();
                        }
                    }
                    else if (dCard != 0)
                    {
                        // 카드
                        oSheetTable.Rows[1]["cnt3"] = Double.Parse(oSheetTable.Rows[1]["cnt3"].ToString()) + 1 ;
                        // A card-only group mirrors the cash case on row 1.
                        oSheetTable.Rows[1]["amount3"] = Double.Parse(oSheetTable.Rows[1]["amount3"].ToString()) + dCard ;

                        oSheetTable.Rows[1].AcceptChanges();

                        if (bDeal == true)
                        {
                            // 10026 - 현금/카드 카드에 판매전표 건 표시
                            // 카드
                            oSheetTable.Rows[1]["cnt1"] = Double.Parse(oSheetTable.Rows[1]["cnt1"].ToString()) + 1 ;
                            oSheetTable.Rows[1]["amount1"] = Double.Parse(oSheetTable.Rows[1]["amount1"].ToString()) + dCard ;

                            oSheetTable.Rows[1].AcceptChanges();
                        }
                        else
                        {
                            oSheetTable.Rows[1]["cnt2"] = Double.Parse(oSheetTable.Rows[1]["cnt2"].ToString()) + 1 ;
                            oSheetTable.Rows[1]["amount2"] = Double.Parse(oSheetTable.Rows[1]["amount2"].ToString()) + dCard ;

                            oSheetTable.Rows[1].AcceptChanges();
                        }
                    }

                    // 입금할인 - 건수를 0보다 클때만 표시하게 변경 (2020.06.12 등급별 할인율)
                    oSheetTable.Rows[4]["amount3"] = Double.Parse(oSheetTable.Rows[4]["amount3"].ToString()) + dDc ;

                    // Every group's discount is added to row 4's overall amount, but the count
                    // rises only when the discount is the group's sole nonzero value. Cash 10000
                    // with dc 500 adds 500 to the amount and nothing to the count.
                    if (dDc != 0 && dCash == 0 && dCard == 0 && dPoint == 0)
                    {
                        oSheetTable.Rows[4]["cnt3"] = Double.Parse(oSheetTable.Rows[4]["cnt3"].ToString()) + 1 ;
                    }

                    // 포인트
                    oSheetTable.Rows[5]["amount3"] = Double.Parse(oSheetTable.Rows[5]["amount3"].ToString()) + dPoint;

                    // Points follow the same rule as discounts: the amount is always added, and
                    // the count only when points are the group's sole nonzero value.
                    if (dPoint != 0 && dCash == 0 && dCard == 0 && dDc == 0)
                    {
                        oSheetTable.Rows[5]["cnt3"] = Double.Parse(oSheetTable.Rows[5]["cnt3"].ToString()) + 1;
                    }

                    // The discount and point amounts and counts are repeated into the linked or
                    // not-linked columns under the same sole-value conditions.
                    if (bDeal == true)
                    {
                        oSheetTable.Rows[4]["amount1"] = Double.Parse(oSheetTable.Rows[4]["amount1"].ToString()) + dDc ;

                        if (dDc != 0 && dCash == 0 && dCard == 0 && dPoint == 0)
                        {
                            oSheetTable.Rows[4]["cnt1"] = Double.Parse(oSheetTable.Rows[4]["cnt1"].ToString()) + 1;
                        }

                        oSheetTable.Rows[5]["amount1"] = Double.Parse(oSheetTable.Rows[5]["amount1"].ToString()) + dPoint;

                        if (dPoint != 0 && dCash == 0 && dCard == 0 && dDc == 0)
                        {
                            oSheetTable.Rows[5]["cnt1"] = Double.Parse(oSheetTable.Rows[5]["cnt1"].ToString()) + 1;
                        }
                    }
                    else
                    {
                        oSheetTable.Rows[4]["amount2"] = Double.Parse(oSheetTable.Rows[4]["amount2"].ToString()) + dDc ;

                        if (dDc != 0 && dCash == 0 && dCard == 0 && dPoint == 0)
                        {
                            oSheetTable.Rows[4]["cnt2"] = Double.Parse(oSheetTable.Rows[4]["cnt2"].ToString()) + 1;
                        }
                        // 포인트 - 건수를 0보다 클때만 표시하게 변경 (2020.06.12 등급별 할인율)
                        oSheetTable.Rows[5]["amount2"] = Double.Parse(oSheetTable.Rows[5]["amount2"].ToString()) + dPoint;

                        if (dPoint != 0 && dCash == 0 && dCard == 0 && dDc == 0)
                        {
                            oSheetTable.Rows[5]["cnt2"] = Double.Parse(oSheetTable.Rows[5]["cnt2"].ToString()) + 1;
                        }
                    }

                    // Rows 4 and 5 are marked unchanged after each group's updates, as is done for
                    // the rows touched above.
                    oSheetTable.Rows[4].AcceptChanges();
                    oSheetTable.Rows[5].AcceptChanges();
                }
            }

            // 판매금액까지 입력되고 영수가 완료되지 않은 경우
            sSql = " select a.midx, sum(b.tot_amt) as tot_amt from sale_m as a " ;

            // Sale headers are joined to their detail lines so that tot_amt can be summed per sale
            // (midx).
            sSql += " inner join sale_d as b ";
            sSql += " on a.midx = b.midx ";

            sSql += " where " ;
            // This query also filters on the logged-in office code, which the receipt query does
            // not.
            sSql += " a.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " and a.input_type in ( 10,11) " ;
            sSql += " and a.pos_close_key = " + _iKey;

            // 영수의 dealidx가 now()인 경우 외상이 들어가므로 not exists 조건 추가
            sSql += " and NOT EXISTS " ;
            sSql += " ( " ;
            sSql += " select " ;
            sSql += " 1 " ;
            sSql += " from receive as r " ;
            sSql += " where " ;
            // A sale is excluded when any uncancelled, nonzero receipt of the same shift
            // references it through dealidx; only sales with no such receipt remain.
            sSql += " a.midx = r.dealidx " ;
            sSql += " and r.input_type in ( 10,11) " ;
            sSql += " and r.cancel_flag = 0 ";
            sSql += " and r.pos_close_key = " + _iKey;

            // Ver 8.0.41 영수/취소 금액이 같은 건이 나옴.
            sSql += " and (r.amount + r.usepoint + r.dc) <> 0 " ;
            sSql += " ) " ;
            sSql += " group by a.midx " ;
            // Sales whose detail lines sum to zero are dropped after grouping.
            sSql += " having sum(b.tot_amt) <> 0 ";

            oSaleDealTable = GVar.Db.GetDataTable(sSql);

            if (oSaleDealTable.Rows.Count > 0)
            {
                // 반복문
                for (int i = 0; i < oSaleDealTable.Rows.Count; i++)
                {
                    DataRow oRow = oSaleDealTable.Rows[i];

                    // 외상허출 합계/현금 일때 건, 금액 더하기
                    oSheetTable.Rows[3]["cnt3"] = Double.Parse(oSheetTable.Rows[3]["cnt3"].ToString()) + 1 ;
                    // Each remaining sale adds one and its total to both the overall and linked
                    // columns of row 3. tot_amt is unboxed as double, so it must come back with
                    // that type.
                    oSheetTable.Rows[3]["amount3"] = Double.Parse(oSheetTable.Rows[3]["amount3"].ToString()) + (double)oRow["tot_amt"] ;
                    oSheetTable.Rows[3]["cnt1"] = Double.Parse(oSheetTable.Rows[3]["cnt1"].ToString()) + 1 ;
                    oSheetTable.Rows[3]["amount1"] = Double.Parse(oSheetTable.Rows[3]["amount1"].ToString()) + (double)oRow["tot_amt"] ;

                    oSheetTable.Rows[3].AcceptChanges();
                }
            }

            // When it returns, the table has exactly six rows, whatever the queries found.
            return oSheetTable;
        }

        #endregion

        #region Grid Event

        /// <summary>
        /// Data 지우기
        /// </summary>
        private void DataClear()
        {
            // The amount labels get '0' rather than empty text because CalcSumCash parses
            // lab_StartCash with double.Parse, which throws on an empty string.
            lab_StartTime.Content = "";
            lab_StartMoney.Content = "0";
            lab_CashSale.Content = "0";
            lab_StartCash.Content = "0";
        }

        /// <summary>
        /// 기초금 정보 조회
        /// </summary>
        /// <returns></returns>
        private double GetStartAmount()
        {
            // Looks up the opening float (itype 0) for this shift key, the logged-in user and the
            // office. With no row it returns 0, and with several rows it uses only the first.
            DataTable oCash;
            String sSql = string.Empty;
            double dCash = 0;

            // 기초금 없으면 0, 아니면 리턴을 해준다.
            sSql = " select amount from posmoney  ";
            sSql += " where ";
            sSql += " itype = 0 ";                                      // 기초금(0)
            sSql += " and pos_close_key = " + m_iWorkKey;
            sSql += " and regucode = " + GVar.LoginUser.UserCode;
            sSql += " and ocode = " + GVar.LoginUser.OfficeCode;

            oCash = GVar.Db.GetDataTable(sSql);

            if (oCash.Rows.Count == 0)
                dCash = 0;
            else
                dCash = double.Parse(oCash.Rows[0]["amount"].ToString());

            return dCash;
        }

        /// <summary>
        /// 현금 매출 조회
        /// </summary>
        /// <returns></returns>
        private double GetReceiveAmount()
        {
            DataTable oSale;
            String sSql = string.Empty;
            double dSale = 0;

            // IIF(ISNULL(...)) turns the null sum of an empty match into 0, so the aggregate row
            // parses; the Rows.Count check also covers an empty table.
            sSql = " select IIF(ISNULL(sum(amount)), 0, sum(amount))  as cashamount from receive " ;
            sSql += " where " ;
            sSql += " dealtype = 0 ";                                     // 현금
            sSql += " and input_type in (10,11)";                         // POS
            // The filter is dealtype 0, input types 10 and 11 and the shift key, with no user or
            // office condition.
            sSql += " and pos_close_key = " + m_iWorkKey;

            oSale = GVar.Db.GetDataTable(sSql);

            if (oSale.Rows.Count == 0)
                dSale = 0;
            else
                dSale = double.Parse(oSale.Rows[0]["cashamount"].ToString());

            return dSale;
        }

        #endregion

        #region 수금액 화폐단위 액수별 갯수 레이블 데이터
        /// <summary>
        /// Each denomination box follows the same pattern. Empty text gives 0; otherwise the count
        /// is parsed and multiplied by the face value, the product is shown with group separators,
        /// and CalcSumCash recomputes the totals. Here '3' gives 150000, shown as '150,000'.
        /// </summary>
        private void txtFive_M_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Fivecount, FiveSum;

            if (txtFive_M.Text.ToString() == "")
                FiveSum = 0;
            else
            {
                // TryParse sets the count to 0 when the text is not a number, so input such as
                // 'abc' shows 0 instead of throwing.
                Double.TryParse(txtFive_M.Text.ToString(), out Fivecount);

                // 화폐단위 오만원 설정
                FiveSum = 50000 * Fivecount;
            }

            // The format has no decimal places, so a fractional product is rounded in the label,
            // and CalcSumCash sums those rounded label values.
            labFive_M.Content = string.Format("{0:##,##0}", FiveSum);

            // 현시재를 계산함
            CalcSumCash();
        }

        /// <summary>
        /// Same pattern for the 10000 note: '2' gives 20000, shown as '20,000'.
        /// </summary>
        private void txtOne_M_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Onecount, OneSum;

            if (txtOne_M.Text.ToString() == "")
                OneSum = 0;
            else
            {
                Double.TryParse(txtOne_M.Text.ToString(), out Onecount);

                // 화폐단위 만원 설정
                OneSum = 10000 * Onecount;
            }

            labOne_M.Content = string.Format("{0:##,##0}", OneSum);

            CalcSumCash();
        }

        /// <summary>
        /// Same pattern for the 5000 note: '4' gives 20000.
        /// </summary>
        private void txtFive_H_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Fivecount, FiveSum;

            if (txtFive_H.Text.ToString() == "")
                FiveSum = 0;
            else
            {
                Double.TryParse(txtFive_H.Text.ToString(), out Fivecount);

                // 화폐단위 오천원 설정
                FiveSum = 5000 * Fivecount;
            }

            labFive_H.Content = string.Format("{0:##,##0}", FiveSum);

            // 현시재를 계산함
            CalcSumCash();
        }

        /// <summary>
        /// Same pattern for the 1000 note: '12' gives 12000, shown as '12,000'.
        /// </summary>
        private void txtOne_H_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Onecount, OneSum;

            if (txtOne_H.Text.ToString() == "")
                OneSum = 0;
            else
            {
                Double.TryParse(txtOne_H.Text.ToString(), out Onecount);

                // 화폐단위 천원 설정
                OneSum = 1000 * Onecount;
            }

            labOne_H.Content = string.Format("{0:##,##0}", OneSum);

            CalcSumCash();
        }

        /// <summary>
        /// Same pattern for the 500 coin: '3' gives 1500, shown as '1,500'.
        /// </summary>
        private void txtFive_B_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Fivecount, FiveSum;

            if (txtFive_B.Text.ToString() == "")
                FiveSum = 0;
            else
            {
                Double.TryParse(txtFive_B.Text.ToString(), out Fivecount);

                // 화폐단위 오백원 설정
                FiveSum = 500 * Fivecount;
            }

            labFive_B.Content = string.Format("{0:##,##0}", FiveSum);

            // 현시재를 계산함
            CalcSumCash();
        }

        /// <summary>
        /// Same pattern for the 100 coin: '5' gives 500.
        /// </summary>
        private void txtOne_B_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Onecount, OneSum;

            if (txtOne_B.Text.ToString() == "")
                OneSum = 0;
            else
            {
                Double.TryParse(txtOne_B.Text.ToString(), out Onecount);

                // 화폐단위 백원 설정
                OneSum = 100 * Onecount;
            }

            labOne_B.Content = string.Format("{0:##,##0}", OneSum);

            CalcSumCash();
        }

        /// <summary>
        /// Same pattern for the 50 coin: '3' gives 150.
        /// </summary>
        private void txtFive_T_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Fivecount, FiveSum;

            if (txtFive_T.Text.ToString() == "")
                FiveSum = 0;
            else
            {
                Double.TryParse(txtFive_T.Text.ToString(), out Fivecount);

                // 화폐단위 오십원 설정
                FiveSum = 50 * Fivecount;
            }

            labFive_T.Content = string.Format("{0:##,##0}", FiveSum);

            // 현시재를 계산함
            CalcSumCash();
        }

        /// <summary>
        /// Same pattern for the 10 coin: '7' gives 70.
        /// </summary>
        private void txtOne_T_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 컨트롤의 유무를 체크
            if (!TextIsValid())
            {
                return;
            }

            double Onecount, OneSum;

            if (txtOne_T.Text.ToString() == "")
                OneSum = 0;
            else
            {
                Double.TryParse(txtOne_T.Text.ToString(), out Onecount);

                // 화폐단위 십원 설정
                OneSum = 10 * Onecount;
            }

            labOne_T.Content = string.Format("{0:##,##0}", OneSum);

            CalcSumCash();
        }
        #endregion

        /// <summary>
        /// WPF can raise TextChanged while InitializeComponent is still building the window, before
        /// later named elements are assigned. The handlers then return early, so they never touch a
        /// null label or call CalcSumCash on a half-built window.
        /// </summary>
        private bool TextIsValid()
        {
            // 컨트롤의 유무를 체크
            if (txtFive_M == null || labFive_M == null ||
                txtOne_M == null || labOne_M == null ||
                txtFive_H == null || labFive_H == null ||
                txtOne_H == null || labOne_H == null ||
                txtFive_B == null || labFive_B == null ||
                txtOne_B == null || labOne_B == null ||
                txtFive_T == null || labFive_T == null ||
                txtOne_T == null || labOne_T == null ||
                 labTotal == null || labMinus == null)
                return false;

            return true;
        }

        /// <summary>
        /// 현시재를 계산한다.
        /// </summary>
        public void CalcSumCash()
        {
            // 총합계
            double dTotal = double.Parse(labFive_M.Content.ToString())
                       + double.Parse(labOne_M.Content.ToString())
                       + double.Parse(labFive_H.Content.ToString())
                       + double.Parse(labOne_H.Content.ToString())
                       + double.Parse(labFive_B.Content.ToString())
                       + double.Parse(labOne_B.Content.ToString())
                       + double.Parse(labFive_T.Content.ToString())
                       + double.Parse(labOne_T.Content.ToString());

            // dTotal adds the eight subtotal labels by parsing their formatted text back.
            // double.Parse accepts the group separators they contain under its default number
            // style, but empty or non-numeric label text would throw FormatException.
            labTotal.Content = SetComma(dTotal.ToString());

            // 현시재
            double dStartCash = double.Parse(lab_StartCash.Content.ToString());

            // 시재차액 = 현시재 - 총합계
            double dMinus = dStartCash - dTotal ;
            // The difference is expected minus counted. Expected 350000 and counted 340000 show
            // '10,000', while counting 355000 shows '-5,000'.
            labMinus.Content = SetComma(dMinus.ToString());
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            double sum;
            // The counted total and the difference are read back from their labels, not
            // recomputed.
            sum = double.Parse(labTotal.Content.ToString());

            double minus;
            minus = double.Parse(labMinus.Content.ToString());

            // The difference warning appears only when something was counted and a difference
            // remains. With nothing counted, or an exact match, the plain confirmation appears
            // instead. Answering No to either question leaves the window open without saving.
            if (sum != 0  && minus != 0)
            {
                if (MessageBox.Show("현시재와 차액이 있습니다. 그래도, 캐셔교대를 저장하시겠습니까?", "캐셔교대", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return;
            }
            else
                if (MessageBox.Show("정말 캐셔교대를 저장하시겠습니까?", "캐셔교대", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // After a successful SaveWorkShift, m_iWorkKey already holds the new row's code, so
            // the print below uses the newly saved shift.
            if (SaveWorkShift())
            {
                MsgBox.ShowInformation("근무교대가 완료되었습니다.",String.Empty);
                // The print setting is read as text from the setup window's configuration. When it
                // is missing, the default 'False' matches and a preview opens; any other stored
                // text skips printing.
                if(GMod.GetUserConfig("PosChgCashierSetUpWindow").GetValue("POS_정산서인쇄여부", false.ToString()) == false.ToString())
                {
                    PosReceiptPrint.PrintRcpt(m_iWorkKey, ReceiptType.WorkShift, this.Owner, ReportType.Preview);
                }
                // Setting DialogResult closes the dialog and reports true to the caller.
                this.DialogResult = true;
                return;
            }
            else
            {
                // A failed save shows an error and keeps the window open so the cashier can try
                // again.
                MessageBox.Show("근무교대시 오류가 발행하였습니다.");
            }
        }

        /// <summary>
        /// 마이데이타에 근무교대를 저장한다.
        /// </summary>
        /// <returns></returns>
        private bool SaveWorkShift()
        {
            // Runs four steps in order: fetch an empty workshift schema, add one new row, copy the
            // counts into it, and insert it. Any step that returns false stops the sequence, and
            // the method returns false.
            if (! SetWorkDataTable())
            {
                return false;
            }

            // 수령정보 테이블 새로 만들기
            NewDataTableWork();

            // 화면에 입력된 내용을 근무교대 테이블 에 대입한다.
            if (! AssignDataWork())
            {
                return false;
            }

            // 근무교대정보를 저장한다.
            if (! DbInsertWork())
            {
                return false;
            }

            return true;
        }

        #region DB Manage - Work Shift

        /// <summary>
        /// 결제정보 테이블을 세팅한다.
        /// </summary>
        /// <returns>세팅결과</returns>
        private bool SetWorkDataTable()
        {
            string sSql;

            // code = -1 selects no existing shift, which yields an empty table with the workshift
            // columns; any table held from before is disposed before it is replaced.
            sSql = "select * from workshift where code = -1";

            if ( m_dtTableWork != null)
            {
                m_dtTableWork.Dispose();
            }

            m_dtTableWork = GVar.Db.GetDataTable(sSql);

            // A null table from the query stops the save.
            if (m_dtTableWork == null)
            {
                 return false;
            }

            return true;
        }

        /// <summary>
        /// 수령 데이터 테이블을 새로 만든다.
        /// </summary>
        private void NewDataTableWork()
        {
            // Clear removes any rows; GetNewRow is relied on to add the single row that
            // AssignDataWork and DbInsertWork read as Rows[0].
            m_dtTableWork.Clear();
            m_dbWork.GetNewRow(m_dtTableWork);
        }

        /// <summary>
        /// Control에 입력된 정보를 근무교대수령 Table로 옮긴다.
        /// </summary>
        /// <returns>옮기기 결과</returns>
        private bool AssignDataWork()
        {
            System.Data.DataRow row = m_dtTableWork.Rows[0];

            // The eight counts are taken from the raw text boxes, not from the computed labels,
            // and stored in columns named by face value.
            TableBase.ChangedAssign(row, "qty50000", this.txtFive_M.Text);
            TableBase.ChangedAssign(row, "qty10000", this.txtOne_M.Text);
            TableBase.ChangedAssign(row, "qty5000", this.txtFive_H.Text);
            TableBase.ChangedAssign(row, "qty1000", this.txtOne_H.Text);
            TableBase.ChangedAssign(row, "qty500", this.txtFive_B.Text);
            TableBase.ChangedAssign(row, "qty100", this.txtOne_B.Text);
            TableBase.ChangedAssign(row, "qty50", this.txtFive_T.Text);
            TableBase.ChangedAssign(row, "qty10", this.txtOne_T.Text);

            // The row is tagged with the logged-in user and office codes.
            TableBase.ChangedAssign(row, "regucode", GVar.LoginUser.UserCode) ;
            TableBase.ChangedAssign(row, "ocode", GVar.LoginUser.OfficeCode) ;

            row.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 마이데이타에 수령정보를 저장한다.
        /// </summary>
        /// <returns>저장 결과</returns>
        private bool DbInsertWork()
        {
            // When InsertRow fails, nothing else changes and m_iWorkKey keeps the shift loaded at
            // startup.
            if (! m_dbWork.InsertRow(m_dtTableWork.Rows[0], true))
            {
                 return false;
            }

            // After a successful insert, the row's code is read back and becomes the current key,
            // replacing the key of the shift shown in the window.
            m_iWorkKey = Int32.Parse(m_dtTableWork.Rows[0]["code"].ToString()) ;

            return true;
        }

        #endregion

        private void btnCashierChange_Click(object sender, RoutedEventArgs e)
        {
            // Opens the shift management window modally with the same owner, then closes this
            // window with a true result whatever that window returned.
            new PosBWorkShiftManageWindow() { Owner = this.Owner }.ShowDialog();
            this.DialogResult = true;
        }

        private void btnCashierSetup_Click(object sender, RoutedEventArgs e)
        {
            // 환경설정 화면 오픈 후 저장 버튼을 클릭하여 저장하고 나면 저장되었다는 플로팅 메시지를 표시한다.
            bool? result = new PosChgCashierSetUpWindow() { Owner = this.Owner }.ShowDialog();

            // 저장 버튼을 클릭하여 창이 닫히지 않고 그냥 종료된 경우 플로팅 메시지 표시하지 않고 저장 버튼을 클릭한 경우에만 플로팅 메시지 표시
            if (result == true)
            {
                MjWpfForms.FloatMsg.Show("자료가 저장되었습니다.", this);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through Window_Closing, which saves the window configuration and the grid
            // layout.
            Close();
        }

        /// <summary>
        /// 숫자의 금액 출력에 콤마를 넣어줌
        /// </summary>
        /// <param name="argNum">Value Parameter</param>
        /// <returns></returns>
        private string SetComma(string argNum)
        {
            // Formats only the integer part with '#,0' and reattaches the fractional digits
            // unchanged, so '12345.678' becomes '12,345.678'. Text without a dot, such as
            // '-12345', becomes '-12,345'.
            string strResult = string.Empty;

            if (argNum.Contains(".")) // 소수점이 있는 경우
            {
                char[] delimiter = new char[] { '.' };
                string[] DotNum = argNum.Split(delimiter);

                // 정수부분에 컴마 처리
                string IntegerNum = string.Format(@"{0:#,0}", double.Parse(DotNum[0]));

                // 정수부분 소수점부분을 붙여서 리턴
                strResult = string.Format("{0}.{1}", IntegerNum, DotNum[1]);
            }
            else // 소수점이 없는 경우
            {
                // 음수 처리
                string IntegerNum = string.Format(@"{0:#,0}", double.Parse(argNum));
                strResult = string.Format("{0}", IntegerNum);
            }

            return strResult;
        }
    }
}
