/*
 * Shows a customer's point balance in a dialog and lets the user edit the cash and card point
 * rates, previewing earned, usable and remaining points as fields change. When m_iPointIndex is 1,
 * the rates are loaded from the customer record on load and kept as a baseline. Edit mode is
 * switched on only after that, so the text-change handlers start recalculating only then. Rate
 * edits recompute the earned points from m_dAmount, and any edit recomputes the balances. Saving
 * writes back only the rates that differ from the baseline, then closes with a true dialog result.
 */
using J3Main.Modules;
using MjWpfForms;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;

namespace J3Main
{
    /// <summary>
    /// Interaction logic for RecvPayPointWindow.xaml
    /// </summary>
    public partial class RecvPayPointWindow : Window
    {
        IConfigManager m_cfgForm;
        /// <summary>
        /// Stays false until Window_Loaded has filled the rate boxes, so CalSavePoint and CalPoint
        /// return early for any text changes made during initialization and SetSaveRate.
        /// </summary>
        bool m_bEditModeYn = false;
        /// <summary>
        /// Chooses which rate CalSavePoint applies: true uses the cash rate, false the card rate.
        /// </summary>
        public bool m_bCashSaveYn;
        /// <summary>
        /// These hold the rates as read from the customer record, and btnSave_Click compares the
        /// edited rates against them to decide which columns to update.
        /// </summary>
        double m_dPointCash;
        double m_dPointCard;
        /// <summary>
        /// Ccode, m_iPointIndex and m_dAmount are read from Window_Loaded onward, so the caller
        /// sets them before the window is shown.
        /// </summary>
        public int Ccode { get; set; }
        public int m_iPointIndex { get; set; }
        public double m_dAmount { get; set; }

        public RecvPayPointWindow()
        {
            InitializeComponent();
            
            // 설정파일 읽기
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
        }

        #region [이벤트 처리]

        // 폼 로드  
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            // If the shared load routine returns false, the window closes without loading any
            // rates.
            if(!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            m_dPointCash = 0;
            m_dPointCard = 0;

            SetSaveRate();
            m_bEditModeYn = true;

            CalPoint();
        }

        // 폼 단축키
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // F2 : 저장
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        // F2 with no modifier keys saves through the save button, and e.Handled
                        // stops the key from going further.
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        // 폼 닫을때
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        // 저장
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {            
            string sSql = string.Empty;

            // Rates are written only when m_iPointIndex is 1; otherwise the dialog just closes. A
            // rate that fails to parse becomes 0 and is written if that differs from the stored
            // value.
            if (m_iPointIndex == 1)
            {
                double dPtCash = 0;
                double dPtCard = 0;

                double.TryParse(txtPtPct_Cash.Text.ToString(), out dPtCash);
                double.TryParse(txtPtPct_Credit.Text.ToString(), out dPtCard);

                if (dPtCash != m_dPointCash)
                {
                    sSql = "update customers set pt_cash = " + dPtCash + " where code = " + Ccode;
                    GVar.Db.ExecuteNonQuery(sSql);
                }

                if (dPtCard != m_dPointCard)
                {
                    sSql = "update customers set pt_card = " + dPtCard + " where code = " + Ccode;
                    GVar.Db.ExecuteNonQuery(sSql);
                }
            }

            // Setting DialogResult closes the dialog and returns true to the ShowDialog caller.
            this.DialogResult = true;
        }

        private void SetSaveRate()
        {
           double pointRate_Cash = 0;
           double pointRate_Credit = 0;

           if (m_iPointIndex == 1)
           {
               J3Main.DbObject.PointEditTable.GetCustomerPointRate(GVar.Db, Ccode, out pointRate_Cash, out pointRate_Credit);

               m_dPointCash    = pointRate_Cash;
               m_dPointCard    = pointRate_Credit;

               txtPtPct_Cash.Text = pointRate_Cash.ToString();
               txtPtPct_Credit.Text = pointRate_Credit.ToString();
           }
           else
           {
               txtPtPct_Cash.Text = "0";
               txtPtPct_Credit.Text = "0";
           }
        }

