/*
 * A WPF dialog that edits the barcode label printer settings kept in the PC-level configuration,
 * GVar.ConfigPC. On load it reads the printer type from BarCodePrintManageUC's user configuration,
 * fills the barcode-type list for that type, then copies each stored setting into its control,
 * using a built-in default when a key is missing. Saving runs three numeric range checks, writes
 * every control under its plain key, writes it again under the same key with the selected preset
 * index appended, and sets DialogResult. Choosing another preset in cmbNumber reloads the controls
 * from the suffixed keys. The plain keys hold the last saved settings, and the suffixed keys hold
 * one copy per preset.
 */
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MjLib;
using MjWpfForms;
using MjWpfControls;

namespace J3Main
{
    /// <summary>
    /// Interaction logic for BarCodePrintSetupWindow.xaml
    /// </summary>
    public partial class BarCodePrintSetupWindow : Window
    {
        /// <summary>
        /// Per-user configuration keyed by this window's runtime type name; it is only passed to
        /// GMod.WindowLoadedCommon, whose false result makes the window close at once.
        /// </summary>
        private IConfigManager  m_cfgForm;
        /// <summary>
        /// Per-user configuration belonging to BarCodePrintManageUC, read here only for the printer
        /// type, so this window follows whatever type that control stored.
        /// </summary>
        private IConfigManager  m_cfgForm_uc;
        /// <summary>
        /// Printer type: 1 and 2 have their own branches, and every other value, including the
        /// default 0, takes the third. It is also part of the barcode-type key, so each printer
        /// type keeps its own barcode choice.
        /// </summary>
        private int             Print_type;

