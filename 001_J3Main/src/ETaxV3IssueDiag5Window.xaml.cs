/*
 * Dialog for editing an amended electronic tax invoice held in a DataTable whose rows repeat the
 * same header columns (parties, dates, totals, type codes) and each add one item line. The
 * constructor stores the table and a correction kind ("01", "02", "03"). Window_Loaded arranges
 * labels and grid, fills the header controls from row 0 and accepts all rows, so later RowState
 * changes mark only edits made after loading. Grid edits recompute item amounts and the header
 * totals. Confirm copies the header controls into every row, checks the input, requires a
 * modification except for kind "03", stamps tax_type codes and runs two external validations
 * before returning DialogResult true.
 */
using MjLib;
using System;
using System.Windows;
using System.Data;
using J3Main;
using MjWpfControls;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.BaseClasses;

//======================================================================
// <정정세금계산서 작성> 2014-12-24
//======================================================================

namespace J3Main
{
    public partial class ETaxV3IssueDiag5Window : Window
    {
        /// <summary>
        /// Per-user settings looked up by this class's name; handed to the common load and close
        /// handlers.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout settings looked up with the form config's ID, so this must be created after
        /// m_cfgForm.
        /// </summary>
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Never assigned inside this class; whatever it holds is passed with the edited table to
        /// ETAX_V3_Data2_Validation on confirm.
        /// </summary>
        public DataTable m_dtTable_Back { get; set; }
        /// <summary>
        /// Header values are read from row 0 only, but AssignData writes them back to every row, so
        /// all rows keep identical header columns.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// True when row 0's amounts look VAT-inclusive, decided in RefreshSheet; picks which split
        /// CellValueChanged_Amount uses for taxable invoices.
        /// </summary>
        bool m_bVatType;
        /// <summary>
        /// Invoice type combo index as loaded, kept so btnSelect_Click can compare it with the
        /// current choice.
        /// </summary>
        int m_iETaxType;
        /// <summary>
        /// Kinds "01", "02" and "03" change the layout; "02" also zeroes amounts on load, and "03"
        /// enables adding and deleting rows, sign checks and confirming without edits.
        /// </summary>
        string m_sETaxType;

        /// <summary>
        /// Only stores the table and kind; controls are filled in Window_Loaded, after the visual
        /// tree exists.
        /// </summary>
        public ETaxV3IssueDiag5Window(DataTable _m_dtTable, string _sETaxType)
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            this.m_dtTable = _m_dtTable;
            this.m_sETaxType = _sETaxType;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common startup handling returns false the window closes before any layout or
            // data work.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }

            InitLoad();

            InitSpread();

            // The null check comes after InitLoad and InitSpread, so with no data the window still
            // shows its layout and stays open after the message.
            if (m_dtTable == null)
            {
                MessageBox.Show("데이터조회시 오류가 발생하였습니다!", "확인");
                return;
            }

            RefreshSheet();

