/*
 * Static WPF helpers shared by the program's windows. They walk the visual and logical trees to
 * find, enable or recolour controls, look up controls by field name or binding path, raise button
 * and menu clicks from code, move keyboard focus, read and set radio-button groups, prompt for
 * dates and find open windows. Most tree searches build on FindVisualChildren, a lazy depth-first
 * generator, so each call starts a fresh walk from the root it is given. No state is kept between
 * calls. Several helpers read GVar.ConfigDB or show message boxes, and all of them touch WPF
 * objects, so they must run on the UI thread.
 */
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace J3Main.Modules
{
    static class ControlsUtil
    {
        /// <summary>
        /// 윈도우 작업창에 들어있는 컨트롤들 Enable 을 일괄(퍼포먼스를 빨라지게 하기 위하여 <see cref="BzWpfControl"/> 타입은 예외)
        /// </summary>
        /// <param name="_wnd"></param>
        /// <param name="_isEnabled"></param>
        public static void EnabledAllControls(DependencyObject _wnd, bool _isEnabled)
        {
            // Each control type gets its own full walk of the tree, so seven traversals run per
            // call. Controls of other types, such as RadioButton or ListBox, keep their current
            // state.
            foreach (var child in FindVisualChildren<TextBox>(_wnd))
                child.IsEnabled = _isEnabled;

            foreach (var child in FindVisualChildren<ComboBox>(_wnd))
                child.IsEnabled = _isEnabled;

            foreach (var child in FindVisualChildren<DatePicker>(_wnd))
                child.IsEnabled = _isEnabled;

            foreach (var child in FindVisualChildren<Button>(_wnd))
                child.IsEnabled = _isEnabled;

            foreach (var child in FindVisualChildren<PasswordBox>(_wnd))
                child.IsEnabled = _isEnabled;

            foreach (var child in FindVisualChildren<CheckBox>(_wnd))
                child.IsEnabled = _isEnabled;

            foreach (var child in FindVisualChildren<MjDateEdit>(_wnd))
                child.IsEnabled = _isEnabled;
        }

        /// <summary>
        /// Returns true when the field counts as empty, after telling the user it is required and
        /// focusing it. With _isNumberic the exact text "0" also counts as empty, but "0.0" or a
        /// single space does not.
        /// </summary>
        public static bool IsEmptyControl(Control _ctl, string _caption, bool _isNumberic)
        {
            string strVal;

            if (_ctl is TextBox)
                strVal = ((TextBox)_ctl).Text;
            else
            {
                // Any control other than a TextBox leaves strVal null. After this developer
                // message the required-field message also appears, and the method returns true.
                MessageBox.Show($"개발자용 오류! 알 수 없는 타입입니다.(TypeName:{_ctl.GetType().Name}, Control Name: {_ctl.Name})", "IsEmptyControl() 오류");
                strVal = null;
            }

            if (string.IsNullOrEmpty(strVal) || (_isNumberic && strVal.Equals("0")))
            {
                MsgBox.ShowInformation($"[{_caption}]은(는) 필수 입력사항입니다.", "필수입력");
                if (_ctl.Focusable == true)
                {
                    _ctl.Focus();
                }
                return true;
            }

            return false;
        }

        public static bool CloseAllForms(string _skipFormName)
        {
            return true;
        }

        /// <summary>
        /// DataContext에서 해당하는 field 가져오기(_fieldName[_|_][ 문자형(텍스트 박스) | int(콤보박스) | bool(체크박스) | DateTime(달력) ])
        /// <example>
        /// (예) _fieldName="fcust_code" 이면 찾음 순서는 다음과 같음
        /// txtFcustCode (문자형 텍스트박스) --> cmbFcustCode (int 타입을 참조하는 콤보박스)
        /// </example>
        /// </summary>
        /// <param name="_fieldName"></param>
        /// <returns>반환값은 null일 수 있음</returns>
        public static Control GetControlByFieldName(string _fieldName, Window _wnd)
        {
            string name = _fieldName;
            // Title-casing and then dropping the underscores turns "fcust_code" into "Fcust_Code"
            // and then "FcustCode". The prefixes are then tried in order, so a txt match wins over
            // a cmb one.
            name = string.Join("", CultureInfo.CurrentCulture.TextInfo.ToTitleCase(name).Split('_'));
            string[] PreFixs = { "txt", "cmb", "chk", "dtp" };
            for (int i = 0; i < PreFixs.Length; i++)
            {
                // FindName searches the window's XAML name scope. If the first element found under
                // a prefix is not a Control, the cast gives null and that null is returned,
                // without trying the remaining prefixes.
                dynamic ctl = _wnd.FindName(PreFixs[i] + name);
                if (ctl != null)
                {
                    return ctl as Control;
                }
            }
            return null;
        }

        public static Control GetBindingControl(string _path, Window _wnd)
        {
            Binding binding;
            // The binding path string must match exactly. TextBoxes are searched before
            // ComboBoxes, and only Text and SelectedItem bindings are checked, so a ComboBox bound
            // through SelectedValue is not found.
            foreach (var child in FindVisualChildren<TextBox>(_wnd))
            {
                binding = BindingOperations.GetBinding(child, TextBox.TextProperty);
                if (binding != null && binding.Path.Path == _path)
                {
                    return child;
                }
            }

            foreach (var child in FindVisualChildren<ComboBox>(_wnd))
            {
                binding = BindingOperations.GetBinding(child, ComboBox.SelectedItemProperty);
                if (binding != null && binding.Path.Path == _path)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// 윈도우 작업창에 들어있는 모든 컨트롤 중에서 특정 타입을 찾아줌
        /// <example> foreach (SvUnit1Control uc in ControlsUtil.FindVisualChildren(this.wrapBtnGrp))
        /// {
        /// }
        /// </example>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // The walk is depth-first pre-order: a match is yielded before its descendants, and
            // matches nested inside a match are yielded too. Because the enumeration is lazy, a
            // caller that stops early skips the rest of the walk. Only the visual tree is used, so
            // content whose template has not been applied yet is not reached.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child == null) continue;

                    if (child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// 윈도우 작업창에 들어있는 모든 컨트롤 중에서 <see cref="Visibility.Collapsed"/>로 된 컨트롤까지 찾아줌
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren_Ver2<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Uses the same pre-order recursion as FindVisualChildren, but takes children from
                // GetChildObjects, which prefers logical children for framework and content
                // elements.
                foreach (object rawChild in ControlsUtil.GetChildObjects(depObj))
                {
                    DependencyObject depChild = rawChild as DependencyObject;
                    if (depChild == null) continue;

                    if (depChild is T)
                    {
                        yield return (T)depChild;
                    }

                    foreach (T childOfChild in FindVisualChildren_Ver2<T>(depChild))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="FindVisualChildren_Ver2"/> 에 필요한 보조 함수
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static IEnumerable<DependencyObject> GetChildObjects(DependencyObject parent)
        {
            if (parent == null) yield break;

            // Logical children are the declared content, so they exist even before a visual tree
            // is built. LogicalTreeHelper can also return plain objects such as strings, which the
            // cast below filters out.
            if (parent is ContentElement || parent is FrameworkElement)
            {
                //use the logical tree for content / framework elements
                foreach (object rawChild in LogicalTreeHelper.GetChildren(parent))
                {
                    var depObj = rawChild as DependencyObject;
                    if (depObj != null) yield return depObj;
                }
            }
            else
            {
                //use the visual tree per default
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }

        public static bool SetExpanderTabStopFalse(DependencyObject _depObj)
        {
            // Stops at the first ToggleButton found depth-first and returns true. In an Expander
            // that is the header toggle, but CheckBox and RadioButton are ToggleButtons too, so on
            // a larger container whichever comes first is changed. Returns false when no
            // ToggleButton is in the visual tree.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(_depObj, i);
                if (child is System.Windows.Controls.Primitives.ToggleButton)
                {
                    ((System.Windows.Controls.Primitives.ToggleButton)child).IsTabStop = false;
                    return true;
                }

                if (SetExpanderTabStopFalse(child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 버튼 클릭을 수행 하되 프로그램으로 수행
        /// ref:https://stackoverflow.com/questions/1155681/wpf-getting-the-click-event-of-a-button-using-reflection 
        /// 사용 예) XxxxxClick(this.btnPrint, new RoutedEventArgs(Button.ClickEvent));
        /// </summary>
        public static bool PerformClick(Button _btn)
        {
            // A hidden or disabled button is not clicked, and the caller gets false.
            if (!_btn.IsEnabled || !_btn.IsVisible)
            {
                return false;
            }

            // Focus moves to the button and straight back, so the element being edited loses focus
            // first. A TextBox whose Text binding updates on lost focus therefore writes its value
            // to the source before the Click handlers run.
            IInputElement focusEle = Keyboard.FocusedElement;
            bool isFocusSave = true;
            // With nothing focused, or with a TabControl focused, the focus round trip is skipped
            // and only the click is raised.
            if (focusEle == null)
            {
                isFocusSave = false;
            }
            else if (focusEle is TabControl)
            {
                isFocusSave = false;
            }

            if (isFocusSave)
            {
                // If a focusable button refuses focus, the click is cancelled and false is
                // returned. A non-focusable button skips the focus step, but the saved element is
                // still refocused.
                if (_btn.Focusable == true && !_btn.Focus())
                {
                    return false;
                }
                focusEle.Focus();
            }

            // Raising ClickEvent invokes only the Click handlers. A Command bound to the button is
            // not executed by this call.
            _btn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            return true;
        }

        /// <summary>
        /// 메뉴 아이템 클릭을 수행 하되 프로그램으로 수행
        /// </summary>
        /// <param name="_mnuItem"></param>
        /// <returns></returns>
        public static bool PerformClick(MenuItem _mnuItem)
        {
            // Only IsEnabled is checked here, unlike the Button overload, so a hidden or closed
            // menu item can still be clicked.
            if (!_mnuItem.IsEnabled)
            {
                return false;
            }

            _mnuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            return true;
        }

        /// <summary>
        /// 팝업메뉴 사용하는 버튼 클릭을 수행 하되 프로그램으로 수행
        /// </summary>
        /// <param name="_btn"></param>
        /// <param name="_contextMenuItem"></param>
        /// <returns></returns>
        public static bool PerformClick(Button _btn, MenuItem _contextMenuItem)
        {
            // The button is clicked first, and its handlers may open the menu. Then the item is
            // clicked and the button's ContextMenu is closed, whatever the item returned. A
            // refused button click returns false before the item is touched, and the button must
            // have a ContextMenu.
            if (!PerformClick(_btn))
            {
                return false;
            }

            bool result = PerformClick(_contextMenuItem);
            _btn.ContextMenu.IsOpen = false;
            return result;
        }

        /// <summary>
        /// 컨틀롤에 Tap하면 포커스가 지정되게 만듬
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void PreviewMouseLeftButtonDownCommon(object sender, MouseButtonEventArgs e)
        {
            Control ctl = sender as Control;
            if (ctl == null)
            {
                return;
            }

            // Only the first click into a control that does not yet hold focus is consumed: it
            // gives focus and marks the event handled, so the control does not also act on that
            // click. Later clicks pass through.
            if (!ctl.IsKeyboardFocusWithin)
            {
                ctl.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// <see cref="MainWindow.MyWrapBtnGrp_PreviewKeyDown"/>함수 내용 나누기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="isMoveEnterKey"></param>
        /// <returns></returns>
        public static bool MyMoveFocus(object sender, KeyEventArgs e, bool isMoveEnterKey = true)
        {
            // nextDir is 1 for forward, -1 for backward and 0 for keys left to other handlers.
            // Enter moves forward only when isMoveEnterKey is true.
            int nextDir = 0;
            switch (e.Key)
            {
                case Key.Return: if (isMoveEnterKey) nextDir = 1; break;
                case Key.Down: nextDir = 1; break;
                case Key.Up: nextDir = -1; break;
                case Key.Right:
                    //먹히질 않아서 PreviewMouseDown으로 수정함.
                    break;
            }

            // A false return leaves e.Handled untouched, so other handlers still see the key.
            if (nextDir == 0)
            {
                return false;
            }

            UIElement ue = e.OriginalSource as UIElement; // [기타 수입계산서 관련]e.OriginalSource 가 콤보박스의 경우 사용할 수 없는 경우가 발생 

            // The key is marked handled before focus moves, so Enter or an arrow does not also
            // reach the focused control's own key handling.
            e.Handled = true;
            if (nextDir == 1)
            {
                ue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else
            {
                ue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
            return true;
        }

        //위의 Focus(), MoveFocus()는 UWP 또는 Xamarin을 고려하지 않은 코드임
        public static void RemoveRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            // Reads UIElement's non-public EventHandlersStore through reflection. A null store
            // means the element has no instance handlers recorded, so there is nothing to remove.
            var eventHandlersStoreProperty = typeof(UIElement)
                .GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic);
            object eventHandlersStore =
                eventHandlersStoreProperty.GetValue(element, null);
            if (eventHandlersStore == null)
            {
                return;
            }

            var getRoutedEventHandlers =
                eventHandlersStore.GetType().GetMethod(
                    "GetRoutedEventHandlers", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            // Each handler recorded for this routed event is removed by its delegate. Class
            // handlers are not kept in this store, so they stay in place.
            var routedEventHandlers = (RoutedEventHandlerInfo[])
                getRoutedEventHandlers.Invoke(eventHandlersStore, new object[] { routedEvent });

            foreach (var routedEventHandler in routedEventHandlers)
            {
                element.RemoveHandler(routedEvent, routedEventHandler.Handler);
            }
        }

        public static void SetDocumentPanelBackground(this DependencyObject _depObj, BizMode _bizMode, bool _findChild = true)
        {
            if (_depObj == null) return;

            // Only BUY, SALE and BOTH have a colour. Any other mode returns before anything
            // changes.
            if (_bizMode != BizMode.BOTH && _bizMode != BizMode.BUY && _bizMode != BizMode.SALE) return;

            // One brush is created per call and shared by every element it is applied to.
            var myBrush = new SolidColorBrush();

            switch (_bizMode)
            {
                case BizMode.BUY:
                    myBrush.Color = Color.FromArgb(255, 250, 235, 215); //enBackBrush = 253714255, mjBackBrush =255250235215
                    break;
                case BizMode.SALE:
                    myBrush.Color = Color.FromArgb(255, 238, 238, 238); //"EEEEEE","#EEEEEE"
                    break;
                case BizMode.BOTH:
                    myBrush.Color = Color.FromArgb(255, 216, 237, 216); //원래 "D8EDD8","#BCE8BC" <-- 너무 진해서 변경
                    break;
            }

            // With _findChild, only the direct visual children are visited, plus the direct
            // children of DockPanel, Grid and StackPanel children. Type checks are exact, so
            // subclasses of ToolBar or of these panels are skipped, and deeper levels are never
            // reached.
            if (_findChild == true)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(_depObj, i);
                    if (child.GetType() == typeof(ToolBar))
                    {
                        child.SetValue(Control.BackgroundProperty, myBrush);
                    }

                    // A DockPanel gets the brush on itself and on its ToolBar children. A
                    // WrapPanel in the else branch gets it only on itself.
                    if (child.GetType() == typeof(DockPanel))
                    {
                        for (int j = 0; j < VisualTreeHelper.GetChildrenCount(child); j++)
                        {
                            var grandChild = VisualTreeHelper.GetChild(child, j);
                            if (grandChild.GetType() == typeof(ToolBar))
                            {
                                grandChild.SetValue(Control.BackgroundProperty, myBrush);
                            }
                        }

                        child.SetValue(Control.BackgroundProperty, myBrush);
                    }
                    else if (child.GetType() == typeof(WrapPanel))
                    {
                        child.SetValue(Control.BackgroundProperty, myBrush);
                    }

                    // The Grid and StackPanel tests form a second chain, so every child is checked
                    // against both chains. Alongside the panel itself, a Grid recolours its
                    // WrapPanel children and a StackPanel its GroupBox and StackPanel children.
                    if (child.GetType() == typeof(Grid))
                    {
                        for (int j = 0; j < VisualTreeHelper.GetChildrenCount(child); j++)
                        {
                            var grandChild = VisualTreeHelper.GetChild(child, j);
                            if (grandChild.GetType() == typeof(WrapPanel))
                            {
                                grandChild.SetValue(Control.BackgroundProperty, myBrush);
                            }
                        }

                        child.SetValue(Control.BackgroundProperty, myBrush);
                    }
                    else if (child.GetType() == typeof(StackPanel))
                    {
                        for (int j = 0; j < VisualTreeHelper.GetChildrenCount(child); j++)
                        {
                            var grandChild = VisualTreeHelper.GetChild(child, j);
                            if (grandChild.GetType() == typeof(GroupBox) || grandChild.GetType() == typeof(StackPanel))
                            {
                                grandChild.SetValue(Control.BackgroundProperty, myBrush);
                            }
                        }

                        child.SetValue(Control.BackgroundProperty, myBrush);
                    }
                }

                // The root is coloured in either branch. _findChild only decides whether its
                // children are visited first.
                _depObj.SetValue(Control.BackgroundProperty, myBrush);
            }
            else
            {
                _depObj.SetValue(Control.BackgroundProperty, myBrush);
            }
        }

        /// <summary>
        /// RadioButton의 체크된 인덱스를 구함(못찾으면 -1)
        /// </summary>
        /// <param name="_radioButtons"></param>
        /// <returns></returns>
        public static int GetRadioButtonCheckedIndex(RadioButton[] _radioButtons)
        {
            // Returns the first checked index. IsChecked null, the indeterminate state, counts as
            // unchecked.
            for (int i = 0; i < _radioButtons.Length; i++)
            {
                bool? ck = _radioButtons[i].IsChecked;
                if (ck == true)
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool SetRadioButtonCheckedIndex(RadioButton[] _radioButtons, int _index)
        {
            // An index past the end returns false and changes nothing. Checking one button clears
            // the others in the same WPF radio group, so they need no explicit unchecking.
            if (_radioButtons.Length - 1 < _index)
            {
                return false;
            }

            _radioButtons[_index].IsChecked = true;
            return true;
        }

        /// <summary>
        /// 체크된 RadioButton의 Content를 반환
        /// </summary>
        /// <param name="_radioButtons"></param>
        /// <returns></returns>
        public static string GetRadioButtonCheckedText(RadioButton[] _radioButtons)
        {
            for (int i = 0; i < _radioButtons.Length; i++)
            {
                bool? ck = _radioButtons[i].IsChecked;
                if (ck == true)
                {
                    // Content must not be null. Text content gives the label, and any other
                    // content gives its ToString result.
                    return _radioButtons[i].Content.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Tag 속성이 일치하는 것으로 RadioButton의 체크를 변경함.
        /// </summary>
        /// <param name="_radioButtons"></param>
        /// <param name="_tag"></param>
        /// <returns></returns>
        public static bool SetRadioButtonCheckedByTag(RadioButton[] _radioButtons, string _tag)
        {
            if (_radioButtons.Length < 1)
            {
                return false;
            }


            // Every button whose Tag text equals _tag is checked, not just the first, and each
            // button needs a non-null Tag. The method returns true even when no Tag matched, and
            // false only for an empty array.
            for (int i = 0; i < _radioButtons.Length; i++)
            {
                if (_radioButtons[i].Tag.ToString() == _tag)
                {
                    _radioButtons[i].IsChecked = true;
                }
            }

            return true;
        }

        /// <summary>
        /// 체크된 RadioButton의 Tag를 반환
        /// </summary>
        /// <param name="_radioButtons"></param>
        /// <returns></returns>
        public static string GetCheckedRadioButtonTag(RadioButton[] _radioButtons)
        {
            string tagValue = string.Empty;

            if (_radioButtons.Length < 1)
            {
                return tagValue;
            }

            // The first checked button's Tag wins. With none checked, the empty string is
            // returned, the same as for an empty array.
            for (int i = 0; i < _radioButtons.Length; i++)
            {
                bool? ck = _radioButtons[i].IsChecked;
                if (ck == true)
                {
                    tagValue = _radioButtons[i].Tag.ToString();
                    break;
                }
            }

            return tagValue;

        }

        /// <summary>
        /// 체크된 RadioButton들의 Content를 모두 체크 해제 처리
        /// </summary>
        /// <param name="_radioButtons"></param>
        public static void SetRadioButtonUnCheckedAll(RadioButton[] _radioButtons)
        {
            for (int i = 0; i < _radioButtons.Length; i++)
            {
                _radioButtons[i].IsChecked = false;
            }
        }

        public static void SetTabStop(DependencyObject _depObject, bool _isTabStop, KeyboardNavigationMode _tabedKeyboardMode = KeyboardNavigationMode.Once)
        {
            Control _ctl = _depObject as Control;
            // Anything that is not a Control is ignored.
            if (_ctl == null)
            {
                return;
            }

            _ctl.IsTabStop = _isTabStop;

            // When tabbing is on, TabNavigation defaults to Once, so Tab enters the control's
            // contents a single time and then moves on. When it is off, None keeps Tab navigation
            // out of the control's children as well.
            if (_isTabStop == true)
            {
                _depObject.SetValue(KeyboardNavigation.TabNavigationProperty, _tabedKeyboardMode);
            }
            else
            {
                //CYCLE을 사용 하면 마우스로 클릭을 했을 때 해당 컨트롤로 포커스가 이동하지 않는 문제가 추가로 발생함.
                _depObject.SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.None);
            }
        }

        /// <summary>
        /// 일자 입력받기
        /// </summary>
        /// <param name="_owner"></param>
        /// <param name="_title"></param>
        /// <param name="_isCheckClosingDate"></param>
        /// <returns></returns>
        public static DateTime? GetInputDate(Window _owner, string _title, bool _isCheckClosingDate)
        {
            // Starts at today. After each rejection it prompts again with the date just entered,
            // so the user edits it rather than retyping it.
            DateTime? iptDate = DateTime.Today;
            while (true)
            {
                iptDate = InputBox.ShowDate(_owner, $"{_title}일자를 입력하세요.", iptDate.Value, "");
                if (iptDate == null)
                {
                    // Cancelling the prompt in any round returns null.
                    return null;
                }

                if (_isCheckClosingDate == false)
                {//마감일자 체크를 하지 않는 경우
                    break;
                }

                // Only dates strictly after LastClosingDate pass. Entering the closing date itself
                // is rejected, and the day after it is accepted.
                if (iptDate.Value.CompareTo(GVar.ConfigDB.LastClosingDate) > 0)
                {//입력된 일자가 마감일자보다 뒤인 경우
                    break;
                }

                MsgBox.ShowInformation($"입력된 일자는 마감된 일자입니다.\n\n입력일자:{DateTimeUtil.GetDate(iptDate)}\n마감일자:{DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate)}", "");
            }

            return iptDate;
        }

        /// <summary>
        /// 검색윈도우의 숫자 컬럼을 만듬
        /// </summary>
        /// <param name="_number"></param>
        /// <returns></returns>
        public static string GetNumComma(object _number)
        {
            // Adds thousands separators and keeps up to five decimals, dropping trailing zeros.
            // 1234567.5 gives "1,234,567.5", 0 gives "0", and 1.123456 rounds to "1.12346".
            // Separators follow the current culture.
            return string.Format("{0:#,##0.#####}", _number);
        }

        /// <summary>
        /// 열려진 윈도우 찾기
        /// </summary>
        /// <param name="_win"></param>
        /// <returns></returns>
        public static Window GetExistWindow(Type _win)
        {
            // Compares the exact runtime type, so a subclass of _win is not matched. The first
            // match in the order of Application.Current.Windows is returned.
            foreach (Window wnd in System.Windows.Application.Current.Windows)
            {
                if (wnd.GetType() == _win)
                {
                    return wnd;
                }
            }
            return null;
        }

        /// <summary>
        /// 윈도우 이름으로 열려진 윈도우 찾기(타입까지 검사
        /// </summary>
        /// <param name="_win"></param>
        /// <param name="_name"></param>
        /// <returns></returns>
        public static Window GetExistWindow(Type _win, string _name)
        {
            foreach (Window wnd in System.Windows.Application.Current.Windows)
            {
                // Both type and Name must match, which tells apart several open windows of the
                // same type.
                if (wnd.GetType() == _win && wnd.Name != null && wnd.Name == _name)
                {
                    return wnd;
                }
            }
            return null;
        }

        public static void CenterWindowOnPrimaryScreen(Window _win)
        {
            // Uses the Width and Height set on the window. A 1920×1080 screen and an 800×600
            // window give Left 560 and Top 240.
            _win.Left = (SystemParameters.PrimaryScreenWidth - _win.Width) / 2;
            _win.Top = (SystemParameters.PrimaryScreenHeight - _win.Height) / 2;
        }
    }
}
