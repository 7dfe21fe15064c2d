/*
 * Holds one node of a tree shown in a report: an id, a name, a level, a parent code and its own
 * code, plus a check flag and the visibility of its check box. Children starts as an empty
 * ObservableCollection, so callers build the tree by adding nodes to it, and bound views see each
 * addition.
 */
using System.Collections.ObjectModel;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// 계정과목요약서 리포트에 표시할 데이터를 담는 커스텀 데이터 타입
    /// </summary>
    public class TreeDataObject
    {
        // 변수
        private int _id;
        private string _name { get; set; }
        private int _lv;
        private int _parent_code;
        private string _self_code;
        private bool _checkyn { get; set; }
        private System.Windows.Visibility _checkview;
        private ObservableCollection<TreeDataObject> _children;

        // 생성자
        public TreeDataObject(int id, string name, int lv, int parent_code, string self_code, System.Windows.Visibility checkview = System.Windows.Visibility.Collapsed, bool checkyn = false)
        {
            _id = id;
            _name = name;
            _lv = lv;
            _parent_code = parent_code;
            _self_code = self_code;
            _checkview = checkview;
            _checkyn = checkyn;
            _children = new ObservableCollection<TreeDataObject>();
        }

        // 속성
        public int Id
        {
            get { return _id; }
        }

        public string name
        {
            get { return _name; }
        }

        public int lv
        {
            get { return _lv; }
        }

        public int parent_code
        {
            get { return _parent_code; }
        }

        public string self_code
        {
            get { return _self_code; }
        }

        /// <summary>
        /// This is the only settable property; every other value is fixed once the constructor has
        /// run.
        /// </summary>
        public bool checkyn
        {
            get { return _checkyn; }
            set { _checkyn = value; }
        }

        public System.Windows.Visibility checkview
        {
            get { return _checkview; }
        }

        public ObservableCollection<TreeDataObject> Children
        {
            get { return _children; }
        }
    }
}
