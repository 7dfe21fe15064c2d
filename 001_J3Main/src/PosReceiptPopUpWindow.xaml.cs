using System;
using System.Windows;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// POS 영수증 재인쇄 양식 선택 : 저장된 영수증 양식(receipt_m)과 거래명세표(0) 가운데 하나를 고른다.
    /// </summary>
    public partial class PosReceiptPopUpWindow : Window
    {
        /// <summary>고른 양식 (receipt_m.nidx, 0 은 거래명세표)</summary>
        public int Result_iReceive { get; private set; }

        public PosReceiptPopUpWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 처음에는 POS 설정의 기본 영수증 양식을 고른다.
            FillComboBoxUtil.Fill(cmbReceiptType, ReceiptTable.GetFillComboBoxData2(), FillComboBoxUtil.TopItemType.NONE,
                GMod.ConvertToInt(GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_영수증양식", "1")));
            cmbReceiptType.Focus();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (cmbReceiptType.SelectedValue == null)
            {
                return;
            }

            Result_iReceive = Convert.ToInt32(cmbReceiptType.SelectedValue);
            DialogResult = true;
        }
    }
}