        private void CalPoint()
        {
            if (!m_bEditModeYn)
                return;

            double dPtCash = 0;
            double dPtCard = 0;
            double dPrePoint = 0;
            double dSavePoint = 0;
            double dUsePoint = 0;
            double dCalPoint = 0;
            double dRemainPoint = 0;

            // Removing non-digits with \D leaves something only if the text holds at least one
            // digit, so empty or digit-free text keeps the 0 default instead of being parsed.
            if(txtPtPct_Cash.Text!="" && System.Text.RegularExpressions.Regex.Replace(txtPtPct_Cash.Text, @"\D", "") !="") //입력값에 숫자가 있고 공백이 아니면 값할당
                dPtCash = double.Parse(txtPtPct_Cash.Text.ToString());


            if (txtPtPct_Credit.Text != "" && System.Text.RegularExpressions.Regex.Replace(txtPtPct_Credit.Text, @"\D", "") != "")
                dPtCard = double.Parse(txtPtPct_Credit.Text.ToString());



            if (System.Text.RegularExpressions.Regex.Replace(txtPrev_Point.Text, @"\D", "") != "")
                dPrePoint = double.Parse(txtPrev_Point.Text.ToString());

            if (txtSave_Point.Text != "" && System.Text.RegularExpressions.Regex.Replace(txtSave_Point.Text, @"\D", "") != "")
                dSavePoint = double.Parse(txtSave_Point.Text.ToString());

            if (txtUse_Point.Text != "" && System.Text.RegularExpressions.Regex.Replace(txtUse_Point.Text, @"\D", "") != "")
                dUsePoint = double.Parse(txtUse_Point.Text.ToString());


            // Example: previous 1000, use 300 and save 50 give usable 700 and remaining 750. If
            // use exceeds previous, the message shows the available points, the use box is reset
            // to "0", and the results are left unchanged.
            dCalPoint = dPrePoint - dUsePoint;
            if (dCalPoint < 0)
            {
                MessageBox.Show("사용가능한 포인트 범위를 넘었습니다.\n\n가용포인트 : " + string.Format("{0:#,##0}", dPrePoint), "확인");
                txtUse_Point.Text = "0";
                return;
            }
                

            dRemainPoint = dPrePoint + dSavePoint - dUsePoint;

            txtRemain_Point.Text = dRemainPoint.ToString();
            txtUseAbled_Point.Text = dCalPoint.ToString();
        }

        // 현금적립율 변경시
        private void txtPtPct_Cash_TextChanged(object sender, TextChangedEventArgs e)
        {
            // CalSavePoint runs first so that CalPoint reads the updated earned points.
            CalSavePoint();
            CalPoint();
        }

        // 신용적립율 변경시
        private void txtPtPct_Credit_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalSavePoint();
            CalPoint();
        }

        private void txtSave_Point_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalPoint();
        }

        private void txtUse_Point_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalPoint();
        }

        private void CalSavePoint()
        {
            
            if (!m_bEditModeYn)
                return;
            
            double dPtCash = 0;
            double dPtCard = 0;

            if (txtPtPct_Cash.Text != "")
                double.TryParse(txtPtPct_Cash.Text.ToString(), out dPtCash);

            if (txtPtPct_Credit.Text != "")
                double.TryParse(txtPtPct_Credit.Text.ToString(), out dPtCard);
            // Earned points are the amount times the chosen rate taken as a percentage, so an
            // amount of 20000 at rate 5 gives 1000.
            if (!m_bCashSaveYn)
                txtSave_Point.Text = (m_dAmount * (dPtCard / 100)).ToString();
            else
                txtSave_Point.Text = (m_dAmount * (dPtCash / 100)).ToString();
        }

        #endregion
    }
}
