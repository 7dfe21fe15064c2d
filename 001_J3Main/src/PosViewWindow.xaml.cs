/*
 * Runs a customer-facing sales display whose content is pushed in from outside. TableSync supplies
 * the sale rows, CustNameSync the customer name and TextSync the amount boxes. On load it runs a
 * shared startup check, formats the grid, applies display settings read from the PosSetUpWindow
 * user config, and starts a timer that swaps the advert image. The whole content scales with the
 * window relative to its constructor-time size. On closing it stops the timer and saves the window
 * and grid layout.
 */
using System;
using System.Data;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors.Settings;

using DevExpress.XtraReports.UI;

using MjWpfControls;

using MjLib;
using MjLib.DB;

namespace J3Main
{
    /// <summary>
    /// PosViewWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PosViewWindow : Window
    {
        /// <summary>
        /// A single transform is reused for the life of the window; ChangeSize only rewrites its
        /// factors.
        /// </summary>
        ScaleTransform m_scale = new ScaleTransform();

        /// <summary>
        /// These hold the design-time size, captured before any resize, and act as the divisor for
        /// scaling.
        /// </summary>
        double orginalWidth  ;
        double originalHeight;

        IConfigManager m_cfgForm ;
        IConfigManager m_cfgGrid ;

        DataTable m_dtTableDet;     //임시 마스터 내역 처리 Table
        int m_ImageType;            //이미지 유형
        DispatcherTimer m_tmr;      //이미지 처리 타이머

        Uri m_imgUrl;               //이미지 URI

        public PosViewWindow()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is looked up by the form config's ID, so the form config must exist
            // first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            orginalWidth = this.Width;
            originalHeight = this.Height;

            m_dtTableDet = null;
            m_ImageType = 0;
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load check fails, the window closes before the grid, settings or timer
            // are set up, so m_tmr stays null.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }

            // 최대화면에서 열었을때, 크기가 재지정되지 않아, 강제로 한번 호출해준다.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                // SizeChanged is attached only after this forced call, so no resize is handled
                // before Loaded.
                ChangeSize(this.ActualWidth, this.ActualHeight);
            }
            SizeChanged += Window_SizeChanged;

