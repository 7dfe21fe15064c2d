/*
 * Edits the settings of an estimate form and its printed layout, and stores them through the
 * form's config manager. The constructor wires the config objects and groups the radio buttons,
 * and the Loaded handler then calls InitControls, which sets up the combos and grids, calls
 * LoadSettings and fills a one-row print preview. IsChanged compares every control with the value
 * read at load time. The save button, the F2 key and the closing prompt all depend on IsChanged.
 * SaveSettings writes the general options first and then calls SavePrintSettings, and setting
 * DialogResult to true closes the window without a prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Data;
using System.IO;
using Microsoft.Win32;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfForms;
using MjWpfControls;
using J3Main.BaseClasses;

namespace J3Main
{
    /// <summary>
    /// 견적서_설정 윈도우
    /// </summary>
    public partial class EstimateSaveOptionWindow : Window
    {
        #region === 선언 ===
        /// <summary>
        /// Reads and writes single controls against the form config passed to the constructor, so
        /// every load and save in this window goes through the same settings store as m_cfgForm.
        /// </summary>
        private OptionWindowHelper m_helper = null;

        private MjLib.IConfigManager m_cfgForm = null;
        /// <summary>
        /// User grid config, looked up by the form config's ID. Its only use here is as the style
        /// source for the print preview grid.
        /// </summary>
        private MjLib.IConfigManager m_cfgGrid = null;
        /// <summary>
        /// Holds the grid tab-stop state. The helper fills it in InitControls and LoadSettings,
        /// IsChanged reads its first row's RowState, and SaveSettings writes it back.
        /// </summary>
        private System.Data.DataTable m_dtTableTabStop = null;
        
        /// <summary>
        /// Each array is treated as one option group: the helper loads and saves the group by key,
        /// and GetCheckedRadioButtonTag reads the checked member's Tag for comparison with the
        /// stored string.
        /// </summary>
        RadioButton[] m_DateRadioArr = null;
        RadioButton[] m_TitleRadioArr = null;
        RadioButton[] m_VatRadioArr = null;
        
        /// <summary>
        /// Source rows for the print preview. Only its schema and first row are used.
        /// </summary>
        System.Data.DataTable m_PrintSample = null;
        #endregion

        #region === 윈도우 이벤트 ===

        /// <summary>
        /// 생성자
        /// </summary>
        public EstimateSaveOptionWindow(IConfigManager _cfgForm, DataTable _PrintSample)
        {
            // The named controls exist only after InitializeComponent has run, so the radio arrays
            // below must be built after this call.
            InitializeComponent();

            m_helper = new OptionWindowHelper(_cfgForm);
            m_cfgForm = _cfgForm;
            // Reads m_cfgForm, so it must come after that field is assigned.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_DateRadioArr = new RadioButton[] { radioDate1, radioDate2, radioDate3, radioDate4 };
            m_TitleRadioArr = new RadioButton[] { radioTitle1, radioTitle2 };
            m_VatRadioArr = new RadioButton[] { radioVatType1, radioVatType2,  radioVatType3 };

            m_PrintSample = _PrintSample;
        }
        /// <summary>
        /// 로드
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load check fails, the window closes before any control is
            // initialised, so InitControls and LoadSettings never run.
            if(!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
            }
            else
            {
                this.InitControls();
            }
        }
        /// <summary>
        /// 닫기
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A successful save sets DialogResult to true, which closes the dialog and raises this
            // event, and this check lets that close through without asking. Otherwise an unsaved
            // change triggers a Yes/No prompt, and No cancels the close.
            if (this.DialogResult != true && this.IsChanged())
            {
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Runs only when the close goes ahead. A cancelled close returns above and skips it.
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Only a bare F2 acts as save, so F2 with Shift, Ctrl or Alt passes through to
                    // the focused control.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }
      

        /// <summary>
        /// 확인 조작
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saving is refused when nothing differs from the loaded values, so the config is not
            // rewritten needlessly.
            if (false == this.IsChanged())
            {
                MsgBox.ShowInformation("수정된 내용이 없습니다.");
                return;
            }

            // SaveSettings returns false only when IsValid fails, and then the window stays open
            // with no message.
            if (false == this.SaveSettings())
            {
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            // Setting DialogResult closes the window, and Window_Closing then skips the
            // unsaved-changes prompt because DialogResult is true.
            this.DialogResult = true;
        }
        #endregion


        #region === 메서드 ===

        /// <summary>
        /// 컨트롤 초기설정
        /// </summary>
        private bool InitControls()
        {
            // Hides the project tab-stop check box when the project add-on is off. Its value is
            // still loaded, compared and saved.
            if (!GVar.ConfigDB.AddonProjectManage)
            {
                chkTabStop_Project.Visibility = Visibility.Collapsed;
            }

            // Box and piece quantity columns are shown only when box units are in use.
            dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("pce_qty", !GVar.IsBoxUse);

            // 인쇄
            this.dataGrid_print.SetColumnTypeNumber("qty",      GVar.ConfigDB.OptQtyDecNum, false, false, true);
            // Each preview column takes its decimal count from the matching option: qty uses the
            // quantity decimals, price uses the price decimals, and the three amount columns use
            // the amount decimals.
            this.dataGrid_print.SetColumnTypeNumber("price",    GVar.ConfigDB.OptPriceDecNum, false, false, true);
            this.dataGrid_print.SetColumnTypeNumber("sup_amt",  GVar.ConfigDB.OptAmtDecNum, false, false, true);
            this.dataGrid_print.SetColumnTypeNumber("vat",      GVar.ConfigDB.OptAmtDecNum, false, false, true);
            this.dataGrid_print.SetColumnTypeNumber("tot_amt",  GVar.ConfigDB.OptAmtDecNum, false, false, true);


            // The table is created and shaped from dataGrid1 before LoadSettings fills it, so
            // LoadSettingColumnTabStop has columns to match against.
            m_dtTableTabStop = new DataTable();
            m_helper.InitColumnTabStop(this.dataGrid1, m_dtTableTabStop);

            // ===

            // 도장종류
            var lstSealKind = new List<KeyValuePair<string, string>>();
            // The keys "0" and "1" are what the seal-kind setting stores. "0" is also the load
            // default, so the first entry is selected when no value is saved.
            lstSealKind.Add(new KeyValuePair<string, string>("0", "사업장 도장"));
            lstSealKind.Add(new KeyValuePair<string, string>("1", "견적서 옵션 도장"));
            this.cmbSealKind.DisplayMemberPath = "Value";
            this.cmbSealKind.SelectedValuePath = "Key";
            this.cmbSealKind.ItemsSource = lstSealKind;

            // Loads after all combo item sources are set here, so stored values can select
            // existing items. The sample rows are attached to the preview afterwards.
            this.LoadSettings();

            // An empty sample table leaves the preview without rows, and the Rows[0] read below
            // would otherwise fail.
            if (m_PrintSample.Rows.Count > 0)
            {
                DataTable print = new DataTable();
                // Clone copies only the schema, so the preview gets a separate table that can hold
                // its own copy of a sample row.
                print = m_PrintSample.Clone();

                // The bound of 1 imports exactly one row, the first, so the preview shows a single
                // sample line however many rows the sample has.
                for (int i = 0; i < 1; i++)
                {
                    print.ImportRow(m_PrintSample.Rows[i]);
                }

                this.dataGrid_print.ItemsSource = print;
            }
            
            return true;
        }
        /// <summary>
        /// 로컬 Config 설정
        /// </summary>
        private void LoadSettings()
        {
            // Every check box loaded here is compared in IsChanged by casting its Tag to bool, so
            // each one must get a non-null bool Tag from this load.
            m_helper.LoadSettingCheckBox(chkTabStop_EstiDate,        "TabStop_견적일자");
            m_helper.LoadSettingCheckBox(chkTabStop_DlivDate,        "TabStop_납품예정일");
            m_helper.LoadSettingCheckBox(chkTabStop_Project,         "TabStop_프로젝트");
            m_helper.LoadSettingCheckBox(chkTabStop_Charge,          "TabStop_담당자");
            m_helper.LoadSettingCheckBox(chkTabStop_VatType,         "TabStop_세액구분");
            m_helper.LoadSettingCheckBox(chkTabStop_Refer,           "TabStop_참조", true);
            m_helper.LoadSettingCheckBox(chkTabStop_Validate,        "TabStop_유효기간", true);
            m_helper.LoadSettingCheckBox(chkTabStop_Title,           "TabStop_견적내용", true);
            m_helper.LoadSettingCheckBox(chkTabStop_Paytype,         "TabStop_결제조건", true);
            m_helper.LoadSettingCheckBox(chkTabStop_Bigo,            "TabStop_견적비고");
            m_helper.LoadSettingCheckBox(chkTabStop_Extra1,          "TabStop_기타사항1");
            m_helper.LoadSettingCheckBox(chkTabStop_Extra2,          "TabStop_기타사항2");
            m_helper.LoadSettingCheckBox(chkTabStop_TelNo,           "TabStop_전화번호");
            m_helper.LoadSettingCheckBox(chkTabStop_FaxNo,           "TabStop_팩스번호");
            m_helper.LoadSettingCheckBox(chkTabStop_Email,           "TabStop_이메일");
            // The last argument is the default list of tab-stop columns when nothing is stored:
            // pname, qty and price, separated by semicolons.
            m_helper.LoadSettingColumnTabStop(this.dataGrid1, this.m_dtTableTabStop, "MainGrid_TabStop", "pname;qty;price");

            //재고보기
            m_helper.LoadSettingCheckBox(chkViewStock, "기본창고_재고보기");
            //거래처변경시 새전표
            m_helper.LoadSettingCheckBox(chkCustClear, "거래처변경시_새전표");
            //기본비고
            this.txtDefaultRemarks.Text = m_cfgForm.GetValue("기본비고_" + GVar.LoginUser.OfficeCodeStr, string.Empty);

            // === 인쇄 === //

            // ---------- 도장 ---------- //
            this.btnSeal.Tag = m_cfgForm.GetValue("견적서인쇄_도장파일경로", string.Empty);

            // The seal check box is loaded before Image_Fresh runs further down, because
            // Image_Fresh shows its missing-file message only when this box is checked.
            m_helper.LoadSettingCheckBox(chkSeal, "견적서인쇄_도장인쇄", false);
    
            // The combo starts enabled only when seal printing is on. chkSeal_SelectionChanged
            // keeps the same rule when the box is toggled.
            m_helper.LoadSettingComboBox(cmbSealKind, "견적서인쇄_도장종류", "0"); // 사업장 도장 혹은 옵션에 저장된 도장
            var IsSealCheck = chkSeal.IsChecked;
            if (IsSealCheck == true)
            {
                this.cmbSealKind.IsEnabled = true;
            }
            else
            {
                this.cmbSealKind.IsEnabled = false;
            }

            // The value is kept as text. IsChanged uses only the text box's IsModified flag for
            // it, and SavePrintSettings stores the text as is.
            this.txtSealSize.Text = m_cfgForm.GetValue("견적서인쇄_도장사이즈", "1.8");
            // Loads the stored seal image into the preview. An empty path does nothing.
            Image_Fresh(imgSeal, m_cfgForm.GetValue("견적서인쇄_도장파일경로", string.Empty));

            // ---------- 일자,제목,부가세 ---------- //
            m_helper.LoadSettingRadioButton(m_DateRadioArr, "견적서인쇄_일자설정", "yyyy-MM-dd");
            m_helper.LoadSettingRadioButton(m_TitleRadioArr, "견적서인쇄_제목설정", "견적서");
            m_helper.LoadSettingRadioButton(m_VatRadioArr, "견적서인쇄_부가세설정", "부가세포함");

            // Tax type 1 shows the VAT and total columns under a supply-amount header. Types 2 and
            // 3 hide both columns and rename the header. When no button is checked, the columns
            // keep their XAML state.
            if (radioVatType1.IsChecked == true)
            {
                this.dataGrid_print.Columns["sup_amt"].Header   = "공급가액";
                this.dataGrid_print.Columns["vat"].Visible      = true;
                this.dataGrid_print.Columns["tot_amt"].Visible  = true;
            }
            else if (radioVatType2.IsChecked == true || radioVatType3.IsChecked == true)
            {
                this.dataGrid_print.Columns["sup_amt"].Header   = "금액";
                this.dataGrid_print.Columns["vat"].Visible      = false;
                this.dataGrid_print.Columns["tot_amt"].Visible  = false;
            }

            // Refreshes the grid so the header text and visibility changes above show at once.
            this.dataGrid_print.UpdateLayout();
            this.dataGrid_print.RefreshData();

            // The custom title box is enabled only when the stored title option is not the default
            // "견적서". RadioTitle_Click applies the same rule at run time.
            if (m_cfgForm.GetValue("견적서인쇄_제목설정", "견적서") == "견적서")
            {
                txtTitle.IsEnabled = false;
            }
            this.txtTitle.Text = m_cfgForm.GetValue("견적서인쇄_제목텍스트", string.Empty);

            // ---------- 공급자 정보 ---------- //
            // 로그인 사업장 사용 체크
            m_helper.LoadSettingCheckBox(chkIsUserOffice, "견적서인쇄_로그인사업장", true);
            // The parsed value is discarded. The call only throws when the stored office code is
            // not an integer.
            int.Parse(m_cfgForm.GetValue("견적서인쇄_사업장설정", (GVar.LoginUser.OfficeCode).ToString()));
            // 사업장 보여주기
            Modules.FillComboBoxUtil.Fill(cmbOffice, DbObject.OfficesTable.GetFillComboBoxData(), Modules.FillComboBoxUtil.TopItemType.NONE, null);
            // The combo is filled first so that the stored office code, or the login office code
            // by default, can select an existing item.
            m_helper.LoadSettingComboBox(cmbOffice, "견적서인쇄_사업장설정", (GVar.LoginUser.OfficeCode).ToString());
            // With the login-office option on, the office choice is locked. chkIsUserOffice_Click
            // toggles it later.
            if (chkIsUserOffice.IsChecked == true)
            {
                cmbOffice.IsEnabled = false;
            }

            m_helper.LoadSettingCheckBox(chkPrintEstiNum, "견적서인쇄_견적번호인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintNorm, "견적서인쇄_규격인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintBarcode, "견적서인쇄_바코드인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintProvider, "견적서인쇄_공급자정보인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintTotal, "견적서인쇄_합계인쇄", true);
            m_helper.LoadSettingCheckBox(chkPrintDeliveryDate, "견적서인쇄_납품예정일인쇄", true);
            m_helper.LoadSettingCheckBox(chkConvertBox, "견적서인쇄_수량을박스낱개로");
            // Like the office parse above, this only fails on a non-numeric stored size, and the
            // result is not used.
            int.Parse(m_cfgForm.GetValue("견적서인쇄_폰트크기", "8"));
            var fontSize = new List<KeyValuePair<int, int>>();
            // Builds sizes 8 to 12. i runs from 0 to 4 and adds 8, and each entry uses the same
            // number as key and value, e.g. i = 2 gives 10/10.
            for (int i = 0; i < 5; i++)
            {
                fontSize.Add(new KeyValuePair<int, int>(i + 8, i + 8));
            }
            this.cmbFontSize.ItemsSource = fontSize;
            m_helper.LoadSettingComboBox(cmbFontSize, "견적서인쇄_폰트크기", "8");

            this.dataGrid_print.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ReadOnly, MjDataGrid.CustomSummaryType.SumOnly, true);

            //그리드 칼럼행 넓이 설정
            for (int i = 0; i < this.dataGrid_print.Columns.Count; i++)
            {
                this.dataGrid_print.Columns[i].Width = double.Parse(m_cfgForm.GetValue("견적서_칼럼길이" + (i + 1).ToString(), "100"));
            }
        }

        /// <summary>
        /// Returns true at the first control whose current state differs from its load-time value,
        /// and false only when every check passes. Check boxes are compared through their Tag, text
        /// boxes through IsModified, and radio groups and seal path through the config value.
        /// </summary>
        private bool IsChanged()
        {
            if ((bool)this.chkTabStop_EstiDate.Tag != this.chkTabStop_EstiDate.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_DlivDate.Tag != this.chkTabStop_DlivDate.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Project.Tag != this.chkTabStop_Project.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Charge.Tag != this.chkTabStop_Charge.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_VatType.Tag != this.chkTabStop_VatType.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Refer.Tag != this.chkTabStop_Refer.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Validate.Tag != this.chkTabStop_Validate.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Title.Tag != this.chkTabStop_Title.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Paytype.Tag != this.chkTabStop_Paytype.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Bigo.Tag != this.chkTabStop_Bigo.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Extra1.Tag != this.chkTabStop_Extra1.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Extra2.Tag != this.chkTabStop_Extra2.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_TelNo.Tag != this.chkTabStop_TelNo.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_FaxNo.Tag != this.chkTabStop_FaxNo.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkTabStop_Email.Tag != this.chkTabStop_Email.IsChecked)
            {
                return true;
            }

            // Reads the first row only, so the tab-stop table must hold at least one row by now. A
            // modified row state means a grid tab stop was changed.
            if (m_dtTableTabStop.Rows[0].RowState == DataRowState.Modified)
            {
                return true;
            }
            //재고보기
            if ((bool)chkViewStock.Tag != chkViewStock.IsChecked)
            {
                return true;
            }
            //거래처변경시 새전표
            if((bool)chkCustClear.Tag != chkCustClear.IsChecked)
            {
                return true;
            }

            //기본비고
            if(this.txtDefaultRemarks.IsModified == true)
            {
                return true;
            }

            // ----- 인쇄 ----- //

            if ((bool)this.chkSeal.Tag != this.chkSeal.IsChecked)
            {
                return true;
            }
            // btnSeal.Tag holds the URI string of the currently chosen image, set at load or by
            // btnSeal_Click, and it is compared with the stored path.
            if (m_cfgForm.GetValue("견적서인쇄_도장파일경로", string.Empty).ToString() != this.btnSeal.Tag.ToString())
            {
                return true;
            }
            if (this.txtSealSize.IsModified == true)
            {
                return true;
            }
            // Combo boxes compare Tag with SelectedValue as strings, so both must be non-null
            // here, which needs a selected item for every combo.
            if (this.cmbSealKind.Tag.ToString() != this.cmbSealKind.SelectedValue.ToString())
            {
                return true;
            }
            // Each radio group is compared by the checked button's Tag against the stored string,
            // using the same defaults as LoadSettings, so an unsaved group with its default
            // selected counts as unchanged.
            if (m_cfgForm.GetValue("견적서인쇄_일자설정", "yyyy-MM-dd") != Modules.ControlsUtil.GetCheckedRadioButtonTag(m_DateRadioArr))
            {
                return true;
            }
            if (m_cfgForm.GetValue("견적서인쇄_제목설정", "견적서") != Modules.ControlsUtil.GetCheckedRadioButtonTag(m_TitleRadioArr))
            {
                return true;
            }
            if (m_cfgForm.GetValue("견적서인쇄_부가세설정", "부가세포함") != Modules.ControlsUtil.GetCheckedRadioButtonTag(m_VatRadioArr))
            {
                return true;
            }
            if (this.txtTitle.IsModified == true)
            {
                return true;
            }
            if ((bool)this.chkIsUserOffice.Tag != this.chkIsUserOffice.IsChecked)
            {
                return true;
            }

            if (this.cmbOffice.Tag.ToString() != this.cmbOffice.SelectedValue.ToString())
            {
                return true;
            }
            if ((bool)this.chkPrintEstiNum.Tag != this.chkPrintEstiNum.IsChecked)
            {
                return true;
            }
            if ((bool)this.chkPrintNorm.Tag != this.chkPrintNorm.IsChecked)
            {
                return true;
            }
            if ((bool)this.chkPrintBarcode.Tag != this.chkPrintBarcode.IsChecked)
            {
                return true;
            }
            if ((bool)this.chkPrintProvider.Tag != this.chkPrintProvider.IsChecked)
            {
                return true;
            }

            if ((bool)this.chkPrintTotal.Tag != this.chkPrintTotal.IsChecked)
            {
                return true;
            }
            if ((bool)this.chkPrintDeliveryDate.Tag != this.chkPrintDeliveryDate.IsChecked)
            {
                return true;
            }
            if ((bool)this.chkConvertBox.Tag != this.chkConvertBox.IsChecked)
            {
                return true;
            }
            // 폰트크기
            if (this.cmbFontSize.Tag.ToString() != this.cmbFontSize.SelectedValue.ToString())
            {
                return true;
            }

            // Compares each stored width with ActualWidth as text. A stored "100" matches a width
            // of 100, but 100.5 would read as a change.
            for (int i = 0; i < this.dataGrid_print.Columns.Count; i++)
            {
                if (m_cfgForm.GetValue("견적서_칼럼길이" + (i + 1).ToString(), "100") != this.dataGrid_print.Columns[i].ActualWidth.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Always returns true, so SaveSettings never stops at this check.
        /// </summary>
        private bool IsValid()
        {
            // 기능없음.

            return true;
        }

        private bool SaveSettings()
        {
            if (false == this.IsValid())
            {
                return false;
            }

            // The keys match those in LoadSettings one for one, so a renamed key on one side would
            // make the value fall back to its default on the next load.
            m_helper.SaveSettingCheckBox(chkTabStop_EstiDate,        "TabStop_견적일자");
            m_helper.SaveSettingCheckBox(chkTabStop_DlivDate,        "TabStop_납품예정일");
            m_helper.SaveSettingCheckBox(chkTabStop_Project,        "TabStop_프로젝트");
            m_helper.SaveSettingCheckBox(chkTabStop_Charge,          "TabStop_담당자");
            m_helper.SaveSettingCheckBox(chkTabStop_VatType,         "TabStop_세액구분");
            m_helper.SaveSettingCheckBox(chkTabStop_Refer,           "TabStop_참조");
            m_helper.SaveSettingCheckBox(chkTabStop_Validate,        "TabStop_유효기간");
            m_helper.SaveSettingCheckBox(chkTabStop_Title,           "TabStop_견적내용");
            m_helper.SaveSettingCheckBox(chkTabStop_Paytype,         "TabStop_결제조건");
            m_helper.SaveSettingCheckBox(chkTabStop_Bigo,            "TabStop_견적비고");
            m_helper.SaveSettingCheckBox(chkTabStop_Extra1,          "TabStop_기타사항1");
            m_helper.SaveSettingCheckBox(chkTabStop_Extra2,          "TabStop_기타사항2");
            m_helper.SaveSettingCheckBox(chkTabStop_TelNo,           "TabStop_전화번호");
            m_helper.SaveSettingCheckBox(chkTabStop_FaxNo,           "TabStop_팩스번호");
            m_helper.SaveSettingCheckBox(chkTabStop_Email,           "TabStop_이메일");
            m_helper.SaveSettingColumnTabStop(this.m_dtTableTabStop, "MainGrid_TabStop");
            m_helper.SaveSettingCheckBox(chkViewStock, "기본창고_재고보기");
            m_helper.SaveSettingCheckBox(chkCustClear, "거래처변경시_새전표");
            // The default-remarks key includes the login office code, so each office keeps its own
            // text.
            m_helper.SaveSettingTextBox(txtDefaultRemarks, "기본비고_" + GVar.LoginUser.OfficeCodeStr);

            // The print settings' return value is ignored, and SaveSettings reports success
            // regardless.
            this.SavePrintSettings();

            return true;
        }

        // 인쇄 설정
        private bool SavePrintSettings()
        {
            m_helper.SaveSettingCheckBox(this.chkSeal, "견적서인쇄_도장인쇄");
            // The path is written only when an image is loaded, so with no image the previously
            // stored path stays in the config.
            if (this.imgSeal.Source != null)
            {
                m_cfgForm.SetValue("견적서인쇄_도장파일경로", this.imgSeal.Source.ToString());
            }

            m_helper.SaveSettingComboBox(cmbSealKind,             "견적서인쇄_도장종류");
            m_cfgForm.SetValue("견적서인쇄_도장사이즈",            this.txtSealSize.Text.ToString());
            m_helper.SaveSettingCheckBox(chkIsUserOffice,          "견적서인쇄_로그인사업장");
            m_helper.SaveSettingComboBox(this.cmbOffice,           "견적서인쇄_사업장설정"); // 출력물에 나타낼 사업장 코드
            m_helper.SaveSettingComboBox(cmbFontSize,              "견적서인쇄_폰트크기");


            m_helper.SaveSettingCheckBox(chkPrintEstiNum,          "견적서인쇄_견적번호인쇄");
            m_helper.SaveSettingCheckBox(chkPrintNorm,             "견적서인쇄_규격인쇄");
            m_helper.SaveSettingCheckBox(chkPrintBarcode,          "견적서인쇄_바코드인쇄");
            m_helper.SaveSettingCheckBox(chkPrintProvider,         "견적서인쇄_공급자정보인쇄");
            m_helper.SaveSettingCheckBox(chkPrintTotal,            "견적서인쇄_합계인쇄");
            m_helper.SaveSettingCheckBox(chkPrintDeliveryDate,     "견적서인쇄_납품예정일인쇄");
            m_helper.SaveSettingCheckBox(chkConvertBox,            "견적서인쇄_수량을박스낱개로");

            m_helper.SaveSettingRadioButton(m_DateRadioArr,        "견적서인쇄_일자설정");
            m_helper.SaveSettingRadioButton(m_TitleRadioArr,       "견적서인쇄_제목설정");
            m_helper.SaveSettingRadioButton(m_VatRadioArr,         "견적서인쇄_부가세설정");
            m_helper.SaveSettingTextBox(txtTitle,                  "견적서인쇄_제목텍스트");
            // Saves the grid's layout through the grid itself and then stores each column's
            // ActualWidth under the same numbered keys that LoadSettings reads.
            dataGrid_print.MjSaveLayout();

            //그리드 길이 저장
            for (int i = 0; i < this.dataGrid_print.Columns.Count; i++)
            {
                m_cfgForm.SetValue("견적서_칼럼길이" + (i + 1).ToString(), this.dataGrid_print.Columns[i].ActualWidth.ToString());
            }
            return true;
        }

        private void btnSeal_Click(object sender, RoutedEventArgs e)
        {
            // 불러오기
            this.Image_Serch(this.imgSeal);

            // The Tag is set even when the dialog is cancelled. It then keeps the old image's URI,
            // or is empty when there is none, and IsChanged compares this Tag with the stored
            // path.
            this.btnSeal.Tag = this.Image_Save_Check(this.imgSeal);
        }
        private void btnSeal_View_Click(object sender, RoutedEventArgs e)
        {
            // With no image loaded there is nothing to open.
            if (this.imgSeal.Source == null)
            {
                return;
            }
            // Passes the image's URI string to Process.Start, which opens it with the program
            // registered for that file type.
            Image_expand(this.imgSeal.Source.ToString());
        }

        private void Image_Serch(Image _img)
        {
            // -- Object
            OpenFileDialog cFile = new OpenFileDialog();
            // Only these image types are offered, and the dialog opens with a default file name
            // and extension.
            cFile.FileName = "Images"; // file이름에 대한 초기값
            cFile.DefaultExt = ".gif"; // 파일 확장자에 대한 초기값
            cFile.Filter = "Pictures (*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*png"; // [파일 형식] 설정

            bool? bDialog = cFile.ShowDialog();

            // A cancelled dialog leaves the current image untouched.
            if (bDialog == true)
            {
                string path = cFile.FileName;
                BitmapImage src = new BitmapImage();
                // Setting UriSource between BeginInit and EndInit is the way BitmapImage accepts
                // properties set after construction, and loading starts at EndInit.
                src.BeginInit();
                src.UriSource = new Uri(path);
                src.EndInit();
                _img.Source = src;
            }
        }

        private void Image_expand(string _path)
        {
            // 로컬경로
            string aPath = @"";
            // The prefix is an empty string, so the argument passed to Process.Start is the given
            // path as is.
            Process.Start(aPath + _path);
        }

        private string Image_Save_Check(Image _img)
        {
            string strImg;

            // A missing image is returned as an empty string, so it can be compared with the empty
            // default of the stored path.
            if (_img.Source == null)
            {
                strImg = string.Empty;
            }
            else
            {
                strImg = _img.Source.ToString();
            }

            return strImg;
        }
        private void Image_Fresh(Image _img, string _path)
        {
            // No stored path means no seal to show.
            if (_path == string.Empty) return;
            // 파일위치 확인
            if (File.Exists(_path.Substring(8)) == false)
            {
                // The missing-file warning is shown only when seal printing is enabled, and the
                // image stays empty either way.
                if (chkSeal.IsChecked == true)
                {
                    MessageBox.Show("경로 : " + _path.Substring(8) + "\n\n경로를 다시 지정해주세요.", "도장경로 오류");
                }
                return;
            }

            // 원하는 Image 이미지 불러오기
            try
            {
                Uri imgUri = new Uri(_path);
                BitmapImage bitImg = new BitmapImage(imgUri);
                _img.Source = bitImg;
            }
            catch (Exception ex)
            {
                // An image that exists but cannot be decoded goes to the shared exception handler
                // and leaves the image unchanged.
                GMod.ExceptionCommon(ex);
            }

        }

        private void RadioTitle_Click(object sender, RoutedEventArgs e)
        {
            // The Tag selects the behaviour: the default title locks the custom text box, a
            // user-defined title unlocks it, and any other tag leaves it as it is.
            string str = ((RadioButton)sender).Tag.ToString();
            switch (str)
            {
                case "견적서":
                    txtTitle.IsEnabled = false;
                    break;
                case "사용자_정의":
                    txtTitle.IsEnabled = true;
                    break;
            }
        }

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
            // Returns at once on the first selection, when no item was removed. No further work
            // follows in either case.
            if (e.RemovedItems.Count <= 0)
            {
                return;
            }
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count <= 0)
            {
                return;
            }
        }

        private void dataview_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            // Marking the event handled stops the grid from showing its built-in column menu.
            e.Handled = true;
        }

        private void cmbSealKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count <= 0)
            {
                return;
            }
        }


        /// <summary>
        /// Keeps the seal-kind combo enabled only while seal printing is checked, the same rule
        /// LoadSettings applies.
        /// </summary>
        private void chkSeal_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (chkSeal.IsChecked == true)
            {
                this.cmbSealKind.IsEnabled = true;
            }
            else
            {
                this.cmbSealKind.IsEnabled = false;
            }
        }

        private void radioVat_Click(object sender, RoutedEventArgs e)
        {
            // Same layout rule as in LoadSettings, but it also moves the remarks column. With two
            // columns hidden, remarks moves two slots left, from index 8 to 6.
            if (radioVatType1.IsChecked == true)
            {
                this.dataGrid_print.Columns["sup_amt"].Header = "공급가액";
                this.dataGrid_print.Columns["vat"].Visible = true;
                this.dataGrid_print.Columns["tot_amt"].Visible = true;
                this.dataGrid_print.Columns["remarks"].VisibleIndex = 8;
            }
            else if (radioVatType2.IsChecked == true || radioVatType3.IsChecked == true)
            {
                this.dataGrid_print.Columns["sup_amt"].Header = "금액";
                this.dataGrid_print.Columns["vat"].Visible = false;
                this.dataGrid_print.Columns["tot_amt"].Visible = false;
                this.dataGrid_print.Columns["remarks"].VisibleIndex = 6;
            }
        }
        #endregion
    }
}
