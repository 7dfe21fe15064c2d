/*
 * Checks two pure rules of ModETax_OpenNet with no database: the kind code produced from a tax
 * type and an amendment flag, and the error text (null when accepted) for an invoice's rows or for
 * an amendment compared with its original. Bill builds each invoice as an in-memory DataTable
 * shaped like the rows those checks read.
 */
using System.Data;
using J3Main.BaseClasses;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The e-tax rules every issue goes through (ModETax_OpenNet): the invoice kind code the tax office gets,
    /// and the checks of an invoice's rows before it is sent.
    /// </summary>
    public class ETaxRulesTests
    {
        /// <summary>
        /// When amended, a four-digit input maps like its two-digit counterpart: 0102 gives what 02
        /// gives, and 0301 gives what 00 gives.
        /// </summary>
        [Theory]
        [InlineData("00", false, "0301")]   // 면세: 계산서
        [InlineData("02", false, "0102")]   // 영세율 세금계산서
        [InlineData("01", false, "0101")]   // 과세 세금계산서
        [InlineData("00", true, "0401")]    // amended kinds
        [InlineData("02", true, "0202")]
        [InlineData("01", true, "0201")]
        [InlineData("0102", true, "0202")]  // an original's service kind (amendment 01/05) keeps its sub-kind
        [InlineData("0301", true, "0401")]
        public void TaxTypeCode_ByTaxTypeAndAmendment(string taxType, bool change, string code)
        {
            Assert.Equal(code, ModETax_OpenNet.GetTaxTypeCode(taxType, change));
        }

        /// <summary>
        /// supVat holds supply/VAT pairs; an odd count would make supVat[i + 1] throw. Columns
        /// added without a type hold strings, so amounts are stored as text.
        /// </summary>
        static DataTable Bill(string taxTypeReal, string taxType, params double[] supVat)
        {
            var dt = new DataTable();
            foreach (string c in new[] { "writedate", "c_comp_sn", "o_comp_sn", "tax_type", "tax_type_real", "sup_amt", "vat", "sup_amt_sum", "vat_sum" })
                dt.Columns.Add(c);
            double sup = 0, vat = 0;
            // The totals are summed before any row is added, so every row carries the whole
            // invoice's sums: 1000, 100, 500, 50 gives 1500 and 150 on both rows.
            for (int i = 0; i < supVat.Length; i += 2) { sup += supVat[i]; vat += supVat[i + 1]; }
            for (int i = 0; i < supVat.Length; i += 2)
                dt.Rows.Add("20240105", "123-45-67891", "1234567891", taxType, taxTypeReal, supVat[i], supVat[i + 1], sup, vat);
            return dt;
        }

        [Fact]
        public void BillData_LinesMustAddUpAndTaxFreeCarriesNoVat()
        {
            // Lines of 1000 + 500 and 100 + 50 match the totals 1500 and 150, so no error is
            // returned.
            Assert.Null(ModETax_OpenNet.GetBillDataError(Bill("01", "0101", 1000, 100, 500, 50)));

            DataTable off = Bill("01", "0101", 1000, 100, 500, 50);
            off.Rows[1]["sup_amt"] = 400;
            // Line supplies of 1000 + 400 = 1400 no longer match the stored 1500, so an error is
            // returned.
            Assert.NotNull(ModETax_OpenNet.GetBillDataError(off));

            // Kinds 00 and 02 carrying 100 of VAT are both refused.
            Assert.NotNull(ModETax_OpenNet.GetBillDataError(Bill("00", "0301", 1000, 100)));
            Assert.NotNull(ModETax_OpenNet.GetBillDataError(Bill("02", "0102", 1000, 100)));

            DataTable badBuyer = Bill("01", "0101", 1000, 100);
            badBuyer.Rows[0]["c_comp_sn"] = "123-45-67890";
            // A buyer number differing from the accepted one only in its last digit is refused.
            Assert.NotNull(ModETax_OpenNet.GetBillDataError(badBuyer));
        }

        [Fact]
        public void Amendment_KeepsSupplierAndTaxFreeOrTaxed()
        {
            DataTable original = Bill("", "0101", 1000, 100);
            // Against a taxed original (0101), a zero-rated amendment with no VAT passes, while a
            // tax-free one is refused.
            Assert.Null(ModETax_OpenNet.GetChangeDataError(Bill("02", "0202", 1000, 0), original));
            Assert.NotNull(ModETax_OpenNet.GetChangeDataError(Bill("00", "0401", 1000, 0), original));
            // Amendment 01/05: tax_type_real holds the original's whole kind, a tax-free one stays tax-free.
            Assert.Null(ModETax_OpenNet.GetChangeDataError(Bill("0301", "0401", 1000, 0), Bill("", "0301", 1000, 0)));

            DataTable otherSupplier = Bill("01", "0201", 1000, 100);
            otherSupplier.Rows[0]["o_comp_sn"] = "2208162517";
            // An amendment whose supplier number differs from the original's is refused.
            Assert.NotNull(ModETax_OpenNet.GetChangeDataError(otherSupplier, original));
        }
    }
}