            InitSpread();
            InitFormConfig();
            SetTimer();
        }

        private void InitSpread()
        {
            MjDataGridStyleBuilder styleBulider = new MjDataGridStyleBuilder();
            styleBulider.DefaultRowHeight = 30;
            styleBulider.DefaultFontSzie = 18;
            // The row height of 30 and font size of 18 are given to the style builder before the
            // style is applied.
            dataGrid.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.STANDARD_EDIT, styleBulider, true, null);

            // Decimal places for each numeric column come from the global config, with quantity,
            // price and amount precisions kept separate.
            dataGrid.SetColumnTypeNumber("qty"    , GVar.ConfigDB.OptQtyDecNum, true , false, true);
            dataGrid.SetColumnTypeNumber("price"  , GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum, true, false, true);
            dataGrid.SetColumnTypeNumber("vat"    , GVar.ConfigDB.OptAmtDecNum, true, false, true);
            dataGrid.SetColumnTypeNumber("dc"     , GVar.ConfigDB.OptAmtDecNum, true, false, true);
            dataGrid.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, true, false, true);

            txtTot.DecimalPlaces      = GVar.ConfigDB.OptAmtDecNum;
            txtBalance.DecimalPlaces  = GVar.ConfigDB.OptAmtDecNum;
            txtBalnLast.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The null check covers a window that closed from a failed load check before SetTimer
            // ran.
            if (m_tmr != null)
                m_tmr.Stop();
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid.MjSaveLayout();
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChangeSize(e.NewSize.Width, e.NewSize.Height);
        }

        private void ChangeSize(double width, double height)
        {
            // Each factor is the new size over the design size; a 1200-wide window designed at 800
            // gives ScaleX 1.5. X and Y scale independently, so the aspect ratio can change.
            m_scale.ScaleX = width  / orginalWidth;
            m_scale.ScaleY = height / originalHeight;

            FrameworkElement FE = this.Content as FrameworkElement;
            // The transform is set as a LayoutTransform, so layout measures the content at its
            // scaled size.
            FE.LayoutTransform = m_scale;
        }

        private void SetTimer()
        {
            m_tmr = new DispatcherTimer();
            m_tmr.Interval = TimeSpan.FromSeconds(3);
            m_tmr.Tick += new EventHandler(tmr_Tick);
            m_tmr.Start();
        }

        private void tmr_Tick(object sender, EventArgs e)
        {
            m_imgUrl = null;

            // m_ImageType flips between 0 and 1 on every tick. The first tick shows POS_View01,
            // the next POS_View02, and so on, each for 3 seconds.
            if (m_ImageType == 0)
            {
                m_imgUrl = new Uri("/Images/POS_View01.jpg", UriKind.Relative);
                m_ImageType = 1;
            }
            else
            {
                m_imgUrl = new Uri("/Images/POS_View02.jpg", UriKind.Relative);
                m_ImageType = 0;
            }

            // A new BitmapImage is built from the relative URI on every tick.
            img_Advert.Source = new BitmapImage(m_imgUrl);
        }

        //화면 초기 구성시, 화면 UI 항목 갱신
        public void InitFormConfig()
        {
            //할인항목 
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_할인필드사용", false.ToString()) == false.ToString())
            {
                dataGrid.Columns.GetColumnByFieldName("dc").Visible = false;
                dataGrid.Columns.GetColumnByFieldName("dc").ShowInColumnChooser = false;
                // The product name column grows by the hidden discount column's width only while
                // it is 150 or narrower. For example, 140 + 80 gives 220, and a later call no
                // longer widens it.
                if (dataGrid.Columns.GetColumnByFieldName("pname").Width <= 150)
                    dataGrid.Columns.GetColumnByFieldName("pname").Width = dataGrid.Columns.GetColumnByFieldName("pname").Width + dataGrid.Columns.GetColumnByFieldName("dc").Width;
            }
            else
            {
                dataGrid.Columns.GetColumnByFieldName("dc").Visible = true;
                dataGrid.Columns.GetColumnByFieldName("dc").ShowInColumnChooser = true;
            }

            //미수금숨김
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_미수금숨김", false.ToString()) == false.ToString())
            {
                //미수금 미표시
                if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_고객표시화면미수금표시", false.ToString()) == false.ToString())
                {
                    dcp_Baln.Visibility = Visibility.Collapsed;
                    lab_Tot.FontSize = 40;
                    txtTot.FontSize = 40;
                    txtTot.Height = 75;
                }
                else //미수금표시
                {
                    dcp_Baln.Visibility = Visibility.Visible;
                    lab_Tot.FontSize = 25;
                    txtTot.FontSize = 25;
                    txtTot.Height = 40;
                }
            }
            else //미수금숨김시,
            {
                dcp_Baln.Visibility = System.Windows.Visibility.Collapsed;
                lab_Tot.FontSize = 40;
                txtTot.FontSize = 40;
                txtTot.Height = 75;
            }
        }

        //메인창 -> 고객화면으로 Table 전송
        public void TableSync(DataTable _dtTable)
        {
            m_dtTableDet = null;
            m_dtTableDet = _dtTable ;
            // The key on "seq" is set on the caller's table itself, because m_dtTableDet holds the
            // same reference and the grid binds to it.
            GVar.Db.CreateTablePrimaryKey(m_dtTableDet, new string[]{"seq"});
            dataGrid.ItemsSource = m_dtTableDet;
        }

        //메인창 -> 고객화면으로 고객명 동기화
        public void CustNameSync(string _sCust)
        {
            lab_CustName.Content = _sCust;
        }

        //메인창 -> 고객화면으로 현재 계산금액 동기화
        public void TextSync(int _iType, string _sText)
        {
            // Type 0 sets the total, 1 the balance and 2 the last balance; any other value is
            // ignored. The text is assigned as given, and these boxes' decimal places were set in
            // InitSpread.
            if (_iType == 0)
                txtTot.Text = _sText;
            else if (_iType == 1)
                txtBalance.Text = _sText;
            else if (_iType == 2)
                txtBalnLast.Text = _sText;
        }
    }
}
