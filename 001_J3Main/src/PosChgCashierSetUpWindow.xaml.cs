/*
 * Edits the user settings that shape the printed shift settlement: a title, several on/off
 * sections and an item-grouping choice. InitControls copies the stored strings into the controls
 * on load, and btnSave_Click (or F2) writes every value back and closes with DialogResult true.
 * On/off values are kept as the text of bool.ToString, and the grouping choice as a radio-button
 * index.
 */
using J3Main.BaseClasses;
using J3Main.Modules;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjLib.DB;

namespace J3Main
{
    public partial class PosChgCashierSetUpWindow : Window
    {
        #region ===== 변수 =====

        private IConfigManager m_cfgForm;

        /// <summary>
        /// The array order fixes the index that is stored: rdoCategory1 is 0, rdoCategory2 is 1,
        /// rdoCategory3 is 2.
        /// </summary>
        private RadioButton[] m_rdoCategorys;

        #endregion

        #region ===== 초기화 =====

        public PosChgCashierSetUpWindow()
        {
            InitializeComponent();

            // 폼 환경 초기화
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);

            m_rdoCategorys = new RadioButton[] { rdoCategory1, rdoCategory2, rdoCategory3 };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }
            
            // The return value of InitControls is not checked; it only ever returns true.
            InitControls();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only the window state is saved on closing; option values are written only by
            // btnSave_Click.
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region ===== 함수 =====

        private bool InitControls()
        {
            txtTitle.Text = m_cfgForm.GetValue("POS_정산서제목", "");

            // A missing key falls back to "False", leaving the box unchecked; any stored text
            // other than exactly "False" checks it.
            if (m_cfgForm.GetValue("POS_정산서품목내역", false.ToString()) == false.ToString())
            {
                chkProd.IsChecked = false;
            }
            else
            {
                chkProd.IsChecked = true;
            }

            if (m_cfgForm.GetValue("POS_정산서결제내역", false.ToString()) == false.ToString())
            {
                chkApproval.IsChecked = false;
            }
            else
            {
                chkApproval.IsChecked = true;
            }

            if (m_cfgForm.GetValue("POS_정산서시재정보", false.ToString()) == false.ToString())
            {
                chkWorkShift.IsChecked = false;
            }
            else
            {
                chkWorkShift.IsChecked = true;
            }

            if (m_cfgForm.GetValue("POS_정산서화폐정보", false.ToString()) == false.ToString())
            {
                chkMoney.IsChecked = false;
            }
            else
            {
                chkMoney.IsChecked = true;
            }

            // A missing key means index 0, the first radio button; text that is not a number makes
            // Convert.ToInt32 throw.
            int idx = Convert.ToInt32(m_cfgForm.GetValue("POS_정산서품목집계", "0"));
            ControlsUtil.SetRadioButtonCheckedIndex(m_rdoCategorys, idx);

            if (m_cfgForm.GetValue("POS_정산서미수금분리", false.ToString()) == false.ToString())
            {
                chkMisu.IsChecked = false;
            }
            else
            {
                chkMisu.IsChecked = true;
            }

            if (m_cfgForm.GetValue("POS_정산서인쇄여부", false.ToString()) == false.ToString())
            {
                chkSavePrintYn.IsChecked = false;
            }
            else
            {
                chkSavePrintYn.IsChecked = true;
            }
 
            return true;
        }
        #endregion

        #region ===== 버튼이벤트 =====
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("POS_정산서제목", txtTitle.Text.ToString());
            // IsChecked is a nullable bool, and its ToString gives "True" or "False" when set.
            // These match the texts InitControls compares against on the next load.
            m_cfgForm.SetValue("POS_정산서품목내역", chkProd.IsChecked.ToString());
            m_cfgForm.SetValue("POS_정산서결제내역", chkApproval.IsChecked.ToString());
            m_cfgForm.SetValue("POS_정산서시재정보", chkWorkShift.IsChecked.ToString());
            m_cfgForm.SetValue("POS_정산서화폐정보", chkMoney.IsChecked.ToString());
            // Stores the checked button's position in m_rdoCategorys as text, the same form
            // InitControls reads back.
            m_cfgForm.SetValue("POS_정산서품목집계", ControlsUtil.GetRadioButtonCheckedIndex(m_rdoCategorys).ToString());
            m_cfgForm.SetValue("POS_정산서미수금분리", chkMisu.IsChecked.ToString());
            m_cfgForm.SetValue("POS_정산서인쇄여부", chkSavePrintYn.IsChecked.ToString());

            // Closing with true tells the caller the settings were saved; closing any other way
            // keeps the stored values unchanged.
            DialogResult = true;
        }
        #endregion

    }
}
