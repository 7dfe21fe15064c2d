/*
 * Moves a sale order's detail rows to a new delivery date chosen in a dialog. On OK, the picked
 * date is checked against the last closing date and the order's current delivery date. Then a
 * master row with the same ocode, ccode, order date and the new delivery date is looked up. If
 * none exists, a new master is inserted from selected columns of the original. The detail rows are
 * copied under that master with continuing sequence numbers, and NewMasterIndex gives the caller
 * the resulting midx.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Data;
using MjLib;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SaleOrderMoveDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleOrderMoveDialog : Window
    {
        /// <summary>
        /// User config keyed by class name plus biz mode; it is read by the common load and closing
        /// routines.
        /// </summary>
        IConfigManager m_cfgForm;

        //callee
        DataRow m_mastRow;
        /// <summary>
        /// Source detail rows; its row count drives both the copy loop and the progress dialog
        /// size.
        /// </summary>
        DataTable m_detTable;
        BizMode m_bizMode;

        //caller
        public int NewMasterIndex { get; private set; }

        /// <summary>
        /// Set from the date picker in DoMove and then read by IsValid, GetSameOrder and
        /// DataCopyMaster, so DoMove must assign it first.
        /// </summary>
        DateTime m_dealDate;

        public SaleOrderMoveDialog(BizMode _bizMode, DataRow _mastRow, DataTable _detTable)
        {
            InitializeComponent();
            m_mastRow = _mastRow;
            m_detTable = _detTable;
            m_bizMode = _bizMode;
            // For example, the key becomes "SaleOrderMoveDialog_" followed by the biz mode's
            // string form, so each mode keeps its own settings.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + '_' + _bizMode, BizConfigLocation.UserConfig);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the window closes before InitControls, so the date
            // picker is never filled.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }
            InitControls();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!DoMove())
            {
                // On failure, pending changes in the caller's detail table are rolled back.
                // DialogResult stays unset, so the dialog remains open for another attempt.
                m_detTable.RejectChanges();
                return;
            }
            this.DialogResult = true;
        }

        private bool InitControls()
        {
            // Assumes deliverydate holds a DateTime; a null or DBNull value would make the cast
            // throw.
            dtpDate.DateTime = (DateTime)m_mastRow["deliverydate"];
            return true;
        }

        private bool IsValid()
        {
            // Dates on or before the last closing date are refused. A date equal to the closing
            // date gives CompareTo 0 and is rejected too.
            if (m_dealDate.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
            {
                MsgBox.ShowInformation(
                    string.Format("납품예정일이 마감된 일자입니다.\n마감일자:{0}", DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate))
                    , "");
                return false;
            }

            // Compares the full DateTime value, time included, and refuses a move to the same
            // delivery date.
            if (m_dealDate == (DateTime)m_mastRow["deliverydate"])
            {
                MsgBox.ShowInformation("원래의 납품예정일과 동일합니다.", "");
                return false;
            }

            return true;
        }

        private bool DoMove()
        {
            //레이아웃에 직접 바인딩 할 방법이 없으므로 입력값 체크용 변수에 값을 넣고 체크
            m_dealDate = dtpDate.DateTime;
            if (!IsValid())
            {
                return false;
            }

            // DataMoveMain returns -1 on any failure and the new or reused master's midx
            // otherwise.
            NewMasterIndex = DataMoveMain();

            if (NewMasterIndex == -1)
            {
                return false;
            }

            return true;
        }

        private int DataMoveMain()
        {
            TableBase dbMst = new SaleOrderMstTable(GVar.Db, m_bizMode);
            bool isNewMast = false;

            //마스타를 추가하거나 기존의것을 리턴
            int nextMastIdx;

            // When a matching master already exists, the rows are appended to it instead of
            // creating a duplicate order.
            DataRow newMastRow = GetSameOrder(dbMst);

            if (newMastRow != null)
            {
                //동일한 주문이 있으면
                nextMastIdx = (int)newMastRow["midx"];
            }
            else
            {
                //동일한 주문이 없으면
                newMastRow = dbMst.GetNewRow(m_mastRow.Table);
                //마스타 추가
                nextMastIdx = DataCopyMaster(dbMst, newMastRow);
                if (nextMastIdx == -1)
                {
                    return -1;
                }
                // Marks the master as new so DataCopyDetail starts numbering at 1.
                isNewMast = true;
            }

            TableBase dbDet = new SaleOrderDetTable(GVar.Db, m_bizMode);
            if (!DataCopyDetail(nextMastIdx, newMastRow, dbDet, isNewMast))
            {
                return -1;
            }

            return nextMastIdx;
        }

        private DataRow GetSameOrder(TableBase dbMst)
        {
            StringBuilder strSql = new StringBuilder();
            // Values are formatted straight into the SQL text: ocode and ccode go in unquoted, and
            // dates are wrapped in # delimiters.
            strSql.AppendFormat("SELECT * FROM {0}", dbMst.TableName);
            strSql.AppendFormat(" WHERE ocode = {0}", m_mastRow["ocode"]);
            strSql.AppendFormat(" AND ccode = {0}", m_mastRow["ccode"]);
            strSql.AppendFormat(" AND orddate = #{0}#", DateTimeUtil.GetDate(m_mastRow["orddate"]));
            strSql.AppendFormat(" AND deliverydate = #{0}#", DateTimeUtil.GetDate(m_dealDate));
            // Descending midx puts the highest matching master first.
            strSql.AppendFormat(" ORDER BY midx DESC");
            return GVar.Db.GetDataRow(strSql.ToString());
        }

        private int DataCopyMaster(TableBase _dbMst, DataRow _dtRowMst)
        {
            // Only these columns are carried over; deliverydate, input_type and the creator and
            // updater codes are set separately below.
            string[] masterColumns
                = { "orddate", "route",  "ordstate", "ccode", "ocode", "charge_code", "remarks", "gcode"
                    , "consignee_name", "consignee_zipcode", "consignee_addr_m", "consignee_addr_d", "consignee_telno", "consignee_hpno"
                    , "transport_msg", "freight_term", "tracking_number"
                    };

            foreach (string column in masterColumns)
            {
                _dtRowMst[column] = m_mastRow[column];
            }

            _dtRowMst["deliverydate"] = m_dealDate;
            _dtRowMst["input_type"] = DataInputPath.BASIC_MOVE;
            _dtRowMst["data_creator"] = GVar.LoginUser.UserCode;
            _dtRowMst["data_updater"] = GVar.LoginUser.UserCode;

            // Validation runs before the insert; when it gives no message of its own, a generic
            // error is shown instead.
            if (!_dbMst.IsValidInput(SaveMode.ADDNEW, _dtRowMst))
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
            if (!_dbMst.InsertRow(_dtRowMst, true))
            {
                return -1;
            }

            // The midx is read from the row after InsertRow and is then used as the detail rows'
            // master key.
            return (int)_dtRowMst["midx"];
        }

        private bool DataCopyDetail(int _mastIndex, DataRow _dtRowMst, TableBase _dbDet, bool _isNewMaster)
        {
            // Clone copies only the schema, so the new detail rows have the same columns but none
            // of the original data.
            DataTable newDetTable = m_detTable.Clone();
            int seqStart;
            string[] detailColumns
                = { "pcode", "pname", "pnorm", "qty", "price", "sup_amt", "vat", "dc", "tot_amt"
                    , "tax_type", "box_qty", "pce_qty", "remarks", "out_tot_qty", "delivery_qty", "cancel_qty", "keep_qty", "delay_qty"
                    };

            ProgressDialog pd = new ProgressDialog();
            pd.Show(this.Owner, "일자변경 중...", m_detTable.Rows.Count);

            if (_isNewMaster)
            {
                seqStart = 1;
            }
            else
            {
                // For an existing master, numbering continues from the value GetNextSeq returns
                // for rows with that midx. If it returns 4, three copied rows get seq 4, 5 and 6.
                seqStart = GVar.Db.GetNextSeq(_dbDet.TableName, _dbDet.KeyField2, string.Format("{0} = {1}", _dbDet.KeyField, _mastIndex), -1);
            }
            for (int i = 0; i < m_detTable.Rows.Count; i++)
            {
                DataRow dtRow = _dbDet.GetNewRow(newDetTable);

                foreach (string column in detailColumns)
                {
                    dtRow[column] = m_detTable.Rows[i][column];
                }

                dtRow["midx"] = _mastIndex;
                // With a new master, seqStart is 1, so rows are numbered 1, 2, 3 and so on in
                // source order.
                dtRow["seq"] = i + seqStart;
                dtRow["input_type"] = DataInputPath.BASIC_MOVE;
                dtRow["data_creator"] = GVar.LoginUser.UserCode;
                dtRow["data_updater"] = GVar.LoginUser.UserCode;

                if (!_dbDet.IsValidInput(SaveMode.ADDNEW, dtRow))
                {
                    // The progress dialog is closed on every exit path, before any message box is
                    // shown.
                    pd.Close();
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
                if (!_dbDet.InsertRow(dtRow, _dtRowMst, true))
                {
                    pd.Close();
                    return false;
                }
                // Advances the progress bar once per inserted row, up to the source row count set
                // in Show.
                pd.Increase();
            }
            pd.Close();
            // The completion message is shown only after every row has been inserted.
            MjWpfForms.FloatMsg.Show("처리가 완료되었습니다.", this);

            return true;
        }
    }
}