        public BarCodePrintSetupWindow()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgForm_uc = GMod.GetUserConfig("BarCodePrintManageUC", BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Closing and returning here skips all control setup when the common load step reports
            // failure.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            InitSpread();

            // The stored text is parsed as an int; the default "0" leads to the final else branch
            // below.
            Print_type = int.Parse(m_cfgForm_uc.GetValue("프린터종류", "0"));
            // The list must be filled before the cmbBarType.Text assignments below, because those
            // values are meant to match entries this call adds, and the entries differ by printer
            // type.
            Bacode_type_setting();
            // Type 1 hides the first-page checkbox, leaves the baud rate editable and read from
            // the configuration, and defaults the barcode type to the short form "128".
            if (Print_type == 1)
            {
                chkFirstPagePass.Visibility = Visibility.Collapsed;
                cmbRate.IsEnabled = true;
                cmbRate.Text = GVar.ConfigPC.GetValue("바코드인쇄_통신속도"  , "9600");
                cmbBarType.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드종류" + Print_type.ToString(), "128");
            }
            else if (Print_type == 2)
            {
                // Type 2 locks the rate box to 115200 and ignores the stored rate, so a later save
                // writes 115200 over that key.
                chkFirstPagePass.Visibility = Visibility.Visible;
                cmbRate.IsEnabled = false;
                cmbRate.Text = "115200";
                cmbBarType.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드종류" + Print_type.ToString(), "Code128");
            }
            else
            {
                // Any other type reads the stored rate as type 1 does but shows it read-only, and
                // defaults the barcode type to "Code128" as type 2 does.
                chkFirstPagePass.Visibility = Visibility.Visible;
                cmbRate.IsEnabled = false;
                cmbRate.Text = GVar.ConfigPC.GetValue("바코드인쇄_통신속도"  , "9600");
                cmbBarType.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드종류" + Print_type.ToString(), "Code128");
            }

            // From here on the values come from the plain keys, which hold the settings last
            // saved, not from any preset's suffixed keys.
            cmbPort.Text               = GVar.ConfigPC.GetValue("바코드인쇄_통신포트"  , "COM1");
            // If this selects an item when nothing was selected before, cmbNumber_SelectionChanged
            // finds RemovedItems empty and returns, so it does not replace the values loaded
            // below.
            cmbNumber.Text = GVar.ConfigPC.GetValue("바코드인쇄_설정번호", "1번값");
            // Flags are stored as bool text. Only an exact "False" (false.ToString()) clears the
            // box: the default clears it, and any other stored text, including "True" or an empty
            // string, checks it.
            if (GVar.ConfigPC.GetValue("바코드인쇄_첫장공란"  , false.ToString())== false.ToString())
                chkFirstPagePass.IsChecked = false;
            else
                chkFirstPagePass.IsChecked = true;
            // Label width and length default to 40 and 22, and the gap defaults to 3; IsValid
            // later limits a nonzero gap to 0 through 25.4.
            txtLabelW.Text             = GVar.ConfigPC.GetValue("바코드인쇄_라벨폭"    , "40");
            txtLabelH.Text             = GVar.ConfigPC.GetValue("바코드인쇄_라벨길이"  , "22");
            txtHt2.Text                = GVar.ConfigPC.GetValue("바코드인쇄_라벨간격"  , "3");
            if (GVar.ConfigPC.GetValue("바코드인쇄_상하2부"   , false.ToString())== false.ToString())
                chk2Pair.IsChecked = false;
            else
                chk2Pair.IsChecked = true;
            // Black-line height and margin default to 0, a value IsValid accepts without a range
            // check.
            txtBlackH.Text             = GVar.ConfigPC.GetValue("바코드인쇄_블랙라인높이", "0");
            txtBlackB.Text             = GVar.ConfigPC.GetValue("바코드인쇄_블랙라인여백", "0");
            txtSingular.Text           = GVar.ConfigPC.GetValue("바코드인쇄_다단설정"  , "1");
            txtSingularWidth.Text      = GVar.ConfigPC.GetValue("바코드인쇄_한단폭"    , "0");

            // Each of the four printed fields that follow pairs a print flag with X and Y
            // coordinates, and all four default to X 1 and Y 10.
            if (GVar.ConfigPC.GetValue("바코드인쇄_관리코드인쇄여부", false.ToString()) == false.ToString())
                chkCode.IsChecked = false;
            else
                chkCode.IsChecked = true;
            txtCodeX.Text = GVar.ConfigPC.GetValue("바코드인쇄_관리코드X좌표", "1");
            txtCodeY.Text = GVar.ConfigPC.GetValue("바코드인쇄_관리코드Y좌표", "10");

            if (GVar.ConfigPC.GetValue("바코드인쇄_상품명인쇄여부", false.ToString()) == false.ToString())
                chkName.IsChecked = false;
            else
                chkName.IsChecked = true;
            txtNameX.Text = GVar.ConfigPC.GetValue("바코드인쇄_상품명X좌표", "1");
            txtNameY.Text = GVar.ConfigPC.GetValue("바코드인쇄_상품명Y좌표", "10");

            if (GVar.ConfigPC.GetValue("바코드인쇄_규격인쇄여부", false.ToString()) == false.ToString())
                chkNorm.IsChecked = false;
            else
                chkNorm.IsChecked = true;
            txtNormX.Text = GVar.ConfigPC.GetValue("바코드인쇄_규격X좌표", "1");
            txtNormY.Text = GVar.ConfigPC.GetValue("바코드인쇄_규격Y좌표", "10");

            if (GVar.ConfigPC.GetValue("바코드인쇄_단가인쇄여부", false.ToString()) == false.ToString())
                chkPrice.IsChecked = false;
            else
                chkPrice.IsChecked = true;
            txtPriceX.Text = GVar.ConfigPC.GetValue("바코드인쇄_단가X좌표", "1");
            txtPriceY.Text = GVar.ConfigPC.GetValue("바코드인쇄_단가Y좌표", "10");

            // The barcode position defaults to (1, 15), with bar height 6 and bar width 1.
            txtBarCodeX.Text           = GVar.ConfigPC.GetValue("바코드인쇄_바코드X좌표" , "1");
            txtBarCodeY.Text           = GVar.ConfigPC.GetValue("바코드인쇄_바코드Y좌표" , "15");
            txtBarCodeH.Text           = GVar.ConfigPC.GetValue("바코드인쇄_바코드바높이", "6");
            cmbBarCodeW.Text           = GVar.ConfigPC.GetValue("바코드인쇄_바코드바넓이", "1");

            
            if (GVar.ConfigPC.GetValue("바코드인쇄_숫자표시여부"  , false.ToString())== false.ToString())
                chkHumanRead.IsChecked = false;
            else
                chkHumanRead.IsChecked = true;
            // Font name, density and size default to "K", "20" and "1"; the same defaults are used
            // when a preset is loaded.
            cmbFontName.Text = GVar.ConfigPC.GetValue("바코드인쇄_폰트설정", "K");
            cmbDensity.Text = GVar.ConfigPC.GetValue("바코드인쇄_폰트농도", "20");
            cmbFontSize.Text = GVar.ConfigPC.GetValue("바코드인쇄_폰트크기", "1");

            if (GVar.ConfigPC.GetValue("바코드인쇄_역방향인쇄여부"  , false.ToString())== false.ToString())
                chkReversePrn.IsChecked = false;
            else
                chkReversePrn.IsChecked = true;
        }

