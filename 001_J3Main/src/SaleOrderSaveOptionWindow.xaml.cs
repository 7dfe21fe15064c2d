/*
 * Lets the user edit and store per-form settings for an order entry screen: which header fields
 * and grid columns the Tab key stops at, two general options, and the print layout of the order
 * sheet, which covers the seal image, date and title format, VAT columns, office, code printing,
 * font size and preview column widths. The constructor takes the form's config store and a sample
 * data table. Window_Loaded runs InitControls, which builds combo items and the tab-stop table and
 * then calls LoadSettings to fill every control from the config. btnSave_Click calls IsChanged,
 * which compares each control with its loaded baseline, before SaveSettings and SavePrintSettings
 * write the values back. Closing without a saved result asks before edits are discarded.
 */
using System.Windows;
using MjLib;
using System.Windows.Controls;
using System.Data;
using System.Windows.Media.Imaging;
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Grid;
using J3Main.BaseClasses;

namespace J3Main
{
    /// <summary>
    /// 매출주문 옵션창
    /// </summary>
    public partial class SaleOrderSaveOptionWindow : Window
    {
        #region 변수 선언

        /// <summary>
        /// Reads and writes checkbox, combo, radio, text and tab-stop settings against the form
        /// config; keys the helper does not cover are read and written directly through m_cfgForm.
        /// </summary>
        private OptionWindowHelper m_helper;
        /// <summary>
        /// Form config store; also the source of the window ID passed to GMod.GetUserGridConfig and
        /// of the baselines that IsChanged reads with GetValue.
        /// </summary>
        private IConfigManager m_cfgForm;

        /// <summary>
        /// [매출/매입] 구분
        /// </summary>
        private BizMode m_bizMode;

        /// <summary>
        /// 탭컨트롤 TabStop 칼럼을 갖는 테이블. 필드명은 Grid 컨트롤 ColumnName이다.
        /// </summary>
        private DataTable m_dtTableTabStop;

        /// <summary>
        /// Sample order rows supplied by the caller; only the first row is shown in the print
        /// preview grid.
        /// </summary>
        private DataTable m_PrintSample;
        /// <summary>
        /// Each radio array defines one option group; the Tag of the checked button is the value
        /// that is stored and compared.
        /// </summary>
        private RadioButton[] m_DateRadioArr;
        private RadioButton[] m_TitleRadioArr;
        private RadioButton[] m_VatRadioArr;
        /// <summary>
        /// User grid config for this form's ID, passed to dataGrid_print.SetMjStyle.
        /// </summary>
        private IConfigManager m_cfgGrid;

        #endregion 변수 선언

        #region 생성자/파괴자

        /// <summary>
        /// Only the window title and the visibility of the print tab depend on _bizMode; every
        /// other control is set up the same way for both modes.
        /// </summary>
        public SaleOrderSaveOptionWindow(
            IConfigManager _cfgForm, BizMode _bizMode, DataTable _PrintSample
            )
        {
            InitializeComponent();
            this.m_helper = new OptionWindowHelper(_cfgForm);
            this.m_cfgForm = _cfgForm;
            this.m_bizMode = _bizMode;

            switch (m_bizMode)
            {
                //------------------------------------
                // 매입
                //------------------------------------
                case BizMode.BUY:
                    // Purchase mode keeps the print settings tab and only changes the window
                    // title.
                    this.Title = "발주등록 환경설정";
                    break;
                //------------------------------------
                // 매출
                //------------------------------------
                case BizMode.SALE:
                    // Sales mode hides the print settings tab, but its controls are still loaded,
                    // compared and saved.
                    tabPrnSetting.Visibility = Visibility.Collapsed;
                    break;
                default:
                    // An unknown mode only shows a message; construction continues and the window
                    // still opens.
                    MessageBox.Show("[개발자] 거래구분 인수가 잘못되었습니다.");
                    break;
            }

            //------------------------------------
            // 판매주문의 '출력용'
            //------------------------------------
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
            // Order matters for the helper's radio load and save and for GetCheckedRadioButtonTag,
            // which walk these arrays.
            this.m_DateRadioArr = new RadioButton[]
            {
                this.radioDate1, this.radioDate2, this.radioDate3, this.radioDate4,
            };
            this.m_TitleRadioArr = new RadioButton[] { this.radioTitle1, this.radioTitle2 };
            this.m_VatRadioArr = new RadioButton[] { this.radioVatType1, this.radioVatType2, this.radioVatType3 };
            this.m_PrintSample = _PrintSample;
        }

