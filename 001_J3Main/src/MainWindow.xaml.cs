/*
 * Runs the application's main window, whose menu is the one list of features: each entry opens a
 * screen as a tab in a DevExpress docking group through MdiChildShow, or as a window owned by this
 * one. On load, DoWindowLoaded fills the title and status bar, collapses the entries that the
 * licence or the user's authority rule out, and then builds the toolbar and the left tree from the
 * entries still visible. Toolbar buttons and tree leaves keep the name of their menu entry, find
 * it again with FindName and raise its Click event, so every route runs the same handler. Per-user
 * settings such as tree expansion and the logo path go through m_cfgForm, which RefreshLogin
 * reloads after a change of login. Closing runs an automatic database backup unless m_isForceExit
 * is set, then closes every tab and every other window.
 */
using DevExpress.Xpf.Docking;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using Microsoft.Win32;
using MjWpfForms;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Linq;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Bars;
using System.Data;
using System.ComponentModel;
using System.IO;

namespace J3Main
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Per-user settings of this window, keyed by the class name. The logo path, the expanded
		/// state of each tree group and the toolbar item list are read and written here.
		/// RefreshLogin replaces the object, so later reads and writes go to the new user's
		/// settings.
		/// </summary>
		private IConfigManager m_cfgForm;
		/// <summary>
		/// When true, DoWindowClosing skips the automatic backup and goes straight to closing the
		/// wait dialog, the tabs and the other windows. The field is public, so code outside this
		/// class can set it before calling Close.
		/// </summary>
		public bool m_isForceExit = false;
		/// <summary>
		/// Stays false until DoWindowLoaded has finished, so SaveTreeViewItemExpanded stores no
		/// expand or collapse that happens during startup.
		/// </summary>
		private bool m_isFinishLoadedEvent = false;

		/// <summary>
		/// The single wait dialog shared by all tab openings. Each MdiChildShow overload closes the
		/// one referenced here before creating the next, and DoWindowClosing closes it on exit.
		/// </summary>
		public static WaitDialog LoadingDialog = null;

		/// <summary>
		/// Maps the name of a visible leaf menu entry to its short toolbar caption. An empty string
		/// means that CreateToolbarButton falls back to the entry's header.
		/// </summary>
		Dictionary<string, string> menuItemsALias = new Dictionary<string, string>();

		public MainWindow()
		{
			InitializeComponent();
			// The class handler sees access-key presses for every UIElement in the application,
			// not only those inside this window, so OnAccessKeyPressed can filter them in one
			// place.
			EventManager.RegisterClassHandler(
				typeof(UIElement),
				AccessKeyManager.AccessKeyPressedEvent,
				new AccessKeyPressedEventHandler(OnAccessKeyPressed));
			// Loaded in the constructor because Window_Loaded and the tree and toolbar builders
			// read it.
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
		}

		private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
		{
			// An access-key press that has no scope and no target, and that comes without Alt, is
			// marked handled, so a bare letter key does not trigger a menu mnemonic. With Alt
			// held, or with a scope or target set, the event goes on as usual.
			if (!e.Handled && e.Scope == null && e.Target == null
				&& (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
			{
				e.Target = null;
				e.Handled = true;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Set before DoWindowLoaded because MdiChildShow passes App.Current.MainWindow to the
			// WaitDialog, and mnuPOSWindow_Click casts it to MainWindow.
			App.Current.MainWindow = this;
			DoWindowLoaded();

			// Set only after the menus and the tree are built, so restoring the saved tree state
			// during loading is not written back.
			m_isFinishLoadedEvent = true;
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			DoWindowContentRendered();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// DoWindowClosing returns false when the backup fails or a tab refuses to close.
			// Cancelling here keeps the window open.
			if (!DoWindowClosing())
			{
				e.Cancel = true;
			}
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			// If a POS window exists and already owns windows, such as a dialog it opened,
			// activating the main window brings that POS window to the front instead.
			Window findWin = ControlsUtil.GetExistWindow(typeof(PosWindow));
			if (findWin != null && findWin.OwnedWindows.Count > 0)
			{
				findWin.Activate();
			}
		}

		private void treeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var treeItem = sender as TreeViewItem;
			// A null sender ends the handler, and so does a group node (HasItems). Only leaves
			// act.
			if (treeItem == null)
			{
				return;
			}
			else if (treeItem.HasItems)
			{
				return;
			}

			// The leaf's Tag holds the menu entry's XAML name, which LoadTreeMenu sets. Raising
			// Click runs the same handler that the menu entry runs.
			var menuItem = this.FindName(treeItem.Tag.ToString()) as MenuItem;
			if (menuItem == null)
			{
				return;
			}

			menuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
		}

		private void treeViewItem_Expanded(object sender, RoutedEventArgs e)
		{
			SaveTreeViewItemExpanded(sender as TreeViewItem);
		}

		private void treeViewItem_Collapsed(object sender, RoutedEventArgs e)
		{
			SaveTreeViewItemExpanded(sender as TreeViewItem);
		}

		private void SaveTreeViewItemExpanded(TreeViewItem item)
		{
			if (item == null)
			{
				return;
			}

			if (!m_isFinishLoadedEvent)
			{
				return;
			}

			// The key is the node name plus a suffix. For example, group "tvmnuSale" is stored as
			// "tvmnuSale_IsExpanded_" with the value "True" or "False" from bool.ToString, which
			// LoadTreeMenu compares against.
			m_cfgForm.SetValue(item.Name + "_IsExpanded_", item.IsExpanded.ToString());
		}

		private void DockPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A right click with no modifier offers to reset the logo, and Ctrl with a right click
			// opens AddonRegisterWindow. Any other modifier combination does nothing.
			if (Keyboard.Modifiers == ModifierKeys.None)
			{
				// 아이콘 초기화
				if (MsgBox.ShowYesNo("기본 아이콘으로 변경하시겠습니까?") == MessageBoxResult.No)
				{
					return;
				}

				// An empty stored path means the built-in logo is already in use, so nothing needs
				// resetting.
				if (m_cfgForm.GetValue("메인창_아이콘경로", string.Empty) == string.Empty)
				{
					MsgBox.ShowInformation("이미 기본 아이콘입니다.");
					return;
				}

				// Clearing the path makes it differ from the path remembered in imgLogo.Tag, so
				// LoadUserLogoImage reloads the image and, for the empty path, falls back to the
				// packaged default.
				m_cfgForm.SetValue("메인창_아이콘경로", string.Empty);

				LoadUserLogoImage();
			}
			else if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				// 정품등록
				Window mainform = new AddonRegisterWindow() { Owner = this };
				mainform.ShowDialog();
			}
		}

		private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (MsgBox.ShowYesNo(
				"아이콘을 변경하시겠습니까?" + "\n" + "\n" +
				"- 권장 아이콘: 32 x 32 픽셀 png파일" + "\n" +
				"- 마우스 우클릭 시 기본 아이콘으로 변경할 수 있습니다."
				) == MessageBoxResult.No)
			{
				return;
			}

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".png";
			// The first filter entry combines all four image types, and the others narrow the list
			// to one type or to all files.
			dlg.Filter = "Images |*.jpg; *.gif; *.bmp; *.png;" +
				"|JPEG |*.jpg" +
				"|GIF |*.gif" +
				"|BMP |*.bmp" +
				"|PNG |*.png" +
				"|All files|*.*";

			var result = dlg.ShowDialog(this);
			if (result.HasValue && result.Value == true)
			{
				// Only the path is stored, not the image. If the same file is picked again,
				// LoadUserLogoImage sees an unchanged path and returns without reloading.
				m_cfgForm.SetValue("메인창_아이콘경로", dlg.FileName);

				LoadUserLogoImage();
			}
		}

		/// <summary>
		/// Both arguments are ignored. Any call rebuilds the toolbar from the menu, and
		/// Items.Refresh re-renders the buttons.
		/// </summary>
		private void SaveWindowHandler(string _code, SaveMode _saveMode)
		{
			LoadToolbarMenu();
			mainToolBar.Items.Refresh();
		}

		private void MainToolBarItem_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn == null)
			{
				return;
			}

			// CreateToolbarButton names each button "btn" plus the menu entry's name, so removing
			// the first three characters gives the entry back. For example, "btnmnuSaleSave"
			// becomes "mnuSaleSave".
			MenuItem menuItem = this.FindName(btn.Name.Remove(0, 3)) as MenuItem;
			if (menuItem == null)
			{
				return;
			}

			menuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
		}

		/// <summary>
		/// Each menu handler below that opens a tab builds a new screen object and hands it to
		/// MdiChildShow. If a tab with the same key (type name plus control Name) already exists,
		/// the new object is dropped and the existing tab is activated. A BizMode argument picks
		/// the buying or the selling side of one shared screen class.
		/// </summary>
		private void mnuSaleManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleManageUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuEstimateSave_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new EstimateSaveUC();
			MdiChildShow(uc);
		}

		private void mnuSaleOrderSave_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleOrderSaveUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuBuyOrderSave_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			// Ordering on the buying side uses the same class as sales orders (SaleOrderSaveUC).
			// Since the tab key is the type name plus the control's Name, whether the two sides
			// get separate tabs depends on the Name the control sets for itself.
			uc = new SaleOrderSaveUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuAcntBookSave_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntBookSaveUC();
			MdiChildShow(uc);
		}

		private void mnuCashBookSave_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CashBookSaveUC();
			MdiChildShow(uc);
		}

		private void mnuDailySumReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new DailySumReportUC();
			MdiChildShow(uc);
		}

		private void mnuProdManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductManageUC();
			MdiChildShow(uc);
		}

		private void mnuBarCodePrintManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new BarCodePrintManageUC();
			MdiChildShow(uc);
		}

		private void mnuSpecialpriceBuyingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialpriceManageUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuSpecialpriceSellingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialpriceManageUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSpecialDcBuyingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialDcManageUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuSpecialDcSellingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialDcManageUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSaleSave_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleSaveUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuOfficeManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new OfficesManageUC();
			MdiChildShow(uc);
		}

		private void mnuEmployeeManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new EmployeesManageUC();
			MdiChildShow(uc);
		}

		private void mnuAuthoritySetManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AuthoritySetManageUC();
			MdiChildShow(uc);
		}

		private void mnuStoreHouseManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new StoreHouseManageUC();
			MdiChildShow(uc);
		}

		private void mnuCustomerManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustomersManageUC();
			MdiChildShow(uc);
		}

		private void mnuProductCategoryManage_Click(object sender, RoutedEventArgs e)
		{
			// Category management opens as a modal window owned by this one rather than as a tab.
			// ShowDialog blocks until it closes.
			Window window = new ProductCategoryManageWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuCustomerXProdct_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustomerXProductUC();
			MdiChildShow(uc);
		}

		private void mnuOfficeXProdctCategory_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new OfficeXProductCategoryUC();
			MdiChildShow(uc);
		}

		private void mnuOfficeXProduct_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new OfficeXProductUC();
			MdiChildShow(uc);
		}

		private void mnuMultiPriceManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new MultiPriceManageUC();
			MdiChildShow(uc);
		}

		private void mnuProductCategoryDcManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductCategoryDcManageUC();
			MdiChildShow(uc);
		}

		private void mnuCustPriceCondition_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustPriceConditionUC();
			MdiChildShow(uc);
		}

		private void mnuEventPriceManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new EventPriceManageUC();
			MdiChildShow(uc);
		}

		private void mnuSpecialpriceProductBuyingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialpriceProductManageUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuSpecialpriceProductSellingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialpriceProductManageUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSpecialDcProductBuyingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialDcProductManageUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuSpecialDcProductSellingManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SpecialDcProductManageUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuCustomersBeginPointManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustomersBeginPointManageUC();
			MdiChildShow(uc);
		}

		private void mnuBankbookManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new BankbookManageUC();
			MdiChildShow(uc);
		}

		private void mnuCreditCardManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CreditCardManageUC();
			MdiChildShow(uc);
		}

		private void mnuProjectManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProjectManageUC();
			MdiChildShow(uc);
		}

		private void mnuOrderNoticeManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new OrderNoticeManageUC();
			MdiChildShow(uc);
		}

		private void mnuBuySave_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleSaveUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleManageUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuPaySave_Click(object sender, RoutedEventArgs e)
		{
			// A slip of its own, as RecvPayManageUC adds one: the window offers to go on with the next.
			Window window = new RecvPaySaveWindow(SaveMode.ADDNEW, BizMode.BUY) { Owner = this, IsShowContinue = true };
			// ShowDialog blocks the main window until the slip window is closed.
			window.ShowDialog();
		}

		private void mnuOrderBuyReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new OrderBuyReportUC();
			MdiChildShow(uc);
		}

		private void mnuBuyTaxManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new BuyTaxManageUC();
			MdiChildShow(uc);
		}

		private void mnuBuyImmdTaxManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleImmdTaxManageUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyCustomerLedgerReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustomerLedgerReportUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyCustomerBalanceReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustomerBalanceReportUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyCustomerLedgerInformality_Click(object sender, RoutedEventArgs e)
		{
			// Opened modeless with Show, so several ledger windows can stay open next to the tabs.
			// CloseAllWindows closes them on exit.
			Window window = new CustomerLedgerInformalityWindow(BizMode.BUY, this) { Owner = this };
			window.Show();
		}

		private void mnuBuyRecvPayReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new RecvPayReportUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyBillnoteReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new BillnoteReportUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyMonthTermReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new MonthTermReportUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyProductSetReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductSetReportUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuBuyAnalysisGraph_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new DealAnalysisGraphUC(BizMode.BUY);
			MdiChildShow(uc);
		}

		private void mnuRecvSave_Click(object sender, RoutedEventArgs e)
		{
			// A slip of its own, as RecvPayManageUC adds one: the window offers to go on with the next.
			Window window = new RecvPaySaveWindow(SaveMode.ADDNEW, BizMode.SALE) { Owner = this, IsShowContinue = true };
			window.ShowDialog();
		}

		private void mnuRecvPaySlipManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new RecvPaySlipManageUC();
			MdiChildShow(uc);
		}

		private void mnuSaleOrderImport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new OrderImportUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuOrderBalance_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new OrderBalanceReportUC();
			MdiChildShow(uc);
		}

		private void mnuSaleOrderRemaining_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleOrderRemainingReportUC();
			MdiChildShow(uc);
		}

		private void mnuReceiptPrint_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ReceiptManageUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuBillPrint_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new BillPrintReportUC();
			MdiChildShow(uc);
		}

		private void mnuSaleTaxManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleTaxManageUC();
			MdiChildShow(uc);
		}

		private void mnuSaleImmdTaxManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new SaleImmdTaxManageUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuReceiveTaxManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ReceiveTaxManageUC();
			MdiChildShow(uc);
		}

		private void mnuETaxV3Manage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ETaxV3ManageUC();
			MdiChildShow(uc);
		}

		private void mnuSaleCustomerLedgerReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustomerLedgerReportUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSaleCustomerBalanceReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CustomerBalanceReportUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSaleCustomerLedgerInformality_Click(object sender, RoutedEventArgs e)
		{
			// Same as the buying side: a modeless window with BizMode.SALE, also passed this
			// window.
			Window window = new CustomerLedgerInformalityWindow(BizMode.SALE, this) { Owner = this };
			window.Show();
		}

		private void mnuSaleRecvPayReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new RecvPayReportUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSaleBillnoteReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new BillnoteReportUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSaleMonthTermReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new MonthTermReportUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSaleProductSetReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductSetReportUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuSaleAnalysisGraph_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new DealAnalysisGraphUC(BizMode.SALE);
			MdiChildShow(uc);
		}

		private void mnuPointReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new PointReportUC();
			MdiChildShow(uc);
		}

		private void mnuStockBeginManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new StockBeginManageUC();
			MdiChildShow(uc);
		}

		private void mnuStockMove_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new StockMoveManageUC();
			MdiChildShow(uc);
		}

		private void mnuProductWasteManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductWasteManageUC();
			MdiChildShow(uc);
		}

		private void mnuStockDaily_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new StockDailyReportUC();
			MdiChildShow(uc);
		}

		private void mnuProductIO_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductIOReportUC();
			MdiChildShow(uc);
		}

		private void mnuAcntManage_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntManageUC();
			MdiChildShow(uc);
		}

		private void mnuAcntCashTeller_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntCashTellerUC();
			MdiChildShow(uc);
		}

		private void mnuCashBookReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new CashBookReportUC();
			MdiChildShow(uc);
		}

		private void mnuAcntDailyBalanceSheet_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntDailyBalanceSheetUC();
			MdiChildShow(uc);
		}

		private void mnuAcntMonthlyBalanceSheet_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntMonthlyBalanceSheetUC();
			MdiChildShow(uc);
		}

		private void mnuAcntTotalTrialBalance_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntTotalTrialBalanceUC();
			MdiChildShow(uc);
		}

		private void mnuAcntBalanceSheet_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntBalanceSheetUC();
			MdiChildShow(uc);
		}

		private void mnuAcntIncomeStatement_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntIncomeStatementUC();
			MdiChildShow(uc);
		}

		private void mnuAcntYearlyBs_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntYearlyBsUC();
			MdiChildShow(uc);
		}

		private void mnuAcntYearlyIs_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntYearlyIsUC();
			MdiChildShow(uc);
		}

		private void mnuAcntYearlyCust_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new AcntYearlyCustUC();
			MdiChildShow(uc);
		}

		private void mnuAcntBoltUp_Click(object sender, RoutedEventArgs e)
		{
			// Modal, like the other maintenance windows below. ShowDialog returns only once the
			// window is closed.
			Window window = new AcntBoltUpWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuBuySaleCombineReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new BuySaleCombineReportUC();
			MdiChildShow(uc);
		}

		private void mnuProfitReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProfitReportUC();
			MdiChildShow(uc);
		}

		private void mnuProductCustomerReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductCustomerReportUC();
			MdiChildShow(uc);
		}

		private void mnuProductReleaseReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ProductReleaseReportUC();
			MdiChildShow(uc);
		}

		private void mnuNonDealCustomerReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new NonDealCustomerReportUC();
			MdiChildShow(uc);
		}

		private void mnuNonDealProductReport_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new NonDealProductReportUC();
			MdiChildShow(uc);
		}

		private void mnuOptions_Click(object sender, RoutedEventArgs e)
		{
			Window window = new OptionsWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuLoginPasswdChangeWindow_Click(object sender, RoutedEventArgs e)
		{
			Window window = new LoginPasswdChangeWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuLoginOtherId_Click(object sender, RoutedEventArgs e)
		{
			Window window = new LoginOtherIdWindow() { Owner = this };
			// ShowDialog returns true only when the login window sets DialogResult to true. Only
			// then is everything rebuilt for the new user, and a cancelled dialog leaves the
			// current user's menus as they are.
			if (window.ShowDialog() == true)
			{
				RefreshLogin();
			}
		}

		private void mnuLoginFree_Click(object sender, RoutedEventArgs e)
		{
			Window window = new LoginFreeWindow() { Owner = this };
			// Same as the login handler above: menus and settings are reloaded only on a confirmed
			// result.
			if (window.ShowDialog() == true)
			{
				RefreshLogin();
			}
		}

		private void mnuSchedules_Click(object sender, RoutedEventArgs e)
		{
			MdiChildCommon uc;
			uc = new ScheduleManageUC();
			MdiChildShow(uc);
		}

		private void mnuPdaDataSendReceive_Click(object sender, RoutedEventArgs e)
		{
			Window window = new PdaDataSendReceiveWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuDataLCBackUp_Click(object sender, RoutedEventArgs e)
		{
			// Passes two folders under the application directory: DBS, which also holds the
			// database that the exit backup in DoWindowClosing uses, and BK_DB.
			Window window = new DataLCBackUpWindow(AppDomain.CurrentDomain.BaseDirectory + "DBS", AppDomain.CurrentDomain.BaseDirectory + "BK_DB") { Owner = this };
			window.ShowDialog();
		}

		private void mnuDataRepair_Click(object sender, RoutedEventArgs e)
		{
			Window window = new DataRepairWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuDataClearPart_Click(object sender, RoutedEventArgs e)
		{
			Window window = new DataClearPartWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuDataClear_Click(object sender, RoutedEventArgs e)
		{
			Window window = new DataClearWindow() { Owner = this };
			window.ShowDialog();
		}

		private void mnuClosingBooks_Click(object sender, RoutedEventArgs e)
		{
			Window window = new ClosingBooksWindow() { Owner = this };
			window.ShowDialog();
		}
		private void mnuPOSWindow_Click(object sender, RoutedEventArgs e)
		{
			// At most one POS window is kept. An existing one is reused, and a new one is created
			// only when none is found. In both cases the main window is minimized.
			Window window = ControlsUtil.GetExistWindow(typeof(PosWindow));
			if (window == null)
			{
				((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Minimized;
                PosWindow form = new PosWindow(-1);
                // The owner is this window's own owner, not this window. A WPF window owned by the
                // main window would be minimized along with it.
                form.Owner = this.Owner; // popup child form을 부르는 form의 owner 설정
				form.Show();
                form.Activate();
			}
			else
			{
				((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Minimized;
				window.Activate();
			}
		}

		private void mnuCalculator_Click(object sender, RoutedEventArgs e)
		{
			// The calculator is looked up at a fixed system path, and the message shows that path
			// when the file is missing.
			string fileCalc = @"C:\Windows\System32\calc.exe";
			if (File.Exists(fileCalc) == false)
			{
				MessageBox.Show(this, "계산기 파일을 찾을 수 없습니다.\n(" + fileCalc + ")", ApplicationDetails.ProductName);
				return;
			}

			Process.Start(fileCalc);
		}

		private void mnuRemote_Click(object sender, RoutedEventArgs e)
		{
			ElvevanFunc.GoRemoteAS();
		}

		private void mnuClose_Click(object sender, RoutedEventArgs e)
		{
			// Close goes through Window_Closing, so the exit backup and the closing of tabs still
			// run.
			Close();
		}

		/// <summary>
		/// Makes sure the saved toolbar list starts with the POS button. If "btnmnuPOSWindow" is
		/// not among the ';'-separated items, it is added in front with a separator. For example,
		/// "btnmnuSaleSave;" becomes "btnmnuPOSWindow;separator;btnmnuSaleSave;".
		/// </summary>
		private void CheckPosList()
		{
			bool isExistsPosButton = false;
			string showItems = m_cfgForm.GetValue("ToolbarMenu_ShowItems", string.Empty);
			foreach (string item in showItems.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (item.ToString() == ("btn" + this.mnuPOSWindow.Name))
				{
					isExistsPosButton = true;
					break;
				}
			}
			if (isExistsPosButton == false)
			{
				showItems = "btn" + this.mnuPOSWindow.Name + ";" + "separator;" + showItems;
				m_cfgForm.SetValue("ToolbarMenu_ShowItems", showItems);
			}
		}

		private void DoWindowContentRenderedDev()
		{
		}

		private void DoWindowLoaded()
		{
			// Order matters here. InitAppMenu and SetAuthority collapse entries before
			// LoadToolbarMenu and LoadTreeMenu run, and both builders take only visible entries,
			// so hidden features get neither a button nor a tree leaf.
			SetTitle();
			RefreshStatus();

			InitAppMenu();
			RefreshRegistedDesign();
			SetAuthority();
			LoadToolbarMenu();
			LoadTreeMenu();
			LoadUserLogoImage();
			CustomDockLayoutManager();
		}

		private void InitAppMenu()
		{
			// PDA data exchange needs a PDA licence (SetLicenseOptions_MDB reads its registration).
			// A hidden entry also leaves the toolbar and the tree.
			if (GVar.License.PdaLicenseNum == 0)
			{
				mnuPdaDataSendReceive.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// After another ID has logged in: the new user's settings of this window, the status bar,
		/// the office name, the menus, toolbar and tree as the new user's authority allows them
		/// (entries hidden for the previous user are shown again first), and the user's logo.
		/// </summary>
		private void RefreshLogin()
		{
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
			RefreshStatus();
			// SetAuthority returns at once for admins and only ever collapses entries. Without
			// this step, an admin logging in after a restricted user would keep the restricted
			// menu.
			ShowAllMenuItems(this.mainMenu.Items);
			InitAppMenu();
			RefreshRegistedDesign();
			SetAuthority();
			LoadToolbarMenu();
			LoadTreeMenu();
			LoadUserLogoImage();
		}

		/// <summary>
		/// Walks every item at every depth, separators included, and sets it to Visible. This
		/// reverses all collapsing done by InitAppMenu and SetMenuItemsAuth.
		/// </summary>
		private void ShowAllMenuItems(ItemCollection _items)
		{
			foreach (Control item in _items)
			{
				item.Visibility = Visibility.Visible;
				MenuItem menuItem = item as MenuItem;
				if (menuItem != null && menuItem.HasItems)
				{
					ShowAllMenuItems(menuItem.Items);
				}
			}
		}

		/// <summary>
		/// Builds the left tree from the menu: a group per visible top-level menu, named "tv" plus
		/// the menu's name so that its expanded state is kept under that name plus "_IsExpanded_",
		/// and a leaf per visible entry whose Tag is the entry's name (treeViewItem_MouseLeftButtonUp
		/// clicks it).
		/// </summary>
		private void LoadTreeMenu()
		{
			// Cleared first because RefreshLogin rebuilds the tree. Without it, every new login
			// would add a second set of groups.
			treeMenu.Items.Clear();
			foreach (MenuItem rootItem in this.mainMenu.Items.OfType<MenuItem>().Where(m => m.Visibility == Visibility.Visible))
			{
				// Menu headers mark access keys with '_', and Replace removes every underscore, so
				// the tree shows plain text. Only the top-level menus and their direct child
				// entries become tree nodes.
				TreeViewItem group = new TreeViewItem() { Name = "tv" + rootItem.Name, Header = rootItem.Header.ToString().Replace("_", ""), Tag = rootItem.Name };
				foreach (MenuItem menuItem in rootItem.Items.OfType<MenuItem>().Where(m => m.Visibility == Visibility.Visible))
				{
					TreeViewItem leaf = new TreeViewItem() { Header = menuItem.Header.ToString().Replace("_", ""), Tag = menuItem.Name };
					leaf.MouseLeftButtonUp += treeViewItem_MouseLeftButtonUp;
					group.Items.Add(leaf);
				}
				// The saved state is restored before the handlers are attached, so restoring it
				// writes nothing back.
				group.IsExpanded = m_cfgForm.GetValue(group.Name + "_IsExpanded_", false.ToString()) == true.ToString();
				group.Expanded += treeViewItem_Expanded;
				group.Collapsed += treeViewItem_Collapsed;
				treeMenu.Items.Add(group);
			}
		}

		private void CustomDockLayoutManager()
		{
			// Removes the bar item named "MenuItemPinTab" from the docking manager's context
			// menus.
			dockManager.ContextMenuCustomizations.Add(new RemoveBarItemAndLinkAction() { ItemName = "MenuItemPinTab" });
		}

		private void LoadUserLogoImage()
		{
			// imgLogo.Tag remembers the last configured path, not the file actually shown. On
			// first load, an empty setting and a null Tag both give "", so the method returns and
			// the image set in XAML stays.
			string newPath = m_cfgForm.GetValue("메인창_아이콘경로", string.Empty);
			string oldPath = imgLogo.Tag == null ? string.Empty : imgLogo.Tag.ToString();
			if (newPath == oldPath)
			{
				return;
			}
			
			imgLogo.Tag = newPath;
			// A missing or empty path falls back to the packaged logo. Tag still keeps the
			// configured path, so the fallback is not repeated until the setting changes.
			if (newPath == string.Empty || File.Exists(newPath) == false)
			{
				newPath = "/Images/galbelio_로고_32.png";
			}
			
			BitmapImage bitmapImg = new BitmapImage();
			bitmapImg.BeginInit();
			// RelativeOrAbsolute accepts both the absolute file path from the open dialog and the
			// relative resource path of the default logo.
			bitmapImg.UriSource = new Uri(newPath, UriKind.RelativeOrAbsolute);
			bitmapImg.EndInit();
			imgLogo.Source = bitmapImg;
		}

		private void SetTitle()
		{
			String sAppVer = GVar.AppVer;
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(
				System.Reflection.Assembly.GetEntryAssembly().Location);

			// The product name comes from the file version info of the entry assembly, and the
			// version from GVar.AppVer.
			String sProductName = info.ProductName;
			String sLicNo = String.Empty;
			if (GVar.License.PdaLicenseNum > 0)
			{
				// A PDA licence count of 3 adds "[PDA3인]" to the title. With a count of 0, nothing
				// is added.
				sLicNo += String.Format("[PDA{0}인]", GVar.License.PdaLicenseNum);
			}

			String sRegisterStatus = string.Empty;

			string osname = MyPC.GetOSName(GVar.MyPC.OS);
			if (GVar.MyPC.Is64bitOS == true)
			{
				// The OS name gets a 64-bit suffix only when GVar.MyPC reports a 64-bit OS.
				osname += " - 64비트";
			}

			this.Title = String.Format("엠제이Soft {0}  Ver.{1}  {2}{3}[OS: {4}]   http://vendor-software.example"
				, sProductName, sAppVer, sLicNo, sRegisterStatus, osname);
		}

		private void SetAuthority()
		{
			// Admins and office admins keep the full menu. For everyone else, entries are checked
			// one by one.
			if (GVar.LoginUser.IsAdminOrOfficeAdmin == true)
			{
				return;
			}

			// The root Menu is passed as the parent. Since the parent-collapse step only acts on a
			// MenuItem, the main menu bar itself is never collapsed.
			this.SetMenuItemsAuth(this.mainMenu.Items, this.mainMenu);
		}

		private void LoadToolbarMenu()
		{
			string showItemList = string.Empty;
			// The item list comes from MakeDefaultShowItemList, not from m_cfgForm. The default
			// gives "btnmnuPOSWindow;btnmnuSaleSave;separator;btnmnuClose".
			showItemList = MakeDefaultShowItemList();
			// Drops one trailing ';' if there is one: "a;b;" becomes "a;b". A list that ends in
			// any other character is left unchanged.
			showItemList = showItemList.Substring(0, showItemList.Length - 1) +
				showItemList.Substring(showItemList.Length - 1, 1).Replace(";", "");

			// RemoveEmptyEntries also drops the empty pieces that doubled ';' would produce.
			string[] showItems = showItemList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

			if (this.mainToolBar.Items.Count > 0)
			{
				// Cleared first, because RefreshLogin and SaveWindowHandler call this again and
				// buttons would otherwise stack up.
				this.mainToolBar.Items.Clear();
			}
			// The button captions (aliases) of the entries visible now.
			menuItemsALias.Clear();
			// The aliases must be built before any button, because CreateToolbarButton reads them
			// for its caption.
			LoadToolbarMenuAlias(this.mainMenu.Items);
			// 툴바 버튼은 목록(showItems) 순서대로 놓는다.
			for (int i = 0; i < showItems.Length; i++)
			{
				// Each name is searched through the whole visible menu tree. A name that matches
				// no visible leaf, such as an entry collapsed by authority, produces no button,
				// while each "separator" always adds one.
				MakeToolbarButton(this.mainMenu.Items, showItems[i]);
			}
			// Buttons the user has no right to see are hidden after creation. Separators are left
			// alone.
			ShowToolbarButton(showItems);
		}

        public string MakeDefaultShowItemList()
        {
            string showItemList = string.Empty;
            // Builds the default list from the entries' real names, so renaming an entry in XAML
            // keeps the list valid.
            showItemList += ("btn" + this.mnuPOSWindow.Name + ";btn" + this.mnuSaleSave.Name);
            showItemList += ";" + "separator;btn" + this.mnuClose.Name;
            return showItemList;
        }

		private void MakeToolbarButton(ItemCollection _items, string _btnName)
		{
			MenuItem menuItem = null;
			// "separator" is a reserved item name. It adds a 1-pixel grey vertical line as tall as
			// the toolbar instead of a button.
			if (_btnName == "separator")
			{
				// separator
				Separator sep = new Separator();
				sep.Background = new SolidColorBrush(Color.FromRgb(112, 112, 112));
				sep.Width = 1;
				sep.Height = this.mainToolBar.Height;
				this.mainToolBar.Items.Add(sep);
				return;
			}

			// Recursion follows only visible entries, so a leaf inside a collapsed submenu is
			// never reached. XAML names are unique within the window, so at most one leaf matches
			// in each call.
			foreach (Control item in _items)
			{
				menuItem = item as MenuItem;
				if (menuItem != null && item.Visibility == Visibility.Visible)
				{
					// recursive-loop
					if (menuItem.HasItems)
					{
						MakeToolbarButton(menuItem.Items, _btnName);
					}
					else
					{
						if (("btn" + menuItem.Name) == _btnName)
						{
							// set toolbar button
							Button tempBtn = CreateToolbarButton(menuItem);
							this.mainToolBar.Items.Add(tempBtn);
							// The click handler maps the button back to its menu entry by name, so
							// each button runs exactly what the menu entry runs.
							tempBtn.Click += new RoutedEventHandler(MainToolBarItem_Click);
						}
					}
				}
			}
		}

		private Button CreateToolbarButton(MenuItem _item)
		{
			Button tempBtn = new Button();
			// The "btn" prefix is what MainToolBarItem_Click strips to find the entry, and the Tag
			// is copied so that ShowToolbarButton can check authority on the same key as the menu.
			tempBtn.Name = "btn" + _item.Name;
			tempBtn.Tag = _item.Tag;
			StackPanel sp = new StackPanel();
			string imgSrc = string.Empty;
			string[] arr;
			if (_item.Icon != null)
			{
				// Takes the file name from the menu icon's source, the part after the last '/'.
				// This assumes the Icon is an Image.
				arr = ((Image)_item.Icon).Source.ToString().Split(new char[] { '/' });
				imgSrc = arr[arr.Length - 1];
			}

			if (imgSrc != string.Empty)
			{
				// Turns the 16-pixel icon name into its 32-pixel variant in /Images. For example,
				// "매출_16.png" becomes "매출_32.png". Every "16" in the name is replaced.
				imgSrc = imgSrc.Replace("16", "32");                
			}

			Image tempImg = null;
			Uri imgUri = null;
			if (imgSrc != string.Empty)
			{
				imgUri = new Uri("/Images/" + imgSrc, UriKind.Relative);
			}
			tempImg = new Image();
			if (imgUri != null)
			{
				tempImg.Source = new BitmapImage(imgUri);
			}
			else
			{
				// An entry without an icon gets the generic 32-pixel menu image.
				tempImg.Source = new BitmapImage(new Uri("/Images/메뉴1_32.png", UriKind.Relative));
			}
			// The close entry always shows its own image, whatever its menu icon is.
			if (_item.Name == "mnuClose") tempImg.Source = new BitmapImage(new Uri("/Images/닫기_32.png", UriKind.Relative));            
			tempImg.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			tempImg.Width = 32;
			tempImg.Height = 32;
			TextBlock tempTxt = new TextBlock();
			tempTxt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

			// A non-empty alias wins. A missing or empty alias falls back to the header text.
			if(menuItemsALias.ContainsKey(_item.Name) && menuItemsALias[_item.Name] != string.Empty)
			{
				tempTxt.Text = menuItemsALias[_item.Name];
			}
			else
			{
				tempTxt.Text = _item.Header.ToString();
			}

			sp.Children.Add(tempImg);
			sp.Children.Add(tempTxt);

			tempBtn.Content = sp;
			return tempBtn;
		}

		private void ShowToolbarButton(string[] _showItemList)
		{
			foreach (Control item in this.mainToolBar.Items)
			{
				Button btn = item as Button;
				if (btn != null)
				{
					// A button is hidden when its Tag fails the VIEW_OR_USE check and the user is
					// not an admin, or when its name is absent from the show list.
					if (btn.Tag != null &&
						GVar.Auth.CheckAuth(btn.Tag.ToString(), AuthorityType.VIEW_OR_USE, false, true) == false &&
						GVar.Auth.IsAdmin == false)
					{
						btn.Visibility = Visibility.Collapsed;
					}
					else if (_showItemList.Contains(btn.Name.ToString()) == false)
					{
						btn.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		/// <summary>
		/// Walks the same visible leaves as MakeToolbarButton. Names not listed in the switch get
		/// an empty alias, which means that the header is used. Dictionary.Add throws on a repeated
		/// key, so the map must be cleared before each walk, as LoadToolbarMenu does.
		/// </summary>
		private void LoadToolbarMenuAlias(ItemCollection _items)
		{
			MenuItem menuItem = null;
			foreach (Control item in _items)
			{
				menuItem = item as MenuItem;
				// 숨김 처리된 메뉴는 제외한다. 
				if (menuItem != null && item.Visibility == Visibility.Visible)
				{
					// recursive-loop
					if (menuItem.HasItems)
					{
						LoadToolbarMenuAlias(menuItem.Items);
					}
					else
					{
						string alias = string.Empty;
						// A fixed table of short toolbar captions, keyed by the XAML name of the
						// menu entry.
						switch (menuItem.Name)
						{
							case "mnuOfficeManage":
								alias = "사업장";
								break;
							case "mnuEmployeeManage":
								alias = "직원등록";
								break;
							case "mnuStoreHouseManage":
								alias = "창고등록";
								break;
							case "mnuCustomerManage":
								alias = "거래처";
								break;
							case "mnuProdManage":
								alias = "상품등록";
								break;
							case "mnuCustomerXProdct":
								alias = "거래처/상품 지정";
								break;
							case "mnuCustomerXProdctCategory":
								alias = "거래처/상품소분류 지정";
								break;
							case "mnuStockBeginManage":
								alias = "기초재고";
								break;
							case "mnuMultiPriceManage":
								alias = "다중단가";
								break;
							case "mnuProductCategoryDcManage":
								alias = "소분류별 할인";
								break;
							case "mnuAuthoritySetManage":
								alias = "권한설정";
								break;
							case "mnuSpecialpriceBuyingManage":
								alias = "특별단가(매입)";
								break;
							case "mnuSpecialpriceSellingManage":
								alias = "특별단가(매출)";
								break;
							case "mnuSpecialpriceProductBuyingManage":
								alias = "특별단가(상품별/매입)";
								break;
							case "mnuSpecialpriceProductSellingManage":
								alias = "특별단가(상품별/매출)";
								break;
							case "mnuSpecialDcBuyingManage":
								alias = "특별할인(매입)";
								break;
							case "mnuSpecialDcSellingManage":
								alias = "특별할인(매출)";
								break;
							case "mnuSpecialDcProductBuyingManage":
								alias = "특별할인(상품별/매입)";
								break;
							case "mnuSpecialDcProductSellingManage":
								alias = "특별할인(상품별/매출)";
								break;
							case "mnuBankbookManage":
								alias = "은행계좌";
								break;
							case "mnuCreditCardManage":
								alias = "신용카드";
								break;
							case "mnuLoginPasswdChangeWindow":
								alias = "비밀번호 변경";
								break;
							case "mnuBuyManage":
								alias = "매입관리";
								break;
							case "mnuBuySave":
								alias = "매입등록";
								break;
							case "mnuPaySave":
								alias = "출금전표";
								break;
							case "mnuBuyOrderSave":
								alias = "매입주문(발주)";
								break;
							case "mnuBuyTaxManage":
								alias = "매입 세금계산서";
								break;
							case "mnuBuyImmdTaxManage":
								alias = "매입 계산서 임의발행";
								break;
							case "mnuBuyTaxReport":
								alias = "매입 계산서 내역";
								break;
							case "mnuTaxReportTotal_Buy":
								alias = "계산서 합계표(매입)";
								break;
							case "mnuBuyCustomerLedgerReport":
								alias = "매입원장";
								break;
							case "mnuBuyCustomerBalanceReport":
								alias = "미불현황";
								break;
							case "mnuBuyCustomerLedgerInformality":
								alias = "매입약식";
								break;
							case "mnuBuyAnalysisGraph":
								alias = "그래프(매입)";
								break;
							case "mnuBuyBillnoteReport":
								alias = "지급어음";
								break;

							case "mnuEstimateSave":
								alias = "견적서";
								break;
							case "mnuSaleManage":
								alias = "매출관리";
								break;
							case "mnuSaleSave":
								alias = "매출등록";
								break;
							case "mnuRecvSave":
								alias = "입금전표";
								break;
							case "mnuSaleOrderSave":
								alias = "매출주문(수주)";
								break;
							case "mnuOrderBalance":
								alias = "주문별 밸런스";
								break;
							case "mnuSaleOrderRemaining":
								alias = "출고분 주문잔량";
								break;
							case "mnuReceiptPrint":
								alias = "거래명세표";
								break;
							case "mnuBillPrint":
								alias = "청구서";
								break;
							case "mnuSaleTaxManage":
								alias = "매출 세금계산서";
								break;
							case "mnuSaleImmdTaxManage":
								alias = "매출 계산서 임의발행";
								break;
							case "mnuSaleTaxReport":
								alias = "매출 계산서 내역";
								break;
							case "mnuTaxReportTotal_Sale":
								alias = "계산서 합계표(매출)";
								break;
							case "mnuPOSWindow":
								alias = "POS";
								break;
							case "mnuSaleCustomerLedgerReport":
								alias = "매출원장";
								break;
							case "mnuSaleCustomerBalanceReport":
								alias = "미수현황";
								break;
							case "mnuSaleCustomerLedgerInformality":
								alias = "매출약식";
								break;
							case "mnuSaleAnalysisGraph":
								alias = "그래프(매출)";
								break;
							case "mnuSaleBillnoteReport":
								alias = "받을어음";
								break;
							case "mnuPointReport":
								alias = "포인트 내역";
								break;
							case "mnuStockMove":
								alias = "재고이동";
								break;
							case "mnuStockMovePlan":
								alias = "재고이동계획";
								break;
							case "mnuStockCheck":
								alias = "재고실사";
								break;
							case "mnuStockDaily":
								alias = "일별재고";
								break;
							case "mnuStockFinal":
								alias = "최종재고";
								break;
							case "mnuProductIO":
								alias = "수불현황";
								break;
							case "mnuStockSafe":
								alias = "재고부족현황";
								break;
							case "mnuAcntBookSave":
								alias = "회계등록";
								break;
							case "mnuAcntManage":
								alias = "계정과목";
								break;
							case "mnuAcntYearlyBs":
								alias = "재무상태표";
								break;
							case "mnuAcntYearlyIs":
								alias = "손익계산서";
								break;
							case "mnuAcntYearlyCust":
								alias = "거래처별잔액(회계)";
								break;
							case "mnuCashBookSave":
								alias = "경비관리";
								break;
							case "mnuSendMessage":
								alias = "문자전송";
								break;
							case "mnuSchedules":
								alias = "스케줄";
								break;
							case "mnuDataRepair":
								alias = "점검복구";
								break;
							case "mnuClose":
								alias = "종료";
								break;

							case "mnuDailySumReport":
								alias = "일계표(일반)";
								break;
							case "mnuOfficeXProdctCategory":
								alias = "사업장별소분류지정";
								break;
							case "mnuSaleOrderImport":
								alias = "수주엑셀가져오기";
								break;
						}
						menuItemsALias.Add(menuItem.Name, alias);
					}
				}
			}
		}

		/// <summary>
		/// Collapses each leaf entry whose Tag the current user may not view or use, depth first,
		/// then tidies each submenu. A null or empty Tag leaves the entry visible.
		/// </summary>
		private void SetMenuItemsAuth(ItemCollection _items, object _parentItem)
		{
			MenuItem menuItem;
			string key;
			foreach (Control item in _items)
			{
				menuItem = item as MenuItem;
				if (menuItem != null)
				{
					// recursive-loop
					if (menuItem.HasItems)
					{
						// Children are handled before this level's clean-up pass below, so a
						// submenu that collapsed itself already counts as hidden when its parent
						// is checked.
						SetMenuItemsAuth(menuItem.Items, menuItem);
					}
					else
					{
						if (menuItem.Tag != null)
						{
							key = menuItem.Tag.ToString();
							// The options window has two rights. Its entry is hidden only when
							// both the PC options and the DB options rights are denied.
							if (key == "OptionsWindow")
							{
								if (GVar.Auth.GetValue("OptionsWindow_PC", AuthorityType.VIEW_OR_USE, false, true) == false &&
									GVar.Auth.GetValue("OptionsWindow_DB", AuthorityType.VIEW_OR_USE, false, true) == false)
								{
									menuItem.Visibility = Visibility.Collapsed;
								}
							}
							else
							{
								if (key != string.Empty && GVar.Auth.GetValue(menuItem.Tag.ToString(), AuthorityType.VIEW_OR_USE, false, true) == false)
								{
									menuItem.Visibility = Visibility.Collapsed;
								}
							}
						}
					}
				}
			}
			// 하부 메뉴가 모두 Visible = Collapsed 인 경우 부모 메뉴를 Visible = False 시켜준다.
			{
				if (_parentItem is MenuItem)
				{
					bool isItemVisible = false;
					Control preItem = null;
					// preItem is the last separator or the last visible entry, and hidden entries
					// do not update it. For the items [A hidden, Sep1, B hidden, Sep2, C], Sep1
					// becomes preItem, B is skipped, and Sep2 follows a separator, so it is
					// collapsed.
					foreach (Control item in _items)
					{
						if (item is Separator)
						{
							// adjacent separator
							if (preItem != null && preItem is Separator && item is Separator)
							{
								item.Visibility = Visibility.Collapsed;
							}
							else
							{
								preItem = item;
							}
						}
						else
						{
							menuItem = item as MenuItem;
							if (menuItem != null && menuItem.Visibility == Visibility.Visible)
							{
								isItemVisible = true;
								preItem = item;
							}
						}
					}
					// No visible MenuItem was left at this level, so the whole submenu is
					// collapsed. Its parent's pass then treats it as hidden.
					if (isItemVisible == false)
					{
						((MenuItem)_parentItem).Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		private void RefreshStatus()
		{
			// The status bar always shows the constant 3 as the DB version.
			txtHost.Text = string.Format("DB v:{0}", 3);

			string strDbName = string.Empty;
			// A non-empty "mjmemberid" setting is appended in brackets after the database host.
			// Otherwise only the host is shown.
			strDbName = GVar.ConfigDB.GetValue("mjmemberid", "").ToString();
            if (strDbName == "")
            {
                txtDbUser.Text = GVar.Db.DbHost;
            }
            else
            {
                txtDbUser.Text = GVar.Db.DbHost + " [" + strDbName + "]";
            }

			// The user code comes first in brackets, then the ID. For example, code 5 and ID "kim"
			// show "[5] kim".
			txtLoginID.Text = string.Format("[{0}] {1}", GVar.LoginUser.UserCode, GVar.LoginUser.UserID);
			txtLoginName.Text = GVar.LoginUser.UserName;
		}

		public void RefreshRegistedDesign()
		{
			// Demo users get a prefix before the office name. For licensed users, an empty office
			// name is replaced by a fixed label, so the field is never blank.
			if (GVar.License.IsDemoUser == true)
			{
				this.txtCompanyName.Text = "[체험판]" + GVar.LoginUser.OfficeName;
			}
			else
			{
				this.txtCompanyName.Text = GVar.LoginUser.OfficeName;
				if (this.txtCompanyName.Text == String.Empty)
				{
					this.txtCompanyName.Text = "정품";
				}
			}
		}

		private void ShowRegistrationWindow(int _appID)
		{
			// Starts the helper program from the application directory with
			// "/inst;p=<appID>;e=<exe file name>". For appID 7 and "App.exe", this gives
			// "/inst;p=7;e=App.exe".
			if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "AppAssistNet.exe") == true)
			{
				string arguments = string.Format("/inst;p={0};e={1}", _appID,
					System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName));
				// Process.Start does not wait for the helper. The registration window below opens
				// while the helper runs.
				Process.Start(AppDomain.CurrentDomain.BaseDirectory + "AppAssistNet.exe", arguments);
			}
			else
			{
				MessageBox.Show(
				"AppAssistNet.exe 파일을 찾을 수 없습니다." + "\n" +
				"\n" +
				"정품등록을 위한 필수 파일입니다.", "확인"
				);
				// Without the helper, only the message appears and no registration window opens.
				return;
			}

			RegistrationWindow mainform = new RegistrationWindow()
			{
				m_iAppid = _appID,
				Owner = this
			};
			// Modal. It is owned by this window and receives the same application ID as the
			// helper.
			mainform.ShowDialog();
		}

		#region << mdi child management >>

		private void DoWindowContentRendered()
		{
			// The introduction opens when the main window first shows, until its own check box
			// sets AppIntroSkip.
			if (J3Main.Properties.Settings.Default.AppIntroSkip == false)
			{
				Window window = new AppIntroWindow() { Owner = this };
				window.ShowDialog();
			}

			// The schedule reminder is on by default, since the PC setting defaults to "True", and
			// it runs after the intro dialog closes.
			if (GVar.ConfigPC.GetValue("스케줄관리_시작시알림", true.ToString()) == true.ToString())
			{
				CheckSchedules();
			}

			// 프로그램 시작 시 자동 화면이동
			string startMenu = GVar.ConfigPC.GetValue("프로그램시작화면", "");
             if (startMenu == "mnuPOSWindow" && GVar.License.IsPosLicensed ==false) // pos라이센스는 없는 사용자가 prg_start_wnd설정을 pos3으로 해 놓은경우 이를 체크해서 메인으로 설정해줘야 한다.
             {
                 startMenu = "";
                 GVar.ConfigPC.SetValue("프로그램시작화면","");
             }
			// An empty setting stays on the main screen. Any other value clicks the menu entry
			// with that XAML name, and an unknown name shows a message from MenuClickByName.
			if (string.Empty != startMenu)
			{
				MenuClickByName(startMenu);
			}
		}

		public bool DoWindowClosing()
		{
			if (!m_isForceExit)
			{
				bool isHost = false;
				int iRadio = 0;
				string sHostPath = string.Empty;
				iRadio = J3Main.Properties.Settings.Default.DB_NetworkSvType;
				if (iRadio == 0)
				{
					sHostPath = System.AppDomain.CurrentDomain.BaseDirectory + "DBS" + @"\" + "dbMain.mdb";                    
				}
				else
				{
					sHostPath = modNetWork.GetServerDBPath(out isHost); // 호스트를 위해 정보 구하기
				}

				// A failed automatic backup of the DBS folder makes this method return false, and
				// Window_Closing then cancels the exit.
				DBBackup dbb = new DBBackup();
				if(dbb.ExecBackUpAuto("", AppDomain.CurrentDomain.BaseDirectory + "DBS", null) == false)
				{
					return false;
				}

			}

			// Closed here so that a wait dialog left over from a tab opening does not outlive the
			// main window.
			if (LoadingDialog != null)
			{
				LoadingDialog.Close();
			}

			// Runs after the backup, so a tab that refuses to close cancels the exit even though
			// the backup has already been made.
			if (!CloseAllWindows()) return false;
			return true;
		}

		private bool CloseAllWindows()
		{
			// Each document tab is closed through the dock controller, and one that is not closed
			// stops the whole shutdown.
			foreach (BaseLayoutItem item in dockManager.GetItems())
			{
				DocumentPanel panel = item as DocumentPanel;
				if (panel != null)
				{
					if (!dockManager.DockController.Close(panel)) return false;
				}
			}

			// Every window whose type is not MainWindow is closed, including the POS window and
			// the modeless ledger windows.
			foreach (Window window in App.Current.Windows)
			{
				if (window.GetType() != this.GetType())
				{
					window.Close();
				}
			}
			return true;
		}

		[Obsolete("사용 중단 되었으니, ControlsUtil.PerformClick()을 사용해주세요.")]
		private void PerformClick(MenuItem _mnu)
		{
			_mnu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
		}

		public MdiChildCommon MdiChildShow(MdiChildCommon _control)
		{
			// Closing the previous dialog first keeps only one wait dialog on screen and
			// referenced by LoadingDialog.
			if (LoadingDialog != null)
			{
				LoadingDialog.Close();
			}

			LoadingDialog = new WaitDialog(App.Current.MainWindow, "로딩중...");
			// The wait dialog opened here is closed by the new tab once it has loaded
			// (MdiChildCommon), or in the three-argument overload when an existing tab is reused.
			return MdiChildShow(_control, false, false);
		}

		/// <summary>
		/// Same as the single-argument overload, except that the caller chooses whether a second
		/// tab of the same screen may open.
		/// </summary>
		public MdiChildCommon MdiChildShow(MdiChildCommon _control, bool _allowMultiInstance)
		{
			if (LoadingDialog != null)
			{
				LoadingDialog.Close();
			}

			LoadingDialog = new WaitDialog(App.Current.MainWindow, "로딩중...");

			return MdiChildShow(_control, _allowMultiInstance, false);
		}

		public MdiChildCommon MdiChildShow(MdiChildCommon _control, bool _allowMultiInstance, bool _isInsertTab)
		{
			DocumentGroup group = null;
			// The tab key is the screen's type name and its Name joined by '_'. For example, a
			// SaleSaveUC named "ucSale" gives "SaleSaveUC_ucSale". GetPanelByTagName and
			// MdiChildClose build the same key.
			string controlKeyName = string.Format("{0}_{1}", _control.GetType().Name, _control.Name);

			if (dockManager.DecomposedItems.Count > 0)
			{
				dockManager.DecomposedItems.Clear();
			}

			if (dockManager.LayoutRoot.HasVisibleItems)
			{
				try
				{
					// A new tab goes into the group of the active tab. If there is no active item,
					// or its parent is not a DocumentGroup, the exception leads to the group named
					// "BaseDocumentGroup".
					group = (DocumentGroup)dockManager.DockController.ActiveItem.Parent;
				}
				catch
				{
					group = dockManager.GetItem("BaseDocumentGroup") as DocumentGroup;
				}
			}

			if (group == null)
			{
				// Created only when no group is found. It gets the name the fallback above looks
				// for, and CacheAllTabs keeps the content of every tab alive when switching tabs.
				group = new DocumentGroup();
				group.Name = "BaseDocumentGroup";
				group.TabContentCacheMode = DevExpress.Xpf.Core.TabContentCacheMode.CacheAllTabs;
				dockManager.LayoutRoot.Add(group);
			}

			group.ClosePageButtonShowMode = DevExpress.Xpf.Docking.ClosePageButtonShowMode.InAllTabPagesAndTabControlHeader;

			if (_allowMultiInstance == false)
			{
				// Single-instance screens reuse an open tab with the same key. The wait dialog is
				// closed here because no new tab will load, and the newly built _control is
				// dropped.
				DocumentPanel tmpUC = dockManager.GetItem(controlKeyName) as DocumentPanel;
				if (tmpUC != null)
				{
					dockManager.DockController.Activate(tmpUC);
					if (LoadingDialog != null)
						LoadingDialog.Close();
					return tmpUC.Content as MdiChildCommon;
				}
			}

			DocumentPanel dp = new DocumentPanel();
			dp.Content = _control;
			dp.Name = controlKeyName;
			dp.Caption = _control.Title;
			if (_isInsertTab == false)
			{
				group.Add(dp);
			}
			else
			{
				// Inserts right after the selected tab. With SelectedTabIndex 2, the new tab goes
				// to index 3. Otherwise the tab is appended at the end.
				group.Insert(group.SelectedTabIndex + 1, dp);
			}
			// Gives the screen its panel and this window before activation, so it can later close
			// its own tab.
			_control.SetPanel(dp, this);

			dockManager.DockController.Activate(dp);

			return _control;
		}

		public void MenuClickByName(string _menuName)
		{
			// Looks the entry up by its XAML name and clicks it as if the user had chosen it. This
			// is used for the start screen chosen in the PC settings.
			MenuItem menu = this.FindName(_menuName) as MenuItem;
			if (menu == null)
			{
				MsgBox.ShowInformation("해당 메뉴를 찾을 수 없습니다." + "\n" + _menuName);
				return;
			}
			ControlsUtil.PerformClick(menu);
		}

		

		public MdiChildCommon GetPanelByTagName(MdiChildCommon _newUC, bool _bAct = true)
		{
			// Builds the same key as MdiChildShow, so a fresh instance of a screen can be used
			// only to find the tab already open for it.
			return GetPanelByTagName(string.Format("{0}_{1}", _newUC.GetType().Name, _newUC.Name), _bAct);
		}

		/// <summary>
		/// 하단 탭 컨트롤의 특정 탭(탭 이름)을 조회하여 사용자컨트롤을 반환
		/// </summary>
		/// <param name="_ucName">탭 이름</param>
		/// <returns>
		/// 탭을 찾았을 경우 : 해당 탭의 인스턴스
		/// 탭을 찾지 못하였을 경우 : null
		/// </returns>
		public MdiChildCommon GetPanelByTagName(string _sControlKeyName, bool _bAct = true)
		{
			MdiChildCommon result = null;

			// With _bAct true, the tab that is found is also brought to the front. A missing key
			// returns null and changes nothing.
			DocumentPanel markPanel = dockManager.GetItem(_sControlKeyName) as DocumentPanel;
			if (markPanel != null)
			{
				if (_bAct == true )
				{
					dockManager.DockController.Activate(markPanel);
				}
				result = (MdiChildCommon)markPanel.Control;
			}
			else
			{
				result = null;
			}
			return result;
		}

		public void MdiChildClose(MdiChildCommon _newUC)
		{
			// Closes the tab whose key matches this screen's type and Name, not necessarily the
			// instance passed in.
			this.MdiChildClose(string.Format("{0}_{1}", _newUC.GetType().Name, _newUC.Name));
		}

		public void MdiChildClose(string _ucKeyName)
		{
			// Looks the tab up without activating it, then asks the screen to close itself. If no
			// tab matches, nothing happens.
			MdiChildCommon tmp = this.GetPanelByTagName(_ucKeyName, false);
			if (tmp != null)
				tmp.Close();
		}

		#endregion << mdi child management >>

		private void CheckSchedules()
		{
			string sqlText = string.Empty;
			DataTable dt = null;

			sqlText = " SELECT * FROM schedules";
			// The '#yyyy-MM-dd#' literal is the date syntax of the Access database engine. Rows
			// start today or repeat (cycle > 0).
			sqlText += string.Format(" WHERE (start_date = #{0:yyyy-MM-dd}#", DateTime.Today);
			sqlText += " OR cycle > 0)";
			// Rows assigned to the current user match, as do unassigned rows (charge_code 0) of
			// the user's office or of office 0. For user 5 in office 2, this is charge_code=5 OR
			// (charge_code=0 AND (ocode=2 OR ocode=0)).
			sqlText += " AND (charge_code = " + GVar.LoginUser.UserCode + " OR ( charge_code = 0 AND (ocode = " + GVar.LoginUser.OfficeCode + " OR ocode = 0)))";
			sqlText += " AND hidden = 0";
			sqlText += " ORDER BY ocode, charge_code, start_date, start_time";
			try
			{
				// A query failure goes to the common exception handler and the reminder is
				// skipped. Startup continues.
				dt = GVar.Db.GetDataTable(sqlText);
			}
			catch(Exception ex)
			{
				GMod.ExceptionCommon(ex);
				return;
			}

			if (dt.Rows.Count > 0)
			{
				TodaySchedulesWindow tsw = new TodaySchedulesWindow();
				tsw.m_SchedulesTable = dt;

				// Matching rows do not by themselves open the window. TodaySchedulesWindow decides
				// from the table whether it needs to appear, and if so it opens modally, owned by
				// this window.
				bool isNeedShow = tsw.GetIsNeedShow();
				if (isNeedShow == true)
				{
					tsw.Owner = Window.GetWindow(this);
					tsw.ShowDialog();
				}
			}
		}
	}
}
