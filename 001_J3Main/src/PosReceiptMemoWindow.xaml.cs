/*
 * Loads the memo line (rcode 31) of one receipt layout into a text box and writes it back with a
 * parameterised UPDATE, which also records the login user as the updater. When the layout has no
 * such line the user is told and the window closes. A save that affects no rows leaves the window
 * open.
 */
using System.Data;
using System.Windows;
using MjLib;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// POS 영수증 양식의 적요(영수증 하단 문구, receipt_d 의 rcode 31 줄의 memo)를 고친다.
    /// PosReceiptPrint 가 이 문구를 줄바꿈마다 한 줄씩 인쇄한다.
    /// </summary>
    public partial class PosReceiptMemoWindow : Window
    {
        /// <summary>적요 항목의 receipt_base 코드</summary>
        private const int MEMO_RCODE = 31;

        private int m_iReceipt;

        /// <param name="_iReceipt">영수증 양식 (receipt_m.nidx)</param>
        public PosReceiptMemoWindow(int _iReceipt)
        {
            InitializeComponent();

            m_iReceipt = _iReceipt;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The row is looked up by both the layout index and the fixed memo code.
            DataRow row = GVar.Db.GetDataRow("receipt_d", "nidx", m_iReceipt.ToString(), true, "rcode", MEMO_RCODE.ToString(), true);
            if (row == null)
            {
                MsgBox.ShowInformation("선택한 영수증 양식에 적요 항목이 없습니다.");
                Close();
                return;
            }

            txtMemo.Text = row["memo"].ToString();
            txtMemo.Focus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string sql = "UPDATE receipt_d SET `memo` = @memo, data_updater = @updater WHERE nidx = @nidx AND rcode = @rcode";
            var ps = new[] {
                GVar.Db.CreateDbParameter("@memo", txtMemo.Text),
                GVar.Db.CreateDbParameter("@updater", GVar.LoginUser.UserCode),
                GVar.Db.CreateDbParameter("@nidx", m_iReceipt),
                GVar.Db.CreateDbParameter("@rcode", MEMO_RCODE) };

            // Zero affected rows counts as failure, so no success message is shown and the dialog
            // stays open.
            if (GVar.Db.ExecuteNonQuery(sql, ps) <= 0)
            {
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC);
            DialogResult = true;
        }
    }
}