        private void InitSpread()
        {
          
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Passes the PC-level configuration to the shared closing helper, rather than
            // m_cfgForm, which was used at load.
            GMod.WindowClosingCommon(this, GVar.ConfigPC);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            
        }
        //-------------------------------------------------------------------------------------------------------------

        void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing is written unless all three range checks pass; a failed check has already
            // shown its message and moved focus to the field.
            if (IsValid() == false)
                return;
            // These plain keys are what Window_Loaded reads on the next open. IsChecked is bool?,
            // so the flags are saved as "True" or "False", or as an empty string when the box has
            // no value.
            GVar.ConfigPC.SetValue("바코드인쇄_통신포트", cmbPort.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_통신속도", cmbRate.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_설정번호", cmbNumber.Text.ToString());
            // The first-page flag is saved even for type 1, where its checkbox is hidden, so it
            // keeps whatever value was loaded.
            GVar.ConfigPC.SetValue("바코드인쇄_첫장공란", chkFirstPagePass.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_라벨폭", txtLabelW.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_라벨길이", txtLabelH.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_라벨간격", txtHt2.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_상하2부" , chk2Pair.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_블랙라인높이", txtBlackH.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_블랙라인여백", txtBlackB.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_다단설정", txtSingular.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_한단폭", txtSingularWidth.Text.ToString());

            GVar.ConfigPC.SetValue("바코드인쇄_관리코드인쇄여부", chkCode.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_관리코드X좌표", txtCodeX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_관리코드Y좌표", txtCodeY.Text.ToString());

            GVar.ConfigPC.SetValue("바코드인쇄_상품명인쇄여부", chkName.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_상품명X좌표", txtNameX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_상품명Y좌표", txtNameY.Text.ToString());

            GVar.ConfigPC.SetValue("바코드인쇄_규격인쇄여부", chkNorm.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_규격X좌표", txtNormX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_규격Y좌표", txtNormY.Text.ToString());

            GVar.ConfigPC.SetValue("바코드인쇄_단가인쇄여부", chkPrice.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_단가X좌표", txtPriceX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_단가Y좌표", txtPriceY.Text.ToString());

