using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;


namespace J3Main
{
    /// <summary>
    /// ProfitCalcWindow.xaml에 대한 상호 작용 논리 비즈니스 클래스
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class ProfitCalcWindow : Window
    {
        /// <summary>
        /// Per-user settings store for this window, looked up by the window's type name. It holds
        /// the selected method index and the stock-move checkbox state, while the two VAT flags
        /// live in the shared GVar.ConfigDB instead.
        /// </summary>
        MjLib.IConfigManager m_cfgForm = null;

        /// <summary>
        /// Optional preset range as date text. When m_sSdate is non-empty, InitControls parses both
        /// values with DateTime.Parse, so a caller that sets the start must also set a parseable
        /// end or loading throws.
        /// </summary>
        public string m_sSdate = string.Empty;
        public string m_sEdate = string.Empty;
        
        /// <summary>
        /// Working tables for the moving-average pass. The out and in tables are copies taken in
        /// ProdCalc_MoveAvg, the before table holds pre-period daily outflows, and the move table
        /// is the running ledger that SetMovePriceColumns creates and GetBeforeMovePrice appends
        /// to.
        /// </summary>
        private DataTable m_dTOutTable_Back = null;
        private DataTable m_dTInTable_Back = null;
        private DataTable m_dTOutBeforeTable_Back = null;
        private DataTable m_dTMoveTable_Back = null;
        /// <summary>
        /// Per-product row counts from GetMainDataTable; ThreadPoolCalc reads its pcode column in
        /// row order to build batches of ten product codes.
        /// </summary>
        private DataTable m_dMutilTable = null;

        /// <summary>
        /// Last sequence number given to a ledger row. GetBeforeMovePrice sorts by seq descending
        /// to find the newest state for a product and warehouse, so this value must only grow
        /// during one pass; it is reset to zero at the start of ProdCalc_MoveAvg.
        /// </summary>
        private int m_iMoveSeq = 0;
        /// <summary>
        /// Chooses the run path in btnCngCalc_Click and the label format in CalctimeNow. The value
        /// 0 runs EachCalc and shows elapsed time only; any other value runs MutilCalc and appends
        /// current/total product counts.
        /// </summary>
        private int m_iCalcType = 0;

        /// <summary>
        /// True only while btnCngCalc_Click is running a calculation; tmr_Tick stops its timer on
        /// the first tick after it turns false.
        /// </summary>
        private bool m_bCalcNow = false;
        /// <summary>
        /// Start time of the current run, taken from GetServerTime; CalctimeNow subtracts it from
        /// the current time to get the elapsed span.
        /// </summary>
        private DateTime m_CalcTime = DateTime.Now;
        /// <summary>
        /// Product counters for the batched path. The total is the row count of m_dMutilTable, and
        /// the current count rises by ten for each waited batch, capped at the total.
        /// </summary>
        private int m_CalcTotalCnt = 0;
        private int m_CalcCurCnt = 0;

        public ProfitCalcWindow()
        {
            InitializeComponent();

            // The config store must exist before Window_Loaded, because InitControls reads the
            // saved method index from it straight away.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // InitControls returns true on every path it can complete, so the close branch only
            // matters if that method is changed to report failure.
            if (!InitControls())
            {
                this.Close();
                return;
            }
            // Runs after InitControls so the method index is restored before the run path is
            // fixed.
            GetCalcType();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The authority check is keyed by this window's type name and closes the window when
            // view-or-use rights are refused.
            if(!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                this.Close();
                return;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // btnCngCalc_Click disables the whole window during a run. WPF coerces a child's
            // IsEnabled to false while its parent is disabled, so closing is refused until the run
            // ends and the window is enabled again.
            if (!this.btnClose.IsEnabled)
            {
                e.Cancel = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private bool InitControls()
        {
            // The pair keys 0, 1 and 2 match the SelectedIndex cases in EachCalc and MutilCalc
            // (FIFO, moving average, base purchase price). The selected index, not the label, is
            // what gets saved to configuration.
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            list.Add(new KeyValuePair<int, string>(0, "선입선출법"));
            list.Add(new KeyValuePair<int, string>(1, "이동평균법"));
            list.Add(new KeyValuePair<int, string>(2, "기본매입가"));
            this.cmbCalcType.ItemsSource = list;
            // The saved index is stored as text; the default "0" selects FIFO when nothing is
            // saved, and text that is not an integer makes Int32.Parse throw during load.
            this.cmbCalcType.SelectedIndex = Int32.Parse(m_cfgForm.GetValue("매출이익계산_계산법", "0").ToString());

            // The flag is stored as bool.ToString() text, so only the exact text "False" (or a
            // missing key, which yields that default) leaves the box unchecked; any other stored
            // text checks it. GetInDataTable reads this box to decide whether a purchase unit
            // price includes VAT.
            if (GVar.ConfigDB.GetValue("매출이익계산_매입원가부가세포함", false.ToString())
                == false.ToString())
            {
                this.chkAddVat.IsChecked = false;
            }
            else
            {
                this.chkAddVat.IsChecked = true;
            }

            // Same text comparison for the sale-VAT flag, also read from the shared configuration
            // so every user sees the same setting.
            if (GVar.ConfigDB.GetValue("매출이익계산_매출부가세별도", false.ToString())
                == false.ToString())
            {
                this.chkSaleVatAdd.IsChecked = false;
            }
            else
            {
                this.chkSaleVatAdd.IsChecked = true;
            }

            // Same pattern, but read from the per-user store.
            if (m_cfgForm.GetValue("chkAutoCalcStockMove", false.ToString())
                == false.ToString())
            {
                this.chkAutoCalcStockMove.IsChecked = false;
            }
            else
            {
                this.chkAutoCalcStockMove.IsChecked = true;
            }

            // An empty preset start means no range was handed in, so the picker defaults to today.
            if (this.m_sSdate == string.Empty)
            {
                this.dtpDate.ToDay();
            }
            else
            {
                this.SetDate();
            }

            return true;
        }

        private void SetDate()
        {
            // Both presets go through DateTime.Parse, so their text must follow a format the
            // current culture accepts.
            this.dtpDate.SelectedDate1 = DateTime.Parse(this.m_sSdate);
            this.dtpDate.SelectedDate2 = DateTime.Parse(this.m_sEdate);
        }

        private void cmbCalcType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex in InitControls raises this event with nothing removed;
            // returning early keeps that initial restore from writing the same value back to
            // configuration.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            m_cfgForm.SetValue("매출이익계산_계산법", this.cmbCalcType.SelectedIndex.ToString());
        }

        private void chkAddVat_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool whose text is "True" or "False", which matches the
            // comparison InitControls uses when reading it back. This flag is shared through
            // GVar.ConfigDB rather than stored per user.
            GVar.ConfigDB.SetValue("매출이익계산_매입원가부가세포함",this.chkAddVat.IsChecked.ToString());
        }

        private void chkSaleVatAdd_Click(object sender, RoutedEventArgs e)
        {
            // Shared flag saved in the same text form as the VAT-inclusion flag.
            GVar.ConfigDB.SetValue("매출이익계산_매출부가세별도", this.chkSaleVatAdd.IsChecked.ToString());
        }

        private void chkAutoCalcStockMove_Click(object sender, RoutedEventArgs e)
        {
            // Stored per user, unlike the two VAT flags.
            m_cfgForm.SetValue("chkAutoCalcStockMove", this.chkAutoCalcStockMove.IsChecked.ToString());
        }

        private void btnCngCalc_Click(object sender, RoutedEventArgs e)
        {
            // CalcValidation can change the picker dates and already runs an UPDATE, so everything
            // after this point reads the range from the picker again.
            if (!CalcValidation())
            {
                return;
            }

            // Disabling the window also disables btnClose through WPF's IsEnabled coercion, which
            // Window_Closing relies on to refuse closing mid-run.
            this.IsEnabled = false;

            m_bCalcNow = true;
            // The elapsed clock and the 100 ms timer start before the counters are reset and the
            // calculation begins.
            m_CalcTime = GetServerTime();
            SetTimer();

            m_CalcTotalCnt = 0;
            m_CalcCurCnt = 0;

            // m_iCalcType is set by GetCalcType on load; 0 routes to the single-pass methods in
            // EachCalc.
            if (m_iCalcType == 0)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                this.EachCalc();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                this.MutilCalc();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }

            // Clearing the flag lets the timer stop itself on its next tick. Re-enabling the
            // window re-enables btnClose, so Window_Closing stops cancelling.
            m_bCalcNow = false;

            this.IsEnabled = true;
        }

        private void SetTimer()
        {
            // A new DispatcherTimer is created for each run. It ticks on the UI dispatcher every
            // 100 ms and stops itself once m_bCalcNow is false, so no field keeps a reference to
            // it.
            System.Windows.Threading.DispatcherTimer tmr = new System.Windows.Threading.DispatcherTimer();
            tmr.Interval = TimeSpan.FromMilliseconds(100);
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Start();
        }

        private void tmr_Tick(Object sender, EventArgs e)
        {
            // The label is refreshed before the stop check, so the final tick still writes the
            // finished elapsed time.
            this.CalctimeNow();

            if (!m_bCalcNow)
            {
                ((System.Windows.Threading.DispatcherTimer)sender).Stop();
            }
        }

        private void CalctimeNow()
        {
            string sConTitle = string.Empty;
            sConTitle = "경과시간 : ";

            int iHour = 0;
            int iMin = 0;
            int iSec = 0;

            TimeSpan span = this.GetServerTime() - m_CalcTime;

            // Rounding up to whole seconds makes the double's text an integer so Int32.Parse
            // accepts it. For example, 3725.2 s becomes 3726, giving 1 h (3726/3600), 2 min
            // (126/60) and 6 s (126%60).
            Double dTotalSec = Math.Ceiling(span.TotalSeconds);
            iSec = Int32.Parse(dTotalSec.ToString());

            iHour = iSec / 3600;
            iMin = (iSec % 3600) / 60;
            iSec = (iSec % 3600) % 60;

            // The FIFO/average path shows time only. The batched path also shows products done out
            // of the total, e.g. (30/123) after three waited batches.
            if (this.m_iCalcType == 0)
            {
                this.lab_name_time.Content = sConTitle + iHour.ToString() + "시 " + iMin.ToString() + "분 " + iSec.ToString() + "초";
            }
            else
            { 
                this.lab_name_time.Content = sConTitle + iHour.ToString() + "시 " + iMin.ToString() + "분 " + iSec.ToString() + "초 (" + m_CalcCurCnt.ToString() + "/" + m_CalcTotalCnt.ToString() + ")";
            }
        }

        private DateTime GetServerTime()
        {
            // Returns the local machine clock, not a database time. Both ends of the elapsed-time
            // difference come from here, so they are comparable.
            return System.DateTime.Now;
        }

        private bool CalcValidation()
        {
            string sSql = string.Empty;
            // Last carry-over date as text, read with default "000000", which stands for no
            // carry-over and is mapped to an early date so no range starts before it. Any other
            // stored text must be parseable by DateTime.Parse.
            string sLastMon = GVar.ConfigDB.GetValue("최종이월일자", "000000", false);
            DateTime dateLastMon = DateTime.Now;

            if (sLastMon == "000000")
            {
                dateLastMon = new DateTime(1900, 1, 1);
            }
            else
            {
                dateLastMon = DateTime.Parse(sLastMon);
            }

            DateTime dateTempSel = DateTime.Now;
            
            // Rejects a range whose end precedes its start, comparing the date parts only.
            if(DateTime.Compare(this.dtpDate.SelectedDate2.Date ,this.dtpDate.SelectedDate1.Date) < 0)
            {
                MessageBox.Show("기간의 종료일자가 시작일자보다 더 작습니다." + Environment.NewLine + "기간을 확인바랍니다.", "확인");
                return false;
            }


            // Let D be the carry-over date. A start on or before D is moved to the day after D
            // once the user confirms. If the end is also on or before D, both ends are moved, so
            // the range shrinks to that single day. Answering No aborts the run before anything is
            // written.
            if (DateTime.Compare(this.dtpDate.SelectedDate1.Date, dateLastMon) <= 0)
            {
                dateTempSel = dateLastMon.AddDays(1);
                
                if (DateTime.Compare(this.dtpDate.SelectedDate2.Date, dateLastMon) <= 0)
                {
                    if (MessageBox.Show("이익계산 종료일자가 최종이월일자[" + dateLastMon.ToString("yyyy-MM-dd") + "]에 포함되기 때문에" + Environment.NewLine +
                                    "이익계산일자를 마감일자 이후[" + dateTempSel.ToString("yyyy-MM-dd") + "]로 설정하여" + Environment.NewLine + "처리를 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return false;
                    }

                    this.dtpDate.SelectedDate1 = dateTempSel;
                    this.dtpDate.SelectedDate2 = dateTempSel;
                }
                else
                {
                    if (MessageBox.Show("이익계산 시작일자가 최종이월일자[" + dateLastMon.ToString("yyyy-MM-dd") + "]에 포함되기 때문에" + Environment.NewLine +
                                    "시작일자를 최종이월일자 이후[" + dateTempSel.ToString("yyyy-MM-dd") + "]로 설정하여" + Environment.NewLine + "처리를 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return false;
                    }

                    this.dtpDate.SelectedDate1 = dateTempSel;
                }
            }

            // Both dates are midnight values, so TotalDays is whole and its text parses as an
            // integer. A same-day range gives 0, and the check below accepts differences of 0 to
            // 99 days.
            TimeSpan time = this.dtpDate.SelectedDate2.Date - this.dtpDate.SelectedDate1.Date;
            Double dTotalDays = time.TotalDays;
            int iDays = Int32.Parse(dTotalDays.ToString());

            if (iDays >= 100)
            {
                MessageBox.Show("기간이 너무 깁니다. 최장 3개월까지 한번에 처리가능합니다." + Environment.NewLine +
                                "기간이 너무 길경우, 서버의 처리부하로 인해 장애발생의" + Environment.NewLine +
                                "원인이 되기 때문에 제한합니다.", "확인");
                return false;
            }

            // Before any method runs, product code 1 lines dated in the range have their cost
            // reset to 0. This statement has no office condition in its filter.
            sSql = string.Empty;
            sSql = " update sale_m as a ";
            sSql += " inner join sale_d as b on a.midx = b.midx ";
            sSql += " set ";
            sSql += " b.cost_amt = 0 ";
            sSql += " where ";
            sSql = sSql + " a.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " and b.pcode = 1 "; // 임의상품인경우

            // Only a negative ExecuteNonQuery result counts as failure and stops the run; zero
            // affected rows passes.
            if (GVar.Db.ExecuteNonQuery(sSql) < 0)
            {
                MessageBox.Show("해당기간내 임의상품 단가초기화시 오류가 발생하였습니다.", "확인");
                return false;
            }
            
            return true;
        }

        private void GetCalcType()
        {
            // Sets the single-pass value; Window_Loaded calls this once after InitControls.
            m_iCalcType = 0;
        }

        private void EachCalc()
        {
            // The combo index chooses the method; an index outside 0–2 runs nothing.
            switch (this.cmbCalcType.SelectedIndex)
            {
                case 0:
                    this.ProdCalc_FiFo(); // 선입선출법
                    break;
                case 1:
                    this.ProdCalc_MoveAvg(); // 이동평균법
                    break;
                case 2:
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    this.ProdCalc_Base(); // 기본매입가격
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    break;
                default:
                    break;
            }
        }

        private void ClearProgress()
        {
            // Resets both bars and the status label. Each FIFO or average pass calls this at its
            // start, on early exits and at completion.
            J3Main.Modules.UpdateProgressUtil.SetValue(m_totalProgressBar,0);
            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar,0);
            lab_name.Content = "";
        }

        private void ProdCalc_FiFo()
        {
            string sSql = string.Empty;
            string sWhere = string.Empty;
            string sFind = string.Empty;
            string sLastMon = string.Empty;
            string sLastMonLong = string.Empty;
            string sClcDate = string.Empty;
            DataTable dTOutTable = null;
            DataTable dTInTable = null;
            DataTable dTOutBeforeTable = null;
            DateTime dateTemp = DateTime.Now;

            // Starts from cleared bars so the stage counts below begin at zero.
            this.ClearProgress();

            // 1> 전체 진행 Run Position 에 대한 포지션잡기.
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_totalProgressBar, 4);

            // The total bar has four stage steps: out rows loaded, in lots loaded, pre-period
            // deduction done, in-period pricing done.
            J3Main.Modules.UpdateProgressUtil.SetValue(m_totalProgressBar, 0);

            // 2. 해당기간내 출고자료 조회
            lab_name.Content = "----기간내 매출자료 조회중----";
            // Returns null on a query error and also when there are no rows (after showing a
            // message); in either case the pass stops before any cost is touched.
            dTOutTable = GetOutDataTable();
            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
            
            if (dTOutTable == null)
            {
                this.ClearProgress();
                return;
            }

            // 2. 기초입가일 택.
            dateTemp = this.dtpDate.SelectedDate1.AddDays(-1);
            // The pre-period window ends the day before the range start, formatted as yyyy-MM-dd
            // for the #date# literals in the queries.
            sClcDate = dateTemp.Date.ToString("yyyy-MM-dd");

            // GetLastBeginMonth yields the last opening-stock month as year-month text, or
            // "0000-00" when there is none. The hyphen-free form matches stock_begin.yyyymm and
            // the first-of-month form starts the date windows; with the sentinel, yyyymm 0 and the
            // earliest date are used instead.
            sLastMon = Options.GetLastBeginMonth(GVar.Db, this.dtpDate.SelectedDate1.Date);
            sLastMonLong = string.Empty;

            if (sLastMon != "0000-00")
            {
                sLastMonLong = sLastMon.Replace("-", "");
                sLastMon = sLastMon + "-01";
            }
            else
            {
                sLastMonLong = "0";
                sLastMon = "0000-01-01";
            }

            // 3. 해당기간내 입고자료 조회
            lab_name.Content = "----기초매입자료 조회중----";
            // Lots cover opening stock of that month plus every inflow from its first day through
            // the range end. They are ordered by product, warehouse, date, part, midx and seq,
            // which is the FIFO order used below.
            dTInTable = GetInDataTable(sLastMon, sClcDate, sLastMonLong);
            if (dTInTable == null)
            {
                this.ClearProgress();
                return;
            }

            // 3. 해당기간전 출고자료 재고차감
            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);

            lab_name.Content = "----기간전 출고자료 재고차감 진행중----";
            // Summed pre-period outflows per product and warehouse; null means there are none, and
            // the deduction is skipped.
            dTOutBeforeTable = GetOutBeforeDataTable(sLastMon, sClcDate, sLastMonLong);
            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            if (dTOutBeforeTable != null)
            {
                J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, dTOutBeforeTable.Rows.Count);
                
                // Each summed outflow consumes lots oldest first. For example, an outflow of 7
                // against lots of 5 and 4 leaves 0 and 2. A negative sum (more returns than sales)
                // is added to the first lot, and an outflow larger than all lots leaves the
                // remainder unconsumed. Because lots run through the range end, a shortfall can
                // eat into in-period receipts.
                for (int i = 0; i < dTOutBeforeTable.Rows.Count; i++)
                {
                    DataRow row = dTOutBeforeTable.Rows[i];
                    Double dOutQty = (double)row["sumqnt"];
                    sFind = string.Empty;

                    sFind = "pcode = " + row["pcode"].ToString();
                    sFind = sFind + " and scode = " + row["scode"].ToString();
                    sFind += " and qty > 0";
                    
                    // Lots are reselected for each outflow row with qty > 0, so earlier deductions
                    // are already reflected.
                    DataRow[] rows = dTInTable.Select(sFind, "pcode, scode, dealdate, part, midx, seq");

                    if(rows.Length > 0)
                    {
                        double dRealOutQty = 0;

                        for (int j = 0; j < rows.Length; j++)
                        {
                            dRealOutQty = (double)rows[j]["qty"];
                            
                            // Takes the smaller of the remaining outflow and the lot's quantity;
                            // with a negative outflow the comparison always holds and the lot
                            // grows.
                            if(dOutQty <= dRealOutQty)
                            {
                                dRealOutQty = dOutQty;
                            }

                            rows[j]["qty"] = (double)rows[j]["qty"] - dRealOutQty;

                            dOutQty = dOutQty - dRealOutQty;

                            if (dOutQty == 0)
                            {
                                break;
                            }
                        }
                    }
                    J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
                }
            }

