using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using MjLib;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 판매전표 거래처 변경 창
    /// </summary>
    public partial class SaleCustChangeDialog : Window
    {
        /// <summary>
        /// 설정을 관리하는 객체
        /// </summary>
        private IConfigManager m_cfgForm;

        /// <summary>
        /// 단가유형 라디오버튼 배열
        /// </summary>
        private RadioButton[] m_rdoPriceTypes;

        private DataTable m_mastTable;
        private DataRow m_mastRow;
        private DataTable m_detTable;
        private bool m_parmIsSelectAll;

        // IN
        private BizMode m_bizMode;

        // OUT
        public int NewMasterIndex { get; private set; }


        /// <summary>
        /// 생성자
        /// </summary>
        public SaleCustChangeDialog(BizMode _bizMode, DataRow _mastRow, DataTable _detTable, bool _isSelectAll)
        {
            InitializeComponent();

            // Works on a private one-row copy of the master. Setting ccode and the other fields
            // below never touches the caller's row, and putting the values back on failure only
            // resets this copy.
            m_mastTable = _mastRow.Table.Clone();
            m_mastTable.ImportRow(_mastRow);
            m_mastRow = m_mastTable.Rows[0];

            // The detail table is the caller's own. Price recalculation and charge_code changes
            // land in it directly, and btnOK_Click puts its values back if the move fails.
            m_detTable = _detTable;
            m_bizMode = _bizMode;
            m_parmIsSelectAll = _isSelectAll;

            // Settings are keyed by window name and BizMode, so sales and purchases keep a
            // separate price type and percent.
            m_cfgForm = GMod.GetUserConfig(
                this.GetType().Name + "_" + _bizMode.ToString(), BizConfigLocation.UserConfig);
        }


        /// <summary>
        /// 창이 닫힐 때의 이벤트 핸들러
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saved on every close, whether OK or cancel, and read back in InitControls.
            m_cfgForm.SetValue("PriceTypeIndex", ControlsUtil.GetRadioButtonCheckedIndex(m_rdoPriceTypes).ToString());
            m_cfgForm.SetValue("PricePercent", this.txtPercent.Value.ToString());
            
            GMod.WindowClosingCommon(this, m_cfgForm);
        }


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


        /// <summary>
        /// 확인버튼이 클릭될 때의 이벤트 핸들러
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // On failure the in-memory edits are undone, so the next attempt starts again from the
            // loaded customer and prices. The tables accept each row they save, which RejectChanges
            // cannot undo, so every row takes back the values read here (its save is rolled back).
            object[] mstValues = m_mastRow.ItemArray;
            object[][] detValues = m_detTable.Rows.Cast<DataRow>().Select(row => row.ItemArray).ToArray();
            if (DoMove() == false)
            {
                m_mastTable.RejectChanges();
                m_detTable.RejectChanges();
                m_mastRow.ItemArray = mstValues;
                for (int i = 0; i < detValues.Length; i++)
                {
                    m_detTable.Rows[i].ItemArray = detValues[i];
                }
                m_mastTable.AcceptChanges();
                m_detTable.AcceptChanges();
                return;
            }
            this.DialogResult = true;
        }


        /// <summary>
        /// 다이얼로그 창의 컨트롤들을 초기화
        /// </summary>
        private bool InitControls()
        {
            // The XAML title is the sale one; only purchase mode replaces it.
            if (m_bizMode == BizMode.BUY)
            {
                Title = "매입전표 거래처 변경";
            }

            // 거래처 찾기 상자의 초기화
            var items = new CustomersFindWindow.Params("");
            items.BizMode = m_bizMode;
            // The customer finder is given the slip's ocode.
            items.Ocode = (int)m_mastRow["ocode"];
            items.IsAllowAddNew = true;
            this.fbCustomer.Parms = items;

            // 단가유형 라디오버튼 배열 변환
            m_rdoPriceTypes = new RadioButton[] 
            {
                this.rdoPriceType1,
                this.rdoPriceType2,
                this.rdoPriceType3,
            };

            // "단가유형" - 이전에 선택했던 단가유형이면 유지
            int priceTypeIndex;
            // Index 0 is already checked in XAML, so only 1..Length-1 is applied. An unparsable or
            // out-of-range value keeps the first type.
            if (int.TryParse(m_cfgForm.GetValue("PriceTypeIndex", "0"), out priceTypeIndex))
            {
                if (priceTypeIndex > 0 && priceTypeIndex < m_rdoPriceTypes.Length)
                {
                    ControlsUtil.SetRadioButtonCheckedIndex(m_rdoPriceTypes, priceTypeIndex);
                }
            }

            // "단가율" - 이전에 입력했던 내용이면 유지
            int pricePercent;
            // 100 is the XAML default, so only a different value is written. A stored value that
            // does not parse as int also keeps 100.
            if (int.TryParse(m_cfgForm.GetValue("PricePercent", "100"), out pricePercent))
            {
                if (pricePercent != 100)
                {
                    this.txtPercent.Text = pricePercent.ToString();
                }
            }
            return true;
        }


        /// <summary>
        /// 입력된 정보가 유효한지 확인
        /// </summary>
        private bool IsValid()
        {
            // 거래처 - 입력되었는지 검사
            if (fbCustomer.Code == string.Empty)
            {
                MsgBox.ShowInformation("거래처를 입력하세요.");
                fbCustomer.Focus();
                return false;
            }

            // Compared against the copy's ccode, which btnOK_Click restores after a failed
            // attempt.
            if (fbCustomer.GetCodeToInt() == (int)m_mastRow["ccode"]) // 로우에 원래있던 값과 비교
            {
                MsgBox.ShowInformation("이전 거래처와 동일합니다.");
                fbCustomer.Focus();
                return false;
            }

            return true; // 모두 통과되었면 TRUE
        }


        /// <summary>
        /// 일반적인 거래처변경
        /// </summary>
        private bool DoMove()
        {
            // 입력된 거래처정보가 유효한지 확인
            if (IsValid() == false)
            {
                return false;
            }

            // -1 is the failure value. Any other result is the saved master's midx, exposed to the
            // caller.
            NewMasterIndex = DataMoveMain();
            if (NewMasterIndex == -1)
            {
                return false;
            }

            return true; // 성공했음을 리턴
        }

        /// <summary>
        /// 거래처변경 처리
        /// </summary>
        private int DataMoveMain()
        {
            var q = new StringBuilder(500);
            q.Append("SELECT c.code, c.charge_code, c.vattype");
            if (m_bizMode == BizMode.BUY)
            {
                // Both branches alias to price_no and dcrate, so the recalculation reads the same
                // column names for purchases and sales.
                q.Append(", c.buy_price_no AS price_no, c.buy_dcrate AS dcrate");
            }
            else
            {
                q.Append(", c.sale_price_no AS price_no, c.sale_dcrate AS dcrate");
            }
            q.Append(" FROM customers c");
            q.AppendFormat(" WHERE c.code = {0}", this.fbCustomer.GetCodeToInt());
            var preRow = GVar.Db.GetDataRow(q.ToString());
            
            SaleMstTable dbMst = new SaleMstTable(GVar.Db, m_bizMode);
            SaleDetTable dbDet = new SaleDetTable(GVar.Db, m_bizMode);

            var inRowMst = m_mastRow;
            SaveMode saveMode;

            // 단일건 거래처변경 시 : 새로운 전표 생성하여 입력
            if (!m_parmIsSelectAll)
            {
                // Single slip: the master and its lines are inserted as a new slip for the new
                // customer. Nothing here deletes or edits the source slip.
                saveMode = SaveMode.ADDNEW;

                inRowMst["ccode"] = fbCustomer.GetCodeToInt();
                inRowMst["input_type"] = DataInputPath.BASIC_COPY;
                inRowMst["data_creator"] = GVar.LoginUser.UserCode;
                inRowMst["data_updater"] = GVar.LoginUser.UserCode;
            }

            // 여러건 거래처변경 시 : 전표 내용만 수정
            else
            {
                // Select-all: the existing master and lines are updated in place and keep their
                // midx.
                saveMode = SaveMode.EDIT;

                inRowMst["ccode"] = fbCustomer.GetCodeToInt();
                inRowMst["data_updater"] = GVar.LoginUser.UserCode;
            }

            // The radio button order must match the PriceReCalcKind values, since the checked
            // index is cast directly.
            var pastType = (FnPrice.PriceReCalcKind)ControlsUtil.GetRadioButtonCheckedIndex(m_rdoPriceTypes);
            int percent = (int)this.txtPercent.Value;
            int ocode = (int)inRowMst["ocode"];
            DateTime dealdate = (DateTime)inRowMst["dealdate"];

            // 거래처 변경 - 단가 재계산
            if (FnPrice.SaleReCalcPrice(GVar.Db, m_detTable, preRow, pastType, percent, m_bizMode, ocode, dealdate) == false)
            {
                return -1;
            }

            // 판매일 경우 - 외상한도 체크
            double totAmt = (double)m_detTable.Compute("SUM(tot_amt)", "");
            // Only sales are checked against the credit limit; purchases skip it.
            if (m_bizMode == BizMode.SALE)
            {
                if (CustomersTable.IsOverCreditLimit(GVar.Db, fbCustomer.GetCodeToInt(), totAmt, false))
                {
                    return -1;
                }
            }

            #region  //수주데이터 COPY
            // Copy of the master taken after the new ccode is set. It becomes the log row for the
            // details once its midx is replaced with the saved one.
            var mstTable = m_mastTable.Copy();
            var mstRow = mstTable.Rows[0];
            // The master and its lines are saved in one transaction, so a line that fails leaves
            // the slips as they were.
            int midx = -1;
            if (GVar.Db.RunInTransaction(() =>
            {
                midx = DataMoveMaster(saveMode, dbMst, inRowMst);
                if (midx == -1)
                {
                    return false;
                }

                mstRow["midx"] = midx;

                if (m_parmIsSelectAll)
                {
                    // Select-all updates the existing lines; a single slip gets new lines under the
                    // new midx.
                    return UpdateDetails(midx, mstRow, dbDet, m_detTable, preRow);
                }
                return InsertDetails(midx, mstRow, dbDet, m_detTable, preRow);
            }) == false)
            {
                return -1;
            }
            #endregion

            return midx;
        }

        /// <summary>
        /// 거래처를 변경한 전표를 입력 또는 수정
        /// </summary>
        /// <param name="_saveMode">저장방식(신규입력 or 편집)</param>
        /// <param name="_dbMst">판매전표 테이블</param>
        /// <param name="_dtRowMst">판매전표 테이블에 입력할 데이터</param>
        private int DataMoveMaster(SaveMode _saveMode, SaleMstTable _dbMst, DataRow _dtRowMst)
        {
            // 유효성 검사
            if (_dbMst.IsValidInput(_saveMode, _dtRowMst) == false)
            {
                if (_dbMst.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(_dbMst.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }
                return -1;
            }

            // 판매전표 테이블에 데이터 입력/수정
            if (_saveMode == SaveMode.ADDNEW)
            {
                // Both saves run inside DataMoveMain's transaction, which the insert's own joins.
                if (_dbMst.InsertRow(_dtRowMst, useTransaction: true) == false)
                {
                    return -1;
                }
            }
            else
            {
                // In EDIT mode only the ccode column is sent to the database.
                if (_dbMst.UpdateField(_dtRowMst, "ccode", useTransaction: false) == false)
                {
                    return -1;
                }
            }

            // For ADDNEW this relies on InsertRow writing the new key back into the row's midx.
            return (int)_dtRowMst["midx"];
        }

        /// <summary>
        /// 거래처를 변경한 전표의 상세 품목을 새로 입력
        /// </summary>
        /// <param name="_mastIndex">새로 입력된 판매전표 번호</param>
        /// <param name="_dtRowMstLog">수정 기록을 남길 판매전표 관련 정보가 담긴 DataRow 행</param>
        private bool InsertDetails(int _mastIndex, DataRow _dtRowMstLog, TableBase _dbDet, DataTable _dtTableSrcDet, DataRow _dtRowCust)
        {
            var inTable = GVar.Db.GetEmptyDataTable(_dbDet.TableName);
            // Only these columns come from the source lines. midx, seq, charge_code and the input
            // and user fields are set below.
            string[] fields = { "pcode", "pname", "pnorm", "qty", "price", "sup_amt", "vat", "dc", "tot_amt", 
				 				 "tax_type", "scode", "box_qty", "pce_qty", "remarks"};

            // 진행표시바 (시작)
            ProgressDialog progWin = new ProgressDialog();
            progWin.Show(this.Owner, "거래처변경 중...", _dtTableSrcDet.Rows.Count);

            // Every new line takes the new customer's charge_code, replacing the staff member on
            // the source lines.
            int chargeCode = (int)_dtRowCust["charge_code"];

            for (int i = 0; i < _dtTableSrcDet.Rows.Count; i++)
            {
                DataRow inRow = _dbDet.GetNewRow(inTable);
                // 원본 로우의 값을 복사
                for (int j = 0; j < fields.Length; j++)
                {
                    inRow[fields[j]] = _dtTableSrcDet.Rows[i][fields[j]];
                }

                // 다음 값들은 신규입력본에 필요한 데이터로 변경
                inRow["midx"] = _mastIndex;
                // seq is renumbered from 1 in source row order, e.g. three lines become 1, 2, 3.
                inRow["seq"] = i + 1;
                inRow["charge_code"] = chargeCode;
                inRow["input_type"] = DataInputPath.BASIC_COPY;
                inRow["data_creator"] = GVar.LoginUser.UserCode;
                inRow["data_updater"] = GVar.LoginUser.UserCode;

                if (_dbDet.IsValidInput(SaveMode.ADDNEW, inRow) == false)
                {
                    if (_dbDet.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(_dbDet.LastInvalidErrMessage);
                    }
                    else
                    {
                        MessageBox.Show("알 수 없는 오류 발생!");
                    }
                    return false;
                }

                // 판매전표 상세 DB테이블에 데이터 삽입
                if (_dbDet.InsertRow(inRow, _dtRowMstLog) == false)
                {
                    return false;
                }

                // m_detTable and _dtTableSrcDet are the same table here, so index i names the
                // source line of this insert. Its data_updated takes the stored value before the
                // log is written.
                this.m_detTable.Rows[i]["data_updated"] = inRow["data_updated"];

                ((SaleDetTable)_dbDet).WriteUpdatedLog(_dtRowMstLog, this.m_detTable.Rows[i], (int)inRow["seq"]);

                // 진행표시바 (증가)
                progWin.Increase();

            }
            // 진행표시바 (종료)
            progWin.Close();
            //칼라탭 알림창 푸쉬
            FloatMsg.Show("처리가 완료되었습니다.", this);

            return true;
        }

        /// <summary>
        /// 거래처를 변경한 전표의 상세 품목을 수정
        /// </summary>
        /// <param name="_mastIndex">판매전표 번호</param>
        /// <param name="_dtRowMstLog">수정 기록을 남길 판매전표 관련 정보가 담긴 DataRow 행</param>
        private bool UpdateDetails(int _mastIndex, DataRow _dtRowMstLog, TableBase _dbDet, DataTable _dtTableSrcDet, DataRow _dtRowCust)
        {
            // 진행표시바 (시작)
            ProgressDialog progWin = new ProgressDialog();
            progWin.Show(this.Owner, "거래처변경 중...", _dtTableSrcDet.Rows.Count);

            int chargeCode = (int)_dtRowCust["charge_code"];

            for (int i = 0; i < _dtTableSrcDet.Rows.Count; i++)
            {
                // The caller's rows are edited in place; on failure btnOK_Click puts their values
                // back.
                DataRow inRow = _dtTableSrcDet.Rows[i];

                // 다음 값들은 변경된 거래처 기준으로 변경
                inRow["charge_code"] = chargeCode;
                inRow["data_updater"] = GVar.LoginUser.UserCode;

                if (_dbDet.IsValidInput(SaveMode.EDIT, inRow) == false)
                {
                    if (_dbDet.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(_dbDet.LastInvalidErrMessage);
                    }
                    else
                    {
                        MessageBox.Show("알 수 없는 오류 발생!");
                    }
                    return false;
                }

                // 판매전표 상세 DB테이블에 데이터 수정
                if (_dbDet.UpdateRow(inRow, _dtRowMstLog) == false)
                {
                    return false;
                }

                // 진행표시바 (증가)
                progWin.Increase();

            }
            // 진행표시바 (종료)
            progWin.Close();
            //칼라탭 알림창 푸쉬
            FloatMsg.Show("처리가 완료되었습니다.", this);

            return true;
        }

    }
}
