#region

using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjLib;
using Microsoft.Win32;
using MjWpfForms.ZipCode;
using PdfSharp.Pdf;

#endregion

namespace J3Main
{
    public partial class BuySaleTypeReportUC : MdiChildCommon
    {
        /// <summary>
        /// 사업장을 선택함에 따라 창고 선택 변경, 창고 선택에 따라 적재위치 바인딩
        /// </summary>
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            // 선택된 이전의 사업장이 사용하던 ItemsSource를 해제 하기 위누
            dataGrid1.ItemsSource = null;

            // 창고 바인딩
            int ocode = Int32.Parse(cmbOffice.SelectedValue.ToString());
            // The storehouse list gets an "all" entry on top and starts on the logged-in user's
            // storehouse.
            FillComboBoxUtil.Fill(cmbStoreHouses, DbObject.StoreHousesTable.GetFillComboBoxData(ocode, ""), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            // 선택된 사업장에 적재위치 바인딩
            InitLoadPlace(cmbOffice.SelectedValue, cmbStoreHouses.SelectedValue);
            
            // Parse throws if no office is selected or the value is not numeric. Parms is assigned
            // again after the change so the customer finder uses the new office.
            m_parm_cust.Ocode = Int32.Parse(cmbOffice.SelectedValue.ToString());
            fbCustomersBuy.Parms = m_parm_cust;
        }

        /// <summary>
        /// 창고를 선택함에 따라 적재 위치 바인딩
        /// </summary>
        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            // 선택된 이전의 창고가 사용하던 ItemsSource를 해제 하기 위누
            dataGrid1.ItemsSource = null;

            // 선택된 창고에 적재위치 바인딩
            InitLoadPlace(cmbOffice.SelectedValue, cmbStoreHouses.SelectedValue);
        }

        