            //입력화면 초기화
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                // Makes the filled state the baseline, so btnSelect_Click's RowState check sees
                // only changes made after loading.
                m_dtTable.Rows[i].AcceptChanges();
            }
        }

        /// <summary>
        /// Kind "01" leaves the txt_c_ fields editable and shows dck_bigo1; "02" makes them
        /// read-only and shows dck_bigo1; "03" makes them read-only, shows dck_bigo2 and a single
        /// notice label. Any other kind keeps the XAML defaults.
        /// </summary>
        private void InitLoad()
        {
            switch (m_sETaxType)
            {
                case "01"://기타
                    this.Title = "기재사항 착오 수정분 입력(수정전자세금계산서)";
                    lab_Title1.Content = "※ 여기서 수정한 내용은 매출전표에 자동반영되지 않기 때문에";
                    lab_Title2.Content = "   금액변동시 매출전표는 직접수정하셔야 합니다.";
                    lab_Title3.Content = "   당초 세금계산서 작성일을 기재하는 것이 원칙이며, 정정 사유 중 ";
                    lab_Title4.Content = "   작성일자를 잘못 기재한 경우만 올바른 작성일자로 수정 가능합니다.";

                    lab_Title1.Visibility = System.Windows.Visibility.Visible;
                    lab_Title2.Visibility = System.Windows.Visibility.Visible;
                    lab_Title3.Visibility = System.Windows.Visibility.Visible;
                    lab_Title4.Visibility = System.Windows.Visibility.Visible;
                    dck_bigo1.Visibility = System.Windows.Visibility.Visible;
                    dck_bigo2.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case "02":
                    this.Title = "공급가액 변동 수정분 입력(수정전자세금계산서)";
                    lab_Title1.Content = "※ 여기서 수정한 내용은 매출전표에 자동반영되지 않기 때문에";
                    lab_Title2.Content = "   금액변동시 매출전표는 직접수정하셔야 합니다.";
                    lab_Title3.Content = "※ 당초 발금한 금액의 증감이 발행한 경우에 사용하며 ";
                    lab_Title4.Content = "   증감시킬 금액에 대해 정(+) 또는 부(-)의 수정세금게산서가 발행합니다.";


                    lab_Title1.Visibility = System.Windows.Visibility.Visible;
                    lab_Title2.Visibility = System.Windows.Visibility.Visible;
                    lab_Title3.Visibility = System.Windows.Visibility.Visible;
                    lab_Title4.Visibility = System.Windows.Visibility.Visible;

                    txt_c_comp_sn.IsReadOnly = true;
                    txt_c_comp_name.IsReadOnly = true;
                    txt_c_ceo_name.IsReadOnly = true;
                    txt_c_sub_comp_sn.IsReadOnly = true;
                    txt_c_addr.IsReadOnly = true;
                    txt_c_biz_status.IsReadOnly = true;
                    txt_c_biz_item.IsReadOnly = true;

                    dck_bigo1.Visibility = System.Windows.Visibility.Visible;
                    dck_bigo2.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case "03":
                    this.Title = "재화환입 수정분 입력(수정전자세금계산서)";
                    lab_Title1.Content = "※ 반품된 금액만큼만 부(-)의 수정분(직접입력)을 발행합니다.";

                    lab_Title1.Visibility = System.Windows.Visibility.Visible;

                    txt_c_comp_sn.IsReadOnly = true;
                    txt_c_comp_name.IsReadOnly = true;
                    txt_c_ceo_name.IsReadOnly = true;
                    txt_c_sub_comp_sn.IsReadOnly = true;
                    txt_c_addr.IsReadOnly = true;
                    txt_c_biz_status.IsReadOnly = true;
                    txt_c_biz_item.IsReadOnly = true;
                    dck_bigo1.Visibility = System.Windows.Visibility.Hidden;
                    dck_bigo2.Visibility = System.Windows.Visibility.Visible;
                    break;

            }
        }

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this);

            // Quantity uses the configured quantity decimals; price, sup_amt and vat use the price
            // decimals.
            this.dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, true, false, true);
            this.dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            this.dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            this.dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum, true, false, true);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        void RefreshSheet()
        {
            // Row 0 is read without a count check, so the table must hold at least one row.
            DataRow drVat = m_dtTable.Rows[0];
            // Computed before the "02" zeroing below, where qty×price and sup_amt would both be 0.
            // Example: qty 2, price 11000, sup_amt 20000 gives 22000 ≠ 20000, so inclusive; price
            // 10000 gives 20000, so exclusive. The comparison of doubles is exact.
            bool bVatInclusive = double.Parse(drVat["qty"].ToString()) * double.Parse(drVat["price"].ToString()) != double.Parse(drVat["sup_amt"].ToString());
            // For a supply-value change, amounts and totals start at zero and AcceptChanges makes
            // those zeros the baseline, so only amounts the user then enters count as
            // modifications; qty is kept.
            if (this.m_sETaxType == "02")
            {
                for (int i = 0; i < m_dtTable.Rows.Count; i++)
                {
                    DataRow dtRow = m_dtTable.Rows[i];

                    dtRow["sup_amt_sum"] = Convert.ToDouble(0);
                    dtRow["vat_sum"] = Convert.ToDouble(0);
                    dtRow["price"] = Convert.ToDouble(0);
                    dtRow["sup_amt"] = Convert.ToDouble(0);
                    dtRow["vat"] = Convert.ToDouble(0);

                    dtRow.AcceptChanges();
                }
            }

            this.dataGrid1.ItemsSource = m_dtTable;

            DataRow dr = m_dtTable.Rows[0];
            txt_o_comp_sn.Text = dr["o_comp_sn"].ToString();
            txt_o_comp_name.Text = dr["o_comp_name"].ToString();
            txt_o_ceo_name.Text = dr["o_ceo_name"].ToString();
            txt_o_sub_comp_sn.Text = dr["o_sub_comp_sn"].ToString();
            txt_o_addr.Text = dr["o_addr"].ToString();
            txt_o_biz_status.Text = dr["o_biz_status"].ToString();
            txt_o_biz_item.Text = dr["o_biz_item"].ToString();

            txt_c_comp_sn.Text = dr["c_comp_sn"].ToString();
            txt_c_comp_name.Text = dr["c_comp_name"].ToString();
            txt_c_ceo_name.Text = dr["c_ceo_name"].ToString();
            txt_c_sub_comp_sn.Text = dr["c_sub_comp"].ToString();
            txt_c_addr.Text = dr["c_addr"].ToString();
            txt_c_biz_status.Text = dr["c_biz_status"].ToString();
            txt_c_biz_item.Text = dr["c_biz_item"].ToString();
            txt_c_tax_charge_email.Text = dr["c_tax_charge_email"].ToString();
            txt_c_tax_charge_email2.Text = dr["c_tax_charge_email2"].ToString();

            dtpwritedate.EditValue = GMod.ConvertToDateTime(dr["writedate"]);
            txt_sup_amt_sum.Text = dr["sup_amt_sum"].ToString();
            txt_vat_sum.Text = dr["vat_sum"].ToString();
            txt_remarks_m.Text = dr["remarks_m"].ToString();


            // Stored code "00" selects index 0, "01" index 1, "02" index 2; any other code leaves
            // the combo as it was, and m_iETaxType copies that index.
            if (dr["tax_type_real"].ToString() == "00")
            {
                this.cmbType.SelectedIndex = 0;
            }
            else if (dr["tax_type_real"].ToString() == "01")
            {
                this.cmbType.SelectedIndex = 1;
            }
            else if (dr["tax_type_real"].ToString() == "02")
            {
                this.cmbType.SelectedIndex = 2;
            }

            m_iETaxType = this.cmbType.SelectedIndex;

            string sreason = string.Empty;
            // Codes "01" to "06" are shown as reason text; an unknown code leaves the box empty.
            switch (dr["changereason"].ToString())
            {
                case "01": sreason = "기재사항 착오"; break;
                case "02": sreason = "공급가액 변동"; break;
                case "03": sreason = "재화환입"; break;
                case "04": sreason = "계약의 해제"; break;
                case "05": sreason = "내국신용장 개설"; break;
                case "06": sreason = "이중발행 정정"; break;
            }

            txt_changereason.Text = sreason;
            // Total is supply sum plus VAT sum, e.g. 20000 + 2000 = 22000.
            txt_sum_total.Text = (double.Parse(dr["sup_amt_sum"].ToString()) + double.Parse(dr["vat_sum"].ToString())).ToString();


            sreason = string.Empty;
            // "00" selects index 0 and "01" index 1; any other value leaves the combo unchanged.
            switch (dr["recved_yn"].ToString())
            {
                case "00": this.cmbrecved_yn.SelectedIndex = 0; break;
                case "01": this.cmbrecved_yn.SelectedIndex = 1; break;
            }


            m_bVatType = true;

            if (bVatInclusive)
            {
                m_bVatType = true;
            }
            else
            {
                m_bVatType = false;
            }

            // seq becomes the primary key, which btnAdd_Click numbers new rows by and btnDel_Click
            // deletes by.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "seq");
        }

        /// <summary>
        /// Steps run in order and each failing check returns with the dialog still open: type
        /// selected, type-change rule, header copy, item names, modification, tax_type stamp, then
        /// the two external validations.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            bool bCheckUpdate = false;

            // 계산서구분
            if (cmbType.SelectedIndex < 0)
            {
                MessageBox.Show("계산서 구분이 선택되지 않았습니다");
                return;
            }

            // A change of invoice type is accepted only between index 1 and index 2. Every
            // other change from the loaded type stops here.
            if (m_iETaxType != cmbType.SelectedIndex && (m_iETaxType == 0 || cmbType.SelectedIndex == 0))
            {
                //계산서유형변경 제한건
                MessageBox.Show("세금계산서 구분(면세, 과세)를 변경하여 수정계산서를 발행 할 수 없습니다.\n\n" +
                                                        "변경시 국세청에 접수되지 않으며 [ERR011]오류를 반송합니다.\n\n" +
                                                        "단, 세금계산서와 영세율 계산서 간에는 변경이 가능합니다.");
                return;
            }


            // Header controls are written into the rows before the modification check, so header
            // edits can reach RowState before it is examined.
            if (!AssignData()) return;

            //저환된 데이터의 유효성 검사
            if (!IsValidInPut()) return;

            // Kind "03" skips the check because rows from btnAdd_Click are accepted at once and
            // would not show as Modified.
            if (this.m_sETaxType != "03")
            {
                for (int i = 0; i < m_dtTable.Rows.Count; i++)
                {
                    if (m_dtTable.Rows[i].RowState == DataRowState.Modified)
                    {
                        bCheckUpdate = true;
                        break;
                    }
                }
            }
            else
            {
                bCheckUpdate = true;
            }

            if (!bCheckUpdate)
            {
                MessageBox.Show("수정된 내용이 없습니다.\n내용 수정후 확인을 클릭해 주십시오.", "확인");
                return;
            }

            // Index 0 writes "0401", index 1 "0201", index 2 "0202"; this runs after the
            // modification check, so the code alone never counts as an edit.
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                DataRow dr = m_dtTable.Rows[i];

                //계산서구분
                if (cmbType.SelectedIndex == 0)
                {
                    TableBase.ChangedAssign(dr, "tax_type", "0401");
                }
                else if (cmbType.SelectedIndex == 1)
                {
                    TableBase.ChangedAssign(dr, "tax_type", "0201");
                }
                else if (cmbType.SelectedIndex == 2)
                {
                    TableBase.ChangedAssign(dr, "tax_type", "0202");
                }
            }

            //세금계산서 데이터 유효성 검사 & 가감금액 검증
            if (ModETax_OpenNet.ETAX_V3_Data_Validation(m_dtTable) == false)
            {
                return;
            }

            if (ModETax_OpenNet.ETAX_V3_Data2_Validation(m_dtTable, m_dtTable_Back) == false)
            {
                return;
            }
            // For a window opened with ShowDialog, setting DialogResult closes it with this
            // result.
            this.DialogResult = true;
        }

        /// <summary>
        /// Writes the same header values into every row; it has no failing path and always returns
        /// true.
        /// </summary>
        bool AssignData()
        {
             for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                DataRow dr = m_dtTable.Rows[i];

                TableBase.ChangedAssign(dr, "c_tax_charge_email", txt_c_tax_charge_email.Text);
                TableBase.ChangedAssign(dr, "c_tax_charge_email2", txt_c_tax_charge_email2.Text);
                
                string sCNo = txt_c_comp_sn.Text;
                // Dashes are removed before storing, e.g. "123-45-67890" becomes "1234567890".
                sCNo = sCNo.Replace("-", "");
                TableBase.ChangedAssign(dr, "c_comp_sn", sCNo);
                TableBase.ChangedAssign(dr, "c_comp_name", txt_c_comp_name.Text);
                TableBase.ChangedAssign(dr, "c_ceo_name", txt_c_ceo_name.Text);
                TableBase.ChangedAssign(dr, "c_sub_comp", txt_c_sub_comp_sn.Text);
                TableBase.ChangedAssign(dr, "writedate", dtpwritedate.EditValue);

                TableBase.ChangedAssign(dr, "c_addr", txt_c_addr.Text);
                TableBase.ChangedAssign(dr, "c_biz_status", txt_c_biz_status.Text);
                TableBase.ChangedAssign(dr, "c_biz_item", txt_c_biz_item.Text);
                // The totals come from the controls, which Cal_SumAmount keeps in step with the
                // grid, so grid sums reach every row here.
                TableBase.ChangedAssign(dr, "sup_amt_sum", txt_sup_amt_sum.Value);
                TableBase.ChangedAssign(dr, "vat_sum", txt_vat_sum.Value);

                // Index 0 (tax-exempt) stores "00", 1 (taxable) "01", 2 (zero-rated) "02".
                if (cmbType.SelectedIndex == 0)
                {//면세
                    TableBase.ChangedAssign(dr, "tax_type_real", "00");
                }
                else if (cmbType.SelectedIndex == 1)
                {//과세
                    TableBase.ChangedAssign(dr, "tax_type_real", "01");
                }
                else if (cmbType.SelectedIndex == 2)
                {//영세
                    TableBase.ChangedAssign(dr, "tax_type_real", "02");
                }

                // Index 0 stores "00"; any other index, including -1 for no selection, stores
                // "01".
                if (cmbrecved_yn.SelectedIndex == 0)
                {//청구
                    TableBase.ChangedAssign(dr, "recved_yn", "00");
                }
                else
                {//영수
                    TableBase.ChangedAssign(dr, "recved_yn", "01");
                }

            }

            return true;
        }

        /// <summary>
        /// Only checks that every row has a non-empty pname; stops at the first empty one so a
        /// single message is shown.
        /// </summary>
        bool IsValidInPut()
        {

            bool IsValid = true;

            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                DataRow dr = m_dtTable.Rows[i];


                if (dr["pname"].ToString() == "")
                {
                    MessageBox.Show("품목명이 등록되지 않은 행이 있습니다.!\n확인하여 주십시오.", "확인");
                    IsValid = false;
                    break;
                }
            }

           
            return IsValid;
        }

        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {   
            // The grid row handle becomes a list index used directly on m_dtTable.Rows, so grid
            // order must match the table's row order.
            DataRow dr = m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)];

            if (e.OldValue == e.Value) return;

            switch (e.Column.Name)
            {
                case "col_pname":
                    break;

                    //01  계산서 상품별 수량칼럼 수정시
                    //계산서의 상품별 가, 부가세 합계
                case "col_qty":     //수량
                    // A quantity edit recalculates only when price is nonzero and the user answers
                    // Yes; No keeps the row's sup_amt and vat.
                    if (double.Parse(dr["price"].ToString()) != 0)
                    {
                        if (MessageBox.Show("공급가와 부가세를 자동계산하시겠습니까?"
                            , "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            CellValueChanged_Amount(dr);
                            Cal_SumAmount();
                        }
                    }

                    break;

                //02  계산서 상품별 단가 수정시
                //계산서의 상품별 가, 부가세 합계
                case "col_price":       //단가
                    // A price edit recalculates without asking, but only when qty is nonzero.
                    if(double.Parse(dr["qty"].ToString()) != 0)
                    {
                        CellValueChanged_Amount(dr);
                        Cal_SumAmount();
                    }
                    break;

                //04  계산서 전체에서 각 상품별 공급가액칼럼 수정시
                //계산서의 상품별 가, 부가세 합계
                case "col_sup_amt":     //공급가
                    // Direct edits of sup_amt keep the entered value and only refresh the totals.
                    Cal_SumAmount();
                    break;

                //04  계산서 전체에서 각 상품별 부가세칼럼 수정시
                //계산서의 상품별 가, 부가세 합계
                case "col_vat":     //부가세
                    // Direct edits of vat likewise keep the entered value and only refresh the
                    // totals.
                    Cal_SumAmount();
                    break;
            }
        }

        /// <summary>
        /// Splits qty×price of one row into sup_amt and vat; OptTaxRoundType 0 truncates, 1 rounds
        /// half away from zero, 2 takes the ceiling.
        /// </summary>
        void CellValueChanged_Amount(DataRow _dtRow)
        {
            double dAmt = 0;
            double dSupAmt = 0;
            double dVat = 0;
            double dQty = double.Parse(_dtRow["qty"].ToString());
            double dPrice = double.Parse(_dtRow["price"].ToString());

            int iTax =0;

            iTax = GVar.ConfigDB.OptTaxRoundType;

            // Math.Round without a mode rounds halves to even: 2.5 gives 2, 3.5 gives 4. A zero
            // result returns early and leaves sup_amt and vat untouched.
            dAmt = Math.Round(dQty * dPrice);

            if (dAmt == 0) return;

            // Indexes 0 and 2 take the whole amount as supply with VAT 0, whatever m_bVatType
            // says.
            if (cmbType.SelectedIndex == 0 || cmbType.SelectedIndex == 2)
            {
                //영세, 비과세
                dSupAmt = dAmt;
                dVat = 0;
                
            }
            else
            {
                //과세
                
                if (m_bVatType)  // 공급대가
                {
                    // VAT-inclusive: supply is amount/1.1 rounded to 5 decimals, then to whole
                    // units, and VAT takes the remainder so both add up to the amount. For 12345:
                    // 11222.72727 truncates to 11222 (VAT 1123), rounds to 11223 (VAT 1122), ceils
                    // to 11223 (VAT 1122).
                    if (iTax == 0)
                    {
                        dSupAmt = Math.Truncate(Math.Round(dAmt / 1.1, 5));
                        dVat = dAmt - dSupAmt;
                    }
                    else if (iTax == 1)
                    {
                        dSupAmt = Math.Round(Math.Round(dAmt / 1.1, 5), MidpointRounding.AwayFromZero);
                        dVat = dAmt - dSupAmt;
                    }
                    else if (iTax == 2)
                    {
                        dSupAmt = Math.Ceiling(Math.Round(dAmt / 1.1, 5));
                        dVat = dAmt - dSupAmt;
                    }
                }
                else
                { //공급가액
                    if (iTax == 0)
                    {
                        dSupAmt = dAmt;
                        // VAT-exclusive: VAT is 10% of the supply. Example with 12345: 1234.5
                        // becomes 1234 by truncating, 1235 by rounding and 1235 by ceiling. For a
                        // negative return amount of -12345 they give -1234, -1235 and -1234.
                        dVat = Math.Truncate(dSupAmt * 0.1);
                    }
                    else if (iTax == 1)
                    {
                        dSupAmt = dAmt;
                        dVat = Math.Round(dSupAmt * 0.1, MidpointRounding.AwayFromZero);
                    }
                    else if (iTax == 2)
                    {
                        dSupAmt = dAmt;
                        dVat = Math.Ceiling(dSupAmt * 0.1);
                    }
                }
            }

            // An OptTaxRoundType outside 0 to 2 leaves both values at 0 for taxable rows, and
            // those zeros are written here.
            _dtRow["sup_amt"] = dSupAmt;
            _dtRow["vat"] = dVat;
        }

        /// <summary>
        /// Sums over all rows, e.g. sup_amt 10000 and 5000 with vat 1000 and 500 gives 15000, 1500
        /// and a total of 16500.
        /// </summary>
        void Cal_SumAmount()
        {
            txt_sup_amt_sum.Text = m_dtTable.Compute("Sum(sup_amt)","").ToString();
            txt_vat_sum.Text = m_dtTable.Compute("Sum(vat)", "").ToString();
            txt_sum_total.Text = (double.Parse(txt_sup_amt_sum.Text.ToString()) + double.Parse(txt_vat_sum.Text.ToString())).ToString();  
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a negative result and no row checks.
            this.DialogResult = false;
        }

        private void dtpwritedate_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // A cleared date becomes 1900-01-01, so writedate never receives null from the picker.
            if (dtpwritedate.EditValue == null)
            {
                dtpwritedate.EditValue = new System.DateTime(1900, 1, 1);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Rows can be added only for kind "03".
            if (m_sETaxType != "03")
            {
                return;
            }

            int row_cnt = m_dtTable.Rows.Count;

            // Header columns are copied from row 0 so the new row matches every other row.
            DataRow drFirst = m_dtTable.Rows[0];
            DataRow dr = m_dtTable.NewRow();

            dr["midx"] = drFirst["midx"];
            dr["pubcode"] = drFirst["pubcode"];
            dr["writedate"] = drFirst["writedate"];
            dr["changereason"] = drFirst["changereason"];
            dr["changebillappv"] = drFirst["changebillappv"];
            dr["changebilldate"] = drFirst["changebilldate"];
            dr["tax_type"] = drFirst["tax_type"];
            dr["tax_type_real"] = drFirst["tax_type_real"];
            dr["recved_yn"] = drFirst["recved_yn"];
            dr["remarks_m"] = drFirst["remarks_m"];
            dr["sup_amt_sum"] = drFirst["sup_amt_sum"];
            dr["vat_sum"] = drFirst["vat_sum"];
            dr["apptaxcode"] = drFirst["apptaxcode"];
            dr["changereason"] = drFirst["changereason"];
            dr["o_comp_sn"] = drFirst["o_comp_sn"];
            dr["o_sub_comp_sn"] = drFirst["o_sub_comp_sn"];
            dr["o_ceo_name"] = drFirst["o_ceo_name"];
            dr["o_comp_name"] = drFirst["o_comp_name"];
            dr["o_biz_status"] = drFirst["o_biz_status"];
            dr["o_biz_item"] = drFirst["o_biz_item"];
            dr["o_addr"] = drFirst["o_addr"];
            dr["o_tax_charge_name"] = drFirst["o_tax_charge_name"];
            dr["o_tax_charge_hpno"] = drFirst["o_tax_charge_hpno"];
            dr["o_tax_charge_email"] = drFirst["o_tax_charge_email"];
            dr["c_comp_sn"] = drFirst["c_comp_sn"];
            dr["c_sub_comp"] = drFirst["c_sub_comp"];
            dr["c_ceo_name"] = drFirst["c_ceo_name"];
            dr["c_comp_name"] = drFirst["c_comp_name"];
            dr["c_biz_status"] = drFirst["c_biz_status"];
            dr["c_biz_item"] = drFirst["c_biz_item"].ToString();
            dr["c_addr"] = drFirst["c_addr"];
            dr["c_tax_charge_name"] = drFirst["c_tax_charge_name"];
            dr["c_tax_charge_hpno"] = drFirst["c_tax_charge_hpno"];
            dr["c_tax_charge_email"] = drFirst["c_tax_charge_email"];
            dr["c_tax_charge_name2"] = drFirst["c_tax_charge_name2"];
            dr["c_tax_charge_hpno2"] = drFirst["c_tax_charge_hpno2"];
            dr["c_tax_charge_email2"] = drFirst["c_tax_charge_email2"];

            // With three rows numbered 1 to 3 the new row gets seq 4, which must stay unique as
            // the primary key.
            dr["seq"] = row_cnt + 1;
            dr["dealdate"] = drFirst["dealdate"];
            dr["pname"] = "";
            dr["pnorm"] = "";
            dr["unit"] = "";
            dr["qty"] = 0;
            dr["price"] = 0;
            dr["sup_amt"] = 0;
            dr["vat"] = 0;
            dr["remarks_d"] = "";

            m_dtTable.Rows.Add(dr);
            // The new row is accepted at once, so its state is Unchanged until edited.
            dr.AcceptChanges();
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Rows can be deleted only for kind "03", and at least one row always remains.
            if (m_sETaxType != "03")
            {
                return;
            }


            if (m_dtTable.Rows.Count == 1)
            {
                MessageBox.Show("더이상 행을 삭제 할 수 없습니다.", "확인");
                return;
            }

            // The seq of the last row in the collection is passed to GVar.Db.DataRowDelete.
            int iSeq = int.Parse(m_dtTable.Rows[m_dtTable.Rows.Count - 1]["seq"].ToString());

            GVar.Db.DataRowDelete(m_dtTable, iSeq);
        }

        private void GridColumn_Validate(object sender, GridCellValidationEventArgs e)
        {
            bool bValid = true;

            // Null becomes empty text, and empty text passes every numeric check below.
            string text = (e.Value == null) ? string.Empty : e.Value.ToString();

            switch (e.Column.FieldName)
            {
                case "dealdate":
                    if (text == "")
                    {
                        MessageBox.Show("월일에 공백을 입력 할 수 없습니다.", "확인");
                        bValid = false;
                    }
                    break;
                    //품목명(pname)                                
                case "pname":
                    if (text == "")
                    {
                        MessageBox.Show("품목/규격에 공백을 입력 할 수 없습니다.", "확인");
                        bValid = false;
                    }
                    break;

                case "qty":

                    // For returns, qty, sup_amt and vat must be zero or negative and price zero or
                    // positive, e.g. qty -2 at price 5000 gives -10000.
                    if (m_sETaxType == "03")
                    {
                        if(text != "" && double.Parse(text) > 0)
                        {
                            MessageBox.Show("수량은 (-) 수량만 가능합니다.", "확인");
                            bValid = false;
                        }
                        
                    }

                    break;

                case "price":

                    if (m_sETaxType == "03")
                    {
                        if (text != "" && double.Parse(text) < 0)
                        {
                            MessageBox.Show("단가는 (+) 금액만 가능합니다.", "확인");
                            bValid = false;
                        }

                    }

                    break;

                case "sup_amt":

                    if (m_sETaxType == "03")
                    {
                        if (text != "" && double.Parse(text) > 0)
                        {
                            MessageBox.Show("공급가액은 (-) 금액만 가능합니다.", "확인");
                            bValid = false;
                        }

                    }

                    break;

                case "vat":

                    if (m_sETaxType == "03")
                    {
                        if (text != "" && double.Parse(text) > 0)
                        {
                            MessageBox.Show("부가세는 (-) 금액만 가능합니다.", "확인");
                            bValid = false;
                        }

                    }

                    break;

            }

           
            // On failure the grid's HideEditor is called, and StayCurrentCell too when Enter was
            // pressed.
            if(!bValid)
            {
                dataGrid1.View.HideEditor();
                if (dataGrid1.IsEnterKeyPressed)
                    dataGrid1.StayCurrentCell(e);
            }
        }
    }
}
