using System.Data;
using System.Windows;
using MjLib.DB;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// 검색상자(FindBox)가 자료별 검색창과 명칭 조회를 얻는 인터페이스 (각 테이블의 DataFind 가 구현)
    /// </summary>
    public interface IFindBox
    {
        /// <summary>검색창(IFindWindow 를 구현한 Window)을 만들어 리턴</summary>
        Window GetFindWindow(object _parms);
        /// <summary>검색 조건 객체</summary>
        FindWindowParamsBase GetFindParams();
        /// <summary>검색창에서 선택한 줄의 코드/명칭</summary>
        void SetFindedData(out string _code, out string _name, DataRow _dtRow);
        /// <summary>코드로 명칭 조회</summary>
        string GetNameByCode(string _code, Database _db);
    }

    /// <summary>검색창의 선택 결과</summary>
    public interface IFindWindow
    {
        /// <summary>단일 선택 결과 줄</summary>
        DataRow GetResultRow();
        /// <summary>복수 선택 결과 테이블</summary>
        DataTable GetResultTable();
    }

    /// <summary>환경설정(OptionsWindow)의 설정 패널</summary>
    public interface IPreferences
    {
        bool IsValid();
        bool IsChanged();
        void Save();
        void LoadSettings();
    }
}