        #endregion 생성자/파괴자

        #region 폼 이벤트

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the window closes before InitControls runs, so no
            // control is filled from the config.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }

            InitControls();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult is true only after a successful save, so the discard prompt appears
            // only for unsaved edits.
            if (this.DialogResult != true &&
                IsChanged())
            {
                if (MsgBox.ShowYesNo(this,
                    Properties.Resources.MSG_NOT_SAVED_CLOSE, "") == MessageBoxResult.No)
                {
                    // Answering No cancels the close and skips the common closing step.
                    e.Cancel = true;
                    return;
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                //------------------------------------
                // F2
                //------------------------------------
                case System.Windows.Input.Key.F2:
                    // F2 saves only when no modifier is held, so combinations such as Ctrl+F2 pass
                    // through to the focused control.
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion 폼 이벤트

        #region 컨트롤 이벤트

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saving with nothing changed shows a notice and writes nothing.
            if (IsChanged() == false)
            {
                MsgBox.ShowInformation("수정된 내용이 없습니다.", "");
                return;
            }

            // A failed save keeps the window open with DialogResult unset.
            if (SaveSettings() == false) return;

            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            // Setting DialogResult closes a window shown as a dialog and marks the result as saved
            // for Window_Closing.
            this.DialogResult = true;
        }

        #endregion 컨트롤 이벤트

        #region 개인 메서드

        private bool InitControls()
        {
            // The project tab-stop option is offered only when the project add-on is enabled.
            if (!GVar.ConfigDB.AddonProjectManage)
                chkTabStop_Project.Visibility = Visibility.Collapsed;

            // Box and piece quantity columns are hidden unless box units are in use.
            dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("pce_qty", !GVar.IsBoxUse);

            // Preview numeric columns take their decimal places from the quantity, price and
            // amount options.
            dataGrid_print.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid_print.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid_print.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum);
            dataGrid_print.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum);
            dataGrid_print.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum);

            //------------------------------------
            // 탭헌 테이블 초기화
            //------------------------------------
            m_dtTableTabStop = new DataTable();
            // The tab-stop table is rebuilt from dataGrid1's columns on every load. It must exist
            // before LoadSettings fills it and before IsChanged reads its first row.
            m_helper.InitColumnTabStop(dataGrid1, m_dtTableTabStop);

            // Combo items are set before LoadSettings so that a stored key such as "1" can match
            // an item and be selected.
            var printCodes = new List<KeyValuePair<string, string>>();
            printCodes.Add(new KeyValuePair<string, string>("0", "바코드 인쇄"));
            printCodes.Add(new KeyValuePair<string, string>("1", "관리코드 인쇄"));

            cmbPrintCode.DisplayMemberPath = "Value";
            cmbPrintCode.SelectedValuePath = "Key";
            cmbPrintCode.ItemsSource = printCodes;

            var sealKinds = new List<KeyValuePair<string, string>>();
            sealKinds.Add(new KeyValuePair<string, string>("0", "사업장 도장"));
            sealKinds.Add(new KeyValuePair<string, string>("1", "발주서 옵션 도장"));
            

            cmbSealKind.DisplayMemberPath = "Value";
            cmbSealKind.SelectedValuePath = "Key";
            cmbSealKind.ItemsSource = sealKinds;

            //------------------------------------
            // 설정 로드
            //------------------------------------
            LoadSettings();
            // An empty sample leaves the preview grid without rows; otherwise a clone with the
            // same schema gets only row 0 imported, so the preview shows a single line.
            if (m_PrintSample.Rows.Count > 0)
            {
                DataTable dt = m_PrintSample.Clone();
                for (int i = 0; i < 1; i++)
                {
                    dt.ImportRow(m_PrintSample.Rows[i]);
                }
                dataGrid_print.ItemsSource = dt;
            }

