/*
 * Collects the settings for delivering a whole order at once: a processing date, whether a sale or
 * purchase slip is created, and a storehouse. After OK returns true, the caller reads ResultDate,
 * ResultIsExportSale and ResultStorehouseCode. Settings live in a per-user config keyed by the
 * type name plus the business mode, and the common Loaded and Closing handlers load and save it.
 * InitControls restores the date option index, and picking a radio button rewrites it. The date is
 * either today or the order master's deliverydate.
 */
using MjLib;
using MjWpfControls;
using System;
using System.Data;
using System.Windows;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SaleOrderSaveDeliveryAllDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleOrderSaveDeliveryAllDialog : Window
    {
        #region 멤버변수
        private IConfigManager m_cfgForm;			// 폴더/필드 정렬위치 및 사용자필드 타이틀 저장
        private BizMode m_bizMode;
        private DataRow m_masterRow;

        private System.Windows.Controls.RadioButton[] m_rdoDateTypes;
        #endregion
        #region 프로퍼티
        public DateTime ResultDate { get; private set; }
        public bool ResultIsExportSale { get; private set; }
        public int ResultStorehouseCode { get; private set; }
        #endregion

        #region 생성자
        /// <summary>
        /// 생성자
        /// </summary>
        public SaleOrderSaveDeliveryAllDialog(BizMode _bizMode, DataRow _mastRow)
        {
            InitializeComponent();

            m_bizMode = _bizMode;
            m_masterRow = _mastRow;

            // Appending the mode keeps separate saved settings for the buy and sale variants of
            // this dialog.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode, BizConfigLocation.UserConfig);

            m_rdoDateTypes = new System.Windows.Controls.RadioButton[] { rdoDateType1, rdoDateType2 };

            // Only BUY relabels the checkbox and group box; SALE keeps the labels from the markup.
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

        #region Event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the common load step reports failure, the dialog closes before any control is
            // filled.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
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
            if (!SaveSettings())
                return;

            this.DialogResult = true;
        }

        /// <summary>
        /// 컨트롤 초기화
        /// </summary>
        /// <returns>성공여부</returns>
        private bool InitControls()
        {
            dtpDate.ToDay();

            // Only a stored index of 1 is applied. Any other value, including the default "0",
            // leaves the radio selection from the markup.
            int idx = Convert.ToInt32(m_cfgForm.GetValue("일자옵션Index", "0"));
            if (idx >= 1 && idx <= 1)
                ControlsUtil.SetRadioButtonCheckedIndex(m_rdoDateTypes, idx);

            chkExportToSale.IsChecked = m_cfgForm.GetValue("매출전표자동생성", "True") == "True";

            // Storehouses are listed for the master row's ocode, with no top item and the login
            // user's storehouse preselected.
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData((int)m_masterRow["ocode"], ""), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.StoreHouseCode);

            return true;
        }

        /// <summary>
        /// 입력값 유효성 검사
        /// </summary>
        /// <returns>유효성 여부</returns>
        private bool IsValid()
        {
            // A date on or before the last closing date is refused, so the closing date itself is
            // also blocked.
            if (dtpDate.DateTime.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
            {
                MsgBox.ShowInformation(string.Format("처리일자가 마감된 일자입니다.\n마감일자:{0}", DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate)));
                return false;
            }

            return true;
        }

        private bool SaveSettings()
        {
            if (!IsValid())
                return false;

            this.ResultDate = dtpDate.DateTime;
            this.ResultIsExportSale = (bool)chkExportToSale.IsChecked;
            // SelectedValue is cast straight to int, so a storehouse must be selected before OK.
            this.ResultStorehouseCode = (int)cmbStoreHouses.SelectedValue;

            return true;
        }

        private void rdoDateTypes_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton rdoSender = sender as System.Windows.Controls.RadioButton;
            if (rdoSender == null)
                return;

            // Any sender other than rdoDateType1 takes the order master's deliverydate.
            if (rdoSender.Name == "rdoDateType1")
                dtpDate.ToDay();
            else
                dtpDate.DateTime = (DateTime)m_masterRow["deliverydate"];

            // Only a change made while the window is active is stored, so a selection made during
            // loading does not overwrite the saved index.
            if (IsActive)
                m_cfgForm.SetValue("일자옵션Index", ControlsUtil.GetRadioButtonCheckedIndex(m_rdoDateTypes).ToString());
        }

        private void chkExportToSale_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking asks for confirmation, and answering No puts the check back.
            if (chkExportToSale.IsChecked == false)
            {
                if (MsgBox.ShowYesNo(string.Format("정말 [{0}]을 해제하시겠습니까?\n\n해제시 완납처리해도 매출(입)전표가 생성되지 않습니다.", chkExportToSale.Content)) == System.Windows.MessageBoxResult.No)
                    chkExportToSale.IsChecked = true;
            }
        }

        private void chkExportToSale_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked can be raised while InitializeComponent applies the markup
            // state, before this field is assigned.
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



    }
}
