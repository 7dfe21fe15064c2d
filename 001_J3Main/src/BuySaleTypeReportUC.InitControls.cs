/*
 * Sets up the filter and option controls of a report screen that runs in either purchase or sales
 * mode, chosen by m_bizMode. InitControls runs the shared load step and then fills combo boxes
 * from database tables and fixed option lists. It restores saved selections and checkbox states
 * from m_cfgForm, sizes the image area and prepares the parameter objects for the find boxes.
 * FillComboSumType and FillComboOrderBy fill the aggregation and sort combos, restoring each
 * selected index from its own config key. Later steps read state set by earlier ones, so the order
 * of the calls matters.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;

using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjLib;

namespace J3Main
{
    /// <summary>
    /// BuySaleTypeReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BuySaleTypeReportUC : MdiChildCommon
    {
        /// <summary>
        /// Returns false as soon as LoadedCommon fails, leaving every control below unfilled;
        /// otherwise it runs each step and returns true. The order matters: cmbOffice must be
        /// filled before InitLoadPlace and m_parm_cust read its SelectedValue, and FillComboOrderBy
        /// must run before cmbGroupDetail.SelectedIndex is checked at the end.
        /// </summary>
        private bool InitControls()
        {
            if (LoadedCommon(m_cfgForm) == false)
                return false;

            InitSpread();

            // The project find box appears only when the project add-on is enabled; its parameters
            // use the login user's office code and a CCode of -1, and otherwise the panel is
            // collapsed.
            if (GVar.ConfigDB.AddonProjectManage == true)
            {
                m_parm = new ProjectFindWindow.Params("");
                m_parm.Ocode = GVar.LoginUser.OfficeCode;
                m_parm.CCode = -1;
                this.fbProject.Parms = m_parm;
                pnlFbProject.Visibility = Visibility.Visible;
            }
            else
            {
                pnlFbProject.Visibility = Visibility.Collapsed;
            }

            // The suffix starts with a space and is appended to each tab header, so a header "X"
            // becomes "X 매입" in BUY mode and "X 매출" in any other mode. Headers are appended to,
            // not replaced, so each call adds one more suffix.
            string gubun = (m_bizMode== BizMode.BUY) ? " 매입" : " 매출";

            foreach (TabItem tabItem in myTabCtrl.Items)
            {
                tabItem.Header = tabItem.Header + gubun;
            }

            // Both parameter objects are created here but completed further down, after the office
            // combo has a selection to copy.
            m_parm_cust = new CustomersFindWindow.Params("");
            m_parm_prod = new ProductFindWindow.Params("");

            // Product group and customer category combos restore a saved value from m_cfgForm with
            // a default of "-1". The office and storehouse combos preselect the login user's own
            // office and storehouse, and the storehouse list is limited to the login user's
            // office.
            FillComboBoxUtil.Fill(this.cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL);
            FillComboBoxUtil.Fill(this.cmbProductGroup1, ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), "상품그룹1", m_cfgForm.GetValue("유형별매출현황_상품그룹1", "-1"));
            FillComboBoxUtil.Fill(this.cmbProductGroup2, ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), "상품그룹2", m_cfgForm.GetValue("유형별매출현황_상품그룹2", "-1"));
            FillComboBoxUtil.Fill(this.cmbCustomerCategory, CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1", m_cfgForm.GetValue("유형별매출현황_분류1", "-1"));
            FillComboBoxUtil.Fill(this.cmbCustomerCategory2, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2", m_cfgForm.GetValue("유형별매출현황_분류2", "-1"));
            FillComboBoxUtil.Fill(this.cmbCustomerCategory3, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3", m_cfgForm.GetValue("유형별매출현황_분류3", "-1"));
            FillComboBoxUtil.Fill(this.cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            FillComboBoxUtil.Fill(this.cmbProductMaker, ProductCategoryGroupTable.GetFillComboBoxData("product_maker"), FillComboBoxUtil.TopItemType.ALL); 
            FillComboBoxUtil.Fill(this.cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode, ""), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            // Non-admins cannot change the office, so the office stays the login user's
            // preselected one, which is also the Ocode passed to the customer find box below.
            if (GVar.LoginUser.IsAdmin == false)
                this.cmbOffice.IsEnabled = false;

            var dataSource = new List<KeyValuePair<int, string>>();
            dataSource.Add(new KeyValuePair<int, string>(0, "담당:"));
            dataSource.Add(new KeyValuePair<int, string>(1, "실적:"));
            dataSource.Add(new KeyValuePair<int, string>(2, "처리:"));
            this.CmbUserType.ItemsSource = dataSource;
            // The saved index is read with int.Parse, so a stored value that is not numeric throws
            // FormatException here.
            this.CmbUserType.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_담당자구분", "0"));

            // Uses the office and storehouse selections just made, so this call must stay after
            // the combo fills above.
            InitLoadPlace(this.cmbOffice.SelectedValue, this.cmbStoreHouses.SelectedValue);

            //////////////////////////////////////////////////////////////////////////////////
            //검색관리
            var itemList = new System.Collections.ArrayList();
            // Each search item pairs a column reference, such as c.addr1, with the label the user
            // sees.
            itemList.Add(new SearchManageBox.SearchItem("c.addr1", "주소일반"));
            itemList.Add(new SearchManageBox.SearchItem("c.addr2", "주소상세"));
            itemList.Add(new SearchManageBox.SearchItem("sd.pname", "상품명"));
            itemList.Add(new SearchManageBox.SearchItem("sd.pnorm", "규격"));
            itemList.Add(new SearchManageBox.SearchItem("sd.remarks", "매출비고"));
            itemList.Add(new SearchManageBox.SearchItem("p.remarks", "상품비고"));
            itemList.Add(new SearchManageBox.SearchItem("p.code2", "관리코드"));
            // Index 2 makes the third item, sd.pname, the default search field, as the trailing
            // comment says.
            this.searchManageBox.Setting(itemList, 2, m_cfgForm); //3번째 검색항목을 기본으로 셋팅

            //////////////////////////////////////////////////////////////////////////////////
            var data_return = new List<KeyValuePair<int, string>>();
            data_return.Add(new KeyValuePair<int, string>(0, "반품포함"));
            data_return.Add(new KeyValuePair<int, string>(1, "반품제외"));
            data_return.Add(new KeyValuePair<int, string>(2, "반품만"));
            this.cmbReturn.ItemsSource = data_return;
            this.cmbReturn.SelectedIndex = 0;

            
            // This combo is filled only when it is already visible at this point; if it is
            // collapsed, it gets no items and no selection.
            if (this.cmbRecvPrn1.Visibility == Visibility.Visible)
            {
                var data_recvprn1 = new List<KeyValuePair<int, string>>();
                data_recvprn1.Add(new KeyValuePair<int, string>(0, "[명세표]"));
                data_recvprn1.Add(new KeyValuePair<int, string>(1, "미발행분"));
                data_recvprn1.Add(new KeyValuePair<int, string>(2, "발행분"));
                this.cmbRecvPrn1.ItemsSource = data_recvprn1;
                this.cmbRecvPrn1.SelectedIndex = 0;
            }

            // Index 0 of each of these lists is the bracketed heading entry, and it is selected by
            // default.
            var data_recvprn2 = new List<KeyValuePair<int, string>>();
            data_recvprn2.Add(new KeyValuePair<int, string>(0, "[계산서]"));
            data_recvprn2.Add(new KeyValuePair<int, string>(1, "미발행분"));
            data_recvprn2.Add(new KeyValuePair<int, string>(2, "발행분"));
            this.cmbRecvPrn2.ItemsSource = data_recvprn2;
            this.cmbRecvPrn2.SelectedIndex = 0;

            var data_prodvat = new List<KeyValuePair<int, string>>();
            data_prodvat.Add(new KeyValuePair<int, string>(0, "[과/면세품]"));
            data_prodvat.Add(new KeyValuePair<int, string>(1, "면세품만"));
            data_prodvat.Add(new KeyValuePair<int, string>(2, "과세품만"));
            this.cmbProdVat.ItemsSource = data_prodvat;
            this.cmbProdVat.SelectedIndex = 0;

            //////////////////////////////////////////////////////////////////////////////////
            FillComboSumType();
            FillComboOrderBy();

            // Comparison choices for the amount condition; the first, index 0, is selected by
            // default.
            var data2_amount = new List<KeyValuePair<int, string>>();
            data2_amount.Add(new KeyValuePair<int, string>(0, "미만"));
            data2_amount.Add(new KeyValuePair<int, string>(1, "이하"));
            data2_amount.Add(new KeyValuePair<int, string>(2, "초과"));
            data2_amount.Add(new KeyValuePair<int, string>(3, "이상"));
            this.cmbAmount.ItemsSource = data2_amount;
            this.cmbAmount.SelectedIndex = 0;

            //////////////////////////////////////////////////////////////////////////////////////////
            m_parm_cust.Ocode = int.Parse(this.cmbOffice.SelectedValue.ToString());
            m_parm_cust.BizMode = m_bizMode;
            m_parm_cust.IsAllowMultiSelect = true;
            fbCustomersBuy.Parms = m_parm_cust;

            m_parm_prod.IsAllowMultiSelect = true;
            fbProduct.Parms = m_parm_prod;

            // Each checkbox state is stored as text and read back with bool.Parse, with "False" as
            // the default when no value is saved.
            chkSubTotalHide.IsChecked = bool.Parse(m_cfgForm.GetValue("소계생략", false.ToString()));
            chkShowTel.IsChecked = bool.Parse(m_cfgForm.GetValue("거래처연락처보기", false.ToString()));
            chkShowZero.IsChecked = bool.Parse(m_cfgForm.GetValue("금액0만보기", false.ToString()));
            
            chkShowLoadplace.IsChecked = bool.Parse(m_cfgForm.GetValue("적재위치보기", false.ToString()));
            // IsChecked.Value cannot be null here because the line above always assigns it a
            // parsed bool.
            this.dataGrid2.Columns["loadplace"].Visible = chkShowLoadplace.IsChecked.Value;

            chkShowImage.IsChecked = bool.Parse(m_cfgForm.GetValue("이미지보기", false.ToString()));
            
            // With images off, the image row and both splitter rows get a height of 0. With images
            // on, they get heights of 125, 10 and 10. Each string is converted through m_glc and
            // cast to GridLength.
            if (chkShowImage.IsChecked == false)
            {
                this.cdf_image.Height = (GridLength)this.m_glc.ConvertFromString("0");
                this.cdf_Splitter1.Height = (GridLength)this.m_glc.ConvertFromString("0");
                this.cdf_Splitter2.Height = (GridLength)this.m_glc.ConvertFromString("0");
            }
            else
            {
                this.cdf_image.Height = (GridLength)this.m_glc.ConvertFromString("125");
                this.cdf_Splitter1.Height = (GridLength)this.m_glc.ConvertFromString("10");
                this.cdf_Splitter2.Height = (GridLength)this.m_glc.ConvertFromString("10");
            }

            chkTradeStop.IsChecked = bool.Parse(m_cfgForm.GetValue("거래중지숨김", false.ToString()));
            // The price radio button is always checked on load; unlike the checkboxes, it is not
            // restored from m_cfgForm.
            radioPrice.IsChecked = true;

            chkGroup.IsChecked = bool.Parse(m_cfgForm.GetValue("소분류집계", false.ToString()));
            // When the saved grouping option is on, dataGrid6 hides its unit and loadplace
            // columns; when it is off, both are shown again.
            if (chkGroup.IsChecked == true)
            {
                this.dataGrid6.Columns["unit"].Visible = false;
                this.dataGrid6.Columns["loadplace"].Visible = false;
            }
            else
            {
                this.dataGrid6.Columns["unit"].Visible = true;
                this.dataGrid6.Columns["loadplace"].Visible = true;
            }

            // cmbGroupDetail was filled and its saved index restored inside FillComboOrderBy.
            // Index 0 shows dataGrid8, and any other index shows dataGrid9, so exactly one of the
            // two grids is visible.
            if (cmbGroupDetail.SelectedIndex == 0)
            {
                this.dataGrid8.Visibility = Visibility.Visible; this.dataGrid9.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.dataGrid8.Visibility = Visibility.Collapsed; this.dataGrid9.Visibility = Visibility.Visible;
            }

            return true;
        }
         

        /// <summary>
        /// Each sort combo gets a two-entry list and restores its selected index from its own
        /// config key, with a default of "0".
        /// </summary>
        private void FillComboOrderBy()
        {
            var comboOrder = new List<KeyValuePair<int, string>>();
            comboOrder.Add(new KeyValuePair<int, string>(0, "거래처명순"));
            comboOrder.Add(new KeyValuePair<int, string>(1, "처리시간순"));

            this.cmbOrderBy1.ItemsSource = comboOrder;
            this.cmbOrderBy1.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_일자별정렬구분", "0"));

            var comboOrder2 = new List<KeyValuePair<int, string>>();
            comboOrder2.Add(new KeyValuePair<int, string>(0, "상품명순"));
            comboOrder2.Add(new KeyValuePair<int, string>(1, "상품코드순"));
            this.cmbOrderBy2.ItemsSource = comboOrder2;
            this.cmbOrderBy2.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_상품별정렬구분", "0"));

            var comboOrder3 = new List<KeyValuePair<int, string>>();
            comboOrder3.Add(new KeyValuePair<int, string>(0, "상호순"));
            comboOrder3.Add(new KeyValuePair<int, string>(1, "코드순"));
            this.cmbOrderBy3.ItemsSource = comboOrder3;
            this.cmbOrderBy3.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_업체별정렬구분", "0"));
            
            var comboOrder5 = new List<KeyValuePair<int, string>>();
            comboOrder5.Add(new KeyValuePair<int, string>(0, "이름순"));
            comboOrder5.Add(new KeyValuePair<int, string>(1, "코드순"));
            this.cmbOrderBy5.ItemsSource = comboOrder5;
            this.cmbOrderBy5.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_월별정렬구분", "0"));

            
            // The comboOrder5 list object becomes the ItemsSource of four combos. Each combo still
            // keeps its own SelectedIndex, restored from a separate key.
            this.cmbOrderBy8.ItemsSource = comboOrder5;
            this.cmbOrderBy8.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_지역/그룹별정렬구분", "0"));
            this.cmbOrderBy6.ItemsSource = comboOrder5;
            this.cmbOrderBy6.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_소분류별정렬구분", "0"));
            this.cmbOrderBy7.ItemsSource = comboOrder5;
            this.cmbOrderBy7.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_소분류/거래처별정렬구분", "0"));

            var comboOrder7 = new List<KeyValuePair<int, string>>();
            comboOrder7.Add(new KeyValuePair<int, string>(0, "지역/그룹별 매출집계"));
            comboOrder7.Add(new KeyValuePair<int, string>(1, "지역/그룹별 매출 상세 집계"));
            // This combo must be filled and its index restored before InitControls chooses between
            // dataGrid8 and dataGrid9.
            this.cmbGroupDetail.ItemsSource = comboOrder7;
            this.cmbGroupDetail.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_지역/그룹별집계구분", "0"));
        }

        /// <summary>
        /// Fills five aggregation combos with six, six, four, six and four entries. Each one
        /// restores its index from a separate config key with a default of "0", and a non-numeric
        /// stored value makes int.Parse throw.
        /// </summary>
        private void FillComboSumType()
        {
            var comboType = new List<KeyValuePair<int, string>>();
            comboType.Add(new KeyValuePair<int, string>(0, "상세내역"));
            comboType.Add(new KeyValuePair<int, string>(1, "업체별집계"));
            comboType.Add(new KeyValuePair<int, string>(2, "상품별집계"));
            comboType.Add(new KeyValuePair<int, string>(3, "업체/상품별집계"));
            comboType.Add(new KeyValuePair<int, string>(4, "상품/단가별집계"));
            comboType.Add(new KeyValuePair<int, string>(5, "업체/프로젝트별집계"));
            this.cmbSumType1.ItemsSource = comboType;
            this.cmbSumType1.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_일자별집계구분", "0"));

            var comboType2 = new List<KeyValuePair<int, string>>();
            comboType2.Add(new KeyValuePair<int, string>(0, "상품집계"));
            comboType2.Add(new KeyValuePair<int, string>(1, "상품/업체별"));
            comboType2.Add(new KeyValuePair<int, string>(2, "상품/일별"));
            comboType2.Add(new KeyValuePair<int, string>(3, "상품/월별"));
            comboType2.Add(new KeyValuePair<int, string>(4, "상품/단가별"));
            comboType2.Add(new KeyValuePair<int, string>(5, "상품/일자/단가별"));
            this.cmbSumType2.ItemsSource = comboType2;
            this.cmbSumType2.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_상품별집계구분", "0"));
            
            var comboType3 = new List<KeyValuePair<int, string>>();
            comboType3.Add(new KeyValuePair<int, string>(0, "업체별"));
            comboType3.Add(new KeyValuePair<int, string>(1, "업체/상품별"));
            comboType3.Add(new KeyValuePair<int, string>(2, "업체/일자별"));
            comboType3.Add(new KeyValuePair<int, string>(3, "업체/월별"));
            this.cmbSumType3.ItemsSource = comboType3;
            this.cmbSumType3.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_업체별집계구분", "0"));
            
            var comboType4 = new List<KeyValuePair<int, string>>();
            comboType4.Add(new KeyValuePair<int, string>(0, "집계"));
            comboType4.Add(new KeyValuePair<int, string>(1, "업체별"));
            comboType4.Add(new KeyValuePair<int, string>(2, "상품별"));
            comboType4.Add(new KeyValuePair<int, string>(3, "일자별"));
            comboType4.Add(new KeyValuePair<int, string>(4, "월별"));
            comboType4.Add(new KeyValuePair<int, string>(5, "업체/상품별"));

            this.cmbSumType4.ItemsSource = comboType4;
            this.cmbSumType4.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_담당별집계구분", "0"));

            var comboType5 = new List<KeyValuePair<int, string>>();
            comboType5.Add(new KeyValuePair<int, string>(0, "집계"));
            comboType5.Add(new KeyValuePair<int, string>(1, "담당별"));
            comboType5.Add(new KeyValuePair<int, string>(2, "업체별"));
            comboType5.Add(new KeyValuePair<int, string>(3, "상품별"));

            this.cmbSumType5.ItemsSource = comboType5;
            this.cmbSumType5.SelectedIndex = int.Parse(m_cfgForm.GetValue("유형별매출현황_월별집계구분", "0"));
        }
    }
}
