using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Data;

using MjWpfControls;
using MjWpfForms;
using MjLib;
using MjLib.DB;
using J3Main.UserControls;

using J3Main.Properties;

namespace J3Main
{
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// 发票打印方式
        /// </summary>
        public enum PublishMode
        {
            /// <summary>
            /// 发票开具
            /// </summary>
            PUBLISH = 0,
            /// <summary>
            /// 发票作废
            /// </summary>
            CANCEL = 1,
            /// <summary>
            /// 인쇄설정 (print settings only; nothing is issued or printed)
            /// </summary>
            SETUP = 2
        }
    }
}
