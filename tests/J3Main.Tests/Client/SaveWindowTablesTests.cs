/*
 * Tests the table rules behind the save and copy windows against the shared GVar database. Product
 * category codes are numbered from a list of existing code2 values. A customer is inserted,
 * updated and deleted, and the assertions follow its balance, ledger account, contacts and
 * products. Copying rights between user groups is checked as well.
 */
using System.Data;
using J3Main.DbObject;
using J3Main.Tests.DbObjectTests;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The rules under the save and copy windows: new customers, their ledger account and contacts (edited and deleted with them), copying a
    /// group's rights, and the numbering of a new product category's code2.
    /// </summary>
    [Collection("GVar")]
    public class SaveWindowTablesTests : IClassFixture<DbObjectFixture>
    {
        static int Count(string table, string where) => GVar.Db.GetRowCount(table, where);

        [Fact]
        public void ProductCategoryCode2TakesTheNextNumberUnderItsParent()
        {
            // Each code2 has three-digit segments, one for each level, with zeros in the levels
            // below.
            string[] code2s = { "001000000", "002000000", "002001000", "002001003", "002002000" };

            // At level 0 with no parent, the top segments in use are 001 and 002, so the next is
            // 003, padded to 003000000.
            Assert.Equal("003000000", ProductCategoryTable.NewCode2(0, "", code2s));
            // Under 002 at level 1, the codes in use are 002001 and 002002, so the next is
            // 002003000.
            Assert.Equal("002003000", ProductCategoryTable.NewCode2(1, "002", code2s));
            // Under 002001 at level 2, the highest code is 002001003, so the next is 002001004.
            Assert.Equal("002001004", ProductCategoryTable.NewCode2(2, "002001", code2s));
        }

        [Fact]
        public void NewCustomerAndItsContactsGetTheirKeys()
        {
            var customers = new CustomersTable(GVar.Db);
            DataRow cust = customers.GetNewRow(GVar.Db.GetEmptyDataTable("customers"));
            cust["code1"] = customers.GetNewCode1();
            cust["data_creator"] = cust["data_updater"] = 7;
            // A customer without a company name is refused, and the table names the field it
            // refused.
            Assert.False(customers.InsertRow(cust));
            Assert.Equal("comp_name", customers.LastInvalidErrField);

            cust["comp_name"] = "한빛상사";
            Assert.True(customers.InsertRow(cust));
            int ccode = (int)cust["code"];
            Assert.Equal(1, Count("customers", "code1 = '000001' AND comp_name = '한빛상사' AND custshare = 1"));
            // Once 000001 is saved, the next code1 offered is 000002.
            Assert.Equal("000002", customers.GetNewCode1());
            // Its opening balance (yyyymm 0) and its ledger account come with it.
            Assert.Equal(1, Count("customer_begin_balance", "yyyymm = 0 AND ccode = " + ccode));
            Assert.Equal(1, Count("account_cust", "code = '000001' AND ccode_type = 1 AND ccode = " + ccode));

            // This marks the inserted values as the row's originals, so only the edits below count
            // as changes for UpdateRow.
            cust.AcceptChanges();
            cust["telno"] = "02-123-4567";
            cust["comp_name"] = "한빛유통";
            cust["comp_sn"] = "123-45-67890";
            cust["biztype"] = 0;
            cust["hidden"] = true;
            Assert.True(customers.UpdateRow(cust));
            Assert.Equal(1, Count("customers", "code = " + ccode + " AND telno = '02-123-4567'"));
            // Its ledger account takes the new name, business number, kind and hidden flag.
            Assert.Equal(1, Count("account_cust", "code = '000001' AND co_name = '한빛유통' AND comp_sn = '123-45-67890' AND biztype = 0 AND hidden = 1"));

            var contacts = new CustomerContactTable(GVar.Db);
            DataTable dt = GVar.Db.GetEmptyDataTable("customer_contact");
            // Two contacts are added for the new customer and one for the customer code after it.
            // The seq is numbered per customer: the second contact gets 2 and the other customer's
            // contact starts again at 1.
            foreach (int owner in new[] { ccode, ccode, ccode + 1 })
            {
                DataRow contact = contacts.GetNewRow(dt);
                contact["ccode"] = owner;
                contact["name"] = "김대리";
                contact["data_creator"] = contact["data_updater"] = 7;
                Assert.True(contacts.InsertRow(contact));
            }
            Assert.Equal(2, dt.Rows[1]["seq"]);
            Assert.Equal(1, dt.Rows[2]["seq"]);

            GVar.Db.ExecuteNonQuery(string.Format("INSERT INTO customer_x_product (ccode, pcode, biztype) VALUES ({0}, 5, 1), ({0}, 6, 1), ({1}, 5, 1)", ccode, ccode + 1));

            // The deleted customer's contacts and products go with it; the next customer's stay.
            Assert.True(customers.DeleteRow(ccode.ToString(), true));
            Assert.Equal(0, Count("customer_begin_balance", "ccode = " + ccode) + Count("account_cust", "ccode = " + ccode)
                + Count("customer_contact", "ccode = " + ccode) + Count("customer_x_product", "ccode = " + ccode));
            // The other customer keeps one contact and one product, 2 rows in all.
            Assert.Equal(2, Count("customer_contact", "ccode = " + (ccode + 1)) + Count("customer_x_product", "ccode = " + (ccode + 1)));
        }

        [Fact]
        public void CopyingRightsReplacesTheTargetGroupsRights()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO authority_set (auth_group_code, auth_item_code, view_auth_allow, input_auth_allow)"
                + " VALUES (3, 'SaleManageUC', 1, 1), (3, 'BuyManageUC', 1, 0), (4, 'ProjectManageUC', 1, 1)");

            // Group 4's single right is replaced by group 3's two rights, and the copies are
            // written with creator 7.
            Assert.True(AuthorityUserGroupTable.CopyAuthoritySet(GVar.Db, 3, 4));
            Assert.Equal(2, Count("authority_set", "auth_group_code = 4"));
            Assert.Equal(1, Count("authority_set", "auth_group_code = 4 AND auth_item_code = 'SaleManageUC' AND input_auth_allow = 1 AND data_creator = 7"));
            Assert.Equal(2, Count("authority_set", "auth_group_code = 3"));
            // Copying a group onto itself is refused.
            Assert.False(AuthorityUserGroupTable.CopyAuthoritySet(GVar.Db, 4, 4));
        }
    }
}
