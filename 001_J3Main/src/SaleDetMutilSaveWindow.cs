using System;
using System.Data;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using J3Main.DbObject;
using MjLib;
using MjWpfForms;
using System.Windows.Input;
using J3Main.Modules;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// 판매 상세 데이터 여러건 동시 수정 창
    /// </summary>
    public partial class SaleDetMutilSaveWindow : Window
    {
        private IConfigManager m_cfgForm;
        private DataRow m_mastRow;
        private DataTable m_detTable;
        private BizMode m_bizMode;
        private DbObject.SaleDetTable m_dbDet;

        # region 생성자
        /// <summary>
        /// SaleDetMutilSaveWindow의 새 인스턴스를 초기화합니다.
        /// </summary>
        public SaleDetMutilSaveWindow(BizMode _bizMode, DataRow _mastRow, DataTable _detTable)
        {
            InitializeComponent();
            // The caller's master row is read for ocode and passed as the log row on each update.
            m_mastRow = _mastRow;
            m_detTable = _detTable;
            m_bizMode = _bizMode;
            // One SaleDetTable instance both validates and saves the rows.
            m_dbDet = new SaleDetTable(GVar.Db, m_bizMode);

            m_cfgForm = GMod.GetUserConfig(
                this.GetType().Name + "_" + _bizMode.ToString(), BizConfigLocation.UserConfig);
        }
        #endregion


        #region Window_Closing
        /// <summary>
        /// 창이 닫힐 때의 이벤트 핸들러
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }
        #endregion


        /// <summary>
        /// 창이 표시될 때의 핸들러
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }



        #region Window_Loaded
        /// <summary>
        /// 창이 로드될 때의 이벤트 핸들러
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }

            // 컨트롤들을 초기화
            InitControls();
        }
        #endregion


        /// <summary>
        /// 창의 PreviewKeyDown 이벤트가 발생할 때의 핸들러
        /// 저장은 F2키로 이동
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2: // 저장
                    // Only plain F2 saves; F2 with a modifier key is left to other handlers.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }


        /// <summary>
        /// 저장버튼 클릭시
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first makes any control still being edited lose focus
            // before the values are read.
            if (btnSave.IsFocused == false)
            {
                btnSave.Focus();
            }

            if (this.DoSave() == false)
            {
                // Undoes the assignments on the caller's rows, whether validation or the database
                // update failed.
                m_detTable.RejectChanges();
                return;
            }
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
            this.DialogResult = true;
        }


        #region InitControls

        /// <summary>
        /// 일괄수정 윈도우의 컨트롤들을 초기화
        /// </summary>
        private bool InitControls()
        {
            // Store houses are listed for the master's ocode only.
            FillComboBoxUtil.Fill(this.cmbStoreHouses, StoreHousesTable.GetFillComboBoxData((int)m_mastRow["ocode"], ""));

            return true;
        }

        #endregion


        /// <summary>
        /// 저장 버튼 클릭시 실행함수
        /// </summary>
        private bool DoSave()
        {
            // 데이터수정 실행 여부의 체킹
            if (this.IsCheckYn() == false)
            {
                return false;
            }

            // Order matters. The checks run before any row is touched, and IsValid must come after
            // AssignData because it counts the rows AssignData changed.
            if (this.AssignData() == false)
            {
                return false;
            }

            // 유효성 검사
            if (this.IsValid() == false)
            {
                return false;
            }

            // 저장하기 전에 진행표시바 생성하여 표시
            ProgressDialog progWin = new ProgressDialog();
            progWin.Show(this, "일괄수정 중...", m_detTable.Rows.Count);

            // 판매상세 테이블에 데이터 수정
            bool ret = DbUpdate(progWin);

            // 저장이 끝나면 진행표시바 도로 닫기
            progWin.Close();

            if (ret == false)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 각 컨트롤값을 datatable에 넣어주는 메서드
        /// </summary>
        private bool AssignData()
        {
            // Rows left Unchanged after these assignments are skipped by IsValid and DbUpdate.
            foreach (DataRow row in m_detTable.Rows)
            {
                // 창고 - 지정되어있다면 대체할 값으로 적용
                if (this.chkField_StoreHouse.IsChecked == true)
                {
                    TableBase.ChangedAssign(row, "scode", this.cmbStoreHouses.SelectedValue);
                }

                // 담당자 - 지정되어있다면 대체할 값으로 적용
                if (this.chkField_Employee.IsChecked == true)
                {
                    TableBase.ChangedAssign(row, "charge_code", this.fbEmployee.Code);
                }

                // 비고 - 지정되어있다면 대체할 값으로 적용
                if (this.chkField_Remarks.IsChecked == true)
                {
                    TableBase.ChangedAssign(row, "remarks", this.txtRemarks.Text);
                }
            }
            return true;
        }

        /// <summary>
        /// 입력된 정보가 유효한지 확인
        /// </summary>
        private bool IsValid()
        {
            // 작업 전, 수정된 내용이 있는지를 검사할 '작업 완료 되었나' 플래그 변수 선언 및 초기화
            int workComplete = 0;

            foreach (DataRow _row in m_detTable.Rows)
            {
                // Only changed rows are validated and counted.
                if (_row.RowState != DataRowState.Unchanged)
                {
                    // 유효성 검사
                    if (m_dbDet.IsValidInput(SaveMode.EDIT, _row) == false)
                    {
                        if (m_dbDet.LastInvalidErrMessage != string.Empty)
                        {
                            MsgBox.ShowInformation(m_dbDet.LastInvalidErrMessage);
                        }
                        else
                        {
                            MsgBox.ShowInformation("알 수 없는 오류 발생!");
                        }
                        return false;
                    }
                    workComplete++;
                }
            }

            // '체크가 체킹되어 수정된 내용이 없으면' 아래의 메세지 띄움
            if (workComplete == 0)
            {
                // Zero changed rows means every chosen value already matched all lines, so nothing
                // is saved.
                MsgBox.ShowInformation("수정된 내용이 없습니다. 모두 이전값과 동일합니다.");
                return false;
            }

            return true; // 모두 통과되었면 TRUE
        }


        /// <summary>
        /// 체크박스 실효성 체크용
        /// </summary>
        private bool IsCheckYn()
        {
            // 일괄수정 항목에 체크된 항목이 있는지 체킹할 변수 생성
            bool isChecked = false;

            // 체크박스 컨트롤들을 검사하여 해당 컨트롤이 체크되어 있는지의 여부를 체크
            foreach (CheckBox cbox in ControlsUtil.FindVisualChildren_Ver2<CheckBox>(this.pnlFields))
            {
                // 이름앞부분이 chkField_ 이고, 체크되어 있으면 - 체크된 항목이 하나라도 있다는 것임.
                if (cbox.Name.StartsWith("chkField_") == true && cbox.IsChecked == true)
                {
                    // Only check boxes inside pnlFields whose name starts with chkField_ count. A
                    // new bulk-edit field needs both.
                    isChecked = true;
                    break;
                }
            }

            // 어떤 항목에도 체크되지 않았다면 '체크된 컨트롤이없습니다' 메세지 띄움
            if (isChecked == false)
            {
                MsgBox.ShowInformation("일괄수정 할 항목이 선택되지 않았습니다.", "일괄수정");
                return false;
            }

            // 창고가 체크인되어있는데, 창고선택이 안됐을 때
            if (this.chkField_StoreHouse.IsChecked == true)
            {
                // A selected value of -1 means no store house was chosen.
                if ((int)this.cmbStoreHouses.SelectedValue == -1)
                {
                    MsgBox.ShowInformation("창고가 입력되지 않았습니다.");
                    this.cmbStoreHouses.Focus();
                    return false;
                }
            }

            // 담당자가 체크인되어있는데, 담당자선택이 안됐을 때
            if (this.chkField_Employee.IsChecked == true)
            {
                if (this.fbEmployee.Code == string.Empty)
                {
                    MsgBox.ShowInformation("담당자가 입력되지 않았습니다.");
                    this.fbEmployee.Focus();
                    return false;
                }
            }

            // 비고가 체크인되어있는데, 비고 입력이 공란일 때
            if (this.chkField_Remarks.IsChecked == true)
            {
                if (this.txtRemarks.Text == string.Empty)
                {
                    // An empty remark is allowed only after the user confirms it.
                    if (MsgBox.ShowYesNo("정말 비고를 공란으로 수정하시겠습니까?", "비고 공란", false) == MessageBoxResult.No)
                    {
                        this.txtRemarks.Focus();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 판매전표 상세 '데이터베이스' 각 행의 각 항목들을 변경
        /// </summary>
        private bool DbUpdate(ProgressDialog progWin)
        {
            foreach (DataRow _row in m_detTable.Rows)
            {
                // Same filter as IsValid, so exactly the validated rows are written.
                if (_row.RowState != DataRowState.Unchanged)
                {
                    // 판매상세 DB테이블에 데이터 수정
                    if (m_dbDet.UpdateRow(_row, m_mastRow) == false)
                    {
                        // Stops at the first failed row; rows before it are already written.
                        return false;
                    }

                    // 진행표시바 (증가)
                    progWin.Increase();
                }
            }

            return true;
        }

    }
}