            GVar.ConfigPC.SetValue("바코드인쇄_바코드X좌표" , txtBarCodeX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_바코드Y좌표" , txtBarCodeY.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_바코드바높이", txtBarCodeH.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_바코드바넓이", cmbBarCodeW.Text.ToString());
            // Only this key carries the printer type: type 2 saves under the barcode-type key with
            // "2" appended, leaving the entries for types 1 and 0 as they were.
            GVar.ConfigPC.SetValue("바코드인쇄_바코드종류" + Print_type.ToString(), cmbBarType.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_숫자표시여부"  , chkHumanRead.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_폰트설정", cmbFontName.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_폰트농도", cmbDensity.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_폰트크기", cmbFontSize.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_역방향인쇄여부"  , chkReversePrn.IsChecked.ToString());
            // The same values are then copied under the preset's suffixed keys, so that choosing
            // this preset again later restores them.
            Save_Number();

            // When the window was opened with ShowDialog, setting DialogResult to true closes it
            // and reports the save to the caller.
            DialogResult = true;
        }

        /// <summary>
        /// Checks three fields in order and stops at the first failure, after showing a message and
        /// focusing that box. Each check is skipped when the parsed value is exactly 0, so 0 always
        /// passes.
        /// </summary>
        private bool IsValid()
        {
            // Label gap: 3 passes, 30 fails because it is above 25.4, and a negative value fails.
            if(double.Parse(txtHt2.Text)!=0)
            {
                if (double.Parse(txtHt2.Text) < 0 || double.Parse(txtHt2.Text) > 25.4)
                {
                    System.Windows.MessageBox.Show("라벨간격의 값이 범위를 넘었습니다.\n\n0 ~ 25.4(mm) 까지 가능합니다.", "확인");
                    txtHt2.Focus();
                    return false;
                }

            }

            // A nonzero black-line height must lie from 2.54 to 25.4: 1 fails, 2.54 passes, and 0
            // passes because the range is not checked.
            if (double.Parse(txtBlackH.Text) != 0)
            {
                if (double.Parse(txtBlackH.Text) < 2.54 || double.Parse(txtBlackH.Text) > 25.4)
                {
                    System.Windows.MessageBox.Show("블랙라인 높이의 값이 범위를 넘었습니다.\n\n2.54 ~ 25.4(mm) 까지 가능합니다.", "확인");
                    txtBlackH.Focus();
                    return false;
                }

            }

            // The margin's upper bound is the label length read from txtLabelH: with a length of
            // 22, a margin of 22 passes and 23 fails.
            if (double.Parse(txtBlackB.Text) != 0)
            {
                if (double.Parse(txtBlackB.Text) < 0 || double.Parse(txtBlackB.Text) > double.Parse(txtLabelH.Text))
                {
                    System.Windows.MessageBox.Show("블랙라인 여백의 값이 범위를 넘었습니다.\n\n0 ~ 라벨길이(mm) 까지 가능합니다.", "확인");
                    txtBlackB.Focus();
                    return false;
                }

            }
           

            return true;
        }

        /// <summary>
        /// Writes every setting a second time, with "_" plus cmbNumber's selected index appended to
        /// each key; index 2 gives the suffix "_2". The preset number itself is saved only under
        /// its plain key in btnSave_Click.
        /// </summary>
        private void Save_Number()
        {
            string Number;
            // SelectedIndex is -1 when no item is selected, which yields the suffix "_-1".
            Number = cmbNumber.SelectedIndex.ToString();
            Number = "_" + Number;
            GVar.ConfigPC.SetValue("바코드인쇄_통신포트" + Number, cmbPort.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_통신속도" + Number, cmbRate.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_첫장공란" + Number, chkFirstPagePass.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_라벨폭" + Number, txtLabelW.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_라벨길이" + Number, txtLabelH.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_라벨간격" + Number, txtHt2.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_상하2부" + Number, chk2Pair.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_블랙라인높이" + Number, txtBlackH.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_블랙라인여백" + Number, txtBlackB.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_다단설정" + Number, txtSingular.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_한단폭" + Number, txtSingularWidth.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_관리코드인쇄여부" + Number, chkCode.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_관리코드X좌표" + Number, txtCodeX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_관리코드Y좌표" + Number, txtCodeY.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_상품명인쇄여부" + Number, chkName.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_상품명X좌표" + Number, txtNameX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_상품명Y좌표" + Number, txtNameY.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_규격인쇄여부" + Number, chkNorm.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_규격X좌표" + Number, txtNormX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_규격Y좌표" + Number, txtNormY.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_단가인쇄여부" + Number, chkPrice.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_단가X좌표" + Number, txtPriceX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_단가Y좌표" + Number, txtPriceY.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_바코드X좌표" + Number, txtBarCodeX.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_바코드Y좌표" + Number, txtBarCodeY.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_바코드바높이" + Number, txtBarCodeH.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_바코드바넓이" + Number, cmbBarCodeW.Text.ToString());
            // The printer type goes before the preset suffix: type 1 with preset index 0 saves
            // under the barcode-type key followed by "1_0".
            GVar.ConfigPC.SetValue("바코드인쇄_바코드종류" + Print_type.ToString() + Number, cmbBarType.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_숫자표시여부" + Number, chkHumanRead.IsChecked.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_폰트설정" + Number, cmbFontName.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_폰트농도" + Number, cmbDensity.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_폰트크기" + Number, cmbFontSize.Text.ToString());
            GVar.ConfigPC.SetValue("바코드인쇄_역방향인쇄여부" + Number, chkReversePrn.IsChecked.ToString());
        }

        /// <summary>
        /// Loads the newly chosen preset's suffixed keys into the controls, each with the same
        /// default Window_Loaded uses. Edits made in the controls are replaced without being saved,
        /// and the preset number is not written here.
        /// </summary>
        private void cmbNumber_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // An empty RemovedItems marks a first selection rather than a change, for example one
            // made while loading; returning keeps the plain-key values already shown.
            if (e.RemovedItems.Count == 0)
                return;

            string Number;
            // SelectedIndex already points at the new item here, so the keys read below belong to
            // the newly selected preset.
            Number = cmbNumber.SelectedIndex.ToString();
            Number = "_" + Number;
            cmbPort.Text = GVar.ConfigPC.GetValue("바코드인쇄_통신포트" + Number, "COM1");
            if (GVar.ConfigPC.GetValue("바코드인쇄_첫장공란" + Number, false.ToString()) == false.ToString())
                chkFirstPagePass.IsChecked = false;
            else
                chkFirstPagePass.IsChecked = true;
            txtLabelW.Text = GVar.ConfigPC.GetValue("바코드인쇄_라벨폭" + Number, "40");
            txtLabelH.Text = GVar.ConfigPC.GetValue("바코드인쇄_라벨길이" + Number, "22");
            txtHt2.Text = GVar.ConfigPC.GetValue("바코드인쇄_라벨간격" + Number, "3");
            if (GVar.ConfigPC.GetValue("바코드인쇄_상하2부" + Number, false.ToString()) == false.ToString())
                chk2Pair.IsChecked = false;
            else
                chk2Pair.IsChecked = true;

            txtBlackH.Text = GVar.ConfigPC.GetValue("바코드인쇄_블랙라인높이" + Number, "0");
            txtBlackB.Text = GVar.ConfigPC.GetValue("바코드인쇄_블랙라인여백" + Number, "0");
            txtSingular.Text = GVar.ConfigPC.GetValue("바코드인쇄_다단설정" + Number, "1");
            txtSingularWidth.Text = GVar.ConfigPC.GetValue("바코드인쇄_한단폭" + Number, "0");

            if (GVar.ConfigPC.GetValue("바코드인쇄_관리코드인쇄여부" + Number, false.ToString()) == false.ToString())
                chkCode.IsChecked = false;
            else
                chkCode.IsChecked = true;
            txtCodeX.Text = GVar.ConfigPC.GetValue("바코드인쇄_관리코드X좌표" + Number, "1");
            txtCodeY.Text = GVar.ConfigPC.GetValue("바코드인쇄_관리코드Y좌표" + Number, "10");

            if (GVar.ConfigPC.GetValue("바코드인쇄_상품명인쇄여부" + Number, false.ToString()) == false.ToString())
                chkName.IsChecked = false;
            else
                chkName.IsChecked = true;
            txtNameX.Text = GVar.ConfigPC.GetValue("바코드인쇄_상품명X좌표" + Number, "1");
            txtNameY.Text = GVar.ConfigPC.GetValue("바코드인쇄_상품명Y좌표" + Number, "10");

            if (GVar.ConfigPC.GetValue("바코드인쇄_규격인쇄여부" + Number, false.ToString()) == false.ToString())
                chkNorm.IsChecked = false;
            else
                chkNorm.IsChecked = true;
            txtNormX.Text = GVar.ConfigPC.GetValue("바코드인쇄_규격X좌표" + Number, "1");
            txtNormY.Text = GVar.ConfigPC.GetValue("바코드인쇄_규격Y좌표" + Number, "10");

            if (GVar.ConfigPC.GetValue("바코드인쇄_단가인쇄여부" + Number, false.ToString()) == false.ToString())
                chkPrice.IsChecked = false;
            else
                chkPrice.IsChecked = true;
            txtPriceX.Text = GVar.ConfigPC.GetValue("바코드인쇄_단가X좌표" + Number, "1");
            txtPriceY.Text = GVar.ConfigPC.GetValue("바코드인쇄_단가Y좌표" + Number, "10");

            txtBarCodeX.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드X좌표" + Number, "1");
            txtBarCodeY.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드Y좌표" + Number, "15");
            txtBarCodeH.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드바높이" + Number, "6");
            cmbBarCodeW.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드바넓이" + Number, "1");

             // Rate and barcode type follow the same printer-type rules as Window_Loaded.
             // Visibility and enabling are left as load set them, and type 2 again ignores any
             // stored rate.
             if (Print_type == 1)
            {
                cmbRate.Text = GVar.ConfigPC.GetValue("바코드인쇄_통신속도" + Number, "9600");
                cmbBarType.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드종류" + Print_type.ToString() + Number, "128");
            }
            else if (Print_type == 2)
            {
                cmbRate.Text = "115200";
                cmbBarType.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드종류" + Print_type.ToString() + Number, "Code128");
            }
            else
            {
                cmbRate.Text = GVar.ConfigPC.GetValue("바코드인쇄_통신속도" + Number, "9600");
                cmbBarType.Text = GVar.ConfigPC.GetValue("바코드인쇄_바코드종류" + Print_type.ToString() + Number, "Code128");
            }
            if (GVar.ConfigPC.GetValue("바코드인쇄_숫자표시여부" + Number, false.ToString()) == false.ToString())
                chkHumanRead.IsChecked = false;
            else
                chkHumanRead.IsChecked = true;

            cmbFontName.Text = GVar.ConfigPC.GetValue("바코드인쇄_폰트설정" + Number, "K");
            cmbDensity.Text = GVar.ConfigPC.GetValue("바코드인쇄_폰트농도" + Number, "20");
            cmbFontSize.Text = GVar.ConfigPC.GetValue("바코드인쇄_폰트크기" + Number, "1");
            // The reverse-print flag follows the same rule as the other flags: only a stored
            // "False" clears it.
            if (GVar.ConfigPC.GetValue("바코드인쇄_역방향인쇄여부" + Number, false.ToString()) == false.ToString())
                chkReversePrn.IsChecked = false;
            else
                chkReversePrn.IsChecked = true;
        }

