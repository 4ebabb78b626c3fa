/*
 * Checks the bank payment page. getdata lists the order's items and total, and submitbankdetail
 * changes the order's status and points to the success page.
 */
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace TortaVex.Web.Tests
{
    public class PayByBankTests : IClassFixture<TortaVexFactory>
    {
        private readonly TortaVexFactory _factory;

        public PayByBankTests(TortaVexFactory factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task GetData_AnswersTheItems()
        {
            var client = _factory.CreateClient();
            // Order type 4 with payment by bank. Its invoice data is what both calls take as
            // activeContext.
            var invoice = await Api.PlaceOrderAndInvoiceAsync(client, Api.Order(4, "BANK"));

            var answer = await Api.PostAsync(client, "api/PayByBank/getdata", new { activeContext = invoice.GetProperty("invoicedata") });

            // The P45 line counts as one though the order's quantity is 4, so the four items total
            // 30.00 + 9.95 + 4.95 + 9.95 = £54.85.
            Assert.Equal("<strong>You have purchased 4 item(s) </strong><br /> 1 P45 £30.00 <br /> 1 1.00 PM Delivery  £9.95 <br /> 1 Fax Required £4.95 <br /> 1 Company Logo £9.95 <br /> <strong> Total Amount Payable: £54.85</strong>",
                answer.GetProperty("lblItems").GetString());
        }

        [Fact]
        public async Task SubmitBankDetail_MakesTheOrderNewAndPointsToSuccess()
        {
            var client = _factory.CreateClient();
            var invoice = await Api.PlaceOrderAndInvoiceAsync(client, Api.Order(4, "BANK"));
            int customerId = int.Parse(invoice.GetProperty("invoicedata").GetProperty("customerID").GetString());
            // The order status is 16 before the bank submit and 1 after it.
            Assert.Equal(16, _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == customerId).OrderStatusId));

            var answer = await Api.PostAsync(client, "api/PayByBank/submitbankdetail", new { activeContext = invoice.GetProperty("invoicedata") });

            Assert.Equal("Success?bank=1", answer.GetProperty("redirectUrl").GetString());
            Assert.Equal(1, _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == customerId).OrderStatusId));

            // A customer ID with no order gives a 400 status, not an answer with an error field.
            var response = await client.PostAsJsonAsync("api/PayByBank/submitbankdetail", new { activeContext = new { CustomerID = "999999" } });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
    }
}
