/*
 * Plain data holder for the signed-in user's identity, office, storehouse and admin flags, with
 * string views of the two numeric codes.
 */
namespace J3Main.DbObject
{
    class LoginUserInfo
    {
        public LoginUserInfo()
        {
        }

        public int UserCode { get; set; }
        public string UserName { get; set; }
        public string UserID { get; set; }
        public int OfficeCode { get; set; }
        public string OfficeCodeStr
        {
            get { return OfficeCode.ToString(); }
        }
        public string OfficeName { get; set; }
        public int StoreHouseCode { get; set; }
        public string StoreHouseCodeStr
        {
            get { return StoreHouseCode.ToString(); }
        }
        public string StoreHouseName { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsOfficeAdmin { get; set; }
        /// <summary>
        /// Set independently of IsAdmin and IsOfficeAdmin; nothing here derives it from them.
        /// </summary>
        public bool IsAdminOrOfficeAdmin { get; set; }
    }
}