            return true;
        }

        private void LoadSettings()
        {
            // TabStop Columns
            m_helper.LoadSettingCheckBox(chkTabStop_OrderDate, "TabStop_주문일자", false);
            m_helper.LoadSettingCheckBox(chkTabStop_DlivDate, "TabStop_납품예정일", false);
            m_helper.LoadSettingCheckBox(chkTabStop_Project, "TabStop_프로젝트", false);
            m_helper.LoadSettingCheckBox(chkTabStop_Charge, "TabStop_담당자", false);
            m_helper.LoadSettingCheckBox(chkTabStop_Bigo, "TabStop_주문비고", false);
            m_helper.LoadSettingCheckBox(chkTabStop_ConsigneeName, "TabStop_받는사람", false);
            m_helper.LoadSettingCheckBox(chkTabStop_TrackingNumber, "TabStop_운송장번호", false);
            m_helper.LoadSettingCheckBox(chkTabStop_ConsigneeTelno, "TabStop_전화번호", false);
            m_helper.LoadSettingCheckBox(chkTabStop_ConsigneeHpno, "TabStop_휴대전화", false);
            m_helper.LoadSettingCheckBox(chkTabStop_ConsigneeZipcode, "TabStop_우편번호", false);
            m_helper.LoadSettingCheckBox(chkTabStop_ConsigneeAddr, "TabStop_배송지주소", false);
            m_helper.LoadSettingCheckBox(chkTabStop_TransportMsg, "TabStop_배송메모", false);

            // The default value lists the pname, qty and price columns separated by semicolons.
            m_helper.LoadSettingColumnTabStop(dataGrid1, m_dtTableTabStop,
                "MainGrid_TabStop", "pname;qty;price");

            //------------------------------------
            // 기타 옵션
            //------------------------------------
            m_helper.LoadSettingCheckBox(chkViewStock, "기본창고_재고보기", false);
            m_helper.LoadSettingCheckBox(chkCustClear, "거래처변경시_새전표", true);


            btnSeal.Tag = m_cfgForm.GetValue("발주서인쇄_도장파일경로", string.Empty);
            // The seal checkbox is loaded before Image_Fresh runs, because Image_Fresh warns about
            // a missing file only when seal printing is checked.
            m_helper.LoadSettingCheckBox(chkSeal, "발주서인쇄_도장인쇄", false);
            // The seal kind combo is enabled only while seal printing is on;
            // chkSeal_SelectionChanged applies the same rule after load.
            m_helper.LoadSettingComboBox(cmbSealKind, "발주서인쇄_도장종류", "0");
            if (chkSeal.IsChecked == true)
            {                
                cmbSealKind.IsEnabled = true;
            }
            else
            {
                cmbSealKind.IsEnabled = false;
            }
            // The seal size is kept as text; the default is "1.8".
            txtSealSize.Text = m_cfgForm.GetValue("발주서인쇄_도장사이즈", "1.8");
            Image_Fresh(imgSeal, m_cfgForm.GetValue("발주서인쇄_도장파일경로", string.Empty));

            // The stored values are the radio Tags, for example the date pattern "yyyy-MM-dd" or
            // the title "발주서".
            m_helper.LoadSettingRadioButton(m_DateRadioArr,  "발주서인쇄_일자설정",    "yyyy-MM-dd");
            m_helper.LoadSettingRadioButton(m_TitleRadioArr, "발주서인쇄_제목설정",    "발주서");
            m_helper.LoadSettingRadioButton(m_VatRadioArr,   "발주서인쇄_부가세설정", "부가세포함");
            //------------------------------------
            // 출력컬럼 설정
            //------------------------------------
            if (radioVatType1.IsChecked == true)
            {
                dataGrid_print.Columns["sup_amt"].Header = "공급가액";
                dataGrid_print.Columns["vat"].Visible = true;
                dataGrid_print.Columns["tot_amt"].Visible = true;
                
            }
            else if (radioVatType2.IsChecked == true || radioVatType3.IsChecked == true)
            {
                dataGrid_print.Columns["sup_amt"].Header = "금액";
                dataGrid_print.Columns["vat"].Visible = false;
                dataGrid_print.Columns["tot_amt"].Visible = false;
                
            }

            dataGrid_print.UpdateLayout();
            dataGrid_print.RefreshData();

            // The title text box follows the stored title setting rather than the radio, and stays
            // enabled for any value other than "발주서".
            if (m_cfgForm.GetValue("발주서인쇄_제목설정", "발주서") == "발주서")
            {
                txtTitle.IsEnabled = false;
            }
            txtTitle.Text = m_cfgForm.GetValue("발주서인쇄_제목텍스트", string.Empty);
            m_helper.LoadSettingCheckBox(chkIsUserOffice, "발주서인쇄_로그인사업장", true);

            // int.Parse throws a FormatException if the stored office setting is not an integer;
            // the default is the login user's office code.
            int OfficeCode = int.Parse(
                m_cfgForm.GetValue("발주서인쇄_사업장설정", GVar.LoginUser.OfficeCode.ToString()));
            // The office combo is filled before LoadSettingComboBox so that the stored office code
            // can match an item.
            Modules.FillComboBoxUtil.Fill(cmbOffice,
                DbObject.OfficesTable.GetFillComboBoxData(false),
                Modules.FillComboBoxUtil.TopItemType.NONE, null);

            m_helper.LoadSettingComboBox(cmbOffice, "발주서인쇄_사업장설정",
                GVar.LoginUser.OfficeCode.ToString());
            // When the login office option is checked, the office combo is locked;
            // chkIsUserOffice_Click applies the same rule afterwards.
            if (chkIsUserOffice.IsChecked == true)
            {
                cmbOffice.IsEnabled = false;
            }

            m_helper.LoadSettingCheckBox(chkPrintEstiNum, "발주서인쇄_견적번호인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintNorm, "발주서인쇄_규격인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintCode, "발주서인쇄_코드인쇄", true);
            m_helper.LoadSettingComboBox(cmbPrintCode, "발주서인쇄_코드설정", "0");
            if (chkPrintCode.IsChecked == true)
            {
                cmbPrintCode.IsEnabled = true;
            }
            else
            {
                cmbPrintCode.IsEnabled = false;
            }
            m_helper.LoadSettingCheckBox(chkPrintProvider, "발주서인쇄_공급자정보인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintTotal, "발주서인쇄_합계인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintDeliveryDate, "발주서인쇄_납품예정일인쇄", true);
            m_helper.LoadSettingCheckBox(chkConvertBox, "발주서인쇄_수량을박스낱개로", false);
            m_helper.LoadSettingCheckBox(chkPrintConsignee, "발주서인쇄_배송정보인쇄", false);
            m_helper.LoadSettingCheckBox(chkPrintPriceAmt, "발주서인쇄_단가금액인쇄", true);
            m_helper.LoadSettingCheckBox(chkRefer, "발주서인쇄_참조인쇄", false);
            if (chkRefer.IsChecked == true)
            {
                txtRefer.IsEnabled = true;
            }
            else
            {
                txtRefer.IsEnabled = false;
            }
            txtRefer.Text = m_cfgForm.GetValue("발주서인쇄_참조텍스트", string.Empty);
            int fontsize = int.Parse(m_cfgForm.GetValue("발주서인쇄_폰트크기", "8"));
            List<KeyValuePair<int, int>> fontSizes = new List<KeyValuePair<int, int>>();
            // Builds font size items 8 to 12: i = 0 gives 8 and i = 4 gives 12. The items are
            // assigned before the stored size is selected.
            for (int i = 0; i < 5; i++)
            {
                fontSizes.Add(new KeyValuePair<int, int>(i + 8, i + 8));
            }
            cmbFontSize.ItemsSource = fontSizes;
            m_helper.LoadSettingComboBox(cmbFontSize, "발주서인쇄_폰트크기", "8");

            dataGrid_print.SetMjStyle(this.m_cfgGrid, this,
                MjWpfControls.MjDataGrid.MjDataGridStyle.READY_STOCKOUT,
                    MjWpfControls.MjDataGrid.CustomSummaryType.SELECTED_SUM);
            // Column widths are stored by position: column 0 uses key "발주서_칼럼길이1". A missing key
            // gives 100, and a non-numeric stored value makes double.Parse throw.
            for (int i = 0; i < dataGrid_print.Columns.Count; i++)
            {
                dataGrid_print.Columns[i].Width = double.Parse(m_cfgForm.GetValue("발주서_칼럼길이" + (i + 1), "100"));
            }
        }

        /// <summary>
        /// Returns true at the first difference. Checkboxes and combos are compared with their Tag,
        /// which must hold a bool or a non-null value. Radio groups and the seal path are compared
        /// with the config directly. Text boxes use IsModified.
        /// </summary>
        private bool IsChanged()
        {
            //------------------------------------
            // TabStop 탭
            //------------------------------------
            if ((bool)chkTabStop_OrderDate.Tag != chkTabStop_OrderDate.IsChecked) return true;
            if ((bool)chkTabStop_DlivDate.Tag != chkTabStop_DlivDate.IsChecked) return true;
            if ((bool)chkTabStop_Project.Tag != chkTabStop_Project.IsChecked) return true;
            if ((bool)chkTabStop_Charge.Tag != chkTabStop_Charge.IsChecked) return true;
            if ((bool)chkTabStop_Bigo.Tag != chkTabStop_Bigo.IsChecked) return true;
            if ((bool)chkTabStop_ConsigneeName.Tag != chkTabStop_ConsigneeName.IsChecked) return true;
            if ((bool)chkTabStop_TrackingNumber.Tag != chkTabStop_TrackingNumber.IsChecked) return true;
            if (
                (bool)chkTabStop_ConsigneeTelno.Tag != chkTabStop_ConsigneeTelno.IsChecked
                ) return true;
            if (
                (bool)chkTabStop_ConsigneeHpno.Tag != chkTabStop_ConsigneeHpno.IsChecked
                ) return true;
            if (
            (bool)chkTabStop_ConsigneeZipcode.Tag != chkTabStop_ConsigneeZipcode.IsChecked
                ) return true;
            if (
            (bool)chkTabStop_ConsigneeAddr.Tag != chkTabStop_ConsigneeAddr.IsChecked
                ) return true;
            if (
            (bool)chkTabStop_TransportMsg.Tag != chkTabStop_TransportMsg.IsChecked
                ) return true;
            // Assumes the tab-stop table has at least one row; any cell edit in that row marks it
            // Modified.
            if (m_dtTableTabStop.Rows[0].RowState == DataRowState.Modified) return true;

            //------------------------------------
            // 기타 옵션
            //------------------------------------
            if ((bool)chkViewStock.Tag != chkViewStock.IsChecked) return true;
            if ((bool)chkCustClear.Tag != chkCustClear.IsChecked) return true;

            if ((bool)chkSeal.Tag != chkSeal.IsChecked) return true;
            // btnSeal.Tag holds the image source string set by btnSeal_Click, or the stored path
            // from LoadSettings.
            if (m_cfgForm.GetValue("발주서인쇄_도장파일경로", string.Empty).ToString() != btnSeal.Tag.ToString()) return true;
            if (txtSealSize.IsModified == true) return true;
            if (cmbSealKind.Tag.ToString() != cmbSealKind.SelectedValue.ToString()) return true;
            // The checked radio's Tag is compared with the stored value, so picking another option
            // and then the original again counts as unchanged.
            if (m_cfgForm.GetValue("발주서인쇄_일자설정", "yyyy-MM-dd") != Modules.ControlsUtil.GetCheckedRadioButtonTag(m_DateRadioArr)) return true;
            if (m_cfgForm.GetValue("발주서인쇄_제목설정", "발주서") != Modules.ControlsUtil.GetCheckedRadioButtonTag(m_TitleRadioArr)) return true;
            if (m_cfgForm.GetValue("발주서인쇄_부가세설정", "부가세포함") != Modules.ControlsUtil.GetCheckedRadioButtonTag(m_VatRadioArr)) return true;
            if (txtTitle.IsModified == true) return true;
            if ((bool)chkIsUserOffice.Tag != chkIsUserOffice.IsChecked) return true;
            if (cmbOffice.Tag.ToString() != cmbOffice.SelectedValue.ToString()) return true;
            if (cmbPrintCode.Tag.ToString() != cmbPrintCode.SelectedValue.ToString()) return true;
            if ((bool)chkPrintEstiNum.Tag != chkPrintEstiNum.IsChecked) return true;
            if ((bool)chkPrintNorm.Tag != chkPrintNorm.IsChecked) return true;
            if ((bool)chkPrintCode.Tag != chkPrintCode.IsChecked) return true;
            if ((bool)chkPrintProvider.Tag != chkPrintProvider.IsChecked) return true;
            if ((bool)chkPrintTotal.Tag != chkPrintTotal.IsChecked) return true;
            if ((bool)chkPrintDeliveryDate.Tag != chkPrintDeliveryDate.IsChecked) return true;
            if ((bool)chkConvertBox.Tag != chkConvertBox.IsChecked) return true;
            if ((bool)chkPrintConsignee.Tag != chkPrintConsignee.IsChecked) return true;
            if ((bool)chkPrintPriceAmt.Tag != chkPrintPriceAmt.IsChecked) return true;
            if ((bool)chkRefer.Tag != chkRefer.IsChecked) return true;
            if (txtRefer.IsModified == true) return true;
            if (cmbFontSize.Tag.ToString() != cmbFontSize.SelectedValue.ToString()) return true;

            for (int i = 0; i < dataGrid_print.Columns.Count; i++)
            {
                // The stored width string is compared with ActualWidth.ToString(). For example,
                // "100" matches a width of exactly 100, but a width of 100.5 gives "100.5" and
                // counts as a change.
                if (m_cfgForm.GetValue("발주서_칼럼길이" + (i + 1), "100") != dataGrid_print.Columns[i].ActualWidth.ToString())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 입력값을 검사한다.
        /// </summary>
        private bool IsValid()
        {
            return true;
        }

        private bool SaveSettings()
        {
            // Validation runs before anything is written, so a false result leaves every stored
            // setting untouched.
            if (!IsValid()) return false;

            //------------------------------------
            // TabStop 탭
            //------------------------------------
            m_helper.SaveSettingCheckBox(chkTabStop_OrderDate, "TabStop_주문일자");
            m_helper.SaveSettingCheckBox(chkTabStop_DlivDate, "TabStop_납품예정일");
            m_helper.SaveSettingCheckBox(chkTabStop_Project, "TabStop_프로젝트");
            m_helper.SaveSettingCheckBox(chkTabStop_Charge, "TabStop_담당자");
            m_helper.SaveSettingCheckBox(chkTabStop_Bigo, "TabStop_주문비고");
            m_helper.SaveSettingCheckBox(chkTabStop_ConsigneeName, "TabStop_받는사람");
            m_helper.SaveSettingCheckBox(chkTabStop_TrackingNumber, "TabStop_운송장번호");
            m_helper.SaveSettingCheckBox(chkTabStop_ConsigneeTelno, "TabStop_전화번호");
            m_helper.SaveSettingCheckBox(chkTabStop_ConsigneeHpno, "TabStop_휴대전화");
            m_helper.SaveSettingCheckBox(chkTabStop_ConsigneeZipcode, "TabStop_우편번호");
            m_helper.SaveSettingCheckBox(chkTabStop_ConsigneeAddr, "TabStop_배송지주소");
            m_helper.SaveSettingCheckBox(chkTabStop_TransportMsg, "TabStop_배송메모");
            m_helper.SaveSettingColumnTabStop(m_dtTableTabStop, "MainGrid_TabStop");

            //------------------------------------
            // 기타 옵션
            //------------------------------------
            m_helper.SaveSettingCheckBox(chkViewStock, "기본창고_재고보기");
            m_helper.SaveSettingCheckBox(chkCustClear, "거래처변경시_새전표");
            // Print settings are written in every mode, including sales mode where their tab is
            // hidden.
            SavePrintSettings();
            return true;
        }

        private bool SavePrintSettings()
        {
            m_helper.SaveSettingCheckBox(chkSeal, "발주서인쇄_도장인쇄");
            // The seal path is written only when an image is loaded. Without an image the previous
            // path stays in the config.
            if (imgSeal.Source != null)
            {
                // The image source string is what Image_Fresh later reads back and trims before
                // checking the file.
                m_cfgForm.SetValue("발주서인쇄_도장파일경로", imgSeal.Source.ToString());
            }
            m_helper.SaveSettingComboBox(cmbSealKind, "발주서인쇄_도장종류");
            // txtSealSize is stored as raw text with no number check.
            m_cfgForm.SetValue("발주서인쇄_도장사이즈", txtSealSize.Text.ToString());
            m_helper.SaveSettingCheckBox(chkIsUserOffice, "발주서인쇄_로그인사업장");
            m_helper.SaveSettingComboBox(cmbOffice, "발주서인쇄_사업장설정");
            m_helper.SaveSettingComboBox(cmbPrintCode, "발주서인쇄_코드설정");
            m_helper.SaveSettingComboBox(cmbFontSize, "발주서인쇄_폰트크기");
            m_helper.SaveSettingCheckBox(chkPrintEstiNum, "발주서인쇄_견적번호인쇄");
            m_helper.SaveSettingCheckBox(chkPrintNorm, "발주서인쇄_규격인쇄");
            m_helper.SaveSettingCheckBox(chkPrintCode, "발주서인쇄_코드인쇄");
            m_helper.SaveSettingCheckBox(chkPrintProvider, "발주서인쇄_공급자정보인쇄");
            m_helper.SaveSettingCheckBox(chkPrintTotal, "발주서인쇄_합계인쇄");
            m_helper.SaveSettingCheckBox(chkPrintDeliveryDate, "발주서인쇄_납품예정일인쇄");
            m_helper.SaveSettingCheckBox(chkConvertBox, "발주서인쇄_수량을박스낱개로");
            m_helper.SaveSettingCheckBox(chkPrintConsignee, "발주서인쇄_배송정보인쇄");
            m_helper.SaveSettingCheckBox(chkPrintPriceAmt, "발주서인쇄_단가금액인쇄");
            m_helper.SaveSettingCheckBox(chkRefer, "발주서인쇄_참조인쇄");
            m_helper.SaveSettingTextBox(txtRefer, "발주서인쇄_참조텍스트");
            m_helper.SaveSettingRadioButton(m_DateRadioArr, "발주서인쇄_일자설정");
            m_helper.SaveSettingRadioButton(m_TitleRadioArr, "발주서인쇄_제목설정");
            m_helper.SaveSettingRadioButton(m_VatRadioArr, "발주서인쇄_부가세설정");
            m_helper.SaveSettingTextBox(txtTitle, "발주서인쇄_제목텍스트");

            dataGrid_print.MjSaveLayout();
            // Each width is stored under its column position, matching the keys that LoadSettings
            // and IsChanged read.
            for (int i = 0; i < dataGrid_print.Columns.Count; i++)
            {
                m_cfgForm.SetValue("발주서_칼럼길이" + (i + 1), dataGrid_print.Columns[i].ActualWidth.ToString());
            }
            return true;
        }

        #endregion 개인 메서드

        private void btnSeal_Click(object sender, RoutedEventArgs e)
        {
            // If the file dialog is cancelled, the image is left as it was, so the Tag keeps the
            // current image source string.
            Image_Serch(imgSeal);
            btnSeal.Tag = Image_Save_Check(imgSeal);
        }

        private void btnSeal_View_Click(object sender, RoutedEventArgs e)
        {
            if (imgSeal.Source == null) return;
            // Passes the image source string to Process.Start, which opens it with the application
            // the shell associates with it.
            Image_expand(imgSeal.Source.ToString());
        }

        private void Image_Serch(Image _img)
        {
            OpenFileDialog curDlg = new OpenFileDialog();
            curDlg.FileName = "Images";
            curDlg.DefaultExt = ".gif";
            // The filter limits the dialog to bitmap, JPEG, GIF and PNG picture files; DefaultExt
            // supplies .gif when no extension is typed.
            curDlg.Filter = "Pictures (*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*png";
            var result = curDlg.ShowDialog();
            if (result == true)
            {
                string filename = curDlg.FileName;
                BitmapImage imgBitmap = new BitmapImage();
                imgBitmap.BeginInit();
                // The bitmap is loaded from the chosen file's absolute path between BeginInit and
                // EndInit.
                imgBitmap.UriSource = new Uri(filename);
                imgBitmap.EndInit();
                _img.Source = imgBitmap;
            }
        }

        private void Image_expand(string _path)
        {
            System.Diagnostics.Process.Start(_path);
        }

        /// <summary>
        /// Returns an empty string when no image is loaded, otherwise the image source string.
        /// </summary>
        private string Image_Save_Check(Image _img)
        {
            string result = string.Empty;
            if (_img.Source == null)
            {
                result = string.Empty;
            }
            else
            {
                result = _img.Source.ToString();
            }
            return result;
        }

        private void Image_Fresh(Image _img, string _path)
        {
            // An empty stored path loads nothing and shows no warning.
            if (_path == string.Empty) return;
            // The first 8 characters of the stored source string are dropped to get the file
            // system path for File.Exists, while the full string is used to build the Uri.
            if (System.IO.File.Exists(_path.Substring(8)) == false)
            {
                if (chkSeal.IsChecked == true)
                {
                    // A missing file is reported only when seal printing is on; either way, the
                    // image stays empty.
                    MessageBox.Show("경로 : " + _path.Substring(8) + "\n\n경로를 다시 지정해주세요.", "도장경로 오류");
                }
                
                return;
            }

            try
            {
                Uri keyUri = new Uri(_path);
                BitmapImage bitmaupLOGO = new BitmapImage(keyUri);
                _img.Source = bitmaupLOGO;
            }
            catch(Exception ex)
            {
                // Any failure while decoding the image goes to the common exception handler, and
                // the image stays unset.
                GMod.ExceptionCommon(ex, true);
            }
        }

        private void RadioTitle_Click(object sender, RoutedEventArgs e)
        {
            // Only the Tags "발주서" and "사용자_정의" change the title box; any other Tag leaves it
            // unchanged.
            string value = (sender as RadioButton).Tag.ToString();
            switch (value)
            {
                case "발주서":
                    this.txtTitle.IsEnabled = false;
                    break;
                case "사용자_정의":
                    this.txtTitle.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Mirrors the rule in LoadSettings: the office combo is editable only when the login
        /// office option is off.
        /// </summary>
        private void chkIsUserOffice_Click(object sender, RoutedEventArgs e)
        {
            if (chkIsUserOffice.IsChecked == true)
            {
                cmbOffice.IsEnabled = false;
            }
            else
            {
                cmbOffice.IsEnabled = true;
            }
        }

        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count < 1) return;
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count < 1) return;
        }

        /// <summary>
        /// Same column rule as in LoadSettings, but this handler also moves remarks. It goes to
        /// visible index 8 with vat and tot_amt shown, and to index 6 when those two columns are
        /// hidden.
        /// </summary>
        private void radioVat_Click(object sender, RoutedEventArgs e)
        {
            //------------------------------------
            // 출력컬럼 설정
            //------------------------------------
            if (radioVatType1.IsChecked == true)
            {
                dataGrid_print.Columns["sup_amt"].Header = "공급가액";
                dataGrid_print.Columns["vat"].Visible = true;
                dataGrid_print.Columns["tot_amt"].Visible = true;
                dataGrid_print.Columns["remarks"].VisibleIndex = 8;
            }
            else if (radioVatType2.IsChecked == true || radioVatType3.IsChecked == true)
            {
                dataGrid_print.Columns["sup_amt"].Header = "금액";
                dataGrid_print.Columns["vat"].Visible = false;
                dataGrid_print.Columns["tot_amt"].Visible = false;
                dataGrid_print.Columns["remarks"].VisibleIndex = 6;
            }
        }

        private void dataview_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            e.Handled = true; // 오른쪽 버튼 메뉴 비활성화
        }

        /// <summary>
        /// The reference text box is editable only while reference printing is checked, matching
        /// the rule in LoadSettings.
        /// </summary>
        private void chkRefer_Click(object sender, RoutedEventArgs e)
        {
            if (chkRefer.IsChecked == true)
            {
                txtRefer.IsEnabled = true;
            }
            else
            {
                txtRefer.IsEnabled = false;
            }
        }


        private void cmbPrintCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count < 1) return;
        }

        /// <summary>
        /// The code type combo is usable only while code printing is checked.
        /// </summary>
        private void chkPrintCode_Click(object sender, RoutedEventArgs e)
        {
            if (chkPrintCode.IsChecked == true)
            {
                cmbPrintCode.IsEnabled = true;
            }
            else
            {
                cmbPrintCode.IsEnabled = false;
            }
        }

        private void cmbSealKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count < 1) return;
        }

        /// <summary>
        /// Keeps the seal kind combo in step with the seal printing checkbox, as LoadSettings does
        /// at load time.
        /// </summary>
        private void chkSeal_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if(chkSeal.IsChecked == true)
            {
                cmbSealKind.IsEnabled = true;
            }
            else
            {
                cmbSealKind.IsEnabled = false;
            }
        }
    }
}
