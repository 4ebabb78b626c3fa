/*
 * Checks Invoice/GetPageData after an order is placed. It covers the item lists and totals the
 * call answers, the totals it stores in CustomerMaster and InvoiceMaster, and the HTML file it
 * writes. It also checks the payslip price for several quantities.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace TortaVex.Web.Tests
{
    public class InvoiceTests : IClassFixture<TortaVexFactory>
    {
        private readonly TortaVexFactory _factory;

        public InvoiceTests(TortaVexFactory factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task GetPageData_BuildsStoresAndWritesTheInvoice()
        {
            var invoice = await Api.PlaceOrderAndInvoiceAsync(_factory.CreateClient(), Api.Order(1, "CARD", 4));

            var context = invoice.GetProperty("invoicedata");
            string invoiceNumber = context.GetProperty("invoiceNumber").GetString();
            // Four payslips and one each of P60, delivery, fax and logo make the total quantity of
            // 8.
            Assert.Equal("4,1,1,1,1", context.GetProperty("itemsQty").GetString());
            Assert.Equal("Payslips,P60,1.00 PM Delivery ,Fax Required,Company Logo", context.GetProperty("itemsDesc").GetString());
            Assert.Equal("£40.00,£30.00,£9.95,£4.95,£9.95", context.GetProperty("itemsAmt").GetString());
            Assert.Equal("8", context.GetProperty("itemsTotalQty").GetString());
            // 94.85 is the sum 40.00 + 30.00 + 9.95 + 4.95 + 9.95 of the amounts above, checked to
            // two places.
            Assert.Equal(94.85, double.Parse(context.GetProperty("invTotal").GetString()), 2);
            Assert.Contains("Total Amount Payable: £94.85", invoice.GetProperty("str1").GetString());
            Assert.Contains("Total £94.85", invoice.GetProperty("invoicecontent").GetString());

            int customerId = int.Parse(context.GetProperty("customerID").GetString());
            Assert.Equal(94.85, _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == customerId).TotalCost).Value, 2);
            Assert.Contains("Total £94.85", _factory.Query(db => db.InvoiceMaster.Single(x => x.CustomerId == customerId).Invoice));

            // The file is named from the invoice number and the customer's email, and its text
            // must equal the invoicecontent answered.
            string file = Path.Combine(_factory.Folder, "wwwroot", "Invoices\\" + invoiceNumber + "_john.smith@mail.example.html");
            Assert.Equal(invoice.GetProperty("invoicecontent").GetString(), File.ReadAllText(file));

            // A customer ID of 0 with no order still gets an invoice, with a total of £0.00.
            var noOrder = await Api.PostAsync(_factory.CreateClient(), "api/Invoice/GetPageData", new { CustomerID = 0, InvoiceNumber = "ZN000000", Type = "Invoice", Company = "TortavexLtd" });
            Assert.Contains("Total £0.00", noOrder.GetProperty("invoicecontent").GetString());
        }

        [Fact]
        public async Task GetPageData_PricesPayslipsByTheirQuantity()
        {
            var client = _factory.CreateClient();
            // The asserted first amounts rise £5.00 per payslip: 1 costs £25.00, 2 cost £30.00 and
            // 5 cost £45.00.
            foreach (var (quantity, amount) in new[] { (1, "£25.00"), (2, "£30.00"), (3, "£35.00"), (5, "£45.00") })
            {
                var invoice = await Api.PlaceOrderAndInvoiceAsync(client, Api.Order(2, "CARD", quantity));
                Assert.StartsWith(amount + ",", invoice.GetProperty("invoicedata").GetProperty("itemsAmt").GetString());
            }
        }
    }
}
