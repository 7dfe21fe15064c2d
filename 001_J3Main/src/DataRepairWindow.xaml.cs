/*
 * Checks stored stock quantities, customer balances, set-off receipts and near-zero decimal
 * values, and rewrites them from the transaction tables. The window shows one checkbox per repair
 * item and a "check all" box kept in step with them. The start button runs the selected repairs in
 * a fixed order: decimal, set-off, balance, then stock. After the decimal step, each step runs
 * only if every earlier step returned true. All steps share the last begin month and the start
 * date derived from it, read and write through GVar.Db, and report through AddLog and two progress
 * bars: the total bar advances once per step and the current bar once per table or row.
 */
using MjLib;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>
    /// 잔액및재고 수정으로 인해 처리된 자료를 검사 후 복구
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class DataRepairWindow : Window
    {   
        // 점검 및 복구 항목수
        private const int idx_매입매출_상계처리 = 0;
	    /// <summary>
	    /// Each idx_ value is a position in repairList.Items. InitControls adds the boxes in
	    /// repair_menu_name order, so these indexes and the menu texts must stay aligned.
	    /// </summary>
	    private const int idx_최종잔액 = 1;
	    private const int idx_현재고 = 2;
	    private const int idx_소수점_연산오류 = 3;
	    // 점검 항목 수
	    private const int REPAIR_CNT = 4;
	    // 폼 공통설정
	    private IConfigManager m_cfgForm = null;
	    // 그리드 공통설정
	    private IConfigManager m_cfgGrid = null;

        /// <summary>
        /// 복구항목 명
        /// </summary>
    	string[] repair_menu_name = new string[REPAIR_CNT] 
		{ 
			"매입매출 상계처리 복구",
			"최종잔액 복구",
			"현재고 복구",
			"소수점 연산오류 복구"
		};
        /// <summary>
        /// 테이블명
        /// </summary>
        string[] repair_table_name = new string[10]
		{
			"stock_begin",
			"stock_check",
			"stock_edit", 
            "stock_current",
            "customer_begin_balance",
			"customer_begin_balance",
			"customers",
			"customers",
            "customers",
            "customers"
		};
        /// <summary>
        /// 필드명
        /// </summary>
        string[] repair_field_name = new string[10]
		{
			"qty"
			, "qty"
			, "qty"
			, "qty"
			, "begin_arrear"
			, "begin_recvbl"
			, "cur_arrear"
			, "cur_recvbl"
            , "cur_arrear"
            , "cur_recvbl"
		};
        /// <summary>
        /// 설명
        /// </summary>
        string[] repair_desc = new string[10]
		{
			"기초재고 수량",
			"재고실사 수량",
			"재고조정 수량", 
            "최종재고 수량", 
            "매입 기초잔액1",
			"매출 기초잔액1",
			"매입 기초잔액2",
			"매출 기초잔액2",
            "매입 최종잔액",
            "매출 최종잔액"
		};
        /// <summary>
        /// 조건 필드명
        /// </summary>
        string[] repair_date_field = new string[10]
		{
			"yyyymm",
			"dealdate",
			"dealdate", 
            "",
			"yyyymm",
			"yyyymm",
			"",
			"",
            "",
            ""
		};

        /// <summary>
        /// The grid settings are looked up by the form settings' ID, so m_cfgForm has to be loaded
        /// before m_cfgGrid.
        /// </summary>
        public DataRepairWindow()
        {
            InitializeComponent();

            // 폼 공통설정
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            // 그리드 공통설정
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #region 폼 OPEN/CLOSE

        /// <summary>
        /// 폼이 열릴 때 1회 호출
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 폼 생성시 공통처리
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                // If the shared load handling reports failure, the window closes before any
                // checkboxes are built.
                this.Close();
                return;
            }

            // 폼 컨트롤 초기화
            if ( !this.InitControls() )
            {
                // InitControls returns true after adding the boxes, so in the shown code this
                // close branch is not reached.
                this.Close();
                return;
            }
        }

        /// <summary>
        /// 폼이 닫힐 때 1회 호출
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // 폼 종료시 공통처리
            GMod.WindowClosingCommon(this, m_cfgForm);

            // 작업중에는 닫지 않음
            if ( !this.btnClose.IsEnabled )
            {
                // SetEnableControls(false) disables btnClose for the whole repair run, so closing
                // is refused while a repair is in progress. GMod.WindowClosingCommon has already
                // run at this point, even when the close is cancelled.
                e.Cancel = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            
        }

        #endregion

        #region 컨트롤 초기화

        // 컨트롤 초기화
        private bool InitControls()
        {
            // Builds one checkbox per repair item, all checked at first, so a fresh window
            // defaults to a full repair.
            for ( int i = 0; i < REPAIR_CNT; i++ )
            {
                // 항목생성
                CheckBox chk = new CheckBox();
                // The name is one-based; for example i = 0 gives "chk1".
                chk.Name = "chk" + (i+1).ToString();
                chk.Content = repair_menu_name[i];
                chk.IsChecked = true;

                // Event Handler 등록
                chk.Checked += chkbox_StateChanged;
                // Both state changes go to the same handler, which keeps chkAll consistent with
                // the individual boxes.
                chk.Unchecked += chkbox_StateChanged;

                // 리스트에 추가
                repairList.Items.Add( chk );
            }
            // Always reports success, so Window_Loaded continues after this call.
            return true;
        }

        /// <summary>
        /// 전체 체크박스 클릭시
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked on each box raises Checked or Unchecked, so chkbox_StateChanged
            // runs once for every box whose state actually changes.
            foreach ( CheckBox chk in repairList.Items )
            {
                chk.IsChecked = chkAll.IsChecked;
            }
        }

        /// <summary>
        /// 복구 체크박스 전체해제시 전체선택해제
        /// 전체선택시 전체선택박스 체크
        /// </summary>
        private void chkbox_StateChanged(object sender, RoutedEventArgs e)
        {
            // Only the checkboxes built in InitControls are wired to this handler, so the cast
            // yields a CheckBox.
            CheckBox chkSender = sender as CheckBox;

            // 복구 전체해제시 전체선택박스 체크해제
            if (!chkSender.IsChecked ?? false)
            {
                // The ! is applied to the nullable value first, so a box in the null state gives
                // null, falls back to false, and does not clear chkAll. Only a box that is
                // actually unchecked clears it.
                chkAll.IsChecked = false;
                return;
            }

            // 복구항목 별도로 모두 체크되어있는지 확인하여
            bool isAllChecked = false;
            // Stops at the first unchecked box. chkAll is set only when all four boxes are
            // checked, and it is never cleared here, because clearing happens in the branch above.
            foreach (CheckBox chk in repairList.Items)
            {
                if (chk.IsChecked ?? false) isAllChecked = true;
                else { isAllChecked = false; break; }
            }

            // 체크시 전체선택박스도 체크
            if ( isAllChecked ) chkAll.IsChecked = true;
        }

        // 복구 로그 복사버튼을 클릭했을 때
        private void btnCopyLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty log the clipboard is left untouched and no message is shown.
                if (logList.Items.Count < 1) return;

                StringBuilder sb = new StringBuilder();
                foreach (Label item in logList.Items)
                {
                    // Each log row is a Label whose Content is the timestamped text built in
                    // AddLog, so the copy is one timestamped line per entry.
                    sb.AppendLine(item.Content.ToString());
                }

                Clipboard.SetText(sb.ToString());
                MsgBox.ShowInformation("처리결과 내용이 클립보드에 복사되었습니다.");
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
            }
        }

        #endregion

        #region 데이터 복구중 로그생성

        /// <summary>
        /// 복구 처리시 로그생성
        /// </summary>
        private void AddLog(string _msg)
        {
            // 로그파일생성
            string fname = AppDomain.CurrentDomain.BaseDirectory + @"Log\데이터_점검복구_Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".dat";

            // A new writer is opened in append mode for every message and closed right after. All
            // entries from the same day go into one dated file under the application's Log folder.
            try
            {
                // 로그내용 파일에 저장
                StreamWriter sw = new StreamWriter(fname, true, System.Text.Encoding.UTF8);
                // If the file cannot be written, the error is shown in a message box and the entry
                // is still added to the on-screen list below.
                sw.WriteLine(string.Format("[{0}] {1}", DateTime.Now.ToString("HH:mm:ss"), _msg));
                sw.Close();
            }
            catch (Exception ex)
            {
                MsgBox.ShowInformation(ex.Message);
            }

            // 리스트에 로그 출력
            Label item = new Label(); 
            // The on-screen entry reads the clock separately from the file entry, so the two
            // timestamps can differ by a second.
            item.Content = string.Format("[{0}] {1}", DateTime.Now.ToString("HH:mm:ss"), _msg);
            logList.Items.Add(item);
            // Selecting and scrolling to the newest entry keeps the latest step visible while a
            // repair runs.
            logList.SelectedIndex = logList.Items.Count - 1;
            logList.ScrollIntoView(item);
        }

        // 컨트롤 상태설정
        private void SetEnableControls( bool _isEnable )
        {
	        // Disabling btnClose also blocks window closing through the check in Window_Closing,
	        // so this switch has to be reset to true on every exit path of a run.
	        btnStartRepair.IsEnabled = _isEnable;
	        btnClose.IsEnabled = _isEnable;
            btnCopyLog.IsEnabled = _isEnable;
	        RepairGrid.IsEnabled = _isEnable;
        }

        #endregion

        // 10. 검사 및 복구 시작
        private void btnStartRepair_Click(object sender, RoutedEventArgs e)
        {
	        // Counts the checked items. This count becomes the maximum of the total progress bar,
	        // which each repair step advances by one.
	        int chkCnt = 0;

            // 작업중 컨트롤 비활성화
            SetEnableControls(false);

	        // 검사 및 복구할 항목이 하나도 선택되어있지 않으면
            foreach (CheckBox chk in repairList.Items) 
            { 
                // Comparing with true treats the null state like unchecked.
                if (chk.IsChecked == true) chkCnt++;
            }
            
            // With nothing selected, the controls are re-enabled before returning, because they
            // were disabled above.
            if(chkCnt == 0)
	        {
                MsgBox.ShowExclamation("복구할 자료가 선택되지 않았습니다.");
                SetEnableControls(true);
		        return;
	        }

            // 실행
            Cursor = Cursors.Wait;

	        // 프로그레스 바 초기화
            UpdateProgressUtil.SetMaximum(m_totalProgressBar, chkCnt); // 최대치: 선택 항목수
            // Each repair method adds one to this bar when it starts, so with three items checked
            // it ends at 3 of 3.
            UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
        	
	        // 최종기초년월과 시작일을 구함
	        string lastYYYYMM = Options.GetLastBeginMonth(GVar.Db);
	        string sDateFrom = string.Empty;
	        // "0000-00" means no begin month exists. Otherwise the start date is the first day of
	        // that month, for example a month in yyyy-MM form becomes yyyy-MM-01. With the
	        // sentinel, the repair steps drop their date filters.
	        if ( lastYYYYMM != "0000-00" )
	        {
		        sDateFrom = lastYYYYMM + "-01";
	        }
	        else
	        {
		        sDateFrom = "0000-01-01";
	        }
        	
	        // The on-screen log is cleared for each run, but the dated log file keeps
	        // accumulating.
	        logList.Items.Clear();
	        AddLog("-------------- 작 업 시 작 --------------");
	        AddLog("최종 기초년월 : " + lastYYYYMM);
	        AddLog("----------------------------------------");

	        // 복구 옵션별 실행
	        CheckBox chkbox;
            // Once a step returns false, every later step is skipped, and the completion message
            // and the saving of the full-repair date are skipped too.
            bool isSuccess = true;
		
	        //-------------------------------
	        // 소숫점 연산 오류건 복구
	        //-------------------------------
	        chkbox = repairList.Items.GetItemAt(idx_소수점_연산오류) as CheckBox;
	        // The decimal repair always runs first when selected, before any balance or stock is
	        // recomputed from those values.
	        if ( chkbox.IsChecked ?? false)
	        {
		        // DecimalRepair returns true even after its catch block runs, so this step does
		        // not stop the steps that follow.
		        if (!DecimalRepair(lastYYYYMM, sDateFrom)) isSuccess = false;
	        }
        	
	        //-------------------------------
	        // 매입매출 상계처리 자료복구
	        //-------------------------------
	        chkbox = repairList.Items.GetItemAt(idx_매입매출_상계처리) as CheckBox;
	        // A false result from SetOffRepair, which happens when it hits an exception, stops the
	        // balance and stock steps.
	        if (isSuccess && (chkbox.IsChecked ?? false))
	        {
		        if (!SetOffRepair(lastYYYYMM, sDateFrom)) isSuccess = false;
	        }
        	
	        //-------------------------------
	        // 거래처 잔액 오류건 복구
	        //-------------------------------
	        chkbox = repairList.Items.GetItemAt(idx_최종잔액) as CheckBox;
	        if ( isSuccess && (chkbox.IsChecked ?? false) )
	        {
                int ccode = 0;
		        // The balance step runs after the set-off step, so receipts deleted there are no
		        // longer counted in the recomputed balances.
		        if ( !CurrentBalanceRepair( lastYYYYMM, sDateFrom, ccode ) ) isSuccess = false;
	        }

	        //-------------------------------
	        // 상품재고 오류건 복구
	        //-------------------------------
	        chkbox = repairList.Items.GetItemAt(idx_현재고) as CheckBox;
	        if ( isSuccess && (chkbox.IsChecked ?? false) )
	        {
                // The stock recount is the last step, after the decimal step has zeroed tiny
                // quantities and removed stock adjustments whose quantity is zero.
                if (!CurrentStockRepair(lastYYYYMM, sDateFrom)) isSuccess = false;
	        }

	        // 마무리
            if (isSuccess)
            {
	            AddLog("----------------------------------------");
	            AddLog("작업종료");
	            MsgBox.ShowInformation("검사 및 복구가 완료되었습니다.");

	            // 전체복구인 경우 전체복구일자 저장
	            if (chkAll.IsChecked ?? false )
	            {
		            // The date is stored only when every item was checked and every step
		            // succeeded, because chkAll is true only when all four boxes are checked.
		            GVar.ConfigDB.SetValue("LastRepairAllDate", DateTime.Now.ToString("yyyy-MM-dd"));
	            }

	            // 로그 제일 마지막 부분으로 이동
	            logList.Focus();
            }

	        // The cursor, progress bars and controls are reset whether or not the run succeeded.
	        // On failure, the only feedback is whatever GMod.ExceptionCommon showed inside the
	        // failing step.
	        Cursor = Cursors.Arrow;

	        // 프로그레스 바 초기화
            UpdateProgressUtil.SetValue(m_curProgressBar, 0);
            // Clearing both bars after the run means a finished run shows empty bars.
            UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
	        // 컨트롤 활성화
	        SetEnableControls(true);
        }

        #region 재고, 잔액, 상계, 소숫점 연산오류건 복구

        
        #region 소숫점 연산오류건 복구
        
        /// <summary>
        /// 소숫점 연산오류건 복구
        /// </summary>
        /// <param name="_lastmon"></param>
        /// <param name="_sDateFrom"></param>
        /// <returns></returns>
        private bool DecimalRepair( string _lastmon, string _sDateFrom)
        {
	        // 쿼리
	        string sql = string.Empty;
	        // ds and conval2 are declared once and reused across rows and tables, so each row's
	        // check sees the values converted from that row.
	        double ds = 0;
	        decimal conval2 = 0 ;
	        // 오라클로 DB연결시 number(18,0) 타입으로 되있어서 double형으로 
	        // 변환시 지수처리로 되버림 E+08 => 오류내용 99999999 -> 1E08 로 표시
	        bool isExecute = false;
            // 복구 건수
            int repairCnt = 0;
        	
	        // 프로그레스 바 초기화
	        UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1); 
        	
	        // 점검할 테이블
	        string[] tableArr = new string[10];
	        string[] fieldArr = new string[10];
	        string[] descArr = new string[10];
	        string[] date_fieldArr = new string[10];
	        string[] yyyymmArr = new string[10];
        	
	        // Copies the ten entries of the four parallel arrays. Index i of each array describes
	        // the same table, column and date column, so all four arrays must keep the same order
	        // and length.
	        for (int i=0; i<10; i++)
	        {
		        // 배열에 점검항목 담기
		        tableArr[i] = repair_table_name[i];
		        fieldArr[i] = repair_field_name[i];
		        descArr[i]	= repair_desc[i];
		        date_fieldArr[i] = repair_date_field[i];

		        // Index 0 compares against the yyyymm column, so it takes the month without the
		        // dash, for example yyyy-MM becomes yyyyMM. Indexes 1 and 2 use dealdate with the
		        // full start date. The rest get "0" and have no date column, so that value is
		        // never used.
		        if(i == 0)			    			yyyymmArr[i] = _lastmon.Replace("-", "");
		        else if (i == 1 || i == 2)	yyyymmArr[i] = _sDateFrom;
		        else						                yyyymmArr[i] = "0";
	        }
        	
	        // 프로그레스 바 초기화
	        UpdateProgressUtil.SetMaximum(m_curProgressBar, 10); // 최대치 10
	        UpdateProgressUtil.SetValue(m_curProgressBar, 0);
        	

	        try
	        {

		        // 0.00001 보다 작은 소숫점 건을 찾아서
		        for (int i=0; i<10; i++)
		        {
			        // Selects rows whose value is non-zero but smaller than 0.00001 in magnitude.
			        // For example 0.000003 and -0.000003 match, while 0, 0.00001 and -0.00001 do
			        // not.
			        sql = " SELECT * FROM " + tableArr[i];					// 테이블

			        sql += " WHERE ((" + fieldArr[i] + " > -0.00001 AND " + fieldArr[i] + " < 0)";
			        sql += " OR (" + fieldArr[i] + " > 0 AND " + fieldArr[i] + " < 0.00001))";

			        // The lower bound is applied only to tables that have a date column and only
			        // when a begin month exists, so the check covers only the period after the
			        // last begin month.
			        if (date_fieldArr[i] != string.Empty && _lastmon != "0000-00")
			        {
				        // The yyyymm column is compared as a bare number. The dealdate column is
				        // compared with a literal wrapped in # characters.
				        if (date_fieldArr[i] == "yyyymm")
				        {
					        sql += " AND " + date_fieldArr[i] + " >= " + yyyymmArr[i];
				        }
				        else
				        {
					        sql += " AND " + date_fieldArr[i] + " >= #" + yyyymmArr[i] + "#";
				        }
			        }
        				
			        // 데이터 확인
			        DataTable tb = GVar.Db.GetDataTable(sql, true, false);
				
			        // isExecute is reset for every table, so an UPDATE runs only for tables that
			        // returned candidate rows.
			        if (tb.Rows.Count > 0) 
				        isExecute = true;
			        else
				        isExecute = false;

			        // Each candidate is tested in memory before anything is written. The value
			        // stored into the DataRow is used only for this test; the UPDATE below zeroes
			        // the database rows itself.
			        foreach (DataRow t in tb.Rows)
			        {
				        bool isError = false;

				        // The value is rounded to five places and then raised to the next integer.
				        // For example 0.000003 rounds to 0 and stays 0, which passes. 0.000007
				        // rounds to 0.00001 and Ceiling gives 1, which fails the check below.
				        try
				        {
					        // 소수점 5자리에서 반올림 후 올림처리
					        t[fieldArr[i]] = Math.Ceiling(Math.Round(GMod.ConvertToDouble(t[fieldArr[i]].ToString()), 5));

					        // 더블형으로 컨버팅
					        ds = GMod.ConvertToDouble(t[fieldArr[i]].ToString());
					        // 데시멀형으로 컨버팅
					        conval2 = Convert.ToDecimal(t[fieldArr[i]].ToString());
				        }
				        catch ( Exception ex )
				        {
					        GMod.ExceptionCommon( ex );

					        isError = true;
				        }

				        // 변환 결과가 0이 아니거나 변환중 오류가 있으면 중단
				        if ( ds.Equals(conval2) || conval2 != 0 || isError)
				        {
					        // A row fails when its converted value is not zero or when the
					        // conversion threw. The first failing row stops the check for this
					        // table.
					        MsgBox.ShowError("[소수점 연산오류 검출] 중 예외상황이 발생했습니다.\n소프트웨어 개발사에 연락바랍니다.");
					        isExecute = false;
					        // The break leaves only the row loop. With isExecute now false, this
					        // table gets no UPDATE, and the outer loop moves on to the next table.
					        break;
				        }
			        }
		        	
		        	
			        // 소수점이 0.00001 이하인 건을 검출하여
			        if ( isExecute)
			        {
				        // Repeats the same magnitude range as the SELECT. The date bound is
				        // applied under the same conditions, so it covers the rows that were just
				        // checked.
				        sql = " UPDATE "	+ tableArr[i];							// 테이블
				        sql += " SET " + fieldArr[i] + " = 0";

                        sql += " WHERE ((" + fieldArr[i] + " > -0.00001 AND " + fieldArr[i] + " < 0)";
                        sql += " OR (" + fieldArr[i] + " > 0 AND " + fieldArr[i] + " < 0.00001))";

				        // 조건절에 날짜필드가 있으면 년월이나 날짜도 넣어준다.
				        if (date_fieldArr[i] != string.Empty && _lastmon != "0000-00" )
				        {
					        // In the UPDATE the date is quoted, yyyymm is not, and the bound is added
					        // only when a begin month exists. With "0000-00" every matching row in
					        // the table is zeroed.
					        sql += " AND " + date_fieldArr[i] + (date_fieldArr[i] == "yyyymm" ? " >= " + yyyymmArr[i] : " >= '" + yyyymmArr[i] + "'");
				        }

				        // 0에 가까운 건을 0으로 만들고
				        int reval = GVar.Db.ExecuteNonQuery(sql);
				        // Logs one line per table that was updated, with the number of rows the
				        // database reported, even when that number is 0.
				        AddLog("[＃] 소수점 연산오류 복구(" + reval + "건) : " + descArr[i]);

				        // repairCnt decides below whether the stock adjustments with zero quantity
				        // are removed.
				        repairCnt += reval;
			        }

			        // Advances once per table, so the current bar goes from 0 to 10 across the
			        // loop.
			        UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
		        }

		        // 0.00001이하 건이 없을 때의 처리
		        if (repairCnt == 0)
			        AddLog("[OK] 모든 소수점 연산이 정상입니다.");
		        // 재고조정 건이 수량이 0으로 변경된 자료는 지워준다.
		        else
		        {
			        // 변경된 수량이 0인것 삭제
			        int rval = GVar.Db.ExecuteNonQuery("DELETE FROM stock_edit WHERE qty = 0");
			        // Runs only when at least one value was zeroed. It removes every stock_edit
			        // row whose quantity is 0, including rows outside the checked period.
			        if ( rval > 0 ) AddLog("[＃] 수량이 [0]으로 처리된 재고조정 삭제(" + rval + "건)");
		        }
	        }
	        catch ( Exception ex )			
	        {
		        // Exceptions are reported here and swallowed. The method still returns true, so
		        // the run goes on to the next step.
		        GMod.ExceptionCommon( ex );
	        }

	        // This is the only return, so the method reports success in every case.
	        return true;
        }
        
        #endregion
        
        #region 매입매출 상계처리 자료복구
        
        /// <summary>
        /// 매입매출 상계처리 자료복구
        /// </summary>
        /// <param name="_lastmon"></param>
        /// <param name="_sDateFrom"></param>
        /// <returns></returns>
        private bool SetOffRepair(string _lastmon, string _sDateFrom)
        {
	        string sql = string.Empty;
	        int rtnval = 0;
        	
	        try
	        {
		        // 프로그레스 바 초기화
		        UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1); 
					
		        // Reads the set-off receipts of the logged-in user's office, one row per receipt,
		        // with the fields needed to look up its set-off code and to delete it.
		        sql = " SELECT nidx, ccode, ocode, dealdate";
		        sql += " FROM receive";
                sql += " WHERE dealtype = " + ((int)DealType.SETOFF).ToString(); // SETOFF(=상계반제)
		        sql += " AND ocode = " + GVar.LoginUser.OfficeCode;
        		
		        if ( _lastmon != "0000-00" )
		        {
			        // The argument is a string, so the yyyy-MM-dd format specifier is not applied
			        // and _sDateFrom is inserted as it is, inside # delimiters.
			        sql += string.Format(" AND dealdate >= #{0:yyyy-MM-dd}#", _sDateFrom);
		        }

		        // 상계 코드가 0인 상계처리 건을 찾아서
		        DataTable dt = GVar.Db.GetDataTable(sql);
		        // The current bar is reset only when there are receipts. With none, it keeps the
		        // value left by the previous step.
		        if (dt.Rows.Count > 0)
		        {
			        UpdateProgressUtil.SetValue(m_curProgressBar, 0);
			        UpdateProgressUtil.SetMaximum(m_curProgressBar, dt.Rows.Count); // 최대치
		        }
		        foreach (DataRow dr in dt.Rows)
		        {
			        // Each receipt is checked against the set-off code that RecvPayTable reports
			        // for the same date and customer on the purchase side. A result of 0 means
			        // there is no matching purchase set-off, and the receipt is deleted.
			        if (RecvPayTable.GetSetOffCode(DateTime.Parse(dr["dealdate"].ToString()), GMod.ConvertToInt(dr["ccode"].ToString()), BizMode.BUY) == 0)
			        {
				        // Only deletes that affect at least one row are counted, so rtnval is the
				        // number of receipts actually removed.
				        if ( GVar.Db.ExecuteNonQuery("DELETE FROM receive WHERE nidx = " + dr["nidx"]) > 0) 
					        rtnval++;
			        }
			        UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
		        }

                // 삭제건이 있으면 로그처리
		        if(rtnval > 0) AddLog("[#] " + rtnval + "건의 상계자료 오류 복구가 완료되었습니다."); 
		        else AddLog("[OK] 모든 상계자료가 정상입니다.");

	        }
	        // 오류처리
	        catch ( Exception ex )
	        {
		        // Returning false stops the balance and stock steps in btnStartRepair_Click.
		        GMod.ExceptionCommon( ex );
		        return false;
	        }

	        return true;
        }
        
        #endregion
        
        #region 거래처 잔액 오류건 복구
        
        /// <summary>
        /// 거래처 잔액 오류건 복구
        /// </summary>
        /// <param name="_lastmon"></param>
        /// <param name="_sDateFrom"></param>
        /// <returns></returns>
        private bool CurrentBalanceRepair( string _lastmon, string _sDateFrom
            , int _ccode = 0)
        {
	        string pheadName = string.Empty;
	        string pbodyName = string.Empty;
	        string payTableName = string.Empty;
	        string colBeginBalance = string.Empty;
	        string colCurBalance = string.Empty;
	        string unitName = string.Empty;
	        string sql = string.Empty;
	        int rval = 0;

	        try
	        {
		        // 프로그레스 바 초기화
		        UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1); 
        		
		        // 매입, 매출 구분
		        for (int bizmode = 0; bizmode < 2; bizmode++)
		        {
			        // Runs two passes. The pass whose index equals BizMode.BUY uses the purchase
			        // tables, the payment table and the arrear columns. The other pass uses the
			        // sale tables, the receive table and the receivable columns.
			        if ( bizmode == (int)BizMode.BUY )
			        {
                        pheadName = "buy_m";
                        pbodyName = "buy_d";
                        payTableName = "payment";
				        colBeginBalance = "begin_arrear";
				        colCurBalance = "cur_arrear";
				        unitName = "미불";
			        }
			        else
			        {
                        pheadName = "sale_m";
                        pbodyName = "sale_d";
                        payTableName = "receive";
				        colBeginBalance = "begin_recvbl";
				        colCurBalance = "cur_recvbl";
				        unitName = "미수";
			        }
        			
			        // 바르게 작성된 최종 잔액 쿼리
			        sql = "SELECT  c.code, c.code1, c.comp_name, b." + colBeginBalance + ", c." + colCurBalance;
			        sql += " FROM customers AS c";
			        // The inner join keeps only customers that have a begin-balance row for the
			        // last begin month. For "0000-00" the month becomes 000000. Customers without
			        // such a row are not checked.
			        sql += " INNER JOIN customer_begin_balance AS b ON (c.code = b.ccode AND b.yyyymm = " + _lastmon.Replace("-", "") + ")";
			        // A customer is included if its biztype is SALE_PURCHASE or equals the pass
			        // index, so customers of the combined type are checked in both passes.
			        sql += " WHERE (c.biztype = " + BizType.SALE_PURCHASE + " OR c.biztype = " + bizmode + ")";
			        sql += " ORDER BY c.code";

			        // 위의 쿼리로 데이터를 얻어
			        DataTable tb = GVar.Db.GetDataTable(sql);
			        if (tb.Rows.Count != 0)
			        {
				        // 프로그레스 바 초기화
				        UpdateProgressUtil.SetValue(m_curProgressBar, 0);
				        UpdateProgressUtil.SetMaximum(m_curProgressBar, tb.Rows.Count); // 최대치

				        // 매입잔액(매출잔액)을 구하는 쿼리
				        sql = "SELECT m.ccode, SUM(d.tot_amt) AS sumval FROM " + pheadName + " AS m";
				        sql += " INNER JOIN " + pbodyName + " AS d ON (m.midx = d.midx)";
				        sql += " WHERE d.tot_amt <> 0";

				        if (_lastmon != "0000-00")
				        {
					        sql += " AND m.dealdate >= '" + _sDateFrom + "'";
				        }

				        sql += " GROUP BY m.ccode";
				        sql += " UNION ALL";
				        // 결제 및 회수
				        sql += " SELECT ccode, SUM(amount + dc + usepoint) * -1 AS sumval FROM " + payTableName;
				        sql += " WHERE amount + dc + usepoint <> 0";

				        if (_lastmon != "0000-00")
				        {
					        sql += " AND dealdate >= '" + _sDateFrom + "'";
				        }

				        sql += " GROUP BY ccode";

				        DataTable tb2 = GVar.Db.GetDataTable(sql);

				        foreach (DataRow r in tb.Rows)
				        {
				         	//-------------------------------------------------
						    // 잔액 새로 계산
					        //-------------------------------------------------
					        decimal sumval = Convert.ToDecimal(r[colBeginBalance].ToString());

					        // 자료가 있으면
					        if (tb2.Rows.Count > 0)
					        {
						        // Adds every part found for this customer code to its begin
						        // balance. A customer with no transactions keeps the begin balance
						        // as its current balance.
						        DataRow[] foundedrow = tb2.Select(" ccode = " + r["code"].ToString());
						        foreach (DataRow fr in foundedrow)
						        {
							        sumval += Convert.ToDecimal(fr["sumval"].ToString());
						        }
					        }

					        // 잔액이 다른 경우만 쿼리 수행
					        if (GMod.ConvertToDouble(r[colCurBalance].ToString()) != Convert.ToDouble(sumval))
					        {
						        // Reached only when the stored and recomputed balances differ as
						        // doubles. The row gets the new balance and a fresh data_updated
						        // timestamp.
						        sql = " UPDATE customers";
						        sql += " SET " + colCurBalance + " = " + sumval;
						        sql += ", data_updated = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
						        sql += " WHERE code = " + r["code"].ToString();

						        // A failed update is logged and the loop continues with the next
						        // customer.
						        if (GVar.Db.ExecuteNonQuery(sql) <= 0)
						        {
							        AddLog("[!] 거래처 잔액복구중 오류발생");
						        }
						        else
						        {
							        // 소수점 6번째 자리까지 비교하여 차이가 있는 경우만 표시
							        if (Math.Round(GMod.ConvertToDouble(r[colCurBalance].ToString()), 6) != Math.Round(Convert.ToDouble(sumval), 6))
							        {
								        // The change is logged and counted only when the values
								        // still differ after rounding to six places. For example
								        // 1200.0000001 against 1200 is written but not logged. The
								        // value in parentheses is the old balance minus the new
								        // one.
								        string s = "[#] 거래처 잔액: " + "[" + r["code1"] + "] " + r["comp_name"]
										        + " " + GetDecimalFormat(GMod.ConvertToDouble(r[colCurBalance].ToString()), GVar.ConfigDB.OptAmtDecNum, true)
										        + " -> " + GetDecimalFormat(GMod.ConvertToDouble(sumval.ToString()), GVar.ConfigDB.OptAmtDecNum, true)
										        + " (" + GetDecimalFormat(GMod.ConvertToDouble(r[colCurBalance].ToString()) - Convert.ToDouble(sumval), GVar.ConfigDB.OptAmtDecNum) + ")";

								        AddLog(s);
								        rval++;
							        }
						        }
					        }

					        // 프로그레스 바 초기화
					        UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
				        }

				        // The OK line is written only when the pass had customers to check and
				        // logged no change.
				        if (rval == 0)
				        {
					        AddLog("[OK] 모든 " + unitName + "자료가 정상입니다.");
				        }
			        }
		        }
	        }
            // 오류처리
	        catch ( Exception ex )
	        {
		        // Returning false skips the stock step that would follow.
		        GMod.ExceptionCommon( ex );
		        return false;
	        }

	        return true;
        }
        
        #endregion

        #region 상품재고 오류건 복구

        /// <summary>
        /// 상품재고 오류건 복구
        /// </summary>
        /// <param name="_lastmon"></param>
        /// <param name="_sDateFrom"></param>
        /// <returns></returns>
        private bool CurrentStockRepair(string _lastmon, string _sDateFrom)
        {
            string sql = string.Empty;
            string addSql = string.Empty;
            int pCode = 0;
            bool bExcute_pCode = false; // pCode 조건 존재여부

            addSql = " AND a.pcode = " + pCode.ToString();

            try
            {
                // 프로그레스 바 초기화
                UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);

                // stock_current에 저장돼어있는 자료
                sql += " SELECT a.pcode, a.ocode, a.scode, a.qty, p.code1";
                // Loads the stored current stock for every product, office and warehouse key,
                // excluding products with set_yn other than 0. code1 is fetched only for the log
                // text.
                sql += " FROM stock_current AS a";
                sql += " INNER JOIN product_m AS p ON ( a.pcode = p.code AND p.set_yn = 0 )";
                sql += " WHERE 1 = 1";

                if(bExcute_pCode)
                {
                    sql += addSql;
                }

                sql += " ORDER BY pcode, ocode, scode";

                DataTable dt1 = GVar.Db.GetDataTable(sql);
                // With no stored stock rows, the method returns early: no rows are created and no
                // OK line is logged.
                if (dt1 == null || dt1.Rows.Count == 0) return true;

                // 프로그레스 바 초기화
                UpdateProgressUtil.SetValue(m_curProgressBar, 0);
                UpdateProgressUtil.SetMaximum(m_curProgressBar, dt1.Rows.Count); // 최대치
                
                // 현재재고에 저장돼어야할 자료를 계산하는 쿼리
				sql = string.Empty;

				// 공급(입고)
				sql = " SELECT pcode, ocode, scode, SUM(qty) AS sumqty";		// 매입수량 합계
                // Builds one UNION ALL query of signed quantity sums per pcode, ocode and scode.
                // This part adds the begin stock of exactly the last begin month, which is
                // compared with equality rather than from a start date.
                sql += " FROM stock_begin AS a";
                sql += " INNER JOIN product_m AS p ON ( a.pcode = p.code AND p.set_yn = 0 )";
				sql += " WHERE qty <> 0";
				// 최종 기초년월(없으면 0)의 기초재고만
				sql += " AND a.yyyymm = " + _lastmon.Replace("-", "");
				sql += " AND pcode > 0";

                if (bExcute_pCode)
                {
                    sql += addSql;
                }

				sql += " GROUP BY pcode, ocode, scode";
				sql += " UNION ALL";
				// Purchased quantities since the start date count as positive.
				sql += " SELECT d.pcode, m.ocode, d.scode, SUM(d.qty) AS sumqty";	// 매입수량 합계
                sql += " FROM (buy_m as m";
                sql += " INNER JOIN buy_d AS d ON (m.midx = d.midx))";
                sql += " INNER JOIN product_m AS p ON ( d.pcode = p.code AND p.set_yn = 0 )";
				sql += " WHERE d.qty <> 0";
				if (_lastmon != "0000-00") sql += " AND m.dealdate >= '" + _sDateFrom + "'";
				sql += " AND d.pcode > 0";

                if (bExcute_pCode)
                {
                    sql += addSql.Replace("a.", "d.");
                }

				sql += " GROUP BY d.pcode, m.ocode, d.scode";
	        	
				// 이동(입고)
				sql += " UNION ALL";
				// For moves, the receiving office and warehouse (ocode_i, scode_i) count the
				// quantity as positive.
				sql += " SELECT pcode, ocode_i AS ocode, scode_i AS scode, SUM(qty) AS sumqty";
				sql += " FROM stock_move AS a";
                sql += " INNER JOIN product_m AS p ON ( a.pcode = p.code AND p.set_yn = 0 )";
				sql += " WHERE qty <> 0";
                if (_lastmon != "0000-00") sql += " AND dealdate >= '" + _sDateFrom + "'";
				sql += " AND pcode > 0";

                if (bExcute_pCode)
                {
                    sql += addSql;
                }

				sql += " GROUP BY pcode, ocode_i, scode_i";

				// 이동(출고)
				sql += " UNION ALL";
				// The same moves count as negative for the sending office and warehouse (ocode_o,
				// scode_o), so a move leaves the combined total unchanged.
				sql += " SELECT pcode, ocode_o AS ocode, scode_o AS scode, SUM(qty) * -1 AS sumqty";
				sql += " FROM stock_move AS a";
                sql += " INNER JOIN product_m AS p ON ( a.pcode = p.code AND p.set_yn = 0 )";
				sql += " WHERE qty <> 0";
				if (_lastmon != "0000-00") sql += " AND dealdate >= '" + _sDateFrom + "'";
				sql += " AND pcode > 0";

                if (bExcute_pCode)
                {
                    sql += addSql;
                }
				
				sql += " GROUP BY pcode, ocode_o, scode_o";

				// 발주(입고)
				sql += " UNION ALL";
				sql += " SELECT pcode, ocode, scode, SUM(qty) AS sumqty";
				sql += " FROM stock_edit AS a";
                sql += " INNER JOIN product_m AS p ON ( a.pcode = p.code AND p.set_yn = 0 )";
				// Positive stock adjustments come from this part, and negative ones from the qty <
				// 0 part below. Together they cover every non-zero adjustment with its sign kept.
				sql += " WHERE qty > 0";
				if (_lastmon != "0000-00") sql += " AND dealdate >= '" + _sDateFrom + "'";
				sql += " AND pcode > 0";

                if (bExcute_pCode)
                {
                    sql += addSql;
                }

				sql += " GROUP BY pcode, ocode, scode";

				// 판매(출고)
				sql += " UNION ALL";
				// Sold quantities are negated. Estimate slips are excluded, so an estimate never
				// reduces stock.
				sql += " SELECT d.pcode, m.ocode, d.scode, SUM(d.qty) * -1 AS sumqty";
                sql += " FROM (sale_m as m";
                sql += " INNER JOIN sale_d AS d ON (m.midx = d.midx))";
                sql += " INNER JOIN product_m AS p ON ( d.pcode = p.code AND p.set_yn = 0 )";
				sql += " WHERE d.qty <> 0";
				if (_lastmon != "0000-00") sql += " AND m.dealdate >= '" + _sDateFrom + "'";
				sql += " AND d.pcode > 0";
                sql += " AND d.slip_type <> " + (int)SlipType.ESTIMATE; // 견적서는 재고처리에서 제외
                
                if (bExcute_pCode)
                {
                    sql += addSql.Replace("a.", "d.");
                }

				sql += " GROUP BY d.pcode, m.ocode, d.scode";

				// 불량(반품) 입출고
				sql += " UNION ALL";
				sql += " SELECT pcode, ocode, scode, SUM(qty) AS sumqty";
				sql += " FROM stock_edit AS a";
                sql += " INNER JOIN product_m AS p ON ( a.pcode = p.code AND p.set_yn = 0 )";
				sql += " WHERE qty < 0";
				if (_lastmon != "0000-00") sql += " AND dealdate >= '" + _sDateFrom + "'";
				sql += " AND pcode > 0";

                if (bExcute_pCode)
                {
                    sql += addSql;
                }

				sql += " GROUP BY pcode, ocode, scode";

                // 세트상품 매입
                sql += " UNION ALL";
                // Component quantities of purchased set products are added to the component
                // products. The warehouse is taken from the buy_d line with the same midx and seq.
                sql += " SELECT s.pcode, m.ocode, d.scode, SUM(s.qty) AS sumqty";
                sql += " FROM (buy_d_set as s";
                sql += " INNER JOIN buy_m as m ON (m.midx = s.midx))";
                sql += " INNER JOIN buy_d as d ON (d.midx = s.midx AND d.seq = s.seq)";
                sql += " WHERE s.qty <> 0";
                if (_lastmon != "0000-00") sql += " AND m.dealdate >= '" + _sDateFrom + "'";
                sql += " AND s.pcode > 0";

                if (bExcute_pCode)
                {
                    sql += addSql.Replace("a.", "s.");
                }
                sql += " GROUP BY s.pcode, m.ocode, d.scode";

                // 세트상품 매출
                sql += " UNION ALL";
                // Component quantities of sold set products are subtracted. Estimate slips are
                // excluded here too.
                sql += " SELECT t.pcode, s.ocode, d.scode, SUM(t.qty) * -1 AS sumqty";
                sql += " FROM ((sale_m AS s";
                sql += " INNER JOIN sale_d AS d ON (s.midx = d.midx)) ";
                sql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND t.seq = d.seq))";
                sql += " INNER JOIN product_m as p on (p.code = t.pcode) ";
                sql += " WHERE t.qty <> 0";
                if (_lastmon != "0000-00") sql += " AND s.dealdate >= '" + _sDateFrom + "'";
                sql += " AND t.pcode > 0";
                sql += " AND d.slip_type <> " + (int)SlipType.ESTIMATE; // 견적서는 재고처리에서 제외

                if (bExcute_pCode)
                {
                    sql += addSql.Replace("a.", "t.");
                }
                sql += " GROUP BY t.pcode, s.ocode, d.scode";


                // 정렬
                sql += " ORDER BY pcode, ocode, scode";

                // dt2 can hold several rows for one key, one per part of the union. Every row
                // found for a key is summed later.
                DataTable dt2 = GVar.Db.GetDataTable(sql, false,false); // 읽기전용
                int rval = 0;

                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    // 현재고 테이블에 자료가 없는 상품을 찾아서
                    DataRow[] foundedRows_current;
                    foreach (DataRow drt in dt2.Rows)
                    {
                        // Finds keys that have movements but no row in dt1. dt1 leaves out keys
                        // whose product join failed, so the database is asked again before
                        // anything is inserted.
                        foundedRows_current = dt1.Select(string.Format(" pcode = {0} AND ocode = {1} AND scode = {2}", drt["pcode"], drt["ocode"], drt["scode"]));
                        // 입출내역이 있는데 현재고 테이블에 해당상품 자료가 없으면
                        if (foundedRows_current == null || foundedRows_current.Length == 0)
                        {
                            // 실제 현재재고 테이블에 자료가 없는지 확인(0, 0에 해당하는 자료가 있음)
                            if (GVar.Db.GetRowCount("stock_current", string.Format("pcode = {0} AND ocode = {1} AND scode = {2}", drt["pcode"], drt["ocode"], drt["scode"])) <= 0)
                            {
                                // 자료를 생성해 놓는다.
                                sql = " INSERT INTO stock_current (pcode, ocode, scode, qty, data_updated) VALUES (";
                                // The row is created with quantity 0. Because it is also added to
                                // dt1, later dt2 rows with the same key find it there and are not
                                // inserted a second time.
                                sql += drt["pcode"].ToString();
                                sql += ", " + drt["ocode"].ToString();
                                sql += ", " + drt["scode"].ToString();
                                sql += ", 0 ";
                                sql += ", '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')";

                                if (GVar.Db.ExecuteNonQuery(sql) <= 0)
                                {
                                    AddLog("[!] 재고량 복구중 오류발생");
                                }
                                else
                                {
                                    // The new row joins dt1, so the loop below writes its real quantity.
                                    dt1.Rows.Add(drt["pcode"], drt["ocode"], drt["scode"], 0, GVar.Db.ExecuteScalar("SELECT code1 FROM product_m WHERE code = @pcode", new[] { GVar.Db.CreateDbParameter("@pcode", drt["pcode"]) }));
                                }
                            }
                        }
                    }
                }

                // 복구
                decimal val = 0;
                DataRow[] foundedRows;
                // Recomputes every stored key, including the rows just added. A key with no
                // movements at all gets 0.
                foreach (DataRow dr in dt1.Rows)
                {
                    val = 0;
                    if (dt2 != null && dt2.Rows.Count > 0)
                    {
                        // Select already filters on the three codes, so the comparison below
                        // passes for every row returned. The break only runs if the text forms of
                        // the codes differ.
                        foundedRows = dt2.Select(string.Format(" pcode = {0} AND ocode = {1} AND scode = {2}", dr["pcode"], dr["ocode"], dr["scode"]));

                        foreach (DataRow dr2 in foundedRows)
                        {
                            if (dr2["pcode"].ToString() != dr["pcode"].ToString()
                                || dr2["ocode"].ToString() != dr["ocode"].ToString()
                                || dr2["scode"].ToString() != dr["scode"].ToString())
                            {
                                break;
                            }

                            decimal sumval = Convert.ToDecimal(dr2["sumqty"].ToString());
                            // Each part is rounded to five places and then to the configured
                            // number of quantity decimals. For example 3.1234567 with two decimals
                            // becomes 3.12346 and then 3.12.
                            sumval = Math.Round(Math.Round(sumval, 5), GVar.ConfigDB.OptQtyDecNum);

                            val += sumval;
                        }
                    }
                    //--------------------------------------
                    // 창고별 변경된 수량을 업데이트
                    //--------------------------------------
                    if (GMod.ConvertToDouble(dr["qty"].ToString()) != GMod.ConvertToDouble(val.ToString()))
                    {
                        // Reached only when the stored and computed quantities differ as doubles.
                        // The quantity and data_updated are written for that single key.
                        sql = " UPDATE stock_current";
                        sql += " SET qty = " + val;
                        sql += ", data_updated = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                        sql += " WHERE pcode = " + dr["pcode"].ToString();
                        sql += " AND ocode = " + dr["ocode"].ToString();
                        sql += " AND scode = " + dr["scode"].ToString();

                        if (GVar.Db.ExecuteNonQuery(sql) <= 0)
                        {
                            AddLog("[!] 재고량 복구중 오류발생");
                        }
                        else
                        {
                            // 소수점 6번째 자리까지 비교하여 차이가 있는 경우만 표시
                            if (Math.Round(GMod.ConvertToDouble(dr["qty"].ToString()), 6) != Math.Round(Convert.ToDouble(val), 6))
                            {
                                // As with balances, only differences that remain after six-place
                                // rounding are logged and counted. The number in parentheses is
                                // the new quantity minus the old one; for example old 5 and new 3
                                // give -2.
                                AddLog(string.Format( "[#] 재고량 복구: 상품코드={0}, 사업장코드={1}, 창고코드={2} 수량={3} -> {4} ({5})"
                                    , dr["code1"].ToString(), dr["ocode"].ToString(), dr["scode"].ToString()
                                    , dr["qty"].ToString(), val.ToString()
                                    , (val - GMod.ConvertToDecimal( GetDecimalFormat(GMod.ConvertToDouble(dr["qty"].ToString()), GVar.ConfigDB.OptQtyDecNum, true, true)
                                    ))).ToString());

                                rval++;
                            }
                        }
                    }

                    // 프로그레스 바 초기화
                    UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
                }

                // The OK line appears only when no change was logged. Differences below the sixth
                // decimal are corrected without a log line.
                if (rval == 0)
                {
                    AddLog("[OK] 모든 상품의 현재고가 정상입니다.");
                }
            }
            // 오류처리
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return false;
            }

            return true;
        }

        #endregion

        #region 매입매출 계산서 복구

        /// <summary>
        /// 매입매출 계산서 복구
        /// </summary>
        /// <returns></returns>
        private bool TaxRepair()
        {
	        string pheadName = string.Empty;
	        string pbodyName = string.Empty;
	        string taxName = string.Empty;
	        string sql = string.Empty;
	        int rval = 0;

	        try
	        {
		        // 프로그레스 바 초기화
		        UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);

		        // 매입, 매출 구분
		        for ( int bizmode=0; bizmode < 2; bizmode++ )
		        {
			        // Pass 0 works on the sale tax tables and pass 1 on the purchase tax tables.
			        // taxName is used only in the messages.
			        if ( bizmode == 0 )
			        {
				        pheadName = "sale_tax_m";
				        pbodyName = "sale_tax_d";
				        taxName = "매출 계산서";
			        }
			        else
			        {
				        pheadName = "buy_tax_m";
				        pbodyName = "buy_tax_d";
				        taxName = "매입 계산서";
			        }

			        sql += " SELECT m.midx";
			        sql += " FROM (" + pheadName + " AS m";
			        sql += " LEFT JOIN " + pbodyName + " AS d ON m.midx = d.midx)";
			        sql += " GROUP BY m.midx";
			        // COUNT over the detail column counts only matched rows, so this keeps the
			        // headers that have no detail rows at all.
			        sql += " HAVING COUNT(d.midx) = 0";

			        // 계산서 명세가 없는 자료를 찾는 쿼리
			        DataTable dt = GVar.Db.GetDataTable(sql);

			        // When no header is found, the pass writes neither an OK line nor any other
			        // log entry.
			        if (dt.Rows.Count != 0)
			        {
				        // 프로그레스 바 초기화
				        UpdateProgressUtil.SetValue(m_curProgressBar, 0);
				        UpdateProgressUtil.SetMaximum(m_curProgressBar, dt.Rows.Count); // 최대치

				        // 명세가 없는 계산서를 삭제
				        foreach (DataRow t in dt.Rows)
				        {
					        sql = " DELETE FROM " + pheadName;
					        sql +=  " WHERE midx = " + GMod.ConvertToInt(t["ccode"].ToString());
        					
					        int reval = GVar.Db.ExecuteNonQuery("DELETE FROM stock_edit WHERE qty = 0");
        					
					        if ( reval == 0 )
					        {
						        AddLog("[△] 계산서복구 중 오류가 발생했습니다.(CODE:" + t["ccode"] + ")");
					        }

					        rval++;

					        // 프로그레스 바 초기화
					        UpdateProgressUtil.SetValue(m_curProgressBar, (int)m_curProgressBar.Value + 1);
				        }

				        if (rval == 0)
				        {
					        AddLog("[OK] 모든 " + taxName + "자료가 정상입니다.");
				        }
			        }
		        }
	        }
            // 오류처리
	        catch ( Exception ex )
	        {
		        GMod.ExceptionCommon( ex );
		        return false;
	        }

	        return true;
        }


        #endregion

        #region 출력용

        // 숫자 문자열 변환

        /// <summary>
        /// 숫자 문자열 변환
        /// </summary>
        /// <param name="_conval"></param>
        /// <param name="_decimalplaces"></param>
        /// <param name="_showcomma"></param>
        /// <param name="_showzero"></param>
        /// <returns></returns>
        private string GetDecimalFormat(double _conval, int _decimalplaces,
									        bool _showcomma = true, bool _showzero = true)
        {
	        // Returns a string built with a custom .NET numeric format, created from the flags
	        // below.
	        string strval = string.Empty;
	        int decnum = 0;

	        // 숫자가 0이고, 0을 표시하지 않는 경우
	        if (_conval == 0 && !_showzero)
	        {
		        // A zero value with _showzero false gives an empty string.
		        return strval;
	        }

	        // 0을 표시하거나, 숫자에 소수점이 있을 때 소수점자리수만큼 표시
	        if (_showzero || _conval != Math.Round(_conval))
	        {
		        // Decimal places are shown when _showzero is true or when the value has a
		        // fractional part. Otherwise decnum stays 0 and no decimal part is added.
		        decnum = _decimalplaces;
	        }

	        string fStr = string.Empty;
        	
	        // Builds a composite format such as "{0:#,###.##}" for commas on, _showzero on and two
	        // places. With that format 1234.5 prints as "1,234.5" and -1234.567 as "-1,234.57".
	        fStr = "{0:";

	        if (_showcomma)
	        {
		        fStr += "#,##";
	        }

	        // The '#' digit drops leading zeros. The '0' digit is used only when neither _showzero
	        // nor decimal places apply, so that an integral value always prints at least one
	        // digit.
	        if (_showzero || _decimalplaces > 0)
	        {
		        fStr += "#";
	        }
	        else
	        {
		        fStr += "0";
	        }

	        if (decnum > 0)
	        {
		        fStr += ".";
		        // Appends one '#' per decimal place. Trailing zeros in the fraction are therefore
		        // dropped rather than padded, for example 2.50 prints as "2.5".
		        fStr = fStr.PadRight(fStr.Length + decnum, '#');
	        }

	        fStr += "}";

	        // The finished format string is applied once, and its result is the return value.
	        strval = string.Format(fStr, _conval);

	        return strval;
        }

        #endregion 

        #endregion

    }
}