            // Commits the deducted quantities before pricing starts. Select filters on current row
            // values either way.
            dTInTable.AcceptChanges();
            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
            lab_name.Content = "----기간내 출고자료 원가 업데이트 진행중----";

            // Last unit price seen, carried across out rows rather than reset per row. The return
            // path, the no-stock fallback and lot consumption overwrite it.
            double dPreAmt = -1;

            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, dTOutTable.Rows.Count);

            // 기간내 원가 초기화
            sSql = string.Empty;
            // Zeroes cost for this office's non-code-1 sale lines in the range before the loop.
            // Set components add their cost onto the parent line with cost_amt plus value, so that
            // line must start from zero.
            sSql = " update sale_m as a ";
            sSql += " inner join sale_d as b on a.midx = b.midx ";
            sSql += " set ";
            sSql += " b.cost_amt = 0 ";
            sSql += " where ";
            sSql = sSql + " a.dealdate between #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND b.qty <> 0 ";
            sSql += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND b.pcode <> 1"; // 임의상품제외

            GVar.Db.ExecuteNonQuery(sSql);

            // 4. 해당기간 출고자료  각각 돌면서 원가 업데이트
            for (int i = 0; i < dTOutTable.Rows.Count; i++)
            {
                // Rows arrive in the order pcode, scode, dealdate, maintype, midx, seq, so within
                // one product and warehouse earlier outflows take the older lots first.
                DataRow row = dTOutTable.Rows[i];
                Double dQty = (double)row["qty"];
                // dqty keeps the original quantity for the stock-edit unit price, while dQty is
                // drawn down as lots are consumed.
                Double dqty = dQty;
                Double dPrice = 0;
                string maintype = row["maintype"].ToString();

                // A negative-quantity sale row is a customer return. Its cost is taken from the
                // sale it came back from rather than from lots.
                if ((double)row["qty"] < 0 && maintype == "1")
                {
                    int scode = (int)row["scode"];
                    int setcode = int.Parse(row["setcode"].ToString());
                    int ccode = int.Parse(row["ccode"].ToString());
                    DateTime dtDealdate = System.Convert.ToDateTime(row["dealdate"].ToString());
                    // setcode is passed as the product to match, so a set component's return is
                    // looked up by its parent set code. midx and seq identify the return line
                    // itself.
                    DataTable dt_return = GetReturnDataTable(scode, setcode, ccode, dtDealdate.ToString("yyyy-MM-dd"), int.Parse(row["midx"].ToString()), int.Parse(row["seq"].ToString()));

                    if (dt_return == null)
                    {
                        // With no original sale found, the return is costed at the base purchase
                        // price; qty is negative, so the cost is negative.
                        dPreAmt = (double)row["bprice"];
                        dPrice = dPreAmt * (double)row["qty"];
                    }
                    else
                    {
                        double dStockQty = 0;
                        double dStockCost = 0;
                        bool bFind = false;
                        for (int j = 0; j < dt_return.Rows.Count; j++)
                        {
                            DataRow r = dt_return.Rows[j];
                            DataTable dtTemp = null;

                            sSql = string.Empty;
                            // A set component reads cost and quantity from its component row in
                            // the original sale; a plain product reads the original sale line.
                            if(row["setcode"].ToString() != row["pcode"].ToString())
                            {
                                sSql = " select s.cost_amt, s.qty from sale_d_set as s ";
                                sSql += " where ";
                                sSql = sSql + " s.midx = " + r["midx"];
                                sSql = sSql + " and s.seq = " + r["seq"];
                                sSql = sSql + " and s.pcode = " + row["pcode"].ToString();
                            }
                            else
                            {
                                sSql = " select s.cost_amt, s.qty from sale_d as s ";
                                sSql += " where ";
                                sSql = sSql + " s.midx = " + r["midx"];
                                sSql = sSql + " and s.seq = " + r["seq"];
                            }

                            dtTemp = GVar.Db.GetDataTable(sSql);

                            if (dtTemp.Rows.Count > 0)
                            {
                                dStockQty = (double)dtTemp.Rows[0]["qty"];
                                dStockCost = (double)dtTemp.Rows[0]["cost_amt"];

                                // Unit cost of the original sale, rounded to 2 places. For
                                // example, 3 units costing 1000 give 333.33; returning all 3 books
                                // -1000 exactly, while returning 1 books -333.33.
                                dPreAmt = Math.Round(dStockCost / dStockQty, 2);

                                // A full return uses the original cost negated, so rounding leaves
                                // no remainder.
                                if(dStockQty == Math.Abs(dqty))
                                {
                                    dPrice = dStockCost *-1;
                                }
                                else
                                {
                                    dPrice = dPreAmt * dqty;
                                }

                                // The first candidate that has a cost row wins and ends the
                                // search.
                                bFind = true;
                                break;
                            }

                            // A candidate without a cost row sets the base-price fallback, and the
                            // loop moves to the next candidate, which can still replace it.
                            if(!bFind)
                            {
                                dPreAmt = (double)row["bprice"];
                                dPrice = dPreAmt * (double)row["qty"];
                            }
                        }

                    }
                }
                else
                {
                    sWhere = string.Empty;
                    // All other rows (positive sales, stock moves, stock edits, purchase returns)
                    // consume lots that still have stock for the same product and warehouse.
                    sWhere = " qty > 0"; // 재고계산.
                    sWhere = sWhere + " and pcode = " + row["pcode"].ToString();
                    sWhere = sWhere + " and scode = " + row["scode"].ToString();

                    DataRow[] rows = dTInTable.Select(sWhere, "pcode, scode, dealdate, part, midx, seq");

                    // No stock left. The cost uses the unit price of the most recently dated lot
                    // regardless of its remaining quantity, or the base purchase price when the
                    // product has no lots at all.
                    if (rows.Length == 0)
                    {
                        sWhere = string.Empty;
                        sWhere = "pcode = " + row["pcode"].ToString();
                        sWhere = sWhere + " and scode = " + row["scode"].ToString();

                        DataRow[] rows2 = dTInTable.Select(sWhere, "pcode, scode, dealdate desc");
                        if (rows2.Length == 0)
                        {
                            dPreAmt = (double)row["bprice"];
                        }
                        else
                        {
                            dPreAmt = (double)rows2[0]["price"];
                        }
                        dPrice = dPrice + (dPreAmt * (double)row["qty"]);
                    }
                    else
                    {
                        double dRealOutQty = 0;
                        
                        // Consumes lots oldest first. For example, selling 7 against lots of 5 at
                        // 100 and 4 at 120 costs 5×100 + 2×120 = 740 and leaves the lots at 0 and
                        // 2.
                        for (int j = 0; j < rows.Length; j++)
                        {
                            dRealOutQty = (double)rows[j]["qty"];
                            
                            if (dQty <= dRealOutQty)
                            {
                                dRealOutQty = dQty;
                            }

                            if ((double)rows[j]["qty"] > 0)
                            {
                                dPrice = dPrice + ((double)rows[j]["price"] * dRealOutQty);
                                dPreAmt = (double)rows[j]["price"];
                            }
                            else
                            {
                                if(dPreAmt > 0)
                                {
                                    dPrice = dPrice + (dPreAmt * dQty);
                                }
                            }

                            // The lot quantity is committed after each step so the next out row's
                            // Select sees the reduced stock.
                            rows[j]["qty"] = (double)rows[j]["qty"] - dRealOutQty;
                            dTInTable.AcceptChanges();

                            dQty = dQty - dRealOutQty; //원가계산.

                            if (dQty == 0)
                            {
                                break;
                            }
                        }

                        // Demand beyond all remaining lots is costed at the base purchase price.
                        // That price is 0 for move and edit rows because their query sets bprice
                        // to 0.
                        if (dQty > 0)
                        {
                           dPrice = dPrice + ((double)row["bprice"] * dQty);
                           dPreAmt = (double)row["bprice"];
                        }
                    }
                }

                switch (maintype)
                {
                    case "1":// 출고데이타
                        // A sale row whose computed cost is 0 falls back to quantity times base
                        // purchase price.
                        if (dPrice == 0)
                        {
                            dPrice = (double)row["qty"] * (double)row["bprice"];
                        }

                        // For a set component, the cost is added onto the parent sale line and
                        // also stored on the component row. All components of one set share midx
                        // and seq, so the parent ends with their sum.
                        if (row["pcode"].ToString() != row["setcode"].ToString())
                        {
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = cost_amt + " + dPrice;
                            sSql += " where ";
                            sSql = sSql + " midx = " + row["midx"];
                            sSql = sSql + " and seq = " + row["seq"];

                            GVar.Db.ExecuteNonQuery(sSql);

                            sSql = string.Empty;
                            sSql = " update sale_d_set set";
                            sSql = sSql + " cost_amt = " + dPrice;
                            sSql += " where ";
                            sSql = sSql + " midx = " + row["midx"];
                            sSql = sSql + " and seq = " + row["seq"];
                            sSql = sSql + " and pcode = " + row["pcode"];
                            GVar.Db.ExecuteNonQuery(sSql);
                        }
                        else
                        {
                            // Plain product line: the computed cost replaces whatever was stored.
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = " + dPrice;
                            sSql += " where ";
                            sSql = sSql + " midx = " + row["midx"];
                            sSql = sSql + " and seq = " + row["seq"];

                            GVar.Db.ExecuteNonQuery(sSql);
                        }

                        break;
                    case "2":// 재고이동데이타
                        // Stock moves get a unit price rounded to the configured number of
                        // decimals. The query keeps only nonzero quantities, so the division is
                        // defined.
                        double dNPrice = Math.Round(dPrice / (double)row["qty"], GVar.ConfigDB.OptPriceDecNum);

                        sSql = string.Empty;
                        sSql = " update stock_move set";
                        sSql = sSql + " price = " + dNPrice;
                        sSql += " where ";
                        sSql = sSql + " nidx = " + row["midx"];
                        // Only a changed price is written, and only a positive affected-row count
                        // updates the matching lot below.
                        sSql = sSql + " and price <> " + dNPrice;

                        if (GVar.Db.ExecuteNonQuery(sSql) > 0)
                        {
                            sFind = string.Empty;
                            // The moved stock appears among the lots as a part 2 row with the same
                            // midx. Giving it the new price means later outflows at the receiving
                            // warehouse consume it at this computed cost.
                            sFind = "midx = " + row["midx"].ToString();
                            sFind += " and part = 2";

                            DataRow[] rows2 = dTInTable.Select(sFind, "pcode, scode, dealdate, part, midx, seq");

                            if (rows2.Length > 0)
                            {
                                rows2[0]["price"] = dNPrice;
                                dTInTable.AcceptChanges();
                            }
                        }

                        break;
                    case "3": // 입고수정데이타
                        sSql = string.Empty;
                        sSql = " update stock_edit set";
                        // Stock edits store the computed unit cost; dqty is the positive outflow
                        // quantity the query produced by negating the edit.
                        sSql = sSql + " price =" + Math.Round(dPrice / dqty, GVar.ConfigDB.OptPriceDecNum);

                        sSql += " where ";
                        sSql = sSql + " nidx = " + row["midx"];
                        GVar.Db.ExecuteNonQuery(sSql);
                        break;
                    default:
                        break;
                    
                }

                J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
            }

            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);

            this.ClearProgress();
            FloatMsg.Show("원가계산이 완료되었습니다.");

            // The method and range are saved to the shared configuration only when the pass
            // reaches its end.
            GVar.ConfigDB.SetValue("이익분석_TYPE", this.cmbCalcType.SelectedIndex.ToString());
            GVar.ConfigDB.SetValue("이익분석_START", this.dtpDate.Text1);
            GVar.ConfigDB.SetValue("이익분석_END", this.dtpDate.Text2);
        }


        private void ProdCalc_MoveAvg()
        {
            string sSql = string.Empty;
            string sLastMon = string.Empty;
            string sLastMonLong = string.Empty;
            string sClcDate = string.Empty;
            DataTable dTOutTable = null;
            DataTable dTInTable = null;
            DataTable dTOutBeforeTable = null;
            DateTime dateTemp = DateTime.Now;

            // The shared ledger state is cleared so GetBeforeMovePrice starts from an empty ledger
            // on every run.
            this.m_dTOutTable_Back = null;
            this.m_dTInTable_Back = null;
            this.m_dTOutBeforeTable_Back = null;
            this.m_dTMoveTable_Back = null;
            this.m_iMoveSeq = 0;

            this.ClearProgress();

            // 1> 전체 진행 Run Position 에 대한 포지션잡기.
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_totalProgressBar, 5);

            // The total bar has five stage steps: out rows, in lots, pre-period deduction,
            // pre-period ledger build, in-period pricing.
            J3Main.Modules.UpdateProgressUtil.SetValue(m_totalProgressBar, 0);

            // 2. 해당기간내 출고자료 조회
            lab_name.Content = "----기간내 매출자료 조회중----";
            dTOutTable = GetOutDataTable();
            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);

            if (dTOutTable == null)
            {
                this.ClearProgress();
                return;
            }

            // This copy later receives a calctype column from SetMovePriceColumns; the pricing
            // loop below iterates the original table.
            this.m_dTOutTable_Back = dTOutTable.Copy();

            // 2. 기초입가일 택.
            dateTemp = this.dtpDate.SelectedDate1.AddDays(-1);
            sClcDate = dateTemp.Date.ToString("yyyy-MM-dd");

            sLastMon = Options.GetLastBeginMonth(GVar.Db, this.dtpDate.SelectedDate1.Date);
            sLastMonLong = string.Empty;

            if (sLastMon != "0000-00")
            {
                sLastMonLong = sLastMon.Replace("-", "");
                sLastMon = sLastMon + "-01";
            }
            else
            {
                sLastMonLong = "0";
                sLastMon = "0000-01-01";
            }

            // 3. 해당기간내 입고자료 조회
            lab_name.Content = "----기초매입자료 조회중----";
            dTInTable = GetInDataTable(sLastMon, sClcDate, sLastMonLong);
            if (dTInTable == null)
            {
                this.ClearProgress();
                return;
            }

            if (dTInTable != null)
            {
                // The in copy is taken before the deduction below. The ledger built by
                // GetBeforeMovePrice therefore works on the full received quantities, not the
                // deducted ones.
                this.m_dTInTable_Back = dTInTable.Copy();
            }

            // 3. 해당기간전 출고자료 재고차감
            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
            lab_name.Content = "----기간전 출고자료 재고차감 진행중----";
            dTOutBeforeTable = GetOutBeforeDataTable(sLastMon, sClcDate, sLastMonLong);
            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);

            if (dTOutBeforeTable != null)
            {
                J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, dTOutBeforeTable.Rows.Count);
                // Same oldest-first deduction as in the FIFO pass, but committing after every lot
                // instead of once at the end.
                for (int i = 0; i < dTOutBeforeTable.Rows.Count; i++)
                {
                    DataRow row = dTOutBeforeTable.Rows[i];
                    Double dOutQty = (double)row["sumqnt"];
                    string sFind = string.Empty;

                    sFind = "pcode = " + row["pcode"].ToString();
                    sFind = sFind + " and scode = " + row["scode"].ToString();
                    sFind += " and qty > 0";

                    DataRow[] rows = dTInTable.Select(sFind, "pcode, scode, dealdate, part, midx, seq");

                    if (rows.Length > 0)
                    {
                        double dRealOutQty = 0;

                        for (int j = 0; j < rows.Length; j++)
                        {
                            dRealOutQty = (double)rows[j]["qty"];

                            if (dOutQty <= dRealOutQty)
                            {
                                dRealOutQty = dOutQty;
                            }

                            rows[j]["qty"] = (double)rows[j]["qty"] - dRealOutQty;

                            dTInTable.AcceptChanges();

                            dOutQty = dOutQty - dRealOutQty;

                            if (dOutQty == 0)
                            {
                                break;
                            }
                        }
                    }
                    J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
                }
            }


            // 4. 기간전 출고자료 (재고원가 조회)
            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
            lab_name.Content = "----기간전 출고자료 재고원가계산 진행중----";
            // Pre-period outflows row by row (not summed) over the same window as the deduction,
            // ordered by date so the ledger is replayed in sequence.
            m_dTOutBeforeTable_Back = GetOutDataTable_Day(sLastMon, sClcDate);

            // Must run after the _Back tables are assigned and before any GetBeforeMovePrice call,
            // since that method filters on calctype and appends to the ledger table.
            this.SetMovePriceColumns();

            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            if (m_dTOutBeforeTable_Back != null)
            {
                J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, m_dTOutBeforeTable_Back.Rows.Count);
                // Replaying each pre-period outflow folds earlier lots into the ledger and books
                // the outflow, bringing stock and average up to the day before the range. The
                // returned costs are discarded; only the ledger state matters here.
                for (int i = 0; i < m_dTOutBeforeTable_Back.Rows.Count; i++)
                {
                    DataRow row = m_dTOutBeforeTable_Back.Rows[i];
                    int iPcode = (int)row["pcode"];
                    int iScode = (int)row["scode"];

                    DateTime dtDealdate = System.Convert.ToDateTime(row["dealdate"].ToString());
                    GetBeforeMovePrice(iPcode, iScode, dtDealdate.ToString("yyyy-MM-dd"), (double)row["qty"]);
                    J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
                }
            }

            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
            lab_name.Content = "----기간내 출고자료 원가 업데이트 진행중----";

            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, dTOutTable.Rows.Count);

            // 기간내 원가 초기화
            sSql = string.Empty;
            // Zeroing happens after the ledger is built and before pricing. Set components
            // accumulate onto the parent line, so that line must start at zero.
            sSql = " update sale_m as a ";
            sSql += " inner join sale_d as b on a.midx = b.midx ";
            sSql += " set ";
            sSql += " b.cost_amt = 0 ";
            sSql += " where ";
            sSql = sSql + " a.dealdate between #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND b.qty <> 0 ";
            sSql += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND b.pcode <> 1"; // 임의상품제외

            GVar.Db.ExecuteNonQuery(sSql);

            // 4. 해당기간 출고자료  각각 돌면서 원가 업데이트
            for (int i = 0; i < dTOutTable.Rows.Count; i++)
            {
                DataRow row = dTOutTable.Rows[i];
                Double dQty = (double)row["qty"];
                Double dqty = dQty;
                Double dPrice = 0;
                string maintype = row["maintype"].ToString();


                int iPcode = (int)row["pcode"];
                int iScode = (int)row["scode"];
                DateTime dtDealdate = System.Convert.ToDateTime(row["dealdate"].ToString());
                // Each in-period row costs its quantity at the ledger's average after folding in
                // lots received on or before its date. A negative quantity gives a negative cost
                // and raises stock.
                double dPriceTemp = GetBeforeMovePrice(iPcode, iScode, dtDealdate.ToString("yyyy-MM-dd"), (double)row["qty"]);
                dPrice = dPrice + dPriceTemp;

                switch (maintype)
                {
                    case "1":// 출고데이타
                        if (row["pcode"].ToString() != row["setcode"].ToString())
                        {
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = cost_amt + " + dPrice;
                            sSql += " where ";
                            sSql = sSql + " midx = " + row["midx"];
                            sSql = sSql + " and seq = " + row["seq"];

                            GVar.Db.ExecuteNonQuery(sSql);

                            sSql = string.Empty;
                            sSql = " update sale_d_set set";
                            sSql = sSql + " cost_amt = " + dPrice;
                            sSql += " where ";
                            sSql = sSql + " midx = " + row["midx"];
                            sSql = sSql + " and seq = " + row["seq"];
                            sSql = sSql + " and pcode = " + row["pcode"];
                            GVar.Db.ExecuteNonQuery(sSql);
                        }
                        else
                        {
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = " + dPrice;
                            sSql += " where ";
                            sSql = sSql + " midx = " + row["midx"];
                            sSql = sSql + " and seq = " + row["seq"];

                            GVar.Db.ExecuteNonQuery(sSql);
                        }
                        break;
                    // Stock moves only affect the ledger through the call above; this pass writes
                    // nothing back to stock_move.
                    case "2":// 재고이동데이타
                        break;
                    case "3": // 입고수정데이타
                        sSql = string.Empty;
                        sSql = " update stock_edit set";
                        // The edit's unit cost is the moving-average cost divided by its positive
                        // quantity, rounded to the configured decimals.
                        sSql = sSql + " price =" + Math.Round(dPrice / dqty, GVar.ConfigDB.OptPriceDecNum);

                        sSql += " where ";
                        sSql = sSql + " nidx = " + row["midx"];
                        GVar.Db.ExecuteNonQuery(sSql);
                        break;
                    default:
                        break;

                }
                J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
            }
            UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);

            this.ClearProgress();
            FloatMsg.Show("원가계산이 완료되었습니다.");

            GVar.ConfigDB.SetValue("이익분석_TYPE", this.cmbCalcType.SelectedIndex.ToString());
            GVar.ConfigDB.SetValue("이익분석_START", this.dtpDate.Text1);
            GVar.ConfigDB.SetValue("이익분석_END", this.dtpDate.Text2);
        }

        private void ProdCalc_Base()
        {
            string sSql = string.Empty;

            sSql = string.Empty;
            // A single UPDATE sets each sale line's cost to quantity times the base purchase price
            // from this office's product_d row, and only touches lines whose cost differs. The
            // date filter has no office condition; the office enters through the product_d join.
            sSql = " update (((sale_m as a ";
            sSql += " INNER JOIN sale_d as d on a.midx = d.midx) ";
            sSql += " INNER JOIN product_m AS m ON d.pcode = m.code) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " set ";
            sSql += " d.cost_amt = d.qty * p.buyprice ";
            sSql += " where ";
            sSql = sSql + " a.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " and d.cost_amt <> d.qty * p.buyprice  ";
            sSql += " and d.pcode <> 1 "; // 임의상품제외

            // A negative result is shown as an error and returns before the method and range are
            // saved.
            if (GVar.Db.ExecuteNonQuery(sSql) < 0)
            {
                MessageBox.Show("해당기간내 기본입가로 이익계산시 오류가 발생하였습니다.", "확인");
                return;
            }

            FloatMsg.Show("원가계산이 완료되었습니다.");

            GVar.ConfigDB.SetValue("이익분석_TYPE", this.cmbCalcType.SelectedIndex.ToString());
            GVar.ConfigDB.SetValue("이익분석_START", this.dtpDate.Text1);
            GVar.ConfigDB.SetValue("이익분석_END", this.dtpDate.Text2);
        }

        private DataTable GetOutDataTable()
        {
            DataTable dt = null;
            string sSql = string.Empty;

            // The query below runs synchronously on the UI thread; the bar steps once around it.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, 1);

            // Outflow rows for the range and office come from five sources with one column layout:
            // maintype, pcode, scode, qty, midx, dealdate, bprice, seq, ccode, setcode. Discarded
            // slips are excluded from the sale sources.
            sSql = string.Empty;// 판매구분이 출고인거만 원가계산대상.
            sSql = " SELECT";
            // Non-set sale lines as maintype 1. Their setcode equals pcode, which is how the
            // pricing loops tell them apart from set components.
            sSql += " 1 as maintype, d.pcode, d.scode, d.qty, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode";
            sSql += " FROM (((sale_m as s ";
            sSql += " INNER JOIN sale_d as d on s.midx = d.midx) ";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate between #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND d.qty <> 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1"; // 임의상품제외 현재는 세트만 제외중.
            sSql += " AND d.slip_type <> " + (int)SaleType.Discard;

            sSql += " UNION ALL";
            // 기초 데이타 제외함
            // 해당 데이타 안쪽에 섞여있기 때문.. 기간 내 자료만 계산하도록 함.

            // 재고이동 = 출고 데이타
            sSql += " SELECT 2 AS maintype, s.pcode, s.scode_o as scode, s.qty as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            // Stock moves leaving this office (scode_o is the outgoing warehouse) as maintype 2,
            // with zero base price, seq and customer.
            sSql += " FROM stock_move AS s";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE";
            sSql = sSql + " s.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND s.qty <> 0 ";
            sSql += " AND s.ocode_o = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode <> 1";

            sSql += " UNION ALL";
            
            // 입고수정 전체 출고적용
            sSql += " SELECT 3 AS maintype, s.pcode, s.scode as scode, s.qty * -1  as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            // Negative stock edits as maintype 3, with their quantity negated so the outflow is
            // positive.
            sSql += " FROM stock_edit AS s ";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND s.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode <> 1";

            sSql += " UNION ALL";

            // 일반단품 반품 포함
            sSql += " SELECT 5 AS maintype, d.pcode, d.scode, d.qty * -1 as qnt, s.midx, s.dealdate, p.buyprice AS bprice, d.seq, s.ccode, d.pcode as setcode";
            // Purchase returns (negative purchase lines) as maintype 5, negated to a positive
            // outflow. The qnt alias does not matter because a UNION takes its column names from
            // the first select.
            sSql += " FROM (((buy_m AS s";
            sSql += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d AS p ON (m.code = p.pcode AND p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE s.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND d.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1"; // 임의상품제외
            sSql += " UNION ALL";

            //세트상품 재고차감
            sSql += " SELECT "; // 판매구분이 출고인거만 원가계산대상.
            // Set components sold in the range as maintype 1, one row per component, with setcode
            // set to the parent line's product code.
            sSql += " 1 as maintype,  t.pcode as pcode, d.scode, t.qty as qnt, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode ";
            sSql += " FROM ((((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sSql += " INNER JOIN product_m as m on m.code = t.pcode) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate between #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " and t.qty <> 0  ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.slip_type <> " + (int)SaleType.Discard;
            // The fourth sort key is column 1, maintype. For example, a sale and a move of one
            // product on the same day put the sale (1) before the move (2).
            sSql += " order by pcode, scode, dealdate, 1, midx, seq";

            try
            {
                J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);

                dt = GVar.Db.GetDataTable(sSql);
            }
            catch (System.Exception e)
            {
                GMod.ExceptionCommon(e, true);
                return null;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            
            // An empty result shows a message and returns null, which the callers treat as nothing
            // to calculate.
            if (dt.Rows.Count == 0)
            {
                MessageBox.Show("기간내 출고자료가 존재하지 않습니다.", "확인");
                return null;
            }
            return dt;
        }

        private DataTable GetInDataTable(string _sDataFrom, string _sDataTo, string _sLastMon)
        {
            DataTable dt = null;
            string sSql = string.Empty;

            this.Cursor = System.Windows.Input.Cursors.Wait;
            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, 1);

            //데이타베이스 기초    
            sSql = string.Empty;
            // Inflow lots come from six subqueries tagged by part. The outer select replaces a
            // zero price with this office's product_d.buyprice for every part except purchases
            // (part 1).
            sSql = " select m.part, m.pcode, m.scode, m.qty, ";
            sSql = sSql + " IIF(m.part <> 1 AND m.price = 0, pd.buyprice, m.price) AS price, ";
            sSql = sSql + " m.dealdate, m.midx, m.seq ";
            sSql = sSql + " from ";
            sSql = sSql + " (select ";
            // Opening stock of the given yyyymm, non-negative quantities only, dated by the
            // record's creation day.
            sSql = sSql + " 0 as part, s.pcode, s.scode, s.qty, s.price, ";
            sSql = sSql + " FORMAT(s.data_created, 'yyyy-mm-dd') as dealdate,";
            sSql = sSql + " s.nidx as midx, 0 as seq";
            sSql = sSql + " from stock_begin as s";
            sSql = sSql + " inner join product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql = sSql + " where";
            sSql = sSql + " s.yyyymm = " + _sLastMon;
            sSql = sSql + " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and s.pcode <> 1";

            sSql = sSql + " and s.qty >= 0";

            sSql = sSql + " union all";
            sSql = sSql + " select ";
            sSql = sSql + " 1 as part, d.pcode, d.scode, d.qty ";

            // Purchase unit price with or without VAT. For example, tot_amt 11000, vat 1000 and
            // qty 10 give 1000 with the box unchecked and 1100 with it checked.
            if (this.chkAddVat.IsChecked == false)
            {
                sSql = sSql + " ,((d.tot_amt - d.vat)/d.qty) as price ";

            }
            else
            {
                sSql = sSql + " ,(d.tot_amt/d.qty) as price ";
            }

            sSql = sSql + " ,s.dealdate, s.midx as midx, d.seq as seq";
            sSql = sSql + " from (((buy_m as s";
            sSql = sSql + " inner join buy_d as d on s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql = sSql + " where";
            // Purchases from the window start through the range end, so in-period receipts become
            // lots too.
            sSql = sSql + " s.dealdate between #" + _sDataFrom + "# AND #" + this.dtpDate.Text2 + "#";
            sSql = sSql + " and d.qty > 0";
            sSql = sSql + " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and d.pcode <> 1"; // 임의상품제외

            sSql = sSql + " UNION ALL";

            //데이타베이스 재고이동
            sSql = sSql + " SELECT 2 AS part, s.pcode, s.scode_i AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
            // Stock moves arriving at this office (scode_i is the receiving warehouse). Their
            // price is the value the FIFO pass writes back for moves.
            sSql = sSql + " FROM stock_move AS s";
            sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
            sSql = sSql + " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + this.dtpDate.Text2 + "#";
            sSql = sSql + " AND s.qty <> 0 ";
            sSql = sSql + " AND s.ocode_i = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " AND s.pcode <> 1"; // 임의상품제외

            sSql = sSql + " UNION ALL";

            // 데이타베이스 입고수정
            sSql = sSql + " SELECT 3 AS part, s.pcode, s.scode AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
            // Positive stock edits become lots at their own stored price.
            sSql = sSql + " FROM stock_edit AS s";
            sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
            sSql = sSql + " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + this.dtpDate.Text2 + "#";
            sSql = sSql + " AND s.qty > 0 ";
            sSql = sSql + " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " AND s.pcode <> 1 "; // 임의상품제외

            sSql = sSql + " UNION ALL";

            // 반품포함
            sSql = sSql + " SELECT 5 AS part, d.pcode, d.scode, d.qty * -1 as qty,(d.cost_amt / d.qty) as price, s.dealdate, s.midx as midx, d.seq as seq";
            // Customer returns of non-set products become lots. Quantity is negated to positive,
            // and the price is the line's cost divided by its quantity.
            sSql = sSql + " FROM ((sale_m AS s";
            sSql = sSql + " INNER JOIN sale_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS p ON (d.pcode = p.code and p.set_yn = 0)) ";
            sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND d.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1 "; // 임의상품제외
            sSql += " and d.slip_type <> " + (int)SaleType.Discard;



            sSql = sSql + " UNION ALL";

            //세트상품 재고차감
            sSql += " SELECT ";
            // Returned set components become lots priced 0, which the outer select replaces with
            // the base purchase price.
            sSql += " 5 as part,  t.pcode as pcode, d.scode, t.qty * -1 as qnt, 0 as price, s.dealdate, s.midx as midx, t.seq as seq ";
            sSql += " FROM (((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sSql += " INNER JOIN product_m as p on p.code = t.pcode) ";
            sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND t.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1 "; // 임의상품제외
            sSql += " AND d.slip_type <> " + (int)SaleType.Discard;
            sSql += " ) as m";
            // The inner join with product_d drops any lot whose product has no row for this
            // office.
            sSql += " inner join product_d as pd on (m.pcode = pd.pcode and pd.ocode = " + GVar.LoginUser.OfficeCode + ")";
            // This ordering is the FIFO order both passes consume lots in.
            sSql += " order by m.pcode, m.scode, m.dealdate, m.part, m.midx, m.seq";

            try
            {
                J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
                dt = GVar.Db.GetDataTable(sSql);
            }
            catch (System.Exception e)
            {
                GMod.ExceptionCommon(e, true);
                return null;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            return dt;
        }

        private DataTable GetOutBeforeDataTable(string _sDataFrom, string _sDataTo, string _sLastMon="0")
        {
            DataTable dt = null;
            string sSql = string.Empty;

            this.Cursor = System.Windows.Input.Cursors.Wait;
            // 기초재고 차감
            sSql = string.Empty;
            // Summed outflows per product and warehouse before the range, one row per source part,
            // so a product can have several rows that are each deducted separately. Negative
            // opening stock is negated into a positive outflow.
            sSql = " select 0 as part, pcode, scode, ";
            // IIF(ISNULL(...)) turns a null sum into 0.
            sSql += " IIF(ISNULL(sum(qty)), 0, sum(qty))  * -1 as sumqnt";
            sSql += " from stock_begin ";
            sSql += " where ";
            sSql = sSql + " yyyymm = " + _sLastMon;
            sSql = sSql + " and ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and qty < 0 ";
            sSql += " group by pcode, scode ";
            sSql += " UNION ALL";

            // 재고 차감((해당월 매입건 + 해당월 반품매출건) - (해당월 매출 + 매입반품 건..))
            sSql = sSql + " select";
            // Sale lines are summed with their sign, so customer returns reduce the outflow.
            sSql = sSql + " 1 as part, d.pcode, d.scode, ";
            sSql = sSql + " IIF(ISNULL(sum(d.qty)), 0, sum(d.qty)) as sumqnt";
            sSql = sSql + " from (((sale_m as s";
            sSql = sSql + " inner join sale_d as d on s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql = sSql + " where";
            sSql = sSql + " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql = sSql + " and d.qty <> 0";
            sSql = sSql + " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and d.pcode <> 1"; // 임의상품제외
            sSql = sSql + " and d.slip_type <> " + (int)SaleType.Discard;
            sSql = sSql + " group by d.pcode, d.scode";
            sSql = sSql + " UNION ALL";

            //재고 차감 재고이동
            sSql = sSql + " SELECT 2 AS part, s.pcode, s.scode_o as scode, ";
            // Moves leaving this office, grouped by the outgoing warehouse.
            sSql = sSql + " IIF(ISNULL(sum(s.qty)), 0, sum(s.qty)) as sumqnt ";
            sSql = sSql + " from stock_move AS s ";
            sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
            sSql = sSql + " WHERE";
            sSql = sSql + " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql = sSql + " AND s.qty <> 0 ";
            sSql = sSql + " AND s.ocode_o = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and s.pcode <> 1"; // 임의상품제외
            sSql = sSql + " GROUP BY s.pcode, s.scode_o";
            sSql = sSql + " UNION ALL";

            // 재고 차감 입고수정
            sSql = sSql + " SELECT 3 AS part, s.pcode, s.scode as scode, ";
            // Negative edits, negated so they count as positive outflow.
            sSql = sSql + " IIF(ISNULL(sum(s.qty * -1)), 0, sum(s.qty * -1)) as sumqnt";
            sSql = sSql + " FROM stock_edit AS s";
            sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
            sSql = sSql + " WHERE";
            sSql = sSql + " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql = sSql + " AND s.qty < 0 ";
            sSql = sSql + " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and s.pcode <> 1"; // 임의상품제외
            sSql = sSql + " GROUP BY s.pcode, s.scode";
            sSql = sSql + " UNION ALL";

            // 해당 기간전 입고반품건 재고에서 삭제
            sSql += " SELECT 5 AS part, d.pcode, d.scode, ";
            // Purchase returns, negated so they count as positive outflow.
            sSql += " IIF(ISNULL(SUM(d.qty) * -1), 0, SUM(d.qty) * -1) AS sumqnt ";
            sSql += " FROM ((buy_m AS s";
            sSql += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.set_yn = 0)) ";
            sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND d.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1"; // 임의상품제외
            sSql += " GROUP BY d.pcode, d.scode";
            sSql += " UNION ALL";

            // 재고 차감((해당월 매입건 + 해당월 반품매출건) - (해당월 매출 + 매입반품 건..))
            sSql = sSql + " SELECT ";
            // Set components with positive quantity, summed per component product and the parent
            // line's warehouse.
            sSql = sSql + " 1 as part,  t.pcode as pcode, d.scode, ";
            sSql = sSql + " IIF(ISNULL(sum(t.qty)), 0, sum(t.qty)) AS sumqnt ";
            sSql = sSql + " FROM ((sale_m AS s ";
            sSql = sSql + " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql = sSql + " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";

            sSql = sSql + " where";
            sSql = sSql + " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql = sSql + " and t.qty > 0";
            sSql = sSql + " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and d.pcode <> 1"; // 임의상품제외
            sSql = sSql + " and d.slip_type <> " + (int)SaleType.Discard;
            sSql = sSql + " group by t.pcode, d.scode";

            // Sorted by product, then warehouse (column 3), then part (column 1).
            sSql = sSql + " order by pcode, 3, 1";

            try
            {
                dt = GVar.Db.GetDataTable(sSql);
            }
            catch (System.Exception e)
            {
                GMod.ExceptionCommon(e, true);
                return null;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            // Returns null on no rows without a message; the callers take that as nothing to
            // deduct.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        private DataTable GetOutDataTable_Day(string _sDataFrom, string _sDataTo)
        {
            DataTable dt = null;
            string sSql = string.Empty;

            // Same five sources and layout as GetOutDataTable, but over the window passed in. It
            // is used for the pre-period ledger build and shows no message when empty.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, 1);

            sSql = string.Empty;// 판매구분이 출고인거만 원가계산대상.
            sSql = " SELECT";
            sSql += " 1 as maintype, d.pcode, d.scode, d.qty, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode";
            sSql += " FROM (((sale_m as s ";
            sSql += " INNER JOIN sale_d as d on s.midx = d.midx) ";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND d.qty <> 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1"; // 임의상품제외 현재는 세트만 제외중.
            sSql += " AND d.slip_type <> " + (int)SaleType.Discard;
            sSql += " UNION ALL";

            // 재고이동 = 출고 데이타
            sSql += " SELECT 2 AS maintype, s.pcode, s.scode_o as scode, s.qty as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sSql += " FROM stock_move AS s";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE";
            sSql = sSql + " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND s.qty <> 0 ";
            sSql += " AND s.ocode_o = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode <> 1";
            sSql += " UNION ALL";

            // 입고수정 전체 출고적용
            sSql += " SELECT 3 AS maintype, s.pcode, s.scode as scode, s.qty * -1  as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sSql += " FROM stock_edit AS s ";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND s.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode <> 1";

            sSql += " UNION ALL";

            // 일반단품 반품 포함
            sSql += " SELECT 5 AS maintype, d.pcode, d.scode, d.qty * -1 as qnt, s.midx, s.dealdate, p.buyprice AS bprice, d.seq, s.ccode, d.pcode as setcode";
            sSql += " FROM (((buy_m AS s";
            sSql += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d AS p ON (m.code = p.pcode AND p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND d.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1"; // 임의상품제외
            sSql += " UNION ALL";

            //세트상품 재고차감
            sSql += " SELECT "; // 판매구분이 출고인거만 원가계산대상.
            sSql += " 1 as maintype,  t.pcode as pcode, d.scode, t.qty as qnt, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode ";
            sSql += " FROM ((((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sSql += " INNER JOIN product_m as m on m.code = t.pcode) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " and t.qty <> 0  ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.slip_type <> " + (int)SaleType.Discard;
            // Same ordering as GetOutDataTable, so the pre-period rows replay by date and
            // maintype.
            sSql += " order by pcode, scode, dealdate, 1, midx, seq";

            try
            {
                J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
                dt = GVar.Db.GetDataTable(sSql);
            }
            catch (System.Exception e)
            {
                GMod.ExceptionCommon(e, true);
                return null;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        private DataTable GetReturnDataTable(int _scode, int _pcode, int _ccode, string _dealdate, int _midx, int _seq)
        {
            DataTable dt = null;
            DataTable dt2 = null;
            string sSql = string.Empty;

            this.Cursor = System.Windows.Input.Cursors.Wait;
            sSql = string.Empty;

            sSql = "";
            // Reads the origin link stored on the return line; both parts must be nonzero to
            // count.
            sSql = " select a.origin_midx, a.origin_seq from sale_d as a ";
            sSql += " where  ";
            sSql = sSql + " a.midx = " + _midx;
            sSql = sSql + " and a.seq = " + _seq;
            sSql += " and a.origin_midx <> 0 ";
            sSql += " and a.origin_seq <> 0 ";

            dt = GVar.Db.GetDataTable(sSql);

            if (dt != null)
            {
                // Exactly one linked origin: use that sale line directly.
                if(dt.Rows.Count == 1)
                {
                    sSql = "";
                    sSql = " select s.midx, d.seq as seq from sale_m as s";
                    sSql += " inner join sale_d as d on s.midx = d.midx";
                    sSql += " where";
                    sSql = sSql + " s.midx = " + dt.Rows[0]["origin_midx"].ToString();
                    sSql = sSql + " and d.seq = " + dt.Rows[0]["origin_seq"].ToString();
                    sSql += " order by s.midx desc";
                }
                else
                {
                    sSql = "";
                    // Otherwise, candidates are this office's earlier positive sales of the same
                    // product, warehouse and customer dated before the return. There is one row
                    // per sale with its highest seq, newest sale first.
                    sSql = " select s.midx, max(d.seq) as seq from sale_m as s";
                    sSql += " inner join sale_d as d on s.midx = d.midx";
                    sSql += " where";
                    sSql = sSql + " s.ocode = " + GVar.LoginUser.OfficeCode;
                    sSql = sSql + " and d.scode = " + _scode;
                    sSql = sSql + " and d.pcode = " + _pcode;
                    sSql = sSql + " and s.ccode = " + _ccode;
                    sSql = sSql + " and s.dealdate < #" + _dealdate + "#";
                    sSql = sSql + " and d.qty > 0";
                    sSql += " group by s.midx";
                    sSql += " order by s.midx desc";
                }
            }
            else
            {
                sSql = "";
                sSql = " select s.midx, max(d.seq) as seq from sale_m as s";
                sSql += " inner join sale_d as d on s.midx = d.midx";
                sSql += " where";
                sSql = sSql + " s.ocode = " + GVar.LoginUser.OfficeCode;
                sSql = sSql + " and d.scode = " + _scode;
                sSql = sSql + " and d.pcode = " + _pcode;
                sSql = sSql + " and s.ccode = " + _ccode;
                sSql = sSql + " and s.dealdate < #" + _dealdate + "#";
                sSql = sSql + " and d.qty > 0";
                sSql += " group by s.midx";
                sSql += " order by s.midx desc";
            }

            try
            {
                dt2 = GVar.Db.GetDataTable(sSql);
            }
            catch (System.Exception e)
            {
                GMod.ExceptionCommon(e, true);
                return null;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // Returns null when no candidate is found or the query fails; the caller then falls
            // back to the base purchase price.
            if (dt2.Rows.Count == 0)
            {
                return null;
            }
            return dt2;
        }

        private void SetMovePriceColumns()
        {
            // Ledger schema. seq orders entries, dealdate is yyyy-MM-dd text, qty is running
            // stock, jegoprice is running stock value, and avgprice is value per unit rounded to 2
            // places.
            this.m_dTMoveTable_Back = new DataTable();
            this.m_dTMoveTable_Back.Columns.Add("seq", System.Type.GetType("System.Int32"));
            this.m_dTMoveTable_Back.Columns.Add("dealdate", System.Type.GetType("System.String"));
            this.m_dTMoveTable_Back.Columns.Add("pcode", System.Type.GetType("System.Int32"));
            this.m_dTMoveTable_Back.Columns.Add("scode", System.Type.GetType("System.Int32"));
            this.m_dTMoveTable_Back.Columns.Add("qty", System.Type.GetType("System.Double"));
            this.m_dTMoveTable_Back.Columns.Add("jegoprice", System.Type.GetType("System.Double"));
            this.m_dTMoveTable_Back.Columns.Add("avgprice", System.Type.GetType("System.Double"));

            if (this.m_dTOutTable_Back != null)
            {
                // calctype marks in-rows that are folded into the ledger: 0 means not yet, 1 means
                // done. GetBeforeMovePrice filters the in copy on it.
                DataColumn col3 = new DataColumn("calctype", System.Type.GetType("System.Int32"));
                col3.DefaultValue = 0;
                this.m_dTOutTable_Back.Columns.Add(col3);
            }

            if (this.m_dTInTable_Back != null)
            {
                DataColumn col2 = new DataColumn("calctype", System.Type.GetType("System.Int32"));
                col2.DefaultValue = 0;
                this.m_dTInTable_Back.Columns.Add(col2);
            }

            if (this.m_dTOutBeforeTable_Back != null)
            {
                DataColumn col1 = new DataColumn("calctype", System.Type.GetType("System.Int32"));
                col1.DefaultValue = 0;
                this.m_dTOutBeforeTable_Back.Columns.Add(col1);
            }
        }

        /// <summary>
        /// Prices an outflow of _qty for one product and warehouse on _datadate at moving average.
        /// It first folds every not-yet-folded lot dated on or before that day into the ledger,
        /// then books the outflow at the resulting average, appending a ledger row for each step
        /// and marking folded lots with calctype 1. Returns the outflow cost, or 0 when there is no
        /// ledger state to price from.
        /// </summary>
        private double GetBeforeMovePrice(int _pcode, int _scode, string _datadate, double _qty)
        {
            string sFind = string.Empty;
            double dOutQty = 0; // qty
            double dInQty = 0;
            double dRealPrice = 0;

            double dPrice = 0;
            double dQty = 0;
            double dAvgPrice = 0;
            double dJegoPrice = 0;
            double dLastAvg = 0;
            double dFindOutQty = 0;

            this.Cursor = System.Windows.Input.Cursors.Wait;
            sFind = string.Empty;
            // Candidate lots have stock, the same product and warehouse, a date not after the
            // outflow, no earlier folding, and are not customer returns (part 5).
            sFind = " qty > 0";
            sFind = sFind + " and pcode = " + _pcode.ToString();
            sFind = sFind + " and scode = " + _scode.ToString();
            sFind = sFind + " and dealdate <= '" + _datadate + "'";
            sFind += " and calctype = 0";
            sFind += " and part <> 5"; // 반품제외

            DataRow[] rows = this.m_dTInTable_Back.Select(sFind, "pcode, scode, dealdate, part");

            // No new lots: the outflow is priced from the latest ledger row alone.
            if (rows.Length == 0)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;

                // An empty ledger means nothing has been received yet, so the cost is 0.
                if (this.m_dTMoveTable_Back.Rows.Count == 0)
                {
                    return dRealPrice;
                }

                sFind = string.Empty;
                sFind = " pcode = " + _pcode.ToString();
                sFind = sFind + " and scode = " + _scode.ToString();
                sFind = sFind + " and dealdate <= '" + _datadate + "'";
                // The latest state for this product and warehouse is the row with the highest seq
                // dated on or before the outflow.
                DataRow[] rowsMove = this.m_dTMoveTable_Back.Select(sFind, "seq desc");

                if (rowsMove.Length == 0)
                {
                    return dRealPrice;
                }

                dFindOutQty = (double)rowsMove[0]["qty"];

                // Stock at or below zero gives a zero cost and adds no ledger row.
                if (dFindOutQty <= 0)
                {
                    return 0;
                }

                dLastAvg = (double)rowsMove[0]["avgprice"];
                dJegoPrice = (double)rowsMove[0]["jegoprice"];

                dOutQty = _qty;
                dPrice = (double)rowsMove[0]["avgprice"];
                dAvgPrice = dOutQty * dPrice;

                // The cost is capped at the stock on hand, but the new ledger row still subtracts
                // the full outflow. For example, with 10 in stock worth 1000 (average 100), an
                // outflow of 4 costs 400 and leaves 6 worth 600; an outflow of 12 costs 1000 and
                // leaves -2 worth -200, average 100.
                if (dFindOutQty >= dOutQty)
                {
                    dRealPrice += (dPrice * dOutQty);
                }
                else if (dFindOutQty < dOutQty)
                {
                    dRealPrice += (dPrice * dFindOutQty);
                }

                dQty = dFindOutQty - dOutQty;
                dAvgPrice = dJegoPrice - dAvgPrice;

                if (dQty != 0)
                {
                    // The average is recomputed and rounded to 2 places; zero remaining stock
                    // gives average 0.
                    dLastAvg = Math.Round(dAvgPrice / dQty, 2);
                }
                else
                {
                    dLastAvg = 0;
                }

                DataRow row2 = this.m_dTMoveTable_Back.NewRow();
                m_iMoveSeq++;
                row2["seq"] = m_iMoveSeq;
                row2["dealdate"] = _datadate;
                row2["pcode"] = _pcode;
                row2["scode"] = _scode;
                row2["qty"] = dQty;
                row2["jegoprice"] = dAvgPrice;
                row2["avgprice"] = dLastAvg;
                this.m_dTMoveTable_Back.Rows.Add(row2);
            }

            for (int i = 0; i < rows.Length; i++)
            {
                if ((int)rows[i]["calctype"] == 0)
                {
                    // First entry of the whole ledger: seed it with this lot's quantity, value and
                    // price.
                    if (this.m_dTMoveTable_Back.Rows.Count == 0)
                    {
                        DataRow row2 = this.m_dTMoveTable_Back.NewRow();
                        m_iMoveSeq++;
                        row2["seq"] = m_iMoveSeq;
                        row2["dealdate"] = rows[i]["dealdate"].ToString();
                        row2["pcode"] = (int)rows[i]["pcode"];
                        row2["scode"] = (int)rows[i]["scode"];
                        row2["qty"] = (double)rows[i]["qty"];
                        row2["jegoprice"] = (double)rows[i]["price"] * (double)rows[i]["qty"];
                        row2["avgprice"] = (double)rows[i]["price"];
                        this.m_dTMoveTable_Back.Rows.Add(row2);

                        rows[i]["calctype"] = 1;
                        this.m_dTInTable_Back.AcceptChanges();

                        // With exactly one lot found, the outflow is booked right after seeding at
                        // the lot's price, with no cap on stock. For example, a lot of 5 at 200
                        // and an outflow of 2 cost 400 and leave 3 worth 600 at 200.
                        if (rows.Length == 1)
                        {
                            sFind = string.Empty;
                            sFind = " pcode = " + _pcode.ToString();
                            sFind = sFind + " and scode = " + _scode.ToString();
                            sFind = sFind + " and dealdate <= '" + _datadate + "'";
                            DataRow[] rowsMove = this.m_dTMoveTable_Back.Select(sFind, "seq desc");

                            dFindOutQty = (double)rowsMove[0]["qty"];
                            dLastAvg = (double)rowsMove[0]["avgprice"];
                            dJegoPrice = (double)rowsMove[0]["jegoprice"];

                            dOutQty = _qty;
                            dPrice = (double)rowsMove[0]["avgprice"];
                            dAvgPrice = dOutQty * dPrice;
                            dRealPrice += dAvgPrice;

                            dQty = dFindOutQty - dOutQty;
                            dAvgPrice = dJegoPrice - dAvgPrice;

                            if (dQty != 0)
                            {
                                dLastAvg = Math.Round(dAvgPrice / dQty, 2);
                            }
                            else
                            {
                                dLastAvg = 0;
                            }

                            DataRow row3 = this.m_dTMoveTable_Back.NewRow();
                            m_iMoveSeq++;
                            row3["seq"] = m_iMoveSeq;
                            row3["dealdate"] = _datadate;
                            row3["pcode"] = _pcode;
                            row3["scode"] = _scode;
                            row3["qty"] = dQty;
                            row3["jegoprice"] = dAvgPrice;
                            row3["avgprice"] = dLastAvg;
                            this.m_dTMoveTable_Back.Rows.Add(row3);
                        }
                    }
                    else
                    {
                        sFind = string.Empty;
                        sFind = " pcode = " + _pcode.ToString();
                        sFind = sFind + " and scode = " + _scode.ToString();
                        sFind = sFind + " and dealdate <= '" + _datadate + "'";
                        DataRow[] rowsMove = this.m_dTMoveTable_Back.Select(sFind, "seq desc");

                        // The ledger has rows, but none for this product and warehouse up to this
                        // date, so this lot seeds it exactly as above.
                        if (rowsMove.Length == 0)
                        {
                            DataRow row2 = this.m_dTMoveTable_Back.NewRow();
                            m_iMoveSeq++;
                            row2["seq"] = m_iMoveSeq;
                            row2["dealdate"] = rows[i]["dealdate"].ToString();
                            row2["pcode"] = (int)rows[i]["pcode"];
                            row2["scode"] = (int)rows[i]["scode"];
                            row2["qty"] = (double)rows[i]["qty"];
                            row2["jegoprice"] = (double)rows[i]["price"] * (double)rows[i]["qty"];
                            row2["avgprice"] = (double)rows[i]["price"];
                            this.m_dTMoveTable_Back.Rows.Add(row2);
                            rows[i]["calctype"] = 1;
                            this.m_dTInTable_Back.AcceptChanges();

                            if (rows.Length == 1)
                            {
                                sFind = string.Empty;
                                sFind = " pcode = " + _pcode.ToString();
                                sFind = sFind + " and scode = " + _scode.ToString();
                                sFind = sFind + " and dealdate <= '" + _datadate + "'";
                                DataRow[] rowsMove2 = this.m_dTMoveTable_Back.Select(sFind, "seq desc");

                                dFindOutQty = (double)rowsMove2[0]["qty"];
                                dLastAvg = (double)rowsMove2[0]["avgprice"];
                                dJegoPrice = (double)rowsMove2[0]["jegoprice"];

                                dOutQty = _qty;
                                dPrice = (double)rowsMove2[0]["avgprice"];
                                dAvgPrice = dOutQty * dPrice;
                                dRealPrice += dAvgPrice;

                                dQty = dFindOutQty - dOutQty;
                                dAvgPrice = dJegoPrice - dAvgPrice;

                                if (dQty != 0)
                                {
                                    dLastAvg = Math.Round(dAvgPrice / dQty, 2);
                                }
                                else
                                {
                                    dLastAvg = 0;
                                }

                                DataRow row3 = this.m_dTMoveTable_Back.NewRow();
                                m_iMoveSeq++;
                                row3["seq"] = m_iMoveSeq;
                                row3["dealdate"] = _datadate;
                                row3["pcode"] = _pcode;
                                row3["scode"] = _scode;
                                row3["qty"] = dQty;
                                row3["jegoprice"] = dAvgPrice;
                                row3["avgprice"] = dLastAvg;
                                this.m_dTMoveTable_Back.Rows.Add(row3);
                            }
                        }
                        else
                        {
                            // Existing state: add the lot. For example, 6 worth 600 plus 4 at 150
                            // gives 10 worth 1200, average 120. The next iteration reselects by
                            // seq and so builds on this new row.
                            dFindOutQty = (double)rowsMove[0]["qty"];
                            dLastAvg = (double)rowsMove[0]["avgprice"];
                            dJegoPrice = (double)rowsMove[0]["jegoprice"];

                            dInQty = (double)rows[i]["qty"];
                            dPrice = (double)rows[i]["price"];
                            dAvgPrice = dInQty * dPrice;

                            dQty = dFindOutQty + dInQty;
                            dAvgPrice = dJegoPrice + dAvgPrice;
                            if (dQty != 0)
                            {
                                dLastAvg = Math.Round(dAvgPrice / dQty, 2);
                            }
                            else
                            {
                                dLastAvg = 0;
                            }

                            DataRow row2 = this.m_dTMoveTable_Back.NewRow();
                            m_iMoveSeq++;
                            row2["seq"] = m_iMoveSeq;
                            row2["dealdate"] = rows[i]["dealdate"].ToString();
                            row2["pcode"] = (int)rows[i]["pcode"];
                            row2["scode"] = (int)rows[i]["scode"];
                            row2["qty"] = dQty;
                            row2["jegoprice"] = dAvgPrice;
                            row2["avgprice"] = dLastAvg;
                            this.m_dTMoveTable_Back.Rows.Add(row2);

                            rows[i]["calctype"] = 1;
                            this.m_dTInTable_Back.AcceptChanges();

                            // The running stock and value carry into the outflow step below when
                            // this is the last lot.
                            dFindOutQty = dQty;
                            dJegoPrice = dAvgPrice;

                            // After the last lot, the outflow is booked at the new average without
                            // a cap. Continuing the example, an outflow of 5 costs 600 and leaves
                            // 5 worth 600 at 120.
                            if ((rows.Length - 1) == i)
                            {
                                dOutQty = _qty;
                                dPrice = dLastAvg;
                                dAvgPrice = dOutQty * dPrice;
                                dRealPrice += dAvgPrice;

                                dQty = dFindOutQty - dOutQty;
                                dAvgPrice = dJegoPrice - dAvgPrice;

                                if (dQty != 0)
                                {
                                    dLastAvg = Math.Round(dAvgPrice / dQty, 2);
                                }
                                else
                                {
                                    dLastAvg = 0;
                                }

                                DataRow row3 = this.m_dTMoveTable_Back.NewRow();
                                m_iMoveSeq++;
                                row3["seq"] = m_iMoveSeq;
                                row3["dealdate"] = _datadate;
                                row3["pcode"] = _pcode;
                                row3["scode"] = _scode;
                                row3["qty"] = dQty;
                                row3["jegoprice"] = dAvgPrice;
                                row3["avgprice"] = dLastAvg;
                                this.m_dTMoveTable_Back.Rows.Add(row3);
                            }
                        }
                    }
                }
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            // Total cost of this outflow: negative for a negative _qty, 0 when nothing was priced.
            return dRealPrice;
        }

        private void MutilCalc()
        {
            // Methods 0 and 1 run in batches through the thread pool with the method number passed
            // on; method 2 is the single UPDATE pass.
            switch (this.cmbCalcType.SelectedIndex)
            {
                case 0:
                    this.ThreadPoolCalc(0); // 선입선출법
                    break;
                case 1:
                    this.ThreadPoolCalc(1); // 이동평균법
                    break;
                case 2:
                    this.ProdCalc_Base(); // 기본매입가격
                    break;
                default:
                    break;
            }

        }

        private void ThreadPoolCalc(int _iType)
        {
            int iCalcTotcnt = 0;
            int iLeft = 0;
            int iGreaterThan = 0;
            int iThreadCnt = 0;
            int iThreadRunCnt = 0;
            
            int iTempCnt = 0;
            int iMutilCalcTotCnt = 0;
            int iTemp = 0;
            int i = 0;

            // The per-product list; null or empty ends the run without a completion message.
            m_dMutilTable = GetMainDataTable();
            if(m_dMutilTable == null)
            {
                return;
            }

            if(m_dMutilTable.Rows.Count == 0)
            {
                return;
            }

            iCalcTotcnt = m_dMutilTable.Rows.Count;
            m_CalcTotalCnt = iCalcTotcnt;

            // Products are grouped ten to a batch. For example, 123 products give 12 full batches
            // plus one of 3, so 13 batch strings.
            iGreaterThan = iCalcTotcnt / 10; //상품을 몇묶음 갯수로 돌릴것인가..
            iLeft = iCalcTotcnt % 10;

            iThreadCnt = iGreaterThan;

            if(iLeft != 0)
            {
                iThreadCnt++;
            }

            string[] sThreadCnts = new string[iThreadCnt];

            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, iThreadCnt);

            lab_name.Content = "상품목록생성...";

            // Each batch string lists up to ten product codes separated by commas, starting at row
            // i×10. The tenth code, or the very last product, has no trailing comma. Array
            // elements start null, and string concatenation treats null as empty.
            for (i = 0; i < iThreadCnt; i++)
            {
                iTemp = i * 10;
                iTempCnt = 0;

                for (int j = iTemp; j < iCalcTotcnt; j++)
                {
                    DataRow row = m_dMutilTable.Rows[j];
                    iTempCnt++;

                    if (iTempCnt == 10)
                    {
                        sThreadCnts[i] = sThreadCnts[i] + row["pcode"].ToString();
                        break;
                    }
                    else
                    {
                        if (j == (iCalcTotcnt-1))
                        {
                            sThreadCnts[i] = sThreadCnts[i] + row["pcode"].ToString();
                        }
                        else
                        {
                            sThreadCnts[i] = sThreadCnts[i] + row["pcode"].ToString() + ",";
                        }
                    }
                }

                J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
            }

            // Batches run five at a time. For example, 13 batches give two rounds of 5 and a final
            // round of 3, so the total bar has 3 steps.
            iGreaterThan = iThreadCnt / 5; // 5 스레드 풀  // 몇번 돌릴것인가?
            iLeft = iThreadCnt % 5; // 나머지 묶음 수
            iThreadRunCnt = iGreaterThan;

            if(iLeft > 0)
            {
                iThreadRunCnt++;
            }

            J3Main.Modules.UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_totalProgressBar, iThreadRunCnt);
            lab_name.Content = "원가계산 진행중...";

            if (iGreaterThan > 0)
            {
                for (i = 0; i < iGreaterThan; i++)
                {
                    // iMutilCalcTotCnt is the index of the first batch in the next round.
                    this.ThreadPoolCalc_Det(iMutilCalcTotCnt, 5, sThreadCnts, _iType);
                    iMutilCalcTotCnt = iMutilCalcTotCnt + 5;

                    J3Main.Modules.UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
                }
            }

            if (iLeft > 0)
            {
                this.ThreadPoolCalc_Det(iMutilCalcTotCnt, iLeft, sThreadCnts, _iType );
                J3Main.Modules.UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
            }

            lab_name.Content = "원가계산 완료...";
            MjWpfForms.FloatMsg.Show("원가계산이 완료되었습니다.");

            // The method and range are saved once every round has been waited on.
            GVar.ConfigDB.SetValue("이익분석_TYPE", this.cmbCalcType.SelectedIndex.ToString());
            GVar.ConfigDB.SetValue("이익분석_START", this.dtpDate.Text1);
            GVar.ConfigDB.SetValue("이익분석_END", this.dtpDate.Text2);
        }

        private void ThreadPoolCalc_Det(int _iStart, int _iCap, string[] _sPcode, int _iCalcType)
        {
            int iStart = _iStart;

            // 계산 모듈마다 완료 이벤트 하나씩 사용
            ManualResetEvent[] doneEvents = new ManualResetEvent[_iCap];
            // One module per batch in this round. Each gets its batch of codes, the picker range,
            // the VAT flag, the method and its own completion event.
            BaseClasses.ModProdCalcMutilThread[] fiboModuleArray = new BaseClasses.ModProdCalcMutilThread[_iCap];

            J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            J3Main.Modules.UpdateProgressUtil.SetMaximum(m_curProgressBar, _iCap);

            for (int i = 0; i < _iCap; i++)
            {
                doneEvents[i] = new ManualResetEvent(false);
                BaseClasses.ModProdCalcMutilThread module = new BaseClasses.ModProdCalcMutilThread(_sPcode[iStart], this.dtpDate.SelectedDate1, this.dtpDate.SelectedDate2, (bool)this.chkAddVat.IsChecked, _iCalcType,doneEvents[i],"");
                fiboModuleArray[i] = module;

                // The loop index is passed as the work item's state, and iStart walks forward
                // through the batch strings.
                ThreadPool.QueueUserWorkItem(module.ThreadPoolCallback, i);
                iStart++;

            }


            // Wait for all threads in pool to calculate.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                // Waits happen only when the calling thread is STA. Waiting one handle at a time
                // works there, where WaitHandle.WaitAll over several handles is not supported.
                // Progress and the product counter advance before each wait.
                foreach (var evt in doneEvents)
                {
                    J3Main.Modules.UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);

                    // Counted as ten products per batch and capped at the total, since the last
                    // batch can be smaller.
                    m_CalcCurCnt += 10;

                    if (m_CalcCurCnt > m_CalcTotalCnt)
                    {
                        m_CalcCurCnt = m_CalcTotalCnt;
                    }

                    WaitHandle.WaitAny( new WaitHandle[]{evt} );
                }
            }
        }

        private DataTable GetMainDataTable()
        {
            DataTable dt = null;
            string sSql = string.Empty;

            // 1. 일단 해당기간내 사용된 상품만 카운트 해서 쌓는다.

            sSql = string.Empty;// 판매구분이 출고인거만 원가계산대상.
            // Counts outflow rows per product from the same five source kinds as GetOutDataTable
            // over the picker range, giving one result row per product code in ascending order.
            sSql = " SELECT a.pcode as pcode, count(*) as cnt from (";
            sSql += " SELECT";
            sSql += " d.pcode as pcode";
            sSql += " FROM (((sale_m as s ";
            sSql += " INNER JOIN sale_d as d on s.midx = d.midx) ";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate between #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND d.qty <> 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1"; // 임의상품제외 현재는 세트만 제외중.
            sSql += " AND d.slip_type <> " + (int)SaleType.Discard;
            sSql += " UNION ALL";

            // 재고이동 = 출고 데이타
            sSql += " SELECT s.pcode as pcode";
            sSql += " FROM stock_move AS s";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE";
            sSql = sSql + " s.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND s.qty <> 0 ";
            sSql += " AND s.ocode_o = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode <> 1";
            sSql += " UNION ALL";

            // 입고수정 전체 출고적용
            sSql += " SELECT s.pcode as pcode";
            sSql += " FROM stock_edit AS s ";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND s.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode <> 1";

            sSql += " UNION ALL";

            // 일반단품 반품 포함
            sSql += " SELECT d.pcode as pcode";
            sSql += " FROM (((buy_m AS s";
            sSql += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d AS p ON (m.code = p.pcode AND p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE s.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " AND d.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode <> 1"; // 임의상품제외
            sSql += " UNION ALL";

            //세트상품 재고차감
            sSql += " SELECT "; // 판매구분이 출고인거만 원가계산대상.
            sSql += " t.pcode as pcode";
            sSql += " FROM ((((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON d.midx = t.midx) ";
            sSql += " INNER JOIN product_m as m on m.code = t.pcode) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql = sSql + " s.dealdate between #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            sSql += " and t.qty <> 0  ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.slip_type <> " + (int)SaleType.Discard;
            sSql += " ) as a group by a.pcode order by a.pcode";

            try
            {
                dt = GVar.Db.GetDataTable(sSql);
            }
            catch (System.Exception e)
            {
                GMod.ExceptionCommon(e, true);
                return null;
            }

            // An empty result shows a message and returns null, which ends ThreadPoolCalc before
            // any batch is queued.
            if (dt.Rows.Count == 0)
            {
                MessageBox.Show("기간내 출고자료가 존재하지 않습니다.", "확인");
                return null;
            }
            return dt;
        }
    }

}