        /// <summary>
        /// 적재위치를 선택에 따라 적재 위치 바인딩
        /// </summary>
        private void cmbLoadPlace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;
        }

        /// <summary>
        /// 폼이 겍체화된 후 처음으로 보여질 때 초기값 바인딩
        /// </summary>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            //권한체크
            if (GVar.Auth.CheckAuth(this.GetType().Name, m_bizMode.ToString(),
                    DbObject.AuthorityType.VIEW_OR_USE, false, true) == false)
            {
                // A failed authority check closes the form and returns before any refresh query or
                // focus change.
                Close();
                return;
            }

            // In refresh mode the office is selected before the query is clicked. Setting
            // SelectedValue runs cmbOffice_SelectionChanged, which rebinds storehouses and
            // customer parameters first. The flag is cleared so this automatic query runs once.
            if (m_bRefresh)
            {
                cmbOffice.SelectedValue = m_ocode;
                ControlsUtil.PerformClick(btnQuery);
                m_bRefresh = false;
            }

            dtpDate.Focus();

        }

        /// <summary>
        /// Customer Find 에 문제가 없을 경우 조건인 Project 로 이어 주는
        /// </summary>
        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            // Any customer lookup clears the project, so a project picked for an earlier customer
            // never stays selected.
            if (succ)
            {
                if (m_parm != null)
                {
                    fbProject.ClearTextAndCode();
                    // Parse throws if the found code is empty or not numeric.
                    m_parm.CCode = int.Parse(fbCustomersBuy.Code);
                    fbProject.Parms = m_parm;
                }
            }
            else
            {
                if (m_parm != null)
                {
                    fbProject.ClearTextAndCode();
                    // After a failed lookup, -1 is kept as the customer code so the project finder
                    // matches no customer's projects.
                    m_parm.CCode = -1; //프로젝트 매칭 거래처 정보 맞지 않는 상태로.
                    fbProject.Parms = m_parm;
                }
            }
        }

        /// <summary>
        /// 거래처 담당자 구분 선택에 따라 사용자 컨트롤의 데이터를 새로고침
        /// </summary>
        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            m_cfgForm.SetValue("유형별매출현황_담당자구분", CmbUserType.SelectedIndex.ToString());

            dataGrid1.ItemsSource = null;
            // With no employee chosen the grid is only cleared. With one chosen the query runs
            // again at once.
            if (fbEmployees.Code != string.Empty)
                ControlsUtil.PerformClick(btnQuery); //조건거래처이 존재하지 않으면 무조건 출력 X :: 역으로 거래처를 검색하는 것으로.             
        }

        /// <summary>
        /// 실적 담당자 변경에 따른 이벤트 처리
        /// </summary>
        private void fbEmployees_AfterFind(object sender, bool succ)
        {

        }

        /// <summary>
        /// 도움말 버튼을 선택 시 검색 로직에 대한 도움말 제공
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("※사업장, 거래처, 담당자, 검색은 거래처에 대한 검색 조건이며\n\n" +
                "  기간, 실적담당자, 상품분류, 상품명은 매출에 대한 검색 조건입니다.\n\n" +
                "  매출에 대한 검색 조건의 역으로 거래처가 검색되는 화면이므로\n\n  착오 없으시기 바랍니다.\n\n" +
                "\nex) 1월 1일부터 1월 15일까지 상품명(테스트)로 검색 시\n\n해당기간에 상품명(테스트)의 매출이 없는 거래처가 검색됩니다.", ApplicationDetails.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }

        /// <summary>
        /// 담당자 구분 및 분류별 검색인자의 값이 변경될 시 재 검색하도록 초기화
        /// </summary>
        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            // With no selection the key is rewritten with its own stored value, or "-1" if it was
            // never set. The saved choice therefore survives a null selection.
            if (cmbCustomerCategory.SelectedValue != null)
                m_cfgForm.SetValue("유형별매출현황_분류1", cmbCustomerCategory.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("유형별매출현황_분류1", m_cfgForm.GetValue("유형별매출현황_분류1", "-1"));

            // Category changes only clear the grid, so old rows never show under new filters. The
            // user must query again.
            dataGrid1.ItemsSource = null;

        }

        /// <summary>
        /// 담당자 구분 및 분류별 검색인자의 값이 변경될 시 재 검색하도록 초기화
        /// </summary>
        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            if (cmbCustomerCategory2.SelectedValue != null)
                m_cfgForm.SetValue("유형별매출현황_분류2", cmbCustomerCategory2.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("유형별매출현황_분류2", m_cfgForm.GetValue("유형별매출현황_분류2", "-1"));

            dataGrid1.ItemsSource = null;

        }

        /// <summary>
        /// 담당자 구분 및 분류별 검색인자의 값이 변경될 시 재 검색하도록 초기화
        /// </summary>
        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            if (cmbCustomerCategory3.SelectedValue != null)
                m_cfgForm.SetValue("유형별매출현황_분류3", cmbCustomerCategory3.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("유형별매출현황_분류3", m_cfgForm.GetValue("유형별매출현황_분류3", "-1"));

            dataGrid1.ItemsSource = null;
        }

        /// <summary>
        /// 상품 분류를 선택시 데이터 변경 1부터
        /// </summary>
        private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            // Same rule as the customer categories: a null selection keeps the saved group, or
            // "-1" if none.
            if (cmbProductGroup1.SelectedValue != null)
                m_cfgForm.SetValue("유형별매출현황_상품그룹1", cmbProductGroup1.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("유형별매출현황_상품그룹1", m_cfgForm.GetValue("유형별매출현황_상품그룹1", "-1"));
            

            dataGrid1.ItemsSource = null;
        }

        /// <summary>
        /// 상품 분류를 선택시 데이터 변경 2부터
        /// </summary>
        private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            if (cmbProductGroup2.SelectedValue != null)
                m_cfgForm.SetValue("유형별매출현황_상품그룹2", cmbProductGroup2.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("유형별매출현황_상품그룹2", m_cfgForm.GetValue("유형별매출현황_상품그룹2", "-1"));
            

            dataGrid1.ItemsSource = null;
        }

        /// <summary>
        /// 환입의 여부가 변경되면 다시 쿼리 수행
        /// </summary>
        private void cmbReturn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            // Return, ship-to range and VAT filters query again at once. Category, brand and
            // product-group filters only clear the grid.
            ControlsUtil.PerformClick(btnQuery);
        }
       

        /// <summary>
        /// 출고처 범위 선택 변경에 따르 데이터 변경 
        /// </summary>
        private void cmbRecvPrn1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            ControlsUtil.PerformClick(btnQuery); 
        }

        /// <summary>
        /// 출고처 범위 선택 변경에 따르 데이터 변경 
        /// </summary>
        private void cmbRecvPrn2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            ControlsUtil.PerformClick(btnQuery); 
        }

        /// <summary>
        /// Vat별 검색 쿼리 다시 수행 
        /// </summary>
        private void cmbProdVat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// 브랜드를 선택 검색 결과를 초기화, 실제 검색은 거래처 검색을 수행해야 된다.
        /// </summary>
        private void cmbProductMaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            dataGrid1.ItemsSource = null;
        }

        /// <summary>
        /// 소분류로 그룹화
        /// </summary>
        private void chkGroup_Click(object sender, RoutedEventArgs e)
        {
            // Grouping by small category hides the unit and load-place columns of dataGrid6. The
            // state is saved as "True" or "False" and the query reruns.
            if (chkGroup.IsChecked == true)
            {
                dataGrid6.Columns["unit"].Visible = false;
                dataGrid6.Columns["loadplace"].Visible = false;
            }

            else
            {
                dataGrid6.Columns["unit"].Visible = true;
                dataGrid6.Columns["loadplace"].Visible = true;
            }

            m_cfgForm.SetValue("소분류집계", chkGroup.IsChecked.ToString());
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// 검색의 집계 구분에 따른 기능 수행
        /// </summary>
        private void cmbSumType1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Headers are set before the initialization guard so they are also correct when the
            // form first loads. Index 5 is the grouping whose rows can be projects as well as
            // customers, so both headers name both.
            if(cmbSumType1.SelectedIndex == 5)
            {
                dataGrid1.Columns["comp_alias"].Header = "약칭/프로젝트";
                dataGrid1.Columns["comp_name"].Header = "거래처/프로젝트";
            }

            else
            {
                dataGrid1.Columns["comp_alias"].Header = "약칭";
                dataGrid1.Columns["comp_name"].Header = "거래처";
            }

            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            // Only index 0, the detailed daily list, keeps date, address and phone columns. Other
            // groupings also remove them from the column chooser and printing, so a user cannot
            // bring back columns that have no value there.
            if (cmbSumType1.SelectedIndex == 0)
            {
                dataGrid1.Columns["dealtime"].Visible = true;
                dataGrid1.Columns["dealtime"].ShowInColumnChooser = true;
                dataGrid1.Columns["dealtime"].AllowPrinting = true;
                dataGrid1.Columns["addr"].Visible = true;
                dataGrid1.Columns["addr"].ShowInColumnChooser = true;
                dataGrid1.Columns["addr"].AllowPrinting = true;
                dataGrid1.Columns["hpno"].Visible = true;
                dataGrid1.Columns["hpno"].ShowInColumnChooser = true;
                dataGrid1.Columns["hpno"].AllowPrinting = true;
                dataGrid1.Columns["telno"].Visible = true;
                dataGrid1.Columns["telno"].ShowInColumnChooser = true;
                dataGrid1.Columns["telno"].AllowPrinting = true;

                // IsVisible is also false while an ancestor is hidden, so Visibility is set
                // whenever IsVisible is false, not only when it was collapsed here.
                if (OrderByDockPanel.IsVisible == false)
                {
                    OrderByDockPanel.Visibility = Visibility.Visible;
                }
                if (chkShowTel.IsVisible == false)
                {
                    chkShowTel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                dataGrid1.Columns["dealtime"].Visible = false;
                dataGrid1.Columns["dealtime"].ShowInColumnChooser = false;
                dataGrid1.Columns["dealtime"].AllowPrinting = false;
                dataGrid1.Columns["addr"].Visible = false;
                dataGrid1.Columns["addr"].ShowInColumnChooser = false;
                dataGrid1.Columns["addr"].AllowPrinting = false;
                dataGrid1.Columns["hpno"].Visible = false;
                dataGrid1.Columns["hpno"].ShowInColumnChooser = false;
                dataGrid1.Columns["hpno"].AllowPrinting = false;
                dataGrid1.Columns["telno"].Visible = false;
                dataGrid1.Columns["telno"].ShowInColumnChooser = false;
                dataGrid1.Columns["telno"].AllowPrinting = false;
                OrderByDockPanel.Visibility = Visibility.Collapsed;
                chkShowTel.Visibility = Visibility.Collapsed;
            }
            
            // The index is saved as a string, so the combo's item order must stay fixed for saved
            // settings to mean the same grouping.
            m_cfgForm.SetValue("유형별매출현황_일자별집계구분", cmbSumType1.SelectedIndex.ToString());
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        ///순위별(정렬구분을 위한) 검색
        /// </summary>
        private void cmbOrderBy1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 폼 초기화시 발생하는 Event 통과
            if (e.RemovedItems.Count == 0) return;

            m_cfgForm.SetValue("유형별매출현황_일자별정렬구분", cmbOrderBy1.SelectedIndex.ToString());
            ControlsUtil.PerformClick(btnQuery);    
        }

        /// <summary>
        /// 소계(소계 개념 자료에 대한) 데이터 보기 여부
        /// </summary>
        private void chkSubTotalHide_Click(object sender, RoutedEventArgs e)
        {
            // The setting is saved and the query rerun only when results are already loaded. With
            // an empty grid the check state changes but is not saved.
            CheckBox cb = sender as CheckBox;
            if (dataGrid1.ItemsSource != null && cb != null)
            {
                m_cfgForm.SetValue("소계생략", chkSubTotalHide.IsChecked.ToString());
                ControlsUtil.PerformClick(btnQuery);
            }
        }

        /// <summary>
        /// This only saves the setting. Columns and results are not changed here.
        /// </summary>
        private void chkShowTel_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("거래처연락처보기", chkShowTel.IsChecked.ToString());
        }

        private void chkShowZero_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            m_cfgForm.SetValue("금액0만보기", (cb != null ? cb.IsChecked : chkShowTel.IsChecked).ToString());
        }

        private void btnNewPage_Click(object sender, RoutedEventArgs e)
        {
            // A new instance with the same buy or sale mode opens with its own filters, leaving
            // this one as it is.
            var userControl = new BuySaleTypeReportUC(m_bizMode);
            MainWindow mainWnd = (MainWindow)Application.Current.MainWindow;
            mainWnd.MdiChildShow(userControl, true);
        }

        private void myTabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.RemovedItems.Count == 0) return;

            // Titles follow tab order 0 to 7, so reordering tabs means updating these cases. Any
            // other index keeps the current title. Tab 7's title also depends on cmbGroupDetail.
            string strBizMode = m_bizMode == BizMode.BUY ? "매입현황" : "매출현황";
            switch (myTabCtrl.SelectedIndex)
            {
                case 0:
                    Title = "일자별 " + strBizMode;
                    break;
                case 1:
                    Title = "상품별 " + strBizMode;
                    break;
                case 2:
                    Title = "업체별 " + strBizMode;
                    break;
                case 3:
                    Title = "담당별 " + strBizMode;
                    break;
                case 4:
                    Title = "월별 " + strBizMode;
                    break;
                case 5:
                    Title = "소분류별 " + strBizMode;
                    break;
                case 6:
                    Title = "소분류/거래처별 " + strBizMode;
                    break;
                case 7:
                    Title =  cmbGroupDetail.SelectedIndex == 0 ? "지역/그룹별 " + strBizMode : "지역/그룹별 상세 " + strBizMode;
                    break;
            }
        }

        private void chkShowLoadplace_Click(object sender, RoutedEventArgs e)
        {
            //이전에 선택된 데이터 및 현재 갖고 있는 데이터가 유지될 수 있도록 수정(체크만 한 이후에도 다시 갱신하지 않아도 변경되도록)
            m_cfgForm.SetValue("적재위치보기", chkShowLoadplace.IsChecked.ToString());
            // The column is toggled on the loaded grid without a new query, so the current rows
            // and selection stay.
            dataGrid2.Columns["loadplace"].Visible = chkShowLoadplace.IsChecked.Value;
        }

        /// <summary>
        /// A Function For Using to Expand Image Event
        /// </summary>
        private void img1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An empty slot has no source, so clicking it opens nothing.
            if (img1.Source == null) return;
            Image_expand(img1.Source.ToString());

        }

        private void img2_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (img2.Source == null) return;
            Image_expand(img2.Source.ToString());

        }

        private void img3_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (img3.Source == null) return;
            Image_expand(img3.Source.ToString());

        }

        private void img4_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (img4.Source == null) return;
            Image_expand(img4.Source.ToString());

        }

        private void img5_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (img5.Source == null) return;
            Image_expand(img5.Source.ToString());

        }

        private void img6_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (img6.Source == null) return;
            Image_expand(img6.Source.ToString());
        }

        private void Image_expand(string _path)
        {
            // The source's URI string goes to the shell, which opens it with the associated
            // program. Start throws if no program is associated or the target does not exist.
            System.Diagnostics.Process.Start(_path);
        }

        /// <summary>
        /// Checkbox status by One's Dominant
        /// 이미지 보기 선택하면 인터페이스 화면 배치 변경
        /// </summary>
        private void chkShowImage_Click(object sender, RoutedEventArgs e)
        {
            // The setting is saved before the layout changes, so it stays recorded even if
            // resizing fails.
            m_cfgForm.SetValue("이미지보기", chkShowImage.IsChecked.ToString());
            if (chkShowImage.IsChecked == false)
            {
                // Hiding sets the image row and both splitter rows to 0 but keeps the row
                // definitions. Showing restores 125 + 10 + 10 = 145 pixels.
                cdf_image.Height = (GridLength)m_glc.ConvertFromString("0");
                cdf_Splitter1.Height = (GridLength)m_glc.ConvertFromString("0");
                cdf_Splitter2.Height = (GridLength)m_glc.ConvertFromString("0");
            }
            else
            {
                cdf_image.Height = (GridLength)m_glc.ConvertFromString("125");
                cdf_Splitter1.Height = (GridLength)m_glc.ConvertFromString("10");
                cdf_Splitter2.Height = (GridLength)m_glc.ConvertFromString("10");
            }
        }

        /// <summary>
        /// Program description : 검색되며 받아오는 이미지가 이미지 출력이 불가능하게 되지 않게 Check 를 추가하여 Error 를 방지
        /// </summary>
        private void dataGrid2_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // A change that arrives without a routed event is ignored, and the images stay as they
            // were.
            if (e.RoutedEvent == null) return;

            // NewItem is null when no row is current. Then all six slots are cleared.
            var row = (DataRowView)e.NewItem;
            // Each of pic1 to pic6 is handled on its own. An empty value clears that slot so an
            // earlier row's picture does not remain. A DBNull value gives an empty string here and
            // is also cleared.
            if (row != null && (row.Row["pic1"].ToString() != ""))
            {
                Image_Fresh(img1, row.Row["pic1"].ToString());
            }
            else
            {
                img1.Source = null;

            }
            if (row != null && row.Row["pic2"].ToString() != "")
            {
                Image_Fresh(img2, row.Row["pic2"].ToString());
            }
            else
            {
                img2.Source = null;

            }
            if (row != null && row.Row["pic3"].ToString() != "")
            {
                Image_Fresh(img3, row.Row["pic3"].ToString());
            }
            else
            {
                img3.Source = null;

            }
            if (row != null && row.Row["pic4"].ToString() != "")
            {
                Image_Fresh(img4, row.Row["pic4"].ToString());
            }
            else
            {
                img4.Source = null;

            }
            if (row != null && row.Row["pic5"].ToString() != "")
            {
                Image_Fresh(img5, row.Row["pic5"].ToString());
            }
            else
            {
                img5.Source = null;

            }
            if (row != null && row.Row["pic6"].ToString() != "")
            {
                Image_Fresh(img6, row.Row["pic6"].ToString());
            }
            else
            {
                img6.Source = null;
            }
        }

        /// <summary>
        /// Program description : 이미지 데이터가 없을 시 혹은 경로가 없을 시 비 정상 경로 처리
        /// </summary>
        private void Image_Fresh(Image _img, String _data)
        {
            // 이미지 갱신 정보에 따른 Image_data search 수행  
            if (_data == string.Empty) return;
            // The value must be an absolute URI or a full file path; any other value, or a file
            // that cannot be read, clears the slot.
            try
            {
                var searchUri = new Uri(_data);
                _img.Source = new BitmapImage(searchUri);
            }
            catch (Exception)
            {
                _img.Source = null;
            }
        }



    }
}
