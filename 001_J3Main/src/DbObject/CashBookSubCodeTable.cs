/*
 * Provides a find window for expense detail codes that takes the code and subname from the chosen
 * row. Its name lookup returns the fixed text unknown for every code, so no query reaches the
 * database.
 */
using System.Data;
using System.Windows;
using MjLib.DB;
using J3Main.Modules;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
	/// <summary>
	/// 경비 세부 코드
	/// </summary>
	internal class CashBookSubCodeTable : TableBase
	{
		public CashBookSubCodeTable(Database _db)
			: base(_db, TABLE_NAME, CODE_FIELD, false)
		{
		}


		#region Member variables and constants

		private const string TABLE_NAME = "";
		private const string CODE_FIELD = "code";

		#endregion


        /// <summary>
        /// 코드로부터 이름을 구해서 반환
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public static string GetName(string _code, Database _db)
		{
            // Both arguments are ignored and no query is run.
            return "unknown";
		}

		internal class DataFind : IFindBox
		{
			public Window GetFindWindow(object _parms)
			{
				return new CashBookSubCodeFindWindow(_parms);
			}

			public FindWindowParamsBase GetFindParams()
			{
				return new CashBookSubCodeFindWindow.Params("");
			}

			public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
			{
				_code = _dtRow[CODE_FIELD].ToString();
				// The chosen row's subname column supplies the name, while GetNameByCode still
				// answers unknown.
				_name = _dtRow["subname"].ToString();
			}

			public string GetNameByCode(string _code, Database _db)
			{
				return CashBookSubCodeTable.GetName(_code, _db);
			}
		}
	}
}
