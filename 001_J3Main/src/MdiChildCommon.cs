using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using MjLib;

namespace J3Main
{
    /// <summary>
    /// 메인 화면 하단 탭(DocumentPanel)에 표시되는 화면(*UC)의 공통 부모.
    /// MainWindow.MdiChildShow 가 탭을 만들고 SetPanel 로 연결하면, 탭 닫기/활성화를 이 화면의 Closing/MdiTabActivated 로 넘겨준다.
    /// </summary>
    public class MdiChildCommon : UserControl
    {
        private DocumentPanel m_panel;
        private MainWindow m_mainWindow;
        private string m_title = string.Empty;
        private bool m_isRendered = false;

        /// <summary>처음 화면이 그려진 뒤 한 번 (Window.ContentRendered 와 같은 용도)</summary>
        public event EventHandler ContentRendered;
        /// <summary>탭이 닫히기 직전 (e.Cancel = true 이면 닫지 않음)</summary>
        public event EventHandler<ItemCancelEventArgs> Closing;
        /// <summary>이 화면의 탭이 활성화 되었을 때</summary>
        public event EventHandler<DockItemActivatedEventArgs> MdiTabActivated;

        public MdiChildCommon()
        {
            this.Loaded += (s, e) =>
            {
                if (m_isRendered) return;
                m_isRendered = true;
                // 로딩 이벤트 처리 후 화면이 그려지고 나서 발생 (Loaded 에서 Close 된 화면은 제외)
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    // 탭 로딩이 끝났으니 MainWindow.MdiChildShow 가 띄운 "로딩중..." 창을 닫는다
                    if (MainWindow.LoadingDialog != null)
                    {
                        MainWindow.LoadingDialog.Close();
                        MainWindow.LoadingDialog = null;
                    }
                    if (m_panel != null && ContentRendered != null) ContentRendered(this, EventArgs.Empty);
                }));
            };
        }

        /// <summary>탭 제목</summary>
        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                if (m_panel != null) m_panel.Caption = value;
            }
        }

        /// <summary>이 화면에서 띄우는 창의 Owner (메인 화면)</summary>
        public Window Owner
        {
            get { return m_mainWindow ?? Window.GetWindow(this) ?? Application.Current.MainWindow; }
        }

        public void SetPanel(DocumentPanel _panel, MainWindow _mainWindow)
        {
            m_panel = _panel;
            m_mainWindow = _mainWindow;
            m_mainWindow.dockManager.DockItemClosing += DockManager_DockItemClosing;
            m_mainWindow.dockManager.DockItemActivated += DockManager_DockItemActivated;
        }

        private void DockManager_DockItemClosing(object sender, ItemCancelEventArgs e)
        {
            if (e.Item != m_panel) return;
            if (Closing != null) Closing(this, e);
            if (e.Cancel) return;

            m_mainWindow.dockManager.DockItemClosing -= DockManager_DockItemClosing;
            m_mainWindow.dockManager.DockItemActivated -= DockManager_DockItemActivated;
            m_panel = null;
        }

        private void DockManager_DockItemActivated(object sender, DockItemActivatedEventArgs e)
        {
            if (e.Item == m_panel && MdiTabActivated != null) MdiTabActivated(this, e);
        }

        /// <summary>탭을 닫는다 (Closing 이벤트를 거침)</summary>
        public void Close()
        {
            if (m_panel != null) m_mainWindow.dockManager.DockController.Close(m_panel);
        }

        /// <summary>
        /// 탭이 다시 활성화되면 그리드가 키보드 포커스를 잃으므로, 다른 컨트롤을 거쳐 그리드로 포커스를 되돌린다.
        /// </summary>
        protected void BugFixGridFocus(UIElement _grid, UIElement _otherControl)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                _otherControl.Focus();
                _grid.Focus();
            }));
        }

        // J3 내부에서 탭 화면 로딩 시의 호출 공통 함수 (GMod.WindowLoadedCommon 의 탭 화면용)
        protected bool LoadedCommon(IConfigManager _cfgFile = null)
        {
            GVar.Db.MsgLogWrite(string.Format("#[LOAD] {0}({1})", this.GetType().Name, this.Title));
            return true;
        }

        // J3 내부에서 탭 화면 닫을 때의 호출 공통 함수
        protected void ClosingCommon(IConfigManager _cfgFile = null)
        {
            GVar.Db.MsgLogWrite(string.Format("#[CLOSE] {0}({1})", this.GetType().Name, this.Title));
        }
    }
}