        /// <summary>
        /// Shows a message explaining black-line (eye-mark) label stock and the black-line margin
        /// setting, with the product name appended.
        /// </summary>
        private void btnBlack_Click(object sender, RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("블랙라인(아이마크)이란?\n\n라벨과 라벨사이에 경계를 인식하기 위한 검은색줄이 있는\n\n특수한 양식지를 말하며,\n\n일반 라벨지는 이설정이 필요없습니다.\n\n[블랙라인 여백]은 블랙라인 이후 절취선까지의 여백간격을 말합니다.\n\n통상적으로 절취선에 바로 블랙라인을 그리기 때문에 여백은 0입니다.\n\n※ 블랙라인 사용시 라벨의 길이는 절취선까지가 아니라,\n\n블랙라인까지 입니다.\n\n" + ApplicationDetails.ProductName, "");
        }

        /// <summary>
        /// 프린터에 따른 지원 바코드 종류를 설정
        /// </summary>
        private void Bacode_type_setting()
        {
            // Clearing first keeps the list to one printer type's entries if the method runs more
            // than once.
            cmbBarType.Items.Clear();

            if (Print_type == 1)
            {
                // Type 1 gets 21 short codes such as "128" and "EAN13+2"; "128" matches this
                // type's default in Window_Loaded and cmbNumber_SelectionChanged.
                cmbBarType.Items.Add("128");
                cmbBarType.Items.Add("128M");
                cmbBarType.Items.Add("25");
                cmbBarType.Items.Add("25C");
                cmbBarType.Items.Add("39");
                cmbBarType.Items.Add("39C");
                cmbBarType.Items.Add("93");
                cmbBarType.Items.Add("EAN13");
                cmbBarType.Items.Add("EAN13+2");
                cmbBarType.Items.Add("EAN13+5");
                cmbBarType.Items.Add("EAN8");
                cmbBarType.Items.Add("EAN8+2");
                cmbBarType.Items.Add("EAN8+5");
                cmbBarType.Items.Add("CODA");
                cmbBarType.Items.Add("POST");
                cmbBarType.Items.Add("UPCA");
                cmbBarType.Items.Add("UPCA+2");
                cmbBarType.Items.Add("UPCA+5");
                cmbBarType.Items.Add("UPCE");
                cmbBarType.Items.Add("UPCE+2");
                cmbBarType.Items.Add("UPCE+5");
            }
            else if (Print_type == 2)
            {
                // Type 2 gets eleven names in which "Code128" matches its default.
                cmbBarType.Items.Add("Code39");
                cmbBarType.Items.Add("Code128");
                cmbBarType.Items.Add("l2of5");
                cmbBarType.Items.Add("Codabar");
                cmbBarType.Items.Add("Code93");
                cmbBarType.Items.Add("UPC-A");
                cmbBarType.Items.Add("UPC-E");
                cmbBarType.Items.Add("EAN13");
                cmbBarType.Items.Add("EAN8");
                cmbBarType.Items.Add("EAN128");
                cmbBarType.Items.Add("UCC");
                
            }
            else
            {
                // Every other printer type gets the same eleven names as type 2, again with
                // "Code128" matching the default.
                cmbBarType.Items.Add("Code39");
                cmbBarType.Items.Add("Code128");
                cmbBarType.Items.Add("l2of5");
                cmbBarType.Items.Add("Codabar");
                cmbBarType.Items.Add("Code93");
                cmbBarType.Items.Add("UPC-A");
                cmbBarType.Items.Add("UPC-E");
                cmbBarType.Items.Add("EAN13");
                cmbBarType.Items.Add("EAN8");
                cmbBarType.Items.Add("EAN128");
                cmbBarType.Items.Add("UCC");
            }
        }
    }
}
